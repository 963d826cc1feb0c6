/*
 * Drives the running program's commands and checks the panels and dialogs they open. Each test
 * runs inside WithShell, between ShellSupport's start and close, and triggers a command by passing
 * a string-table text to RegisterPath on the IComposablePathRegistry service. A modal dialog
 * blocks the call that opened it, so WhileShown and Answering poll Application.OpenForms from a
 * WinForms timer, whose ticks still arrive while the dialog runs, and work or answer the dialog
 * there. Find walks control trees to reach controls by a predicate. Afterwards the tests read
 * services and the saved configuration to see what the command changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using App.Tree;
using AssemblyBrowserUi;
using Configuration2;
using Dialogs;
using Reflector;
using Reflector.CodeModel;
using Resources2;
using Ui;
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
			// The whole run happens inside the delegate given to RunOnUiThread: the settings, the
			// start, the test and the close. WinForms controls must be used from the thread that
			// created them.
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
					// This is in a finally, so the manager and window are closed even when an
					// assertion in the test throws.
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
			// Window names are string-table entries, so callers pass the key rather than the text.
			return ((IWindowManager)manager.GetService(typeof(IWindowManager))).Windows[StringTable.GetString(key)];
		}

		/// <summary>
		/// Runs the command, which shows a modal dialog of the given type; while it shows, the
		/// handler works the dialog at each tick of a timer until it says it is done, and then the
		/// dialog is closed.
		/// </summary>
		private static void WhileShown<T>(Action command, Func<T, bool> handler) where T : Form
		{
			// The handler runs on a timer tick, not on the test's call stack. Any exception it
			// throws is kept here and rethrown once the modal call has returned, so the dialog's
			// message loop never sees it.
			Exception error = null;
			bool shown = false;
			// This is a 60-second deadline. Once it has passed, the next tick treats the handler
			// as done and closes the dialog even if the handler returned false. A handler waiting
			// for a state that never comes therefore cannot hold the modal call open forever.
			DateTime end = DateTime.Now.AddSeconds(60);
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			// The timer polls every 50 ms.
			timer.Interval = 50;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				// OpenForms is copied into an ArrayList before it is walked, because the handler
				// can open or close forms while the loop is running.
				foreach (Form form in new ArrayList(Application.OpenForms))
				{
					T dialog = form as T;
					// Only a visible dialog of type T counts. Ticks that come before the dialog
					// shows find nothing and simply wait.
					if (dialog != null && dialog.Visible)
					{
						shown = true;
						// done starts as true, so a handler that throws still gets its dialog
						// closed.
						bool done = true;
						try
						{
							// A false return keeps the dialog open for the next tick. Tests use
							// this to act in steps, where each step waits for the dialog to catch
							// up with the previous one.
							done = handler(dialog) || DateTime.Now > end;
						}
						catch (Exception exception)
						{
							error = exception;
						}
						if (done)
						{
							// The timer is stopped before Close so that no further tick can run
							// the handler on a dialog that is closing.
							timer.Stop();
							// The handler may already have closed the dialog, for example by
							// clicking its accept button. Close is only called when the dialog
							// still shows.
							if (dialog.Visible)
							{
								dialog.Close();
							}
						}
						// At most one matching dialog is handled per tick.
						return;
					}
				}
			};
			timer.Start();
			// command() returns only after the modal dialog has closed. All of the handler's ticks
			// happen inside this call.
			command();
			timer.Stop();
			if (error != null)
			{
				// The exception's ToString, including its stack trace, becomes the message, so the
				// failure points at the line in the handler.
				throw new InvalidOperationException(error.ToString());
			}
			// Fails the test when no dialog of type T appeared while the command was running.
			Assert.True(shown);
		}

		private static T Find<T>(Control control, Predicate<T> match) where T : Control
		{
			// This is a depth-first search: each child is tested before its own children, and the
			// first match in that order wins. A predicate that always returns true therefore
			// yields the first control of type T reached in this walk. null means nothing below
			// control matched.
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

		/// <summary>
		/// Runs the action, answering each message box that it shows.
		/// </summary>
		private static void Answering(DialogResult answer, Action action)
		{
			// asked counts every message box answered while the action runs.
			int asked = 0;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 50;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				foreach (Form form in new ArrayList(Application.OpenForms))
				{
					// A message box is recognised only by its form's runtime type name.
					if (form.Visible && form.GetType().Name == "MessageBoxForm")
					{
						asked++;
						// Setting DialogResult on a modal form closes it, and ShowDialog returns
						// this answer to the caller.
						form.DialogResult = answer;
					}
				}
			};
			timer.Start();
			action();
			timer.Stop();
			// Exactly one message box must be asked. None, or more than one, fails the test.
			Assert.Equal(1, asked);
		}

		private static Button FindButton(Control dialog, string key)
		{
			// The button is matched by its text, looked up in Resources under the key, so the test
			// follows the program's own wording.
			return Find<Button>(dialog, delegate(Button button) { return button.Text == Resources.GetString(key); });
		}

		/// <summary>
		/// Raises the list's after-label-edit event as the list does when an edit ends, and tells
		/// whether the new name was taken.
		/// </summary>
		private static bool Rename(ListView list, int index, string name)
		{
			LabelEditEventArgs e = new LabelEditEventArgs(index, name);
			// OnAfterLabelEdit is protected, so it is called through reflection. This fires the
			// list's AfterLabelEdit handlers without a real in-place edit.
			typeof(ListView).GetMethod("OnAfterLabelEdit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(list, new object[] { e });
			// A handler rejects a name by setting CancelEdit. Only an accepted name is written
			// into the item, as the list does after a real edit. For example, Rename(list, 1, "
			// ") returns false and leaves item 1's text unchanged.
			if (!e.CancelEdit)
			{
				list.Items[index].Text = name;
			}
			return !e.CancelEdit;
		}

		private static ListViewItem PageItem<T>(PropertyPagesDialog dialog)
		{
			// Takes the first ListView found in the dialog and returns the item whose Tag is a
			// page of type T. Returns null when no item carries such a page.
			foreach (ListViewItem item in Find<ListView>(dialog, delegate(ListView view) { return true; }).Items)
			{
				if (item.Tag is T)
				{
					return item;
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
				// While Circle is the active item, the analyze path reports as registered.
				Assert.True(registry.IsPathRegistered(analyze));

				// Registering the path runs the command. Pump then processes the pending messages
				// before the analyzer window is checked.
				registry.RegisterPath(analyze);
				ShellSupport.Pump();
				IWindow analyzer = Window(manager, 9437);
				Assert.True(analyzer.Visible);
				// The analyzer's first control is a tree whose root node is the analyzed item.
				TreeView tree = (TreeView)analyzer.Content.Controls[0];
				Assert.Equal("Circle", tree.Nodes[0].Text);

				// A resource is nothing the analyzer takes.
				IModule module = (IModule)ShellSupport.FindType(manager, "Circle").Owner;
				browser.ActiveItem = module.Assembly.Resources[0];
				Assert.IsAssignableFrom<IResource>(browser.ActiveItem);
				// Once a resource is active, the same path is no longer registered.
				Assert.False(registry.IsPathRegistered(analyze));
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
				// A folder name made unique with a GUID in "N" form. It is removed in the finally
				// below.
				string folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
				string log = null;
				browser.ActiveItem = ShellSupport.FindType(manager, "Circle");
				// Export is not registered while a type is active, only while the assembly is.
				Assert.False(registry.IsPathRegistered(export));
				browser.ActiveItem = sample;
				Assert.True(registry.IsPathRegistered(export));
				WhileShown<ProgressDialog>(delegate() { registry.RegisterPath(export); }, delegate(ProgressDialog dialog)
				{
					TextBox text = Find<TextBox>(dialog, delegate(TextBox box) { return box.Multiline; });
					// log doubles as the step marker. On the first tick it is null: the folder is
					// typed into the single-line box, Start is clicked and log is set to empty.
					// Every later tick copies the multi-line log, and the dialog closes once the
					// log contains "Done.".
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
					// A type whose name can't be a file name (<Module>) is written under a GUID.
					Guid guid;
					// A GUID in its hyphenated form is 36 characters long. So a file name longer
					// than 36 whose first 36 characters parse as a GUID is taken to be such a
					// file.
					Assert.Contains(Directory.GetFiles(folder), file => Path.GetFileName(file).Length > 36 && Guid.TryParse(Path.GetFileName(file).Substring(0, 36), out guid));
					Assert.True(File.Exists(Path.Combine(folder, "Sample.Note.txt")));
					Assert.EndsWith("Done." + Environment.NewLine, log);
				}
				finally
				{
					// The delete is recursive, so the whole export is removed even when an
					// assertion fails.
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
				// step carries the handler's progress from one tick to the next. all remembers the
				// unfiltered row count for step 2.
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
							// Ticks until the list has rows.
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
							// Waits until the new filter has taken effect, meaning the list is
							// neither empty nor back to the full count.
							if (list.Items.Count == 0 || list.Items.Count == all)
							{
								return false;
							}
							foreach (ListViewItem item in list.Items)
							{
								// "ACCESSIBILITY" matches only rows named "Accessibility", which
								// shows that the filter ignores case.
								Assert.Equal("Accessibility", item.Text);
							}
							// Open stays disabled until a row is selected.
							Assert.False(open.Enabled);
							list.Items[0].Selected = true;
							Assert.True(open.Enabled);
							open.PerformClick();
							// Returning true stops the timer. Close is skipped if the click has
							// already closed the dialog.
							return true;
					}
					return true;
				});
				Assert.Contains(assemblyManager.Assemblies.Cast<IAssembly>(), assembly => assembly.Name == "Accessibility");
			});
		}

		[Fact]
		public void TheListsDialogCreatesRenamesAndSwitchesLists()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				IAssemblyManager assemblyManager = (IAssemblyManager)manager.GetService(typeof(IAssemblyManager));
				string first = null;
				int step = 0;
				WhileShown<PathsDialog>(delegate() { Registry(manager).RegisterPath(StringTable.GetString(10967)); }, delegate(PathsDialog dialog)
				{
					ListView list = Find<ListView>(dialog, delegate(ListView view) { return true; });
					// step++ counts handler calls. The first call works the first dialog and
					// accepts it, and returns false so the timer keeps running. The next call,
					// under default, meets the second dialog that accepting brings up. The
					// assertion that step is 2 shows there were exactly those two calls.
					switch (step++)
					{
						case 0:
							// A new list gets the first free default name and is chosen; a blank
							// name is not taken.
							Assert.Single(list.Items);
							first = list.Items[0].Text;
							FindButton(dialog, "Browser.AddInManagerBox.Add").PerformClick();
							// With only the first list present, the first free default name is
							// "List 1".
							Assert.Equal("List 1", list.Items[1].Text);
							Assert.True(list.Items[1].Selected);
							Assert.False(Rename(list, 1, "  "));
							Assert.True(Rename(list, 1, "Mine"));
							((Button)dialog.AcceptButton).PerformClick();
							return false;
						default:
							// The chosen list is empty: the program offers the built-in list,
							// which is declined here.
							Assert.False(FindButton(dialog, "Browser.AddInManagerBox.Add").Visible);
							Assert.Single(list.Items);
							return true;
					}
				});
				Assert.Equal(2, step);
				// Switching to the empty list "Mine" unloads every assembly, and the window title
				// ends with the chosen list's name.
				Assert.Empty(assemblyManager.Assemblies);
				Assert.EndsWith(" - Mine", window.Text);

				// Loading a fresh PathGroupCollection from the configuration shows what was saved.
				// "Mine" is selected, and the first list still holds the sample's path.
				PathGroupCollection groups = new PathGroupCollection();
				groups.LoadConfiguration((IConfigurationManager)manager.GetService(typeof(IConfigurationManager)));
				Assert.Equal("Mine", groups.Selected.Name);
				Assert.NotNull(groups[first]);
				Assert.Contains(TestSupport.SamplePath, groups[first].Locations.Cast<string>());
			});
		}

		[Fact]
		public void RemovingTheLastListAsksAndLeavesTheBuiltInList()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				IAssemblyManager assemblyManager = (IAssemblyManager)manager.GetService(typeof(IAssemblyManager));
				WhileShown<PathsDialog>(delegate() { Registry(manager).RegisterPath(StringTable.GetString(10967)); }, delegate(PathsDialog dialog)
				{
					ListView list = Find<ListView>(dialog, delegate(ListView view) { return true; });
					Button remove = FindButton(dialog, "Browser.AddInManagerBox.Remove");
					FindButton(dialog, "Browser.AddInManagerBox.Add").PerformClick();
					// This adds a second list so there are two to remove.
					Rename(list, 1, "Mine");

					// Each removal asks first; the list after the removed one, or else the one
					// before it, is chosen next.
					Answering(DialogResult.No, delegate() { remove.PerformClick(); });
					Assert.Equal(2, list.Items.Count);
					Answering(DialogResult.Yes, delegate() { remove.PerformClick(); });
					Assert.Single(list.Items);
					Assert.True(list.Items[0].Selected);
					Answering(DialogResult.Yes, delegate() { remove.PerformClick(); });
					Assert.Empty(list.Items);
					// With no list left, Remove is disabled.
					Assert.False(remove.Enabled);
					((Button)dialog.AcceptButton).PerformClick();
					return true;
				});

				// With no list left the program takes the built-in list again.
				PathGroupCollection groups = new PathGroupCollection();
				groups.LoadConfiguration((IConfigurationManager)manager.GetService(typeof(IConfigurationManager)));
				// The selected list's name matches the default collection's selected list.
				Assert.Equal(PathGroupCollection.CreateDefault().Selected.Name, groups.Selected.Name);
				Assert.Contains(assemblyManager.Assemblies.Cast<IAssembly>(), assembly => assembly.Name == "mscorlib");
				Assert.DoesNotContain(assemblyManager.Assemblies.Cast<IAssembly>(), assembly => assembly.Name == "Sample");
			});
		}

		[Fact]
		public void UnloadingClosesTheChosenAssembliesOnly()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				IAssemblyManager assemblyManager = (IAssemblyManager)manager.GetService(typeof(IAssemblyManager));
				int count = assemblyManager.Assemblies.Count;
				// The dialog has one row per loaded assembly. Only Sample is selected, so
				// accepting unloads just that one, which the count check confirms.
				WhileShown<AssemblyListDialog>(delegate() { Registry(manager).RegisterPath(StringTable.GetString(10996)); }, delegate(AssemblyListDialog dialog)
				{
					ListView list = Find<ListView>(dialog, delegate(ListView view) { return true; });
					Assert.Equal(count, list.Items.Count);
					foreach (ListViewItem item in list.Items)
					{
						item.Selected = item.Text == "Sample";
					}
					((Button)dialog.AcceptButton).PerformClick();
					return true;
				});
				Assert.Equal(count - 1, assemblyManager.Assemblies.Count);
				// FindType returns null once Sample, which holds Circle, is unloaded.
				Assert.Null(ShellSupport.FindType(manager, "Circle"));
			});
		}

		[Fact]
		public void TheBookmarkedItemsListGoesToAnItemAndForgetsIt()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				IAssemblyBrowser browser = (IAssemblyBrowser)manager.GetService(typeof(IAssemblyBrowser));
				IListNotifier bookmarks = (IListNotifier)manager.GetService(typeof(IListNotifier));
				ITypeDeclaration circle = ShellSupport.FindType(manager, "Circle");
				// Bookmarks are kept as code identifier strings, so the entry is added straight to
				// the notifier's item list.
				bookmarks.GetItems().Add(new CodeIdentifier(circle).Identifier);

				Registry(manager).RegisterPath(StringTable.GetString(11050));
				ShellSupport.Pump();
				IWindow pane = Window(manager, 10780);
				Assert.True(pane.Visible);
				ListView list = (ListView)pane.Content;
				Assert.Single(list.Items);
				Assert.Equal("Circle", list.Items[0].Text);

				// Going to the item makes it the active item and hides the list.
				list.Items[0].Selected = true;
				// The context menu item at index 0 goes to the selected item, and the one at index
				// 2 below unloads it. Both are chosen by position.
				list.ContextMenu.MenuItems[0].PerformClick();
				Assert.Same(circle, browser.ActiveItem);
				Assert.False(pane.Visible);

				// The list is kept in the settings; unloading an entry takes it out.
				IConfiguration saved = ((IConfigurationManager)manager.GetService(typeof(IConfigurationManager)))[StringTable.GetString(10759)];
				// Saved entries are stored under their index as the property name, here "0".
				Assert.Equal(new CodeIdentifier(circle).Identifier, saved.GetProperty("0"));
				// The pane was hidden by going to the item, so it is shown again before the unload
				// step.
				pane.Visible = true;
				ShellSupport.Pump();
				list.Items[0].Selected = true;
				list.ContextMenu.MenuItems[2].PerformClick();
				Assert.Empty(list.Items);
				Assert.Empty(bookmarks.GetItems());
				Assert.False(saved.HasProperty("0"));
			});
		}

		[Fact]
		public void TheOptionsShowTheChosenPageAndTheProgramReloadsWithTheCommittedOnes()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				ILanguageManager languages = (ILanguageManager)manager.GetService(typeof(ILanguageManager));
				IAssemblyManager assemblyManager = (IAssemblyManager)manager.GetService(typeof(IAssemblyManager));
				IAssemblyBrowser browser = (IAssemblyBrowser)manager.GetService(typeof(IAssemblyBrowser));
				// At the start Languages[0] is not the active language and symbols are on. The
				// test changes both and checks the results after the dialog.
				ILanguage il = languages.Languages[0];
				Assert.NotSame(il, languages.ActiveLanguage);
				Assert.True(assemblyManager.Symbols);
				browser.ActiveItem = ShellSupport.FindType(manager, "Circle");
				WhileShown<PropertyPagesDialog>(delegate() { Registry(manager).RegisterPath(StringTable.GetString(11158)); }, delegate(PropertyPagesDialog dialog)
				{
					// The first page shows; choosing another shows that one alone.
					Control language = (Control)PageItem<LanguageOptionsPage>(dialog).Tag;
					Control proxy = (Control)PageItem<PasswordPage>(dialog).Tag;
					Assert.True(language.Visible);
					PageItem<PasswordPage>(dialog).Selected = true;
					Assert.True(proxy.Visible);
					Assert.False(language.Visible);

					// Index 0 of the combo that lists language names is expected to be il, which
					// Assert.Same confirms after the dialog.
					Find<ComboBox>(language, delegate(ComboBox box) { return box.Items.Contains(il.Name); }).SelectedIndex = 0;
					// The first check box on the language page is switched off. After the dialog,
					// Symbols is expected to be false.
					Find<CheckBox>(language, delegate(CheckBox box) { return true; }).Checked = false;
					Control font = (Control)PageItem<FontPropertyPage>(dialog).Tag;
					Find<ComboBox>(font, delegate(ComboBox box) { return box.Items.Contains("14"); }).SelectedItem = "14";
					((Button)dialog.AcceptButton).PerformClick();
					return true;
				});

				// The program reloads the assemblies with the new options and finds the active
				// item again.
				Assert.Same(il, languages.ActiveLanguage);
				Assert.False(assemblyManager.Symbols);
				Assert.Equal(14, window.Font.SizeInPoints);
				ITypeDeclaration circle = ShellSupport.FindType(manager, "Circle");
				// Assert.Same checks that the active item is exactly the declaration FindType
				// returns after the reload.
				Assert.Same(circle, browser.ActiveItem);
				ShellSupport.Pump();
				Assert.Contains("Circle", ShellSupport.GetCodeViewText(window));
			});
		}

		[Fact]
		public void TheProxyPageKeepsTheUserAndPasswordEncodedAndAppliesThem()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				IConfiguration saved = ((IConfigurationManager)manager.GetService(typeof(IConfigurationManager)))[StringTable.GetString(42597)];
				Uri destination = new Uri("http://example.com/");
				// There are three passes. Pass 0 commits a custom proxy. Pass 1 checks that those
				// values show again, then commits them again. Pass 2 commits the same user with an
				// empty address.
				for (int pass = 0; pass < 3; pass++)
				{
					WhileShown<PropertyPagesDialog>(delegate() { Registry(manager).RegisterPath(StringTable.GetString(11158)); }, delegate(PropertyPagesDialog dialog)
					{
						Control proxy = (Control)PageItem<PasswordPage>(dialog).Tag;
						TextBox[] boxes = new TextBox[3];
						int count = 0;
						// Only direct children that are text boxes are collected, in control
						// order. The assertions read them as address, user and password.
						foreach (Control control in proxy.Controls)
						{
							if (control is TextBox)
							{
								boxes[count++] = (TextBox)control;
							}
						}
						RadioButton custom = Find<RadioButton>(proxy, delegate(RadioButton button) { return button.Text == StringTable.GetString(42731); });
						if (pass == 1)
						{
							// What was committed shows again.
							Assert.True(custom.Checked);
							Assert.Equal("proxy.example:8080", boxes[0].Text);
							Assert.Equal("user", boxes[1].Text);
							Assert.Equal("pass word", boxes[2].Text);
						}
						custom.Checked = true;
						boxes[0].Text = (pass == 2) ? string.Empty : "proxy.example:8080";
						boxes[1].Text = "user";
						boxes[2].Text = "pass word";
						((Button)dialog.AcceptButton).PerformClick();
						return true;
					});
					// The saved user and password differ from the typed text, so neither is stored
					// as plain text.
					Assert.NotEqual("user", saved.GetProperty(StringTable.GetString(42623)));
					Assert.NotEqual("pass word", saved.GetProperty(StringTable.GetString(42632)));
					// The committed credentials are applied to WebRequest.DefaultWebProxy.
					NetworkCredential credential = WebRequest.DefaultWebProxy.Credentials.GetCredential(destination, "Basic");
					Assert.Equal("user", credential.UserName);
					Assert.Equal("pass word", credential.Password);
					// A given proxy without an address sends the requests direct.
					Assert.Equal((pass == 2) ? destination : new Uri("http://proxy.example:8080/"), WebRequest.DefaultWebProxy.GetProxy(destination));
				}

				// Cancelling a switch to a direct connection loads the saved user back.
				Control page = null;
				// The handler picks the direct option and returns true without accepting, so
				// WhileShown closes the dialog unaccepted.
				WhileShown<PropertyPagesDialog>(delegate() { Registry(manager).RegisterPath(StringTable.GetString(11158)); }, delegate(PropertyPagesDialog dialog)
				{
					page = (Control)PageItem<PasswordPage>(dialog).Tag;
					Find<RadioButton>(page, delegate(RadioButton button) { return button.Text == StringTable.GetString(42645); }).Checked = true;
					return true;
				});
				// After the cancel, the page holds the saved user again.
				Assert.NotNull(Find<TextBox>(page, delegate(TextBox box) { return box.Text == "user"; }));
			});
		}

		[Fact]
		public void ABadFontSizeIsToldAndTheSizesFoundAreKept()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				IConfigurationManager configuration = (IConfigurationManager)manager.GetService(typeof(IConfigurationManager));
				IProgressDialog view = Find<CodeTextView>(window, delegate(CodeTextView control) { return true; });
				// Building the page with the size "20" applies that size to the window straight
				// away.
				new FontPropertyPage(configuration, (IWindowManager)window, view, null, "20");
				Assert.Equal(20, window.Font.SizeInPoints);
				// "large" is not a number. The page raises a single message box, answered OK, and
				// the window falls back to the system menu font's size.
				Answering(DialogResult.OK, delegate() { new FontPropertyPage(configuration, (IWindowManager)window, view, null, "large"); });
				Assert.Equal(SystemInformation.MenuFont.SizeInPoints, window.Font.SizeInPoints);
			});
		}
	}
}
