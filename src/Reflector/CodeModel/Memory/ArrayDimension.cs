/*
 * Holds the lower and upper bound of one array dimension, and compares dimensions by both bounds.
 */
namespace Reflector.CodeModel.Memory
{
	using System;

	public sealed class ArrayDimension : IArrayDimension
	{
		private int m_lowerBound;
		private int m_upperBound;

		public int LowerBound
		{
			get
			{
				return this.m_lowerBound;
			}
			set
			{
				this.m_lowerBound = value;
			}
		}

		public int UpperBound
		{
			get
			{
				return this.m_upperBound;
			}
			set
			{
				this.m_upperBound = value;
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IArrayDimension dimension = obj as IArrayDimension;
			if (dimension != null)
			{
				return ((this.LowerBound == dimension.LowerBound) && (this.UpperBound == dimension.UpperBound));
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Summing the bounds lets different dimensions collide, e.g. 0..9 and 1..8 both hash
			// to 9; Equals still tells them apart.
			return (this.LowerBound + this.UpperBound);
		}
	}
}
