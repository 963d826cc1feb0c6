using System;
using System.IO;
using System.Windows.Forms;

using Configuration2;
using Reflector.CodeModel;

namespace App.Tree
{
    internal sealed partial class NamespaceNode2 : ServiceTreeNode
    {
        ITypeDeclaration type;

        public override string GetLabel()
        {
            return "Disassembler View";
        }

        /// <summary>
        /// Writes one line per child node, indented four spaces per level, and descends only into
        /// expanded nodes, so collapsed branches are left out. Every child must be a TypeNode2 or
        /// the foreach cast throws.
        /// </summary>
        void Write(StringWriter writer, string indent, TreeNodeCollection nodes)
        {
            foreach (TypeNode2 node in nodes)
            {
                writer.Write(indent);
                writer.Write(MemberNameFormatter.baz(node.cdv()));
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
            TreeView.BeginUpdate();
            try
            {
                // Only NotSupportedException is caught and shown as a message node; any other
                // exception skips EndUpdate and leaves the tree view in update mode.
                this.cdt(this.cdq(), this);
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

        /// <summary>
        /// Puts back a placeholder child so the node still shows an expand button after its
        /// children are cleared.
        /// </summary>
        protected override void OnChildrenCleared(EventArgs e)
        {
            this.Nodes.Add(new ServiceTreeNode());
            base.OnChildrenCleared(e);
        }
		#endregion
    }
}
