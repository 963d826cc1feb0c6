using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using Fusion;

namespace App.Metadata
{
	/// <summary>
	/// The assembly cache, through its API: the file of a cached assembly by display name, and
	/// the files of all cached assemblies.
	/// </summary>
	internal sealed class DefaultAssemblyResolver : IAssemblyLocator
	{
		/// <summary>
		/// The file that the cache holds for the display name, or null. The cache answers with
		/// the file that the runtime binds, so the architecture is not passed on.
		/// </summary>
		public string ResolvePath(string name, ProcessorArchitecture architecture)
		{
			IAssemblyCache2 cache;
			if (AssemblyCacheApi.CreateAssemblyCache(out cache, 0) != 0)
			{
				return null;
			}
			AssemblyInfo info = new AssemblyInfo();
			info.InfoSize = Marshal.SizeOf(typeof(AssemblyInfo));
			info.BufferLength = 1024;
			info.CurrentAssemblyPath = new string('\0', info.BufferLength);
			if (cache.QueryAssemblyInfo(0, name, ref info) != 0)
			{
				return null;
			}
			return info.CurrentAssemblyPath.TrimEnd('\0');
		}

		public IEnumerable Assemblies
		{
			get
			{
				ArrayList files = new ArrayList();
				IAssemblyEnum enumerator;
				// Flag 2 enumerates the global assembly cache.
				if (AssemblyCacheApi.CreateAssemblyEnum(out enumerator, IntPtr.Zero, null, 2, IntPtr.Zero) == 0)
				{
					IAssemblyName name;
					while (enumerator.GetNextAssembly(IntPtr.Zero, out name, 0) == 0)
					{
						StringBuilder displayName = new StringBuilder(1024);
						int length = displayName.Capacity;
						if (name.GetDisplayName(displayName, ref length, AssemblyDisplayFlags.Full) == 0)
						{
							string file = this.ResolvePath(displayName.ToString(), ProcessorArchitecture.None);
							if (file != null)
							{
								files.Add(file);
							}
						}
					}
				}
				return files;
			}
		}
	}
}
