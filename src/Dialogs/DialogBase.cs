using System.Windows.Forms;

namespace Dialogs
{
	/// <summary>
	/// The base of the program's dialogs: a fixed frame without minimize and maximize boxes,
	/// kept out of the task bar and centred on its owner. Resizable dialogs set their own border.
	/// </summary>
	internal class DialogBase : Form
	{
		public DialogBase()
		{
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
		}
	}
}
