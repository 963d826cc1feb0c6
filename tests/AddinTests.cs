using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Configuration2;
using Dialogs;
using Fusion;
using Microsoft.Win32;
using Reflector.AddinInstallation;
using Reflector;
using Reflector.CodeModel;
using Resources2;
using VisualStudioAddinSetup;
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

		// Visual Studio is not on this machine: the keys of an edition are written into Mono's
		// file-based registry, with its user folder in a temporary folder.
		private static string VersionKey(VisualStudioVersion version)
		{
			return StringTable.GetString(0x2268) + StringTable.GetString(0x21bb + 5 * (int)version);
		}

		private static string RegisterEdition(VisualStudioVersion version, string userFolder)
		{
			using (RegistryKey machine = Registry.LocalMachine.CreateSubKey(VersionKey(version)))
			{
				machine.SetValue(StringTable.GetString(0x2253), "installed");
				machine.Flush();
			}
			using (RegistryKey user = Registry.CurrentUser.CreateSubKey(VersionKey(version)))
			{
				user.SetValue(StringTable.GetString(0x21ce), userFolder);
				user.Flush();
			}
			return Path.Combine(Path.Combine(userFolder, StringTable.GetString(0x21eb)), StringTable.GetString(0x21f4));
		}

		// A manifest in the shape the installer reads back: its assembly element names the add-in.
		private static void WriteManifest(string path, string assemblyPath)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, "<" + StringTable.GetString(0x221a) + ">" + assemblyPath + "</" + StringTable.GetString(0x221a) + ">");
		}

		/// <summary>
		/// Starts the program with one option as its own process, as the setup of the add-in
		/// starts it, and waits for it to end.
		/// </summary>
		private static int RunProgram(string option)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Security.exe") + "\" " + option);
			start.UseShellExecute = false;
			using (Process process = Process.Start(start))
			{
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		[Fact]
		public void ValidateAndCommitFindTheEditionsOfTheStandInAndCommitRemovesOnlyThisAddinsManifestsAndTheStorage()
		{
			string folder = Path.Combine(Path.GetTempPath(), "vs-standin-" + Guid.NewGuid().ToString("N"));
			// The add-in and the file beside it that mark the add-in as registered.
			string addin = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.GetString(0x1cb7));
			string registered = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.GetString(0x1ca6));
			string storage = Path.Combine(StorageManager.GetStorageRoot(), StringTable.adu(7069));
			try
			{
				File.WriteAllText(addin, string.Empty);
				File.WriteAllText(registered, string.Empty);
				string ours = RegisterEdition(VisualStudioVersion.VS2008, Path.Combine(folder, "2008"));
				WriteManifest(ours, addin);
				// Deleting the program's key also drops this process's copy of it, so the value
				// that the program's own process writes is read back from the registry's files.
				Registry.CurrentUser.DeleteSubKeyTree(RegistryPaths.GetUserKeyPath(), false);

				// Validate finds the edition's manifest already there; every start then installs.
				Assert.Equal(0, RunProgram("-" + StringTable.GetString(10699)));
				Assert.True(File.Exists(ours));
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPaths.GetUserKeyPath()))
				{
					string entry = StringTable.GetString(0x1cfd) + Fusion.EmbeddedResourceReader.ReadEmbeddedText() + StringTable.GetString(0x1cfd);
					Assert.StartsWith(entry, (string)key.GetValue(StringTable.GetString(0x1cdc)));
				}

				string foreign = RegisterEdition(VisualStudioVersion.VS2010, Path.Combine(folder, "2010"));
				WriteManifest(foreign, "/elsewhere/addin.dll");
				Directory.CreateDirectory(Path.Combine(storage, "cached"));
				Assert.Equal(0, RunProgram("-" + StringTable.GetString(10682)));
				Assert.False(File.Exists(ours));
				Assert.True(File.Exists(foreign));
				Assert.Empty(Directory.GetFileSystemEntries(storage));
			}
			finally
			{
				foreach (VisualStudioVersion version in Enum.GetValues(typeof(VisualStudioVersion)))
				{
					Registry.LocalMachine.DeleteSubKeyTree(VersionKey(version), false);
					Registry.CurrentUser.DeleteSubKeyTree(VersionKey(version), false);
				}
				File.Delete(addin);
				File.Delete(registered);
				if (Directory.Exists(folder))
				{
					Directory.Delete(folder, true);
				}
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct CopyData
		{
			public IntPtr Data;
			public int Length;
			public IntPtr Buffer;
		}

		/// <summary>
		/// What WindowMessageSender sends to the window it finds: the text as UTF-16 in a
		/// WM_COPYDATA message. The answer is 1 when the window took the text.
		/// </summary>
		private static int SendCopyData(Form window, string text)
		{
			char[] chars = text.ToCharArray();
			CopyData data = new CopyData();
			data.Length = chars.Length * 2;
			data.Buffer = Marshal.AllocHGlobal(data.Length);
			Marshal.Copy(chars, 0, data.Buffer, chars.Length);
			IntPtr pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(CopyData)));
			Marshal.StructureToPtr(data, pointer, false);
			try
			{
				object[] arguments = new object[] { Message.Create(window.Handle, 0x4A, IntPtr.Zero, pointer) };
				typeof(Form).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, arguments);
				return ((Message)arguments[0]).Result.ToInt32();
			}
			finally
			{
				Marshal.FreeHGlobal(pointer);
				Marshal.FreeHGlobal(data.Buffer);
			}
		}

		[Fact]
		public void TheRunningWindowOpensTheFilesThatASecondStartHandsOver()
		{
			ShellSupport.RunOnUiThread(delegate()
			{
				ShellSupport.WriteSettings();
				Form window;
				ApplicationManager manager = ShellSupport.Start(out window);
				try
				{
					// Mono carries no window message from one process to another, so the messages
					// that the second start sends (each file, then "come to the front") are handed
					// to the running window's message handler here.
					Assert.Equal(1, SendCopyData(window, StringTable.adu(42832) + AddinPath));
					Assert.Equal(1, SendCopyData(window, StringTable.adu(42807)));
					Assert.Equal(0, SendCopyData(window, "unknown"));
					List<string> names = new List<string>();
					foreach (IAssembly assembly in ((IAssemblyManager)manager.GetService(typeof(IAssemblyManager))).Assemblies)
					{
						names.Add(assembly.Name);
					}
					Assert.Contains("SampleAddin", names);
				}
				finally
				{
					ShellSupport.Close(manager, window);
				}
			});
		}

		/// <summary>
		/// Closes the first dialog that opens and matches, after reading it.
		/// </summary>
		private static void CloseWhenShown(Predicate<Form> dialog, Action<Form> read)
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form.Visible && dialog(form))
					{
						timer.Stop();
						read(form);
						form.Close();
						return;
					}
				}
			};
			timer.Start();
		}

		[Fact]
		public void WhenNoMailProgramTakesTheMailTheSendFormSaysWhyAndStaysOpenForAnotherTry()
		{
			ShellSupport.RunOnUiThread(delegate()
			{
				using (MessageForm form = new MessageForm())
				{
					form.Recipient = "support@example.org";
					form.Subject = "Subject";
					form.Body = "Body";
					form.Show();
					// Mono starts no program for a mailto: URL, so the mail reaches no mail program
					// and no network; the form says so in a message box that it owns.
					bool told = false;
					CloseWhenShown(delegate(Form dialog) { return dialog.Owner == form; }, delegate(Form dialog) { told = true; });
					((Button)form.AcceptButton).PerformClick();
					ShellSupport.Pump();
					Assert.True(told);
					Assert.True(form.Visible);
					Assert.True(((Button)form.AcceptButton).Enabled);
				}
			});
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
				CloseWhenShown(delegate(Form form) { return form is ErrorDialog; }, delegate(Form dialog)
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

		[Fact]
		public void AStartWithoutAddinsLoadsNoneAndKeepsTheirListOnClose()
		{
			ShellSupport.RunOnUiThread(delegate()
			{
				WriteAddinSettings(AddinPath);
				Form window;
				ApplicationManager manager = ShellSupport.Start(out window, true);
				ILanguageManager languages = (ILanguageManager)manager.GetService(typeof(ILanguageManager));
				Assert.DoesNotContain("Sample", LanguageNames(languages));
				ShellSupport.Close(manager, window);
				ConfigurationManager saved = new ConfigurationManager();
				saved.Load(ShellSupport.SettingsPath);
				Assert.Equal(AddinPath, saved[StringTable.GetString(13091)].GetProperty("0"));
			});
		}

		/// <summary>
		/// A setup that only records what the dialog asks of it.
		/// </summary>
		private sealed class RecordingSetup : IVisualStudioSetup
		{
			public Hashtable Settings = new Hashtable();
			public List<string> Calls = new List<string>();

			public bool IsRegistered() { return true; }
			public void Install() { }
			public void InstallFor(VisualStudioVersion version) { this.Calls.Add("install " + version); }
			public IDictionary GetSettings() { return this.Settings; }
			public int GetInstallCount() { return 0; }
			public void UninstallFor(VisualStudioVersion version) { this.Calls.Add("uninstall " + version); }
			public void Commit() { }
			public bool Validate() { return false; }
		}

		private static List<CheckBox> CheckBoxes(Control control, List<CheckBox> found)
		{
			foreach (Control child in control.Controls)
			{
				if (child is CheckBox)
				{
					found.Add((CheckBox)child);
				}
				CheckBoxes(child, found);
			}
			return found;
		}

		[Fact]
		public void TheInstallDialogsOkInstallsForTheNewlyCheckedEditionsAndRemovesTheUnchecked()
		{
			ShellSupport.RunOnUiThread(delegate()
			{
				RecordingSetup setup = new RecordingSetup();
				setup.Settings[VisualStudioVersion.VS2005] = true;
				setup.Settings[VisualStudioVersion.VS2008] = false;
				setup.Settings[VisualStudioVersion.VS2010] = true;
				using (VisualStudioInstallDialog dialog = new VisualStudioInstallDialog(setup))
				{
					dialog.Show();
					List<CheckBox> editions = CheckBoxes(dialog, new List<CheckBox>());
					editions[0].Checked = false;
					editions[1].Checked = true;
					((Button)dialog.AcceptButton).PerformClick();
				}
				Assert.Equal(new string[] { "uninstall VS2005", "install VS2008" }, setup.Calls);
			});
		}
	}
}
