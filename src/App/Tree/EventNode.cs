/*
 * Tree node for an event declaration whose children are its add, remove and invoke methods.
 * SetEventDeclaration shows the event's name, icon and colour and then clears the children.
 * OnChildrenCleared puts back a single empty child when the event has at least one accessor.
 * OnLoading adds one EventMethodNode for each accessor that MemberNameFormatter returns, in the
 * order add, remove, invoke.
 */
using System;
using System.Drawing;

using Configuration2;
using Reflector.CodeModel;

namespace App.Tree
{
    internal sealed partial class EventNode : ReferenceNode
    {
		public IEventDeclaration GetEventDeclaration()
		{
			return (IEventDeclaration)this.GetDeclaration();
		}

		public void SetEventDeclaration(IEventDeclaration value)
		{
			this.SetDeclaration(value);
			this.Text = MemberNameFormatter.GetMemberName(value);
			int imageIndex = VisibilityColorizer.GetImageIndex(value);
			this.ImageIndex = imageIndex;
			this.SelectedImageIndex = imageIndex;
			this.ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(value));
			this.ClearChildren();
		}

		public override string GetLabel()
		{
			return "AssemblyBrowser:Event";
		}

		#region PackageView Members
		protected override void OnLoading(EventArgs e)
		{
			// Each accessor that comes back null is skipped, so an event with only add and remove
			// methods gets two children.
			if (MemberNameFormatter.GetAddMethod(this.GetEventDeclaration()) != null)
			{
				EventMethodNode add = new EventMethodNode();
				base.Nodes.Add(add);
				add.Bind(MemberNameFormatter.GetAddMethod(this.GetEventDeclaration()));
			}

			if (MemberNameFormatter.GetRemoveMethod(this.GetEventDeclaration()) != null)
			{
				EventMethodNode name = new EventMethodNode();
				base.Nodes.Add(name);
				name.Bind(MemberNameFormatter.GetRemoveMethod(this.GetEventDeclaration()));
			}

			if (MemberNameFormatter.GetInvokeMethod(this.GetEventDeclaration()) != null)
			{
				EventMethodNode typemod = new EventMethodNode();
				base.Nodes.Add(typemod);
				typemod.Bind(MemberNameFormatter.GetInvokeMethod(this.GetEventDeclaration()));
			}

			base.OnLoading(e);
		}

		protected override void OnChildrenCleared(EventArgs e)
		{
			// An event with no accessor at all gets no placeholder and therefore shows nothing to
			// expand into.
			if (this.GetEventDeclaration().AddMethod != null || this.GetEventDeclaration().InvokeMethod != null || this.GetEventDeclaration().RemoveMethod != null)
			{
				base.Nodes.Add(new ServiceTreeNode());
			}

			base.OnChildrenCleared(e);
		}

		public override void Activate()
		{
			this.ShowContent();
		}

		public override void Write(IFormatter formatter, ILanguage language, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriter languageWriter = language.GetWriter(formatter, configuration);
			// The whole event declaration is written here, not a single accessor.
			languageWriter.WriteEventDeclaration(this.GetEventDeclaration());
		}
		#endregion
    }
}
