/*
 * A query ordering clause: sort key expression and direction.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(766)]
	public interface IOrderClause : IQueryClause
	{
		IExpression Expression { get; set;}
		OrderDirection Direction { get; set;}
	}
}
