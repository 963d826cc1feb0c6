/*
 * Keeps an ordered list of ICustomAttribute values in a plain array that is never resized in
 * place. Every change of length builds a new array and assigns it to customAttributes as its last
 * step, so a copy that throws leaves the old contents. An enumerator taken earlier keeps walking
 * the array it started on: later structural changes are neither seen nor reported, while indexer
 * writes land in that same array.
 */
namespace Reflector.CodeModel.Memory
{
	using System;
	using System.Collections;

	public sealed class CustomAttributeCollection : ICustomAttributeCollection
	{
		public IEnumerator GetEnumerator()
		{
			return this.customAttributes.GetEnumerator();
		}

		public int Count
		{
			get
			{
				return this.customAttributes.Length;
			}
		}

		public void CopyTo(Array array, int index)
		{
			// Copies all Count elements starting at index, so the target needs that much room
			// after index.
			Array.Copy(this.customAttributes, 0, array, index, this.customAttributes.Length);
		}

		public void CopyTo(ICustomAttribute[] array, int index)
		{
			Array.Copy(this.customAttributes, 0, array, index, this.customAttributes.Length);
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
			this.customAttributes = new ICustomAttribute[0];
		}

		public void Add(ICustomAttribute value)
		{
			// Each call copies every existing element into a fresh array one slot longer; with
			// three elements, count is 3 and value lands in slot 3.
			int count = this.customAttributes.Length;
			ICustomAttribute[] destinationArray = new ICustomAttribute[count + 1];
			Array.Copy(this.customAttributes, 0, destinationArray, 0, count);
			destinationArray[count] = value;
			this.customAttributes = destinationArray;
		}

		public void AddRange(ICollection value)
		{
			int count = this.customAttributes.Length;
			ICustomAttribute[] destinationArray = new ICustomAttribute[count + value.Count];
			Array.Copy(this.customAttributes, 0, destinationArray, 0, count);
			// The source elements must be storable as ICustomAttribute, or this copy throws before
			// the field is replaced.
			value.CopyTo(destinationArray, count);
			this.customAttributes = destinationArray;
		}

		public void Remove(ICustomAttribute value)
		{
			int index = Array.IndexOf(this.customAttributes, value, 0, this.customAttributes.Length);
			if (index >= 0)
			{
				this.RemoveAt(index);
			}
		}

		public void RemoveAt(int index)
		{
			ICustomAttribute[] destinationArray = new ICustomAttribute[this.customAttributes.Length - 1];
			Array.Copy(this.customAttributes, 0, destinationArray, 0, index);
			// Index must lie in 0..Count-1. For [a, b, c] and index 1, the first copy takes a, and
			// this one copies 3 - 1 - 1 = 1 element, c, into slot 1.
			Array.Copy(this.customAttributes, index + 1, destinationArray, index, this.customAttributes.Length - index - 1);
			this.customAttributes = destinationArray;
		}

		public void Insert(int index, ICustomAttribute value)
		{
			ICustomAttribute[] destinationArray = new ICustomAttribute[this.customAttributes.Length + 1];
			if (index > 0)
			{
				Array.Copy(this.customAttributes, 0, destinationArray, 0, index);
			}
			destinationArray[index] = value;
			if (this.customAttributes.Length - index > 0)
			{
				Array.Copy(this.customAttributes, index, destinationArray, index + 1, this.customAttributes.Length - index);
			}
			this.customAttributes = destinationArray;
		}

		public bool Contains(ICustomAttribute value)
		{
			return !(Array.IndexOf(this.customAttributes, value, 0, this.customAttributes.Length) == -1);
		}

		public int IndexOf(ICustomAttribute value)
		{
			return Array.IndexOf(this.customAttributes, value, 0, this.customAttributes.Length);
		}

		public ICustomAttribute this[int index]
		{
			get
			{
				return this.customAttributes[index];
			}
			set
			{
				this.customAttributes[index] = value;
			}
		}
		private ICustomAttribute[] customAttributes = new ICustomAttribute[0];
		public CustomAttributeCollection()
		{
		}
	}
}
