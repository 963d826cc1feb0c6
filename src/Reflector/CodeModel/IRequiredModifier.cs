/*
 * A type wrapping its element type with a required modifier type reference.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(777)]
	public interface IRequiredModifier : IComparable, IType
	{
		ITypeReference Modifier { get; set;}
		IType ElementType { get; set;}
	}
}
