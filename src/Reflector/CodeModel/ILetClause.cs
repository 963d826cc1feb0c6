/*
 * A query let clause binding a new range variable to an expression.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(750)]
	public interface ILetClause : IQueryClause
	{
		IVariableDeclaration Variable { get; set; }
		IExpression Expression { get; set; }
	}
}
