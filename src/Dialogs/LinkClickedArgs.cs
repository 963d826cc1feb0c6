using System;

namespace Dialogs
{
	/// <summary>
	/// Event data for a member link clicked in the documentation view: the link text after the
	/// member-link prefix.
	/// </summary>
	internal sealed class LinkClickedArgs : EventArgs
	{
		private readonly string linkText;

		public LinkClickedArgs(string linkText)
		{
			this.linkText = linkText;
		}

		public string LinkText
		{
			get
			{
				return this.linkText;
			}
		}
	}
}
