/*
 * A query group operation pairing the grouped item expression with its key expression.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(745)]
	public interface IGroupOperation : IQueryOperation
	{
		IExpression Item { get; set; }
		IExpression Key { get; set; }
	}
}
