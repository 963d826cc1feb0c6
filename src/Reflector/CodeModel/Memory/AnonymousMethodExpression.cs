/*
 * Models an anonymous delegate with its delegate type, parameters, return type, body and the
 * method declaration it was captured from. Equality is structural over the signature and body
 * only. The node always reports an artificially introduced start offset.
 */
namespace Reflector.CodeModel.Memory
{
	using System;
	using System.IO;

	public sealed class AnonymousMethodExpression : Expression, IAnonymousMethodExpression, IExpression, IHasIlOffset
	{
		private IType m_type;
		private IParameterDeclarationCollection m_parameters;
		private IMethodReturnType m_returnType;
		private IBlockStatement m_body;
		/// <summary>
		/// The captured method declaration; neither it nor the delegate type takes part in Equals.
		/// </summary>
		private IMethodDeclaration m_method;

		public IMethodDeclaration CapturedMethodDeclaration
		{
			get
			{
				return this.m_method;
			}
			set
			{
				this.m_method = value;
			}
		}

		public IType DelegateType
		{
			get
			{
				return this.m_type;
			}
			set
			{
				this.m_type = value;
			}
		}

		public IParameterDeclarationCollection Parameters
		{
			get
			{
				// Created on first read, so callers can add parameters without assigning a
				// collection.
				if (this.m_parameters == null)
				{
					this.m_parameters = new ParameterDeclarationCollection();
				}
				return this.m_parameters;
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

		public IBlockStatement Body
		{
			get
			{
				return this.m_body;
			}
			set
			{
				this.m_body = value;
			}
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			IAnonymousMethodExpression expression = obj as IAnonymousMethodExpression;
			if (expression != null)
			{
				// Compares the parameter count first, then each parameter type in order, then the
				// return type and the body. Parameter names are not compared, so delegate(int a)
				// and delegate(int b) with equal bodies are equal.
				if (this.Parameters.Count != expression.Parameters.Count)
				{
					return false;
				}
				for (int i = 0; i < this.Parameters.Count; i++)
				{
					if (!this.Parameters[i].ParameterType.Equals(expression.Parameters[i].ParameterType))
					{
						return false;
					}
				}
				if (!this.ReturnType.Equals(expression.ReturnType))
				{
					return false;
				}
				if (!this.Body.Equals(expression.Body))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Based only on what Equals compares, so equal anonymous methods give equal hashes.
			return this.Parameters.Count;
		}

		public override string ToString()
		{
			StringWriter writer = new StringWriter();
			try
			{
				// Writes "delegate(", the parameter types separated by commas, ")" and "{", then
				// the body text; for example "delegate(int, string){" followed by the body.
				writer.Write("delegate");
				writer.Write("(");
				IParameterDeclarationCollection parameters = this.Parameters;
				for (int i = 0; i < parameters.Count; i++)
				{
					if (i != 0)
					{
						writer.Write(", ");
					}
					writer.Write(parameters[i].ParameterType.ToString());
				}
				writer.Write(")");
				writer.Write("{");
				writer.Write(this.Body.ToString());
				return writer.ToString();
			}
			finally
			{
				if (writer != null)
				{
					writer.Dispose();
				}
			}
		}

		public override int StartIlOffset
		{
			get
			{
				// Always -2, the value of OffsetConstants.c_ArtificallyIntroduced, whatever
				// IlOffset holds. Wrapper nodes such as AddressOfExpression see this negative
				// value and fall back to their own offset.
				return -2;
			}
		}
	}
}
