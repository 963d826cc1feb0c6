/*
 * A type reference by name and namespace, with an untyped Owner, a ValueType flag and a
 * GenericType link; Resolve returns its declaration.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(655)]
	public interface ITypeReference : IComparable, IType, IGenericArgumentProvider, IMetadataItem
	{
		ITypeDeclaration Resolve();
		object Owner { get; set; }
		string Name { get; set; }
		string Namespace { get; set; }
		ITypeReference GenericType { get; set; }
		bool ValueType { get; set;}
	}
}
