/*
 * Lets nodes carry a settable IL offset plus a read-only start offset.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(682)]
	public interface IHasIlOffset
	{
		int IlOffset { get; set; }
		int StartIlOffset { get; }
	}
}
