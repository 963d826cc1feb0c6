/*
 * A return statement node carrying the returned expression.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(759)]
	public interface IMethodReturnStatement : IStatement, IHasIlOffset
	{
		IExpression Expression { get; set; }
	}
}
