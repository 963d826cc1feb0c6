/*
 * A named generic parameter with variance, constraint types and custom attributes, built on
 * IGenericArgument.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(545)]
	public interface IGenericParameter : IGenericArgument, IComparable, IType, ICustomAttributeProvider
	{
		string Name { get; set;}
		GenericParameterVariance Variance { get; set;}
		ITypeCollection Constraints { get;}
	}
}
