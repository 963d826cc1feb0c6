using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Reflector;
using Reflector.CodeModel;

using Configuration2;
using Resources2;

namespace App.Tree
{
	internal sealed partial class TypeNode : ServiceTreeNode
	{
		/// <summary>
		/// When set, OnLoading shows inherited fields even if the configuration turns them off.
		/// </summary>
		private bool dummyCreated = false;

		public ITypeDeclaration TypeDeclaration
		{
			get
			{
				return (ITypeDeclaration) this.Value;
			}
			set
			{
				this.Value = value;
				this.Text = MemberNameFormatter.GetTypeName(value);
				this.SelectedImageIndex = this.ImageIndex = VisibilityColorizer.GetImageIndex(value);
				this.ForeColor = Color.FromArgb(VisibilityColorizer.GetTypeVisibilityColor(value));
				this.ClearChildren();
			}
		}

		public override string GetLabel()
		{
			return StringTable.GetString(19625);
		}

		public override void Activate()
		{
			this.ShowContent();
		}

		public override void Write(IFormatter formatter, ILanguage language, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriter writer = language.GetWriter(formatter, configuration);
			writer.WriteTypeDeclaration(this.TypeDeclaration);
		}

		/// <summary>
		/// Refresh runs first so the children are loaded before the search; the result is null when
		/// no nested type node matches.
		/// </summary>
		internal TypeNode FindChildNode(ITypeDeclaration typeDeclaration)
		{
			this.Refresh();
			foreach (ServiceTreeNode node in this.Nodes)
			{
				TypeNode typeNode = node as TypeNode;
				if (typeNode != null && typeDeclaration.Equals(typeNode.TypeDeclaration))
				{
					return typeNode;
				}
			}
			return null;
		}

		protected override void OnLoading(EventArgs e)
		{
			IConfigurationManager manager = (IConfigurationManager) this.GetService(typeof(IConfigurationManager));
			IConfiguration configuration = manager["TreeNodes"];
			// A missing "ShowInherited" property counts as off; any stored value other than the
			// one from the string table counts as on.
			bool showInherited = configuration.HasProperty("ShowInherited") && (configuration.GetProperty("ShowInherited") != StringTable.GetString(11426));
			if (!showInherited && this.dummyCreated)
			{
				showInherited = true;
			}
			// Children are built before base.OnLoading runs, so the base handler sees the finished
			// list.
			this.InitializeChildren(showInherited);
			base.OnLoading(e);
		}

		/// <summary>
		/// Builds one TypeNode per nested type that passes the visibility filter, in the order the
		/// formatter returns them.
		/// </summary>
		private TreeNode[] GetPlainNodes(ITypeDeclaration parent)
		{
			IVisibilityConfiguration visibility = (IVisibilityConfiguration) this.GetService(typeof(IVisibilityConfiguration));

			ArrayList items = new ArrayList();
			foreach (ITypeDeclaration typeDeclaration in MemberNameFormatter.GetNestedTypes(parent, visibility))
			{
				TypeNode subTypeNode = new TypeNode();
				subTypeNode.TypeDeclaration = typeDeclaration;
				items.Add(subTypeNode);
			}

			TreeNode[] children = new TreeNode[items.Count];
			items.CopyTo(children, 0);
			return children;
		}

		/// <summary>
		/// Fields declared on this node's own type get declaration nodes; fields from base types
		/// get reference nodes.
		/// </summary>
		private TreeNode[] GetInheritedNodes(ITypeDeclaration declaringType, bool recursive)
		{
			IVisibilityConfiguration visibility = (IVisibilityConfiguration) this.GetService(typeof(IVisibilityConfiguration));

			ArrayList items = new ArrayList();
			foreach (IFieldDeclaration fieldDeclaration in MemberNameFormatter.GetFields(declaringType, visibility))
			{
				if (this.TypeDeclaration.Equals(fieldDeclaration.DeclaringType))
				{
					FieldDeclarationNode fieldDeclarationNode = new FieldDeclarationNode();
					fieldDeclarationNode.SetFieldDeclaration(fieldDeclaration);
					items.Add(fieldDeclarationNode);
				}
				else
				{
					FieldReferenceNode fieldReferenceNode = new FieldReferenceNode();
					fieldReferenceNode.SetFieldReference(fieldDeclaration);
					items.Add(fieldReferenceNode);
				}
			}
			// Only the recursive walk climbs the base chain and sorts; a non-recursive call keeps
			// the formatter's order.
			if (recursive)
			{
				if (declaringType.BaseType != null)
				{
					ITypeDeclaration baseTypeDeclaration = declaringType.BaseType.Resolve();
					if (baseTypeDeclaration != null)
					{
						// Each level sorts its own list, and the outer level sorts the merged list
						// again by text.
						items.AddRange(GetInheritedNodes(baseTypeDeclaration, recursive));
					}
					else
					{
						// An unresolvable base type ends the walk with a message node instead of
						// an exception, so the fields gathered so far still show.
						MessageNode messageNode = new MessageNode();
						messageNode.SetMessage("Parse Error: Unable to resolve base type.");
						items.Add(messageNode);
					}
				}

				items.Sort(new NodeTextComparer());
			}

			TreeNode[] children = new TreeNode[items.Count];
			items.CopyTo(children, 0);
			return children;
		}

		/// <summary>
		/// The children in order: the base types and derived types nodes, nested types, fields, methods, properties and events. With
		/// inherited members shown, the fields come from the whole base chain and the methods,
		/// properties and events of the base types follow as reference nodes.
		/// </summary>
		private void InitializeChildren(bool showInherited)
		{
			IVisibilityConfiguration visibility = (IVisibilityConfiguration) this.GetService(typeof(IVisibilityConfiguration));
			NamespaceNode2 baseTypesNode = new NamespaceNode2();
			this.Nodes.Add(baseTypesNode);
			baseTypesNode.TypeDeclaration = this.TypeDeclaration;
			AssemblyNode2 derivedTypesNode = new AssemblyNode2();
			this.Nodes.Add(derivedTypesNode);
			derivedTypesNode.TypeDeclaration = this.TypeDeclaration;
			this.Nodes.AddRange(this.GetPlainNodes(this.TypeDeclaration));
			this.Nodes.AddRange(this.GetInheritedNodes(this.TypeDeclaration, showInherited));
			ITypeDeclaration type = this.TypeDeclaration;
			while (type != null)
			{
				foreach (IMethodDeclaration method in MemberNameFormatter.GetMethods(type, visibility))
				{
					if (type == this.TypeDeclaration)
					{
						EventMethodNode methodNode = new EventMethodNode();
						this.Nodes.Add(methodNode);
						methodNode.Bind(method);
					}
					else
					{
						MethodReferenceNode methodReferenceNode = new MethodReferenceNode();
						this.Nodes.Add(methodReferenceNode);
						methodReferenceNode.SetMethodReference(method);
					}
				}
				foreach (IPropertyDeclaration property in MemberNameFormatter.GetProperties(type, visibility))
				{
					if (type == this.TypeDeclaration)
					{
						PropertyDeclarationNode propertyNode = new PropertyDeclarationNode();
						this.Nodes.Add(propertyNode);
						propertyNode.SetPropertyDeclaration(property);
					}
					else
					{
						PropertyReferenceNode propertyReferenceNode = new PropertyReferenceNode();
						this.Nodes.Add(propertyReferenceNode);
						propertyReferenceNode.SetPropertyReference(property);
					}
				}
				foreach (IEventDeclaration eventDeclaration in MemberNameFormatter.GetEvents(type, visibility))
				{
					if (type == this.TypeDeclaration)
					{
						EventNode eventNode = new EventNode();
						this.Nodes.Add(eventNode);
						eventNode.SetEventDeclaration(eventDeclaration);
					}
					else
					{
						EventNode2 eventReferenceNode = new EventNode2();
						this.Nodes.Add(eventReferenceNode);
						eventReferenceNode.SetEventReference(eventDeclaration);
					}
				}
				type = (showInherited && (type.BaseType != null)) ? type.BaseType.Resolve() : null;
			}
		}

		/// <summary>
		/// The node of one of the type's members: a child, or an accessor under a property or
		/// event child. Null when the member has no node.
		/// </summary>
		internal ReferenceNode FindMemberNode(IMemberDeclaration member)
		{
			this.Refresh();
			foreach (TreeNode node in this.Nodes)
			{
				ReferenceNode memberNode = node as ReferenceNode;
				if (memberNode != null)
				{
					if (member.Equals(memberNode.Value))
					{
						return memberNode;
					}
					if ((memberNode is PropertyDeclarationNode) || (memberNode is EventNode))
					{
						memberNode.Refresh();
						foreach (TreeNode accessorNode in memberNode.Nodes)
						{
							if ((accessorNode is ReferenceNode) && member.Equals(((ReferenceNode) accessorNode).Value))
							{
								return (ReferenceNode) accessorNode;
							}
						}
					}
				}
			}
			return null;
		}

		protected override void OnChildrenCleared(EventArgs e)
		{
			// A placeholder child keeps the expand glyph visible until the real children load on
			// expand.
			this.Nodes.Add(new ServiceTreeNode());
			base.OnChildrenCleared(e);
		}

		/// <summary>
		/// Orders nodes by display text with culture-sensitive string comparison; both items must
		/// be TreeNodes.
		/// </summary>
		private sealed class NodeTextComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				TreeNode left = (TreeNode) x;
				TreeNode right = (TreeNode) y;
				return left.Text.CompareTo(right.Text);
			}
		}
	}
}
