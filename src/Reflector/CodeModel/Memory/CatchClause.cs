/*
 * Holds a catch clause's variable, optional filter condition and body, and compares clauses by
 * those parts. It also reports the clause's starting IL offset, falling back to the body's offset
 * when its own is unset.
 */
namespace Reflector.CodeModel.Memory
{
	public sealed class CatchClause : ICatchClause
	{
		private IVariableDeclaration variable;

		private IExpression condition;

		private IBlockStatement body;

		public IVariableDeclaration Variable
		{
			get
			{
				return variable;
			}

			set
			{
				variable = value;
			}
		}

		public IExpression Condition
		{
			get
			{
				return condition;
			}

			set
			{
				condition = value;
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
				body = value;
			}
		}

		public override bool Equals(object obj)
		{
			if ((object)this == obj)
			{
				return true;
			}
			ICatchClause clause = obj as ICatchClause;
			if (clause != null)
			{
				if (!this.Variable.Equals(clause.Variable))
				{
					return false;
				}
				// A null condition matches only a null condition, so a filtered clause never
				// equals an unfiltered one.
				if (Condition != null)
				{
					if (!Condition.Equals(clause.Condition))
					{
						return false;
					}
				}
				else if (clause.Condition != null)
				{
					return false;
				}
				if (!this.Body.Equals(clause.Body))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Hashes only the body, which Equals also compares.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Body.GetHashCode();
		}

		public int IlOffset
		{
			get
			{
				return ilOffset;
			}

			set
			{
				ilOffset = value;
			}
		}

		public int StartIlOffset
		{
			get
			{
				// With ilOffset at -1 and a body starting at 12, this gives 12; with neither set,
				// it gives -1.
				if (ilOffset >= 0)
				{
					return ilOffset;
				}
				if (body != null && body.StartIlOffset >= 0)
				{
					return body.StartIlOffset;
				}
				return ilOffset;
			}
		}

		/// <summary>
		/// -1 means unset; StartIlOffset treats any negative value the same way.
		/// </summary>
		private int ilOffset = -1;
	}
}
