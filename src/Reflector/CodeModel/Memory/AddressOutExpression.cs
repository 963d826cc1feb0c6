/*
 * Models passing one operand expression as an out argument, rendered "out operand"; equality and
 * hashing defer to the operand.
 */
namespace Reflector.CodeModel.Memory
{
	using System;

	public sealed class AddressOutExpression : Expression, IAddressOutExpression, IExpression, IHasIlOffset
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
			IAddressOutExpression expression = obj as IAddressOutExpression;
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
			// No parentheses are added, so an operand "x" renders as "out x".
			return ("out " + this.Expression.ToString());
		}

		public override int StartIlOffset
		{
			get
			{
				// The operand's offset wins when it is non-negative; otherwise this node's own
				// IlOffset is returned, which may itself be a negative marker.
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
