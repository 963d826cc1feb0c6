/*
 * Loads one module of a managed executable image from disk and exposes it as a Reflector
 * code-model module. The constructor opens the file and reads the image headers. When a CLI header
 * is present, it also reads the metadata streams and the module and assembly rows. For a module
 * with an owning assembly, it further reads references, files, manifest resources, method bodies,
 * field initial data and unmanaged resources, all before the file stream is disposed. Table
 * readers in m_tables are removed once consumed. The full type model is built later, once, by
 * LoadMetadata under m_syncRoot. The Resolve methods turn tokens (table number in the top byte,
 * 1-based row in the low 24 bits) into code-model objects that rely on that model, while helpers
 * translate layout, P/Invoke, marshalling and security metadata into custom attribute objects.
 */
namespace App.Metadata
{
	internal sealed partial class ModuleLoader : Reflector.CodeModel.IModule, Reflector.CodeModel.IModuleReference, System.IComparable, Reflector.CodeModel.ICustomAttributeProvider
	{
		#region // Fields
		/// <summary>
		/// Path as passed in. It is expanded only when the file is opened, and Name falls back to
		/// its file name without extension when the module row gave no name.
		/// </summary>
		private string m_location;
		/// <summary>
		/// Owning assembly model returned by Assembly. A non-null value is what makes the
		/// constructor load references, files, resources, method bodies and field data.
		/// </summary>
		private AssemblyModel m_assembly;
		private Reflector.CodeModel.IAssemblyManager m_manager;
		private Reflector.CodeModel.IAssemblyReference m_assemblyReference;
		/// <summary>
		/// Top-level type declarations, built on the first Types read after LoadMetadata. It stays
		/// null for an image without metadata, and Types then returns an empty collection.
		/// </summary>
		private Reflector.CodeModel.ITypeDeclaration[] m_types;
		/// <summary>
		/// Module-level custom attributes, grown by one slot on each AddCustomAttribute call. Null
		/// means none, and Attributes then returns an empty collection.
		/// </summary>
		private Reflector.CodeModel.ICustomAttribute[] m_attributes;
		/// <summary>
		/// One slot per method row, filled by ReadMethodBodies with a byte array (possibly empty)
		/// or a MethodBody2. Slots for methods that the body pass skips stay null.
		/// </summary>
		private object[] m_methodBodies;
		/// <summary>
		/// Initial data bytes per field row, filled by ReadFieldInitialData. A slot stays null
		/// unless the field has an RVA whose whole byte range lies inside the image sections.
		/// </summary>
		private byte[][] m_fieldData;
		private string m_name;
		/// <summary>
		/// This field, m_name and the three GUIDs below come from the single module row read in the
		/// constructor. The GUIDs are Guid.Empty when their heap index is 0.
		/// </summary>
		private ushort m_generation;
		private System.Guid m_version;
		private System.Guid m_encId;
		private System.Guid m_encBaseId;
		private string m_targetRuntimeVersion;
		private int m_fileAlignment;
		private Reflector.CodeModel.IAssemblyReferenceCollection m_assemblyReferences;
		private Reflector.CodeModel.IModuleReferenceCollection m_moduleReferences;
		private Reflector.CodeModel.IUnmanagedResourceCollection m_unmanagedResources;
		/// <summary>
		/// File table entries in row order. Manifest resources that point at the File table index
		/// into this array, so ReadFiles must run before ReadManifestResources.
		/// </summary>
		private ModuleFileEntry[] m_files;
		private Reflector.CodeModel.IResource[] m_resources;
		/// <summary>
		/// Token per row from the pointer tables, filled at the start of LoadMetadata. Each array
		/// is empty when the image has no rows in that table.
		/// </summary>
		private int[] m_fieldPointers;
		private int[] m_methodPointers;
		private int[] m_propertyPointers;
		private int[] m_eventPointers;
		private int[] m_parameterPointers;
		private TypeDefinition[] m_typeDefinitions;
		private MethodDefinition[] m_methodDefinitions;
		private RuntimeField[] m_fieldDefinitions;
		private MetadataPropertyReference[] m_properties;
		private MemoryEvent[] m_events;
		private MetadataTypeReference[] m_typeReferences;
		/// <summary>
		/// Per MemberRef row cache used by ResolveMemberReference. It is read only when both
		/// generic argument providers are null, so a cached entry never carries a caller's generic
		/// context.
		/// </summary>
		private Reflector.CodeModel.IMemberReference[] m_memberReferences;
		private object[] m_values;
		private GenericParameterType[] m_genericParameters;
		private Reflector.CodeModel.IMethodReturnType m_returnType;
		/// <summary>
		/// Built lazily by GetPrimitiveType. It has 85 slots indexed directly by element type
		/// value, and slots with no primitive are left null.
		/// </summary>
		private Reflector.CodeModel.ITypeReference[] m_primitiveTypes;
		/// <summary>
		/// Built lazily by GetWellKnownType, with one slot per WellKnownType value.
		/// </summary>
		private Reflector.CodeModel.ITypeReference[] m_wellKnownTypes;
		/// <summary>
		/// Blob heap offset of each TypeSpec row. ResolveTypeSpec indexes it with the token's
		/// 1-based row minus one.
		/// </summary>
		private int[] m_typeSpecSignatures;
		/// <summary>
		/// Method coded token and blob offset of each MethodSpec row, read in pairs by
		/// ReadMethodSpecs and consumed together by ResolveMethodSpec.
		/// </summary>
		private int[] m_methodSpecMethods;
		private int[] m_methodSpecSignatures;
		/// <summary>
		/// Blob offsets of standalone signature rows, read by GetSignatureOffset and by
		/// ResolveToken for tokens of table 0x11.
		/// </summary>
		private int[] m_standAloneSignatures;
		/// <summary>
		/// Constructor references for attributes synthesized from metadata flags. LoadAssemblyData
		/// sets them, so they stay null for a module without an owning assembly, and the
		/// Create*Attribute helpers dereference them through DeclaringType.
		/// </summary>
		private Reflector.CodeModel.IMethodReference m_dllImportConstructor;
		private Reflector.CodeModel.IMethodReference m_fieldOffsetConstructor;
		private Reflector.CodeModel.IMethodReference m_marshalAsConstructor;
		private Reflector.CodeModel.IMethodReference m_inAttributeConstructor;
		private Reflector.CodeModel.IMethodReference m_outAttributeConstructor;
		private Reflector.CodeModel.IMethodReference m_optionalAttributeConstructor;
		private Reflector.CodeModel.IMethodReference m_structLayoutConstructor;
		private Reflector.CodeModel.IMethodReference m_preserveSigAttributeConstructor;
		private Reflector.CodeModel.IMethodReference m_serializableAttributeConstructor;
		private Reflector.CodeModel.IMethodReference m_nonSerializedAttributeConstructor;
		private Reflector.CodeModel.IMethodReference m_comImportAttributeConstructor;
		private Reflector.CodeModel.IMethodReference m_methodImplConstructor;
		private Reflector.CodeModel.IMethodReference m_permissionSetConstructor;
		private Reflector.CodeModel.IMethodReference m_typeArgumentAttributeConstructor;
		private Reflector.CodeModel.IMethodReference m_defaultParameterValueConstructor;
		/// <summary>
		/// Section table used to turn RVAs into file offsets and to check that an address range
		/// lies inside the image.
		/// </summary>
		private ImageSectionCollection m_sections;
		/// <summary>
		/// Raw metadata heaps. The user string heap is read by ReadString, the GUID heap by
		/// ReadGuid in 16-byte entries, and the blob heap by ReadBlob and the blob readers.
		/// </summary>
		private byte[] m_stringHeap;
		private byte[] m_userStringHeap;
		private byte[] m_guidHeap;
		private byte[] m_blobHeap;
		private ByteReader m_reader1;
		private ByteReader m_reader2;
		private ByteReader m_reader3;
		/// <summary>
		/// Readers for the metadata tables, indexed by table number. Each reading step removes the
		/// tables it has consumed, so a later step must not ask for a table an earlier step
		/// removed.
		/// </summary>
		private MetadataTablesStream m_tables;
		private Reflector.CodeModel.HashAlgorithm m_hashAlgorithm;
		private Reflector.CodeModel.AssemblyType m_type;
		private System.Collections.IDictionary m_details;
		/// <summary>
		/// Maps a parameter declaration to its attribute array, which grows one entry at a time
		/// through the parameter overload of AddCustomAttribute.
		/// </summary>
		private System.Collections.IDictionary m_parameterAttributes;
		/// <summary>
		/// Cache for GetStandardAssembly, with one slot per AssemblyKind value, hence two entries.
		/// </summary>
		private Reflector.CodeModel.IAssemblyReference[] m_standardAssemblyReferences;
		private bool m_headerFlag1;
		private bool m_headerFlag2;
		private bool m_headerFlag3;
		/// <summary>
		/// RVA of the CLI header. HasMetadata reports metadata only when it is non-zero.
		/// </summary>
		private uint m_cliHeaderRva;
		private uint m_resourcesRva;
		private int m_headerOffset;
		/// <summary>
		/// File offset of the managed resources block. -1 means unknown, and ReadManifestResources
		/// then leaves embedded resource values null.
		/// </summary>
		private int m_resourcesOffset;
		/// <summary>
		/// Size of the managed resources block. 0 means unknown, and ReadManifestResources then
		/// bounds each read by the stream length instead.
		/// </summary>
		private int m_resourcesSize;
		/// <summary>
		/// Starts at -1, which EntryPoint treats as no entry point because -1 &gt;&gt; 24 is -1
		/// rather than the MethodDef table number 6.
		/// </summary>
		private int m_entryPointToken;
		private byte[] m_publicKey;
		private bool m_initialized;
		private bool m_pe32Plus;
		private bool m_required32Bit;
		/// <summary>
		/// Lock object for LoadMetadata. It is created per instance, so separate modules load their
		/// metadata independently.
		/// </summary>
		private object m_syncRoot;
		#endregion

		#region // Constructors
		/// <summary>
		/// Reads everything that needs the file while the stream is open, because the stream is
		/// disposed when this constructor returns. It throws InvalidOperationException when the
		/// processor or OS tables have more than one row or when the module table does not have
		/// exactly one row. Any exception from opening or reading propagates after the stream is
		/// closed.
		/// </summary>
		public ModuleLoader(Reflector.CodeModel.IAssemblyManager manager, AssemblyModel assembly, string location)
		{
			// INIT VARIABLES
			m_hashAlgorithm					= Reflector.CodeModel.HashAlgorithm.SHA1;
			m_type							= Reflector.CodeModel.AssemblyType.None;
			m_details						= new System.Collections.Hashtable();
			m_parameterAttributes			= new System.Collections.Hashtable();
			// Two slots, one per AssemblyKind value, filled on demand by GetStandardAssembly.
			m_standardAssemblyReferences	= new Reflector.CodeModel.IAssemblyReference[2];

			m_headerFlag1					= false;
			m_headerFlag2					= false;
			m_headerFlag3					= false;
			m_cliHeaderRva					= 0;
			m_resourcesRva					= 0;
			// -1 marks the header offset, resources offset and entry point token as not yet known.
			// ReadManifestResources checks the resources offset against -1 before reading any
			// embedded data.
			m_headerOffset					= -1;
			m_resourcesOffset				= -1;
			m_resourcesSize					= 0;
			m_entryPointToken				= -1;
			m_publicKey						= new byte[0];
			m_initialized					= false;
			m_pe32Plus						= false;
			m_required32Bit					= false;
			m_syncRoot						= new object();

			System.IO.FileStream stream = null;
			MetadataTableReader assemblyTable = null;
			MetadataTableReader processorTable = null;
			MetadataTableReader osTable = null;
			Reflector.CodeModel.IAssemblyReference assemblyReference = null;
			MetadataTableReader moduleTable = null;
			ByteReader imageReader = null;
			int resourcesOffset = 0;
			Win32ResourceWriter resourceWriter = null;

			m_location = location;
			m_assembly = assembly;
			m_manager = manager;
			m_assemblyReference = null;
			m_types = null;
			m_attributes = null;

			// The path goes through PathUtilities.ExpandPath and is opened read-only. An open
			// failure throws here, before the try block, so there is no stream to dispose.
			stream = new System.IO.FileStream(PathUtilities.ExpandPath(location), System.IO.FileMode.Open, System.IO.FileAccess.Read);
			try
			{
				// HasMetadata reads m_cliHeaderRva, so the image headers are parsed before the
				// metadata test.
				this.ReadImageHeaders(stream);
				// An image without a CLI header stays a bare module: no tables, name, references
				// or resources are read, and Name falls back to the file name.
				if (this.HasMetadata())
				{
					// Rewound so ReadMetadataStreams sees the stream from its start, wherever the
					// header pass stopped.
					stream.Position = 0;
					this.ReadMetadataStreams(stream);
					assemblyTable = m_tables[32];
					processorTable = m_tables[33];
					osTable = m_tables[34];
					// Zero or one processor and OS row is accepted. More than one throws with a
					// message formatted with the location.
					if (processorTable.Count > 1 ||
						osTable.Count > 1)
					{
						throw new System.InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(57803), new object[] { location }));
					}
					// The first assembly row, when present, supplies the hash algorithm, version,
					// public key, name and culture for m_assemblyReference. The reads follow the
					// row's column order because each call advances the reader.
					if (assemblyTable.Count > 0)
					{
						m_hashAlgorithm = (Reflector.CodeModel.HashAlgorithm) (int) assemblyTable.ReadUInt32();
						assemblyReference = new Reflector.CodeModel.Memory.AssemblyReference();
						assemblyReference.Context = this;
						assemblyReference.Version = new System.Version(assemblyTable.ReadUInt16(), assemblyTable.ReadUInt16(), assemblyTable.ReadUInt16(), assemblyTable.ReadUInt16());
						// Flags column, read only to advance to the public key column.
						assemblyTable.ReadUInt32();
						assemblyReference.PublicKey = this.ReadBlob(assemblyTable.ReadBlobPointer());
						assemblyReference.Name = this.GetHeapString(assemblyTable.ReadStringIndex());
						assemblyReference.Culture = this.GetHeapString(assemblyTable.ReadStringIndex());
						assemblyReference.HashValue = m_publicKey;
						m_assemblyReference = assemblyReference;
					}

					// READ MODULE INFO
					moduleTable = m_tables[0];
					// Exactly one module row is required, and any other count throws. The table is
					// removed once read so its reader is not kept.
					if (moduleTable.Count == 1)
					{
						m_generation = moduleTable.ReadUInt16();
						m_name = this.GetHeapString(moduleTable.ReadStringIndex());
						// Each value is a 1-based GUID heap index that ReadGuid turns into a Guid,
						// or into Guid.Empty for index 0.
						m_version = this.ReadGuid(moduleTable.ReadBlobIndex());
						m_encId = this.ReadGuid(moduleTable.ReadBlobIndex());
						m_encBaseId = this.ReadGuid(moduleTable.ReadBlobIndex());
						m_tables.Remove(0);
					}
					else
					{
						throw new System.InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(57876), new object[] { location }));
					}
					// Only a module with an owning assembly gets references, files, resources,
					// method bodies and field data.
					if (this.Assembly != null)
					{
						// READ MANAGED RESOURCES
						stream.Position = 0;
						// A fresh ByteReader over the rewound stream. LoadAssemblyData positions
						// it itself for each resource, method body and field.
						imageReader = new ByteReader(stream);
						this.LoadAssemblyData(imageReader);

						// READ UNMANAGED RESOURCES
						if (m_resourcesRva > 0)
						{
							// Parsed only when a resources RVA is set and its file offset falls
							// before the end of the image. The collection is cleared first so it
							// holds only this file's entries.
							this.UnmanagedResources.Clear();
							resourcesOffset = m_sections.ToFileOffset(m_resourcesRva);
							if (resourcesOffset < imageReader.Length)
							{
								imageReader.Position = resourcesOffset;
								resourceWriter = new Win32ResourceWriter(imageReader, m_sections);
								this.UnmanagedResources.AddRange(resourceWriter.UnmanagedResources);
							}
						}
					}

					// CLEAR OBJECTS
					m_tables.Remove(33);
					m_tables.Remove(34);
					m_tables.Remove(36);
					m_tables.Remove(37);
				}
			}
			finally
			{
				// The stream is disposed on every path, including when a read throws, so the file
				// is not left open by a failed load.
				if (stream != null)
					stream.Dispose();
			}
		}
		#endregion

		#region // System.Object Members
		/// <summary>
		/// Equals, GetHashCode, CompareTo and ToString all use Name only, so two modules with the
		/// same name are equal even if loaded from different locations. Equals uses ordinal,
		/// case-sensitive string equality, while CompareTo uses String.CompareTo, which is
		/// culture-sensitive.
		/// </summary>
		public override bool Equals(object obj)
		{
			Reflector.CodeModel.IModuleReference moduleReference = obj as Reflector.CodeModel.IModuleReference;
			if (moduleReference != null)
			{
				return this.Name.Equals(moduleReference.Name);
			}
			return false;
		}
		public override int GetHashCode()
		{
			return this.Name.GetHashCode();
		}
		public override string ToString()
		{
			return this.Name;
		}
		#endregion

		#region // System.IComparable Members
		/// <summary>
		/// Throws ArgumentException for null or for any object that is not an IModuleReference.
		/// </summary>
		public int CompareTo(object obj)
		{
			Reflector.CodeModel.IModuleReference moduleReference = obj as Reflector.CodeModel.IModuleReference;
			if (moduleReference != null)
			{
				return this.Name.CompareTo(moduleReference.Name);
			}
			throw new System.ArgumentException(Resources2.StringTable.GetString(57957), Resources2.StringTable.GetString(53055));
		}
		#endregion

		#region // Properties
		internal Reflector.CodeModel.HashAlgorithm HashAlgorithm
		{
			get
			{
				return m_hashAlgorithm;
			}
		}
		/// <summary>
		/// True only when the image headers gave a non-zero CLI header RVA. The constructor, Types
		/// and Attributes test this before touching metadata.
		/// </summary>
		internal bool HasMetadata()
		{
			return	m_cliHeaderRva !=	0;
		}
		internal string FormatValue(object obj)
		{
			return m_assembly.FormatObject(obj);
		}
		/// <summary>
		/// Maps a standalone-signature token to its blob offset using the token's row. Example:
		/// token 0x11000003 has row 3, so entry 2 of m_standAloneSignatures is returned.
		/// </summary>
		internal int GetSignatureOffset(int token)
		{
			int tableIndex = (token & 16777215) - 1;
			return	m_standAloneSignatures[tableIndex];
		}
		#endregion

		#region // Members
		// ICustomAttributeProvider
		public Reflector.CodeModel.ICustomAttributeCollection Attributes
		{
			// When metadata exists, LoadCustomAttributes runs on each read, and the returned
			// collection wraps m_attributes as it stands afterwards.
			get
			{
				if	(this.HasMetadata())
					this.LoadCustomAttributes();
				if	(m_attributes == null)
					return CustomAttributeCollection2.GetEmpty();
				return new CustomAttributeCollection2(m_attributes);
			}
		}

		// IModuleReference
		public Reflector.CodeModel.IModule Resolve()
		{
			// This object is both the reference and the module, so resolving gives itself.
			return this;
		}

		// IModule
		public string Location
		{
			get
			{
				return m_location;
			}
			// Location, Assembly and Context are fixed at construction, and setting any of them
			// throws NotSupportedException.
			set
			{
				throw new System.NotSupportedException();
			}
		}
		public string Name
		{
			get
			{
				// Uses the module row's name when one was read or set, otherwise the file name of
				// m_location without its extension.
				if (m_name != null)
					return m_name;
				return System.IO.Path.GetFileNameWithoutExtension(m_location);
			}
			set
			{
				m_name = value;
			}
		}
		public Reflector.CodeModel.IAssembly Assembly
		{
			get
			{
				return m_assembly;
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}
		public Reflector.CodeModel.IModule Context
		{
			get
			{
				// A module has no enclosing module context, so this is always null.
				return null;
			}
			set
			{
				throw new System.NotSupportedException();
			}
		}
		public System.Guid Version
		{
			get
			{
				return m_version;
			}
			set
			{
				m_version = value;
			}
		}
		public string TargetRuntimeVersion
		{
			get
			{
				return m_targetRuntimeVersion;
			}
			set
			{
				m_targetRuntimeVersion = value;
			}
		}
		public int FileAlignment
		{
			get
			{
				return m_fileAlignment;
			}
			set
			{
				m_fileAlignment = value;
			}
		}

		public Reflector.CodeModel.IUnmanagedResourceCollection UnmanagedResources
		{
			get
			{
				// Created on first access so the reading steps can Clear and fill it. Callers get
				// the same live instance, not a copy.
				if (m_unmanagedResources == null)
					m_unmanagedResources = new Reflector.CodeModel.Memory.UnmanagedResourceCollection();
				return m_unmanagedResources;
			}
		}
		public Reflector.CodeModel.IAssemblyReferenceCollection AssemblyReferences
		{
			get
			{
				if (m_assemblyReferences == null)
					m_assemblyReferences = new Reflector.CodeModel.Memory.AssemblyReferenceCollection();
				return m_assemblyReferences;
			}
		}
		public Reflector.CodeModel.IModuleReferenceCollection ModuleReferences
		{
			get
			{
				if (m_moduleReferences == null)
					m_moduleReferences = new Reflector.CodeModel.Memory.ModuleReferenceCollection();
				return m_moduleReferences;
			}
		}
		/// <summary>
		/// Builds the top-level type list on the first read and returns a new collection copy on
		/// every read, so callers can change the result without affecting the module.
		/// </summary>
		public Reflector.CodeModel.ITypeDeclarationCollection Types
		{
			get
			{
				int count = default(int), global = default(int), i = default(int);
				Reflector.CodeModel.ITypeDeclarationCollection types = default(Reflector.CodeModel.ITypeDeclarationCollection);

				// INIT VARIABLES
				if ((m_types == null) && this.HasMetadata())
				{
					// Only the first read of a module with metadata builds m_types. Without
					// metadata m_types stays null and an empty collection is returned.
					this.LoadMetadata();

					// COPY MODULE TYPES
					count = 0;
					// Two passes: count the type definitions whose Owner is an IModule, then fill
					// an exact-size array in table order. Example: three rows owned by the module,
					// a type and the module give a count of 2, and m_types holds the first and
					// third.
					for (i=0; i<m_typeDefinitions.Length; i++)
					{
						if (m_typeDefinitions[i].Owner is Reflector.CodeModel.IModule)
							count++;
					}
					m_types = new Reflector.CodeModel.ITypeDeclaration[count];

					global = 0;
					for (i=0; i<m_typeDefinitions.Length; i++)
					{
						if (m_typeDefinitions[i].Owner is Reflector.CodeModel.IModule)
							m_types[global++] = m_typeDefinitions[i];
					}
				}

				// COPY COLLECTION
				types = new Reflector.CodeModel.Memory.TypeDeclarationCollection();
				if (m_types != null)
					types.AddRange(m_types);
				return types;
			}
		}
		#endregion

		#region // Methods
			// ICustomAttributeProvider
		private void AddCustomAttribute(Reflector.CodeModel.ICustomAttribute value)
		{
			// Each add copies into a new array one slot longer. The first add creates a
			// one-element array.
			Reflector.CodeModel.ICustomAttribute[] attributes = default(Reflector.CodeModel.ICustomAttribute[]);
			if (m_attributes == null)
			{
				m_attributes = new Reflector.CodeModel.ICustomAttribute[1];
				m_attributes[0] = value;
			}
			else
			{
				// SIZE ARRAY
				attributes = m_attributes;
				m_attributes = new Reflector.CodeModel.ICustomAttribute[attributes.Length + 1];
				attributes.CopyTo(m_attributes, 0);
				m_attributes[attributes.Length] = value;
			}
		}

			// INTERNAL
		internal Reflector.CodeModel.AssemblyType Type
		{
			get
			{
				return m_type;
			}
		}
		/// <summary>
		/// Returns the names of File entries marked as containing metadata, in table order.
		/// ReadFiles sets that mark when an entry's flags word is 0. Example: flags 0, 1 and 0 on
		/// three entries return the first and third names. Without read files it returns an empty
		/// array.
		/// </summary>
		internal string[] GetModuleFileNames()
		{
			int count = default(int), i = default(int), copy = default(int);
			string[] files = default(string[]);

			// INIT VARIABLES
			if (m_files != null)
			{
				// COUNT FILES
				count = 0;
				for (i=0; i<m_files.Length; i++)
				{
					if (m_files[i].ContainsMetadata())
						count++;
				}

				// COPY
				files = new string[count];
				copy = 0;
				for (i=0; i<m_files.Length; i++)
				{
					if (m_files[i].ContainsMetadata())
						files[copy++] = m_files[i].Name;
				}

				return files;
			}
			return new string[0];
		}
		/// <summary>
		/// Order matters. References come first because GetStandardAssembly searches
		/// AssemblyReferences, and files come before manifest resources because file-backed
		/// resources index m_files. After the raw data, it builds the constructor references that
		/// the attribute helpers later pass to CustomAttribute.
		/// </summary>
		private void LoadAssemblyData(ByteReader reader)
		{
			Reflector.CodeModel.IAssemblyReference core = default(Reflector.CodeModel.IAssemblyReference);
			Reflector.CodeModel.IAssemblyReference system = default(Reflector.CodeModel.IAssemblyReference);

			// ALLOC REFERENCES
			this.ReadAssemblyReferences();
			this.ReadModuleReferences();

			// ALLOC FILES
			this.ReadFiles();

			// ALLOC RESOURCES
			this.ReadManifestResources(reader);

			// FILL ASSEMBLY INFO
			this.ReadAssemblyAttributes();
			this.ReadMethodBodies(reader);
			this.ReadFieldInitialData(reader);
			// Each constructor is modelled as a void method on a named type in the core assembly.
			// Its parameter list matches the attribute's positional argument, which is empty for
			// the marker attributes.
			core = this.GetStandardAssembly(AssemblyKind.CoreAssembly);
			m_dllImportConstructor = this.CreateMethodReference(
				new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(9812)),
				this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void),
				new Reflector.CodeModel.IType[] { this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String) });
			m_fieldOffsetConstructor = this.CreateMethodReference(
				new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(56835)),
				this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void),
				new Reflector.CodeModel.IType[] { this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Int32) });
			m_inAttributeConstructor = this.CreateMethodReference(new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31195)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[0]);
			m_outAttributeConstructor = this.CreateMethodReference(new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(29069)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[0]);
			m_optionalAttributeConstructor = this.CreateMethodReference(new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31170)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[0]);
			m_preserveSigAttributeConstructor = this.CreateMethodReference(new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(34622)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[0]);
			m_comImportAttributeConstructor = this.CreateMethodReference(new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31774)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[0]);
			m_serializableAttributeConstructor = this.CreateMethodReference(new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(33872)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[0]);
			m_nonSerializedAttributeConstructor = this.CreateMethodReference(new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(56864)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[0]);
			m_marshalAsConstructor = this.CreateMethodReference(new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(34244)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[] { this.GetWellKnownType(WellKnownType.Int16Type) });
			m_structLayoutConstructor = this.CreateMethodReference(new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31799)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[] { this.GetWellKnownType(WellKnownType.Int32Type) });
			m_methodImplConstructor = this.CreateMethodReference(new MetadataTypeReference(core, Resources2.StringTable.GetString(25276), Resources2.StringTable.GetString(31930)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[] { this.GetWellKnownType(WellKnownType.StringType) });
			m_permissionSetConstructor = this.CreateMethodReference(new MetadataTypeReference(core, Resources2.StringTable.GetString(56897), Resources2.StringTable.GetString(56934)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[] { this.GetWellKnownType(WellKnownType.TypeType) });
			m_typeArgumentAttributeConstructor = this.CreateMethodReference(new MetadataTypeReference(core, Resources2.StringTable.GetString(25276), Resources2.StringTable.GetString(34651)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[] { this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Type) });
			// Only the default parameter value constructor is built against the system assembly
			// rather than the core one.
			system = this.GetStandardAssembly(AssemblyKind.SystemAssembly);
			m_defaultParameterValueConstructor = this.CreateMethodReference(new MetadataTypeReference(system, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(29114)), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void), new Reflector.CodeModel.IType[] { this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Object) });
		}
		/// <summary>
		/// Rebuilds AssemblyReferences from table 35, one reference per row in order, so a token
		/// row n maps to index n-1 in ResolveScope and manifest resources. The table is removed
		/// afterwards.
		/// </summary>
		private void ReadAssemblyReferences()
		{
			MetadataTableReader assemblyReferences = default(MetadataTableReader);
			int count = default(int), i = default(int);
			Reflector.CodeModel.IAssemblyReference reference = default(Reflector.CodeModel.IAssemblyReference);
			uint flags = default(uint);

			// INIT VARIABLES
			this.AssemblyReferences.Clear();
			assemblyReferences = m_tables[35];
			count = assemblyReferences.Count;
			for (i=0; i<count; i++)
			{
				reference = new Reflector.CodeModel.Memory.AssemblyReference();
				reference.Context = this;
				reference.Version = new System.Version(assemblyReferences.ReadUInt16(), assemblyReferences.ReadUInt16(), assemblyReferences.ReadUInt16(), assemblyReferences.ReadUInt16());
				flags = assemblyReferences.ReadUInt32();

				// Bit 0x0001 of the flags decides whether the blob is stored as a full public key
				// or as a token, and bit 0x0100 sets Retargetable. Example: flags 0x0101 store
				// PublicKey and set Retargetable to true.
				if ((flags & 0x0001) != 0)
					reference.PublicKey = this.ReadBlob(assemblyReferences.ReadBlobPointer());
				else
					reference.PublicKeyToken = this.ReadBlob(assemblyReferences.ReadBlobPointer());
				reference.Retargetable = ((flags & 0x0100) != 0);

				reference.Name = this.GetHeapString(assemblyReferences.ReadStringIndex());
				reference.Culture = this.GetHeapString(assemblyReferences.ReadStringIndex());
				reference.HashValue = this.ReadBlob(assemblyReferences.ReadBlobPointer());

				this.AssemblyReferences.Add(reference);
			}

			// CLEAR OBJECTS
			m_tables.Remove(35);
		}
		/// <summary>
		/// Rebuilds ModuleReferences from table 26 in row order, so a token row n maps to index n-1
		/// in ResolveScope and CreateDllImportAttribute. The table is removed afterwards.
		/// </summary>
		private void ReadModuleReferences()
		{
			MetadataTableReader moduleReferences = default(MetadataTableReader);
			int count = default(int), i = default(int);
			Reflector.CodeModel.Memory.ModuleReference reference = default(Reflector.CodeModel.Memory.ModuleReference);

			// INIT VARIABLES
			this.ModuleReferences.Clear();
			moduleReferences = m_tables[26];
			count = moduleReferences.Count;
			for (i=0; i<count; i++)
			{
				reference = new Reflector.CodeModel.Memory.ModuleReference();
				reference.Context = this;
				reference.Name = this.GetHeapString(moduleReferences.ReadStringIndex());
				this.ModuleReferences.Add(reference);
			}

			// CLEAR OBJECTS
			m_tables.Remove(26);
		}
		/// <summary>
		/// Reads each File row into a ModuleFileEntry. An entry counts as containing metadata only
		/// when its flags word is exactly 0.
		/// </summary>
		private void ReadFiles()
		{
			MetadataTableReader files = default(MetadataTableReader);
			int i = default(int);
			ModuleFileEntry value = default(ModuleFileEntry);

			// INIT VARIABLES
			files = m_tables[38];
			m_files = new ModuleFileEntry[files.Count];
			for (i=0; i<m_files.Length;i++)
			{
				value = new ModuleFileEntry();
				value.SetContainsMetadata(files.ReadUInt32() == 0);
				value.Name = this.GetHeapString(files.ReadStringIndex());
				value.HashValue = this.ReadBlob(files.ReadBlobPointer());
				m_files[i] = value;
			}

			// CLEAR OBJECTS
			m_tables.Remove(38);
		}
		/// <summary>
		/// Builds one IResource per manifest resource row. A row whose implementation token is 0 is
		/// embedded data in this image, and a File token gives a FileResource. Anything else,
		/// including an AssemblyRef token or a File row out of range, ends in
		/// NotSupportedException, which propagates out of the constructor.
		/// </summary>
		private void ReadManifestResources(ByteReader reader)
		{
			MetadataTableReader resources = default(MetadataTableReader);
			int i = default(int);
			long resOffset = default(long);
			uint resFlags = default(uint);
			string resName = default(string);
			int resImplementation = default(int);
			Reflector.CodeModel.IEmbeddedResource resEmbedded = default(Reflector.CodeModel.IEmbeddedResource);
			long resLength = default(long);
			int resImplementation_table = default(int);
			int resImplementation_index = default(int);
			Reflector.CodeModel.IFileResource resFile = default(Reflector.CodeModel.IFileResource);
			Reflector.CodeModel.IAssemblyReference resAssembly = default(Reflector.CodeModel.IAssemblyReference);

			// INIT VARIABLES
			resources = m_tables[40];
			m_resources = new Reflector.CodeModel.IResource[resources.Count];
			for (i=0; i<m_resources.Length; i++)
			{
				resOffset = resources.ReadUInt32();
				resFlags = resources.ReadUInt32();
				resName = this.GetHeapString(resources.ReadStringIndex());
				// The result is split below into a table number (top byte) and a 1-based row (low
				// 24 bits), with 0 meaning embedded.
				resImplementation = resources.ReadCodedToken(80);
				m_resources[i] = null;

				// GET EMBEDDED RESOURCES
				if (resImplementation == 0)
				{
					resEmbedded = new Reflector.CodeModel.Memory.EmbeddedResource();
					resEmbedded.Module = this;
					resEmbedded.Name = resName;
					// Visibility is Public only when the low three flag bits equal 1, and every
					// other value maps to Private. Example: flags 0x2 give Private.
					resEmbedded.Visibility = ((resFlags & 0x7) == 0x1 ? Reflector.CodeModel.ResourceVisibility.Public : Reflector.CodeModel.ResourceVisibility.Private);
					resEmbedded.Value = null;
					// Data starts at the resources block offset plus the row's offset, behind a
					// 4-byte length prefix. Example: a block at 0x1200 and a row offset of 0x40
					// read the length at 0x1240 and the data from 0x1244.
					if ((m_resourcesOffset != -1) && (m_resourcesOffset + resOffset < reader.Length))
					{
						reader.Position = (int) (m_resourcesOffset + resOffset);
						resLength = reader.ReadUInt32();
						// The length must be below int.MaxValue so the cast for ReadBytes cannot
						// overflow. With a known block size, offset plus length must fit inside
						// it; otherwise the read must end before the stream end. If a check fails,
						// Value stays null but the resource is still kept.
						if (resLength < 2147483647)
						{
							if (m_resourcesSize != 0)
							{
								if ((resOffset + resLength) <= m_resourcesSize)
									resEmbedded.Value = reader.ReadBytes((int) resLength);
							}
							else if (reader.Position + resLength < reader.Length)
								resEmbedded.Value = reader.ReadBytes((int) resLength);
						}
					}
					m_resources[i] = resEmbedded;
				}

				// GET FILE RESOURCES
				else
				{
					// Example: 0x26000002 gives table 38 and index 1, the second File entry.
					resImplementation_table = (resImplementation >> 24);
					resImplementation_index = (resImplementation & 16777215) - 1;
					switch (resImplementation_table)
					{
						case 35: { // AssemblyRef
							if (resImplementation_index >= 0 && resImplementation_index < m_assemblyReferences.Count)
								resAssembly = m_assemblyReferences[resImplementation_index];
							m_resources[i] = null;
							throw new System.NotSupportedException(Resources2.StringTable.GetString(57998));
						}

						case 38: { // File
							// A missing file array or an out-of-range row leaves the slot null,
							// which the check below turns into an exception.
							if (m_files == null || resImplementation_index < 0 || resImplementation_index >= m_files.Length)
								break;
							resFile = new Reflector.CodeModel.Memory.FileResource();
							resFile.Module = this;
							resFile.Name = resName;
							resFile.Visibility = ((resFlags & 0x7) == 0x1 ? Reflector.CodeModel.ResourceVisibility.Public : Reflector.CodeModel.ResourceVisibility.Private);
							resFile.Offset = (int) resOffset;
							resFile.Location = m_files[resImplementation_index].Name;
							resFile.HashValue = m_files[resImplementation_index].HashValue;
							m_resources[i] = resFile;
							break;
						}
					}
				}

				// VALIDATE RESULT
				if (m_resources[i] == null)
				{
					throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(58039), new object[] { resName }));
				}
			}

			// CLEAR OBJECTS
			m_tables.Remove(40);
		}
		/// <summary>
		/// Turns the assembly row's version, hash algorithm and flags into custom attributes on the
		/// owning assembly. With zero or several assembly rows nothing is added. The table is
		/// removed at the end, which is why the constructor reads the same row before
		/// LoadAssemblyData runs.
		/// </summary>
		private void ReadAssemblyAttributes()
		{
			MetadataTableReader assemblyTable = default(MetadataTableReader);
			uint hashAlgId = default(uint);
			System.Version version = default(System.Version);
			uint flags = default(uint);
			Reflector.CodeModel.IMethodReference versionConstructor = default(Reflector.CodeModel.IMethodReference);
			Reflector.CodeModel.IMethodReference hashConstructor = default(Reflector.CodeModel.IMethodReference);
			Reflector.CodeModel.IMethodReference flagsConstructor = default(Reflector.CodeModel.IMethodReference);

			// INIT VARIABLES
			assemblyTable = m_tables[32];
			if (assemblyTable.Count == 1)
			{
				hashAlgId = assemblyTable.ReadUInt32();
				version = new System.Version(assemblyTable.ReadUInt16(), assemblyTable.ReadUInt16(), assemblyTable.ReadUInt16(), assemblyTable.ReadUInt16());
				flags = assemblyTable.ReadUInt32();

				versionConstructor = this.CreateMethodReference(
					new MetadataTypeReference(this.GetStandardAssembly(AssemblyKind.CoreAssembly), Resources2.StringTable.GetString(30767), Resources2.StringTable.GetString(34684)),
					this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void),
					new Reflector.CodeModel.IType[] { this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String) });
				// The version attribute is added whenever the row exists, carrying the version
				// formatted by System.Version.ToString, such as 1.2.3.4.
				m_assembly.AddAttribute(
					new CustomAttribute(
					versionConstructor,
					new Reflector.CodeModel.IExpression[] { this.CreateLiteral(version.ToString()) }));
				// A hash algorithm attribute is added only when the id differs from 0x8004.
				if (hashAlgId != 0x8004)
				{
					hashConstructor = this.CreateMethodReference(
						new MetadataTypeReference(this.GetStandardAssembly(AssemblyKind.CoreAssembly), Resources2.StringTable.GetString(30767), Resources2.StringTable.GetString(58084)),
						this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void),
						new Reflector.CodeModel.IType[] { this.GetWellKnownType(WellKnownType.ByteType) });
					m_assembly.AddAttribute(
						new CustomAttribute(
						hashConstructor,
						new Reflector.CodeModel.IExpression[] { this.CreateLiteral(hashAlgId) }));
				}
				// 4294967294 is every bit except bit 0, so a flags attribute is added only when
				// some bit other than the lowest is set. Example: flags 1 add nothing, while flags
				// 0x101 add an attribute with the value 0x101.
				if ((flags & 4294967294) != 0)
				{
					flagsConstructor = this.CreateMethodReference(
						new MetadataTypeReference(this.GetStandardAssembly(AssemblyKind.CoreAssembly), Resources2.StringTable.GetString(30767), Resources2.StringTable.GetString(58125)),
						this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void),
						new Reflector.CodeModel.IType[] { this.GetWellKnownType(WellKnownType.BooleanType) });
					m_assembly.AddAttribute(
						new CustomAttribute(
						flagsConstructor,
						new Reflector.CodeModel.IExpression[] { this.CreateLiteral(flags) }));
				}
			}

			// CLEAR OBJECTS
			m_tables.Remove(32);
		}
		/// <summary>
		/// Collects the initial data of fields that carry an RVA, sizing each from its signature.
		/// Class sizes from the class layout table are gathered first because a value-type field
		/// takes its type's declared size. Then field sizes are computed, and the RVA rows are read
		/// into arrays in one pass before the image reader seeks to each one.
		/// </summary>
		private void ReadFieldInitialData(ByteReader reader)
		{
			MetadataTableReader classLayouts = default(MetadataTableReader);
			int count = default(int), i = default(int);
			int[] classSizes = default(int[]);
			int classSize = default(int), parentToken = default(int);
			MetadataTableReader fields = default(MetadataTableReader);
			int fieldCount = default(int);
			int[] fieldSizes = default(int[]);
			ushort fieldFlags = default(ushort);
			int fieldSignature = default(int);
			ByteReader signatureReader = default(ByteReader);
			MetadataTableReader fieldRvas = default(MetadataTableReader);
			int fieldRvaCount = default(int);
			uint[] rvas = default(uint[]);
			int[] rvaFields = default(int[]);
			uint rva = default(uint);
			int fieldIndex = default(int), fieldSize = default(int);

			// FILL CLASS SIZE ARRAY
			classLayouts = m_tables[15];
			count = classLayouts.Count;
			// Indexed by type row minus one. Types without a layout row keep 0, which GetValueSize
			// treats as unknown and handles by looking inside the type.
			classSizes = new int[m_tables[2].Count];
			for (i=0; i<count; i++)
			{
				// Skips the packing column, since only the class size and parent are needed here.
				classLayouts.ReadUInt16();
				classSize = (int) classLayouts.ReadUInt32();
				parentToken = classLayouts.ReadTableToken(2);
				if (parentToken != -1)
				{
					int parentIndex = (parentToken & 16777215) - 1;
					// Parents outside the type table are ignored rather than throwing.
					if (parentIndex >= 0 && parentIndex < classSizes.Length)
						classSizes[parentIndex] = classSize;
				}
			}

			// READ FIELD SIZES
			fields = m_tables[4];
			fieldCount = fields.Count;
			fieldSizes = new int[fieldCount];
			for (i=0; i<fieldCount; i++)
			{
				// Position is set per row so each iteration starts at the row's first column,
				// whatever the earlier rows read.
				fields.Position = i;
				fieldFlags = fields.ReadUInt16();
				fields.ReadStringIndex();
				fieldSignature = fields.ReadBlobPointer();

				// FIELDS WITH INITIAL DATA
				if ((fieldFlags & 0x100) != 0)
				{
					// Only fields flagged 0x100 get a size. Their signature must start with a
					// value whose low nibble is 6 before GetValueSize reads the type, and every
					// other field keeps size 0.
					signatureReader = this.AcquireBlobReader(fieldSignature);
					if ((signatureReader.ReadCompressedInt() & 0xF) == 0x6)
						fieldSizes[i] = this.GetValueSize(signatureReader, classSizes);
					this.ReleaseBlobReader(signatureReader);
				}
			}

			// READ FIELD RVAS
			fieldRvas = m_tables[29];
			fieldRvaCount = fieldRvas.Count;
			rvas = new uint[fieldRvaCount];
			rvaFields = new int[fieldRvaCount];
			// One slot per field row, null unless filled below.
			m_fieldData = new byte[fieldCount][];
			for (i=0; i<fieldRvaCount; i++)
			{
				rvas[i] = fieldRvas.ReadUInt32();
				rvaFields[i] = fieldRvas.ReadTableToken(4);
			}
			for (i=0; i<fieldRvaCount; i++)
			{
				rva = rvas[i];
				// Rows with RVA 0 or a field row outside the field table are skipped below.
				fieldIndex = (rvaFields[i] & 16777215) - 1;

				// CHECK PE ADDRESSES
				if (rva != 0 && fieldIndex >= 0 && fieldIndex < fieldCount)
				{
					fieldSize = fieldSizes[fieldIndex];
					// Both the first and the last byte of the data must lie in a section. Example:
					// RVA 0x2050 with size 8 checks 0x2050 and 0x2057. The long arithmetic keeps
					// the sum from overflowing before the cast back to uint.
					if	(m_sections.ContainsAddress(rva) &&
					     m_sections.ContainsAddress((uint) ((long) rva + fieldSize - 1)))
					{
						// READ MEMORY
						reader.Position = m_sections.ToFileOffset(rva);
						m_fieldData[fieldIndex] = reader.ReadBytes(fieldSize);
					}
				}
			}

			// CLEAR OBJECTS
			m_tables.Remove(29);
		}
		/// <summary>
		/// Reads the body of each method row into m_methodBodies. All row columns are collected in
		/// one pass before the body pass moves the image reader to each RVA. Unlike the other
		/// reading steps, this one leaves the method table in m_tables.
		/// </summary>
		private void ReadMethodBodies(ByteReader reader)
		{
			MetadataTableReader methods = default(MetadataTableReader);
			int count = default(int), i = default(int);
			uint[] rvas = default(uint[]);
			int[] names = default(int[]);
			ushort[] implFlags = default(ushort[]), flags = default(ushort[]);
			uint rva = default(uint);
			byte header = default(byte);
			int secondByte = default(int), headerSize = default(int), bodyFlags = default(int);

			// INIT VARIABLES
			methods = m_tables[6];
			count = methods.Count;
			m_methodBodies = new object[count];
			rvas = new uint[count];
			names = new int[count];
			implFlags = new ushort[count];
			flags = new ushort[count];

			// READ METHOD ROWS
			for (i=0; i<count; i++)
			{
				rvas[i] = methods.ReadUInt32();
				implFlags[i] = methods.ReadUInt16();
				flags[i] = methods.ReadUInt16();
				names[i] = methods.ReadStringIndex();
				// The signature and parameter list columns are read only to advance to the next
				// row.
				methods.ReadBlobPointer();
				methods.ReadTableToken(8);
			}

			// READ METHOD BODIES
			for (i=0; i<count; i++)
			{
				rva = rvas[i];
				// A body is read only when the RVA is non-zero, the low two implementation flag
				// bits are not 1, and HasNoMethodBody does not exclude it. Every other method
				// keeps a null slot.
				if (rva != 0 && (implFlags[i] & 3) != 1 && !this.HasNoMethodBody(flags[i], names[i]))
				{
					reader.Position = m_sections.ToFileOffset(rva);
					header = reader.ReadByte();
					// The low two bits of the first byte pick the header form. Tiny example: 0x2A
					// gives form 2 and a code size of 0x2A >> 2 = 10 bytes. Forms 0 and 1 store an
					// empty array.
					switch (header & 3)
					{
						case 0:
						case 1:
							m_methodBodies[i] = new byte[0];
							break;
						case 2:		// tiny header
							m_methodBodies[i] = reader.ReadBytes(header >> 2);
							break;
						case 3:		// fat header
							// Fat form: the second byte's high nibble is the header size and its
							// low nibble extends the flags. Example: 0x13 then 0x30 give size 3
							// and flags 0x13, so MethodBody2 parses the body. A size other than 3,
							// or any low-nibble bit, stores an empty array instead.
							secondByte = reader.ReadByte();
							headerSize = secondByte >> 4;
							bodyFlags = header | (secondByte & 0xF) << 8;
							if (headerSize == 3 && (bodyFlags & -256) == 0)
								m_methodBodies[i] = new MethodBody2(reader, bodyFlags);
							else
								m_methodBodies[i] = new byte[0];
							break;
					}
				}
			}
		}
		/// <summary>
		/// The full metadata model is built once, under the module's lock, since views load it
		/// from background threads too. m_typeDefinitions being set is the guard, so a failure
		/// partway through is retried on the next call.
		/// </summary>
		private void LoadMetadata()
		{
			lock (m_syncRoot)
			{
				if (m_typeDefinitions == null)
				{
					// Pointer tables, type specs and method specs are read and removed before the
					// numbered steps, so those steps find the arrays filled.
					this.ReadFieldPointers();
					this.ReadMethodPointers();
					this.ReadPropertyPointers();
					this.ReadEventPointers();
					this.ReadParameterPointers();
					this.ReadTypeSpecs();
					this.ReadMethodSpecs();
					this.LoadMetadataStep1();
					this.LoadMetadataStep2();
					this.LoadMetadataStep3();
					this.LoadMetadataStep4();
					this.LoadMetadataStep5();
					this.LoadMetadataStep6();
					this.LoadMetadataStep7();
					this.LoadMetadataStep8();
					this.LoadMetadataStep9();
					this.LoadMetadataStep10();
					this.LoadMetadataStep11();
					this.LoadMetadataStep12();
				}
			}
		}
		/// <summary>
		/// Copies each row's token into m_fieldPointers and drops the table. The method, property,
		/// event and parameter pointer readers below follow the same pattern.
		/// </summary>
		private void ReadFieldPointers()
		{
			MetadataTableReader table = m_tables[3];
			int count = table.Count;
			m_fieldPointers = new int[count];
			for (int i=0; i<count; i++)
				m_fieldPointers[i] = table.ReadTableToken(3);
			m_tables.Remove(3);
		}
		private void ReadMethodPointers()
		{
			MetadataTableReader table = m_tables[5];
			int count = table.Count;
			m_methodPointers = new int[count];
			for (int i=0; i<count; i++)
				m_methodPointers[i] = table.ReadTableToken(5);
			m_tables.Remove(5);
		}
		private void ReadPropertyPointers()
		{
			// INIT VARIABLES
			MetadataTableReader table = m_tables[22];
			int count = table.Count;
			m_propertyPointers = new int[count];

			// READ TABLE
			for (int i=0; i<count; i++)
				m_propertyPointers[i] = table.ReadTableToken(22);
			m_tables.Remove(22);
		}
		private void ReadEventPointers()
		{
			// INIT VARIABLES
			MetadataTableReader table = m_tables[19];
			int count = table.Count;
			m_eventPointers = new int[count];

			// FILL TABLE
			for (int i=0; i<count; i++)
				m_eventPointers[i] = table.ReadTableToken(19);
			m_tables.Remove(19);
		}
		private void ReadParameterPointers()
		{
			// INIT VARIABLES
			MetadataTableReader table = m_tables[7];
			int count = table.Count;
			m_parameterPointers = new int[count];

			// FILL TABLE
			for (int i=0; i<count; i++)
				m_parameterPointers[i] = table.ReadTableToken(7);
			m_tables.Remove(7);
		}
		/// <summary>
		/// Stores each TypeSpec row's blob offset so ResolveTypeSpec can parse it later with
		/// whatever generic providers are current then.
		/// </summary>
		private void ReadTypeSpecs()
		{
			MetadataTableReader table = m_tables[27];
			m_typeSpecSignatures = new int[table.Count];
			for (int i = 0; i < m_typeSpecSignatures.Length; ++i)
				m_typeSpecSignatures[i] = table.ReadBlobPointer();
			m_tables.Remove(27);
		}
		/// <summary>
		/// Each MethodSpec row gives the method being instantiated, as a coded token, and the blob
		/// holding its type arguments. ResolveMethodSpec reads both by the same index.
		/// </summary>
		private void ReadMethodSpecs()
		{
			MetadataTableReader table = m_tables[43];
			m_methodSpecMethods = new int[table.Count];
			m_methodSpecSignatures = new int[table.Count];
			for (int i = 0; i < m_methodSpecMethods.Length; ++i)
			{
				m_methodSpecMethods[i] = table.ReadCodedToken(72);
				m_methodSpecSignatures[i] = table.ReadBlobPointer();
			}
			m_tables.Remove(43);
		}
		/// <summary>
		/// Builds a layout attribute from type flags. The layout kind is the first argument, and
		/// char set, class size and packing size become named arguments only when non-zero.
		/// </summary>
		private Reflector.CodeModel.ICustomAttribute CreateLayoutAttribute(uint flags, uint classSize, ushort packingSize)
		{
			int charSet = default(int);
			Reflector.CodeModel.IExpression[] expressions = default(Reflector.CodeModel.IExpression[]);
			int expressions_i = default(int);
			short layout = default(short);

			// GET FLAGS
			charSet = (int) ((flags & 196608) >> 16);
			// 196608 is 0x30000, so charSet takes bits 16-17 and ranges over 0 to 3. The array has
			// one slot for the kind plus one per non-zero optional value. Example: flags 0x20008,
			// size 16 and packing 0 give charSet 2, layout 8 and three expressions.
			expressions = new Reflector.CodeModel.IExpression[	1
																	+ (charSet == 0 ? 0 : 1)
																	+ (classSize == 0 ? 0 : 1)
																	+ (packingSize == 0 ? 0 : 1)
																];

			// FILL ARRAY
			expressions_i = 0;
			// Bits 0x18 hold the layout kind. CreateLayoutKindValue accepts 0, 8 and 16, and a
			// value of 24 throws.
			layout = (short) (flags & 24);
			expressions[expressions_i++] = this.CreateLayoutKindValue(layout);
			if (charSet != 0)
				expressions[expressions_i++] = this.CreateNamedArgument(
					this.CreateFieldReference(m_structLayoutConstructor.DeclaringType, Resources2.StringTable.GetString(34997), this.GetWellKnownType(WellKnownType.Int64Type)),
					this.CreateTypeCharSetValue(charSet));
			if (classSize != 0)
				expressions[expressions_i++] = this.CreateNamedArgument(
					this.CreateFieldReference(m_structLayoutConstructor.DeclaringType, Resources2.StringTable.GetString(28112), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Int32)),
					this.CreateLiteral(classSize));
			if (packingSize != 0)
				expressions[expressions_i++] = this.CreateNamedArgument(
					this.CreateFieldReference(m_structLayoutConstructor.DeclaringType, Resources2.StringTable.GetString(57361), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Int32)),
					this.CreateLiteral(packingSize));

			// SET UP EXPRESSIONS
			return new CustomAttribute(m_structLayoutConstructor, expressions);
		}
		/// <summary>
		/// Maps each of the three accepted layout values to an enum member name and throws
		/// NotSupportedException for any other value.
		/// </summary>
		private Reflector.CodeModel.IExpression CreateLayoutKindValue(short layout)
		{
			string member = null;
			Reflector.CodeModel.ITypeReference memberType = default(Reflector.CodeModel.ITypeReference);

			switch (layout)
			{
				case 0:
				member = Resources2.StringTable.GetString(23870);
				break;

				case 8:
				member = Resources2.StringTable.GetString(31828);
				break;

				case 16:
				member = Resources2.StringTable.GetString(27943);
				break;

				default:
				throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(59130), new object[] { layout }));
			}

			// RETURN
			memberType = this.GetWellKnownType(WellKnownType.Int32Type);
			return this.CreateEnumValue(memberType, member);
		}
		/// <summary>
		/// Char set 3 has no case and throws. Char set 0 never arrives from CreateLayoutAttribute,
		/// which skips zero.
		/// </summary>
		private Reflector.CodeModel.IExpression CreateTypeCharSetValue(int charSet)
		{
			string member = null;
			Reflector.CodeModel.ITypeReference memberType = default(Reflector.CodeModel.ITypeReference);

			switch (charSet)
			{
				case 0:
				member = Resources2.StringTable.GetString(36006);
				break;

				case 1:
				member = Resources2.StringTable.GetString(36015);
				break;

				case 2:
				member = Resources2.StringTable.GetString(23870);
				break;

				default:
				throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(59199), new object[] { charSet }));
			}

			// RETURN
			memberType = this.GetWellKnownType(WellKnownType.Int64Type);
			return this.CreateEnumValue(memberType, member);
		}
		/// <summary>
		/// Rebuilds a P/Invoke attribute from an implementation map row. The module name, found
		/// through the scope token's row in m_moduleReferences, is the one positional argument, and
		/// named arguments are added only where the row differs from the values tested. Example:
		/// flags 0x0146 skip the calling convention (1), add char set 6 and the 0x40 option, and
		/// leave out the 0x1 option.
		/// </summary>
		private CustomAttribute CreateDllImportAttribute(Reflector.CodeModel.IMemberDeclaration member, ushort flags, int nameOffset, int scopeToken, bool preserveSig)
		{
			System.Collections.ArrayList expressions = default(System.Collections.ArrayList);
			Reflector.CodeModel.IModuleReference reference = default(Reflector.CodeModel.IModuleReference);
			string name = default(string);
			int callingConvention = default(int), charSet = default(int);
			Reflector.CodeModel.IExpression[] expressionArray = default(Reflector.CodeModel.IExpression[]);

			// INIT VARIABLES
			expressions = new System.Collections.ArrayList(1);
			// The scope token's 1-based row selects the module reference, so row 1 is index 0.
			reference = m_moduleReferences[(scopeToken & 16777215) - 1];
			expressions.Add(this.CreateLiteral(reference.Name));
			name = this.GetHeapString(nameOffset);
			// The entry point name is written only when it differs from the member's own name.
			if (member.Name != name)
				expressions.Add(this.CreateNamedArgument(
					this.CreateFieldReference(m_dllImportConstructor.DeclaringType, Resources2.StringTable.GetString(34946), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
					this.CreateLiteral(name)));
			// Bits 0x700 hold the calling convention, and the value 1 is omitted.
			callingConvention = (flags & 0x700) >> 8;
			if (callingConvention != 1)
				expressions.Add(this.CreateNamedArgument(
					this.CreateFieldReference(m_dllImportConstructor.DeclaringType, Resources2.StringTable.GetString(35040), this.GetWellKnownType(WellKnownType.VoidType)),
					this.CreateCallingConventionValue(callingConvention)));
			charSet = (flags & 6);
			if (charSet != 0)
				expressions.Add(this.CreateNamedArgument(
					this.CreateFieldReference(m_dllImportConstructor.DeclaringType, Resources2.StringTable.GetString(34997), this.GetWellKnownType(WellKnownType.Int64Type)),
					this.CreatePInvokeCharSetValue(charSet)));
			if ((flags & 0x0040) != 0)
				expressions.Add(this.CreateNamedArgument(
					this.CreateFieldReference(m_dllImportConstructor.DeclaringType, Resources2.StringTable.GetString(35010), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Boolean)),
					this.CreateLiteral(true)));
			if ((flags & 0x0001) != 0)
				expressions.Add(this.CreateNamedArgument(
					this.CreateFieldReference(m_dllImportConstructor.DeclaringType, Resources2.StringTable.GetString(34963), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Boolean)),
					this.CreateLiteral(true)));
			if (!preserveSig)
				expressions.Add(this.CreateNamedArgument(
					this.CreateFieldReference(m_dllImportConstructor.DeclaringType, Resources2.StringTable.GetString(31989), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Boolean)),
					this.CreateLiteral(false)));

			// RETURN VALUES
			expressionArray = new Reflector.CodeModel.IExpression[expressions.Count];
			expressions.CopyTo(expressionArray, 0);
			return new CustomAttribute(m_dllImportConstructor, expressionArray);
		}
		/// <summary>
		/// Maps calling conventions 1 to 5 to enum members. Any other value becomes a plain literal
		/// rather than throwing.
		/// </summary>
		private Reflector.CodeModel.IExpression CreateCallingConventionValue(int callingConvention)
		{
			string member = null;
			Reflector.CodeModel.ITypeReference memberType = default(Reflector.CodeModel.ITypeReference);
			Reflector.CodeModel.ILiteralExpression expressionLiteral = default(Reflector.CodeModel.ILiteralExpression);

			switch (callingConvention)
			{
				case 1:
					member = Resources2.StringTable.GetString(35065);
					break;
				case 2:
					member = Resources2.StringTable.GetString(35074);
					break;
				case 3:
					member = Resources2.StringTable.GetString(35083);
					break;
				case 4:
					member = Resources2.StringTable.GetString(35096);
					break;
				case 5:
					member = Resources2.StringTable.GetString(35109);
					break;
			}
			if (member != null)
			{
				memberType = this.GetWellKnownType(WellKnownType.VoidType);
				return this.CreateEnumValue(memberType, member);
			}

			// UNKNOWN VALUE AS LITERAL
			expressionLiteral = new Reflector.CodeModel.Memory.LiteralExpression();
			expressionLiteral.Value = callingConvention;
			return expressionLiteral;
		}
		/// <summary>
		/// Accepts the masked values 0, 2, 4 and 6 and throws for anything else.
		/// CreateDllImportAttribute passes only non-zero values.
		/// </summary>
		private Reflector.CodeModel.IExpression CreatePInvokeCharSetValue(int flags)
		{
			string member = null;
			Reflector.CodeModel.ITypeReference memberType = default(Reflector.CodeModel.ITypeReference);

			switch (flags)
			{
				case 0:
					member = Resources2.StringTable.GetString(21817);
					break;
				case 2:
					member = Resources2.StringTable.GetString(36006);
					break;
				case 4:
					member = Resources2.StringTable.GetString(36015);
					break;
				case 6:
					member = Resources2.StringTable.GetString(23870);
					break;
				default:
					throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(59264), new object[] { flags }));
			}

			// RETURN
			memberType = this.GetWellKnownType(WellKnownType.Int64Type);
			return this.CreateEnumValue(memberType, member);
		}
		/// <summary>
		/// Decodes a marshalling descriptor blob. Its first byte is the native type, which becomes
		/// the positional argument, and some native types are followed by extra fields that become
		/// named arguments. The whole blob must be consumed, so a native type without a case here
		/// that has trailing bytes throws InvalidOperationException.
		/// </summary>
		private CustomAttribute CreateMarshalAsAttribute(int value)
		{
			ByteReader reader = default(ByteReader);
			short nativeType = default(short);
			System.Collections.ArrayList expressions = default(System.Collections.ArrayList);
			short elementType = default(short);
			int parameterIndex = default(int), constantSize = default(int), arraySubType = default(int);
			Reflector.CodeModel.IExpression[] expressionArray = default(Reflector.CodeModel.IExpression[]);

			// INIT VARIABLES
			reader = new ByteReader(this.ReadBlob(value));
			nativeType = reader.ReadByte();
			expressions = new System.Collections.ArrayList(1);
			expressions.Add(this.CreateUnmanagedTypeValue(nativeType));
			switch (nativeType)
			{
				// Native type 42 reads an element type byte, where 0x50 is omitted, and custom
				// marshaler strings when that byte is 0x2c. Then come an optional parameter index
				// and size constant, plus one more optional value that is read and dropped.
				case 42:
				elementType = reader.ReadByte();
				if (elementType != 0x50)
					expressions.Add(this.CreateNamedArgument(
						this.CreateFieldReference(m_marshalAsConstructor.DeclaringType, Resources2.StringTable.GetString(35381), this.GetWellKnownType(WellKnownType.Int16Type)),
						this.CreateLiteral(elementType)));
				if (elementType == 0x2c)
					expressions.AddRange(this.ReadCustomMarshalerArguments(reader));
				if (reader.Position < reader.Length)
				{
					parameterIndex = reader.ReadCompressedInt();
					expressions.Add(this.CreateNamedArgument(
						this.CreateFieldReference(m_marshalAsConstructor.DeclaringType, Resources2.StringTable.GetString(35347), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Int16)),
						this.CreateLiteral(parameterIndex)));
					if (reader.Position < reader.Length)
					{
						constantSize = reader.ReadCompressedInt();
						expressions.Add(this.CreateNamedArgument(
							this.CreateFieldReference(m_marshalAsConstructor.DeclaringType, Resources2.StringTable.GetString(35368), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Int32)),
							this.CreateLiteral(constantSize)));

						if (reader.Position < reader.Length)
						{
							reader.ReadCompressedInt();
						}
					}
				}
				break;

				// The custom marshaler descriptor supplies all three of its named arguments
				// through ReadCustomMarshalerArguments.
				case 44:
				expressions.AddRange(this.ReadCustomMarshalerArguments(reader));
				break;

				// A compressed size constant follows the native type.
				case 23:
				expressions.Add(this.CreateNamedArgument(
					this.CreateFieldReference(m_marshalAsConstructor.DeclaringType, Resources2.StringTable.GetString(35368), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Int32)),
					this.CreateLiteral(reader.ReadCompressedInt())));
				break;

				// A size constant, then optionally a sub type, with 0x50 omitted as for native
				// type 42.
				case 30:
				expressions.Add(this.CreateNamedArgument(
					this.CreateFieldReference(m_marshalAsConstructor.DeclaringType, Resources2.StringTable.GetString(35368), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Int32)),
					this.CreateLiteral(reader.ReadCompressedInt())));

				if (reader.Position < reader.Length)
				{
					arraySubType = reader.ReadCompressedInt();
					if (arraySubType != 0x50)
						expressions.Add(this.CreateNamedArgument(
							this.CreateFieldReference(m_marshalAsConstructor.DeclaringType, Resources2.StringTable.GetString(35381), this.GetWellKnownType(WellKnownType.Int16Type)),
							this.CreateLiteral(arraySubType)));
				}
				break;

				// One byte becomes a named argument. Any remaining bytes are skipped so the final
				// length check passes.
				case 29:
				if (reader.Position < reader.Length)
				{
					expressions.Add(this.CreateNamedArgument(
						this.CreateFieldReference(m_marshalAsConstructor.DeclaringType, Resources2.StringTable.GetString(35424), this.GetWellKnownType(WellKnownType.CharType)),
						this.CreateLiteral(reader.ReadByte())));
					reader.Skip(reader.Length - reader.Position);
				}
				break;

				// An optional compressed value becomes a named Int32 argument.
				case 25:
				case 28:
				if (reader.Position < reader.Length)
				{
					expressions.Add(this.CreateNamedArgument(
						this.CreateFieldReference(m_marshalAsConstructor.DeclaringType, Resources2.StringTable.GetString(59345), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Int32)),
						this.CreateLiteral(reader.ReadCompressedInt())));
				}
				break;

				// These native types add no named arguments, so their blob must be only the first
				// byte.
				case 24:
				break;

				case 26:
				break;

				case 27:
				break;

				case 43:
				break;
			}
			// Every path must leave the reader at the blob end, and leftover bytes throw.
			if (reader.Position != reader.Length)
				throw new System.InvalidOperationException();

			// RETURN VALUES
			expressionArray = new Reflector.CodeModel.IExpression[expressions.Count];
			expressions.CopyTo(expressionArray, 0);
			return new CustomAttribute(m_marshalAsConstructor, expressionArray);
		}
		/// <summary>
		/// Reads four length-prefixed parts in order. The first string is read and dropped; then a
		/// string, a serialized type and another string each become a named argument. The result
		/// always holds three expressions.
		/// </summary>
		private System.Collections.ICollection ReadCustomMarshalerArguments(ByteReader reader)
		{
			Reflector.CodeModel.IExpression[] expressions = default(Reflector.CodeModel.IExpression[]);
			int expressions_i = default(int);
			Reflector.CodeModel.ILiteralExpression cookie = default(Reflector.CodeModel.ILiteralExpression);
			Reflector.CodeModel.Memory.TypeOfExpression type = default(Reflector.CodeModel.Memory.TypeOfExpression);
			Reflector.CodeModel.ILiteralExpression marshalCookie = default(Reflector.CodeModel.ILiteralExpression);

			expressions = new Reflector.CodeModel.IExpression[3];
			expressions_i = 0;
			reader.ReadString(reader.ReadCompressedInt());
			cookie = new Reflector.CodeModel.Memory.LiteralExpression();
			cookie.Value = reader.ReadString(reader.ReadCompressedInt());
			expressions[expressions_i++] = this.CreateNamedArgument(
				this.CreateFieldReference(m_marshalAsConstructor.DeclaringType, Resources2.StringTable.GetString(35470), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
				cookie);
			type = new Reflector.CodeModel.Memory.TypeOfExpression();
			type.Type = this.ReadSerializedType(reader);
			expressions[expressions_i++] = this.CreateNamedArgument(
				this.CreateFieldReference(m_marshalAsConstructor.DeclaringType, Resources2.StringTable.GetString(35449), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Type)),
				type);
			marshalCookie = new Reflector.CodeModel.Memory.LiteralExpression();
			marshalCookie.Value = reader.ReadString(reader.ReadCompressedInt());
			expressions[expressions_i++] = this.CreateNamedArgument(
				this.CreateFieldReference(m_marshalAsConstructor.DeclaringType, Resources2.StringTable.GetString(59370), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
				marshalCookie);
			return expressions;
		}
		/// <summary>
		/// The UnmanagedType member that a native type code stands for, or null for a code
		/// without a name.
		/// </summary>
		internal static string GetUnmanagedTypeName(short nativeType)
		{
			string member = null;
			switch (nativeType)
			{
				case 35: member = Resources2.StringTable.GetString(33418); break;
				case 40: member = Resources2.StringTable.GetString(33474); break;
				case 2: member = Resources2.StringTable.GetString(33180); break;
				case 19: member = Resources2.StringTable.GetString(33252); break;
				case 30: member = Resources2.StringTable.GetString(33362); break;
				case 23: member = Resources2.StringTable.GetString(33288); break;
				case 15: member = Resources2.StringTable.GetString(33239); break;
				case 44: member = Resources2.StringTable.GetString(33509); break;
				case 45: member = Resources2.StringTable.GetString(1736); break;
				case 38: member = Resources2.StringTable.GetString(33457); break;
				case 3: member = Resources2.StringTable.GetString(33189); break;
				case 5: member = Resources2.StringTable.GetString(33199); break;
				case 7: member = Resources2.StringTable.GetString(33209); break;
				case 9: member = Resources2.StringTable.GetString(33219); break;
				case 26: member = Resources2.StringTable.GetString(33314); break;
				case 28: member = Resources2.StringTable.GetString(33336); break;
				case 25: member = Resources2.StringTable.GetString(33301); break;
				case 42: member = Resources2.StringTable.GetString(33483); break;
				case 20: member = Resources2.StringTable.GetString(33261); break;
				case 43: member = Resources2.StringTable.GetString(33496); break;
				case 22: member = Resources2.StringTable.GetString(33279); break;
				case 21: member = Resources2.StringTable.GetString(33270); break;
				case 11: member = Resources2.StringTable.GetString(33229); break;
				case 12: member = Resources2.StringTable.GetString(33234); break;
				case 29: member = Resources2.StringTable.GetString(33349); break;
				case 27: member = Resources2.StringTable.GetString(33327); break;
				case 31: member = Resources2.StringTable.GetString(33379); break;
				case 32: member = Resources2.StringTable.GetString(33388); break;
				case 36: member = Resources2.StringTable.GetString(33431); break;
				case 4: member = Resources2.StringTable.GetString(33194); break;
				case 6: member = Resources2.StringTable.GetString(33204); break;
				case 8: member = Resources2.StringTable.GetString(33214); break;
				case 10: member = Resources2.StringTable.GetString(33224); break;
				case 37: member = Resources2.StringTable.GetString(33440); break;
				case 34: member = Resources2.StringTable.GetString(33401); break;
			}
			return member;
		}
		/// <summary>
		/// Known native types become enum values typed by the Int16Type well-known entry. Unknown
		/// codes stay literal so the attribute can still be shown.
		/// </summary>
		private Reflector.CodeModel.IExpression CreateUnmanagedTypeValue(short nativeType)
		{
			string member = null;
			Reflector.CodeModel.ITypeReference memberType = default(Reflector.CodeModel.ITypeReference);
			Reflector.CodeModel.ILiteralExpression expressionLiteral = default(Reflector.CodeModel.ILiteralExpression);

			member = GetUnmanagedTypeName(nativeType);
			if (member != null)
			{
				memberType = this.GetWellKnownType(WellKnownType.Int16Type);
				return this.CreateEnumValue(memberType, member);
			}

			// UNKNOWN VALUE AS LITERAL
			expressionLiteral = new Reflector.CodeModel.Memory.LiteralExpression();
			expressionLiteral.Value = nativeType;
			return expressionLiteral;
		}
		/// <summary>
		/// Turns a permission set blob into attributes, returning none for an empty blob. A blob
		/// starting with 0x2E is the binary form with one attribute per entry. Any other blob is
		/// decoded as XML and mapped to a permission set attribute, to one attribute per known
		/// permission, or to a generic attribute carrying the XML. An XML root with an unexpected
		/// name throws NotSupportedException.
		/// </summary>
		private CustomAttribute[] CreateSecurityAttributes(ushort action, int permissionSetOffset)
		{
			byte[] blob = default(byte[]);
			ByteReader reader = default(ByteReader);
			int count = default(int), i = default(int);
			CustomAttribute[] attributes = default(CustomAttribute[]);
			Reflector.CodeModel.ITypeReference attributeType = default(Reflector.CodeModel.ITypeReference);
			byte[] data = default(byte[]);
			Reflector.CodeModel.IMethodReference constructor = default(Reflector.CodeModel.IMethodReference);
			Reflector.CodeModel.IExpression actionExpression = default(Reflector.CodeModel.IExpression);
			string xml = default(string);
			MarkupElement permissionSet = default(MarkupElement);
			MarkupAttribute classAttribute = default(MarkupAttribute), unrestrictedAttribute = default(MarkupAttribute);
			bool unrestricted = default(bool);
			Reflector.CodeModel.IExpression[] arguments = default(Reflector.CodeModel.IExpression[]);
			CustomAttribute[] permissions = default(CustomAttribute[]);
			Reflector.CodeModel.IExpression xmlExpression = default(Reflector.CodeModel.IExpression);

			blob = this.ReadBlob(permissionSetOffset);
			if (blob.Length != 0)
			{
				// READ BINARY FORMAT
				if (blob[0] == 0x2E)
				{
					reader = new ByteReader(blob);
					reader.ReadByte();
					// Binary form: after the marker byte come a compressed count and, per entry, a
					// serialized type and a length-prefixed data block that is kept raw on the
					// attribute.
					count = reader.ReadCompressedInt();

					attributes = new CustomAttribute[count];
					for (i=0; i<count; i++)
					{
						attributeType = (Reflector.CodeModel.ITypeReference) this.ReadSerializedType(reader);
						data = reader.ReadBytes(reader.ReadCompressedInt());
						constructor = null;
						// The type's own constructor reference is used only when the data is
						// non-empty, is not the single byte 0, and is not at least two bytes with
						// a first byte up to 16 and a second byte of 83 or 84. All other entries
						// get a fallback constructor that takes one TypeType well-known argument.
						if (data != null && data.Length != 0)
						{
							if (data.Length != 1 || data[0] != 0)
							{
								if (data.Length < 2 ||
									data[0] > (byte) 16 ||
									(data[1] != 83 && data[1] != 84))
									constructor = this.CreateConstructorReference(attributeType);
							}
						}
						if (constructor == null)
							constructor = this.CreateMethodReference(
								attributeType,
								this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void),
								new Reflector.CodeModel.IType[] { this.GetWellKnownType(WellKnownType.TypeType) });

						// ADD VALUE
						actionExpression = this.CreateSecurityActionValue(action);
						attributes[i] = new CustomAttribute(this, constructor, new Reflector.CodeModel.IExpression[] { actionExpression }, data);
					}
					return attributes;
				}

				// READ XML FORMAT
				xml = this.DecodeString(blob);
				// An empty decoded string falls through to the empty result at the end.
				if (xml.Length != 0)
				{
					permissionSet = MarkupParser.Load(xml);
					if (permissionSet.Name == Resources2.StringTable.GetString(59391))
					{
						actionExpression = this.CreateSecurityActionValue(action);
						classAttribute = permissionSet.Attributes[Resources2.StringTable.GetString(28489)];
						// Only a class value starting with the compared prefix allows the two
						// specific forms below. Otherwise the generic XML attribute is built.
						if (classAttribute.Value.StartsWith(Resources2.StringTable.GetString(59412)))
						{
							// With no children and no text, the result is a single permission set
							// attribute with the action, plus Unrestricted true when that XML
							// attribute holds the compared value.
							if (permissionSet.GetChildren().Count == 0 &&
								permissionSet.Value == null)
							{
								unrestrictedAttribute = permissionSet.Attributes[Resources2.StringTable.GetString(59453)];
								unrestricted = unrestrictedAttribute != null && unrestrictedAttribute.Value == Resources2.StringTable.GetString(12733);
								arguments = new Reflector.CodeModel.IExpression[1 + (unrestricted ? 1 : 0)];
								arguments[0] = actionExpression;
								if (unrestricted)
								{
									arguments[1] = this.CreateNamedArgument(
										this.CreatePropertyReference(m_permissionSetConstructor.DeclaringType, Resources2.StringTable.GetString(59453), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Boolean)),
										this.CreateLiteral(true));
								}
								return new CustomAttribute[] { new CustomAttribute(m_permissionSetConstructor, arguments) };
							}

							// READ SPECIFIC PERMISSIONS
							if (permissionSet.GetChildren().Count != 0 &&
								permissionSet.Value == null &&
								permissionSet.Attributes.Count == 2)
							{
								// This path needs children, no text and exactly two root
								// attributes. Each child is mapped by CreatePermissionAttribute,
								// and if any child gives null the whole mapping is dropped for the
								// generic form.
								permissions = new CustomAttribute[permissionSet.GetChildren().Count];
								for (i=0; i<permissionSet.GetChildren().Count; i++)
								{
									permissions[i] = this.CreatePermissionAttribute(actionExpression, permissionSet.GetChildren()[i]);
									if (permissions[i] == null)
									{
										permissions = null;
										break;
									}
								}

								if (permissions != null)
									return permissions;
							}
						}

						// CREATE GENERIC
						xmlExpression = this.CreateNamedArgument(
							this.CreatePropertyReference(m_permissionSetConstructor.DeclaringType, Resources2.StringTable.GetString(59470), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
							this.CreateLiteral(xml));
						// Generic fallback: the action plus the raw XML as a named string
						// argument, so the permission content is still carried.
						return new CustomAttribute[] { new CustomAttribute(m_permissionSetConstructor, new Reflector.CodeModel.IExpression[] { actionExpression, xmlExpression }) };
					}
					throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(59475), new object[] { permissionSet.Name }));
				}
			}

			// RETURN NO SECURITY
			return new CustomAttribute[0];
		}
		/// <summary>
		/// Action codes 2 to 10 and 13, 16, 17 and 18 become enum members, with 13 sharing the
		/// member used for 2. Any other code becomes a literal.
		/// </summary>
		private Reflector.CodeModel.IExpression CreateSecurityActionValue(ushort action)
		{
			string member = null;
			Reflector.CodeModel.ITypeReference memberType = default(Reflector.CodeModel.ITypeReference);

			switch (action)
			{
				case 2: member = Resources2.StringTable.GetString(59520); break;
				case 3: member = Resources2.StringTable.GetString(59529); break;
				case 4: member = Resources2.StringTable.GetString(59538); break;
				case 5: member = Resources2.StringTable.GetString(59547); break;
				case 6: member = Resources2.StringTable.GetString(59564); break;
				case 7: member = Resources2.StringTable.GetString(59581); break;
				case 8: member = Resources2.StringTable.GetString(59606); break;
				case 9: member = Resources2.StringTable.GetString(59627); break;
				case 10: member = Resources2.StringTable.GetString(59648); break;
				case 13: member = Resources2.StringTable.GetString(59520); break;
				case 16: member = Resources2.StringTable.GetString(59669); break;
				case 17: member = Resources2.StringTable.GetString(59694); break;
				case 18: member = Resources2.StringTable.GetString(59727); break;
			}
			if (member != null)
			{
				memberType = this.GetWellKnownType(WellKnownType.TypeType);
				return this.CreateEnumValue(memberType, member);
			}

			// RETURN LITERAL
			return this.CreateLiteral(action);
		}
		/// <summary>
		/// Maps one XML permission element to a typed attribute. It returns null when the element
		/// name, class or shape is not one it handles, which makes CreateSecurityAttributes fall
		/// back to the generic XML attribute. The class value is cut at its first comma and
		/// trimmed, so only the type name is compared.
		/// </summary>
		private CustomAttribute CreatePermissionAttribute(Reflector.CodeModel.IExpression action, MarkupElement permission)
		{
			MarkupAttribute classAttribute = default(MarkupAttribute);
			string[] classTokens = default(string[]);
			string className = default(string);
			Reflector.CodeModel.IMethodReference constructor = default(Reflector.CodeModel.IMethodReference);
			System.Collections.ArrayList expressions = default(System.Collections.ArrayList);
			MarkupAttribute attribute = default(MarkupAttribute);
			MarkupElement role = default(MarkupElement);
			Reflector.CodeModel.IExpression expression = default(Reflector.CodeModel.IExpression);
			Reflector.CodeModel.IExpression[] expressionArray = default(Reflector.CodeModel.IExpression[]);

			if (permission.Name == Resources2.StringTable.GetString(59744) || permission.Name == Resources2.StringTable.GetString(59761))
			{
				classAttribute = permission.Attributes[Resources2.StringTable.GetString(28489)];
				if (classAttribute != null)
				{
					// SAVE NAME
					classTokens = classAttribute.Value.Split(',');
					className = classTokens[0].Trim();

					// KNOWN PERMISSION IDENTIFIERS
					constructor = null;
					expressions = new System.Collections.ArrayList(0);
					// For the first element name, each known class picks a constructor and copies
					// selected XML attributes into named arguments. For one class the constructor
					// is chosen only when Unrestricted has the compared value, so otherwise the
					// result stays null.
					if (permission.Name == Resources2.StringTable.GetString(59744))
					{
						if (className == Resources2.StringTable.GetString(59778))
						{
							constructor = this.CreatePermissionConstructor(Resources2.StringTable.GetString(56897), Resources2.StringTable.GetString(56967));
							expressions.AddRange(this.CreateFlagArguments(constructor, permission, Resources2.StringTable.GetString(60253)));
						}
						else if (className == Resources2.StringTable.GetString(59843))
						{
							constructor = this.CreatePermissionConstructor(Resources2.StringTable.GetString(56897), Resources2.StringTable.GetString(57045));
							expressions.AddRange(this.CreateFlagArguments(constructor, permission, Resources2.StringTable.GetString(20834)));
						}
						else if (className == Resources2.StringTable.GetString(59916))
						{
							constructor = this.CreatePermissionConstructor(Resources2.StringTable.GetString(56897), Resources2.StringTable.GetString(57004));
							expressions.AddRange(this.CreateFlagArguments(constructor, permission, Resources2.StringTable.GetString(60253)));
						}
						else if (className == Resources2.StringTable.GetString(59981))
						{
							attribute = permission.Attributes[Resources2.StringTable.GetString(59453)];
							if (attribute != null && attribute.Value == Resources2.StringTable.GetString(12733))
								constructor = this.CreatePermissionConstructor(Resources2.StringTable.GetString(56897), Resources2.StringTable.GetString(57078));
						}
						else if (className == Resources2.StringTable.GetString(60042))
						{
							constructor = this.CreatePermissionConstructor(Resources2.StringTable.GetString(56897), Resources2.StringTable.GetString(57115));
							attribute = permission.Attributes[Resources2.StringTable.GetString(1346)];
							if (attribute != null)
								expressions.Add(this.CreateNamedArgument(
									this.CreatePropertyReference(constructor.DeclaringType, Resources2.StringTable.GetString(1346), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
									this.CreateLiteral(attribute.Value)));
							attribute = permission.Attributes[Resources2.StringTable.GetString(60262)];
							if (attribute != null)
								expressions.Add(this.CreateNamedArgument(
									this.CreatePropertyReference(constructor.DeclaringType, Resources2.StringTable.GetString(7723), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
									this.CreateLiteral(attribute.Value)));
							attribute = permission.Attributes[Resources2.StringTable.GetString(60283)];
							if (attribute != null)
								expressions.Add(this.CreateNamedArgument(
									this.CreatePropertyReference(constructor.DeclaringType, Resources2.StringTable.GetString(60304), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
									this.CreateLiteral(attribute.Value)));
						}
						else if (className == Resources2.StringTable.GetString(60119))
						{
							constructor = this.CreatePermissionConstructor(Resources2.StringTable.GetString(56897), Resources2.StringTable.GetString(57168));
							attribute = permission.Attributes[Resources2.StringTable.GetString(60317)];
							if (attribute != null)
								expressions.Add(this.CreateNamedArgument(
									this.CreatePropertyReference(constructor.DeclaringType, Resources2.StringTable.GetString(60317), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
									this.CreateLiteral(attribute.Value)));
							attribute = permission.Attributes[Resources2.StringTable.GetString(60326)];
							if (attribute != null)
								expressions.Add(this.CreateNamedArgument(
									this.CreatePropertyReference(constructor.DeclaringType, Resources2.StringTable.GetString(60326), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
									this.CreateLiteral(attribute.Value)));
						}
						else if (className == Resources2.StringTable.GetString(60188))
						{
							constructor = this.CreatePermissionConstructor(Resources2.StringTable.GetString(56897), Resources2.StringTable.GetString(57209));
							attribute = permission.Attributes[Resources2.StringTable.GetString(60317)];
							if (attribute != null)
								expressions.Add(this.CreateNamedArgument(
									this.CreatePropertyReference(constructor.DeclaringType, Resources2.StringTable.GetString(60317), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
									this.CreateLiteral(attribute.Value)));
							attribute = permission.Attributes[Resources2.StringTable.GetString(60326)];
							if (attribute != null)
								expressions.Add(this.CreateNamedArgument(
									this.CreatePropertyReference(constructor.DeclaringType, Resources2.StringTable.GetString(60326), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
									this.CreateLiteral(attribute.Value)));
							attribute = permission.Attributes[Resources2.StringTable.GetString(30190)];
							if (attribute != null)
								expressions.Add(this.CreateNamedArgument(
									this.CreatePropertyReference(constructor.DeclaringType, Resources2.StringTable.GetString(30190), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
									this.CreateLiteral(attribute.Value)));
						}
					}

					if (permission.Name == Resources2.StringTable.GetString(59761))
					{
						// For the second element name, only one class with exactly one child of
						// the compared name is handled. The child's attributes supply the named
						// arguments, and a boolean argument is added when its attribute is absent
						// or equals the compared string.
						if (className == Resources2.StringTable.GetString(60335) &&
							permission.GetChildren().Count == 1 &&
							permission.GetChildren()[0].Name == Resources2.StringTable.GetString(60400))
						{
							// PREPARE VALUES
							constructor = this.CreatePermissionConstructor(Resources2.StringTable.GetString(56897), Resources2.StringTable.GetString(57246));
							role = permission.GetChildren()[0];
							attribute = role.Attributes[Resources2.StringTable.GetString(60413)];
							if (attribute == null	||	attribute.Value == Resources2.StringTable.GetString(11426))
								expressions.Add(this.CreateNamedArgument(
									this.CreatePropertyReference(constructor.DeclaringType, Resources2.StringTable.GetString(60413), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Boolean)),
									this.CreateLiteral(true)));
							attribute = role.Attributes[Resources2.StringTable.GetString(1346)];
							if (attribute != null)
								expressions.Add(this.CreateNamedArgument(
									this.CreatePropertyReference(constructor.DeclaringType, Resources2.StringTable.GetString(1346), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
									this.CreateLiteral(attribute.Value)));
							attribute = role.Attributes[Resources2.StringTable.GetString(60434)];
							if (attribute != null)
								expressions.Add(this.CreateNamedArgument(
									this.CreatePropertyReference(constructor.DeclaringType, Resources2.StringTable.GetString(60434), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.String)),
									this.CreateLiteral(attribute.Value)));
						}
					}

					// A known permission marked unrestricted yields only the action and
					// Unrestricted, dropping any other collected arguments. Otherwise the action
					// comes first, followed by the collected arguments in the order they were
					// added.
					if (constructor != null) // WE HAVE A KNOWN PERMISSION TYPE
					{
						attribute = permission.Attributes[Resources2.StringTable.GetString(59453)];
						if (attribute != null && attribute.Value == Resources2.StringTable.GetString(12733))
						{
							expression = this.CreateNamedArgument(
								this.CreatePropertyReference(constructor.DeclaringType, Resources2.StringTable.GetString(59453), this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Boolean)),
								this.CreateLiteral(true));

							// BUILD UNRESTRICTED RETURN
							return new CustomAttribute(
								constructor,
								new Reflector.CodeModel.IExpression[] { action, expression });
						}

						// BUILD DETAILED RETURN
						expressionArray = new Reflector.CodeModel.IExpression[expressions.Count + 1];
						expressionArray[0] = action;
						expressions.CopyTo(expressionArray, 1);

						return new CustomAttribute(
							constructor,
							expressionArray);
					}
				} // HAS CLASS ARGUMENT
			} // IS PERMISSION
			return null;
		}
		/// <summary>
		/// Splits a comma-separated attribute value into boolean named arguments set to true, one
		/// per token. Example: the value "Read, Write" gives properties Read and Write, each true.
		/// A missing attribute gives an empty array.
		/// </summary>
		private System.Collections.ICollection CreateFlagArguments(Reflector.CodeModel.IMethodReference member, MarkupElement element, string attribute)
		{
			MarkupAttribute attrib = default(MarkupAttribute);
			string[] tokens = default(string[]);
			Reflector.CodeModel.IExpression[] expressions = default(Reflector.CodeModel.IExpression[]);
			int i = default(int);
			string tokenValue = default(string);
			Reflector.CodeModel.IPropertyReference memberProperty = default(Reflector.CodeModel.IPropertyReference);

			attrib = element.Attributes[attribute];
			if (attrib != null)
			{
				tokens = attrib.Value.Split(',');
				expressions = new Reflector.CodeModel.IExpression[tokens.Length];
				for (i=0; i<tokens.Length; i++)
				{
					tokenValue = tokens[i].Trim();

					// DEFINE PROPERTY
					memberProperty = this.CreatePropertyReference(member.DeclaringType, tokenValue, this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Boolean));

					// SET A BOOLEAN TRUE
					expressions[i] =	this.CreateNamedArgument(
										memberProperty,
										this.CreateLiteral(true)
										);
				}

				// RETURN TOKENS
				return expressions;
			}

			// RETURN EMPTY LIST
			return new Reflector.CodeModel.IExpression[0];
		}
		/// <summary>
		/// Permission attribute constructors are modelled as void methods on the named type in the
		/// core assembly, taking one TypeType well-known argument.
		/// </summary>
		private Reflector.CodeModel.IMethodReference CreatePermissionConstructor(string typeNamespace, string typeName)
		{
			Reflector.CodeModel.IAssemblyReference core = default(Reflector.CodeModel.IAssemblyReference);
			MetadataTypeReference permissionType = default(MetadataTypeReference);

			// GET ATTRIBUTE CONSTRUCTOR
			core = this.GetStandardAssembly(AssemblyKind.CoreAssembly);
			permissionType = new MetadataTypeReference(core, typeNamespace, typeName);
			return this.CreateMethodReference(
				permissionType,
				this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Void),
				new Reflector.CodeModel.IType[] { this.GetWellKnownType(WellKnownType.TypeType) });
		}
			// INTERNAL
		internal Reflector.CodeModel.IType ResolveGenericType(int token, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			// Resolves a TypeDef, TypeRef or TypeSpec token; 0 gives null and other tables throw.
			// It reads m_typeDefinitions and m_typeReferences, so LoadMetadata must have run. A
			// TypeDef row past the table end gives null instead of throwing. Example: 0x02000005
			// returns m_typeDefinitions[4].
			int index = default(int), tableIndex = default(int);
			if (token != 0)
			{
				tableIndex = (token >> 24);
				switch (tableIndex)
				{
					case 2:
						index = (token & 16777215) - 1;
						if (index >= m_typeDefinitions.Length)
							return null;
						return m_typeDefinitions[index];

					case 1:
						return m_typeReferences[(token & 16777215) - 1];

					case 0x1b:
						return this.ResolveTypeSpec(token, provider, providerMethod);

					default:
						throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(60443), new object[] { token.ToString(Resources2.StringTable.GetString(33610), System.Globalization.CultureInfo.InvariantCulture) }));
				}
			}
			return null;
		}
		/// <summary>
		/// Dispatches a method token. MethodDef rows index m_methodDefinitions, MemberRef tokens go
		/// through ResolveMemberReference and are cast to a method reference, and MethodSpec tokens
		/// build an instance. A token of 0 gives null.
		/// </summary>
		private Reflector.CodeModel.IMethodReference ResolveMethod(int token, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			int tableIndex = default(int);
			if (token != 0)
			{
				tableIndex = token >> 24;
				switch (tableIndex)
				{
					case 6:
						return m_methodDefinitions[(token & 16777215) - 1];

					case 10:
						return (Reflector.CodeModel.IMethodReference) this.ResolveMemberReference(token, provider, providerMethod);

					case 0x2b:
						return this.ResolveMethodSpec(token, provider, providerMethod);

					default:
						throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(60480), new object[] { token.ToString(Resources2.StringTable.GetString(33832), System.Globalization.CultureInfo.InvariantCulture) }));
				}
			}
			return null;
		}
		/// <summary>
		/// FieldDef tokens return the definition when the row is in range and null otherwise.
		/// MemberRef tokens are resolved without generic providers.
		/// </summary>
		private Reflector.CodeModel.IFieldReference ResolveField(int token)
		{
			int index = default(int), tableIndex = default(int);
			if (token != 0)
			{
				tableIndex = token >> 24;
				switch (tableIndex)
				{
					case 4:
						index = (token & 16777215) - 1;
						if (index < m_fieldDefinitions.Length)
							return m_fieldDefinitions[index];
						break;

					case 0x0a:
						return (Reflector.CodeModel.IFieldReference) this.ResolveMemberReference(token, null, null);

					default:
						throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(60533), new object[] { token.ToString(Resources2.StringTable.GetString(33832), System.Globalization.CultureInfo.InvariantCulture) }));
				}
			}
			return null;
		}
		/// <summary>
		/// Parses the TypeSpec blob with the caller's providers, so the same row can give different
		/// types in different generic contexts. The blob reader is released after parsing.
		/// </summary>
		private Reflector.CodeModel.IType ResolveTypeSpec(int token, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			int signatureOffset = default(int), index = default(int);
			ByteReader reader = default(ByteReader);
			Reflector.CodeModel.IType type = default(Reflector.CodeModel.IType);

			// GET INDEX
			index = (token & 16777215) - 1;

			// GET SIGNATURE POSITION
			signatureOffset = m_typeSpecSignatures[index];

			// READ SIGNATURE
			reader = this.AcquireBlobReader(signatureOffset);
			type = this.ReadType(reader, provider, providerMethod);

			// RELEASE READER
			this.ReleaseBlobReader(reader);
			return type;
		}
		private Reflector.CodeModel.IAssemblyReference GetStandardAssembly(AssemblyKind kind)
		{
			string name = null, alternateName = null;
			int index = default(int), i = default(int);
			Reflector.CodeModel.IAssemblyReference tempReference = default(Reflector.CodeModel.IAssemblyReference);

			// INIT VARIABLES
			name = string.Empty;
			alternateName = string.Empty;
			switch (kind)
			{
				case AssemblyKind.CoreAssembly:
					name = Resources2.StringTable.GetString(1467);
					alternateName = Resources2.StringTable.GetString(23456);
					break;

				case AssemblyKind.SystemAssembly:
					name = Resources2.StringTable.GetString(16598);
					break;
			}
			// The kind's enum value is its cache slot.
			index = (int) kind;
			if (m_standardAssemblyReferences[index] == null && this.GetOwnerAssembly() != null)
				if (this.GetOwnerAssembly().Name == name ||
					this.GetOwnerAssembly().Name == alternateName)
					m_standardAssemblyReferences[index] = this.Assembly;
			if (m_standardAssemblyReferences[index] == null)
			{
				for (i=0; i<this.AssemblyReferences.Count; i++)
					if (this.AssemblyReferences[i].Name == name ||
						this.AssemblyReferences[i].Name == alternateName)
						m_standardAssemblyReferences[index] = this.AssemblyReferences[i];
			}
			if (m_standardAssemblyReferences[index] == null)
			{
				// Synthesized when no match exists so attribute and primitive references still
				// have a scope. Later calls reuse it from the cache.
				tempReference = new Reflector.CodeModel.Memory.AssemblyReference();
				tempReference.Context = this;
				tempReference.Name = name;
				tempReference.Version = new System.Version(0, 0, 0, 0);
				tempReference.Culture = string.Empty;
				tempReference.PublicKeyToken = new byte[] {0xB7,0x7A,0x5C,0x56,0x19,0x34,0xE0,0x89};
				m_standardAssemblyReferences[index] = tempReference;
			}

			// RETURN THE MISSING ASSEMBLY
			return m_standardAssemblyReferences[index];
		}
		/// <summary>
		/// Returns the shared reference for an element type from a table built on first use against
		/// the core assembly. Element types without an entry return null, and values of 85 or more
		/// throw IndexOutOfRangeException.
		/// </summary>
		internal Reflector.CodeModel.ITypeReference GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType elementType)
		{
			Reflector.CodeModel.IAssemblyReference core = default(Reflector.CodeModel.IAssemblyReference);

			// INIT VARIABLES
			if (m_primitiveTypes == null)
			{
				// CREATE SHALLOW REFERENCES
				core = this.GetStandardAssembly(AssemblyKind.CoreAssembly);
				// 85 slots so the highest indexes used, 80 and 81, fit. Slots 0, 15-21, 23, 26,
				// 27, 29-79 and 82-84 stay null.
				m_primitiveTypes = new Reflector.CodeModel.ITypeReference[85];
				m_primitiveTypes[1] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(21644));
				m_primitiveTypes[2] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23313));
				m_primitiveTypes[3] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23425));
				m_primitiveTypes[4] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23326));
				m_primitiveTypes[5] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23335));
				m_primitiveTypes[6] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23344));
				m_primitiveTypes[7] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23353));
				m_primitiveTypes[8] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23362));
				m_primitiveTypes[9] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23371));
				m_primitiveTypes[10] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23380));
				m_primitiveTypes[11] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23389));
				m_primitiveTypes[12] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23398));
				m_primitiveTypes[13] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23407));
				m_primitiveTypes[14] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23416));
				m_primitiveTypes[22] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(39213), true);
				m_primitiveTypes[24] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23434));
				m_primitiveTypes[25] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23443));
				m_primitiveTypes[28] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(1210));
				m_primitiveTypes[80] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(30651));
				m_primitiveTypes[81] = new MetadataTypeReference(core, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(1210));
			}

			return m_primitiveTypes[(int)elementType];
		}
		/// <summary>
		/// Builds ten shared references on first use, one per WellKnownType value. The enum value
		/// is the array index, so a new enum member also needs a larger array.
		/// </summary>
		private Reflector.CodeModel.ITypeReference GetWellKnownType(WellKnownType expected)
		{
			Reflector.CodeModel.IAssemblyReference core = default(Reflector.CodeModel.IAssemblyReference);

			// INIT VARIABLES
			if (m_wellKnownTypes == null)
			{
				// CREATE SHALLOW REFERENCES
				core = this.GetStandardAssembly(AssemblyKind.CoreAssembly);
				m_wellKnownTypes = new MetadataTypeReference[10];
				m_wellKnownTypes[(int)WellKnownType.Int16Type] = new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(60582), true);
				m_wellKnownTypes[(int)WellKnownType.Int32Type] = new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31845), true);
				m_wellKnownTypes[(int)WellKnownType.StringType] = new MetadataTypeReference(core, Resources2.StringTable.GetString(25276), Resources2.StringTable.GetString(60603), true);
				m_wellKnownTypes[(int)WellKnownType.ObjectType] = new MetadataTypeReference(core, Resources2.StringTable.GetString(25276), Resources2.StringTable.GetString(32091), true);
				m_wellKnownTypes[(int)WellKnownType.TypeType] = new MetadataTypeReference(core, Resources2.StringTable.GetString(56897), Resources2.StringTable.GetString(60628), true);
				m_wellKnownTypes[(int)WellKnownType.ByteType] = new MetadataTypeReference(core, Resources2.StringTable.GetString(60649), Resources2.StringTable.GetString(60694), true);
				m_wellKnownTypes[(int)WellKnownType.BooleanType] = new MetadataTypeReference(core, Resources2.StringTable.GetString(30767), Resources2.StringTable.GetString(60727), true);
				m_wellKnownTypes[(int)WellKnownType.VoidType] = new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(35040), true);
				m_wellKnownTypes[(int)WellKnownType.Int64Type] = new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(34997), true);
				m_wellKnownTypes[(int)WellKnownType.CharType] = new MetadataTypeReference(core, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(60752), true);
			}
			return m_wellKnownTypes[(int)expected];
		}
		/// <summary>
		/// Only MemberRef tokens are range-checked, against the table's row count, and tokens of
		/// every other table pass. Example: with 12 rows, 0x0A00000C gives index 11 and is valid,
		/// while 0x0A00000D is not.
		/// </summary>
		private bool IsMemberReferenceValid(int token)
		{
			int tableIndex = default(int), index = default(int);
			index = (token & 16777215) - 1;
			tableIndex = token >> 24;
			if (tableIndex == 10)
				return index < m_tables[10].Count;

			return true;	// reference is on another table
		}
		/// <summary>
		/// Maps a resolution scope token to its owner. Token 0 means this module's assembly, table
		/// 0 is this module, and module references, type references and assembly references come
		/// from their collections. Rows out of range give null, and other tables throw
		/// NotSupportedException.
		/// </summary>
		private object ResolveScope(int token)
		{
			int index = default(int);
			Reflector.CodeModel.IAssemblyReferenceCollection references = default(Reflector.CodeModel.IAssemblyReferenceCollection);
			Reflector.CodeModel.IModuleReferenceCollection modules = default(Reflector.CodeModel.IModuleReferenceCollection);
			int tableIndex = default(int);

			if (token != 0)
			{
				// INIT VARIABLES
				index = (token & 16777215) - 1;
				tableIndex = token >> 24;

				switch (tableIndex)
				{
					case 0x1A:	// module reference
						modules = this.ModuleReferences;
						if (index >= 0 && index < modules.Count)
							return modules[index];
						return null;

					case 0:		// module
						return this;

					case 0x01:	// type reference
						if (index >= 0 && index < m_typeReferences.Length)
							return m_typeReferences[index];
						return null;
				}
				if (tableIndex == 0x23)	// assembly reference
				{
					references = this.AssemblyReferences;
					if (index >= 0 && index < references.Count)
						return references[index];
					return null;
				}
				throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(60765), new object[] { token.ToString(Resources2.StringTable.GetString(33832), System.Globalization.CultureInfo.InvariantCulture) }));
			}

			// RETURN THE SAME ASSEMBLY
			return this.Assembly;
		}
		/// <summary>
		/// Resolves any token by its table byte, passing the generic providers on to the resolvers
		/// that use them.
		/// </summary>
		internal object ResolveToken(int token, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			ByteReader reader = default(ByteReader);
			Reflector.CodeModel.IType type = default(Reflector.CodeModel.IType);
			int tableIndex = default(int);

			// Example: 0x0A000004 has table byte 0x0A and goes to ResolveMemberReference for row
			// 4.
			tableIndex = token >> 24;
			switch (tableIndex)
			{
				case 1:
				case 2:
				case 0x1b:
					return this.ResolveGenericType(token, provider, providerMethod);

				case 0x06:
				case 0x2b:
					return this.ResolveMethod(token, provider, providerMethod);

				case 0x04:
					return this.ResolveField(token);

				case 0x0a:
					return this.ResolveMemberReference(token, provider, providerMethod);

				// Standalone signature tokens are read as method signatures with the given
				// providers, and the blob reader is released afterwards.
				case 0x11:
					reader = this.AcquireBlobReader(m_standAloneSignatures[(token & 16777215) - 1]);
					type = this.ReadMethodSignature(reader, provider, providerMethod);
					this.ReleaseBlobReader(reader);
					return type;

				default:
					throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(60818), new object[] { token.ToString(Resources2.StringTable.GetString(33610), System.Globalization.CultureInfo.InvariantCulture) }));
			}
		}
		/// <summary>
		/// Resolves one MemberRef row. Results are cached per row when resolved without providers.
		/// When both providers are given and the owner is a type reference, an open form built on
		/// the owner's generic type is cached instead. A call with just one provider caches
		/// nothing.
		/// </summary>
		internal Reflector.CodeModel.IMemberReference ResolveMemberReference(int token, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			int index = default(int);
			MetadataTableReader table = default(MetadataTableReader);
			int parentToken = default(int), nameOffset = default(int), signature = default(int);
			string name = default(string);
			int methodIndex = default(int), fieldIndex = default(int);
			Reflector.CodeModel.IMethodDeclaration methodDefinition = default(Reflector.CodeModel.IMethodDeclaration);
			byte memberSignature = default(byte);
			Reflector.CodeModel.IMemberReference member = default(Reflector.CodeModel.IMemberReference);
			Reflector.CodeModel.IType ownerType = default(Reflector.CodeModel.IType);
			Reflector.CodeModel.ITypeReference ownerReference = default(Reflector.CodeModel.ITypeReference);

			// INIT VARIABLES
			index = (token & 16777215) - 1;

			// CHECK CACHE
			if (providerMethod == null && provider == null && m_memberReferences[index] != null)
				return m_memberReferences[index];

			// GET COLUMNS
			table = m_tables[10];
			// Positions the reader on the row and reads the parent, name and signature columns in
			// layout order.
			table.Position = index;
			parentToken = table.ReadCodedToken(71);
			nameOffset = table.ReadStringIndex();
			signature = table.ReadBlobPointer();
			name = this.GetHeapString(nameOffset);

			// MEMBERS DEFINED IN THIS MODULE
			switch (parentToken >> 24)
			{
				// A MethodDef parent in range is answered with a new lazy reference on that
				// method's declaring type, and it is not cached.
				case 0x06:	// method definition
				methodIndex = (parentToken & 16777215) - 1;
				if (methodIndex < m_methodDefinitions.Length)
				{
					methodDefinition = m_methodDefinitions[methodIndex];
					return new LazyMethodReference(this, token, methodDefinition.DeclaringType, name, signature, provider, providerMethod);
				}

				// FALL BACK TO FIRST TYPE
				parentToken = 33554433;
				break;

				// A FieldDef parent in range returns the field definition itself.
				case 0x04:	// field definition
				fieldIndex = (parentToken & 16777215) - 1;
				if (fieldIndex < m_fieldDefinitions.Length)
					return m_fieldDefinitions[fieldIndex];

				// FALL BACK TO FIRST TYPE
				parentToken = 33554433;
				break;
			}

			// GET SIGNATURE KIND
			memberSignature = CompressedIntReader.ReadBlobByte(m_blobHeap, signature);

			member = null;
			// The low nibble of the signature's first byte picks the kind: 0 and 5 are methods, 6
			// is a field, and anything else throws. Example: a first byte of 0x20 gives 0 and a
			// method.
			switch (memberSignature & 15)
			{
				case 0:		// METHOD
				case 5:		// VARARG METHOD
				ownerType = this.ResolveGenericType(parentToken, provider, providerMethod);
				member = this.CreateLazyMethodReference(ownerType, token, name, signature, provider, providerMethod);
				// With both providers set, the cache gets an entry built without providers, on the
				// owner's generic type when it has one. Later provider-free lookups of this row
				// then see the open member.
				if (providerMethod != null && provider != null)
				{
					ownerReference = ownerType as Reflector.CodeModel.ITypeReference;
					if (ownerReference != null)
					{
						if (ownerReference.GenericType != null)
							m_memberReferences[index] = new LazyMethodReference(
									this,
									token,
									ownerReference.GenericType,
									name,
									signature,
									null,
									null);
						else
							m_memberReferences[index] = member;
					}
				}
				break;

				case 6:		// FIELD
				ownerType = this.ResolveGenericType(parentToken, provider, providerMethod);
				member = new FieldReference(this, token, ownerType, name, signature, provider, providerMethod);
				if (providerMethod != null && provider != null)
				{
					ownerReference = ownerType as Reflector.CodeModel.ITypeReference;
					if (ownerReference != null)
					{
						if (ownerReference.GenericType != null)
							m_memberReferences[index] = new FieldReference(
									this,
									token,
									ownerReference.GenericType,
									name,
									signature,
									null,
									null);
						else
							m_memberReferences[index] = member;
					}
				}
				break;

				default:
					throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(60863), new object[] { memberSignature.ToString(Resources2.StringTable.GetString(9043), System.Globalization.CultureInfo.InvariantCulture) }));
			}

			// SET NOT-GENERIC VALUE
			if (providerMethod == null && provider == null)
				m_memberReferences[index] = member;
			return member;
		}
		/// <summary>
		/// Wraps the reference lazily and patches one case. A method with the compared name and no
		/// parameters, declared on the compared namespace and type, gets the primitive Type element
		/// as its parameter type through SetParameterType.
		/// </summary>
		private Reflector.CodeModel.IMethodReference CreateLazyMethodReference(Reflector.CodeModel.IType declaringType, int token, string name, int signature, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			LazyMethodReference value = default(LazyMethodReference);
			Reflector.CodeModel.ITypeReference parentType = default(Reflector.CodeModel.ITypeReference);

			value = new LazyMethodReference(this, token, declaringType, name, signature, provider, providerMethod);
			if (value.Name == Resources2.StringTable.GetString(9699) && ((System.Collections.ICollection) value.Parameters).Count == 0)
			{
				parentType = value.DeclaringType as Reflector.CodeModel.ITypeReference;
				if (parentType != null && parentType.Namespace == Resources2.StringTable.GetString(25276) && parentType.Name == Resources2.StringTable.GetString(60920))
					value.SetParameterType(this.GetPrimitiveType(Reflector.CodeModel.Assembly.ElementType.Type));
			}
			return value;
		}
		/// <summary>
		/// Builds a generic method instance from a MethodSpec row. The blob must start with 0x0A,
		/// or NotSupportedException is thrown. The instantiated method is resolved with the same
		/// providers, and its GenericMethod is used, or the method itself when that is null. The
		/// type arguments are read from the rest of the blob.
		/// </summary>
		private Reflector.CodeModel.IMethodReference ResolveMethodSpec(int token, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			int index = default(int);
			ByteReader signatureReader = default(ByteReader);
			byte signature = default(byte);
			Reflector.CodeModel.IMethodReference method = default(Reflector.CodeModel.IMethodReference);
			Reflector.CodeModel.IMethodReference genericMethod = default(Reflector.CodeModel.IMethodReference);
			Reflector.CodeModel.IMethodReference value = default(Reflector.CodeModel.IMethodReference);

			// INIT PARAMETERS
			index = (token & 16777215) - 1;
			signatureReader = this.AcquireBlobReader(m_methodSpecSignatures[index]);
			signature = signatureReader.ReadByte();
			if (signature != 0x0A)
			{
				throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(60957), new object[] { signature.ToString(System.Globalization.CultureInfo.InvariantCulture) }));
			}

			// GET INSTANTIATED METHOD
			method = this.ResolveMethod(m_methodSpecMethods[index], provider, providerMethod);
			genericMethod = method.GenericMethod;
			if (genericMethod == null)
				genericMethod = method;

			// CREATE A GENERIC INSTANCE METHOD
			value = new Reflector.CodeModel.Memory.MethodInstanceReference();
			((Reflector.CodeModel.IMemberReference) value).DeclaringType = ((Reflector.CodeModel.IMemberReference) method).DeclaringType;
			value.GenericMethod = genericMethod;
			((Reflector.CodeModel.IGenericArgumentProvider) value).GenericArguments.AddRange(
				this.ReadGenericArguments(signatureReader, provider, providerMethod));

			// RELEASE TEMP READER
			this.ReleaseBlobReader(signatureReader);
			return value;
		}
		/// <summary>
		/// True only for a TypeRef whose name and namespace equal the two compared strings; TypeDef
		/// and TypeSpec bases give false. The scope column is read only to advance to the name.
		/// </summary>
		private bool IsSpecialBaseType(int codedClass)
		{
			int tableIndex = default(int), index = default(int);
			MetadataTableReader typeRefs = default(MetadataTableReader);
			string typeName = null, typeNamespace = null;

			tableIndex = codedClass >> 24;
			index = (codedClass & 16777215) - 1;
			if (tableIndex == 1)
			{
				typeRefs = m_tables[1];
				typeRefs.Position = index;
				typeRefs.ReadCodedToken(68);
				typeName = this.GetHeapString(typeRefs.ReadStringIndex());
				typeNamespace = this.GetHeapString(typeRefs.ReadStringIndex());

				if (typeName == Resources2.StringTable.GetString(25446) && typeNamespace == Resources2.StringTable.GetString(16598))
					return true;
			}
			return false;
		}
		/// <summary>
		/// For a type row whose base passes IsSpecialBaseType, finds the field with the compared
		/// name among the type's fields and returns a reader on its signature, past the leading
		/// value. The field range ends at the next type row's field list, or at the field count for
		/// the last type. Example: field lists 10 and 14 scan field indices 9 to 12. Returns null
		/// when nothing matches.
		/// </summary>
		private ByteReader FindValueFieldSignature(int typeToken)
		{
			int index = default(int);
			MetadataTableReader typeDefs = default(MetadataTableReader);
			int extends = default(int), fieldStart = default(int);
			MetadataTableReader fields = default(MetadataTableReader);
			int fieldEnd = default(int), i = default(int);
			string fieldName = default(string);
			int fieldSignature = default(int);
			ByteReader signatureReader = default(ByteReader);

			index = (typeToken & 16777215) - 1;
			typeDefs = m_tables[2];
			typeDefs.Position = index;
			typeDefs.ReadUInt32();
			this.GetHeapString(typeDefs.ReadStringIndex());
			typeDefs.ReadStringIndex();
			extends = typeDefs.ReadCodedToken(64);
			fieldStart = (typeDefs.ReadTableToken(4) & 16777215) - 1;
			typeDefs.ReadTableToken(6);
			if (this.IsSpecialBaseType(extends))
			{
				fields = m_tables[4];
				fieldEnd = fields.Count;
				// Reads the next type row by continuing from where this row's reads stopped, so
				// the reads above must cover every column of the row.
				if (index < typeDefs.Count - 1)
				{
					typeDefs.ReadUInt32();
					typeDefs.ReadStringIndex();
					typeDefs.ReadStringIndex();
					typeDefs.ReadCodedToken(64);
					fieldEnd = (typeDefs.ReadTableToken(4) & 16777215) - 1;
					typeDefs.ReadTableToken(6);
				}

				// WALK THE TYPE'S FIELDS
				for (i = fieldStart; i<fieldEnd; i++)
				{
					fields.Position = i;
					fields.ReadUInt16();
					fieldName = this.GetHeapString(fields.ReadStringIndex());
					fieldSignature = fields.ReadBlobPointer();
					if (fieldName == Resources2.StringTable.GetString(28440))
					{
						signatureReader = new ByteReader(this.ReadBlob(fieldSignature));
						if ((signatureReader.ReadCompressedInt() & 15) == 6)
							return signatureReader;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Returns the byte size of a field type from its signature, or 0 when it cannot tell.
		/// Primitives have fixed sizes and custom modifiers are skipped. A ValueType or Class token
		/// naming a type row uses that type's class size, or, when that is 0, recurses into the
		/// signature found by FindValueFieldSignature.
		/// </summary>
		private int GetValueSize(ByteReader reader, int[] classSizes)
		{
			Reflector.CodeModel.Assembly.ElementType elementType = default(Reflector.CodeModel.Assembly.ElementType);
			int codedToken = default(int);
			int[] tables = default(int[]);
			int table = default(int), rowIndex = default(int), size = default(int);
			ByteReader valueFieldSignature = default(ByteReader);

			elementType = (Reflector.CodeModel.Assembly.ElementType) reader.ReadCompressedInt();
			switch (elementType)
			{
				case Reflector.CodeModel.Assembly.ElementType.ValueType:
				case Reflector.CodeModel.Assembly.ElementType.Class:
				codedToken = reader.ReadCompressedInt();
				if (codedToken != 0)
				{
					// The coded token's low two bits select the table and the rest is the 1-based
					// row. Example: 0x0D has tag 1 and row 3, so index 2; the size lookup runs
					// only if that tag maps to table 2.
					tables = CodedIndexHelper.GetCodedIndexTables(64);
					table = tables[codedToken & 3];
					rowIndex = (codedToken >> 2) - 1;
					if (table == 2 && rowIndex >= 0 && rowIndex < classSizes.Length)
					{
						size = classSizes[rowIndex];
						if (size != 0)
							return size;

						// 33554432 is 0x02000000, so the OR builds the TypeDef token for row
						// rowIndex + 1.
						valueFieldSignature = this.FindValueFieldSignature(33554432 | (rowIndex + 1));
						if (valueFieldSignature != null)
							return this.GetValueSize(valueFieldSignature, classSizes);
					}
				}
				break;

				case Reflector.CodeModel.Assembly.ElementType.Int64:
				case Reflector.CodeModel.Assembly.ElementType.UInt64:
				case Reflector.CodeModel.Assembly.ElementType.Double:
				return 8;

				case Reflector.CodeModel.Assembly.ElementType.Int32:
				case Reflector.CodeModel.Assembly.ElementType.UInt32:
				case Reflector.CodeModel.Assembly.ElementType.Single:
				return 4;

				case Reflector.CodeModel.Assembly.ElementType.Char:
				case Reflector.CodeModel.Assembly.ElementType.Int16:
				case Reflector.CodeModel.Assembly.ElementType.UInt16:
				return 2;

				case Reflector.CodeModel.Assembly.ElementType.SByte:
				case Reflector.CodeModel.Assembly.ElementType.Byte:
				return 1;

				case Reflector.CodeModel.Assembly.ElementType.RequiredModifier:
				case Reflector.CodeModel.Assembly.ElementType.OptionalModifier:
				reader.ReadCompressedInt();
				return this.GetValueSize(reader, classSizes);

				// Strings, like any element type not listed, give 0.
				case Reflector.CodeModel.Assembly.ElementType.String:
				return 0;
			}
			return 0;
		}
		/// <summary>
		/// Reads a type from a signature and rejects a pinned marker anywhere in its chain with
		/// NotSupportedException.
		/// </summary>
		internal Reflector.CodeModel.IType ReadType(ByteReader value, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			bool pinned = default(bool);
			Reflector.CodeModel.IType result = default(Reflector.CodeModel.IType);

			// PARSE TYPE
			pinned =	false;
			result = this.ReadType(value, provider, providerMethod, ref pinned);
			if (pinned)
				throw new System.NotSupportedException(Resources2.StringTable.GetString(61018));

			// RETURN RESULTS
			return result;
		}
		/// <summary>
		/// Reads one type from a signature, recursing through wrappers. The pinned flag is shared
		/// across the recursion, so a marker found inside a pointer, reference or array still
		/// reaches the caller.
		/// </summary>
		internal Reflector.CodeModel.IType ReadType(ByteReader value, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod, ref bool pinned)
		{
			Reflector.CodeModel.Assembly.ElementType elementType = default(Reflector.CodeModel.Assembly.ElementType);
			Reflector.CodeModel.ITypeReference reference = default(Reflector.CodeModel.ITypeReference);
			Reflector.CodeModel.IPointerType pointer = default(Reflector.CodeModel.IPointerType);
			Reflector.CodeModel.IReferenceType byReference = default(Reflector.CodeModel.IReferenceType);
			Reflector.CodeModel.IRequiredModifier required = default(Reflector.CodeModel.IRequiredModifier);
			Reflector.CodeModel.IOptionalModifier optional = default(Reflector.CodeModel.IOptionalModifier);
			Reflector.CodeModel.IGenericArgument generic = default(Reflector.CodeModel.IGenericArgument);

			elementType = (Reflector.CodeModel.Assembly.ElementType) value.ReadCompressedInt();
			switch (elementType)
			{
				case Reflector.CodeModel.Assembly.ElementType.End:
				throw new System.NotSupportedException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(61075), new object[0]));

				case Reflector.CodeModel.Assembly.ElementType.Void:
				case Reflector.CodeModel.Assembly.ElementType.Boolean:
				case Reflector.CodeModel.Assembly.ElementType.Char:
				case Reflector.CodeModel.Assembly.ElementType.SByte:
				case Reflector.CodeModel.Assembly.ElementType.Byte:
				case Reflector.CodeModel.Assembly.ElementType.Int16:
				case Reflector.CodeModel.Assembly.ElementType.UInt16:
				case Reflector.CodeModel.Assembly.ElementType.Int32:
				case Reflector.CodeModel.Assembly.ElementType.UInt32:
				case Reflector.CodeModel.Assembly.ElementType.Int64:
				case Reflector.CodeModel.Assembly.ElementType.UInt64:
				case Reflector.CodeModel.Assembly.ElementType.Single:
				case Reflector.CodeModel.Assembly.ElementType.Double:
				case Reflector.CodeModel.Assembly.ElementType.String:
				case Reflector.CodeModel.Assembly.ElementType.TypedReference:
				case Reflector.CodeModel.Assembly.ElementType.IntPtr:
				case Reflector.CodeModel.Assembly.ElementType.UIntPtr:
				case Reflector.CodeModel.Assembly.ElementType.Object:
				case Reflector.CodeModel.Assembly.ElementType.Type:
				case Reflector.CodeModel.Assembly.ElementType.TaggedObject:
				return this.GetPrimitiveType(elementType);

				// ValueType and Class read the same token and differ only in the ValueType value
				// set on the returned reference.
				case Reflector.CodeModel.Assembly.ElementType.ValueType:
				reference = this.ReadTypeDefOrRef(value, provider, providerMethod);
				reference.ValueType =	true;
				return reference;

				case Reflector.CodeModel.Assembly.ElementType.Class:
				reference = this.ReadTypeDefOrRef(value, provider, providerMethod);
				reference.ValueType =	false;
				return reference;

				case Reflector.CodeModel.Assembly.ElementType.Pointer:
				pointer = new Reflector.CodeModel.Memory.PointerType();
				pointer.ElementType =	this.ReadType(value, provider, providerMethod, ref pinned);
				return pointer;

				case Reflector.CodeModel.Assembly.ElementType.ByReference:
				byReference = new Reflector.CodeModel.Memory.ReferenceType();
				byReference.ElementType =	this.ReadType(value, provider, providerMethod, ref pinned);
				return byReference;

				case Reflector.CodeModel.Assembly.ElementType.SzArray:
				return new Reflector.CodeModel.Memory.ArrayType { ElementType = this.ReadType(value, provider, providerMethod, ref pinned) };

				case Reflector.CodeModel.Assembly.ElementType.Array:
				return this.ReadArrayType(value, provider, providerMethod);

				case Reflector.CodeModel.Assembly.ElementType.FunctionPointer:
				return this.ReadMethodSignature(value, provider, providerMethod);

				case Reflector.CodeModel.Assembly.ElementType.RequiredModifier:
				required = new Reflector.CodeModel.Memory.RequiredModifier();
				required.Modifier =		this.ReadTypeDefOrRef(value, provider, providerMethod);
				required.ElementType =	this.ReadType(value, provider, providerMethod, ref pinned);
				return required;

				case Reflector.CodeModel.Assembly.ElementType.OptionalModifier:
				optional = new Reflector.CodeModel.Memory.OptionalModifier();
				optional.Modifier =		this.ReadTypeDefOrRef(value, provider, providerMethod);
				optional.ElementType =	this.ReadType(value, provider, providerMethod, ref pinned);
				return optional;

				// A sentinel yields null rather than a type.
				case Reflector.CodeModel.Assembly.ElementType.Sentinel:
				return null;

				// GENERIC TYPES
				case Reflector.CodeModel.Assembly.ElementType.TypeParameter:
				// Class generic parameters are owned by provider and method generic parameters by
				// providerMethod. Only the position is read here, so the argument binds to
				// whichever provider the caller passed.
				generic = new Reflector.CodeModel.Memory.GenericArgument();
				generic.Owner = provider;
				generic.Position = value.ReadCompressedInt();
				return generic;

				case Reflector.CodeModel.Assembly.ElementType.MethodParameter:
				generic = new Reflector.CodeModel.Memory.GenericArgument();
				generic.Owner = providerMethod;
				generic.Position = value.ReadCompressedInt();
				return generic;

				case Reflector.CodeModel.Assembly.ElementType.GenericTypeInstance:
				return this.ReadGenericInstance(value, provider, providerMethod);

				// Pinned sets the shared flag and returns the type that follows it.
				case Reflector.CodeModel.Assembly.ElementType.Pinned:
				pinned = true;
				return this.ReadType(value, provider, providerMethod, ref pinned);

				case Reflector.CodeModel.Assembly.ElementType.Enumeration:
				return this.ReadSerializedType(value);

				// NOT SUPPORTED TYPES
				default:
				throw new System.InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Resources2.StringTable.GetString(61124), new object[] { elementType.ToString() }));
			}
		}
		/// <summary>
		/// Parses a comma-separated display name into an assembly reference. Each token is split at
		/// the first occurrence of a separator string, and keys are compared in lower case. A token
		/// without a key sets Name, and recognised keys set version, culture, key token, key or
		/// retargetable. Any other key throws NotSupportedException, and System.Version throws on a
		/// malformed version.
		/// </summary>
		private Reflector.CodeModel.IAssemblyReference ParseAssemblyName(string name)
		{
			Reflector.CodeModel.IAssemblyReference reference = default(Reflector.CodeModel.IAssemblyReference);
			string[] tokens = default(string[]);
			int i = default(int);
			string token = default(string), part = default(string), value = default(string), key = default(string);
			int pos = default(int);

			reference = new Reflector.CodeModel.Memory.AssemblyReference();
			reference.Context = this;
			tokens = name.Split(new char[] { ',' });
			for (i=0; i<tokens.Length; i++)
			{
				token = tokens[i].Trim();
				part = string.Empty;
				value = token;
				pos = token.IndexOf(Resources2.StringTable.GetString(23827));
				if (pos != -1)
				{
					part = token.Substring(0, pos);
					value = token.Substring(pos + 1);
				}

				// SELECT PARAMETER
				key = part.ToLower(System.Globalization.CultureInfo.InvariantCulture);
				if (key == Resources2.StringTable.GetString(2163))
					reference.Name = value;
				else if (key == Resources2.StringTable.GetString(8622))
					reference.Version = new System.Version(value);
				else if (key == Resources2.StringTable.GetString(61215))
					reference.Culture =	value == Resources2.StringTable.GetString(46280) ? string.Empty : value;
				else if (key == Resources2.StringTable.GetString(61228))
				{
					if	(value != null	&& value != Resources2.StringTable.GetString(23200))
						reference.PublicKeyToken = ParseHexBytes(value);
				}
				else if (key == Resources2.StringTable.GetString(61249))
				{
					if	(value != null	&& value != Resources2.StringTable.GetString(23200))
						reference.PublicKey = ParseHexBytes(value);
				}
				else if (key == Resources2.StringTable.GetString(61262))
				{
					// The retargetable value is compared in lower case, and any other value leaves
					// Retargetable false.
					if	(value.ToLower(System.Globalization.CultureInfo.InvariantCulture) == Resources2.StringTable.GetString(61279))
						reference.Retargetable = true;
				}
				else if (part.Length == 0)
					reference.Name = value;
				else
					throw new System.NotSupportedException(string.Format(Resources2.StringTable.GetString(61284), part, m_name, name));
			}

			// RETURN CREATED REFERENCE
			return reference;
		}
		/// <summary>
		/// Reads pairs of hex digits into bytes: "0a1B" gives 0x0A and 0x1B. An odd trailing digit
		/// is ignored, and a non-hex character throws FormatException from byte.Parse.
		/// </summary>
		private static byte[] ParseHexBytes(string blobToken)
		{
			int i = default(int);
			byte[] result = default(byte[]);
			int j = default(int);
			string pair = null;
			char[] characters = default(char[]);

			i = 0;
			result = new byte[blobToken.Length / 2];
			for (j=0; j<result.Length; j++)
			{
				characters = new char[2];
				characters[0] = blobToken[i++];	// MSB
				characters[1] = blobToken[i++];	// LSB
				pair = new string(characters, 0, 2);
				result[j] = byte.Parse(pair, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
			}
			return result;
		}
		/// <summary>
		/// Returns the entry method only for a MethodDef token; 0, the default -1 and tokens of
		/// other tables give null. Example: 0x06000002 loads metadata if needed and returns
		/// m_methodDefinitions[1].
		/// </summary>
		internal Reflector.CodeModel.IMethodDeclaration EntryPoint
		{
			get
			{
				int tableIndex = default(int), index = default(int);
				if	(m_entryPointToken != 0x00)
				{
					tableIndex = m_entryPointToken >> 24;
					index = (m_entryPointToken & 16777215) - 1;
					if	(tableIndex == 6)
					{
						this.LoadMetadata();
						return m_methodDefinitions[index];
					}
				}
				return null;
			}
		}
		public bool Required32Bit
		{
			get
			{
				return m_required32Bit;
			}
			set
			{
				m_required32Bit = value;
			}
		}
		public bool Pe32Plus
		{
			get
			{
				return m_pe32Plus;
			}
			set
			{
				m_pe32Plus = value;
			}
		}
		internal System.Guid ReadGuid(int offset)
		{
			byte[] buffer = default(byte[]);
			if (offset != 0)
			{
				// GUID heap indexes are 1-based and count 16-byte entries; 0 means none.
				offset--;
				// Example: index 2 becomes 1, so bytes 16 to 31 of the GUID heap are read.
				buffer = CompressedIntReader.ReadBlock(m_guidHeap, offset << 4, 16);
				return new System.Guid(buffer);
			}
			return System.Guid.Empty;
		}
		/// <summary>
		/// Offset 0 means no blob and gives an empty array. Otherwise CompressedIntReader.ReadBlock
		/// reads the length-prefixed blob at that heap offset.
		/// </summary>
		internal byte[] ReadBlob(int offset)
		{
			if (offset != 0)
				return CompressedIntReader.ReadBlock(m_blobHeap, offset);
			return new byte[0];
		}
		/// <summary>
		/// Offsets at or past the end of the user string heap give null, an empty blob gives an
		/// empty string, and anything else is decoded by DecodeString.
		/// </summary>
		internal string ReadString(int offset)
		{
			byte[] blob = default(byte[]);
			if (offset >= m_userStringHeap.Length)
				return null;

			// GET BLOB
			blob = CompressedIntReader.ReadBlock(m_userStringHeap, offset);
			if (blob != null && blob.Length != 0)
				return this.DecodeString(blob);
			return string.Empty;
		}
		/// <summary>
		/// Uses the same grow-by-one scheme as the module overload, keyed by parameter declaration
		/// in a Hashtable, so the parameter object's equality decides which list an attribute
		/// joins.
		/// </summary>
		private void AddCustomAttribute(Reflector.CodeModel.IParameterDeclaration parameter, Reflector.CodeModel.ICustomAttribute attribute)
		{
			Reflector.CodeModel.ICustomAttribute[] attributes = default(Reflector.CodeModel.ICustomAttribute[]), extended = default(Reflector.CodeModel.ICustomAttribute[]), created = default(Reflector.CodeModel.ICustomAttribute[]);
			if (m_parameterAttributes.Contains(parameter))
			{
				attributes = (Reflector.CodeModel.ICustomAttribute[]) m_parameterAttributes[parameter];
				extended = new Reflector.CodeModel.ICustomAttribute[attributes.Length + 1];
				attributes.CopyTo(extended, 0);
				extended[attributes.Length] = attribute;
				m_parameterAttributes[parameter] = extended;
			}
			else
			{
				// ADD ARRAY
				created = new Reflector.CodeModel.ICustomAttribute[1];
				created[0] = attribute;
				m_parameterAttributes.Add(parameter, created);
			}
		}
		#endregion

		#region // Nested Types
		/// <summary>
		/// Values double as indexes into m_wellKnownTypes, whose size matches the ten members.
		/// </summary>
		private enum WellKnownType	:	int
		{
			Int16Type = 0,
			Int32Type = 1,
			StringType = 2,
			ObjectType = 3,
			TypeType = 4,
			ByteType = 5,
			BooleanType = 6,
			VoidType = 7,
			Int64Type = 8,
			CharType = 9,
		}
		/// <summary>
		/// Values index m_standardAssemblyReferences, which has two slots.
		/// </summary>
		private enum AssemblyKind	:	int
		{
			CoreAssembly = 0,
			SystemAssembly = 1,
		}
		private sealed partial class ModuleFileEntry
		{
				// FIELDS
			private string	m_name;
			/// <summary>
			/// Set through SetContainsMetadata by ReadFiles. GetModuleFileNames lists only entries
			/// where this is true.
			/// </summary>
			private bool	m_containsMetadata;
			/// <summary>
			/// Hash blob from the File row, copied onto each file resource that points at this
			/// entry.
			/// </summary>
			private byte[]	m_hashValue;

				// PROPERTIES
			public string Name
			{
				get
				{
					return	this.m_name;
				}
				set
				{
					this.m_name	=	value;
				}
			}
			public bool ContainsMetadata()
			{
				return	this.m_containsMetadata;
			}
			public byte[] HashValue
			{
				get
				{
					return	this.m_hashValue;
				}
				set
				{
					this.m_hashValue	=	value;
				}
			}
		}
		#endregion
	}
}
