/*
 * Represents a conditional expression that chooses between Then and Else by a Condition. Equals
 * compares all three parts in order, the hash uses only the condition, and ToString renders
 * IIF(condition, then, else) with "null" for a missing branch.
 */
using System;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class ConditionExpression : Expression, IConditionExpression, IExpression
	{
		private IExpression condition;
		private IExpression then;
		private IExpression @else;

		public override int StartIlOffset
		{
			get
			{
				// Returns the smallest non-negative offset among the node, the condition and both
				// branches, treating negatives as unknown. For example, offsets -1, 10, 14 and 6
				// give 6. All three parts must be set, since each is read without a null check.
				int num = base.StartIlOffset;
				int num2 = condition.StartIlOffset;
				if (num2 >= 0)
				{
					if (num < 0 || num2 < num)
					{
						num = num2;
					}
				}
				int num3 = then.StartIlOffset;
				if (num3 >= 0)
				{
					if (num < 0 || num3 < num)
					{
						num = num3;
					}
				}
				int num4 = @else.StartIlOffset;
				if (num4 >= 0)
				{
					if (num < 0 || num4 < num)
					{
						num = num4;
					}
				}
				return num;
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
				if (condition != value)
				{
					condition = value;
				}
			}
		}

		public IExpression Then
		{
			get
			{
				return then;
			}
			set
			{
				if (then != value)
				{
					then = value;
				}
			}
		}

		public IExpression Else
		{
			get
			{
				return @else;
			}
			set
			{
				if (@else != value)
				{
					@else = value;
				}
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IConditionExpression conditionExpression = obj as IConditionExpression;
			if (conditionExpression != null)
			{
				if (!Condition.Equals(conditionExpression.Condition))
				{
					return false;
				}
				if (!Then.Equals(conditionExpression.Then))
				{
					return false;
				}
				if (!Else.Equals(conditionExpression.Else))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Condition.GetHashCode();
		}

		public override string ToString()
		{
			using (StringWriter w = new StringWriter(CultureInfo.InvariantCulture))
			{
				w.Write("IIF(");
				// The condition is printed without a null check, unlike the two branches.
				w.Write(Condition.ToString());
				w.Write(", ");
				w.Write((Then == null) ? "null" : Then.ToString());
				w.Write(", ");
				w.Write((Else == null) ? "null" : Else.ToString());
				w.Write(")");
				return w.ToString();
			}
		}
	}
}
