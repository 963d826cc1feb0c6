/*
 * A type that wraps an element type as a reference.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(774)]
	public interface IReferenceType : IComparable, IType
	{
		IType ElementType { get; set;}
	}
}
