/*
 * Holds type references in an array sized exactly to its contents. Each change in size produces a
 * replacement array and leaves any earlier array and its enumerators untouched. Removal by value
 * delegates to RemoveAt after locating the element.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class TypeReferenceCollection : ITypeReferenceCollection	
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

		public void CopyTo(ITypeReference[] array, int index)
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

		#region ITypeReferenceCollection Members

		public void Clear()
		{
			this.items = new ITypeReference[0];
		}

		/// <summary>
		/// Appends by allocating Count + 1 slots, copying the existing elements, and writing value
		/// into the last slot. From three items, the new array has four, and value lands at index
		/// 3.
		/// </summary>
		public void Add(ITypeReference value)
		{
			int index = this.items.Length;
			ITypeReference[] newItems = new ITypeReference[index + 1];
			Array.Copy(this.items, 0, newItems, 0, index);
			newItems[index] = value;
			this.items = newItems;
		}

		/// <summary>
		/// Sizes the new array as the current length plus value.Count. value.CopyTo then fills from
		/// the old length onward.
		/// </summary>
		public void AddRange(ICollection value)
		{
			int index = this.items.Length;
			ITypeReference[] newItems = new ITypeReference[index + value.Count];
			Array.Copy(this.items, 0, newItems, 0, index);
			value.CopyTo(newItems, index);
			this.items = newItems;
		}

		/// <summary>
		/// Finds the first element equal to value and removes it. Duplicates beyond the first
		/// remain in the collection.
		/// </summary>
		public void Remove(ITypeReference value)
		{
			int index = Array.IndexOf(this.items, value, 0, this.items.Length);
			if (index >= 0) this.RemoveAt(index);
		}

		public void RemoveAt(int index)
		{
			ITypeReference[] newItems = new ITypeReference[this.items.Length - 1];
			Array.Copy(this.items, 0, newItems, 0, index);
			Array.Copy(this.items, index + 1, newItems, index, this.items.Length - index - 1);
			this.items = newItems;
		}

		public void Insert(int index, ITypeReference value)
		{
			ITypeReference[] newItems = new ITypeReference[this.items.Length + 1];
			if (index > 0) Array.Copy(this.items, 0, newItems, 0, index);
			newItems[index] = value;
			if (this.items.Length - index > 0) Array.Copy(this.items, index, newItems, index + 1, this.items.Length - index);
			this.items = newItems;
		}

		public bool Contains(ITypeReference value)
		{
			return Array.IndexOf(this.items, value, 0, this.items.Length) != -1;
		}

		public int IndexOf(ITypeReference value)
		{
			return Array.IndexOf(this.items, value, 0, this.items.Length);
		}

		public ITypeReference this[int index]
		{
			get { return this.items[index]; }
			set { this.items[index] = value; }
		}

		#endregion

		/// <summary>
		/// Initialised to an empty array so that every member can read Length without a null check.
		/// </summary>
		private ITypeReference[] items = new ITypeReference[0];
	}
}
