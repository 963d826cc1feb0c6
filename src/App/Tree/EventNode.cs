using System;

using Configuration2;
using Reflector.CodeModel;

namespace App.Tree
{
    internal sealed partial class EventNode : ReferenceNode
    {
		public override string GetLabel()
		{
			return "Event Declaration View";
		}

		#region PackageView Members
		/// <summary>
		/// Adds one child node for each accessor that exists, in a fixed order.
		/// </summary>
		protected override void OnLoading(EventArgs e)
		{
			if (MemberNameFormatter.bbr(this.cev()) != null)
			{
				EventMethodNode add = new EventMethodNode();
				base.Nodes.Add(add);
				// The node is added to the collection before Bind sets its text, image and colour.
				add.Bind(MemberNameFormatter.bbr(this.cev()));
			}

			if (MemberNameFormatter.bbs(this.cev()) != null)
			{
				EventMethodNode name = new EventMethodNode();
				base.Nodes.Add(name);
				name.Bind(MemberNameFormatter.bbs(this.cev()));
			}

			if (MemberNameFormatter.bbt(this.cev()) != null)
			{
				EventMethodNode typemod = new EventMethodNode();
				base.Nodes.Add(typemod);
				typemod.Bind(MemberNameFormatter.bbt(this.cev()));
			}

			base.OnLoading(e);
		}

		protected override void OnChildrenCleared(EventArgs e)
		{
			// A placeholder is kept only when the event has at least one of add, invoke or remove,
			// so an event with none cannot be expanded.
			if (this.cev().AddMethod != null || this.cev().InvokeMethod != null || this.cev().RemoveMethod != null)
			{
				base.Nodes.Add(new ServiceTreeNode());
			}

			base.OnChildrenCleared(e);
		}

		public override void Activate()
		{
			this.btr();
		}

		/// <summary>
		/// Writes the event declaration in the chosen language through that language's own writer.
		/// </summary>
		public override void Write(IFormatter formatter, ILanguage language, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriter languageWriter = language.GetWriter(formatter, configuration);
			languageWriter.WriteEventDeclaration(this.cev());
		}
		#endregion
    }
}
