/*
 * Presents one assembly as a tree node whose children are filled in on demand. Setting Assembly
 * stores it in the base Value, sets the label and an icon chosen by IsLoaded, and clears the
 * children. OnChildrenCleared then adds an empty placeholder child, and OnLoading adds one
 * ModuleNode per module, a nested ResourcesNode when resources exist and a MessageNode for a
 * nonempty status. The Find methods call Refresh before scanning the children. Commands arrive as
 * paths through RegisterPath and lead either to unloading the assembly through the assembly
 * manager or to an export run inside a progress dialog.
 */
using System;
using System.Windows.Forms;
using Resources2;
using Dialogs;
using Configuration2;

namespace App.Tree
{
	internal sealed partial class AssemblyNode : ServiceTreeNode
	{
		private sealed partial class ResourcesNode : ServiceTreeNode
		{
			/// <summary>
			/// Null until Assembly is set; GetResources dereferences it, so OnLoading must not run
			/// before an assembly is assigned.
			/// </summary>
			private Reflector.CodeModel.IAssembly assembly = null;
			
			public Reflector.CodeModel.IAssembly Assembly
			{
				get
				{
					return this.assembly;
				}
				set
				{
					int num = 0;
					// Label and icon are fixed for every resources node, with the same index for
					// the selected and unselected states; clearing the children drops nodes built
					// for a previously assigned assembly.
					this.assembly = value;
					base.Text = StringTable.GetString(20834);
					base.SelectedImageIndex = (num = 156);
					base.ImageIndex = num;
					this.ClearChildren();
				}
			}

			protected override void OnLoading(EventArgs e)
			{
				// Each child is added to Nodes before it receives its resource, the same order the
				// outer OnLoading uses for modules; base.OnLoading runs only after all children
				// exist.
				foreach (Reflector.CodeModel.IResource resource in this.GetResources())
				{
					ResourceNode resourceNode = new ResourceNode();
					base.Nodes.Add(resourceNode);
					resourceNode.SetResource(resource);
				}
				base.OnLoading(e);
			}

			protected override void OnChildrenCleared(EventArgs e)
			{
				// Unlike the outer node, this adds the placeholder unconditionally, even when no
				// assembly is set.
				base.Nodes.Add(new ServiceTreeNode());
				base.OnChildrenCleared(e);
			}

			internal ResourceNode FindResourceNode(Reflector.CodeModel.IResource resource)
			{
				// Resources are compared by reference; null is returned when no child matches.
				this.Refresh();
				foreach (ResourceNode resourceNode in base.Nodes)
				{
					if (resource == resourceNode.GetResource())
					{
						return resourceNode;
					}
				}
				return null;
			}

			private System.Collections.ICollection GetResources()
			{
				return this.assembly.Resources;
			}

			public ResourcesNode()
			{
			}
		}
		
		/// <summary>
		/// Backed by the base Value, so the getter returns null while no value is set.
		/// </summary>
		public Reflector.CodeModel.IAssembly Assembly
		{
			get
			{
				return (Reflector.CodeModel.IAssembly)base.Value;
			}
			set
			{
				int num = 0;
				// When an existing value is replaced, icon and label are reset first, so assigning
				// null leaves an empty label.
				if (base.Value != null)
				{
					base.SelectedImageIndex = (num = 151);
					base.ImageIndex = num;
					base.Text = string.Empty;
				}
				base.Value = value;
				if (base.Value != null)
				{
					base.Text = value.Name;
					// Assemblies with a null or zero-length Status get one icon, those carrying a
					// status message get another.
					if (this.IsLoaded())
					{
						base.SelectedImageIndex = (num = 151);
						base.ImageIndex = num;
					}
					else
					{
						base.SelectedImageIndex = (num = 166);
						base.ImageIndex = num;
					}
				}
				// Runs on every assignment, including null; OnChildrenCleared adds the placeholder
				// only when a value is present.
				this.ClearChildren();
			}
		}

		/// <summary>
		/// An assembly that the manager could not read carries a status message instead.
		/// </summary>
		private bool IsLoaded()
		{
			return (this.Assembly.Status == null) || (this.Assembly.Status.Length == 0);
		}

		/// <summary>
		/// Besides the commands of every node, an assembly node closes its assembly and exports
		/// it to source files.
		/// </summary>
		public override void RegisterPath(string path)
		{
			// Both checks run independently, and the path is passed on to the base in every case.
			if (path == "serShowFileProperties")
			{
				this.Close();
			}
			if (path == StringTable.GetString(12477))
			{
				this.ExportAssembly();
			}
			base.RegisterPath(path);
		}

		public override bool IsPathRegistered(string path)
		{
			// Must accept exactly the paths that RegisterPath handles, so both places have to
			// change together.
			return (path == "serShowFileProperties") || (path == StringTable.GetString(12477)) || base.IsPathRegistered(path);
		}

		public override string GetLabel()
		{
			return StringTable.GetString(19068);
		}

		public override void Write(Reflector.CodeModel.IFormatter formatter, Reflector.CodeModel.ILanguage language, Reflector.CodeModel.ILanguageWriterConfiguration configuration)
		{
			// The writer is built for the given formatter and configuration and renders the whole
			// assembly, not just one module.
			Reflector.CodeModel.ILanguageWriter languageWriter = language.GetWriter(formatter, configuration);
			languageWriter.WriteAssembly(this.Assembly);
		}

		internal ModuleNode FindModuleNode(Reflector.CodeModel.IModule module)
		{
			this.Refresh();
			// The as-cast skips children that are not ModuleNode, such as the resources or message
			// node; modules are matched by reference.
			foreach (ServiceTreeNode node in base.Nodes)
			{
				ModuleNode moduleNode = (node as ModuleNode);
				if (moduleNode != null && module == moduleNode.Module)
				{
					return moduleNode;
				}
			}
			return null;
		}
		
		internal ResourceNode FindResourceNode(Reflector.CodeModel.IResource resource)
		{
			this.Refresh();
			// Returns the answer of the first ResourcesNode, even null, without looking at later
			// children; OnLoading adds at most one such node.
			foreach (ServiceTreeNode node in base.Nodes)
			{
				ResourcesNode resourcesNode = node as ResourcesNode;
				if (resourcesNode != null)
				{
					return resourcesNode.FindResourceNode(resource);
				}
			}
			return null;
		}

		protected override void OnLoading(EventArgs e)
		{
			foreach (Reflector.CodeModel.IModule module in this.Assembly.Modules)
			{
				ModuleNode moduleNode = new ModuleNode();
				base.Nodes.Add(moduleNode);
				moduleNode.Module = module;
			}
			// Order of children: all modules first, then a resources node only when at least one
			// resource exists, then the status message if any.
			if (this.Assembly.Resources.Count > 0)
			{
				ResourcesNode resourcesNode = new ResourcesNode();
				base.Nodes.Add(resourcesNode);
				resourcesNode.Assembly = this.Assembly;
			}
			if (this.Assembly.Status != null && this.Assembly.Status.Length > 0)
			{
				MessageNode messageNode = new MessageNode();
				base.Nodes.Add(messageNode);
				messageNode.SetMessage(this.Assembly.Status);
			}
			base.OnLoading(e);
		}

		protected override void OnChildrenCleared(EventArgs e)
		{
			// Without a value the node has no children after clearing.
			if (base.Value != null)
			{
				base.Nodes.Add(new ServiceTreeNode());
			}
			base.OnChildrenCleared(e);
		}

		public override void Activate()
		{
			this.ShowContent();
		}
		
		private void ExportAssembly()
		{
			Reflector.CodeModel.IAssemblyManager assemblyManager = (Reflector.CodeModel.IAssemblyManager)this.GetService(typeof(Reflector.CodeModel.IAssemblyManager));
			Reflector.ILanguageManager languageManager = (Reflector.ILanguageManager)this.GetService(typeof(Reflector.ILanguageManager));
			Reflector.ITranslatorManager translatorManager = (Reflector.ITranslatorManager)this.GetService(typeof(Reflector.ITranslatorManager));
			Reflector.IConfigurationManager configurationManager = (Reflector.IConfigurationManager)this.GetService(typeof(Reflector.IConfigurationManager));
			// A string property is read from a configuration section and handed to
			// AssemblyExporter together with the active language and the managers.
			Reflector.IConfiguration configuration = configurationManager[StringTable.GetString(10840)];
			string property = configuration.GetProperty(StringTable.GetString(11379), StringTable.GetString(11396));
			Reflector.CodeModel.ILanguage activeLanguage = languageManager.ActiveLanguage;
			ProgressDialog progressDialog = new ProgressDialog();
			progressDialog.SetOperation(new AssemblyExporter(this.Assembly, assemblyManager, activeLanguage, translatorManager, property));
			// The owner is the window manager service when it implements IWin32Window; otherwise
			// the as-cast yields null and no owner is passed.
			progressDialog.ShowDialog(this.GetService(typeof(Reflector.IWindowManager)) as IWin32Window);
		}

		public void Close()
		{
			Reflector.CodeModel.IAssemblyManager assemblyManager = (Reflector.CodeModel.IAssemblyManager)this.GetService(typeof(Reflector.CodeModel.IAssemblyManager));
			// Only the assembly is unloaded, followed by a forced garbage collection; this method
			// does not remove the node itself.
			assemblyManager.Unload(this.Assembly);
			GC.Collect();
		}
		
		public AssemblyNode()
		{
		}
	}
}
