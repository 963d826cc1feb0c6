/*
 * Builds menu bars, toolbars and pop-up menus on native toolbar windows and WinForms context
 * menus. CommandBarHost keeps its bars in a CommandBarList, and each CommandBar in that list
 * becomes a band of the host's native window with command id 60160 plus its list index. Adding or
 * removing a CommandBar recreates the host's handle, so OnHandleCreated rebuilds every band. A
 * CommandBar turns its CommandBarItemList into native buttons in clj and rebuilds whenever an
 * attached item raises PropertyChanged; it also routes keys, mouse input and notifications through
 * a small tracking state that opens submenus in a shared ContextCommandBar. ContextCommandBar
 * rebuilds its owner-drawn ContextMenuItem entries each time it pops up and measures and draws
 * text through TextMeasurer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace Configuration2 {

    internal sealed partial class CommandBarHost : System.Windows.Forms.Control, Reflector.ICommandBarManager {

        /// <summary>
        /// The bars in host order, also exposed as CommandBars. Both CommandBar and
        /// ContextCommandBar entries live here, but only CommandBar entries become bands.
        /// </summary>
        private CommandBarList commandBars;

        /// <summary>
        /// The window class paints itself, since UserPaint is off, and the host docks to the top of
        /// its parent. Its real height is set later from the native window in UpdateHeight.
        /// </summary>
        public CommandBarHost() {
            SetStyle(ControlStyles.UserPaint, false);
            TabStop = false;
            Dock = DockStyle.Top;
            commandBars = new CommandBarList(this);
        }

        /// <summary>
        /// Callers add bars through this collection; adding a CommandBar recreates the handle when
        /// one already exists.
        /// </summary>
        public Reflector.ICommandBarCollection CommandBars {
            get {
                return commandBars;
            }
        }

        /// <summary>
        /// Offers the message to each CommandBar in list order and stops at the first that handles
        /// it, so when two bars bind the same key the earlier bar wins. The as-cast skips
        /// ContextCommandBar entries.
        /// </summary>
        public override bool PreProcessMessage(ref Message msg) {
            for (int index = 0; index < ((ICollection)CommandBars).Count; index++) {
                CommandBar commandBar = CommandBars[index] as CommandBar;
                if ((commandBar != null) && commandBar.PreProcessMessage(ref msg)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Entries are disposed and removed from the end backwards, so each RemoveAt leaves the
        /// lower indexes in place. Every entry that implements IDisposable is disposed, context
        /// menus included.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (commandBars != null)) {
                for (int index = commandBars.Count - 1; index >= 0; index--) {
                    IDisposable disposable = commandBars[index] as IDisposable;
                    if (disposable != null) {
                        disposable.Dispose();
                    }
                    commandBars.RemoveAt(index);
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Applies only until the handle exists; UpdateHeight then replaces the height with the one
        /// the native window reports.
        /// </summary>
        protected override Size DefaultSize {
            get {
                return new Size(100, 44);
            }
        }

        /// <summary>
        /// Common controls are initialised only on a first creation. A recreation started by
        /// RecreateHandle skips this step and goes straight to the base.
        /// </summary>
        protected override void CreateHandle() {
            if (!RecreatingHandle) {
                NativeMethods.InitCommonControlsInfo info = new NativeMethods.InitCommonControlsInfo();
                // Size must hold the marshalled size of the structure before the call, which is 8
                // bytes for its two ints.
                info.Size = Marshal.SizeOf(typeof(NativeMethods.InitCommonControlsInfo));
                info.Flags = 1028;
                NativeMethods.InitCommonControlsEx(info);
            }
            base.CreateHandle();
        }

        /// <summary>
        /// Fixes the native window class and builds the style by OR-ing several constant masks onto
        /// one base value.
        /// </summary>
        protected override CreateParams CreateParams {
            get {
                CreateParams createParams = base.CreateParams;
                createParams.ClassName = "ToolBarWindow32";
                createParams.Style = 1442840576;
                createParams.Style |= 76;
                createParams.Style |= 9728;
                return createParams;
            }
        }

        /// <summary>
        /// Rebuilds every band each time a handle is created, including after RecreateHandle.
        /// Events are detached first so that the Attach at the end leaves each bar with exactly one
        /// subscription to each handler. Detaching also keeps the band changes made here from
        /// re-entering those handlers.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e) {
            base.OnHandleCreated(e);
            DetachCommandBarEvents();
            BeginUpdate();
            // bandIndex counts only CommandBar entries, while CreateBandInfo receives the list
            // index. With a ContextCommandBar at list index 0 and a toolbar at index 1, the
            // toolbar is inserted as band 0 with command id 60161.
            int bandIndex = 0;
            for (int index = 0; index < commandBars.Count; index++) {
                CommandBar commandBar = commandBars[index] as CommandBar;
                if (commandBar != null) {
                    NativeMethods.NativeMenuItemInfo info = CreateBandInfo(index);
                    NativeMethods.SendMessage(Handle, 1034, bandIndex, ref info);
                    bandIndex++;
                }
            }
            // The height is refreshed once after all bands are in, while redraw is still
            // suspended.
            UpdateHeight();
            EndUpdate();
            AttachCommandBarEvents();
        }

        /// <summary>
        /// The base handles the message first. For either of the two message numbers, lParam is
        /// then read as a header whose code picks the action: one code opens the chevron popup and
        /// another refreshes the host height.
        /// </summary>
        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);
            switch (m.Msg) {
            case 78:
            case 8270:
                NativeMethods.NmHeader header = (NativeMethods.NmHeader)m.GetLParam(typeof(NativeMethods.NmHeader));
                if (header.Code == -841) {
                    OnChevronPushed(ref m);
                }
                else if (header.Code == -831) {
                    UpdateHeight();
                }
                break;
            }
        }

        /// <summary>
        /// Reverses the numbering used in CreateBandInfo, so an Id of 60161 gives list index 1. The
        /// popup opens at the lower left corner of the bounds in the notification, which ckv shows
        /// relative to the host.
        /// </summary>
        private void OnChevronPushed(ref Message m) {
            NativeMethods.NativeHotItemInfo info = (NativeMethods.NativeHotItemInfo)m.GetLParam(typeof(NativeMethods.NativeHotItemInfo));
            int index = info.Id - 60160;
            // An Id that lands past the end of the list is ignored.
            if ((index < commandBars.Count) && (commandBars[index] != null)) {
                Point point = new Point(info.Bounds.Left, info.Bounds.Bottom);
                CommandBar commandBar = commandBars[index] as CommandBar;
                if (commandBar != null) {
                    commandBar.ckv(this, point);
                }
            }
        }

        /// <summary>
        /// Sends 0 before a batch of changes, and EndUpdate sends 1 after it. Each BeginUpdate here
        /// is paired with an EndUpdate in the same method.
        /// </summary>
        private void BeginUpdate() {
            NativeMethods.SendMessage(Handle, 11, 0, 0);
        }

        private void EndUpdate() {
            NativeMethods.SendMessage(Handle, 11, 1, 0);
        }

        /// <summary>
        /// Looks for the band whose child handle equals the given bar's handle and sets its height,
        /// minimum height and maximum height to the bar's current height. The walk counts only
        /// CommandBar entries, matching the band order built in OnHandleCreated. Nothing happens
        /// before the host has a handle, because OnHandleCreated sizes every band then.
        /// </summary>
        private void UpdateBandSize(CommandBar commandBar) {
            if (IsHandleCreated) {
                BeginUpdate();
                int bandIndex = 0;
                for (int index = 0; index < commandBars.Count; index++) {
                    CommandBar bar = commandBars[index] as CommandBar;
                    if (bar != null) {
                        // info is filled by the first send, and only its height fields change
                        // before it is sent back for the matching band.
                        NativeMethods.NativeMenuItemInfo info = new NativeMethods.NativeMenuItemInfo();
                        info.Size = Marshal.SizeOf(typeof(NativeMethods.NativeMenuItemInfo));
                        info.Mask = 885;
                        NativeMethods.SendMessage(Handle, 1029, bandIndex, ref info);
                        if (commandBar.Handle == info.Handle) {
                            info.Height = commandBar.Height;
                            info.MinHeight = commandBar.Height;
                            info.MaxHeight = commandBar.Height;
                            NativeMethods.SendMessage(Handle, 1030, bandIndex, ref info);
                        }
                        bandIndex++;
                    }
                }
                UpdateHeight();
                EndUpdate();
            }
        }

        /// <summary>
        /// Adds one pixel to the height the native window reports, so a reported 26 gives a Height
        /// of 27.
        /// </summary>
        private void UpdateHeight() {
            int height = NativeMethods.SendMessage(Handle, 1051, 0, 0);
            Height = height + 1;
        }

        /// <summary>
        /// Describes the bar at a list index for insertion. The command id is 60160 plus that
        /// index, and text is included only when the bar's text is non-empty. The bar's height
        /// becomes a fixed height and its width a minimum width. Each group of fields is switched
        /// on by OR-ing a bit into Mask next to the line that sets it.
        /// </summary>
        private NativeMethods.NativeMenuItemInfo CreateBandInfo(int index) {
            CommandBar commandBar = (CommandBar)commandBars[index];
            NativeMethods.NativeMenuItemInfo info = new NativeMethods.NativeMenuItemInfo();
            info.Size = Marshal.SizeOf(typeof(NativeMethods.NativeMenuItemInfo));
            info.Mask = 0;
            info.State = 0;
            info.Id = 0;
            info.Data = 0;
            info.Bitmap = IntPtr.Zero;
            info.Padding = 0;
            info.Reserved = 0;
            info.Mask |= 256;
            info.Command = 60160 + index;
            if ((commandBar.Text != null) && (commandBar.Text.Length != 0)) {
                info.Mask |= 4;
                info.Text4 = Marshal.StringToHGlobalUni(commandBar.Text);
                // TextLength counts UTF-16 characters, matching the Unicode copy made on the line
                // above.
                info.TextLength = (commandBar.Text == null ? 0 : commandBar.Text.Length);
            }
            info.Mask |= 1;
            info.Style = 164;
            info.Style |= 1;
            info.Style |= 512;
            info.Mask |= 16;
            // Reading the bar's Handle creates the bar's window if it doesn't exist yet, and
            // CommandBar.CreateParams then parents that window to this host.
            info.Handle = commandBar.Handle;
            info.Mask |= 32;
            info.Height = commandBar.Height;
            info.Checked2 = 0;
            info.Index = 0;
            info.MinHeight = commandBar.Height;
            info.MaxHeight = commandBar.Height;
            info.Mask |= 64;
            info.Width = commandBar.Width;
            info.Mask |= 512;
            info.MinWidth = commandBar.Width;
            return info;
        }

        /// <summary>
        /// Recreating runs the full rebuild in OnHandleCreated. Without a handle nothing happens
        /// now, and the bands are built when the handle is first created.
        /// </summary>
        internal void RecreateIfCreated() {
            if (IsHandleCreated) {
                RecreateHandle();
            }
        }

        #region Command bar event handlers

        /// <summary>
        /// A bar whose handle appears later gets its band resized to the bar's size. Handlers are
        /// detached during the update so that the changes it causes don't call back into these
        /// handlers.
        /// </summary>
        private void CommandBar_HandleCreated(object sender, EventArgs e) {
            DetachCommandBarEvents();
            CommandBar commandBar = (CommandBar)sender;
            UpdateBandSize(commandBar);
            AttachCommandBarEvents();
        }

        /// <summary>
        /// Refreshes band sizes when a bar's text changes. Unlike the other two handlers, it runs
        /// the update with events still attached.
        /// </summary>
        private void CommandBar_TextChanged(object sender, EventArgs e) {
            CommandBar commandBar = (CommandBar)sender;
            UpdateBandSize(commandBar);
        }

        private void CommandBar_Resize(object sender, EventArgs e) {
            DetachCommandBarEvents();
            CommandBar commandBar = (CommandBar)sender;
            UpdateBandSize(commandBar);
            AttachCommandBarEvents();
        }

        /// <summary>
        /// Subscribes three handlers on every CommandBar in the list. Adding a handler twice would
        /// make it run twice, which is why each caller detaches first.
        /// </summary>
        private void AttachCommandBarEvents() {
            for (int index = 0; index < ((ICollection)CommandBars).Count; index++) {
                CommandBar commandBar = CommandBars[index] as CommandBar;
                if (commandBar != null) {
                    commandBar.HandleCreated += new EventHandler(CommandBar_HandleCreated);
                    commandBar.TextChanged += new EventHandler(CommandBar_TextChanged);
                    commandBar.Resize += new EventHandler(CommandBar_Resize);
                }
            }
        }

        /// <summary>
        /// Removing a handler that isn't subscribed has no effect, so this can run on bars that
        /// were never attached.
        /// </summary>
        private void DetachCommandBarEvents() {
            for (int index = 0; index < ((ICollection)CommandBars).Count; index++) {
                CommandBar commandBar = CommandBars[index] as CommandBar;
                if (commandBar != null) {
                    commandBar.HandleCreated -= new EventHandler(CommandBar_HandleCreated);
                    commandBar.TextChanged -= new EventHandler(CommandBar_TextChanged);
                    commandBar.Resize -= new EventHandler(CommandBar_Resize);
                }
            }
        }

        #endregion

        /// <summary>
        /// Collection behind CommandBars. Adding or removing a CommandBar recreates the host's
        /// handle when it exists, so the band layout follows list order. ContextCommandBar entries
        /// are stored and can be found by identifier, but they never change the host.
        /// </summary>
        private sealed class CommandBarList : Reflector.ICommandBarCollection, ICollection, IEnumerable {

            private CommandBarHost host;
            private ArrayList list = new ArrayList(0);

            public CommandBarList(CommandBarHost host) {
                this.host = host;
            }

            public IEnumerator GetEnumerator() {
                return list.GetEnumerator();
            }

            public int Count {
                get {
                    return list.Count;
                }
            }

            public bool IsSynchronized {
                get {
                    return false;
                }
            }

            /// <summary>
            /// Throws NotSupportedException, so code that locks on ICollection.SyncRoot can't be
            /// used with this list.
            /// </summary>
            public object SyncRoot {
                get {
                    throw new NotSupportedException();
                }
            }

            public void CopyTo(Array array, int index) {
                list.CopyTo(array, index);
            }

            /// <summary>
            /// Returns the new index, or -1 when the instance is already present, in which case
            /// nothing changes. Presence is tested with ArrayList.Contains, which uses Equals.
            /// </summary>
            public int Add(Reflector.ICommandBar commandBar) {
                if (!Contains(commandBar)) {
                    int index = list.Add(commandBar);
                    CommandBar bar = commandBar as CommandBar;
                    if (bar != null) {
                        host.RecreateIfCreated();
                    }
                    return index;
                }
                return -1;
            }

            /// <summary>
            /// The bar is created with the host so that its window will be parented to the host.
            /// SetBarType runs clj, which does nothing until the bar has a handle.
            /// </summary>
            public Reflector.ICommandBar AddMenuBar(string identifier) {
                CommandBar commandBar = new CommandBar(host);
                commandBar.Identifier = identifier;
                commandBar.SetBarType(CommandBarKind.Menu);
                Add(commandBar);
                return commandBar;
            }

            /// <summary>
            /// Same steps as AddMenuBar, but with the toolbar kind, so clj shows item images rather
            /// than menu text.
            /// </summary>
            public Reflector.ICommandBar AddToolBar(string identifier) {
                CommandBar commandBar = new CommandBar(host);
                commandBar.Identifier = identifier;
                commandBar.SetBarType(CommandBarKind.Toolbar);
                Add(commandBar);
                return commandBar;
            }

            /// <summary>
            /// A context menu gets no host and isn't a CommandBar, so Add stores it without
            /// recreating the host window.
            /// </summary>
            public Reflector.ICommandBar AddContextMenu(string identifier) {
                ContextCommandBar contextMenu = new ContextCommandBar();
                contextMenu.Identifier = identifier;
                Add(contextMenu);
                return contextMenu;
            }

            /// <summary>
            /// ArrayList.Remove ignores a bar that isn't in the list, but a CommandBar argument
            /// still recreates the host.
            /// </summary>
            public void Remove(Reflector.ICommandBar commandBar) {
                list.Remove(commandBar);
                CommandBar bar = commandBar as CommandBar;
                if (bar != null) {
                    host.RecreateIfCreated();
                }
            }

            /// <summary>
            /// The entry is read before removal so that its type can decide whether the host must
            /// be recreated. An index outside the list throws from the indexer.
            /// </summary>
            public void RemoveAt(int index) {
                CommandBar bar = this[index] as CommandBar;
                list.RemoveAt(index);
                if (bar != null) {
                    host.RecreateIfCreated();
                }
            }

            /// <summary>
            /// Removes from the front one entry at a time, so each CommandBar removed recreates the
            /// host separately.
            /// </summary>
            public void Clear() {
                while (Count > 0) {
                    RemoveAt(0);
                }
            }

            public bool Contains(Reflector.ICommandBar commandBar) {
                return list.Contains(commandBar);
            }

            public int IndexOf(Reflector.ICommandBar commandBar) {
                return list.IndexOf(commandBar);
            }

            public Reflector.ICommandBar this[int index] {
                get {
                    return (Reflector.ICommandBar)list[index];
                }
            }

            /// <summary>
            /// Searches the bars first and then what their items contain. Returns null when nothing
            /// matches.
            /// </summary>
            public Reflector.ICommandBar this[string identifier] {
                get {
                    return FindCommandBar(this, identifier);
                }
            }

            /// <summary>
            /// Checks every entry at this level before descending, so a direct match wins over a
            /// nested one. Only entries that are ICommandBar are compared or descended into, and
            /// the first nested match in list order is returned.
            /// </summary>
            private Reflector.ICommandBar FindCommandBar(ICollection collection, string identifier) {
                foreach (object value in collection) {
                    Reflector.ICommandBar commandBar = value as Reflector.ICommandBar;
                    if ((commandBar != null) && (commandBar.Identifier == identifier)) {
                        return commandBar;
                    }
                }
                foreach (object value in collection) {
                    Reflector.ICommandBar commandBar = value as Reflector.ICommandBar;
                    if (commandBar != null) {
                        Reflector.ICommandBar found = FindCommandBar(commandBar.Items, identifier);
                        if (found != null) {
                            return found;
                        }
                    }
                }
                return null;
            }
        }

        private sealed partial class CommandBar : System.Windows.Forms.Control, Reflector.ICommandBar {

            private string identifier;
            private CommandBarHost host;
            private CommandBarItemList items;
            /// <summary>
            /// Chooses between menu bar behaviour (text buttons, keyboard tracking, drop-downs) and
            /// toolbar behaviour (image buttons). It is set through SetBarType, which rebuilds the
            /// buttons.
            /// </summary>
            private CommandBarKind barKind;
            /// <summary>
            /// Created on first use by clq and shared by every drop-down and chevron popup of this
            /// bar.
            /// </summary>
            private ContextCommandBar contextMenu;
            private IntPtr hookHandle;
            private Point lastMousePoint;
            /// <summary>
            /// The index last made hot through ckr, or -1 for none.
            /// </summary>
            private int hotIndex;
            /// <summary>
            /// The index of the item whose drop-down cku has open, or -1 otherwise.
            /// </summary>
            private int trackIndex;
            private bool tracking;
            private TrackingState trackingState;
            private TrackingState nextTrackingState;
            /// <summary>
            /// Refilled by clj with the images of toolbar items; a button's image index is its
            /// position in this list.
            /// </summary>
            private ImageList imageList;

            /// <summary>
            /// Clearing items detaches each one, so the bar stops listening to their
            /// PropertyChanged events. The shared popup menu is disposed together with the bar.
            /// </summary>
            protected override void Dispose(bool disposing) {
                if (disposing) {
                    items.Clear();
                    items = null;
                    if (contextMenu != null) {
                        contextMenu.Dispose();
                        contextMenu = null;
                    }
                }
                base.Dispose(disposing);
            }

            public string Identifier {
                get {
                    return identifier;
                }
                set {
                    identifier = value;
                }
            }

            public Reflector.ICommandBarItemCollection Items {
                get {
                    return items;
                }
            }

            /// <summary>
            /// Changing the kind rebuilds the buttons at once when a handle exists. Otherwise the
            /// call to clj in clk picks the kind up later.
            /// </summary>
            public void SetBarType(CommandBarKind kind) {
                barKind = kind;
                clj();
            }

            public CommandBarKind GetBarType() {
                return barKind;
            }

            protected override Size DefaultSize {
                get {
                    return new Size(0, 0);
                }
            }

            /// <summary>
            /// As in the host, common controls are initialised on a first creation only, and
            /// recreations go straight to the base.
            /// </summary>
            protected override void CreateHandle() {
                if (!RecreatingHandle) {
                    NativeMethods.InitCommonControlsInfo info = new NativeMethods.InitCommonControlsInfo();
                    info.Size = Marshal.SizeOf(typeof(NativeMethods.InitCommonControlsInfo));
                    info.Flags = 1028;
                    NativeMethods.InitCommonControlsEx(info);
                }
                base.CreateHandle();
            }

            protected override CreateParams CreateParams {
                get {
                    CreateParams createParams = base.CreateParams;
                    createParams.ClassName = "ToolBarWindow32";
                    // The bar is created directly as a child of the host window, so the host's
                    // handle must already exist. Reading host.Handle here forces it to be created.
                    // The base constructor already asks for these parameters, before the host is
                    // set.
                    if (host != null) {
                        createParams.Parent = host.Handle;
                    }
                    createParams.ExStyle = 0;
                    createParams.Style = 1442840576;
                    createParams.Style |= 76;
                    createParams.Style |= 35072;
                    // Menu bars get one extra style bit on top of the toolbar bits; extended
                    // styles are cleared for both kinds.
                    if (GetBarType() == CommandBarKind.Menu) {
                        createParams.Style |= 4096;
                    }
                    return createParams;
                }
            }

            /// <summary>
            /// Once the native window exists, clk prepares it and adds the buttons. Every clj call
            /// before this point returned early.
            /// </summary>
            protected override void OnHandleCreated(EventArgs e) {
                base.OnHandleCreated(e);
                clk();
            }

            /// <summary>
            /// While idle, key messages are first matched against the key bindings of this bar's
            /// items, including items inside submenus; Space is excluded. The method returns true
            /// at that step only when a matching control was clicked. Everything after the kind
            /// check applies to menu bars only.
            /// </summary>
            public override bool PreProcessMessage(ref Message msg) {
                if ((msg.Msg == 256) || (msg.Msg == 260)) {
                    // Combines the key code from WParam with the current modifier state, so
                    // pressing Ctrl and S yields Keys.S | Keys.Control and matches a KeyBinding
                    // set to that same value.
                    Keys keys = (Keys)msg.WParam.ToInt32() | ModifierKeys;
                    if ((trackingState == TrackingState.Idle) && (keys != Keys.Space)) {
                        Reflector.ICommandBarItem[] found = items[keys];
                        if ((found.Length > 0) && PerformClick(found[0])) {
                            return true;
                        }
                    }
                }
                if (GetBarType() != CommandBarKind.Menu) {
                    return false;
                }
                // A message in this range aimed at a window other than this bar ends keyboard
                // tracking or an open drop-down.
                if ((msg.Msg >= 513) && (msg.Msg <= 522)) {
                    if ((msg.HWnd != Handle) && (trackingState != TrackingState.Idle)) {
                        cks(TrackingState.Idle, -1);
                    }
                }
                else if ((msg.Msg == 261) || (msg.Msg == 256) || (msg.Msg == 260)) {
                    Keys keyData = (Keys)msg.WParam.ToInt32() | ModifierKeys;
                    Keys keyCode = (Keys)msg.WParam.ToInt32();
                    // F10 alone, or the Menu key (Alt) with any modifiers, toggles keyboard
                    // tracking: from tracking back to idle, or from idle into tracking with item 0
                    // hot. When trackingState is Dropdown, the first branch runs only if
                    // nextTrackingState is also Dropdown; otherwise the key is swallowed with no
                    // change.
                    if ((keyData == Keys.F10) || (keyCode == Keys.Menu)) {
                        if ((trackingState == TrackingState.Tracking) || (nextTrackingState == TrackingState.Dropdown)) {
                            cks(TrackingState.Idle, 0);
                        }
                        else if (trackingState == TrackingState.Idle) {
                            cks(TrackingState.Tracking, 0);
                        }
                        return true;
                    }
                    // Remaining key-down messages go to menu navigation; the third message number
                    // is used only for the toggle above.
                    if ((msg.Msg == 256) || (msg.Msg == 260)) {
                        if (HandleMenuKey(ref msg)) {
                            return true;
                        }
                    }
                }
                return base.PreProcessMessage(ref msg);
            }

            /// <summary>
            /// A single left click over a valid button of a menu bar opens that item's drop-down or
            /// clicks it, and the base handler is skipped. Double clicks, other buttons and
            /// toolbars go to the base.
            /// </summary>
            protected override void OnMouseDown(MouseEventArgs e) {
                if ((GetBarType() == CommandBarKind.Menu) && (e.Button == MouseButtons.Left) && (e.Clicks == 1)) {
                    Point point = new Point(e.X, e.Y);
                    int index = HitTest(point);
                    if (IsValidIndex(index)) {
                        cku(index);
                        return;
                    }
                }
                base.OnMouseDown(e);
            }

            /// <summary>
            /// While tracking, moving onto a button makes it hot. The comparison with
            /// lastMousePoint ignores a move reported at the point recorded before tracking began,
            /// since that point is updated only while not tracking.
            /// </summary>
            protected override void OnMouseMove(MouseEventArgs e) {
                if (GetBarType() == CommandBarKind.Menu) {
                    Point point = new Point(e.X, e.Y);
                    if (trackingState == TrackingState.Tracking) {
                        int index = HitTest(point);
                        if (IsValidIndex(index) && (point != lastMousePoint)) {
                            ckr(index);
                        }
                        return;
                    }
                    lastMousePoint = point;
                }
                base.OnMouseMove(e);
            }

            /// <summary>
            /// Keyboard navigation for the menu bar. With a hot item, Left and Right move to the
            /// previous or next visible item with wrap-around, and Up, Down or Enter open that
            /// item; Escape leaves tracking. Letters and digits are tried as mnemonics while
            /// tracking or with Alt held. Any key left unhandled returns the bar to idle and
            /// reports false, so normal processing continues.
            /// </summary>
            private bool HandleMenuKey(ref Message msg) {
                Keys keys = (Keys)msg.WParam.ToInt32() | ModifierKeys;
                if (trackingState == TrackingState.Tracking) {
                    int hotItem = GetHotItem();
                    if (hotItem != -1) {
                        if (keys == Keys.Left) {
                            ckr(GetPreviousVisibleIndex(hotItem));
                            return true;
                        }
                        if (keys == Keys.Right) {
                            ckr(GetNextVisibleIndex(hotItem));
                            return true;
                        }
                        if ((keys == Keys.Up) || (keys == Keys.Down) || (keys == Keys.Enter)) {
                            cku(hotItem);
                            return true;
                        }
                    }
                    if (keys == Keys.Escape) {
                        cks(TrackingState.Idle, -1);
                        return true;
                    }
                }
                // 262144 is the value of Keys.Alt in the Keys enumeration.
                bool alt = (((int)keys & 262144) != 0);
                if ((trackingState == TrackingState.Tracking) || alt) {
                    // Masking with 65535 drops the modifier bits and keeps the key code. For
                    // letters and top-row digits the Keys value equals the upper-case character
                    // code: Keys.F is 70, which is 'F'.
                    Keys keyCode = keys & (Keys)65535;
                    char character = (char)((int)keyCode);
                    if (char.IsDigit(character) || char.IsLetter(character)) {
                        if (HandleMnemonic(keyCode)) {
                            return true;
                        }
                        // While tracking without Alt, an unmatched letter or digit beeps and is
                        // swallowed, so it doesn't reach the focused control. With Alt held, it
                        // falls through to the idle reset below.
                        if ((trackingState == TrackingState.Tracking) && (!alt)) {
                            NativeMethods.MessageBeep(0);
                            return true;
                        }
                    }
                }
                if (trackingState != TrackingState.Idle) {
                    cks(TrackingState.Idle, -1);
                }
                return false;
            }

            /// <summary>
            /// Opens the first visible, enabled item whose mnemonic matches, so for "&amp;File"
            /// pressing F matches. Returns false when nothing matches, leaving the caller to decide
            /// what happens next.
            /// </summary>
            private bool HandleMnemonic(Keys keyCode) {
                char character = (char)(int)keyCode;
                Reflector.ICommandBarItem[] found = items[character];
                if (found.Length > 0) {
                    int index = items.IndexOf(found[0]);
                    cku(index);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Checks the index against the native button count rather than items.Count; clj keeps
            /// the two equal by adding one button per item.
            /// </summary>
            private bool IsValidIndex(int index) {
                int count = NativeMethods.SendMessage(Handle, 1048, 0, 0);
                if (index >= 0) {
                    return index < count;
                }
                return false;
            }

            /// <summary>
            /// Asks the native window which button lies under a client point. A positive result
            /// counts only if the point is also inside the bar's own rectangle on screen, otherwise
            /// -1 is returned. Other results come back unchanged, and IsValidIndex rejects
            /// negatives.
            /// </summary>
            private int HitTest(Point point) {
                NativeMethods.NativePoint nativePoint = new NativeMethods.NativePoint();
                nativePoint.X = point.X;
                nativePoint.Y = point.Y;
                int index = NativeMethods.SendMessage(Handle, 1093, 0, ref nativePoint);
                if (index > 0) {
                    point = PointToScreen(point);
                    Rectangle bounds = RectangleToScreen(new Rectangle(0, 0, Width, Height));
                    if (!(bounds.Contains(point))) {
                        return -1;
                    }
                }
                return index;
            }

            /// <summary>
            /// Walks forward with wrap-around to the next visible item, so with 4 buttons index 3
            /// gives 0. If no other item is visible, the walk comes back to index and returns it. A
            /// negative index throws, and the native count must be above zero or the modulo divides
            /// by zero.
            /// </summary>
            private int GetNextVisibleIndex(int index) {
                if (index < 0) {
                    throw new System.ArgumentOutOfRangeException();
                }
                int count = NativeMethods.SendMessage(Handle, 1048, 0, 0);
                int next = index;
                do {
                    next = (next + 1) % count;
                }
                while ((next != index) && !items[next].Visible);
                return next;
            }

            /// <summary>
            /// The same walk backwards. Adding count before the modulo keeps the value
            /// non-negative, so index 0 with 4 buttons gives (0 + 4 - 1) % 4 = 3.
            /// </summary>
            private int GetPreviousVisibleIndex(int index) {
                if (index < 0) {
                    throw new System.ArgumentOutOfRangeException();
                }
                int count = NativeMethods.SendMessage(Handle, 1048, 0, 0);
                int previous = index;
                do {
                    previous = (previous + count - 1) % count;
                }
                while ((previous != index) && !items[previous].Visible);
                return previous;
            }

            /// <summary>
            /// Returns the native hot button index; HandleMenuKey treats -1 as no hot item.
            /// </summary>
            private int GetHotItem() {
                return NativeMethods.SendMessage(Handle, 1095, 0, 0);
            }

            /// <summary>
            /// After base processing, lParam headers are routed by code to clc, cle, cld and cla,
            /// and one code is answered with 1 directly. Of the two other message numbers, one goes
            /// to clb. The other carries a command id in the low 16 bits of WParam, which clj set
            /// to the item's index, so it clicks items[index].
            /// </summary>
            protected override void WndProc(ref Message m) {
                base.WndProc(ref m);
                switch (m.Msg) {
                case 78:
                case 8270:
                    NativeMethods.NmHeader header = (NativeMethods.NmHeader)m.GetLParam(typeof(NativeMethods.NmHeader));
                    switch (header.Code) {
                    case -710:
                        clc(ref m);
                        break;
                    case -706:
                        m.Result = new IntPtr(1);
                        break;
                    case -530:
                        cle(ref m);
                        break;
                    case -520:
                        cld(ref m);
                        break;
                    case -12:
                        cla(ref m);
                        break;
                    }
                    break;
                case 288:
                    clb(ref m);
                    break;
                case 8465:
                    int index = m.WParam.ToInt32() & 65535;
                    PerformClick(items[index]);
                    base.WndProc(ref m);
                    ResetMouseEventArgs();
                    break;
                }
            }

            /// <summary>
            /// The popup must use the bar's font too. clj then rebuilds the buttons so that
            /// UpdateSize measures with the new font.
            /// </summary>
            protected override void OnFontChanged(EventArgs e) {
                base.OnFontChanged(e);
                clq().Font = Font;
                clj();
            }

            /// <summary>
            /// Pending window messages are processed first. Only CommandBarControl items, such as
            /// buttons, check boxes and combo boxes, are clicked. A disabled control ignores
            /// PerformClick, but this method still returns true. Submenus and separators return
            /// false.
            /// </summary>
            private bool PerformClick(Reflector.ICommandBarItem item) {
                System.Windows.Forms.Application.DoEvents();
                CommandBarControl control = item as CommandBarControl;
                if (control != null) {
                    control.PerformClick();
                    return true;
                }
                return false;
            }

            private void BeginUpdate() {
                NativeMethods.SendMessage(Handle, 11, 0, 0);
            }

            private void EndUpdate() {
                NativeMethods.SendMessage(Handle, 11, 1, 0);
            }

            /// <summary>
            /// Computes the bar's size from its native buttons. For a menu bar, every button's
            /// height is first set to the largest of the font height and each item's measured text
            /// height. The widths of all buttons are then summed, and the tallest button or combo
            /// box gives the height: buttons 40, 50 and 60 wide and 20 high give 150 by 20. Combo
            /// boxes are moved onto their buttons along the way.
            /// </summary>
            private void UpdateSize() {
                if (barKind == CommandBarKind.Menu) {
                    int height = Font.Height;
                    Graphics graphics = CreateGraphics();
                    try {
                        TextMeasurer measurer = new TextMeasurer(graphics);
                        try {
                            foreach (CommandBarItemBase item in items) {
                                Size textSize = measurer.MeasureText(item.Text, Font);
                                if (height < textSize.Height) {
                                    height = textSize.Height;
                                }
                            }
                        }
                        finally {
                            // The measurer releases the device context before the Graphics that
                            // lent it is disposed; the nesting of the two finally blocks keeps
                            // that order.
                            if (measurer != null) {
                                ((IDisposable)measurer).Dispose();
                            }
                        }
                    }
                    finally {
                        if (graphics != null) {
                            ((IDisposable)graphics).Dispose();
                        }
                    }
                    // The height goes in the high 16 bits and 65535 fills the low 16 bits, so a
                    // height of 18 gives 18 * 65536 + 65535 = 1245183.
                    NativeMethods.SendMessage(Handle, 1056, 0, (height << 16) | 65535);
                }
                Size size = new Size(0, 0);
                for (int index = 0; index < items.Count; index++) {
                    NativeMethods.NativeRect rect = new NativeMethods.NativeRect();
                    NativeMethods.SendMessage(Handle, 1075, index, ref rect);
                    int itemHeight = rect.Bottom - rect.Top;
                    if (itemHeight > size.Height) {
                        size.Height = itemHeight;
                    }
                    size.Width += rect.Right - rect.Left;
                    Reflector.ICommandBarComboBox comboBox = items[index] as Reflector.ICommandBarComboBox;
                    if ((comboBox != null) && (comboBox.ComboBox != null)) {
                        if (comboBox.ComboBox.Height > size.Height) {
                            size.Height = comboBox.ComboBox.Height;
                        }
                        cln(comboBox, index);
                    }
                }
                // Setting Size raises Resize, which the host handles by resizing this bar's band.
                Size = size;
            }

            /// <summary>
            /// Every add or insert through an owned CommandBarItemList ends here. The bar starts
            /// listening to the item's PropertyChanged and rebuilds at once, so adding n items
            /// rebuilds n times.
            /// </summary>
            internal void AttachItem(Reflector.ICommandBarItem item) {
                item.PropertyChanged += new PropertyChangedEventHandler(clr);
                clj();
            }

            internal void DetachItem(Reflector.ICommandBarItem item) {
                item.PropertyChanged -= new PropertyChangedEventHandler(clr);
                clj();
            }

            /// <summary>
            /// Hot and track indexes start at -1, meaning none. Toolbar images go into 16 by 16
            /// cells at 32 bits per pixel, and the ImageList scales images to that size.
            /// </summary>
            public CommandBar(CommandBarHost host) {
                this.host = host;
                items = new CommandBarItemList(this);
                SetStyle(ControlStyles.UserPaint, false);
                TabStop = false;
                Font = SystemInformation.MenuFont;
                imageList = new ImageList();
                imageList.ColorDepth = ColorDepth.Depth32Bit;
                imageList.ImageSize = new Size(16, 16);
                hotIndex = -1;
                trackIndex = -1;
                trackingState = TrackingState.Idle;
                nextTrackingState = TrackingState.Idle;
            }

            /// <summary>
            /// Sets the button structure size and the drop-down arrow style once the native
            /// toolbar exists, then adds the buttons.
            /// </summary>
            private void clk() {
                NativeMethods.SendMessage(Handle, 1054, Marshal.SizeOf(typeof(NativeMethods.NativeBlendInfo)), 0);
                NativeMethods.SendMessage(Handle, 1108, 0, 1);
                clj();
            }

            /// <summary>
            /// Rebuilds the native buttons from the items: one button per item, its command id
            /// being the item's index. Toolbar buttons show their image, menu bar buttons their
            /// text; a combo box gets a separator as wide as itself, which it then covers.
            /// </summary>
            private void clj() {
                if (!IsHandleCreated) {
                    return;
                }
                BeginUpdate();
                // Deletes the first button until the native count reaches zero, which clears every
                // button left by the previous build.
                while (NativeMethods.SendMessage(Handle, 1048, 0, 0) > 0) {
                    NativeMethods.SendMessage(Handle, 1046, 0, 0);
                }
                // Images are cleared together with the buttons, so image indexes restart at 0 in
                // step with the new buttons.
                imageList.Images.Clear();
                for (int index = 0; index < items.Count; index++) {
                    Reflector.ICommandBarItem item = items[index];
                    NativeMethods.NativeBlendInfo button = new NativeMethods.NativeBlendInfo();
                    // The command id is the item's list index; WndProc and clc use it to look the
                    // item up.
                    button.Height = index;
                    // -2 stays for buttons without an image in imageList. Toolbar items that have
                    // an image replace it with their image index.
                    button.Width = -2;
                    // State bits: an enabled visible item gives 4, a disabled hidden item gives 8,
                    // and an enabled hidden item gives 12.
                    button.Blue = (byte)((item.Enabled ? 4 : 0) | (item.Visible ? 0 : 8));
                    button.Green = (byte)16;
                    Reflector.ICommandBarComboBox comboBox = item as Reflector.ICommandBarComboBox;
                    // Separators and combo boxes use style 1 instead of 16. A combo box's button
                    // is as wide as the combo box so the control fits over it, while a plain
                    // separator keeps width 0.
                    if ((item is CommandBarSeparator) || (comboBox != null)) {
                        button.Green = 1;
                        button.Width = (comboBox != null) ? comboBox.ComboBox.Width : 0;
                    }
                    else if ((barKind == CommandBarKind.Toolbar) && (item.Image != null)) {
                        imageList.Images.Add(item.Image);
                        // After an add, the new image is last in the list, so with two images
                        // already present the third gets index 2.
                        button.Width = imageList.Images.Count - 1;
                    }
                    NativeMethods.SendMessage(Handle, 1092, 1, ref button);
                    // Menu bar buttons receive their text through a separate send. The string
                    // lives in unmanaged memory only for that synchronous send and is freed as
                    // soon as it returns.
                    if ((barKind == CommandBarKind.Menu) && !(item is CommandBarSeparator)) {
                        NativeMethods.NativeColorInfo info = new NativeMethods.NativeColorInfo();
                        info.Left = Marshal.SizeOf(typeof(NativeMethods.NativeColorInfo));
                        info.Top = 2;
                        info.Handle = Marshal.StringToHGlobalAuto(item.Text);
                        NativeMethods.SendMessage(Handle, 1088, index, ref info);
                        Marshal.FreeHGlobal(info.Handle);
                    }
                    // The Contains check keeps a combo box from being added to Controls again on
                    // later rebuilds.
                    if ((comboBox != null) && !Controls.Contains(comboBox.ComboBox)) {
                        Controls.Add(comboBox.ComboBox);
                    }
                }
                // The image list is passed only when it holds images; otherwise a zero handle is
                // sent.
                NativeMethods.SendMessage(Handle, 1072, 0, (imageList.Images.Count > 0) ? imageList.Handle : IntPtr.Zero);
                EndUpdate();
                // The size is computed after redraw is back on, from the rebuilt buttons.
                UpdateSize();
            }

            /// <summary>
            /// Places a combo box over the button kept for it.
            /// </summary>
            private void cln(Reflector.ICommandBarComboBox comboBox, int index) {
                NativeMethods.NativeRect rect = new NativeMethods.NativeRect();
                NativeMethods.SendMessage(Handle, 1075, index, ref rect);
                // Centres the box vertically with integer division: a button from 2 to 26 with a
                // 21-pixel combo box places the box at 2 + (24 - 21) / 2 = 3.
                comboBox.ComboBox.Location = new Point(rect.Left, rect.Top + ((rect.Bottom - rect.Top - comboBox.ComboBox.Height) / 2));
            }

            private void clr(object sender, PropertyChangedEventArgs e) {
                // Any property change on any attached item rebuilds all the buttons; the property
                // name isn't checked.
                clj();
            }

            /// <summary>
            /// The pop-up menu that shows a drop-down's items or the buttons behind the chevron.
            /// </summary>
            private ContextCommandBar clq() {
                if (contextMenu == null) {
                    contextMenu = new ContextCommandBar();
                    // The font is copied only when the popup is created; OnFontChanged keeps it in
                    // step afterwards.
                    contextMenu.Font = Font;
                }
                return contextMenu;
            }

            /// <summary>
            /// -1 clears the hot button. hotIndex mirrors the last index sent.
            /// </summary>
            private void ckr(int index) {
                hotIndex = index;
                NativeMethods.SendMessage(Handle, 1096, index, 0);
            }

            /// <summary>
            /// Moves the menu bar between idle, keyboard tracking with a hot item, and an open
            /// drop-down.
            /// </summary>
            private void cks(TrackingState state, int index) {
                // For Idle the index is ignored and the hot button is cleared; any other state
                // makes index hot. nextTrackingState is reset on every transition.
                nextTrackingState = TrackingState.Idle;
                trackingState = state;
                if (state == TrackingState.Idle) {
                    ckr(-1);
                }
                else {
                    ckr(index);
                }
            }

            /// <summary>
            /// Opens the drop-down of a menu item under its button and waits until it closes.
            /// </summary>
            private void cku(int index) {
                // An item that isn't a submenu is simply clicked, and the tracking state is left
                // as it was.
                CommandBarSubMenu menu = items[index] as CommandBarSubMenu;
                if (menu == null) {
                    PerformClick(items[index]);
                    return;
                }
                cks(TrackingState.Dropdown, index);
                trackIndex = index;
                // DropDown fires before the items are copied, so its handlers can fill or change
                // menu.Items and the popup shows the result.
                menu.cnd(EventArgs.Empty);
                NativeMethods.NativeRect rect = new NativeMethods.NativeRect();
                NativeMethods.SendMessage(Handle, 1075, index, ref rect);
                // The same message is sent with 1 before the popup and with 0 after it, bracketing
                // the time the popup is open for this button.
                NativeMethods.SendMessage(Handle, 1027, index, 1);
                ContextCommandBar popup = clq();
                // The shared popup is emptied and refilled with the submenu's items. Its list has
                // no owner, so copying the items doesn't attach them to any bar.
                popup.Items.Clear();
                popup.Items.AddRange((ICollection)menu.Items);
                // Opens under the button's lower left corner, in this bar's coordinates. The lines
                // after Show reset trackIndex and the state to idle once it returns.
                popup.Show(this, new Point(rect.Left, rect.Bottom));
                NativeMethods.SendMessage(Handle, 1027, index, 0);
                trackIndex = -1;
                cks(TrackingState.Idle, -1);
            }

            /// <summary>
            /// The chevron shows the buttons that don't fit on the bar in a pop-up menu.
            /// </summary>
            public void ckv(CommandBarHost host, Point point) {
                // Collects each button whose right edge lies past the client width. With a
                // 200-pixel client width and buttons ending at 180 and 230, only the second goes
                // into the popup, which is shown relative to the host.
                ContextCommandBar popup = clq();
                popup.Items.Clear();
                for (int index = 0; index < items.Count; index++) {
                    NativeMethods.NativeRect rect = new NativeMethods.NativeRect();
                    NativeMethods.SendMessage(Handle, 1075, index, ref rect);
                    if (rect.Right > ClientSize.Width) {
                        popup.Items.Add(items[index]);
                    }
                }
                popup.Show(host, point);
            }

            /// <summary>
            /// A drop-down arrow was pressed (TBN_DROPDOWN): its menu opens.
            /// </summary>
            private void clc(ref Message m) {
                NativeMethods.NativeNotifyHotInfo info = (NativeMethods.NativeNotifyHotInfo)m.GetLParam(typeof(NativeMethods.NativeNotifyHotInfo));
                // The notification's Id is the item's list index set in clj. The zero result is
                // set only after cku returns.
                cku(info.Id);
                m.Result = IntPtr.Zero;
            }

            /// <summary>
            /// A tool tip asks for its text (TTN_NEEDTEXTW): the item's text and shortcut.
            /// </summary>
            private void cle(ref Message m) {
                NativeMethods.NativeTextInfo info = (NativeMethods.NativeTextInfo)m.GetLParam(typeof(NativeMethods.NativeTextInfo));
                // Writes the text back into the caller's structure at LParam; passing false means
                // the old contents aren't freed first.
                info.Text3 = GetToolTipText(info.Header.IdFrom);
                Marshal.StructureToPtr(info, m.LParam, false);
            }

            /// <summary>
            /// The same request in its ANSI form (TTN_NEEDTEXTA).
            /// </summary>
            private void cld(ref Message m) {
                NativeMethods.NativeTextNotifyInfo info = (NativeMethods.NativeTextNotifyInfo)m.GetLParam(typeof(NativeMethods.NativeTextNotifyInfo));
                // Same as cle, but with the structure whose 80-character field marshals as ANSI.
                info.Text2 = GetToolTipText(info.Header.IdFrom);
                Marshal.StructureToPtr(info, m.LParam, false);
            }

            /// <summary>
            /// Ids outside the item range give an empty tip. Ampersands are removed, so "&amp;Open"
            /// shows as "Open", and a button with a key binding gets " (", the key text and ")"
            /// appended. Text longer than 79 characters is cut to 79, leaving room for the
            /// terminator in the 80-character field.
            /// </summary>
            private string GetToolTipText(int index) {
                if ((index < 0) || (index >= items.Count)) {
                    return string.Empty;
                }
                string text = items[index].Text.Replace("&", string.Empty);
                Reflector.ICommandBarButton button = items[index] as Reflector.ICommandBarButton;
                if ((button != null) && (button.KeyBinding != Keys.None)) {
                    text += " (" + ExceptionSink.GetKeysText(button.KeyBinding) + ")";
                }
                return (text.Length > 79) ? text.Substring(0, 79) : text;
            }

            /// <summary>
            /// Custom draw (NM_CUSTOMDRAW): the native toolbar draws the buttons itself.
            /// </summary>
            private void cla(ref Message m) {
                m.Result = IntPtr.Zero;
            }

            /// <summary>
            /// A key pressed while a menu is open (WM_MENUCHAR): a matching mnemonic of the bar
            /// closes the open menu and opens its own.
            /// </summary>
            private void clb(ref Message m) {
                // The low 16 bits of WParam hold the character. It is upper-cased with the
                // invariant culture to match the mnemonic lookup, which upper-cases item text the
                // same way.
                Keys keyCode = (Keys)char.ToUpper((char)(m.WParam.ToInt32() & 65535), System.Globalization.CultureInfo.InvariantCulture);
                // On a match the result is 1 << 16, which is 65536: a 1 in the high word and 0 in
                // the low word. Otherwise the result is zero.
                m.Result = HandleMnemonic(keyCode) ? new IntPtr(1 << 16) : IntPtr.Zero;
            }

            internal enum TrackingState : int {
                Idle = 0,
                Tracking = 1,
                Dropdown = 2,
            }
        }

        private sealed partial class ContextCommandBar : System.Windows.Forms.ContextMenu, Reflector.ICommandBar {

            private string identifier;

            public string Identifier {
                get {
                    return identifier;
                }
                set {
                    identifier = value;
                }
            }

            /// <summary>
            /// The list has no owner bar, so changes to it reach the menu entries only when the
            /// menu next pops up or its font is set.
            /// </summary>
            public Reflector.ICommandBarItemCollection Items {
                get {
                    return items;
                }
            }

            /// <summary>
            /// The entries are removed and disposed before the base dispose, and the base dispose
            /// runs even if that step throws.
            /// </summary>
            protected override void Dispose(bool disposing) {
                try {
                    if (disposing) {
                        clz();
                    }
                }
                finally {
                    base.Dispose(disposing);
                }
            }

            protected override void OnPopup(EventArgs e) {
                base.OnPopup(e);
                cma();
            }

            /// <summary>
            /// Keys routed to the menu are matched against the key bindings of its items, searching
            /// submenus too. The first match that is a control is clicked; any other key goes to
            /// the base.
            /// </summary>
            protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
                Reflector.ICommandBarItem[] found = items[keyData];
                if (found.Length != 0) {
                    CommandBarControl control = found[0] as CommandBarControl;
                    if (control != null) {
                        control.PerformClick();
                        return true;
                    }
                }
                return base.ProcessCmdKey(ref msg, keyData);
            }

            /// <summary>
            /// Stores the font and rebuilds the entries at once so they measure with it. The
            /// property has no getter.
            /// </summary>
            internal Font Font {
                set {
                    font = value;
                    cma();
                }
            }

            /// <summary>
            /// ContextMenuItem.OnSelect sets this to the entry selected last.
            /// </summary>
            internal void SetParentMenu(Menu menu) {
                parentMenu = menu;
            }

            internal Menu GetParentMenu() {
                return parentMenu;
            }

            /// <summary>
            /// Starts at 16 by 16 and grows in each dimension to the largest image, so images of
            /// 16x16 and 24x20 give 24 by 20. Items without images never shrink the size.
            /// </summary>
            private static Size GetImageSize(Reflector.ICommandBarItemCollection items) {
                Size size = new Size(16, 16);
                for (int index = 0; index < ((ICollection)items).Count; index++) {
                    Image image = items[index].Image;
                    if (image != null) {
                        if (image.Width > size.Width) {
                            size.Width = image.Width;
                        }
                        if (image.Height > size.Height) {
                            size.Height = image.Height;
                        }
                    }
                }
                return size;
            }

            /// <summary>
            /// The items have no owner, so PropertyChanged on them doesn't rebuild this menu.
            /// </summary>
            private CommandBarItemList items = new CommandBarItemList();
            private Font font = SystemInformation.MenuFont;
            private Menu parentMenu = null;
            private bool needsRebuild = true;

            /// <summary>
            /// Removes each entry before disposing it, working from the front until none remain.
            /// </summary>
            private void clz() {
                while (MenuItems.Count > 0) {
                    MenuItem menuItem = MenuItems[0];
                    MenuItems.RemoveAt(0);
                    menuItem.Dispose();
                }
            }

            /// <summary>
            /// Rebuilds the menu entries from the items each time the menu opens, so they show
            /// the items' current text and state.
            /// </summary>
            private void cma() {
                clz();
                // One image size applies to the whole level, so every entry places its text column
                // at the same offset.
                Size imageSize = GetImageSize(items);
                bool hasImages = false;
                foreach (Reflector.ICommandBarItem item in items) {
                    // True when any item at this level has an image.
                    hasImages |= (item.Image != null);
                }
                foreach (Reflector.ICommandBarItem item in items) {
                    MenuItems.Add(new ContextMenuItem(item, imageSize, font, hasImages));
                }
                needsRebuild = false;
            }

            public ContextCommandBar() {
            }

            internal sealed partial class ContextMenuItem : System.Windows.Forms.MenuItem {

                private Reflector.ICommandBarItem item;
                private Size imageSize;
                private Font font;
                private bool hasImages;

                /// <summary>
                /// Takes the item's state at once, including entries for any submenu items.
                /// </summary>
                public ContextMenuItem(Reflector.ICommandBarItem item, Size imageSize, Font font, bool hasImages) {
                    this.item = item;
                    this.imageSize = imageSize;
                    this.font = font;
                    this.hasImages = hasImages;
                    cqt();
                }

                /// <summary>
                /// For a submenu, DropDown fires first, then the base, and then cqt re-reads the
                /// item so the entries reflect whatever the handlers changed.
                /// </summary>
                protected override void OnPopup(EventArgs e) {
                    CommandBarSubMenu subMenu = item as CommandBarSubMenu;
                    if (subMenu != null) {
                        subMenu.cnd(EventArgs.Empty);
                    }
                    base.OnPopup(e);
                    cqt();
                }

                /// <summary>
                /// After the base raises Click, pending messages are processed and the wrapped
                /// control is clicked. A check box toggles its Checked value at this point, and a
                /// disabled control does nothing.
                /// </summary>
                protected override void OnClick(EventArgs e) {
                    base.OnClick(e);
                    System.Windows.Forms.Application.DoEvents();
                    CommandBarControl control = item as CommandBarControl;
                    if (control != null) {
                        control.PerformClick();
                    }
                }

                /// <summary>
                /// The entry must sit in a ContextCommandBar: GetContextMenu returns the
                /// ContextMenu containing it, and anything else throws NotSupportedException. The
                /// selected entry is then recorded as the popup's parent menu.
                /// </summary>
                protected override void OnSelect(EventArgs e) {
                    ContextCommandBar contextMenu = GetContextMenu() as ContextCommandBar;
                    if (contextMenu == null) {
                        throw new NotSupportedException();
                    }
                    contextMenu.SetParentMenu(this);
                    base.OnSelect(e);
                }

                /// <summary>
                /// Takes the item's text and state; a submenu also gets an entry for each of its
                /// items.
                /// </summary>
                private void cqt() {
                    Text = item.Text;
                    Enabled = item.Enabled;
                    Visible = item.Visible;
                    // Owner drawing makes WinForms call OnMeasureItem and OnDrawItem for this
                    // entry.
                    OwnerDraw = true;
                    Reflector.ICommandBarMenu menu = item as Reflector.ICommandBarMenu;
                    if (menu != null) {
                        // Old submenu entries are cleared and rebuilt. Each level computes its
                        // image size from its own items, while font and hasImages are passed down
                        // unchanged.
                        MenuItems.Clear();
                        Size subImageSize = GetImageSize(menu.Items);
                        foreach (Reflector.ICommandBarItem subItem in menu.Items) {
                            MenuItems.Add(new ContextMenuItem(subItem, subImageSize, font, hasImages));
                        }
                    }
                }

                /// <summary>
                /// Versions before 5.1 always report false. Otherwise a system parameter is read
                /// into flatMenu, and any non-zero value counts as true.
                /// </summary>
                private bool IsFlatMenu() {
                    if (Environment.OSVersion.Version < new Version(5, 1, 0, 0)) {
                        return false;
                    }
                    int flatMenu = 0;
                    NativeMethods.SystemParametersInfo(4130, 0, ref flatMenu, 0);
                    return (flatMenu != 0);
                }

                /// <summary>
                /// Separators are half the system menu height and have no width. Other entries add
                /// fixed padding, the text width and the image height.
                /// </summary>
                protected override void OnMeasureItem(MeasureItemEventArgs e) {
                    base.OnMeasureItem(e);
                    Graphics graphics = e.Graphics;
                    if (item is CommandBarSeparator) {
                        e.ItemWidth = 0;
                        e.ItemHeight = SystemInformation.MenuHeight / 2;
                        return;
                    }
                    Size size = new Size(0, 0);
                    // The padding is 3 + w + 3 + 3 + 1 + 3 + w + 3 = 16 + 2 × w for image width w,
                    // which is 48 for 16-pixel images.
                    size.Width += 3 + imageSize.Width + 3 + 3 + 1 + 3 + imageSize.Width + 3;
                    size.Height += 3 + imageSize.Height + 3;
                    string text = item.Text;
                    Reflector.ICommandBarButton button = item as Reflector.ICommandBarButton;
                    if ((button != null) && (button.KeyBinding != Keys.None)) {
                        // The key text is appended directly to the item text, so the width covers
                        // both the text and its shortcut.
                        text += ExceptionSink.GetKeysText(button.KeyBinding);
                    }
                    TextMeasurer measurer = new TextMeasurer(graphics);
                    try {
                        Size textSize = measurer.MeasureText(text, font);
                        size.Width += textSize.Width;
                        // The height is the larger of image height + 6 and text height + 8, so
                        // 16-pixel images with 13-pixel text give max(22, 21) = 22.
                        textSize.Height += 8;
                        if (textSize.Height > size.Height) {
                            size.Height = textSize.Height;
                        }
                    }
                    finally {
                        if (measurer != null) {
                            ((IDisposable)measurer).Dispose();
                        }
                    }
                    e.ItemWidth = size.Width;
                    e.ItemHeight = size.Height;
                }

                /// <summary>
                /// A separator is drawn as an etched line across the middle. Other entries get the
                /// image column, the background to its right, the text and a right-aligned
                /// shortcut, with the selected and disabled flags taken from the event's state.
                /// </summary>
                protected override void OnDrawItem(DrawItemEventArgs e) {
                    base.OnDrawItem(e);
                    Graphics graphics = e.Graphics;
                    Rectangle bounds = e.Bounds;
                    bool selected = ((e.State & DrawItemState.Selected) != 0);
                    bool disabled = ((e.State & DrawItemState.Disabled) != 0);
                    if (item is CommandBarSeparator) {
                        Rectangle line = new Rectangle(bounds.X, bounds.Y + bounds.Height / 2, bounds.Width, bounds.Height);
                        ControlPaint.DrawBorder3D(graphics, line, Border3DStyle.Etched, Border3DSide.Top);
                        return;
                    }
                    DrawImageArea(graphics, bounds, selected, disabled);
                    // The image column is image width + 6 wide, 22 pixels for 16-pixel images, and
                    // the background fills the rest of the entry.
                    int offset = 6 + imageSize.Width;
                    DrawBackground(graphics, new Rectangle(bounds.X + offset, bounds.Y, bounds.Width - offset, bounds.Height), selected);
                    TextMeasurer measurer = new TextMeasurer(graphics);
                    try {
                        if ((Text != null) && (Text.Length != 0)) {
                            Size textSize = measurer.MeasureText(Text, font);
                            Point textPoint = new Point();
                            // Text starts 3 + image width + 6 pixels from the left, which is 25
                            // for 16-pixel images, and is centred vertically.
                            textPoint.X = bounds.X + 3 + imageSize.Width + 6;
                            textPoint.Y = bounds.Y + (bounds.Height - textSize.Height) / 2;
                            DrawText(measurer, Text, textPoint, selected, disabled);
                        }
                        Reflector.ICommandBarButton button = item as Reflector.ICommandBarButton;
                        if ((button != null) && (button.KeyBinding != Keys.None)) {
                            string shortcut = ExceptionSink.GetKeysText(button.KeyBinding);
                            Size shortcutSize = measurer.MeasureText(shortcut, font);
                            Point shortcutPoint = new Point();
                            // The shortcut ends 3 + image width + 3 pixels from the right edge, 22
                            // for 16-pixel images, mirroring the padding OnMeasureItem reserved.
                            shortcutPoint.X = bounds.X + bounds.Width - 3 - imageSize.Width - 3 - shortcutSize.Width;
                            shortcutPoint.Y = bounds.Y + (bounds.Height - shortcutSize.Height) / 2;
                            DrawText(measurer, shortcut, shortcutPoint, selected, disabled);
                        }
                    }
                    finally {
                        if (measurer != null) {
                            ((IDisposable)measurer).Dispose();
                        }
                    }
                }

                private void DrawBackground(Graphics graphics, Rectangle bounds, bool selected) {
                    // Uses the highlight brush when selected and the menu brush otherwise.
                    Brush brush = selected ? SystemBrushes.Highlight : SystemBrushes.Menu;
                    graphics.FillRectangle(brush, bounds);
                }

                /// <summary>
                /// Draws the glyph black on a white bitmap, makes white transparent, and uses a
                /// color map to swap black for the requested color while drawing.
                /// </summary>
                private void DrawCheckMark(Graphics graphics, Rectangle bounds, Color color) {
                    Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height);
                    Graphics bitmapGraphics = Graphics.FromImage(bitmap);
                    ControlPaint.DrawMenuGlyph(bitmapGraphics, 0, 0, bounds.Width, bounds.Height, MenuGlyph.Checkmark);
                    bitmapGraphics.Flush();
                    bitmap.MakeTransparent(Color.White);
                    ImageAttributes attributes = new ImageAttributes();
                    ColorMap colorMap = new ColorMap();
                    colorMap.OldColor = Color.Black;
                    colorMap.NewColor = color;
                    attributes.SetRemapTable(new ColorMap[] {
                        colorMap
                    });
                    graphics.DrawImage(bitmap, bounds, 0, 0, bounds.Width, bounds.Height, GraphicsUnit.Pixel, attributes);
                }

                /// <summary>
                /// Draws the image column. In flat style, the column gets the selection background,
                /// a checked item gets a highlight frame, and then either the image or a check mark
                /// is drawn. In classic style, an item without an image gets the selection
                /// background and a coloured check mark. An item with an image keeps the plain
                /// background and is sunken when checked or raised when selected.
                /// </summary>
                private void DrawImageArea(Graphics graphics, Rectangle bounds, bool selected, bool disabled) {
                    Rectangle imageArea = new Rectangle(bounds.X, bounds.Y, imageSize.Width + 6, bounds.Height);
                    Size checkSize = SystemInformation.MenuCheckSize;
                    // Centres the check mark in the column: with 16-pixel images and a 13-pixel
                    // check width, the left offset is 1 + (22 - 13) / 2 = 5.
                    Rectangle checkArea = new Rectangle(bounds.X + 1 + (imageSize.Width + 6 - checkSize.Width) / 2, bounds.Y + (bounds.Height - checkSize.Height) / 2, checkSize.Width, checkSize.Height);
                    CommandBarCheckBox checkBox = item as CommandBarCheckBox;
                    if (IsFlatMenu()) {
                        DrawBackground(graphics, imageArea, selected);
                        if ((checkBox != null) && checkBox.Checked) {
                            int height = bounds.Height - 2;
                            graphics.DrawRectangle(SystemPens.Highlight, new Rectangle(bounds.X + 1, bounds.Y + 1, imageSize.Width + 3, height - 1));
                            graphics.FillRectangle(SystemBrushes.Menu, new Rectangle(bounds.X + 2, bounds.Y + 2, imageSize.Width + 2, height - 2));
                        }
                        Image image = item.Image;
                        if (image != null) {
                            Point point = new Point(bounds.X + 3, bounds.Y + (bounds.Height - image.Height) / 2);
                            NativeMethods.DrawMenuImage(graphics, image, point, disabled);
                            return;
                        }
                        if ((checkBox != null) && checkBox.Checked) {
                            Color color = disabled ? SystemColors.GrayText : SystemColors.MenuText;
                            DrawCheckMark(graphics, checkArea, color);
                            return;
                        }
                    }
                    else {
                        Image image = item.Image;
                        if (image == null) {
                            DrawBackground(graphics, imageArea, selected);
                            if ((checkBox != null) && checkBox.Checked) {
                                // Disabled and selected gives GrayText, disabled alone gives
                                // ControlDark, selected alone gives HighlightText, and otherwise
                                // MenuText.
                                Color color = disabled ? selected ? SystemColors.GrayText : SystemColors.ControlDark : selected ? SystemColors.HighlightText : SystemColors.MenuText;
                                DrawCheckMark(graphics, checkArea, color);
                                return;
                            }
                        }
                        else {
                            DrawBackground(graphics, imageArea, false);
                            if ((checkBox != null) && checkBox.Checked) {
                                ControlPaint.DrawBorder3D(graphics, imageArea, Border3DStyle.SunkenOuter);
                            }
                            else if (selected) {
                                ControlPaint.DrawBorder3D(graphics, imageArea, Border3DStyle.RaisedInner);
                            }
                            Point point = new Point(bounds.X + 3, bounds.Y + (bounds.Height - image.Height) / 2);
                            NativeMethods.DrawMenuImage(graphics, image, point, disabled);
                        }
                    }
                }

                /// <summary>
                /// Uses the same colour rule as the check mark. In classic style, disabled
                /// unselected text first gets a ControlLightLight copy one pixel down and right,
                /// and the text is then drawn over it for an embossed look.
                /// </summary>
                private void DrawText(TextMeasurer measurer, string text, Point point, bool selected, bool disabled) {
                    Color color = disabled ? selected ? SystemColors.GrayText : SystemColors.ControlDark : selected ? SystemColors.HighlightText : SystemColors.MenuText;
                    if (!IsFlatMenu()) {
                        if (disabled && !selected) {
                            measurer.DrawText(text, new Point(point.X + 1, point.Y + 1), font, SystemColors.ControlLightLight);
                        }
                    }
                    measurer.DrawText(text, point, font, color);
                }
            }
        }

        /// <summary>
        /// Holds the items of a bar, popup or submenu. An owner CommandBar is told of each add and
        /// removal, so it tracks PropertyChanged and rebuilds. Lists without an owner, used by
        /// popups and submenus, only store the items.
        /// </summary>
        private sealed class CommandBarItemList : Reflector.ICommandBarItemCollection, ICollection, IEnumerable {

            private CommandBar owner;
            private ArrayList list;

            internal CommandBarItemList() {
                owner = null;
                list = new ArrayList(0);
            }

            internal CommandBarItemList(CommandBar owner) {
                this.owner = owner;
                list = new ArrayList(0);
            }

            public IEnumerator GetEnumerator() {
                return list.GetEnumerator();
            }

            public int Count {
                get {
                    return list.Count;
                }
            }

            public void Clear() {
                while (Count > 0) {
                    RemoveAt(0);
                }
            }

            /// <summary>
            /// Duplicates are allowed, and each add attaches the item again.
            /// </summary>
            public void Add(Reflector.ICommandBarItem item) {
                list.Add(item);
                if (owner != null) {
                    owner.AttachItem(item);
                }
            }

            public Reflector.ICommandBarSeparator AddSeparator() {
                Reflector.ICommandBarSeparator separator = new CommandBarSeparator();
                Add(separator);
                return separator;
            }

            public Reflector.ICommandBarMenu AddMenu(string identifier, string text) {
                Reflector.ICommandBarMenu menu = new CommandBarSubMenu();
                menu.Identifier = identifier;
                menu.Text = text;
                Add(menu);
                return menu;
            }

            public Reflector.ICommandBarMenu AddMenu(string identifier, string text, Image image) {
                Reflector.ICommandBarMenu menu = AddMenu(identifier, text);
                menu.Image = image;
                return menu;
            }

            /// <summary>
            /// The click handler is subscribed before Add, so it is already in place when an owning
            /// bar rebuilds.
            /// </summary>
            public Reflector.ICommandBarButton AddButton(string text, EventHandler clickHandler) {
                Reflector.ICommandBarButton button = new CommandBarButton(text);
                button.Click += clickHandler;
                Add(button);
                return button;
            }

            /// <summary>
            /// The KeyBinding set after the add raises PropertyChanged, so an owned list rebuilds
            /// the bar a second time; the Image setters in the overloads below do the same.
            /// </summary>
            public Reflector.ICommandBarButton AddButton(string text, EventHandler clickHandler, Keys keyBinding) {
                Reflector.ICommandBarButton button = AddButton(text, clickHandler);
                button.KeyBinding = keyBinding;
                return button;
            }

            public Reflector.ICommandBarButton AddButton(string text, Image image, EventHandler clickHandler) {
                Reflector.ICommandBarButton button = AddButton(text, clickHandler);
                button.Image = image;
                return button;
            }

            public Reflector.ICommandBarButton AddButton(string text, Image image, EventHandler clickHandler, Keys keyBinding) {
                Reflector.ICommandBarButton button = AddButton(text, clickHandler, keyBinding);
                button.Image = image;
                return button;
            }

            public Reflector.ICommandBarCheckBox AddCheckBox(string text) {
                Reflector.ICommandBarCheckBox checkBox = new CommandBarCheckBox(text);
                Add(checkBox);
                return checkBox;
            }

            public Reflector.ICommandBarCheckBox AddCheckBox(string text, Keys keyBinding) {
                Reflector.ICommandBarCheckBox checkBox = AddCheckBox(text);
                checkBox.KeyBinding = keyBinding;
                return checkBox;
            }

            public Reflector.ICommandBarCheckBox AddCheckBox(string text, Image image, Keys keyBinding) {
                Reflector.ICommandBarCheckBox checkBox = AddCheckBox(text, keyBinding);
                checkBox.Image = image;
                return checkBox;
            }

            public Reflector.ICommandBarCheckBox AddCheckBox(string text, Image image) {
                Reflector.ICommandBarCheckBox checkBox = AddCheckBox(text);
                checkBox.Image = image;
                return checkBox;
            }

            /// <summary>
            /// The item's constructor wires the combo box's SelectedIndexChanged; clj adds the
            /// combo box to the bar's Controls.
            /// </summary>
            public Reflector.ICommandBarComboBox AddComboBox(string text, ComboBox comboBox) {
                CommandBarComboBox item = new CommandBarComboBox(text, comboBox);
                Add(item);
                return item;
            }

            /// <summary>
            /// Every element must be a CommandBarItemBase, since foreach casts each one and throws
            /// InvalidCastException otherwise. Elements are appended and attached one at a time.
            /// </summary>
            public void AddRange(ICollection items) {
                foreach (CommandBarItemBase item in items) {
                    list.Add(item);
                    if (owner != null) {
                        owner.AttachItem(item);
                    }
                }
            }

            /// <summary>
            /// Inserting shifts later items. Because a button's command id is its index, the
            /// rebuild triggered by the attach renumbers them.
            /// </summary>
            public void Insert(int index, Reflector.ICommandBarItem item) {
                list.Insert(index, item);
                if (owner != null) {
                    owner.AttachItem(item);
                }
            }

            public Reflector.ICommandBarSeparator InsertSeparator(int index) {
                Reflector.ICommandBarSeparator separator = new CommandBarSeparator();
                Insert(index, separator);
                return separator;
            }

            public Reflector.ICommandBarButton InsertButton(int index, string text, EventHandler clickHandler) {
                Reflector.ICommandBarButton button = new CommandBarButton(text);
                button.Click += clickHandler;
                Insert(index, button);
                return button;
            }

            public Reflector.ICommandBarButton InsertButton(int index, string text, EventHandler clickHandler, Keys keyBinding) {
                Reflector.ICommandBarButton button = InsertButton(index, text, clickHandler);
                button.KeyBinding = keyBinding;
                return button;
            }

            public Reflector.ICommandBarButton InsertButton(int index, string text, Image image, EventHandler clickHandler) {
                Reflector.ICommandBarButton button = InsertButton(index, text, clickHandler);
                button.Image = image;
                return button;
            }

            public Reflector.ICommandBarButton InsertButton(int index, string text, Image image, EventHandler clickHandler, Keys keyBinding) {
                Reflector.ICommandBarButton button = InsertButton(index, text, clickHandler, keyBinding);
                button.Image = image;
                return button;
            }

            public Reflector.ICommandBarCheckBox InsertCheckBox(int index, string text) {
                Reflector.ICommandBarCheckBox checkBox = new CommandBarCheckBox(text);
                Insert(index, checkBox);
                return checkBox;
            }

            public Reflector.ICommandBarMenu InsertMenu(int index, string identifier, string text) {
                Reflector.ICommandBarMenu menu = new CommandBarSubMenu();
                menu.Identifier = identifier;
                menu.Text = text;
                Insert(index, menu);
                return menu;
            }

            /// <summary>
            /// The cast requires a CommandBarItemBase, and detaching rebuilds the owner's buttons.
            /// </summary>
            public void RemoveAt(int index) {
                CommandBarItemBase item = (CommandBarItemBase)list[index];
                list.RemoveAt(index);
                if (owner != null) {
                    owner.DetachItem(item);
                }
            }

            /// <summary>
            /// An item that isn't in the list is ignored, and nothing is detached.
            /// </summary>
            public void Remove(Reflector.ICommandBarItem item) {
                if (list.Contains(item)) {
                    list.Remove(item);
                    if (owner != null) {
                        owner.DetachItem(item);
                    }
                }
            }

            public bool Contains(Reflector.ICommandBarItem item) {
                return list.Contains(item);
            }

            public int IndexOf(Reflector.ICommandBarItem item) {
                return list.IndexOf(item);
            }

            public Reflector.ICommandBarItem this[int index] {
                get {
                    return (Reflector.ICommandBarItem)list[index];
                }
            }

            public object SyncRoot {
                get {
                    throw new NotSupportedException();
                }
            }

            public bool IsSynchronized {
                get {
                    return false;
                }
            }

            public void CopyTo(Array array, int index) {
                list.CopyTo(array, index);
            }

            /// <summary>
            /// Collects buttons at this level that are enabled, visible and bound to exactly these
            /// keys, then appends matches from each submenu recursively, so direct matches come
            /// first. Each submenu's Items must be a CommandBarItemList for the cast to succeed. A
            /// submenu's own Enabled and Visible values aren't checked.
            /// </summary>
            internal Reflector.ICommandBarItem[] this[Keys keys] {
                get {
                    ArrayList found = new ArrayList(0);
                    foreach (Reflector.ICommandBarItem item in list) {
                        Reflector.ICommandBarButton button = item as Reflector.ICommandBarButton;
                        if ((button != null) && (button.KeyBinding == keys) && button.Enabled && button.Visible) {
                            found.Add(button);
                        }
                    }
                    foreach (Reflector.ICommandBarItem item in list) {
                        Reflector.ICommandBarMenu menu = item as Reflector.ICommandBarMenu;
                        if (menu != null) {
                            CommandBarItemList subItems = (CommandBarItemList)menu.Items;
                            found.AddRange(subItems[keys]);
                        }
                    }
                    Reflector.ICommandBarItem[] result = new Reflector.ICommandBarItem[found.Count];
                    found.CopyTo(result, 0);
                    return result;
                }
            }

            /// <summary>
            /// Collects visible, enabled items containing "&amp;" followed by a character other
            /// than "&amp;" whose invariant upper case equals mnemonic, so "Save &amp;As" matches
            /// 'A'. mnemonic must already be upper case, and only this level is searched.
            /// </summary>
            internal Reflector.ICommandBarItem[] this[char mnemonic] {
                get {
                    ArrayList found = new ArrayList(0);
                    foreach (Reflector.ICommandBarItem item in list) {
                        if (item.Visible && item.Enabled) {
                            string text = item.Text;
                            for (int index = 0; index < text.Length; index++) {
                                if ((text[index] == '&') && (index + 1 < text.Length) && (text[index + 1] != '&') && (mnemonic == char.ToUpper(text[index + 1], System.Globalization.CultureInfo.InvariantCulture))) {
                                    found.Add(item);
                                }
                            }
                        }
                    }
                    Reflector.ICommandBarItem[] result = new Reflector.ICommandBarItem[found.Count];
                    found.CopyTo(result, 0);
                    return result;
                }
            }
        }

        /// <summary>
        /// Holds Win32 imports and marshalled structures; the private constructor keeps the class
        /// from being instantiated.
        /// </summary>
        private sealed class NativeMethods {

            [DllImport("comctl32.dll", EntryPoint = "InitCommonControlsEx")]
            public static extern bool InitCommonControlsEx(InitCommonControlsInfo info);
            /// <summary>
            /// The SendMessage overloads differ only in how lParam is passed: as an int, as an
            /// IntPtr, or as a ref struct that the callee reads or fills.
            /// </summary>
            [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
            public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);
            [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
            public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);
            [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
            public static extern void SendMessage(IntPtr hWnd, int msg, int wParam, ref NativeRect lParam);
            [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
            public static extern int SendMessage(IntPtr hWnd, int msg, int wParam, ref NativePoint lParam);
            [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
            public static extern void SendMessage(IntPtr hWnd, int msg, int wParam, ref NativeBlendInfo lParam);
            [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
            public static extern void SendMessage(IntPtr hWnd, int msg, int wParam, ref NativeColorInfo lParam);
            [DllImport("user32.dll", EntryPoint = "SendMessage", CharSet = CharSet.Auto)]
            public static extern void SendMessage(IntPtr hWnd, int msg, int wParam, ref NativeMenuItemInfo lParam);
            [DllImport("user32.dll", EntryPoint = "PostMessage", CharSet = CharSet.Auto)]
            public static extern IntPtr PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);
            [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern int GetCurrentThreadId();
            [DllImport("user32.dll", EntryPoint = "SetWindowsHookEx", CharSet = CharSet.Auto)]
            public static extern IntPtr SetWindowsHookEx(int hookType, HookProcedure hookProcedure, IntPtr module, int threadId);
            [DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern bool UnhookWindowsHookEx(IntPtr hook);
            [DllImport("user32.dll", EntryPoint = "CallNextHookEx", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);
            [DllImport("comctl32.dll", EntryPoint = "ImageList_DrawIndirect", CharSet = CharSet.Auto)]
            public static extern bool ImageList_DrawIndirect(ref ImageListDrawParams drawParams);
            [DllImport("comctl32.dll", EntryPoint = "DllGetVersion")]
            public static extern int DllGetVersion(ref VersionInfo version);
            [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", CharSet = CharSet.Auto)]
            public static extern int SystemParametersInfo(int action, int param, ref int value, int winIni);
            [DllImport("user32.dll", EntryPoint = "MessageBeep", ExactSpelling = true, CharSet = CharSet.Auto)]
            public static extern bool MessageBeep(int type);

            private NativeMethods() {
            }

            /// <summary>
            /// Draws a menu image at point. Enabled images are drawn unchanged. For disabled
            /// images, comctl32 below major version 6 gets a gray color matrix, and newer versions
            /// draw through ImageList_DrawIndirect on the Graphics' device context.
            /// </summary>
            public static void DrawMenuImage(Graphics graphics, Image image, Point point, bool disabled) {
                if (!disabled) {
                    Rectangle bounds = new Rectangle(point, image.Size);
                    graphics.DrawImage(image, bounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                    return;
                }
                VersionInfo version = new VersionInfo();
                version.Size = Marshal.SizeOf(typeof(VersionInfo));
                DllGetVersion(ref version);
                if (version.MajorVersion < 6) {
                    ImageAttributes attributes = new ImageAttributes();
                    Rectangle bounds = new Rectangle(point, image.Size);
                    // Each output colour channel is 0.2222 × (R + G + B) + 0.3333 × A, the same
                    // for red, green and blue, so the result is gray, and alpha becomes 0.75 × A.
                    // Opaque white gives 0.6666 + 0.3333 ≈ 1 at 0.75 alpha.
                    float[][] matrix = new float[][] {
                        new float[] {
                            0.2222f,
                            0.2222f,
                            0.2222f,
                            0f,
                            0f
                        },
                        new float[] {
                            0.2222f,
                            0.2222f,
                            0.2222f,
                            0f,
                            0f
                        },
                        new float[] {
                            0.2222f,
                            0.2222f,
                            0.2222f,
                            0f,
                            0f
                        },
                        new float[] {
                            0.3333f,
                            0.3333f,
                            0.3333f,
                            0.75f,
                            0f
                        },
                        new float[] {
                            0f,
                            0f,
                            0f,
                            0f,
                            1f
                        }
                    };
                    attributes.SetColorMatrix(new ColorMatrix(matrix));
                    graphics.DrawImage(image, bounds, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                    return;
                }
                // A one-image list holds the image at its own size and 32-bit depth so that it can
                // be drawn by index 0.
                ImageList imageList = new ImageList();
                imageList.ImageSize = image.Size;
                imageList.ColorDepth = ColorDepth.Depth32Bit;
                imageList.Images.Add(image);
                // GetHdc locks the Graphics until ReleaseHdc, so no Graphics call may come between
                // the two.
                IntPtr hdc = graphics.GetHdc();
                ImageListDrawParams drawParams = new ImageListDrawParams();
                drawParams.Size = Marshal.SizeOf(typeof(ImageListDrawParams));
                drawParams.ImageList = imageList.Handle;
                drawParams.Index = 0;
                drawParams.Hdc = hdc;
                drawParams.X = point.X;
                drawParams.Y = point.Y;
                drawParams.Cx = 0;
                drawParams.Cy = 0;
                drawParams.XBitmap = 0;
                drawParams.YBitmap = 0;
                drawParams.Blend = 1;
                drawParams.Style = 4;
                drawParams.Frame = -100;
                ImageList_DrawIndirect(ref drawParams);
                graphics.ReleaseHdc(hdc);
            }

            /// <summary>
            /// Declared as a class, so the marshaller passes a pointer to it. Pack 1 with two ints
            /// gives 8 bytes, which is also the default Size.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal sealed class InitCommonControlsInfo {

                public int Size = 8;
                public int Flags;

                public InitCommonControlsInfo() {
                }
            }

            internal struct NativeMessageInfo : IDisposable {

                public IntPtr Hwnd;
                public int Message;
                public IntPtr WParam;
                public IntPtr LParam;
                public int Time;
                public int PointX;
                public int PointY;

                public void Dispose() {
                }
            }

            internal struct NmHeader : IDisposable {

                public IntPtr HwndFrom;
                public int IdFrom;
                public int Code;

                public void Dispose() {
                }
            }

            internal struct NativeNotifyInfo : IDisposable {

                public NativeNotifyItemInfo Header;
                public IntPtr Hwnd;
                public IntPtr Parent;
                public IntPtr Menu;
                public int X;
                public int Y;
                public int Cx;
                public int Cy;
                public int Style;
                public int State;
                public NativeRect Bounds;
                public int Flags;
                public int Extra;

                public void Dispose() {
                }
            }

            internal struct NativeNotifyItemInfo : IDisposable {

                public NmHeader Header;
                public int Mask;
                public IntPtr Hwnd;
                public NativeRect Bounds;
                public int Index;
                public int Style;
                public int Data;

                public void Dispose() {
                }
            }

            internal struct NativeNotifyHotInfo : IDisposable {

                public NmHeader Header;
                public int Id;
                public NativeBlendInfo Info;
                public int Mask;
                public IntPtr Hwnd;

                public void Dispose() {
                }
            }

            internal struct NativeTextNotifyInfo : IDisposable {

                public NmHeader Header;
                public IntPtr Hwnd;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string Text2;
                public IntPtr Image2;
                public int State;

                public void Dispose() {
                }
            }

            /// <summary>
            /// CharSet.Auto makes the 80-character field marshal as Unicode on Unicode platforms,
            /// while NativeTextNotifyInfo has no CharSet and marshals its field as ANSI.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            internal struct NativeTextInfo : IDisposable {

                public NmHeader Header;
                public IntPtr Hwnd;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
                public string Text3;
                public IntPtr Image3;
                public int Flags;

                public void Dispose() {
                }
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
            internal struct NativeColorInfo : IDisposable {

                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
                public byte Red;
                public byte Green;
                public short Weight;
                public IntPtr Hwnd;
                public IntPtr Handle;
                public int Count2;

                public void Dispose() {
                }
            }

            /// <summary>
            /// Fields are laid out in order to match the native structure, and Size must hold its
            /// marshalled size before any send.
            /// </summary>
            internal struct NativeMenuItemInfo : IDisposable {

                public int Size;
                public int Mask;
                public int Style;
                public int State;
                public int Id;
                public IntPtr Text4;
                public int TextLength;
                public int Data;
                public IntPtr Handle;
                public int Checked2;
                public int Height;
                public int Width;
                public IntPtr Bitmap;
                public int Command;
                public int Index;
                public int MinHeight;
                public int MaxHeight;
                public int MinWidth;
                public int Padding;
                public int Reserved;

                public void Dispose() {
                }
            }

            internal struct ImageListDrawParams : IDisposable {

                public int Size;
                public IntPtr ImageList;
                public int Index;
                public IntPtr Hdc;
                public int X;
                public int Y;
                public int Cx;
                public int Cy;
                public int XBitmap;
                public int YBitmap;
                public int BackColor;
                public int ForeColor;
                public int Blend;
                public int RasterOp;
                public int Style;
                public int Frame;
                public int Alpha;

                public void Dispose() {
                }
            }

            internal struct NativeRect {

                public int Left;
                public int Top;
                public int Right;
                public int Bottom;
            }

            internal struct NativePoint {

                public int X;
                public int Y;
            }

            /// <summary>
            /// Pack 1 keeps the four single bytes between the ints without padding.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal struct NativeBlendInfo {

                public int Width;
                public int Height;
                public byte Blue;
                public byte Green;
                public byte Red;
                public byte Alpha;
                public int Stride;
                public int Flags;
            }

            internal delegate IntPtr HookProcedure(int code, IntPtr param1, IntPtr param2);

            internal struct NativeHotItemInfo {

                public NmHeader Header;
                public int Flags;
                public int Id;
                public int Column;
                public NativeRect Bounds;
                public int Tag;
            }

            /// <summary>
            /// Size must be filled in before DllGetVersion fills in the version numbers.
            /// </summary>
            internal struct VersionInfo {

                public int Size;
                public int MajorVersion;
                public int MinorVersion;
                public int BuildNumber;
                public int PlatformId;
            }
        }

        private sealed partial class CommandBarSubMenu : CommandBarItemBase, Reflector.ICommandBarMenu {

            private EventHandler dropDown;
            private string identifier;

            /// <summary>
            /// The event accessors are synchronized on the instance, like the other events here.
            /// </summary>
            public event EventHandler DropDown {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add {
                    dropDown += value;
                }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove {
                    dropDown -= value;
                }
            }

            public string Identifier {
                get {
                    return identifier;
                }
                set {
                    identifier = value;
                }
            }

            public Reflector.ICommandBarItemCollection Items {
                get {
                    return items;
                }
            }

            protected void OnDropDown(EventArgs e) {
                if (dropDown != null) {
                    dropDown(this, e);
                }
            }

            /// <summary>
            /// Lets CommandBar and ContextMenuItem raise DropDown, since OnDropDown is protected.
            /// </summary>
            internal void cnd(EventArgs e) {
                OnDropDown(e);
            }

            /// <summary>
            /// This list has no owner, so changes show up when the submenu is next displayed.
            /// </summary>
            private Reflector.ICommandBarItemCollection items = new CommandBarItemList();

            public CommandBarSubMenu() {
            }
        }

        /// <summary>
        /// Wraps a device context for GDI text measuring and drawing. When built from a Graphics,
        /// it takes the HDC and Dispose releases it, so the Graphics can't be used until then. When
        /// built from a raw HDC, it never releases it.
        /// </summary>
        private sealed class TextMeasurer : IDisposable {

            private Graphics graphics;
            private IntPtr hdc;

            public TextMeasurer(Graphics graphics) {
                this.graphics = graphics;
                hdc = graphics.GetHdc();
            }

            public TextMeasurer(IntPtr hdc) {
                graphics = null;
                this.hdc = hdc;
            }

            public void Dispose() {
                if (graphics != null) {
                    graphics.ReleaseHdc(hdc);
                    graphics = null;
                }
                hdc = IntPtr.Zero;
            }

            /// <summary>
            /// Selects a GDI font made from font, measures the text, then restores the old font and
            /// deletes the new one. Each call creates and deletes its own font handle.
            /// </summary>
            public Size MeasureText(string text, Font font) {
                IntPtr fontHandle = font.ToHfont();
                IntPtr oldFont = NativeTextMethods.SelectObject(hdc, fontHandle);
                Size size = GetTextSize(text);
                NativeTextMethods.SelectObject(hdc, oldFont);
                NativeTextMethods.DeleteObject(fontHandle);
                return size;
            }

            /// <summary>
            /// Draws with a transparent background in the given colour, then restores colour, mode
            /// and font in reverse order and deletes the font handle.
            /// </summary>
            public void DrawText(string text, Point point, Font font, Color color) {
                IntPtr fontHandle = font.ToHfont();
                IntPtr oldFont = NativeTextMethods.SelectObject(hdc, fontHandle);
                int oldMode = NativeTextMethods.SetBkMode(hdc, 1);
                // The int passed as the text colour is built from R, G and B with alpha 0, so its
                // high byte is zero.
                Color textColor = Color.FromArgb(0, ((int)color.R), ((int)color.G), ((int)color.B));
                int oldColor = NativeTextMethods.SetTextColor(hdc, textColor.ToArgb());
                Size size = GetTextSize(text);
                NativeTextMethods.NativeTextRect rect = new NativeTextMethods.NativeTextRect();
                rect.Left = point.X;
                rect.Top = point.Y;
                // The rectangle is exactly the measured text size, placed at point.
                rect.Right = rect.Left + size.Width;
                rect.Bottom = rect.Top + size.Height;
                NativeTextMethods.DrawText(hdc, text, text.Length, ref rect, 32);
                NativeTextMethods.SetTextColor(hdc, oldColor);
                NativeTextMethods.SetBkMode(hdc, oldMode);
                NativeTextMethods.SelectObject(hdc, oldFont);
                NativeTextMethods.DeleteObject(fontHandle);
            }

            /// <summary>
            /// The rectangle starts at zero and DrawText fills it in; its right and bottom edges
            /// are returned as the width and height.
            /// </summary>
            private Size GetTextSize(string text) {
                NativeTextMethods.NativeTextRect rect = new NativeTextMethods.NativeTextRect();
                rect.Left = 0;
                rect.Right = 0;
                rect.Top = 0;
                rect.Bottom = 0;
                NativeTextMethods.DrawText(hdc, text, text.Length, ref rect, 1056);
                return new Size(rect.Right, rect.Bottom);
            }

            internal sealed class NativeTextMethods {

                [DllImport("gdi32.dll", EntryPoint = "SetBkMode")]
                public static extern int SetBkMode(IntPtr hdc, int mode);
                [DllImport("gdi32.dll", EntryPoint = "SetTextColor")]
                public static extern int SetTextColor(IntPtr hdc, int color);
                [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
                public static extern IntPtr SelectObject(IntPtr hdc, IntPtr value);
                [DllImport("gdi32.dll", EntryPoint = "DeleteObject", ExactSpelling = true)]
                public static extern bool DeleteObject(IntPtr value);
                [DllImport("user32.dll", EntryPoint = "DrawText", CharSet = CharSet.Auto)]
                public static extern int DrawText(IntPtr hdc, string text, int length, ref NativeTextRect rect, int format);

                private NativeTextMethods() {
                }

                public struct NativeTextRect {

                    public int Left;
                    public int Top;
                    public int Right;
                    public int Bottom;
                }
            }
        }

        private sealed class CommandBarCheckBox : CommandBarButton, Reflector.ICommandBarCheckBox {

            private bool isChecked = false;

            public CommandBarCheckBox(string text) : base(text) {
            }

            /// <summary>
            /// Raises PropertyChanged only on a real change, which makes an owning bar rebuild.
            /// </summary>
            public bool Checked {
                get {
                    return isChecked;
                }
                set {
                    if (value != isChecked) {
                        isChecked = value;
                        NotifyPropertyChanged(new PropertyChangedEventArgs("Checked"));
                    }
                }
            }

            /// <summary>
            /// Toggles before the base raises Click, so handlers read the new state.
            /// </summary>
            protected override void OnClick(EventArgs e) {
                Checked = !Checked;
                base.OnClick(e);
            }

            public override string ToString() {
                object[] parts = new object[5];
                parts[0] = "LabelItem[ Text = ";
                parts[1] = Text;
                parts[2] = ", Checked = ";
                parts[3] = Checked;
                parts[4] = " ]";
                return string.Concat(parts);
            }
        }

        private partial class CommandBarItemBase : Component, Reflector.ICommandBarItem, Reflector.INotifyPropertyChanged {

            private PropertyChangedEventHandler propertyChanged;

            public event PropertyChangedEventHandler PropertyChanged {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add {
                    propertyChanged += value;
                }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove {
                    propertyChanged -= value;
                }
            }

            private Image image = null;
            private string text = null;
            private bool enabled = true;
            private bool visible = true;
            private object value = null;

            protected CommandBarItemBase() {
            }

            protected CommandBarItemBase(string text) {
                this.text = text;
            }

            protected override void Dispose(bool disposing) {
                if (disposing) {
                    image = null;
                    text = null;
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Raises PropertyChanged on the calling thread; with no subscribers, nothing happens.
            /// </summary>
            protected void NotifyPropertyChanged(PropertyChangedEventArgs e) {
                if (propertyChanged != null) {
                    propertyChanged(this, e);
                }
            }

            /// <summary>
            /// Changing Value raises no notification, so bars don't rebuild when it changes.
            /// </summary>
            public virtual object Value {
                get {
                    return this.value;
                }
                set {
                    this.value = value;
                }
            }

            /// <summary>
            /// This setter and the ones below assign and notify only when the value differs, so
            /// setting the same value twice causes one rebuild, not two.
            /// </summary>
            public virtual bool Visible {
                get {
                    return visible;
                }
                set {
                    if (value != visible) {
                        visible = value;
                        NotifyPropertyChanged(new PropertyChangedEventArgs("Visible"));
                    }
                }
            }

            public virtual bool Enabled {
                get {
                    return enabled;
                }
                set {
                    if (enabled != value) {
                        enabled = value;
                        NotifyPropertyChanged(new PropertyChangedEventArgs("Enabled"));
                    }
                }
            }

            public Image Image {
                get {
                    return image;
                }
                set {
                    // Images are compared by reference, so a different Image object with the same
                    // pixels still notifies.
                    if (value != image) {
                        image = value;
                        NotifyPropertyChanged(new PropertyChangedEventArgs("Image"));
                    }
                }
            }

            public string Text {
                get {
                    return text;
                }
                set {
                    // The string comparison uses contents, so assigning an equal string doesn't
                    // notify.
                    if (value != text) {
                        text = value;
                        NotifyPropertyChanged(new PropertyChangedEventArgs("Text"));
                    }
                }
            }
        }

        private abstract class CommandBarControl : CommandBarItemBase, Reflector.ICommandBarControl {

            private EventHandler click;

            public event EventHandler Click {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add {
                    click += value;
                }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove {
                    click -= value;
                }
            }

            protected CommandBarControl(string text) : base(text) {
            }

            protected virtual void OnClick(EventArgs e) {
                if (click != null) {
                    click(this, e);
                }
            }

            /// <summary>
            /// Does nothing while disabled. Otherwise it raises Click through the virtual OnClick,
            /// which CommandBarCheckBox overrides to toggle first.
            /// </summary>
            public void PerformClick() {
                if (Enabled) {
                    OnClick(EventArgs.Empty);
                }
            }
        }

        private sealed partial class CommandBarComboBox : CommandBarControl, Reflector.ICommandBarComboBox {

            private ComboBox comboBox;

            /// <summary>
            /// The item clicks itself whenever the combo box selection changes. Dispose unhooks
            /// that handler and drops the reference.
            /// </summary>
            public CommandBarComboBox(string text, ComboBox comboBox) : base(text) {
                this.comboBox = comboBox;
                this.comboBox.SelectedIndexChanged += new EventHandler(cqf);
            }

            protected override void Dispose(bool disposing) {
                if (disposing && (comboBox != null)) {
                    comboBox.SelectedIndexChanged -= new EventHandler(cqf);
                    comboBox = null;
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Choosing an entry in the combo box counts as a click.
            /// </summary>
            private void cqf(object sender, EventArgs e) {
                PerformClick();
            }

            public ComboBox ComboBox {
                get {
                    // Reading Handle creates the combo box's native window, so callers always get
                    // a created control.
                    IntPtr handle = comboBox.Handle;
                    return comboBox;
                }
            }

            public override bool Enabled {
                get {
                    return base.Enabled;
                }
                // The combo box is updated before the base, so it already has the new state when
                // PropertyChanged makes the bar rebuild; the Visible setter below follows the same
                // order.
                set {
                    comboBox.Enabled = value;
                    base.Enabled = value;
                }
            }

            public override bool Visible {
                get {
                    return base.Visible;
                }
                set {
                    comboBox.Visible = value;
                    base.Visible = value;
                }
            }

            public override string ToString() {
                object[] parts = new object[5];
                parts[0] = "ComboBoxItem[ Text = ";
                parts[1] = Text;
                parts[2] = ", Value = ";
                parts[3] = Value;
                parts[4] = " ]";
                return string.Concat(parts);
            }
        }

        private sealed class CommandBarSeparator : CommandBarItemBase, Reflector.ICommandBarSeparator {

            /// <summary>
            /// clj and OnMeasureItem recognise separators by type, not by this text.
            /// </summary>
            public CommandBarSeparator() : base("-") {
            }
        }

        private class CommandBarButton : CommandBarControl, Reflector.ICommandBarButton {

            private Keys keyBinding = Keys.None;

            public CommandBarButton(string text) : base(text) {
            }

            public override string ToString() {
                return "Button[ Text = " + Text + " ]";
            }

            /// <summary>
            /// Changes rebuild the owning bar. Bindings are matched exactly by the Keys indexer of
            /// CommandBarItemList, modifiers included.
            /// </summary>
            public Keys KeyBinding {
                get {
                    return keyBinding;
                }
                set {
                    if (value != keyBinding) {
                        keyBinding = value;
                        NotifyPropertyChanged(new PropertyChangedEventArgs("KeyBinding"));
                    }
                }
            }
        }

        /// <summary>
        /// Menu is 0, which is also the default for the barKind field, so a bar is a menu bar until
        /// SetBarType sets another kind.
        /// </summary>
        private enum CommandBarKind : int {
            Menu = 0,
            Toolbar = 1,
        }
    }
}
