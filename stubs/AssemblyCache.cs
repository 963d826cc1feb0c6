// Stand-in for the assembly cache API of the Windows runtime (fusion.dll: CreateAssemblyCache,
// CreateAssemblyEnum and the cache, enumerator and name objects they hand out). It works over
// Mono's global assembly cache: the gac folder beside the framework folder, whose entries are
// gac/<Name>/<Version>_<Culture>_<PublicKeyToken>/<Name>.dll, and the assemblies kept in the
// framework folder itself (mscorlib).
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;

namespace Fusion
{
	internal static class AssemblyCacheApi
	{
		private static ArrayList entries;

		public static int CreateAssemblyCache(out IAssemblyCache2 cache, int reserved)
		{
			cache = new AssemblyCache();
			return 0;
		}

		public static int CreateAssemblyEnum(out IAssemblyEnum enumerator, IntPtr reserved, IAssemblyName name, int flags, IntPtr reserved2)
		{
			enumerator = new AssemblyEnum();
			return 0;
		}

		/// <summary>
		/// The name and file of each cached assembly, read once.
		/// </summary>
		private static ArrayList GetEntries()
		{
			if (entries == null)
			{
				ArrayList list = new ArrayList();
				string framework = Path.GetDirectoryName(typeof(object).Assembly.Location);
				string gac = Path.Combine(Path.GetDirectoryName(framework), "gac");
				if (Directory.Exists(gac))
				{
					foreach (string nameDirectory in Directory.GetDirectories(gac))
					{
						string name = Path.GetFileName(nameDirectory);
						foreach (string versionDirectory in Directory.GetDirectories(nameDirectory))
						{
							string[] parts = Path.GetFileName(versionDirectory).Split('_');
							foreach (string file in Directory.GetFiles(versionDirectory))
							{
								if (parts.Length == 3 && string.Compare(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase) == 0 && (file.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
								{
									list.Add(new DictionaryEntry(new AssemblyName(name + ", Version=" + parts[0] + ", Culture=" + (parts[1].Length == 0 ? "neutral" : parts[1]) + ", PublicKeyToken=" + (parts[2].Length == 0 ? "null" : parts[2])), file));
								}
							}
						}
					}
				}
				foreach (string file in Directory.GetFiles(framework, "*.dll"))
				{
					// The framework folder links most of its assemblies to the cache; the others
					// are kept there.
					if ((File.GetAttributes(file) & FileAttributes.ReparsePoint) == 0)
					{
						try
						{
							list.Add(new DictionaryEntry(AssemblyName.GetAssemblyName(file), file));
						}
						catch (BadImageFormatException)
						{
						}
					}
				}
				entries = list;
			}
			return entries;
		}

		/// <summary>
		/// The cache: QueryAssemblyInfo gives the file of the assembly that a display name
		/// names; a version, culture or public key token that the name leaves out matches any.
		/// </summary>
		private sealed class AssemblyCache : IAssemblyCache2
		{
			public int QueryAssemblyInfo(int flags, string assemblyName, ref AssemblyInfo assemblyInfo)
			{
				AssemblyName name = new AssemblyName(assemblyName);
				byte[] token = name.GetPublicKeyToken();
				foreach (DictionaryEntry entry in GetEntries())
				{
					AssemblyName candidate = (AssemblyName) entry.Key;
					if (string.Compare(candidate.Name, name.Name, StringComparison.OrdinalIgnoreCase) == 0
						&& (name.Version == null || name.Version.Equals(candidate.Version))
						&& (name.CultureInfo == null || name.CultureInfo.Equals(candidate.CultureInfo))
						&& (token == null || Convert.ToBase64String(token) == Convert.ToBase64String(candidate.GetPublicKeyToken() ?? new byte[0])))
					{
						assemblyInfo.CurrentAssemblyPath = (string) entry.Value;
						return 0;
					}
				}
				// HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND)
				return unchecked((int) 0x80070002);
			}

			public int UninstallAssembly(int flags, string assemblyName, InstallReference refData, out int disposition)
			{
				throw new NotSupportedException();
			}

			public int CreateAssemblyCacheItem(int flags, IntPtr pvReserved, out object ppAsmItem, string assemblyName)
			{
				throw new NotSupportedException();
			}

			public int CreateAssemblyScavenger(out object ppAsmScavenger)
			{
				throw new NotSupportedException();
			}

			public int InstallAssembly(int flags, string assemblyFilePath, InstallReference refData)
			{
				throw new NotSupportedException();
			}
		}

		private sealed class AssemblyEnum : IAssemblyEnum
		{
			private int index;

			/// <summary>
			/// 0 with the next name, 1 (S_FALSE) past the last one.
			/// </summary>
			public int GetNextAssembly(IntPtr pvReserved, out IAssemblyName ppName, int flags)
			{
				ArrayList list = GetEntries();
				if (this.index >= list.Count)
				{
					ppName = null;
					return 1;
				}
				ppName = new CacheAssemblyName((AssemblyName) ((DictionaryEntry) list[this.index++]).Key);
				return 0;
			}

			public int Reset()
			{
				throw new NotSupportedException();
			}

			public int Clone(out IAssemblyEnum ppEnum)
			{
				throw new NotSupportedException();
			}
		}

		private sealed class CacheAssemblyName : IAssemblyName
		{
			private AssemblyName name;

			public CacheAssemblyName(AssemblyName name)
			{
				this.name = name;
			}

			/// <summary>
			/// The full display name; a buffer too small gets the needed length and
			/// ERROR_INSUFFICIENT_BUFFER.
			/// </summary>
			public int GetDisplayName(StringBuilder pDisplayName, ref int pccDisplayName, AssemblyDisplayFlags displayFlags)
			{
				string text = this.name.FullName;
				if (pDisplayName == null || pccDisplayName <= text.Length)
				{
					pccDisplayName = text.Length + 1;
					return unchecked((int) 0x8007007A);
				}
				pDisplayName.Length = 0;
				pDisplayName.Append(text);
				pccDisplayName = text.Length + 1;
				return 0;
			}

			public int GetName(ref int pccBuffer, StringBuilder pwzName)
			{
				throw new NotSupportedException();
			}

			public int GetVersion(out int versionHi, out int versionLow)
			{
				throw new NotSupportedException();
			}

			public int SetProperty(int PropertyId, IntPtr pvProperty, int cbProperty)
			{
				throw new NotSupportedException();
			}

			public int GetProperty(int PropertyId, IntPtr pvProperty, ref int pcbProperty)
			{
				throw new NotSupportedException();
			}

			public int Finalize()
			{
				throw new NotSupportedException();
			}

			public int Reserve(ref Guid guid, object obj1, object obj2, string string1, long llFlags, IntPtr pvReserved, int cbReserved, out IntPtr ppv)
			{
				throw new NotSupportedException();
			}

			public int IsEqual(IAssemblyName pAsmName, int cmpFlags)
			{
				throw new NotSupportedException();
			}

			public int Clone(out IAssemblyName pAsmName)
			{
				throw new NotSupportedException();
			}
		}
	}
}
