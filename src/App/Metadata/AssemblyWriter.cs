/*
 * Writes an assembly's modules as portable executable files, one file per module. WriteModule lays
 * out up to three sections in order. The text section holds the CLI header, method bodies,
 * strong-name space, managed resources, metadata, import table and entry stub. An optional
 * unmanaged resource section follows, then a relocation section with one fixup for the stub's jump
 * operand. Each section's addresses come from the one before it. The PE header and section table
 * are written last, at offset zero, once every size is known.
 */
namespace App.Metadata {
	using System;
	using System.IO;
	using System.Text;
	using Reflector.CodeModel;

	internal sealed class AssemblyWriter
	{
		/// <summary>
		/// Modules from index 1 up are written first, into fileName's directory under their own
		/// names; module 0 goes to fileName itself and is written last.
		/// </summary>
		public static void WriteAssembly(IAssembly assembly, string fileName)
		{
			string directory; int index; IModule module; string moduleFileName;
			directory = Path.GetDirectoryName(fileName);
			for(index = 1; index < assembly.Modules.Count; index++)
			{
				module = assembly.Modules[index];
				moduleFileName = Path.Combine(directory, module.Name);
				AssemblyWriter.WriteModule(assembly.Modules[index], moduleFileName, false, string.Empty, string.Empty);
			}
			AssemblyWriter.WriteModule(assembly.Modules[0], fileName, false, string.Empty, string.Empty);
		}

		private static void WriteModule(IModule module, string fileName, bool delaySign, string keyFile, string keyContainer)
		{
			byte[] keyPair; FileStream stream; BinaryWriter writer; ImageSectionCollection sections; SectionHeader textSection; SectionHeader resourceSection; SectionHeader relocationSection;
			PeFileHeader header; SectionHeader previousSection; int relocationAddress; int headersSize; CorHeader corHeader; MetadataHeader metadataHeader; AssemblyImageWriter imageWriter;
			int offset; int signatureSize; int resourcesSize; int metadataStart; Win32ResourceWriter resourceWriter; AssemblyType assemblyType;
			// Reading the key first means a missing key file throws before the output file is
			// created or truncated.
			keyPair = AssemblyWriter.ReadKeyFile(keyFile);
			stream = new FileStream
				(
					PathUtilities.ExpandPath(fileName),
					FileMode.Create,
					FileAccess.ReadWrite,
					FileShare.None
				)
			;
			try{
			writer = new BinaryWriter(stream);
			// Sections are added in layout order; the section table is written in this same order,
			// and sections[1] later serves as base of data.
			sections = new ImageSectionCollection();
			textSection = new SectionHeader(Resources2.StringTable.GetString(53212), 0x60000020);
			sections.Add(textSection);
			resourceSection = null;
			if(module.UnmanagedResources.Count > 0)
			{
				resourceSection = new SectionHeader(Resources2.StringTable.GetString(53221), 0x40000040);
				sections.Add(resourceSection);
			}
			relocationSection = new SectionHeader(Resources2.StringTable.GetString(53230), 0x42000040);
			sections.Add(relocationSection);
			header = new PeFileHeader();
			header.SetNumberOfSections((ushort)sections.Count);
			header.FileAlignment = module.FileAlignment;
			assemblyType = AssemblyWriter.GetAssemblyType(module);
			// Library and Console both get subsystem 3 and Application gets 2; libraries also get
			// bit 8192 in the file characteristics, and any other type keeps the header's
			// defaults.
			switch(assemblyType)
			{
				case AssemblyType.Library:
					header.SetCharacteristics((ushort)(header.GetCharacteristics() | 8192));
					header.SetSubsystem(3);
					break;
				case AssemblyType.Console:
					header.SetSubsystem(3);
					break;
				case AssemblyType.Application:
					header.SetSubsystem(2);
					break;
			}
			previousSection = null;
			relocationAddress = -1;
			if(textSection != null)
			{
				// Raw data starts after the headers and section table, rounded up to
				// FileAlignment: 376 header bytes with an alignment of 512 give ceil(0.73) * 512 =
				// 512.
				headersSize = header.GetHeaderSize() + sections.GetSize();
				textSection.SetVirtualAddress((uint)0x00002000);
				textSection.SetPointerToRawData((uint)((int)Math.Ceiling((double)headersSize / header.FileAlignment) * header.FileAlignment));
				corHeader = new CorHeader();
				metadataHeader = new MetadataHeader(module.TargetRuntimeVersion);
				imageWriter = new AssemblyImageWriter(module);
				// Skips the CLI header's bytes; the header is written into this gap only once
				// every directory it points to is known.
				writer.BaseStream.Position = textSection.GetPointerToRawData() + corHeader.GetSize();
				offset = 0;
				if(imageWriter.GetMethodBodies().Length > 0)
				{
					imageWriter.GetMethodBodies().WriteTo(writer.BaseStream);
					offset += imageWriter.GetMethodBodies().Length;
					// Pads method bodies with zeros to a 4-byte boundary: 37 bytes of bodies get 3
					// zero bytes, leaving offset at 40.
					for(; (offset % 4) != 0; offset++)
						writer.BaseStream.WriteByte(0);
				}
				if(module.Assembly != null && module.Assembly.PublicKey != null && module.Assembly.PublicKey.Length > 0)
				{
					// Reserves the public key length less 32 bytes, but at least 128: a 160-byte
					// key gives 128 and a 288-byte key gives 256. Only the stream position moves;
					// nothing is written into the space.
					signatureSize = module.Assembly.PublicKey.Length - 32;
					if(signatureSize < 128)
						signatureSize = 128;
					corHeader.GetStrongNameSignature().SetAddress((uint)(textSection.GetVirtualAddress() + corHeader.GetSize() + offset));
					corHeader.GetStrongNameSignature().SetSize(signatureSize);
					offset += signatureSize;
					writer.BaseStream.Position += signatureSize;
				}
				if(imageWriter.GetManagedResources().Length > 0)
				{
					imageWriter.GetManagedResources().WriteTo(writer.BaseStream);
					resourcesSize = imageWriter.GetManagedResources().Length;
					for (; (resourcesSize % 4) != 0; resourcesSize++)
						writer.Write((byte)0);
					corHeader.Resources.SetAddress((uint)(textSection.GetVirtualAddress() + corHeader.GetSize() + offset));
					corHeader.Resources.SetSize(resourcesSize);
					offset += resourcesSize;
				}
				corHeader.SetEntryPointToken(imageWriter.GetEntryPointToken());
				corHeader.GetMetadata().SetAddress((uint)(textSection.GetVirtualAddress() + corHeader.GetSize() + offset));
				// The metadata size comes from stream positions around both writes, and
				// imageWriter gets the RVA just past the CLI header as its base.
				metadataStart = (int)writer.BaseStream.Position;
				metadataHeader.Write(writer);
				imageWriter.Write(writer.BaseStream, metadataHeader.GetStreamHeaders(), (int)textSection.GetVirtualAddress() + corHeader.GetSize());
				corHeader.GetMetadata().SetSize((int)(writer.BaseStream.Position - metadataStart));
				// The import table follows the metadata; the returned RVA of the stub's jump
				// operand is what the relocation block later points at.
				relocationAddress = AssemblyWriter.WriteImportTable(writer, textSection, header, AssemblyWriter.GetAssemblyType(module));
				textSection.SetVirtualSize((int)(writer.BaseStream.Position - textSection.GetPointerToRawData()));
				textSection.SetRawSize((int)Math.Ceiling((double)textSection.GetVirtualSize() / header.FileAlignment) * header.FileAlignment);
				writer.BaseStream.Position = textSection.GetPointerToRawData();
				header.GetCliHeader().SetAddress(textSection.GetVirtualAddress());
				header.GetCliHeader().SetSize(corHeader.GetSize());
				corHeader.Write(writer);
				header.SetBaseOfCode(textSection.GetVirtualAddress());
				header.SetSizeOfCode(textSection.GetRawSize());
				previousSection = textSection;
			}
			if(resourceSection != null)
			{
				// The next section starts at the previous VA plus the previous raw size rounded up
				// to SectionAlignment, with its file pointer aligned the same way by
				// FileAlignment: text at 0x2000 with raw size 0x1400 and section alignment 0x2000
				// puts this section at 0x4000.
				resourceSection.SetVirtualAddress(previousSection.GetVirtualAddress() + (uint)(header.GetSectionAlignment() * (int)Math.Ceiling((double)previousSection.GetRawSize() / header.GetSectionAlignment())));
				resourceSection.SetPointerToRawData(previousSection.GetPointerToRawData() + (uint)(header.FileAlignment * (int)Math.Ceiling((double)previousSection.GetRawSize() / header.FileAlignment)));
				writer.BaseStream.Position = resourceSection.GetPointerToRawData();
				resourceWriter = new Win32ResourceWriter(module.UnmanagedResources);
				resourceWriter.Write(writer, resourceSection.GetVirtualAddress());
				resourceSection.SetVirtualSize((int)(writer.BaseStream.Position - resourceSection.GetPointerToRawData()));
				resourceSection.SetRawSize((int)Math.Ceiling((double)resourceSection.GetVirtualSize() / header.FileAlignment) * header.FileAlignment);
				// Seeks so the single zero byte lands on the last byte of the aligned raw size: a
				// virtual size of 0x130 with alignment 0x200 skips 0xCF bytes, then the written
				// byte ends the section at 0x200.
				writer.BaseStream.Position += header.FileAlignment - resourceSection.GetVirtualSize() % header.FileAlignment - 1;
				writer.Write((byte)0);
				header.GetResourceTable().SetAddress(resourceSection.GetVirtualAddress());
				header.GetResourceTable().SetSize(resourceSection.GetVirtualSize());
				header.SetSizeOfInitializedData(header.GetSizeOfInitializedData() + resourceSection.GetRawSize());
				previousSection = resourceSection;
			}
			if(relocationSection != null)
			{
				relocationSection.SetVirtualAddress(previousSection.GetVirtualAddress() + (uint)(header.GetSectionAlignment() * (int)Math.Ceiling((double)previousSection.GetRawSize() / header.GetSectionAlignment())));
				relocationSection.SetVirtualSize(0xc);
				relocationSection.SetPointerToRawData(previousSection.GetPointerToRawData() + (uint)(header.FileAlignment * (int)Math.Ceiling((double)previousSection.GetRawSize() / header.FileAlignment)));
				relocationSection.SetRawSize((int)header.FileAlignment);
				writer.BaseStream.Position = relocationSection.GetPointerToRawData();
				// One relocation block: the 4096-byte page base, block size 12, one entry packing
				// 0x3000 with the offset inside the page, then a zero entry as padding. A
				// relocationAddress of 0x2F6A gives page 0x2000 and entry 0x3F6A.
				writer.Write((relocationAddress / 4096) * 4096);
				writer.Write(0xc);
				writer.Write((short)(0x3000 | (relocationAddress % 4096)));
				writer.Write((short)0x0);
				// The 12 written bytes, a skip of FileAlignment - 13 and one final byte make the
				// section exactly FileAlignment bytes long, matching its raw size.
				writer.BaseStream.Position += header.FileAlignment - 13;
				writer.Write((byte)0);
				header.GetBaseRelocationTable().SetAddress(relocationSection.GetVirtualAddress());
				header.GetBaseRelocationTable().SetSize(relocationSection.GetVirtualSize());
				header.SetSizeOfInitializedData(header.GetSizeOfInitializedData() + relocationSection.GetRawSize());
				previousSection = relocationSection;
			}
			header.SetSizeOfHeaders(textSection.GetPointerToRawData());
			header.SetSizeOfImage((uint)(relocationSection.GetVirtualAddress() + (int)(Math.Ceiling((double)relocationSection.GetVirtualSize() / header.GetSectionAlignment()) * header.GetSectionAlignment())));
			header.SetBaseOfData(sections[1].GetVirtualAddress());
			// Headers go last because their fields depend on every section's final size and
			// address; the section table follows the PE header directly.
			writer.BaseStream.Position = 0;
			header.Write(writer);
			sections.Write(writer);
			}finally{ if(stream!=null)((IDisposable)stream).Dispose(); }
			if(!delaySign)
			{
				if(keyPair != null)
					UnsupportedOperations.Unimplemented(fileName, keyPair);
				else if(keyContainer != null && keyContainer.Length > 0)
					UnsupportedOperations.Unimplemented(fileName, keyContainer);
			}
		}

		/// <summary>
		/// Appends, at a 4-byte boundary, an import descriptor, its lookup table, a hint/name
		/// entry, the DLL name, a jump stub used as entry point and the import address table. It
		/// then sets the header's entry point and import directories and returns the RVA of the
		/// stub's 4-byte operand.
		/// </summary>
		private static int WriteImportTable(BinaryWriter writer, SectionHeader textSection, PeFileHeader header, AssemblyType assemblyType)
		{
			int position; uint importTableAddress; uint lookupTableAddress; int stubSize; uint hintNameAddress; uint dllNameAddress; uint addressTableAddress; string entryName; char entryCharacter; char dllCharacter; char[] characters; int index;
			position = (int)writer.BaseStream.Position;
			while(position % 4 != 0)
			{
				position++;
				writer.Write((byte)0);
			}
			importTableAddress = (uint)(textSection.GetVirtualAddress() + position - textSection.GetPointerToRawData());
			// A 20-byte descriptor plus a 20-byte empty terminator puts the lookup table at +40,
			// and its entry and terminator put the hint/name at +48. The address table sits
			// stubSize bytes past the stub's operand, so the bytes written below must end exactly
			// where these fixed offsets place the next item.
			lookupTableAddress = importTableAddress + 40;
			stubSize = 12;
			hintNameAddress = lookupTableAddress + 8;
			dllNameAddress = hintNameAddress + 14;
			addressTableAddress = unchecked(dllNameAddress + 14 + 4 + (uint)stubSize);
			// The entry point is the opcode pair 0xff 0x25, two bytes before the operand: an x86
			// indirect jump through the absolute address held in that operand.
			header.SetAddressOfEntryPoint(unchecked(addressTableAddress - (uint)stubSize - 2));
			header.GetImportTable().SetAddress(importTableAddress);
			header.GetImportTable().SetSize((int)(header.GetAddressOfEntryPoint() - importTableAddress) - 2);
			header.GetImportAddressTable().SetAddress(addressTableAddress);
			header.GetImportAddressTable().SetSize(8);
			writer.Write(lookupTableAddress);
			writer.Write((int)0);
			writer.Write((int)0);
			writer.Write(dllNameAddress);
			writer.Write(addressTableAddress);
			writer.BaseStream.Position += 20;
			writer.Write(hintNameAddress);
			writer.Write((int)0);
			// A zero hint precedes the name; each char is cast to one byte, keeping only its low 8
			// bits.
			writer.Write((short)0);
			entryName = assemblyType == AssemblyType.Library ? Resources2.StringTable.GetString(53256) : Resources2.StringTable.GetString(53239);
			characters = entryName.ToCharArray();
			for(index = 0; index < characters.Length; index++)
			{
				entryCharacter = characters[index];
				writer.Write((byte)entryCharacter);
			}
			writer.Write((byte)0);
			characters = Resources2.StringTable.GetString(53273).ToCharArray();
			for(index = 0; index < characters.Length; index++)
			{
				dllCharacter = characters[index];
				writer.Write((byte)dllCharacter);
			}
			writer.Write((byte)0);
			writer.Write((short)0);
			writer.Write((short)0);
			writer.Write((byte)0xff);
			writer.Write((byte)0x25);
			// The operand is an absolute address, image base plus the address table's RVA, which
			// is why it needs the base relocation.
			writer.Write((int)(addressTableAddress + header.GetImageBase()));
			writer.Write((int)0);
			writer.Write((int)0);
			writer.Write(hintNameAddress);
			writer.Write((int)0);
			return unchecked((int)addressTableAddress - stubSize);
		}

		/// <summary>
		/// Returns null when the expanded path is null or empty and throws FileNotFoundException
		/// when the file is missing; otherwise it reads the file into an array sized from the
		/// stream length.
		/// </summary>
		private static byte[] ReadKeyFile(string fileName)
		{
			byte[] data; FileStream stream;
			data = null;
			fileName = PathUtilities.ExpandPath(fileName);
			if(fileName != null && fileName.Length > 0)
			{
				if(!File.Exists(fileName))
					throw new FileNotFoundException(Resources2.StringTable.GetString(53290));
				stream = File.OpenRead(fileName);
				try{
				data = new byte[stream.Length];
				stream.Read(data, 0, data.Length);
				}finally{ if(stream!=null)((IDisposable)stream).Dispose(); }
			}
			return data;
		}

		private static AssemblyType GetAssemblyType(IModule module)
		{
			// Only a module equal to its assembly's first module takes the assembly's type; any
			// other module, or one with no assembly, is written as a library.
			if(module.Assembly != null && module.Assembly.Modules.Count > 0 && module.Equals(module.Assembly.Modules[0]))
				return module.Assembly.Type;
			return AssemblyType.Library;
		}
	}
}
