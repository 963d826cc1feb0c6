/*
 * A list view row that keeps a code identifier string in its Tag and shows whatever that
 * identifier resolves to. Setting Identifier resolves it through the owning AssemblyListView's
 * assembly manager. The result is then tried as a type, method, field, event, property, assembly,
 * module and resource reference, in that order. The first match supplies the label and image, and
 * for types and members also a visibility colour; when nothing matches, the raw identifier text is
 * shown.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Configuration2
{
	internal sealed class AssemblyListItem : ListViewItem
	{
		public string Identifier
		{
			set
			{
				// Tag must be set before Resolve, which reads the identifier back from it; the
				// item must already belong to an AssemblyListView, because Resolve casts ListView
				// and then uses its assembly manager.
				base.Tag = value;
				// No assembly cache is passed here.
				object resolved = this.Resolve(null);
				Reflector.CodeModel.ITypeReference typeReference = (resolved as Reflector.CodeModel.ITypeReference);
				if (typeReference != null)
				{
					base.Text = MemberNameFormatter.GetTypeName(typeReference);
					base.ImageIndex = VisibilityColorizer.GetImageIndex(typeReference);
					base.ForeColor = Color.FromArgb(VisibilityColorizer.GetTypeVisibilityColor(typeReference));
					return;
				}
				Reflector.CodeModel.IMethodReference methodReference = (resolved as Reflector.CodeModel.IMethodReference);
				if (methodReference != null)
				{
					base.Text = MemberNameFormatter.GetMemberName(methodReference);
					base.ImageIndex = VisibilityColorizer.GetImageIndex(methodReference);
					base.ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(methodReference));
					return;
				}
				Reflector.CodeModel.IFieldReference fieldReference = (resolved as Reflector.CodeModel.IFieldReference);
				if (fieldReference != null)
				{
					base.Text = MemberNameFormatter.GetMemberName(fieldReference);
					base.ImageIndex = VisibilityColorizer.GetImageIndex(fieldReference);
					base.ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(fieldReference));
					return;
				}
				Reflector.CodeModel.IEventReference eventReference = (resolved as Reflector.CodeModel.IEventReference);
				if (eventReference != null)
				{
					base.Text = MemberNameFormatter.GetMemberName(eventReference);
					base.ImageIndex = VisibilityColorizer.GetImageIndex(eventReference);
					base.ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(eventReference));
					return;
				}
				Reflector.CodeModel.IPropertyReference propertyReference = (resolved as Reflector.CodeModel.IPropertyReference);
				if (propertyReference != null)
				{
					base.Text = MemberNameFormatter.GetMemberName(propertyReference);
					base.ImageIndex = VisibilityColorizer.GetImageIndex(propertyReference);
					base.ForeColor = Color.FromArgb(VisibilityColorizer.GetMemberVisibilityColor(propertyReference));
					return;
				}
				// Assemblies and modules get fixed image indices and keep the default fore colour.
				Reflector.CodeModel.IAssembly assembly = (resolved as Reflector.CodeModel.IAssembly);
				if (assembly != null)
				{
					base.Text = assembly.Name;
					base.ImageIndex = 151;
					return;
				}
				Reflector.CodeModel.IModule module = (resolved as Reflector.CodeModel.IModule);
				if (module != null)
				{
					base.Text = module.Name;
					base.ImageIndex = 153;
					return;
				}
				Reflector.CodeModel.IResource resource = (resolved as Reflector.CodeModel.IResource);
				if (resource != null)
				{
					base.Text = resource.Name;
					base.ImageIndex = VisibilityColorizer.GetImageIndex(resource);
					return;
				}
				// Fallback for anything unmatched, including a null result from Resolve: the
				// identifier's own text is shown with a fixed image index.
				base.Text = new Reflector.CodeIdentifier(value).Identifier;
				base.ImageIndex = 166;
			}
		}
		
		/// <summary>
		/// Builds a CodeIdentifier from the string in Tag and resolves it with the list's assembly
		/// manager and the given cache, which the Identifier setter passes as null.
		/// </summary>
		public object Resolve(Reflector.CodeModel.IAssemblyCache assemblyCache)
		{
			AssemblyListView listView = (AssemblyListView)base.ListView;
			Reflector.CodeModel.IAssemblyManager assemblyManager = listView.AssemblyManager;
			string text = (string)base.Tag;
			Reflector.CodeIdentifier codeIdentifier = new Reflector.CodeIdentifier(text);
			return codeIdentifier.Resolve(assemblyManager, assemblyCache);
		}
		
		/// <summary>
		/// Returns the displayed label, so converting the item to a string gives the same name the
		/// list shows.
		/// </summary>
		public override string ToString()
		{
			return base.Text;
		}
		
		public AssemblyListItem()
		{
		}
	}
}
