/*
 * Lets the user choose, for each VisualStudioVersion value, whether IVisualStudioSetup should
 * install or uninstall for it, and sets one stored option. The constructor builds the controls
 * with bys. If the setup reports itself registered, it fills the three version check boxes from
 * GetSettings; otherwise it shows a note in the same place. On OK, OnButtonClick compares each box
 * with the stored setting, calls InstallFor or UninstallFor only where they differ, then writes
 * the option through hc. Cancel has no handler, so it changes nothing.
 */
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
			// mImageLabel is created in bys, so the image can only be set after that call.
			mImageLabel.Image=new Bitmap(typeof(StaticHelper).Assembly.GetManifestResourceStream(Resources2.StringTable.adu(22795)));
			if (setup.IsRegistered())
			{
				mVersionGroup.Visible=true;
				mNotRegisteredLabel.Visible=false;
				mVersionGroup.Text=Resources2.StringTable.adu(44883);
				// One pass per enum value, each mapped to a box by byq. A version missing from the
				// settings gets a disabled, unchecked box.
				foreach (VisualStudioVersion version in Enum.GetValues(typeof(VisualStudioVersion)))
				{
					System.Windows.Forms.CheckBox checkBox=byq(version);
					IDictionary settings=mSetup.GetSettings();
					bool available=settings.Contains(version);
					checkBox.Enabled=available;
					// The stored value must be a boxed bool, since it is cast. The && keeps the
					// cast from running for an absent version.
					checkBox.Checked=available&&(bool)settings[version];
					// The format string depends on availability, and argument 0 is the year from
					// byr, for example 2008 for VS2008.
					string format=(available?Resources2.StringTable.adu(44985):Resources2.StringTable.adu(44920));
					checkBox.Text=string.Format(format, byr(version));
				}
			}
			else
			{
				mVersionGroup.Visible=false;
				mNotRegisteredLabel.Visible=true;
			}
			// The box is checked when the registry value exists, whatever it holds.
			mOptionCheckBox.Checked=hc.bph();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing&&components!=null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// OK installs for each checked version that has no manifest yet and removes the manifest
		/// of each unchecked one, then keeps the option.
		/// </summary>
		private void OnButtonClick(object sender, EventArgs e)
		{
			if (mSetup.IsRegistered())
			{
				IDictionary settings=mSetup.GetSettings();
				foreach (VisualStudioVersion version in Enum.GetValues(typeof(VisualStudioVersion)))
				{
					// Only boxes that differ from the stored setting cause a call. For example,
					// with VS2008 stored true and its box cleared, UninstallFor(VS2008) runs.
					// Unchanged and absent versions are skipped.
					if (settings.Contains(version)&&(byq(version).Checked!=(bool)settings[version]))
					{
						if (byq(version).Checked)
						{
							mSetup.InstallFor(version);
						}
						else
						{
							mSetup.UninstallFor(version);
						}
					}
				}
			}
			// The option is written even when the setup is not registered.
			hc.SetOption(mOptionCheckBox.Checked);
		}

		/// <summary>
		/// Lays out the dialog: the image and the text at the top, the versions to install for
		/// or the note that the add-in is not registered, the option, and OK and Cancel.
		/// </summary>
		private void bys()
		{
			mImageLabel=new System.Windows.Forms.Label();
			mImageLabel.Location=new Point(8, 8);
			mImageLabel.Size=new Size(66, 64);
			mLabel2=new System.Windows.Forms.Label();
			mLabel2.Location=new Point(82, 8);
			mLabel2.Size=new Size(300, 64);
			mNotRegisteredLabel=new System.Windows.Forms.Label();
			mNotRegisteredLabel.Location=new Point(8, 80);
			mNotRegisteredLabel.Size=new Size(374, 90);
			mVersionGroup=new System.Windows.Forms.GroupBox();
			mVersionGroup.Location=new Point(8, 80);
			mVersionGroup.Size=new Size(374, 90);
			mCheckBox1=new System.Windows.Forms.CheckBox();
			mCheckBox2=new System.Windows.Forms.CheckBox();
			mCheckBox3=new System.Windows.Forms.CheckBox();
			// The boxes stack 22 pixels apart starting from 18, so they sit at 18, 40 and 62
			// inside the 90-pixel group.
			int top=18;
			foreach (System.Windows.Forms.CheckBox checkBox in new System.Windows.Forms.CheckBox[] { mCheckBox1, mCheckBox2, mCheckBox3 })
			{
				checkBox.FlatStyle=FlatStyle.System;
				checkBox.Location=new Point(8, top);
				checkBox.Size=new Size(356, 20);
				mVersionGroup.Controls.Add(checkBox);
				top+=22;
			}
			mLabel3=new System.Windows.Forms.Label();
			mLabel4=new System.Windows.Forms.Label();
			mLabel5=new System.Windows.Forms.Label();
			mGroupBox2=new System.Windows.Forms.GroupBox();
			mGroupBox2.Location=new Point(8, 176);
			mGroupBox2.Size=new Size(374, 56);
			mOptionCheckBox=new System.Windows.Forms.CheckBox();
			mOptionCheckBox.FlatStyle=FlatStyle.System;
			mOptionCheckBox.Location=new Point(8, 20);
			mOptionCheckBox.Size=new Size(356, 20);
			mGroupBox2.Controls.Add(mOptionCheckBox);
			mButton1=new System.Windows.Forms.Button();
			mButton1.FlatStyle=FlatStyle.System;
			mButton1.Location=new Point(226, 240);
			mButton1.Size=new Size(75, 23);
			mButton1.Text=Localizer.Localize(Resources2.StringTable.adu(42588));
			mButton1.DialogResult=DialogResult.OK;
			mButton1.Click+=new EventHandler(OnButtonClick);
			mButton2=new System.Windows.Forms.Button();
			mButton2.FlatStyle=FlatStyle.System;
			mButton2.Location=new Point(307, 240);
			mButton2.Size=new Size(75, 23);
			mButton2.Text=Localizer.Localize(Resources2.StringTable.adu(13266));
			mButton2.DialogResult=DialogResult.Cancel;
			ClientSize=new Size(390, 272);
			// mNotRegisteredLabel and mVersionGroup share one position and size, and the
			// constructor makes exactly one of them visible.
			Controls.AddRange(new Control[] { mImageLabel, mLabel2, mNotRegisteredLabel, mVersionGroup, mGroupBox2, mButton1, mButton2 });
			AcceptButton=mButton1;
			CancelButton=mButton2;
		}

		/// <summary>
		/// The check box of a Visual Studio version, in the order of the versions.
		/// </summary>
		private System.Windows.Forms.CheckBox byq(VisualStudioVersion version)
		{
			switch (version)
			{
				case VisualStudioVersion.VS2005:
					return mCheckBox1;
				case VisualStudioVersion.VS2008:
					return mCheckBox2;
			}
			// Any version other than VS2005 and VS2008 falls through to the third box, so an enum
			// with more than three values would have several versions sharing it.
			return mCheckBox3;
		}

		/// <summary>
		/// The year of a version, as its check box names it.
		/// </summary>
		private static string byr(VisualStudioVersion version)
		{
			// Drops the first two characters of the enum name, so VS2005 gives 2005.
			return version.ToString().Substring(2);
		}
	}

	/// <summary>
	/// The add-in option kept in the program's key under HKEY_CURRENT_USER.
	/// </summary>
	internal static class hc
	{
		public static bool bph()
		{
			Microsoft.Win32.RegistryKey key=Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Fusion.RegistryPaths.GetUserKeyPath());
			// Only the value's presence counts; a missing key or a missing value both read as
			// false.
			return (key!=null)&&(key.GetValue("AddinOption")!=null);
		}

		public static void SetOption(bool value)
		{
			// CreateSubKey opens the key for writing, or creates it when it is absent.
			using (Microsoft.Win32.RegistryKey key=Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Fusion.RegistryPaths.GetUserKeyPath()))
			{
				if (value)
				{
					key.SetValue("AddinOption", 1);
				}
				else
				{
					// With false as the second argument, DeleteValue does not throw when the value
					// is already gone, so clearing the option twice is harmless.
					key.DeleteValue("AddinOption", false);
				}
			}
		}
	}
}
