/*
 * Holds a piece of source text as an expression; CustomAttribute puts one in place of arguments it
 * could not decode. Equality and the hash both come from the text, so snippets with equal text are
 * equal and hash alike.
 */
using System;
using SmartAssembly.SmartExceptionsCore;
using Diagnostics;

namespace Reflector.CodeModel.Memory
{
	[TypeId(932)]
	public sealed class SnippetExpression : Expression, ISnippetExpression, IExpression, IHasIlOffset
	{
		private string snippetValue;

		public string Value
		{
			get
			{
				try
				{
					return this.snippetValue;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 8641, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.snippetValue = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 8642, this, value);
					throw;
				}
			}
		}

		public override bool Equals(object obj)
		{
			ISnippetExpression snippetExpression = default;
			try
			{
				if ((object)this == obj)
				{
					return true;
				}
				snippetExpression = (obj as ISnippetExpression);
				if (snippetExpression != null)
				{
					// string.Equals here is ordinal and case-sensitive, and this instance's text
					// must be set.
					return this.Value.Equals(snippetExpression.Value);
				}
				return false;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8643, snippetExpression, this, obj);
				throw;
			}
		}

		public override int GetHashCode()
		{
			try
			{
				return this.Value.GetHashCode();
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8644, this);
				throw;
			}
		}

		public SnippetExpression()
		{
			try
			{
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8645, this);
				throw;
			}
		}
	}

}
