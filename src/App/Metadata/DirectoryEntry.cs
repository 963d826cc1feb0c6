/*
 * Holds one 8-byte resource directory entry: a name-or-ID field and a data-or-subdirectory offset,
 * read and written in that order as two little-endian 32-bit values. The same pair also serves as
 * a data directory, address then size, through SetAddress and SetSize.
 */
using System;
using System.IO;
using System.Globalization;

namespace App.Metadata
{
	internal sealed partial class DirectoryEntry
	{
		private UInt32 _nameOrIdRVA;
		private int _dataOrSubDirOffset;

		public DirectoryEntry( UInt32 nameOrIdRVA, int dataOrSubDirOffset )
		{
			_nameOrIdRVA = nameOrIdRVA;
			_dataOrSubDirOffset = dataOrSubDirOffset;
		}

		public DirectoryEntry( BinaryReader reader )
		{
			_nameOrIdRVA = reader.ReadUInt32( );
			_dataOrSubDirOffset = reader.ReadInt32( );
		}

		public void Write( BinaryWriter writer )
		{
			writer.Write( _nameOrIdRVA );
			// The cast keeps the bit pattern, so an offset with the high bit set goes out
			// unchanged.
			writer.Write( ( UInt32 ) _dataOrSubDirOffset );
		}

		public UInt32 GetNameOrIdRva( )
		{
			return _nameOrIdRVA;
		}

		public int GetDataOffset( )
		{
			return _dataOrSubDirOffset;
		}

		/// <summary>
		/// Used as a data directory, the first field is the address and the second the size.
		/// </summary>
		public void SetAddress( UInt32 address )
		{
			_nameOrIdRVA = address;
		}

		public void SetSize( int size )
		{
			_dataOrSubDirOffset = size;
		}

		public override string ToString( )
		{
			return "FileRVA: " + this.GetNameOrIdRva( ).ToString( "X8", CultureInfo.InvariantCulture ) + " Offset: " + this.GetDataOffset( ).ToString( "X8", CultureInfo.InvariantCulture );
		}
	}
}
