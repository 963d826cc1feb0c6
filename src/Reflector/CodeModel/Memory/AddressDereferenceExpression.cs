/*
 * Models a dereference of one operand expression. Equality and hashing defer to the operand,
 * ToString renders "*(operand)", and StartIlOffset takes the operand's offset when that offset is
 * set.
 */
namespace Reflector.CodeModel.Memory
{
	using System;

	public sealed class AddressDereferenceExpression : Expression, IAddressDereferenceExpression, IExpression, IHasIlOffset
	{
		private IExpression m_expression;

		public IExpression Expression
		{
			get
			{
				return this.m_expression;
			}
			set
			{
				if (this.m_expression != value)
				{
					this.m_expression = value;
				}
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IAddressDereferenceExpression expression = obj as IAddressDereferenceExpression;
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

		public override string ToString()
		{
			return ("*(" + this.Expression.ToString() + ")");
		}

		public override int StartIlOffset
		{
			get
			{
				// A negative operand offset is one of the markers in OffsetConstants, so this
				// node's own IlOffset is used instead; for example an operand offset of -1 and an
				// own offset of 12 give 12.
				int startIlOffset = this.m_expression.StartIlOffset;
				if (startIlOffset < 0)
				{
					startIlOffset = base.StartIlOffset;
				}
				return startIlOffset;
			}
		}
	}
}
