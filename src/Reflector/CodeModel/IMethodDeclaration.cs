/*
 * Extends IMethodReference into a declaration with visibility, modifier flags such as Static,
 * Virtual, Abstract and NewSlot, explicit Overrides and a Body. Body is typed object, so callers
 * must check its runtime type before using it.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(609)]
	public interface IMethodDeclaration : IComparable, IMethodReference, IMetadataItem, IMethodSignature, IMemberDeclaration, IMemberReference, ICustomAttributeProvider, IDocumentationProvider, IGenericArgumentProvider
	{
		IMethodReferenceCollection Overrides { get; }
		MethodVisibility Visibility { get; set;}
		bool Static { get; set;}
		bool Final { get; set;}
		bool Virtual { get; set;}
		bool NewSlot { get; set;}
		bool Abstract { get; set;}
		bool SpecialName { get; set;}
		bool RuntimeSpecialName { get; set;}
		bool HideBySignature { get; set;}
		object Body { get; set;}
	}
}
