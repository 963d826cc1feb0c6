/*
 * Models a cast of an inner expression to a target type, and keeps a list of elided IL offsets
 * that callers can add to, copy from another IElidedOffsetInfo, or read back as an array. Equality
 * and the hash look only at the target type and the inner expression, so the elided offsets never
 * affect them. StartIlOffset uses the inner expression's offset when it is known.
 */
using System;
using System.Collections;
using SmartAssembly.SmartExceptionsCore;
using Diagnostics;
using Resources2;

namespace Reflector.CodeModel.Memory
{
	[TypeId(832)]
	public sealed class CastExpression : Expression, ICastExpression, IExpression, IHasIlOffset, IElidedOffsetInfo
	{
		private IType targetType;

		private IExpression expression;

		/// <summary>
		/// Null until the first offset is added; keeps boxed ints in insertion order, duplicates
		/// included.
		/// </summary>
		private ArrayList elidedOffsets = null;

		public IType TargetType
		{
			get
			{
				try
				{
					return this.targetType;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7407, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.targetType = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7408, this, value);
					throw;
				}
			}
		}

		public IExpression Expression
		{
			get
			{
				try
				{
					return this.expression;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7409, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.expression = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7410, this, value);
					throw;
				}
			}
		}

		public void AddElidedOffset(int offset)
		{
			try
			{
				if (this.elidedOffsets == null)
				{
					this.elidedOffsets = new System.Collections.ArrayList();
				}
				this.elidedOffsets.Add(offset);
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7411, this, offset);
				throw;
			}
		}

		public void CopyElidedOffsets(IElidedOffsetInfo from)
		{
			int offset = default;
			int[] offsets = default;
			int index = default;
			try
			{
				// A null source is ignored; the source's offsets are appended after any already
				// held.
				if (from != null)
				{
					offsets = from.GetElidedOffsets();
					index = 0;
					while (index < offsets.Length)
					{
						offset = offsets[index];
						AddElidedOffset(offset);
						index++;
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7412, offset, offsets, index, this, from);
				throw;
			}
		}

		public int[] GetElidedOffsets()
		{
			try
			{
				// Without offsets a new empty array is returned; otherwise ToArray builds a fresh
				// int array, so changing it does not touch the list.
				if (this.elidedOffsets == null)
				{
					return new int[0];
				}
				return (int[])this.elidedOffsets.ToArray(typeof(int));
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7413, this);
				throw;
			}
		}

		public override bool Equals(object obj)
		{
			Reflector.CodeModel.ICastExpression castExpression = default;
			try
			{
				if ((object)this == obj)
				{
					return true;
				}
				castExpression = (obj as Reflector.CodeModel.ICastExpression);
				if (castExpression != null)
				{
					// The target types are compared first; the inner expressions decide only when
					// the types match.
					if (((System.Object)this.TargetType).Equals((System.Object)castExpression.TargetType))
					{
						return this.Expression.Equals(castExpression.Expression);
					}
					return false;
				}
				return false;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7414, castExpression, this, obj);
				throw;
			}
		}

		public override int GetHashCode()
		{
			try
			{
				// Only the inner expression is hashed; equal casts share it, so they hash alike.
				return this.Expression.GetHashCode();
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7415, this);
				throw;
			}
		}

		public override string ToString()
		{
			string[] array = default;
			try
			{
				// Five pieces: string-table text, the target type, string-table text, the inner
				// expression, string-table text.
				array = new string[5];
				array[0] = StringTable.GetString(62040);
				array[1] = ((System.Object)this.TargetType).ToString();
				array[2] = StringTable.GetString(31475);
				array[3] = this.Expression.ToString();
				array[4] = StringTable.GetString(3103);
				return string.Concat(array);
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7416, array, this);
				throw;
			}
		}

		public override int StartIlOffset
		{
			get
			{
				int startIlOffset = default;
				try
				{
					// The field is read directly, so the inner expression must be set; a negative
					// offset means unknown and falls back to the base offset.
					startIlOffset = this.expression.StartIlOffset;
					if (startIlOffset >= 0)
					{
						return startIlOffset;
					}
					return base.StartIlOffset;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7417, startIlOffset, this);
					throw;
				}
			}
		}

		public CastExpression()
		{
			try
			{
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7418, this);
				throw;
			}
		}
	}

}
