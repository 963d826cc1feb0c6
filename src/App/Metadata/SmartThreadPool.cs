/*
 * Holds two fixed-layout binary headers of a managed executable image. Each is built either from
 * defaults in code or by reading its fields in order from a BinaryReader, and Write puts the
 * fields back in that same order. CorHeader carries a size, a runtime version, flags, an entry
 * point token and a run of DirectoryEntry records, and only the entry point token can change after
 * construction. MetadataHeader carries a signature, a version pair and a runtime version string,
 * and its reading constructor rejects any signature or version pair other than the ones its string
 * constructor sets. Every catch block passes the exception, a numeric code and the locals to
 * Diagnostics.ExceptionReporter.Report, then rethrows it unchanged.
 */
namespace App.Metadata {
    using System;
    using System.IO;
    using System.Text;
    /// <summary>
    /// The reading constructor and Write handle these fields in the same order, so a header that is
    /// read and written back keeps its layout. Adding or moving a field means changing both methods
    /// the same way.
    /// </summary>
    [SmartAssembly.SmartExceptionsCore.TypeId(518)]
    internal sealed class CorHeader {
        private int size;
        private ushort majorRuntimeVersion;
        private ushort minorRuntimeVersion;
        private DirectoryEntry metadata;
        private uint flags;
        private int entryPointToken;
        private DirectoryEntry resources;
        private DirectoryEntry strongNameSignature;
        private DirectoryEntry codeManagerTable;
        private DirectoryEntry vtableFixups;
        private DirectoryEntry exportAddressTableJumps;
        private DirectoryEntry managedNativeHeader;
        // Properties
        public DirectoryEntry GetMetadata() {
            try {
                return this.metadata;
            } catch (Exception exception) {
                Diagnostics.ExceptionReporter.Report(exception, 5091, this);
                throw;
            }
        }

        public DirectoryEntry Resources {
            get {
                try {
                    return this.resources;
                } catch (Exception exception) {
                    Diagnostics.ExceptionReporter.Report(exception, 5092, this);
                    throw;
                }
            }
        }

        public DirectoryEntry GetStrongNameSignature() {
            try {
                return this.strongNameSignature;
            } catch (Exception exception) {
                Diagnostics.ExceptionReporter.Report(exception, 5093, this);
                throw;
            }
        }

        public bool Required32Bit {
            get {
                try {
                    // flags is unsigned, so the mask test is true exactly when the bit with value
                    // 2 is set. For example, flags 3 gives 2 and true, and flags 1 gives 0 and
                    // false.
                    return ((this.flags & 2) > 0);
                } catch (Exception exception) {
                    Diagnostics.ExceptionReporter.Report(exception, 5094, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// The byte size of the header as it is written.
        /// </summary>
        public int GetSize() {
            // The value is either the one read from the stream or the default 0x48 (72). It is
            // never recomputed from the other fields, so Write emits whatever was stored.
            return this.size;
        }

        public int GetEntryPointToken() {
            return this.entryPointToken;
        }

        public void SetEntryPointToken(int token) {
            this.entryPointToken = token;
        } // Methods
        public CorHeader() {
            try {
                this.size = 0x48;
                this.majorRuntimeVersion = 2;
                this.minorRuntimeVersion = 0;
                this.metadata = new DirectoryEntry(0, 0);
                // The default header has only bit 1 set, so Required32Bit returns false for a
                // new instance.
                this.flags = 1;
                this.entryPointToken = 0;
                this.resources = new DirectoryEntry(0, 0);
                this.strongNameSignature = new DirectoryEntry(0, 0);
                this.codeManagerTable = new DirectoryEntry(0, 0);
                this.vtableFixups = new DirectoryEntry(0, 0);
                this.exportAddressTableJumps = new DirectoryEntry(0, 0);
                this.managedNativeHeader = new DirectoryEntry(0, 0);
            } catch (Exception exception) {
                Diagnostics.ExceptionReporter.Report(exception, 5085, this);
                throw;
            }
        }

        public CorHeader(BinaryReader A_1) {
            try {
                // The size is read as unsigned, stored as int, and written back by Write as a
                // 4-byte int.
                this.size = (int)A_1.ReadUInt32();
                this.majorRuntimeVersion = A_1.ReadUInt16();
                this.minorRuntimeVersion = A_1.ReadUInt16();
                this.metadata = new DirectoryEntry(A_1);
                this.flags = A_1.ReadUInt32();
                this.entryPointToken = A_1.ReadInt32();
                this.resources = new DirectoryEntry(A_1);
                this.strongNameSignature = new DirectoryEntry(A_1);
                this.codeManagerTable = new DirectoryEntry(A_1);
                this.vtableFixups = new DirectoryEntry(A_1);
                this.exportAddressTableJumps = new DirectoryEntry(A_1);
                this.managedNativeHeader = new DirectoryEntry(A_1);
            } catch (Exception exception) {
                Diagnostics.ExceptionReporter.Report(exception, 5086, this, A_1);
                throw;
            }
        }

        /// <summary>
        /// Each DirectoryEntry writes itself, so the total length written depends on
        /// DirectoryEntry.Write as well as on the fixed fields here.
        /// </summary>
        public void Write(BinaryWriter A_1) {
            try {
                A_1.Write(this.size);
                A_1.Write(this.majorRuntimeVersion);
                A_1.Write(this.minorRuntimeVersion);
                this.metadata.Write(A_1);
                A_1.Write(this.flags);
                A_1.Write(this.entryPointToken);
                this.resources.Write(A_1);
                this.strongNameSignature.Write(A_1);
                this.codeManagerTable.Write(A_1);
                this.vtableFixups.Write(A_1);
                this.exportAddressTableJumps.Write(A_1);
                this.managedNativeHeader.Write(A_1);
            } catch (Exception exception) {
                Diagnostics.ExceptionReporter.Report(exception, 5087, this, A_1);
                throw;
            }
        }
    }
    [SmartAssembly.SmartExceptionsCore.TypeId(549)]
    internal sealed class MetadataHeader
    {
        // Fields
        private uint signature;
        private ushort majorVersion;
        private ushort minorVersion;
        private uint reserved;
        private string version;
        private ushort flags;

        // Properties
        public string TargetRuntimeVersion {
            get {
                try {
                    return this.version;
                }
                catch (Exception exception) {
                    Diagnostics.ExceptionReporter.Report(exception, 5410, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// The byte size of the header that Write puts before the stream headers: signature,
        /// versions, reserved word, the 12-byte version string with its length, and flags.
        /// </summary>
        public int GetStreamHeaders() {
            // The sum is 4 + 2 + 2 + 4 for signature, versions and reserved word, 4 for the
            // length, 12 for the version buffer and 2 for flags, giving 30. This matches the fixed
            // 12-byte buffer that Write emits whenever it succeeds.
            return 30;
        }

        // Methods
        public MetadataHeader(string A_1) {
            try {
                // These are the values the reading constructor demands, so a header built here and
                // written out can be read back without an exception.
                this.signature = 0x424a5342;
                this.majorVersion = 1;
                this.minorVersion = 1;
                this.reserved = 0;
                this.version = A_1;
                this.flags = 0;
            } catch (Exception exception) {
                Diagnostics.ExceptionReporter.Report(exception, 5406, this, A_1);
                throw;
            }
        }

        public MetadataHeader(BinaryReader A_1) {
            int num2 = 0;
            char[] trimChars = null;
            try {
                this.signature = A_1.ReadUInt32();
                this.majorVersion = A_1.ReadUInt16();
                this.minorVersion = A_1.ReadUInt16();
                this.reserved = A_1.ReadUInt32();
                // This is the stored byte length of the version field, including any zero bytes
                // after the text.
                num2 = A_1.ReadInt32();
                // A new one-element char array holds '\0', so Trim strips only zero characters
                // from both ends of the decoded string.
                trimChars = new char[1];
                this.version = Encoding.ASCII.GetString(A_1.ReadBytes(num2), 0, num2).Trim(trimChars);
                // Skips padding up to the next multiple of 4. For length 10 it tests 10 and 11,
                // reading two bytes, and stops at 12. For length 12, as Write produces, it reads
                // none. Because of the post-increment, num2 no longer equals the length after the
                // loop.
                while ((num2++ % 4) != 0) {
                    A_1.ReadByte();
                }
                this.flags = A_1.ReadUInt16();
                // The checks run only after flags is read, so when one throws, the reader has
                // already moved past the whole header.
                if (this.signature != 0x424a5342) {
                    throw new InvalidOperationException(Resources2.StringTable.adu(0xdc07));
                }
                if ((this.majorVersion != 1) || (this.minorVersion != 1)) {
                    throw new InvalidOperationException(Resources2.StringTable.adu(0xdc44));
                }
            } catch (Exception exception) {
                Diagnostics.ExceptionReporter.Report(exception, 5407, num2, trimChars, this, A_1);
                throw;
            }
        }

        public void Write(BinaryWriter A_1) {
            byte[] bytes = null;
            try {
                A_1.Write(this.signature);
                A_1.Write(this.majorVersion);
                A_1.Write(this.minorVersion);
                A_1.Write(this.reserved);
                // The buffer is always 12 bytes, zero-filled past the text, and its length 12 is
                // written rather than the string length. A version longer than 12 characters makes
                // GetBytes throw, and Encoding.ASCII turns non-ASCII characters into '?'.
                bytes = new byte[12];
                Encoding.ASCII.GetBytes(this.version, 0, this.version.Length, bytes, 0);
                A_1.Write(bytes.Length);
                A_1.Write(bytes);
                A_1.Write(this.flags);
            } catch (Exception exception) {
                Diagnostics.ExceptionReporter.Report(exception, 5408, bytes, this, A_1);
                throw;
            }
        }
    }
}
