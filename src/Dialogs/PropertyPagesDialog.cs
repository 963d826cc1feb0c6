/*
 * Shows a list of property pages beside a panel that holds every page, one visible at a time. Each
 * page must also be a Control. All pages are added hidden, and selecting a row makes bxx show that
 * row's page. Commit and Cancel pass the call to every page in list order, whichever page is
 * shown.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Reflector;
using Configuration2;
namespace Dialogs
{
	internal sealed partial class PropertyPagesDialog:DialogBase
	{
		private ListView mPages;

		private Control mPanel;

		public PropertyPagesDialog(IEnumerable pages)
		{
			Text=Resources2.StringTable.adu(52148);
			ClientSize=new Size(400, 300);
			ColumnHeader column=new ColumnHeader();
			column.Width=100;
			mPages=new ListView();
			mPages.Location=new Point(12, 12);
			// The list is the column's width plus 8, so 108 pixels wide.
			mPages.Size=new Size(column.Width+8, 240);
			mPages.View=View.Details;
			mPages.HideSelection=false;
			mPages.MultiSelect=false;
			mPages.FullRowSelect=true;
			mPages.SelectedIndexChanged+=bxx;
			mPages.HeaderStyle=ColumnHeaderStyle.None;
			mPages.Columns.Add(column);
			Controls.Add(mPages);
			mPanel=new Control();
			mPanel.TabStop=false;
			// Right-aligned with a 12-pixel margin: 400 - 12 - 256 gives x = 132.
			mPanel.Location=new Point(ClientSize.Width-12-256, 12);
			mPanel.Size=new Size(256, 240);
			Controls.Add(mPanel);
			Button okButton=new Button();
			okButton.FlatStyle=FlatStyle.System;
			// OK sits left of Cancel with a 6-pixel gap: 400 - 12 - 75 - 6 - 75 = 232. Both
			// buttons get y = 300 - 23 - 12 = 265, and Cancel below gets x = 313.
			int x=ClientSize.Width-12-75-6-75;
			okButton.Location=new Point(x, ClientSize.Height-23-12);
			okButton.Size=new Size(75, 23);
			okButton.Text=Localizer.Localize(Resources2.StringTable.adu(42588));
			okButton.DialogResult=DialogResult.OK;
			Controls.Add(okButton);
			AcceptButton=okButton;
			Button cancelButton=new Button();
			cancelButton.FlatStyle=FlatStyle.System;
			x=ClientSize.Width-12-75;
			cancelButton.Location=new Point(x, ClientSize.Height-23-12);
			cancelButton.Size=new Size(75, 23);
			cancelButton.Text=Localizer.Localize(Resources2.StringTable.adu(13266));
			cancelButton.DialogResult=DialogResult.Cancel;
			Controls.Add(cancelButton);
			CancelButton=cancelButton;
			foreach (IPropertyPage page in pages)
			{
				ListViewItem item=new ListViewItem();
				item.Text=page.Title;
				item.Tag=page;
				mPages.Items.Add(item);
				// A page that is not a Control throws InvalidCastException here.
				Control control=(Control)page;
				control.Visible=false;
				mPanel.Controls.Add(control);
			}
			IntPtr handle=mPages.Handle;
			// Reading Handle above creates the list's native window before the first row is
			// selected. Indexing item 0 requires at least one page. Selecting it raises
			// SelectedIndexChanged, so bxx shows the first page.
			mPages.Items[0].Selected=true;
			mPages.Items[0].Focused=true;
		}

		/// <summary>
		/// Shows the page chosen in the list and hides the others.
		/// </summary>
		private void bxx(object sender, EventArgs e)
		{
			foreach (ListViewItem item in mPages.Items)
			{
				((Control)item.Tag).Visible=item.Selected;
			}
		}

		public void Commit()
		{
			foreach (ListViewItem item in mPages.Items)
			{
				IPropertyPage page=(IPropertyPage)item.Tag;
				page.Commit();
			}
		}

		public void Cancel()
		{
			foreach (ListViewItem item in mPages.Items)
			{
				IPropertyPage page=(IPropertyPage)item.Tag;
				page.Cancel();
			}
		}
	}
}
