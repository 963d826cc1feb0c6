using System;
using System.Drawing;
using System.Windows.Forms;
using Dialogs;

namespace Configuration2
{
	/// <summary>
	/// Lists the add-ins that could not be loaded, each with its error.
	/// </summary>
	internal sealed class ErrorDialog : DialogBase
	{
		private TextBox text = new TextBox();

		public ErrorDialog()
		{
			this.Text = Localizer.Localize("AppName");
			this.ClientSize = new Size(390, 200);
			this.text.Location = new Point(8, 8);
			this.text.Size = new Size(374, 152);
			this.text.Multiline = true;
			this.text.ReadOnly = true;
			this.text.ScrollBars = ScrollBars.Both;
			// With wrapping off and both scroll bars, each error stays on one line and long paths
			// scroll sideways.
			this.text.WordWrap = false;
			this.Controls.Add(this.text);
			Button okButton = new Button();
			okButton.FlatStyle = FlatStyle.System;
			okButton.Location = new Point(307, 168);
			okButton.Size = new Size(75, 23);
			okButton.Text = Localizer.Localize(Resources.GetString("Dialog.OK"));
			okButton.DialogResult = DialogResult.OK;
			this.Controls.Add(okButton);
			this.AcceptButton = okButton;
			// The one button serves both roles, so Enter and Escape both close the dialog with OK.
			this.CancelButton = okButton;
		}

		public void AddError(string fileName, Exception exception)
		{
			// Appends one line per file with only the exception's message, not its stack trace.
			this.text.AppendText(fileName + ": " + exception.Message + Environment.NewLine);
		}
	}
}
