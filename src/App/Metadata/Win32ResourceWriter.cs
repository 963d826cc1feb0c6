/*
 * Converts between a Win32 resource section and a flat collection of unmanaged resources keyed by
 * type, name and language. Reading walks the three-level directory tree from the reader's current
 * position, which every directory offset is relative to, and copies each data block after mapping
 * its RVA to a file offset. Writing sorts the resources, lays their data and name strings into one
 * ResourceBuffer, and builds a DirectoryNode tree from them. It then emits the directory tables
 * and 16-byte data entries, followed by that buffer, giving the order tables, data entries, data,
 * strings.
 */
using System;
using System.IO;
using System.Collections;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace App.Metadata
{
	internal sealed partial class Win32ResourceWriter
	{
		/// <summary>
		/// Starts empty; both constructors fill it, and it is what UnmanagedResources exposes and
		/// Write emits.
		/// </summary>
		private IUnmanagedResourceCollection _collection = new Reflector.CodeModel.Memory.UnmanagedResourceCollection( );

		public Win32ResourceWriter( IUnmanagedResourceCollection collection )
		{
			_collection.AddRange( collection );
		}

		public Win32ResourceWriter( ByteReader reader, ImageSectionCollection sections )
		{
			int position = reader.Position;

			int count = this.ReadTableHeader( reader );

			for ( int i = 0; i < count; i++ )
			{
				int nameOffset = reader.ReadInt32( );
				// A set high bit marks the offset of a length-prefixed name string; otherwise the
				// value is an integer ID. The mask clears that bit before the offset is added to
				// the section start.
				object type = nameOffset < 0 ? this.ReadResourceName( reader, position + ( nameOffset & 0x7fffffff ) ) : ( object ) nameOffset;

				int dataOffset = reader.ReadInt32( );
				// With the high bit clear, the type entry points straight at a data entry, so the
				// resource gets a null name and language 0.
				if ( dataOffset >= 0 )
				{
					IUnmanagedResource resource = this.ReadResource( reader, sections, position + dataOffset, type, null, 0 );
					this.UnmanagedResources.Add( resource );
				}
				else
				{
					// Entries are read in sequence, so the cursor is saved before descending into
					// a subtable and restored after it.
					int restorePosition = reader.Position;
					reader.Position = position + ( dataOffset & 0x7fffffff );
					int keyCount = this.ReadTableHeader( reader );

					for ( int j = 0; j < keyCount; j++ )
					{
						int key = reader.ReadInt32( );
						object name = key < 0 ? this.ReadResourceName( reader, position + ( key & 0x7fffffff ) ) : ( object ) key;

						dataOffset = reader.ReadInt32( );
						if ( dataOffset >= 0 )
						{
							IUnmanagedResource resource = this.ReadResource( reader, sections, position + dataOffset, type, name, 0 );
							this.UnmanagedResources.Add( resource );
						}
						else
						{
							int region = reader.Position;
							reader.Position = position + ( dataOffset & 0x7fffffff );
							int languageCount = this.ReadTableHeader( reader );

							for ( int k = 0; k < languageCount; k++ )
							{
								// Language entries are always taken as integer IDs pointing at
								// data entries.
								int language = reader.ReadInt32( );

								dataOffset = reader.ReadInt32( );
								IUnmanagedResource resource = this.ReadResource( reader, sections, position + dataOffset, type, name, language );
								this.UnmanagedResources.Add( resource );
							}

							reader.Position = region;
						}
					}

					reader.Position = restorePosition;
				}
			}
		}

		public IUnmanagedResourceCollection UnmanagedResources
		{
			get
			{
				return _collection;
			}
		}

		/// <summary>
		/// Skips the 12 bytes of characteristics, timestamp and version in the 16-byte table header
		/// and returns how many 8-byte entries follow, named and ID together.
		/// </summary>
		private int ReadTableHeader( ByteReader reader )
		{
			// Characteristics
			reader.ReadUInt32( );

			// TimeDateStamp
			reader.ReadUInt32( );

			// Version
			reader.ReadUInt32( );
			
			// NumberOfNamedEntries
			int namedEntryCount = reader.ReadUInt16( );

			// NumberOfIdEntries
			int idEntryCount = reader.ReadUInt16( );

			return namedEntryCount + idEntryCount;
		}

		/// <summary>
		/// Reads a UTF-16 string prefixed by its length in characters at an absolute offset, then
		/// restores the cursor so the caller's entry walk continues.
		/// </summary>
		private string ReadResourceName( ByteReader reader, int offset )
		{
			int position = reader.Position;
			reader.Position = offset;
			int length = reader.ReadUInt16( );
			char[] characters = new char[ length ];
			for ( int i = 0; i < length; i++ )
			{
				characters[ i ] = reader.ReadChar( );
			}
			reader.Position = position;
			return new string( characters, 0, length );
		}

		/// <summary>
		/// Reads a data entry (data RVA, size, code page; the trailing reserved field is not read),
		/// maps the RVA through the section table and copies the data, restoring the cursor
		/// afterwards.
		/// </summary>
		private IUnmanagedResource ReadResource( ByteReader reader, ImageSectionCollection sections, int offset, object type, object name, int language )
		{
			IUnmanagedResource resource = new Reflector.CodeModel.Memory.UnmanagedResource( );
			resource.Name = name;
			resource.Type = type;
			resource.Language = language;

			int position = reader.Position;
			reader.Position = offset;

			uint dataRVA = reader.ReadUInt32( );
			int dataSize = reader.ReadInt32( );
			resource.CodePage = reader.ReadInt32( );

			int dataPosition = sections.ToFileOffset( dataRVA );
			// Comparing the size with the bytes left avoids overflowing dataPosition + dataSize:
			// with Length 1000 and a start at 900, a size of 200 exceeds the 100 bytes left and
			// throws.
			if ( dataSize < 0 || dataPosition < 0 || dataPosition > reader.Length || dataSize > reader.Length - dataPosition )
			{
				throw new BadImageFormatException( );
			}

			reader.Position = dataPosition;
			resource.Value = reader.ReadBytes( dataSize );

			reader.Position = position;

			return resource;
		}

		/// <summary>
		/// delta is the RVA of the first written byte; it turns offsets within the written block
		/// into the data RVAs stored in the data entries.
		/// </summary>
		public void Write( BinaryWriter writer, uint delta )
		{
			// N.B. resources must be sorted before writing ...

			IUnmanagedResource [] resources = new IUnmanagedResource[ _collection.Count ];
			_collection.CopyTo( resources, 0 );
			// Sorting first makes each table list its named entries before IDs, in order, because
			// ListDictionary enumerates keys in the order they were added.
			Array.Sort( resources, new ResourceKeyComparer( ) );

            ResourceBuffer buffer = new ResourceBuffer( );

            IDictionary dataOffsets = new Hashtable( );
			for ( int i = 0; i < resources.Length; i++ )
            {
				// Hashtable.Add throws if a resource equal to an earlier one appears. Padding each
				// value to 8 bytes keeps every data offset a multiple of 8.
				dataOffsets.Add( resources[ i ], buffer.Position );
				buffer.WriteBytes( resources[ i ].Value );
				this.AlignOnBoundary( buffer, 8 );
            }

            // The directory entries of named types and names point at these strings.
            IDictionary nameOffsets = new Hashtable( );
            for ( int i = 0; i < resources.Length; i++ )
            {
                object type = resources[ i ].Type;
                if ( type is string )
                {
                    // Keyed by the text: a string repeated across resources, or shared by a type
                    // and a name, is written each time and the last offset wins; every copy holds
                    // the same text.
                    nameOffsets[ type ] = buffer.Position;
                    this.WriteString( buffer, ( string ) type );
                }
            }

            for ( int i = 0; i < resources.Length; i++ )
			{
                object name = resources[ i ].Name;
                if ( name is string )
                {
                    nameOffsets[ name ] = buffer.Position;
                    this.WriteString( buffer, ( string ) name );
                }
            }

            DirectoryNode tree = new DirectoryNode( 0 );
            for ( int i = 0; i < resources.Length; i++ )
            {
                tree.AddResource( resources[ i ], ( int ) dataOffsets[ resources[ i ] ] );
            }

            // Each resource gets one 16-byte data entry, since a repeated type, name and language
            // makes AddResource throw. Example: one resource at delta 0x1000 has three 24-byte
            // tables and one entry, so its data RVA is 0x1000 + 72 + 16 = 0x1058.
            delta += ( uint ) ( resources.Length * 16 );
            ResourceBuffer dataBuffer = new ResourceBuffer( );
            tree.Write( dataBuffer, delta, nameOffsets, resources.Length * 16 );
            // Tables and data entries go out first, then data and strings, matching the offsets
            // computed above.
            dataBuffer.WriteTo( writer.BaseStream );

            buffer.WriteTo( writer.BaseStream );
		}

		/// <summary>
		/// Pads with zero bytes until the position is a multiple of boundary: at position 10 with
		/// boundary 8 it writes six zeros.
		/// </summary>
		private void AlignOnBoundary( ResourceBuffer writer, int boundary )
		{
			while ( ( writer.Position % boundary ) != 0 )
			{
				writer.WriteByte( 0 );
			}
		}

		/// <summary>
		/// Writes the length in characters and then the UTF-16 characters, the form
		/// ReadResourceName reads, then pads to 8 bytes: "AB" takes 6 bytes plus 2 of padding.
		/// </summary>
		private void WriteString( ResourceBuffer writer, string s )
		{
			char[] characters = s.ToCharArray( );
			writer.WriteUInt16( ( UInt16 ) characters.Length );
			for ( int i = 0; i < characters.Length; i++ )
			{
				writer.WriteChar( characters[ i ] );
			}
			this.AlignOnBoundary( writer, 8 );
		}

		#region private class DirectoryNode

        private sealed partial class DirectoryNode
        {
            int level = 0;
            /// <summary>
            /// These header fields stay zero in every table; only the two entry counts change,
            /// through GetSubTree and AddResource.
            /// </summary>
            UInt32 characteristics = 0;
            UInt32 timeDateStamp = 0;
            UInt32 version = 0;
            UInt16 namedEntryCount = 0;
            UInt16 idEntryCount = 0;

            /// <summary>
            /// Maps a type, name or language key to a child node or, at level 2, to a DataEntry.
            /// </summary>
            System.Collections.Specialized.ListDictionary values = new System.Collections.Specialized.ListDictionary();

            public DirectoryNode( int level )
            {
                this.level = level;
            }

            /// <summary>
            /// Writes all tables breadth-first, level 0, then 1, then 2, each as a header and its
            /// 8-byte entries, with the data entries right after the last table. nameOffsets and
            /// entriesSize place the strings that follow the data.
            /// </summary>
            public void Write( ResourceBuffer writer, uint delta, IDictionary nameOffsets, int entriesSize )
            {
                // count ...
                int step = 0;
                // The first pass sums every table's size, which is also the offset of the first
                // data entry.
                for ( int i = 0; i < 3; i++ )
                {
                    DirectoryNode[] trees = this.GetLevelTrees( i );
                    foreach ( DirectoryNode tree in trees )
                    {
                        step += tree.GetCount( );
                    }
                }

                int level1Count = step;
                // The strings follow the tables, the data entries and the data.
                int namesStart = level1Count + entriesSize;
                // With the entries size already added by the caller, delta now points at the data
                // buffer, so a buffer offset plus delta is the data's RVA.
                delta += ( uint ) level1Count;

                // write directory tables and data entries ...
                step = 0;
                for ( int i = 0; i < 3; i++ )
                {
                    DirectoryNode[] trees = this.GetLevelTrees( i );
                    foreach ( DirectoryNode tree in trees )
                    {
                        step += tree.GetCount( );
                    }
                    // step now totals the tables up to level i, which is where level i + 1 begins.
                    // GetLevelTrees visits children in the same order at every level, so handing
                    // out offsets in turn matches where the children are written.
                    int level2Count = step;

                    DirectoryNode [] leaves = this.GetLevelTrees( i );
                    foreach ( DirectoryNode leaf in leaves )
                    {
                        leaf.WriteHeader( writer );
                        IDictionaryEnumerator enumerator = leaf.values.GetEnumerator();
                        while ( enumerator.MoveNext( ) )
                        {
                            DictionaryEntry pair = ( DictionaryEntry ) enumerator.Current;
                            // write name or ID ...
                            if ( pair.Key is string )
                            {
                                // A string key points at its copy in the buffer after the tables
                                // and entries; the high bit marks it as a name.
                                writer.WriteUInt32( ( uint ) ( namesStart + ( int ) nameOffsets[ pair.Key ] ) | 0x80000000 );
                            }
                            else
                            {
                                writer.WriteUInt32( ( uint ) ( int ) pair.Key );
                            }

                            DirectoryNode node = pair.Value as DirectoryNode;
                            if ( node != null )
                            {
                                writer.WriteUInt32( ( uint ) level2Count | 0x80000000 );
                                level2Count += node.GetCount( );
                            }

                            DataEntry data = pair.Value as DataEntry;
                            if ( data != null )
                            {
                                // A data entry's offset has the high bit clear. The cursor jumps
                                // ahead to the next free entry slot, writes the entry and jumps
                                // back to finish the table; the gap reads as zeros until later
                                // tables fill it.
                                writer.WriteInt32( level1Count );
                                int position = writer.Position;
                                writer.Position = level1Count;
                                data.Write( writer, delta );
                                level1Count = writer.Position;
                                writer.Position = position;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// The byte size of this node's table: the 16-byte header and an 8-byte entry for each
            /// value.
            /// </summary>
            public int GetCount( )
            {
                return 16 + 8 * this.values.Count;
            }

            void WriteHeader( ResourceBuffer writer )
            {
                writer.WriteUInt32( this.characteristics );
                writer.WriteUInt32( this.timeDateStamp );
                writer.WriteUInt32( this.version );
                writer.WriteUInt16( this.namedEntryCount );
                writer.WriteUInt16( this.idEntryCount );
            }

            /// <summary>
            /// Collects the nodes at the given level depth-first, following each node's values in
            /// insertion order.
            /// </summary>
            DirectoryNode [] GetLevelTrees( int level )
            {
                ArrayList trees = new ArrayList();
                if ( this.level == level )
                {
                    trees.Add( this );
                }
                IDictionaryEnumerator enumerator = this.values.GetEnumerator();
                while ( enumerator.MoveNext( ) )
                {
                    DictionaryEntry pair = ( DictionaryEntry ) enumerator.Current;
                    DirectoryNode tree = pair.Value as DirectoryNode;
                    if ( tree != null )
                    {
                        trees.AddRange( tree.GetLevelTrees( level ) );
                    }
                }

                DirectoryNode [] result = new DirectoryNode[ trees.Count ];
                trees.CopyTo( result, 0 );
                return result;
            }

            /// <summary>
            /// Descends by type, then name, creating nodes as needed, and at level 2 stores a
            /// DataEntry keyed by language. ListDictionary.Add throws on a second resource with the
            /// same three keys.
            /// </summary>
            public void AddResource( IUnmanagedResource resource, int offset )
            {
                DirectoryNode tree = this;
                object nameOrId = null;

                if ( this.level == 0 )
                {
                    nameOrId = resource.Type;
                    tree = this.GetSubTree( nameOrId );
                    tree.AddResource( resource, offset );
                    return;
                }

                if ( this.level == 1 )
                {
                    nameOrId = resource.Name;
                    tree = this.GetSubTree( nameOrId );
                    tree.AddResource( resource, offset );
                    return;
                }

                if ( this.level == 2 )
                {
                    nameOrId = resource.Language;
                    this.values.Add( nameOrId, new DataEntry( offset, resource.Value.Length, resource.CodePage ) );
                    ++this.idEntryCount;
                }
            }

            /// <summary>
            /// Finds the child by linear search, matching ints with ints and strings with strings.
            /// Otherwise it adds a child and counts it as a named or ID entry for the header.
            /// </summary>
            private DirectoryNode GetSubTree( object nameOrId )
            {
                IDictionaryEnumerator enumerator = this.values.GetEnumerator();
                while ( enumerator.MoveNext( ) )
                {
                    DictionaryEntry pair = ( DictionaryEntry ) enumerator.Current;
                    if ( nameOrId is int && pair.Key is int && nameOrId.Equals( pair.Key ) )
                    {
                        return ( DirectoryNode ) pair.Value;
                    }
                    if ( nameOrId is string && pair.Key is string && nameOrId.Equals( pair.Key ) )
                    {
                        return ( DirectoryNode ) pair.Value;
                    }
                }

                if ( nameOrId is int )
                {
                    ++this.idEntryCount;
                }
                if ( nameOrId is string )
                {
                    ++this.namedEntryCount;
                }

                DirectoryNode result = new DirectoryNode( this.level + 1 );
                this.values.Add( nameOrId, result );
                return result;
            }
        }

		#endregion

		#region private class DataEntry

        private sealed class DataEntry
        {
            private int _dataOffset;
            private int _size;
            private int _codePage;

            public DataEntry(int dataOffset, int size, int codePage)
            {
                _dataOffset = dataOffset;
                _size = size;
                _codePage = codePage;
            }

            /// <summary>
            /// Writes the 16-byte entry: data RVA, size, code page and a zero reserved field.
            /// </summary>
            public void Write( ResourceBuffer writer, uint delta )
            {
                writer.WriteInt32( _dataOffset + ( int ) delta );
                writer.WriteInt32( _size );
                writer.WriteInt32( _codePage );
                writer.WriteInt32( 0 );
            }
        }

		#endregion

		#region private class ResourceKeyComparer

        /// <summary>
        /// Orders resources by Type, then Name, Language and CodePage, the order of the directory
        /// levels, so that each directory table comes out sorted.
        /// </summary>
        private sealed class ResourceKeyComparer : IComparer
        {
            public int Compare( object x, object y )
            {
                IUnmanagedResource resourceX = ( IUnmanagedResource ) x;
                IUnmanagedResource resourceY = ( IUnmanagedResource ) y;

                int compare = CompareKeys( resourceX.Type, resourceY.Type );
                if ( compare != 0 )
                {
                    return compare;
                }

                int compareX = CompareKeys( resourceX.Name, resourceY.Name );
                if ( compareX != 0 )
                {
                    return compareX;
                }

                int languageX = resourceX.Language;
                int compareY = languageX.CompareTo( resourceY.Language );
                if ( compareY != 0 )
                {
                    return compareY;
                }

				// The code page only orders resources whose other keys match; such resources still
				// share one tree slot, so Write rejects them.
				int codePageX = resourceX.CodePage;
                return codePageX.CompareTo( resourceY.CodePage );
            }

            /// <summary>
            /// Names sort before IDs, as a directory table lists its named entries first; any key
            /// that is neither int nor string, null included, throws.
            /// </summary>
            private static int CompareKeys( object x, object y )
            {
                if ( ( x is int && y is int ) || ( x is string && y is string ) )
                {
                    IComparable a = ( IComparable ) x;
                    IComparable b = ( IComparable ) y;
                    return a.CompareTo( b );
                }

                if ( x is int && y is string) 
                {
                    return 1;
                }
                if ( x is string && y is int )
                {
                    return -1;
                }

                throw new NotSupportedException( );
            }
        }

		#endregion
	}
}
