/*
 * Expression node that wraps a variable reference; equality compares it with another reference
 * expression's variable, or resolves it and compares with a declaration expression's variable, so
 * a use can match a declaration.
 */
namespace Reflector.CodeModel.Memory
{
	using System;

	public sealed class VariableReferenceExpression : Expression, IVariableReferenceExpression
	{
		IVariableReference variable;

		public IVariableReference Variable
		{
			get
			{
				return this.variable;
			}
			set
			{
				if (this.variable != value)
				{
					this.variable = (IVariableReference) value;
				}
			}
		}

		public override bool Equals(object obj)
		{
			IVariableReferenceExpression expression = obj as IVariableReferenceExpression;
			if (expression != null)
			{
				return this.Variable.Equals(expression.Variable);
			}
			IVariableDeclarationExpression expression2 = obj as IVariableDeclarationExpression;
			if (expression2 != null)
			{
				// Resolve's result, not the reference itself, is compared with the declaration's
				// variable.
				return this.Variable.Resolve().Equals(expression2.Variable);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// A null variable hashes to 0 instead of throwing.
			if (this.Variable == null)
			{
				return 0;
			}
			return this.Variable.GetHashCode();
		}

		public override string ToString()
		{
			return this.Variable.ToString();
		}
	}
}
