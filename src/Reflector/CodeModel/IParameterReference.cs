/*
 * A parameter reference by name; Resolve returns its declaration.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(611)]
	public interface IParameterReference
	{
		IParameterDeclaration Resolve();
		string Name { get; set;}
	}
}
