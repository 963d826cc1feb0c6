/*
 * Models an ordered sequence of expressions kept in a collection created on first access. Two
 * blocks are equal when they hold equal expressions in the same order, and the hash combines the
 * count with each element's hash to match. ToString joins the elements with a separator between
 * string-table pieces, and StartIlOffset reports the smallest known offset among the base offset
 * and the elements.
 */
using System;
using System.Globalization;
using System.IO;
using SmartAssembly.SmartExceptionsCore;
using Diagnostics;
using Resources2;

namespace Reflector.CodeModel.Memory
{
	[TypeId(828)]
	public sealed class BlockExpression : Expression, IBlockExpression, IExpression, IHasIlOffset
	{
		private IExpressionCollection expressions;

		public IExpressionCollection Expressions
		{
			get
			{
				try
				{
					// Created on first read, so callers never see null and an untouched block
					// counts as empty.
					if (this.expressions == null)
					{
						this.expressions = new Reflector.CodeModel.Memory.ExpressionCollection();
					}
					return this.expressions;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7382, this);
					throw;
				}
			}
		}

		public override bool Equals(object obj)
		{
			Reflector.CodeModel.IBlockExpression blockExpression = default;
			int index = default;
			try
			{
				if ((object)this == obj)
				{
					return true;
				}
				blockExpression = (obj as Reflector.CodeModel.IBlockExpression);
				if (blockExpression != null)
				{
					// Counts are compared first so the element loop can index both collections.
					if (((System.Collections.ICollection)this.Expressions).Count != ((System.Collections.ICollection)blockExpression.Expressions).Count)
					{
						return false;
					}
					index = 0;
					while (index < ((System.Collections.ICollection)this.Expressions).Count)
					{
						if (!this.Expressions[index].Equals(blockExpression.Expressions[index]))
						{
							return false;
						}
						index++;
					}
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7383, blockExpression, index, this, obj);
				throw;
			}
		}

		/// <summary>
		/// Combines the count and the element hashes, so two equal blocks hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			try
			{
				int count = ((System.Collections.ICollection)this.Expressions).Count;
				int hash = count;
				for (int i = 0; i < count; i++)
				{
					// Example: element hashes 5 and 7 give 2, then 2*31+5 = 67, then 67*31+7 =
					// 2084; unchecked lets large values wrap instead of throwing.
					hash = unchecked(hash * 31 + this.Expressions[i].GetHashCode());
				}
				return hash;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7384, this);
				throw;
			}
		}

		public override string ToString()
		{
			StringWriter stringWriter = default;
			int index = default;
			string result = default;
			try
			{
				stringWriter = new StringWriter((System.IFormatProvider)CultureInfo.InvariantCulture);
				try
				{
					((System.IO.TextWriter)stringWriter).Write(StringTable.GetString(28857));
					// The separator goes only before the second and later elements, so an empty
					// block writes just the opening and closing pieces.
					index = 0;
					while (index < ((System.Collections.ICollection)this.Expressions).Count)
					{
						if (index != 0)
						{
							((System.IO.TextWriter)stringWriter).Write(StringTable.GetString(25498));
						}
						((System.IO.TextWriter)stringWriter).Write(this.Expressions[index].ToString());
						index++;
					}
					((System.IO.TextWriter)stringWriter).Write(StringTable.GetString(21013));
					result = stringWriter.ToString();
				}
				finally
				{
					if (stringWriter != null)
					{
						((System.IDisposable)stringWriter).Dispose();
					}
				}
				return result;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7385, stringWriter, index, result, this);
				throw;
			}
		}

		public override int StartIlOffset
		{
			get
			{
				int offset = default;
				Reflector.CodeModel.IExpression expression = default;
				int startIlOffset = default;
				System.Collections.IEnumerator enumerator = default;
				System.IDisposable disposable = default;
				try
				{
					// The base offset is the starting candidate; a negative value means unknown.
					offset = base.StartIlOffset;
					enumerator = ((System.Collections.IEnumerable)this.Expressions).GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							expression = (Reflector.CodeModel.IExpression)enumerator.Current;
							startIlOffset = expression.StartIlOffset;
							// Negative child offsets are ignored, and a known child offset
							// replaces an unknown or larger candidate. Example: base -1 with
							// children 20, -1, 14 gives 14.
							if (startIlOffset >= 0)
							{
								if (offset < 0 || startIlOffset < offset)
								{
									offset = startIlOffset;
								}
							}
						}
					}
					finally
					{
						disposable = (enumerator as System.IDisposable);
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
					return offset;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7386, offset, expression, startIlOffset, enumerator, disposable, this);
					throw;
				}
			}
		}

		public BlockExpression()
		{
			try
			{
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7387, this);
				throw;
			}
		}
	}

}
