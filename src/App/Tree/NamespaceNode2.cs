/*
 * Tree node that lists a type's base type and interfaces, then their own base types, as a tree of
 * TypeNode2 items. Setting TypeDeclaration sets the node's text and icon and clears the children.
 * OnChildrenCleared leaves a single empty child. OnLoading has cdt walk upward from the stored
 * type, adding one child per base type or interface and recursing into each one that resolves. A
 * NotSupportedException raised during the walk becomes a message node.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using Configuration2;
using Reflector.CodeModel;

namespace App.Tree
{
    internal sealed partial class NamespaceNode2 : ServiceTreeNode
    {
        ITypeDeclaration type;

        /// <summary>
        /// The type whose base types the node lists, under the text "Base Types".
        /// </summary>
        public ITypeDeclaration TypeDeclaration
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
                this.Text = "Base Types";
                this.SelectedImageIndex = this.ImageIndex = 111;
                this.ClearChildren();
            }
        }

        /// <summary>
        /// Adds the base type and the interfaces of a type under the node, each with its own base
        /// types below it; a name that can't be resolved is shown without them.
        /// </summary>
        private void cdt(ITypeDeclaration type, ServiceTreeNode node)
        {
            // The base type comes first, then the interfaces in the order type.Interfaces gives
            // them. For a class C with base B and interface I1, the children are B then I1, and
            // B's own bases hang below B.
            ArrayList bases = new ArrayList();
            if (type.BaseType != null)
            {
                bases.Add(type.BaseType);
            }
            bases.AddRange(type.Interfaces);
            foreach (ITypeReference baseType in bases)
            {
                TypeNode2 child = new TypeNode2();
                node.Nodes.Add(child);
                child.Context = baseType;
                ITypeDeclaration declaration = baseType.Resolve();
                if (declaration != null)
                {
                    this.cdt(declaration, child);
                }
            }
        }

        public override string GetLabel()
        {
            return "Disassembler View";
        }

        /// <summary>
        /// Writes an indented list of the full type names, adding four spaces per level and going
        /// into a node's children only when that node is expanded.
        /// </summary>
        void Write(StringWriter writer, string indent, TreeNodeCollection nodes)
        {
            foreach (TypeNode2 node in nodes)
            {
                writer.Write(indent);
                writer.Write(MemberNameFormatter.GetFullName(node.Context));
                writer.WriteLine();

                if (node.IsExpanded)
                {
                    Write(writer, indent + "    ", node.Nodes);
                }
            }
        }

		#region Overrides
        protected override void OnLoading(EventArgs e)
		{
            // Redrawing is held back while the whole chain of base types is added.
            TreeView.BeginUpdate();
            try
            {
                this.cdt(this.type, this);
            }
            catch (NotSupportedException ex)
            {
                MessageNode node = new MessageNode();
                node.SetMessage(ex.Message);
                this.Nodes.Add(node);
            }
			TreeView.EndUpdate();
		
			base.OnLoading(e);
		}

        protected override void OnChildrenCleared(EventArgs e)
        {
            this.Nodes.Add(new ServiceTreeNode());
            base.OnChildrenCleared(e);
        }
		#endregion
    }
}
