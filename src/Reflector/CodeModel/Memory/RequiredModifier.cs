/*
 * Describes a type carrying a required modifier by pairing the element type with the modifier type
 * reference. Its text form writes the modifier after the element type.
 */
using System;
using Internal;
using App.Metadata;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class RequiredModifier : IRequiredModifier, IType, IComparable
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
			IRequiredModifier requiredModifier = obj as IRequiredModifier;
			if (requiredModifier != null)
			{
				// Ordering looks at the element type alone, so two required modifiers over the
				// same element type compare as 0 whatever their modifiers.
				return this.ElementType.CompareTo(requiredModifier.ElementType);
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
		/// Hash is derived from the element type and the modifier, so equal instances hash alike.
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
			return this.ElementType.ToString() + " modreq (" + this.Modifier.ToString() + ")";
		}
	}
}
