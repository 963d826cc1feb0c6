/*
 * Shows a bottom-docked strip with an icon, a fixed notice and a dismiss button. The strip is
 * hidden from construction once a per-user registry value has been written. Pressing the button
 * only raises Dismissed. Close writes that value and hides the bar, so later instances start
 * hidden.
 */
using System;
using Microsoft.Win32;
using System.Drawing;
using System.Windows.Forms;

namespace Dialogs {
	sealed class NoticeBar : System.Windows.Forms.Control {
		public NoticeBar()
		{
			this.BackColor=System.Drawing.Color.Khaki;
			this.Dock=System.Windows.Forms.DockStyle.Bottom;
			this.Size=new System.Drawing.Size(400,40);

			System.Windows.Forms.Label imageLabel=new System.Windows.Forms.Label();
			imageLabel.Location=new System.Drawing.Point(8,8);
			imageLabel.Size=new System.Drawing.Size(24,24);
			imageLabel.AutoSize=false;
			imageLabel.Image=new Bitmap(typeof(Configuration2.StaticHelper).Assembly.GetManifestResourceStream("Reflector.ObjectBrowser.Resources.MiniNote.png"));

			System.Windows.Forms.Label textLabel=new System.Windows.Forms.Label();
			textLabel.Location=new System.Drawing.Point(40,4);
			textLabel.Text="Now Object Browser support all visibilities. You can define from the Configuration dialog which one will be shown. (F9)";
			textLabel.Size=new System.Drawing.Size(240,50);
			textLabel.Anchor=System.Windows.Forms.AnchorStyles.Top|System.Windows.Forms.AnchorStyles.Left|System.Windows.Forms.AnchorStyles.Right;
			
			System.Windows.Forms.Button button=new System.Windows.Forms.Button();
			button.Anchor=System.Windows.Forms.AnchorStyles.Top|System.Windows.Forms.AnchorStyles.Right;
			// Placed from the initial 400-pixel width, so the button starts at x=276 and ends at
			// 396. The right anchor then keeps it 4 pixels from the right edge as the bar resizes.
			button.Location=new System.Drawing.Point(this.Width-124,4);
			button.Size=new System.Drawing.Size(120,32);
			button.Text="Ignore this message";
			button.FlatStyle=System.Windows.Forms.FlatStyle.System;
			button.Click+=new System.EventHandler(this.button_Click);

			this.Controls.Add(imageLabel);
			this.Controls.Add(button);
			this.Controls.Add(textLabel);

			// CreateSubKey opens the key or creates it, so the read also works on first run. A
			// null value means the notice was never closed.
			RegistryKey key=Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Fusion.RegistryPaths.GetUserKeyPath());
			object value=key.GetValue("1.9.1");
			this.Visible=value==null;
		}

		public void Close()
		{
			RegistryKey key=Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Fusion.RegistryPaths.GetUserKeyPath());
			key.SetValue("1.9.1",1);
			this.Visible=false;
		}

		#region Events
		private void button_Click(object sender, System.EventArgs e)
		{
			this.OnIgnore(System.EventArgs.Empty);
		}

		private System.EventHandler ignore;
		public event System.EventHandler Dismissed {
			add{ignore+=value;}
			remove{ignore-=value;}
		}

		private void OnIgnore(System.EventArgs e)
		{
			// Copies the delegate so that a handler removed between the null check and the call
			// cannot cause a null invocation.
			EventHandler ignore=this.ignore;
			if(ignore!=null)
				ignore(this,e);
		}
		#endregion
	}
}
