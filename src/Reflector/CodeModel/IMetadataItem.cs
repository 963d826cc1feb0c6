/*
 * Any item exposing a read-only integer metadata token.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(594)]
	public interface IMetadataItem
	{
		int Token { get; }
	}
}
