using System;

namespace App.Metadata
{
    #region class MethodBody
    /// <summary>
    /// Parses a method body header followed by the code bytes and, when present, the raw bytes of
    /// the extra data sections.
    /// </summary>
    internal sealed class MethodBody2
    {
        private int options;
        private ushort maxStack;
        private byte[] code;
        private byte[] exceptionHandlers;
        public MethodBody2( ByteReader reader, int flags )
        {
            int codeSizeInBytes;
            byte b;
            int pos, count, codeSize;

            byte[] tmp;

            this.maxStack = reader.ReadUInt16();
            codeSizeInBytes = reader.ReadInt32();
            this.options = reader.ReadInt32();
            // With flag 0x10 set, only the low 24 bits of the options word are kept.
            if( (flags & (0x10)) != 0 )
                this.options  &= unchecked((int)0xffffff);
            // A code size that would run past the end of the data leaves the body empty: maxStack
            // and options are zero, and Code and GetExceptionData return null.
            if( (reader.Position + codeSizeInBytes) > reader.Length )
            {
                this.maxStack = 0;
                this.options  = 0;
                return;
                
            }
            this.code = reader.ReadBytes( codeSizeInBytes );
            if( (flags & 8 ) != 0 ) // MoreSects flag
            {
                // Extra sections start on a four-byte boundary. For example, position 13 advances
                // by 3 to 16, and position 16 stays put.
                reader.Position = reader.Position + ((4 - (reader.Position & 3)) & 3);
                pos = reader.Position;
                count = 0;
                // The first pass only measures the sections; the position is then rewound so all
                // of them can be copied in one block.
                do
                {
                    codeSize = 0;
                    b = reader.ReadByte();
                    // Bit 0x40 clear marks a small section with a one-byte size. Bit 0x40 set
                    // marks a fat section whose size is three little-endian bytes. Either size
                    // counts the section's 4-byte header.
                    if( ( b & 0x40 ) == 0 )
                    {
                        codeSize = reader.ReadByte();
                        reader.Skip( codeSize - 2 );
                    }
                    else
                    {
                        tmp = reader.ReadBytes( 3 );
                        codeSize = (tmp[2] << (16)) | (tmp[1] << 8) | tmp[0];
                        reader.Skip( codeSize - 4 );
                    }
                    count   += codeSize;
                }
                while( ( b & 0x80 ) != 0 );
                reader.Position = pos;
                this.exceptionHandlers = reader.ReadBytes( count );
            }
        }
        public Boolean InitializeLocalVariables
        {
            // This is true only when the top byte of the options word is zero; with flag 0x10 set
            // it is always true, because that byte was cleared.
            get { return ( this.options & 0xff000000L ) == 0; }
        }
        /// <summary>
        /// Maximum number of items on the operand stack, when the method is executing.
        /// </summary>
        public ushort MaxStack
        {
            get { return this.maxStack; }
        }
        public byte[] Code
        {
            get { return this.code; }
        }
        /// <summary>
        /// The row of the local variable signature in the stand-alone signature table; 0 when
        /// the method has no locals.
        /// </summary>
        public int GetLocalVariablesToken()
        {
            return this.options & 0xffffff;
        }
        public byte[] GetExceptionData()
        {
            return this.exceptionHandlers;
        }
    }
    #endregion
}
