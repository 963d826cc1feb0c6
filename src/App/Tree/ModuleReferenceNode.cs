/*
 * Tree node for a module reference, kept in the base Value. It shows the reference's name with a
 * fixed icon and renders the reference through the language writer.
 */
using Reflector.CodeModel;
using Resources2;

namespace App.Tree
{
	internal sealed class ModuleReferenceNode : ServiceTreeNode
	{
		private IModule module;

		public IModuleReference GetModuleReference()
		{
			// This cast assumes Value was set through SetModuleReference.
			return (IModuleReference)Value;
		}

		public void SetModuleReference(IModuleReference value)
		{
			Value = value;
			SelectedImageIndex = 154;
			ImageIndex = 154;
			Text = value.Name;
			// Rebinding drops any children built for an earlier reference.
			ClearChildren();
		}

		public IModule Module
		{
			set { module = value; }
		}

		public override void Write(IFormatter formatter, ILanguage language, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriter writer = language.GetWriter(formatter, configuration);
			writer.WriteModuleReference(GetModuleReference());
		}

		public override string GetLabel()
		{
			return StringTable.GetString(19438);
		}
	}
}
