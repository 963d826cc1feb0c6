using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Diagnostics;
using mb;
using SmartAssembly.SmartExceptionsCore;

namespace Editing
{
	[TypeId(308)]
	internal sealed partial class HostSite : IHostSiteBase, IClientSite, IInPlaceFrame, IDropHandler, IMessageFilter
	{
		private EditorControl control;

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
				// Creates the editor and gives it this object as its client site before activating
				// it; the other interfaces are taken from the same object.
				this.editor = (IEditorObject)new EditorClass();
				this.inPlaceObject = (IInPlaceObject)this.editor;
				this.inPlaceObject.SetClientSite(this);
				// These are the standard OLE verbs: in-place activate (-5), then show (-1). The
				// control later sends UI-activate (-4) on enter and in-place activate on leave.
				this.NotifyFocusChanged(-5);
				this.NotifyFocusChanged(-1);
				this.viewObject = (IViewObject)this.inPlaceObject;
				this.commandTarget = (ICommandTarget)this.inPlaceObject;
				// Stops files dropped on the control from making the editor navigate away.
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
				flags = 0;
				targetFrame = string.Empty;
				postData = string.Empty;
				headers = string.Empty;
				// COM needs the optional arguments passed by reference, hence the boxed locals.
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
				status = this.editor.QueryStatus(command);
				// Runs the command only when the editor reports it enabled; otherwise the call
				// does nothing.
				if ((status & CommandStatus.Enabled) != 0)
				{
					input = null;
					output = null;
					// PromptUser lets the editor show its own dialog, such as a print dialog,
					// before acting.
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
				bounds = this.control.Bounds;
				rect.Left = bounds.Left;
				bounds = this.control.Bounds;
				rect.Top = bounds.Top;
				bounds = this.control.Bounds;
				rect.Bottom = bounds.Bottom;
				bounds = this.control.Bounds;
				rect.Right = bounds.Right;
				// Passes the control's bounds in parent coordinates together with its handle as
				// the host window.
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
				moniker = null;
				// This HRESULT is the standard "not implemented" failure; the editor falls back to
				// its default behaviour. The same applies to the other frame and site members that
				// return it.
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

		/// <summary>
		/// Reports success but discards the text; status text reaches listeners through
		/// StatusTextChange instead.
		/// </summary>
		public int SetStatusBarText(string text)
		{
			try
			{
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
				// A return of 1 (S_FALSE) tells the editor the host did not handle the key, so the
				// editor processes it itself.
				return 1;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2374, this, message, commandGroup, commandId);
				throw;
			}
		}
	}
}
