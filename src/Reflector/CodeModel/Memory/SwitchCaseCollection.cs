/*
 * Keeps ISwitchCase references in order in an array sized to exactly Count. Add, AddRange, Insert,
 * RemoveAt, Remove and Clear each allocate a new array and replace _items as the final step, so
 * earlier enumerators keep seeing the old contents and a throwing copy changes nothing.
 * Array.IndexOf drives Contains, IndexOf and Remove, comparing with Equals.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class SwitchCaseCollection : ISwitchCaseCollection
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

		/// <summary>
		/// Copies all Count items starting at index in the destination, which must have that many
		/// slots from index onward or Array.Copy throws.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			Array.Copy(_items, 0, array, index, _items.Length);
		}

        public void CopyTo(ISwitchCase[] array, int index)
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
						
		private ISwitchCase[] _items = new ISwitchCase[0];
		
		public void Clear()
		{
			// Replaces the array rather than nulling its slots, so an enumerator already running
			// over the old array is unaffected.
			_items = new ISwitchCase[0];
		}
		
		public void Add(ISwitchCase value)
		{
			int index = _items.Length;
			ISwitchCase[] array = new ISwitchCase[index + 1];
			Array.Copy(_items, 0, array, 0, index);
			array[index] = value;
			_items = array;
		}
		
		public void AddRange(ICollection value)
		{
			int index = _items.Length;
			ISwitchCase[] array = new ISwitchCase[index + value.Count];
			Array.Copy(_items, 0, array, 0, index);
			value.CopyTo(array, index);
			_items = array;
		}
		                        		   
		public void Remove(ISwitchCase value)
		{
			int index = Array.IndexOf(_items, value, 0, _items.Length);
			if (index >= 0) this.RemoveAt(index);
		}
		
		public void RemoveAt(int index)
		{
			ISwitchCase[] array = new ISwitchCase[_items.Length - 1];
			Array.Copy(_items, 0, array, 0, index);
			Array.Copy(_items, index + 1, array, index, _items.Length - index - 1);
			_items = array;
		}
		
		public void Insert(int index, ISwitchCase value)
		{
			// For [A,B] and index 2 (equal to Count), A and B are copied, the value goes into slot
			// 2, and the second copy is skipped because no items lie after the insertion point. An
			// index above Count or below zero throws before _items changes.
			ISwitchCase[] array = new ISwitchCase[_items.Length + 1];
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
		
		public bool Contains(ISwitchCase value)
		{
			return Array.IndexOf(_items, value, 0, _items.Length) != -1;
		}
		
		public int IndexOf(ISwitchCase value)
		{
			return Array.IndexOf(_items, value, 0, _items.Length);
		}
		
		public ISwitchCase this[int index]
		{
			get
			{
				return (ISwitchCase) _items[index];
			}
			set
			{
				_items[index] = value;
			}
		}                
    }
}
