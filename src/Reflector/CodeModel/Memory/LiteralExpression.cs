/*
 * Holds a literal value for the code model, compares literals by that value and renders it as
 * source-like text.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	public sealed class LiteralExpression : Expression, ILiteralExpression, IExpression, IHasIlOffset
	{
		private object value;

		public object Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public LiteralExpression()
		{
		}

		/// <summary>
		/// Any ILiteralExpression with an equal value matches; two null values are equal and one
		/// null is not. Boxed int 5 and boxed long 5 differ, because Int32.Equals returns false for
		/// a long.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}

			ILiteralExpression other = (obj as ILiteralExpression);
			if (other != null)
			{
				object value1 = this.Value;
				object value2 = other.Value;
				if ((value1 != null) && (value2 != null))
				{
					return value1.Equals(value2);
				}
				else
				{
					return ((value1 == null) && (value2 == null));
				}
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			// Null hashes to 0, so two null literals, which are equal, get the same hash.
			return ((this.value != null) ? this.value.GetHashCode() : 0);
		}

		public override string ToString()
		{
			if (this.value != null)
			{
				if (this.value is string)
				{
					return ("\"" + this.value.ToString() + "\"");
				}
				else if (this.value is char)
				{
					// Single quotes are escaped, so the char ' is rendered as '\''.
					return ("'" + this.value.ToString().Replace("'", @"\'") + "'");
				}
				else
				{
					return this.value.ToString();
				}
			}
			else
			{
				return "null";
			}
		}
	}
}
