/*
 * Represents an assembly read from disk as a read-only IAssembly. The constructor loads the file
 * at the given location first, then every module file that the loaded modules list, all from the
 * same folder, as ModuleLoader objects. Any failure while loading is caught and kept as the
 * status, so callers check Status or ToString rather than catching exceptions. Name, version,
 * culture and key data come from the first manifest reference found among the modules. Resources,
 * attributes, assembly type and entry point come from the first module, and only when loading
 * succeeded. Every setter throws NotSupportedException.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using Reflector;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace App.Metadata
{
	#region Class AssemblyModel
	internal sealed class AssemblyModel : IAssembly, IAssemblyLocation, IAssemblyReference, IComparable, ICustomAttributeProvider, IDisposable
	{
		#region Data Members
		/// <summary>
		/// The path as given to the constructor; Name falls back to it when no manifest was read
		/// and the path can't be parsed.
		/// </summary>
		private string location;
		/// <summary>
		/// The exception that stopped loading, or null after a clean load; most getters check it
		/// before reading any module.
		/// </summary>
		private Exception status;
		/// <summary>
		/// Overwritten by each module as it loads, so the last module loaded decides the value.
		/// </summary>
		private HashAlgorithm hashAlgorithm;
		/// <summary>
		/// The first manifest reference found among the modules; if it stays null, the constructor
		/// turns that into a failure.
		/// </summary>
		private IAssemblyReference reference;
		private IAssemblyManager manager;
		/// <summary>
		/// Grown one entry at a time by AddAttribute; null until the first attribute arrives.
		/// </summary>
		private ICustomAttribute[] attributes;
		private IModuleCollection modules;
		/// <summary>
		/// One formatter shared by every instance, created by the static constructor; FormatObject
		/// and Dispose both go through it.
		/// </summary>
		private static ObjectFormatter alc;
		#endregion

		#region Constuctor
		public AssemblyModel(IAssemblyManager manager, string location)
		{
			this.status = null;
			this.location = location;
			this.manager = manager;
			this.attributes = null;
			this.modules = new ModuleCollection();
			this.reference = null;
			this.hashAlgorithm = HashAlgorithm.None;
			try
			{
				// The main file is loaded first, so when it loads it is modules[0], the module
				// that Resources, Attributes, Type and EntryPoint read.
				this.LoadModule(Path.GetFileName(location), Path.GetDirectoryName(location));
				// Count is read again on each pass, so modules added inside this loop are searched
				// in turn for their own module files. LoadModule skips names already loaded, which
				// ends the walk: if the main file lists A and B and A lists B, then B is loaded
				// once.
				for (int moduleIndex = 0; moduleIndex < this.modules.Count; moduleIndex++)
				{
					ModuleLoader module = (ModuleLoader)this.modules[moduleIndex];
					string[] fileNames = module.GetModuleFileNames();
					for (int fileIndex = 0; fileIndex < fileNames.Length; fileIndex++)
					{
						this.LoadModule(fileNames[fileIndex], Path.GetDirectoryName(location));
					}
				}
				// A set of files with no manifest reference is not an assembly; the exception is
				// caught below like any other failure.
				if (this.reference == null)
				{
					throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, ResourceManager.manager.GetString("Reflector.CodeModel.Memory.ReflectorAssembly.InvalidAssemblyCtor.Manifest"), new object[] { location }));
				}
			}
			catch (Exception exception)
			{
				// The failure is kept rather than rethrown, so the object exists with whatever
				// modules were loaded before the failure.
				this.status = exception;
			}
		}
		#endregion

		#region Operations

		public void Dispose()
		{
			AssemblyModel.alc.Unload(this);
		}

		public int CompareTo(object value)
		{
			IAssembly assembly = value as IAssembly;
			if (this.Status != null && assembly != null && assembly.Status != null && this.Location == ((IAssemblyLocation)assembly).Location)
			{
				return 0;
			}
			IAssemblyReference assemblyReference = value as IAssemblyReference;
			if (assemblyReference != null)
			{
				// Any other assembly reference is ordered by name, ignoring case, and then by
				// version when both have one.
				return AssemblyUtilities.CompareTo(this, assemblyReference);
			}
			// Values that are not assembly references can't be ordered and throw
			// ArgumentException.
			throw new ArgumentException(ResourceManager.manager.GetString("Generic.ArgumentB"), ResourceManager.manager.GetString("Reflector.CodeModel.Memory.AssemblyReference.Ctor.Exception"));
		}

		public override bool Equals(object value)
		{
			if ((object)this == value)
			{
				return true;
			}
			IAssemblyReference assemblyReference = value as IAssemblyReference;
			if (assemblyReference != null)
			{
				// When the manager has a comparer, it replaces the default rule of name, version,
				// culture and token.
				if (this.manager.Comparer != null)
				{
					return this.manager.Comparer.Equals(this, assemblyReference);
				}
				return AssemblyUtilities.Equals(this, assemblyReference);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Hashes Name, which is the manifest name when one was read and otherwise the file
			// name.
			return this.Name.GetHashCode();
		}

		public IAssembly Resolve()
		{
			// This object is already a declaration, so resolving it returns itself.
			return this;
		}

		#endregion

		#region Properties

		public string Location
		{
			get
			{
				return this.location;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public IModuleCollection Modules
		{
			get
			{
				return this.modules;
			}
		}

		public IResourceCollection Resources
		{
			get
			{
				// Resources come only from the main module and only after a clean load; in every
				// other case the collection is empty.
				if (this.status == null && this.Modules.Count != 0)
				{
					ModuleLoader module = (ModuleLoader)this.modules[0];
					return new ResourceCollection2(module.GetResources());
				}
				return new ResourceCollection2(new IResource[0]);
			}
		}

		public string Name
		{
			get
			{
				if (this.reference != null)
				{
					return this.reference.Name;
				}
				string name;
				try
				{
					// Without a manifest, the file name without its extension is used: a location
					// ending in Foo.dll gives Foo. A path that can't be parsed gives the raw
					// location.
					name = Path.GetFileNameWithoutExtension(this.Location);
				}
				catch (ArgumentException)
				{
					name = this.location;
				}
				return name;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public Version Version
		{
			get
			{
				// Version, Culture, PublicKey, PublicKeyToken, HashValue and Retargetable all read
				// through the manifest reference, and give null or false when there is none.
				if (this.reference != null)
				{
					return this.reference.Version;
				}
				return null;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public string Culture
		{
			get
			{
				if (this.reference != null)
				{
					return this.reference.Culture;
				}
				return null;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public byte[] PublicKey
		{
			get
			{
				if (this.reference != null)
				{
					return this.reference.PublicKey;
				}
				return null;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public byte[] PublicKeyToken
		{
			get
			{
				if (this.reference != null)
				{
					return this.reference.PublicKeyToken;
				}
				return null;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public byte[] HashValue
		{
			get
			{
				if (this.reference != null)
				{
					return this.reference.HashValue;
				}
				return null;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool Retargetable
		{
			get
			{
				if (this.reference != null)
				{
					return this.reference.Retargetable;
				}
				return false;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public IModule Context
		{
			get
			{
				return null;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public IAssemblyManager AssemblyManager
		{
			get
			{
				return this.manager;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public string Status
		{
			get
			{
				// The status is empty, never null, on success, and the failure message otherwise.
				if (this.status != null)
				{
					return this.status.Message;
				}
				return string.Empty;
			}
		}

		public ICustomAttributeCollection Attributes
		{
			get
			{
				// On every read, the main module is first asked to load its custom attributes. The
				// result then holds whatever has reached AddAttribute.
				if (this.status == null && this.modules.Count != 0)
				{
					ModuleLoader module = (ModuleLoader)this.modules[0];
					module.LoadCustomAttributes();
				}
				if (this.attributes == null)
				{
					return CustomAttributeCollection2.GetEmpty();
				}
				return new CustomAttributeCollection2(this.attributes);
			}
		}

		public HashAlgorithm HashAlgorithm
		{
			get
			{
				return this.hashAlgorithm;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public AssemblyType Type
		{
			get
			{
				if (this.status == null && this.modules.Count != 0)
				{
					ModuleLoader module = (ModuleLoader)this.modules[0];
					return module.Type;
				}
				// AssemblyType.None when loading failed or when no module was loaded.
				return AssemblyType.None;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public IMethodDeclaration EntryPoint
		{
			get
			{
				if (this.status == null && this.modules.Count != 0)
				{
					ModuleLoader module = (ModuleLoader)this.modules[0];
					return module.EntryPoint;
				}
				return null;
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		#endregion

		#region Misc
		public override string ToString()
		{
			if (this.status == null)
			{
				// On success this gives the full display name. On failure it gives Name, then a
				// colon text, then the failure message.
				return AssemblyUtilities.ToString(this);
			}
			return this.Name + ResourceManager.manager.GetString("Generic.Colon") + this.status.Message;
		}
		#endregion

		#region Internal Methods

		internal string FormatObject(object value)
		{
			return AssemblyModel.alc.GetText(value);
		}

		/// <summary>
		/// Adds one module file to the assembly, unless a module with that name is already present.
		/// </summary>
		internal void LoadModule(string fileName, string directory)
		{
			for (int index = 0; index < this.modules.Count; index++)
			{
				// Names are compared ignoring case, so Foo.netmodule and FOO.NETMODULE count as
				// the same file.
				if (fileName.ToLower(CultureInfo.InvariantCulture) == ((IModuleReference)this.modules[index]).Name.ToLower(CultureInfo.InvariantCulture))
				{
					return;
				}
			}
			string path = Path.Combine(directory, fileName);
			// Existence is tested on the expanded path; a missing file throws IOException naming
			// the combined path.
			if (!File.Exists(PathUtilities.ExpandPath(path)))
			{
				throw new IOException(string.Format(CultureInfo.InvariantCulture, ResourceManager.manager.GetString("Reflector.CodeModel.Memory.Exceptions.FileNotFound"), new object[] { path }));
			}
			ModuleLoader module = new ModuleLoader(this.manager, this, path);
			// The module is added before its metadata is checked, so a file without metadata is
			// still in Modules when the failure is recorded.
			this.modules.Add(module);
			if (!module.HasMetadata())
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, ResourceManager.manager.GetString("Reflector.CodeModel.LoaderException.FileTypeNotRecognized"), new object[] { path }));
			}
			this.hashAlgorithm = module.HashAlgorithm;
			// Only the first manifest found is kept; later modules never replace it.
			if (this.reference == null && module.GetAssemblyReference() != null)
			{
				this.reference = module.GetAssemblyReference();
			}
		}

		internal void AddAttribute(ICustomAttribute attribute)
		{
			// Each call copies the array into a new one that is one slot longer. After three calls
			// it holds three attributes, in call order.
			if (this.attributes == null)
			{
				this.attributes = new ICustomAttribute[1];
				this.attributes[0] = attribute;
			}
			else
			{
				ICustomAttribute[] previous = this.attributes;
				this.attributes = new ICustomAttribute[previous.Length + 1];
				previous.CopyTo(this.attributes, 0);
				this.attributes[previous.Length] = attribute;
			}
		}
		#endregion

		#region Static Metods

		static AssemblyModel()
		{
			AssemblyModel.alc = new ObjectFormatter();
		}

		#endregion

		#region Inner Classes

		/// <summary>
		/// A read-only view over a fixed array. Indexing, Count and copying go to the array; every
		/// changing member, as well as Contains and IndexOf, throws NotSupportedException.
		/// </summary>
		internal sealed class ResourceCollection2 : IResourceCollection, ICollection, IEnumerable
		{
			private IResource[] resources;

			public ResourceCollection2(IResource[] resources)
			{
				this.resources = resources;
			}

			public IEnumerator GetEnumerator()
			{
				return this.resources.GetEnumerator();
			}

			public void Clear()
			{
				throw new NotSupportedException();
			}

			public void Add(IResource value)
			{
				throw new NotSupportedException();
			}

			public void AddRange(ICollection value)
			{
				throw new NotSupportedException();
			}

			public void Remove(IResource value)
			{
				throw new NotSupportedException();
			}

			public void Insert(int index, IResource value)
			{
				throw new NotSupportedException();
			}

			public void RemoveAt(int index)
			{
				throw new NotSupportedException();
			}

			public bool Contains(IResource value)
			{
				throw new NotSupportedException();
			}

			public int IndexOf(IResource value)
			{
				throw new NotSupportedException();
			}

			public IResource this[int index]
			{
				get
				{
					return this.resources[index];
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			public int Count
			{
				get
				{
					return this.resources.Length;
				}
			}

			public void CopyTo(Array array, int index)
			{
				this.resources.CopyTo(array, index);
			}

			public bool IsSynchronized
			{
				get
				{
					// Synchronization is that of the underlying array.
					return this.resources.IsSynchronized;
				}
			}

			public object SyncRoot
			{
				get
				{
					return this.resources.SyncRoot;
				}
			}
		}
		#endregion
	}
	#endregion
}
