/*
 * Renders an XML documentation string as formatted markup in a hosted editor, and reports clicks
 * on its internal links to subscribers. Setting Documentation wraps the text between two table
 * strings, parses it as XML and hands it to the nested formatter. The formatter walks the nodes
 * recursively and writes markup into its own StringWriter, and the control passes the result to
 * the editor as its Body. The editor exists only while the control has a window handle, so
 * rendering runs only then; before that, the raw string is kept and rendered on a later set.
 * Navigation events from the editor are filtered by a table prefix and raised as LinkClicked.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml;
using Caches;
using Configuration2;
using Editing;
using Reflector;
using Resources2;
using Ui;

namespace Dialogs
{
	internal sealed partial class DocumentationControl : Control
	{
		/// <summary>
		/// Builds the right-click menu once per control, with Copy (Ctrl+C), a separator, Print
		/// Preview, and Print (Ctrl+P). The menu outlives handle recreation and is attached again
		/// to each new editor in OnHandleCreated.
		/// </summary>
		public DocumentationControl(ICommandBarManager commandBarManager)
		{
			base.TabStop = false;
			base.Dock = DockStyle.Fill;
			this.contextMenu = commandBarManager.CommandBars.AddContextMenu(StringTable.GetString(20979));
			this.contextMenu.Items.AddButton(StringTable.GetString(9458), ImageStrip.GetIcon4(), new EventHandler(OnCopyClick), Keys.Control | Keys.C);
			this.contextMenu.Items.AddSeparator();
			this.contextMenu.Items.AddButton(StringTable.GetString(46982), ImageStrip.GetIcon10(), new EventHandler(OnPrintPreviewClick));
			this.contextMenu.Items.AddButton(StringTable.GetString(47007), ImageStrip.GetIcon11(), new EventHandler(OnPrintClick), Keys.Control | Keys.P);
		}

		/// <summary>
		/// Synchronized locks on this instance, so concurrent subscriptions cannot lose a handler
		/// during the read-combine-write of the delegate field.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddLinkClicked(ValidatedHandler handler)
		{
			this.linkClicked = (ValidatedHandler)Delegate.Combine(this.linkClicked, handler);
		}

		/// <summary>
		/// Holds the raw documentation text; the getter never returns the rendered form, which
		/// lives in body.
		/// </summary>
		public string Documentation
		{
			get
			{
				return this.documentation;
			}
			set
			{
				StringReader stringReader;
				XmlTextReader xmlTextReader;
				XmlDocument xmlDocument;
				DocumentationControl.XmlDocumentFormatter formatter;
				Exception ex;

				// The raw value is stored even when no editor exists, so a later self-assignment
				// (see OnEditorMessage) can render it once the handle is created.
				this.documentation = value;
				bool flag = this.editor != null;
				if (flag)
				{
					try
					{
						// The documentation is framed by two table strings so that fragments with
						// several top-level nodes still form one parseable document.
						stringReader = new StringReader(StringTable.GetString(47020) + this.documentation + StringTable.GetString(47033));
						xmlTextReader = new XmlTextReader(stringReader);
						xmlTextReader.WhitespaceHandling = WhitespaceHandling.All;
						// A null resolver stops XmlTextReader from loading any external DTD or
						// entity that the text refers to.
						xmlTextReader.XmlResolver = null;
						xmlDocument = new XmlDocument();
						// Whitespace is kept so that indented blocks reach Dedent with their
						// original leading spaces and line breaks.
						xmlDocument.PreserveWhitespace = true;
						xmlDocument.Load(xmlTextReader);
						formatter = new DocumentationControl.XmlDocumentFormatter(xmlDocument);
						// A new formatter is created for each render because its writer is never
						// cleared; reusing one would append output to the previous render.
						this.SetBody(formatter.ToString());
					}
					catch (Exception ex2)
					{
						ex = ex2;
						// Any parse or formatting failure is shown in place of the documentation,
						// using only the exception message.
						this.SetBody(ex.Message);
					}
					// Pumps pending window messages so the editor can apply the new body before
					// control returns to the caller.
					Application.DoEvents();
				}
			}
		}

		/// <summary>
		/// Recreating the handle destroys and rebuilds the editor, which is how the new font
		/// reaches it; OnHandleCreated copies this.Font into the new editor.
		/// </summary>
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			base.RecreateHandle();
		}

		/// <summary>
		/// Creates a new editor for each handle, wires navigation and message events to this
		/// control, and restores the last rendered body. The editor is not added to Controls here;
		/// that happens on the next idle, once the current handle-creation work has finished.
		/// </summary>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			this.editor = new EditorControl();
			this.editor.BackColor = Color.FromArgb(255, 255, 255);
			this.editor.Font = this.Font;
			this.editor.TabStop = true;
			this.editor.Dock = DockStyle.Fill;
			this.editor.AddNavigatingHandler(new NavigatingHandler(this.OnNavigating));
			this.editor.AddMessageHandler(new StatusChangedHandler(this.OnEditorMessage));
			this.editor.ContextMenu = (ContextMenu)this.contextMenu;
			this.editor.Body = this.body;
			// Sets a start-up text built from two table strings around the font name; the body
			// assigned above is kept separately.
			this.editor.SetText(StringTable.GetString(47046) + this.Font.Name + StringTable.GetString(47404));
			// One-shot subscription; OnApplicationIdle removes itself on first run.
			Application.Idle += this.OnApplicationIdle;
		}

		/// <summary>
		/// Clears the children before disposing the editor, so the disposed editor is never left in
		/// Controls. Setting the field to null makes Documentation and SetBody skip rendering until
		/// a new handle exists.
		/// </summary>
		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.Controls.Clear();
			bool flag = this.editor != null;
			if (flag)
			{
				this.editor.Dispose();
				this.editor = null;
			}
			base.OnHandleDestroyed(e);
		}

		/// <summary>
		/// Unsubscribes before adding, so the editor is added exactly once per idle subscription,
		/// even though Idle fires repeatedly.
		/// </summary>
		private void OnApplicationIdle(object sender, EventArgs e)
		{
			Application.Idle -= this.OnApplicationIdle;
			base.Controls.Add(this.editor);
		}

		/// <summary>
		/// Keeps the rendered text in body so that OnHandleCreated can give it to an editor created
		/// later; the editor is updated immediately only if it exists.
		/// </summary>
		private void SetBody(string value)
		{
			this.body = value;
			bool flag = this.editor != null;
			if (flag)
			{
				this.editor.Body = this.body;
			}
		}

		/// <summary>
		/// Copy, Print and Print Preview all go straight to the current editor; the menu is
		/// attached only to the editor, so these fire while one exists.
		/// </summary>
		private void OnCopyClick(object sender, EventArgs e)
		{
			this.editor.Copy();
		}

		private void OnPrintClick(object sender, EventArgs e)
		{
			this.editor.Print();
		}

		private void OnPrintPreviewClick(object sender, EventArgs e)
		{
			this.editor.PrintPreview();
		}

		/// <summary>
		/// The self-assignment re-runs the Documentation setter, so any message from the editor
		/// causes the stored raw text to be parsed and rendered again. This is also how text set
		/// before the handle existed gets rendered.
		/// </summary>
		private void OnEditorMessage(object sender, MessageEventArgs e)
		{
			this.Documentation = this.Documentation;
		}

		/// <summary>
		/// Only URLs starting with the table prefix from 48994 are handled here; all others are
		/// left to the editor's normal navigation.
		/// </summary>
		private void OnNavigating(object sender, NavigatingEventArgs e)
		{
			string text;
			string text2;
			LinkClickedArgs args;

			// This is the same prefix that the formatter writes before each link target it builds
			// from an element's 49292 value, so those links come back here when clicked.
			text = StringTable.GetString(48994);
			bool flag = e.GetUrl().StartsWith(text);
			if (flag)
			{
				// Cancelling stops the editor from navigating. Substring drops exactly the prefix:
				// a URL made of the prefix followed by target text T yields T as the LinkClicked
				// argument.
				e.Cancel = true;
				text2 = e.GetUrl().Substring(text.Length);
				args = new LinkClickedArgs(text2);
				this.RaiseLinkClicked(args);
			}
		}

		/// <summary>
		/// Reads the delegate once and raises it synchronously on the caller's thread, which for
		/// OnNavigating is the UI thread.
		/// </summary>
		protected void RaiseLinkClicked(LinkClickedArgs args)
		{
			bool flag = this.linkClicked != null;
			if (flag)
			{
				this.linkClicked(this, args);
			}
		}

		/// <summary>
		/// Starts as empty rather than null, so the setter's string concatenation and the getter
		/// never deal with null before the first set.
		/// </summary>
		private string documentation = string.Empty;

		private string body = string.Empty;

		/// <summary>
		/// Multicast delegate built by AddLinkClicked; there is no matching remove method.
		/// </summary>
		private ValidatedHandler linkClicked;

		private ICommandBar contextMenu;

		/// <summary>
		/// Non-null only between OnHandleCreated and OnHandleDestroyed.
		/// </summary>
		private EditorControl editor;

		/// <summary>
		/// Converts a parsed documentation XmlDocument into markup text in one pass started by
		/// ToString. Each element is routed by name through a shared lookup table to a fixed write
		/// pattern, text nodes are HTML-encoded, and unknown elements are copied through as raw
		/// XML.
		/// </summary>
		private sealed class XmlDocumentFormatter
		{
			public XmlDocumentFormatter(XmlDocument document)
			{
				this.document = document;
			}

			/// <summary>
			/// Starts from the document root, selecting with the same table string that the name
			/// table maps to case 0, so each selected member element goes through WriteMember.
			/// </summary>
			private void WriteDocument()
			{
				this.WriteNodes(this.document, StringTable.GetString(49011));
			}

			/// <summary>
			/// Recurses into all child nodes in document order, whatever their kind.
			/// </summary>
			private void WriteNodes(XmlNode node)
			{
				this.WriteNodes(node.ChildNodes);
			}

			/// <summary>
			/// Writes only the nodes that the XPath selects relative to node. WriteMember uses this
			/// to emit sections in a fixed order, whatever order they appear in within the source.
			/// </summary>
			private void WriteNodes(XmlNode node, string xpath)
			{
				this.WriteNodes(node.SelectNodes(xpath));
			}

			/// <summary>
			/// Core dispatcher: looks up each element's name in a shared table, writes the markup
			/// for that case, and usually recurses into the element's children. Text nodes are
			/// encoded and written; other node kinds, such as comments, produce nothing.
			/// </summary>
			private void WriteNodes(XmlNodeList nodes)
			{
				XmlNode xmlNode;
				XmlElement xmlElement;
				XmlText xmlText;
				string text;
				IEnumerator enumerator;
				object obj;
				IDisposable disposable;

				// The name-to-case table is built on first use and kept in the static
				// CacheTables.AssemblyCache, so every formatter instance shares it. It holds 22
				// entries mapped to 0 through 21, and any name not in it falls to the default
				// case.
				bool flag = CacheTables.AssemblyCache == null;
				if (flag)
				{
					Hashtable hashtable = new Hashtable(46, 0.5f);
					hashtable.Add(StringTable.GetString(49011), 0);
					hashtable.Add(StringTable.GetString(49020), 1);
					hashtable.Add(StringTable.GetString(49033), 2);
					hashtable.Add(StringTable.GetString(3089), 3);
					hashtable.Add(StringTable.GetString(49046), 4);
					hashtable.Add(StringTable.GetString(10896), 5);
					hashtable.Add(StringTable.GetString(49059), 6);
					hashtable.Add(StringTable.GetString(49076), 7);
					hashtable.Add(StringTable.GetString(21607), 8);
					hashtable.Add(StringTable.GetString(49085), 9);
					hashtable.Add(StringTable.GetString(49098), 10);
					hashtable.Add(StringTable.GetString(49111), 11);
					hashtable.Add(StringTable.GetString(49124), 12);
					hashtable.Add(StringTable.GetString(49133), 13);
					hashtable.Add(StringTable.GetString(42382), 14);
					hashtable.Add(StringTable.GetString(49146), 15);
					hashtable.Add(StringTable.GetString(49155), 16);
					hashtable.Add(StringTable.GetString(49160), 17);
					hashtable.Add(StringTable.GetString(49173), 18);
					hashtable.Add(StringTable.GetString(49182), 19);
					hashtable.Add(StringTable.GetString(49191), 20);
					hashtable.Add(StringTable.GetString(49196), 21);
					CacheTables.AssemblyCache = hashtable;
				}
				enumerator = nodes.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						xmlNode = (XmlNode)enumerator.Current;
						xmlElement = xmlNode as XmlElement;
						bool flag2 = xmlElement != null;
						if (flag2)
						{
							string name = xmlElement.Name;
							// A missing name gives null, which becomes -1 and selects the default
							// case.
							obj = (name != null) ? CacheTables.AssemblyCache[name] : null;
							switch ((obj != null) ? (int)obj : -1)
							{
								// Case 0 lays out a whole member; cases 1, 2 and 10 only recurse,
								// so their own tags add no markup.
								case 0:
									this.WriteMember(xmlElement);
									break;
								case 1:
									this.WriteNodes(xmlElement);
									break;
								case 2:
									this.WriteNodes(xmlElement);
									break;
								// Cases 3 and 4 write a leading string and then the children, with
								// no closing string.
								case 3:
									this.writer.Write(StringTable.GetString(49201));
									this.WriteNodes(xmlElement);
									break;
								case 4:
									this.writer.Write(StringTable.GetString(49222));
									this.WriteNodes(xmlElement);
									break;
								// Cases 5 and 6 write the same link: the target is the navigation
								// prefix plus the encoded 49292 value, which OnNavigating later
								// strips off. The identifier and display text both come from
								// MemberIdentifier, and the element's children follow inside the
								// link's closing strings.
								case 5:
									this.writer.Write(StringTable.GetString(49251));
									// GetText returns an empty string unless exactly one node
									// matches, so a missing or repeated value gives a link target
									// that is only the prefix.
									this.writer.Write(StringTable.GetString(48994) + WebUtility.HtmlEncode(DocumentationControl.XmlDocumentFormatter.GetText(xmlElement, StringTable.GetString(49292))));
									this.writer.Write(StringTable.GetString(49301));
									this.writer.Write(WebUtility.HtmlEncode(new MemberIdentifier(DocumentationControl.XmlDocumentFormatter.GetText(xmlElement, StringTable.GetString(49292))).Identifier));
									this.writer.Write(StringTable.GetString(49314));
									this.writer.Write(WebUtility.HtmlEncode(new MemberIdentifier(DocumentationControl.XmlDocumentFormatter.GetText(xmlElement, StringTable.GetString(49292))).Text));
									this.writer.Write(StringTable.GetString(49319));
									this.WriteNodes(xmlElement);
									this.writer.Write(StringTable.GetString(49340));
									break;
								case 6:
									this.writer.Write(StringTable.GetString(49251));
									this.writer.Write(StringTable.GetString(48994) + WebUtility.HtmlEncode(DocumentationControl.XmlDocumentFormatter.GetText(xmlElement, StringTable.GetString(49292))));
									this.writer.Write(StringTable.GetString(49301));
									this.writer.Write(WebUtility.HtmlEncode(new MemberIdentifier(DocumentationControl.XmlDocumentFormatter.GetText(xmlElement, StringTable.GetString(49292))).Identifier));
									this.writer.Write(StringTable.GetString(49314));
									this.writer.Write(WebUtility.HtmlEncode(new MemberIdentifier(DocumentationControl.XmlDocumentFormatter.GetText(xmlElement, StringTable.GetString(49292))).Text));
									this.writer.Write(StringTable.GetString(49319));
									this.WriteNodes(xmlElement);
									this.writer.Write(StringTable.GetString(49340));
									break;
								// Cases 7 and 20 produce identical output, wrapping the children
								// between the same pair of strings.
								case 7:
									this.writer.Write(StringTable.GetString(49357));
									this.WriteNodes(xmlElement);
									this.writer.Write(StringTable.GetString(49362));
									break;
								case 8:
									this.writer.Write(StringTable.GetString(49371));
									this.WriteNodes(xmlElement);
									break;
								case 9:
									this.writer.Write(StringTable.GetString(49392));
									this.WriteNodes(xmlElement);
									break;
								// Case 10 passes its children through with no wrapper of its own.
								case 10:
									this.WriteNodes(xmlElement);
									break;
								// Cases 11 and 12 are identical: an encoded 49430 value written as
								// a heading, then the children inside the closing strings.
								case 11:
									this.writer.Write(StringTable.GetString(49417));
									this.writer.Write(WebUtility.HtmlEncode(DocumentationControl.XmlDocumentFormatter.GetText(xmlElement, StringTable.GetString(49430))));
									this.writer.Write(StringTable.GetString(49439));
									this.writer.Write(StringTable.GetString(49452));
									this.WriteNodes(xmlElement);
									this.writer.Write(StringTable.GetString(49461));
									break;
								case 12:
									this.writer.Write(StringTable.GetString(49417));
									this.writer.Write(WebUtility.HtmlEncode(DocumentationControl.XmlDocumentFormatter.GetText(xmlElement, StringTable.GetString(49430))));
									this.writer.Write(StringTable.GetString(49439));
									this.writer.Write(StringTable.GetString(49452));
									this.WriteNodes(xmlElement);
									this.writer.Write(StringTable.GetString(49461));
									break;
								// Case 13 writes only the encoded 49430 value between two strings;
								// the element's children are not visited.
								case 13:
									this.writer.Write(StringTable.GetString(49470));
									this.writer.Write(WebUtility.HtmlEncode(DocumentationControl.XmlDocumentFormatter.GetText(xmlElement, StringTable.GetString(49430))));
									this.writer.Write(StringTable.GetString(49475));
									break;
								case 14:
									this.writer.Write(StringTable.GetString(49484));
									this.WriteNodes(xmlElement);
									this.writer.Write(StringTable.GetString(49493));
									break;
								// Case 15 writes the element's inner XML as a block instead of
								// recursing. An optional 49531 value is written first, and the
								// inner XML is dedented and then decoded and re-encoded.
								case 15:
									this.writer.Write(StringTable.GetString(49506));
									bool flag5 = DocumentationControl.XmlDocumentFormatter.HasNode(xmlElement, StringTable.GetString(49531));
									if (flag5)
									{
										this.writer.Write(StringTable.GetString(49540));
										this.writer.Write(WebUtility.HtmlEncode(DocumentationControl.XmlDocumentFormatter.GetText(xmlElement, StringTable.GetString(49531))));
										this.writer.Write(StringTable.GetString(49569));
									}
									// Running Decode before Encode means that, for each pair, text
									// already in the second form and text in the first form both
									// end up in the second form, instead of the second form being
									// encoded again.
									this.writer.Write(DocumentationControl.XmlDocumentFormatter.EncodeEntities(DocumentationControl.XmlDocumentFormatter.DecodeEntities(DocumentationControl.XmlDocumentFormatter.Dedent(xmlElement.InnerXml))));
									this.writer.Write(StringTable.GetString(49590));
									break;
								case 16:
									this.WriteSee(xmlElement);
									break;
								case 17:
									this.WriteSeeAlso(xmlElement);
									break;
								case 18:
									this.WriteTypedSection(xmlElement);
									break;
								case 19:
									this.WriteList(xmlElement);
									break;
								case 20:
									this.writer.Write(StringTable.GetString(49357));
									this.WriteNodes(xmlElement);
									this.writer.Write(StringTable.GetString(49362));
									break;
								case 21:
									this.writer.Write(StringTable.GetString(49599));
									this.WriteNodes(xmlElement);
									this.writer.Write(StringTable.GetString(49604));
									break;
								// Unknown elements are written as their raw outer XML, markup
								// included, without encoding.
								default:
									this.writer.Write(xmlElement.OuterXml);
									break;
							}
						}
						// Checked separately from the element test; a node cannot be both, so at
						// most one of the two branches writes.
						xmlText = xmlNode as XmlText;
						bool flag6 = xmlText != null;
						if (flag6)
						{
							// Only XmlText nodes reach here; other node kinds such as CDATA or
							// whitespace nodes are skipped.
							text = DocumentationControl.XmlDocumentFormatter.GetText(xmlNode, StringTable.GetString(22080));
							this.writer.Write(WebUtility.HtmlEncode(text));
						}
					}
				}
				finally
				{
					// Mirrors a foreach loop: disposes the enumerator if it supports IDisposable,
					// even when a write throws.
					disposable = enumerator as IDisposable;
					bool flag7 = disposable != null;
					if (flag7)
					{
						disposable.Dispose();
					}
				}
			}

			/// <summary>
			/// Emits a member's sections in a fixed order. Sections whose presence matters are
			/// first counted with GetChildren, which matches direct children by exact name, and
			/// their heading strings are written only when at least one exists. The same table
			/// string serves as both the child name and the XPath passed to WriteNodes, so the two
			/// must select the same nodes for headings and content to match.
			/// </summary>
			private void WriteMember(XmlElement element)
			{
				this.WriteNodes(element, StringTable.GetString(3089));
				this.WriteNodes(element, StringTable.GetString(49033));
				// For example, with no children named 49111 this heading and its table wrapper are
				// skipped completely, not written empty.
				bool flag = DocumentationControl.XmlDocumentFormatter.GetChildren(element, StringTable.GetString(49111)).Length != 0;
				if (flag)
				{
					this.writer.Write(StringTable.GetString(49613));
					this.writer.Write(StringTable.GetString(49646));
					this.WriteNodes(element, StringTable.GetString(49111));
					this.writer.Write(StringTable.GetString(49655));
				}
				bool flag2 = DocumentationControl.XmlDocumentFormatter.GetChildren(element, StringTable.GetString(49124)).Length != 0;
				if (flag2)
				{
					this.writer.Write(StringTable.GetString(49664));
					this.writer.Write(StringTable.GetString(49646));
					this.WriteNodes(element, StringTable.GetString(49124));
					this.writer.Write(StringTable.GetString(49655));
				}
				this.WriteNodes(element, StringTable.GetString(49046));
				this.WriteNodes(element, StringTable.GetString(21607));
				// Both table sections here share the opening 49722 and closing 49860 strings, and
				// differ only in their heading and column row.
				bool flag3 = DocumentationControl.XmlDocumentFormatter.GetChildren(element, StringTable.GetString(10896)).Length != 0;
				if (flag3)
				{
					this.writer.Write(StringTable.GetString(49693));
					this.writer.Write(StringTable.GetString(49722));
					this.writer.Write(StringTable.GetString(49779));
					this.WriteNodes(element, StringTable.GetString(10896));
					this.writer.Write(StringTable.GetString(49860));
				}
				bool flag4 = DocumentationControl.XmlDocumentFormatter.GetChildren(element, StringTable.GetString(49059)).Length != 0;
				if (flag4)
				{
					this.writer.Write(StringTable.GetString(49873));
					this.writer.Write(StringTable.GetString(49722));
					this.writer.Write(StringTable.GetString(49902));
					this.WriteNodes(element, StringTable.GetString(49059));
					this.writer.Write(StringTable.GetString(49860));
				}
				// Written without a presence check, so if nothing matches it adds nothing.
				this.WriteNodes(element, StringTable.GetString(49085));
				bool flag5 = DocumentationControl.XmlDocumentFormatter.GetChildren(element, StringTable.GetString(49098)).Length != 0;
				if (flag5)
				{
					this.writer.Write(StringTable.GetString(49979));
					this.WriteNodes(element, StringTable.GetString(49098));
				}
				bool flag6 = DocumentationControl.XmlDocumentFormatter.GetChildren(element, StringTable.GetString(49160)).Length != 0;
				if (flag6)
				{
					this.writer.Write(StringTable.GetString(50004));
					this.WriteNodes(element, StringTable.GetString(49160));
				}
				// A closing string is always written last, even for a member with no recognised
				// children.
				this.writer.Write(StringTable.GetString(50029));
			}

			/// <summary>
			/// Writes one see-also entry: a link when a 49292 value exists, otherwise an encoded
			/// 50068 value, otherwise nothing for the entry itself. A separator follows unless this
			/// is the last matching sibling.
			/// </summary>
			private void WriteSeeAlso(XmlElement element)
			{
				XmlNodeList xmlNodeList;
				int num;

				bool flag = DocumentationControl.XmlDocumentFormatter.HasNode(element, StringTable.GetString(49292));
				if (flag)
				{
					this.writer.Write(StringTable.GetString(50046));
					// The link parts (prefix plus encoded target, identifier, text) match cases 5
					// and 6, but the link is opened with 50046 and closed with 50059.
					this.writer.Write(StringTable.GetString(48994) + WebUtility.HtmlEncode(DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(49292))));
					this.writer.Write(StringTable.GetString(49301));
					this.writer.Write(WebUtility.HtmlEncode(new MemberIdentifier(DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(49292))).Identifier));
					this.writer.Write(StringTable.GetString(49314));
					this.writer.Write(WebUtility.HtmlEncode(new MemberIdentifier(DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(49292))).Text));
					this.writer.Write(StringTable.GetString(50059));
				}
				else
				{
					bool flag2 = DocumentationControl.XmlDocumentFormatter.HasNode(element, StringTable.GetString(50068));
					if (flag2)
					{
						this.writer.Write(StringTable.GetString(50077));
						this.writer.Write(WebUtility.HtmlEncode(DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(50068))));
						this.writer.Write(StringTable.GetString(50082));
					}
				}
				// Siblings are selected from the parent with the same string that routes to this
				// method. The loop stops one short of the end, so the last match never gets a
				// separator: with three siblings only indices 0 and 1 are checked, and the third
				// entry ends the run.
				xmlNodeList = element.ParentNode.SelectNodes(StringTable.GetString(49160));
				num = 0;
				while (num < xmlNodeList.Count - 1)
				{
					bool flag3 = xmlNodeList[num] == element;
					if (flag3)
					{
						this.writer.Write(StringTable.GetString(50091));
					}
					num++;
				}
			}

			/// <summary>
			/// Picks the first attribute form that exists, in priority order 50096, 49292, 50109,
			/// 50143, 50068, and writes output for that form only. An element matching none of them
			/// writes nothing, and its children are never visited.
			/// </summary>
			private void WriteSee(XmlElement element)
			{
				string text;
				MemberIdentifier memberIdentifier;
				string text2;
				string text3;
				string text4;

				bool flag = DocumentationControl.XmlDocumentFormatter.HasNode(element, StringTable.GetString(50096));
				if (flag)
				{
					// This form writes the encoded value inside the same wrapper strings that case
					// 21 uses.
					this.writer.Write(StringTable.GetString(49599));
					this.writer.Write(WebUtility.HtmlEncode(DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(50096))));
					this.writer.Write(StringTable.GetString(49604));
				}
				else
				{
					bool flag2 = DocumentationControl.XmlDocumentFormatter.HasNode(element, StringTable.GetString(49292));
					if (flag2)
					{
						text = DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(49292));
						memberIdentifier = new MemberIdentifier(text);
						// A non-empty 22080 text replaces the display text; otherwise
						// MemberIdentifier.Text is used. GetText returns an empty string, not
						// null, when no single match exists, so the fallback covers both the
						// missing and the repeated case.
						text2 = DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(22080));
						this.writer.Write(StringTable.GetString(50046));
						this.writer.Write(StringTable.GetString(48994) + WebUtility.HtmlEncode(text));
						this.writer.Write(StringTable.GetString(49301));
						this.writer.Write(WebUtility.HtmlEncode(memberIdentifier.Identifier));
						this.writer.Write(StringTable.GetString(49314));
						bool flag3 = text2 != null && text2.Length > 0;
						if (flag3)
						{
							this.writer.Write(WebUtility.HtmlEncode(text2));
						}
						else
						{
							this.writer.Write(WebUtility.HtmlEncode(memberIdentifier.Text));
						}
						this.writer.Write(StringTable.GetString(50059));
					}
					else
					{
						bool flag4 = DocumentationControl.XmlDocumentFormatter.HasNode(element, StringTable.GetString(50109));
						if (flag4)
						{
							// In this form the raw value is used both as the link target and as
							// its identifier, with no navigation prefix, so OnNavigating does not
							// intercept it and the editor navigates normally.
							text3 = DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(50109));
							text4 = DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(22080));
							this.writer.Write(StringTable.GetString(50046));
							this.writer.Write(WebUtility.HtmlEncode(text3));
							this.writer.Write(StringTable.GetString(49301));
							this.writer.Write(WebUtility.HtmlEncode(text3));
							this.writer.Write(StringTable.GetString(50118));
							bool flag5 = text4 != null && text4.Length > 0;
							if (flag5)
							{
								this.writer.Write(WebUtility.HtmlEncode(text4));
							}
							else
							{
								this.writer.Write(WebUtility.HtmlEncode(text3));
							}
							this.writer.Write(StringTable.GetString(50059));
						}
						else
						{
							// The last two forms write their encoded value between the same pair
							// of strings, 50077 and 50082.
							bool flag6 = DocumentationControl.XmlDocumentFormatter.HasNode(element, StringTable.GetString(50143));
							if (flag6)
							{
								this.writer.Write(StringTable.GetString(50077));
								this.writer.Write(WebUtility.HtmlEncode(DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(50143))));
								this.writer.Write(StringTable.GetString(50082));
							}
							else
							{
								bool flag7 = DocumentationControl.XmlDocumentFormatter.HasNode(element, StringTable.GetString(50068));
								if (flag7)
								{
									this.writer.Write(StringTable.GetString(50077));
									this.writer.Write(WebUtility.HtmlEncode(DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(50068))));
									this.writer.Write(StringTable.GetString(50082));
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Chooses a wrapper from the element's 50182 value. Only three values are recognised;
			/// any other value, including an empty one from a missing or repeated match, writes
			/// nothing and drops the element's children.
			/// </summary>
			private void WriteTypedSection(XmlElement element)
			{
				string kind;

				kind = DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(50182));
				if (kind != null)
				{
					if (kind == StringTable.GetString(49173))
					{
						this.writer.Write(StringTable.GetString(50191));
						this.WriteNodes(element);
						this.writer.Write(StringTable.GetString(50228));
					}
					else if (kind == StringTable.GetString(50156))
					{
						this.writer.Write(StringTable.GetString(50249));
						this.WriteNodes(element);
						this.writer.Write(StringTable.GetString(49362));
					}
					else if (kind == StringTable.GetString(50173))
					{
						this.writer.Write(StringTable.GetString(50290));
						this.WriteNodes(element);
						this.writer.Write(StringTable.GetString(49362));
					}
				}
			}

			/// <summary>
			/// Renders a list in one of three layouts chosen by the 50182 value; an unrecognised
			/// value writes nothing. Items, headers, terms and descriptions are found with
			/// GetChildren, so only direct children with exactly matching names count.
			/// </summary>
			private void WriteList(XmlElement element)
			{
				XmlElement header;
				XmlElement headerTerm;
				XmlElement headerDescription;
				XmlElement item;
				XmlElement itemTerm;
				XmlElement itemDescription;
				XmlElement bulletItem;
				XmlNode[] terms;
				XmlNode[] descriptions;
				int count;
				int index;
				XmlElement numberItem;
				XmlElement numberTerm;
				string kind;
				XmlNode[] children;
				int num3;
				XmlNode[] parts;
				int num4;

				kind = DocumentationControl.XmlDocumentFormatter.GetText(element, StringTable.GetString(50182));
				if (kind != null)
				{
					// Table layout: header rows first, then item rows, each with a term cell
					// followed by a description cell. Each cell concatenates every matching term
					// or description child.
					if (kind == StringTable.GetString(50335))
					{
						this.writer.Write(StringTable.GetString(49722));
						children = DocumentationControl.XmlDocumentFormatter.GetChildren(element, StringTable.GetString(50362));
						for (num3 = 0; num3 < children.Length; num3++)
						{
							header = (XmlElement)children[num3];
							this.writer.Write(StringTable.GetString(50379));
							parts = DocumentationControl.XmlDocumentFormatter.GetChildren(header, StringTable.GetString(50392));
							for (num4 = 0; num4 < parts.Length; num4++)
							{
								headerTerm = (XmlElement)parts[num4];
								this.WriteNodes(headerTerm);
							}
							this.writer.Write(StringTable.GetString(50401));
							parts = DocumentationControl.XmlDocumentFormatter.GetChildren(header, StringTable.GetString(50414));
							for (num4 = 0; num4 < parts.Length; num4++)
							{
								headerDescription = (XmlElement)parts[num4];
								this.WriteNodes(headerDescription);
							}
							this.writer.Write(StringTable.GetString(50431));
						}
						children = DocumentationControl.XmlDocumentFormatter.GetChildren(element, StringTable.GetString(50448));
						for (num3 = 0; num3 < children.Length; num3++)
						{
							item = (XmlElement)children[num3];
							this.writer.Write(StringTable.GetString(50457));
							parts = DocumentationControl.XmlDocumentFormatter.GetChildren(item, StringTable.GetString(50392));
							for (num4 = 0; num4 < parts.Length; num4++)
							{
								itemTerm = (XmlElement)parts[num4];
								this.WriteNodes(itemTerm);
							}
							this.writer.Write(StringTable.GetString(50470));
							parts = DocumentationControl.XmlDocumentFormatter.GetChildren(item, StringTable.GetString(50414));
							for (num4 = 0; num4 < parts.Length; num4++)
							{
								itemDescription = (XmlElement)parts[num4];
								this.WriteNodes(itemDescription);
							}
							this.writer.Write(StringTable.GetString(49340));
						}
						this.writer.Write(StringTable.GetString(49860));
					}
					else if (kind == StringTable.GetString(50344))
					{
						this.writer.Write(StringTable.GetString(50483));
						children = DocumentationControl.XmlDocumentFormatter.GetChildren(element, StringTable.GetString(50448));
						for (num3 = 0; num3 < children.Length; num3++)
						{
							bulletItem = (XmlElement)children[num3];
							this.writer.Write(StringTable.GetString(50508));
							terms = DocumentationControl.XmlDocumentFormatter.GetChildren(bulletItem, StringTable.GetString(50392));
							descriptions = DocumentationControl.XmlDocumentFormatter.GetChildren(bulletItem, StringTable.GetString(50414));
							// An item with neither terms nor descriptions is written as its own
							// children, so plain-text items still appear.
							if (terms.Length == 0 && descriptions.Length == 0)
							{
								this.WriteNodes(bulletItem);
							}
							else
							{
								count = (terms.Length > descriptions.Length) ? terms.Length : descriptions.Length;
								for (index = 0; index < count; index++)
								{
									if (index < terms.Length && index < descriptions.Length)
									{
										this.writer.Write(StringTable.GetString(49599));
										this.WriteNodes(terms[index]);
										this.writer.Write(StringTable.GetString(49604));
										this.writer.Write(StringTable.GetString(21239));
										this.WriteNodes(descriptions[index]);
									}
									else if (index < terms.Length)
									{
										this.WriteNodes(terms[index]);
									}
									else if (index < descriptions.Length)
									{
										this.WriteNodes(descriptions[index]);
									}
								}
							}
							this.writer.Write(StringTable.GetString(50517));
						}
						this.writer.Write(StringTable.GetString(50526));
					}
					else if (kind == StringTable.GetString(50353))
					{
						this.writer.Write(StringTable.GetString(50535));
						children = DocumentationControl.XmlDocumentFormatter.GetChildren(element, StringTable.GetString(50448));
						for (num3 = 0; num3 < children.Length; num3++)
						{
							numberItem = (XmlElement)children[num3];
							this.writer.Write(StringTable.GetString(50508));
							parts = DocumentationControl.XmlDocumentFormatter.GetChildren(numberItem, StringTable.GetString(50392));
							for (num4 = 0; num4 < parts.Length; num4++)
							{
								numberTerm = (XmlElement)parts[num4];
								this.WriteNodes(numberTerm);
							}
							parts = DocumentationControl.XmlDocumentFormatter.GetChildren(numberItem, StringTable.GetString(50414));
							for (num4 = 0; num4 < parts.Length; num4++)
							{
								this.WriteNodes(parts[num4]);
							}
							this.writer.Write(StringTable.GetString(50517));
						}
						this.writer.Write(StringTable.GetString(50556));
					}
				}
			}

			/// <summary>
			/// Returns InnerText only when the XPath matches exactly one node. Zero matches or
			/// several (for example two attributes selected by a union) both give an empty string,
			/// never null.
			/// </summary>
			private static string GetText(XmlNode node, string xpath)
			{
				XmlNodeList xmlNodeList;
				string innerText;

				xmlNodeList = node.SelectNodes(xpath);
				bool flag = xmlNodeList.Count == 1;
				if (flag)
				{
					innerText = xmlNodeList[0].InnerText;
					return innerText;
				}
				return string.Empty;
			}

			/// <summary>
			/// True when the XPath selects at least one node; unlike GetText, several matches still
			/// count.
			/// </summary>
			private static bool HasNode(XmlNode node, string xpath)
			{
				return node.SelectNodes(xpath).Count != 0;
			}

			/// <summary>
			/// Collects direct children whose Name equals name exactly, in document order;
			/// grandchildren and namespace-differing names are not matched. It returns an empty
			/// array, not null, when none match.
			/// </summary>
			private static XmlNode[] GetChildren(XmlElement element, string name)
			{
				ArrayList arrayList;
				int num;
				XmlNode[] array;

				arrayList = new ArrayList();
				num = 0;
				while (num < element.ChildNodes.Count)
				{
					bool flag = element.ChildNodes[num].Name == name;
					if (flag)
					{
						arrayList.Add(element.ChildNodes[num]);
					}
					num++;
				}
				array = new XmlNode[arrayList.Count];
				arrayList.CopyTo(array, 0);
				return array;
			}

			/// <summary>
			/// Removes common leading indentation from a block. It first replaces one table string
			/// with another, then drops leading spaces plus one character if the trimmed text
			/// starts with 24402. It then splits on '\n', finds the smallest run of leading 186
			/// characters over all lines, removes that many from each line, and rejoins with 24402.
			/// </summary>
			public static string Dedent(string value)
			{
				string[] array;
				int i;
				int num;
				int num2;
				int num3;
				char[] array2;

				value = value.Replace(StringTable.GetString(9488), StringTable.GetString(25424));
				string text = value;
				array2 = new char[1];
				array2[0] = ' ';
				bool flag = text.TrimStart(array2).StartsWith(StringTable.GetString(24402));
				if (flag)
				{
					string text2 = value;
					array2 = new char[1];
					array2[0] = ' ';
					// Substring(1) removes a single character after the spaces, so the text that
					// follows starts on what was the second line when that character is a line
					// break.
					value = text2.TrimStart(array2).Substring(1);
				}
				string text3 = value;
				array2 = new char[1];
				array2[0] = '\n';
				array = text3.Split(array2);
				bool flag2 = array.Length != 0;
				if (flag2)
				{
					i = int.MaxValue;
					for (num = 0; num < array.Length; num++)
					{
						// An empty loop body: num2 simply counts leading characters equal to the
						// 186 string. Any line with none, including an empty line, gives 0 and so
						// turns off dedenting for the whole block.
						for (num2 = 0; num2 < array[num].Length && array[num].Substring(num2, 1) == StringTable.GetString(186); num2++)
						{
						}
						bool flag5 = i > num2;
						if (flag5)
						{
							i = num2;
						}
					}
					// For example, lines indented 4 and 8 give a minimum of 4, so 4 characters
					// come off each line and the second keeps 4. Since Split always returns at
					// least one element, the minimum is always set below int.MaxValue.
					bool flag6 = i > 0 && i < int.MaxValue;
					if (flag6)
					{
						num3 = 0;
						while (num3 < array.Length)
						{
							// A line no longer than the minimum is instead trimmed of all leading
							// whitespace, so it becomes empty or loses only whitespace.
							array[num3] = ((i < array[num3].Length) ? array[num3].Substring(i) : array[num3].TrimStart(new char[0]));
							num3++;
						}
					}
				}
				value = string.Join(StringTable.GetString(24402), array);
				return value;
			}

			/// <summary>
			/// Applies five fixed replacements in order; each later pair works on the output of the
			/// earlier ones, so reordering them can change the result.
			/// </summary>
			private static string EncodeEntities(string value)
			{
				value = value.Replace(StringTable.GetString(23219), StringTable.GetString(24240));
				value = value.Replace(StringTable.GetString(23209), StringTable.GetString(24249));
				value = value.Replace(StringTable.GetString(23214), StringTable.GetString(24258));
				value = value.Replace(StringTable.GetString(22085), StringTable.GetString(24267));
				value = value.Replace(StringTable.GetString(1318), StringTable.GetString(24276));
				return value;
			}

			/// <summary>
			/// Reverses EncodeEntities pair by pair, mapping each second string back to its first,
			/// in the same order.
			/// </summary>
			private static string DecodeEntities(string value)
			{
				value = value.Replace(StringTable.GetString(24240), StringTable.GetString(23219));
				value = value.Replace(StringTable.GetString(24249), StringTable.GetString(23209));
				value = value.Replace(StringTable.GetString(24258), StringTable.GetString(23214));
				value = value.Replace(StringTable.GetString(24267), StringTable.GetString(22085));
				value = value.Replace(StringTable.GetString(24276), StringTable.GetString(1318));
				return value;
			}

			/// <summary>
			/// Each call runs WriteDocument again into the same writer, which is never reset, so a
			/// second call returns the rendering twice over.
			/// </summary>
			public override string ToString()
			{
				this.WriteDocument();
				return this.writer.ToString();
			}

			private XmlDocument document;

			/// <summary>
			/// Uses the invariant culture so that any culture-sensitive formatting done by the
			/// writer does not depend on the user's locale.
			/// </summary>
			private TextWriter writer = new StringWriter(CultureInfo.InvariantCulture);
		}
	}
}
