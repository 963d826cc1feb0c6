/*
 * A property reference with a type, parameters and a GenericProperty link; Resolve returns its
 * IPropertyDeclaration.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(632)]
	public interface IPropertyReference : IComparable, IMemberReference
	{
		IPropertyDeclaration Resolve();
		IType PropertyType { get; set; }
		IParameterDeclarationCollection Parameters { get; }
		IPropertyReference GenericProperty { get; set;}
	}
}
