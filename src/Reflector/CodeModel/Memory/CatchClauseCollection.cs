/*
 * Keeps ICatchClause references in order in an array sized exactly to Count, replacing the whole
 * array on each add, insert, remove or clear. Because the new array is assigned only after all
 * copying succeeds, a failing call leaves the collection as it was. The indexer setter is the one
 * write that changes the current array in place. Searches use Array.IndexOf, so equality is
 * decided by each element's Equals.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class CatchClauseCollection : ICatchClauseCollection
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

        public void CopyTo(ICatchClause[] array, int index)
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
						
		private ICatchClause[] _items = new ICatchClause[0];
		
		public void Clear()
		{
			_items = new ICatchClause[0];
		}
		
		/// <summary>
		/// Grows the array by exactly one slot and copies every existing item, so building a list
		/// of n clauses with Add copies on the order of n squared references.
		/// </summary>
		public void Add(ICatchClause value)
		{
			int index = _items.Length;
			ICatchClause[] array = new ICatchClause[index + 1];
			Array.Copy(_items, 0, array, 0, index);
			array[index] = value;
			_items = array;
		}
		
		public void AddRange(ICollection value)
		{
			int index = _items.Length;
			ICatchClause[] array = new ICatchClause[index + value.Count];
			Array.Copy(_items, 0, array, 0, index);
			value.CopyTo(array, index);
			_items = array;
		}
		                        		   
		public void Remove(ICatchClause value)
		{
			int index = Array.IndexOf(_items, value, 0, _items.Length);
			// Only the first element equal to value is removed; if none matches, nothing changes.
			if (index >= 0) this.RemoveAt(index);
		}
		
		public void RemoveAt(int index)
		{
			ICatchClause[] array = new ICatchClause[_items.Length - 1];
			Array.Copy(_items, 0, array, 0, index);
			Array.Copy(_items, index + 1, array, index, _items.Length - index - 1);
			_items = array;
		}
		
		public void Insert(int index, ICatchClause value)
		{
			// For [A,B,C], inserting X at 1 copies A, places X at 1, then shifts B and C to 2 and
			// 3, giving [A,X,B,C]. Index 0 skips the first copy, and index Count skips the second.
			ICatchClause[] array = new ICatchClause[_items.Length + 1];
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
		
		public bool Contains(ICatchClause value)
		{
			return Array.IndexOf(_items, value, 0, _items.Length) != -1;
		}
		
		public int IndexOf(ICatchClause value)
		{
			return Array.IndexOf(_items, value, 0, _items.Length);
		}
		
		public ICatchClause this[int index]
		{
			get
			{
				return (ICatchClause) _items[index];
			}
			set
			{
				_items[index] = value;
			}
		}                
    }
}
