using System.IO;
using System.Collections;

using System.Drawing;
using Configuration2;
using Reflector;
using Reflector.CodeModel;

namespace App.Tree
{
    internal sealed partial class TypeNode2 : ServiceTreeNode
    {
		ITypeReference context = null;
				
		public ITypeReference Context
		{
			get { return this.context; }
			// Setting Context also calls cdz, so a new value takes effect at once.
			set { this.context = value; this.cdz(); }
		}

		/// <summary>
		/// Writes only expanded subtrees, indented four spaces per level. Every child must be a
		/// TypeNode2 or the cast throws.
		/// </summary>
		private void Write(StringWriter writer, string indent, ICollection nodes)
		{
			foreach (TypeNode2 item in nodes)
			{
				writer.Write(indent);
				writer.Write(MemberNameFormatter.GetFullName(item.Context));
				writer.WriteLine();

				if (item.IsExpanded)
				{
					this.Write(writer, indent + "    ", item.Nodes);
				}
			}
		}

		/// <summary>
		/// Shows the type's name, icon and colour, without children. The node above builds its
		/// children, so it counts as loaded and an expansion keeps them.
		/// </summary>
		private void cdz()
		{
			this.Text = MemberNameFormatter.GetTypeName(this.context);
			this.SelectedImageIndex = this.ImageIndex = VisibilityColorizer.GetImageIndex(this.context);
			this.ForeColor = Color.FromArgb(VisibilityColorizer.GetTypeVisibilityColor(this.context));
			this.Nodes.Clear();
			this.OnLoading(System.EventArgs.Empty);
		}

		/// <summary>
		/// Selects the type in the tree.
		/// </summary>
		public void SelectInBrowser()
		{
			IAssemblyBrowser assemblyBrowser = (IAssemblyBrowser)this.GetService(typeof(IAssemblyBrowser));
			assemblyBrowser.ActiveItem = this.context;
		}

		#region Overrides
		public override string GetLabel()
		{
			return "Type Reference View";
		}

		public override void Activate()
		{
			this.SelectInBrowser();
		}
		#endregion
    }
}
