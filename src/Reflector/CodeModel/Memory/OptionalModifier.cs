/*
 * Describes a type carrying an optional modifier by pairing the element type with the modifier
 * type reference. Ordering compares the element type first and the modifier second, and the text
 * form puts the modifier after the element type.
 */
using System;
using Internal;
using App.Metadata;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class OptionalModifier : IOptionalModifier, IType, IComparable
	{
		private ITypeReference modifier;
		private IType elementType;

		public ITypeReference Modifier
		{
			get
			{
				return this.modifier;
			}
			set
			{
				if (this.modifier != value)
				{
					this.modifier = value;
				}
			}
		}

		public IType ElementType
		{
			get
			{
				return this.elementType;
			}
			set
			{
				if (this.elementType != value)
				{
					this.elementType = value;
				}
			}
		}

		public int CompareTo(object obj)
		{
			IOptionalModifier optionalModifier = obj as IOptionalModifier;
			if (optionalModifier != null)
			{
				// Both fields must be set before comparing, or these calls throw.
				int num = this.elementType.CompareTo(optionalModifier.ElementType);
				if (num == 0)
				{
					return this.modifier.CompareTo(optionalModifier.Modifier);
				}
				return num;
			}
			return -1;
		}

		public override bool Equals(object obj)
		{
			IType type = obj as IType;
			if (type != null)
			{
				return AssemblyUtilities.TypeEquals(this, type);
			}
			return false;
		}

		/// <summary>
		/// Value hash built from the element type and the modifier, matching Equals.
		/// </summary>
		public override int GetHashCode()
		{
			int elementHash = (this.elementType != null) ? this.elementType.GetHashCode() : 0;
			int modifierHash = (this.modifier != null) ? this.modifier.GetHashCode() : 0;
			// Unset parts count as 0, so with only the element type set the hash equals that
			// type's own hash.
			return elementHash ^ modifierHash;
		}

		public override string ToString()
		{
			// Yields 'E modopt (M)' for element type E and modifier M, and throws if either is
			// unset.
			return this.ElementType.ToString() + " modopt (" + this.Modifier.ToString() + ")";
		}
	}
}
