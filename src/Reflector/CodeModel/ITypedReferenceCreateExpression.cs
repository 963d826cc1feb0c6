/*
 * An expression node creating a typed reference from an expression.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(790)]
	public interface ITypedReferenceCreateExpression : IExpression, IHasIlOffset
	{
		IExpression Expression { get; set; }
	}
}
