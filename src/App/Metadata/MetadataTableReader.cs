/*
 * Reads rows of one metadata table, and decodes heap indexes and tokens whose width depends on
 * sizes reported by the tables stream. The constructor records the table number and stream before
 * reading Count, since Count asks the stream for this table's row count. It then sizes the byte
 * reader to Count times the row size. Callers move by whole rows with Position or Reset, then read
 * the columns in order.
 */
namespace App.Metadata
{
    internal sealed class MetadataTableReader
    {
        private int table;

        private int rowSize;

        private MetadataTablesStream tablesStream;

        private ByteReader reader;

        private bool largeStrings;

        private bool largeGuids;

        private bool largeBlobs;

        public MetadataTableReader(int table, MetadataTablesStream tablesStream, System.IO.BinaryReader reader, int rowSize)
        {
            this.table = table;
            this.rowSize = rowSize;
            this.tablesStream = tablesStream;
            // Needs table and tablesStream already set, because Count reads both; the reader
            // covers rowCount * rowSize bytes.
            this.reader = new ByteReader(reader, this.Count * rowSize);
            this.largeStrings = tablesStream.GetStringIndexSize() == 4;
            this.largeGuids = tablesStream.GetGuidIndexSize() == 4;
            this.largeBlobs = tablesStream.GetBlobIndexSize() == 4;
        }

        public int Position
        {
            set
            {
                // Positions count rows from zero: row 3 with a 6-byte row starts at byte 18.
                this.reader.Position = value * this.rowSize;
            }
        }

        public int Count
        {
            get
            {
                return this.tablesStream.GetRowCount(this.table);
            }
        }

        public void Reset()
        {
            this.reader.Position = 0;
        }

        public int ReadBlobIndex()
        {
            if (!this.largeBlobs)
            {
                return this.reader.ReadUInt16();
            }
            return this.reader.ReadInt32();
        }

        public ushort ReadUInt16()
        {
            return this.reader.ReadUInt16();
        }

        public uint ReadUInt32()
        {
            return this.reader.ReadUInt32();
        }

        public int ReadStringIndex()
        {
            if (!this.largeStrings)
            {
                return this.reader.ReadUInt16();
            }
            return this.reader.ReadInt32();
        }

        /// <summary>
        /// An index into the blob heap. Its width is kept in largeGuids, because the tables
        /// stream's GetGuidIndexSize gives the blob width (and ReadBlobIndex reads GUID indexes).
        /// </summary>
        public int ReadBlobPointer()
        {
            if (!this.largeGuids)
            {
                return this.reader.ReadUInt16();
            }
            return this.reader.ReadInt32();
        }

        /// <summary>
        /// Puts the table number in the top byte and the row index below it. The row is read as two
        /// bytes when the target table has at most 65535 rows. Table 2, row 5 gives 0x02000005.
        /// </summary>
        public int ReadTableToken(int table)
        {
            return table << 24 | ((this.tablesStream.GetRowCount(table) <= 65535 ? this.reader.ReadUInt16() : this.reader.ReadInt32()));
        }

        /// <summary>
        /// Splits a coded index into a tag in the low bits, which picks one of the candidate
        /// tables, and a row in the remaining bits. With two tag bits, value 13 has tag 1 and row
        /// 3, giving tables[1] &lt;&lt; 24 | 3. A zero value, or a tag beyond the table list,
        /// yields 0.
        /// </summary>
        public int ReadCodedToken(int codedIndex)
        {
            int value = this.tablesStream.GetCodedIndexSize(codedIndex) == 4 ? this.reader.ReadInt32() : this.reader.ReadUInt16();
            if (value != 0)
            {
                int[] tables = CodedIndexHelper.GetCodedIndexTables(codedIndex);
                int bits = CodedIndexHelper.GetCodedIndexBits(tables.Length);
                // ~(-1 << bits) keeps only the low bits; for bits = 2 the mask is 3.
                int tag = value & ~(-1 << (bits & 31));
                if (tag < tables.Length)
                {
                    int row = value >> bits;
                    return tables[tag] << 24 | row;
                }
            }
            return 0;
        }
    }
}
