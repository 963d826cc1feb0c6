/*
 * Models a binary operation over two operand expressions whose operator is kept as a
 * BinaryOperator value, together with a list of elided IL offsets and an array of compile-time
 * type positions. StartIlOffset derives the node's position from its operands and falls back to
 * the base value. Equals and GetHashCode compare by operator and operands, and ToString renders a
 * parenthesised infix form. Elided offsets are appended by AddElidedOffset or CopyElidedOffsets
 * and read back as a fresh array by GetElidedOffsets.
 */
namespace Reflector.CodeModel.Memory
{
	public sealed class DynamicBinaryExpression : Expression, IDynamicBinaryExpression, IExpression, IHasIlOffset, IElidedOffsetInfo
	{
		private IExpression left;
		private IExpression right;
		private BinaryOperator binaryOperator;
		/// <summary>
		/// Held by reference as set, and the getter hands back that same array, so changes made
		/// through it are seen by every reader.
		/// </summary>
		private int[] compileTimeTypePositions;
		/// <summary>
		/// Picks the smallest non-negative operand offset and treats a negative value as no offset.
		/// Left 5 and right 8 give 5. Left 12 and right -1 make the minimum -1, so the checks below
		/// return 12. If both are negative, the base offset is used.
		/// </summary>
		public override int StartIlOffset
		{
			get
			{
				int leftOffset = default, rightOffset = default, minOffset = default;
				leftOffset = this.left.StartIlOffset;
				rightOffset = this.right.StartIlOffset;
				minOffset = System.Math.Min(leftOffset, rightOffset);
				if (minOffset >= 0)
				{
					return minOffset;
				}
				else
				{
					if (leftOffset >= 0)
					{
						return leftOffset;
					}
					else
					{
						if (rightOffset >= 0)
						{
							return rightOffset;
						}
						else
						{
							return base.StartIlOffset;
						}
					}
				}
			}
		}
		public IExpression Left
		{
			get
			{
				return this.left;
			}
			set
			{
				if (!(this.left == value))
				{
					this.left = value;
				}
			}
		}
		public IExpression Right
		{
			get
			{
				return this.right;
			}
			set
			{
				if (!(this.right == value))
				{
					this.right = value;
				}
			}
		}
		public BinaryOperator Operator
		{
			get
			{
				return this.binaryOperator;
			}
			set
			{
				if (this.binaryOperator != value)
				{
					this.binaryOperator = value;
				}
			}
		}
		/// <summary>
		/// Created on the first AddElidedOffset call, so it stays null until then; entries keep
		/// their order of addition and duplicates are kept.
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
		/// <summary>
		/// Appends the source's offsets after any already held, without clearing first; a null
		/// source leaves this node unchanged.
		/// </summary>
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
		/// Returns an empty array when nothing was added; otherwise ArrayList.ToArray builds a new
		/// int array, so callers may change the result without touching this node.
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
		/// Accepts any IDynamicBinaryExpression, not only this class, and compares the operator,
		/// then left, then right, each through Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			IDynamicBinaryExpression other = default;
			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}
			other = obj as IDynamicBinaryExpression;
			if (other != null)
			{
				if (!((System.Enum) this.Operator).Equals(other.Operator))
				{
					return false;
				}
				if (!this.Left.Equals(other.Left))
				{
					return false;
				}
				if (!this.Right.Equals(other.Right))
				{
					return false;
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// Hashes only the operator, which Equals requires to match, so equal nodes hash alike
		/// while nodes with different operands may collide.
		/// </summary>
		public override int GetHashCode()
		{
			return ((System.Enum) this.Operator).GetHashCode();
		}
		/// <summary>
		/// Writes "(left op right)" using the operands' own ToString, so Add over a and b gives "(a
		/// + b)".
		/// </summary>
		public override string ToString()
		{
			System.IO.StringWriter sw = default;
			string result = default;
			BinaryOperator op = default;
			sw = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
			try
			{
				sw.Write("(");
				sw.Write(this.Left.ToString());
				sw.Write(" ");
				op = this.Operator;
				switch (op)
				{
					// Identity and value forms share one symbol, so the text does not show which
					// kind of comparison the node holds.
					case BinaryOperator.IdentityEquality:
					case BinaryOperator.ValueEquality:
					{
						sw.Write("==");
						break;
					}
					case BinaryOperator.IdentityInequality:
					case BinaryOperator.ValueInequality:
					{
						sw.Write("!=");
						break;
					}
					case BinaryOperator.BooleanOr:
					{
						sw.Write("||");
						break;
					}
					case BinaryOperator.BooleanAnd:
					{
						sw.Write("&&");
						break;
					}
					case BinaryOperator.BitwiseOr:
					{
						sw.Write("|");
						break;
					}
					case BinaryOperator.BitwiseAnd:
					{
						sw.Write("&");
						break;
					}
					case BinaryOperator.BitwiseExclusiveOr:
					{
						sw.Write("^");
						break;
					}
					case BinaryOperator.Add:
					{
						sw.Write("+");
						break;
					}
					case BinaryOperator.Subtract:
					{
						sw.Write("-");
						break;
					}
					case BinaryOperator.Multiply:
					{
						sw.Write("*");
						break;
					}
					case BinaryOperator.Divide:
					{
						sw.Write("/");
						break;
					}
					case BinaryOperator.Modulus:
					{
						sw.Write("%");
						break;
					}
					case BinaryOperator.LessThan:
					{
						sw.Write("<");
						break;
					}
					case BinaryOperator.LessThanOrEqual:
					{
						sw.Write("<=");
						break;
					}
					case BinaryOperator.GreaterThan:
					{
						sw.Write(">");
						break;
					}
					case BinaryOperator.GreaterThanOrEqual:
					{
						sw.Write(">=");
						break;
					}
					case BinaryOperator.ShiftLeft:
					{
						sw.Write("<<");
						break;
					}
					case BinaryOperator.ShiftRight:
					{
						sw.Write(">>");
						break;
					}
					// An operator with no symbol listed here is written by its enum member name.
					default:
					{
						sw.Write(((System.Enum) this.Operator).ToString());
						break;
					}
				}
				sw.Write(" ");
				sw.Write(this.Right.ToString());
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
