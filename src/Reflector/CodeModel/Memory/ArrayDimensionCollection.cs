/*
 * Holds an ordered list of IArrayDimension references in a plain array whose length always equals
 * Count, with no spare capacity. Clear, Add, AddRange, Insert, RemoveAt and Remove each build a
 * new array and assign it to _items as their last step, so a change that throws leaves the old
 * contents untouched. Lookups go through Array.IndexOf, which matches with each element's Equals
 * and stops at the first hit.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class ArrayDimensionCollection : IArrayDimensionCollection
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

        public void CopyTo(IArrayDimension[] array, int index)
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
		/// Starts as an empty array rather than null, so Count, enumeration and copying work before
		/// anything is added.
		/// </summary>
		private IArrayDimension[] _items = new IArrayDimension[0];
		
		public void Clear()
		{
			_items = new IArrayDimension[0];
		}
		
		public void Add(IArrayDimension value)
		{
			int index = _items.Length;
			IArrayDimension[] array = new IArrayDimension[index + 1];
			Array.Copy(_items, 0, array, 0, index);
			array[index] = value;
			_items = array;
		}
		
		public void AddRange(ICollection value)
		{
			int index = _items.Length;
			// Sized from value.Count, and value's own CopyTo fills the slots after the existing
			// items; if that call throws, _items still refers to the old array.
			IArrayDimension[] array = new IArrayDimension[index + value.Count];
			Array.Copy(_items, 0, array, 0, index);
			value.CopyTo(array, index);
			_items = array;
		}
		                        		   
		public void Remove(IArrayDimension value)
		{
			int index = Array.IndexOf(_items, value, 0, _items.Length);
			if (index >= 0) this.RemoveAt(index);
		}
		
		public void RemoveAt(int index)
		{
			// For [A,B,C] and index 1 the new array has length 2: A is copied first, then C moves
			// from position 2 to 1, giving [A,C]. An index outside 0..Count-1, or an empty
			// collection, throws here or in a copy before _items is replaced.
			IArrayDimension[] array = new IArrayDimension[_items.Length - 1];
			Array.Copy(_items, 0, array, 0, index);
			Array.Copy(_items, index + 1, array, index, _items.Length - index - 1);
			_items = array;
		}
		
		public void Insert(int index, IArrayDimension value)
		{
			IArrayDimension[] array = new IArrayDimension[_items.Length + 1];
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
		
		public bool Contains(IArrayDimension value)
		{
			return Array.IndexOf(_items, value, 0, _items.Length) != -1;
		}
		
		public int IndexOf(IArrayDimension value)
		{
			return Array.IndexOf(_items, value, 0, _items.Length);
		}
		
		public IArrayDimension this[int index]
		{
			get
			{
				return (IArrayDimension) _items[index];
			}
			set
			{
				_items[index] = value;
			}
		}                
    }
}
