// Stand-in for the Windows debug-symbol reader (the diasymreader COM classes and the metadata
// importer that the native binder is handed). On Windows the two binder classes are created
// through COM; elsewhere creating them fails and no local names are read. Portable PDBs, which
// the compilers here write, are read with System.Reflection.Metadata instead.
using System.Collections;
using System.IO;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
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
		/// <summary>
		/// Whether the symbol file is a portable PDB: metadata, which starts with "BSJB".
		/// </summary>
		internal static bool IsPortable(string pdbPath)
		{
			using (FileStream stream = File.OpenRead(pdbPath))
			{
				return stream.ReadByte() == 'B' && stream.ReadByte() == 'S' && stream.ReadByte() == 'J' && stream.ReadByte() == 'B';
			}
		}

		/// <summary>
		/// The names of a method's locals in a portable PDB, by slot, from all of its scopes.
		/// </summary>
		internal static IDictionary GetLocalNames(string pdbPath, int methodToken)
		{
			using (FileStream stream = File.OpenRead(pdbPath))
			using (MetadataReaderProvider provider = MetadataReaderProvider.FromPortablePdbStream(stream))
			{
				MetadataReader reader = provider.GetMetadataReader();
				Hashtable names = new Hashtable();
				foreach (LocalScopeHandle scope in reader.GetLocalScopes(MetadataTokens.MethodDefinitionHandle(methodToken & 0xFFFFFF)))
				{
					foreach (LocalVariableHandle handle in reader.GetLocalScope(scope).GetLocalVariables())
					{
						LocalVariable variable = reader.GetLocalVariable(handle);
						names[variable.Index] = reader.GetString(variable.Name);
					}
				}
				return names;
			}
		}
	}
}
