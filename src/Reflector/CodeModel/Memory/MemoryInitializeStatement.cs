/*
 * Represents a statement that fills a memory block, given by offset, value and length expressions,
 * and compares by value over all three. Its StartIlOffset reports the earliest known offset among
 * the statement itself and its three operands, with negatives counting as unknown.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	public sealed class MemoryInitializeStatement : Statement, IMemoryInitializeStatement
	{
		private IExpression offset;

		private IExpression valueExpression;

		private IExpression length;

		public IExpression Offset
		{
			get
			{
				return this.offset;
			}
			set
			{
				this.offset = value;
			}
		}

		public IExpression Value
		{
			get
			{
				return this.valueExpression;
			}
			set
			{
				this.valueExpression = value;
			}
		}

		public IExpression Length
		{
			get
			{
				return this.length;
			}
			set
			{
				this.length = value;
			}
		}

		public override bool Equals(object obj)
		{
		 IMemoryInitializeStatement memoryInitializeStatement = null;
			if (this == obj)
			{
				return true;
			}
			memoryInitializeStatement = obj as IMemoryInitializeStatement;
			if (memoryInitializeStatement != null)
			{
				if (!this.Offset.Equals(memoryInitializeStatement.Offset))
				{
					return false;
				}
				if (!this.Value.Equals(memoryInitializeStatement.Value))
				{
					return false;
				}
				if (!this.Length.Equals(memoryInitializeStatement.Length))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// All three operands must be set, since hashing and Equals dereference each.
			return this.Offset.GetHashCode() + this.Value.GetHashCode() + this.Length.GetHashCode();
		}

		public override int StartIlOffset
		{
			get
			{
			 int startIlOffset=0;
			 int startIlOffset0=0;
			 int startIlOffset1=0;
			 int startIlOffset2=0;
				startIlOffset = base.StartIlOffset;
				startIlOffset0 = this.offset.StartIlOffset;
				startIlOffset1 = this.valueExpression.StartIlOffset;
				startIlOffset2 = this.length.StartIlOffset;
				// A negative running value is replaced by whatever the next operand reports, even
				// if that is also negative; otherwise only a smaller non-negative offset wins. For
				// base 8, offset 6, value -1 and length 3, the result goes 6, stays 6, then
				// becomes 3.
				if (startIlOffset < 0 || startIlOffset0 >= 0 && startIlOffset0 < startIlOffset)
				{
					startIlOffset = startIlOffset0;
				}
				if (startIlOffset < 0 || startIlOffset1 >= 0 && startIlOffset1 < startIlOffset)
				{
					startIlOffset = startIlOffset1;
				}
				if (startIlOffset < 0 || startIlOffset2 >= 0 && startIlOffset2 < startIlOffset)
				{
					startIlOffset = startIlOffset2;
				}
				return startIlOffset;
			}
		}
	}
}
