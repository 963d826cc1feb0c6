using System;
using System.IO;
using System.Collections;

namespace Configuration2
{
	internal sealed partial class PathGroupCollection
	{
		private ArrayList addins = new ArrayList();
		private PathGroup selected = null;

		public PathGroup Add( string name )
		{
			PathGroup rv = new PathGroup();
			rv.Name = name;
			this.addins.Add( rv );
			return rv;
		}

		/// <summary>
		/// Adds location to the named group, creating the group if missing; a location equal to an
		/// existing entry, raw or with environment variables expanded, is ignored.
		/// </summary>
		public void Add( string addin, string location )
		{
			PathGroup rv = this[ addin ];
			if ( rv == null )
			{
				rv = Add( addin );
			}
			for( int i = 0; i < rv.Locations.Count; i++ )
			{
				if ( location == rv.Locations[ i ] ||
					location == Environment.ExpandEnvironmentVariables( rv.Locations[ i ] ) )
				{
					return;
				}
			}
			rv.Locations.Add( location );
		}

		public void Add( PathGroup addin )
		{
			this.addins.Add( addin );
		}

		public void Clear()
		{
			this.addins.Clear();
			selected = null;
		}

		public PathGroup this[ string name ]
		{ 
			get
			{
				foreach ( PathGroup addin in this.addins )
				{
					if ( name == addin.Name )
					{
						return addin;
					}
				}
				return null;
			}
		}	

		public IEnumerator GetEnumerator()
		{
			return this.addins.GetEnumerator();
		}

		public void LoadFromFile( string filename ) 
		{
			// Relative list file names are resolved against the current directory after expanding
			// environment variables.
			if ( !Path.IsPathRooted( Environment.ExpandEnvironmentVariables( filename ) ) )
			{
				filename = Path.Combine( Environment.CurrentDirectory, Environment.ExpandEnvironmentVariables( filename ) );
			}
			if ( File.Exists( Environment.ExpandEnvironmentVariables( filename ) ) )
			{
				// The group is named after the list file, so loading the same file twice merges
				// into one group rather than adding a second.
				string name = Path.GetFileNameWithoutExtension( filename );
				using ( StreamReader reader = new StreamReader( Environment.ExpandEnvironmentVariables( filename ) ) )
				{
					while ( reader.Peek() != -1 )
					{
						string s = reader.ReadLine();
						// Relative lines are resolved against the list file's own folder; each
						// line, blank ones included, becomes a location.
						if ( !Path.IsPathRooted( Environment.ExpandEnvironmentVariables( s ) ) )
						{
							s = Path.Combine( Path.GetDirectoryName( filename ), Environment.ExpandEnvironmentVariables( s ) );
						}
						this.Add( name, s );
					}
				}
				// Only reached when the file exists, so the loaded group becomes the selected one.
				this.Select( this[ name ] );
			}
		}
	}
}
