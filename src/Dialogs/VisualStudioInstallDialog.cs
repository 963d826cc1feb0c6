using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Reflector.AddinInstallation;
using Configuration2;
using VisualStudioAddinSetup;
namespace Dialogs
{
	internal sealed partial class VisualStudioInstallDialog:DialogBase
	{
		private readonly IVisualStudioSetup mSetup;

		private System.Windows.Forms.Label mNotRegisteredLabel;

		private System.Windows.Forms.Label mLabel2;

		private System.Windows.Forms.Label mImageLabel;

		private IContainer components;

		private System.Windows.Forms.CheckBox mCheckBox1;

		private System.Windows.Forms.CheckBox mCheckBox2;

		private System.Windows.Forms.Button mButton1;

		private System.Windows.Forms.CheckBox mCheckBox3;

		private System.Windows.Forms.Button mButton2;

		private System.Windows.Forms.GroupBox mVersionGroup;

		private System.Windows.Forms.Label mLabel3;

		private System.Windows.Forms.GroupBox mGroupBox2;

		private System.Windows.Forms.Label mLabel4;

		private System.Windows.Forms.CheckBox mOptionCheckBox;

		private System.Windows.Forms.Label mLabel5;

		public VisualStudioInstallDialog(IVisualStudioSetup setup)
		{
			components=null;
			mSetup=setup;
			bys();
			// Throws if the named resource stream is absent, because Bitmap gets a null stream.
			mImageLabel.Image=new Bitmap(typeof(StaticHelper).Assembly.GetManifestResourceStream(Resources2.StringTable.adu(22795)));
			if (setup.IsRegistered())
			{
				mVersionGroup.Visible=true;
				mNotRegisteredLabel.Visible=false;
				mVersionGroup.Text=Resources2.StringTable.adu(44883);
				// Every enum value gets a checkbox. Versions missing from the settings are
				// disabled and unchecked.
				foreach (VisualStudioVersion version in Enum.GetValues(typeof(VisualStudioVersion)))
				{
					System.Windows.Forms.CheckBox checkBox=byq(version);
					// GetSettings is called once per version, not once for the loop.
					IDictionary settings=mSetup.GetSettings();
					bool available=settings.Contains(version);
					checkBox.Enabled=available;
					// The && avoids indexing a missing key. A present value must be a boxed bool,
					// or the cast throws.
					checkBox.Checked=available&&(bool)settings[version];
					string format=(available?Resources2.StringTable.adu(44985):Resources2.StringTable.adu(44920));
					// The format string differs for available and unavailable versions; both take
					// the version's display text.
					checkBox.Text=string.Format(format, byr(version));
				}
			}
			else
			{
				mVersionGroup.Visible=false;
				mNotRegisteredLabel.Visible=true;
			}
			mOptionCheckBox.Checked=hc.bph();
		}

		/// <summary>
		/// Disposes the designer container only when disposing and when one exists.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing&&components!=null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void OnButtonClick(object sender, EventArgs e)
		{
		}
	}
}
