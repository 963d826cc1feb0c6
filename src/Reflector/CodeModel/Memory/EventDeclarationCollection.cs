/*
 * Holds IEventDeclaration values in order in a private array that each length-changing call
 * replaces rather than resizes. Add, AddRange, Insert and RemoveAt copy into a new array and
 * assign it to events last, so a copy that throws leaves the old contents. Remove finds the first
 * match and hands its index to RemoveAt, and Clear just installs an empty array.
 */
namespace Reflector.CodeModel.Memory
{
	using System;
	using System.Collections;

	public sealed class EventDeclarationCollection : IEventDeclarationCollection
	{
		public IEnumerator GetEnumerator()
		{
			return this.events.GetEnumerator();
		}

		public int Count
		{
			get
			{
				return this.events.Length;
			}
		}

		public void CopyTo(Array array, int index)
		{
			Array.Copy(this.events, 0, array, index, this.events.Length);
		}

		public void CopyTo(IEventDeclaration[] array, int index)
		{
			Array.Copy(this.events, 0, array, index, this.events.Length);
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

		public void Clear()
		{
			this.events = new IEventDeclaration[0];
		}

		public void Add(IEventDeclaration value)
		{
			int count = this.events.Length;
			IEventDeclaration[] destinationArray = new IEventDeclaration[count + 1];
			Array.Copy(this.events, 0, destinationArray, 0, count);
			destinationArray[count] = value;
			this.events = destinationArray;
		}

		public void AddRange(ICollection value)
		{
			int count = this.events.Length;
			IEventDeclaration[] destinationArray = new IEventDeclaration[count + value.Count];
			Array.Copy(this.events, 0, destinationArray, 0, count);
			value.CopyTo(destinationArray, count);
			this.events = destinationArray;
		}

		public void Remove(IEventDeclaration value)
		{
			// Array.IndexOf compares with Equals and returns the first match, or -1, in which case
			// nothing changes.
			int index = Array.IndexOf(this.events, value, 0, this.events.Length);
			if (index >= 0)
			{
				this.RemoveAt(index);
			}
		}

		public void RemoveAt(int index)
		{
			IEventDeclaration[] destinationArray = new IEventDeclaration[this.events.Length - 1];
			Array.Copy(this.events, 0, destinationArray, 0, index);
			Array.Copy(this.events, index + 1, destinationArray, index, this.events.Length - index - 1);
			this.events = destinationArray;
		}

		public void Insert(int index, IEventDeclaration value)
		{
			// Index may range from 0 to Count, and at Count the value is appended. For [a, b, c]
			// and index 1, a is copied to slot 0, value goes to slot 1, and the second copy moves
			// 3 - 1 = 2 elements, b and c, to slots 2 and 3.
			IEventDeclaration[] destinationArray = new IEventDeclaration[this.events.Length + 1];
			// The two guards skip a zero-length copy at the front or the back.
			if (index > 0)
			{
				Array.Copy(this.events, 0, destinationArray, 0, index);
			}
			destinationArray[index] = value;
			if (this.events.Length - index > 0)
			{
				Array.Copy(this.events, index, destinationArray, index + 1, this.events.Length - index);
			}
			this.events = destinationArray;
		}

		public bool Contains(IEventDeclaration value)
		{
			return !(Array.IndexOf(this.events, value, 0, this.events.Length) == -1);
		}

		public int IndexOf(IEventDeclaration value)
		{
			return Array.IndexOf(this.events, value, 0, this.events.Length);
		}

		public IEventDeclaration this[int index]
		{
			get
			{
				return this.events[index];
			}
			set
			{
				this.events[index] = value;
			}
		}
		private IEventDeclaration[] events = new IEventDeclaration[0];
		public EventDeclarationCollection()
		{
		}
	}
}
