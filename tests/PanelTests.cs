using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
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
	}
}
