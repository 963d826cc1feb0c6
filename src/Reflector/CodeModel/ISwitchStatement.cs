/*
 * A switch node: the tested expression and its getter-only case list.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(784)]
	public interface ISwitchStatement : IStatement, IHasIlOffset
	{
		IExpression Expression { get; set; }
		ISwitchCaseCollection Cases { get; }
	}
}
