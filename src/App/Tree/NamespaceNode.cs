/*
 * Tree node for one namespace that lists its visible types as TypeNode children. Children are
 * built lazily in OnLoading from Namespace.Types, filtered through the IVisibilityConfiguration
 * service and sorted. After the children are cleared, OnChildrenCleared leaves at most one empty
 * placeholder child. LoadTypes adds new declarations to the model and then either inserts nodes in
 * place or clears the children, and FindTypeNode refreshes before it searches.
 */
using System;
using System.Collections;

using Configuration2;
using Reflector.CodeModel;

namespace App.Tree
{
	internal sealed class NamespaceNode : ServiceTreeNode
	{
		public INamespace Namespace
		{
			get
			{
				return (INamespace)this.Value;
			}
			set
			{
				this.Value = value;
				this.SelectedImageIndex = this.ImageIndex = 1;
				// value must not be null; the unnamed global namespace is labelled "<root>".
				this.Text = (value.Name.Length == 0) ? "<root>" : value.Name;
			}
		}

		public override string GetLabel()
		{
			return "AssemblyBrowser:Namespace";
		}

		public override void Activate()
		{
			this.ShowContent();
		}

		public override void Write(IFormatter formatter, ILanguage language, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriter writer = language.GetWriter(formatter, configuration);
			writer.WriteNamespace(this.Namespace);
		}

		internal void LoadTypes(ITypeDeclarationCollection types)
		{
			IVisibilityConfiguration visibilityConfiguration = null;
			TypeNode typeNode = null;
			int index = 0;
			if (this.IsExpanded)
			{
				this.Namespace.Types.AddRange(types);
				visibilityConfiguration = (IVisibilityConfiguration)this.GetService(typeof(IVisibilityConfiguration));
				foreach (ITypeDeclaration tempType in types)
				{
					if (MemberNameFormatter.IsVisible(tempType, visibilityConfiguration))
					{
						typeNode = new TypeNode();
						typeNode.TypeDeclaration = tempType;
						// Linear scan to the first child whose Text sorts after the new node's, so
						// the list stays ordered: with children Alpha and Gamma, Beta stops at
						// index 1.
						for (index = 0; index < this.Nodes.Count && this.Nodes[index].Text.CompareTo(typeNode.Text) < 0; index++);
						this.Nodes.Insert(index, typeNode);
					}
				}
			}
			else
			{
				// Collapsed: no nodes are built now, and the types wait in Namespace.Types for
				// OnLoading.
				this.Namespace.Types.AddRange(types);
				this.ClearChildren();
			}
		}

		internal TypeNode FindTypeNode(ITypeDeclaration typeDeclaration)
		{
			TypeNode typeNode = null;
			TypeNode foundNode = null;
			this.Refresh();
			foreach (ServiceTreeNode tempNode in this.Nodes)
			{
				typeNode = (tempNode as TypeNode);
				if (typeNode != null && typeDeclaration.Equals(typeNode.TypeDeclaration))
				{
					foundNode = typeNode;
					break;
				}
			}
			// Null when no child TypeNode has an equal declaration.
			if (foundNode == null)
				return null;
			return foundNode;
		}

		protected override void OnChildrenCleared(EventArgs e)
		{
			IVisibilityConfiguration visibilityConfiguration = null;
			ITypeDeclarationCollection types = null;
			int i = 0;
			visibilityConfiguration = (IVisibilityConfiguration)this.GetService(typeof(IVisibilityConfiguration));
			types = this.Namespace.Types;
			for (i = 0; i < types.Count; i++)
			{
				if (MemberNameFormatter.IsVisible(types[i], visibilityConfiguration))
				{
					// One empty child, whatever the number of visible types; the break stops after
					// the first.
					Nodes.Add(new ServiceTreeNode());
					break;
				}
			}
			base.OnChildrenCleared(e);
		}

		protected override void OnLoading(EventArgs e)
		{
			IVisibilityConfiguration visibilityConfiguration = null;
			ArrayList types = null;
			ITypeDeclarationCollection allTypes = null;
			TypeNode typeNode = null;
			visibilityConfiguration = (IVisibilityConfiguration)GetService(typeof(IVisibilityConfiguration));
			types = new ArrayList(0);
			allTypes = Namespace.Types;
			if (allTypes.Count > 0)
			{
				foreach (ITypeDeclaration tempType in allTypes)
				{
					if (MemberNameFormatter.IsVisible(tempType, visibilityConfiguration))
					{
						types.Add(tempType);
					}
				}
				// Sort uses the declarations' own IComparable ordering, not the node Text that
				// LoadTypes orders by.
				types.Sort();
			}
			foreach (ITypeDeclaration type in types)
			{
				typeNode = new TypeNode();
				typeNode.TypeDeclaration = type;
				Nodes.Add(typeNode);
			}
			base.OnLoading(e);
		}
	}
}
