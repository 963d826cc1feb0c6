/*
 * Modal dialog that shows a bold, read-only line of text above an editable file path, with a
 * button that fills the path from an open-file dialog. The controls are laid out at fixed
 * positions in code. OK and Cancel close the dialog through their DialogResult values and are also
 * bound to Enter and Escape. SetPath fills the path box from outside the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Reflector;
using Configuration2;

namespace Dialogs
{
	internal sealed class FilePathDialog : DialogBase
	{
		private string message = null;

		private TextBox keyLabel;
		private TextBox keyPath;

		public FilePathDialog()
		{
			this.Text = ResourceManager.manager.GetString("Reflector.PublicKeyFindForm.Title");
			// Every control below is placed at fixed pixel positions inside this client area.
			this.ClientSize = new Size(408, 148);

			Label keyCaption = new Label();
			keyCaption.Text = ResourceManager.manager.GetString("Reflector.PublicKeyFindForm.KeyLabel.Text");
			keyCaption.FlatStyle = FlatStyle.System;
			keyCaption.Location = new Point(12, 12);
			keyCaption.Size = new Size(384, 16);
			this.Controls.Add(keyCaption);

			this.keyLabel = new TextBox();
			// A borderless, read-only, multiline text box kept out of the tab order looks like a
			// label while its text can still be selected and copied.
			this.keyLabel.Font = new Font(this.Font, FontStyle.Bold);
			this.keyLabel.BorderStyle = BorderStyle.None;
			this.keyLabel.ReadOnly = true;
			this.keyLabel.Multiline = true;
			this.keyLabel.TabStop = false;
			this.keyLabel.Location = new Point(12, 28);
			this.keyLabel.Size = new Size(384, 32);
			this.Controls.Add(this.keyLabel);

			Label pathCaption = new Label();
			pathCaption.Text = ResourceManager.manager.GetString("Reflector.PublicKeyFindForm.KeyPath.Text");
			pathCaption.FlatStyle = FlatStyle.System;
			pathCaption.Location = new Point(12, 64);
			pathCaption.Size = new Size(384, 16);
			this.Controls.Add(pathCaption);

			this.keyPath = new TextBox();
			this.keyPath.Location = new Point(12, 80);
			this.keyPath.Size = new Size(339, 21);
			// The tab order runs path box, browse, OK, then Cancel.
			this.keyPath.TabIndex = 1;
			this.Controls.Add(this.keyPath);

			Button browseButton = new Button();
			browseButton.FlatStyle = FlatStyle.System;
			browseButton.Text = ResourceManager.manager.GetString("FileDialogFilter.Generic.Dots");
			browseButton.Location = new Point(356, 80);
			// The browse button takes the text box's height so the two line up.
			browseButton.Size = new Size(40, this.keyPath.Height);
			browseButton.TabIndex = 2;
			browseButton.Click += new EventHandler(this.OnBrowseKeyFile);
			this.Controls.Add(browseButton);

			Button okButton = new Button();
			okButton.FlatStyle = FlatStyle.System;
			okButton.Location = new Point(241, 112);
			okButton.Text = Localizer.Localize(ResourceManager.manager.GetString("Reflector.Filters.OK"));
			okButton.TabIndex = 3;
			// Clicking OK closes the modal dialog with DialogResult.OK, and AcceptButton binds the
			// Enter key to it.
			okButton.DialogResult = DialogResult.OK;
			this.Controls.Add(okButton);
			this.AcceptButton = okButton;

			Button cancelButton = new Button();
			cancelButton.FlatStyle = FlatStyle.System;
			cancelButton.Location = new Point(321, 112);
			cancelButton.Text = ResourceManager.manager.GetString("Reflector.Filters.Cancel");
			cancelButton.TabIndex = 4;
			cancelButton.DialogResult = DialogResult.Cancel;
			// The Escape key triggers Cancel.
			this.CancelButton = cancelButton;
			this.Controls.Add(cancelButton);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetPath(string path)
		{
			// Writes straight into the editable path box; a later browse replaces it.
			this.keyPath.Text = path;
		}

		private void OnBrowseKeyFile(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Title = ResourceManager.manager.GetString("Reflector.PublicKeyFindForm.OpenFileDialogTitle");
			dialog.Filter = Localizer.Localize(ResourceManager.manager.GetString("FileDialogFilter.Key"));
			// The path changes only when a file is chosen; cancelling the file dialog keeps the
			// current text.
			if (dialog.ShowDialog(this) == DialogResult.OK)
			{
				this.keyPath.Text = dialog.FileName;
			}
		}
	}
}
