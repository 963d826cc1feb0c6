/*
 * Dialog that runs an AssemblyExporter and shows its log and progress. SetOperation must supply
 * the task before Start is pressed, and the text box mirrors the task's name both ways. Starting
 * makes the box read-only, which doubles as the running flag, hooks Application.Idle and passes
 * the dialog to the task as its ILogWriter. The task reports back through Log, AddName, RemoveName
 * and SetLimit, which marshal onto the UI thread. OnIdle polls IsRunning and restores the controls
 * once the task stops.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using Configuration2;

namespace Dialogs
{
	internal sealed partial class ProgressDialog : DialogBase, ILogWriter
	{
		private TextBox filter = new TextBox();
		private TextBox text = new TextBox();
		private ProgressBar progress = new ProgressBar();
		private Button button = new Button();
		private Button cancel = new Button();
		private AssemblyExporter task;
		/// <summary>
		/// Counts RemoveName calls since the last start; it is reported as the number of items
		/// found.
		/// </summary>
		private int lineCount;

		public ProgressDialog()
		{
			Label label = null;
			this.Text = "Progress";

			this.MinimumSize = new Size(300, 200);
			this.ClientSize = new Size(390, 290);

			label = new Label();
			label.FlatStyle = FlatStyle.System;
			label.Location = new Point(8, 8);
			label.Text = "Filter:";
			label.Size = new Size(200, 16);
			this.Controls.Add(label);

			this.filter.TabIndex = 1;
			this.filter.Location = new Point(8, 24);
			this.filter.Size = new Size(374, this.filter.Height);
			this.filter.TextChanged += new EventHandler(this.HandleFilterTextChanged);
			this.Controls.Add(this.filter);

			this.text.Location = new Point(8, 54);
			// Fills the width with 8-pixel margins and leaves 48 pixels below for the buttons: 290
			// - 54 - 8 - 32 - 8 gives a height of 188.
			this.text.Size = new Size(this.ClientSize.Width - 8 - 8, this.ClientSize.Height - this.text.Top - 8 - 32 - 8);
			// 8 MiB, or 8388608 characters, of log text.
			this.text.MaxLength = 1024 * 1024 * 8;
			this.text.TabIndex = 4;
			this.text.ScrollBars = ScrollBars.Vertical;
			this.text.ReadOnly = true;
			this.text.Multiline = true;
			this.text.WordWrap = false;
			this.Controls.Add(this.text);

			this.progress.Location = new Point(8, 262);
			// Ends 32 pixels left of the Start button: 390 - 8 - 75 - 5 - 75 - 32 - 8 gives 187
			// pixels.
			this.progress.Size = new Size(this.ClientSize.Width - 8 - 75 - 5 - 75 - 32 - 8, 15);
			this.progress.TabStop = false;
			this.progress.Visible = false;
			this.Controls.Add(this.progress);

			this.button.FlatStyle = FlatStyle.System;
			this.button.Text = "&Start";
			this.button.Location = new Point(this.ClientSize.Width - 75 - 8 - 75 - 5, this.ClientSize.Height - 32);
			this.button.Size = new Size(75, 23);
			this.button.TabIndex = 2;
			this.button.Click += new EventHandler(this.StartOrStopClick);
			this.Controls.Add(this.button);

			this.cancel.FlatStyle = FlatStyle.System;
			this.cancel.Text = "&Close";
			this.cancel.Location = new Point(this.ClientSize.Width - 75 - 8, this.ClientSize.Height - 32);
			this.cancel.Size = new Size(75, 23);
			this.cancel.TabIndex = 3;
			this.cancel.Click += new EventHandler(this.CancelClick);
			this.Controls.Add(this.cancel);

			this.AcceptButton = this.button;
			this.CancelButton = this.cancel;
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			if (this.task != null)
			{
				// Each time visibility changes, the box is reloaded from the task; if the text
				// differs, this fires HandleFilterTextChanged, which writes the same name back.
				this.filter.Text = this.task.GetName();
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			this.Cancel();
			base.OnClosing(e);
			// The idle handler is removed only when the close goes ahead; a vetoed close keeps
			// polling the task.
			if (!e.Cancel)
			{
				Application.Idle -= new EventHandler(this.OnIdle);
			}
		}

		private void OnIdle(object sender, EventArgs e)
		{
			// Runs on every idle while hooked; once the task stops, it unlocks the box and
			// re-enables the buttons that Cancel disabled.
			if (!this.task.IsRunning())
			{
				this.filter.ReadOnly = false;
				this.button.Text = "&Start";
				this.button.Enabled = true;
				this.cancel.Enabled = true;
				this.progress.Visible = false;
				this.Log(String.Format("{0} item(s) found.", this.lineCount));
				this.Log("Done.");
				Application.Idle -= new EventHandler(this.OnIdle);
			}
		}

		private void StartOrStopClick(Object sender, EventArgs e)
		{
			Application.DoEvents();
			// An editable box means nothing is running, so the click starts a run; otherwise it
			// stops the current one.
			if (!this.filter.ReadOnly)
			{
				this.filter.ReadOnly = true;
				this.button.Text = "&Stop";
				this.text.Text = String.Empty;
				this.progress.Value = 0;
				this.progress.Visible = true;
				this.lineCount = 0;
				// Hooked before StartTask, so a task that ends at once is still noticed on the
				// next idle.
				Application.Idle += new EventHandler(this.OnIdle);
				this.StartTask();
			}
			else
			{
				this.Cancel();
			}
		}

		private void CancelClick(Object sender, EventArgs e)
		{
			this.Cancel();
		}

		private void Cancel()
		{
			// Acts only while a run is in progress; the box stays read-only until OnIdle sees the
			// task end.
			if (this.filter.ReadOnly)
			{
				this.button.Enabled = false;
				this.cancel.Enabled = false;
				this.progress.Visible = false;
				this.task.Cancel();
				this.Log("<<< CANCELED >>>");
			}
		}

		/// <summary>
		/// Marshals the line to the UI thread and blocks until it is written, so log lines keep
		/// their order. On the UI thread itself the line is written at once (Mono's EndInvoke
		/// there would wait for ever).
		/// </summary>
		private void WriteLine(string value)
		{
			this.Invoke(new LineWriter(this.WriteLineInternal), new object[] { value });
		}

		public void SetOperation(AssemblyExporter value)
		{
			this.task = value;
		}

		private void StartTask()
		{
			this.task.Start(this);
		}

		/// <summary>
		/// The box above the log names the folder the task writes to.
		/// </summary>
		private void HandleFilterTextChanged(object sender, EventArgs e)
		{
			if (this.task != null)
			{
				this.task.SetName(this.filter.Text);
			}
		}

		private void WriteLineInternal(string value)
		{
			this.text.AppendText(value + Environment.NewLine);
		}

		private void SetProgress(int value)
		{
			// Clamps from above only: with the default Maximum of 100, 130 shows as 100; values
			// below Minimum make the setter throw.
			this.progress.Value = Math.Min(value, this.progress.Maximum);
		}

		#region ILogWriter Members
		/// <summary>
		/// The progress in percent, shown from any thread.
		/// </summary>
		public void SetLimit(int value)
		{
			this.BeginInvoke(new ProgressSetter(this.SetProgress), new object[] { value });
		}

		public void Log(string value)
		{
			this.WriteLine(value);
		}

		public void AddName(string value)
		{
			this.WriteLine(value);
		}

		public void RemoveName(string value)
		{
			this.lineCount++;
			this.WriteLine(value);
		}
		#endregion

		private delegate void LineWriter(string value);

		private delegate void ProgressSetter(int value);
	}
}
