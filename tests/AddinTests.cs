using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Configuration2;
using Reflector;
using Reflector.CodeModel;
using Resources2;
using Xunit;

namespace Security.Tests
{
	public class AddinTests
	{
		private static string AddinPath
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SampleAddin.dll"); }
		}

		/// <summary>
		/// Writes settings that list the given add-ins. The list is read only when its section
		/// holds the marker s1856 as well as the entries "0", "1", ...
		/// </summary>
		private static void WriteAddinSettings(params string[] addins)
		{
			ShellSupport.WriteSettings();
			ConfigurationManager settings = new ConfigurationManager();
			settings.Load(ShellSupport.SettingsPath);
			IConfiguration section = settings[StringTable.GetString(13091)];
			section.SetProperty(StringTable.GetString(1856), "1");
			for (int index = 0; index < addins.Length; index++)
			{
				section.SetProperty(index.ToString(), addins[index]);
			}
			settings.Save(ShellSupport.SettingsPath);
		}

		private static List<string> LanguageNames(ILanguageManager languages)
		{
			List<string> names = new List<string>();
			foreach (ILanguage language in languages.Languages)
			{
				names.Add(language.Name);
			}
			return names;
		}

		[Fact]
		public void AnAddinListedInTheSettingsAddsItsWindowMenuAndLanguageAtStartAndIsUnloadedAndKeptOnClose()
		{
			ShellSupport.RunOnUiThread(delegate()
			{
				WriteAddinSettings(AddinPath);
				Form window;
				ApplicationManager manager = ShellSupport.Start(out window);
				IWindowManager windowManager = (IWindowManager)manager.GetService(typeof(IWindowManager));
				ILanguageManager languages = (ILanguageManager)manager.GetService(typeof(ILanguageManager));
				try
				{
					Assert.Contains("Sample", LanguageNames(languages));
					IWindow addinWindow = windowManager.Windows["SampleAddin.Window"];
					Assert.False(addinWindow.Visible);
					MenuItem menu = null;
					foreach (MenuItem item in window.Menu.MenuItems)
					{
						if (item.Text == "Sample Add-in")
						{
							menu = item;
						}
					}
					menu.MenuItems[0].PerformClick();
					ShellSupport.Pump();
					Assert.True(addinWindow.Visible);
				}
				finally
				{
					ShellSupport.Close(manager, window);
				}
				Assert.DoesNotContain("Sample", LanguageNames(languages));
				ConfigurationManager saved = new ConfigurationManager();
				saved.Load(ShellSupport.SettingsPath);
				Assert.Equal(AddinPath, saved[StringTable.GetString(13091)].GetProperty("0"));
			});
		}

		/// <summary>
		/// Closes the first dialog of the given type that opens, keeping its text.
		/// </summary>
		private static System.Windows.Forms.Timer CloseWhenShown(Type dialogType, Action<Form> read)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				foreach (Form form in Application.OpenForms)
				{
					if (dialogType.IsInstanceOfType(form) && form.Visible)
					{
						timer.Stop();
						read(form);
						form.Close();
						return;
					}
				}
			};
			timer.Start();
			return timer;
		}

		[Fact]
		public void AddinsThatFailToLoadAreReportedTogetherInOneDialogAndTheOthersStillLoad()
		{
			ShellSupport.RunOnUiThread(delegate()
			{
				string missing = Path.Combine(Path.GetTempPath(), "missing-addin.dll");
				// A missing file, an assembly without add-ins and a second copy of an add-in.
				WriteAddinSettings(missing, TestSupport.SamplePath, AddinPath, AddinPath);
				string[] report = null;
				CloseWhenShown(typeof(ErrorDialog), delegate(Form dialog)
				{
					report = dialog.Controls[0].Text.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
				});
				Form window;
				ApplicationManager manager = ShellSupport.Start(out window);
				try
				{
					Assert.Equal(3, report.Length);
					Assert.StartsWith(missing + ": ", report[0]);
					Assert.StartsWith(TestSupport.SamplePath + ": ", report[1]);
					Assert.StartsWith(AddinPath + ": ", report[2]);
					Assert.Single(LanguageNames((ILanguageManager)manager.GetService(typeof(ILanguageManager))).FindAll(delegate(string name) { return name == "Sample"; }));
				}
				finally
				{
					ShellSupport.Close(manager, window);
				}
			});
		}
	}
}
