/*
 * Models a throw statement whose thrown expression may be null, in which case ToString writes
 * "throw ;". Equality and hashing both accept a null expression, and the start offset merges the
 * statement's own offset with the expression's.
 */
namespace Reflector.CodeModel.Memory
{
	public sealed class ThrowExceptionStatement : Statement, IThrowExceptionStatement
	{
		private IExpression expression;

		#region IThrowExceptionStatement Members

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

			IThrowExceptionStatement statement = obj as IThrowExceptionStatement;
			if (statement != null)
			{
				// Two statements match when both expressions are null or the expressions are
				// equal; null on only one side is a mismatch.
				if (this.Expression != null)
				{
					if (!this.Expression.Equals(statement.Expression))
					{
						return false;
					}
				}
				else if (statement.Expression != null)
				{
					return false;
				}
				return true;
			}

			return false;
		}

		public override int GetHashCode()
		{
			return (this.Expression != null) ? this.Expression.GetHashCode() : 0;
		}

		public override string ToString()
		{
			using (System.IO.StringWriter output = new System.IO.StringWriter())
			{
				output.Write("throw ");
				if (this.Expression != null)
				{
					output.Write(this.Expression.ToString());
				}
				output.Write(";");
				output.WriteLine();

				return output.ToString();
			}

		}

		#endregion

		#region IHasIlOffset Members

		public override int StartIlOffset
		{
			get
			{
				// A negative offset counts as unknown, so the expression's offset replaces the
				// base offset when the base is negative, or when the expression's offset is
				// non-negative and earlier. For example, base 12 and expression 4 gives 4, base -1
				// and expression 4 gives 4, and base 12 and expression -1 keeps 12.
				int result = base.StartIlOffset;
				if (this.expression != null)
				{
					int expression = this.expression.StartIlOffset;
					if (result < 0 || (expression >= 0 && expression < result))
					{
						result = expression;
					}
				}
				return result;
			}
		}

		#endregion
	}
}
