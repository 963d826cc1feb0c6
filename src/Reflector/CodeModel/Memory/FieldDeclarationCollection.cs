/*
 * Holds field declarations in a plain array that starts empty and is replaced by a freshly sized
 * copy whenever an element is added, inserted, removed or cleared. The array length is therefore
 * the count, and there is no spare capacity. Lookups and removal by value go through
 * Array.IndexOf, and the positional methods share one zero-based index range.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class FieldDeclarationCollection : IFieldDeclarationCollection	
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

		public void CopyTo(IFieldDeclaration[] array, int index)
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

		#region IFieldDeclarationCollection Members

		public void Clear()
		{
			this.items = new IFieldDeclaration[0];
		}

		public void Add(IFieldDeclaration value)
		{
			int index = this.items.Length;
			IFieldDeclaration[] newItems = new IFieldDeclaration[index + 1];
			Array.Copy(this.items, 0, newItems, 0, index);
			newItems[index] = value;
			this.items = newItems;
		}

		public void AddRange(ICollection value)
		{
			int index = this.items.Length;
			IFieldDeclaration[] newItems = new IFieldDeclaration[index + value.Count];
			Array.Copy(this.items, 0, newItems, 0, index);
			value.CopyTo(newItems, index);
			this.items = newItems;
		}

		public void Remove(IFieldDeclaration value)
		{
			int index = Array.IndexOf(this.items, value, 0, this.items.Length);
			if (index >= 0) this.RemoveAt(index);
		}

		/// <summary>
		/// Shifts the tail left by one. For [A,B,C], RemoveAt(1) copies A, then copies C into slot
		/// 1, giving [A,C]. On an empty collection the new length is -1, and the allocation throws.
		/// </summary>
		public void RemoveAt(int index)
		{
			IFieldDeclaration[] newItems = new IFieldDeclaration[this.items.Length - 1];
			Array.Copy(this.items, 0, newItems, 0, index);
			Array.Copy(this.items, index + 1, newItems, index, this.items.Length - index - 1);
			this.items = newItems;
		}

		/// <summary>
		/// Valid indexes run from 0 to Count, where Count appends. The two guards skip copying an
		/// empty head or an empty tail. For [A,B,C], Insert(1,X) copies A, places X, then moves B
		/// and C up one slot to give [A,X,B,C].
		/// </summary>
		public void Insert(int index, IFieldDeclaration value)
		{
			IFieldDeclaration[] newItems = new IFieldDeclaration[this.items.Length + 1];
			if (index > 0) Array.Copy(this.items, 0, newItems, 0, index);
			newItems[index] = value;
			if (this.items.Length - index > 0) Array.Copy(this.items, index, newItems, index + 1, this.items.Length - index);
			this.items = newItems;
		}

		public bool Contains(IFieldDeclaration value)
		{
			return Array.IndexOf(this.items, value, 0, this.items.Length) != -1;
		}

		public int IndexOf(IFieldDeclaration value)
		{
			return Array.IndexOf(this.items, value, 0, this.items.Length);
		}

		public IFieldDeclaration this[int index]
		{
			get { return this.items[index]; }
			set { this.items[index] = value; }
		}

		#endregion

		private IFieldDeclaration[] items = new IFieldDeclaration[0];
	}
}
