/*
 * Keeps IParameterDeclaration values in order in a fixed-length array and rebuilds it on each
 * insertion or removal. Every rebuild allocates the new size, copies the kept elements around the
 * changed slot, and assigns the field only at the end, so a failure partway leaves the collection
 * as it was. Count is the array length, and searches use Array.IndexOf with Equals.
 */
namespace Reflector.CodeModel.Memory
{
	using System;
	using System.Collections;

	public sealed class ParameterDeclarationCollection : IParameterDeclarationCollection
	{
		public IEnumerator GetEnumerator()
		{
			return this.parameters.GetEnumerator();
		}

		public int Count
		{
			get
			{
				return this.parameters.Length;
			}
		}

		public void CopyTo(Array array, int index)
		{
			// The untyped overload lets Array.Copy check the target's element type, and an
			// incompatible array makes it throw.
			Array.Copy(this.parameters, 0, array, index, this.parameters.Length);
		}

		public void CopyTo(IParameterDeclaration[] array, int index)
		{
			Array.Copy(this.parameters, 0, array, index, this.parameters.Length);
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
			this.parameters = new IParameterDeclaration[0];
		}

		public void Add(IParameterDeclaration value)
		{
			int count = this.parameters.Length;
			IParameterDeclaration[] destinationArray = new IParameterDeclaration[count + 1];
			Array.Copy(this.parameters, 0, destinationArray, 0, count);
			destinationArray[count] = value;
			this.parameters = destinationArray;
		}

		public void AddRange(ICollection value)
		{
			int count = this.parameters.Length;
			IParameterDeclaration[] destinationArray = new IParameterDeclaration[count + value.Count];
			Array.Copy(this.parameters, 0, destinationArray, 0, count);
			value.CopyTo(destinationArray, count);
			this.parameters = destinationArray;
		}

		public void Remove(IParameterDeclaration value)
		{
			int index = Array.IndexOf(this.parameters, value, 0, this.parameters.Length);
			// A missing value gives -1 and is ignored rather than raising an error.
			if (index >= 0)
			{
				this.RemoveAt(index);
			}
		}

		public void RemoveAt(int index)
		{
			// On an empty collection the requested length is -1, and the allocation throws.
			IParameterDeclaration[] destinationArray = new IParameterDeclaration[this.parameters.Length - 1];
			Array.Copy(this.parameters, 0, destinationArray, 0, index);
			Array.Copy(this.parameters, index + 1, destinationArray, index, this.parameters.Length - index - 1);
			this.parameters = destinationArray;
		}

		public void Insert(int index, IParameterDeclaration value)
		{
			IParameterDeclaration[] destinationArray = new IParameterDeclaration[this.parameters.Length + 1];
			// Skips the leading copy when inserting at slot 0; the check below likewise skips the
			// trailing copy when index equals Count, which appends.
			if (index > 0)
			{
				Array.Copy(this.parameters, 0, destinationArray, 0, index);
			}
			destinationArray[index] = value;
			if (this.parameters.Length - index > 0)
			{
				Array.Copy(this.parameters, index, destinationArray, index + 1, this.parameters.Length - index);
			}
			this.parameters = destinationArray;
		}

		public bool Contains(IParameterDeclaration value)
		{
			return !(Array.IndexOf(this.parameters, value, 0, this.parameters.Length) == -1);
		}

		public int IndexOf(IParameterDeclaration value)
		{
			return Array.IndexOf(this.parameters, value, 0, this.parameters.Length);
		}

		public IParameterDeclaration this[int index]
		{
			get
			{
				// Reads straight from the array, so an index outside 0..Count-1 throws
				// IndexOutOfRangeException.
				return this.parameters[index];
			}
			set
			{
				this.parameters[index] = value;
			}
		}
		private IParameterDeclaration[] parameters = new IParameterDeclaration[0];
		public ParameterDeclarationCollection()
		{
		}
	}
}
