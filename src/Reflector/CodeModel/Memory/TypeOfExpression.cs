/*
 * Models a typeof expression over a type; CustomAttribute's ReadValue builds one for each
 * type-valued argument that reads as a type. Two instances are equal when their types are equal,
 * the hash is the type's hash, and ToString wraps the type's text in string-table pieces.
 */
using System;
using SmartAssembly.SmartExceptionsCore;
using Diagnostics;
using Resources2;

namespace Reflector.CodeModel.Memory
{
	[TypeId(948)]
	public sealed class TypeOfExpression : Expression, ITypeOfExpression, IExpression, IHasIlOffset
	{
		private IType type;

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
					ExceptionReporter.Report(ex, 8884, this);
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
					ExceptionReporter.Report(ex, 8885, this, value);
					throw;
				}
			}
		}

		public override bool Equals(object obj)
		{
			Reflector.CodeModel.ITypeOfExpression typeOfExpression = default;
			try
			{
				if ((object)this == obj)
				{
					return true;
				}
				typeOfExpression = (obj as Reflector.CodeModel.ITypeOfExpression);
				if (typeOfExpression != null)
				{
					// The comparison calls the type's own Equals, so this instance's type must be
					// set.
					if (!((System.Object)this.Type).Equals((System.Object)typeOfExpression.Type))
					{
						return false;
					}
					return true;
				}
				return false;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8886, typeOfExpression, this, obj);
				throw;
			}
		}

		public override int GetHashCode()
		{
			try
			{
				// Uses the type's hash, which keeps it in step with Equals.
				return ((System.Object)this.Type).GetHashCode();
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8887, this);
				throw;
			}
		}

		public override string ToString()
		{
			try
			{
				return StringTable.GetString(63309) + ((System.Object)this.Type).ToString() + StringTable.GetString(3103);
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8888, this);
				throw;
			}
		}

		public TypeOfExpression()
		{
			try
			{
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8889, this);
				throw;
			}
		}
	}
}
