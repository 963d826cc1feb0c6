/*
 * A type wrapping its element type with an optional modifier type reference.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(765)]
	public interface IOptionalModifier : IComparable, IType
	{
		ITypeReference Modifier { get; set;}
		IType ElementType { get; set;}
	}
}
