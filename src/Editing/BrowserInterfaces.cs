using System;
using System.Runtime.InteropServices;

namespace Editing
{
	/// <summary>
	/// The browser's command ids for copy, print and print preview (OLECMDID).
	/// </summary>
	internal enum EditorCommand
	{
		/// <summary>
		/// These are OLECMDID values passed to the browser as they are. Renumbering them breaks
		/// Exec and QueryStatus.
		/// </summary>
		Copy = 12,
		Print = 6,
		PrintPreview = 7
	}

	/// <summary>
	/// These match the OLECMDF bits. A usable command has both set, so test each bit instead of
	/// comparing with one value.
	/// </summary>
	[Flags]
	internal enum CommandStatus
	{
		Supported = 1,
		Enabled = 2
	}

	internal enum CommandExecOption
	{
		Default = 0,
		PromptUser = 1
	}

	/// <summary>
	/// A rectangle passed by pointer to the browser (RECT).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal sealed class BorderRect
	{
		/// <summary>
		/// BorderRect is a class, not a struct, so the marshaler passes it by pointer. The field
		/// order must stay that of RECT.
		/// </summary>
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}

	/// <summary>
	/// A window message passed by pointer to the browser (MSG).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct NativeMessage
	{
		/// <summary>
		/// Field order and sizes must match MSG. x and y are its point, kept as two ints.
		/// </summary>
		public IntPtr hwnd;
		public int message;
		public IntPtr wParam;
		public IntPtr lParam;
		public int time;
		public int x;
		public int y;
	}

	/// <summary>
	/// The web browser control (Shell.Explorer.2).
	/// </summary>
	[ComImport, Guid("8856F961-340A-11D0-A96B-00C04FD705A2")]
	internal class EditorClass
	{
	}

	/// <summary>
	/// The automation interface of the browser control (IWebBrowser2), called through IDispatch.
	/// </summary>
	[ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface IEditorObject
	{
		/// <summary>
		/// Calls on this dispatch interface are bound by DispId, so member order does not matter
		/// but the ids must not change.
		/// </summary>
		[DispId(104)]
		void Navigate(string url, ref object flags, ref object targetFrame, ref object postData, ref object headers);

		[DispId(203)]
		object Document { get; }

		[DispId(503)]
		CommandStatus QueryStatus(EditorCommand command);

		[DispId(504)]
		void Exec(EditorCommand command, CommandExecOption option, ref object input, ref object output);

		[DispId(552)]
		bool RegisterAsDropTarget { get; set; }
	}

	/// <summary>
	/// The browser's navigation and status events (DWebBrowserEvents).
	/// </summary>
	[ComImport, Guid("EAB22AC2-30C1-11CF-A7EB-0000C05BAE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface IDocumentSink
	{
		/// <summary>
		/// The browser raises these events by DispId, so the ids, not the names, must match each
		/// event.
		/// </summary>
		[DispId(100)]
		void BeforeNavigate(string url, int flags, string targetFrame, ref object postData, string headers, ref bool cancel);

		[DispId(102)]
		void StatusTextChange(string text);
	}

	/// <summary>
	/// The browser's document-complete event (DWebBrowserEvents2).
	/// </summary>
	[ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface ICommandSink
	{
		[DispId(259)]
		void DocumentComplete(object source, ref string url);
	}

	/// <summary>
	/// The loaded page (IHTMLDocument2): its body and its style sheets.
	/// </summary>
	[ComImport, Guid("332C4425-26CB-11D0-B483-00C04FD90119"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface IDocumentHandle
	{
		[DispId(1004)]
		IDocumentBody GetBody();

		[DispId(1071)]
		void InsertText(string text, int index);
	}

	/// <summary>
	/// The page's body element (IHTMLElement).
	/// </summary>
	[ComImport, Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface IDocumentBody
	{
		/// <summary>
		/// The DispIds are the control's fixed ids for these members and must be copied exactly as
		/// they stand.
		/// </summary>
		[DispId(-2147418038)]
		IDocumentStyles GetStyle();

		[DispId(1026)]
		void SetInnerHtml(string html);
	}

	/// <summary>
	/// The body's inline style (IHTMLStyle).
	/// </summary>
	[ComImport, Guid("3050F25E-98B5-11CF-BB82-00AA00BDCE0B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	internal interface IDocumentStyles
	{
		[DispId(-501)]
		void SetBackgroundColor(string value);

		[DispId(-2147413110)]
		void SetColor(string value);

		[DispId(-2147413094)]
		void SetFontFamily(string value);

		[DispId(-2147413093)]
		void SetFontSize(string value);

		[DispId(-2147418043)]
		void SetTitle(string value);
	}

	/// <summary>
	/// The browser as an embedded object (IOleObject), up to DoVerb.
	/// </summary>
	[ComImport, Guid("00000112-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IInPlaceObject
	{
		/// <summary>
		/// Calls on this interface go by vtable slot. Methods must stay in this order, and none
		/// before DoVerb may be removed even if unused.
		/// </summary>
		void SetClientSite(IClientSite clientSite);
		IClientSite GetClientSite();
		void SetHostNames([MarshalAs(UnmanagedType.LPWStr)] string containerApp, [MarshalAs(UnmanagedType.LPWStr)] string containerObject);
		void Close(int saveOption);
		void SetMoniker(int whichMoniker, [MarshalAs(UnmanagedType.IUnknown)] object moniker);
		/// <summary>
		/// PreserveSig returns the HRESULT as an int instead of throwing, so the caller must check
		/// it.
		/// </summary>
		[PreserveSig]
		int GetMoniker(int assign, int whichMoniker, [MarshalAs(UnmanagedType.IUnknown)] out object moniker);
		void InitFromData([MarshalAs(UnmanagedType.IUnknown)] object dataObject, bool creation, int reserved);
		[PreserveSig]
		int GetClipboardData(int reserved, [MarshalAs(UnmanagedType.IUnknown)] out object dataObject);
		void DoVerb(int verb, IntPtr message, IClientSite activeSite, int index, IntPtr parentWindow, BorderRect position);
	}

	/// <summary>
	/// The browser as an in-place object (IOleInPlaceObject): sizing and deactivation.
	/// </summary>
	[ComImport, Guid("00000113-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IViewObject
	{
		/// <summary>
		/// COM interop does not inherit base slots, so GetWindow and ContextSensitiveHelp from
		/// IOleWindow are repeated first.
		/// </summary>
		[PreserveSig]
		int GetWindow(out IntPtr windowHandle);
		[PreserveSig]
		int ContextSensitiveHelp(int enterMode);
		void InPlaceDeactivate();
		void UIDeactivate();
		void SetObjectRects(BorderRect position, BorderRect clip);
		void ReactivateAndUndo();
	}

	/// <summary>
	/// The browser as the active object (IOleInPlaceActiveObject): keyboard accelerators.
	/// </summary>
	[ComImport, Guid("00000117-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ICommandTarget
	{
		/// <summary>
		/// As in IViewObject, the IOleWindow slots are repeated before the interface's own methods.
		/// </summary>
		[PreserveSig]
		int GetWindow(out IntPtr windowHandle);
		[PreserveSig]
		int ContextSensitiveHelp(int enterMode);
		[PreserveSig]
		int TranslateAccelerator([In] ref NativeMessage message);
	}

	/// <summary>
	/// The container's site (IOleClientSite).
	/// </summary>
	[ComImport, Guid("00000118-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IClientSite
	{
		/// <summary>
		/// The container implements this interface. Each method returns its own HRESULT, and the
		/// slot order must match the native interface.
		/// </summary>
		[PreserveSig]
		int SaveObject();
		[PreserveSig]
		int GetMoniker(int assign, int whichMoniker, out object moniker);
		[PreserveSig]
		int GetContainer([MarshalAs(UnmanagedType.IUnknown)] out object container);
		[PreserveSig]
		int ShowObject();
		[PreserveSig]
		int OnShowWindow(bool show);
		[PreserveSig]
		int RequestNewObjectLayout();
	}

	/// <summary>
	/// The container's in-place site (IOleInPlaceSite).
	/// </summary>
	[ComImport, Guid("00000119-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IHostSiteBase
	{
		[PreserveSig]
		int GetWindow(out IntPtr windowHandle);
		[PreserveSig]
		int ContextSensitiveHelp(int enterMode);
		[PreserveSig]
		int CanInPlaceActivate();
		[PreserveSig]
		int OnInPlaceActivate();
		[PreserveSig]
		int OnUIActivate();
		/// <summary>
		/// position and clip are [Out] classes, so the container fills the objects the browser
		/// supplies.
		/// </summary>
		[PreserveSig]
		int GetWindowContext(out IInPlaceFrame frame, out IntPtr document, [Out] BorderRect position, [Out] BorderRect clip, IntPtr frameInfo);
		[PreserveSig]
		int Scroll(long extent);
		[PreserveSig]
		int OnUIDeactivate(bool undoable);
		[PreserveSig]
		int OnInPlaceDeactivate();
		[PreserveSig]
		int DiscardUndoState();
		[PreserveSig]
		int DeactivateAndUndo();
		[PreserveSig]
		int SetActiveObjectBorder(BorderRect rect);
	}

	/// <summary>
	/// The container's frame (IOleInPlaceFrame).
	/// </summary>
	[ComImport, Guid("00000116-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IInPlaceFrame
	{
		[PreserveSig]
		int GetWindow(out IntPtr windowHandle);
		[PreserveSig]
		int ContextSensitiveHelp(int enterMode);
		[PreserveSig]
		int GetBorder([Out] BorderRect border);
		[PreserveSig]
		int RequestBorderSpace(BorderRect rect);
		[PreserveSig]
		int SetBorderSpace(BorderRect rect);
		[PreserveSig]
		int SetStatusText(ICommandTarget activeObject, [MarshalAs(UnmanagedType.LPWStr)] string objectName);
		[PreserveSig]
		int ShowMessage(IntPtr handle, [MarshalAs(UnmanagedType.IUnknown)] object value);
		[PreserveSig]
		int SetMenuHandles(IntPtr sharedMenu, IntPtr oleMenu, IntPtr activeObject);
		[PreserveSig]
		int RemoveMenus(IntPtr sharedMenu);
		[PreserveSig]
		int SetStatusBarText([MarshalAs(UnmanagedType.LPWStr)] string text);
		[PreserveSig]
		int EnableModeless(bool enable);
		[PreserveSig]
		int TranslateAccelerator(ref NativeMessage message, short commandId);
	}

	/// <summary>
	/// The container's user-interface handler (IDocHostUIHandler).
	/// </summary>
	[ComImport, Guid("BD3F23C0-D43E-11CF-893B-00AA00BDCE1A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IDropHandler
	{
		/// <summary>
		/// Every slot is declared in native order because the browser calls by slot, so none can be
		/// dropped.
		/// </summary>
		[PreserveSig]
		int ShowContextMenu(int id, ref System.Drawing.Point point, [MarshalAs(UnmanagedType.IUnknown)] object commandTarget, [MarshalAs(UnmanagedType.IDispatch)] object context);
		[PreserveSig]
		int GetHostInfo(IntPtr info);
		[PreserveSig]
		int ShowUI(int id, ICommandTarget activeObject, [MarshalAs(UnmanagedType.IUnknown)] object commandTarget, IInPlaceFrame frame, IntPtr document);
		[PreserveSig]
		int HideUI();
		[PreserveSig]
		int UpdateUI();
		[PreserveSig]
		int EnableModeless(bool enable);
		[PreserveSig]
		int ShowDocument(bool show);
		[PreserveSig]
		int OnFrameActivate(bool activate);
		[PreserveSig]
		int ResizeBorder(BorderRect rect, IInPlaceFrame frame, bool frameWindow);
		[PreserveSig]
		int TranslateAccelerator(NativeMessage message, ref Guid commandGroup, int commandId);
		[PreserveSig]
		int GetOptionKeyPath(out IntPtr key, int reserved);
		[PreserveSig]
		int GetDropTarget([MarshalAs(UnmanagedType.IUnknown)] object dropTarget, [MarshalAs(UnmanagedType.IUnknown)] out object target);
		[PreserveSig]
		int GetExternal([MarshalAs(UnmanagedType.IDispatch)] out object external);
		[PreserveSig]
		int TranslateUrl(int translate, [MarshalAs(UnmanagedType.LPWStr)] string url, out IntPtr translated);
		[PreserveSig]
		int FilterDataObject([MarshalAs(UnmanagedType.IUnknown)] object dataObject, [MarshalAs(UnmanagedType.IUnknown)] out object filtered);
	}

	/// <summary>
	/// The container's filter for calls from the browser while it is busy (IMessageFilter).
	/// </summary>
	[ComImport, Guid("00000016-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IMessageFilter
	{
		/// <summary>
		/// The returned ints tell COM whether to handle, reject or retry a call, so they are kept
		/// raw.
		/// </summary>
		[PreserveSig]
		int HandleInComingCall(int callType, IntPtr caller, int tickCount, IntPtr interfaceInfo);
		[PreserveSig]
		int RetryRejectedCall(IntPtr callee, int tickCount, int rejectType);
		[PreserveSig]
		int MessagePending(IntPtr callee, int tickCount, int pendingType);
	}
}
