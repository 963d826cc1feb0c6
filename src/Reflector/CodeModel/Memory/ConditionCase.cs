/*
 * Represents one conditional case of a switch: a condition with a block body. Equals requires both
 * the condition and the body to match, and the hash uses only the body. ToString prints "case
 * <condition>:" on one line with the body's text after it.
 */
using System;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class ConditionCase : IConditionCase, ISwitchCase
	{
		private IExpression condition;
		private IBlockStatement body;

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
			if (this == obj)
			{
				return true;
			}
			IConditionCase conditionCase = obj as IConditionCase;
			if (conditionCase != null)
			{
				if (!Condition.Equals(conditionCase.Condition))
				{
					return false;
				}
				if (!Body.Equals(conditionCase.Body))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Body.GetHashCode();
		}

		public override string ToString()
		{
			using (StringWriter w = new StringWriter())
			{
				w.Write("case ");
				w.Write(condition.ToString());
				w.Write(":");
				w.WriteLine();
				w.Write(body.ToString());
				return w.ToString();
			}
		}
	}
}
