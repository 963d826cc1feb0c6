/*
 * Represents a by-reference type over an element type, printed with a trailing '&'. Ordering
 * compares only element types, and any object that is not a reference type sorts as -1. Equality
 * uses AssemblyUtilities.TypeEquals, and the hash needs the element type set.
 */
using System;
using Internal;
using App.Metadata;

namespace Reflector.CodeModel.Memory
{
	public sealed class ReferenceType : IReferenceType
	{
		private IType type;
		public IType ElementType
		{
			get
			{
				return this.type;
			}
			set
			{
				if (this.type != value)
				{
					this.type = value;
				}
			}
		}

		public override bool Equals(object obj)
		{
			IType that = obj as IType;
			if (that != null)
			{
				return AssemblyUtilities.TypeEquals(this, that);
			}

			return false;
		}

		public override int GetHashCode()
		{
			return this.type.GetHashCode();
		}
		
		public override string ToString()
		{
			return this.type.ToString() + '&';
		}

		public int CompareTo(object obj)
		{
			IReferenceType that = obj as IReferenceType;
			if (that != null)
			{
				return this.type.CompareTo(that.ElementType);
			}
			return -1;
		}
	}
}
