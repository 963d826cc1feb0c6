/*
 * Represents an array type as an element type plus a dimension collection that is created on first
 * read. Equality, ordering and the bracket text come from AssemblyUtilities helpers. The hash
 * reads only the element type, so ElementType must be set before the object goes into a hash
 * table.
 */
using System;
using Internal;
using App.Metadata;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class ArrayType : IArrayType
	{
		public ArrayType()
		{
		}

		private IType type;
		public IType ElementType
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
			}
		}

		private IArrayDimensionCollection dimensions;
		public IArrayDimensionCollection Dimensions
		{
			get
			{
				if (this.dimensions == null)
				{
					this.dimensions = new ArrayDimensionCollection();
				}
				return this.dimensions;
			}
		}

		public override int GetHashCode()
		{
			// Throws while ElementType is still null.
			return this.ElementType.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			
			IType that = obj as IType;
			if (that != null)
			{
				return AssemblyUtilities.TypeEquals(this, that);
			}

			return false;
		}

		public int CompareTo(object obj)
		{
			IArrayType that = obj as IArrayType;
			if (that != null)
			{
				return AssemblyUtilities.CompareTypes(this, that);
			}

			return -1;
		}

		public override string ToString()
		{
			return AssemblyUtilities.GetBrackets(this);
		}
	}
}
