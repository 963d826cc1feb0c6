/*
 * A query select operation projecting one expression.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(778)]
	public interface ISelectOperation : IQueryOperation
	{
		IExpression Expression { get; set; }
	}
}
