using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;

namespace Dialogs
{
	/// <summary>
	/// A label whose text is a web address, shown as a link and opened when it is clicked; where
	/// no program opens addresses, the click does nothing.
	/// </summary>
	internal sealed class HyperlinkLabel : LinkLabel
	{
		protected override void OnLinkClicked(LinkLabelLinkClickedEventArgs e)
		{
			base.OnLinkClicked(e);
			try
			{
				Process.Start(this.Text);
			}
			catch (Win32Exception)
			{
			}
		}
	}
}
