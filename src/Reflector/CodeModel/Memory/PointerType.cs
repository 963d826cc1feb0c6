/*
 * Represents a pointer over an element type. Its text appends '*' to the element's text, ordering
 * compares element types, and equality goes through AssemblyUtilities.TypeEquals. The hash, the
 * text and the ordering all read the element type, so it must be set first.
 */
using System;
using Internal;
using App.Metadata;

namespace Reflector.CodeModel.Memory
{
	public sealed class PointerType : IPointerType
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
		
		public int CompareTo(object obj)
		{
			IPointerType that = obj as IPointerType;
			if (that != null)
			{
				return this.type.CompareTo(that.ElementType);
			}
			
			return -1;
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
			return this.type.ToString() + '*';
		}
	}
}
