/*
 * Represents indexing into an array: a target expression followed by index expressions. Equals
 * compares the target and then each index in order, ToString renders forms like a[i, j], and
 * StartIlOffset prefers the target's offset.
 */
using System;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class ArrayIndexerExpression : Expression, IArrayIndexerExpression, IExpression
	{
		private IExpression target;
		private IExpressionCollection indices;

		public IExpression Target
		{
			get
			{
				return target;
			}
			set
			{
				target = value;
			}
		}

		/// <summary>
		/// Created on first read, so callers add indices through this collection rather than
		/// assigning one.
		/// </summary>
		public IExpressionCollection Indices
		{
			get
			{
				if (indices == null)
				{
					indices = new ExpressionCollection();
				}
				return indices;
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IArrayIndexerExpression expression = obj as IArrayIndexerExpression;
			if (expression != null)
			{
				if (!Target.Equals(expression.Target))
				{
					return false;
				}
				if (Indices.Count != expression.Indices.Count)
				{
					return false;
				}
				for (int i = 0; i < Indices.Count; i++)
				{
					if (!Indices[i].Equals(expression.Indices[i]))
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Only the target feeds the hash, which still agrees with Equals because equal
			// indexers need equal targets.
			return Target.GetHashCode();
		}

		public override string ToString()
		{
			using (StringWriter w = new StringWriter(CultureInfo.InvariantCulture))
			{
				w.Write(Target.ToString());
				w.Write("[");
				for (int i = 0; i < Indices.Count; i++)
				{
					if (i != 0)
					{
						w.Write(", ");
					}
					w.Write(Indices[i].ToString());
				}
				w.Write("]");
				return w.ToString();
			}
		}

		public override int StartIlOffset
		{
			get
			{
				// With no target the node's own IlOffset is used. Otherwise a target offset of 0
				// or more wins: a target at 4 gives 4, and a target at -1 falls back to the base
				// value.
				if (target == null)
				{
					return IlOffset;
				}
				int num = target.StartIlOffset;
				if (num >= 0)
				{
					return num;
				}
				return base.StartIlOffset;
			}
		}
	}
}
