using System.IO;
using System.Collections;

using Configuration2;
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
				writer.Write(MemberNameFormatter.baz(item.cdv()));
				writer.WriteLine();

				if (item.IsExpanded)
				{
					this.Write(writer, indent + "    ", item.Nodes);
				}
			}
		}

		#region Overrides
		public override string GetLabel()
		{
			return "Type Reference View";
		}

		public override void Activate()
		{
			this.cdx();
		}
		#endregion
    }
}
