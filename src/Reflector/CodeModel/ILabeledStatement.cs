/*
 * A statement node wrapping another statement under a string label name.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(748)]
	public interface ILabeledStatement : IStatement, IHasIlOffset
	{
		string Name { get; set; }
		IStatement Statement { get; set; }
	}
}
