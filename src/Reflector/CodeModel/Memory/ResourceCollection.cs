/*
 * An array-backed list of resources that replaces its whole array on every change, so the array is
 * always exactly Count long. An enumerator already taken keeps walking the array it started on,
 * while adds, removes and inserts build a new array and swap it in.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	public sealed class ResourceCollection : IResourceCollection, System.Collections.ICollection, System.Collections.IEnumerable
	{
		private IResource[] items = new IResource[0];

		public int Count
		{
			get
			{
				return items.Length;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public object SyncRoot => this;

		public IResource this[int index]
		{
			get
			{
				return items[index];
			}
			set
			{
				items[index] = value;
			}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public void CopyTo(Array array, int index)
		{
			Array.Copy(items, 0, array, index, items.Length);
		}

		public void CopyTo(IResource[] array, int index)
		{
			Array.Copy(items, 0, array, index, items.Length);
		}

		public void Clear()
		{
			items = new IResource[0];
		}

		public void Add(IResource value)
		{
			int count = items.Length;
			IResource[] array = new IResource[count + 1];
			Array.Copy(items, 0, array, 0, count);
			array[count] = value;
			items = array;
		}

		public void AddRange(System.Collections.ICollection value)
		{
			int count = items.Length;
			IResource[] array = new IResource[count + value.Count];
			Array.Copy(items, 0, array, 0, count);
			value.CopyTo(array, count);
			items = array;
		}

		/// <summary>
		/// Removes only the first match found by Array.IndexOf; a value that is not present leaves
		/// the collection unchanged.
		/// </summary>
		public void Remove(IResource value)
		{
			int index = Array.IndexOf(items, value, 0, items.Length);
			if (index >= 0)
			{
				RemoveAt(index);
			}
		}

		public void RemoveAt(int index)
		{
			IResource[] array = new IResource[items.Length - 1];
			Array.Copy(items, 0, array, 0, index);
			Array.Copy(items, index + 1, array, index, items.Length - index - 1);
			items = array;
		}

		/// <summary>
		/// Takes an index from 0 through Count; for items [a, b] and index 1 the result is [a,
		/// value, b], and the two guarded copies cover inserts at the front and at the end.
		/// </summary>
		public void Insert(int index, IResource value)
		{
			IResource[] array = new IResource[items.Length + 1];
			if (index > 0)
			{
				Array.Copy(items, 0, array, 0, index);
			}
			array[index] = value;
			if (items.Length - index > 0)
			{
				Array.Copy(items, index, array, index + 1, items.Length - index);
			}
			items = array;
		}

		public bool Contains(IResource value)
		{
			return Array.IndexOf(items, value, 0, items.Length) != -1;
		}

		public int IndexOf(IResource value)
		{
			return Array.IndexOf(items, value, 0, items.Length);
		}
	}

}
