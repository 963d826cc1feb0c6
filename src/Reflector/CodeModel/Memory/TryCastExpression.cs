/*
 * Models an `as` cast as an operand expression paired with a target type. Equality needs both the
 * target type and the operand to match, hashing uses only the operand, and ToString renders the
 * form "((x as T))".
 */
namespace Reflector.CodeModel.Memory
{
	public sealed class TryCastExpression : Expression, ITryCastExpression
	{
		private IType targetType;
		private IExpression expression;

		#region ITryCastExpression Members

		public IType TargetType
		{
			get
			{
				return this.targetType;
			}
			set
			{
				if (this.targetType != value)
				{
					this.targetType = value;
				}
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
				if (this.expression != value)
				{
					this.expression = value;
				}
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

			ITryCastExpression expression = obj as ITryCastExpression;
			if (expression != null)
			{
				if (!this.TargetType.Equals(expression.TargetType))
				{
					return false;
				}
				if (!this.Expression.Equals(expression.Expression))
				{
					return false;
				}
				return true;
			}

			return false;
		}

		public override int GetHashCode()
		{
			// Only the operand is hashed, so casts that differ only in target type share a hash,
			// and Equals still tells them apart.
			return this.Expression.GetHashCode();
		}

		public override string ToString()
		{
			return "((" + this.Expression.ToString() + " as " + this.TargetType.ToString() + "))";
		}

		#endregion

		#region IHasIlOffset Members

		public override int StartIlOffset
		{
			get
			{
				// Keeps the earliest non-negative offset of the cast and its operand, treating
				// negatives as unknown: base -1 and operand 7 gives 7, and base 3 and operand 7
				// keeps 3.
				int result = base.StartIlOffset;
				int expression = this.expression.StartIlOffset;
				if (result < 0 || (expression >= 0 && expression < result))
				{
					result = expression;
				}
				return result;
			}
		}

		#endregion
	}
}
