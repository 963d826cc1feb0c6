/*
 * Holds one 40-byte PE section table entry, read from and written to a stream in the same field
 * order. It gives access to the addresses and sizes the writer lays out, and it turns an address
 * into a file offset.
 */
namespace App.Metadata {
	using System;
	using System.IO;
	using System.Text;

	internal sealed class SectionHeader
	{
		private string name;
		private int virtualSize;
		private uint virtualAddress;
		private int sizeOfRawData;
		private uint pointerToRawData;
		private int pointerToRelocations;
		private int pointerToLinenumbers;
		private ushort numberOfRelocations;
		private ushort numberOfLinenumbers;
		private int characteristics;

		public SectionHeader(string name, int characteristics)
		{
			this.name = name;
			this.characteristics = characteristics;
		}

		public SectionHeader(BinaryReader reader)
		{
			// The name is read as 8 ASCII bytes, and Trim(new char[1]) strips the NUL padding,
			// since that array's only char is '\0'.
			this.name = Encoding.ASCII.GetString(reader.ReadBytes(8), 0, 8).Trim(new char[1]);
			this.virtualSize = reader.ReadInt32();
			this.virtualAddress = reader.ReadUInt32();
			this.sizeOfRawData = reader.ReadInt32();
			this.pointerToRawData = reader.ReadUInt32();
			this.pointerToRelocations = reader.ReadInt32();
			this.pointerToLinenumbers = reader.ReadInt32();
			this.numberOfRelocations = reader.ReadUInt16();
			this.numberOfLinenumbers = reader.ReadUInt16();
			this.characteristics = reader.ReadInt32();
		}

		public void Write(BinaryWriter writer)
		{
			byte[] nameBytes;
			nameBytes = new byte[8];
			// The fresh array pads names shorter than 8 bytes with zeros; a name longer than 8
			// bytes makes GetBytes throw ArgumentException.
			Encoding.ASCII.GetBytes(this.name, 0, this.name.Length, nameBytes, 0);
			writer.Write(nameBytes);
			// Field widths add to 8 + 6 × 4 + 2 × 2 + 4 = 40 bytes, in the same order the reading
			// constructor uses.
			writer.Write(this.virtualSize);
			writer.Write(this.virtualAddress);
			writer.Write(this.sizeOfRawData);
			writer.Write(this.pointerToRawData);
			writer.Write(this.pointerToRelocations);
			writer.Write(this.pointerToLinenumbers);
			writer.Write(this.numberOfRelocations);
			writer.Write(this.numberOfLinenumbers);
			writer.Write(this.characteristics);
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public uint GetVirtualAddress()
		{
			return this.virtualAddress;
		}

		public void SetVirtualAddress(uint value)
		{
			this.virtualAddress = value;
		}

		public int GetVirtualSize()
		{
			return this.virtualSize;
		}

		public void SetVirtualSize(int value)
		{
			this.virtualSize = value;
		}

		public uint GetPointerToRawData()
		{
			return this.pointerToRawData;
		}

		public void SetPointerToRawData(uint value)
		{
			this.pointerToRawData = value;
		}

		/// <summary>
		/// The file offset of an address inside this section's raw data, or -1 when the section
		/// doesn't hold it.
		/// </summary>
		public int GetFileOffset(uint address)
		{
			// The section covers the larger of its virtual and raw sizes. With VA 0x2000, virtual
			// size 0x150, raw size 0x200 and raw pointer 0x400, address 0x2010 maps to 0x410 and
			// 0x21FF still maps, to 0x5FF, while 0x2200 gives -1.
			if ((address >= this.virtualAddress) && (address < this.virtualAddress + (uint)Math.Max(this.virtualSize, this.sizeOfRawData)))
			{
				return (int)(address - this.virtualAddress + this.pointerToRawData);
			}
			return -1;
		}

		public int GetRawSize()
		{
			return this.sizeOfRawData;
		}

		public void SetRawSize(int value)
		{
			this.sizeOfRawData = value;
		}

		public override string ToString()
		{
			string[] parts;
			// Alternates label strings from the string table with the name and the four address
			// and size fields, each formatted by one looked-up format string.
			parts = new string[10];parts[0]=Resources2.StringTable.GetString(61521);
			parts[1] = this.name;parts[2]=Resources2.StringTable.GetString(61534);
			parts[3] = this.virtualAddress.ToString(Resources2.StringTable.GetString(33610));parts[4]=Resources2.StringTable.GetString(10017);
			parts[5] = this.virtualSize.ToString(Resources2.StringTable.GetString(33610));parts[6]=Resources2.StringTable.GetString(61555);
			parts[7] = this.pointerToRawData.ToString(Resources2.StringTable.GetString(33610));parts[8]=Resources2.StringTable.GetString(10017);
			parts[9] = this.sizeOfRawData.ToString(Resources2.StringTable.GetString(33610));
			return string.Concat(parts);
		}
	}
}
