/*
 * A property declaration built on IPropertyReference, with getter and setter held as method
 * references, an initializer expression, special-name flags and HasThis.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(633)]
	public interface IPropertyDeclaration : IComparable, IMemberDeclaration, ICustomAttributeProvider, IDocumentationProvider, IPropertyReference, IMemberReference
	{
		IMethodReference SetMethod { get; set;}
		IMethodReference GetMethod { get; set;}
		IExpression Initializer { get; set; }
		bool SpecialName { get; set;}
		bool RuntimeSpecialName { get; set;}
		bool HasThis { get; set;}
	}
}
