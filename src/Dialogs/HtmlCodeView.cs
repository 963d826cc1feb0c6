/*
 * Builds an HTML page of formatted code and shows it in an editor control that exists only while
 * this control has a window handle. Writes go to three buffers (code, property rows, action
 * links), which Start joins and hands to the editor. Targets and actions get ids that serve as
 * link addresses, so a navigation in the editor is mapped back to raise the completed handler or
 * run an action, and the navigation is cancelled. Setting Font recreates the handle, which
 * rebuilds the editor with the stored page and the new font.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Editing;
using Configuration2;
using Reflector;
using Reflector.CodeModel;
using Ui;
using StringTable = Resources2.StringTable;

namespace Dialogs
{
	internal sealed partial class HtmlCodeView : Control, IProgressDialog, IFormatter
	{
		private ItemChangedHandler completedHandler;
		private bool propertiesEnabled;
		private bool newLine;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public void SetCompletedHandler(ItemChangedHandler value)
		{
			this.completedHandler += value;
		}

		private EditorControl editor = null;
		private bool tabStop = false;
		private ICommandBar contextMenu = null;
		private StringBuilder body = new StringBuilder();
		private StringBuilder properties = new StringBuilder();
		private StringBuilder footer = new StringBuilder();
		private int indent = 0;
		private int column = 0;
		private string indentText = string.Empty;
		private string fontSize = StringTable.GetString(50730);
		/// <summary>
		/// targets maps id to object and targetIds maps object to id, so each target gets one id
		/// and a clicked id leads back to its object.
		/// </summary>
		private Hashtable targets = new Hashtable();
		private Hashtable targetIds = new Hashtable();
		private Hashtable actions = new Hashtable();
		private int nextId = 0;
		private bool fontHack = false;
		/// <summary>
		/// Last page handed to SetBody, kept so an editor created later starts with it.
		/// </summary>
		private string bodyText = string.Empty;

		public HtmlCodeView(ICommandBarManager commandBarManager, bool hackFont)
		{
			Dock = DockStyle.Fill;
			TabStop = false;

			fontHack = hackFont;

			contextMenu = commandBarManager.CommandBars.AddContextMenu(StringTable.GetString(50735));
			contextMenu.Items.AddButton(StringTable.GetString(9458), ImageStrip.GetIcon4(), new EventHandler(this.CopyClick), Keys.Control | Keys.C);
			contextMenu.Items.AddSeparator();
			contextMenu.Items.AddButton(StringTable.GetString(46982), ImageStrip.GetIcon10(), new EventHandler(this.PrintPreviewClick));
			contextMenu.Items.AddButton(StringTable.GetString(47007), ImageStrip.GetIcon11(), new EventHandler(this.PrintClick), Keys.Control | Keys.P);
		}

		public void Reset()
		{
			ClearBuffers();

			// Ids restart at 0 below, so links from the earlier page no longer resolve.
			targets.Clear();
			targetIds.Clear();
			actions.Clear();
			nextId = 0;

			SetBody(String.Empty);
		}

		private void SetBody(string body)
		{
			if (editor != null)
			{
				editor.Body = body;
			}

			bodyText = body;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);

			// A new editor is made each time the handle is created, for example after the Font
			// setter recreates it; it takes the remembered page, tab stop and the current font.
			editor = new EditorControl();
			editor.Dock = DockStyle.Fill;
			editor.TabStop = false;
			editor.AddNavigatingHandler(new NavigatingHandler(this.OnNavigating));
			editor.TabStop = tabStop;
			editor.ContextMenu = (System.Windows.Forms.ContextMenu) contextMenu;
			editor.BackColor = Color.FromArgb(255, 255, 225);
			editor.SetTitle(StringTable.GetString(50748));
			editor.Body = bodyText;
			editor.SetText(StringTable.GetString(50753) + Font.Name + StringTable.GetString(51091) + Font.SizeInPoints.ToString(System.Globalization.CultureInfo.InvariantCulture) + StringTable.GetString(51112) + Font.Name + StringTable.GetString(51091) + Font.SizeInPoints.ToString(System.Globalization.CultureInfo.InvariantCulture) + StringTable.GetString(51189));

			// The editor is added on the next idle pass rather than here; the handler removes
			// itself, so it runs once per handle.
			Application.Idle += new EventHandler(this.OnApplicationIdle);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			// Disposing and dropping the editor makes SetBody and SetCancelable skip it until the
			// handle is created again.
			base.Controls.Clear();
			if (editor != null)
			{
				editor.Dispose();
				editor = null;
			}
			base.OnHandleDestroyed(e);
		}

		public override System.Drawing.Font Font
		{
			get
			{
				return base.Font;
			}

			set
			{
				float scale = 0, fontSizeInPoints = 0;
				fontSizeInPoints = value.SizeInPoints;
				// The size shown in property rows comes from the requested font, before any
				// scaling.
				this.fontSize = fontSizeInPoints.ToString(System.Globalization.CultureInfo.InvariantCulture) + StringTable.GetString(25539);
				if (fontHack)
				{
					// With the hack on, 9 points becomes about 10.9, or exactly 10 for the one
					// named font at 9 points or more.
					scale = 1.2121212f;

					if (value.Name == StringTable.GetString(46669) && value.SizeInPoints >= 9)
					{
						scale = 1.1111112f;
					}

					base.Font = new Font(value.Name, value.SizeInPoints * scale);
				}
				else
				{
					base.Font = value;
				}

				// Recreating the handle destroys the editor and builds a new one with this font.
				base.RecreateHandle();
			}
		}

		protected void OnTargetSelected(TargetCancelEventArgs e)
		{
			if (this.completedHandler != null)
			{
				this.completedHandler(this, e);
			}
		}

		private void OnApplicationIdle(object sender, EventArgs e)
		{
			Application.Idle -= new EventHandler(this.OnApplicationIdle);
			base.Controls.Add(editor);
		}

		private void PrintClick(object sender, EventArgs e)
		{
			editor.Print();
		}

		private void PrintPreviewClick(object sender, EventArgs e)
		{
			editor.PrintPreview();
		}

		private void OnNavigating(object sender, NavigatingEventArgs e)
		{
			object target = null; string actionLink = null; EventHandler otherHandler = null;
			if (body != null)
			{
				// The address is tried as a target id as given, then cut to the part after its
				// last '/', '#' or ':'. Example: for about:blank#3 the first lookup fails, the cut
				// gives 3, and the target with id 3 is selected.
				target = RetrieveTarget(e.GetUrl());

				if (target == null)
				{
					actionLink = RetrieveActionLink(e.GetUrl());
					target = RetrieveTarget(actionLink);
				}

				if (target != null)
				{
					OnTargetSelected(new TargetCancelEventArgs(target));
					e.Cancel = true;
				}

				// Actions are checked after targets with the same two tries; target ids are plain
				// numbers and action ids begin with "action", so one address does not match both.
				otherHandler = RetrieveOtherAction(e.GetUrl());

				if (otherHandler != null)
				{
					otherHandler(this, EventArgs.Empty);
					e.Cancel = true;
				}
			}
		}

		public void Write(string text)
		{
			if (text == null)
			{
				throw new ArgumentNullException(StringTable.GetString(39502));
			}

			WritePendingIndent();
			body.Append(EncodeNonAsciiCharacters(text));
		}

		public void WriteDeclaration(string name)
		{
			WritePendingIndent();
			body.Append(StringTable.GetString(49599) + EncodeNonAsciiCharacters(name) + StringTable.GetString(49604));
		}

		public void WriteDeclaration(string name, object target)
		{
			WritePendingIndent();
			body.Append(StringTable.GetString(49599));
			body.Append(StringTable.GetString(51790));
			if (target != null)
			{
				// Only a declaration with a target carries an id, so only that one can be found
				// again by OnNavigating.
				body.Append(StringTable.GetString(51811) + RetrieveTargetId(target) + StringTable.GetString(51820));
			}
			body.Append(StringTable.GetString(23214) + EncodeNonAsciiCharacters(name) + StringTable.GetString(50059));
			body.Append(StringTable.GetString(49604));
		}

		public void WriteComment(string comment)
		{
			WriteColored(comment, 0x808080);
		}

		public void WriteLiteral(string literal)
		{
			WriteColored(literal, 0x800000);
		}

		public void WriteKeyword(string keyword)
		{
			WriteColored(keyword, 0x1000A0);
		}

		public void WriteIndent()
		{
			indent++;
		}

		public void WriteLine()
		{
			body.Append(StringTable.GetString(24402));
			newLine = true;
		}

		public void WriteOutdent()
		{
			indent--;
		}

		public void WriteReference(string text, string name, object target)
		{
			WritePendingIndent();
			body.Append(StringTable.GetString(51825));
			if (target != null)
			{
				body.Append(StringTable.GetString(51811) + RetrieveTargetId(target) + StringTable.GetString(51820));
			}
			// With a null target the link carries no id and OnNavigating cannot map it back.
			body.Append(StringTable.GetString(51830) + EncodeNonAsciiCharacters(name) + StringTable.GetString(51843) + EncodeNonAsciiCharacters(text) + StringTable.GetString(50059));
		}

		public void WriteProperty(string name, string value)
		{
			string arguments = null;
			// Nothing is written unless SetShowProgress turned properties on; rows go to their own
			// buffer, so Start puts them after the code whatever order the calls came in.
			if (propertiesEnabled)
			{
				arguments = StringTable.GetString(51848) + fontSize + StringTable.GetString(51865);

				properties.Append(StringTable.GetString(51962));
				properties.Append(StringTable.GetString(51971) + arguments + StringTable.GetString(49314));
				properties.Append(StringTable.GetString(49599) + name + StringTable.GetString(52040));
				properties.Append(StringTable.GetString(52049));
				properties.Append(StringTable.GetString(52058) + arguments + StringTable.GetString(49314));
				// A null or empty value is shown as a fixed placeholder from the table.
				properties.Append(value == null || value.Length == 0 ? StringTable.GetString(52091) : EncodeNonAsciiCharacters(value));
				properties.Append(StringTable.GetString(52049));
				properties.Append(StringTable.GetString(52100));
			}
		}

		private void WriteColored(string text, int color)
		{
			string code = null;
			WritePendingIndent();
			code = StringTable.GetString(52109) + color.ToString(StringTable.GetString(52130), System.Globalization.CultureInfo.InvariantCulture) + StringTable.GetString(49314) + EncodeNonAsciiCharacters(text) + StringTable.GetString(52135);
			body.Append(code);
		}

		private void WritePendingIndent()
		{
			int i = 0;
			if (newLine)
			{
				// Indent text is only spaces, so it is added without encoding; indent 3 with
				// SetMaximum(2) writes six spaces.
				for (i = 0; i < indent; i++)
				{
					body.Append(indentText);
				}

				newLine = false;
			}
		}

		/// <summary>
		/// The number of spaces written for each indent level.
		/// </summary>
		public void SetMaximum(int value)
		{
			indentText = new string(' ', value);
		}

		/// <summary>
		/// Turns the property table under the code on or off.
		/// </summary>
		public void SetShowProgress(bool value)
		{
			propertiesEnabled = value;
		}

		public void SetCancelable(bool value)
		{
			tabStop = value;
			if (editor != null)
			{
				editor.TabStop = value;
			}
		}

		/// <summary>
		/// Adds a link under the code that runs the handler when it is clicked.
		/// </summary>
		public void AddAction(string text, EventHandler handler)
		{
			// Action ids are kept apart from the numbers that targets get.
			string id = "action" + actions.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
			// The count is read before adding, so ids run action0, action1 and on until Reset
			// clears the map.
			actions[id] = handler;
			// The text serves both as the link's name and as what it shows.
			footer.Append(StringTable.GetString(51825) + StringTable.GetString(51811) + id + StringTable.GetString(51820) + StringTable.GetString(51830) + EncodeNonAsciiCharacters(text) + StringTable.GetString(51843) + EncodeNonAsciiCharacters(text) + StringTable.GetString(50059));
		}

		/// <summary>
		/// Shows what was written since Reset: the code, then the properties, then the action
		/// links.
		/// </summary>
		public void Start()
		{
			// The buffers are not cleared, so a second Start after more writes shows everything
			// since Reset.
			SetBody(body.ToString() + properties.ToString() + footer.ToString());
		}

		private void ClearBuffers()
		{
			body = new StringBuilder();
			properties = new StringBuilder();
			footer = new StringBuilder();
			indent = 0;
			column = 0;
			newLine = false;
		}

		/// <summary>
		/// Each target gets one id, used as its link address.
		/// </summary>
		private string RetrieveTargetId(object target)
		{
			// Lookup uses the target's Equals and GetHashCode. Example: the first new target gets
			// 0, the next gets 1, and the first one again gets 0.
			string id = (string)targetIds[target];
			if (id == null)
			{
				id = nextId.ToString(System.Globalization.CultureInfo.InvariantCulture);
				nextId++;
				targetIds[target] = id;
				targets[id] = target;
			}
			return id;
		}

		private object RetrieveTarget(string url)
		{
			// A missing id gives null, since Hashtable returns null for an unknown key.
			return (url == null) ? null : targets[url];
		}

		/// <summary>
		/// The browser may report a link with the page's address in front of it; the link itself
		/// is the part after the last separator.
		/// </summary>
		private string RetrieveActionLink(string url)
		{
			// With no separator the index is -1 and the whole address comes back;
			// about:blank#action0 gives action0.
			int index = url.LastIndexOfAny(new char[] { '/', '#', ':' });
			return url.Substring(index + 1);
		}

		private EventHandler RetrieveOtherAction(string url)
		{
			EventHandler handler = (EventHandler)actions[url];
			if (handler == null)
			{
				handler = (EventHandler)actions[RetrieveActionLink(url)];
			}
			return handler;
		}

		/// <summary>
		/// Markup characters and characters outside ASCII are written as character references.
		/// </summary>
		private static string EncodeNonAsciiCharacters(string text)
		{
			StringBuilder builder = new StringBuilder(text.Length);
			foreach (char character in text)
			{
				// Example: '<' becomes &#60; and é, code 233, becomes &#233;; a null text throws
				// at text.Length above.
				if (character > 127 || character == '<' || character == '>' || character == '&' || character == '"')
				{
					builder.Append("&#" + ((int)character).ToString(System.Globalization.CultureInfo.InvariantCulture) + ";");
				}
				else
				{
					builder.Append(character);
				}
			}
			return builder.ToString();
		}

		private void CopyClick(object sender, EventArgs e)
		{
			editor.Copy();
		}
	}
}
