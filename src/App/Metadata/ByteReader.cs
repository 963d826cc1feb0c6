/*
 * Reads little-endian integers, compressed integers, floats, raw bytes and UTF-8 strings from an
 * in-memory byte array through one cursor, which callers also move via Position to jump to offsets
 * and back. Reads index the array directly, so they are bounded by the array's size rather than by
 * Length.
 */
using System;
using System.IO;
using System.Globalization;

namespace App.Metadata
{
	internal sealed partial class ByteReader
	{
		byte[] _buffer;
		int _position;
		int _length;

		public ByteReader( Stream stream )
		{
			_length = ( int ) stream.Length;
			_position = 0;

			_buffer = new byte[ _length ];
			stream.Read( _buffer, 0, _length );
		}

		public ByteReader( BinaryReader reader, int length )
		{
			_buffer = reader.ReadBytes( length );
			_position = 0;
			_length = length;
		}

		public ByteReader( byte[ ] buffer, int position )
		{
			_buffer = buffer;
			_position = position;

			// The length is a compressed integer stored at position; reading it leaves the cursor
			// on the first byte after it.
			_length = this.ReadCompressedInt( );
		}

		public ByteReader( byte[ ] buffer )
		{
			_position = 0;
			_buffer = buffer;
			_length = _buffer == null ? 0 : _buffer.Length;
		}

		public bool ReadBoolean( )
		{
			return _buffer[ _position++ ] != 0;
		}

		public char ReadChar( )
		{
			return ( char ) this.ReadUInt16( );
		}

		public float ReadSingle( )
		{
			// BitConverter uses the platform's byte order, whereas the integer reads below always
			// assemble little-endian.
			return BitConverter.ToSingle( this.ReadBytes( 4 ), 0 );
		}

		public double ReadDouble( )
		{
			return BitConverter.ToDouble( this.ReadBytes( 8 ), 0 );
		}

		/// <summary>
		/// The first byte picks the form: 0xxxxxxx is the value itself; 10xxxxxx joins its low six
		/// bits with one more byte (0x81 0x2C gives 300); 0xFF alone is -1; any other byte joins
		/// its low six bits with three more (C0 00 40 00 gives 0x4000).
		/// </summary>
		public int ReadCompressedInt( )
		{
			int value = _buffer[ _position++ ];

			// 1byte
			if ( ( value & 0x80 ) == 0  )
			{
				return value;
			}

			// 2byte
			if ( ( value & 0x40 ) == 0 )
			{
				int byte0 = ( value & ~0xC0 ) << 8;
				int byte1 = _buffer[ _position++ ];
				return byte0 | byte1;
			}

			// e.g. 0xFF = -1
			if ( value == 0xFF )
			{
				return -1;
			}

			// 4 byte
			int byte3 = ( value & ~0xC0 ) << 24;
			int byte2 = _buffer[ _position++ ] << 16;
			int byte1_a = _buffer[ _position++ ] << 8;
			int byte0_a = _buffer[ _position++ ];

			return byte3 | byte2 | byte1_a | byte0_a;
		}

		public Int16 ReadInt16( )
		{
			int byte0 = _buffer[ _position++ ];
			int byte1 = _buffer[ _position++ ];
			return ( Int16 ) ( byte0 | byte1 << 8 );
		}

		public SByte ReadSByte( )
		{
			return ( SByte ) this.ReadByte( );
		}

		public Byte ReadByte( )
		{
			return _buffer[ _position++ ];
		}

		public UInt16 ReadUInt16( )
		{
			return ( UInt16 ) this.ReadInt16( );
		}

		public int ReadInt32( )
		{
			int value = _buffer[ _position ] | _buffer[ _position + 1 ] << 8 | _buffer[ _position + 2 ] << 16 | _buffer[ _position + 3 ] << 24;
			_position += 4;
			return value;
		}

		public UInt32 ReadUInt32( )
		{
			return ( UInt32 ) this.ReadInt32( );
		}

		public long ReadInt64( )
		{
			// The low word is read unsigned so it is not sign-extended: FF FF FF FF 00 00 00 00
			// gives 4294967295, not -1.
			uint low = this.ReadUInt32( );
			return ( long ) this.ReadInt32( ) << 32 | low;
		}

		public byte[ ] ReadBytes( int count )
		{
			byte[ ] bytes = new byte[ count ];
			Buffer.BlockCopy( _buffer, _position, bytes, 0, count );
			_position += count;
			return bytes;
		}

		/// <summary>
		/// Reads count bytes as UTF-8 text; a count of -1, the null string of a serialized
		/// string, gives null.
		/// </summary>
		public string ReadString( int count )
		{
			return count == -1 ? null : System.Text.Encoding.UTF8.GetString( this.ReadBytes( count ) );
		}

		public void Skip( int count )
		{
			_position += count;
		}

		public int Position
		{
			get
			{
				return _position;
			}
			set
			{
				_position = value;
			}
		}

		public int Length
		{
			get
			{
				return _length;
			}
			set
			{
				_length = value;
			}
		}

        public override string ToString()
        {
            return "Position: " + this.Position.ToString( "X8", CultureInfo.InvariantCulture ) + " - " + "Length: " + this.Length.ToString( "X8", CultureInfo.InvariantCulture );
        }
    }
}
