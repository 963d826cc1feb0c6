/*
 * A method reference with a full signature; Resolve returns an IMethodDeclaration, and
 * GenericMethod links another reference.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(608)]
	public interface IMethodReference : IComparable, IMemberReference, IMetadataItem, IMethodSignature, IGenericArgumentProvider
	{
		IMethodDeclaration Resolve();
		IMethodReference GenericMethod { get; set;}
	}
}
