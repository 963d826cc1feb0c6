/*
 * Hosts an embedded browser document inside a Windows Forms control and pushes the control's
 * colors, font, title, text and body HTML into the loaded page. When the handle is created, a
 * HostSite activates the browser, two connection points subscribe this control to its events, and
 * a start page is loaded; when the handle is destroyed, these are torn down in reverse order.
 * Values set before a page is ready are kept in fields and applied again when the
 * document-complete event arrives, so the setters can be called at any time. Browser events become
 * NavigatingEventArgs and MessageEventArgs and go to handlers added through AddNavigatingHandler
 * and AddMessageHandler. Most members report any exception together with their arguments and
 * locals, then rethrow it.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Diagnostics;
using System.Runtime.InteropServices.ComTypes;
using IConnectionContainer = System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;
using SmartAssembly.SmartExceptionsCore;

namespace Editing
{
	[TypeId(302)]
	internal sealed partial class EditorControl : Control, IDocumentSink, ICommandSink
	{
		/// <summary>
		/// Multicast delegate of navigating handlers; it stays null until one is added, which
		/// OnNavigating checks before it calls the delegate.
		/// </summary>
		private NavigatingHandler navigatingHandler;

		private StatusChangedHandler messageHandler;

		/// <summary>
		/// Created in OnHandleCreated and set back to null on handle destruction and in Dispose;
		/// GetDocument, RunCommand and SetBoundsCore test it for null, so they do nothing before
		/// the handle exists.
		/// </summary>
		private HostSite hostSite;

		/// <summary>
		/// Subscription of this control as the browser's IDocumentSink; it is disposed before the
		/// host site is closed.
		/// </summary>
		private EditorControl.ConnectionPoint documentSinkConnection;

		private EditorControl.ConnectionPoint commandSinkConnection;

		/// <summary>
		/// These three fields keep the latest values so OnDocumentReady can apply them to every
		/// newly loaded page; because the title starts empty, ApplyStyle leaves the page title
		/// alone until SetTitle gives a non-empty value.
		/// </summary>
		private string textContent = string.Empty;

		private string bodyHtml = string.Empty;

		private string titleText = string.Empty;

		public void AddNavigatingHandler(NavigatingHandler handler)
		{
			try
			{
				// Adding to a null delegate just stores the handler; adding the same handler twice
				// makes it run twice for each event.
				this.navigatingHandler += handler;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2276, this, handler);
				throw;
			}
		}

		public void AddMessageHandler(StatusChangedHandler handler)
		{
			try
			{
				this.messageHandler += handler;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2277, this, handler);
				throw;
			}
		}

		public EditorControl()
		{
			try
			{
				base.Dock = DockStyle.Fill;
				base.TabStop = false;
				base.SetStyle(ControlStyles.UserPaint, true);
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2278, this);
				throw;
			}
		}

		public override Color BackColor
		{
			get
			{
				Color backColor;
				try
				{
					backColor = base.BackColor;
				}
				catch (Exception p)
				{
					ExceptionReporter.Report(p, 2279, this);
					throw;
				}
				return backColor;
			}
			set
			{
				try
				{
					// The base property is set first because ApplyStyle reads this.BackColor back;
					// if no page is loaded yet ApplyStyle does nothing, and OnDocumentReady
					// applies the color later.
					base.BackColor = value;
					this.ApplyStyle();
				}
				catch (Exception e)
				{
					ExceptionReporter.Report(e, 2280, this, value);
					throw;
				}
			}
		}

		public override Color ForeColor
		{
			get
			{
				Color foreColor;
				try
				{
					foreColor = base.ForeColor;
				}
				catch (Exception p)
				{
					ExceptionReporter.Report(p, 2281, this);
					throw;
				}
				return foreColor;
			}
			set
			{
				try
				{
					// Same pattern as BackColor: store the value, then rebuild and apply the whole
					// page style.
					base.ForeColor = value;
					this.ApplyStyle();
				}
				catch (Exception e)
				{
					ExceptionReporter.Report(e, 2282, this, value);
					throw;
				}
			}
		}

		public override Font Font
		{
			get
			{
				Font font;
				try
				{
					font = base.Font;
				}
				catch (Exception p)
				{
					ExceptionReporter.Report(p, 2283, this);
					throw;
				}
				return font;
			}
			set
			{
				try
				{
					// Setting the font also reapplies both colors and the title, since ApplyStyle
					// always writes all of them together.
					base.Font = value;
					this.ApplyStyle();
				}
				catch (Exception e)
				{
					ExceptionReporter.Report(e, 2284, this, value);
					throw;
				}
			}
		}

		public string GetTitle()
		{
			string result;
			try
			{
				result = this.titleText;
			}
			catch (Exception p)
			{
				ExceptionReporter.Report(p, 2285, this);
				throw;
			}
			return result;
		}

		public void SetTitle(string value)
		{
			try
			{
				// ApplyStyle sets the title only when it is non-empty, so setting null or an empty
				// string leaves the page's current title in place.
				this.titleText = value;
				this.ApplyStyle();
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2286, this, value);
				throw;
			}
		}

		public void SetText(string value)
		{
			try
			{
				// Inserted into the page now if one is loaded; the stored copy is inserted again
				// each time a document completes.
				this.textContent = value;
				this.ApplyText(this.textContent);
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2287, this, value);
				throw;
			}
		}

		public string Body
		{
			set
			{
				try
				{
					// Replaces the body's inner HTML now if a page is loaded, and again after each
					// later load through OnDocumentReady.
					this.bodyHtml = value;
					this.ApplyBody(this.bodyHtml);
				}
				catch (Exception e)
				{
					ExceptionReporter.Report(e, 2288, this, value);
					throw;
				}
			}
		}

		/// <summary>
		/// Copies the selected text of the page.
		/// </summary>
		public void Copy()
		{
			// Does nothing before the handle has been created, because RunCommand skips a null
			// host site.
			this.RunCommand(EditorCommand.Copy);
		}

		public void Print()
		{
			try
			{
				// HostSite runs the command only when the browser reports it as enabled, and asks
				// it to prompt the user.
				this.RunCommand(EditorCommand.Print);
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2290, this);
				throw;
			}
		}

		public void PrintPreview()
		{
			try
			{
				this.RunCommand(EditorCommand.PrintPreview);
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2291, this);
				throw;
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// The host site reference is cleared after base disposal so later calls see no
				// browser.
				base.Dispose(disposing);
				this.hostSite = null;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2292, this, disposing);
				throw;
			}
		}

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			Rectangle clientRectangle = default(Rectangle);
			try
			{
				// The base call runs first so ClientRectangle already has the new size when the
				// browser is moved.
				base.SetBoundsCore(x, y, width, height, specified);
				if (this.hostSite != null)
				{
					clientRectangle = base.ClientRectangle;
					// Passes edges rather than width and height: a 300 by 200 client area gives
					// left 0, top 0, right 300, bottom 200.
					this.hostSite.SetBounds(clientRectangle.Left, clientRectangle.Top, clientRectangle.Right, clientRectangle.Bottom);
				}
			}
			catch (Exception p)
			{
				ExceptionReporter.Report(p, 2293, clientRectangle, this, x, y, width, height, specified);
				throw;
			}
		}

		protected override void OnEnter(EventArgs e)
		{
			try
			{
				base.OnEnter(e);
				// Tells the browser that focus arrived by passing verb -4 through DoVerb with the
				// current client area; OnLeave passes -5 the same way.
				this.hostSite.NotifyFocusChanged(-4);
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 2294, this, e);
				throw;
			}
		}

		protected override void OnLeave(EventArgs e)
		{
			try
			{
				base.OnLeave(e);
				this.hostSite.NotifyFocusChanged(-5);
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 2295, this, e);
				throw;
			}
		}

		public override bool PreProcessMessage(ref Message msg)
		{
			NativeMessage message = default(NativeMessage);
			try
			{
				// Copies the WinForms message into the native layout that the browser's
				// accelerator handling takes.
				message = new NativeMessage();
				message.message = msg.Msg;
				message.wParam = msg.WParam;
				message.lParam = msg.LParam;
				message.hwnd = msg.HWnd;
				// The browser gets the key first; returning true marks the message as handled, and
				// only when the browser declines does normal WinForms preprocessing run.
				if (this.hostSite.TranslateAccelerator(message))
				{
					return true;
				}
				return base.PreProcessMessage(ref msg);
			}
			catch (Exception s)
			{
				ExceptionReporter.Report(s, 2296, message, this, msg);
				throw;
			}
		}

		protected override bool IsInputKey(Keys keyData)
		{
			try
			{
				// Escape is not claimed as an input key, so it continues to dialog-key processing,
				// for example a form's cancel button.
				if (keyData == Keys.Escape)
				{
					return false;
				}
				return base.IsInputKey(keyData);
			}
			catch (Exception p)
			{
				ExceptionReporter.Report(p, 2297, this, keyData);
				throw;
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			try
			{
				// The base call comes first so the window handle exists; HostSite.Initialize
				// activates the browser with this handle.
				base.OnHandleCreated(e);
				this.hostSite = new HostSite(this);
				this.hostSite.Initialize();
				// Both subscriptions need the browser created by Initialize, and they are made
				// before Navigate so that the first page's BeforeNavigate and DocumentComplete
				// events already reach this control.
				this.documentSinkConnection = new EditorControl.ConnectionPoint(this.hostSite.GetConnectionContainer(), this, typeof(IDocumentSink));
				this.commandSinkConnection = new EditorControl.ConnectionPoint(this.hostSite.GetConnectionContainer(), this, typeof(ICommandSink));
				// Loads the start page named by resource string 25517; COM and access errors
				// during navigation are swallowed inside HostSite.Navigate.
				this.hostSite.Navigate(Resources2.StringTable.GetString(25517));
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 2298, this, e);
				throw;
			}
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			try
			{
				// Both subscriptions are undone before Close releases the browser that owns the
				// connection points; each field is set to null so a second destruction skips it.
				if (this.documentSinkConnection != null)
				{
					this.documentSinkConnection.Dispose();
					this.documentSinkConnection = null;
				}
				if (this.commandSinkConnection != null)
				{
					this.commandSinkConnection.Dispose();
					this.commandSinkConnection = null;
				}
				if (this.hostSite != null)
				{
					this.hostSite.Close();
					this.hostSite = null;
				}
				// The base handler runs last, after all browser objects tied to this handle are
				// released.
				base.OnHandleDestroyed(e);
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 2299, this, e);
				throw;
			}
		}

		private void OnNavigating(NavigatingEventArgs args)
		{
			try
			{
				if (this.navigatingHandler != null)
				{
					this.navigatingHandler(this, args);
				}
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2300, this, args);
				throw;
			}
		}

		private void OnMessage(MessageEventArgs args)
		{
			try
			{
				// Handlers receive this control as sender and the status text wrapped in
				// MessageEventArgs.
				if (this.messageHandler != null)
				{
					this.messageHandler(this, args);
				}
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2301, this, args);
				throw;
			}
		}

		private void OnDocumentReady(EventArgs args)
		{
			try
			{
				// Style first, then text, then body, all taken from the stored fields, on the page
				// that has just finished loading.
				this.ApplyStyle();
				this.ApplyText(this.textContent);
				this.ApplyBody(this.bodyHtml);
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2302, this, args);
				throw;
			}
		}

		private void ApplyStyle()
		{
			IDocumentHandle document = default(IDocumentHandle);
			IDocumentBody documentBody = default(IDocumentBody);
			IDocumentStyles style = default(IDocumentStyles);
			string prefix = default(string);
			string withRed = default(string);
			string withGreen = default(string);
			string backColor = default(string);
			string foreColor = default(string);
			string fontName = default(string);
			string fontSize = default(string);
			string title = default(string);
			Color color = default(Color);
			byte component = default(byte);
			float size = default(float);
			try
			{
				// Each COM object is released only if it was obtained; a null document, body or
				// style skips the later steps and leaves the page unchanged.
				document = this.GetDocument();
				if (document != null)
				{
					documentBody = document.GetBody();
					if (documentBody != null)
					{
						style = documentBody.GetStyle();
						if (style != null)
						{
							// Each color becomes the prefix from resource 25534 followed by R, G
							// and B, each byte formatted with the format from resource 9043; the
							// same steps repeat for ForeColor below.
							prefix = Resources2.StringTable.GetString(25534);
							color = this.BackColor;
							component = color.R;
							withRed = prefix + component.ToString(Resources2.StringTable.GetString(9043));
							color = this.BackColor;
							component = color.G;
							withGreen = withRed + component.ToString(Resources2.StringTable.GetString(9043));
							color = this.BackColor;
							component = color.B;
							backColor = withGreen + component.ToString(Resources2.StringTable.GetString(9043));
							prefix = Resources2.StringTable.GetString(25534);
							color = this.ForeColor;
							component = color.R;
							withRed = prefix + component.ToString(Resources2.StringTable.GetString(9043));
							color = this.ForeColor;
							component = color.G;
							withGreen = withRed + component.ToString(Resources2.StringTable.GetString(9043));
							color = this.ForeColor;
							component = color.B;
							foreColor = withGreen + component.ToString(Resources2.StringTable.GetString(9043));
							fontName = this.Font.Name;
							size = this.Font.SizeInPoints;
							// Invariant culture keeps a decimal point: 9.75 points becomes "9.75"
							// followed by the suffix from resource 25539, even where the system
							// culture uses a comma.
							fontSize = size.ToString(CultureInfo.InvariantCulture) + Resources2.StringTable.GetString(25539);
							title = this.GetTitle();
							style.SetBackgroundColor(backColor);
							style.SetColor(foreColor);
							style.SetFontFamily(fontName);
							style.SetFontSize(fontSize);
							if (title != null && title.Length > 0)
							{
								style.SetTitle(title);
							}
							// Released in reverse order of acquisition: style, then body, then
							// document.
							Marshal.ReleaseComObject(style);
						}
						Marshal.ReleaseComObject(documentBody);
					}
					Marshal.ReleaseComObject(document);
				}
			}
			catch (Exception ex)
			{
				// On failure every local, including partly built strings, goes into the report
				// together with this control.
				object[] array = new object[12];
				array[0] = document;
				array[1] = documentBody;
				array[2] = style;
				array[3] = backColor;
				array[4] = foreColor;
				array[5] = fontName;
				array[6] = fontSize;
				array[7] = title;
				array[8] = color;
				array[9] = component;
				array[10] = size;
				array[11] = this;
				ExceptionReporter.Report(ex, 2303, array);
				throw;
			}
		}

		private void ApplyText(string value)
		{
			IDocumentHandle document = default(IDocumentHandle);
			IDocumentBody documentBody = default(IDocumentBody);
			try
			{
				document = this.GetDocument();
				if (document != null)
				{
					documentBody = document.GetBody();
					if (documentBody != null)
					{
						// The value is inserted through the document at position 0; the body is
						// fetched only to check that one exists.
						document.InsertText(value, 0);
						Marshal.ReleaseComObject(documentBody);
					}
					Marshal.ReleaseComObject(document);
				}
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2304, document, documentBody, this, value);
				throw;
			}
		}

		private void ApplyBody(string value)
		{
			IDocumentHandle document = default(IDocumentHandle);
			IDocumentBody documentBody = default(IDocumentBody);
			try
			{
				document = this.GetDocument();
				if (document != null)
				{
					documentBody = document.GetBody();
					if (documentBody != null)
					{
						// Replaces the body's whole content with the given HTML.
						documentBody.SetInnerHtml(value);
						Marshal.ReleaseComObject(documentBody);
					}
					Marshal.ReleaseComObject(document);
				}
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2305, document, documentBody, this, value);
				throw;
			}
		}

		/// <summary>
		/// The loaded page, or null before the handle exists or while no page is loaded.
		/// </summary>
		private IDocumentHandle GetDocument()
		{
			// Null before OnHandleCreated and after OnHandleDestroyed, so every Apply method
			// quietly does nothing at those times.
			if (this.hostSite == null)
			{
				return null;
			}
			// The as cast yields null instead of throwing when the browser's document is not an
			// IDocumentHandle.
			return this.hostSite.GetDocument() as IDocumentHandle;
		}

		private void RunCommand(EditorCommand command)
		{
			try
			{
				if (this.hostSite != null)
				{
					this.hostSite.ExecuteCommand(command);
				}
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2307, this, command);
				throw;
			}
		}

		void IDocumentSink.BeforeNavigate(string url, int flags, string targetFrame, ref object postData, string headers, ref bool cancel)
		{
			NavigatingEventArgs args = default(NavigatingEventArgs);
			try
			{
				// Handlers start from Cancel false; any handler that sets Cancel to true stops
				// this navigation through the ref parameter.
				args = new NavigatingEventArgs(url, false);
				this.OnNavigating(args);
				cancel = args.Cancel;
			}
			catch (Exception p)
			{
				ExceptionReporter.Report(p, 2308, args, this, url, flags, targetFrame, postData, headers, cancel);
				throw;
			}
		}

		void IDocumentSink.StatusTextChange(string text)
		{
			try
			{
				this.OnMessage(new MessageEventArgs(text));
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2309, this, text);
				throw;
			}
		}

		void ICommandSink.DocumentComplete(object source, ref string url)
		{
			try
			{
				// Each finished load reapplies the stored style, text and body.
				this.OnDocumentReady(EventArgs.Empty);
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2310, this, source, url);
				throw;
			}
		}

		/// <summary>
		/// Subscribes one sink to the connection point of one event interface on a COM
		/// connection-point container, and ends the subscription on Dispose.
		/// </summary>
		[TypeId(303)]
		private sealed class ConnectionPoint : IDisposable
		{
			public ConnectionPoint(IConnectionContainer container, object sink, Type interfaceType)
			{
				Guid guid = default(Guid);
				object[] args = default(object[]);
				try
				{
					// The checks run in order: a container is required, it must have a point for
					// the interface's GUID, the sink must implement the interface, and only then
					// is Advise called; each failure throws with the interface name in its
					// message.
					if (container == null)
					{
						throw new ArgumentNullException(Resources2.StringTable.GetString(25544));
					}
					guid = interfaceType.GUID;
					container.FindConnectionPoint(ref guid, out this.connectionPoint);
					if (this.connectionPoint == null)
					{
						CultureInfo invariantCulture = CultureInfo.InvariantCulture;
						string format = Resources2.StringTable.GetString(25577);
						args = new object[1];
						args[0] = interfaceType.Name;
						throw new ArgumentException(string.Format(invariantCulture, format, args));
					}
					if (sink == null || !interfaceType.IsInstanceOfType(sink))
					{
						CultureInfo invariantCulture2 = CultureInfo.InvariantCulture;
						string format2 = Resources2.StringTable.GetString(25634);
						args = new object[1];
						args[0] = interfaceType.Name;
						throw new InvalidCastException(string.Format(invariantCulture2, format2, args));
					}
					this.connectionPoint.Advise(sink, out this.cookie);
					// A zero cookie counts as a failed subscription: the point is released before
					// throwing, so a failed constructor holds no COM reference.
					if (this.connectionPoint == null || this.cookie == 0)
					{
						if (this.connectionPoint != null)
						{
							Marshal.ReleaseComObject(this.connectionPoint);
						}
						CultureInfo invariantCulture3 = CultureInfo.InvariantCulture;
						string format3 = Resources2.StringTable.GetString(25703);
						args = new object[1];
						args[0] = interfaceType.Name;
						throw new ArgumentException(string.Format(invariantCulture3, format3, args));
					}
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 2311, guid, args, this, container, sink, interfaceType);
					throw;
				}
			}

			public void Dispose()
			{
				try
				{
					// Only an advised point with a non-zero cookie is undone; the cookie and field
					// are reset, so a second Dispose does nothing.
					if (this.connectionPoint != null && this.cookie != 0)
					{
						this.connectionPoint.Unadvise(this.cookie);
						this.cookie = 0;
						Marshal.ReleaseComObject(this.connectionPoint);
						this.connectionPoint = null;
					}
				}
				catch (Exception e)
				{
					ExceptionReporter.Report(e, 2313, this);
					throw;
				}
			}

			/// <summary>
			/// Found by the interface GUID in the constructor; released in Dispose or when Advise
			/// fails.
			/// </summary>
			private IConnectionPoint connectionPoint;

			/// <summary>
			/// Returned by Advise and needed by Unadvise; 0 means not subscribed.
			/// </summary>
			private int cookie;
		}
	}
}
