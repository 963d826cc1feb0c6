/*
 * Holds a foreach statement's loop variable, source expression and body, plus an offset fixed at
 * construction. Statements are compared and hashed by the three parts, and ToString renders them
 * as text.
 */
namespace Reflector.CodeModel.Memory
{
	using System;
	using System.Globalization;
	using System.IO;

	public sealed class ForEachStatement : Statement, IForEachStatement, IStatement, IHasIlOffset
	{
		private IVariableDeclaration variable;

		private IExpression expression;

		private IBlockStatement body;

		/// <summary>
		/// Set only by the constructor and read through NextOffset; Equals and GetHashCode ignore
		/// it.
		/// </summary>
		private int nextOffset;

		public ForEachStatement(int nextOffset)
		{
			this.nextOffset = nextOffset;
		}

		public int NextOffset
		{
			get
			{
				return nextOffset;
			}
		}

		public IVariableDeclaration Variable
		{
			get
			{
				return variable;
			}

			set
			{
				if (variable != value)
				{
					variable = value;
				}
			}
		}

		public IExpression Expression
		{
			get
			{
				return expression;
			}

			set
			{
				if (expression != value)
				{
					expression = value;
				}
			}
		}

		public IBlockStatement Body
		{
			get
			{
				return body;
			}

			set
			{
				if (body != value)
				{
					body = value;
				}
			}
		}

		public override bool Equals(object obj)
		{
			if ((object)this == obj)
			{
				return true;
			}
			IForEachStatement statement = obj as IForEachStatement;
			if (statement != null)
			{
				if (!this.Variable.Equals(statement.Variable))
				{
					return false;
				}
				if (!Expression.Equals(statement.Expression))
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
			// Adds the three parts' hashes; unless the project compiles with overflow checking, a
			// sum beyond the int range wraps instead of throwing.
			return this.Variable.GetHashCode() + this.Expression.GetHashCode() + this.Body.GetHashCode();
		}

		public override string ToString()
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				// The numbers passed to GetString are string-table keys. Their text goes before
				// the variable, between the variable and the expression, and after the expression,
				// and the body follows on a new line.
				writer.Write(Resources2.StringTable.GetString(62239));
				writer.Write(this.Variable.ToString());
				writer.Write(Resources2.StringTable.GetString(62252));
				writer.Write(this.Expression.ToString());
				writer.Write(Resources2.StringTable.GetString(3103));
				writer.WriteLine();
				writer.Write(this.Body.ToString());
				return writer.ToString();
			}
		}
	}
}
