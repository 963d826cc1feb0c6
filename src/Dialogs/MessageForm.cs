/*
 * A resizable form for composing a mail message, with recipient, sender, subject and body fields
 * and Send and Cancel buttons. Callers fill Recipient, Subject and Body, and a nonempty Recipient
 * locks that field. Send disables the inputs and hands the four field values to
 * UrlEncoder.SendMail. When that returns true, the form closes with DialogResult.OK; otherwise it
 * stays open with the fields enabled again. OnSizeChanged pins the buttons to the bottom-right
 * corner and stretches the text boxes, and the constructor and OnVisibleChanged also call it so
 * the layout matches the form before any resize.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Resources2;
using Configuration2;

namespace Dialogs
{
	internal sealed class MessageForm : DialogBase
	{
		/// <summary>
		/// Positions and sizes set in the constructor are only starting values; OnSizeChanged
		/// recomputes the widths and the message box height.
		/// </summary>
		private TextBox recipientTextBox = new TextBox();
		private TextBox fromTextBox = new TextBox();
		private TextBox subjectTextBox = new TextBox();
		private TextBox messageTextBox = new TextBox();
		private Button sendButton = new Button();
		private Button cancelButton = new Button();
		
		public MessageForm()
		{
			Label label;
			Label label2;
			Label label3;
			Label label4;
		
			this.Text = StringTable.GetString(50565);
			this.Icon = null;
			this.ClientSize = new Size( 400, 351 );
			this.SizeGripStyle = SizeGripStyle.Show;
			this.FormBorderStyle = FormBorderStyle.Sizable;
			// Limits how small the layout computed in OnSizeChanged can get, which keeps the
			// message box height derived from the client height from shrinking too far.
			this.MinimumSize = new Size(300, 200);

			label = new Label();
			label.FlatStyle = FlatStyle.System;
			label.Text = StringTable.GetString(50586);
			label.Location = new Point(10, 13);
			label.Size = new Size(50, 16);
			this.Controls.Add(label);
		
			this.recipientTextBox.Location = new Point(65, 10);
			this.recipientTextBox.Size = new Size(360, 16);
			// Editable by default; the Recipient setter turns editing off once a nonempty value is
			// given.
			this.recipientTextBox.ReadOnly = false;
			this.recipientTextBox.TabStop = true;
			this.Controls.Add(this.recipientTextBox);

			label2 = new Label();
			label2.FlatStyle = FlatStyle.System;
			label2.Text = StringTable.GetString(50591);
			label2.Location = new Point(10, 38);
			label2.Size = new Size(50, 16);
			this.Controls.Add(label2);
		
			this.fromTextBox.Location = new Point(65, 35);
			this.fromTextBox.Size = new Size(360, 16);
			this.Controls.Add(this.fromTextBox);

			label3 = new Label();
			label3.FlatStyle = FlatStyle.System;
			label3.Text = StringTable.GetString(50600);
			label3.Location = new Point(10, 63);
			label3.Size = new Size(50, 16);
			this.Controls.Add(label3);
		
			this.subjectTextBox.Location = new Point(65, 60);
			this.subjectTextBox.Size = new Size(360, 16);
			this.Controls.Add(this.subjectTextBox);

			label4 = new Label();
			label4.FlatStyle = FlatStyle.System;
			label4.Text = StringTable.GetString(50613);
			label4.Location = new Point(10, 88);
			label4.Size = new Size(50, 16);
			this.Controls.Add(label4);
		
			this.messageTextBox.Multiline = true;
			this.messageTextBox.WordWrap = true;
			this.messageTextBox.ScrollBars = ScrollBars.Both;
			this.messageTextBox.AcceptsReturn = true;
			this.messageTextBox.Location = new Point(65, 85);
			this.messageTextBox.Size = new Size(360, 216);
			this.Controls.Add(this.messageTextBox);

			this.sendButton.FlatStyle = FlatStyle.System;
			this.sendButton.Location = new Point(275,298);
			this.sendButton.Size = new Size(75,23);
			this.sendButton.Text = StringTable.GetString(50626);
			// With None the button does not close the form by itself, so SendButton_Click decides
			// whether to close after sending.
			this.sendButton.DialogResult = DialogResult.None;
			this.sendButton.Click += new EventHandler(this.SendButton_Click);
			// Together with AcceptButton below, Enter triggers Send, except inside the message
			// box, which accepts Return for new lines.
			this.sendButton.NotifyDefault(true);
			this.Controls.Add(this.sendButton);
			this.AcceptButton = this.sendButton;

			this.cancelButton.FlatStyle = FlatStyle.System;
			this.cancelButton.Location = new Point(355,298);
			this.cancelButton.Size = new Size(75,23);
			this.cancelButton.Text = StringTable.GetString(4197);
			// DialogResult Cancel plus CancelButton make Escape close the form with Cancel.
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Click += new EventHandler(this.CancelButton_Click);
			this.Controls.Add(this.cancelButton);
			this.CancelButton = this.cancelButton;

			// Lays out once so the controls fit the initial client size instead of the fixed
			// 360-pixel widths.
			this.OnSizeChanged(EventArgs.Empty);
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams createParams = base.CreateParams;
				createParams.ExStyle |= 1;
				return createParams;
			}
		}
		
		protected override void OnSizeChanged(EventArgs e)
		{
			Size clientSize;
			// Example with a 400 by 351 client area: Send sits at top 318 and left 235, Cancel at
			// top 318 and left 315, each text box becomes 325 wide, and the message box becomes
			// 223 high.
			this.sendButton.Top = (clientSize = base.ClientSize).Height - 10 - this.sendButton.Height;
			this.sendButton.Left = (clientSize = base.ClientSize).Width - 10 - this.sendButton.Width - 5 - this.cancelButton.Width;
			this.cancelButton.Top = (clientSize = base.ClientSize).Height - 10 - this.cancelButton.Height;
			this.cancelButton.Left = (clientSize = base.ClientSize).Width - 10 - this.cancelButton.Width;
			this.recipientTextBox.Width = (clientSize = base.ClientSize).Width - this.recipientTextBox.Left - 10;
			this.fromTextBox.Width = (clientSize = base.ClientSize).Width - this.fromTextBox.Left - 10;
			this.subjectTextBox.Width = (clientSize = base.ClientSize).Width - this.subjectTextBox.Left - 10;
			this.messageTextBox.Width = (clientSize = base.ClientSize).Width - this.messageTextBox.Left - 10;
			// Depends on sendButton.Top computed above, so it must stay after the button
			// placement.
			this.messageTextBox.Height = this.sendButton.Top - this.messageTextBox.Top - 10;
			base.OnSizeChanged(e);
		}
		
		protected override void OnVisibleChanged(EventArgs e)
		{
			// Lays out again before the base raises VisibleChanged, so the size is current when
			// the form appears.
			this.OnSizeChanged(EventArgs.Empty);
			base.OnVisibleChanged(EventArgs.Empty);
			try
			{
				// Sends message 128 to the form's own handle twice, first with wParam 0 and then
				// 1, both with a zero lParam; any exception from these calls is swallowed.
				NativeMethods.SendMessage(base.Handle, 128, 0, IntPtr.Zero);
				NativeMethods.SendMessage(base.Handle, 128, 1, IntPtr.Zero);
			}
			catch
			{
			}
		}

		public string Recipient
		{
			get
			{
				return this.recipientTextBox.Text;
			}
			set
			{
				this.recipientTextBox.Text = value;
				// Only a nonempty value locks the field, and setting null or empty later does not
				// unlock it.
				bool flag = value != null && value.Length != 0;
				if (flag)
				{
					this.recipientTextBox.ReadOnly = true;
					this.recipientTextBox.TabStop = false;
				}
			}
		}
		
		/// <summary>
		/// From and Message have no setters; their text comes only from what the user types.
		/// </summary>
		public string From
		{
			get
			{
				return this.fromTextBox.Text;
			}
		}

		public string Subject
		{
			get
			{
				return this.subjectTextBox.Text;
			}
			set
			{
				this.subjectTextBox.Text = value;
			}
		}

		public string Message
		{
			get
			{
				return this.messageTextBox.Text;
			}
		}

		/// <summary>
		/// Write-only counterpart of Message, used to prefill the body.
		/// </summary>
		public string Body
		{
			set
			{
				this.messageTextBox.Text = value;
			}
		}
		
		private void SendButton_Click(object sender, EventArgs e)
		{
			// Disabling the inputs and calling DoEvents lets the disabled state paint before the
			// blocking send call.
			this.sendButton.Enabled = false;
			this.cancelButton.Enabled = false;
			this.subjectTextBox.Enabled = false;
			this.fromTextBox.Enabled = false;
			this.messageTextBox.Enabled = false;
			this.messageTextBox.ScrollBars = ScrollBars.None;
			Application.DoEvents();

			// The previous cursor is restored in finally even if SendMail throws, but in that case
			// the controls stay disabled.
			Cursor current = Cursor.Current;
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				// The form itself is passed along with the four field values, and the boolean
				// result decides whether the form closes.
				bool flag = UrlEncoder.SendMail(this, this.Recipient, this.From, this.Subject, this.Message);
				this.sendButton.Enabled = true;
				this.cancelButton.Enabled = true;
				this.subjectTextBox.Enabled = true;
				this.fromTextBox.Enabled = true;
				this.messageTextBox.Enabled = true;
				this.messageTextBox.ScrollBars = ScrollBars.Both;
				Application.DoEvents();
				// On false the form stays open with the fields enabled again, so the user can
				// retry or cancel.
				if (flag)
				{
					this.DialogResult = DialogResult.OK;
					this.Close();
				}
			}
			finally
			{
				Cursor.Current = current;
			}
		}
		
		private void CancelButton_Click(object sender, EventArgs e)
		{
			// The button's DialogResult is Cancel, so closing here reports Cancel to the caller.
			this.Close();
		}
		
		/// <summary>
		/// Holds the user32 SendMessage import used by OnVisibleChanged; the private constructor
		/// prevents instances.
		/// </summary>
		private sealed class NativeMethods
		{
			[DllImport("user32.dll", CharSet=CharSet.Auto)]
			public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, IntPtr lParam);
			
			private NativeMethods()
			{
			}
		}
	}
}
