/*
 * A throw statement node with the thrown expression.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(786)]
	public interface IThrowExceptionStatement : IStatement, IHasIlOffset
	{
		IExpression Expression { get; set; }
	}
}
