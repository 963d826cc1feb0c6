/*
 * Opens a web search for a namespace, type or member by appending a query built from its names to
 * a fixed search address and starting it with Process.Start. Open tests the context against each
 * of the three kinds in turn, so an object matching more than one kind opens more than one search.
 * An object matching none of them opens nothing.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;

using Reflector.CodeModel;

namespace Configuration2
{
    internal sealed class LinkOpener
    {
        private object context;

		public LinkOpener(object context)
		{
			this.context = context;
		}		

		public void Open()
		{
            INamespace ns = this.context as INamespace;
            if (ns != null)
            {
                string nsName = ns.Name;
                this.ActivateMsdnUrl(nsName);
            }

            ITypeReference type = this.context as ITypeReference;
            if (type != null)
            {
                // The query is the type name, a dot, then the text from MemberNameFormatter.GetNamespace.
                string typeName = type.Name + "." + MemberNameFormatter.GetNamespace(type);
                this.ActivateMsdnUrl(typeName);
            }

            IMemberReference member = this.context as IMemberReference;
            if (member != null)
            {
                // For a member, the query is the member name, then its declaring type's name, then
                // the text MemberNameFormatter.GetNamespace returns for that type.
                string memberName = member.Name + "." + (member.DeclaringType as ITypeReference).Name + "." +
                    MemberNameFormatter.GetNamespace(member.DeclaringType as ITypeReference);
                this.ActivateMsdnUrl(memberName);
            }
        }

		private void ActivateMsdnUrl(string url)
		{
			string format = "http://search.microsoft.com/search/redir.asp?c=Msdn&f=m&l=1033&s=0&r=3&a=ff&i=rf&o=msdn&q=" + url;
			this.ActivateUrl(format);
		}

		private void ActivateUrl(string url)
		{
			try
			{
				Process.Start(url);
			}
			catch (Win32Exception)
			{
                string text = string.Format(CultureInfo.InvariantCulture, "Could not find a Web browser to open '{0}'", url);
				MessageBox.Show(null, text, Localizer.Localize("Reflector"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
	}
}
