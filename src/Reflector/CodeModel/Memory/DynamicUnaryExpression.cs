/*
 * Models a dynamically bound unary operation as one operand expression and a UnaryOperator value,
 * plus elided IL offsets and compile-time type positions. Its setters assign directly. Equals
 * compares operator and operand, and GetHashCode uses the operator. ToString places the operator
 * symbol before or after the operand, depending on whether it is a prefix or postfix form.
 * StartIlOffset follows the operand's offset when the operand has one.
 */
namespace Reflector.CodeModel.Memory
{
	public sealed class DynamicUnaryExpression : Expression, IDynamicUnaryExpression, IExpression, IHasIlOffset, IElidedOffsetInfo
	{
		private IExpression expression;
		private UnaryOperator unaryOperator;
		public IExpression Expression
		{
			get
			{
				return this.expression;
			}
			set
			{
				this.expression = value;
			}
		}
		public UnaryOperator Operator
		{
			get
			{
				return this.unaryOperator;
			}
			set
			{
				this.unaryOperator = value;
			}
		}
		/// <summary>
		/// Any IDynamicUnaryExpression counts as a candidate; the boxed operators must match before
		/// the operands are compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			IDynamicUnaryExpression other = default;
			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}
			other = obj as IDynamicUnaryExpression;
			if (other != null)
			{
				if (!((System.Enum) this.Operator).Equals(other.Operator))
				{
					return false;
				}
				if (!this.Expression.Equals(other.Expression))
				{
					return false;
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Stays null until the first offset is added; the order of addition is kept and duplicates
		/// are not removed.
		/// </summary>
		private System.Collections.ArrayList elidedOffsets = null;
		public void AddElidedOffset(int offset)
		{
			if (this.elidedOffsets == null)
			{
				this.elidedOffsets = new System.Collections.ArrayList();
			}
			this.elidedOffsets.Add(offset);
		}
		public void CopyElidedOffsets(IElidedOffsetInfo from)
		{
			int offset = default;
			int[] offsets = default;
			int index = default;
			if (from != null)
			{
				offsets = from.GetElidedOffsets();
				index = default;
				for (; index < offsets.Length; index++)
				{
					offset = offsets[index];
					this.AddElidedOffset(offset);
				};
			}
		}
		/// <summary>
		/// Returns an empty array when no offsets were added; otherwise returns a fresh int array
		/// copied from the list.
		/// </summary>
		public int[] GetElidedOffsets()
		{
			if (this.elidedOffsets == null)
			{
				return new int[] {};
			}
			else
			{
				return (int[]) this.elidedOffsets.ToArray(typeof(int));
			}
		}
		/// <summary>
		/// Equal nodes share an operator, so hashing the operator alone stays consistent with
		/// Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return ((System.Enum) this.Operator).GetHashCode();
		}
		public override string ToString()
		{
			System.IO.StringWriter sw = default;
			string result = default;
			UnaryOperator op = default;
			sw = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
			try
			{
				sw.Write("(");
				op = this.Operator;
				// Prefix forms write the symbol first and postfix forms write it after, so
				// PostIncrement over x gives "(x++)" and PreIncrement gives "(++x)". An operator
				// with no case here writes only "()".
				switch (op)
				{
					case UnaryOperator.BitwiseNot:
					{
						sw.Write("~");
						sw.Write(this.Expression.ToString());
						break;
					}
					case UnaryOperator.BooleanNot:
					{
						sw.Write("!");
						sw.Write(this.Expression.ToString());
						break;
					}
					case UnaryOperator.Negate:
					{
						sw.Write("-");
						sw.Write(this.Expression.ToString());
						break;
					}
					case UnaryOperator.PostDecrement:
					{
						sw.Write(this.Expression.ToString());
						sw.Write("--");
						break;
					}
					case UnaryOperator.PostIncrement:
					{
						sw.Write(this.Expression.ToString());
						sw.Write("++");
						break;
					}
					case UnaryOperator.PreDecrement:
					{
						sw.Write("--");
						sw.Write(this.Expression.ToString());
						break;
					}
					case UnaryOperator.PreIncrement:
					{
						sw.Write("++");
						sw.Write(this.Expression.ToString());
						break;
					}
				}
				sw.Write(")");
				result = sw.ToString();
			}
			finally
			{
				if (sw != null)
				{
					((System.IDisposable) sw).Dispose();
				}
			}
			return result;
		}
		/// <summary>
		/// An operand offset of 0 or more is returned as is; a negative one falls back to the base
		/// offset.
		/// </summary>
		public override int StartIlOffset
		{
			get
			{
				int offset = default;
				offset = this.expression.StartIlOffset;
				if (offset >= 0)
				{
					return offset;
				}
				else
				{
					return base.StartIlOffset;
				}
			}
		}
		/// <summary>
		/// Held as the given reference, so readers see any later changes made to that array.
		/// </summary>
		private int[] compileTimeTypePositions;
		public int[] CompileTimeTypePositions
		{
			get
			{
				return this.compileTimeTypePositions;
			}
			set
			{
				this.compileTimeTypePositions = value;
			}
		}
	}
}
