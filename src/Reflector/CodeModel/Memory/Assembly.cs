/*
 * Holds an assembly's identity (name, version, culture, key data, hash settings) and its modules,
 * resources and custom attributes as in-memory state. It acts as its own reference: Resolve
 * returns the instance itself and Context is null, since nothing contains it. Equality goes to the
 * comparer of the attached assembly manager when one is set, and otherwise to AssemblyUtilities,
 * which also supplies ordering and the display string.
 */
using System;
using Internal;
using App.Metadata;

namespace Reflector.CodeModel.Memory
{
	public sealed class Assembly : IAssembly, IAssemblyLocation, IAssemblyReference, IComparable, ICustomAttributeProvider
	{
		/// <summary>
		/// Equals reads this manager's Comparer, so the manager has to be set before instances are
		/// compared.
		/// </summary>
		private IAssemblyManager assemblyManager;

		private AssemblyType type;
		private string location;
		private string name;
		private Version version;
		private string culture;
		private byte[] publicKey;
		private byte[] publicKeyToken;
		private byte[] hashValue;
		private bool retargetable;
		private HashAlgorithm hashAlgorithm;
		private IMethodDeclaration entryPoint;
		private IModuleCollection modules;
		private IResourceCollection resources;
		private ICustomAttributeCollection attributes;

		public IAssembly Resolve()
		{
			return this;
		}
		/// <summary>
		/// An assembly sits at the top of the tree, so it has no context module: reading yields
		/// null and assigning throws NotSupportedException.
		/// </summary>
		public IModule Context
		{
			get
			{
				return null;
			}
			set
			{
				throw new NotSupportedException(ExceptionMessages.ResourceManager.GetString("AssemblyContextNotSupported"));
			}
		}
		public IAssemblyManager AssemblyManager
		{
			get
			{
				return this.assemblyManager;
			}
			set
			{
				if (value != this.assemblyManager) this.assemblyManager = value;
			}
		}
		public AssemblyType Type
		{
			get
			{
				return this.type;
			}
			set
			{
				this.type = value;
			}
		}
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				if (value != this.name) this.name = value;
			}
		}
		public string Culture
		{
			get
			{
				return this.culture;
			}
			set
			{
				if (value != this.culture) this.culture = value;
			}
		}
		public byte[] HashValue
		{
			get
			{
				return this.hashValue;
			}
			set
			{
				if (value != this.hashValue) this.hashValue = value;
			}
		}
		public bool Retargetable
		{
			get
			{
				return this.retargetable;
			}
			set
			{
				this.retargetable = value;
			}
		}
		public byte[] PublicKey
		{
			get
			{
				return this.publicKey;
			}
			set
			{
				if (value != this.publicKey) this.publicKey = value;
			}
		}
		public byte[] PublicKeyToken
		{
			get
			{
				return this.publicKeyToken;
			}
			set
			{
				if (value != this.publicKeyToken) this.publicKeyToken = value;
			}
		}
		public Version Version
		{
			get
			{
				return this.version;
			}
			set
			{
				if (value != this.version) this.version = value;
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
				if (value != this.location) this.location = value;
			}
		}
		public IMethodDeclaration EntryPoint
		{
			get
			{
				return this.entryPoint;
			}
			set
			{
				if (value != this.entryPoint) this.entryPoint = value;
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
				if (value != this.hashAlgorithm) this.hashAlgorithm = value;
			}
		}
		/// <summary>
		/// Resources, Modules and Attributes have no setter. Each collection is created empty on
		/// first read and the same instance is returned afterwards, so callers fill it in place and
		/// never get null.
		/// </summary>
		public IResourceCollection Resources
		{
			get
			{
				if (this.resources == null) this.resources = new ResourceCollection();
				return this.resources;
			}
		}
		public IModuleCollection Modules
		{
			get
			{
				if (this.modules == null) this.modules = new ModuleCollection();
				return this.modules;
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
		/// <summary>
		/// Always empty for an in-memory assembly.
		/// </summary>
		public string Status
		{
			get
			{
				return string.Empty;
			}
		}
		/// <summary>
		/// Reference equality is checked first. Any other IAssemblyReference, including an
		/// AssemblyReference, goes through the comparer logic, and objects of other types are never
		/// equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj) return true;
			IAssemblyReference assemblyReference = obj as IAssemblyReference;
			if (assemblyReference != null)
			{
				if (this.assemblyManager.Comparer != null)
					return this.assemblyManager.Comparer.Equals(this, assemblyReference);
				else
					return AssemblyUtilities.Equals(this, assemblyReference);
			}
			return false;
		}
		/// <summary>
		/// Only Name feeds the hash, so identities that differ just in version, culture or key
		/// share a bucket and are told apart by Equals.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Name.GetHashCode();
		}
		public override string ToString()
		{
			return AssemblyUtilities.ToString(this);
		}
		/// <summary>
		/// Ordering is delegated to AssemblyUtilities. A null argument or one that is not an
		/// IAssemblyReference throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			IAssemblyReference reference = obj as IAssemblyReference;
			if (reference != null)
				return AssemblyUtilities.CompareTo(this, reference);
			throw new ArgumentException(ExceptionMessages.ResourceManager.GetString("ObjectCannotBeCompared"), ExceptionMessages.ResourceManager.GetString("ObjectArgument"));
		}
	}
}
