/*
 * Stores IMethodReference values in order in an array that is swapped for a new one on every
 * change of length and never grown in place. Add, AddRange, Insert and RemoveAt copy the old and
 * new elements into a fresh array before assigning it. Remove locates the first equal element and
 * passes its index to RemoveAt, and Contains and IndexOf share the same Array.IndexOf search.
 */
namespace Reflector.CodeModel.Memory
{
	using System;
	using System.Collections;

	public sealed class MethodReferenceCollection : IMethodReferenceCollection
	{
		public IEnumerator GetEnumerator()
		{
			return this.methods.GetEnumerator();
		}

		public int Count
		{
			get
			{
				return this.methods.Length;
			}
		}

		public void CopyTo(Array array, int index)
		{
			Array.Copy(this.methods, 0, array, index, this.methods.Length);
		}

		public void CopyTo(IMethodReference[] array, int index)
		{
			Array.Copy(this.methods, 0, array, index, this.methods.Length);
		}

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		public void Clear()
		{
			// Replaces the array instead of clearing its slots, so enumerators already running
			// keep the old elements.
			this.methods = new IMethodReference[0];
		}

		public void Add(IMethodReference value)
		{
			int count = this.methods.Length;
			IMethodReference[] destinationArray = new IMethodReference[count + 1];
			Array.Copy(this.methods, 0, destinationArray, 0, count);
			destinationArray[count] = value;
			this.methods = destinationArray;
		}

		public void AddRange(ICollection value)
		{
			int count = this.methods.Length;
			// With two references held and a value collection of three, a five-slot array is
			// built: slots 0-1 keep the old references and value fills slots 2-4.
			IMethodReference[] destinationArray = new IMethodReference[count + value.Count];
			Array.Copy(this.methods, 0, destinationArray, 0, count);
			value.CopyTo(destinationArray, count);
			this.methods = destinationArray;
		}

		public void Remove(IMethodReference value)
		{
			int index = Array.IndexOf(this.methods, value, 0, this.methods.Length);
			if (index >= 0)
			{
				this.RemoveAt(index);
			}
		}

		public void RemoveAt(int index)
		{
			IMethodReference[] destinationArray = new IMethodReference[this.methods.Length - 1];
			Array.Copy(this.methods, 0, destinationArray, 0, index);
			Array.Copy(this.methods, index + 1, destinationArray, index, this.methods.Length - index - 1);
			this.methods = destinationArray;
		}

		public void Insert(int index, IMethodReference value)
		{
			IMethodReference[] destinationArray = new IMethodReference[this.methods.Length + 1];
			if (index > 0)
			{
				Array.Copy(this.methods, 0, destinationArray, 0, index);
			}
			destinationArray[index] = value;
			if (this.methods.Length - index > 0)
			{
				Array.Copy(this.methods, index, destinationArray, index + 1, this.methods.Length - index);
			}
			this.methods = destinationArray;
		}

		public bool Contains(IMethodReference value)
		{
			return !(Array.IndexOf(this.methods, value, 0, this.methods.Length) == -1);
		}

		public int IndexOf(IMethodReference value)
		{
			return Array.IndexOf(this.methods, value, 0, this.methods.Length);
		}

		public IMethodReference this[int index]
		{
			get
			{
				return this.methods[index];
			}
			set
			{
				// Unlike the other changes, this writes into the current array in place, so an
				// enumerator over this array sees the new value.
				this.methods[index] = value;
			}
		}
		private IMethodReference[] methods = new IMethodReference[0];
		public MethodReferenceCollection()
		{
		}
	}
}
