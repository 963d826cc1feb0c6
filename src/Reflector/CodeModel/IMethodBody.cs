/*
 * A method's IL body: max stack, local initialization flag, local variables, exception handlers
 * and instructions.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(591)]
	public interface IMethodBody
	{
		int MaxStack { get; set;}
		bool InitializeLocalVariables { get; set;}
		IVariableDeclarationCollection LocalVariables { get; }
		IExceptionHandlerCollection ExceptionHandlers { get;}
		IInstructionCollection Instructions { get; }
	}
}
