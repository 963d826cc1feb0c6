/*
 * Tree node for a reference to a method. It labels the node with the method-specific name and its
 * declaring type, and colours it by visibility. Activating it makes the assembly browser select
 * the method.
 */
using System.Drawing;
using Configuration2;
using Reflector;
using Reflector.CodeModel;
using Resources2;

namespace App.Tree
{
	internal sealed class MethodReferenceNode : PlaceholderNode
	{
		public IMethodReference GetMethodReference()
		{
			return (IMethodReference)(object)GetItem();
		}

		public void SetMethodReference(IMethodReference value)
		{
			SetItem(value);
			// This label uses GetMethodName, not GetMemberName as the other reference nodes do,
			// followed by string 21008, the declaring type name and string 21013.
			Text = string.Concat(MemberNameFormatter.GetMethodName(value), StringTable.GetString(21008), MemberNameFormatter.GetTypeName(value.DeclaringType as ITypeReference), StringTable.GetString(21013));
			int imageIndex = VisibilityColorizer.GetImageIndex((IMemberReference)value);
			ImageIndex = imageIndex;
			SelectedImageIndex = imageIndex;
			ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(value));
		}

		public override void Activate()
		{
			SelectInBrowser();
		}

		public void SelectInBrowser()
		{
			// The browser comes from the node's service lookup, so the node must sit in a tree
			// that supplies IAssemblyBrowser.
			IAssemblyBrowser assemblyBrowser = (IAssemblyBrowser)GetService(typeof(IAssemblyBrowser));
			assemblyBrowser.ActiveItem = GetMethodReference();
		}
	}
}
