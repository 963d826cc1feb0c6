/*
 * While loop node pairing a condition expression with a block body; equality, hashing and text are
 * all built from those two parts.
 */
namespace Reflector.CodeModel.Memory
{
	using System;

	public sealed class WhileStatement : Statement, IWhileStatement
	{
		IExpression condition;
		IBlockStatement body;

		public IExpression Condition
		{
			get
			{
				return this.condition;
			}
			set
			{
				this.condition = (IExpression) value;
			}
		}

		public IBlockStatement Body
		{
			get
			{
				return this.body;
			}
			set
			{
				this.body = (IBlockStatement) value;
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IWhileStatement statement = obj as IWhileStatement;
			if (statement != null)
			{
				if (!this.Condition.Equals(statement.Condition))
				{
					return false;
				}
				if (!this.Body.Equals(statement.Body))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Summing the two hashes stays consistent with Equals, which needs both parts equal;
			// for example, hashes 3 and 4 give 7.
			return (this.Condition.GetHashCode() + this.Body.GetHashCode());
		}

		public override string ToString()
		{
			using (System.IO.StringWriter writer = new System.IO.StringWriter())
			{
				writer.Write(KeyWords.While);
				writer.Write(this.Condition.ToString());
				// Writes a closing parenthesis after the condition, then a line break before the
				// body text.
				writer.Write(')');
				writer.WriteLine();
				writer.Write(this.Body.ToString());
				return writer.ToString();
			}
		}
	}
}
