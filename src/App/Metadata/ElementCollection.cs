/*
 * Holds child markup elements in the order they were added, with access by position and the
 * ICollection members passed through to the list.
 */
using System;
using System.Collections;

namespace App.Metadata
{
	internal sealed class ElementCollection : ICollection, IEnumerable
	{
		private ArrayList items = new ArrayList(0);

		public void Add(MarkupElement value)
		{
			this.items.Add(value);
		}

		public MarkupElement this[int index]
		{
			get
			{
				// An index outside 0..Count-1 throws from the list; the cast holds because Add
				// accepts only elements.
				return (MarkupElement)this.items[index];
			}
		}

		public IEnumerator GetEnumerator()
		{
			return this.items.GetEnumerator();
		}

		public int Count
		{
			get
			{
				return this.items.Count;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return this.items.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return this.items.SyncRoot;
			}
		}

		public void CopyTo(Array array, int index)
		{
			this.items.CopyTo(array, index);
		}
	}
}
