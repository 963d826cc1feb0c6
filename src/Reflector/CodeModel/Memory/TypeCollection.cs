/*
 * Collects type objects in a zero-based array that is reallocated to the exact new length on each
 * add, insert, removal or clear. Searches use Equals through Array.IndexOf, returning -1 when
 * nothing matches.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class TypeCollection : ITypeCollection	
	{
		#region ICollection Members

		public IEnumerator GetEnumerator()
		{
			return this.items.GetEnumerator();
		}

		public int Count
		{
			get { return this.items.Length; }
		}

		public void CopyTo(Array array, int index)
		{
			Array.Copy(this.items, 0, array, index, this.items.Length);
		}

		public void CopyTo(IType[] array, int index)
		{
			Array.Copy(this.items, 0, array, index, this.items.Length);
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		#endregion

		#region ITypeCollection Members

		public void Clear()
		{
			this.items = new IType[0];
		}

		public void Add(IType value)
		{
			int index = this.items.Length;
			IType[] newItems = new IType[index + 1];
			Array.Copy(this.items, 0, newItems, 0, index);
			newItems[index] = value;
			this.items = newItems;
		}

		public void AddRange(ICollection value)
		{
			int index = this.items.Length;
			IType[] newItems = new IType[index + value.Count];
			Array.Copy(this.items, 0, newItems, 0, index);
			value.CopyTo(newItems, index);
			this.items = newItems;
		}

		/// <summary>
		/// Removes only the first element equal to value. When nothing matches, IndexOf yields -1
		/// and RemoveAt is not called.
		/// </summary>
		public void Remove(IType value)
		{
			int index = Array.IndexOf(this.items, value, 0, this.items.Length);
			if (index >= 0) this.RemoveAt(index);
		}

		public void RemoveAt(int index)
		{
			// Copies the head [0, index) and then the tail after index into an array one shorter.
			// An empty collection makes the length -1, and the allocation throws.
			IType[] newItems = new IType[this.items.Length - 1];
			Array.Copy(this.items, 0, newItems, 0, index);
			Array.Copy(this.items, index + 1, newItems, index, this.items.Length - index - 1);
			this.items = newItems;
		}

		public void Insert(int index, IType value)
		{
			IType[] newItems = new IType[this.items.Length + 1];
			if (index > 0) Array.Copy(this.items, 0, newItems, 0, index);
			newItems[index] = value;
			if (this.items.Length - index > 0) Array.Copy(this.items, index, newItems, index + 1, this.items.Length - index);
			this.items = newItems;
		}

		public bool Contains(IType value)
		{
			return Array.IndexOf(this.items, value, 0, this.items.Length) != -1;
		}

		public int IndexOf(IType value)
		{
			return Array.IndexOf(this.items, value, 0, this.items.Length);
		}

		public IType this[int index]
		{
			get { return this.items[index]; }
			set { this.items[index] = value; }
		}

		#endregion

		/// <summary>
		/// Starts as a zero-length array rather than null, so Count, CopyTo and the searches work
		/// before anything is added. Clear restores this state.
		/// </summary>
		private IType[] items = new IType[0];
	}
}
