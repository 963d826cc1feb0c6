/*
 * Tree node for a field declaration. Binding a declaration sets the node's name, icon and
 * visibility colour. Activating it shows the content view, where Write renders the field through
 * the chosen language's writer.
 */
using System.Drawing;
using Configuration2;
using Reflector.CodeModel;
using Resources2;

namespace App.Tree
{
	internal sealed class FieldDeclarationNode : ReferenceNode
	{
		public IFieldDeclaration GetFieldDeclaration()
		{
			// This is valid only after SetFieldDeclaration has stored a field declaration; the
			// cast fails if any other declaration type was stored.
			return (IFieldDeclaration)(object)GetDeclaration();
		}

		public void SetFieldDeclaration(IFieldDeclaration value)
		{
			SetDeclaration(value);
			Text = MemberNameFormatter.GetMemberName((IFieldReference)value);
			int imageIndex = VisibilityColorizer.GetImageIndex((IMemberReference)value);
			ImageIndex = imageIndex;
			// Both states share one icon index, so selecting the node leaves its icon unchanged.
			SelectedImageIndex = imageIndex;
			ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor((IMemberReference)value));
		}

		public override string GetLabel()
		{
			return StringTable.GetString(20053);
		}

		public override void Activate()
		{
			this.ShowContent();
		}

		public override void Write(IFormatter formatter, ILanguage language, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriter writer = language.GetWriter(formatter, configuration);
			writer.WriteFieldDeclaration(GetFieldDeclaration());
		}
	}
}
