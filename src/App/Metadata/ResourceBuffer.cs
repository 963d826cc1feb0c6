/*
 * Accumulates bytes in a growable array, writing integers little-endian, so the result can be
 * copied out with WriteTo or ToArray. Every write moves the cursor through the Position setter
 * first, which grows the array and raises Length before any byte is stored. Length is the furthest
 * position reached, so moving Position back to overwrite earlier bytes never shrinks it.
 */
using System;

namespace App.Metadata
{
	internal sealed partial class ResourceBuffer
	{
		private byte[] _buffer;
		private int _position;
		private int _length;

		public ResourceBuffer( )
		{
			_buffer = new byte[ 64 ];
			_length = 0;
			_position = 0;
		}

		/// <summary>
		/// Grows the capacity past the given size, doubling it at least.
		/// </summary>
		public void Resize( int size )
		{
			// Capacity becomes the larger of size + 1 and twice the old capacity, keeping it above
			// the new position: from 64, a position of 64 gives 128 and one of 300 gives 301. Only
			// the first Length bytes are copied; the rest start as zeros.
			byte[ ] buffer = new byte[ Math.Max( size + 1, _buffer.Length * 2 ) ];
			Buffer.BlockCopy( _buffer, 0, buffer, 0, _length );
			_buffer = buffer;
		}

		public void WriteByte( byte value )
		{
			int position = _position;
			this.Position = position + 1;
			_buffer[ position ] = value;
		}

		public void WriteSByte( sbyte value )
		{
			this.WriteByte( ( byte ) value );
		}

		public void WriteBytes( byte[ ] value )
		{
			int position = _position;
			// Setting Position before the copy grows the array to hold the whole block first.
			this.Position = position + value.Length;
			Buffer.BlockCopy( value, 0, _buffer, position, value.Length );
		}

		public void WriteUInt16( UInt16 value )
		{
			this.WriteByte( ( byte ) value );
			this.WriteByte( ( byte ) ( value >> 8 ) );
		}

		public void WriteInt16( Int16 value )
		{
			this.WriteUInt16( ( UInt16 ) value );
		}

		public void WriteUInt32( UInt32 value )
		{
			this.WriteUInt16( ( UInt16 ) value );
			this.WriteUInt16( ( UInt16 ) ( value >> 16 ) );
		}

		public void WriteInt32( int value )
		{
			this.WriteUInt32( ( UInt32 ) value );
		}

		public void WriteUInt64( UInt64 value )
		{
			this.WriteUInt32( ( UInt32 ) value );
			this.WriteUInt32( ( UInt32 ) ( value >> 32 ) );
		}

		public void WriteInt64( long value )
		{
			this.WriteUInt64( ( UInt64 ) value );
		}

		public void WriteSingle( float value )
		{
			this.WriteBytes( BitConverter.GetBytes( value ) );
		}

		public void WriteDouble( double value )
		{
			this.WriteBytes( BitConverter.GetBytes( value ) );
		}

		/// <summary>
		/// One byte below 0x80, two (10xxxxxx) below 0x4000, else four (110xxxxx).
		/// </summary>
		public void WriteCompressedInt( int value )
		{
			// -1 takes this branch as the single byte 0xFF, which ByteReader.ReadCompressedInt
			// maps back to -1; 300 (0x12C) takes the next branch as 0x81 0x2C.
			if ( value < 0x80 )
			{
				this.WriteByte( ( byte ) value );
			}
			else if ( value < 0x4000 )
			{
				this.WriteByte( ( byte ) ( 0x80 | ( value >> 8 ) ) );
				this.WriteByte( ( byte ) value );
			}
			else
			{
				this.WriteByte( ( byte ) ( 0xC0 | ( value >> 24 ) ) );
				this.WriteByte( ( byte ) ( value >> 16 ) );
				this.WriteByte( ( byte ) ( value >> 8 ) );
				this.WriteByte( ( byte ) value );
			}
		}

		/// <summary>
		/// Copies the written bytes to the stream.
		/// </summary>
		public void WriteTo( System.IO.Stream stream )
		{
			stream.Write( _buffer, 0, _length );
		}

		#region Adapted methods

		public void WriteChar( char value )
		{
			this.WriteUInt16( ( UInt16 ) value );
		}

		public int Position
		{
			get
			{ 
				return _position;
			}
			set
			{
				if ( value >= _buffer.Length )
				{
					this.Resize( value );
				}
				// Jumping past Length extends it, and the skipped bytes read as zeros, since no
				// byte at or beyond Length has been written.
				if ( value > _length )
				{
					_length = value;
				}
				_position = value;
			}
		}
        #endregion

        public int Length
		{
			get
			{
				return _length;
			}
		}

		public byte[] ToArray( )
		{
			byte[] array = new byte[ _length ];
			Buffer.BlockCopy( _buffer, 0, array, 0, _length );
			return array;
		}
	}
}
