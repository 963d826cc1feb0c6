/*
 * Models an array creation in the code model: an element type, optional dimension expressions and
 * an optional initializer block. Dimensions is created on first access, so callers never get null
 * from it, while the initializer stays null unless set. Equality compares type, initializer and
 * dimensions in order, and the hash uses the type alone, so equal instances hash alike.
 * StartIlOffset is taken from the dimensions, with the base offset used only when there is neither
 * an initializer nor a dimension.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using SmartAssembly.SmartExceptionsCore;
using Diagnostics;
using Resources2;

namespace Reflector.CodeModel.Memory
{
	[TypeId(813)]
	public sealed class ArrayCreateExpression : Expression, IArrayCreateExpression, IExpression, IHasIlOffset
	{
		private IType type;

		private IBlockExpression initializer;

		private IExpressionCollection dimensions;

		public override int StartIlOffset
		{
			get
			{
				Reflector.CodeModel.IExpression expression = default;
				int firstOffset = default;
				Reflector.CodeModel.IExpression current = default;
				int startIlOffset = default;
				IEnumerator enumerator = default;
				System.IDisposable disposable = default;
				try
				{
					// Seeding with the initializer means the result comes from the dimensions
					// whenever one exists, even when none of them has a known offset; the
					// initializer's own offset is never read.
					expression = this.initializer;
					firstOffset = -1;
					enumerator = ((System.Collections.IEnumerable)this.Dimensions).GetEnumerator();
					try
					{
						while (enumerator.MoveNext())
						{
							current = (Reflector.CodeModel.IExpression)enumerator.Current;
							startIlOffset = current.StartIlOffset;
							// A dimension replaces the candidate when none is held yet, when the
							// held offset is unknown (negative), or when its own known offset is
							// lower. Example: offsets 12, -1, 8 take 12, keep 12, then take 8.
							if (expression == null || firstOffset < 0 || (startIlOffset >= 0 && startIlOffset < firstOffset))
							{
								expression = current;
								firstOffset = startIlOffset;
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
					// With an initializer and no dimensions, firstOffset is still -1 and that is
					// what is returned.
					if (expression != null)
					{
						return firstOffset;
					}
					return base.StartIlOffset;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7193, expression, firstOffset, current, startIlOffset, enumerator, disposable, this);
					throw;
				}
			}
		}

		public IType Type
		{
			get
			{
				try
				{
					return this.type;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7194, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.type = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7195, this, value);
					throw;
				}
			}
		}

		public IBlockExpression Initializer
		{
			get
			{
				try
				{
					return this.initializer;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7196, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.initializer = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7197, this, value);
					throw;
				}
			}
		}

		public IExpressionCollection Dimensions
		{
			get
			{
				try
				{
					// Created on first read, so StartIlOffset, Equals and ToString may allocate an
					// empty collection.
					if (this.dimensions == null)
					{
						this.dimensions = new Reflector.CodeModel.Memory.ExpressionCollection();
					}
					return this.dimensions;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7198, this);
					throw;
				}
			}
		}

		public override bool Equals(object obj)
		{
			Reflector.CodeModel.IArrayCreateExpression arrayCreateExpression = default;
			int index = default;
			try
			{
				if ((object)this == obj)
				{
					return true;
				}
				arrayCreateExpression = (obj as Reflector.CodeModel.IArrayCreateExpression);
				if (arrayCreateExpression != null)
				{
					// The types are compared first, through the type's own Equals.
					if (!((System.Object)this.Type).Equals((System.Object)arrayCreateExpression.Type))
					{
						return false;
					}
					// The initializers must both be null or be equal.
					if (this.Initializer != null)
					{
						if (!this.Initializer.Equals(arrayCreateExpression.Initializer))
						{
							return false;
						}
					}
					else if (arrayCreateExpression.Initializer != null)
					{
						return false;
					}
					// Dimensions must match in count and then element by element in order.
					if (((System.Collections.ICollection)this.Dimensions).Count != ((System.Collections.ICollection)arrayCreateExpression.Dimensions).Count)
					{
						return false;
					}
					index = 0;
					while (index < ((System.Collections.ICollection)this.Dimensions).Count)
					{
						if (!this.Dimensions[index].Equals(arrayCreateExpression.Dimensions[index]))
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
				ExceptionReporter.Report(ex, 7199, arrayCreateExpression, index, this, obj);
				throw;
			}
		}

		public override int GetHashCode()
		{
			try
			{
				// Only the type is hashed; equal instances share a type, so they hash alike.
				return this.Type.GetHashCode();
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7200, this);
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
					((System.IO.TextWriter)stringWriter).Write(StringTable.GetString(31250));
					((System.IO.TextWriter)stringWriter).Write(this.Type.ToString());
					((System.IO.TextWriter)stringWriter).Write(StringTable.GetString(21303));
					// Dimensions are written in order with a separator between them, between the
					// string-table pieces on either side; the initializer's text follows only when
					// one is set.
					index = 0;
					while (index < ((System.Collections.ICollection)this.Dimensions).Count)
					{
						if (index != 0)
						{
							((System.IO.TextWriter)stringWriter).Write(StringTable.GetString(25498));
						}
						((System.IO.TextWriter)stringWriter).Write(this.Dimensions[index].ToString());
						index++;
					}
					((System.IO.TextWriter)stringWriter).Write(StringTable.GetString(13301));
					if (this.Initializer != null)
					{
						((System.IO.TextWriter)stringWriter).Write(StringTable.GetString(186));
						((System.IO.TextWriter)stringWriter).Write(this.Initializer.ToString());
					}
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
				ExceptionReporter.Report(ex, 7201, stringWriter, index, result, this);
				throw;
			}
		}

		public ArrayCreateExpression()
		{
			try
			{
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7202, this);
				throw;
			}
		}
	}

}
