/*
 * Represents a lock statement as the locked expression plus its block body, compared by value on
 * those two parts only; ReleaseIlOffset is carried alongside but ignored by Equals and
 * GetHashCode.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	public sealed class LockStatement : Statement, ILockStatement
	{
		private IExpression expression;

		private IBlockStatement body;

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

		public IBlockStatement Body
		{
			get
			{
				return this.body;
			}
			set
			{
				this.body = value;
			}
		}

		public int ReleaseIlOffset
		{
			get
			{
				return this.releaseIlOffset;
			}
			set
			{
				this.releaseIlOffset = value;
			}
		}

		/// <summary>
		/// Defaults to -1 until a caller assigns an offset.
		/// </summary>
		private int releaseIlOffset = -1;

		public override bool Equals(object obj)
		{
		 ILockStatement lockStatement = null;
			if (this == obj)
			{
				return true;
			}
			lockStatement = obj as ILockStatement;
			if (lockStatement != null)
			{
				if (!this.Expression.Equals(lockStatement.Expression))
				{
					return false;
				}
				if (!this.Body.Equals(lockStatement.Body))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Summing the two hashes keeps equal statements at equal hashes; both parts must be
			// non-null, since each is dereferenced.
			return this.Expression.GetHashCode() + this.Body.GetHashCode();
		}
	}
}
