/*
 * Represents a binary operation as left and right operand expressions joined by a BinaryOperator.
 * Its start IL offset comes from the operands and falls back to the base expression's offset when
 * neither operand has one. It also records elided IL offsets in a list created on first use, and
 * can copy them from another IElidedOffsetInfo node. Equality compares the operator, then the left
 * operand, then the right. The hash uses only the operator, which stays consistent with that
 * equality.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class BinaryExpression : Expression, IBinaryExpression, IElidedOffsetInfo
	{
		public BinaryExpression()
		{
		}

		/// <summary>
		/// Picks the smallest non-negative operand offset, where a negative value means the operand
		/// has none. Example: left 12 and right -1 give a min of -1, so the left check returns 12.
		/// Left 8 and right 4 return 4. Both operands must be set.
		/// </summary>
		public override int StartIlOffset
		{
			get
			{
				int left = this.left.StartIlOffset;
				int right = this.right.StartIlOffset;
				int min = Math.Min(left, right);
				if (min >= 0)
				{
					return min;
				}
				
				if (left >= 0)
				{
					return left;
				}
				
				if (right >= 0)
				{
					return right;
				}
				
				return base.StartIlOffset;
			}
		}

		private IExpression left;
		public IExpression Left
		{
			get
			{
				return this.left;
			}
			set
			{
				if (this.left != value)
				{
					this.left = value;
				}
			}
		}

		private IExpression right;
		public IExpression Right
		{
			get
			{
				return this.right;
			}
			set
			{
				if (this.right != value)
				{
					this.right = value;
				}
			}
		}

		private BinaryOperator op;
		public BinaryOperator Operator
		{
			get
			{
				return this.op;
			}
			set
			{
				if (this.op != value)
				{
					this.op = value;
				}
			}
		}

		// IElidedOffsetInfo

		private System.Collections.ArrayList elidedOffsets = null;

		/// <summary>
		/// The list stays null until the first add, and duplicate offsets are kept.
		/// </summary>
		public void AddElidedOffset(int offset)
		{
			if (this.elidedOffsets == null)
			{
				this.elidedOffsets = new ArrayList();
			}
			this.elidedOffsets.Add(offset);
		}

		/// <summary>
		/// A null source is ignored. Each source offset is appended after any offsets already
		/// stored here.
		/// </summary>
		public void CopyElidedOffsets(IElidedOffsetInfo from)
		{
			if (from != null)
			{
				int[] offsets = from.GetElidedOffsets();
				for (int i = 0; i < offsets.Length; i++)
				{
					int offset = offsets[i];
					this.AddElidedOffset(offset);
				}
			}
		}

		/// <summary>
		/// Returns a new array on every call, or an empty one when nothing was added, so callers
		/// can change it without touching this node's list.
		/// </summary>
		public int[] GetElidedOffsets()
		{
			if (this.elidedOffsets == null)
			{
				return new int[0];
			}
			else
			{
				return (int[])this.elidedOffsets.ToArray(typeof(int));
			}
		}

		// object

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}

			IBinaryExpression that = obj as IBinaryExpression;
			if (that != null)
			{
				if (!this.Operator.Equals(that.Operator))
				{
					return false;
				}
				if (!this.Left.Equals(that.Left))
				{
					return false;
				}
				if (!this.Right.Equals(that.Right))
				{
					return false;
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Only the operator feeds the hash, so equal expressions share a hash, but every
		/// expression with the same operator lands in one bucket.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Operator.GetHashCode();
		}

		/// <summary>
		/// Renders bracketed infix text such as [a + b], and an operator without a symbol here
		/// prints its enum name. Identity and value equality both print ==, so the text cannot tell
		/// them apart.
		/// </summary>
		public override string ToString()
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write('[');
				writer.Write(this.Left.ToString());
				writer.Write(' ');
				switch (this.Operator)
				{
					case BinaryOperator.IdentityEquality:
					case BinaryOperator.ValueEquality:
						writer.Write("==");
						break;
					case BinaryOperator.IdentityInequality:
					case BinaryOperator.ValueInequality:
						writer.Write("!=");
						break;
					case BinaryOperator.BooleanOr:
						writer.Write("||");
						break;
					case BinaryOperator.BooleanAnd:
						writer.Write("&&");
						break;
					case BinaryOperator.BitwiseOr:
						writer.Write('|');
						break;
					case BinaryOperator.BitwiseAnd:
						writer.Write('&');
						break;
					case BinaryOperator.BitwiseExclusiveOr:
						writer.Write('^');
						break;
					case BinaryOperator.Add:
						writer.Write('+');
						break;
					case BinaryOperator.Subtract:
						writer.Write('-');
						break;
					case BinaryOperator.Multiply:
						writer.Write('*');
						break;
					case BinaryOperator.Divide:
						writer.Write('/');
						break;
					case BinaryOperator.Modulus:
						writer.Write('%');
						break;
					case BinaryOperator.LessThan:
						writer.Write('<');
						break;
					case BinaryOperator.LessThanOrEqual:
						writer.Write("<=");
						break;
					case BinaryOperator.GreaterThan:
						writer.Write('>');
						break;
					case BinaryOperator.GreaterThanOrEqual:
						writer.Write(">=");
						break;
					case BinaryOperator.ShiftLeft:
						writer.Write("<<");
						break;
					case BinaryOperator.ShiftRight:
						writer.Write(">>");
						break;
					default:
						writer.Write(this.Operator.ToString());
						break;
				}
				writer.Write(' ');
				writer.Write(this.Right.ToString());
				writer.Write(']');
				return writer.ToString();
			}
		}
	}
}
