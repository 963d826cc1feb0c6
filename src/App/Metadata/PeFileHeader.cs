namespace App.Metadata {
	using System;
	using System.IO;

	/// <summary>
	/// The headers of a PE32 image as AssemblyWriter writes them: the DOS header, the PE
	/// signature, the file header and the optional header with its data directories. The section
	/// table follows them.
	/// </summary>
	internal sealed class PeFileHeader
	{
		private ushort numberOfSections;
		private ushort characteristics = 0x010E;
		private ushort subsystem = 3;
		private int fileAlignment = 0x200;
		private uint addressOfEntryPoint;
		private uint baseOfCode;
		private uint baseOfData;
		private int sizeOfCode;
		private int sizeOfInitializedData;
		private uint sizeOfHeaders;
		private uint sizeOfImage;
		private DirectoryEntry[] directories;

		public PeFileHeader()
		{
			this.directories = new DirectoryEntry[16];
			for(int index = 0; index < this.directories.Length; index++)
				this.directories[index] = new DirectoryEntry(0, 0);
		}

		public int FileAlignment
		{
			get { return this.fileAlignment; }
			set { this.fileAlignment = value; }
		}

		public void SetNumberOfSections(ushort value)
		{
			this.numberOfSections = value;
		}

		public ushort GetCharacteristics()
		{
			return this.characteristics;
		}

		public void SetCharacteristics(ushort value)
		{
			this.characteristics = value;
		}

		public void SetSubsystem(ushort value)
		{
			this.subsystem = value;
		}

		/// <summary>
		/// The bytes before the section table: the 128-byte DOS header, the signature, the
		/// 20-byte file header and the 224-byte optional header.
		/// </summary>
		public int GetHeaderSize()
		{
			return 0x80 + 4 + 20 + 224;
		}

		public int GetSectionAlignment()
		{
			return 0x2000;
		}

		public uint GetImageBase()
		{
			return 0x400000;
		}

		public uint GetAddressOfEntryPoint()
		{
			return this.addressOfEntryPoint;
		}

		public void SetAddressOfEntryPoint(uint value)
		{
			this.addressOfEntryPoint = value;
		}

		public void SetBaseOfCode(uint value)
		{
			this.baseOfCode = value;
		}

		public void SetBaseOfData(uint value)
		{
			this.baseOfData = value;
		}

		public void SetSizeOfCode(int value)
		{
			this.sizeOfCode = value;
		}

		public int GetSizeOfInitializedData()
		{
			return this.sizeOfInitializedData;
		}

		public void SetSizeOfInitializedData(int value)
		{
			this.sizeOfInitializedData = value;
		}

		public void SetSizeOfHeaders(uint value)
		{
			this.sizeOfHeaders = value;
		}

		public void SetSizeOfImage(uint value)
		{
			this.sizeOfImage = value;
		}

		public DirectoryEntry GetImportTable()
		{
			return this.directories[1];
		}

		public DirectoryEntry GetResourceTable()
		{
			return this.directories[2];
		}

		public DirectoryEntry GetBaseRelocationTable()
		{
			return this.directories[5];
		}

		public DirectoryEntry GetImportAddressTable()
		{
			return this.directories[12];
		}

		public DirectoryEntry GetCliHeader()
		{
			return this.directories[14];
		}

		public void Write(BinaryWriter writer)
		{
			// DOS HEADER: only the signature and the offset of the PE signature are used.
			writer.Write((ushort)0x5A4D);
			writer.Write(new byte[0x3A]);
			writer.Write((int)0x80);
			writer.Write(new byte[0x40]);
			writer.Write((uint)0x00004550);
			// FILE HEADER: i386, no symbols, the PE32 optional header's size.
			writer.Write((ushort)0x014C);
			writer.Write(this.numberOfSections);
			writer.Write((int)0);
			writer.Write((int)0);
			writer.Write((int)0);
			writer.Write((ushort)224);
			writer.Write(this.characteristics);
			// OPTIONAL HEADER
			writer.Write((ushort)0x010B);
			writer.Write((byte)8);
			writer.Write((byte)0);
			writer.Write(this.sizeOfCode);
			writer.Write(this.sizeOfInitializedData);
			writer.Write((int)0);
			writer.Write(this.addressOfEntryPoint);
			writer.Write(this.baseOfCode);
			writer.Write(this.baseOfData);
			writer.Write(this.GetImageBase());
			writer.Write(this.GetSectionAlignment());
			writer.Write(this.fileAlignment);
			// Operating system 4.0, image 0.0, subsystem 4.0, no Win32 version.
			writer.Write((ushort)4);
			writer.Write((ushort)0);
			writer.Write((ushort)0);
			writer.Write((ushort)0);
			writer.Write((ushort)4);
			writer.Write((ushort)0);
			writer.Write((int)0);
			writer.Write(this.sizeOfImage);
			writer.Write(this.sizeOfHeaders);
			writer.Write((int)0);
			writer.Write(this.subsystem);
			writer.Write((ushort)0);
			// Stack and heap reserve and commit sizes, loader flags.
			writer.Write((int)0x100000);
			writer.Write((int)0x1000);
			writer.Write((int)0x100000);
			writer.Write((int)0x1000);
			writer.Write((int)0);
			writer.Write(this.directories.Length);
			for(int index = 0; index < this.directories.Length; index++)
				this.directories[index].Write(writer);
		}
	}
}
