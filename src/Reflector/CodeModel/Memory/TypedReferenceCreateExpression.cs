/*
 * Models creating a typed reference from a single operand expression. Equality and hashing rely on
 * the operand alone, and the start offset is the earlier non-negative value of the expression's
 * own offset and the operand's.
 */
namespace Reflector.CodeModel.Memory
{
	public sealed class TypedReferenceCreateExpression : Expression, ITypedReferenceCreateExpression
	{
		private IExpression expression;

		#region ITypedReferenceCreateExpression Members

		public IExpression Expression
		{
			get
			{
				return this.expression;
			}
			set
			{
				this.expression = value;
			}
		}

		#endregion

		#region Object Overrides and Operators

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}

			ITypedReferenceCreateExpression expression = obj as ITypedReferenceCreateExpression;
			if (expression != null)
			{
				return this.Expression.Equals(expression.Expression);
			}

			return false;
		}

		public override int GetHashCode()
		{
			return this.Expression.GetHashCode();
		}

		#endregion

		#region IHasIlOffset Members

		public override int StartIlOffset
		{
			get
			{
				int result = base.StartIlOffset;
				// A negative offset counts as unknown, so the operand's offset wins when the base
				// is negative, or when it is non-negative and smaller. For example, base 10 and
				// operand 2 gives 2, and base -1 and operand 5 gives 5.
				int expression = this.expression.StartIlOffset;
				if (result < 0 || (expression >= 0 && expression < result))
				{
					result = expression;
				}
				return result;
			}
		}

		#endregion
	}
}
