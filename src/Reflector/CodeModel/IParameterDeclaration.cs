/*
 * A parameter declaration adding a type and custom attributes to a parameter reference.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(612)]
	public interface IParameterDeclaration : IParameterReference, ICustomAttributeProvider
	{
		IType ParameterType { get; set;}
	}
}
