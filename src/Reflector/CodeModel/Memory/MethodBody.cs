/*
 * Holds a method's compiled body: the maximum stack depth, a flag for initializing locals, and
 * collections of local variables, exception handlers and instructions. The three collections have
 * no setters and are created empty on first read, so callers fill them in place through the
 * getters.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	public sealed class MethodBody : IMethodBody
	{
		private int maxStack;

		private bool initializeLocalVariables;

		private IVariableDeclarationCollection localVariables;

		private IExceptionHandlerCollection exceptionHandlers;

		private IInstructionCollection instructions;

		public int MaxStack
		{
			get
			{
				return this.maxStack;
			}
			set
			{
				this.maxStack = value;
			}
		}

		public bool InitializeLocalVariables
		{
			get
			{
				return this.initializeLocalVariables;
			}
			set
			{
				this.initializeLocalVariables = value;
			}
		}

		public IVariableDeclarationCollection LocalVariables
		{
			get
			{
				// Lazy creation means a body that never touches a collection never allocates one.
				if (this.localVariables == null)
				{
					this.localVariables = new VariableDeclarationCollection();
				}
				return this.localVariables;
			}
		}

		public IExceptionHandlerCollection ExceptionHandlers
		{
			get
			{
				if (this.exceptionHandlers == null)
				{
					this.exceptionHandlers = new ExceptionHandlerCollection();
				}
				return this.exceptionHandlers;
			}
		}

		public IInstructionCollection Instructions
		{
			get
			{
				if (this.instructions == null)
				{
					this.instructions = new InstructionCollection();
				}
				return this.instructions;
			}
		}
	}
}
