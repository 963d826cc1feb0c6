/*
 * Holds comment text and prints it with a "// " prefix. Equality and hashing use the text,
 * compared by string equality.
 */
using System;
using Reflector.CodeModel;

namespace Reflector.CodeModel.Memory
{
	public sealed class Comment : IComment
	{
		private string text;

		public string Text
		{
			get
			{
				return text;
			}
			set
			{
				text = value;
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IComment comment = obj as IComment;
			if (comment != null)
			{
				// Text must be set here and in GetHashCode, or a null reference throws.
				if (!Text.Equals(comment.Text))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			return Text.GetHashCode();
		}

		public override string ToString()
		{
			return "// " + text;
		}
	}
}
