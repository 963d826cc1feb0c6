/*
 * Keeps method declarations in an exactly sized array. Clear, Add, AddRange, Remove, RemoveAt and
 * Insert each build a new array and assign it to items, while the indexer setter writes into the
 * current one. Enumeration, copying and searching all read that array directly.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class MethodDeclarationCollection : IMethodDeclarationCollection	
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

		public void CopyTo(IMethodDeclaration[] array, int index)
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

		#region IMethodDeclarationCollection Members

		public void Clear()
		{
			this.items = new IMethodDeclaration[0];
		}

		/// <summary>
		/// Each call copies all existing elements into an array one slot longer, so building a
		/// collection of n items with Add copies on the order of n squared elements.
		/// </summary>
		public void Add(IMethodDeclaration value)
		{
			int index = this.items.Length;
			IMethodDeclaration[] newItems = new IMethodDeclaration[index + 1];
			Array.Copy(this.items, 0, newItems, 0, index);
			newItems[index] = value;
			this.items = newItems;
		}

		/// <summary>
		/// The gap after the existing elements is sized from value.Count and then filled by
		/// value.CopyTo at that offset, so the count must match what CopyTo writes.
		/// </summary>
		public void AddRange(ICollection value)
		{
			int index = this.items.Length;
			IMethodDeclaration[] newItems = new IMethodDeclaration[index + value.Count];
			Array.Copy(this.items, 0, newItems, 0, index);
			value.CopyTo(newItems, index);
			this.items = newItems;
		}

		/// <summary>
		/// Array.IndexOf matches by Equals and returns only the first hit, so one call removes one
		/// duplicate. An absent value leaves the collection unchanged.
		/// </summary>
		public void Remove(IMethodDeclaration value)
		{
			int index = Array.IndexOf(this.items, value, 0, this.items.Length);
			if (index >= 0) this.RemoveAt(index);
		}

		public void RemoveAt(int index)
		{
			IMethodDeclaration[] newItems = new IMethodDeclaration[this.items.Length - 1];
			Array.Copy(this.items, 0, newItems, 0, index);
			Array.Copy(this.items, index + 1, newItems, index, this.items.Length - index - 1);
			this.items = newItems;
		}

		public void Insert(int index, IMethodDeclaration value)
		{
			IMethodDeclaration[] newItems = new IMethodDeclaration[this.items.Length + 1];
			if (index > 0) Array.Copy(this.items, 0, newItems, 0, index);
			newItems[index] = value;
			if (this.items.Length - index > 0) Array.Copy(this.items, index, newItems, index + 1, this.items.Length - index);
			this.items = newItems;
		}

		public bool Contains(IMethodDeclaration value)
		{
			return Array.IndexOf(this.items, value, 0, this.items.Length) != -1;
		}

		public int IndexOf(IMethodDeclaration value)
		{
			return Array.IndexOf(this.items, value, 0, this.items.Length);
		}

		public IMethodDeclaration this[int index]
		{
			get { return this.items[index]; }
			set { this.items[index] = value; }
		}

		#endregion

		private IMethodDeclaration[] items = new IMethodDeclaration[0];
	}
}
