/*
 * One IL instruction: its offset, an integer Code and an untyped operand Value.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(547)]
	public interface IInstruction
	{
		int Offset { get; set; }
		int Code { get; set; }
		object Value { get; set; }
	}
}
