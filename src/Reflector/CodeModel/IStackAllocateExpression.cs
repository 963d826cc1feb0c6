/*
 * A stack allocation expression node built from a Type and an Expression.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(781)]
	public interface IStackAllocateExpression : IExpression, IHasIlOffset
	{
		IType Type { get; set; }
		IExpression Expression { get; set; }
	}
}
