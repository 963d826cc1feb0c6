/*
 * Stores an ordered list of exception handlers in an array with no spare slots, which is swapped
 * for a new one of the right length on every Add, AddRange, Insert, Remove, RemoveAt or Clear.
 * Count, CopyTo, lookups and the indexer read that array directly, so an enumerator taken before
 * such a change keeps walking the old array. Lookups go through Array.IndexOf, which compares with
 * Equals.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class ExceptionHandlerCollection : IExceptionHandlerCollection
	{
		public ExceptionHandlerCollection()
		{
		}

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)exceptionHandlers).GetEnumerator();
        }

        public int Count
        {
            // Equal to the array length because the array never holds unused slots.
            get { return exceptionHandlers.Length; }
        }

        public void CopyTo(Array array, int index)
        {
            // Copies every handler into array from index on; Array.Copy throws if the target has
            // too little room.
            Array.Copy(exceptionHandlers, 0, array, index, exceptionHandlers.Length);
        }

        public void CopyTo(IExceptionHandler[] array, int index)
        {
            Array.Copy(exceptionHandlers, 0, array, index, exceptionHandlers.Length);
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

		public void Clear()
        {
			// A new empty array replaces the old one, which stays untouched for any running
			// enumerator.
			exceptionHandlers = new IExceptionHandler[0];
        }

		public void Add(IExceptionHandler value)
		{
			// With three handlers a four-slot array is made, indexes 0 to 2 are copied and value
			// goes into slot 3.
			int index = this.exceptionHandlers.Length;
			IExceptionHandler[] exceptionHandlers = new IExceptionHandler[index + 1];
			Array.Copy(this.exceptionHandlers, 0, exceptionHandlers, 0, index);

			exceptionHandlers[index] = value;
			this.exceptionHandlers = exceptionHandlers;
		}

		public void AddRange(ICollection value)
		{
			int index = this.exceptionHandlers.Length;

			IExceptionHandler[] exceptionHandlers = new IExceptionHandler[index + value.Count];
			Array.Copy(this.exceptionHandlers, 0, exceptionHandlers, 0, index);
			// The incoming items fill the slots after the existing ones; an empty collection still
			// swaps in a copy.
			value.CopyTo(exceptionHandlers, index);

			this.exceptionHandlers = exceptionHandlers;
		}

		public void Remove(IExceptionHandler value)
        {
            // Only the first match is removed; a value that is not present leaves the collection
            // as it is.
            int index = Array.IndexOf(this.exceptionHandlers, value, 0, this.exceptionHandlers.Length);
        	if (index >= 0)
            {
				RemoveAt(index);
            }
        }

		public void RemoveAt(int index)
		{
			// Example: five handlers with index 2 gives a four-slot array, indexes 0 and 1 copied,
			// then the two after index 2 shifted down into slots 2 and 3. On an empty collection
			// the length is negative and the allocation throws.
			IExceptionHandler[] exceptionHandlers = new IExceptionHandler[this.exceptionHandlers.Length - 1];
			Array.Copy(this.exceptionHandlers, 0, exceptionHandlers, 0, index);
			Array.Copy(this.exceptionHandlers, index + 1, exceptionHandlers, index, this.exceptionHandlers.Length - index - 1);
			this.exceptionHandlers = exceptionHandlers;
		}

		public void Insert(int index, IExceptionHandler value)
		{
			IExceptionHandler[] exceptionHandlers = new IExceptionHandler[this.exceptionHandlers.Length + 1];
			// index may equal Count to append; the guards skip copies of zero length. With three
			// items and index 1: slot 0 copied, value into 1, old slots 1 and 2 moved to 2 and 3.
			if (index > 0) Array.Copy(this.exceptionHandlers, 0, exceptionHandlers, 0, index);
			exceptionHandlers[index] = value;
			if (this.exceptionHandlers.Length - index > 0) Array.Copy(this.exceptionHandlers, index, exceptionHandlers, index + 1, this.exceptionHandlers.Length - index);
			this.exceptionHandlers = exceptionHandlers;
		}

		public bool Contains(IExceptionHandler value)
        {
            return ! (Array.IndexOf(this.exceptionHandlers, value, 0, this.exceptionHandlers.Length) == -1);
        }

		public int IndexOf(IExceptionHandler value)
        {
            return Array.IndexOf(this.exceptionHandlers, value, 0, this.exceptionHandlers.Length);
        }

		public IExceptionHandler this[int index]
		{
			get { return this.exceptionHandlers[index]; }
			// Writes into the current array, so enumerators already running see the new element.
			set { this.exceptionHandlers[index] = value; }
		}

		/// <summary>
		/// Starts empty and is never set to null, so members need no null check.
		/// </summary>
		private IExceptionHandler[] exceptionHandlers = new IExceptionHandler[0];
	}
}
