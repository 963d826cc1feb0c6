/*
 * Models an argument-list expression with no state of its own, so it equals any
 * IArgumentListExpression and prints as "...".
 */
using System;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class ArgumentListExpression : Expression, IArgumentListExpression, IExpression
	{
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IArgumentListExpression expression = obj as IArgumentListExpression;
			if (expression != null)
			{
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// A constant hash agrees with Equals treating every such expression as equal.
			return 0;
		}

		public override string ToString()
		{
			return "...";
		}
	}
}
