/*
 * Stands for a generic parameter by its position in an owner's generic argument list and resolves
 * to the type stored there. Text and ordering both go through that resolution.
 */
using System;
using Internal;
using App.Metadata;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class GenericArgument : IGenericArgument, IType, IComparable
	{
		private IGenericArgumentProvider owner;
		private int position;

		public IType Resolve()
		{
			// Owner must be set first, or this access throws.
			return this.owner.GenericArguments[this.position];
		}

		public IGenericArgumentProvider Owner
		{
			get
			{
				return this.owner;
			}
			set
			{
				this.owner = value;
			}
		}

		public int Position
		{
			get
			{
				return this.position;
			}
			set
			{
				this.position = value;
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IType type = obj as IType;
			if (type != null)
			{
				return AssemblyUtilities.TypeEquals(this, type);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Only the position is hashed, so arguments at the same position under different
			// owners share a hash code.
			int num = this.Position;
			return num.GetHashCode();
		}

		public override string ToString()
		{
			IType type = this.Resolve();
			if (type != null)
			{
				return type.ToString();
			}
			// '?' is written when the owner's entry at this position is null.
			return "?";
		}

		public int CompareTo(object obj)
		{
			if (this == obj)
			{
				return 0;
			}
			IGenericArgument genericArgument = obj as IGenericArgument;
			if (genericArgument != null)
			{
				IType type = this.Resolve();
				IType type2 = genericArgument.Resolve();
				return type.CompareTo(type2);
			}
			return -1;
		}
	}
}
