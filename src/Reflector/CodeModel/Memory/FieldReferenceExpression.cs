/*
 * Represents access to a field through a target expression. Two such expressions are equal when
 * both the field and the target match, and one prints as target::field.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	[SmartAssembly.SmartExceptionsCore.TypeId(869)]
    public sealed class FieldReferenceExpression : Expression, IFieldReferenceExpression
	{
		private IFieldReference field;

		public IFieldReference Field
		{
			get { return this.field; }
			set { if (this.field != value) this.field = value; }
		}

		private IExpression target;

		public IExpression Target
		{
			get { return this.target; }
			set { if (this.target != value) this.target = value; }
		}

		public override bool Equals(object obj)
		{
			if (this == obj) return true;
			IFieldReferenceExpression other = obj as IFieldReferenceExpression;
			if (other != null)
			{
				if (!this.Field.Equals(other.Field)) return false;
				return this.Target.Equals(other.Target);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Hashing only the field keeps equal expressions, which need matching fields, on the
			// same hash; a null field yields zero.
			if (this.Field == null) return 0;
			return this.Field.GetHashCode();
		}

		public override string ToString()
		{
			return this.Target.ToString() + "::" + this.Field.Name;
		}

		public override int StartIlOffset
		{
			get
			{
				// The expression starts where its target starts; a negative target offset falls
				// back to the base class value.
				int offset = this.target.StartIlOffset;
				if (offset >= 0)
				{
					return offset;
				}
				else
				{
					return base.StartIlOffset;
				}
			}
		}
	}
}
