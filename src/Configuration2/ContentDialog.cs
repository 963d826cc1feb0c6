/*
 * Wraps a PasswordPage in a dialog whose only button is OK. The button closes the dialog with
 * DialogResult.OK and also answers the Enter key.
 */
using System.Drawing;
using System.Windows.Forms;
using Reflector;
using Reflector.CodeModel;
using Dialogs;

namespace Configuration2
{
    sealed class ContentDialog : DialogBase
    {
        public ContentDialog(PasswordPage page)
        {
            Control content = page;
            this.Text = "Enter type and field";

            content.Location = new Point(12, 12);
            Controls.Add(content);
            // Height reserves 12 pixels above the page, 20 between the page and the button, 23 for
            // the button and 12 below it, matching where the button is placed.
            base.ClientSize = new Size(content.Width + 12 + 12, content.Height + 12 + 12 + 8 + 23 + 12);

            Button b = new Button();
            b.FlatStyle = FlatStyle.System;
            b.Location = new Point(ClientSize.Width - 12 - 75, ClientSize.Height - 23 - 12);
            b.Size = new Size(75, 23);
            b.Text = Localizer.Localize("&OK");
            b.DialogResult = DialogResult.OK;
            Controls.Add(b);
            base.AcceptButton = b;
        }
    }
}
