/*
 * Represents a statement that copies a block of memory, described by destination, source and
 * length expressions, with value equality over all three. StartIlOffset widens the statement's own
 * start to the earliest known offset among its operand expressions, treating negative offsets as
 * unknown.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	public sealed class MemoryCopyStatement : Statement, IMemoryCopyStatement
	{
		private IExpression destination;

		private IExpression source;

		private IExpression length;

		public IExpression Destination
		{
			get
			{
				return this.destination;
			}
			set
			{
				this.destination = value;
			}
		}

		public IExpression Source
		{
			get
			{
				return this.source;
			}
			set
			{
				this.source = value;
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
		 IMemoryCopyStatement memoryCopyStatement = null;
			if (this == obj)
			{
				return true;
			}
			memoryCopyStatement = obj as IMemoryCopyStatement;
			if (memoryCopyStatement != null)
			{
				if (!this.Destination.Equals(memoryCopyStatement.Destination))
				{
					return false;
				}
				if (!this.Source.Equals(memoryCopyStatement.Source))
				{
					return false;
				}
				if (!this.Length.Equals(memoryCopyStatement.Length))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return this.Destination.GetHashCode() + this.Source.GetHashCode() + this.Length.GetHashCode();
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
				startIlOffset0 = this.destination.StartIlOffset;
				startIlOffset1 = this.source.StartIlOffset;
				startIlOffset2 = this.length.StartIlOffset;
				// Each step takes the candidate when the running value is still negative or the
				// candidate is non-negative and earlier. For base -1, destination 10, source 4 and
				// length -1, the value goes 10, then 4, then stays 4. If every value is negative,
				// the result is the length's offset.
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
