/*
 * Tree node for a reference to an event. It labels the node with the event and its declaring type,
 * and colours it by visibility. Activating it makes the assembly browser select the referenced
 * event.
 */
using System.Drawing;
using Configuration2;
using Reflector;
using Reflector.CodeModel;
using Resources2;

namespace App.Tree
{
	internal sealed partial class EventNode2 : PlaceholderNode
	{
		public void SetEventReference(IEventReference value)
		{
			SetItem(value);
			// The label is the event name, string 21008, the declaring type's name and string
			// 21013, joined with no separators.
			Text = string.Concat(MemberNameFormatter.GetMemberName(value), StringTable.GetString(21008), MemberNameFormatter.GetTypeName(value.DeclaringType as ITypeReference), StringTable.GetString(21013));
			int imageIndex = VisibilityColorizer.GetImageIndex((IMemberReference)value);
			// Both image indexes get the same value, so the icon stays the same when the node is
			// selected.
			ImageIndex = imageIndex;
			SelectedImageIndex = imageIndex;
			ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(value));
		}

		public override void Activate()
		{
			SelectInBrowser();
		}

		public IEventReference GetEventReference()
		{
			return (IEventReference)GetItem();
		}

		public void SelectInBrowser()
		{
			IAssemblyBrowser assemblyBrowser = (IAssemblyBrowser)GetService(typeof(IAssemblyBrowser));
			assemblyBrowser.ActiveItem = GetEventReference();
		}
	}
}
