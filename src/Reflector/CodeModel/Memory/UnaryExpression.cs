/*
 * Represents a unary operation as one operand expression and a UnaryOperator. Equality compares
 * the operator, then the operand, and the hash uses only the operator. Elided IL offsets are
 * collected in a list created on first add, as in the binary expression. The start offset comes
 * from the operand and falls back to the base offset when the operand has none.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class UnaryExpression : Expression, IUnaryExpression, IElidedOffsetInfo
	{
		public UnaryExpression()
		{
		}
		
		private IExpression expression;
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

		private UnaryOperator op;
		public UnaryOperator Operator
		{
			get
			{
				return this.op;
			}
			set
			{
				this.op = value;
			}
		}
		
		// object
		
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			
			IUnaryExpression that = obj as IUnaryExpression;
			if (that != null)
			{
				if (!this.Operator.Equals(that.Operator))
				{
					return false;
				}
				if (!this.Expression.Equals(that.Expression))
				{
					return false;
				}
				return true;
			}
			
			return false;
		}
		
		// IElidedOffsetInfo

		private System.Collections.ArrayList elidedOffsets = null;

		/// <summary>
		/// Offsets are appended in call order, duplicates included, and the list exists only after
		/// the first call.
		/// </summary>
		public void AddElidedOffset(int offset)
		{
			if (this.elidedOffsets == null)
			{
				this.elidedOffsets = new ArrayList();
			}
			this.elidedOffsets.Add(offset);
		}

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

		public override int GetHashCode()
		{
			return this.Operator.GetHashCode();
		}
		
		/// <summary>
		/// Output is bracketed, with prefix operators before the operand and post-increment or
		/// post-decrement after it, as in [x++] or [-x]. An operator not listed here prints just []
		/// and leaves out the operand.
		/// </summary>
		public override string ToString()
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write('[');

				switch (this.Operator)
				{
					case UnaryOperator.BitwiseNot:
						writer.Write("~");
						writer.Write(this.Expression.ToString());
						break;
					case UnaryOperator.BooleanNot:
						writer.Write("!");
						writer.Write(this.Expression.ToString());
						break;
					case UnaryOperator.Negate:
						writer.Write("-");
						writer.Write(this.Expression.ToString());
						break;
					case UnaryOperator.PostDecrement:
						writer.Write(this.Expression.ToString());
						writer.Write("--");
						break;
					case UnaryOperator.PostIncrement:
						writer.Write(this.Expression.ToString());
						writer.Write("++");
						break;
					case UnaryOperator.PreDecrement:
						writer.Write("--");
						writer.Write(this.Expression.ToString());
						break;
					case UnaryOperator.PreIncrement:
						writer.Write("++");
						writer.Write(this.Expression.ToString());
						break;
				}

				writer.Write(']');
				return writer.ToString();
			}
		}
		
		/// <summary>
		/// Requires an operand. A negative operand offset means none is known, so the base value is
		/// used. Example: an operand at -1 returns base.StartIlOffset.
		/// </summary>
		public override int StartIlOffset
		{
			get
			{
				int offset = this.expression.StartIlOffset;

				if (offset >= 0)
				{
					return offset;
				}

				return base.StartIlOffset;
			}
		}
		
	}
}
