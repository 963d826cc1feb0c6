// Stand-in for the Windows debug-symbol reader (the diasymreader COM classes and the metadata
// importer that the native binder is handed). On Windows the two binder classes are created
// through COM; elsewhere creating them fails and no local names are read.
using System.Runtime.InteropServices;

namespace App.Metadata
{
	/// <summary>
	/// The native symbol binder of the side-by-side symbol reader.
	/// </summary>
	[ComImport, Guid("0A29FF9E-7F9C-4437-8B11-F424491E3931")]
	internal class CorSymBinderSxS
	{
	}

	/// <summary>
	/// The older native symbol binder, used when the side-by-side one is not registered.
	/// </summary>
	[ComImport, Guid("AA544D41-28CB-11d3-BD22-0000F80849BD")]
	internal class CorSymBinder
	{
	}

	/// <summary>
	/// The metadata importer handed to the native binder; the binder reads no metadata through
	/// it here.
	/// </summary>
	internal class SymbolBinderBase
	{
	}
}
