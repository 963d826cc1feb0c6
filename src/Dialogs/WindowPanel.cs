/*
 * Shows an IWindow's content under a caption bar with a close button. SetWindow stores the window,
 * takes its caption and content, and rebuilds the child controls through ArrangeContent. The
 * caption bar takes active colours when the panel gains focus and inactive ones when it loses it.
 * Clicking the close button goes from CloseButton through CaptionBar.OnClose to WindowPanel.Close,
 * which raises Closing for handlers to act on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Reflector;

namespace Dialogs
{
	/// <summary>
	/// Provides a panel that shows a window below a caption bar.
	/// </summary>
	internal sealed partial class WindowPanel : Control
	{
		private CancelEventHandler closing;
		private CaptionBar title;
		private Label border;
		private Control content;
		private IWindow window;

		/// <summary>
		/// Initializes an instance of <b>WindowPanel</b> class.
		/// </summary>
		public WindowPanel()
		{
			this.TabStop = false;
			this.content = null;
			this.border = new Label();
			this.border.Height = 1;
			this.border.Dock = DockStyle.Top;
			// The caption bar starts with inactive colours; OnEnter and OnLeave switch them later.
			this.title = new CaptionBar();
			this.title.Dock = DockStyle.Top;
			this.title.ForeColor = SystemColors.InactiveCaptionText;
			this.title.BackColor = SystemColors.InactiveCaption;
		}

		/// <summary>
		/// Sets the window shown by this control.
		/// </summary>
		public void SetWindow(IWindow value)
		{
			this.window = value;
			// The caption and content are reset first, so a null window leaves an empty title and
			// no content.
			this.title.Text = string.Empty;
			this.content = null;

			if (this.window != null)
			{
				this.title.Text = this.window.Caption;

				if (this.window.Content != null)
				{
					// The cast throws if the window's content is not a Control.
					this.content = (Control) this.window.Content;
				}
			}

			this.ArrangeContent();
		}

		public IWindow GetWindow()
		{
			return this.window;
		}

		/// <summary>
		/// Raised by Close, when the caption bar's close button is clicked.
		/// </summary>
		public event CancelEventHandler Closing
		{
			add
			{
				this.closing += value;
			}
			remove
			{
				this.closing -= value;
			}
		}

		/// <summary>
		/// Docking goes by z-order, so the content that fills the rest is added first and the
		/// caption bar, on top, last.
		/// </summary>
		private void ArrangeContent()
		{
			// Clearing first removes the previous window's content before the new one is added.
			this.Controls.Clear();
			if (this.content != null)
			{
				this.content.Dock = DockStyle.Fill;
				this.Controls.Add(this.content);
			}
			this.Controls.Add(this.border);
			this.Controls.Add(this.title);
		}

		/// <summary>
		/// Closes this control.
		/// </summary>
		public void Close()
		{
			// Close only raises Closing; any closing work is done by its handlers.
			this.OnClosing(new CancelEventArgs());
		}

		protected void OnClosing(CancelEventArgs e)
		{
			if (this.closing != null)
			{
				this.closing(this, e);
			}
		}

		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter (e);
			this.title.ForeColor = SystemColors.ActiveCaptionText;
			this.title.BackColor = SystemColors.ActiveCaption;
			// Invalidate repaints the title in its new colours right away.
			this.title.Invalidate();
		}

		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave (e);
			this.title.ForeColor = SystemColors.InactiveCaptionText;
			this.title.BackColor = SystemColors.InactiveCaption;
			this.title.Invalidate();
		}

		/// <summary>
		/// Provides a child control that shows the title of the panel.
		/// </summary>
		internal sealed class CaptionBar : Control
		{
			private CloseButton cancel;
			private Label label;

			public CaptionBar()
			{
				this.TabStop = false;

				// The label holds the caption text; OnTextChanged copies the bar's Text into it.
				this.label = new Label();
				this.label.FlatStyle = FlatStyle.System;
				this.Controls.Add(this.label);

				this.cancel = new CloseButton();
				this.cancel.Click += new EventHandler(this.OnClose);
				this.Controls.Add(this.cancel);

				this.Height = SystemInformation.ToolWindowCaptionHeight;
			}

			protected override void OnSizeChanged(EventArgs e)
			{
				this.ArrangeText();
				base.OnSizeChanged (e);
			}

			protected override void OnTextChanged(EventArgs e)
			{
				this.label.Text = this.Text;
				this.ArrangeText();
				base.OnTextChanged (e);
			}

			protected override void OnFontChanged(EventArgs e)
			{
				// For example, a font height of 14 gives 14 × 1.28572 = 18.00008, truncated to a
				// bar height of 18.
				this.Height = (int) (this.Font.Height * 1.28572f);
				this.ArrangeText();
				base.OnFontChanged (e);
			}

			protected override void OnBackColorChanged(EventArgs e)
			{
				this.label.BackColor = this.BackColor;
				this.cancel.BackColor = this.BackColor;
				base.OnBackColorChanged (e);
			}

			protected override void OnForeColorChanged(EventArgs e)
			{
				this.label.ForeColor = this.ForeColor;
				this.cancel.ForeColor = this.ForeColor;
				base.OnForeColorChanged (e);
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				base.OnMouseDown (e);
			
				if (this.Parent != null)
				{
					// Focusing the parent lets a click on the caption activate the panel, which
					// then runs OnEnter.
					this.Parent.Focus();
				}
			}

			private void OnClose(object sender, EventArgs e)
			{
				if (this.Parent != null)
				{
					// The cast throws if the bar sits in any control other than a WindowPanel.
					WindowPanel windowTab = (WindowPanel) this.Parent;
					windowTab.Close();
				}
			}

			private void ArrangeText()
			{
				// The button is a square 70% of the bar height, centred vertically and inset by
				// the same gap from the right. For example, a height of 20 gives size 14 and
				// border 3, so the button sits at Left = Width − 17 and Top = 3.
				int size = (int) (this.Height * 0.7f);
				int border = (this.Height - size) / 2;

				this.cancel.Left = this.Width - size - border;
				this.cancel.Top = this.Height - size - border;
				this.cancel.Width = size;
				this.cancel.Height = size;

				int height = this.label.Font.Height;
				this.label.Top = (this.Height - height) / 2;
				// The left indent is 0.8 of the vertical gap around the text; if it would be
				// negative, it is set to 2.
				this.label.Left = (int) ((this.Height - height) * 0.8);
				this.label.Size = new Size(this.label.PreferredWidth, this.label.PreferredHeight);
				
				if (this.label.Left < 0)
				{
					this.label.Left = 2;
				}
			}
		}

		private sealed class CloseButton : Control
		{
			private bool mouseEnter = false;
			private bool mouseDown = false;

			public CloseButton()
			{
				this.TabStop = false;
				this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
				this.SetStyle(ControlStyles.StandardDoubleClick, false);
				// A button that is not selectable does not take focus from the panel when clicked.
				this.SetStyle(ControlStyles.Selectable, false);
			}

			protected override void OnMouseEnter(EventArgs e)
			{
				this.mouseEnter = true;
				this.Invalidate();
				base.OnMouseEnter(e);
			}

			protected override void OnMouseLeave(EventArgs e)
			{
				this.mouseEnter = false;
				this.Invalidate();
				base.OnMouseLeave(e);
			}

			protected override void OnMouseMove(MouseEventArgs e)
			{
				// Hover is checked again on each move, because the mouse can leave the button
				// while a press holds mouse capture.
				bool newMouseEnter = this.ClientRectangle.Contains(e.X, e.Y);

				if (newMouseEnter != this.mouseEnter)
				{
					this.mouseEnter = newMouseEnter;
					this.Invalidate();
				}

				base.OnMouseMove(e);
			}

			protected override void OnMouseDown(MouseEventArgs e)
			{
				if (e.Button == MouseButtons.Left)
				{
					this.mouseDown = true;
					this.Invalidate();
				}
				base.OnMouseDown(e);
			}

			protected override void OnMouseUp(MouseEventArgs e)
			{
				if (e.Button == MouseButtons.Left)
				{
					this.mouseDown = false;
					this.Invalidate();
				}

				base.OnMouseUp(e);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint (e);

				Color foreColor = this.ForeColor;

				if (!this.mouseDown)
				{
					// While not pressed, the cross is drawn at half the foreground alpha; pressing
					// shows it at full strength.
					foreColor = Color.FromArgb((int) (foreColor.A / 2), foreColor);
				}

				Pen pen = new Pen(foreColor, 1);

				// The cross spans half the height and is centred. For a 14×14 button, border is 7,
				// both margins are 4 and the far ends are 10, giving lines (4,4)-(10,10) and
				// (10,4)-(4,10).
				int border = (int) (this.Height * 0.5);
				int marginX = (this.Height - border) / 2;
				int marginY = this.Width - border - marginX;
				int right = this.Height - border - marginX;

				int x1 = marginY + border - 1;
				int y1 = right + border - 1;

				e.Graphics.DrawLine(pen, new Point(marginY, right), new Point(y1, x1));
				e.Graphics.DrawLine(pen, new Point(y1, marginY), new Point(right, x1));
				
				if (this.Enabled)
				{
					// The hover outline is drawn only when the button is enabled and the mouse is
					// over it.
					if (this.mouseEnter)
					{
						e.Graphics.DrawRectangle(pen, new Rectangle(this.ClientRectangle.Left, this.ClientRectangle.Top, this.ClientRectangle.Right - 1, this.ClientRectangle.Bottom - 1));
					}
				}
			}
		}
	}
}
