/*
 * Tree node holding a text message, shown as its label and written verbatim to the formatter.
 */
using Reflector.CodeModel;

namespace App.Tree
{
	internal sealed class MessageNode : ServiceTreeNode
	{
		public string Message
		{
			get
			{
				return (string)Value;
			}
		}

		public void SetMessage(string message)
		{
			int index = 0;
			Value = message;
			this.Text = message;
			// Selected and unselected icons share one index.
			this.SelectedImageIndex = index = 166;
			ImageIndex = index;
		}

		public override void Write(IFormatter formatter, ILanguage language, ILanguageWriterConfiguration configuration)
		{
			formatter.Write(Message);
		}
	}
}
