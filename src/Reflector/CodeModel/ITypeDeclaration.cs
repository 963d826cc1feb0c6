/*
 * A full type declaration extending ITypeReference: base type, implemented interfaces, nested
 * types, methods, fields, properties, events, visibility, and flags such as Interface, Abstract,
 * Sealed and BeforeFieldInit. The member collections are getter-only, so members are changed
 * through the collections themselves.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(656)]
	public interface ITypeDeclaration : ITypeReference, IComparable, IType, IMetadataItem, ICustomAttributeProvider, IGenericArgumentProvider, IDocumentationProvider
	{
		ITypeReference BaseType { get; set; }
		ITypeReferenceCollection Interfaces { get; }
		ITypeDeclarationCollection NestedTypes { get; }
		IMethodDeclarationCollection Methods { get; }
		IFieldDeclarationCollection Fields { get; }
		IPropertyDeclarationCollection Properties { get; }
		IEventDeclarationCollection Events { get; }
		TypeVisibility Visibility { get; set; }
		bool Interface { get; set; }
		bool Abstract { get; set; }
		bool Sealed { get; set; }
		bool SpecialName { get; set; }
		bool RuntimeSpecialName { get; set; }
		bool BeforeFieldInit { get; set; }
	}
}
