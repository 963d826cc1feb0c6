/*
 * Anything that carries generic arguments, exposed through a getter-only type collection.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(607)]
	public interface IGenericArgumentProvider : IComparable
	{
		ITypeCollection GenericArguments { get;}
	}
}
