/*
 * Tree node for a property declaration that expands lazily into its accessors. Binding sets the
 * name, icon and colour, then clears the children. Whenever children are cleared, one empty
 * placeholder is added if the property has a getter or setter, which marks the node as expandable.
 * On loading, each accessor that resolves to a declaration gets its own child node.
 */
using System;
using System.Drawing;
using Configuration2;
using Reflector.CodeModel;
using Resources2;

namespace App.Tree
{
	internal sealed class PropertyDeclarationNode : ReferenceNode
	{
		public IPropertyDeclaration GetPropertyDeclaration()
		{
			return (IPropertyDeclaration)(object)GetDeclaration();
		}

		public void SetPropertyDeclaration(IPropertyDeclaration value)
		{
			SetDeclaration(value);
			Text = MemberNameFormatter.GetMemberName((IPropertyReference)value);
			int imageIndex = VisibilityColorizer.GetImageIndex((IMemberReference)value);
			ImageIndex = imageIndex;
			SelectedImageIndex = imageIndex;
			ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor((IMemberReference)value));
			// Clearing here resets the children, so a node that is bound again starts from a
			// fresh, unloaded state.
			ClearChildren();
		}

		public override string GetLabel()
		{
			return StringTable.GetString(20144);
		}

		public override void Activate()
		{
			this.ShowContent();
		}

		public override void Write(IFormatter formatter, ILanguage language, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriter writer = language.GetWriter(formatter, configuration);
			writer.WritePropertyDeclaration(GetPropertyDeclaration());
		}

		protected override void OnLoading(EventArgs e)
		{
			// The setter child is added before the getter child, so the setter is listed first. An
			// accessor whose Resolve returns null gets no child.
			IMethodReference setMethod = GetPropertyDeclaration().SetMethod;
			IMethodDeclaration setMethodDeclaration = setMethod == null ? null : setMethod.Resolve();
			if (setMethodDeclaration != null)
			{
				EventMethodNode setNode = new EventMethodNode();
				Nodes.Add(setNode);
				setNode.Bind(setMethodDeclaration);
			}

			IMethodReference getMethod = GetPropertyDeclaration().GetMethod;
			IMethodDeclaration getMethodDeclaration = getMethod == null ? null : getMethod.Resolve();
			if (getMethodDeclaration != null)
			{
				EventMethodNode getNode = new EventMethodNode();
				Nodes.Add(getNode);
				getNode.Bind(getMethodDeclaration);
			}

			base.OnLoading(e);
		}

		protected override void OnChildrenCleared(EventArgs e)
		{
			// This tests only the accessor references, not whether they resolve. A property whose
			// accessors cannot be resolved still looks expandable but loads no accessor nodes.
			if (GetPropertyDeclaration().GetMethod != null || GetPropertyDeclaration().SetMethod != null)
			{
				Nodes.Add(new ServiceTreeNode());
			}
			base.OnChildrenCleared(e);
		}
	}
}
