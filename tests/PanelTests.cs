using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using App.Tree;
using AssemblyBrowserUi;
using Configuration2;
using Dialogs;
using Reflector;
using Reflector.CodeModel;
using Resources2;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// The panels and dialogs that the running program's commands open.
	/// </summary>
	public class PanelTests
	{
		/// <summary>
		/// Starts the program on the sample and runs the test with it, then closes it.
		/// </summary>
		private static void WithShell(Action<ApplicationManager, Form> test)
		{
			ShellSupport.RunOnUiThread(delegate()
			{
				ShellSupport.WriteSettings();
				Form window;
				ApplicationManager manager = ShellSupport.Start(out window);
				try
				{
					test(manager, window);
				}
				finally
				{
					ShellSupport.Close(manager, window);
				}
			});
		}

		private static IComposablePathRegistry Registry(ApplicationManager manager)
		{
			return (IComposablePathRegistry)manager.GetService(typeof(IComposablePathRegistry));
		}

		private static IWindow Window(ApplicationManager manager, int key)
		{
			return ((IWindowManager)manager.GetService(typeof(IWindowManager))).Windows[StringTable.GetString(key)];
		}

		/// <summary>
		/// Runs the command, which shows a modal dialog of the given type; while it shows, the
		/// handler works the dialog at each tick of a timer until it says it is done, and then the
		/// dialog is closed.
		/// </summary>
		private static void WhileShown<T>(Action command, Func<T, bool> handler) where T : Form
		{
			Exception error = null;
			bool shown = false;
			DateTime end = DateTime.Now.AddSeconds(60);
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				foreach (Form form in Application.OpenForms)
				{
					T dialog = form as T;
					if (dialog != null && dialog.Visible)
					{
						shown = true;
						bool done = true;
						try
						{
							done = handler(dialog) || DateTime.Now > end;
						}
						catch (Exception exception)
						{
							error = exception;
						}
						if (done)
						{
							timer.Stop();
							if (dialog.Visible)
							{
								dialog.Close();
							}
						}
						return;
					}
				}
			};
			timer.Start();
			command();
			timer.Stop();
			if (error != null)
			{
				throw new InvalidOperationException(error.ToString());
			}
			Assert.True(shown);
		}

		private static T Find<T>(Control control, Predicate<T> match) where T : Control
		{
			foreach (Control child in control.Controls)
			{
				T found = child as T;
				if (found != null && match(found))
				{
					return found;
				}
				found = Find<T>(child, match);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		[Fact]
		public void TheAnalyzerCommandShowsTheAnalyzerWithTheActiveItem()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				IComposablePathRegistry registry = Registry(manager);
				IAssemblyBrowser browser = (IAssemblyBrowser)manager.GetService(typeof(IAssemblyBrowser));
				string analyze = StringTable.GetString(12398);
				browser.ActiveItem = ShellSupport.FindType(manager, "Circle");
				Assert.True(registry.IsPathRegistered(analyze));

				registry.RegisterPath(analyze);
				ShellSupport.Pump();
				IWindow analyzer = Window(manager, 9437);
				Assert.True(analyzer.Visible);
				TreeView tree = (TreeView)analyzer.Content.Controls[0];
				Assert.Equal("Circle", tree.Nodes[0].Text);
			});
		}

		[Fact]
		public void TheExportCommandWritesEachTypeInTheActiveLanguage()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				IComposablePathRegistry registry = Registry(manager);
				IAssemblyBrowser browser = (IAssemblyBrowser)manager.GetService(typeof(IAssemblyBrowser));
				string export = StringTable.GetString(12477);
				IAssembly sample = ((IModule)ShellSupport.FindType(manager, "Circle").Owner).Assembly;
				string folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
				string log = null;
				browser.ActiveItem = ShellSupport.FindType(manager, "Circle");
				Assert.False(registry.IsPathRegistered(export));
				browser.ActiveItem = sample;
				Assert.True(registry.IsPathRegistered(export));
				WhileShown<ProgressDialog>(delegate() { registry.RegisterPath(export); }, delegate(ProgressDialog dialog)
				{
					TextBox text = Find<TextBox>(dialog, delegate(TextBox box) { return box.Multiline; });
					if (log == null)
					{
						Find<TextBox>(dialog, delegate(TextBox box) { return !box.Multiline; }).Text = folder;
						Find<Button>(dialog, delegate(Button button) { return button.Text == "&Start"; }).PerformClick();
						log = string.Empty;
						return false;
					}
					log = text.Text;
					return log.Contains("Done.");
				});
				try
				{
					// A file per type in a folder per namespace, the assembly's own file, and each
					// resource; the log names each file it writes.
					string[] circle = Directory.GetFiles(Path.Combine(folder, "Sample"), "Circle*");
					Assert.Single(circle);
					Assert.Contains(Path.Combine("Sample", Path.GetFileName(circle[0])), log);
					string source = File.ReadAllText(circle[0]);
					Assert.Contains("Circle", source);
					Assert.Contains("<summary>A circle.</summary>", source);
					Assert.Single(Directory.GetFiles(folder, "AssemblyInfo*"));
					Assert.True(File.Exists(Path.Combine(folder, "Sample.Note.txt")));
					Assert.EndsWith("Done." + Environment.NewLine, log);
				}
				finally
				{
					Directory.Delete(folder, true);
				}
			});
		}

		[Fact]
		public void OpenFromTheCacheListsFiltersAndOpensCachedAssemblies()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				IAssemblyManager assemblyManager = (IAssemblyManager)manager.GetService(typeof(IAssemblyManager));
				int step = 0;
				int all = 0;
				WhileShown<AssemblyCacheDialog>(delegate() { Registry(manager).RegisterPath(StringTable.GetString(10938)); }, delegate(AssemblyCacheDialog dialog)
				{
					ListView list = Find<ListView>(dialog, delegate(ListView view) { return true; });
					TextBox filter = Find<TextBox>(dialog, delegate(TextBox box) { return true; });
					Button open = (Button)dialog.AcceptButton;
					switch (step)
					{
						case 0:
							if (list.Items.Count == 0)
							{
								return false;
							}
							// Every word of the filter must be found in a column; a word found
							// nowhere leaves the list empty and nothing to open.
							all = list.Items.Count;
							filter.Text = "accessibility nowhere";
							step++;
							return false;
						case 1:
							if (list.Items.Count != 0)
							{
								return false;
							}
							Assert.False(open.Enabled);
							filter.Text = "ACCESSIBILITY";
							step++;
							return false;
						case 2:
							if (list.Items.Count == 0 || list.Items.Count == all)
							{
								return false;
							}
							foreach (ListViewItem item in list.Items)
							{
								Assert.Equal("Accessibility", item.Text);
							}
							Assert.False(open.Enabled);
							list.Items[0].Selected = true;
							Assert.True(open.Enabled);
							open.PerformClick();
							return true;
					}
					return true;
				});
				Assert.Contains(assemblyManager.Assemblies.Cast<IAssembly>(), assembly => assembly.Name == "Accessibility");
			});
		}
	}
}
