/*
 * Holds an ordered list of variable declarations in an array sized exactly to its contents. Any
 * change to the number of items builds a new array and replaces the field, while the indexer
 * setter writes into the current array in place. Enumerators keep the array they started with, and
 * Contains, IndexOf and Remove find items through Array.IndexOf, which uses Equals.
 */
using System;
using System.Collections;

namespace Reflector.CodeModel.Memory
{
	public sealed class VariableDeclarationCollection : IVariableDeclarationCollection
	{
		public VariableDeclarationCollection()
		{
		}

        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)variableDeclarations).GetEnumerator();
        }

        public int Count
        {
            // The array is never larger than needed, so its length is the item count.
            get { return variableDeclarations.Length; }
        }

        public void CopyTo(Array array, int index)
        {
            // Copies all declarations into array starting at index; a target that is too short
            // makes Array.Copy throw.
            Array.Copy(variableDeclarations, 0, array, index, variableDeclarations.Length);
        }

        public void CopyTo(IVariableDeclaration[] array, int index)
        {
            Array.Copy(variableDeclarations, 0, array, index, variableDeclarations.Length);
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

		public void Clear()
		{
			// Swaps in a new empty array instead of clearing the old one.
			this.variableDeclarations = new IVariableDeclaration[0];
		}

		public void Add(IVariableDeclaration value)
		{
			// Example: two declarations give a three-slot array, slots 0 and 1 copied, value
			// stored in slot 2.
			int index = this.variableDeclarations.Length;
			IVariableDeclaration[] variableDeclarations = new IVariableDeclaration[index + 1];
			Array.Copy(this.variableDeclarations, 0, variableDeclarations, 0, index);

			variableDeclarations[index] = value;
			this.variableDeclarations = variableDeclarations;
		}

		public void AddRange(ICollection value)
		{
			int index = this.variableDeclarations.Length;

			IVariableDeclaration[] variableDeclarations = new IVariableDeclaration[index + value.Count];
			Array.Copy(this.variableDeclarations, 0, variableDeclarations, 0, index);
			// The other collection's items are copied in after the existing ones; its Count sets
			// the new size.
			value.CopyTo(variableDeclarations, index);

			this.variableDeclarations = variableDeclarations;
		}

		public void Remove(IVariableDeclaration value)
		{
			// A missing value gives -1 and nothing is removed; only the first equal entry is
			// removed.
			int index = Array.IndexOf(this.variableDeclarations, value, 0, this.variableDeclarations.Length);
			if (index >= 0)
			{
				RemoveAt(index);
			}
		}

		public void RemoveAt(int index)
		{
			// index must lie in 0 to Count - 1. For four items and index 0 nothing is copied
			// before it, and three items move from 1 to 0. An empty collection asks for length -1,
			// and the allocation throws.
			IVariableDeclaration[] variableDeclarations = new IVariableDeclaration[this.variableDeclarations.Length - 1];
			Array.Copy(this.variableDeclarations, 0, variableDeclarations, 0, index);
			Array.Copy(this.variableDeclarations, index + 1, variableDeclarations, index, this.variableDeclarations.Length - index - 1);
			this.variableDeclarations = variableDeclarations;
		}

		public void Insert(int index, IVariableDeclaration value)
		{
			IVariableDeclaration[] variableDeclarations = new IVariableDeclaration[this.variableDeclarations.Length + 1];
			// Accepts index from 0 to Count; at Count the second copy is skipped and value is
			// appended.
			if (index > 0) Array.Copy(this.variableDeclarations, 0, variableDeclarations, 0, index);
			variableDeclarations[index] = value;
			if (this.variableDeclarations.Length - index > 0) Array.Copy(this.variableDeclarations, index, variableDeclarations, index + 1, this.variableDeclarations.Length - index);
			this.variableDeclarations = variableDeclarations;
		}

		public bool Contains(IVariableDeclaration value)
		{
			// True when Array.IndexOf finds an equal entry anywhere in the array.
			return ! (Array.IndexOf(this.variableDeclarations, value, 0, this.variableDeclarations.Length) == -1);
		}

		public int IndexOf(IVariableDeclaration value)
		{
			return Array.IndexOf(this.variableDeclarations, value, 0, this.variableDeclarations.Length);
		}

		public IVariableDeclaration this[int index]
		{
			get { return this.variableDeclarations[index]; }
			// Replaces an element in place without making a new array.
			set { this.variableDeclarations[index] = value; }
		}

		/// <summary>
		/// Initialized empty and only ever replaced with another array, so it is never null.
		/// </summary>
		private IVariableDeclaration[] variableDeclarations = new IVariableDeclaration[0];
	}
}
