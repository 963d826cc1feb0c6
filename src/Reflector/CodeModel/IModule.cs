/*
 * A module within an assembly: location, version GUID, target runtime string, file alignment,
 * PE32+ and 32-bit flags, plus getter-only collections of types, assembly references, module
 * references and unmanaged resources. It extends IModuleReference, so it also has a name and
 * Resolve.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(626)]
	public interface IModule : IComparable, IModuleReference, ICustomAttributeProvider
	{
		IAssembly Assembly { get; set; }
		string Location { get; set;}
		System.Guid Version { get; set;}
		string TargetRuntimeVersion { get; set;}
		int FileAlignment { get; set; }
		ITypeDeclarationCollection Types { get;}
		IAssemblyReferenceCollection AssemblyReferences { get;}
		IModuleReferenceCollection ModuleReferences { get;}
		IUnmanagedResourceCollection UnmanagedResources { get; }
		bool Pe32Plus { get; set; }
		bool Required32Bit { get; set; } 
	}
}
