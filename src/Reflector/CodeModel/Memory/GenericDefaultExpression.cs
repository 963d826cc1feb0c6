/*
 * Holds a generic-argument default expression, identified only by its generic argument. Equality
 * and the hash code both come from that argument, so GenericArgument must be set before either is
 * used.
 */
using System;

using Reflector;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class GenericDefaultExpression : Expression, IGenericDefaultExpression
	{
		public IGenericArgument GenericArgument
		{
			get
			{
				return this.genericArgument;
			}
			set
			{
				this.genericArgument = value;
			}
		}

		public override bool Equals(object obj)
		{
			if(this == obj)
				return true;

			IGenericDefaultExpression instance = obj as IGenericDefaultExpression;
			// Any IGenericDefaultExpression with an equal argument counts as equal, whatever its
			// concrete class.
			return (instance != null) ? this.GenericArgument.Equals(instance.GenericArgument) : false;
		}
		public override int GetHashCode()
		{
			return this.GenericArgument.GetHashCode();
		}
		public override string ToString()
		{
			return "typeof(" + this.GenericArgument.ToString() + ")";
		}

		private IGenericArgument genericArgument;
	}
}
