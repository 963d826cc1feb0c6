/*
 * Query where clause holding one filter expression; two clauses are equal when they are the same
 * object or their expressions are equal, and the hash and text both come from that expression.
 */
namespace Reflector.CodeModel.Memory
{
	using System;
	using System.Globalization;

	public sealed class WhereClause : IWhereClause
	{
		IExpression expression;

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

		public override int GetHashCode()
		{
			return this.Expression.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Identical references skip the expression comparison and fall through to true.
			if (this != obj)
			{
				IWhereClause clause = obj as IWhereClause;
				if(clause != null)
				{
					if(!this.Expression.Equals(clause.Expression))
					{
						return false;
					}
				}
				else 
				{
					return false;	
				}	
			} 
			return true;
		}

		public override string ToString()
		{
			using (System.IO.StringWriter writer = new System.IO.StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write(KeyWords.Where);
				writer.Write(this.Expression.ToString());
				return writer.ToString();
			}
		}
	}
}
