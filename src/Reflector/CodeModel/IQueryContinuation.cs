/*
 * A query continuation naming a variable and a further query body.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(772)]
	public interface IQueryContinuation
	{
		IVariableDeclaration Variable { get; set; }
		IQueryBody Body { get; set; }
	}
}
