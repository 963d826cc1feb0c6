/*
 * Shows the assemblies of an assembly cache in a searchable, sortable list and lets the user pick
 * several to open. Loading runs on a background thread from the time the form loads; it rebuilds
 * the filtered list whenever the Refresh button or a search change sets a flag, and hands each
 * finished list to the UI thread. Closing stops that thread and waits for it. After OK, callers
 * read the chosen paths from GetSelectedLocations.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Reflector;
using Reflector.CodeModel;
using Configuration2;


namespace Dialogs
{
	internal sealed partial class AssemblyCacheDialog : DialogBase
	{
		private IAssemblyCache assemblyCache;
		private IEnumerator enumerator;
		private TextBox findTextBox = new TextBox();
		private ListView listView = new ListView();
		private IAsyncResult loadResult = null;
		private IAsyncResult addResult = null;
		private IAsyncResult filterResult = null;
		/// <summary>
		/// Set on the UI thread and read by the worker loop: refresh and dirtyFind ask for a new
		/// listing, finished ends the loop.
		/// </summary>
		private bool refresh = false;
		private bool dirtyFind = false;
		private bool finished = false;
		/// <summary>
		/// Search text copied from the text box; the worker reads it in Compare.
		/// </summary>
		private string find = string.Empty;

		public AssemblyCacheDialog( IAssemblyCache assemblyCache )
		{
			this.assemblyCache = assemblyCache;
			this.Text = Resources.GetString( @"Browser.AssemblyCacheDialog.Title" );
			this.ClientSize = new Size(410, 440);
			this.FormBorderStyle = FormBorderStyle.Sizable;

			this.findTextBox.Location = new Point(12, 12);
			this.findTextBox.Width = 385;
			this.findTextBox.TextChanged += new EventHandler( this.OnTextBoxTextChanged );
			this.findTextBox.KeyDown += new KeyEventHandler( this.OnTextBoxKeyDown );
			this.findTextBox.TabIndex = 1;
			this.findTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add( this.findTextBox );

			ColumnHeader[] headers = new ColumnHeader[5];
			headers[0] = new ColumnHeader();
			headers[0].Text = Resources.GetString( @"Browser.AddInManagerBox.Text" );
			headers[0].Width = 270;
			headers[1] = new ColumnHeader();
			headers[1].Text = Resources.GetString( @"AssemblyName.Version" );
			headers[1].Width = 110;
			headers[2] = new ColumnHeader();
			headers[2].Text = Resources.GetString( @"AssemblyName.Culture" );
			headers[2].Width = 75;
			headers[3] = new ColumnHeader();
			headers[3].Text = Resources.GetString( @"AssemblyName.PublicKey" );
			headers[3].Width = 125;
			headers[4] = new ColumnHeader();
			headers[4].Text = Resources.GetString( @"AssemblyName.Location" );
			headers[4].Width = 500;
			this.listView.Columns.AddRange( headers );
			this.listView.TabIndex = 2;
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.Location = new Point(12, 35);
			this.listView.Size = new Size(385, 360);
			this.listView.FullRowSelect = true;
			this.listView.Sorting = SortOrder.Ascending;
			this.listView.MultiSelect = true;
			this.listView.HideSelection = false;
			this.listView.SmallImageList = StaticHelper.GetImageList();
			this.listView.ItemActivate += new EventHandler( this.OnListViewItemActivate );
			this.listView.SelectedIndexChanged += new EventHandler( this.OnListViewSelectedIndexChanged );
			this.listView.ColumnClick += new ColumnClickEventHandler( this.OnListViewColumnClick );
			this.listView.KeyDown += new KeyEventHandler( this.OnListViewKeyDown );
			this.listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add( this.listView );

			Button refreshButton = new Button();
			refreshButton.FlatStyle = FlatStyle.System;
			refreshButton.Location = new Point(12, 405);
			refreshButton.Text = Resources.GetString( @"Browser.AssemblyCacheDialog.Refresh" );
			refreshButton.TabIndex = 4;
			refreshButton.Click += new EventHandler( this.OnRefreshButtonClick );
			refreshButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.Controls.Add( refreshButton );

			Button okButton = new Button();
			okButton.FlatStyle = FlatStyle.System;
			okButton.Location = new Point(242, 405);
			okButton.Text = Resources.GetString( @"Browser.AssemblyCacheDialog.Open" );
			okButton.TabIndex = 5;
			okButton.DialogResult = DialogResult.OK;
			// Stays disabled until an item is selected, see OnListViewSelectedIndexChanged.
			okButton.Enabled = false;
			okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.Controls.Add( okButton );
			this.AcceptButton = okButton;

			Button cancelButton = new Button();
			cancelButton.FlatStyle = FlatStyle.System;
			cancelButton.Location = new Point(322, 405);
			cancelButton.Text = Localizer.Localize( Resources.GetString( @"Dialog.Cancel" ) );
			cancelButton.TabIndex = 6;
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.Controls.Add( cancelButton );
			this.CancelButton = cancelButton;
		}

		public IEnumerable GetSelectedLocations()
		{
			// Locations come in the order of SelectedItems; with nothing selected the array is
			// empty. The cast holds because SetItems only adds AssemblyListItem objects.
			int count = this.listView.SelectedItems.Count;
			string[] locations = new string[ count ];
			for ( int i = 0; i < count; i++ )
			{
				AssemblyListItem item = (AssemblyListItem) this.listView.SelectedItems[ i ];
				locations[ i ] = item.Location;
			}
			return locations;
		}

		protected override void OnLoad( EventArgs e )
		{
			this.StartLoading();
			base.OnLoad( e );
		}

		protected override void OnClosing( CancelEventArgs e )
		{
			// Ends the worker before the form goes on closing.
			this.StopLoading();
			base.OnClosing( e );
		}

		/// <summary>
		/// Lists the cache in the background while the dialog is open.
		/// </summary>
		private void StartLoading()
		{
			this.finished = false;
			// Setting refresh makes the first pass of LoadItems list the cache at once.
			this.refresh = true;
			// The delegate's BeginInvoke runs LoadItems on a thread-pool thread; the result lets
			// StopLoading wait for its end.
			this.loadResult = new SimpleCallback( this.LoadItems ).BeginInvoke( null, null );
		}

		private void StopLoading()
		{
			this.finished = true;
			// Pumps messages while waiting so the form stays responsive and queued calls such as
			// SetItems can still run; the worker sees finished within one 100 ms sleep or one
			// enumeration step.
			while ( ( this.loadResult != null ) && !this.loadResult.IsCompleted )
			{
				Application.DoEvents();
			}
		}

		/// <summary>
		/// Lists the cache's assemblies that match the search text, and lists them again when
		/// the text changes or Refresh is pressed; a listing cut short by either starts over.
		/// </summary>
		private void LoadItems()
		{
			while ( !this.finished )
			{
				if ( this.refresh || this.dirtyFind )
				{
					// Flags are cleared before enumerating so a change made during the walk is
					// seen by the checks below and starts a new pass.
					this.refresh = false;
					this.dirtyFind = false;
					ArrayList items = new ArrayList();
					this.enumerator = this.assemblyCache.Assemblies.GetEnumerator();
					// Any flag set mid-way stops the walk and the partial list is dropped; typing
					// while listing discards the results and lists again with the new text.
					while ( !this.finished && !this.refresh && !this.dirtyFind && this.enumerator.MoveNext() )
					{
						AssemblyListItem item = new AssemblyListItem( (IAssemblyLocation) this.enumerator.Current );
						if ( this.Compare( item ) )
						{
							items.Add( item );
						}
					}
					if ( !this.finished && !this.refresh && !this.dirtyFind )
					{
						// Control.BeginInvoke runs SetItems on the UI thread without waiting, so
						// the worker never touches the ListView itself.
						this.addResult = this.BeginInvoke( new ItemsAction( this.SetItems ), new object[] { items } );
					}
				}
				System.Threading.Thread.Sleep( 100 );
			}
		}

		private void SetItems( ArrayList items )
		{
			// Replaces all items in one batch; BeginUpdate holds redrawing until EndUpdate, and
			// any earlier selection is lost.
			this.listView.BeginUpdate();
			this.ClearItems();
			this.listView.Items.AddRange( (ListViewItem[]) items.ToArray( typeof( ListViewItem ) ) );
			this.listView.EndUpdate();
		}

		private void ClearItems()
		{
			this.listView.Items.Clear();
		}

		private bool Compare( AssemblyListItem item )
		{
			// Each space-separated word must occur, ignoring case, in the name, version, culture
			// or token text; the Count - 1 bound leaves out the location column. For "xml system"
			// the item System.Xml matches, for "xml foo" nothing does. An empty search gives one
			// empty word, which IndexOf finds at 0, so every item matches.
			string[] words = this.find.ToLower( System.Globalization.CultureInfo.InvariantCulture ).Split( new char[] { ' ' } );
			for ( int i = 0; i < words.Length; i++ )
			{
				int matches = 0;
				for ( int j = 0; j < item.SubItems.Count - 1; j++ )
				{
					if ( item.SubItems[ j ].Text.ToLower( System.Globalization.CultureInfo.InvariantCulture ).IndexOf( words[ i ] ) != -1 )
					{
						matches++;
					}
				}
				if ( matches == 0 )
				{
					return false;
				}
			}
			return true;
		}

        #region Events
		private void OnRefreshButtonClick( object sender, EventArgs e )
		{
			this.refresh = true;
		}

		private void OnTextBoxTextChanged( object sender, EventArgs e )
		{
			this.find = this.findTextBox.Text;
			this.dirtyFind = true;
		}

		private void OnTextBoxKeyDown( object sender, KeyEventArgs e )
		{
			// Down from the search box moves focus to the list's first item.
			if ( e.KeyCode == Keys.Down && this.listView.Items.Count != 0 )
			{
				this.listView.SelectedItems.Clear();
				this.listView.Focus();
				this.listView.Items[ 0 ].Selected = true;
				this.listView.Items[ 0 ].Focused = true;
				e.Handled = true;
			}
		}

		private void OnListViewKeyDown( object sender, KeyEventArgs e )
		{
			// Up on the first item returns focus to the search box.
			if ( e.KeyCode == Keys.Up &&
			    this.listView.SelectedItems.Count != 0 &&
			    this.listView.SelectedItems[ 0 ] == this.listView.Items[ 0 ] )
			{
			    this.findTextBox.Focus();
			    e.Handled = true;
			}
		}

        private void OnListViewSelectedIndexChanged( object sender, EventArgs e )
        {
            Button okButton = (Button) this.AcceptButton;
			okButton.Enabled = ( this.listView.SelectedItems.Count != 0 );
        }

		private void OnListViewItemActivate( object sender, EventArgs e )
		{
			// Activating an item clicks Open, which closes the dialog with OK.
			this.AcceptButton.PerformClick();
		}
        #endregion

        #region ColumnEvents
		private void OnListViewColumnClick( object sender, ColumnClickEventArgs e )
		{
			// Sorts by the clicked column's text, always ascending; clicking the same column again
			// does not reverse it.
			this.listView.ListViewItemSorter = new ColumnComparer( e.Column );
			this.listView.Sorting = SortOrder.Ascending;
		}

		private sealed class ColumnComparer : IComparer  
		{
			private int col = 0;
			public ColumnComparer( int column ) 
			{
				this.col = column;
			}
			public int Compare(object x, object y) 
			{
				string str1 = (x as ListViewItem).SubItems[ this.col ].Text;
				string str2 = (y as ListViewItem).SubItems[ this.col ].Text;
                // Plain string comparison, so a column sorts as text and "10" comes before "9".
                return str1.CompareTo( str2 );
			}
		}
        #endregion

        private sealed class AssemblyListItem : ListViewItem
        {
            public AssemblyListItem( IAssemblyLocation assemblyLocation )
            {
                this.ImageIndex = 151;

                string name;

                name = assemblyLocation.Name;

                string version = assemblyLocation.Version.ToString();
                // An empty culture is shown with a resource text instead.
                string culture = assemblyLocation.Culture.Length == 0 ? Resources.GetString( @"Icons.Cache.Assemblies.Culture.Neutral" ) : assemblyLocation.Culture;
                string publicKey = this.GetToken( assemblyLocation.PublicKeyToken );

                // Subitem layout is fixed: 0 name, 1 version, 2 culture, 3 token, 4 location;
                // Location and Compare depend on it.
                this.Text = name;
                this.SubItems.Add( version );
                this.SubItems.Add( culture );
                this.SubItems.Add( publicKey );
                this.SubItems.Add( assemblyLocation.Location );
            }

            public string Location
            {
                get
                {
                    return this.SubItems[4].Text;
                }
            }

            private string GetToken( byte[] publicToken )
            {
                string rv = string.Empty;
                for ( int i = 0; i < publicToken.Length; i++ )
                {
                    // Each byte is formatted with a format string from the resources and the
                    // results joined; an empty token gives an empty string.
                    rv += publicToken[ i ].ToString( Resources.GetString( @"Browser.LabelEditItem.I2" ), System.Globalization.CultureInfo.InvariantCulture );
                }
                return rv;
            }
        }

        /// <summary>
        /// Carries a finished listing from the worker to SetItems on the UI thread.
        /// </summary>
        private delegate void ItemsAction( ArrayList item );

        /// <summary>
        /// Signature of LoadItems, used to start it in the background.
        /// </summary>
        private delegate void SimpleCallback();
    }
}
