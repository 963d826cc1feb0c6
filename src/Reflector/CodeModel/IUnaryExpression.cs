/*
 * A unary node: an operator plus its single operand expression.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(795)]
	public interface IUnaryExpression : IExpression, IHasIlOffset
	{
		UnaryOperator Operator { get; set; }
		IExpression Expression { get; set; }
	}
}
