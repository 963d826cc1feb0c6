using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Configuration2;
namespace Dialogs
{
	internal sealed class AboutDialog:DialogBase
	{
		public AboutDialog()
		{
			Text=Resources2.StringTable.adu(44710);
			ClientSize=new Size(310, 240);
			string text=((AssemblyTitleAttribute)GetType().Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0]).Title;
			string text2=((AssemblyInformationalVersionAttribute)GetType().Assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)[0]).InformationalVersion;
			CultureInfo invariantCulture=CultureInfo.InvariantCulture;
			string text4=Resources2.StringTable.adu(44719);
			object[] array=new object[2];
			array[0]=text;
			array[1]=text2;
			// The table's format string gets the title as argument 0 and the version as argument
			// 1, formatted with the invariant culture.
			string text3=string.Format(invariantCulture, text4, array);
			PictureBox val=new PictureBox();
			val.Location=new Point(5, 5);
			val.Size=new Size(300, 80);
			// StretchImage scales the bitmap to the 300 by 80 box whatever its own size.
			val.SizeMode=PictureBoxSizeMode.StretchImage;
			val.Image=new Bitmap(GetType().Assembly.GetManifestResourceStream(Resources2.StringTable.adu(44744)));
			Controls.Add(val);
			System.Windows.Forms.Label val2=new System.Windows.Forms.Label();
			val2.FlatStyle=FlatStyle.System;
			val2.Text=text3;
			val2.Location=new Point(20, 100);
			val2.Size=new Size(270, 16);
			Controls.Add(val2);
			System.Windows.Forms.Label val3=new System.Windows.Forms.Label();
			val3.FlatStyle=FlatStyle.System;
			val3.Text=((AssemblyCopyrightAttribute)GetType().Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0]).Copyright;
			val3.Location=new Point(20, 118);
			val3.Size=new Size(270, 32);
			Controls.Add(val3);
			System.Windows.Forms.Label val4=new System.Windows.Forms.Label();
			val4.FlatStyle=FlatStyle.System;
			val4.Text=Resources2.StringTable.adu(44797);
			val4.Location=new Point(20, 150);
			val4.Size=new Size(270, 16);
			Controls.Add(val4);
			System.Windows.Forms.Label val5=new System.Windows.Forms.Label();
			val5.FlatStyle=FlatStyle.System;
			val5.Location=new Point(20, 170);
			val5.Size=new Size(270, 16);
			// Environment.Version is the version of the running common language runtime, placed
			// between two table strings.
			val5.Text=Resources2.StringTable.adu(44846)+Environment.Version.ToString()+Resources2.StringTable.adu(13301);
			Controls.Add(val5);
			HyperlinkLabel val6=new HyperlinkLabel();
			val6.FlatStyle=FlatStyle.System;
			val6.Location=new Point(20, 190);
			val6.Size=new Size(200, 16);
			val6.Text=Localizer.Localize(Resources2.StringTable.adu(24153));
			Controls.Add(val6);
			System.Windows.Forms.Button val7=new System.Windows.Forms.Button();
			val7.FlatStyle=FlatStyle.System;
			val7.Location=new Point(230, 210);
			val7.Text=Localizer.Localize(Resources2.StringTable.adu(42588));
			val7.Size=new Size(75, 23);
			val7.TabIndex=0;
			val7.DialogResult=DialogResult.OK;
			Controls.Add(val7);
			// The same button is both the accept and the cancel button, so Enter and Escape both
			// close the dialog with OK.
			AcceptButton=val7;
			CancelButton=val7;
		}
	}
}
