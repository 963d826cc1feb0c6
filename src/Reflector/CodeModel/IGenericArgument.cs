/*
 * A generic argument type located by its owner and position; Resolve yields an IType.
 */
using System;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(544)]
	public interface IGenericArgument : IType, IComparable
	{
		IGenericArgumentProvider Owner { get; set;}
		int Position { get; set;}
		IType Resolve();
	}
}
