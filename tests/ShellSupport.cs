using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using App.Tree;
using Configuration2;
using Dialogs;
using Reflector;
using Reflector.CodeModel;
using Resources2;

/// <summary>
/// The type that the shell's runtime probe for the light UI looks for. Its hidden name is
/// "s10635" under the placeholder string table; the tests supply it, so the shell takes the
/// light UI (menu bar and rich-text code view) that runs under Mono.
/// </summary>
internal sealed class s10635
{
}

namespace Security.Tests
{
	/// <summary>
	/// Starts the shell as the program does, on a UI thread of its own, with settings whose active
	/// assembly list holds the sample assembly.
	/// </summary>
	internal static class ShellSupport
	{
		static ShellSupport()
		{
			AppDomain.CurrentDomain.TypeResolve += delegate(object sender, ResolveEventArgs e)
			{
				return (e.Name == "s10635") ? typeof(s10635).Assembly : null;
			};
		}

		/// <summary>
		/// The settings file the shell reads when no option names one: beside the program.
		/// </summary>
		public static string SettingsPath
		{
			get { return Path.ChangeExtension(typeof(IPackage).Module.FullyQualifiedName, StringTable.GetString(10673)); }
		}

		/// <summary>
		/// Writes settings whose active assembly list holds the sample assembly.
		/// </summary>
		public static void WriteSettings()
		{
			ConfigurationManager settings = new ConfigurationManager();
			PathGroupCollection groups = new PathGroupCollection();
			groups.LoadConfiguration(settings);
			groups.Selected.Locations.Add(TestSupport.SamplePath);
			groups.SaveConfiguration(settings);
			settings.Save(SettingsPath);
		}

		/// <summary>
		/// Runs the test on a thread of its own, as the program's single UI thread.
		/// </summary>
		public static void RunOnUiThread(Action action)
		{
			Exception error = null;
			Thread thread = new Thread(delegate()
			{
				try
				{
					action();
				}
				catch (Exception exception)
				{
					error = exception;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null)
			{
				throw new InvalidOperationException(error.ToString());
			}
		}

		public static void Pump()
		{
			for (int i = 0; i < 20; i++)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Starts the shell as Main does, with the main window shown, which loads the assembly
		/// list.
		/// </summary>
		public static ApplicationManager Start(out Form window, bool noAddins = false)
		{
			// The runner's own arguments reach the shell as files to open, and the path of the
			// test assembly among them is relative to the folder the runner was started in.
			string location = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Security.Tests.dll");
			foreach (string argument in Environment.GetCommandLineArgs())
			{
				if (!Path.IsPathRooted(argument) && location.EndsWith(Path.DirectorySeparatorChar + argument))
				{
					Environment.CurrentDirectory = location.Substring(0, location.Length - argument.Length);
				}
			}
			ApplicationManager manager = new ApplicationManager(null, noAddins);
			window = (Form)manager.GetService(typeof(IWindowManager));
			window.Show();
			Pump();
			return manager;
		}

		public static void Close(ApplicationManager manager, Form window)
		{
			window.Close();
			Pump();
			manager.Dispose();
		}

		public static ITypeDeclaration FindType(ApplicationManager manager, string name)
		{
			IAssemblyManager assemblyManager = (IAssemblyManager)manager.GetService(typeof(IAssemblyManager));
			foreach (IAssembly assembly in assemblyManager.Assemblies)
			{
				foreach (IModule module in assembly.Modules)
				{
					foreach (ITypeDeclaration type in module.Types)
					{
						if (type.Name == name)
						{
							return type;
						}
					}
				}
			}
			return null;
		}

		public static string GetCodeViewText(Control control)
		{
			if (control is CodeTextView)
			{
				return control.Controls[0].Text;
			}
			foreach (Control child in control.Controls)
			{
				string text = GetCodeViewText(child);
				if (text != null)
				{
					return text;
				}
			}
			return null;
		}
	}
}
