/*
 * Runs the main form, whose client area holds a content control docked left and, on demand, a
 * right panel of WindowPanel frames for registered windows, with a splitter between them. Windows
 * are registered in a collection of entries; setting an entry's Visible calls back into the form
 * to add or remove its frame, which opens, widens, closes or narrows the side panel and re-shares
 * its height. A layout state flag keeps size handling from resizing the content while the form
 * width is being changed. Text that another process sends through WM_COPYDATA is raised to
 * registered handlers, and the form's bounds and maximized state are saved to and restored from a
 * configuration section.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Reflector;
using Configuration2;
using Ui;

namespace Dialogs
{
	internal sealed partial class MainWindow : Form, IWindowManager
	{
		/// <summary>
		/// Handlers combined by SetProgressChangedHandler and called with each text received
		/// through WM_COPYDATA.
		/// </summary>
		private ProgressChangedHandler m_messageReceived;
		private IConfiguration m_config;
		private MainWindow.WindowCollection m_windows;
		private Control m_content;
		private Control m_commandBarManager;
		private Control m_rightPanel;
		private Splitter m_splitter;
		private ControlStatusBar m_simpleStatusBar;
		/// <summary>
		/// Tells OnSizeChanged how to size the content: beside the side panel, across the whole
		/// client width, or not at all while a show or hide is in progress.
		/// </summary>
		private PanelState m_layoutState;

		public MainWindow()
		{
			this.Icon = new Icon(this.GetType().Assembly.GetManifestResourceStream("Icons.Content.ico"));
			this.Font = new Font("Segoe UI", Control.DefaultFont.SizeInPoints);

			this.m_windows = new MainWindow.WindowCollection(this);

			this.m_splitter = new Splitter();
			this.m_splitter.Dock = DockStyle.Left;
			this.m_splitter.BorderStyle = BorderStyle.None;
			this.m_splitter.Visible = false;

			this.m_rightPanel = new Control();
			this.m_rightPanel.TabStop = false;
			// Initial side panel width, which is the amount the form widens by the first time the
			// panel opens.
			this.m_rightPanel.Width = 610;       
			this.m_rightPanel.Dock = DockStyle.Fill;
			// The side panel and the splitter start hidden, matching the Collapsed state.
			this.m_rightPanel.Visible = false;
			this.m_layoutState = PanelState.Collapsed;
			this.m_simpleStatusBar = new ControlStatusBar();

			this.MinimumSize = new Size(240, 300);
			this.Size = new Size(480, 600);
		}

		public void ShowMessage(string message)
		{
			MessageBox.Show(this, message, Localizer.Localize("AppName"));
		}

		public IWindowCollection Windows
		{
			get
			{
				return this.m_windows;
			}
		}

		public IStatusBar StatusBar
		{
			get
			{
				return this.m_simpleStatusBar;
			}
		}

		public Control Content
		{
			get
			{
				return this.m_content;
			}
			set
			{
				// Setting the content docks it left, fits its width to the current layout state
				// and rebuilds the child list.
				this.m_content = value;
				this.m_content.Dock = DockStyle.Left;

				this.OnSizeChanged(EventArgs.Empty);
				this.UpdateView();
			}
		}

		public Control CommandBarManager
		{
			get
			{
				return this.m_commandBarManager;
			}
			set
			{
				this.m_commandBarManager = value;
				this.UpdateView();
			}
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{   
			if (base.ProcessCmdKey(ref msg, keyData))
			{
				return true;
			}
			// Keys the form does not handle are offered to the command bar manager, so its
			// shortcuts work wherever the focus is in the form.
			if (this.m_commandBarManager != null && this.m_commandBarManager.PreProcessMessage(ref msg))
			{
				return true;
			}
			return false;
		}

		protected override bool ProcessDialogKey(Keys keyData)
		{   
			// Escape is consumed even when no pane gets hidden.
			if (keyData == Keys.Escape)
			{
				this.HideRightPanel();
				return true;
			}
			else
			{
				return base.ProcessDialogKey(keyData);
			}
		}

		protected override void WndProc(ref Message m)
		{
			CopyDataStruct cds = new CopyDataStruct();
			char[] array = null;
			string name = null;
			TextEventArgs e = null;
			int param = 0;
			int msg = 0;
			IntPtr wParam = IntPtr.Zero;

			msg = m.Msg;
			switch (msg)
			{
				case 0x004A: // WM_COPYDATA
					// Nous recevons des instructions d'un autre processus
					cds = (CopyDataStruct)m.GetLParam(typeof(CopyDataStruct));
					// dataLength is in bytes; a negative length, or a length above one with no
					// buffer, is refused with a result of zero.
					if (cds.dataLength < 0 || (cds.dataLength > 1 && cds.dataBuffer == IntPtr.Zero))
					{
						m.Result = IntPtr.Zero;
						return;
					}
					// The bytes are read as UTF-16 characters, two per character: 10 bytes give 5
					// characters, and an odd final byte is dropped.
					array = new char[cds.dataLength / 2];
					if (array.Length > 0)
					{
						Marshal.Copy(cds.dataBuffer, array, 0, array.Length);
					}
					name = new string(array);

					// Nous jetons un event (une instruction)
					e = new TextEventArgs(name);
					this.RaiseMessageReceived(e);
					// The sender receives 1 when a handler marked the text as handled, and 0
					// otherwise.
					m.Result = (IntPtr)(e.IsHandled() ? 1 : 0);
					return;
				case 0x0018: // WM_SHOWWINDOW
					wParam = m.WParam;
					// A zero wParam means the window is being hidden; the visibility handlers run
					// and the message is not passed to the base class.
					if (wParam.ToInt32() == 0)
					{
						this.OnVisibleChanged(EventArgs.Empty);
						return;
					}
					break;
				case 0x0210: // WM_PARENTNOTIFY
					param = (int)m.WParam;
					// For this notification the low word holds the child's mouse message, and for
					// WM_XBUTTONDOWN the high word says which extra button was pressed: button 1
					// runs the command bound to Alt+Left, and button 2 runs the one bound to
					// Alt+Right.
					if ((param & 0xFFFF) == 0x020B) // WM_XBUTTONDOWN
					{
						param = param >> 16;
						switch (param)
						{
							case 1:
								this.PerformClick(Keys.Alt | Keys.Left);
								break;
							case 2:
								this.PerformClick(Keys.Alt | Keys.Right);
								break;
						}
					}
					break;
			}
			base.WndProc(ref m);
		}

		/// <summary>
		/// Simule un clic sur une commande de la barre de commande (commande ayant le bon raccourci clavier)
		/// </summary>
		/// <param name="keys"></param>
		private void PerformClick(Keys keys)
		{   
			ICommandBarManager manager = null;
			ICommandBar commandBar = null;
			ICommandBarItem item = null;
			ICommandBarButton button = null;
			IEnumerator bars = null;
			IEnumerator items = null;

			// This works only when the command bar manager implements ICommandBarManager; bars and
			// items are searched in order, and only the first button whose key binding equals the
			// keys is clicked.
			manager = this.m_commandBarManager as ICommandBarManager;
			if (manager != null)
			{
				bars = manager.CommandBars.GetEnumerator();
				while (bars.MoveNext())
				{
					commandBar = (ICommandBar)bars.Current;
					items = commandBar.Items.GetEnumerator();
					while (items.MoveNext())
					{
						item = (ICommandBarItem)items.Current;
						button = item as ICommandBarButton;
						if (button != null && button.KeyBinding == keys)
						{
							button.PerformClick();
							return;
						}
					}
				}
			}
		}

		private void HideRightPanel()
		{
			int i = 0;
			WindowPanel control = null;
			WindowPanel control2 = null;

			// A pane that holds the focus is hidden first; hiding goes through its window entry,
			// so the frame is removed and the panel collapses with its last pane.
			for (i = 0; i < this.m_rightPanel.Controls.Count; i++)
			{
				control = this.m_rightPanel.Controls[i] as WindowPanel;
				if (control != null && control.ContainsFocus)
				{
					control.GetWindow().Visible = false;
					return;
				}
			}

			// When no pane has the focus, a lone pane is hidden; with two or more panes, nothing
			// changes.
			if (this.m_rightPanel.Controls.Count == 1)
			{
				control2 = this.m_rightPanel.Controls[0] as WindowPanel;
				control2.GetWindow().Visible = false;
			}
		}

		private void controlPanel_Closing(object sender, CancelEventArgs e)
		{
			WindowPanel control = null;

			control = (WindowPanel)sender;
			// Closing a frame hides its window instead of unregistering it, so the entry stays in
			// the collection and can be shown again.
			control.GetWindow().Visible = false;
		}

		private void ShowRightPanel()
		{
			if (!this.m_rightPanel.Visible)
			{
				// Transitioning keeps the OnSizeChanged raised by the width change below from
				// resizing the content.
				this.m_layoutState = PanelState.Transitioning;

				// In the normal state the form grows by the panel and splitter widths, so the
				// content keeps its width; a 480-wide form with the initial 610-wide panel becomes
				// 1090 plus the splitter width. When maximized, the form width stays the same and
				// the content shrinks instead.
				if (this.WindowState == FormWindowState.Normal)
				{
					if (this.m_rightPanel.Width < 300)
					{
						this.m_rightPanel.Width = 300;
					}
					this.Width += this.m_rightPanel.Width + this.m_splitter.Width;
				}
				// show the controls again
				this.m_rightPanel.Visible = true;
				this.m_splitter.Visible = true;

				this.m_layoutState = PanelState.Expanded;

				// Runs once in the Expanded state so the content width is fitted to the space that
				// is left.
				this.OnSizeChanged(EventArgs.Empty);
			}
		}

		private void HideSubPanel()
		{
			if (this.m_rightPanel.Visible)
			{
				// Mirrors ShowRightPanel: in the normal state the form shrinks by the same widths
				// it grew by, and the content then takes the whole client width.
				this.m_layoutState = PanelState.Transitioning;

				this.m_rightPanel.Visible = false;
				this.m_splitter.Visible = false;
				if (this.WindowState == FormWindowState.Normal)
				{
					this.Width -= this.m_rightPanel.Width + this.m_splitter.Width;
				}

				this.m_layoutState = PanelState.Collapsed;

				this.OnSizeChanged(EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// ReDispose les contrôles dans la barre latérales droites pour les répartir equitablement.
		/// </summary>
		private void LayoutPaneControls()
		{
			int height = 0;
			int index = 0;
			int num3 = 0;
			Control control = null; ;
			WindowPanel control2 = null;
			int count = 0;
			int index2 = 0;
			WindowPanel control3 = null;

			height = this.m_rightPanel.Height;

			// On recherche le nb de menus
			index = 0;
			num3 = 0;
			for (; index < this.m_rightPanel.Controls.Count; index++)
			{
				control = this.m_rightPanel.Controls[index];
				// The first control fills what the bottom-docked ones leave, so it absorbs the
				// remainder of the integer division below; frames get TabIndex 1, 2 and so on in
				// collection order.
				control.Dock = (index == 0) ? DockStyle.Fill : DockStyle.Bottom;

				control2 = control as WindowPanel;
				if (control2 != null)
				{
					num3++;
					control.TabIndex = num3;
				}
				else
				{
					// Contrôle non menu, on rabote
					height -= control.Height;
				}
			}

			// On partage l'espace des menus
			if (num3 != 0)
			{
				// Example: 601 pixels and three frames give 200 each; the two bottom-docked frames
				// take 400, and the filling first frame gets the remaining 201.
				count = height / num3;

				index2 = 0;
				for (; index2 < this.m_rightPanel.Controls.Count; index2++)
				{
					control3 = this.m_rightPanel.Controls[index2] as WindowPanel;
					if (control3 != null)
					{
						control3.Height = count;
					}
				}
			}
		}

		private void UpdateView()
		{
			// The children are re-added in a fixed order because docking is resolved from their
			// order in the collection.
			this.Controls.Clear();
			this.Controls.Add(this.m_splitter);
			this.Controls.Add(this.m_rightPanel);
			this.Controls.Add(this.m_content);
			this.Controls.Add(this.m_simpleStatusBar);
			this.Controls.Add(this.m_commandBarManager);
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			this.ComputeSimpleStatusBarDock();
			base.OnLocationChanged(e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			// Nothing is refitted while the form is minimized, but the side panel frames are still
			// laid out again below.
			if (this.WindowState != FormWindowState.Minimized)
			{
				if (this.m_content != null)
				{
					// With a client width of 1000 and a side panel of 610, Expanded leaves the
					// content 390 minus the splitter width, and Collapsed gives it all 1000.
					switch (this.m_layoutState)
					{
						case PanelState.Transitioning:
							// Do nothing
							break;
						case PanelState.Expanded:
							this.m_content.Width = this.ClientSize.Width - this.m_splitter.Width - this.m_rightPanel.Width;
							break;
						case PanelState.Collapsed:
							this.m_content.Width = this.ClientSize.Width;
							break;
					}
				}

				this.ComputeSimpleStatusBarDock();
			}

			this.LayoutPaneControls();
		}

		/// <summary>
		/// Restores the bounds and state saved in the section when the window last closed.
		/// </summary>
		public void LoadConfiguration(IConfiguration configuration)
		{
			string[] bounds = null;

			this.m_config = configuration;
			// Bounds are stored as "x,y,width,height"; anything that does not split into four
			// parts, including a missing setting, keeps the default placement.
			bounds = this.m_config.GetProperty("Bounds", string.Empty).Split(',');
			if (bounds.Length == 4)
			{
				// A manual start position keeps the form at the restored bounds when it is shown.
				this.StartPosition = FormStartPosition.Manual;
				this.Bounds = new Rectangle(int.Parse(bounds[0]), int.Parse(bounds[1]), int.Parse(bounds[2]), int.Parse(bounds[3]));
			}
			if (this.m_config.GetProperty("WindowState") == "Maximized")
			{
				this.WindowState = FormWindowState.Maximized;
			}
		}

		public void SetProgressChangedHandler(ProgressChangedHandler handler)
		{
			this.m_messageReceived += handler;
		}

		/// <summary>
		/// The bounds kept are those of the normal state, without the side panel, so a maximized
		/// or expanded window comes back at its plain size.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			Rectangle bounds;

			if (this.m_config != null)
			{
				// When the form is not in the normal state, RestoreBounds gives its normal-state
				// rectangle.
				bounds = (this.WindowState == FormWindowState.Normal) ? this.Bounds : this.RestoreBounds;
				if (this.m_rightPanel.Visible && this.WindowState == FormWindowState.Normal)
				{
					// ShowRightPanel widened the normal-state form by exactly this amount, so
					// subtracting it stores the width without the panel.
					bounds.Width -= this.m_rightPanel.Width + this.m_splitter.Width;
				}
				this.m_config.SetProperty("Bounds", string.Format("{0},{1},{2},{3}", bounds.X, bounds.Y, bounds.Width, bounds.Height));
				this.m_config.SetProperty("WindowState", (this.WindowState == FormWindowState.Maximized) ? "Maximized" : null);
			}
			base.OnClosed(e);
		}

		private WindowPanel FindPanel(string identifier)
		{
			// Frames are matched by reference to the entry the collection returns for the
			// identifier; the result is null when no frame shows that entry.
			IWindow window = this.m_windows[identifier];
			foreach (Control control in this.m_rightPanel.Controls)
			{
				WindowPanel panel = control as WindowPanel;
				if (panel != null && panel.GetWindow() == window)
				{
					return panel;
				}
			}
			return null;
		}

		/// <summary>
		/// A shown pane joins the right panel in its own caption frame; the panel opens with the
		/// first pane.
		/// </summary>
		private void ShowPane(string identifier)
		{
			// A new frame is created on each show; WindowEntry.Visible calls this only when the
			// entry turns visible.
			WindowPanel panel = new WindowPanel();
			panel.SetWindow(this.m_windows[identifier]);
			panel.Closing += new CancelEventHandler(this.controlPanel_Closing);
			this.m_rightPanel.Controls.Add(panel);
			this.ShowRightPanel();
			this.LayoutPaneControls();
		}

		/// <summary>
		/// The right panel closes with its last pane.
		/// </summary>
		private void HidePane(string identifier)
		{
			WindowPanel panel = this.FindPanel(identifier);
			if (panel != null)
			{
				this.m_rightPanel.Controls.Remove(panel);
			}
			// Removing the last frame collapses the side panel, which narrows the form again.
			if (this.m_rightPanel.Controls.Count == 0)
			{
				this.HideSubPanel();
			}
			else
			{
				this.LayoutPaneControls();
			}
		}

		private void FocusPane(string identifier)
		{
			WindowPanel panel = this.FindPanel(identifier);
			if (panel != null)
			{
				panel.Focus();
			}
		}

		private void ComputeSimpleStatusBarDock()
		{
			// The status bar is docked to the bottom on every location or size change.
			this.m_simpleStatusBar.Dock = DockStyle.Bottom;
		}

		protected void RaiseMessageReceived(TextEventArgs e)
		{
			if (this.m_messageReceived != null)
			{
				this.m_messageReceived(this, e);
			}
		}
		
		/// <summary>
		/// The interface events and members below forward to the form's own Load, Closed, Activate,
		/// Close and Visible.
		/// </summary>
		event EventHandler IWindowManager.Load
		{
			add
			{
				this.Load += value;
			}
			remove
			{
				this.Load -= value;
			}
		}

		event EventHandler IWindowManager.Closed
		{
			add
			{
				this.Closed += value;
			}
			remove
			{
				this.Closed -= value;
			}
		}

		void IWindowManager.Activate()
		{
			base.Activate(); 
		}

		void IWindowManager.Close()
		{
			this.Close();
		}

		bool IWindowManager.Visible
		{
			get
			{
				return this.Visible;
			}
			set
			{
				this.Visible = value;
			}
		}

		/// <summary>
		/// Sequential layout matching the Win32 COPYDATASTRUCT (pointer-sized data, byte count,
		/// buffer pointer) so that GetLParam can read the message's lParam into it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct CopyDataStruct : IDisposable
		{
			public IntPtr extraData;
			public int dataLength;
			public IntPtr dataBuffer;

			/// <summary>
			/// Only resets the copied fields; it frees nothing.
			/// </summary>
			public void Dispose()
			{
				this.extraData = IntPtr.Zero;
				this.dataLength = 0;
				this.dataBuffer = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Entries are kept in registration order; duplicate identifiers are not rejected, and
		/// lookups return the first match.
		/// </summary>
		private sealed class WindowCollection : IWindowCollection, ICollection, IEnumerable
		{
			private MainWindow m_form;
			private ArrayList m_list = new ArrayList();

			public WindowCollection(MainWindow form)
			{
				this.m_form = form;
			}

			public int Count
			{
				get
				{
					return this.m_list.Count;
				}
			}

			public IEnumerator GetEnumerator()
			{
				return this.m_list.GetEnumerator();
			}

			public int IndexOf(Reflector.IWindow window)
			{
				return this.m_list.IndexOf(window);
			}

			public Reflector.IWindow Add(string identifier, Control content, string caption)
			{
                Control[] controls = null;
                WindowEntry window = null;

                controls = new Control[] { content };
				// New entries start hidden, so nothing appears until Visible is set.
				window = new WindowEntry(this.m_form, identifier, content, caption);
				this.m_list.Add(window);
				return window;
			}

			public void Remove(string identifier)
			{
                int i = 0;
                WindowEntry window = null;
				
				// Walking backwards lets RemoveAt run without skipping entries; a visible entry is
				// hidden first so that its frame leaves the side panel.
				for (i = this.m_list.Count - 1; i >= 0; i--)
				{
					window = (WindowEntry)this.m_list[i];
					if (identifier == window.Identifier)
					{
						if (window.Visible)
						{
							window.Visible = false;
						}
						this.m_list.RemoveAt(i);
					}
				}
			}

			public Reflector.IWindow this[string identifier]
			{
				get
				{
                    int i = 0;
                    WindowEntry window = null;
                    
					for (i = 0; i < this.m_list.Count; i++)
					{
						window = (WindowEntry)this.m_list[i];
						if (identifier == window.Identifier)
						{
                            return window;
						}
					}
					return null;
				}
			}

			public bool IsSynchronized
			{
				get
				{
					return this.m_list.IsSynchronized;
				}
			}

			public object SyncRoot
			{
				get
				{
					return this.m_list.SyncRoot;
				}
			}

			public void CopyTo(Array array, int index)
			{
				this.m_list.CopyTo(array, index);
			}
		}

		private sealed class WindowEntry : Reflector.IWindow
		{
			private MainWindow m_form;
			private string m_identifier;
			private Control m_content;
			private string m_caption;
            private bool m_visible;
			
			public WindowEntry(MainWindow form, string identifier, Control content, string caption)
			{
				this.m_form = form;
				this.m_identifier = identifier;
				this.m_content = content;
				this.m_caption = caption;
				this.m_visible = false;
			}

			public string Identifier
			{
				get
				{
                    return this.m_identifier;
				}
			}

			public string Caption
			{
				get
				{
                    return this.m_caption;
				}
			}

			public Control Content
			{
				get
				{
                    return this.m_content;
				}
			}

			public bool Visible
			{
				get
				{
                    return this.m_visible;
				}
				set
				{
					// Only a real change calls back to the form, so setting the same value twice
					// adds no second frame; the field is updated before the call.
					if (value != this.m_visible)
					{
                        this.m_visible = value;

                        if (value)
						{   
							this.m_form.ShowPane(this.m_identifier);
						}
						else
						{ 
							this.m_form.HidePane(this.m_identifier);
						}
					}
				}
			}

			public void Focus()
			{
                // Focuses the entry's frame, and does nothing when the entry is not shown.
                this.m_form.FocusPane(this.m_identifier);
			}
		}
		
		/// <summary>
		/// Transitioning is set only for the span of a show or hide, during which OnSizeChanged
		/// leaves the content width alone.
		/// </summary>
		private enum PanelState
		{
			Expanded,
			Collapsed,
			Transitioning
		}
	}
}
