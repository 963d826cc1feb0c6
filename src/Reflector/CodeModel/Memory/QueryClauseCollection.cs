/*
 * Holds IQueryClause references in insertion order inside an array exactly as long as Count, with
 * no separate capacity. Each add, insert, removal or clear allocates a replacement array and
 * assigns it to _items only after copying succeeds. Lookups use Array.IndexOf, so two clauses
 * match when Equals says so, and the first match wins.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class QueryClauseCollection : IQueryClauseCollection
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

        public void CopyTo(IQueryClause[] array, int index)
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
		/// Returns the collection itself; since IsSynchronized is false, callers sharing one
		/// instance across threads lock on this object themselves.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				return this;
			}
		}
						
		private IQueryClause[] _items = new IQueryClause[0];
		
		public void Clear()
		{
			_items = new IQueryClause[0];
		}
		
		public void Add(IQueryClause value)
		{
			int index = _items.Length;
			IQueryClause[] array = new IQueryClause[index + 1];
			Array.Copy(_items, 0, array, 0, index);
			array[index] = value;
			_items = array;
		}
		
		public void AddRange(ICollection value)
		{
			int index = _items.Length;
			// An empty value yields a new array of the same length, so the call still reallocates
			// but the contents are unchanged.
			IQueryClause[] array = new IQueryClause[index + value.Count];
			Array.Copy(_items, 0, array, 0, index);
			value.CopyTo(array, index);
			_items = array;
		}
		                        		   
		public void Remove(IQueryClause value)
		{
			int index = Array.IndexOf(_items, value, 0, _items.Length);
			if (index >= 0) this.RemoveAt(index);
		}
		
		public void RemoveAt(int index)
		{
			IQueryClause[] array = new IQueryClause[_items.Length - 1];
			Array.Copy(_items, 0, array, 0, index);
			Array.Copy(_items, index + 1, array, index, _items.Length - index - 1);
			_items = array;
		}
		
		public void Insert(int index, IQueryClause value)
		{
			IQueryClause[] array = new IQueryClause[_items.Length + 1];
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
		
		public bool Contains(IQueryClause value)
		{
			return Array.IndexOf(_items, value, 0, _items.Length) != -1;
		}
		
		public int IndexOf(IQueryClause value)
		{
			return Array.IndexOf(_items, value, 0, _items.Length);
		}
		
		public IQueryClause this[int index]
		{
			get
			{
				return (IQueryClause) _items[index];
			}
			// Writes straight into the current array without reallocating, and an index outside
			// 0..Count-1 raises the array's own range exception.
			set
			{
				_items[index] = value;
			}
		}                
    }
}
