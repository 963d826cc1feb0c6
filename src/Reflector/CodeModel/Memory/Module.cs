/*
 * Holds one module of an assembly in memory: its file identity, runtime and layout settings, its
 * types, and the assemblies, modules and unmanaged resources it refers to, plus a link back to the
 * owning assembly. Like Assembly it is its own reference, so Resolve returns itself and Context is
 * null. Each collection is created empty on first read, and modules sort by name alone.
 */
using System;

namespace Reflector.CodeModel.Memory
{
	public sealed class Module : IModule, IModuleReference, IComparable, ICustomAttributeProvider
	{
		/// <summary>
		/// AssemblyReference goes from its Context module to that module's Assembly to reach the
		/// manager it loads and compares with.
		/// </summary>
		private IAssembly assembly;

		private string location;
		private string name;
		/// <summary>
		/// The module version is a Guid, not a System.Version, and the setter compares it by value.
		/// </summary>
		private Guid version;
		private string targetRuntimeVersion;
		private int fileAlignment;
		private ICustomAttributeCollection attributes;
		private ITypeDeclarationCollection types;
		private IAssemblyReferenceCollection assemblyReferences;
		private IModuleReferenceCollection moduleReferences;
		private IUnmanagedResourceCollection unmanagedResources;
		private bool pe32Plus;
		private bool required32Bit;

		/// <summary>
		/// Orders by Name with string.CompareTo, which is culture-sensitive. A null argument or one
		/// that is not an IModuleReference throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			IModuleReference reference = obj as IModuleReference;
			if (reference != null)
				return this.Name.CompareTo(reference.Name);
			throw new ArgumentException(ExceptionMessages.ResourceManager.GetString("ObjectCannotBeCompared"), ExceptionMessages.ResourceManager.GetString("ObjectArgument"));
		}
		public IModule Resolve()
		{
			return this;
		}
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				if (this.name != value) this.name = value;
			}
		}
		public string Location
		{
			get
			{
				return this.location;
			}
			set
			{
				if (this.location != value) this.location = value;
			}
		}
		public Guid Version
		{
			get
			{
				return this.version;
			}
			set
			{
				if (this.version != value) this.version = value;
			}
		}
		public string TargetRuntimeVersion
		{
			get
			{
				return this.targetRuntimeVersion;
			}
			set
			{
				this.targetRuntimeVersion = value;
			}
		}
		public int FileAlignment
		{
			get
			{
				return this.fileAlignment;
			}
			set
			{
				this.fileAlignment = value;
			}
		}
		public IAssembly Assembly
		{
			get
			{
				return this.assembly;
			}
			set
			{
				if (this.assembly != value) this.assembly = value;
			}
		}
		/// <summary>
		/// A module has no context of its own: reading yields null and assigning throws
		/// NotSupportedException.
		/// </summary>
		public IModule Context
		{
			get
			{
				return null;
			}
			set
			{
				throw new NotSupportedException(ExceptionMessages.ResourceManager.GetString("ModuleContextNotSupported"));
			}
		}
		/// <summary>
		/// Types, AssemblyReferences, ModuleReferences, UnmanagedResources and Attributes follow
		/// one pattern: no setter, an empty collection built on first read, and the same instance
		/// returned afterwards.
		/// </summary>
		public ITypeDeclarationCollection Types
		{
			get
			{
				if (this.types == null) this.types = new TypeDeclarationCollection();
				return this.types;
			}
		}
		public IAssemblyReferenceCollection AssemblyReferences
		{
			get
			{
				if (this.assemblyReferences == null) this.assemblyReferences = new AssemblyReferenceCollection();
				return this.assemblyReferences;
			}
		}
		public IModuleReferenceCollection ModuleReferences
		{
			get
			{
				if (this.moduleReferences == null) this.moduleReferences = new ModuleReferenceCollection();
				return this.moduleReferences;
			}
		}
		public IUnmanagedResourceCollection UnmanagedResources
		{
			get
			{
				if (this.unmanagedResources == null) this.unmanagedResources = new UnmanagedResourceCollection();
				return this.unmanagedResources;
			}
		}
		public ICustomAttributeCollection Attributes
		{
			get
			{
				if (this.attributes == null) this.attributes = new CustomAttributeCollection();
				return this.attributes;
			}
		}
		public bool Pe32Plus
		{
			get
			{
				return this.pe32Plus;
			}
			set
			{
				this.pe32Plus = value;
			}
		}
		public bool Required32Bit
		{
			get
			{
				return this.required32Bit;
			}
			set
			{
				this.required32Bit = value;
			}
		}
	}
}
