/*
 * A call node: the invoked method expression and its argument expressions.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(756)]
	public interface IMethodInvokeExpression : IExpression, IHasIlOffset
	{
		IExpression Method { get; set; }
		IExpressionCollection Arguments { get;}
	}
}
