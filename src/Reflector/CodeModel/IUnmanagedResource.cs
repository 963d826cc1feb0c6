/*
 * An unmanaged resource entry: untyped Type and Name, language, code page and raw byte value.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(796)]
	public interface IUnmanagedResource
	{
		object Type { get; set; }
		object Name { get; set; }
		int Language { get; set; }
		int CodePage { get; set; }
		byte[] Value { get; set; }
	}
}
