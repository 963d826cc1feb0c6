/*
 * Represents the base reference with no state: any two IBaseReferenceExpression instances are
 * equal, the hash is constant, and the text is "base".
 */
using System;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class BaseReferenceExpression : Expression, IBaseReferenceExpression, IExpression
	{
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IBaseReferenceExpression expression = obj as IBaseReferenceExpression;
			if (expression != null)
			{
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return 0;
		}

		public override string ToString()
		{
			return "base";
		}
	}
}
