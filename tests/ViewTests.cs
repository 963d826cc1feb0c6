using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using App.Metadata;
using App.Tree;
using Configuration2;
using Dialogs;
using Microsoft.Win32;
using Reflector;
using Reflector.CodeModel;
using Resources2;
using Xunit;

namespace Security.Tests
{
	/// <summary>
	/// The search panel, the code window, the tree's base types, the documentation, the resource
	/// preview and save, and the about box, notice bar and web links, each started from the
	/// running program's commands.
	/// </summary>
	public class ViewTests
	{
		/// <summary>
		/// Starts the program with the sample alone in its active assembly list, runs the test on
		/// it and closes it.
		/// </summary>
		private static void WithShell(Action<ApplicationManager, Form> test)
		{
			ShellSupport.RunOnUiThread(delegate()
			{
				ConfigurationManager settings = new ConfigurationManager();
				PathGroupCollection groups = new PathGroupCollection();
				groups.LoadConfiguration(settings);
				groups.Selected.Locations.Clear();
				groups.Selected.Locations.Add(TestSupport.SamplePath);
				groups.SaveConfiguration(settings);
				settings.Save(ShellSupport.SettingsPath);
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

		private static T Service<T>(ApplicationManager manager)
		{
			return (T)manager.GetService(typeof(T));
		}

		private static Control Window(Form window, int key)
		{
			return (Control)((IWindowManager)window).Windows[StringTable.GetString(key)].Content;
		}

		private static T Find<T>(Control control, Predicate<T> match) where T : Control
		{
			foreach (Control child in control.Controls)
			{
				T found = child as T;
				if (found == null || !match(found))
				{
					found = Find<T>(child, match);
				}
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private static Control FindText(Control control, int text)
		{
			return Find<Control>(control, delegate(Control child) { return child.Text == StringTable.GetString(text); });
		}

		/// <summary>
		/// A left click of the mouse on the control, as the control receives it.
		/// </summary>
		private static void Click(Control control)
		{
			MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0);
			typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
			typeof(Control).GetMethod("OnMouseUp", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
		}

		/// <summary>
		/// Runs the command, which shows a modal dialog of the given type; a timer hands the new
		/// dialog to the handler and then closes it, unless the handler closed it.
		/// </summary>
		private static void WhileShown<T>(Action command, Action<T> handler) where T : Form
		{
			Exception error = null;
			bool shown = false;
			List<Form> open = new List<Form>();
			foreach (Form form in Application.OpenForms)
			{
				open.Add(form);
			}
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate(object sender, EventArgs e)
			{
				foreach (Form form in Application.OpenForms)
				{
					T dialog = form as T;
					if (dialog != null && dialog.Visible && !open.Contains(dialog))
					{
						timer.Stop();
						shown = true;
						try
						{
							handler(dialog);
						}
						catch (Exception exception)
						{
							error = exception;
						}
						if (dialog.Visible)
						{
							dialog.Close();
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

		/// <summary>
		/// Types the text into the search box and waits until the search in the background has
		/// listed its results and taken its progress bar off the status bar; the results of the
		/// sample, as namespace or declaring type and name.
		/// </summary>
		private static List<string> Search(Form window, string text)
		{
			Control panel = Window(window, 10814);
			Find<TextBox>(panel, delegate(TextBox box) { return true; }).Text = text;
			IControlCollection status = ((IWindowManager)window).StatusBar.Controls;
			for (int i = 0; i < 3000; i++)
			{
				bool busy = false;
				foreach (Control control in status)
				{
					busy |= control is ProgressBar;
				}
				if (!busy)
				{
					break;
				}
				Application.DoEvents();
				Thread.Sleep(10);
			}
			// The program opens its command line's files too, which here name the test assembly.
			List<string> results = new List<string>();
			foreach (ListViewItem item in Find<ListView>(panel, delegate(ListView list) { return true; }).Items)
			{
				if (item.SubItems[2].Text == "Sample.dll")
				{
					results.Add(item.SubItems[1].Text + "." + item.Text);
				}
			}
			return results;
		}

		private static IResource FindResource(ApplicationManager manager, string name)
		{
			foreach (IResource resource in ((IModule)ShellSupport.FindType(manager, "Circle").Owner).Assembly.Resources)
			{
				if (resource.Name == name)
				{
					return resource;
				}
			}
			return null;
		}

		[Fact]
		public void TheSearchFindsNamesAndLiteralsAndShowsTheChosenResult()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				Service<IComposablePathRegistry>(manager).RegisterPath(StringTable.GetString(11079));
				ShellSupport.Pump();
				Assert.Contains("Sample.Circle", Search(window, "circle"));

				Control panel = Window(window, 10814);
				Click(FindText(panel, 52597));
				Assert.Equal(new string[] { "Sample.Calculator.Parse" }, Search(window, "parsed"));

				// Space on the chosen result makes it the active item, which the tree selects.
				ListView results = Find<ListView>(panel, delegate(ListView list) { return true; });
				results.Focus();
				Message message = Message.Create(results.Handle, 0x100, (IntPtr)Keys.Space, IntPtr.Zero);
				results.PreProcessMessage(ref message);
				IMethodDeclaration parse = Service<IAssemblyBrowser>(manager).ActiveItem as IMethodDeclaration;
				Assert.Equal("Parse", parse.Name);
			});
		}

		[Fact]
		public void AWordTypedWhileTheLastKeysResultsComeInListsItsMatches()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				Service<IComposablePathRegistry>(manager).RegisterPath(StringTable.GetString(11079));
				ShellSupport.Pump();
				Control panel = Window(window, 10814);
				TextBox box = Find<TextBox>(panel, delegate(TextBox control) { return true; });
				// The rest of the word comes in one burst, a key a message, as the first results of
				// the first key's search are listed, so keys arrive while the search waits for the
				// last one.
				bool typed = false;
				Find<ListView>(panel, delegate(ListView control) { return true; }).SelectedIndexChanged += delegate(object sender, EventArgs e)
				{
					foreach (char key in typed ? string.Empty : "reet")
					{
						box.BeginInvoke(new MethodInvoker(delegate() { box.AppendText(key.ToString()); }));
					}
					typed = true;
				};
				// A search that stalls spins in the panel's own message loops, which only exceptions
				// leave. A timer whose tick throws ticks no more, so each throw starts the next one.
				bool stalled = false;
				EventHandler stall = null;
				stall = delegate(object sender, EventArgs e)
				{
					stalled = true;
					System.Windows.Forms.Timer next = new System.Windows.Forms.Timer();
					next.Interval = 1000;
					next.Tick += stall;
					next.Start();
					throw new TimeoutException();
				};
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
				timer.Interval = 20000;
				timer.Tick += stall;
				timer.Start();
				box.AppendText("G");
				for (int i = 0; i < 1000 && box.Text != "Greet"; i++)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
				Assert.Equal(new string[] { "Sample.Calculator.Greet" }, Search(window, "Greet"));
				timer.Stop();
				Assert.False(stalled);
			});
		}

		[Fact]
		public void ACodeSearchFindsANumberAsAnOperandAFieldValueOrAnAttributeArgument()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				Service<IComposablePathRegistry>(manager).RegisterPath(StringTable.GetString(11079));
				ShellSupport.Pump();
				Control panel = Window(window, 10814);
				Click(FindText(panel, 52597));
				// The divisor of Digits is the short form of a constant.
				Assert.Equal(new string[] { "Sample.Calculator.Digits" }, Search(window, "10"));
				Assert.Equal(new string[] { "Sample.Sides.Both", "Sample.Circle.Precision", "Sample.NoteAttribute" }, Search(window, "3"));
			});
		}

		[Fact]
		public void AnEmptySearchListsEveryTypeAndMember()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				Service<IComposablePathRegistry>(manager).RegisterPath(StringTable.GetString(11079));
				ShellSupport.Pump();
				Search(window, "circle");
				List<string> results = Search(window, string.Empty);
				ITypeDeclaration circle = ShellSupport.FindType(manager, "Circle");
				int count = 1 + circle.Fields.Count + circle.Methods.Count + circle.Properties.Count + circle.Events.Count;
				Assert.Equal(count, results.FindAll(delegate(string name) { return name == "Sample.Circle" || name.StartsWith("Sample.Circle."); }).Count);
				Assert.Contains("Sample.Point.ToString", results);
				Assert.Contains("Sample.Color.Blue", results);
			});
		}

		[Fact]
		public void TheCodeWindowShowsTheDocumentationWhoseLinksLeadToTheirMembers()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				// The documentation choice of the language options that puts it into the code.
				Service<IConfigurationManager>(manager)[StringTable.GetString(10840)].SetProperty(StringTable.GetString(23909), StringTable.GetString(23943));
				IAssemblyBrowser browser = Service<IAssemblyBrowser>(manager);
				IMethodDeclaration touch = null;
				foreach (IMethodDeclaration method in ShellSupport.FindType(manager, "Circle").Methods)
				{
					touch = (method.Name == "Touch") ? method : touch;
				}
				browser.ActiveItem = touch;
				Service<IComposablePathRegistry>(manager).RegisterPath(StringTable.GetString(12348));
				ShellSupport.Pump();
				string code = ShellSupport.GetCodeViewText(Window(window, 9954));
				Assert.Contains("<summary>Raises <see cref=\"E:Sample.Circle.Changed\" />.</summary>", code);

				// A member link of the documentation selects its member, as the documentation
				// view's link handler resolves it.
				List<string> targets = new List<string>();
				foreach (Match link in Regex.Matches(touch.Documentation, "cref=\"([^\"]*)\""))
				{
					browser.ActiveItem = new CodeIdentifier(link.Groups[1].Value).Resolve(Service<IAssemblyManager>(manager), null);
					IMemberReference member = (IMemberReference)browser.ActiveItem;
					targets.Add(((ITypeReference)member.DeclaringType).Name + "." + member.Name);
				}
				Assert.Equal(new string[] { "Circle.Changed", "Circle.Area", "Circle.Precision", "Builder.Build", "Calculator.First" }, targets);
			});
		}

		[Fact]
		public void ABaseTypeUnderBaseTypesKeepsItsOwnBaseTypesWhenExpanded()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				IAssemblyBrowser browser = Service<IAssemblyBrowser>(manager);
				TreeView tree = (TreeView)browser;
				browser.ActiveItem = ShellSupport.FindType(manager, "Point");
				tree.SelectedNode.Expand();
				TreeNode baseTypes = tree.SelectedNode.Nodes[0];
				Assert.Equal("Base Types", baseTypes.Text);
				baseTypes.Expand();
				TreeNode valueType = baseTypes.Nodes[0];
				Assert.Equal("ValueType", valueType.Text);
				valueType.Expand();
				Assert.Equal("Object", valueType.Nodes[0].Text);
			});
		}

		[Fact]
		public void TheCodeWindowWritesTheActiveMethodWithItsBodyDecompiledOrDisassembled()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				foreach (IMethodDeclaration method in ShellSupport.FindType(manager, "Calculator").Methods)
				{
					if (method.Name == "Greet")
					{
						Service<IAssemblyBrowser>(manager).ActiveItem = method;
					}
				}
				Service<IComposablePathRegistry>(manager).RegisterPath(StringTable.GetString(12348));
				ShellSupport.Pump();
				Assert.Contains("Hello, ", ShellSupport.GetCodeViewText(Window(window, 9954)));

				ILanguageManager languages = Service<ILanguageManager>(manager);
				languages.ActiveLanguage = languages.Languages[0];
				ShellSupport.Pump();
				Assert.Contains("ldstr", ShellSupport.GetCodeViewText(Window(window, 9954)));
			});
		}

		[Fact]
		public void TheDocumentationStaysOutOfTheCodeUnlessTheOptionAsksForIt()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				Service<IAssemblyBrowser>(manager).ActiveItem = ShellSupport.FindType(manager, "Circle");
				Service<IComposablePathRegistry>(manager).RegisterPath(StringTable.GetString(12348));
				ShellSupport.Pump();
				string code = ShellSupport.GetCodeViewText(Window(window, 9954));
				Assert.Contains("Circle", code);
				Assert.DoesNotContain("A circle.", code);
			});
		}

		[Fact]
		public void ADocumentationIdentifierNamesItsMember()
		{
			AssemblyManager assemblyManager = new AssemblyManager();
			assemblyManager.LoadFile(TestSupport.SamplePath);
			MemberIdentifier first = new MemberIdentifier("M:Sample.Calculator.First``1(System.Collections.Generic.IList{``0})");
			Assert.Equal("First<>", first.Text);
			Assert.Equal("M:Sample.Calculator.First``1(System.Collections.Generic.IList{``0})", first.Identifier);
			Assert.Equal("First", ((IMethodDeclaration)first.Resolve(assemblyManager)).Name);
			Assert.Equal("Build", ((IMethodDeclaration)new MemberIdentifier("M:Sample.Circle.Builder.Build").Resolve(assemblyManager)).Name);
			// An identifier of no member resolves to nothing, and a link to it selects nothing.
			Assert.Null(new MemberIdentifier("M:Sample.Circle.Missing").Resolve(assemblyManager));
			Assert.Null(new CodeIdentifier("P:Sample.Missing.Area").Resolve(assemblyManager, null));
			// The identifier that a bookmark keeps of a property or an event leads back to it.
			ITypeDeclaration circle = TestSupport.FindType(assemblyManager.Assemblies[0], "Circle");
			foreach (IMemberReference member in new IMemberReference[] { circle.Properties[0], circle.Events[0] })
			{
				Assert.Equal(member.Name, ((IMemberReference)new CodeIdentifier(new CodeIdentifier(member).Identifier).Resolve(assemblyManager, null)).Name);
			}
		}

		[Fact]
		public void AResourceIsPreviewedAndSavedToTheChosenFile()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				IComposablePathRegistry registry = Service<IComposablePathRegistry>(manager);
				IResource note = FindResource(manager, "Sample.Note.txt");
				Service<IAssemblyBrowser>(manager).ActiveItem = note;
				registry.RegisterPath(StringTable.GetString(12348));
				ShellSupport.Pump();
				// The preview's hex dump shows the bytes as text beside their numbers.
				TextBox preview = Find<TextBox>(Window(window, 9954), delegate(TextBox box) { return true; });
				Assert.Contains("A text resource ", preview.Text);

				string file = Path.Combine(Path.GetTempPath(), "Note" + Guid.NewGuid().ToString("N") + ".txt");
				try
				{
					Assert.True(registry.IsPathRegistered(StringTable.GetString(12523)));
					WhileShown<Form>(delegate() { registry.RegisterPath(StringTable.GetString(12523)); }, delegate(Form dialog)
					{
						Find<ComboBox>(dialog, delegate(ComboBox box) { return box.Text == "Sample.Note.txt"; }).Text = file;
						Find<Button>(dialog, delegate(Button button) { return button.Text == "Save"; }).PerformClick();
					});
					Assert.Equal(((IEmbeddedResource)note).Value, File.ReadAllBytes(file));
				}
				finally
				{
					File.Delete(file);
				}
			});
		}

		[Fact]
		public void TheResourceTableReaderReadsAStandardTableAndRefusesOthers()
		{
			Stream table = typeof(Sample.Circle).Assembly.GetManifestResourceStream("Sample.Strings.resources");
			Dictionary<string, object> entries = new Dictionary<string, object>();
			foreach (NamedValue entry in new ResourceTableReader(table))
			{
				entries[entry.Name] = entry.Value;
			}
			Assert.Equal("Hello from the sample", entries["Greeting"]);
			Assert.Equal("Goodbye", entries["Farewell"]);

			Assert.Throws<InvalidOperationException>(delegate() { new ResourceTableReader(new MemoryStream(Encoding.ASCII.GetBytes("not a table"))); });
			MemoryStream other = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(other);
			writer.Write(0xBEEFCACE);
			writer.Write(1);
			writer.Write(0);
			writer.Write("Other.Reader, Other");
			writer.Write("Other.Set");
			other.Position = 0;
			Assert.Throws<NotSupportedException>(delegate() { new ResourceTableReader(other); });
		}

		[Fact]
		public void TheHelpMenuShowsTheAboutBoxWithTheProgramsCopyright()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				List<string> texts = new List<string>();
				WhileShown<AboutDialog>(delegate() { Service<IComposablePathRegistry>(manager).RegisterPath(StringTable.GetString(11327)); }, delegate(AboutDialog dialog)
				{
					foreach (Control control in dialog.Controls)
					{
						texts.Add(control.Text);
					}
				});
				// The title and version go through a format string held in the string table.
				Assert.Contains("Copyright © the Security authors", texts);
				Assert.Contains(texts, delegate(string text) { return text.Contains(Environment.Version.ToString()); });
			});
		}

		[Fact]
		public void TheNoticeBarStaysDismissed()
		{
			RegistryKey key = Registry.CurrentUser.CreateSubKey(Fusion.RegistryPaths.GetUserKeyPath());
			object dismissed = key.GetValue("1.9.1");
			key.DeleteValue("1.9.1", false);
			try
			{
				WithShell(delegate(ApplicationManager manager, Form window)
				{
					NoticeBar bar = Find<NoticeBar>(window, delegate(NoticeBar control) { return true; });
					Assert.True(bar.Visible);
					Find<Button>(bar, delegate(Button button) { return true; }).PerformClick();
					Assert.False(bar.Visible);
				});
				WithShell(delegate(ApplicationManager manager, Form window)
				{
					Assert.False(Find<NoticeBar>(window, delegate(NoticeBar control) { return true; }).Visible);
				});
			}
			finally
			{
				key.DeleteValue("1.9.1", false);
				if (dismissed != null)
				{
					key.SetValue("1.9.1", dismissed);
				}
			}
		}

		[Fact]
		public void TheHelpLinksNeedAnItemThatTheyCanOpen()
		{
			WithShell(delegate(ApplicationManager manager, Form window)
			{
				IComposablePathRegistry registry = Service<IComposablePathRegistry>(manager);
				IAssemblyBrowser browser = Service<IAssemblyBrowser>(manager);
				browser.ActiveItem = ShellSupport.FindType(manager, "Circle");
				Assert.True(registry.IsPathRegistered(StringTable.GetString(11257)));
				// Help covers only the language pages, whose keywords start with vb. or cs.
				Assert.False(registry.IsPathRegistered(StringTable.GetString(11224)));
			});
		}
	}
}
