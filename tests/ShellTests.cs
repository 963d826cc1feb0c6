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

namespace Security.Tests
{
	public class ShellTests
	{
		[Fact]
		public void TheShellShowsTheActiveListInTheTreeAndTheSelectedTypeInTheCodeView()
		{
			ShellSupport.RunOnUiThread(delegate()
			{
				ShellSupport.WriteSettings();
				Form window;
				ApplicationManager manager = ShellSupport.Start(out window);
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
					ITypeDeclaration circle = ShellSupport.FindType(manager, "Circle");
					browser.ActiveItem = circle;
					ShellSupport.Pump();
					Assert.Same(circle, browser.ActiveItem);
					Assert.Contains("Circle", ShellSupport.GetCodeViewText(window));
				}
				finally
				{
					// Closing in finally keeps a failed assertion from leaving the window open.
					ShellSupport.Close(manager, window);
				}
			});
		}

		[Fact]
		public void ClosingTheWindowSavesTheSettingsThatTheNextStartReadsBack()
		{
			ShellSupport.RunOnUiThread(delegate()
			{
				ShellSupport.WriteSettings();
				Form window;
				ApplicationManager manager = ShellSupport.Start(out window);
				ILanguageManager languages = (ILanguageManager)manager.GetService(typeof(ILanguageManager));
				ILanguage il = languages.Languages[0];
				// If the first language were already active, the check after the restart would
				// pass even with no settings saved.
				Assert.NotSame(il, languages.ActiveLanguage);
				languages.ActiveLanguage = il;
				window.Bounds = new Rectangle(30, 40, 500, 420);
				// The second start reads back what this close saves, so the window must be closed
				// first.
				ShellSupport.Close(manager, window);

				manager = ShellSupport.Start(out window);
				try
				{
					languages = (ILanguageManager)manager.GetService(typeof(ILanguageManager));
					Assert.Equal(il.Name, languages.ActiveLanguage.Name);
					// Only the size is checked, not the position.
					Assert.Equal(new Size(500, 420), window.Size);
					Assert.NotNull(ShellSupport.FindType(manager, "Circle"));
				}
				finally
				{
					ShellSupport.Close(manager, window);
				}
			});
		}

		[Fact]
		public void CommandsReachTheRegistryThatTakesThem()
		{
			ShellSupport.RunOnUiThread(delegate()
			{
				ShellSupport.WriteSettings();
				Form window;
				ApplicationManager manager = ShellSupport.Start(out window);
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
					Assert.False(registry.IsPathRegistered(forward));
					Assert.False(registry.IsPathRegistered("unknown"));

					ITypeDeclaration circle = ShellSupport.FindType(manager, "Circle");
					ITypeDeclaration color = ShellSupport.FindType(manager, "Color");
					// Two activations are needed so the history has an entry to go back to.
					tree.ActiveItem = circle;
					tree.ActiveItem = color;
					Assert.True(registry.IsPathRegistered(back));
					Assert.False(registry.IsPathRegistered(forward));
					Assert.True(registry.IsPathRegistered(activate));

					// Registering a path that is already there runs its command: going back
					// restores the first item and makes forward available.
					registry.RegisterPath(back);
					Assert.Same(circle, tree.ActiveItem);
					Assert.True(registry.IsPathRegistered(forward));

					// Activating the active node shows the code window, which writes the item.
					registry.RegisterPath(activate);
					ShellSupport.Pump();
					IWindowManager windows = (IWindowManager)window;
					Assert.True(windows.Windows[StringTable.GetString(9954)].Visible);
				}
				finally
				{
					ShellSupport.Close(manager, window);
				}
			});
		}

		[Fact]
		public void OptionsAndFilesAreToldApartOnTheCommandLine()
		{
			string[] arguments = new string[] { "Security.exe", "-s10618", "/tmp/Sample.dll", "-S10652:/tmp/x.settings", "*.dll" };
			// An option given without a value yields an empty string, one with a colon yields the
			// text after it, and an absent one yields null; names match regardless of case, as
			// "-S10652" shows.
			Assert.Equal(string.Empty, AppShell.FindOption(arguments, "s10618"));
			Assert.Equal("/tmp/x.settings", AppShell.FindOption(arguments, "s10652"));
			Assert.Null(AppShell.FindOption(arguments, "s10052"));
			// The first argument is the program itself and is not counted as a file; wildcards are
			// returned unexpanded.
			Assert.Equal(new string[] { "/tmp/Sample.dll", "*.dll" }, AppShell.FindFiles(arguments));
		}
	}
}
