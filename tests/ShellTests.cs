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
using Xunit;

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
	public class ShellTests
	{
		static ShellTests()
		{
			AppDomain.CurrentDomain.TypeResolve += delegate(object sender, ResolveEventArgs e)
			{
				return (e.Name == "s10635") ? typeof(s10635).Assembly : null;
			};
		}

		/// <summary>
		/// The settings file the shell reads when no option names one: beside the program.
		/// </summary>
		private static string SettingsPath
		{
			get { return Path.ChangeExtension(typeof(IPackage).Module.FullyQualifiedName, StringTable.GetString(10673)); }
		}

		/// <summary>
		/// Writes settings whose active assembly list holds the sample assembly.
		/// </summary>
		private static void WriteSettings()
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
		private static void RunOnUiThread(Action action)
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

		private static void Pump()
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
		private static ApplicationManager Start(out Form window)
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
			ApplicationManager manager = new ApplicationManager(null);
			window = (Form)manager.GetService(typeof(IWindowManager));
			window.Show();
			Pump();
			return manager;
		}

		private static void Close(ApplicationManager manager, Form window)
		{
			window.Close();
			Pump();
			manager.Dispose();
		}

		private static ITypeDeclaration FindType(ApplicationManager manager, string name)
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

		private static string GetCodeViewText(Control control)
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

		[Fact]
		public void TheShellShowsTheActiveListInTheTreeAndTheSelectedTypeInTheCodeView()
		{
			RunOnUiThread(delegate()
			{
				WriteSettings();
				Form window;
				ApplicationManager manager = Start(out window);
				try
				{
					TreeView tree = (TreeView)manager.GetService(typeof(IAssemblyBrowser));
					System.Collections.Generic.List<string> names = new System.Collections.Generic.List<string>();
					foreach (TreeNode node in tree.Nodes)
					{
						names.Add(node.Text);
					}
					Assert.Contains("Sample", names);

					IAssemblyBrowser browser = (IAssemblyBrowser)tree;
					ITypeDeclaration circle = FindType(manager, "Circle");
					browser.ActiveItem = circle;
					Pump();
					Assert.Same(circle, browser.ActiveItem);
					Assert.Contains("Circle", GetCodeViewText(window));
				}
				finally
				{
					Close(manager, window);
				}
			});
		}

		[Fact]
		public void ClosingTheWindowSavesTheSettingsThatTheNextStartReadsBack()
		{
			RunOnUiThread(delegate()
			{
				WriteSettings();
				Form window;
				ApplicationManager manager = Start(out window);
				ILanguageManager languages = (ILanguageManager)manager.GetService(typeof(ILanguageManager));
				ILanguage il = languages.Languages[0];
				Assert.NotSame(il, languages.ActiveLanguage);
				languages.ActiveLanguage = il;
				window.Bounds = new Rectangle(30, 40, 500, 420);
				Close(manager, window);

				manager = Start(out window);
				try
				{
					languages = (ILanguageManager)manager.GetService(typeof(ILanguageManager));
					Assert.Equal(il.Name, languages.ActiveLanguage.Name);
					Assert.Equal(new Size(500, 420), window.Size);
					Assert.NotNull(FindType(manager, "Circle"));
				}
				finally
				{
					Close(manager, window);
				}
			});
		}

		[Fact]
		public void CommandsReachTheRegistryThatTakesThem()
		{
			RunOnUiThread(delegate()
			{
				WriteSettings();
				Form window;
				ApplicationManager manager = Start(out window);
				try
				{
					IComposablePathRegistry registry = (IComposablePathRegistry)manager.GetService(typeof(IComposablePathRegistry));
					AssemblyTreeView tree = (AssemblyTreeView)manager.GetService(typeof(IAssemblyBrowser));
					string back = StringTable.GetString(12196);
					string forward = StringTable.GetString(12242);
					string activate = StringTable.GetString(12348);

					// The shell's own commands are always there; the tree's history and the
					// active node's commands come and go.
					Assert.True(registry.IsPathRegistered(StringTable.GetString(11104)));
					Assert.False(registry.IsPathRegistered(back));
					Assert.False(registry.IsPathRegistered("unknown"));

					ITypeDeclaration circle = FindType(manager, "Circle");
					ITypeDeclaration color = FindType(manager, "Color");
					tree.ActiveItem = circle;
					tree.ActiveItem = color;
					Assert.True(registry.IsPathRegistered(back));
					Assert.False(registry.IsPathRegistered(forward));
					Assert.True(registry.IsPathRegistered(activate));

					registry.RegisterPath(back);
					Assert.NotSame(color, tree.ActiveItem);
					Assert.True(registry.IsPathRegistered(forward));

					// Activating the active node shows the code window, which writes the item.
					registry.RegisterPath(activate);
					Pump();
					IWindowManager windows = (IWindowManager)window;
					Assert.True(windows.Windows[StringTable.GetString(9954)].Visible);
				}
				finally
				{
					Close(manager, window);
				}
			});
		}

		[Fact]
		public void OptionsAndFilesAreToldApartOnTheCommandLine()
		{
			string[] arguments = new string[] { "Security.exe", "-s10618", "/tmp/Sample.dll", "-S10652:/tmp/x.settings", "*.dll" };
			Assert.Equal(string.Empty, AppShell.FindOption(arguments, "s10618"));
			Assert.Equal("/tmp/x.settings", AppShell.FindOption(arguments, "s10652"));
			Assert.Null(AppShell.FindOption(arguments, "s10052"));
			Assert.Equal(new string[] { "/tmp/Sample.dll", "*.dll" }, AppShell.FindFiles(arguments));
		}
	}
}
