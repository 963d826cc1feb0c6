/*
 * Stores IInstruction references in order in an array that always has exactly Count elements.
 * Every structural change copies into a freshly allocated array and swaps it into _items at the
 * end, so no partial state is left if a copy throws. Enumeration walks the array that was current
 * when it began, and Contains, IndexOf and Remove all locate items with Array.IndexOf.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class InstructionCollection : IInstructionCollection
	{
		/// <summary>
		/// The enumerator is bound to the current array, so a later Add or Remove swaps in a new
		/// array without affecting it, while an indexer write still shows up.
		/// </summary>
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

        public void CopyTo(IInstruction[] array, int index)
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
						
		private IInstruction[] _items = new IInstruction[0];
		
		public void Clear()
		{
			_items = new IInstruction[0];
		}
		
		public void Add(IInstruction value)
		{
			int index = _items.Length;
			IInstruction[] array = new IInstruction[index + 1];
			Array.Copy(_items, 0, array, 0, index);
			array[index] = value;
			_items = array;
		}
		
		public void AddRange(ICollection value)
		{
			int index = _items.Length;
			IInstruction[] array = new IInstruction[index + value.Count];
			Array.Copy(_items, 0, array, 0, index);
			value.CopyTo(array, index);
			_items = array;
		}
		                        		   
		public void Remove(IInstruction value)
		{
			int index = Array.IndexOf(_items, value, 0, _items.Length);
			if (index >= 0) this.RemoveAt(index);
		}
		
		public void RemoveAt(int index)
		{
			// Removing index 0 from [A,B] copies nothing in the first step and moves B into slot
			// 0, giving [B]. Calling this on an empty collection throws at the allocation, since
			// the length would be -1.
			IInstruction[] array = new IInstruction[_items.Length - 1];
			Array.Copy(_items, 0, array, 0, index);
			Array.Copy(_items, index + 1, array, index, _items.Length - index - 1);
			_items = array;
		}
		
		public void Insert(int index, IInstruction value)
		{
			IInstruction[] array = new IInstruction[_items.Length + 1];
            if (index > 0)
            {
                Array.Copy(_items, 0, array, 0, index);
            }
            // When index equals Count, the next check is false and the value is simply appended.
            array[index] = value;
            if (_items.Length - index > 0)
            {
                Array.Copy(_items, index, array, index + 1, _items.Length - index);
            }
			_items = array;
		}
		
		public bool Contains(IInstruction value)
		{
			return Array.IndexOf(_items, value, 0, _items.Length) != -1;
		}
		
		public int IndexOf(IInstruction value)
		{
			return Array.IndexOf(_items, value, 0, _items.Length);
		}
		
		public IInstruction this[int index]
		{
			get
			{
				return (IInstruction) _items[index];
			}
			set
			{
				_items[index] = value;
			}
		}                
    }
}
