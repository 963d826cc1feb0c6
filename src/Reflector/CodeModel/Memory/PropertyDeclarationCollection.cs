/*
 * Stores property declarations in an array whose length equals the count. It rebuilds that array
 * on every size change instead of growing it in place. The ICollection members expose the same
 * array for enumeration and copying, and the typed members add positional and by-value editing on
 * top of it.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class PropertyDeclarationCollection : IPropertyDeclarationCollection	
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

		/// <summary>
		/// Copies all Count elements into the destination, starting at the given index, so the
		/// destination needs that much room past index.
		/// </summary>
		public void CopyTo(Array array, int index)
		{
			Array.Copy(this.items, 0, array, index, this.items.Length);
		}

		public void CopyTo(IPropertyDeclaration[] array, int index)
		{
			Array.Copy(this.items, 0, array, index, this.items.Length);
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		/// <summary>
		/// Returns the collection itself. IsSynchronized reports false, and no member here takes a
		/// lock.
		/// </summary>
		public object SyncRoot
		{
			get { return this; }
		}

		#endregion

		#region IPropertyDeclarationCollection Members

		public void Clear()
		{
			this.items = new IPropertyDeclaration[0];
		}

		public void Add(IPropertyDeclaration value)
		{
			int index = this.items.Length;
			IPropertyDeclaration[] newItems = new IPropertyDeclaration[index + 1];
			Array.Copy(this.items, 0, newItems, 0, index);
			newItems[index] = value;
			this.items = newItems;
		}

		public void AddRange(ICollection value)
		{
			int index = this.items.Length;
			IPropertyDeclaration[] newItems = new IPropertyDeclaration[index + value.Count];
			Array.Copy(this.items, 0, newItems, 0, index);
			value.CopyTo(newItems, index);
			this.items = newItems;
		}

		public void Remove(IPropertyDeclaration value)
		{
			int index = Array.IndexOf(this.items, value, 0, this.items.Length);
			if (index >= 0) this.RemoveAt(index);
		}

		public void RemoveAt(int index)
		{
			IPropertyDeclaration[] newItems = new IPropertyDeclaration[this.items.Length - 1];
			Array.Copy(this.items, 0, newItems, 0, index);
			Array.Copy(this.items, index + 1, newItems, index, this.items.Length - index - 1);
			this.items = newItems;
		}

		public void Insert(int index, IPropertyDeclaration value)
		{
			IPropertyDeclaration[] newItems = new IPropertyDeclaration[this.items.Length + 1];
			if (index > 0) Array.Copy(this.items, 0, newItems, 0, index);
			newItems[index] = value;
			if (this.items.Length - index > 0) Array.Copy(this.items, index, newItems, index + 1, this.items.Length - index);
			this.items = newItems;
		}

		public bool Contains(IPropertyDeclaration value)
		{
			return Array.IndexOf(this.items, value, 0, this.items.Length) != -1;
		}

		public int IndexOf(IPropertyDeclaration value)
		{
			return Array.IndexOf(this.items, value, 0, this.items.Length);
		}

		/// <summary>
		/// The setter writes into the current array without replacing it. An enumerator obtained
		/// earlier therefore sees the change, while an enumerator taken before an Add or Remove
		/// keeps walking the old array.
		/// </summary>
		public IPropertyDeclaration this[int index]
		{
			get { return this.items[index]; }
			set { this.items[index] = value; }
		}

		#endregion

		private IPropertyDeclaration[] items = new IPropertyDeclaration[0];
	}
}
