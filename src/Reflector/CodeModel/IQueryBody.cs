/*
 * A query body: clause list, one operation and a continuation that nests another body.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(770)]
	public interface IQueryBody
	{
		IQueryClauseCollection Clauses { get;}
		IQueryOperation Operation { get; set;}
		IQueryContinuation  Continuation { get; set;}
	}
}
