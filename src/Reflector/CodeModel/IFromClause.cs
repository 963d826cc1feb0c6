/*
 * A query from clause binding a declared range variable to a source expression.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(740)]
	public interface IFromClause : IQueryClause
	{
		IVariableDeclaration Variable { get; set; }
		IExpression Expression { get; set; }
	}
}
