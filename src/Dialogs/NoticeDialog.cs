/*
 * Shows a fixed notice beside an image, laid out like ImageMessageDialog but with its own message,
 * names and resource image. The button closes the dialog.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Configuration2;
namespace Dialogs
{
	internal sealed class NoticeDialog:DialogBase
	{
		private System.Windows.Forms.Button mCloseButton;

		private System.Windows.Forms.Label mMessageLabel;

		private System.Windows.Forms.Label mImageLabel;

		private IContainer components=null;

		public NoticeDialog()
		{
			InitializeComponent();
			// The label exists only after InitializeComponent, so the image is assigned here.
			mImageLabel.Image=new Bitmap(typeof(StaticHelper).Assembly.GetManifestResourceStream(Resources2.StringTable.adu(22490)));
		}

		private void OnCloseClick(object sender, EventArgs e)
		{
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing&&components!=null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			mCloseButton=new System.Windows.Forms.Button();
			mImageLabel=new System.Windows.Forms.Label();
			mMessageLabel=new System.Windows.Forms.Label();
			SuspendLayout();
			mCloseButton.Anchor=AnchorStyles.Bottom|AnchorStyles.Right;
			mCloseButton.FlatStyle=FlatStyle.System;
			mCloseButton.Location=new Point(408, 77);
			mCloseButton.Name=Resources2.StringTable.adu(22147);
			mCloseButton.Size=new Size(75, 23);
			mCloseButton.TabIndex=4;
			mCloseButton.Text=Resources2.StringTable.adu(996);
			mCloseButton.Click+=OnCloseClick;
			mImageLabel.Location=new Point(12, 9);
			mImageLabel.Name=Resources2.StringTable.adu(22164);
			mImageLabel.Size=new Size(66, 64);
			mImageLabel.TabIndex=11;
			mMessageLabel.FlatStyle=FlatStyle.System;
			mMessageLabel.Location=new Point(98, 18);
			mMessageLabel.Name=Resources2.StringTable.adu(22189);
			mMessageLabel.Size=new Size(385, 55);
			mMessageLabel.TabIndex=9;
			mMessageLabel.Text=Resources2.StringTable.adu(22555);
			ClientSize=new Size(495, 112);
			Controls.Add(mImageLabel);
			Controls.Add(mMessageLabel);
			Controls.Add(mCloseButton);
			Name=Resources2.StringTable.adu(22717);
			Text=Resources2.StringTable.adu(22746);
			ResumeLayout(false);
		}
	}
}
