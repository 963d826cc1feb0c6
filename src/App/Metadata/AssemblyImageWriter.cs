/*
 * Builds the metadata of a .NET module image (heaps plus the tables stream, in the layout of the
 * ECMA-335 metadata standard) from a Reflector code model. The constructor does all the gathering:
 * it first hands out TypeDef, Field, MethodDef, Property and Event tokens in one fixed walk over
 * the types. It then fills the per-table row lists, the string, user-string, blob and GUID heaps
 * and the method body buffer. References to other types and members get TypeRef, MemberRef,
 * TypeSpec and similar rows on first use, and hashtables map each key to its token so repeats
 * reuse it. Write must come after construction: it lays out the stream headers, copies the heaps,
 * then serialises every table using the index widths picked from the final heap and table sizes.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;
using OperandType = System.Reflection.Emit.OperandType;

namespace App.Metadata
{
	internal sealed partial class AssemblyImageWriter
	{
		#region Struct CustomAttributeRow

		/// <summary>
		/// One row per attribute instance: Parent and Type hold full tokens, and Value is a blob
		/// heap offset, or 0 when no blob was added.
		/// </summary>
		private struct CustomAttributeRow
		{
			public int Parent;
			public int Type;
			public int Value;
		}

		#endregion

		#region Struct DeclSecurityRow

		private struct DeclSecurityRow
		{
			public int Parent;
			public int PermissionSet;
		}

		#endregion

		#region Struct ModuleRow

		private struct ModuleRow
		{
			public short Generation;
			public int Name;
			public int Mvid;
			public int EncId;
			public int EncBaseId;
		}

		#endregion

		#region Struct TypeRefRow

		private struct TypeRefRow
		{
			public int ResolutionScope;
			public int Name;
			public int Namespace;
		}

		#endregion

		#region Struct TypeDefRow

		/// <summary>
		/// FieldList and MethodList hold the token of the type's first Field or MethodDef row; the
		/// run ends where the next type's run starts.
		/// </summary>
		private struct TypeDefRow
		{
			public int Flags;
			public int Name;
			public int Namespace;
			public int Extends;
			public int FieldList;
			public int MethodList;
		}

		#endregion

		#region Struct FieldRow

		private struct FieldRow
		{
			public ushort Flags;
			public int Name;
			public int Signature;
		}

		#endregion

		#region Struct MethodRow

		private struct MethodRow
		{
			/// <summary>
			/// Byte offset of the body inside methodBodies, not yet an RVA; WriteMethodTable adds
			/// baseRva, and a negative value is written as 0.
			/// </summary>
			public int Rva;
			public ushort ImplFlags;
			public ushort Flags;
			public int Name;
			public int Signature;
			public int ParamList;
		}

		#endregion

		#region Struct ParamRow

		private struct ParamRow
		{
			public ushort Sequence;
			public ushort Flags;
			public int Name;
		}

		#endregion

		#region Struct InterfaceImplRow

		private struct InterfaceImplRow
		{
			public int Class;
			public int Interface;
		}

		#endregion

		#region Struct MemberRefRow

		private struct MemberRefRow
		{
			public int Class;
			public int Name;
			public int Signature;
		}

		#endregion

		#region Struct ConstantRow

		private struct ConstantRow
		{
			public Reflector.CodeModel.Assembly.ElementType ElementType;
			public int Parent;
			public int Value;
		}

		#endregion

		#region Struct ClassLayoutRow

		private struct ClassLayoutRow
		{
			public ushort PackingSize;
			public uint ClassSize;
			public int Parent;
		}

		#endregion

		#region Struct FieldLayoutRow

		private struct FieldLayoutRow
		{
			public int Field;
			public int Offset;
		}

		#endregion

		#region Struct FieldMarshalRow

		private struct FieldMarshalRow
		{
			public int Field;
		}

		#endregion

		#region Struct EventMapRow

		private struct EventMapRow
		{
			public int Type;
			public int EventList;
		}

		#endregion

		#region Struct EventRow

		private struct EventRow
		{
			public ushort Flags;
			public int Name;
			public int EventType;
		}

		#endregion

		#region Struct PropertyMapRow

		private struct PropertyMapRow
		{
			public int Type;
			public int PropertyList;
		}

		#endregion

		#region Struct PropertyRow

		private struct PropertyRow
		{
			public ushort Flags;
			public int Name;
			public int Signature;
		}

		#endregion

		#region Struct MethodSemanticsRow

		private struct MethodSemanticsRow
		{
			public ushort Semantics;
			public int Method;
			public int Association;
		}

		#endregion

		#region Struct MethodImplRow

		private struct MethodImplRow
		{
			public int Class;
			public int MethodBody;
			public int MethodDeclaration;
		}

		#endregion

		#region Struct ModuleRefRow

		private struct ModuleRefRow
		{
			public int Name;
		}

		#endregion

		#region Struct TypeSpecRow

		private struct TypeSpecRow
		{
			public int Signature;
		}

		#endregion

		#region Struct GenericParamRow

		private struct GenericParamRow
		{
			public ushort Number;
			public int Flags;
			public int Owner;
			public int Name;
		}

		#endregion

		#region Struct ExportedTypeRow

		private struct ExportedTypeRow
		{
			public int Implementation;
			public int TypeDefId;
		}

		#endregion

		#region Struct ImplMapRow

		private struct ImplMapRow
		{
			public ushort Flags;
			public ushort ImportScope;
			public int MemberForwarded;
			public int ImportName;
		}

		#endregion

		#region Struct MethodSpecRow

		private struct MethodSpecRow
		{
			public int Method;
			public int Signature;
		}

		#endregion

		#region Struct GenericParamConstraintRow

		private struct GenericParamConstraintRow
		{
			public int Owner;
			public int Constraint;
		}

		#endregion

		#region Struct AssemblyRow

		private struct AssemblyRow
		{
			internal int HashAlgorithm;
			internal ushort MajorVersion;
			internal ushort MinorVersion;
			internal ushort BuildNumber;
			internal ushort RevisionNumber;
			internal int Flags;
			internal int PublicKey;
			internal int Name;
			internal int Culture;
		}

		#endregion

		#region Struct AssemblyRefRow

		private struct AssemblyRefRow
		{
			public ushort MajorVersion;
			public ushort MinorVersion;
			public ushort BuildNumber;
			public ushort RevisionNumber;
			public int Flags;
			public int PublicKey;
			public int Name;
			public int Culture;
			public int HashValue;
		}

		#endregion

		#region Struct FileRow

		private struct FileRow
		{
			public int Flags;
			public int Name;
			public int HashValue;
		}

		#endregion

		#region Struct ManifestResourceRow

		private struct ManifestResourceRow
		{
			public int Offset;
			public int Visibility;
			public int Name;
			public int Implementation;
		}

		#endregion

		#region Struct NestedClassRow

		private struct NestedClassRow
		{
			public int Nested;
			public int Enclosing;
		}

		#endregion

		#region Struct ConstantValue

		/// <summary>
		/// Output of fum for a literal: the element type and the raw bytes that AddConstant stores
		/// in the blob heap.
		/// </summary>
		private struct ConstantValue
		{
			public Reflector.CodeModel.Assembly.ElementType ElementType;
			public byte[] Value;
		}

		#endregion

		#region Instance Fields

		/// <summary>
		/// Set only when this module is the first module of its assembly, and null otherwise; a
		/// null value skips the Assembly row and the assembly-level attributes.
		/// </summary>
		private IAssembly assembly;
		private IModule module;
		/// <summary>
		/// Stays 0 unless AddMethodDeclaration meets the assembly's entry point while the module is
		/// the assembly's first.
		/// </summary>
		private int entryPointToken;
		/// <summary>
		/// Width in bytes (2 or 4) of a heap index in table rows; fixed at the end of the
		/// constructor, once every heap entry has been added.
		/// </summary>
		private int stringIndexSize;
		private int guidIndexSize;
		private int blobIndexSize;
		/// <summary>
		/// Write emits one row count for each set bit, in ascending table number, so the bits and
		/// the row lists must agree.
		/// </summary>
		private ulong validTables;
		private ulong sortedTables;
		/// <summary>
		/// One row list per table number (0 to 63); rows are boxed structs, so changing one means
		/// copying it out and storing it back.
		/// </summary>
		private IList[] tableRows;
		/// <summary>
		/// The four heaps, the embedded resource data and the method bodies grow as the constructor
		/// runs; offsets handed out earlier stay valid because data is only appended.
		/// </summary>
		private ResourceBuffer stringHeap = new ResourceBuffer();
		private ResourceBuffer userStringHeap = new ResourceBuffer();
		private ResourceBuffer blobHeap = new ResourceBuffer();
		private ResourceBuffer guidHeap = new ResourceBuffer();
		private ResourceBuffer resourceData = new ResourceBuffer();
		private ResourceBuffer methodBodies = new ResourceBuffer();
		/// <summary>
		/// Caches that map a value already written to its heap offset or index, so equal values
		/// share one heap entry.
		/// </summary>
		private Hashtable stringOffsets = new Hashtable();
		private Hashtable userStringOffsets = new Hashtable();
		private Hashtable guidIndexes = new Hashtable();
		/// <summary>
		/// Keyed by blob content, not by array reference, through the hash provider and comparer
		/// declared at the end of the class.
		/// </summary>
		private Hashtable blobOffsets = new Hashtable(256, new ByteArrayHashProvider(), new ByteArrayComparer());
		private Hashtable fileTokens = new Hashtable();
		/// <summary>
		/// Declaration lists in token order; a declaration's position plus one is its row number.
		/// </summary>
		private IList typeDeclarations = new ArrayList();
		private IList propertyDeclarations = new ArrayList();
		private IList eventDeclarations = new ArrayList();
		/// <summary>
		/// Maps from model objects to the tokens already issued; a missing key means no row exists
		/// yet.
		/// </summary>
		private Hashtable typeTokens = new Hashtable();
		private Hashtable fieldTokens = new Hashtable();
		/// <summary>
		/// Keys compare by reference through IdentityComparer, so two distinct method objects that
		/// are Equal still get separate tokens.
		/// </summary>
		private Hashtable methodTokens = new Hashtable(null, new IdentityComparer());
		private Hashtable propertyTokens = new Hashtable();
		private Hashtable eventTokens = new Hashtable();
		private Hashtable assemblyReferenceTokens = new Hashtable();
		private Hashtable moduleReferenceTokens = new Hashtable();
		private Hashtable typeReferenceTokens = new Hashtable();
		/// <summary>
		/// Keyed by the encoded signature bytes, so two type objects with the same signature share
		/// one TypeSpec row.
		/// </summary>
		private Hashtable typeSpecTokens = new Hashtable(256, new ByteArrayHashProvider(), new ByteArrayComparer());
		private Hashtable memberReferenceTokens = new Hashtable();
		private Hashtable methodSpecTokens = new Hashtable();
		private Hashtable standAloneSignatureTokens = new Hashtable();
		/// <summary>
		/// Major version in the high byte, minor in the low byte; Write emits them as two separate
		/// bytes.
		/// </summary>
		private ushort metadataVersion = 512;
		/// <summary>
		/// Row counts per table, read by GetTableIndexSize and GetCodedIndexSize to choose 2- or
		/// 4-byte indexes.
		/// </summary>
		private int[] rowCounts = new int[64];
		/// <summary>
		/// Cache of index widths: slots below 64 hold per-table sizes and higher slots hold
		/// coded-index sizes; 0 means not computed yet.
		/// </summary>
		private int[] indexSizes = new int[96];

		#endregion

		#region Type Initializers

		public AssemblyImageWriter(IModule module)
		{
			this.module = module;
			IAssembly owningAssembly = this.module.Assembly;

			// A module outside any assembly leaves assembly null; so does any module that is not
			// at position 0 of its assembly's module list.
			if (owningAssembly != null)
			{
				int moduleIndex = owningAssembly.Modules.IndexOf(this.module);
				assembly = moduleIndex == 0 ? owningAssembly : null;
			}

			// A leading zero byte reserves offset 0, so index 0 can mean "no string" or "no blob"
			// (AddBlob returns 0 for empty input); the GUID heap needs none because its indexes
			// start at 1.
			stringHeap.WriteByte(0);
			userStringHeap.WriteByte(0);
			blobHeap.WriteByte(0);

			string runtimeVersion = module.TargetRuntimeVersion;

			if (runtimeVersion != null && runtimeVersion[0] == 'v' && runtimeVersion[2] == '.')
			{
				// A runtime string such as "v2.0..." yields a major version of 2, which is shifted
				// into the high byte: 2 << 8 = 512. Only a single-digit major version is parsed,
				// and later runtimes keep the 2.0 tables schema.
				metadataVersion = (ushort) Math.Min((runtimeVersion[1] - 48) << 8, 512);
			}

			validTables = 0;
			// The Sorted bitmask written by Write depends only on whether the metadata version is
			// at least 257.
			sortedTables = (ulong) (metadataVersion >= 257 ? 24190111578624L : 2199879023104L);
			tableRows = new IList[64];

			for (int table = 0; table < tableRows.Length; table++)
			{
				tableRows[table] = new ArrayList();
			}

			// Order matters: declarations must hold tokens before any table refers to them;
			// BuildFileTable fills fileTokens that BuildManifestResourceTable reads; and method
			// rows from BuildTypeDefinitionTable must exist before
			// BuildCustomAttributesAndMethodBodies sets their RVAs.
			CollectDeclarations(this.module);
			BuildFileTable();
			BuildMethodImplTable();
			BuildMethodSemanticsTable();
			BuildNestedClassTable();
			BuildTypeDefinitionTable();
			BuildPropertyMapTable();
			BuildEventMapTable();
			BuildCustomAttributesAndMethodBodies();
			BuildManifestResourceTable();
			BuildAssemblyTable();
			// Widths are chosen only after all heaps are filled: a heap of 65536 bytes or more
			// needs 4-byte indexes, so entries added after this point could leave a width too
			// small.
			stringIndexSize = stringHeap.Length >= 65536 ? 4 : 2;
			guidIndexSize = guidHeap.Length >= 65536 ? 4 : 2;
			blobIndexSize = blobHeap.Length >= 65536 ? 4 : 2;
			fsu(fta());
			fsu(ftb());
			fsu(BlobHeap);
			fsu(ftd());
		}

		#endregion

		#region Instance Methods

		/// <summary>
		/// Writes the metadata from the stream header count onward; offset is the stream position
		/// of that count and baseRva is added to each method body offset.
		/// </summary>
		public void Write(Stream stream, int offset, int baseRva)
		{
			StreamHeader[] headers = new StreamHeader[5];
			// The header count goes out as a little-endian 16-bit value: 5 gives bytes 5 and 0.
			stream.WriteByte((byte) (headers.Length & 255));
			stream.WriteByte((byte) (headers.Length >> 8));
			offset += 2;

			headers[0] = new StreamHeader(Resources2.StringTable.adu(56435), fta().Length);
			headers[1] = new StreamHeader(Resources2.StringTable.adu(56448), ftb().Length);
			headers[2] = new StreamHeader(Resources2.StringTable.adu(56462), BlobHeap.Length);
			headers[3] = new StreamHeader(Resources2.StringTable.adu(56453), ftd().Length);
			headers[4] = new StreamHeader(Resources2.StringTable.adu(56430), fsw());

			// Each header's own size (from ggl) is added first, so the first stream's data begins
			// just after the last header.
			for (int index = 0; index < headers.Length; index++)
			{
				offset += headers[index].ggl();
			}

			headers[0].Offset = offset;
			// Each stream starts where the previous one ends, passed through fsv before use.
			headers[1].Offset = fsv(headers[0].Offset + headers[0].Length);
			headers[2].Offset = fsv(headers[1].Offset + headers[1].Length);
			headers[3].Offset = fsv(headers[2].Offset + headers[2].Length);
			headers[4].Offset = fsv(headers[3].Offset + headers[3].Length);

			// Headers must be written with their final offsets before any heap data, since readers
			// find the streams through them.
			for (int index = 0; index < headers.Length; index++)
			{
				headers[index].Write(stream);
			}

			fta().WriteTo(stream);
			ftb().WriteTo(stream);
			BlobHeap.WriteTo(stream);
			ftd().WriteTo(stream);

			ResourceBuffer tables = new ResourceBuffer();
			// Bit 1 marks 4-byte string indexes, 2 GUID and 4 blob: a string heap and a blob heap
			// both of 65536 bytes or more give 1 | 4 = 5.
			byte heapSizes = (byte) ((stringIndexSize == 4 ? 1 : 0) | (guidIndexSize == 4 ? 2 : 0) | (blobIndexSize == 4 ? 4 : 0));
			// Tables stream prefix: a reserved 32-bit zero, major and minor version, heap size
			// flags, a reserved byte, then the Valid and Sorted bitmasks.
			tables.WriteInt32(0);
			tables.WriteByte((byte) (metadataVersion >> 8));
			tables.WriteByte((byte) (metadataVersion & 255));
			tables.WriteByte(heapSizes);
			tables.WriteByte(0);
			tables.WriteUInt64(validTables);
			tables.WriteUInt64(sortedTables);

			// Row counts appear only for tables whose Valid bit is set, so a reader can match each
			// count to its table by bit position.
			for (int table = 0; table < tableRows.Length; table++)
			{
				if (((validTables >> table) & 1) != 0)
				{
					tables.WriteInt32(tableRows[table].Count);
				}
			}

			// Tables must be written in ascending table number, the same order as the row counts;
			// the remaining writers continue that sequence.
			WriteModuleTable(tables);
			WriteTypeRefTable(tables);
			WriteTypeDefTable(tables);
			WriteFieldTable(tables);
			WriteMethodTable(tables, baseRva);
			WriteParamTable(tables);
			WriteInterfaceImplTable(tables);
			WriteMemberRefTable(tables);
			WriteConstantTable(tables);
			WriteCustomAttributeTable(tables);
			WriteDeclSecurityTable(tables);
			WriteClassLayoutTable(tables);
			fxc(tables);
			fxd(tables);
			fxe(tables);
			fxf(tables);
			fxg(tables);
			fxh(tables);
			fxi(tables);
			fxj(tables);
			fxk(tables);
			fxl(tables);
			fxm(tables);
			fxn(tables, baseRva);
			fxo(tables);
			fxp(tables);
			fxq(tables);
			fxr(tables);
			fxs(tables);
			fxt(tables);
			fxu(tables);
			fxv(tables);
			fxw(tables);
			tables.WriteTo(stream);
		}

		#endregion

		#region Private Methods

		private ResourceBuffer BlobHeap
		{
			get { return blobHeap; }
		}

		/// <summary>
		/// Bytes taken by a table whose rows are rowSize bytes each: 10 rows of 6 bytes give 60.
		/// </summary>
		private int GetTableSize(int table, int rowSize)
		{
			return tableRows[table].Count*rowSize;
		}

		private int GetStringIndexSize()
		{
			return stringIndexSize;
		}

		private int GetGuidIndexSize()
		{
			return guidIndexSize;
		}

		private int GetBlobIndexSize()
		{
			return blobIndexSize;
		}

		/// <summary>
		/// A table index fits in 2 bytes while the table has at most 65535 rows, otherwise 4; the
		/// answer is cached in indexSizes.
		/// </summary>
		private int GetTableIndexSize(int table)
		{
			int size = indexSizes[table];

			if (size == 0)
			{
				size = rowCounts[table] <= 65535 ? 2 : 4;
				indexSizes[table] = size;
			}

			return size;
		}

		/// <summary>
		/// A coded index stores the row number shifted left past the tag bits, so the largest table
		/// it can point to is scaled before the 65535 test.
		/// </summary>
		private int GetCodedIndexSize(int codedIndex)
		{
			int size = indexSizes[codedIndex];

			if (size == 0)
			{
				int[] tables = CodedIndexHelper.GetCodedIndexTables(codedIndex);
				int maxRows = 0;

				for (int index = 0; index < tables.Length; index++)
				{
					// Table number 112 is skipped because rowCounts has only 64 slots; any other
					// entry contributes its row count to the maximum.
					if (tables[index] != 112 && maxRows < rowCounts[tables[index]])
					{
						maxRows = rowCounts[tables[index]];
					}
				}

				// If the tag takes 2 bits and the largest table has 20000 rows, 20000 << 2 = 80000
				// exceeds 65535, so 4-byte indexes are chosen.
				maxRows <<= CodedIndexHelper.GetCodedIndexBits(tables.Length);

				size = indexSizes[codedIndex] = maxRows <= 65535 ? 2 : 4;
			}

			return size;
		}

		/// <summary>
		/// Adds a string to the user-string heap once and returns its heap offset; an equal string
		/// later returns the first offset.
		/// </summary>
		private int AddUserString(string value)
		{
			object offset = userStringOffsets[value];

			if (offset == null)
			{
				offset = userStringHeap.Position;
				userStringOffsets.Add(value, offset);
				// The length prefix counts UTF-16 bytes plus one trailing flag byte: "ab" gives 2
				// * 2 + 1 = 5, then bytes a, 0, b, 0 and the flag.
				userStringHeap.WriteCompressedInt((value.Length*2) + 1);
				byte special = 0;
				char[] characters = value.ToCharArray();

				for (int index = 0; index < characters.Length; index++)
				{
					char character = characters[index];
					userStringHeap.WriteUInt16(character);

					// The trailing byte becomes 1 if any character is above 128 or is one of the
					// characters listed in the switch, and stays 0 otherwise.
					if (character > 128)
					{
						special = 1;
						continue;
					}

					switch (character)
					{
						case '\u0001':
						case '\u0002':
						case '\u0003':
						case '\u0004':
						case '\u0005':
						case '\u0006':
						case '\n':
						case '\u000b':
						case '\u000e':
						case '\u000f':
						case '\u0010':
						case '\u0011':
						case '\u0012':
						case '\u0013':
						case '\u0014':
						case '\u0015':
						case '\u0016':
						case '\u0017':
						case '\u0018':
						case '\u0019':
						case '\u001a':
						case '\u001b':
						case '\u001c':
						case '\u001d':
						case '\u001e':
						case '\u001f':
						case '\'':
						case '-':
							special = 1;
							break;
					}
				}

				userStringHeap.WriteByte(special);
			}

			return (int) offset;
		}

		/// <summary>
		/// Returns a 1-based GUID index, or 0 for Guid.Empty, which is never written to the heap.
		/// </summary>
		private int AddGuid(Guid value)
		{
			if (!value.Equals(Guid.Empty))
			{
				object index = guidIndexes[value];

				if (index == null)
				{
					// Each GUID takes 16 bytes, so index = position / 16 + 1: the first GUID gets
					// 1 and one written at position 32 gets 3.
					index = (guidHeap.Position >> 4) + 1;
					byte[] bytes = value.ToByteArray();
					guidHeap.WriteBytes(bytes);
					guidIndexes.Add(value, index);
				}

				return (int) index;
			}

			return 0;
		}

		/// <summary>
		/// Returns the blob heap offset of the length-prefixed bytes, or 0 for null or empty input;
		/// equal content is written only once.
		/// </summary>
		private int AddBlob(byte[] value)
		{
			if (value != null && value.Length != 0)
			{
				object offset = blobOffsets[value];

				if (offset == null)
				{
					offset = blobHeap.Position;
					blobHeap.WriteCompressedInt(value.Length);
					blobHeap.WriteBytes(value);
					blobOffsets.Add(value, offset);

					return (int) offset;
				}

				return (int) offset;
			}

			return 0;
		}

		/// <summary>
		/// Stores a resource as a 32-bit length plus the bytes, padded to a 4-byte boundary, and
		/// returns where it begins: 5 bytes at offset 0 take 9 bytes, padded to 12, so the next one
		/// starts at 12.
		/// </summary>
		private int AddResource(byte[] value)
		{
			int offset = resourceData.Position;
			resourceData.WriteInt32(value.Length);
			resourceData.WriteBytes(value);

			while (resourceData.Position%4 != 0)
			{
				resourceData.WriteByte(0);
			}

			return offset;
		}

		/// <summary>
		/// Only the module being written can be a target: the first call adds its single Module
		/// row, another module throws, and the token is always 1.
		/// </summary>
		private int GetModuleToken(IModule target)
		{
			if (tableRows[0].Count == 0)
			{
				if ((object) module == (object) target)
				{
					ModuleRow row = new ModuleRow();
					row.Generation = 0;
					row.Name = ftl(target.Name);
					row.Mvid = AddGuid(target.Version);
					row.EncId = 0;
					row.EncBaseId = 0;
					fte(0, row);
				}
				else
				{
					throw new NotSupportedException();
				}
			}

			return 1;
		}

		/// <summary>
		/// Finds the module's own reference with this name and returns its ModuleRef token; an
		/// unknown name throws.
		/// </summary>
		private int GetModuleReferenceToken(string name)
		{
			foreach (IModuleReference moduleReference in module.ModuleReferences)
			{
				if (name == moduleReference.Name)
				{
					return GetModuleReferenceToken(moduleReference);
				}
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns the TypeDef token given in AddTypeDeclaration, or -1 when the type is not
		/// declared in this module.
		/// </summary>
		private int GetTypeDefinitionToken(IType type)
		{
			object token = typeTokens[type];

			if (token == null)
			{
				return -1;
			}

			return (int) token;
		}

		/// <summary>
		/// Encodes the type's signature with fve and reuses a TypeSpec row whose bytes are
		/// identical; otherwise adds row number Count + 1 to table 27.
		/// </summary>
		private int GetTypeSpecToken(IType type)
		{
			ResourceBuffer signature = new ResourceBuffer();
			fve(type, false, signature);
			byte[] blob = signature.ToArray();
			object token = typeSpecTokens[blob];

			if (token == null)
			{
				int index = typeSpecTokens.Count;
				TypeSpecRow row = new TypeSpecRow();
				row.Signature = AddBlob(blob);
				fte(27, row);
				// 452984832 is 0x1B000000: the table number 27 in the high byte and the row number
				// below it, so the first TypeSpec gets 0x1B000001.
				token = 452984832 | (index + 1);
				typeSpecTokens.Add(blob, token);
			}

			return (int) token;
		}

		/// <summary>
		/// The reference is resolved to its declaration, which is the key methodTokens uses; -1
		/// means the method is not declared here.
		/// </summary>
		private int GetMethodDefinitionToken(IMethodReference method)
		{
			IMethodDeclaration declaration = method.Resolve();
			object token = methodTokens[declaration];

			if (token == null)
			{
				return -1;
			}

			return (int) token;
		}

		/// <summary>
		/// Adds an AssemblyRef row on first sight of the reference; a missing version leaves all
		/// four version parts 0.
		/// </summary>
		private int GetAssemblyReferenceToken(IAssemblyReference assemblyReference)
		{
			object token = assemblyReferenceTokens[assemblyReference];

			if (token == null)
			{
				AssemblyRefRow row = new AssemblyRefRow();
				row.Name = ftl(assemblyReference.Name);
				row.Culture = ftl(assemblyReference.Culture);

				if (assemblyReference.Version != null)
				{
					row.MajorVersion = (ushort) assemblyReference.Version.Major;
					row.MinorVersion = (ushort) assemblyReference.Version.Minor;
					row.BuildNumber = (ushort) assemblyReference.Version.Build;
					row.RevisionNumber = (ushort) assemblyReference.Version.Revision;
				}

				// A full public key is stored with flag bit 1 set; when only the key token is
				// present it is stored with the flag left clear.
				if (assemblyReference.PublicKey != null && assemblyReference.PublicKey.Length != 0)
				{
					row.PublicKey = AddBlob(assemblyReference.PublicKey);
					row.Flags = row.Flags | 1;
				}
				else if (assemblyReference.PublicKeyToken != null && assemblyReference.PublicKeyToken.Length != 0)
				{
					row.PublicKey = AddBlob(assemblyReference.PublicKeyToken);
				}

				row.HashValue = AddBlob(assemblyReference.HashValue);
				fte(35, row);
				// Count is read before the Add below, so the first reference gets row 1 and token
				// 587202560 | 1 (0x23000001, table 35).
				int index = assemblyReferenceTokens.Count;
				token = 587202560 | (index + 1);
				assemblyReferenceTokens.Add(assemblyReference, token);
			}

			return (int) token;
		}

		private int GetModuleReferenceToken(IModuleReference moduleReference)
		{
			object token = moduleReferenceTokens[moduleReference];

			if (token == null)
			{
				ModuleRefRow row = new ModuleRefRow();
				row.Name = ftl(moduleReference.Name);
				fte(26, row);
				int index = moduleReferenceTokens.Count;
				// 436207616 is 0x1A000000, matching table 26 where the row was just added.
				token = 436207616 | (index + 1);
				moduleReferenceTokens.Add(moduleReference, token);
			}

			return (int) token;
		}

		/// <summary>
		/// Adds a TypeRef row the first time this reference is seen; its resolution scope is
		/// resolved first, which may add a TypeRef for an enclosing type, a ModuleRef or an
		/// AssemblyRef.
		/// </summary>
		private int GetTypeReferenceToken(ITypeReference typeReference)
		{
			object token = typeReferenceTokens[typeReference];

			if (token == null)
			{
				TypeRefRow row = new TypeRefRow();
				row.ResolutionScope = GetResolutionScopeToken(typeReference.Owner);
				row.Namespace = ftl(typeReference.Namespace);
				string name;

				// A generic type's stored name is its base name, the separator string and the
				// argument count, so a name with two arguments ends in "2".
				if (typeReference.GenericArguments.Count != 0)
				{
					name = typeReference.Name + Resources2.StringTable.adu(31489) +
					       typeReference.GenericArguments.Count.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					name = typeReference.Name;
				}

				row.Name = ftl(name);
				fte(1, row);
				int index = typeReferenceTokens.Count;
				// 16777216 is 0x01000000, the TypeRef table number (1) in the high byte.
				token = 16777216 | (index + 1);
				typeReferenceTokens.Add(typeReference, token);
			}

			return (int) token;
		}

		/// <summary>
		/// Adds a MemberRef for a method: the class column comes from GetTypeToken, so it may be a
		/// TypeDef, TypeRef or TypeSpec token.
		/// </summary>
		private int GetMethodMemberReferenceToken(IMethodReference method)
		{
			object token = memberReferenceTokens[method];

			if (token == null)
			{
				MemberRefRow row = new MemberRefRow();
				row.Class = GetTypeToken(method.DeclaringType);
				row.Signature = AddBlob(fuj(method));
				row.Name = ftl(method.Name);
				fte(10, row);
				int index = memberReferenceTokens.Count;
				// MemberRef tokens use table 10 (0x0A000000); field references share
				// memberReferenceTokens, so both kinds are numbered in one sequence.
				token = 167772160 | (index + 1);
				memberReferenceTokens.Add(method, token);
			}

			return (int) token;
		}

		/// <summary>
		/// A method declared in this module yields its MethodDef token; otherwise a non-generic
		/// call or one without arguments gets a MemberRef, and an instantiated generic method gets
		/// a MethodSpec.
		/// </summary>
		private int GetMethodToken(IMethodReference method)
		{
			if (IsLocalType(method.DeclaringType))
			{
				int token = GetMethodDefinitionToken(method);

				if (token != -1)
				{
					return token;
				}
			}

			if (method.GenericMethod == null || method.GenericArguments.Count == 0)
			{
				return GetMethodMemberReferenceToken(method);
			}

			return GetMethodSpecToken(method);
		}

		/// <summary>
		/// Builds a MethodSpec whose signature is the lead byte 10 (0x0A), the argument count and
		/// each argument type, and points it at the token of the uninstantiated method.
		/// </summary>
		private int GetMethodSpecToken(IMethodReference method)
		{
			object token = methodSpecTokens[method];

			if (token == null)
			{
				int index = methodSpecTokens.Count;
				MethodSpecRow row = new MethodSpecRow();
				row.Method = GetMethodToken(method.GenericMethod);
				ResourceBuffer signature = new ResourceBuffer();
				signature.WriteByte(10);
				signature.WriteCompressedInt(method.GenericArguments.Count);

				for (int argument = 0; argument < method.GenericArguments.Count; argument++)
				{
					fve(method.GenericArguments[argument], false, signature);
				}

				row.Signature = AddBlob(signature.ToArray());
				fte(43, row);
				token = 721420288 | (index + 1);
				methodSpecTokens.Add(method, token);
			}

			return (int) token;
		}

		/// <summary>
		/// Returns the Field token issued in AddFieldDeclaration, or -1 if the field is not
		/// declared here.
		/// </summary>
		private int GetFieldDefinitionToken(IFieldReference field)
		{
			object token = fieldTokens[field];

			if (token == null)
			{
				return -1;
			}

			return (int) token;
		}

		/// <summary>
		/// Field MemberRef signatures come from GetFieldSignature; the row gets the next number in
		/// the MemberRef sequence shared with methods.
		/// </summary>
		private int GetFieldMemberReferenceToken(IFieldReference field)
		{
			object token = memberReferenceTokens[field];

			if (token == null)
			{
				MemberRefRow row = new MemberRefRow();
				row.Class = GetTypeToken(field.DeclaringType);
				row.Name = ftl(field.Name);
				row.Signature = AddBlob(GetFieldSignature(field));
				fte(10, row);
				int index = memberReferenceTokens.Count;
				token = 167772160 | (index + 1);
				memberReferenceTokens.Add(field, token);
			}

			return (int) token;
		}

		/// <summary>
		/// A local field definition wins; any other field is referenced through a MemberRef.
		/// </summary>
		private int GetFieldToken(IFieldReference field)
		{
			int token = GetFieldDefinitionToken(field);

			if (token != -1)
			{
				return token;
			}

			return GetFieldMemberReferenceToken(field);
		}

		/// <summary>
		/// Returns the Property token given in AddPropertyDeclaration, or -1 if none exists.
		/// </summary>
		private int GetPropertyToken(IPropertyReference property)
		{
			object token = propertyTokens[property];

			if (token == null)
			{
				return -1;
			}

			return (int) token;
		}

		/// <summary>
		/// Resolves the operand of a token-loading instruction: types and fields are accepted, and
		/// anything else throws.
		/// </summary>
		private int GetMemberToken(object value)
		{
			IType type = value as IType;

			if (type != null)
			{
				return GetTypeToken(type);
			}

			IFieldReference field = value as IFieldReference;

			if (field != null)
			{
				return GetFieldToken(field);
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// Order of preference: TypeDef token, then TypeRef for a plain reference (GenericType
		/// null), then TypeSpec for anything else, such as a generic instance.
		/// </summary>
		private int GetTypeToken(IType type)
		{
			int token = GetTypeDefinitionToken(type);

			if (token != -1)
			{
				return token;
			}

			ITypeReference typeReference = type as ITypeReference;

			if (typeReference != null && typeReference.GenericType == null)
			{
				return GetTypeReferenceToken(typeReference);
			}

			return GetTypeSpecToken(type);
		}

		/// <summary>
		/// Maps the owner of a type reference to a resolution-scope token: an enclosing type
		/// reference, this module, a module reference or an assembly reference; an assembly owner
		/// or an unknown kind throws.
		/// </summary>
		private int GetResolutionScopeToken(object owner)
		{
			ITypeReference typeReference = owner as ITypeReference;

			if (typeReference != null)
			{
				return GetTypeReferenceToken(typeReference);
			}

			IModule ownerModule = owner as IModule;

			if (ownerModule != null)
			{
				return GetModuleToken(ownerModule);
			}

			IModuleReference moduleReference = owner as IModuleReference;

			if (moduleReference != null)
			{
				return GetModuleReferenceToken(moduleReference);
			}

			IAssembly ownerAssembly = owner as IAssembly;

			if (ownerAssembly != null)
			{
				throw new NotSupportedException();
			}

			IAssemblyReference assemblyReference = owner as IAssemblyReference;

			if (assemblyReference != null)
			{
				return GetAssemblyReferenceToken(assemblyReference);
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// A declaration is local when its owning module is this module, directly or through its
		/// chain of enclosing types.
		/// </summary>
		private bool IsLocalType(IType type)
		{
			ITypeDeclaration typeDeclaration = type as ITypeDeclaration;

			if (typeDeclaration != null)
			{
				IModule ownerModule = typeDeclaration.Owner as IModule;

				if (ownerModule != null && ownerModule.Equals(module))
				{
					return true;
				}

				ITypeDeclaration declaringType = typeDeclaration.Owner as ITypeDeclaration;

				if (declaringType != null)
				{
					return IsLocalType(declaringType);
				}
			}

			ITypeReference typeReference = type as ITypeReference;

			// A reference into the assembly being written is resolved and tested as a declaration;
			// since assembly is null for every module but the first, this branch only matches
			// there.
			if (typeReference != null)
			{
				IAssemblyReference assemblyReference = typeReference.Owner as IAssemblyReference;

				if (assemblyReference != null && assemblyReference.Equals(assembly))
				{
					return IsLocalType(typeReference.Resolve());
				}
			}

			return false;
		}

		/// <summary>
		/// A field signature is the lead byte 6 followed by the field type as encoded by fve.
		/// </summary>
		private byte[] GetFieldSignature(IFieldReference field)
		{
			ResourceBuffer signature = new ResourceBuffer();
			signature.WriteByte(6);
			fve(field.FieldType, false, signature);

			return signature.ToArray();
		}

		/// <summary>
		/// Appends one method body to methodBodies: a tiny or fat header, the encoded IL, 4-byte
		/// padding and an optional exception-handler section.
		/// </summary>
		private void WriteMethodBody(IMethodBody body)
		{
			IVariableDeclarationCollection locals = body.LocalVariables;
			IInstructionCollection instructions = body.Instructions;
			IExceptionHandlerCollection handlers = body.ExceptionHandlers;
			bool initLocals = body.InitializeLocalVariables;
			int maxStack = body.MaxStack;

			// A body with handlers gets a max stack of at least 1, since a handler begins with the
			// exception object on the stack.
			if (maxStack == 0 && handlers.Count > 0)
			{
				maxStack = 1;
			}

			// A completely empty body with default settings becomes a single header byte 0, padded
			// to 4 bytes.
			if (maxStack == 8)
			{
				if (initLocals && locals.Count == 0 && handlers.Count == 0 && instructions.Count == 0)
				{
					methodBodies.WriteByte(0);

					while (methodBodies.Position%4 != 0)
					{
						methodBodies.WriteByte(0);
					}

					return;
				}
			}

			ResourceBuffer code = new ResourceBuffer();

			for (int index = 0; index < instructions.Count; index++)
			{
				IInstruction instruction = instructions[index];
				ushort opCode = (ushort) instruction.Code;

				// Two-byte opcodes carry 0xFE in their high byte (mask 65024 = 0xFE00); that byte
				// is written first, then the low byte.
				if ((opCode & 65024) == 65024)
				{
					code.WriteByte(254);
				}

				code.WriteByte((byte) (opCode & 255));

				// StatusCodes.goj maps the opcode to its operand kind, which decides how
				// instruction.Value is encoded.
				switch ((OperandType) StatusCodes.goj(opCode))
				{
					case OperandType.InlineNone:
						break;

					// Value is an absolute code offset; branches store it relative to the end of
					// the operand, e.g. br.s whose operand sits at position 1 with target 10
					// writes 10 - 1 - 1 = 8, and 2 + 8 = 10.
					case OperandType.ShortInlineBrTarget:
						code.WriteSByte((sbyte) ((int) instruction.Value - code.Position - 1));
						break;

					// Same rule with a 4-byte operand: target minus the operand position minus 4.
					case OperandType.InlineBrTarget:
						code.WriteInt32((int) instruction.Value - code.Position - 4);
						break;

					case OperandType.ShortInlineI:
						code.WriteSByte((sbyte) instruction.Value);
						break;

					case OperandType.InlineI:
						code.WriteInt32((int) instruction.Value);
						break;

					case OperandType.InlineI8:
						code.WriteInt64((long) instruction.Value);
						break;

					case OperandType.ShortInlineR:
						code.WriteSingle((float) instruction.Value);
						break;

					case OperandType.InlineR:
						code.WriteDouble((double) instruction.Value);
						break;

					// The user string's heap offset is ORed with 0x70000000 to form the token the
					// instruction carries.
					case OperandType.InlineString:
						code.WriteInt32(AddUserString((string) instruction.Value) | 1879048192);
						break;

					case OperandType.ShortInlineVar:
						code.WriteByte((byte) (int) instruction.Value);
						break;

					case OperandType.InlineVar:
						code.WriteUInt16((ushort) (int) instruction.Value);
						break;

					case OperandType.InlineSig:
						throw new NotSupportedException();

					case OperandType.InlineMethod:
						code.WriteInt32(GetMethodToken((IMethodReference) instruction.Value));
						break;

					case OperandType.InlineField:
						code.WriteInt32(GetFieldToken((IFieldReference) instruction.Value));
						break;

					case OperandType.InlineType:
						code.WriteInt32(GetTypeToken((IType) instruction.Value));
						break;

					case OperandType.InlineTok:
						code.WriteInt32(GetMemberToken(instruction.Value));
						break;

					// Switch targets are relative to the end of the whole jump table: count
					// written at 1 to 4 with 2 targets gives nextInstruction 5 + 8 = 13, so a
					// target of 20 becomes 7.
					case OperandType.InlineSwitch:
						int[] targets = (int[]) instruction.Value;
						code.WriteInt32(targets.Length);
						int nextInstruction = code.Position + 4*targets.Length;

						for (int target = 0; target < targets.Length; target++)
						{
							code.WriteInt32(targets[target] - nextInstruction);
						}

						break;

					case OperandType.InlinePhi:
						throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture,
						                                              Resources2.StringTable.adu(56736),
						                                              Resources2.StringTable.adu(56773)));

					default:
						throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture,
						                                              Resources2.StringTable.adu(56786),
						                                              opCode.ToString(Resources2.StringTable.adu(31724))));
				}
			}

			byte[] codeBytes = code.ToArray();

			// The tiny header holds the code size in its upper 6 bits, so it is only used for code
			// under 64 bytes with max stack 8, zero-initialised locals, no locals and no handlers:
			// 10 bytes give (10 << 2) | 2 = 42.
			if (maxStack == 8 && initLocals && locals.Count == 0 && handlers.Count == 0 && codeBytes.Length < 64)
			{
				byte tinyHeader = (byte) ((codeBytes.Length << 2) | 2);
				methodBodies.WriteByte(tinyHeader);
			}
			else
			{
				// Fat header: flags 3 plus 16 for zero-initialised locals and 8 when an extra data
				// section follows; the second byte 48 gives the 12-byte header size, then max
				// stack, code size and the token from fuo for the locals.
				byte flags = 3;

				if (initLocals)
				{
					flags |= 16;
				}

				if (handlers.Count > 0)
				{
					flags |= 8;
				}

				methodBodies.WriteByte(flags);
				methodBodies.WriteByte(48);
				methodBodies.WriteUInt16((ushort) maxStack);
				methodBodies.WriteInt32(codeBytes.Length);
				methodBodies.WriteInt32(fuo(locals));
			}

			methodBodies.WriteBytes(codeBytes);

			// The extra data section must begin on a 4-byte boundary, and the next body stays
			// aligned as well.
			while (methodBodies.Position%4 != 0)
			{
				methodBodies.WriteByte(0);
			}

			if (handlers.Count > 0)
			{
				bool fatFormat = false;

				for (int index = 0; index < handlers.Count; index++)
				{
					IExceptionHandler handler = handlers[index];

					// Small clauses hold 16-bit offsets and 8-bit lengths, so any wider value
					// forces the fat form for the whole section.
					if (handler.TryOffset > 65535 || handler.TryLength > 255 || handler.HandlerOffset > 65535 ||
					    handler.HandlerLength > 255)
					{
						fatFormat = true;
					}
				}

				// The small section's size must fit in one byte: 20 handlers give 20 * 12 + 4 =
				// 244, while 21 give 256 and switch to the fat form.
				if ((handlers.Count*12) + 4 > 255)
				{
					fatFormat = true;
				}

				if (fatFormat)
				{
					// Fat section: kind byte 65 and a 3-byte size, low byte first then the next
					// two bytes; 3 handlers give 3 * 24 + 4 = 76, written as 76 and 0.
					int sectionSize = (handlers.Count*24) + 4;
					methodBodies.WriteByte(65);
					methodBodies.WriteByte((byte) (sectionSize & 255));
					methodBodies.WriteInt16((short) ((sectionSize >> 8) & 65535));
				}
				else
				{
					int sectionSize = (handlers.Count*12) + 4;
					methodBodies.WriteByte(1);
					methodBodies.WriteByte((byte) sectionSize);
					methodBodies.WriteInt16(0);
				}

				for (int index = 0; index < handlers.Count; index++)
				{
					IExceptionHandler handler = handlers[index];
					byte kind = 0;

					// Clause kinds: 0 catch, 1 filter, 2 finally, 4 fault; any other handler type
					// keeps 0.
					switch (handler.Type)
					{
						case ExceptionHandlerType.Catch:
							kind = 0;
							break;

						case ExceptionHandlerType.Filter:
							kind = 1;
							break;

						case ExceptionHandlerType.Finally:
							kind = 2;
							break;

						case ExceptionHandlerType.Fault:
							kind = 4;
							break;
					}

					if (fatFormat)
					{
						methodBodies.WriteInt32(kind);
						methodBodies.WriteInt32(handler.TryOffset);
						methodBodies.WriteInt32(handler.TryLength);
						methodBodies.WriteInt32(handler.HandlerOffset);
						methodBodies.WriteInt32(handler.HandlerLength);
					}
					else
					{
						methodBodies.WriteInt16(kind);
						methodBodies.WriteUInt16((ushort) handler.TryOffset);
						methodBodies.WriteByte((byte) handler.TryLength);
						methodBodies.WriteUInt16((ushort) handler.HandlerOffset);
						methodBodies.WriteByte((byte) handler.HandlerLength);
					}

					// The last clause field holds the catch type token, the filter code offset, or
					// 0 for finally and fault.
					switch (handler.Type)
					{
						case ExceptionHandlerType.Catch:
							methodBodies.WriteInt32(GetTypeToken(handler.CatchType));
							break;

						case ExceptionHandlerType.Filter:
							methodBodies.WriteInt32(handler.FilterOffset);
							break;

						case ExceptionHandlerType.Finally:
						case ExceptionHandlerType.Fault:
							methodBodies.WriteInt32(0);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Heap indexes are written at the width chosen in the constructor, so they must not be
		/// written before those widths are set.
		/// </summary>
		private void WriteStringIndex(int index, ResourceBuffer buffer)
		{
			if (stringIndexSize == 2)
			{
				buffer.WriteUInt16((ushort) index);
			}
			else
			{
				buffer.WriteUInt32((uint) index);
			}
		}

		private void WriteBlobIndex(int index, ResourceBuffer buffer)
		{
			if (blobIndexSize == 2)
			{
				buffer.WriteUInt16((ushort) index);
			}
			else
			{
				buffer.WriteUInt32((uint) index);
			}
		}

		/// <summary>
		/// Hands out tokens in a fixed order: all types first, then for each type in token order
		/// its fields, methods, properties and events, so each type's members get consecutive row
		/// numbers.
		/// </summary>
		private void CollectDeclarations(IModule target)
		{
			foreach (ITypeDeclaration type in target.Types)
			{
				AddTypeDeclaration(type);
			}

			foreach (ITypeDeclaration type in typeDeclarations)
			{
				foreach (IFieldDeclaration field in type.Fields)
				{
					AddFieldDeclaration(field);
				}

				foreach (IMethodDeclaration method in type.Methods)
				{
					AddMethodDeclaration(method);
				}

				foreach (IPropertyDeclaration property in type.Properties)
				{
					AddPropertyDeclaration(property);
				}

				foreach (IEventDeclaration eventDeclaration in type.Events)
				{
					AddEventDeclaration(eventDeclaration);
				}
			}
		}

		/// <summary>
		/// Local types a type depends on (its declaring type, base type and interfaces) are added
		/// first and get lower TypeDef rows; nested types are added right after their enclosing
		/// type.
		/// </summary>
		private void AddTypeDeclaration(ITypeDeclaration type)
		{
			if (!typeTokens.Contains(type))
			{
				ITypeReference declaringType = type.Owner as ITypeReference;

				if (declaringType != null)
				{
					AddTypeDeclaration(declaringType.Resolve());
				}

				ITypeReference baseType = type.BaseType;

				if (baseType != null && IsLocalType(baseType))
				{
					AddTypeDeclaration(baseType.Resolve());
				}

				foreach (ITypeReference interfaceType in type.Interfaces)
				{
					if (IsLocalType(interfaceType))
					{
						AddTypeDeclaration(interfaceType.Resolve());
					}
				}
			}

			// The type is checked again because the recursive calls above may already have added
			// it.
			if (!typeTokens.Contains(type))
			{
				int index = typeDeclarations.Count;
				typeDeclarations.Add(type);
				// 33554432 is 0x02000000, the TypeDef table number in the high byte; the first
				// type gets row 1.
				int token = 33554432 | (index + 1);
				typeTokens.Add(type, token);

				foreach (ITypeDeclaration nestedType in type.NestedTypes)
				{
					AddTypeDeclaration(nestedType);
				}
			}
		}

		/// <summary>
		/// Field tokens (0x04000000) are numbered in call order, so CollectDeclarations' walk fixes
		/// each field's row.
		/// </summary>
		private void AddFieldDeclaration(IFieldDeclaration field)
		{
			int index = fieldTokens.Count;
			int token = 67108864 | (index + 1);
			fieldTokens.Add(field, token);
		}

		/// <summary>
		/// Assigns the next MethodDef token (0x06000000) and records it as entryPointToken when
		/// this is the entry point of the assembly whose first module is being written.
		/// </summary>
		private void AddMethodDeclaration(IMethodDeclaration method)
		{
			int index = methodTokens.Count;
			int token = 100663296 | (index + 1);
			methodTokens.Add(method, token);

			if (module.Assembly != null && module.Assembly.EntryPoint != null && module.Assembly.Modules.Count > 0 &&
			    module.Assembly.Modules[0].Equals(module))
			{
				IMethodDeclaration entryPoint = module.Assembly.EntryPoint;

				if (method.Equals(entryPoint))
				{
					entryPointToken = token;
				}
			}
		}

		/// <summary>
		/// Property (0x17000000) and Event (0x14000000) tokens follow the order of the declaration
		/// lists that later build their rows.
		/// </summary>
		private void AddPropertyDeclaration(IPropertyDeclaration property)
		{
			int index = propertyDeclarations.Count;
			propertyDeclarations.Add(property);
			int token = 385875968 | (index + 1);
			propertyTokens.Add(property, token);
		}

		private void AddEventDeclaration(IEventDeclaration eventDeclaration)
		{
			int index = eventDeclarations.Count;
			eventDeclarations.Add(eventDeclaration);
			int token = 335544320 | (index + 1);
			eventTokens.Add(eventDeclaration, token);
		}

		/// <summary>
		/// True only for a type reference whose name and namespace both match; any other kind of
		/// type yields false.
		/// </summary>
		private static bool IsType(IType type, string typeNamespace, string typeName)
		{
			ITypeReference typeReference = type as ITypeReference;

			if (typeReference != null)
			{
				if (typeReference.Name == typeName)
				{
					return typeReference.Namespace == typeNamespace;
				}

				return false;
			}

			return false;
		}

		/// <summary>
		/// Flag 512 marks a special name and 1024 a runtime special name; a property initializer
		/// becomes a Constant row with the property's token as parent.
		/// </summary>
		private void AddPropertyRow(IPropertyDeclaration property)
		{
			PropertyRow row = new PropertyRow();
			row.Name = ftl(property.Name);
			row.Signature = AddBlob(fuk(property));
			row.Flags = 0;

			if (property.SpecialName)
			{
				row.Flags = (ushort) (row.Flags | 512);
			}

			if (property.RuntimeSpecialName)
			{
				row.Flags = (ushort) (row.Flags | 1024);
			}

			if (property.Initializer != null)
			{
				AddConstant(property.Initializer, GetPropertyToken(property));
			}

			fte(23, row);
		}

		/// <summary>
		/// Events get the same two name flags; the event type is turned into a TypeDef, TypeRef or
		/// TypeSpec token.
		/// </summary>
		private void AddEventRow(IEventDeclaration eventDeclaration)
		{
			EventRow row = new EventRow();
			row.Name = ftl(eventDeclaration.Name);
			row.EventType = GetTypeToken(eventDeclaration.EventType);
			row.Flags = 0;

			if (eventDeclaration.SpecialName)
			{
				row.Flags = (ushort) (row.Flags | 512);
			}

			if (eventDeclaration.RuntimeSpecialName)
			{
				row.Flags = (ushort) (row.Flags | 1024);
			}

			fte(20, row);
		}

		/// <summary>
		/// Only literal expressions can become constants; any other initializer throws
		/// NotSupportedException.
		/// </summary>
		private void AddConstant(IExpression value, int parent)
		{
			ILiteralExpression literal = value as ILiteralExpression;

			if (literal != null)
			{
				ConstantValue constant = fum(literal);

				ConstantRow row = new ConstantRow();
				row.Parent = parent;
				row.ElementType = constant.ElementType;
				row.Value = AddBlob(constant.Value);
				fte(11, row);
			}
			else
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// The first loop writes one TypeDef row per type in token order together with its
		/// InterfaceImpl, GenericParam and ClassLayout rows; the second loop adds field, method,
		/// event and property rows in the same type order.
		/// </summary>
		private void BuildTypeDefinitionTable()
		{
			int fieldCount = 0;
			int methodCount = 0;
			int parameterCount = 0;

			for (int index = 0; index < typeDeclarations.Count; index++)
			{
				ITypeDeclaration type = (ITypeDeclaration) typeDeclarations[index];

				TypeDefRow row = new TypeDefRow();
				ITypeReference baseType = type.BaseType;
				row.Extends = baseType == null ? 0 : GetTypeToken(baseType);

				ITypeReferenceCollection interfaces = type.Interfaces;

				if (interfaces.Count > 0)
				{
					// Every interface the type implements gets one InterfaceImpl row whose class
					// is this type's own TypeDef token.
					int typeToken = (int) typeTokens[type];

					foreach (ITypeReference interfaceType in interfaces)
					{
						InterfaceImplRow interfaceRow = new InterfaceImplRow();
						interfaceRow.Class = typeToken;
						interfaceRow.Interface = GetTypeToken(interfaceType);
						fte(9, interfaceRow);
					}
				}

				string typeNamespace = type.Namespace;
				string typeName;

				if (type.GenericArguments.Count != 0)
				{
					typeName = type.Name + Resources2.StringTable.adu(31489) +
					           type.GenericArguments.Count.ToString(CultureInfo.InvariantCulture);
				}
				else
				{
					typeName = type.Name;
				}

				row.Name = ftl(typeName);
				row.Namespace = ftl(typeNamespace);

				// Makes sure the Module row exists before the first TypeDef row is stored.
				GetModuleToken(module);

				// FieldList and MethodList are running totals plus one: if type 0 has 2 fields,
				// type 1's FieldList points at field row 3.
				row.FieldList = 67108864 | (fieldCount + 1);
				row.MethodList = 100663296 | (methodCount + 1);
				fieldCount += type.Fields.Count;
				methodCount += type.Methods.Count;
				// Only the visibility's lowest three bits are kept; the checks below add further
				// flags.
				row.Flags = ((int) type.Visibility) & 7;

				foreach (IGenericParameter genericParameter in type.GenericArguments)
				{
					fux(genericParameter, GetTypeDefinitionToken(type));
				}

				if (type.Interface)
				{
					row.Flags = row.Flags | 32;
				}

				if (type.Abstract)
				{
					row.Flags = row.Flags | 128;
				}

				if (type.Sealed)
				{
					row.Flags = row.Flags | 256;
				}

				if (type.SpecialName)
				{
					row.Flags = row.Flags | 1024;
				}

				if (type.RuntimeSpecialName)
				{
					row.Flags = row.Flags | 2048;
				}

				if (type.BeforeFieldInit)
				{
					row.Flags = row.Flags | 1048576;
				}

				// Specific attributes are matched by namespace and name and turned into flag bits
				// or a ClassLayout row.
				foreach (ICustomAttribute attribute in type.Attributes)
				{
					IType attributeType = attribute.Constructor.DeclaringType;

					if (IsType(attributeType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(31774)))
					{
						row.Flags = row.Flags | 4096;
					}

					if (IsType(attributeType, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(33872)))
					{
						row.Flags = row.Flags | 8192;
					}

					// For the layout attribute, the first argument's field name picks the layout:
					// one name leaves the flags unchanged, two others set 8 or 16, and any other
					// name throws.
					if (IsType(attributeType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(31799)))
					{
						IFieldReferenceExpression layoutKind = attribute.Arguments[0] as IFieldReferenceExpression;

						if (layoutKind != null)
						{
							string layoutName = layoutKind.Field.Name;

							if (layoutName != Resources2.StringTable.adu(23870))
							{
								if (layoutName == Resources2.StringTable.adu(31828))
								{
									row.Flags = row.Flags | 8;
								}
								else if (layoutName == Resources2.StringTable.adu(27943))
								{
									row.Flags = row.Flags | 16;
								}
								else
								{
									throw new NotSupportedException();
								}
							}
						}

						IFieldReferenceExpression charSet =
							fvc(attribute.Arguments, Resources2.StringTable.adu(34997)) as IFieldReferenceExpression;

						// The character set argument works the same way: one name keeps the
						// default, two others set 65536 or 131072, and an unknown name throws.
						if (charSet != null)
						{
							string charSetName = charSet.Field.Name;

							if (charSetName != Resources2.StringTable.adu(36006))
							{
								if (charSetName == Resources2.StringTable.adu(36015))
								{
									row.Flags = row.Flags | 65536;
								}
								else if (charSetName == Resources2.StringTable.adu(23870))
								{
									row.Flags = row.Flags | 131072;
								}
								else
								{
									throw new NotSupportedException();
								}
							}
						}

						uint classSize = 0;

						ILiteralExpression sizeLiteral =
							fvc(attribute.Arguments, Resources2.StringTable.adu(28112)) as ILiteralExpression;

						if (sizeLiteral != null)
						{
							classSize = (uint) sizeLiteral.Value;
						}

						ushort packingSize = 0;

						ILiteralExpression packLiteral =
							fvc(attribute.Arguments, Resources2.StringTable.adu(57361)) as ILiteralExpression;

						if (packLiteral != null)
						{
							packingSize = (ushort) packLiteral.Value;
						}

						// A ClassLayout row is added only when size or packing is non-zero, and it
						// points at this type's TypeDef row.
						if (classSize != 0 || packingSize != 0)
						{
							ClassLayoutRow layoutRow = new ClassLayoutRow();
							layoutRow.ClassSize = classSize;
							layoutRow.PackingSize = packingSize;
							layoutRow.Parent = 33554432 | (index + 1);
							fte(15, layoutRow);
						}
					}

					// Either of the fvr or fvs tests on the attribute sets flag 262144.
					if (fvr(attribute) || fvs(attribute))
					{
						row.Flags = row.Flags | 262144;
					}
				}

				fte(2, row);
			}

			for (int index = 0; index < typeDeclarations.Count; index++)
			{
				ITypeDeclaration type = (ITypeDeclaration) typeDeclarations[index];

				foreach (IFieldDeclaration field in type.Fields)
				{
					fvu(field);
				}

				foreach (IMethodDeclaration method in type.Methods)
				{
					// fvv gets the running parameter count by reference so it can carry it from
					// method to method.
					fvv(method, ref parameterCount);
				}

				foreach (IEventDeclaration eventDeclaration in type.Events)
				{
					AddEventRow(eventDeclaration);
				}

				foreach (IPropertyDeclaration property in type.Properties)
				{
					AddPropertyRow(property);
				}
			}
		}

		/// <summary>
		/// Emits custom attribute rows for the module, the assembly and every declaration, and
		/// writes each method body, filling in the matching MethodDef row's offset.
		/// </summary>
		private void BuildCustomAttributesAndMethodBodies()
		{
			IList methodRows = tableRows[6];

			if (module != null)
			{
				// Parent 1 is the token of the single Module row.
				AddCustomAttributes(module, 1);
			}

			if (assembly != null)
			{
				// Up to three assembly attributes, matched by type name, have their constructor
				// tokens created after all the others, so their MemberRef rows come last.
				ICustomAttribute[] deferredAttributes = new ICustomAttribute[3];

				foreach (ICustomAttribute attribute in assembly.Attributes)
				{
					if (IsType(attribute.Constructor.DeclaringType, Resources2.StringTable.adu(30767), Resources2.StringTable.adu(57370)))
					{
						deferredAttributes[0] = attribute;
					}
					else if (IsType(attribute.Constructor.DeclaringType, Resources2.StringTable.adu(30767), Resources2.StringTable.adu(34684)))
					{
						deferredAttributes[1] = attribute;
					}
					else if (IsType(attribute.Constructor.DeclaringType, Resources2.StringTable.adu(30767), Resources2.StringTable.adu(57423)))
					{
						deferredAttributes[2] = attribute;
					}
					else
					{
						GetMethodToken(attribute.Constructor);
					}
				}

				for (int index = 0; index < deferredAttributes.Length; index++)
				{
					ICustomAttribute attribute = deferredAttributes[index];

					if (attribute != null)
					{
						GetMethodToken(attribute.Constructor);
					}
				}

				// 536870913 is 0x20000001, row 1 of table 32, the Assembly row.
				AddCustomAttributes(assembly, 536870913);
			}

			// These counters rebuild each declaration's token from its position, which holds only
			// because this walk repeats the order of CollectDeclarations.
			int typeIndex = 0;
			int eventIndex = 0;
			int propertyIndex = 0;
			int fieldIndex = 0;
			int methodIndex = 0;
			int parameterIndex = 0;

			foreach (ITypeDeclaration type in typeDeclarations)
			{
				AddCustomAttributes(type, 33554432 | (typeIndex + 1));
				typeIndex++;

				foreach (IEventDeclaration eventDeclaration in type.Events)
				{
					AddCustomAttributes(eventDeclaration, 335544320 | (eventIndex + 1));
					eventIndex++;
				}

				foreach (IPropertyDeclaration property in type.Properties)
				{
					AddCustomAttributes(property, 385875968 | (propertyIndex + 1));
					propertyIndex++;
				}

				foreach (IFieldDeclaration field in type.Fields)
				{
					AddCustomAttributes(field, 67108864 | (fieldIndex + 1));
					fieldIndex++;
				}

				foreach (IMethodDeclaration method in type.Methods)
				{
					AddCustomAttributes(method, 100663296 | (methodIndex + 1));

					// A return type gets a parameter row (sequence 0) only when it carries
					// attributes; those rows share the parameter counter with named parameters.
					if (method.ReturnType.Attributes.Count > 0)
					{
						fvw(method.ReturnType, 0);
						AddCustomAttributes(method.ReturnType, 134217728 | (parameterIndex + 1));
						parameterIndex++;
					}

					ushort sequence = 1;

					foreach (IParameterDeclaration parameter in method.Parameters)
					{
						// Unnamed parameters get no row and do not advance the sequence number.
						if (parameter.Name != null && parameter.Name.Length != 0)
						{
							fvw(parameter, sequence);
							AddCustomAttributes(parameter, 134217728 | (parameterIndex + 1));
							parameterIndex++;
							sequence++;
						}
					}

					IMethodBody body = (IMethodBody) method.Body;

					if (body != null)
					{
						// MethodRow is a struct, so the row is copied out, given the body's offset
						// and stored back; changing the copy alone would be lost.
						MethodRow methodRow = (MethodRow) methodRows[methodIndex];
						methodRow.Rva = methodBodies.Position;
						methodRows[methodIndex] = methodRow;
						WriteMethodBody(body);
					}

					methodIndex++;
				}
			}
		}

		/// <summary>
		/// Adds CustomAttribute rows for one provider under the given parent token; attributes of
		/// one type are skipped, two other types are passed to fuw and fva, and attributes accepted
		/// by fvq or fvr get no row.
		/// </summary>
		private void AddCustomAttributes(ICustomAttributeProvider provider, int parent)
		{
			foreach (ICustomAttribute attribute in provider.Attributes)
			{
				if (!IsType(attribute.Constructor.DeclaringType, Resources2.StringTable.adu(25276), Resources2.StringTable.adu(31930)))
				{
					CustomAttributeRow row = new CustomAttributeRow();
					row.Parent = parent;
					row.Type = GetMethodToken(attribute.Constructor);

					if (IsType(attribute.Constructor.DeclaringType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(9812)))
					{
						IMemberReference member = (IMemberReference) provider;
						fuw(attribute, member.Name, parent);
					}
					else if (IsType(attribute.Constructor.DeclaringType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(34244)))
					{
						fva(attribute, parent);
					}
					else if (!fvq(attribute) && !fvr(attribute))
					{
						byte[] value = fuq(attribute);
						row.Value = AddBlob(value);
						fte(12, row);
					}
				}
			}
		}

		/// <summary>
		/// Only types that have events get an EventMap row; EventList is the running event total
		/// plus one, so types with 2 and 3 events start at rows 1 and 3.
		/// </summary>
		private void BuildEventMapTable()
		{
			int eventCount = 0;

			foreach (ITypeDeclaration type in typeDeclarations)
			{
				int count = type.Events.Count;

				if (count > 0)
				{
					EventMapRow row = new EventMapRow();
					row.Type = (int) typeTokens[type];
					row.EventList = 335544320 | (eventCount + 1);
					fte(18, row);
					eventCount += count;
				}
			}
		}

		/// <summary>
		/// Same scheme for properties: types without properties get no PropertyMap row.
		/// </summary>
		private void BuildPropertyMapTable()
		{
			int propertyCount = 0;

			foreach (ITypeDeclaration type in typeDeclarations)
			{
				int count = type.Properties.Count;

				if (count > 0)
				{
					PropertyMapRow row = new PropertyMapRow();
					row.Type = (int) typeTokens[type];
					row.PropertyList = 385875968 | (propertyCount + 1);
					fte(21, row);
					propertyCount += count;
				}
			}
		}

		/// <summary>
		/// Walks events and properties side by side up to the larger count; each accessor gets one
		/// row with semantics 8 add, 16 remove, 32 fire, 1 setter or 2 getter.
		/// </summary>
		private void BuildMethodSemanticsTable()
		{
			int count = propertyDeclarations.Count > eventDeclarations.Count
			            	? propertyDeclarations.Count
			            	: eventDeclarations.Count;

			for (int index = 0; index < count; index++)
			{
				if (index < eventDeclarations.Count)
				{
					IEventDeclaration eventDeclaration = (IEventDeclaration) eventDeclarations[index];

					IMethodReference addMethod = eventDeclaration.AddMethod;

					if (addMethod != null)
					{
						MethodSemanticsRow row = new MethodSemanticsRow();
						row.Semantics = 8;
						// The accessor must resolve to a method declared in this module, or the
						// cast of the missing hashtable entry fails.
						row.Method = (int) methodTokens[addMethod.Resolve()];
						row.Association = (int) eventTokens[eventDeclaration];
						fte(24, row);
					}

					IMethodReference removeMethod = eventDeclaration.RemoveMethod;

					if (removeMethod != null)
					{
						MethodSemanticsRow row = new MethodSemanticsRow();
						row.Semantics = 16;
						row.Method = (int) methodTokens[removeMethod.Resolve()];
						row.Association = (int) eventTokens[eventDeclaration];
						fte(24, row);
					}

					IMethodReference invokeMethod = eventDeclaration.InvokeMethod;

					if (invokeMethod != null)
					{
						MethodSemanticsRow row = new MethodSemanticsRow();
						row.Semantics = 32;
						row.Method = (int) methodTokens[invokeMethod.Resolve()];
						row.Association = (int) eventTokens[eventDeclaration];
						fte(24, row);
					}
				}

				if (index < propertyDeclarations.Count)
				{
					IPropertyDeclaration property = (IPropertyDeclaration) propertyDeclarations[index];

					IMethodReference setMethod = property.SetMethod;

					if (setMethod != null)
					{
						MethodSemanticsRow row = new MethodSemanticsRow();
						row.Semantics = 1;
						row.Method = (int) methodTokens[setMethod.Resolve()];
						row.Association = (int) propertyTokens[property];
						fte(24, row);
					}

					IMethodReference getMethod = property.GetMethod;

					if (getMethod != null)
					{
						MethodSemanticsRow row = new MethodSemanticsRow();
						row.Semantics = 2;
						row.Method = (int) methodTokens[getMethod.Resolve()];
						row.Association = (int) propertyTokens[property];
						fte(24, row);
					}
				}
			}
		}

		/// <summary>
		/// Each explicit override gives one MethodImpl row linking the class, the implementing
		/// method and the overridden method's token.
		/// </summary>
		private void BuildMethodImplTable()
		{
			foreach (ITypeDeclaration type in typeDeclarations)
			{
				foreach (IMethodDeclaration method in type.Methods)
				{
					if (method.Overrides.Count > 0)
					{
						int typeToken = GetTypeDefinitionToken(type);
						int methodToken = GetMethodToken(method);

						foreach (IMethodReference overriddenMethod in method.Overrides)
						{
							MethodImplRow row = new MethodImplRow();
							row.Class = typeToken;
							row.MethodBody = methodToken;
							row.MethodDeclaration = GetMethodToken(overriddenMethod);
							fte(25, row);
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs only for the first module of an assembly; it adds the single Assembly row, with
		/// flag 1 when a public key is stored.
		/// </summary>
		private void BuildAssemblyTable()
		{
			IAssembly target = assembly;

			if (target != null)
			{
				AssemblyRow row = new AssemblyRow();
				row.HashAlgorithm = (int) target.HashAlgorithm;
				row.Name = ftl(target.Name);

				if (target.Version != null)
				{
					row.MajorVersion = (ushort) target.Version.Major;
					row.MinorVersion = (ushort) target.Version.Minor;
					row.BuildNumber = (ushort) target.Version.Build;
					row.RevisionNumber = (ushort) target.Version.Revision;
				}

				row.Culture = ftl(target.Culture);

				if (target.PublicKey != null && target.PublicKey.Length != 0)
				{
					row.PublicKey = AddBlob(target.PublicKey);
					row.Flags = row.Flags | 1;
				}

				fte(32, row);
			}
		}

		/// <summary>
		/// In an assembly's first module, each other module becomes a File row with flags 0, and
		/// each file resource a File row with flags 1 and its hash; file tokens are recorded by
		/// location for BuildManifestResourceTable.
		/// </summary>
		private void BuildFileTable()
		{
			if (module.Assembly != null && module.Assembly.Modules.Count > 0 && module.Assembly.Modules[0].Equals(module))
			{
				for (int index = 1; index < module.Assembly.Modules.Count; index++)
				{
					IModule otherModule = module.Assembly.Modules[index];

					FileRow row = new FileRow();
					row.Flags = 0;
					row.Name = ftl(otherModule.Name);
					fte(38, row);
				}

				foreach (IResource resource in module.Assembly.Resources)
				{
					IFileResource fileResource = resource as IFileResource;

					if (fileResource != null)
					{
						FileRow row = new FileRow();
						row.Flags = 1;
						row.Name = ftl(fileResource.Location);
						row.HashValue = AddBlob(fileResource.HashValue);

						int rowIndex = fte(38, row);
						// The value fte returned is used as a zero-based row number; 637534208 is
						// 0x26000000, table 38.
						int token = 637534208 | (rowIndex + 1);
						fileTokens.Add(fileResource.Location, token);
					}
				}
			}
		}

		/// <summary>
		/// Adds one ManifestResource row per resource: embedded data is placed in resourceData at
		/// the offset stored, and file resources point at their File token.
		/// </summary>
		private void BuildManifestResourceTable()
		{
			if (module.Assembly != null && module.Assembly.Modules.Count > 0 && module.Assembly.Modules[0].Equals(module))
			{
				foreach (IResource resource in module.Assembly.Resources)
				{
					ManifestResourceRow row = new ManifestResourceRow();

					// Public resources get 1 and private ones 2; any other visibility stays 0.
					switch (resource.Visibility)
					{
						case ResourceVisibility.Public:
							row.Visibility = 1;
							break;

						case ResourceVisibility.Private:
							row.Visibility = 2;
							break;
					}

					row.Name = ftl(resource.Name);
					row.Implementation = 0;

					IEmbeddedResource embeddedResource = resource as IEmbeddedResource;

					if (embeddedResource != null)
					{
						row.Offset = AddResource(embeddedResource.Value);
					}

					IFileResource fileResource = resource as IFileResource;

					if (fileResource != null)
					{
						row.Offset = fileResource.Offset;
						row.Implementation = (int) fileTokens[fileResource.Location];
					}

					fte(40, row);
				}
			}
		}

		/// <summary>
		/// Every type whose owner is another type declaration gets a NestedClass row holding both
		/// TypeDef tokens.
		/// </summary>
		private void BuildNestedClassTable()
		{
			for (int index = 0; index < typeDeclarations.Count; index++)
			{
				ITypeDeclaration type = (ITypeDeclaration) typeDeclarations[index];

				ITypeDeclaration enclosingType = type.Owner as ITypeDeclaration;

				if (enclosingType != null)
				{
					NestedClassRow row = new NestedClassRow();
					row.Enclosing = GetTypeDefinitionToken(enclosingType);
					row.Nested = GetTypeDefinitionToken(type);
					fte(41, row);
				}
			}
		}

		/// <summary>
		/// Each table writer emits its columns in the order the standard fixes: fixed-size fields
		/// directly, heap indexes at the chosen widths, and table or coded indexes through fvi and
		/// fvj.
		/// </summary>
		private void WriteModuleTable(ResourceBuffer table)
		{
			foreach (ModuleRow row in tableRows[0])
			{
				table.WriteInt16(row.Generation);
				WriteStringIndex(row.Name, table);
				fvg(row.Mvid, table);
				fvg(row.EncId, table);
				fvg(row.EncBaseId, table);
			}
		}

		private void WriteTypeRefTable(ResourceBuffer table)
		{
			foreach (TypeRefRow row in tableRows[1])
			{
				fvj(row.ResolutionScope, 68, table);
				WriteStringIndex(row.Name, table);
				WriteStringIndex(row.Namespace, table);
			}
		}

		private void WriteTypeDefTable(ResourceBuffer table)
		{
			foreach (TypeDefRow row in tableRows[2])
			{
				table.WriteInt32(row.Flags);
				WriteStringIndex(row.Name, table);
				WriteStringIndex(row.Namespace, table);

				fvj(row.Extends, 64, table);
				fvi(row.FieldList, table);
				fvi(row.MethodList, table);
			}
		}

		private void WriteFieldTable(ResourceBuffer table)
		{
			foreach (FieldRow row in tableRows[4])
			{
				table.WriteUInt16(row.Flags);
				WriteStringIndex(row.Name, table);
				WriteBlobIndex(row.Signature, table);
			}
		}

		private void WriteMethodTable(ResourceBuffer table, int baseRva)
		{
			foreach (MethodRow row in tableRows[6])
			{
				// A negative offset is written as 0; any other offset is made into an RVA by
				// adding baseRva.
				table.WriteInt32(row.Rva < 0 ? 0 : (row.Rva + baseRva));
				table.WriteUInt16(row.ImplFlags);
				table.WriteUInt16(row.Flags);
				WriteStringIndex(row.Name, table);
				WriteBlobIndex(row.Signature, table);
				fvi(row.ParamList, table);
			}
		}

		private void WriteParamTable(ResourceBuffer table)
		{
			foreach (ParamRow row in tableRows[8])
			{
				table.WriteUInt16(row.Sequence);
				table.WriteUInt16(row.Flags);
				WriteStringIndex(row.Name, table);
			}
		}

		private void WriteInterfaceImplTable(ResourceBuffer table)
		{
			foreach (InterfaceImplRow row in tableRows[9])
			{
				fvi(row.Class, table);
				fvj(row.Interface, 64, table);
			}
		}

		private void WriteMemberRefTable(ResourceBuffer table)
		{
			foreach (MemberRefRow row in tableRows[10])
			{
				fvj(row.Class, 71, table);
				WriteStringIndex(row.Name, table);
				WriteBlobIndex(row.Signature, table);
			}
		}

		private void WriteConstantTable(ResourceBuffer table)
		{
			foreach (ConstantRow row in tableRows[11])
			{
				table.WriteUInt16((ushort) row.ElementType);
				fvj(row.Parent, 65, table);
				WriteBlobIndex(row.Value, table);
			}
		}

		/// <summary>
		/// CustomAttribute rows are sorted by the row number of their parent before writing.
		/// </summary>
		private void WriteCustomAttributeTable(ResourceBuffer table)
		{
			IList rows = tableRows[12];
			CustomAttributeRow[] sortedRows = new CustomAttributeRow[rows.Count];
			rows.CopyTo(sortedRows, 0);
			Array.Sort(sortedRows, new CustomAttributeComparer());

			for (int index = 0; index < sortedRows.Length; index++)
			{
				CustomAttributeRow row = sortedRows[index];

				fvj(row.Parent, 81, table);
				fvj(row.Type, 66, table);
				WriteBlobIndex(row.Value, table);
			}
		}

		/// <summary>
		/// DeclSecurity rows are sorted by parent row number in the same way.
		/// </summary>
		private void WriteDeclSecurityTable(ResourceBuffer table)
		{
			IList rows = tableRows[13];
			DeclSecurityRow[] sortedRows = new DeclSecurityRow[rows.Count];
			rows.CopyTo(sortedRows, 0);
			Array.Sort(sortedRows, new DeclSecurityComparer());

			for (int index = 0; index < sortedRows.Length; index++)
			{
				DeclSecurityRow row = sortedRows[index];

				fvj(row.Parent, 69, table);
				WriteBlobIndex(row.PermissionSet, table);
			}
		}

		private void WriteClassLayoutTable(ResourceBuffer table)
		{
			foreach (ClassLayoutRow row in tableRows[15])
			{
				table.WriteUInt16(row.PackingSize);
				table.WriteUInt32(row.ClassSize);
				fvi(row.Parent, table);
			}
		}

		#region Nested type: ByteArrayComparer

		/// <summary>
		/// Orders byte arrays by length, then byte by byte; 0 only for identical content, which is
		/// what the blob and TypeSpec tables need to treat equal bytes as one key.
		/// </summary>
		private sealed class ByteArrayComparer : IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
				byte[] left = (byte[]) x;
				byte[] right = (byte[]) y;

				int lengthDifference = left.Length - right.Length;

				if (lengthDifference != 0)
				{
					return lengthDifference;
				}

				for (int index = 0; index < left.Length; index++)
				{
					int difference = left[index] - right[index];

					if (difference != 0)
					{
						return difference;
					}
				}

				return 0;
			}

			#endregion
		}

		#endregion

		#region Nested type: CustomAttributeComparer

		private sealed class CustomAttributeComparer : IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
				CustomAttributeRow left = (CustomAttributeRow) x;
				CustomAttributeRow right = (CustomAttributeRow) y;

				// Masking with 0xFFFFFF drops the table number, so only parent row numbers are
				// compared.
				int leftParent = left.Parent & 16777215;
				int rightParent = right.Parent & 16777215;

				return leftParent.CompareTo(rightParent);
			}

			#endregion
		}

		#endregion

		#region Nested type: DeclSecurityComparer

		private sealed class DeclSecurityComparer : IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
				DeclSecurityRow left = (DeclSecurityRow) x;
				DeclSecurityRow right = (DeclSecurityRow) y;

				int leftParent = left.Parent & 16777215;
				int rightParent = right.Parent & 16777215;

				return leftParent.CompareTo(rightParent);
			}

			#endregion
		}

		#endregion

		#region Nested type: ByteArrayHashProvider

		/// <summary>
		/// Hashes a byte array by its length alone, so arrays of the same length fall into the same
		/// bucket and ByteArrayComparer tells them apart.
		/// </summary>
		private sealed class ByteArrayHashProvider : IHashCodeProvider
		{
			#region IHashCodeProvider Members

			public int GetHashCode(object obj)
			{
				byte[] bytes = (byte[]) obj;

				return bytes.Length;
			}

			#endregion
		}

		#endregion

		#region Nested type: IdentityComparer

		/// <summary>
		/// Reports equality only for the same reference; the non-zero result for any other pair is
		/// only used to mean "not equal".
		/// </summary>
		private sealed class IdentityComparer : IComparer
		{
			#region IComparer Members

			public int Compare(object x, object y)
			{
				if (x == y)
				{
					return 0;
				}

				return 1;
			}

			#endregion
		}

		#endregion

		#endregion
	}
}
