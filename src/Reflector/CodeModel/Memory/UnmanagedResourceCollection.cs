/*
 * Stores IUnmanagedResource references in order in a plain array that is always exactly Count
 * long. Mutating calls never touch the live array except through the indexer: they build a
 * replacement, copy the surviving items, and assign it to _items last, which leaves the collection
 * unchanged when a copy fails. Membership and position come from Array.IndexOf, which tests Equals
 * from the front and reports the first hit.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class UnmanagedResourceCollection : IUnmanagedResourceCollection
	{
		public IEnumerator GetEnumerator()
		{
			return _items.GetEnumerator();
		}
		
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

        public void CopyTo(IUnmanagedResource[] array, int index)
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

		public object SyncRoot
		{
			get
			{
				return this;
			}
		}
						
		/// <summary>
		/// Initialized to an empty array so a new collection reports Count 0 and enumerates nothing
		/// rather than throwing.
		/// </summary>
		private IUnmanagedResource[] _items = new IUnmanagedResource[0];
		
		public void Clear()
		{
			_items = new IUnmanagedResource[0];
		}
		
		public void Add(IUnmanagedResource value)
		{
			int index = _items.Length;
			IUnmanagedResource[] array = new IUnmanagedResource[index + 1];
			Array.Copy(_items, 0, array, 0, index);
			array[index] = value;
			_items = array;
		}
		
		public void AddRange(ICollection value)
		{
			int index = _items.Length;
			IUnmanagedResource[] array = new IUnmanagedResource[index + value.Count];
			Array.Copy(_items, 0, array, 0, index);
			value.CopyTo(array, index);
			_items = array;
		}
		                        		   
		public void Remove(IUnmanagedResource value)
		{
			int index = Array.IndexOf(_items, value, 0, _items.Length);
			if (index >= 0) this.RemoveAt(index);
		}
		
		public void RemoveAt(int index)
		{
			// The new array is one shorter; for [A,B,C,D] and index 3, A to C are copied and the
			// second copy moves zero items, giving [A,B,C]. Index Count or beyond makes the first
			// copy overrun the shorter array and throw.
			IUnmanagedResource[] array = new IUnmanagedResource[_items.Length - 1];
			Array.Copy(_items, 0, array, 0, index);
			Array.Copy(_items, index + 1, array, index, _items.Length - index - 1);
			_items = array;
		}
		
		public void Insert(int index, IUnmanagedResource value)
		{
			IUnmanagedResource[] array = new IUnmanagedResource[_items.Length + 1];
            if (index > 0)
            {
                Array.Copy(_items, 0, array, 0, index);
            }
            array[index] = value;
            if (_items.Length - index > 0)
            {
                Array.Copy(_items, index, array, index + 1, _items.Length - index);
            }
			_items = array;
		}
		
		public bool Contains(IUnmanagedResource value)
		{
			return Array.IndexOf(_items, value, 0, _items.Length) != -1;
		}
		
		public int IndexOf(IUnmanagedResource value)
		{
			// Returns -1 when no element equals value, which Remove treats as nothing to remove.
			return Array.IndexOf(_items, value, 0, _items.Length);
		}
		
		public IUnmanagedResource this[int index]
		{
			get
			{
				return (IUnmanagedResource) _items[index];
			}
			set
			{
				// Changes the slot in place, so an enumerator currently walking this array will
				// see the new reference.
				_items[index] = value;
			}
		}                
    }
}
