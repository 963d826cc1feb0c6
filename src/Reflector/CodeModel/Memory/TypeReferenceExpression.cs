/*
 * Represents a reference to a type used as an expression. Two such expressions are equal when
 * their types are equal, and one prints as the type's name alone.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	[SmartAssembly.SmartExceptionsCore.TypeId(952)]
    public sealed class TypeReferenceExpression : Expression, ITypeReferenceExpression
	{
		private ITypeReference type;
		public ITypeReference Type
		{
			get { return this.type; }
			set { if (this.type != value) this.type = value; }
		}

		public override bool Equals(object obj)
		{
			if (this == obj) return true;
			ITypeReferenceExpression other = obj as ITypeReferenceExpression;
			if (other != null)
			{
				return this.Type.Equals(other.Type);
			}
			return false;
		}

        public override int GetHashCode()
        {
            // A null type hashes to zero instead of throwing.
            if(this.Type != null)
                return this.Type.GetHashCode();
            return 0;
        }

        public override string ToString()
        {
            return this.Type.Name;
        }
	}
}
