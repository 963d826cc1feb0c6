/*
 * Builds a settings page with two font pickers, one for the text font and one for the outline
 * window font, each pairing a font-name list with a size list. It applies the chosen fonts to the
 * main window, to the supplied label object and to the outline window's content. Both settings
 * live in the DisassemblerSettings section as "name,size" text. When the page gets a parent, it
 * creates the pickers, fills them from the stored values through Cancel, and then calls Commit,
 * which writes the picker values back and re-applies the fonts. A name or size passed to the
 * constructor overrides both fonts every time Commit runs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;

using Reflector;
using Dialogs;
using Ui;

namespace Configuration2
{
	internal sealed partial class FontPropertyPage : Control, IPropertyPage
	{
		private IConfigurationManager m_configManager;
		private IWindowManager m_windowManager;
		private IProgressDialog m_fontLabel;
		/// <summary>
		/// Optional overrides for both fonts; null leaves the stored or fallback value, and m_size
		/// must parse as an invariant-culture number.
		/// </summary>
		private string m_name;
		private string m_size;
		/// <summary>
		/// Both pickers are null until the page gets a parent, and Commit skips writing while they
		/// are null.
		/// </summary>
		private FontPairPanel m_textFont;
		private FontPairPanel m_outlineWindowFont;

		public FontPropertyPage(IConfigurationManager configManager, IWindowManager windowManager, IProgressDialog fontLabel, string name, string size)
		{
			this.m_configManager = configManager;
			this.m_windowManager = windowManager;
			this.m_fontLabel = fontLabel;
			this.m_name = name;
			this.m_size = size;

			this.TabStop = false;
			// The pickers do not exist yet, so this call writes nothing and only applies the
			// stored fonts and the overrides.
			this.Commit();
		}

		public string Title
		{
			get { return "教程"; }
		}
		
		public void Commit()
		{
			IConfiguration config = null;
			MainWindow mainView = null;
			string fontName = null;
			float fontSize = 0;
			string settingName = null;
			float settingSize = 0;
			string value = null;
			string[] array = null;
			string outlineWindowName = null;
			float outlineWindowSize = 0;
			string outlineWindowValue = null;
			string[] outlineWindowArray = null;
			IWindow outlineWindow = null;
			char[] delimiter = null;

			config = m_configManager["DisassemblerSettings"];

			// Writing before reading makes the fonts applied below reflect the picker choices; a
			// picker left at both defaults stores an empty value.
			if (this.m_textFont != null)
			{
				config.SetProperty(Consts.TextFont, this.m_textFont.GetValue(), String.Empty);
			}
			if (this.m_outlineWindowFont != null)
			{
				config.SetProperty(Consts.OutlineWindowFont, this.m_outlineWindowFont.GetValue(), String.Empty);
			}

			// Fonts are applied only when the window manager is the MainWindow; otherwise Commit
			// stops after storing the values.
			mainView = this.m_windowManager as MainWindow;
			if (mainView != null)
			{
				// The system menu font supplies any name or size that is missing from a stored
				// value.
				fontName = SystemInformation.MenuFont.Name;
				fontSize = SystemInformation.MenuFont.SizeInPoints;

				settingName = fontName;
				settingSize = fontSize;
				value = config.GetProperty(Consts.TextFont, String.Empty);
				if (value != null && value.Length > 0)
				{
					delimiter = new char[] { ',' };
					// A stored "Consolas,10" gives the name Consolas and size 10; ",12" keeps the
					// fallback name and sets size 12; "Arial," keeps the fallback size. Sizes are
					// parsed with the invariant culture, matching the text the size list offers.
					array = value.Split(delimiter);

					if (array.Length > 0 && array[0].Length != 0)
					{
						settingName = array[0].Trim();
					}
					if (array.Length > 1 && array[1].Length != 0)
					{
						settingSize = Single.Parse(array[1].Trim(), CultureInfo.InvariantCulture.NumberFormat);
					}
				}

				outlineWindowName = fontName;
				outlineWindowSize = fontSize;
				outlineWindowValue = config.GetProperty(Consts.OutlineWindowFont, String.Empty);
				if (outlineWindowValue != null && outlineWindowValue.Length > 0)
				{
					delimiter = new char[] { ',' };
					outlineWindowArray = outlineWindowValue.Split(delimiter);

					if (outlineWindowArray.Length > 0 && outlineWindowArray[0].Length != 0)
					{
						outlineWindowName = outlineWindowArray[0].Trim();
					}
					if (outlineWindowArray.Length > 1 && outlineWindowArray[1].Length != 0)
					{
						outlineWindowSize = Single.Parse(outlineWindowArray[1].Trim(), CultureInfo.InvariantCulture.NumberFormat);
					}
				}

				// An override name replaces the names of both fonts, whatever the pickers or the
				// stored settings hold.
				if (this.m_name != null)
				{
					settingName = this.m_name;
					outlineWindowName = this.m_name;
				}

				if (this.m_size != null)
				{
					// Both parses read the same text, so either both succeed or the first one
					// throws; on failure a message is shown and both sizes keep their stored or
					// fallback values.
					try
					{
						settingSize = Single.Parse(this.m_size, CultureInfo.InvariantCulture.NumberFormat);
						outlineWindowSize = Single.Parse(this.m_size, CultureInfo.InvariantCulture.NumberFormat);
					}
					catch (FormatException)
					{
						MessageBox.Show(null, "尺寸是错误的.", Localizer.Localize("AppName"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
				}

				mainView.Font = new Font(settingName, settingSize);
				this.m_fontLabel.Font = new Font(settingName, settingSize);

				// The outline window is looked up by identifier and may be absent, in which case
				// only the main window and the label change.
				outlineWindow = this.m_windowManager.Windows[Consts.OutlineWindow];
				if (outlineWindow != null)
				{
					outlineWindow.Content.Font = new Font(outlineWindowName, outlineWindowSize);
				}
			}
		}

		public void Cancel()
		{
			// Reloads both pickers from the stored settings, discarding unsaved choices; this
			// needs the pickers to exist, which OnParentChanged ensures before its call.
			this.m_textFont.RestoreValue(this.m_configManager["DisassemblerSettings"].GetProperty(Consts.TextFont, String.Empty));
			this.m_outlineWindowFont.RestoreValue(this.m_configManager["DisassemblerSettings"].GetProperty(Consts.OutlineWindowFont, String.Empty));
		}

		protected override void OnParentChanged(EventArgs e)
		{
			Label label = null;
			Label label2 = null;

			if (this.Parent != null)
			{
				// Clearing first keeps a second parent change from adding a second set of
				// controls; the new pickers replace the fields.
				this.Controls.Clear();
				this.ClientSize = new Size(256, 240);

				label = new Label();
				label.FlatStyle = FlatStyle.System;
				label.Location = new Point(0, 3);
				label.Size = new Size(85, 16);
				label.Text = "教程设置:";
				this.Controls.Add(label);

				this.m_textFont = new FontPairPanel();
				this.m_textFont.Location = new Point(85, 0);
				this.Controls.Add(this.m_textFont);

				label2 = new Label();
				label2.FlatStyle = FlatStyle.System;
				label2.Location = new Point(0, 30);
				label2.Size = new Size(85, 16);
				label2.Text = "大纲窗口设置:";
				this.Controls.Add(label2);

				this.m_outlineWindowFont = new FontPairPanel();
				this.m_outlineWindowFont.Location = new Point(85, 27);
				this.Controls.Add(this.m_outlineWindowFont);

				// Cancel must come first: the new pickers start at their defaults, and Commit
				// would otherwise store empty values over the saved settings.
				this.Cancel();
				this.Commit();
			}
			base.OnParentChanged (e);
		}

		private sealed partial class FontPairPanel : Control
		{
			private FontNameBox m_fonts;
			private FontSizeBox m_sizes;

			public FontPairPanel()
			{
				this.TabStop = false;

				this.m_fonts = new FontNameBox();
				this.m_fonts.Location = new Point(0, 0);
				this.Controls.Add(this.m_fonts);

				this.m_sizes = new FontSizeBox();
				// The size list sits 5 pixels to the right of the name list, and the panel is
				// sized to enclose both with one pixel to spare.
				this.m_sizes.Location = new Point(this.m_fonts.Width + 5, 0);
				this.Controls.Add(this.m_sizes);

				this.Height = this.m_fonts.Height + 1;
				this.Width = this.m_sizes.Right + 1;
			}

			/// <summary>
			/// The chosen font as "name,size"; a part left at its default is empty, and both at
			/// their defaults give an empty text.
			/// </summary>
			public string GetValue()
			{
				// Index 0 is the default entry and -1 means nothing is selected, and both give an
				// empty part: Arial with the default size gives "Arial,", and the default name
				// with 12 gives ",12".
				string name = (this.m_fonts.SelectedIndex > 0) ? (string)this.m_fonts.SelectedItem : string.Empty;
				string size = (this.m_sizes.SelectedIndex > 0) ? (string)this.m_sizes.SelectedItem : string.Empty;
				return ((name.Length == 0) && (size.Length == 0)) ? string.Empty : (name + "," + size);
			}

			/// <summary>
			/// Shows a "name,size" value; a missing or unknown part shows the default.
			/// </summary>
			public void RestoreValue(string value)
			{
				// Split always returns at least one element, so parts[0] exists even for an empty
				// value, which selects both defaults.
				string[] parts = value.Split(',');
				string name = parts[0].Trim();
				this.m_fonts.SelectedIndex = 0;
				if (name.Length > 0)
				{
					// The name list is filled lazily, so a stored name is added on its own to make
					// it selectable before the full list loads.
					if (!this.m_fonts.Items.Contains(name))
					{
						this.m_fonts.Items.Add(name);
					}
					this.m_fonts.SelectedItem = name;
				}
				this.m_sizes.SelectedIndex = 0;
				// Sizes are matched as text against the fixed list, so a stored size that is not
				// listed, such as 13, restores the default.
				if ((parts.Length > 1) && this.m_sizes.Items.Contains(parts[1].Trim()))
				{
					this.m_sizes.SelectedItem = parts[1].Trim();
				}
			}

			internal sealed partial class FontNameBox : ComboBox
			{
				/// <summary>
				/// True when the installed-font list must be loaded again; it starts true so that
				/// the first drop-down or key press fills the list.
				/// </summary>
				private bool m_fired;

				public FontNameBox()
				{
					this.Width = 123;
					this.DropDownWidth = 200;
					this.DropDownStyle = ComboBoxStyle.DropDownList;
					this.MaxDropDownItems = 12;
					this.Items.Add("(系统默认)");
					this.m_fired = true;
				}

				/// <summary>
				/// Lists the installed fonts after the default entry, the first time and again
				/// after the installed fonts change; the chosen font stays chosen.
				/// </summary>
				private void LoadValues()
				{
					if (this.m_fired)
					{
						this.m_fired = false;
						object selected = this.SelectedItem;
						this.BeginUpdate();
						// Entries from index 1 on are removed so that the default entry stays
						// first.
						while (this.Items.Count > 1)
						{
							this.Items.RemoveAt(1);
						}
						foreach (FontFamily family in FontFamily.Families)
						{
							this.Items.Add(family.Name);
						}
						this.EndUpdate();
						this.SelectedIndex = 0;
						// A selected name that is not among the installed families, including one
						// that RestoreValue added, falls back to the default entry.
						if ((selected != null) && this.Items.Contains(selected))
						{
							this.SelectedItem = selected;
						}
					}
				}

				private void OnInstalledFontsChanged(object sender, EventArgs e)
				{
					this.m_fired = true;
				}

				protected override void OnDropDown(EventArgs e)
				{
					this.LoadValues();
					base.OnDropDown(e);
				}

				protected override void OnHandleCreated(EventArgs e)
				{
					// SystemEvents raises this event from a static source, so the handler is
					// removed again in OnHandleDestroyed to release the box.
					Microsoft.Win32.SystemEvents.InstalledFontsChanged += new EventHandler(this.OnInstalledFontsChanged);
					base.OnHandleCreated(e);
				}

				protected override void OnKeyDown(KeyEventArgs e)
				{
					this.LoadValues();
					base.OnKeyDown(e);
				}

				protected override void OnHandleDestroyed(EventArgs e)
				{
					Microsoft.Win32.SystemEvents.InstalledFontsChanged -= new EventHandler(this.OnInstalledFontsChanged);
					base.OnHandleDestroyed(e);
				}
			}

			internal sealed class FontSizeBox : ComboBox
			{
				/// <summary>
				/// Sizes in points, listed after the default entry and formatted with the invariant
				/// culture so they match the text that Commit parses and RestoreValue compares.
				/// </summary>
				private static readonly float[] Sizes = new float[] { 6, 7, 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 36, 48, 72 };

				public FontSizeBox()
				{
					this.Width = 40;
					this.DropDownWidth = 40;
					this.MaxDropDownItems = 12;
					this.DropDownStyle = ComboBoxStyle.DropDownList;
					this.Items.Add("(默认)");
					for (int i = 0; i < FontPropertyPage.FontPairPanel.FontSizeBox.Sizes.Length; i++)
					{
						this.Items.Add(FontPropertyPage.FontPairPanel.FontSizeBox.Sizes[i].ToString(CultureInfo.InvariantCulture.NumberFormat));
					}
				}
			}
		}
	}
}
