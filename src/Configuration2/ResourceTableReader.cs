/*
 * Parses a binary resource table from a stream, all inside the constructor, into an array of
 * NamedValue entries that GetEnumerator hands out. The constructor checks the header and reads the
 * type-name token table, the name hashes and the name offsets. It then follows each name offset to
 * a name and its value offset, and each value offset to a value. Values are decoded by ReadValue,
 * reached through one of two ReadParameter overloads chosen by the table version: version 1 maps a
 * type name to a code, and version 2 reads the code itself. Read7BitEncodedInt supplies the
 * variable-length integers used for name lengths, type indices and codes.
 */
using System;
using System.Collections;
using System.Reflection.Emit;
using System.Globalization;
using System.Text;
using System.IO;

namespace Configuration2
{
    sealed partial class ResourceTableReader
    {
        private NamedValue[] parameters;

        public ResourceTableReader(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);

            // The stream must start with this exact 32-bit value, read little-endian; anything
            // else aborts the parse.
            uint magic = reader.ReadUInt32();
            if (magic != 0xBEEFCACE)
                throw new InvalidOperationException(".settings file has been corrupted.");

            int form = reader.ReadInt32();
            // A form above 1 skips a length-prefixed header block; otherwise the header must name
            // the standard resource reader type.
            if (form > 1)
                reader.BaseStream.Seek(reader.ReadInt32(), SeekOrigin.Current);
            else
            {
                // Skips a 32-bit value, reads the reader type name, then skips the following
                // string; only the type name is checked.
                reader.ReadInt32();
                string type = reader.ReadString();
                reader.ReadString();
                if (! type.StartsWith("System.Resources.ResourceReader"))
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Format unsupported: {0}", type));
            }

            // Only versions 1 and 2 pass; the version later picks the ReadParameter overload for
            // every value.
            int version = reader.ReadInt32();
            if ((version != 2) && (version != 1))
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Version unsupported: {0}", version));

            // numParams is the entry count and sizes the hash, name-offset, value-offset, name and
            // result arrays below.
            int numParams = reader.ReadInt32();
            // The token table holds the type names that version-1 values refer to by index.
            string[] tokens = new string[(uint) reader.ReadInt32()];
            for (int index = 0; index < tokens.Length; index++)
            {
                tokens[index] = reader.ReadString();
            }

            // The token strings have variable length, so padding realigns the stream to an 8-byte
            // boundary before the fixed-width arrays; at position 45, 45 % 8 = 5, so 3 bytes are
            // skipped to reach 48.
            if ((reader.BaseStream.Position % 8) != 0)
            {
                reader.ReadBytes((int) (8 - (reader.BaseStream.Position % 8)));
            }

            // One 32-bit hash per entry, read in full so that the name offsets that follow line
            // up.
            int[] hashCodes = new int[(uint) numParams];
            for (int index = 0; index < hashCodes.Length; index++)
            {
                hashCodes[index] = reader.ReadInt32();
            }

            int[] nameOffsets = new int[(uint) numParams];
            for (int index = 0; index < nameOffsets.Length; index++)
            {
                nameOffsets[index] = reader.ReadInt32();
            }

            // startPos is the base for every value offset; endPos, the position just after it, is
            // the base for every name offset.
            long startPos = reader.ReadInt32();
            long endPos = reader.BaseStream.Position;


            int[] valueOffsets = new int[(uint) numParams];
            string[] names = new string[(uint) numParams];
            for (int index = 0; index < names.Length; index++)
            {
                // Names are reached by seeking, so endPos 200 with offset 14 reads the name at
                // 214, whatever order the names lie in.
                reader.BaseStream.Position = endPos + nameOffsets[index];
                // A name is a 7-bit-encoded byte count followed by that many UTF-16 bytes, so a
                // count of 10 yields a 5-character name.
                int length = Read7BitEncodedInt(reader);
                byte[] data = reader.ReadBytes(length);
                names[index] = Encoding.Unicode.GetString(data, 0, length);
                // The entry's 32-bit value offset sits right after its name.
                valueOffsets[index] = reader.ReadInt32();
            }

            // Entries keep the order of the name-offset array, not the order of the data on disk.
            this.parameters = new NamedValue[(uint) numParams];
            for (int index= 0; index < this.parameters.Length; index++)
            {
                // Reading a value leaves the stream wherever that value ends, so each entry seeks
                // to its own offset first.
                reader.BaseStream.Position = startPos + valueOffsets[index];
                NamedValue param = new NamedValue();
                param.Name = names[index];
                // Value stays null when nothing is decoded: an index of -1 in version 1, Code0, or
                // an unsupported type.
                param.Value = null;
                switch(version)
                {
                    case 1:
                    {
                        ReadParameter(param, reader, tokens);
                        break;
                    }
                    case 2:
                    {
                        ReadParameter(param, reader);
                        break;
                    }
                }
                this.parameters[index] = param;                    
            }
        }
        /// <summary>
        /// Version 1 names the value's type through the token table; the types that version 2
        /// codes directly are read the same way, any other type is not read.
        /// </summary>
        private static void ReadParameter(NamedValue param, BinaryReader reader, string[] tokens)
        {
            int index = Read7BitEncodedInt(reader);
            if (index == -1)
            {
                return;
            }
            string typeName = tokens[index];
            // Only the text before the first comma is kept, so "System.Int32, X" is matched as
            // "System.Int32".
            int comma = typeName.IndexOf(',');
            if (comma != -1)
            {
                typeName = typeName.Substring(0, comma);
            }
            // The position in TypeNames doubles as the EntryFlags code: "System.Int32" is at
            // position 8, so it is read as Code8, a 32-bit int; a name not in the list becomes
            // Code64, which ReadValue reports as unsupported, naming the type.
            int code = Array.IndexOf(TypeNames, typeName);
            ReadValue(param, reader, (code != -1) ? (EntryFlags)code : EntryFlags.Code64, typeName);
        }

        private static void ReadParameter(NamedValue param, BinaryReader reader)
        {
            // Version 2 stores the code directly, so no type name is at hand and an unsupported
            // code is reported by its number.
            EntryFlags code = (EntryFlags)Read7BitEncodedInt(reader);
            ReadValue(param, reader, code, null);
        }

        /// <summary>
        /// Order matters: each name's position must equal the EntryFlags code that ReadValue
        /// decodes for that type, and position 0 holds null so no name maps to Code0.
        /// </summary>
        private static readonly string[] TypeNames = new string[]
        {
            null, "System.String", "System.Boolean", "System.Char", "System.Byte", "System.SByte", "System.Int16", "System.UInt16",
            "System.Int32", "System.UInt32", "System.Int64", "System.UInt64", "System.Single", "System.Double", "System.Decimal",
            "System.DateTime", "System.TimeSpan"
        };

        /// <summary>
        /// Values of a user type are serialized objects; they are not deserialized, the entry
        /// carries an exception naming the type instead.
        /// </summary>
        private static void ReadValue(NamedValue param, BinaryReader reader, EntryFlags code, string typeName)
        {
            switch (code)
            {
                case EntryFlags.Code0: param.Value = null; break;
                case EntryFlags.Code1: param.Value = reader.ReadString(); break;
                case EntryFlags.Code2: param.Value = reader.ReadBoolean(); break;
                // A char is stored as its 16-bit UTF-16 code unit.
                case EntryFlags.Code3: param.Value = (char)reader.ReadUInt16(); break;
                case EntryFlags.Code4: param.Value = reader.ReadByte(); break;
                case EntryFlags.Code5: param.Value = reader.ReadSByte(); break;
                case EntryFlags.Code6: param.Value = reader.ReadInt16(); break;
                case EntryFlags.Code7: param.Value = reader.ReadUInt16(); break;
                case EntryFlags.Code8: param.Value = reader.ReadInt32(); break;
                case EntryFlags.Code9: param.Value = reader.ReadUInt32(); break;
                case EntryFlags.Code10: param.Value = reader.ReadInt64(); break;
                case EntryFlags.Code11: param.Value = reader.ReadUInt64(); break;
                case EntryFlags.Code12: param.Value = reader.ReadSingle(); break;
                case EntryFlags.Code13: param.Value = reader.ReadDouble(); break;
                case EntryFlags.Code14: param.Value = reader.ReadDecimal(); break;
                // The 64-bit value is decoded by DateTime.FromBinary, which restores both the
                // ticks and the kind.
                case EntryFlags.Code15: param.Value = DateTime.FromBinary(reader.ReadInt64()); break;
                case EntryFlags.Code16: param.Value = new TimeSpan(reader.ReadInt64()); break;
                // Code32 and Code33 carry a 32-bit byte length followed by the bytes; Code32
                // yields the byte array itself.
                case EntryFlags.Code32: param.Value = reader.ReadBytes(reader.ReadInt32()); break;
                // Code33 wraps the same payload in a read-only MemoryStream.
                case EntryFlags.Code33: param.Value = new MemoryStream(reader.ReadBytes(reader.ReadInt32()), false); break;
                // Any other code, Code64 included, leaves Value null and records a
                // NotSupportedException naming the type for version 1 or the decimal code for
                // version 2. The stream is not moved past the unread value, which does not matter
                // because the constructor seeks before each entry.
                default: param.SetException(new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "Type unsupported: {0}", (typeName != null) ? typeName : ((int)code).ToString(CultureInfo.InvariantCulture)))); break;
            }
        }

        /// <summary>
        /// An int written seven bits at a time, low bits first; a set high bit means more bytes
        /// follow.
        /// </summary>
        private static int Read7BitEncodedInt(BinaryReader reader)
        {
            int value = 0;
            int shift = 0;
            byte part;
            do
            {
                part = reader.ReadByte();
                // Example: the bytes 0xAC 0x02 give 0x2C (44) from the first byte, then 2 << 7 =
                // 256 from the second, for 300; the second byte's clear high bit ends the loop.
                value |= (part & 0x7F) << shift;
                shift += 7;
            }
            while ((part & 0x80) != 0);
            return value;
        }

        /// <summary>
        /// Codes 0 through 16 line up with TypeNames positions, 32 and 33 are length-prefixed byte
        /// payloads, and 64 is what ReadParameter uses for an unknown type name.
        /// </summary>
        private enum EntryFlags : int
        {
            Code0 = 0,
            Code1 = 1,
            Code2 = 2,
            Code3 = 3,
            Code4 = 4,
            Code5 = 5,
            Code6 = 6,
            Code7 = 7,
            Code8 = 8,
            Code9 = 9,
            Code10 = 10,
            Code11 = 11,
            Code12 = 12,
            Code13 = 13,
            Code14 = 14,
            Code15 = 15,
            Code16 = 16,
            Code32 = 32,
            Code33 = 33,
            Code64 = 64,
        }
        /// <summary>
        /// Enumerates the entries in the order the constructor built them, as plain objects that
        /// must be cast to NamedValue.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.parameters.GetEnumerator();
        }
    }
}
