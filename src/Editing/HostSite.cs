/*
 * Acts as the COM site that embeds the browser object inside an EditorControl's window. Initialize
 * creates the browser, makes this object its client site and activates it in place using the
 * control's handle and client area; the same COM object is then held through its view and command
 * interfaces. EditorControl calls Navigate, ExecuteCommand, SetBounds, TranslateAccelerator and
 * GetDocument while its handle lives, and Close when the handle is destroyed. The many site, frame
 * and UI callbacks return fixed codes: 0 for success, 1, or a negative COM failure code for
 * requests this host declines.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Diagnostics;
using Resources2;
using SmartAssembly.SmartExceptionsCore;

namespace Editing
{
	[TypeId(308)]
	internal sealed partial class HostSite : IHostSiteBase, IClientSite, IInPlaceFrame, IDropHandler, IMessageFilter
	{
		/// <summary>
		/// Owner whose handle and client rectangle serve as the browser's window and area.
		/// </summary>
		private EditorControl control;

		/// <summary>
		/// The browser object; inPlaceObject, viewObject and commandTarget below are casts of this
		/// same COM object, and Close sets all four to null.
		/// </summary>
		private IEditorObject editor;

		private IInPlaceObject inPlaceObject;

		private IViewObject viewObject;

		private ICommandTarget commandTarget;

		public HostSite(EditorControl control)
		{
			try
			{
				this.control = control;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2325, this, control);
				throw;
			}
		}

		public void Initialize()
		{
			try
			{
				this.editor = (IEditorObject)new EditorClass();
				this.inPlaceObject = (IInPlaceObject)this.editor;
				// The client site is set before any DoVerb so the browser can call back into this
				// site for its window and context during activation.
				this.inPlaceObject.SetClientSite(this);
				// Verb -5 and then -1, each passed with the control's client area; the control's
				// handle must already exist, which OnHandleCreated ensures.
				this.NotifyFocusChanged(-5);
				this.NotifyFocusChanged(-1);
				this.viewObject = (IViewObject)this.inPlaceObject;
				this.commandTarget = (ICommandTarget)this.inPlaceObject;
				// The browser is told not to register itself as a drop target.
				this.editor.RegisterAsDropTarget = false;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2326, this);
				throw;
			}
		}

		public void Navigate(string url)
		{
			object flags = default(object);
			object targetFrame = default(object);
			object postData = default(object);
			object headers = default(object);
			try
			{
				// Optional arguments are left empty: flags 0, and no target frame, post data or
				// headers.
				flags = 0;
				targetFrame = string.Empty;
				postData = string.Empty;
				headers = string.Empty;
				// A COMException or UnauthorizedAccessException from navigation is swallowed,
				// leaving the control without the new page; any other error is reported and
				// rethrown.
				this.editor.Navigate(url, ref flags, ref targetFrame, ref postData, ref headers);
			}
			catch (COMException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2328, flags, targetFrame, postData, headers, this, url);
				throw;
			}
		}

		public void ExecuteCommand(EditorCommand command)
		{
			CommandStatus status = default(CommandStatus);
			object input = default(object);
			object output = default(object);
			try
			{
				// The command runs only when its status includes Enabled; a disabled command is
				// skipped without any error.
				status = this.editor.QueryStatus(command);
				if ((status & CommandStatus.Enabled) != 0)
				{
					input = null;
					output = null;
					this.editor.Exec(command, CommandExecOption.PromptUser, ref input, ref output);
				}
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 2329, status, input, output, this, command);
				throw;
			}
		}

		public void NotifyFocusChanged(int verb)
		{
			BorderRect rect = default(BorderRect);
			Rectangle bounds = default(Rectangle);
			try
			{
				rect = new BorderRect();
				// The client rectangle is read afresh for each edge; all four come from the
				// control's own coordinates.
				bounds = this.control.ClientRectangle;
				rect.Left = bounds.Left;
				bounds = this.control.ClientRectangle;
				rect.Top = bounds.Top;
				bounds = this.control.ClientRectangle;
				rect.Bottom = bounds.Bottom;
				bounds = this.control.ClientRectangle;
				rect.Right = bounds.Right;
				// Passes the control's client area in its own coordinates together with its handle
				// as the host window.
				this.inPlaceObject.DoVerb(verb, IntPtr.Zero, this, 0, this.control.Handle, rect);
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2333, rect, bounds, this, verb);
				throw;
			}
		}

		public int GetMoniker(int assign, int whichMoniker, out object moniker)
		{
			try
			{
				// Declines with a null moniker and a negative failure code, the same code most
				// optional members below return.
				moniker = null;
				return -2147467263;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2336, this, assign, whichMoniker, null);
				throw;
			}
		}

		public int GetWindow(out nint windowHandle)
		{
			try
			{
				// The control's handle is the window the browser uses for its host.
				windowHandle = this.control.Handle;
				return 0;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2341, this, IntPtr.Zero);
				throw;
			}
		}

		public int ContextSensitiveHelp(int enterMode)
		{
			try
			{
				return -2147467263;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2342, this, enterMode);
				throw;
			}
		}

		public int RequestBorderSpace(BorderRect rect)
		{
			try
			{
				return -2147467263;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2353, this, rect);
				throw;
			}
		}

		public int SetBorderSpace(BorderRect rect)
		{
			try
			{
				return -2147467263;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2354, this, rect);
				throw;
			}
		}

		public int SetActiveObjectBorder(BorderRect rect)
		{
			try
			{
				return -2147467263;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2355, this, rect);
				throw;
			}
		}

		public int SetStatusText(ICommandTarget activeObject, string objectName)
		{
			try
			{
				return -2147467263;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2356, this, activeObject, objectName);
				throw;
			}
		}

		public int ShowMessage(nint handle, object value)
		{
			try
			{
				return -2147467263;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2357, this, handle, value);
				throw;
			}
		}

		public int SetMenuHandles(nint sharedMenu, nint oleMenu, nint activeObject)
		{
			try
			{
				return -2147467263;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2358, this, sharedMenu, oleMenu, activeObject);
				throw;
			}
		}

		public int RemoveMenus(nint sharedMenu)
		{
			try
			{
				return -2147467263;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2359, this, sharedMenu);
				throw;
			}
		}

		public int SetStatusBarText(string text)
		{
			try
			{
				// Status bar text is accepted and discarded, reporting success.
				return 0;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2360, this, text);
				throw;
			}
		}

		public int TranslateAccelerator(ref NativeMessage message, short commandId)
		{
			try
			{
				return 0;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2361, this, message, commandId);
				throw;
			}
		}

		public int EnableModeless(bool enable)
		{
			try
			{
				return 0;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2364, this, enable);
				throw;
			}
		}

		public int ShowDocument(bool show)
		{
			try
			{
				return -2147467263;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2368, this, show);
				throw;
			}
		}

		public int OnFrameActivate(bool activate)
		{
			try
			{
				return -2147467263;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2369, this, activate);
				throw;
			}
		}

		public int TranslateAccelerator(NativeMessage message, ref Guid commandGroup, int commandId)
		{
			try
			{
				// Returns 1 for every message, whatever its group or command id.
				return 1;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2374, this, message, commandGroup, commandId);
				throw;
			}
		}

		/// <summary>
		/// Gives the connection points of the browser's events.
		/// </summary>
		public System.Runtime.InteropServices.ComTypes.IConnectionPointContainer GetConnectionContainer()
		{
			// Called by OnHandleCreated after Initialize; before Initialize the browser is null,
			// the cast gives null, and ConnectionPoint then throws ArgumentNullException.
			return (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)this.editor;
		}

		public object GetDocument()
		{
			// After Close the browser is null; EditorControl drops its host site at the same
			// moment, so its GetDocument stops before reaching here.
			return this.editor.Document;
		}

		/// <summary>
		/// Moves the browser to the given edges in the control's client area.
		/// </summary>
		public void SetBounds(int left, int top, int right, int bottom)
		{
			BorderRect rect = new BorderRect();
			rect.Left = left;
			rect.Top = top;
			rect.Right = right;
			rect.Bottom = bottom;
			// The same rectangle is given as position and clip, so the whole area is shown.
			this.viewObject.SetObjectRects(rect, rect);
		}

		/// <summary>
		/// Lets the active browser handle a key first; true when it did.
		/// </summary>
		public bool TranslateAccelerator(NativeMessage message)
		{
			// A null command target gives false; otherwise only a result of 0 counts as handled,
			// so 1 or any failure code lets WinForms process the key.
			return this.commandTarget != null && this.commandTarget.TranslateAccelerator(ref message) == 0;
		}

		/// <summary>
		/// Deactivates and closes the browser without saving, and releases it.
		/// </summary>
		public void Close()
		{
			if (this.viewObject != null)
			{
				// Order matters: deactivate, close, detach this site, then release the COM object;
				// the fields are cleared afterwards so later calls find no browser.
				this.viewObject.InPlaceDeactivate();
			}
			if (this.inPlaceObject != null)
			{
				this.inPlaceObject.Close(1);
				this.inPlaceObject.SetClientSite(null);
			}
			if (this.editor != null)
			{
				Marshal.ReleaseComObject(this.editor);
			}
			this.editor = null;
			this.inPlaceObject = null;
			this.viewObject = null;
			this.commandTarget = null;
		}

		public int SaveObject()
		{
			return -2147467263;
		}

		public int GetContainer(out object container)
		{
			container = null;
			// Declines with a null container and a negative failure code different from the one
			// most other members return.
			return -2147467262;
		}

		public int ShowObject()
		{
			return 0;
		}

		public int OnShowWindow(bool show)
		{
			return 0;
		}

		public int RequestNewObjectLayout()
		{
			return -2147467263;
		}

		public int CanInPlaceActivate()
		{
			return 0;
		}

		public int OnInPlaceActivate()
		{
			return 0;
		}

		public int OnUIActivate()
		{
			return 0;
		}

		/// <summary>
		/// The browser sits in the whole client area of the control, which is also its frame.
		/// </summary>
		public int GetWindowContext(out IInPlaceFrame frame, out IntPtr document, BorderRect position, BorderRect clip, IntPtr frameInfo)
		{
			// Position and clip both receive the full client area, matching what SetBounds sends
			// later.
			Rectangle bounds = this.control.ClientRectangle;
			frame = this;
			document = IntPtr.Zero;
			position.Left = clip.Left = bounds.Left;
			position.Top = clip.Top = bounds.Top;
			position.Right = clip.Right = bounds.Right;
			position.Bottom = clip.Bottom = bounds.Bottom;
			// OLEINPLACEFRAMEINFO: cb, fMDIApp, hwndFrame, haccel, cAccelEntries.
			Marshal.WriteInt32(frameInfo, 4, 0);
			// With 8-byte pointers these fields land at offsets 4, 8, 16 and 24; with 4-byte
			// pointers at 4, 8, 12 and 16; the size field at offset 0 keeps the caller's value.
			Marshal.WriteIntPtr(frameInfo, 8, this.control.Handle);
			Marshal.WriteIntPtr(frameInfo, 8 + IntPtr.Size, IntPtr.Zero);
			Marshal.WriteInt32(frameInfo, 8 + (2 * IntPtr.Size), 0);
			return 0;
		}

		public int Scroll(long extent)
		{
			return -2147467263;
		}

		public int OnUIDeactivate(bool undoable)
		{
			return 0;
		}

		public int OnInPlaceDeactivate()
		{
			return 0;
		}

		public int DiscardUndoState()
		{
			return -2147467263;
		}

		public int DeactivateAndUndo()
		{
			return -2147467263;
		}

		public int GetBorder(BorderRect border)
		{
			return -2147467263;
		}

		/// <summary>
		/// The control's own context menu replaces the browser's; without one the browser shows
		/// its default menu.
		/// </summary>
		public int ShowContextMenu(int id, ref Point point, object commandTarget, object context)
		{
			if (this.control.ContextMenu == null)
			{
				return 1;
			}
			// The point is taken as screen coordinates and converted to the control's client
			// coordinates before showing the menu.
			this.control.ContextMenu.Show(this.control, this.control.PointToClient(point));
			return 0;
		}

		public int GetHostInfo(IntPtr info)
		{
			return -2147467263;
		}

		public int ShowUI(int id, ICommandTarget activeObject, object commandTarget, IInPlaceFrame frame, IntPtr document)
		{
			return 0;
		}

		public int HideUI()
		{
			return 0;
		}

		public int UpdateUI()
		{
			return 0;
		}

		public int ResizeBorder(BorderRect rect, IInPlaceFrame frame, bool frameWindow)
		{
			return -2147467263;
		}

		public int GetOptionKeyPath(out IntPtr key, int reserved)
		{
			key = IntPtr.Zero;
			// No option key path: a zero key with result 1.
			return 1;
		}

		public int GetDropTarget(object dropTarget, out object target)
		{
			target = null;
			return -2147467263;
		}

		public int GetExternal(out object external)
		{
			external = null;
			return -2147467263;
		}

		public int TranslateUrl(int translate, string url, out IntPtr translated)
		{
			translated = IntPtr.Zero;
			// URLs are left untranslated: zero output and result 1.
			return 1;
		}

		public int FilterDataObject(object dataObject, out object filtered)
		{
			filtered = null;
			return 1;
		}

		public int HandleInComingCall(int callType, IntPtr caller, int tickCount, IntPtr interfaceInfo)
		{
			// The message-filter callbacks return fixed values whatever the arguments: 0 here, -1
			// for rejected calls and 2 for pending messages.
			return 0;
		}

		public int RetryRejectedCall(IntPtr callee, int tickCount, int rejectType)
		{
			return -1;
		}

		public int MessagePending(IntPtr callee, int tickCount, int pendingType)
		{
			return 2;
		}
	}
}
