/*
 * Models a function pointer type by its calling convention, this-pointer flags, return type and
 * parameters. Equality is delegated to AssemblyUtilities.TypeEquals. CompareTo applies its own
 * field-by-field ordering, and ToString renders a C-style signature.
 */
using System;
using System.Globalization;
using System.IO;
using Internal;
using App.Metadata;

namespace Reflector.CodeModel.Memory
{
	public sealed class FunctionPointer : IFunctionPointer, IType, IComparable, IMethodSignature
	{
		private MethodCallingConvention m_callingConvention;
		private bool m_hasThis;
		private bool m_explicitThis;
		private IMethodReturnType m_returnType;
		private IParameterDeclarationCollection m_parameters;

		public MethodCallingConvention CallingConvention
		{
			get
			{
				return this.m_callingConvention;
			}
			set
			{
				this.m_callingConvention = value;
			}
		}

		public bool HasThis
		{
			get
			{
				return this.m_hasThis;
			}
			set
			{
				this.m_hasThis = value;
			}
		}

		public bool ExplicitThis
		{
			get
			{
				return this.m_explicitThis;
			}
			set
			{
				this.m_explicitThis = value;
			}
		}

		public IMethodReturnType ReturnType
		{
			get
			{
				return this.m_returnType;
			}
			set
			{
				this.m_returnType = value;
			}
		}

		public IParameterDeclarationCollection Parameters
		{
			get
			{
				// Created on first read, so callers never see a null collection.
				if (this.m_parameters == null)
				{
					this.m_parameters = new ParameterDeclarationCollection();
				}
				return this.m_parameters;
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IType type = obj as IType;
			if (type != null)
			{
				return AssemblyUtilities.TypeEquals(this, type);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Uses only the calling convention, so pointers that differ only in their signature
			// share a hash.
			return this.CallingConvention.GetHashCode();
		}

		public override string ToString()
		{
			string str;
			// Invariant culture keeps the text independent of the current culture; a pointer
			// returning int with parameters int and string renders "int *(int, string)".
			StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
			try
			{
				writer.Write(this.ReturnType.Type.ToString());
				writer.Write(" *(");
				for (int i = 0; i < this.Parameters.Count; i++)
				{
					if (i != 0)
					{
						writer.Write(", ");
					}
					writer.Write(this.Parameters[i].ParameterType.ToString());
				}
				writer.Write(")");
				str = writer.ToString();
			}
			finally
			{
				if (writer != null)
				{
					writer.Dispose();
				}
			}
			return str;
		}

		public int CompareTo(object obj)
		{
			IFunctionPointer pointer = obj as IFunctionPointer;
			if (pointer != null)
			{
				int num2;
				int num3;
				// Ordering keys in turn: HasThis, ExplicitThis, calling convention, return type,
				// parameter count, then each parameter type. A pointer with a flag set sorts
				// before one without it, so this false and other true returns 1.
				if (this.m_hasThis != pointer.HasThis)
				{
					if (!this.m_hasThis)
					{
						return 1;
					}
					return -1;
				}
				if (this.m_explicitThis != pointer.ExplicitThis)
				{
					if (!this.m_explicitThis)
					{
						return 1;
					}
					return -1;
				}
				if (this.m_callingConvention != pointer.CallingConvention)
				{
					// Calling conventions are compared by their underlying integer values.
					num2 = (int) this.m_callingConvention;
					num3 = (int) pointer.CallingConvention;
					return num2.CompareTo(num3);
				}
				int num = this.m_returnType.Type.CompareTo(pointer.ReturnType.Type);
				if (num != 0)
				{
					return num;
				}
				IParameterDeclarationCollection parameters = this.Parameters;
				if (parameters.Count != pointer.Parameters.Count)
				{
					// Fewer parameters sort first, e.g. two before three.
					if (parameters.Count < pointer.Parameters.Count)
					{
						return -1;
					}
					return 1;
				}
				for (int i = 0; i < parameters.Count; i++)
				{
					num = parameters[i].ParameterType.CompareTo(pointer.Parameters[i].ParameterType);
					if (num != 0)
					{
						return num;
					}
				}
				return 0;
			}
			// Any object that is not an IFunctionPointer, null included, compares as greater than
			// this one.
			return -1;
		}
	}
}
