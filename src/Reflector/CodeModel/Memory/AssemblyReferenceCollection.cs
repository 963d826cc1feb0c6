/*
 * Keeps IAssemblyReference items in an array that is replaced, never resized, on every change.
 * Each add, insert or removal allocates an array of the exact new length and copies the kept items
 * over. Lookups go through Array.IndexOf, so they match by Equals and find the first equal item.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class AssemblyReferenceCollection : IAssemblyReferenceCollection
	{
		#region IEnumerable Membres

		/// <summary>
		/// The enumerator walks the array held at this moment, so a later add or removal does not
		/// affect an enumeration already under way.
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

		public void CopyTo(IAssemblyReference[] array, int index)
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
		/// Callers that want a lock use the collection itself; its own methods take none, as
		/// IsSynchronized reports.
		/// </summary>
		public object SyncRoot { get { return this; } }

		#endregion

		#region IList
	
		/// <summary>
		/// Starts as an empty array rather than null, so Count, enumeration and CopyTo work before
		/// anything is added.
		/// </summary>
		private IAssemblyReference[] _items = new IAssemblyReference[0];


		public void Clear()
		{
			_items = new IAssemblyReference[0]; 
		}

		/// <summary>
		/// Every add copies the whole array; adding to 3 items builds a 4-slot array and puts the
		/// value at index 3.
		/// </summary>
		public void Add(IAssemblyReference value)
		{
			int length = _items.Length;
			IAssemblyReference[] newItems = new IAssemblyReference[length + 1];
			Array.Copy(_items, 0, newItems, 0, length);
			newItems[length] = value;
			_items = newItems;
		}

		/// <summary>
		/// The items of value are appended after the existing ones, in the order its CopyTo writes
		/// them.
		/// </summary>
		public void AddRange(ICollection value)
		{
			int length = _items.Length;
			IAssemblyReference[] newItems = new IAssemblyReference[length + value.Count];
			Array.Copy(_items, 0, newItems, 0, length);
			value.CopyTo(newItems, length);
			_items = newItems;
		}

		/// <summary>
		/// Removes only the first equal item and does nothing when none is found.
		/// </summary>
		public void Remove(IAssemblyReference value)
		{
			int index = Array.IndexOf(_items, value);
			if (index >= 0)
			{
				this.RemoveAt(index);
			}
		}

		/// <summary>
		/// Example: removing index 1 from [a, b, c] copies a, then c, into a 2-slot array.
		/// </summary>
		public void RemoveAt(int index)
		{
			IAssemblyReference[] newItems = new IAssemblyReference[_items.Length - 1];
			Array.Copy(_items, 0, newItems, 0, index);
			Array.Copy(_items, index + 1, newItems, index, _items.Length - index - 1);
			_items = newItems;
		}

		/// <summary>
		/// index may equal Count to append; inserting x at 1 in [a, b] gives [a, x, b], and the
		/// guards skip empty copies at either end.
		/// </summary>
		public void Insert(int index, IAssemblyReference value)
		{
			IAssemblyReference[] newItems = new IAssemblyReference[_items.Length + 1];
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

		public bool Contains(IAssemblyReference value)
		{
			return (Array.IndexOf(_items, value) != -1);
		}
	
		public int IndexOf(IAssemblyReference value)
		{
			return Array.IndexOf(_items, value);
		}

		/// <summary>
		/// The setter replaces an item in place without building a new array.
		/// </summary>
		public IAssemblyReference this[int index]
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
