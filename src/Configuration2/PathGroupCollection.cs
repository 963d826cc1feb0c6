/*
 * Holds an ordered list of named path groups plus one selected group, and moves them to and from
 * the settings store and plain text list files. LoadConfiguration reads back the layout
 * SaveConfiguration writes, in the same order, and LoadFromFile merges a file's lines into a group
 * named after it. Name lookups return the first match.
 */
using System;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using Reflector;

namespace Configuration2
{
	internal sealed partial class PathGroupCollection
	{
		private ArrayList addins = new ArrayList();
		/// <summary>
		/// May be null or a group outside the list, since Select takes any value; Clear resets it.
		/// </summary>
		private PathGroup selected = null;

		public PathGroup Add( string name )
		{
			PathGroup rv = new PathGroup();
			rv.Name = name;
			this.addins.Add( rv );
			return rv;
		}

		public void Add( string addin, string location )
		{
			PathGroup rv = this[ addin ];
			if ( rv == null )
			{
				rv = Add( addin );
			}
			for( int i = 0; i < rv.Locations.Count; i++ )
			{
				// Also compares against each stored entry with its environment variables expanded,
				// so with TEMP set to C:\T a new C:\T\a.dll is skipped when %TEMP%\a.dll is
				// already stored.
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

		public PathGroup Selected
		{
			get
			{
				return this.selected;
			}
		}

		public void Select( PathGroup group )
		{
			this.selected = group;
		}

		/// <summary>
		/// Reads the groups from the settings: the section AssemblyLists names them under the keys
		/// "0", "1" and so on, and the selected one under Selected; each group's files are in
		/// its own section. Without a stored group the built-in groups are taken, so a group is
		/// always selected.
		/// </summary>
		public void LoadConfiguration( IConfigurationManager configurationManager )
		{
			this.Clear();
			IConfiguration configuration = configurationManager[ "AssemblyLists" ];
			// Stops at the first missing index, so only keys 0, 1, 2 and on without a gap are
			// read.
			for ( int i = 0; configuration.HasProperty( i.ToString() ); i++ )
			{
				PathGroup group = this.Add( configuration.GetProperty( i.ToString() ) );
				IConfiguration files = configurationManager[ "AssemblyList:" + group.Name ];
				for ( int j = 0; files.HasProperty( j.ToString() ); j++ )
				{
					group.Locations.Add( files.GetProperty( j.ToString() ) );
				}
			}
			if ( this.addins.Count == 0 )
			{
				foreach ( PathGroup group in CreateDefault() )
				{
					this.Add( group );
				}
			}
			// An unknown or missing Selected name gives null here and falls to the first group,
			// which exists because the default group is added when none were stored.
			this.Select( this[ configuration.GetProperty( "Selected", string.Empty ) ] );
			if ( this.selected == null )
			{
				this.Select( (PathGroup) this.addins[ 0 ] );
			}
		}

		public void SaveConfiguration( IConfigurationManager configurationManager )
		{
			IConfiguration configuration = configurationManager[ "AssemblyLists" ];
			// Clearing drops keys left from a longer earlier list so the numbers stay contiguous
			// for loading.
			configuration.Clear();
			for ( int i = 0; i < this.addins.Count; i++ )
			{
				PathGroup group = (PathGroup) this.addins[ i ];
				configuration.SetProperty( i.ToString(), group.Name );
				IConfiguration files = configurationManager[ "AssemblyList:" + group.Name ];
				files.Clear();
				for ( int j = 0; j < group.Locations.Count; j++ )
				{
					files.SetProperty( j.ToString(), group.Locations[ j ] );
				}
			}
			// Without a selection no Selected key is written, so loading picks the first group.
			if ( this.selected != null )
			{
				configuration.SetProperty( "Selected", this.selected.Name );
			}
		}

		/// <summary>
		/// The built-in list offered when the active group is empty: the main assemblies of the
		/// running framework, in a group named after its version.
		/// </summary>
		public static PathGroupCollection CreateDefault()
		{
			PathGroupCollection groups = new PathGroupCollection();
			string directory = RuntimeEnvironment.GetRuntimeDirectory();
			PathGroup group = groups.Add( RuntimeEnvironment.GetSystemVersion() );
			foreach ( string name in new string[] { "mscorlib.dll", "System.dll", "System.Data.dll", "System.Drawing.dll", "System.Web.dll", "System.Windows.Forms.dll", "System.Xml.dll" } )
			{
				// Only files present in the runtime directory are listed; the group is created
				// even if none are.
				if ( File.Exists( Path.Combine( directory, name ) ) )
				{
					group.Locations.Add( Path.Combine( directory, name ) );
				}
			}
			groups.Select( group );
			return groups;
		}

		public IEnumerator GetEnumerator()
		{
			return this.addins.GetEnumerator();
		}

		public void LoadFromFile( string filename ) 
		{
			if ( !Path.IsPathRooted( Environment.ExpandEnvironmentVariables( filename ) ) )
			{
				filename = Path.Combine( Environment.CurrentDirectory, Environment.ExpandEnvironmentVariables( filename ) );
			}
			if ( File.Exists( Environment.ExpandEnvironmentVariables( filename ) ) )
			{
				// For example lists\core.txt fills the group core, creating it if needed.
				string name = Path.GetFileNameWithoutExtension( filename );
				using ( StreamReader reader = new StreamReader( Environment.ExpandEnvironmentVariables( filename ) ) )
				{
					while ( reader.Peek() != -1 )
					{
						// Each line is one path; relative ones are taken from the list file's
						// directory, and Add skips lines the group already has.
						string s = reader.ReadLine();
						if ( !Path.IsPathRooted( Environment.ExpandEnvironmentVariables( s ) ) )
						{
							s = Path.Combine( Path.GetDirectoryName( filename ), Environment.ExpandEnvironmentVariables( s ) );
						}
						this.Add( name, s );
					}
				}
				this.Select( this[ name ] );
			}
		}
	}
}
