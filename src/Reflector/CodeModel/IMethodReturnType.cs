/*
 * A method's return type, which can also carry custom attributes.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(623)]		
	public interface IMethodReturnType : ICustomAttributeProvider
	{
		IType Type { get; set; }
	}
}
