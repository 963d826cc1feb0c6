/*
 * A statement node filling a Length of memory at Offset with Value, each an expression.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(755)]
	public interface IMemoryInitializeStatement : IStatement, IHasIlOffset
	{
		IExpression Offset { get; set; }
		IExpression Value { get; set; }
		IExpression Length { get; set; }
	}
}
