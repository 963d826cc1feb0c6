/*
 * Maintains type declarations as an exact-length array that is swapped for a new copy whenever the
 * count changes. Positional edits shift neighbours by copying the head and tail into the new
 * array, and by-value edits locate the element first with Array.IndexOf.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class TypeDeclarationCollection : ITypeDeclarationCollection	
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

		public void CopyTo(ITypeDeclaration[] array, int index)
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

		#region ITypeDeclarationCollection Members

		public void Clear()
		{
			this.items = new ITypeDeclaration[0];
		}

		public void Add(ITypeDeclaration value)
		{
			int index = this.items.Length;
			ITypeDeclaration[] newItems = new ITypeDeclaration[index + 1];
			Array.Copy(this.items, 0, newItems, 0, index);
			newItems[index] = value;
			this.items = newItems;
		}

		public void AddRange(ICollection value)
		{
			int index = this.items.Length;
			ITypeDeclaration[] newItems = new ITypeDeclaration[index + value.Count];
			Array.Copy(this.items, 0, newItems, 0, index);
			value.CopyTo(newItems, index);
			this.items = newItems;
		}

		public void Remove(ITypeDeclaration value)
		{
			int index = Array.IndexOf(this.items, value, 0, this.items.Length);
			if (index >= 0) this.RemoveAt(index);
		}

		/// <summary>
		/// For [A,B,C,D], RemoveAt(2) copies A and B, then copies D into slot 2, leaving [A,B,D].
		/// Removing from an empty collection throws at the allocation of length -1.
		/// </summary>
		public void RemoveAt(int index)
		{
			ITypeDeclaration[] newItems = new ITypeDeclaration[this.items.Length - 1];
			Array.Copy(this.items, 0, newItems, 0, index);
			Array.Copy(this.items, index + 1, newItems, index, this.items.Length - index - 1);
			this.items = newItems;
		}

		/// <summary>
		/// The index may equal Count to append. With Count 2, Insert(2,X) skips the tail copy
		/// because 2 - 2 is 0, and the result is [A,B,X].
		/// </summary>
		public void Insert(int index, ITypeDeclaration value)
		{
			ITypeDeclaration[] newItems = new ITypeDeclaration[this.items.Length + 1];
			if (index > 0) Array.Copy(this.items, 0, newItems, 0, index);
			newItems[index] = value;
			if (this.items.Length - index > 0) Array.Copy(this.items, index, newItems, index + 1, this.items.Length - index);
			this.items = newItems;
		}

		public bool Contains(ITypeDeclaration value)
		{
			return Array.IndexOf(this.items, value, 0, this.items.Length) != -1;
		}

		/// <summary>
		/// Returns the position of the first element equal to value, or -1 when there is none.
		/// </summary>
		public int IndexOf(ITypeDeclaration value)
		{
			return Array.IndexOf(this.items, value, 0, this.items.Length);
		}

		public ITypeDeclaration this[int index]
		{
			get { return this.items[index]; }
			set { this.items[index] = value; }
		}

		#endregion

		private ITypeDeclaration[] items = new ITypeDeclaration[0];
	}
}
