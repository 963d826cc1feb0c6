/*
 * Holds IAssembly items in an untyped ArrayList and forwards counting, copying, synchronization
 * and list operations to it.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class AssemblyCollection : IAssemblyCollection
	{
		private ArrayList list = new ArrayList(0);

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		public int Count
		{
			get
			{
				return list.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			list.CopyTo(array, index);
		}

		public void CopyTo(IAssembly[] array, int index)
		{
			list.CopyTo(array, index);
		}

		public bool IsSynchronized
		{
			get
			{
				return list.IsSynchronized;
			}
		}

		public object SyncRoot
		{
			get
			{
				return list.SyncRoot;
			}
		}

		public void Clear()
		{
			// Removes items one at a time from the end through RemoveAt, so the indices still to
			// visit never shift. An empty list skips the loop.
			for (int i = list.Count - 1; i >= 0; i--)
			{
				RemoveAt(i);
			}
		}

		public void Add(IAssembly value)
		{
			list.Add(value);
		}

		public void AddRange(ICollection value)
		{
			// Accepts any ICollection without type checks, but the indexer casts back to
			// IAssembly. A non-assembly item added here throws InvalidCastException when it is
			// read.
			list.AddRange(value);
		}

		public void Remove(IAssembly value)
		{
			list.Remove(value);
		}

		public void RemoveAt(int index)
		{
			list.RemoveAt(index);
		}

		public void Insert(int index, IAssembly value)
		{
			list.Insert(index, value);
		}

		public bool Contains(IAssembly value)
		{
			return list.Contains(value);
		}

		public int IndexOf(IAssembly value)
		{
			return list.IndexOf(value);
		}

		public IAssembly this[int index]
		{
			get
			{
				return (IAssembly)list[index];
			}
			set
			{
				list[index] = value;
			}
		}
	}
}
