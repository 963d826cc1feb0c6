/*
 * A namespace: a name plus its type declarations.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(762)]
	public interface INamespace
	{
		string Name { get; set;}
		ITypeDeclarationCollection Types { get;}
	}
}
