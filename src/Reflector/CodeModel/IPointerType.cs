/*
 * A pointer type over an element type.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(767)]
	public interface IPointerType : IComparable, IType
	{
		IType ElementType { get; set;}
	}
}
