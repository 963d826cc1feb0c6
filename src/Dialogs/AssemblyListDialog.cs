/*
 * Lists the assemblies of an IAssemblyManager, one row each, and lets the user select several. The
 * constructor lays out the list and buttons, then calls bxu to fill it. Each row is an
 * AssemblyListItem whose Assembly setter stores the assembly in Tag and writes the name, version,
 * culture, public key token and location columns. GetSelectedAssemblies reads the assemblies back
 * from the selected rows, in list order.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using Reflector.CodeModel;
using Configuration2;
namespace Dialogs
{
	internal sealed partial class AssemblyListDialog:DialogBase
	{
		private IAssemblyManager mAssemblyManager;

		private ListView mAssemblies;

		public AssemblyListDialog(IAssemblyManager assemblyManager)
		{
			// Must be set before bxu runs at the end of the constructor, because bxu reads it.
			mAssemblyManager=assemblyManager;
			ClientSize=new Size(410, 400);
			Text=Resources2.StringTable.adu(52702);
			System.Windows.Forms.Label label=new System.Windows.Forms.Label();
			label.FlatStyle=FlatStyle.System;
			label.Location=new Point(16, 8);
			label.Text=Resources2.StringTable.adu(52723);
			label.Size=new Size(150, 16);
			Controls.Add(label);
			ColumnHeader[] columns=new ColumnHeader[5];
			columns[0]=new ColumnHeader();
			columns[0].Text=Resources2.StringTable.adu(1346);
			columns[0].Width=270;
			columns[1]=new ColumnHeader();
			columns[1].Text=Resources2.StringTable.adu(7723);
			columns[1].Width=110;
			columns[2]=new ColumnHeader();
			columns[2].Text=Resources2.StringTable.adu(46237);
			columns[2].Width=75;
			columns[3]=new ColumnHeader();
			columns[3].Text=Resources2.StringTable.adu(46250);
			columns[3].Width=125;
			columns[4]=new ColumnHeader();
			columns[4].Text=Resources2.StringTable.adu(9176);
			// The five columns total 1080 pixels against a 378-pixel list, so the later columns,
			// including the location, are reached by scrolling sideways.
			columns[4].Width=500;
			mAssemblies=new ListView();
			mAssemblies.Location=new Point(16, 24);
			mAssemblies.Size=new Size(378, 332);
			mAssemblies.View=View.Details;
			mAssemblies.Columns.AddRange(columns);
			mAssemblies.MultiSelect=true;
			mAssemblies.FullRowSelect=true;
			mAssemblies.HideSelection=false;
			mAssemblies.SmallImageList=StaticHelper.GetImageList();
			Controls.Add(mAssemblies);
			System.Windows.Forms.Button okButton=new System.Windows.Forms.Button();
			okButton.FlatStyle=FlatStyle.System;
			okButton.Location=new Point(239, 365);
			okButton.Size=new Size(75, 23);
			okButton.Text=Resources2.StringTable.adu(52752);
			okButton.DialogResult=DialogResult.OK;
			Controls.Add(okButton);
			AcceptButton=okButton;
			System.Windows.Forms.Button cancelButton=new System.Windows.Forms.Button();
			cancelButton.FlatStyle=FlatStyle.System;
			cancelButton.Location=new Point(319, 365);
			cancelButton.Size=new Size(75, 23);
			cancelButton.Text=Localizer.Localize(Resources2.StringTable.adu(13266));
			cancelButton.DialogResult=DialogResult.Cancel;
			Controls.Add(cancelButton);
			CancelButton=cancelButton;
			bxu();
		}

		/// <summary>
		/// One row per loaded assembly.
		/// </summary>
		private void bxu()
		{
			foreach (IAssembly assembly in mAssemblyManager.Assemblies)
			{
				AssemblyListItem item=new AssemblyListItem();
				item.Assembly=assembly;
				mAssemblies.Items.Add(item);
			}
		}

		/// <summary>
		/// The assemblies of the selected rows.
		/// </summary>
		public ICollection GetSelectedAssemblies()
		{
			ArrayList assemblies=new ArrayList();
			// Every row is an AssemblyListItem added by bxu, so the cast in the loop holds. With
			// nothing selected, an empty list is returned.
			foreach (AssemblyListItem item in mAssemblies.Items)
			{
				if (item.Selected)
				{
					assemblies.Add(item.Assembly);
				}
			}
			return assemblies;
		}

		private sealed class AssemblyListItem:ListViewItem
		{
			public IAssembly Assembly
			{
				get
				{
					return (IAssembly)Tag;
				}
				set
				{
					Tag=value;
					// An assembly with a non-empty Status gets a different image and shows the
					// same table string in the version, culture and token columns instead of their
					// values. A null or empty Status takes the normal path below.
					if (value.Status!=null&&value.Status.Length>0)
					{
						ImageIndex=166;
						Text=((IAssemblyReference)value).Name;
						SubItems.Add(Resources2.StringTable.adu(11352));
						SubItems.Add(Resources2.StringTable.adu(11352));
						SubItems.Add(Resources2.StringTable.adu(11352));
						SubItems.Add(((IAssemblyLocation)value).Location);
						return;
					}
					ImageIndex=151;
					Text=((IAssemblyReference)value).Name;
					SubItems.Add(((IAssemblyReference)value).Version.ToString());
					// An empty culture string is shown as a table string instead of a blank cell.
					SubItems.Add(((IAssemblyReference)value).Culture.Length==0?Resources2.StringTable.adu(46280):((IAssemblyReference)value).Culture);
					SubItems.Add(ToString(((IAssemblyReference)value).PublicKeyToken));
					SubItems.Add(((IAssemblyLocation)value).Location);
				}
			}

			/// <summary>
			/// Formats each byte with the table's format string in the invariant culture and joins
			/// the pieces in order. An empty token gives an empty string.
			/// </summary>
			private string ToString(byte[] value)
			{
				string text=string.Empty;
				for (int i=0;i<value.Length;i++)
				{
					text+=value[i].ToString(Resources2.StringTable.adu(23195), CultureInfo.InvariantCulture);
				}
				return text;
			}
		}
	}
}
