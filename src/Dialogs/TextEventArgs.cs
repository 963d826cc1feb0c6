/*
 * Event data holding a text fixed at construction and a handled flag that starts false and is
 * changed through SetHandled.
 */
using System;
using System.Windows.Forms;

using Reflector;
using Reflector.CodeModel;

namespace Dialogs
{
	internal sealed class TextEventArgs : EventArgs
	{
		private string text = null;
		private bool handled = false;

		public TextEventArgs(string actionLink)
		{
			text = actionLink;
			handled = false;
		}

		public string Text
		{
			get
			{
				return text;
			}
		}

		public bool IsHandled()
		{
			return handled;
		}

		public void SetHandled(bool value)
		{
			handled = value;
		}
	}
}
