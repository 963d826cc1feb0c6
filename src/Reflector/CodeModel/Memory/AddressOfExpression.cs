/*
 * Models taking the address of one operand expression; Equals and GetHashCode defer to the
 * operand, and ToString renders "&(operand)".
 */
namespace Reflector.CodeModel.Memory
{
	using System;

	public sealed class AddressOfExpression : Expression, IAddressOfExpression, IExpression, IHasIlOffset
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
			// Any IAddressOfExpression with an equal operand counts as equal, even from another
			// implementation, but a dereference of the same operand does not.
			IAddressOfExpression expression = obj as IAddressOfExpression;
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
			return ("&(" + this.Expression.ToString() + ")");
		}

		public override int StartIlOffset
		{
			get
			{
				// Prefers the operand's offset; a negative value falls back to this node's own
				// IlOffset.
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
