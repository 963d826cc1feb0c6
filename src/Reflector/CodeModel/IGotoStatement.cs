/*
 * A goto statement node that names its target label as a string.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(743)]
	public interface IGotoStatement : IStatement, IHasIlOffset
	{
		string Name { get; set; }
	}
}
