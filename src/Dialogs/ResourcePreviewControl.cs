/*
 * Previews the bytes of a selected resource in a single child view that is swapped in and out as
 * the selection changes. Setting Value stores the item and, once the control has a parent,
 * UpdateView fetches the bytes and ShowResource looks up the name's extension in a table built on
 * first use, shared through NamespaceCache. The number it finds picks a resource-table list,
 * image, icon, cursor or text view; an unknown extension gets a hex dump. ActiveView is the one
 * slot all Show methods write to, and each of them reuses the current child when it already has
 * the needed type.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Reflector;
using Reflector.CodeModel;

namespace Dialogs
{
	internal sealed partial class ResourcePreviewControl : System.Windows.Forms.Control
	{
		/// <summary>
		/// Kept only to be handed to each new ResourceListView, which builds its context menu
		/// through it.
		/// </summary>
		private ICommandBarManager commandBarManager;
		/// <summary>
		/// Last object given to Value; UpdateView reads it, and anything that is not an IResource
		/// clears the view.
		/// </summary>
		private object item;

		public ResourcePreviewControl(ICommandBarManager commandBarManager)
		{
			base.TabStop = false;
			Dock = DockStyle.Fill;
			this.commandBarManager = commandBarManager;
		}

		/// <summary>
		/// Write-only: with no parent yet, the item is only stored and UpdateView is not run here.
		/// </summary>
		public object Value
		{
			set
			{
				item = value;
				if (base.Parent != null) {
					UpdateView();
				}
			}
		}

		/// <summary>
		/// Clears the view when the item is not an IResource or its data comes back null; otherwise
		/// passes the name and bytes to ShowResource.
		/// </summary>
		private void UpdateView()
		{
			IResource resource = item as IResource;
			if (resource != null) {
				byte[] data = new Configuration2.ResourceData(resource).Value;
				if (data != null) {
					ShowResource(resource.Name, data);
				} else {
					ActiveView = null;
				}
			} else {
				ActiveView = null;
			}
		}

		/// <summary>
		/// Maps the resource name's extension to a kind number, 0 to 31, and routes the bytes to
		/// the matching view; kinds sharing a view are grouped in the switch below.
		/// </summary>
		private void ShowResource(string name, byte[] data)
		{
			// The table is built once and stored in a shared cache, so later calls from any
			// instance reuse it; its values are exactly the case labels of the switch.
			if (Caches.CacheTables.NamespaceCache == null) {
				Hashtable extensions = new Hashtable(66, 0.5f);
				extensions.Add(Resources2.StringTable.GetString(25968), 0);
				extensions.Add(Resources2.StringTable.GetString(25764), 1);
				extensions.Add(Resources2.StringTable.GetString(25773), 2);
				extensions.Add(Resources2.StringTable.GetString(25827), 3);
				extensions.Add(Resources2.StringTable.GetString(25782), 4);
				extensions.Add(Resources2.StringTable.GetString(25836), 5);
				extensions.Add(Resources2.StringTable.GetString(25791), 6);
				extensions.Add(Resources2.StringTable.GetString(2539), 7);
				extensions.Add(Resources2.StringTable.GetString(25800), 8);
				extensions.Add(Resources2.StringTable.GetString(25845), 9);
				extensions.Add(Resources2.StringTable.GetString(25809), 10);
				extensions.Add(Resources2.StringTable.GetString(2548), 11);
				extensions.Add(Resources2.StringTable.GetString(25818), 12);
				extensions.Add(Resources2.StringTable.GetString(25854), 13);
				extensions.Add(Resources2.StringTable.GetString(25859), 14);
				extensions.Add(Resources2.StringTable.GetString(25864), 15);
				extensions.Add(Resources2.StringTable.GetString(25869), 16);
				extensions.Add(Resources2.StringTable.GetString(25878), 17);
				extensions.Add(Resources2.StringTable.GetString(25887), 18);
				extensions.Add(Resources2.StringTable.GetString(25896), 19);
				extensions.Add(Resources2.StringTable.GetString(52161), 20);
				extensions.Add(Resources2.StringTable.GetString(25905), 21);
				extensions.Add(Resources2.StringTable.GetString(52170), 22);
				extensions.Add(Resources2.StringTable.GetString(25914), 23);
				extensions.Add(Resources2.StringTable.GetString(25923), 24);
				extensions.Add(Resources2.StringTable.GetString(25959), 25);
				extensions.Add(Resources2.StringTable.GetString(25932), 26);
				extensions.Add(Resources2.StringTable.GetString(25941), 27);
				extensions.Add(Resources2.StringTable.GetString(25950), 28);
				extensions.Add(Resources2.StringTable.GetString(52179), 29);
				extensions.Add(Resources2.StringTable.GetString(52188), 30);
				extensions.Add(Resources2.StringTable.GetString(10605), 31);
				Caches.CacheTables.NamespaceCache = extensions;
			}

			// One stream over the bytes serves whichever view is chosen; ShowBinary rewinds it
			// before reading.
			MemoryStream stream = new MemoryStream(data);
			string extension = string.Empty;

			// GetExtension throws ArgumentException for names with invalid path characters; the
			// extension then stays empty and the lookup goes on with that.
			try {
				extension = System.IO.Path.GetExtension(name);
			} catch (ArgumentException) {
			}

			// Lowercased with the invariant culture so lookup ignores case, e.g. a name ending in
			// ".ABC" is looked up as ".abc".
			string key = extension.ToLower(CultureInfo.InvariantCulture);

			object kind = key;
			if (key != null) {
				// Hashtable returns null for a missing key, so an unknown extension skips the
				// switch and falls to ShowBinary; a found key returns right after its case.
				if ((kind = Caches.CacheTables.NamespaceCache[kind]) != null) {
					switch ((int)kind) {
						// Kind 0 is parsed as a resource table; the list view is made active
						// before it is filled, and a parse error of any of the four caught types
						// replaces it with the message as text.
						case 0:
							try {
								Configuration2.ResourceTableReader reader = new Configuration2.ResourceTableReader(stream);
								ResourceListView listView = ActiveView as ResourceListView;
								if (listView == null) {
									listView = new ResourceListView(commandBarManager);
								}
								ActiveView = listView;
								listView.Value = reader;
							} catch (InvalidOperationException ex) {
								ShowText(ex.Message);
							} catch (NotSupportedException ex) {
								ShowText(ex.Message);
							} catch (System.IO.IOException ex) {
								ShowText(ex.Message);
							} catch (ArgumentOutOfRangeException ex) {
								ShowText(ex.Message);
							}
							break;

						// Kinds 1 to 10 decode through Bitmap; unreadable data raises
						// ArgumentException, which is shown in a message box while the previous
						// view stays in place.
						case 1:
						case 2:
						case 3:
						case 4:
						case 5:
						case 6:
						case 7:
						case 8:
						case 9:
						case 10:
							try {
								ShowImage(new Bitmap(stream));
							} catch (ArgumentException ex) {
								MessageBox.Show(null, ex.Message, Configuration2.Localizer.Localize(Resources2.StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
							}
							break;

						// Kind 11 is read as an icon and converted to a bitmap for the shared
						// image panel.
						case 11:
							try {
								ShowImage(new Icon(stream).ToBitmap());
							} catch (ArgumentException ex) {
								MessageBox.Show(null, ex.Message, Configuration2.Localizer.Localize(Resources2.StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
							}
							break;

						// Kind 12 is a cursor, drawn onto a bitmap by ShowCursor.
						case 12:
							ShowCursor(new Cursor(stream));
							break;

						// Kinds 13 to 31 are read as text; StreamReader detects the encoding from
						// a byte order mark and otherwise reads UTF-8.
						case 13:
						case 14:
						case 15:
						case 16:
						case 17:
						case 18:
						case 19:
						case 20:
						case 21:
						case 22:
						case 23:
						case 24:
						case 25:
						case 26:
						case 27:
						case 28:
						case 29:
						case 30:
						case 31:
							using (StreamReader reader = new StreamReader(stream)) {
								ShowText(reader.ReadToEnd());
							}
							break;
					}
					return;
				}
			}
			ShowBinary(stream);
		}

		/// <summary>
		/// Reuses an existing TextPreviewBox; it is made active before Value is set so the box is
		/// already in Controls when the text arrives.
		/// </summary>
		public void ShowText(string text)
		{
			TextPreviewBox textBox = ActiveView as TextPreviewBox;
			if (textBox == null) {
				textBox = new TextPreviewBox();
			}
			ActiveView = textBox;
			textBox.Value = text;
		}

		/// <summary>
		/// Rewinds first because the stream may have been read already, then copies the whole
		/// stream into one buffer in a single Read, which a MemoryStream fills completely.
		/// </summary>
		public void ShowBinary(Stream stream)
		{
			HexDumpBox hexBox = ActiveView as HexDumpBox;
			if (hexBox == null) {
				hexBox = new HexDumpBox();
			}
			ActiveView = hexBox;
			stream.Position = 0L;
			int length = (int)stream.Length;
			byte[] buffer = new byte[length];
			stream.Read(buffer, 0, length);
			hexBox.Value = buffer;
		}

		/// <summary>
		/// Paints a DarkCyan background and draws the cursor over it at its own size, so a 32 by 32
		/// cursor gives a 32 by 32 bitmap whose transparent parts show the fill.
		/// </summary>
		public void ShowCursor(Cursor cursor)
		{
			Size size = cursor.Size;
			int width = size.Width;
			size = cursor.Size;
			Bitmap bitmap = new Bitmap(width, size.Height);
			Graphics graphics = Graphics.FromImage(bitmap);
			graphics.FillRectangle(new SolidBrush(Color.DarkCyan), 0, 0, bitmap.Width, bitmap.Height);
			cursor.Draw(graphics, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
			ShowImage(bitmap);
		}

		/// <summary>
		/// Animated images are copied into a new Bitmap, which holds a single frame, so the panel
		/// shows a still picture instead of the animated source.
		/// </summary>
		private void ShowImage(Image image)
		{
			ImagePreviewPanel panel = ActiveView as ImagePreviewPanel;
			if (panel == null) {
				panel = new ImagePreviewPanel();
			}
			ActiveView = panel;
			if (!ImageAnimator.CanAnimate(image)) {
				panel.Value = image;
				return;
			}
			panel.Value = new Bitmap(image);
		}

		/// <summary>
		/// The single slot for the shown view: the getter returns the child only when there is
		/// exactly one.
		/// </summary>
		private System.Windows.Forms.Control ActiveView
		{
			get
			{
				if (base.Controls.Count == 1) {
					return base.Controls[0];
				} else {
					return null;
				}
			}
			set
			{
				// Compares references so assigning the current view keeps it and its state; a
				// different value clears Controls, which removes the old view without disposing
				// it.
				if ((object)value != (object)ActiveView) {
					base.Controls.Clear();
					if (value != null) {
						base.Controls.Add(value);
					}
				}
			}
		}

		/// <summary>
		/// Read-only, no-wrap text box that shows a byte array as rows of offset, hex cells and
		/// characters.
		/// </summary>
		private sealed class HexDumpBox : System.Windows.Forms.TextBox
		{
			private byte[] data;

			public HexDumpBox()
			{
				this.Dock = DockStyle.Fill;
				this.BackColor = Color.FromArgb(255, 255, 225);
				this.Multiline = true;
				base.ReadOnly = true;
				base.WordWrap = false;
				this.Font = new System.Drawing.Font(Resources2.StringTable.GetString(52201), 7.5f);
				base.ScrollBars = ScrollBars.Both;
			}

			/// <summary>
			/// Each row holds 16 bytes: the offset, a separator, 16 hex cells padded with a
			/// placeholder past the end, then a character column. For a 20-byte array there are
			/// rows at 0 and 16, the second with 4 hex cells, 12 placeholders and 4 characters.
			/// </summary>
			public byte[] Value
			{
				set
				{
					data = value;
					using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture)) {
						int offset = 0;
						while (offset < value.Length) {
							writer.Write(offset.ToString(Resources2.StringTable.GetString(52218), CultureInfo.InvariantCulture));
							writer.Write(Resources2.StringTable.GetString(28417));
							// The dump stops once the offset reaches 4096: that row gets only its
							// offset and an end marker, so at most 256 full rows (offsets 0 to
							// 4080) are written.
							if (offset >= 4096) {
								writer.Write(Resources2.StringTable.GetString(23190));
								break;
							}
							int hexIndex = offset;
							while (hexIndex < offset + 16) {
								writer.Write((hexIndex < value.Length) ? value[hexIndex].ToString(Resources2.StringTable.GetString(9043), CultureInfo.InvariantCulture) : Resources2.StringTable.GetString(28301));
								writer.Write(Resources2.StringTable.GetString(186));
								hexIndex++;
							}
							writer.Write(Resources2.StringTable.GetString(186));
							int charIndex = offset;
							while (charIndex < offset + 16) {
								if (charIndex < value.Length) {
									byte[] single = new byte[1];
									single[0] = value[charIndex];
									// Each byte is decoded alone as ASCII; bytes above 127 come
									// out as '?', and control characters are shown as '.'.
									char[] chars = System.Text.Encoding.ASCII.GetChars(single);
									writer.Write(char.IsControl(chars[0]) ? '.' : chars[0]);
								}
								charIndex++;
							}
							writer.WriteLine();
							offset += 16;
						}
						writer.Flush();
						// The text is assigned once, after the whole dump is built.
						this.Text = writer.ToString();
					}
				}
			}
		}

		private sealed class TextPreviewBox : System.Windows.Forms.TextBox
		{
			/// <summary>
			/// Holds text set while the box was hidden, until OnVisibleChanged applies it.
			/// </summary>
			private string pendingText;

			public TextPreviewBox()
			{
				this.Dock = DockStyle.Fill;
				this.BackColor = Color.FromArgb(255, 255, 225);
				this.Multiline = true;
				base.ReadOnly = true;
				base.ScrollBars = ScrollBars.Both;
				base.WordWrap = false;
				this.Font = new System.Drawing.Font(Resources2.StringTable.GetString(52201), 8.25f);
			}

			public string Value
			{
				set
				{
					if (base.Visible) {
						this.Text = value;
					} else {
						pendingText = value;
					}
				}
			}

			/// <summary>
			/// Applies the pending text on the next visibility change and clears it so it is not
			/// applied twice.
			/// </summary>
			protected override void OnVisibleChanged(EventArgs e)
			{
				base.OnVisibleChanged(e);
				if (pendingText != null) {
					this.Text = pendingText;
					pendingText = null;
				}
			}
		}

		/// <summary>
		/// Scrollable panel that holds one auto-sizing PictureBox.
		/// </summary>
		private sealed class ImagePreviewPanel : System.Windows.Forms.ScrollableControl
		{
			private System.Windows.Forms.PictureBox pictureBox;

			public ImagePreviewPanel()
			{
				this.Dock = DockStyle.Fill;
				AutoScroll = true;
				this.BackColor = Color.FromArgb(255, 255, 225);
				pictureBox = new System.Windows.Forms.PictureBox();
				pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
				base.Controls.Add(pictureBox);
			}

			public Image Value
			{
				set
				{
					// The scroll position is reset before the box is placed, so (20, 20) is
					// measured from the top-left of the content; the 40-pixel margin extends the
					// scroll area past the image's far edges.
					base.AutoScrollPosition = new Point(0, 0);
					base.AutoScrollMargin = new Size(40, 40);
					pictureBox.Location = new Point(20, 20);
					pictureBox.Size = value.Size;
					pictureBox.Image = value;
				}
			}
		}

		private sealed partial class ResourceListView : System.Windows.Forms.ListView
		{
			private Configuration2.ResourceTableReader resources;
			/// <summary>
			/// Enabled by OnSelectedIndexChanged only while exactly one binary entry is selected.
			/// </summary>
			private ICommandBarItem saveItem;

			/// <summary>
			/// Sets up three columns (name, value, type) and a context menu, made through the
			/// command bar manager, with a Ctrl+C copy button and a save button.
			/// </summary>
			public ResourceListView(ICommandBarManager commandBarManager)
			{
				this.Dock = DockStyle.Fill;
				base.View = View.Details;
				base.MultiSelect = true;
				base.AllowColumnReorder = true;
				base.FullRowSelect = true;
				base.HeaderStyle = ColumnHeaderStyle.Nonclickable;
				base.HideSelection = false;
				ColumnHeader nameColumn = new ColumnHeader();
				nameColumn.Text = Resources2.StringTable.GetString(1346);
				nameColumn.Width = 240;
				base.Columns.Add(nameColumn);
				ColumnHeader valueColumn = new ColumnHeader();
				valueColumn.Text = Resources2.StringTable.GetString(1323);
				valueColumn.Width = 300;
				base.Columns.Add(valueColumn);
				ColumnHeader typeColumn = new ColumnHeader();
				typeColumn.Text = Resources2.StringTable.GetString(30651);
				typeColumn.Width = 500;
				base.Columns.Add(typeColumn);
				base.SmallImageList = Configuration2.StaticHelper.GetImageList();
				ICommandBar contextMenu = commandBarManager.CommandBars.AddContextMenu(Resources2.StringTable.GetString(52223));
				contextMenu.Items.AddButton(Resources2.StringTable.GetString(9458), Configuration2.ImageStrip.GetIcon4(), new EventHandler(CopyClick), Keys.Control | Keys.C);
				contextMenu.Items.AddSeparator();
				saveItem = contextMenu.Items.AddButton(Resources2.StringTable.GetString(19550), Configuration2.ImageStrip.GetIcon2(), new EventHandler(SaveAsClick));
				this.ContextMenu = (ContextMenu)contextMenu;
			}

			public Configuration2.ResourceTableReader Value
			{
				set
				{
					// Sorting is set to None before the items are rebuilt so they keep the
					// reader's order; BeginUpdate and EndUpdate keep the list from redrawing per
					// item.
					resources = value;
					base.BeginUpdate();
					base.Sorting = SortOrder.None;
					base.Items.Clear();
					IEnumerator enumerator = value.GetEnumerator();
					while (enumerator.MoveNext()) {
						Configuration2.NamedValue entry = (Configuration2.NamedValue)enumerator.Current;
						string name = entry.Name;
						object data = entry.Value;
						ListViewItem item = new ListViewItem();
						// The NamedValue kept in Tag is what the activate, selection and save
						// handlers read back.
						item.Tag = entry;
						item.Text = name;
						// An entry whose read failed shows its exception message and exception
						// type with the error icon.
						if ((object)entry.GetException() != null) {
							item.SubItems.Add(entry.GetException().Message);
							item.SubItems.Add(((object)entry.GetException()).GetType().AssemblyQualifiedName);
							item.ImageIndex = 166;
						} else if (data == null) {
							item.SubItems.Add(Resources2.StringTable.GetString(52244));
							item.SubItems.Add(Resources2.StringTable.GetString(21018));
							item.ImageIndex = 0;
						} else {
							// The exact runtime type name, compared with string-table entries,
							// chooses the icon and how the value cell is rendered; the two binary
							// types show their leading bytes through FormatBytes.
							string typeName = data.GetType().FullName;
							if (typeName == Resources2.StringTable.GetString(1273)) {
								item.ImageIndex = 162;
								item.SubItems.Add(data.ToString());
							} else if (typeName == Resources2.StringTable.GetString(52253)) {
								Stream stream = (Stream)data;
								byte[] buffer = new byte[(int)stream.Length];
								stream.Read(buffer, 0, buffer.Length);
								item.ImageIndex = 158;
								item.SubItems.Add(FormatBytes(buffer));
							} else if (typeName == Resources2.StringTable.GetString(52286)) {
								item.ImageIndex = 158;
								item.SubItems.Add(FormatBytes((byte[])data));
							} else {
								// The icon is set before ToString; a FormatException switches it
								// to the error icon and shows a marker text instead.
								try {
									item.ImageIndex = 159;
									string text = data.ToString();
									item.SubItems.Add(text);
								} catch (FormatException) {
									item.ImageIndex = 166;
									item.SubItems.Add(Resources2.StringTable.GetString(21018));
								}
							}
							item.SubItems.Add(data.GetType().AssemblyQualifiedName);
						}
						base.Items.Add(item);
					}
					base.EndUpdate();
					// Selecting and focusing the first item raises a selection change, which lets
					// OnSelectedIndexChanged set the save button.
					if (base.Items.Count > 0) {
						base.SelectedItems.Clear();
						base.Items[0].Selected = true;
						base.Items[0].Focused = true;
					}
				}
			}

			protected override void OnKeyDown(KeyEventArgs e)
			{
				// Space acts like item activation and is marked handled, yet the base handler
				// still runs.
				if (e.KeyData == Keys.Space) {
					OnItemActivate(EventArgs.Empty);
					e.Handled = true;
				}
				base.OnKeyDown(e);
			}

			/// <summary>
			/// For one selected binary entry, writes its bytes to a file named after the entry's
			/// last name segment inside a string-table directory with environment variables
			/// expanded, then opens that file through the shell.
			/// </summary>
			protected override void OnItemActivate(EventArgs e)
			{
				if (base.SelectedItems.Count == 1) {
					ListViewItem item = base.SelectedItems[0];
					Configuration2.NamedValue entry = (Configuration2.NamedValue)item.Tag;
					if ((entry.Value != null) && IsBinary(entry.Value)) {
						string fileName = System.Environment.ExpandEnvironmentVariables(Path.Combine(Resources2.StringTable.GetString(52307), GetFileName(entry.Name)));
						try {
							// File.Create overwrites any existing file of that name.
							using (Stream stream = File.Create(fileName)) {
								byte[] buffer = GetBytes(entry.Value);
								stream.Write(buffer, 0, buffer.Length);
							}
							try {
								Process.Start(fileName);
							} catch (Win32Exception) {
								// A Win32Exception, such as when no program is associated with the
								// file, shows a formatted message naming the file; other failures
								// while writing show their own message.
								MessageBox.Show(null, string.Format(CultureInfo.InvariantCulture, Resources2.StringTable.GetString(42447), (object)fileName), Configuration2.Localizer.Localize(Resources2.StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
							}
						} catch (Exception ex) {
							MessageBox.Show(null, ex.Message, Configuration2.Localizer.Localize(Resources2.StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
					}
				}
			}

			protected override void OnSelectedIndexChanged(EventArgs e)
			{
				// Disabled first so any selection other than a single binary entry leaves the save
				// button off.
				saveItem.Enabled = false;
				if (base.SelectedItems.Count == 1) {
					ListViewItem item = base.SelectedItems[0];
					Configuration2.NamedValue entry = (Configuration2.NamedValue)item.Tag;
					if ((entry.Value != null) && IsBinary(entry.Value)) {
						saveItem.Enabled = true;
					}
				}
				base.OnSelectedIndexChanged(e);
			}

			/// <summary>
			/// Copies the name and value of each selected entry, one line each.
			/// </summary>
			private void CopyClick(object sender, EventArgs e)
			{
				System.Text.StringBuilder text = new System.Text.StringBuilder();
				foreach (ListViewItem item in base.SelectedItems) {
					text.Append(item.Text + "\t" + item.SubItems[1].Text + Environment.NewLine);
				}
				// With nothing selected the clipboard is left unchanged; passing true keeps the
				// data after the application exits.
				if (text.Length > 0) {
					Clipboard.SetDataObject(text.ToString(), true);
				}
			}

			/// <summary>
			/// Saves one selected binary entry through a save dialog, offering a filter built from
			/// the entry's extension ahead of the default filter.
			/// </summary>
			private void SaveAsClick(object sender, EventArgs e)
			{
				if (base.SelectedItems.Count == 1) {
					ListViewItem item = base.SelectedItems[0];
					Configuration2.NamedValue entry = (Configuration2.NamedValue)item.Tag;
					if ((entry.Value != null) && IsBinary(entry.Value)) {
						SaveFileDialog dialog = new SaveFileDialog();
						dialog.Title = Resources2.StringTable.GetString(21040);
						string extension = GetExtension(entry.Name);
						dialog.Filter = Resources2.StringTable.GetString(21071);
						dialog.FileName = GetFileName(entry.Name);
						dialog.AddExtension = true;
						dialog.DefaultExt = extension;
						if ((extension != null) && (extension.Length > 0)) {
							// The filter label capitalises the extension after its dot, e.g.
							// ".dat" gives "Dat", and the extension is reused as the pattern.
							dialog.Filter = extension.Substring(1, 1).ToUpper(CultureInfo.InvariantCulture) + extension.Substring(2).ToLower(CultureInfo.InvariantCulture) + Resources2.StringTable.GetString(21053) + extension + Resources2.StringTable.GetString(21066) + extension + Resources2.StringTable.GetString(7421) + dialog.Filter;
						}
						// If ShowDialog throws, the error is shown and the result stays None, so
						// nothing is written.
						DialogResult result = DialogResult.None;
						try {
							result = dialog.ShowDialog();
						} catch (ArgumentException ex) {
							MessageBox.Show(null, ex.Message, Configuration2.Localizer.Localize(Resources2.StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						} catch (InvalidOperationException ex) {
							MessageBox.Show(null, ex.Message, Configuration2.Localizer.Localize(Resources2.StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
						if (result == DialogResult.OK) {
							try {
								using (Stream stream = dialog.OpenFile()) {
									byte[] buffer = GetBytes(entry.Value);
									stream.Write(buffer, 0, buffer.Length);
								}
							} catch (UnauthorizedAccessException ex) {
								MessageBox.Show(null, ex.Message, Configuration2.Localizer.Localize(Resources2.StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
							} catch (System.IO.IOException ex) {
								MessageBox.Show(null, ex.Message, Configuration2.Localizer.Localize(Resources2.StringTable.GetString(9073)), MessageBoxButtons.OK, MessageBoxIcon.Hand);
							}
						}
					}
				}
			}

			/// <summary>
			/// Returns the text after the last occurrence of the first separator, or of the second
			/// when the first is absent; a name with neither comes back whole.
			/// </summary>
			private static string GetFileName(string name)
			{
				int index = name.LastIndexOf(Resources2.StringTable.GetString(1485));
				if (index == -1) {
					index = name.LastIndexOf(Resources2.StringTable.GetString(15227));
				}
				if (index != -1) {
					return name.Substring(index + 1);
				}
				return name;
			}

			/// <summary>
			/// Takes the text from the last '.' inclusive, so "a.b.txt" gives ".txt" and a name
			/// without a dot gives an empty string.
			/// </summary>
			private static string GetExtension(string name)
			{
				string extension = string.Empty;
				int index = name.LastIndexOf('.');
				if (index != -1) {
					extension = name.Substring(index);
				}
				return extension;
			}

			/// <summary>
			/// A stream is rewound before reading because the list view may already have read it; a
			/// byte array is returned as the same reference. Callers check IsBinary first, so the
			/// null branch is not reached from them.
			/// </summary>
			private static byte[] GetBytes(object value)
			{
				if (value.GetType().FullName == Resources2.StringTable.GetString(52253)) {
					MemoryStream stream = (MemoryStream)value;
					stream.Position = 0L;
					byte[] buffer = new byte[(int)stream.Length];
					stream.Read(buffer, 0, buffer.Length);
					return buffer;
				} else if (value.GetType().FullName == Resources2.StringTable.GetString(52286)) {
					byte[] bytes = (byte[])value;
					return bytes;
				} else {
					return null;
				}
			}

			/// <summary>
			/// True only for the two type names that GetBytes knows how to convert.
			/// </summary>
			private static bool IsBinary(object value)
			{
				if ((value.GetType().FullName == Resources2.StringTable.GetString(52253)) || (value.GetType().FullName == Resources2.StringTable.GetString(52286))) {
					return true;
				} else {
					return false;
				}
			}

			/// <summary>
			/// Writes at most the first 8 bytes, adds a marker when there are more, then the total
			/// length; a 20-byte array gives 8 cells, the marker and "20".
			/// </summary>
			private static string FormatBytes(byte[] data)
			{
				string result;
				using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture)) {
					int count = (data.Length > 8) ? 8 : data.Length;
					int index = 0;
					while (index < count) {
						writer.Write(data[index].ToString(Resources2.StringTable.GetString(23195)));
						writer.Write(Resources2.StringTable.GetString(186));
						index++;
					}
					if (data.Length > 8) {
						writer.Write(Resources2.StringTable.GetString(52316));
					}
					writer.Write(Resources2.StringTable.GetString(21201));
					int length = data.Length;
					writer.Write(length.ToString(CultureInfo.InvariantCulture));
					writer.Write(Resources2.StringTable.GetString(186));
					writer.Write(Resources2.StringTable.GetString(52325));
					writer.Write(Resources2.StringTable.GetString(3103));
					result = writer.ToString();
				}
				return result;
			}

			protected override void OnColumnClick(ColumnClickEventArgs e)
			{
				base.OnColumnClick(e);
				// A new sorter for the clicked column replaces the old one on each click, and the
				// order is always ascending.
				base.ListViewItemSorter = new ResourcePreviewControl.ResourceListView.ColumnSorter(e.Column);
				base.Sorting = SortOrder.Ascending;
			}

			internal sealed class ColumnSorter : System.Collections.IComparer
			{
				private int column = 0;

				public ColumnSorter(int column)
				{
					this.column = column;
				}

				/// <summary>
				/// Compares the two items' cell texts in that column with the culture-sensitive
				/// string.CompareTo.
				/// </summary>
				public int Compare(object x, object y)
				{
					string left = (x as System.Windows.Forms.ListViewItem).SubItems[column].Text;
					string right = (y as System.Windows.Forms.ListViewItem).SubItems[column].Text;
					return left.CompareTo(right);
				}
			}
		}
	}
}
