/*
 * Holds markup attributes in insertion order, with a linear lookup by name.
 */
using System;
using System.Collections;

namespace App.Metadata
{
	internal sealed class AttributeCollection : ICollection, IEnumerable
	{
		/// <summary>
		/// Starts with zero capacity and grows as attributes are added.
		/// </summary>
		private ArrayList items = new ArrayList(0);

		public void Add(MarkupAttribute value)
		{
			this.items.Add(value);
		}

		/// <summary>
		/// Returns the first attribute whose name matches exactly, with case counted. With
		/// duplicate names, later ones are reachable only by enumerating, and a missing name gives
		/// null.
		/// </summary>
		public MarkupAttribute this[string name]
		{
			get
			{
				for (int i = 0; i < this.items.Count; i++)
				{
					MarkupAttribute attribute = (MarkupAttribute)this.items[i];
					if (attribute.Name == name)
					{
						return attribute;
					}
				}
				return null;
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
