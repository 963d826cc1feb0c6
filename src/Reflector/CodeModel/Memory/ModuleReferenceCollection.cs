/*
 * Holds IModuleReference items in an array sized to the item count, replacing it with a freshly
 * copied one on each add, insert, removal or clear. Membership and position checks use
 * Array.IndexOf, which compares by Equals and reports the first match.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class ModuleReferenceCollection : IModuleReferenceCollection
	{
		#region IEnumerable Membres

		/// <summary>
		/// Enumeration runs over the array present at the call; changes afterwards replace that
		/// array, so the running enumeration sees none of them.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		#endregion

		#region ICollection Membres

		public int Count
		{
			get 
			{ 
				return _items.Length; 
			}
		}

		public void CopyTo(Array array, int index)
		{
			Array.Copy(_items, 0, array, index, _items.Length); 
		}

		public void CopyTo(IModuleReference[] array, int index)
		{
			Array.Copy(_items, 0, array, index, _items.Length); 
		}

		public bool IsSynchronized
		{
			get 
			{ 
				return false; 
			}
		}

		/// <summary>
		/// Returns the collection as the lock object; its members do no locking themselves.
		/// </summary>
		public object SyncRoot { get { return this; } }

		#endregion

		#region IList
	
		/// <summary>
		/// Starts empty instead of null, so every member works on a new collection.
		/// </summary>
		private IModuleReference[] _items = new IModuleReference[0];


		public void Clear()
		{
			_items = new IModuleReference[0]; 
		}

		/// <summary>
		/// Example: adding to 4 references allocates 5 slots and stores the new one at index 4.
		/// </summary>
		public void Add(IModuleReference value)
		{
			int length = _items.Length;
			IModuleReference[] newItems = new IModuleReference[length + 1];
			Array.Copy(_items, 0, newItems, 0, length);
			newItems[length] = value;
			_items = newItems;
		}

		/// <summary>
		/// Appends value's items after the current ones, in whatever order its CopyTo writes them.
		/// </summary>
		public void AddRange(ICollection value)
		{
			int length = _items.Length;
			IModuleReference[] newItems = new IModuleReference[length + value.Count];
			Array.Copy(_items, 0, newItems, 0, length);
			value.CopyTo(newItems, length);
			_items = newItems;
		}
 
		/// <summary>
		/// Drops only the first equal reference; nothing happens when it is missing.
		/// </summary>
		public void Remove(IModuleReference value)
		{
			int index = Array.IndexOf(_items, value);
			if (index >= 0)
			{
				this.RemoveAt(index);
			}
		}

		/// <summary>
		/// Copies the items before index, then those after it, one slot lower; removing index 2 of
		/// [a, b, c] leaves [a, b].
		/// </summary>
		public void RemoveAt(int index)
		{
			IModuleReference[] newItems = new IModuleReference[_items.Length - 1];
			Array.Copy(_items, 0, newItems, 0, index);
			Array.Copy(_items, index + 1, newItems, index, _items.Length - index - 1);
			_items = newItems;
		}

		/// <summary>
		/// index may range up to Count; inserting x at 2 in [a, b] appends it, leaving the second
		/// copy empty and skipped.
		/// </summary>
		public void Insert(int index, IModuleReference value)
		{
			IModuleReference[] newItems = new IModuleReference[_items.Length + 1];
			if (index > 0)
			{
				Array.Copy(_items, 0, newItems, 0, index);
			}
			newItems[index] = value;
			if (_items.Length - index > 0)
			{
				Array.Copy(_items, index, newItems, index + 1, _items.Length - index);
			}
			_items = newItems;
		}

		public bool Contains(IModuleReference value)
		{
			return (Array.IndexOf(_items, value) != -1);
		}
	
		public int IndexOf(IModuleReference value)
		{
			return Array.IndexOf(_items, value);
		}

		/// <summary>
		/// The setter overwrites the slot in the current array without reallocating.
		/// </summary>
		public IModuleReference this[int index]
		{
			get 
			{ 
				return _items[index]; 
			}
			set 
			{
				_items [index]= value; 
			}
		}
		#endregion

	}
}
