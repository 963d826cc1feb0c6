/*
 * Represents a reference to a method parameter. Equality, hashing and text all go through the
 * stored IParameterReference, so two instances are equal when their parameters are equal.
 */
using System;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class ArgumentReferenceExpression : Expression, IArgumentReferenceExpression, IExpression
	{
		private IParameterReference parameter;

		public IParameterReference Parameter
		{
			get
			{
				return parameter;
			}
			set
			{
				parameter = value;
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IArgumentReferenceExpression expression = obj as IArgumentReferenceExpression;
			if (expression != null)
			{
				// Assumes Parameter is set on this instance; GetHashCode and ToString make the
				// same assumption.
				return Parameter.Equals(expression.Parameter);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Parameter.GetHashCode();
		}

		public override string ToString()
		{
			return Parameter.Name;
		}
	}
}
