/*
 * Stores IModule items in an exact-length array that each add, insert, removal or clear swaps for
 * a new one. Searches call Array.IndexOf, matching items by Equals and taking the first hit.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class ModuleCollection : IModuleCollection
	{
		#region IEnumerable Membres

		/// <summary>
		/// Enumerates the array held right now; a change made during enumeration installs a new
		/// array and leaves this one untouched.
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

		public void CopyTo(IModule[] array, int index)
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
		/// The collection itself is the lock object for callers; none of its members lock.
		/// </summary>
		public object SyncRoot { get { return this; } }

		#endregion

		#region IList
	
		/// <summary>
		/// An empty array, not null, so counting and enumerating need no null check.
		/// </summary>
		private IModule[] _items = new IModule[0];


		public void Clear()
		{
			_items = new IModule[0]; 
		}

		/// <summary>
		/// Example: with 2 modules, a 3-slot array is built and the new module goes to index 2.
		/// </summary>
		public void Add(IModule value)
		{
			int length = _items.Length;
			IModule[] newItems = new IModule[length + 1];
			Array.Copy(_items, 0, newItems, 0, length);
			newItems[length] = value;
			_items = newItems;
		}

		/// <summary>
		/// value's items land after the current ones, in its CopyTo order.
		/// </summary>
		public void AddRange(ICollection value)
		{
			int length = _items.Length;
			IModule[] newItems = new IModule[length + value.Count];
			Array.Copy(_items, 0, newItems, 0, length);
			value.CopyTo(newItems, length);
			_items = newItems;
		}

		/// <summary>
		/// Only the first matching module goes; an absent one is ignored.
		/// </summary>
		public void Remove(IModule value)
		{
			int index = Array.IndexOf(_items, value);
			if (index >= 0)
			{
				this.RemoveAt(index);
			}
		}

		/// <summary>
		/// Everything after index shifts down by one; removing index 0 of [a, b] leaves [b].
		/// </summary>
		public void RemoveAt(int index)
		{
			IModule[] newItems = new IModule[_items.Length - 1];
			Array.Copy(_items, 0, newItems, 0, index);
			Array.Copy(_items, index + 1, newItems, index, _items.Length - index - 1);
			_items = newItems;
		}

		/// <summary>
		/// Inserting at Count appends; inserting x at 0 in [a] gives [x, a].
		/// </summary>
		public void Insert(int index, IModule value)
		{
			IModule[] newItems = new IModule[_items.Length + 1];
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

		public bool Contains(IModule value)
		{
			return (Array.IndexOf(_items, value) != -1);
		}
	
		public int IndexOf(IModule value)
		{
			return Array.IndexOf(_items, value);
		}

		/// <summary>
		/// Setting an index overwrites that slot in the current array.
		/// </summary>
		public IModule this[int index]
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
