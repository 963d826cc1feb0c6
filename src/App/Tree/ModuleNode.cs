/*
 * Shows one module as a tree node whose children are built on demand. Setting Module stores it,
 * sets the icon and text, and clears the children down to one placeholder. OnLoading then adds a
 * references node and one NamespaceNode per namespace that holds visible types, in the name order
 * kept by NamespaceCollection. FindNamespaceNode looks up those namespace children by name.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using Reflector.CodeModel;

using Configuration2;
using Resources2;

namespace App.Tree
{
	internal sealed class ModuleNode : ServiceTreeNode
	{
		public new IModule Module
		{
			get { return (IModule) this.Value; }
			set
			{
				this.Value = value;
				this.SelectedImageIndex = this.ImageIndex = 153;
				this.Text = value.Name;
				this.ClearChildren();
			}
		}

		public override string GetLabel()
		{
			return StringTable.GetString(19417);
		}

		public override void Write(IFormatter formatter, ILanguage language, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriter writer = language.GetWriter(formatter, configuration);
			writer.WriteModule(this.Module);
		}

		/// <summary>
		/// Returns null when no namespace child has the name, and the references child is skipped.
		/// Types without a namespace are grouped under the empty name, so passing an empty string
		/// finds that group.
		/// </summary>
		internal NamespaceNode FindNamespaceNode(string nodeNamespace)
		{
			this.Refresh();
			foreach (ServiceTreeNode node in this.Nodes)
			{
				NamespaceNode namespaceNode = node as NamespaceNode;
				if (namespaceNode != null)
				{
					if (nodeNamespace == namespaceNode.Namespace.Name)
					{
						return namespaceNode;
					}
					else if (nodeNamespace.Length == 0)
					{
						if (namespaceNode.Namespace.Name == string.Empty)
						{
							return namespaceNode;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The placeholder gives the TreeView a child to show, so the node can be expanded while
		/// its real children are not yet built.
		/// </summary>
		protected override void OnChildrenCleared(EventArgs e)
		{
			this.Nodes.Add(new ServiceTreeNode());
		}

		protected override void OnLoading(EventArgs e)
		{
			IVisibilityConfiguration visibility = (IVisibilityConfiguration) this.GetService(typeof(IVisibilityConfiguration));

			// The references node is added only when there is at least one assembly or module
			// reference to list under it.
			if ((this.Module.ModuleReferences.Count > 0) || (this.Module.AssemblyReferences.Count > 0))
			{
				ModuleReferencesNode moduleReferencesNode = new ModuleReferencesNode();
				// The child is added before Module is set, so the setter's ClearChildren runs on a
				// node that is already in this node's collection.
				this.Nodes.Add(moduleReferencesNode);
				moduleReferencesNode.Module = this.Module;
			}

			NamespaceCollection map = new NamespaceCollection();
			// Types that fail the visibility check are left out, so a namespace whose types are
			// all hidden gets no node.
			foreach (ITypeDeclaration declaration in this.Module.Types)
			{
				if (MemberNameFormatter.IsVisible(declaration, visibility))
				{
					map.AddType(declaration);
				}
			}
			foreach (INamespace nameSpace in map)
			{
				NamespaceNode namespaceNode = new NamespaceNode();
				namespaceNode.Namespace = nameSpace;
				this.Nodes.Add(namespaceNode);
				namespaceNode.ClearChildren();
			}

			base.OnLoading(e);
		}

		public override void Activate()
		{
			this.ShowContent();
		}

		#region class ModuleReferencesNode
		/// <summary>
		/// Lists the module's assembly references and then its module references, each group sorted
		/// by ArrayList.Sort, which uses the elements' own IComparable order.
		/// </summary>
		private sealed class ModuleReferencesNode : ServiceTreeNode
		{
			private IModule module;

			public new IModule Module
			{
				get { return this.module; }
				set
				{
					this.module = value;
					this.Text = StringTable.GetString(21023);
					this.SelectedImageIndex = this.ImageIndex = 155;
					this.ClearChildren();
				}
			}

			protected override void OnLoading(EventArgs e)
			{
				foreach (IAssemblyReference assembly in this.GetAssemblyReferences())
				{
					AssemblyReferenceNode reference = new AssemblyReferenceNode();
					reference.AssemblyReference = assembly;
					reference.Module = this.Module;
					this.Nodes.Add(reference);
				}
				foreach (IModuleReference module in this.GetModuleReferences())
				{
					ModuleReferenceNode reference = new ModuleReferenceNode();
					reference.SetModuleReference(module);
					reference.Module = this.module;
					this.Nodes.Add(reference);
				}
				base.OnLoading(e);
			}

			protected override void OnChildrenCleared(EventArgs e)
			{
				this.Nodes.Add(new ServiceTreeNode());
				base.OnChildrenCleared(e);
			}

			private ICollection GetAssemblyReferences()
			{
				ArrayList items = new ArrayList(0);
				items.AddRange(this.module.AssemblyReferences);
				items.Sort();
				return items;
			}

			private ICollection GetModuleReferences()
			{
				ArrayList items = new ArrayList(0);
				items.AddRange(this.module.ModuleReferences);
				items.Sort();
				return items;
			}
		}
		#endregion
	}
}
