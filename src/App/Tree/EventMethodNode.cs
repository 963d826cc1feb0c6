/*
 * Tree node for one accessor method of an event. Bind stores the method declaration and shows its
 * name, icon and visibility colour, and Write prints the declaration through the chosen language's
 * writer.
 */
using System.Drawing;

using Configuration2;
using Reflector.CodeModel;

namespace App.Tree
{
    internal sealed class EventMethodNode : ReferenceNode
    {
		public IMethodDeclaration GetMethodDeclaration()
		{
			return (IMethodDeclaration)this.GetDeclaration();
		}

		public void Bind(IMethodDeclaration value)
		{
			this.SetDeclaration(value);
			this.Text = MemberNameFormatter.GetMethodName(value);
			// The index is looked up once and used for both the normal and the selected image.
			int imageIndex = VisibilityColorizer.GetImageIndex((IMemberReference)value);
			this.ImageIndex = imageIndex;
			this.SelectedImageIndex = imageIndex;
			this.ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor((IMemberReference)value));
		}

        public override string GetLabel()
        {
            return "AssemblyBrowser:Method";
        }

		#region Overrides
		public override void Activate()
		{
			this.ShowContent();
		}

		public override void Write(IFormatter formatter, ILanguage language, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriter languageWriter = language.GetWriter(formatter, configuration);
			languageWriter.WriteMethodDeclaration(this.GetMethodDeclaration());
		}
		#endregion
    }
}
