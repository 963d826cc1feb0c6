/*
 * A null-coalescing expression node made of a Condition and an Expression operand.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(763)]
	public interface INullCoalescingExpression : IExpression, IHasIlOffset
	{
		IExpression Condition { get; set; }
		IExpression Expression { get; set; }
	}
}
