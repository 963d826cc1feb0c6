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
				// Growing is done through Resize when the position reaches the capacity, and
				// moving past the end also extends the length.
				if ( value >= _buffer.Length )
				{
					this.Resize( value );
				}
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

		/// <summary>
		/// Copies only the written bytes, not the spare capacity.
		/// </summary>
		public byte[] ToArray( )
		{
			byte[] array = new byte[ _length ];
			Buffer.BlockCopy( _buffer, 0, array, 0, _length );
			return array;
		}
	}
}
