/*
 * Pairs a member reference with the value expression assigned to it. Equality needs both the
 * member and the value to be equal, while the hash uses the member alone, so equal initializers
 * hash alike. ToString writes the member's name, a string-table separator and the value, and
 * StartIlOffset comes from the value when it is known.
 */
using System;
using SmartAssembly.SmartExceptionsCore;
using Diagnostics;
using Resources2;

namespace Reflector.CodeModel.Memory
{
	[TypeId(890)]
	public sealed class MemberInitializerExpression : Expression, IMemberInitializerExpression, Reflector.CodeModel.IExpression, IHasIlOffset
	{
		private Reflector.CodeModel.IMemberReference member;

		private Reflector.CodeModel.IExpression valueExpression;

		public Reflector.CodeModel.IMemberReference Member
		{
			get
			{
				try
				{
					return this.member;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 8113, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.member = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 8114, this, value);
					throw;
				}
			}
		}

		public Reflector.CodeModel.IExpression Value
		{
			get
			{
				try
				{
					return this.valueExpression;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 8115, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.valueExpression = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 8116, this, value);
					throw;
				}
			}
		}

		public override bool Equals(object obj)
		{
			Reflector.CodeModel.IMemberInitializerExpression memberInitializerExpression = default;
			try
			{
				if ((object)this == obj)
				{
					return true;
				}
				memberInitializerExpression = (obj as Reflector.CodeModel.IMemberInitializerExpression);
				if (memberInitializerExpression != null)
				{
					// The members are compared through the member's own Equals before the values.
					if (!((System.Object)this.Member).Equals((System.Object)memberInitializerExpression.Member))
					{
						return false;
					}
					if (!this.Value.Equals(memberInitializerExpression.Value))
					{
						return false;
					}
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8117, memberInitializerExpression, this, obj);
				throw;
			}
		}

		public override int GetHashCode()
		{
			try
			{
				// Only the member is hashed; equal initializers share their member, so they hash
				// alike.
				return this.Member.GetHashCode();
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8118, this);
				throw;
			}
		}

		public override string ToString()
		{
			try
			{
				return this.Member.Name + StringTable.GetString(23827) + this.Value.ToString();
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8119, this);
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
					// The value field is read directly, so a value must be set; a negative offset
					// means unknown and falls back to the base offset.
					startIlOffset = this.valueExpression.StartIlOffset;
					if (startIlOffset >= 0)
					{
						return startIlOffset;
					}
					return base.StartIlOffset;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 8120, startIlOffset, this);
					throw;
				}
			}
		}

		public MemberInitializerExpression()
		{
			try
			{
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8121, this);
				throw;
			}
		}
	}

}
