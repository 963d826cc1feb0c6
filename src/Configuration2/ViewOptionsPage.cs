/*
 * An options page with four checkboxes and one two-item list, all bound to properties of a single
 * configuration section. OnParentChanged recreates the controls and calls Cancel to load them.
 * Commit writes each checkbox back as one of two table strings and the list's choice as one of two
 * values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SmartAssembly.SmartExceptionsCore;
using Reflector;
using Diagnostics;
using StringTable = Resources2.StringTable;

namespace Configuration2
{
	[TypeId(0xa7)]
	internal sealed class ViewOptionsPage : Control, IPropertyPage
	{
		private IConfigurationManager configurationManager;
		private CheckBox secondCheckBox;
		private CheckBox thirdCheckBox;
		private CheckBox fourthCheckBox;
		private CheckBox firstCheckBox;
		private ComboBox choiceComboBox;

        /// <summary>
        /// Only stores the configuration manager; the controls are created in OnParentChanged, so
        /// Commit and Cancel must not run before that.
        /// </summary>
        public ViewOptionsPage(IConfigurationManager manager)
		{
			try
			{
				this.configurationManager = manager;
				this.TabStop = false;
			}
			catch(Exception exception)
			{
				ExceptionReporter.Report( exception,0x35b, this, manager );
				throw;
			}
		}

		public string Title
		{
			get
            {
                try
                {
                    return StringTable.adu(0x4914);
                }
                catch(Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x35c, this);
                    throw;
                }
            }
		}

		/// <summary>
		/// Each checkbox is stored as one of two strings, with the unchecked string passed as the
		/// third argument. The list's index 0 or 1 picks the stored string, and -1 writes nothing.
		/// The checkboxes are written in a different order from their top-to-bottom layout.
		/// </summary>
		public void Commit()
		{
		    IConfiguration configuration = null;
		    int selectedIndex = 0;
			try
			{
				configuration = this.configurationManager[StringTable.adu(0x267E)];
				configuration.SetProperty(StringTable.adu(0x4921), (this.secondCheckBox.Checked ? StringTable.adu(0x31BD) : StringTable.adu(0x2ca2)), StringTable.adu(0x2ca2));
				configuration.SetProperty(StringTable.adu(0x493A), (this.thirdCheckBox.Checked ? StringTable.adu(0x31BD) : StringTable.adu(0x2ca2)), StringTable.adu(0x2ca2));
				configuration.SetProperty(StringTable.adu(0x31A0), (this.fourthCheckBox.Checked ? StringTable.adu(0x31BD) : StringTable.adu(0x2ca2)), StringTable.adu(0x2ca2));
				configuration.SetProperty(StringTable.adu(0x4957), (this.firstCheckBox.Checked ? StringTable.adu(0x31BD) : StringTable.adu(0x2ca2)), StringTable.adu(0x2ca2));
				selectedIndex = this.choiceComboBox.SelectedIndex;
				switch (selectedIndex)
				{
					case 0:
                        configuration.SetProperty(StringTable.adu(0x4968), StringTable.adu(0x4979), StringTable.adu(0x4979));
						break;

					case 1:
                        configuration.SetProperty(StringTable.adu(0x4968), StringTable.adu(0x497E), StringTable.adu(0x4979));
						break;
				}
			}
			catch(Exception exception)
            {
                ExceptionReporter.Report(exception, 0x35d, configuration, selectedIndex, this);
                throw;
            }
           
		}

		/// <summary>
		/// A missing checkbox property falls back to the unchecked string, so the box starts
		/// cleared; a list value other than the two known strings keeps the current selection.
		/// </summary>
		public void Cancel()
		{
		    IConfiguration configuration = null;
		    string value = null;
			try
			{
                configuration = this.configurationManager[StringTable.adu(0x267E)];
				this.secondCheckBox.Checked = configuration.GetProperty( StringTable.adu(0x4921), StringTable.adu(0x2ca2) ) == StringTable.adu(0x31BD);
				this.thirdCheckBox.Checked = configuration.GetProperty( StringTable.adu(0x493A), StringTable.adu(0x2ca2) ) == StringTable.adu(0x31BD);
				this.fourthCheckBox.Checked = configuration.GetProperty( StringTable.adu(0x31A0), StringTable.adu(0x2ca2) ) == StringTable.adu(0x31BD);
				this.firstCheckBox.Checked = configuration.GetProperty( StringTable.adu(0x4957), StringTable.adu(0x2ca2) ) == StringTable.adu(0x31BD);
				// The default read here equals index 0's value, so a missing property selects the
				// first item.
				value = configuration.GetProperty(StringTable.adu(0x4968), StringTable.adu(0x4979));
				if (value == StringTable.adu(0x4979))
				{
					this.choiceComboBox.SelectedIndex = 0;
				}
				else if (value == StringTable.adu(0x497E))
				{
					this.choiceComboBox.SelectedIndex = 1;
				}
			}
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 0x35e, configuration, value, this);
                throw;
            }
        }

		/// <summary>
		/// Rebuilds the children on every parent change, even when the page is being removed from
		/// its parent, and always reloads them through Cancel. The checkboxes stack 24 pixels apart
		/// at y 0, 24, 48 and 72. The label at y 107 sits 3 pixels below the list at y 104 so their
		/// text lines up.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
	    {
		    Label choiceLabel = null;
			try
			{
				this.Controls.Clear();
				this.ClientSize = new Size( 0x100, 240 );
				this.firstCheckBox = new CheckBox();
                this.firstCheckBox.FlatStyle = FlatStyle.System;
				this.firstCheckBox.Location = new Point( 0, 0 );
				this.firstCheckBox.Size = new Size( 250, 24 );
                this.firstCheckBox.Text = StringTable.adu(0x498F);
				this.Controls.Add( this.firstCheckBox );
				this.secondCheckBox = new CheckBox();
				this.secondCheckBox.FlatStyle = FlatStyle.System;
				this.secondCheckBox.Location = new Point( 0, 24 );
				this.secondCheckBox.Size = new Size( 200, 24 );
				this.secondCheckBox.Text = StringTable.adu(0x49BC);
				this.Controls.Add(this.secondCheckBox);
				this.thirdCheckBox = new CheckBox();
				this.thirdCheckBox.FlatStyle = FlatStyle.System;
				this.thirdCheckBox.Location = new Point( 0, 48 );
				this.thirdCheckBox.Size = new Size( 200, 24 );
                this.thirdCheckBox.Text = StringTable.adu(0x49D9);
				this.Controls.Add(this.thirdCheckBox);
				this.fourthCheckBox = new CheckBox();
				this.fourthCheckBox.FlatStyle = FlatStyle.System;
				this.fourthCheckBox.Location = new Point( 0, 72 );
				this.fourthCheckBox.Size = new Size( 200, 24 );
                this.fourthCheckBox.Text = StringTable.adu(0x49FA);
				this.Controls.Add(this.fourthCheckBox);
				choiceLabel = new Label();
				choiceLabel.FlatStyle = FlatStyle.System;
                choiceLabel.Text = StringTable.adu(0x4A1B);
				choiceLabel.Location = new Point( 0, 0x6b );
				choiceLabel.Size = new Size( 0x37, 0x10 );
				this.Controls.Add(choiceLabel);
				this.choiceComboBox = new ComboBox();
				this.choiceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
				this.choiceComboBox.Location = new Point( 60, 0x68 );
				this.choiceComboBox.Width = 0x7b;
                // Positions 0 and 1 must match the two cases in Commit and Cancel.
                this.choiceComboBox.Items.Add(StringTable.adu(0x4A2C));
				this.choiceComboBox.Items.Add(StringTable.adu(0x4A39));
				this.Controls.Add(this.choiceComboBox);
				this.Cancel();
                base.OnParentChanged(e);
            }
            catch(Exception exception)
            {
                ExceptionReporter.Report(exception, 0x35f, choiceLabel, this, e);
                throw;
            }
        }
	}
}
