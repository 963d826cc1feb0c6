/*
 * Shows a tree node that lists every visible type that derives from or implements a chosen type,
 * with each derived type's own derived types below it. Setting TypeDeclaration stores the type,
 * sets the node's text and icon, and clears the children. OnChildrenCleared then leaves a single
 * empty child. OnLoading builds an InheritanceMap over the assemblies the assembly manager holds,
 * and cel fills the node with TypeNode2 children from that map. A NotSupportedException raised
 * while loading is shown as a message node instead of the list.
 */
using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;

using Configuration2;
using Reflector.CodeModel;

namespace App.Tree
{
    internal sealed partial class AssemblyNode2 : ServiceTreeNode
    {
        /// <summary>
        /// The type given through TypeDeclaration; OnLoading starts its walk of derived types from
        /// it.
        /// </summary>
        ITypeDeclaration type;

        /// <summary>
        /// The type whose derived types the node lists, under the text "Derived Types".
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
                this.Text = "Derived Types";
                this.SelectedImageIndex = this.ImageIndex = 112;
                // Dropping the old children keeps a newly set type from showing the derived types
                // of the previous one.
                this.ClearChildren();
            }
        }

        /// <summary>
        /// Adds the types that derive from or implement a type under the node, each with its own
        /// derived types below it.
        /// </summary>
        private void cel(ServiceTreeNode node, ITypeDeclaration type, InheritanceMap map)
        {
            // Recursion ends at a type the map has no entry for, because GetDerivedTypes then
            // returns an empty array. If B derives from A and C from B, A's node gets B, B's node
            // gets C, and C gets nothing.
            foreach (ITypeDeclaration derivedType in map.GetDerivedTypes(type))
            {
                TypeNode2 child = new TypeNode2();
                node.Nodes.Add(child);
                child.Context = derivedType;
                this.cel(child, derivedType, map);
            }
        }

        public override string GetLabel()
        {
            return "Type Declaration View";
        }

        /// <summary>
        /// Writes one line per node, the indent followed by the full type name. It goes into a
        /// node's children only when that node is expanded, adding four spaces per level. Each item
        /// must be a TypeNode2, or the foreach cast throws.
        /// </summary>
        void Write(StringWriter writer, string indent, ICollection nodes)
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
		protected override void OnChildrenCleared(EventArgs e)
		{
			// A bare ServiceTreeNode stands in for the derived types until they are loaded.
			this.Nodes.Add(new ServiceTreeNode());
			base.OnChildrenCleared(e);
		}

		protected override void OnLoading(EventArgs e)
		{
			// The current cursor is saved so that the outer finally can put it back however
			// loading ends.
			Cursor cursor = Cursor.Current;

            // BeginUpdate holds back redrawing while many nodes are added. The outer finally makes
            // EndUpdate run even if an exception other than NotSupportedException escapes.
            TreeView.BeginUpdate();
            try
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;

                    IAssemblyManager service1 = (IAssemblyManager) GetService(typeof(IAssemblyManager));
                    IVisibilityConfiguration service2 = (IVisibilityConfiguration) GetService(typeof(IVisibilityConfiguration));
                    // The map is built anew on each load, so it reflects the assemblies and
                    // visibility settings of that moment.
                    InheritanceMap manager = new InheritanceMap(service1, service2);
                    this.cel(this, type, manager);
                }
                catch (NotSupportedException ex)
                {
                    MessageNode node = new MessageNode();
                    node.SetMessage(ex.Message);
                    this.Nodes.Add(node);
                }
            }
            finally
            {
                TreeView.EndUpdate();
                Cursor.Current = cursor;
            }
			
			base.OnLoading(e);
		}
		#endregion
    }
}
