/*
 * A query join clause with a range variable, a source In, key expressions On and Equality, and an
 * Into variable.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(747)]
	public interface IJoinClause : IQueryClause
	{
		IVariableDeclaration Variable { get; set; }
		IExpression In { get; set; }
		IExpression On { get; set; }
		IExpression Equality { get; set; }
		IVariableDeclaration Into { get; set; }
	}
}
