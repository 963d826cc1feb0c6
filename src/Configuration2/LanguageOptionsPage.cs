/*
 * An options page that builds its controls once it has a parent, loads them from one configuration
 * section and writes them back. OnParentChanged creates a checkbox, a language list, three choice
 * lists and a text box, then calls Cancel to fill them from stored properties. Commit does the
 * reverse, turning each control's checked state, text or selected index into a string property
 * value and making the chosen language active. The item order of each choice list must stay in
 * step with the index-to-value tables in both Commit and Cancel. Commit and Cancel need the
 * controls, which exist only after the page has been given a parent.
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
	[TypeId(0x107)]
	internal sealed class LanguageOptionsPage : Control, IPropertyPage
	{
		private IConfigurationManager configurationManager;
		private ILanguageManager languageManager;
		private CheckBox optionCheckBox;
		private ComboBox languageComboBox;
		private ComboBox firstChoiceComboBox;
		private ComboBox secondChoiceComboBox;
		private ComboBox thirdChoiceComboBox;
		private TextBox valueTextBox;

		/// <summary>
		/// Only stores the managers, and no child controls exist yet. A null language manager
		/// leaves the language list empty and makes Commit leave the active language alone. TabStop
		/// is false so that focus moves to the child controls rather than the page.
		/// </summary>
		public LanguageOptionsPage( IConfigurationManager manager, ILanguageManager languageManager)
		{
			try
			{
				this.configurationManager = manager;
				this.languageManager = languageManager;
				this.TabStop = false;
			}
			catch(Exception exception)
			{
				ExceptionReporter.Report( exception, 0x64e, this, manager, languageManager );
				throw;
			}
		}

		public string Title
		{
			get
			{
				try
				{
				    // The same table entry also names the configuration section that Commit and
				    // Cancel read and write.
				    return StringTable.adu(0x2A58);
				}
				catch(Exception exception)
				{
					ExceptionReporter.Report( exception, 0x64f, this );
					throw;
				}
			}
		}

		/// <summary>
		/// Saves every control into the section. The checkbox becomes one of two table strings and
		/// the text box text is stored as typed. For each key, the third SetProperty argument is
		/// the same entry that Cancel uses as that key's default.
		/// </summary>
		public void Commit()
		{
		    IConfiguration configuration = null;
		    int selectedIndex = 0;
			try
			{
				configuration = this.configurationManager[ StringTable.adu(0x2A58) ];
                configuration.SetProperty(StringTable.adu(0x31C6), (this.optionCheckBox.Checked ? StringTable.adu(0x31BD) : StringTable.adu(0x2ca2)), StringTable.adu(0x31BD));
				configuration.SetProperty(StringTable.adu(0x2C5D), this.valueTextBox.Text, StringTable.adu(0x2C6E));
                // Indexes 0 to 2 match the three items added in OnParentChanged, in order.
                // SelectedIndex -1, meaning nothing is picked, matches no case, so the property is
                // not written.
                switch (( selectedIndex = this.thirdChoiceComboBox.SelectedIndex ) )
				{
					case 0:
						configuration.SetProperty( StringTable.adu(0x5D2D), StringTable.adu(0x5D3E), StringTable.adu(0x5D3E) );
						break;

					case 1:
						configuration.SetProperty( StringTable.adu(0x5D2D), StringTable.adu(0x5D47), StringTable.adu(0x5D3E) );
						break;

					case 2:
						configuration.SetProperty( StringTable.adu(0x5D2D), StringTable.adu(0x5D58), StringTable.adu(0x5D3E) );
						break;
				}
				// Same index-to-string mapping as above for the second list's three items; -1
				// writes nothing.
				switch ( (selectedIndex = this.secondChoiceComboBox.SelectedIndex ) )
				{
					case 0:
						configuration.SetProperty( StringTable.adu(0x5D65), StringTable.adu(0x5D7A), StringTable.adu(0x5D7A) );
						break;

					case 1:
						configuration.SetProperty( StringTable.adu(0x5D65), StringTable.adu(0x5D87), StringTable.adu(0x5D7A) );
						break;

					case 2:
						configuration.SetProperty( StringTable.adu(0x5D65), StringTable.adu(0x5539), StringTable.adu(0x5D7A) );
						break;
				}
				// Five cases for the five items in the first list. The stored strings are separate
				// table entries from the displayed ones, so each case pairs an item's position
				// with the value saved for it.
				switch ( ( selectedIndex = this.firstChoiceComboBox.SelectedIndex) )
				{
					case 0:
						configuration.SetProperty( StringTable.adu(0x2C73), StringTable.adu(0x5539), StringTable.adu(0x2C84) );
						break;

					case 1:
						configuration.SetProperty( StringTable.adu(0x2C73), StringTable.adu(0x1D84), StringTable.adu(0x2C84) );
						break;

					case 2:
						configuration.SetProperty( StringTable.adu(0x2C73), StringTable.adu(0x2C84), StringTable.adu(0x2C84) );
						break;

					case 3:
						configuration.SetProperty( StringTable.adu(0x2C73), StringTable.adu(0x5D8C), StringTable.adu(0x2C84) );
						break;

					case 4:
                        configuration.SetProperty(StringTable.adu(0x2C73), StringTable.adu(0x5D91), StringTable.adu(0x2C84));
						break;
				}
				// The combo's index is used directly as an index into Languages; this relies on
				// Cancel having filled the combo in the same order as that list.
				if ( this.languageManager != null )
				{
					this.languageManager.ActiveLanguage = this.languageManager.Languages[this.languageComboBox.SelectedIndex];
				}
			}
			catch(Exception exception)
			{
				ExceptionReporter.Report( exception, 0x650, configuration, selectedIndex, this );
				throw;
			}
		}

		/// <summary>
		/// Reloads every control from the section, discarding unsaved edits; OnParentChanged also
		/// calls it for the first fill.
		/// </summary>
		public void Cancel()
		{
		    IConfiguration configuration = null;
		    int index = 0;
			string value = null;
			try
			{
				configuration = this.configurationManager[ StringTable.adu(0x2A58) ];
				// When this key exists and holds the same string the checkbox uses for checked, it
				// is cleared and the second-choice property is set through the two-argument
				// overload. This runs before the reads below, so the second list shows the new
				// value, and Cancel can change stored configuration here.
				if (configuration.HasProperty( StringTable.adu(0x2C89) ) && (configuration.GetProperty( StringTable.adu(0x2C89) ) == StringTable.adu(0x31BD)))
				{
					configuration.ClearProperty( StringTable.adu(0x2C89) );
					configuration.SetProperty( StringTable.adu(0x5D65), StringTable.adu(0x5D87) );
				}
				// A missing property falls back to the very string it is compared with, so the box
				// starts checked until something else is saved.
				this.optionCheckBox.Checked = configuration.GetProperty( StringTable.adu(0x31C6), StringTable.adu(0x31BD) ) == StringTable.adu(0x31BD);
				this.valueTextBox.Text = configuration.GetProperty( StringTable.adu(0x2C5D), StringTable.adu(0x2C6E) );
				// A stored value matching none of the three strings leaves the previous selection;
				// on the first fill that is -1, so nothing is selected.
				value = configuration.GetProperty(StringTable.adu(0x5D2D), StringTable.adu(0x5D3E));
				if (value == StringTable.adu(0x5D3E))
				{
					this.thirdChoiceComboBox.SelectedIndex = 0;
				}
				else if (value == StringTable.adu(0x5D47))
				{
					this.thirdChoiceComboBox.SelectedIndex = 1;
				}
				else if (value == StringTable.adu(0x5D58))
				{
					this.thirdChoiceComboBox.SelectedIndex = 2;
				}
				// Same matching for the first list's five values; an unknown value keeps the
				// current selection.
				value = configuration.GetProperty(StringTable.adu(0x2C73), StringTable.adu(0x2C84));
				if (value == StringTable.adu(0x5539))
				{
					this.firstChoiceComboBox.SelectedIndex = 0;
				}
				else if (value == StringTable.adu(0x1D84))
				{
					this.firstChoiceComboBox.SelectedIndex = 1;
				}
				else if (value == StringTable.adu(0x2C84))
				{
					this.firstChoiceComboBox.SelectedIndex = 2;
				}
				else if (value == StringTable.adu(0x5D8C))
				{
					this.firstChoiceComboBox.SelectedIndex = 3;
				}
				else if (value == StringTable.adu(0x5D91))
				{
					this.firstChoiceComboBox.SelectedIndex = 4;
				}
				// Second list: the defaults for both read and comparison are entry 0's value, so a
				// missing property selects item 0.
				value = configuration.GetProperty(StringTable.adu(0x5D65), StringTable.adu(0x5D7A));
				if (value == StringTable.adu(0x5D7A))
				{
					this.secondChoiceComboBox.SelectedIndex = 0;
				}
				else if (value == StringTable.adu(0x5D87))
				{
					this.secondChoiceComboBox.SelectedIndex = 1;
				}
				else if (value == StringTable.adu(0x5539))
				{
					this.secondChoiceComboBox.SelectedIndex = 2;
				}
				// Cleared and refilled on every call so that positions match Languages one to one;
				// after Clear the selection is -1, and it stays -1 if no entry equals the active
				// language.
				this.languageComboBox.Items.Clear();
				if(this.languageManager != null)
				{
					for(index = 0; index < this.languageManager.Languages.Count; index++)
					{
						this.languageComboBox.Items.Add(this.languageManager.Languages[index].Name);
						if(this.languageManager.ActiveLanguage == this.languageManager.Languages[index])
						{
							this.languageComboBox.SelectedIndex = index;
						}
					}
				}
			}
			catch ( Exception exception )
            {
                ExceptionReporter.Report( exception, 0x651, configuration, index, value, this );
                throw;
            }
      
		}

		/// <summary>
		/// Whenever the page gets a non-null parent, it throws away any existing children, builds
		/// fresh ones and fills them through Cancel; becoming parentless keeps the current
		/// controls. Labels sit at x 0 with width 80, and inputs at x 85, with each row 27 pixels
		/// below the last (y 35, 62, 89, 116 and 143). base.OnParentChanged runs after the build
		/// either way.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
		    Label languageLabel = null;
		    Label firstChoiceLabel = null;
			Label secondChoiceLabel = null;
			Label thirdChoiceLabel = null;
			Label valueLabel = null;
			try
			{
				if(this.Parent != null)
				{
					this.Controls.Clear();
					this.ClientSize = new Size( 0x100, 0x100 );
					this.optionCheckBox = new CheckBox();
					this.optionCheckBox.FlatStyle = FlatStyle.System;
					this.optionCheckBox.Location = new Point( 0, 0 );
					this.optionCheckBox.Size = new Size( 200, 24 );
					this.optionCheckBox.Text = StringTable.adu(0x5D96);
					this.Controls.Add(this.optionCheckBox);
					languageLabel = new Label();
					languageLabel.FlatStyle = FlatStyle.System;
					languageLabel.Text = StringTable.adu(0x5DAF);
					languageLabel.Location = new Point( 0, 0x23 );
					languageLabel.Size = new Size( 80, 0x10 );
					this.Controls.Add(languageLabel);
					this.languageComboBox = new ComboBox();
					this.languageComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
					this.languageComboBox.Location = new Point( 0x55, 0x20 );
					this.languageComboBox.Width = 0x7b;
					this.Controls.Add(this.languageComboBox);
					firstChoiceLabel = new Label();
					firstChoiceLabel.FlatStyle = FlatStyle.System;
					firstChoiceLabel.Text = StringTable.adu(0x5DC0);
					firstChoiceLabel.Location = new Point( 0, 0x3e );
					firstChoiceLabel.Size = new Size( 80, 0x10 );
					this.Controls.Add(firstChoiceLabel);
					this.firstChoiceComboBox = new ComboBox();
					this.firstChoiceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
					this.firstChoiceComboBox.Location = new Point( 0x55, 0x3b );
					this.firstChoiceComboBox.Width = 0x7b;
                    // Item order is the index order that Commit and Cancel map to stored values,
                    // so adding or reordering items means changing both tables.
                    this.firstChoiceComboBox.Items.Add(StringTable.adu(0x5539));
                    this.firstChoiceComboBox.Items.Add(StringTable.adu(0x5DD5));
                    this.firstChoiceComboBox.Items.Add(StringTable.adu(0x5DE2));
                    this.firstChoiceComboBox.Items.Add(StringTable.adu(0x5DEF));
					this.firstChoiceComboBox.Items.Add(StringTable.adu(0x5DFC));
					this.Controls.Add(this.firstChoiceComboBox);
					secondChoiceLabel = new Label();
					secondChoiceLabel.FlatStyle = FlatStyle.System;
					secondChoiceLabel.Text = StringTable.adu(0x5E09);
					secondChoiceLabel.Location = new Point( 0, 0x59 );
					secondChoiceLabel.Size = new Size( 80, 0x10 );
					this.Controls.Add(secondChoiceLabel);
					this.secondChoiceComboBox = new ComboBox();
					this.secondChoiceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
					this.secondChoiceComboBox.Location = new Point( 0x55, 0x56 );
					this.secondChoiceComboBox.Width = 0x7b;
					// Three items whose positions 0 to 2 match the second-list cases in Commit and
					// Cancel.
					this.secondChoiceComboBox.Items.Add(StringTable.adu(0x5D7A));
				    this.secondChoiceComboBox.Items.Add(StringTable.adu(0x5E1E));
                    this.secondChoiceComboBox.Items.Add(StringTable.adu(0x5539));
					this.Controls.Add(this.secondChoiceComboBox);
					thirdChoiceLabel = new Label();
					thirdChoiceLabel.FlatStyle = FlatStyle.System;
					thirdChoiceLabel.Text = StringTable.adu(0x5E2F);
					thirdChoiceLabel.Location = new Point( 0, 0x74 );
					thirdChoiceLabel.Size = new Size( 80, 0x10 );
					this.Controls.Add(thirdChoiceLabel);
					this.thirdChoiceComboBox = new ComboBox();
					this.thirdChoiceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
					this.thirdChoiceComboBox.Location = new Point( 0x55, 0x71 );
					this.thirdChoiceComboBox.Width = 0x7b;
                    // Three items whose positions 0 to 2 match the third-list cases in Commit and
                    // Cancel.
                    this.thirdChoiceComboBox.Items.Add(StringTable.adu(0x5D3E));
                    this.thirdChoiceComboBox.Items.Add(StringTable.adu(0x5D47));
                    this.thirdChoiceComboBox.Items.Add(StringTable.adu(0x5D58));
					this.Controls.Add(this.thirdChoiceComboBox);
					valueLabel = new Label();
					valueLabel.FlatStyle = FlatStyle.System;
					valueLabel.Text = StringTable.adu(0x5E44);
					valueLabel.Location = new Point( 0, 0x8f );
					valueLabel.Size = new Size( 80, 0x10 );
					this.Controls.Add(valueLabel);
					this.valueTextBox = new TextBox();
					this.valueTextBox.Location = new Point( 0x55, 140 );
					this.valueTextBox.Width = 0x24;
					this.Controls.Add(this.valueTextBox);
					this.Cancel();
				}
                base.OnParentChanged(e);
			}
			catch ( Exception exception )
            {
                ExceptionReporter.Report( exception, 0x652, languageLabel, firstChoiceLabel, secondChoiceLabel, thirdChoiceLabel, valueLabel, this, e );
                throw;
            }
		}
	}
}
