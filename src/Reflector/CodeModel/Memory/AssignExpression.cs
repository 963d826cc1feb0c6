/*
 * Represents assigning an expression to a target, printed as "target = expression". Equality
 * requires both sides to be equal, and the hash sums the hashes of both sides.
 */
using System;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class AssignExpression : Expression, IAssignExpression, IExpression
	{
		private IExpression target;
		private IExpression expression;

		public override int StartIlOffset
		{
			get
			{
				// Picks the smallest non-negative offset among this node, the value and the
				// target, treating negatives as unknown. For example, base -1, value 12 and target
				// 8 give 8. If all are negative, the base value is returned.
				int num = base.StartIlOffset;
				int num2 = expression.StartIlOffset;
				if (num2 >= 0)
				{
					if (num < 0 || num2 < num)
					{
						num = num2;
					}
				}
				int num3 = target.StartIlOffset;
				if (num3 >= 0)
				{
					if (num < 0 || num3 < num)
					{
						num = num3;
					}
				}
				return num;
			}
		}

		public IExpression Target
		{
			get
			{
				return target;
			}
			set
			{
				target = value;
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
			IAssignExpression expression = obj as IAssignExpression;
			if (expression != null)
			{
				if (Target.Equals(expression.Target))
				{
					return this.Expression.Equals(expression.Expression);
				}
				return false;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Requires both Target and Expression to be set, as Equals and ToString also do.
			return Target.GetHashCode() + this.Expression.GetHashCode();
		}

		public override string ToString()
		{
			using (StringWriter w = new StringWriter(CultureInfo.InvariantCulture))
			{
				w.Write(Target.ToString());
				w.Write(" = ");
				w.Write(this.Expression.ToString());
				return w.ToString();
			}
		}
	}
}
