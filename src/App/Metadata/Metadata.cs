/*
 * Reads the stream directory of a metadata root and keeps the tables stream plus four heaps,
 * finding each stream at its offset from exhdrsOffset after checking it lies inside the underlying
 * stream. MetadataTablesStream then reads the tables header, a version, heap-size flags and a mask
 * of present tables, followed by one row count per present table. It builds a MetadataTableReader
 * for each table id in ascending order, each with a row width made from heap index widths, simple
 * table index widths and coded index widths. CodedIndexHelper supplies the table ids, the member
 * tables of each coded index and the tag bit counts. StreamHeader reads and writes one directory
 * entry whose name is padded to four bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;

namespace App.Metadata
{
	/// <summary>
	/// Fields stay null for any stream the directory does not name, and the heap properties turn
	/// that null into an empty array.
	/// </summary>
	internal sealed class MetadataRoot
	{
		private MetadataTablesStream root;
		private byte[] blobs;
		private byte[] guids;
		private byte[] strings;
		private byte[] us;
		/// <summary>
		/// True only when the tables stream was matched by the name "#-"; not read elsewhere in
		/// this class.
		/// </summary>
		private bool isBsjb;

		/// <summary>
		/// The reader must sit on the two-byte stream count. All headers are read back to back
		/// before any seek, because seeking to a stream's data would lose the directory position.
		/// </summary>
		public MetadataRoot(BinaryReader reader, int exhdrsOffset)
		{
			StreamHeader[] headers = new StreamHeader[reader.ReadUInt16() /* streams */];
			for (int i = 0; i < headers.Length; i++)
			{
				headers[i] = new StreamHeader(reader);
			}

			for (int i = 0; i < headers.Length; i++)
			{
				StreamHeader header = headers[i];
				// Added as long so a large int offset plus exhdrsOffset cannot wrap. With
				// exhdrsOffset 0x40 and offset 0x6C, the stream starts at 0xAC.
				long start = (long)exhdrsOffset + header.Offset;
				long streamLength = reader.BaseStream.Length;
				// Length is compared against the room left rather than start plus length, to avoid
				// overflow. With a stream length of 1000 and a start of 900, a header length of
				// 200 exceeds the 100 bytes left and throws.
				if (header.Offset < 0 || header.Length < 0 || start < 0 || start > streamLength || header.Length > streamLength - start)
				{
					throw new InvalidOperationException("Invalid stream header.");
				}
				// The reader is repositioned for every header. Directory order therefore does not
				// need to match file order, and however much a previous stream consumed has no
				// effect on this one.
				reader.BaseStream.Position = start;
				// Besides the standard names, each stream is known by the name that
				// AssemblyImageWriter gives it from the program's string table.
				string name = header.Name;
				// Three names select the tables stream; only the literal "#-" sets isBsjb below.
				if (name == "#-" || name == "#~" || name == Resources2.StringTable.adu(56430))
				{
					// Each known stream may appear once. A second entry under any of its names
					// throws instead of replacing the first, and the same rule holds for the four
					// heaps.
					if (this.root != null)
					{
						throw new InvalidOperationException("Invalid 'root' stream.");
					}
					this.isBsjb = header.Name == "#-";
					// The tables stream is parsed in place from the current position, while the
					// heaps below are copied out as raw byte arrays of exactly header.Length
					// bytes.
					this.root = new MetadataTablesStream(reader);
				}
				else if (name == "#Blob" || name == Resources2.StringTable.adu(56462))
				{
					if (this.blobs != null)
					{
						throw new InvalidOperationException("Invalid 'blob' stream.");
					}
					this.blobs = reader.ReadBytes(header.Length);
				}
				else if (name == "#GUID" || name == Resources2.StringTable.adu(56453))
				{
					if (this.guids != null)
					{
						throw new InvalidOperationException("Invalid 'guid' stream.");
					}
					this.guids = reader.ReadBytes(header.Length);
				}
				else if (name == "#Strings" || name == Resources2.StringTable.adu(56435))
				{
					if (this.strings != null)
					{
						throw new InvalidOperationException("Invalid 'strings' stream.");
					}
					this.strings = reader.ReadBytes(header.Length);
				}
				else if (name == "#US" || name == Resources2.StringTable.adu(56448))
				{
					if (this.us != null)
					{
						throw new InvalidOperationException("Invalid 'us' stream.");
					}
					this.us = reader.ReadBytes(header.Length);
				}
				else
				{
					// Streams with unrecognized names are read past and their bytes dropped.
					reader.ReadBytes(header.Length);
				}
			}
		}

		/// <summary>
		/// Null when no tables stream was present. Unlike the heaps, it gets no empty substitute.
		/// </summary>
		public MetadataTablesStream Tables
		{
			get { return this.root; }
		}

		/// <summary>
		/// The heaps; a heap the module lacks is empty rather than null.
		/// </summary>
		public byte[] Strings
		{
			// A fresh empty array is returned on each call when the heap is missing.
			get { return this.strings ?? new byte[0]; }
		}

		public byte[] UserStrings
		{
			get { return this.us ?? new byte[0]; }
		}

		public byte[] Guids
		{
			get { return this.guids ?? new byte[0]; }
		}

		public byte[] Blobs
		{
			get { return this.blobs ?? new byte[0]; }
		}
	}

	/// <summary>
	/// Holds the row counts and lazily computed index widths that every table's row width depends
	/// on, plus one table reader per loaded table id.
	/// </summary>
	internal sealed class MetadataTablesStream
	{
		private int stringLength;
		private int blobLength;
		private int guidLength;
		private short version;
		/// <summary>
		/// Indexed by table id 0 to 63, as set by the bits of the valid mask. A table whose bit is
		/// clear has a count of 0.
		/// </summary>
		private int[] tablesLength = new int[64];
		/// <summary>
		/// Width cache shared by simple table ids (0 to 63) and coded index kinds (64 and up),
		/// which never collide in the 96 slots. A 0 means not yet computed.
		/// </summary>
		private int[] codedIndexLength = new int[96];
		private MetadataTableReader[] indexTables = new MetadataTableReader[64];

		/// <summary>
		/// Skips the first four bytes. It reads two version bytes, the heap-size byte, one skipped
		/// byte, the 64-bit valid mask and another skipped eight bytes, then the row counts.
		/// </summary>
		public MetadataTablesStream(BinaryReader reader)
		{
			reader.ReadInt32();
			// The first byte becomes the high byte, so bytes 0x02 then 0x00 give version 0x200.
			this.version = (short)(reader.ReadByte() << 8 | reader.ReadByte());
			byte heapsizes = reader.ReadByte();
			reader.ReadByte();
			ulong valid = reader.ReadUInt64();
			reader.ReadUInt64();

			if (this.Version != 0x100 && this.Version != 0x101 && this.Version != 0x200)
			{
				throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unsupported metadata version (0x{0:X4}).", this.version.ToString("X4", CultureInfo.InvariantCulture)));
			}

			// Bit 0x01 widens string indexes to 4 bytes, bit 0x02 sets guidLength and bit 0x04
			// sets blobLength. For example, heapsizes 0x05 gives strings 4, guid 2 and blob 4.
			this.stringLength = ((heapsizes & 0x01) == 0) ? 2 : 4;
			this.guidLength = ((heapsizes & 0x02) == 0) ? 2 : 4;
			this.blobLength = ((heapsizes & 0x04) == 0) ? 2 : 4;

			for (int i = 0; i < 64; i++)
			{
				// Counts appear only for set bits, in ascending bit order. A mask of 0x5 reads two
				// Int32 counts, for tables 0 and 2, and leaves the rest at 0.
				this.tablesLength[i] = ((valid >> i) & 0x1) != 0 ? reader.ReadInt32() : 0;
			}

			int tableCount = 0;

			switch (this.Version)
			{
				case 0x0100: tableCount = 4; break;
				case 0x0101: tableCount = 2; break;
				case 0x0200: tableCount = 0; break;
			}

			// Each call hands the shared reader, at its current position, to a new table reader
			// along with a row width in bytes. All row counts must be read before the first call,
			// because the widths depend on them and are cached on first use. With heapsizes 0, the
			// Module width is 2+2+2+2+2 = 10.
			this.Load(CodedIndexHelper.Module, reader, 2 + GetStringIndexSize() + GetBlobIndexSize() + GetBlobIndexSize() + GetBlobIndexSize());
			this.Load(CodedIndexHelper.TypeRef, reader, GetCodedIndexSize(CodedIndexHelper.HasDeclSecurity) + GetStringIndexSize() + GetStringIndexSize());
			this.Load(CodedIndexHelper.TypeDef, reader, 4 + GetStringIndexSize() + GetStringIndexSize() + GetCodedIndexSize(CodedIndexHelper.TypeDefOrRef) +
				GetSimpleIndexSize(CodedIndexHelper.Field) + GetSimpleIndexSize(CodedIndexHelper.Method));
			this.Load(CodedIndexHelper.FieldPtr, reader, GetSimpleIndexSize(CodedIndexHelper.Field));
			this.Load(CodedIndexHelper.Field, reader, 2 + GetStringIndexSize() + GetGuidIndexSize());
			this.Load(CodedIndexHelper.MethodPtr, reader, GetSimpleIndexSize(CodedIndexHelper.Method));
			this.Load(CodedIndexHelper.Method, reader, 8 + GetStringIndexSize() + GetGuidIndexSize() + GetSimpleIndexSize(CodedIndexHelper.Param));
			this.Load(CodedIndexHelper.ParamPtr, reader, GetSimpleIndexSize(CodedIndexHelper.Param));
			this.Load(CodedIndexHelper.Param, reader, 4 + GetStringIndexSize());
			this.Load(CodedIndexHelper.InterfaceImpl, reader, GetSimpleIndexSize(CodedIndexHelper.TypeDef) + GetCodedIndexSize(CodedIndexHelper.TypeDefOrRef));
			this.Load(CodedIndexHelper.MemberRef, reader, GetCodedIndexSize(CodedIndexHelper.MethodDefOrRef) + GetStringIndexSize() + GetGuidIndexSize());
			this.Load(CodedIndexHelper.Constant, reader, 2 + GetCodedIndexSize(CodedIndexHelper.HasConstant) + GetGuidIndexSize());
			this.Load(CodedIndexHelper.CustomAttribute, reader, GetCodedIndexSize(CodedIndexHelper.ResolutionScope) +
				GetCodedIndexSize(CodedIndexHelper.HasCustomAttribute) + GetGuidIndexSize());
			this.Load(CodedIndexHelper.FieldMarshal, reader, GetCodedIndexSize(CodedIndexHelper.MemberRefParent) + GetGuidIndexSize());
			this.Load(CodedIndexHelper.DeclSecurity, reader, 2 + GetCodedIndexSize(CodedIndexHelper.HasSemantics) + GetGuidIndexSize());
			this.Load(CodedIndexHelper.ClassLayout, reader, 6 + GetSimpleIndexSize(CodedIndexHelper.TypeDef));
			this.Load(CodedIndexHelper.FieldLayout, reader, 4 + GetSimpleIndexSize(CodedIndexHelper.Field));
			this.Load(CodedIndexHelper.StandAloneSig, reader, GetGuidIndexSize());
			this.Load(CodedIndexHelper.EventMap, reader, GetSimpleIndexSize(CodedIndexHelper.TypeDef) + GetSimpleIndexSize(CodedIndexHelper.Event));
			this.Load(CodedIndexHelper.EventPtr, reader, GetSimpleIndexSize(CodedIndexHelper.Event));
			this.Load(CodedIndexHelper.Event, reader, 2 + GetStringIndexSize() + GetCodedIndexSize(CodedIndexHelper.TypeDefOrRef));
			this.Load(CodedIndexHelper.PropertyMap, reader, GetSimpleIndexSize(CodedIndexHelper.TypeDef) + GetSimpleIndexSize(CodedIndexHelper.Property));
			this.Load(CodedIndexHelper.PropertyPtr, reader, GetSimpleIndexSize(CodedIndexHelper.Property));
			this.Load(CodedIndexHelper.Property, reader, 2 + GetStringIndexSize() + GetGuidIndexSize());
			this.Load(CodedIndexHelper.MethodSemantics, reader, 2 + GetSimpleIndexSize(CodedIndexHelper.Method) + GetCodedIndexSize(CodedIndexHelper.HasFieldMarshal));
			this.Load(CodedIndexHelper.MethodImpl, reader, GetSimpleIndexSize(CodedIndexHelper.TypeDef) + GetCodedIndexSize(CodedIndexHelper.MemberForwarded) + GetCodedIndexSize(CodedIndexHelper.MemberForwarded));
			this.Load(CodedIndexHelper.ModuleRef, reader, GetStringIndexSize());
			this.Load(CodedIndexHelper.TypeSpec, reader, GetGuidIndexSize());
			this.Load(CodedIndexHelper.ImplMap, reader, 2 + GetCodedIndexSize(CodedIndexHelper.Implementation) + GetStringIndexSize() + GetSimpleIndexSize(CodedIndexHelper.Module));
			this.Load(CodedIndexHelper.FieldRva, reader, 4 + GetSimpleIndexSize(CodedIndexHelper.Field));
			this.Load(CodedIndexHelper.EncLog, reader, 8);
			this.Load(CodedIndexHelper.EncMap, reader, 4);
			this.Load(CodedIndexHelper.Assembly, reader, 16 + GetGuidIndexSize() + GetStringIndexSize() + GetStringIndexSize());
			this.Load(CodedIndexHelper.AssemblyProcessor, reader, 4);
			this.Load(CodedIndexHelper.AssemblyOS, reader, 12);
			this.Load(CodedIndexHelper.AssemblyRef, reader, 12 + GetGuidIndexSize() + GetStringIndexSize() + GetStringIndexSize() + GetGuidIndexSize());
			this.Load(CodedIndexHelper.AssemblyRefProcessor, reader, 4 + GetSimpleIndexSize(CodedIndexHelper.AssemblyRef));
			this.Load(CodedIndexHelper.AssemblyRefOS, reader, 12 + GetSimpleIndexSize(CodedIndexHelper.AssemblyRef));
			this.Load(CodedIndexHelper.File, reader, 4 + GetStringIndexSize() + GetGuidIndexSize());
			this.Load(CodedIndexHelper.ExportedType, reader, 8 + GetStringIndexSize() + GetStringIndexSize() + GetCodedIndexSize(CodedIndexHelper.CustomAttributeType));
			this.Load(CodedIndexHelper.ManifestResource, reader, 8 + GetStringIndexSize() + GetCodedIndexSize(CodedIndexHelper.CustomAttributeType));
			this.Load(CodedIndexHelper.NestedClass, reader, GetSimpleIndexSize(CodedIndexHelper.TypeDef) + GetSimpleIndexSize(CodedIndexHelper.TypeDef));
			this.Load(CodedIndexHelper.GenericParam, reader, 4 + GetCodedIndexSize(CodedIndexHelper.TypeOrMethodDef) + GetStringIndexSize() + tableCount);
			this.Load(CodedIndexHelper.MethodSpec, reader, GetCodedIndexSize(CodedIndexHelper.MemberForwarded) + GetGuidIndexSize());
			this.Load(CodedIndexHelper.GenericParamConstraint, reader, GetSimpleIndexSize(CodedIndexHelper.GenericParam) + GetCodedIndexSize(CodedIndexHelper.TypeDefOrRef));
		}

		/// <summary>
		/// Clears the slot. After this, the indexer for the same index would dereference null.
		/// </summary>
		public void Remove(int index)
		{
			this.indexTables[index] = null;
		}

		/// <summary>
		/// Returns the same stored instance every time after calling Reset on it, so an earlier
		/// caller's reference is reset too.
		/// </summary>
		public MetadataTableReader this[int index]
		{
			get
			{
				MetadataTableReader indexTable = this.indexTables[index];
				indexTable.Reset();
				return indexTable;
			}
		}

		public short Version
		{
			get { return this.version; }
		}

		/// <summary>
		/// Valid for table ids 0 to 63. Tables absent from the valid mask report 0.
		/// </summary>
		public int GetRowCount(int index)
		{
			return this.tablesLength[index];
		}

		public int GetStringIndexSize()
		{
			return this.stringLength;
		}

		public int GetBlobIndexSize()
		{
			return this.guidLength;
		}

		public int GetGuidIndexSize()
		{
			return this.blobLength;
		}

		/// <summary>
		/// A table with up to 0xFFFF rows is indexed with 2 bytes and a larger one with 4, so 70000
		/// rows gives 4. The result is cached under the table id.
		/// </summary>
		public int GetSimpleIndexSize(int index)
		{
			int length = codedIndexLength[index];
			if (length == 0)
			{
				length = (this.tablesLength[index] <= 0xFFFF) ? 2 : 4;
				codedIndexLength[index] = length;
			}
			return length;
		}

		/// <summary>
		/// Takes the largest row count among the member tables and shifts it left by the tag bits
		/// for that many tables. TypeDefOrRef has three tables and so 2 bits: 16000 rows become
		/// 64000 and give 2 bytes, while 20000 rows become 80000 and give 4.
		/// </summary>
		public int GetCodedIndexSize(int index)
		{
			int length = codedIndexLength[index];
			if (length == 0)
			{
				int[] tables = CodedIndexHelper.GetCodedIndexTables(index);
				int count = 0;
				for (int i = 0; i < tables.Length; i++)
				{
					// ImportScopeTable is id 112, outside the 64 entries of tablesLength, so it is
					// skipped rather than looked up.
					if (tables[i] != CodedIndexHelper.ImportScopeTable && count < this.tablesLength[tables[i]])
						count = this.tablesLength[tables[i]];
				}
				count = count << CodedIndexHelper.GetCodedIndexBits(tables.Length);
				length = count <= 0xFFFF ? 2 : 4;
				codedIndexLength[index] = length;
			}
			return length;
		}

		/// <summary>
		/// Overwrites any reader already stored at that table id.
		/// </summary>
		private void Load(int index, BinaryReader reader, int length)
		{
			this.indexTables[index] = new MetadataTableReader(index, this, reader, length);
		}
	}

	/// <summary>
	/// One entry of the stream directory: a four-byte offset, a four-byte length, and an ASCII name
	/// ending in a zero byte and padded to a four-byte boundary.
	/// </summary>
	internal sealed class StreamHeader
	{
		private int offset;
		private int length;
		private string name;

		/// <summary>
		/// Leaves offset at 0. The Offset setter supplies it before Write is called.
		/// </summary>
		public StreamHeader(string name, int length)
		{
			this.name = name;
			this.length = length;
		}

		/// <summary>
		/// Reads the name byte by byte up to its zero terminator. More than 32 non-zero bytes
		/// throws before the buffer can overflow.
		/// </summary>
		public StreamHeader(BinaryReader reader)
		{
			this.offset = reader.ReadInt32();
			this.length = reader.ReadInt32();

			long position = reader.BaseStream.Position;
			byte[] buffer = new byte[32];
			int i = 0;
			byte value;
			while ((value = reader.ReadByte()) != 0)
			{
				if (i >= buffer.Length)
				{
					throw new InvalidOperationException("Invalid stream header name.");
				}
				buffer[i++] = value;
			}

			// The buffer is decoded in full and the unused zero bytes are trimmed away.
			name = Encoding.ASCII.GetString(buffer).Trim('\0');
			// Counts the name bytes consumed, terminator included, and skips ahead to the next
			// multiple of four. "#~" uses 3 bytes, so 1 is skipped; "#Strings" uses 9, so 3 are
			// skipped, totalling 12.
			int padding = (int)(reader.BaseStream.Position - position) & 0x03;
			if (padding != 0)
			{
				reader.BaseStream.Position += 4 - padding;
			}
		}

		/// <summary>
		/// Padding is measured on the whole stream's length, not on this entry's bytes, so the
		/// entry ends four-aligned only when writing happens at the end of the stream.
		/// </summary>
		public void Write(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);

			writer.Write(offset);
			writer.Write(length);

			byte[] buffer = Encoding.ASCII.GetBytes(name);
			writer.Write(buffer);
			writer.Write((byte)0); // null term

			while (writer.BaseStream.Length % 4 != 0)
			{
				writer.Write((byte)0);
			}
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The byte size of the header as Write puts it: offset, length, and the name with its
		/// terminating zero padded to 4 bytes.
		/// </summary>
		public int ggl()
		{
			// For "#~", (2 + 4) & ~3 is 4, giving 12 bytes; for "#Strings", (8 + 4) & ~3 is 12,
			// giving 20.
			return 8 + ((Encoding.ASCII.GetByteCount(name) + 4) & ~3);
		}

		public int Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		public int Length
		{
			get { return length; }
		}
	}

	/// <summary>
	/// Table ids run from 0 to 44, coded index kinds from 64 to 82, and the remaining ids start at
	/// 97. GetCodedIndexSize tells coded kinds apart from table ids only through these values.
	/// </summary>
	internal struct CodedIndexHelper
	{
		public const int Module = 0;
		public const int TypeRef = 1;
		public const int TypeDef = 2;
		public const int FieldPtr = 3;
		public const int Field = 4;
		public const int MethodPtr = 5;
		public const int Method = 6;
		public const int ParamPtr = 7;
		public const int Param = 8;
		public const int InterfaceImpl = 9;
		public const int MemberRef = 10;
		public const int Constant = 11;
		public const int CustomAttribute = 12;
		public const int FieldMarshal = 13;
		public const int DeclSecurity = 14;
		public const int ClassLayout = 15;
		public const int FieldLayout = 16;
		public const int StandAloneSig = 17;
		public const int EventMap = 18;
		public const int EventPtr = 19;
		public const int Event = 20;
		public const int PropertyMap = 21;
		public const int PropertyPtr = 22;
		public const int Property = 23;
		public const int MethodSemantics = 24;
		public const int MethodImpl = 25;
		public const int ModuleRef = 26;
		public const int TypeSpec = 27;
		public const int ImplMap = 28;
		public const int FieldRva = 29;
		public const int EncLog = 30;
		public const int EncMap = 31;
		public const int Assembly = 32;
		public const int AssemblyProcessor = 33;
		public const int AssemblyOS = 34;
		public const int AssemblyRef = 35;
		public const int AssemblyRefProcessor = 36;
		public const int AssemblyRefOS = 37;
		public const int File = 38;
		public const int ExportedType = 39;
		public const int ManifestResource = 40;
		public const int NestedClass = 41;
		public const int GenericParam = 42;
		public const int MethodSpec = 43;
		public const int GenericParamConstraint = 44;

		public const int TypeDefOrRef = 64;
		public const int HasConstant = 65;
		public const int HasCustomAttribute = 66;
		public const int HasFieldMarshal = 67;
		public const int HasDeclSecurity = 68;
		public const int MemberRefParent = 69;
		public const int HasSemantics = 70;
		public const int MethodDefOrRef = 71;
		public const int MemberForwarded = 72;
		public const int Implementation = 73;
		public const int CustomAttributeType = 80;
		public const int ResolutionScope = 81;
		public const int TypeOrMethodDef = 82;

		public const int DocumentTable = 97;
		public const int MethodDebugInfoTable = 99;
		public const int LocalScopeTable = 101;
		public const int LocalVariableTable = 102;
		public const int LocalConstantTable = 103;
		/// <summary>
		/// Listed in the HasCustomAttribute members. GetCodedIndexSize skips it because it has no
		/// slot in the 64 row counts.
		/// </summary>
		public const int ImportScopeTable = 112;

		/// <summary>
		/// Only the membership and the length of these arrays are used in this code. The length
		/// picks the tag bit count, and the members supply the largest row count.
		/// </summary>
		private static int[] kTableCodedIndex_TypeDefOrRef = new int[] { TypeDef, TypeRef, TypeSpec };
		private static int[] kTableCodedIndex_HasConstant = new int[] { Field, Param, Property };
		private static int[] kTableCodedIndex_HasCustomAttribute = new int[] { TypeRef, TypeDef, Method, MemberRef, ImportScopeTable };
		private static int[] kTableCodedIndex_HasFieldMarshal = new int[] { Event, Property };
		private static int[] kTableCodedIndex_HasDeclSecurity = new int[] { Module, ModuleRef, AssemblyRef, TypeRef };
		private static int[] kTableCodedIndex_MemberRefParent = new int[] { Field, Param };
		private static int[] kTableCodedIndex_HasSemantics = new int[] { TypeDef, Method, Assembly };
		private static int[] kTableCodedIndex_MethodDefOrRef = new int[] { TypeDef, TypeRef, ModuleRef, Method, TypeSpec };
		private static int[] kTableCodedIndex_MemberForwarded = new int[] { Method, MemberRef };
		private static int[] kTableCodedIndex_Implementation = new int[] { Field, Method };
		private static int[] kTableCodedIndex_CustomAttributeType = new int[] { File, AssemblyRef, ExportedType };
		private static int[] kTableCodedIndex_ResolutionScope = new int[] {
			Method, Field, TypeRef, TypeDef, Param, InterfaceImpl, MemberRef, Module,
			DeclSecurity, Property, Event, StandAloneSig, ModuleRef, TypeSpec, Assembly,
			AssemblyRef, File, ExportedType, ManifestResource, GenericParam
		};
		private static int[] kTableCodedIndex_TypeOrMethodDef = new int[] { TypeDef, Method };
		/// <summary>
		/// Indexed by the number of tables in a coded index, giving the bits needed to tell them
		/// apart: 2 tables need 1 bit, 5 need 3, and 20 need 5. It covers counts up to 32.
		/// </summary>
		private static int[] kCodedIndexBits = new int[] {
			0, 1, 1, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 4, 4, 4, 4,
			5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5, 5
		};

		/// <summary>
		/// Accepts only coded index kinds. A plain table id or any other value throws, with the
		/// value shown in hexadecimal.
		/// </summary>
		public static int[] GetCodedIndexTables(int index)
		{
			switch (index)
			{
				case TypeDefOrRef: return kTableCodedIndex_TypeDefOrRef;
				case HasConstant: return kTableCodedIndex_HasConstant;
				case HasCustomAttribute: return kTableCodedIndex_HasCustomAttribute;
				case HasFieldMarshal: return kTableCodedIndex_HasFieldMarshal;
				case HasDeclSecurity: return kTableCodedIndex_HasDeclSecurity;
				case MemberRefParent: return kTableCodedIndex_MemberRefParent;
				case HasSemantics: return kTableCodedIndex_HasSemantics;
				case MethodDefOrRef: return kTableCodedIndex_MethodDefOrRef;
				case MemberForwarded: return kTableCodedIndex_MemberForwarded;
				case Implementation: return kTableCodedIndex_Implementation;
				case CustomAttributeType: return kTableCodedIndex_CustomAttributeType;
				case ResolutionScope: return kTableCodedIndex_ResolutionScope;
				case TypeOrMethodDef: return kTableCodedIndex_TypeOrMethodDef;
				default: throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Unknown metadata index {0}.", index.ToString("X", CultureInfo.InvariantCulture)));
			}
		}

		/// <summary>
		/// No range check is made, so a count above 32 goes past the end of the table.
		/// </summary>
		public static int GetCodedIndexBits(int index)
		{
			return kCodedIndexBits[index];
		}
	}
}
