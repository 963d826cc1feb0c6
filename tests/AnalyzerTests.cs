using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using App.Metadata;
using AssemblyBrowserUi;
using Configuration2;
using Dialogs;
using Reflector;
using Reflector.CodeModel;
using Xunit;

namespace Security.Tests
{
	public class AnalyzerTests
	{
		/// <summary>
		/// Sample.dll must sit next to the test binaries.
		/// </summary>
		private static readonly string SamplePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.dll");

		private const string MscorlibPath = "/usr/lib/mono/4.5/mscorlib.dll";

		private sealed class Browser : IAssemblyBrowser
		{
			public event EventHandler ActiveItemChanged;

			public object ActiveItem { get; set; }
		}

		private static ITypeDeclaration FindType(IAssembly assembly, string name)
		{
			// Only the first module is searched, and a null result means no type matched.
			foreach (ITypeDeclaration type in assembly.Modules[0].Types)
			{
				// A type matches by its bare name or by its namespace-qualified name.
				if (type.Name == name || type.Namespace + "." + type.Name == name)
				{
					return type;
				}
			}
			return null;
		}

		private static IMemberReference FindMember(ICollection members, string name)
		{
			foreach (IMemberReference member in members)
			{
				if (member.Name == name)
				{
					return member;
				}
			}
			return null;
		}

		/// <summary>
		/// Expands a node that loads in the background and pumps the posted updates until its
		/// placeholder child is replaced.
		/// </summary>
		private static List<string> Load(TreeNode node)
		{
			// A node that is still loading has exactly one child with empty text.
			node.Expand();
			DateTime end = DateTime.Now.AddSeconds(60);
			// The wait ends when that child is replaced or after 60 seconds, and whatever children
			// exist then are returned.
			while (node.Nodes.Count == 1 && node.Nodes[0].Text.Length == 0 && DateTime.Now < end)
			{
				// The background results are posted to this thread, so they appear only while
				// messages are pumped.
				Application.DoEvents();
				Thread.Sleep(10);
			}
			List<string> texts = new List<string>();
			foreach (TreeNode child in node.Nodes)
			{
				texts.Add(child.Text);
			}
			return texts;
		}

		[Fact]
		public void TheAnalyzerLoadsWhatAnItemDependsOnAndWhatUsesIt()
		{
			AssemblyManager manager = new AssemblyManager();
			IAssembly sample = manager.LoadFile(SamplePath);
			manager.LoadFile(MscorlibPath);
			ITypeDeclaration circle = FindType(sample, "Circle");
			using (MainWindow window = new MainWindow())
			{
				AssemblyBrowserPanel panel = new AssemblyBrowserPanel(new Browser(), manager, new MenuBarManager(window), window);
				window.Controls.Add(panel);
				window.Show();
				TreeView tree = (TreeView)panel.Controls[0];

				// Circle is added twice, but only one root node is expected for it, so 2 roots
				// rather than 3.
				panel.Add(circle);
				panel.Add(FindMember(circle.Methods, ".ctor"));
				panel.Add(circle);
				Assert.Equal(2, tree.Nodes.Count);
				Assert.Equal("Circle", tree.Nodes[0].Text);
				// Child 0 lists what the item depends on and child 1 lists what uses it.
				Assert.Equal(4, tree.Nodes[0].Nodes.Count);

				List<string> dependsOn = Load(tree.Nodes[0].Nodes[0]);
				Assert.Contains("Object", dependsOn);
				Assert.Contains("IShape", dependsOn);
				Assert.Contains("EventHandler", dependsOn);
				Assert.Contains("Empty : EventArgs", dependsOn);
				// The nested Builder uses Circle but is not one of its dependencies.
				Assert.DoesNotContain("Builder", dependsOn);
				Assert.DoesNotContain("Build() : Circle", dependsOn);
				// Object appears only once even when several parts of Circle refer to it.
				Assert.Single(dependsOn, "Object");

				Assert.Equal(new string[] { "Build() : Circle" }, Load(tree.Nodes[0].Nodes[1]));
				Assert.Equal(new string[] { "Build() : Circle" }, Load(tree.Nodes[1].Nodes[1]));
				List<string> constructorDependsOn = Load(tree.Nodes[1].Nodes[0]);
				Assert.Contains(constructorDependsOn, text => text.StartsWith("radius : "));
				Assert.Contains(constructorDependsOn, text => text.StartsWith("count : "));
			}
		}

		/// <summary>
		/// The names of the items that use the member, and every item the finder walks.
		/// </summary>
		private static List<string> Users(UsageFinder finder, List<object> walked)
		{
			List<string> users = new List<string>();
			while (finder.MoveNext())
			{
				walked.Add(finder.Current);
				if (finder.HasReference())
				{
					// Members give their name, and other walked items, such as assemblies and
					// modules, give their ToString text.
					users.Add((finder.Current is IMemberReference) ? ((IMemberReference)finder.Current).Name : finder.Current.ToString());
				}
			}
			return users;
		}

		private static IAssemblyReference DeclaringAssembly(object item)
		{
			IMemberReference member = item as IMemberReference;
			// A member is attributed to the assembly of its declaring type, and a type to its own
			// assembly.
			return MemberNameFormatter.GetAssemblyReference((member != null) ? member.DeclaringType : (IType)item);
		}

		[Fact]
		public void UsageFinderScansOnlyTheCodeThatCanReachTheMember()
		{
			AssemblyManager manager = new AssemblyManager();
			IAssembly sample = manager.LoadFile(SamplePath);
			IAssembly mscorlib = manager.LoadFile(MscorlibPath);
			ITypeDeclaration circle = FindType(sample, "Circle");
			IAssembly[] both = new IAssembly[] { sample, mscorlib };

			// A private field: only its type and the types nested in it are walked.
			List<object> walked = new List<object>();
			Assert.Equal(new string[] { ".ctor", "get_Count" }, Users(new UsageFinder(FindMember(circle.Fields, "count"), both), walked));
			// The first four items walked are the two assemblies and their modules; everything
			// after them must belong to Circle or Builder.
			foreach (object item in walked.GetRange(4, walked.Count - 4))
			{
				ITypeReference type = (item is ITypeReference) ? (ITypeReference)item : (ITypeReference)((IMemberReference)item).DeclaringType;
				Assert.Contains(type.Name, new string[] { "Circle", "Builder" });
			}

			// A public type: every given assembly and module is walked as a container, but only
			// the members of the assemblies that are or reference its own.
			walked.Clear();
			Assert.Contains("Build", Users(new UsageFinder(circle, both), walked));
			// Assemblies come in the given order, each followed by its module, so mscorlib is at
			// index 2.
			Assert.Same(sample, walked[0]);
			Assert.Same(mscorlib, walked[2]);
			foreach (object item in walked.GetRange(4, walked.Count - 4))
			{
				Assert.Same(sample, DeclaringAssembly(item));
			}

			// A call through a generic type instance is compared by the generic type's method.
			IMemberReference getEnumerator = FindMember(FindType(mscorlib, "System.Collections.Generic.List").Methods, "GetEnumerator");
			Assert.Equal(new string[] { "SumAll" }, Users(new UsageFinder(getEnumerator, new IAssembly[] { sample }), new List<object>()));
		}

		[Fact]
		public void TheEnumeratorsCountTheirProgressInPercent()
		{
			IAssembly sample = new AssemblyManager().LoadFile(SamplePath);
			foreach (IEnumerator enumerator in new IEnumerator[] { new DependencyEnumerator(sample), new TypeMemberEnumerator(new IAssembly[] { sample }) })
			{
				IItemCounter counter = (IItemCounter)enumerator;
				// Progress starts at 0, never goes down, never exceeds 100, and ends at exactly
				// 100.
				int last = counter.GetCount();
				Assert.Equal(0, last);
				while (enumerator.MoveNext())
				{
					Assert.InRange(counter.GetCount(), last, 100);
					last = counter.GetCount();
				}
				Assert.Equal(100, counter.GetCount());
			}

			// A method's dependencies are collected at once and give no progress.
			DependencyEnumerator methodDependencies = new DependencyEnumerator(FindMember(FindType(sample, "Circle").Methods, ".ctor"));
			while (methodDependencies.MoveNext())
			{
			}
			Assert.Equal(0, methodDependencies.GetCount());
		}
	}
}
