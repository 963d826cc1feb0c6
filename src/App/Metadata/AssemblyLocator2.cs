/*
 * Resolves an assembly reference to a file path and lists the assemblies found in a set of search
 * directories. QueryLocation tries, in order, the file "<Name>.dll" directly in a given directory,
 * then that directory and its immediate subdirectories, then every registered directory at any
 * depth, and last the runtime loader. FindFiles and the recursive SearchDirectory supply the
 * candidate paths, and MatchesReference accepts a candidate only if its metadata holds an equal
 * assembly identity. The Assemblies view keeps no list of its own: it rescans the Directories list
 * on each access, so later changes to that list change what it returns.
 */
namespace App.Metadata
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.IO;
	using System.Reflection;

	using Reflector;
	using Reflector.CodeModel;

	internal sealed partial class AssemblyLocator2 : IAssemblyCache
	{
		/// <summary>
		/// Paths are stored as added, with any environment variables left unexpanded, and FindFiles
		/// searches them in insertion order.
		/// </summary>
		private DirectoryList directories;

		/// <summary>
		/// Holds only a back-reference to this locator; its contents are recomputed from the
		/// directory list each time they are read.
		/// </summary>
		private AssemblyLocationCollection assemblies;

		public AssemblyLocator2()
		{
			this.assemblies = new AssemblyLocationCollection(this);
			this.directories = new DirectoryList();
		}

		/// <summary>
		/// Example: Name "Foo", sPath "lib". First "lib\Foo.dll" is checked. If it is missing or
		/// has another identity, "lib" and its direct children are searched for Foo.dll and then
		/// Foo.exe. Next come all registered directories, and finally Assembly.Load. Returned paths
		/// keep the unexpanded form of sPath or of the registered directory.
		/// </summary>
		public string QueryLocation(IAssemblyReference oAssemblyReference, string sPath)
		{
			string sLocation = null;
			if (sPath != null && sPath.Length > 0)
			{
				sLocation = Path.Combine(sPath, oAssemblyReference.Name + ".dll");
				if (File.Exists(PathUtilities.ExpandPath(sLocation)) && this.MatchesReference(sLocation, oAssemblyReference))
				{
					return sLocation;
				}
				sLocation = this.QueryLocation(oAssemblyReference, new string[] { sPath }, 1);
				if (sLocation != null)
				{
					return sLocation;
				}
			}
			// 0x7fffffff is used as the depth, so each registered directory is searched through
			// all its subdirectories.
			sLocation = this.QueryLocation(oAssemblyReference, this.directories, 0x7fffffff);
			if (sLocation != null)
			{
				return sLocation;
			}
			// Only FileNotFoundException is turned into null; any other failure from Assembly.Load
			// reaches the caller.
			try
			{
				Assembly objAssembly = Assembly.Load(oAssemblyReference.ToString());
				return objAssembly.Location;
			}
			catch (FileNotFoundException)
			{
				return null;
			}
		}

		public IAssemblyLocationCollection Assemblies
		{
			get
			{
				return this.assemblies;
			}
		}

		public IStringCollection Directories
		{
			get
			{
				return this.directories;
			}
		}

		/// <summary>
		/// Whether the file is an assembly whose identity matches the reference.
		/// </summary>
		internal bool MatchesReference(string sLocation, IAssemblyReference oAssemblyReference)
		{
			// Files without metadata, or without an assembly identity in it, are rejected before
			// the identity comparison.
			ModuleLoader objModule = new ModuleLoader(null, null, sLocation);
			return objModule.HasMetadata() && objModule.GetAssemblyReference() != null && AssemblyUtilities.Equals(objModule.GetAssemblyReference(), oAssemblyReference);
		}

		/// <summary>
		/// The first candidate whose identity matches wins, so the candidate order set by FindFiles
		/// decides between duplicates.
		/// </summary>
		internal string QueryLocation(IAssemblyReference oAssemblyReference, IEnumerable oDirectories, int iDepth)
		{
			string[] sFiles = this.FindFiles(oAssemblyReference.Name, oDirectories, iDepth);
			for (int i = 0; i < sFiles.Length; i++)
			{
				if (this.MatchesReference(sFiles[i], oAssemblyReference))
				{
					return sFiles[i];
				}
			}
			return null;
		}

		private string[] FindFiles(string sName, int iDepth)
		{
			return this.FindFiles(sName, this.directories, iDepth);
		}

		/// <summary>
		/// For each directory, every .dll hit, including those in subdirectories, is listed before
		/// any .exe hit. Directories are handled in enumeration order.
		/// </summary>
		private string[] FindFiles(string sName, IEnumerable oDirectories, int iDepth)
		{
			ArrayList oFiles = new ArrayList();
			foreach (string sDirectory in oDirectories)
			{
				oFiles.AddRange(this.SearchDirectory(sName + ".dll", sDirectory, iDepth));
				oFiles.AddRange(this.SearchDirectory(sName + ".exe", sDirectory, iDepth));
			}
			string[] sResult = new string[oFiles.Count];
			oFiles.CopyTo(sResult, 0);
			return sResult;
		}

		/// <summary>
		/// sName may be a wildcard pattern, such as "*.dll" from the enumeration. Returned paths
		/// have the expanded prefix replaced by sDirectory, so they keep their environment
		/// variables. Listing files and descending into subdirectories are guarded separately, so a
		/// failure in one still lets the other run.
		/// </summary>
		private string[] SearchDirectory(string sName, string sDirectory, int iDepth)
		{
			string sExpandedDirectory = PathUtilities.ExpandPath(sDirectory);
			string sWindowsDirectory = PathUtilities.ExpandPath(@"C:\WINNT");
			// Under the expanded C:\WINNT, a directory ending in \servicing is skipped along with
			// its whole subtree.
			if (sExpandedDirectory.ToLower(CultureInfo.InvariantCulture).StartsWith(sWindowsDirectory.ToLower(CultureInfo.InvariantCulture)))
			{
				string sServicing = @"\servicing";
				if (sExpandedDirectory.ToLower(CultureInfo.InvariantCulture).EndsWith(sServicing.ToLower(CultureInfo.InvariantCulture)))
				{
					return new string[0];
				}
			}
			ArrayList oResults = new ArrayList(0);
			try
			{
				// Files directly in the %SystemRoot%\assembly folder are not listed, but its
				// subdirectories are still searched by the second block.
				if (sExpandedDirectory != Environment.ExpandEnvironmentVariables(@"%SystemRoot%\assembly"))
				{
					string[] sFiles = Directory.GetFiles(sExpandedDirectory, sName);
					for (int i = 0; i < sFiles.Length; i++)
					{
						string sFile = sFiles[i].Replace(sExpandedDirectory, sDirectory);
						oResults.Add(sFile);
					}
				}
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (DirectoryNotFoundException)
			{
			}
			catch (IOException)
			{
			}
			catch (ArgumentException)
			{
			}
			catch (NotSupportedException)
			{
			}
			try
			{
				// Depth counts down by one per level. With depth 1, the directory's children are
				// searched with depth 0, which lists their files but goes no deeper.
				if (iDepth > 0)
				{
					string[] sSubDirectories = Directory.GetDirectories(sExpandedDirectory);
					for (int i = 0; i < sSubDirectories.Length; i++)
					{
						string sSubDirectory = sSubDirectories[i].Replace(sExpandedDirectory, sDirectory);
						oResults.AddRange(this.SearchDirectory(sName, sSubDirectory, iDepth - 1));
					}
				}
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (DirectoryNotFoundException)
			{
			}
			catch (IOException)
			{
			}
			catch (ArgumentException)
			{
			}
			catch (NotSupportedException)
			{
			}
			string[] sResult = new string[oResults.Count];
			oResults.CopyTo(sResult, 0);
			return sResult;
		}

		/// <summary>
		/// Count, the indexer and CopyTo each run a full enumeration, reading the metadata of every
		/// file, so indexing in a loop repeats the whole scan.
		/// </summary>
		private sealed class AssemblyLocationCollection : IAssemblyLocationCollection, ICollection, IEnumerable
		{
			private AssemblyLocator2 cache;

			public AssemblyLocationCollection(AssemblyLocator2 oCache)
			{
				this.cache = oCache;
			}

			public int Count
			{
				get
				{
					return this.GetLocations().Length;
				}
			}

			public IAssemblyLocation this[int nIndex]
			{
				get
				{
					return this.GetLocations()[nIndex];
				}
			}

			public void CopyTo(Array oArray, int iIndex)
			{
				this.GetLocations().CopyTo(oArray, iIndex);
			}

			public object SyncRoot
			{
				get
				{
					return null;
				}
			}

			public bool IsSynchronized
			{
				get
				{
					return false;
				}
			}

			public IEnumerator GetEnumerator()
			{
				// The "*" name becomes "*.dll" and "*.exe" in FindFiles, so every such file in
				// every registered directory, at any depth, is a candidate.
				string[] sFiles = this.cache.FindFiles("*", 0x7fffffff);
				return new AssemblyLocationEnumerator(sFiles);
			}

			private IAssemblyLocation[] GetLocations()
			{
				ArrayList oLocations = new ArrayList(0);
				IEnumerator oEnumerator = this.GetEnumerator();
				while (oEnumerator.MoveNext())
				{
					IAssemblyLocation oLocation = (IAssemblyLocation) oEnumerator.Current;
					oLocations.Add(oLocation);
				}
				IAssemblyLocation[] oResult = new IAssemblyLocation[oLocations.Count];
				oLocations.CopyTo(oResult, 0);
				return oResult;
			}

			internal sealed class AssemblyLocationEnumerator : IEnumerator
			{
				private string[] files;

				private int index;

				private object current;

				public AssemblyLocationEnumerator(string[] sName)
				{
					this.files = sName;
					this.Reset();
				}

				public void Reset()
				{
					this.index = -1;
					this.current = null;
				}

				/// <summary>
				/// Files that lack metadata or an assembly identity, or that throw
				/// InvalidOperationException while being read, are skipped. After the last file,
				/// Current stays null.
				/// </summary>
				public bool MoveNext()
				{
					while (this.index < this.files.Length - 1)
					{
						this.current = null;
						this.index++;
						try
						{
							string sFile = this.files[this.index];
							ModuleLoader objAssemblyInfo = new ModuleLoader(null, null, sFile);
							if (objAssemblyInfo.HasMetadata() && objAssemblyInfo.GetAssemblyReference() != null)
							{
								this.current = new LocatedAssemblyReference(objAssemblyInfo.GetAssemblyReference(), objAssemblyInfo.Location);
								return true;
							}
						}
						catch (InvalidOperationException)
						{
						}
					}
					return false;
				}

				public object Current
				{
					get
					{
						return this.current;
					}
				}
			}
		}

		/// <summary>
		/// A plain wrapper over an ArrayList. Duplicates are allowed, and Remove drops only the
		/// first equal entry.
		/// </summary>
		private sealed class DirectoryList : IStringCollection, ICollection, IEnumerable
		{
			private ArrayList items = new ArrayList(0);

			public IEnumerator GetEnumerator()
			{
				return this.items.GetEnumerator();
			}

			public int Count
			{
				get
				{
					return this.items.Count;
				}
			}

			public void Add(string sValue)
			{
				this.items.Add(sValue);
			}

			public void AddRange(ICollection oCollection)
			{
				this.items.AddRange(oCollection);
			}

			public void Insert(int iIndex, string sValue)
			{
				this.items.Insert(iIndex, sValue);
			}

			public void Remove(string sValue)
			{
				this.items.Remove(sValue);
			}

			public void RemoveAt(int iIndex)
			{
				this.items.RemoveAt(iIndex);
			}

			public void Clear()
			{
				this.items.Clear();
			}

			public bool Contains(string sValue)
			{
				return this.items.Contains(sValue);
			}

			public int IndexOf(string sValue)
			{
				return this.items.IndexOf(sValue);
			}

			public string this[int iIndex]
			{
				get
				{
					return (string) this.items[iIndex];
				}
				set
				{
					this.items[iIndex] = value;
				}
			}

			public void CopyTo(Array oArray, int iIndex)
			{
				this.items.CopyTo(oArray, iIndex);
			}

			public bool IsSynchronized
			{
				get
				{
					return this.items.IsSynchronized;
				}
			}

			public object SyncRoot
			{
				get
				{
					return this.items.SyncRoot;
				}
			}
		}
	}
}
