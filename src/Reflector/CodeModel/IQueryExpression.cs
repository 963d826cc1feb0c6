/*
 * A query expression node: opening from clause plus query body.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(773)]
	public interface IQueryExpression : IExpression, IHasIlOffset
	{
		IFromClause From { get; set; }
		IQueryBody Body { get; set; }
	}
}
