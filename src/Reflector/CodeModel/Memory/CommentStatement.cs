/*
 * Wraps a comment as a statement, implementing IStatement directly rather than deriving from
 * Statement. It has no IL position and defers equality, hash and text to the wrapped comment.
 */
using System;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class CommentStatement : ICommentStatement, IStatement
	{
		private IComment comment;

		public IComment Comment
		{
			get
			{
				return comment;
			}
			set
			{
				comment = value;
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			ICommentStatement commentStatement = obj as ICommentStatement;
			if (commentStatement != null)
			{
				if (!this.Comment.Equals(commentStatement.Comment))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Always reports -1, meaning no IL offset, and discards any assigned value, so
		/// StartIlOffset is -1 too.
		/// </summary>
		public int IlOffset
		{
			get
			{
				return -1;
			}
			set
			{
			}
		}

		public int StartIlOffset
		{
			get
			{
				return IlOffset;
			}
		}

		public override int GetHashCode()
		{
			return this.Comment.GetHashCode();
		}

		public override string ToString()
		{
			return this.Comment.ToString();
		}
	}
}
