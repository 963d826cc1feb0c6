/*
 * Holds a query join clause: the range variable, the source after "in", the key expressions after
 * "on" and "equals", and an optional "into" variable. Equality needs every part to match. The hash
 * sums only In, On and Equality, which stays consistent because Equals checks these too. Variable,
 * In, On and Equality must be non-null before comparing, hashing or printing, and only Into may be
 * left empty.
 */
using System;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class JoinClause : IJoinClause
	{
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
		public IExpression In
		{
			get
			{
				return this.in_expr;
			}
			set
			{
				this.in_expr = value;
			}
		}
		public IExpression On
		{
			get
			{
				return this.on;
			}
			set
			{
				this.on = value;
			}
		}
		public IExpression Equality
		{
			get
			{
				return this.equality;
			}
			set
			{
				this.equality = value;
			}
		}
		public IVariableDeclaration Into
		{
			get
			{
				return this.into;
			}
			set
			{
				this.into = value;
			}
		}

		public override int GetHashCode()
		{
			return this.In.GetHashCode() + this.On.GetHashCode() + this.Equality.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			if(this == obj)
				return true;

			IJoinClause instance = obj as IJoinClause;
			if(instance != null)
			{
				if(!this.Variable.Equals(instance.Variable))
					return false;

				if(!this.In.Equals(instance.In))
					return false;

				if(!this.On.Equals(instance.On))
					return false;

				if(!this.Equality.Equals(instance.Equality))
					return false;

				// Into has to be the same object on both sides, or null on both, for the clauses
				// to be equal.
				if(this.Into != instance.Into)
					return false;

				if(this.Into != null && !this.Into.Equals(instance.Into))
					return false;

				return true;
			}
			return false;
		}
		public override string ToString()
		{
			using(StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				// Produces "join x in xs on a equals b", with " into g" appended only when Into is
				// set.
				writer.Write("join " + this.Variable.ToString() + " in " + this.In.ToString() + " on " + this.On.ToString() + " equals " + this.Equality.ToString());

				if(this.Into != null)
				{
					writer.Write(" into " + this.Into.ToString());
				}

				return writer.ToString();
			}
		}

		private IVariableDeclaration variable;
		private IExpression in_expr;
		private IExpression on;
		private IExpression equality;
		private IVariableDeclaration into;
	}
}
