/*
 * Models a let clause as a mutable pair of a variable declaration and the expression bound to it,
 * with value equality: two clauses are equal when both variables and both expressions are equal.
 * The hash adds the two parts' hashes, so equal clauses hash alike, and ToString renders the pair
 * as display text.
 */
using System;
using System.IO;
using System.Globalization;

namespace Reflector.CodeModel.Memory
{
	public sealed class LetClause : ILetClause
	{
		private IVariableDeclaration variable;

		private IExpression expression;

		public IVariableDeclaration Variable
		{
			get
			{
				return this.variable;
			}
			set
			{
				this.variable = value;
			}
		}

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

		/// <summary>
		/// Both parts must be set before hashing or comparing, because each is dereferenced without
		/// a null check.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Variable.GetHashCode() + this.Expression.GetHashCode();
		}

		public override bool Equals(object obj)
		{
		 ILetClause letClause = null;
			if (this == obj)
			{
				return true;
			}
			letClause = obj as ILetClause;
			if (letClause != null)
			{
				if (!this.Variable.Equals(letClause.Variable))
				{
					return false;
				}
				if (!this.Expression.Equals(letClause.Expression))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public override string ToString()
		{
		 StringWriter stringWriter=null;
		 string toString=null;
			stringWriter = new StringWriter(CultureInfo.InvariantCulture);
			try
			{
				stringWriter.Write("[");
				stringWriter.Write(this.Variable.ToString());
				stringWriter.Write(" = ");
				stringWriter.Write(this.Expression.ToString());
				toString = stringWriter.ToString();
			}
			finally
			{
				if (stringWriter != null)
				{
					stringWriter.Dispose();
				}
			}
			return toString;
		}
	}
}
