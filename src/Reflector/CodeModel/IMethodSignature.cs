/*
 * Signature parts shared by method references and declarations: this flags, calling convention,
 * return type and parameters.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(606)]
	public interface IMethodSignature
	{
		bool HasThis { get; set; }
		bool ExplicitThis { get; set; }
		MethodCallingConvention CallingConvention { get; set; }
		IMethodReturnType ReturnType { get; set; }
		IParameterDeclarationCollection Parameters { get;}
	}
}
