/*
 * Represents a test of whether an expression can be cast to a target type, printed as
 * CanCast<expression, type>. Equals checks the type and then the expression, while the hash uses
 * only the expression, which still agrees with Equals.
 */
using System;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class CanCastExpression : Expression, ICanCastExpression, IExpression
	{
		private IType targetType;
		private IExpression expression;

		public IType TargetType
		{
			get
			{
				return targetType;
			}
			set
			{
				targetType = value;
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
				expression = value;
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			ICanCastExpression canCastExpression = obj as ICanCastExpression;
			if (canCastExpression != null)
			{
				if (targetType.Equals(canCastExpression.TargetType))
				{
					return this.Expression.Equals(canCastExpression.Expression);
				}
				return false;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return this.Expression.GetHashCode();
		}

		public override string ToString()
		{
			return "CanCast<" + this.Expression.ToString() + ", " + targetType.ToString() + ">";
		}

		public override int StartIlOffset
		{
			get
			{
				// The inner expression's offset is preferred when it is 0 or more; otherwise the
				// node's own base start offset applies.
				int num = expression.StartIlOffset;
				if (num >= 0)
				{
					return num;
				}
				return base.StartIlOffset;
			}
		}
	}
}
