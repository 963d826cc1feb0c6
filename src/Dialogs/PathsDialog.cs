/*
 * Dialog that shows a PathGroupCollection as a list of names and lets the user choose one and, in
 * edit mode, add, rename and remove lists. Setting Groups fills the list with one item per group,
 * keeping the group in the item's Tag; reading Groups rewrites that same collection from the items
 * in their current order, with edited names and the selected item, so Groups must be set before it
 * is read. Renaming uses the ListView's label editing, and the editing flag keeps Enter and Escape
 * for the edit box while it is open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Reflector;
using Configuration2;


namespace Dialogs
{
	internal sealed partial class PathsDialog : DialogBase
	{
		private ListView addinListView = new ListView();
		private Label addinNameLabel = new Label();
		private Button addinAddButton = new Button();
		private Button addinRemoveButton = new Button();

		private PathGroupCollection addins;		
        /// <summary>
        /// Mirrors EditMode; checked by the key and label-edit handlers.
        /// </summary>
        private bool enableEditing = false;
        /// <summary>
        /// True only while a label edit is open; read by ProcessDialogKey.
        /// </summary>
        private bool editing = false;
		
		public PathsDialog()
		{            
            this.ClientSize = new Size(390, 290);

            this.addinNameLabel = new Label();
	        this.addinNameLabel.FlatStyle = FlatStyle.System;
            this.addinNameLabel.Location = new Point(8, 8);
            this.addinNameLabel.Size = new Size(380, 16);
            this.Controls.Add( this.addinNameLabel );

            ColumnHeader[] headers = new ColumnHeader[1];
            headers[0] = new ColumnHeader();
            headers[0].Text = Resources.GetString( @"Browser.AddInManagerBox.Text" );
            headers[0].Width = 370;
            this.addinListView = new System.Windows.Forms.ListView();
			this.addinListView.TabIndex = 1;
            this.addinListView.Location = new Point(8, 24);
            this.addinListView.Size = new Size(374, 226);
            this.addinListView.View = System.Windows.Forms.View.Details;
            this.addinListView.HideSelection = false;
            this.addinListView.MultiSelect = false;
            this.addinListView.FullRowSelect = true;
						this.addinListView.GotFocus += new EventHandler( this.OnListViewGotFocus );
						this.addinListView.ItemActivate += new EventHandler( this.OnListViewItemActivate );
						this.addinListView.KeyDown += new KeyEventHandler( this.OnListViewKeyDown );
						this.addinListView.BeforeLabelEdit += new LabelEditEventHandler( this.OnListViewBeforeLabelEdit );
						this.addinListView.AfterLabelEdit += new LabelEditEventHandler( this.OnListViewAfterLabelEdit );
						this.addinListView.SelectedIndexChanged += new EventHandler( this.OnListViewSelectedIndexChanged );
            this.addinListView.Columns.AddRange( headers );
            this.Controls.Add( this.addinListView );

	        this.addinAddButton.FlatStyle = FlatStyle.System;
            this.addinAddButton.Location = new Point(8, 258);
            this.addinAddButton.Size = new Size(75, 23);
            this.addinAddButton.Text = Resources.GetString( @"Browser.AddInManagerBox.Add" );
	        this.addinAddButton.TabIndex = 2;
	        this.addinAddButton.Click += new EventHandler(this.OnAddButtonClick);
            // Hidden until EditMode turns editing on.
            this.addinAddButton.Visible = enableEditing;
            this.Controls.Add( this.addinAddButton );

	        this.addinRemoveButton.FlatStyle = FlatStyle.System;
            this.addinRemoveButton.Location = new Point(88, 258);
            this.addinRemoveButton.Size = new Size(75, 23);
            this.addinRemoveButton.Text = Resources.GetString( @"Browser.AddInManagerBox.Remove" );
	        this.addinRemoveButton.TabIndex = 3;
	        this.addinRemoveButton.Click += new EventHandler(this.OnRemoveButtonClick);
            this.addinRemoveButton.Visible = enableEditing;
            this.Controls.Add( this.addinRemoveButton );

            Button okButton = new Button();
	        okButton.FlatStyle = FlatStyle.System;
            okButton.Location = new Point(227, 258);
            okButton.Text = Localizer.Localize( Resources.GetString( @"Dialog.OK" ) );
            okButton.Size = new Size(75, 23);
			okButton.TabIndex = 4;
            okButton.DialogResult = DialogResult.OK;
            this.Controls.Add( okButton );
            this.AcceptButton = okButton;

            Button cancelButton = new Button();
	        cancelButton.FlatStyle = FlatStyle.System;
            cancelButton.Location = new Point(307, 258);
            cancelButton.Text = Localizer.Localize( Resources.GetString( @"Dialog.Cancel" ) );
            cancelButton.Size = new Size(75, 23);
			cancelButton.TabIndex = 5;
            this.Controls.Add( cancelButton );
            this.CancelButton = cancelButton;
		}

        public PathGroupCollection Groups
		{
			set
			{
				this.addins = value;
                this.addinListView.Items.Clear();
                foreach ( PathGroup assemblyCollection in this.addins )
                {
                    ListViewItem item = new ListViewItem();
                    // A group with a null or empty name is shown as <default>; the getter maps
                    // that text back to an empty name.
                    item.Text = assemblyCollection.Name == null || assemblyCollection.Name.Length == 0 ? "<default>" : assemblyCollection.Name;
                    item.Tag = assemblyCollection;
                    this.addinListView.Items.Add( item );
                    // The collection's selected group starts as the selected item.
                    if ( assemblyCollection == this.addins.Selected )
                    {
                        item.Selected = true;
                    }
                }
			}
			get
			{
				// Clear also resets the selection, so a group is selected afterwards only if its
				// item is; groups whose items were removed are no longer in the collection.
				this.addins.Clear();
				foreach ( ListViewItem item in this.addinListView.Items )
				{
					PathGroup assemblyCollection = (PathGroup) item.Tag;
					// Label edits only changed the item text, so names are written back to the
					// groups here; a list renamed to <default> gets an empty name.
					assemblyCollection.Name = item.Text == "<default>" ? string.Empty : item.Text;
					this.addins.Add( assemblyCollection );
					if ( item.Selected )
					{
						this.addins.Select( assemblyCollection );
					}
                }
                return this.addins;
			}
		}

        /// <summary>
        /// In edit mode lists can be added, renamed and removed.
        /// </summary>
        public bool EditMode
        {
            set
            {
                this.enableEditing = value;
                // Turns label editing on, which AddItem and F2 need to open an edit box.
                this.addinListView.LabelEdit = value;
                this.addinAddButton.Visible = value;
                this.addinRemoveButton.Visible = value;
            }
        }

        public string AcceptButtonText
        {
            set
            {
                ((Button) this.AcceptButton).Text = value;
            }
        }

        public string CancelButtonText
        {
            set
            {
                ((Button) this.CancelButton).Text = value;
            }
        }

        public string HeaderText
        {
            set
            {
                this.addinNameLabel.Text = value;
            }
        }

		protected override bool ProcessDialogKey( Keys keyData )
		{
			if ( this.editing )
			{
				// Masks off Shift, Ctrl and Alt so the plain key is compared.
				Keys key = keyData & Keys.KeyCode;
				// While a name is being edited, Enter and Escape are not handled as the dialog's
				// OK and Cancel; returning false leaves them to the edit box to commit or drop the
				// name instead of closing the dialog.
				if ( key == Keys.Return || key == Keys.Escape )
				{
					//send to the label edit box
					return false;
				}
			}
			return base.ProcessDialogKey( keyData );
		}

		private void AddItem()
		{
			ListViewItem item = new ListViewItem();
			item.Text = this.GetDefaultName();
			// A new list starts as an empty group; its name comes from the item text when Groups
			// is read.
			item.Tag = new PathGroup();
			item.Selected = true;
			this.addinListView.Items.Add( item );

			// Opens the name edit at once; this passes through OnListViewBeforeLabelEdit, which
			// sets the editing flag.
			item.BeginEdit();
		}

		/// <summary>
		/// The first name of the form "List n" that no list has yet.
		/// </summary>
		private string GetDefaultName()
		{
			// For example with List 1 and List 3 present, 1 is taken and 2 is returned; the loop
			// ends since only finitely many names can be in use.
			for ( int i = 1; ; i++ )
			{
				string name = "List " + i.ToString( System.Globalization.CultureInfo.InvariantCulture );
				bool used = false;
				foreach ( ListViewItem item in this.addinListView.Items )
				{
					used |= ( item.Text == name );
				}
				if ( !used )
				{
					return name;
				}
			}
		}

		private void OnListViewGotFocus( object sender, EventArgs e )
		{
			// Gives keyboard actions such as Delete and F2 an item to act on when focus arrives
			// with nothing selected.
			if ( ( this.addinListView.SelectedItems.Count == 0 ) && ( this.addinListView.Items.Count > 0 ) )
			{
				this.addinListView.Items[ 0 ].Selected = true;
			}
		}

		/// <summary>
		/// Activating a list chooses it and closes the dialog.
		/// </summary>
		private void OnListViewItemActivate( object sender, EventArgs e )
		{
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// In edit mode Insert adds a list, Delete removes the selected one and F2 renames it.
		/// </summary>
		private void OnListViewKeyDown( object sender, KeyEventArgs e )
		{
			if ( this.enableEditing )
			{
				if ( e.KeyCode == Keys.Insert )
				{
					this.AddItem();
				}
				if ( e.KeyCode == Keys.Delete )
				{
					this.RemoveItem();
				}
				// F2 renames only with exactly one list selected.
				if ( ( e.KeyCode == Keys.F2 ) && ( this.addinListView.SelectedItems.Count == 1 ) )
				{
					this.addinListView.SelectedItems[ 0 ].BeginEdit();
				}
			}
		}

		private void OnListViewBeforeLabelEdit( object sender, LabelEditEventArgs e )
		{
			// Refuses edits outside edit mode and marks an accepted edit as open for
			// ProcessDialogKey.
			e.CancelEdit = !this.enableEditing;
			this.editing = !e.CancelEdit;
		}

		/// <summary>
		/// An empty name is not taken.
		/// </summary>
		private void OnListViewAfterLabelEdit( object sender, LabelEditEventArgs e )
		{
			this.editing = false;
			// A null Label means the edit ended without a change and is let through; a name of
			// only spaces is refused too, keeping the old text.
			if ( ( e.Label != null ) && ( e.Label.Trim().Length == 0 ) )
			{
				e.CancelEdit = true;
			}
		}

		/// <summary>
		/// Only a chosen list can be removed; the last one too, which leaves none chosen.
		/// </summary>
		private void OnListViewSelectedIndexChanged( object sender, EventArgs e )
		{
			this.addinRemoveButton.Enabled = this.addinListView.SelectedItems.Count == 1;
		}

		private void OnAddButtonClick( object sender, EventArgs e )
		{
			this.AddItem();
		}

		private void OnRemoveButtonClick( object sender, EventArgs e )
		{
			this.RemoveItem();
		}

		private void RemoveItem()
		{
			if ( this.addinListView.SelectedItems.Count == 1 )
			{
				// The index is kept to pick a neighbour after removal.
				int i = this.addinListView.SelectedIndices[ 0 ];
                // The confirmation text is the resource message formatted with the list's shown
                // name.
                string message = string.Format( System.Globalization.CultureInfo.InvariantCulture, Resources.GetString( @"Browser.AddInManagerBox.Remove.Message" ), this.addinListView.Items[ i ].Text );
				if ( MessageBox.Show( this, message, Localizer.Localize( Resources.GetString( @"Dialog.List.RemoveItem.Title" ) ), MessageBoxButtons.YesNo, MessageBoxIcon.Warning ) == DialogResult.Yes )
				{
					this.addinListView.Items.RemoveAt(i);

					// If any items remain, then we need to select another item
					if (this.addinListView.Items.Count > 0)
					{
						// If we can select the same index, as it'll be pointing to the next item
						// (as the item was removed!)
						if( i < this.addinListView.Items.Count )
						{
							this.addinListView.Items[i].Selected = true;
						}
						// Otherwise the last item was removed, so we select the previous
						else
						{
							// For example removing index 2 of three items leaves two, so index 1,
							// the new last item, is selected.
							this.addinListView.Items[i-1].Selected = true;
						}
					}
				}
			}
		}
    }
}
