/*
 * Opens the local help page for a namespace, type or member, and decides whether that link is
 * enabled. GetHelpKeyword turns the item into a lowercase dotted keyword, built recursively from
 * the namespace, the owning types and the member name. IsVisible checks that the item, and each
 * type it sits in, can be seen outside its assembly. Enabled combines the two checks. OpenDocs
 * formats the keyword into a help address and starts it, showing a message box when nothing can
 * open it.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

using Reflector.CodeModel;

namespace Configuration2
{
    internal sealed class LinkNode
    {
        /// <summary>
        /// Any object may be passed, but only INamespace, ITypeReference and IMemberReference
        /// produce a non-empty keyword.
        /// </summary>
        private object type;

        public LinkNode(object context)
        {
            this.type = context;
        }

        public void OpenDocs()
        {
            // A null keyword, returned for a member whose declaring type is not an ITypeReference,
            // opens nothing.
            string helpKeyword = this.GetHelpKeyword(this.type);
            if (helpKeyword != null)
            {
                this.ShowHelp(helpKeyword);
            }
        }

        /// <summary>
        /// True only when the item is visible outside its assembly and its keyword starts with
        /// "system." or "microsoft.".
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (this.IsVisible(this.type))
                {
                    string helpKeyword = this.GetHelpKeyword(this.type);

                    // The keyword is already lowercase, so these prefix checks ignore the case of
                    // the item's names.
                    if (helpKeyword != null && helpKeyword.Length > 0)
                    {
                        if (helpKeyword.StartsWith("system."))
                        {
                            return true;
                        }

                        if (helpKeyword.StartsWith("microsoft."))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

		/// <summary>
		/// Builds the keyword recursively. The namespace System.IO gives system.io, and the type
		/// File in it gives system.io.file. A type Entry nested in Table, in namespace Data, gives
		/// data.table.entry. A method Open on File gives system.io.file.open.
		/// </summary>
		private string GetHelpKeyword(object obj)
		{
			INamespace ns = obj as INamespace;
			if (ns != null)
			{
				return ns.Name.ToLower(CultureInfo.InvariantCulture);
			}

			ITypeReference type = obj as ITypeReference;
			if (type != null)
			{
				string text = string.Empty;
				ITypeReference owner = type.Owner as ITypeReference;
				if (owner != null)
				{
                    text = this.GetHelpKeyword(owner) + ".";
				}
				else if (type.Namespace.Length > 0)
				{
					text = type.Namespace.ToLower(CultureInfo.InvariantCulture) + ".";
				}
				
				text += type.Name.ToLower(CultureInfo.InvariantCulture);
				return text;
			}

			IMemberReference memberRef = obj as IMemberReference;
			if (memberRef != null)
			{
				ITypeReference declType = memberRef.DeclaringType as ITypeReference;
				if (declType == null)
                {
                    // Null here, unlike the empty string at the end, makes OpenDocs do nothing at
                    // all. Enabled is false either way.
                    return null;
                }

				IMethodReference methodRef = memberRef as IMethodReference;
				if (methodRef != null)
				{
					string methodName = string.Empty;
					
					// Constructors repeat the type name, so a constructor of File becomes
					// system.io.file.file. A static constructor maps to the type's own keyword.
					if (methodRef.Name == ".ctor")
					{
						methodName = this.GetHelpKeyword(declType) + "." + declType.Name.ToLower(CultureInfo.InvariantCulture);
					}
					else if (methodRef.Name == ".cctor")
					{
						methodName = this.GetHelpKeyword(declType);
					}
					else
					{
						methodName = this.GetHelpKeyword(declType) + "." + methodRef.Name.ToLower(CultureInfo.InvariantCulture);
					}

					return methodName;
				}

				IFieldReference fieldRef = memberRef as IFieldReference;
				if (fieldRef != null)
				{
					// A field whose type is its own declaring type, such as an enum member, maps
					// to the type's keyword. Any other field has its name appended.
					if (fieldRef.FieldType.Equals(declType))
					{
						return this.GetHelpKeyword(declType);
					}
					else
					{
                        return this.GetHelpKeyword(declType) + "." + fieldRef.Name.ToLower(CultureInfo.InvariantCulture);
					}
				}

                IPropertyReference propertyRef = memberRef as IPropertyReference;
                if (propertyRef != null)
                {
                    return this.GetHelpKeyword(declType) + "." + propertyRef.Name.ToLower(CultureInfo.InvariantCulture);
                }

                IEventReference eventRef = memberRef as IEventReference;
                if (eventRef != null)
                {
                    return this.GetHelpKeyword(declType) + "." + eventRef.Name.ToLower(CultureInfo.InvariantCulture);
                }
			}

            // Objects of other kinds, and members that are none of the four handled kinds, get an
            // empty keyword.
            return string.Empty;
		}

        /// <summary>
        /// Every namespace counts as visible. A type counts only if each enclosing type is visible
        /// and its resolved declaration is public, nested public or nested family. A member needs
        /// public or family access, and its declaring type, when that is a type reference, must be
        /// visible too.
        /// </summary>
        private bool IsVisible(object obj)
        {
            INamespace ns = obj as INamespace;
            if (ns != null)
            {
                return true;
            }

            ITypeReference type = obj as ITypeReference;
            if (type != null)
            {
                ITypeReference owner = type.Owner as ITypeReference;
                if (owner != null && !this.IsVisible(owner))
                {
                    return false;
                }

                // A type that does not resolve has no visibility to read, so it ends up not
                // visible.
                ITypeDeclaration typeDecl = type.Resolve();

                if (typeDecl != null)
                {
                    switch (typeDecl.Visibility)
                    {
                        case TypeVisibility.Public:
                        case TypeVisibility.NestedPublic:
                        case TypeVisibility.NestedFamily:
                            return true;
                    }
                }
            }

            IMemberReference memberRef = obj as IMemberReference;
            if (memberRef != null)
            {
                ITypeReference declType = memberRef.DeclaringType as ITypeReference;
                if (declType != null && !this.IsVisible(declType))
                {
                    return false;
                }

                IFieldReference fieldRef = memberRef as IFieldReference;
                if (fieldRef != null)
                {
                    IFieldDeclaration fieldDecl = fieldRef.Resolve();
                    if (fieldDecl != null)
                    {
                        switch (fieldDecl.Visibility)
                        {
                            case FieldVisibility.Family:
                            case FieldVisibility.Public:
                                return true;
                        }
                    }
                }

                IMethodReference methodRef = memberRef as IMethodReference;
                if (methodRef != null)
                {
                    IMethodDeclaration methodDecl = methodRef.Resolve();
                    if (methodDecl != null)
                    {
                        switch (methodDecl.Visibility)
                        {
                            case MethodVisibility.Family:
                            case MethodVisibility.Public:
                                return true;
                        }
                    }
                }

                IPropertyReference propertyRef = memberRef as IPropertyReference;
                if (propertyRef != null)
                {
                    // Properties and events have no visibility of their own; the one
                    // MemberNameFormatter.GetVisibility returns is used.
                    MethodVisibility visibility = MemberNameFormatter.GetVisibility(propertyRef);
                    switch (visibility)
                    {
                        case MethodVisibility.Family:
                        case MethodVisibility.Public:
                            return true;
                    }
                }

                IEventReference eventRef = memberRef as IEventReference;
                if (eventRef != null)
                {
                    MethodVisibility visibility = MemberNameFormatter.GetVisibility(eventRef);
                    switch (visibility)
                    {
                        case MethodVisibility.Family:
                        case MethodVisibility.Public:
                            return true;
                    }
                }
            }

            return false;
        }

		private void ShowHelp(string keyword)
		{
			// The keyword is placed into a fixed local help address.
			string format = string.Format(CultureInfo.InstalledUICulture, "ms-help://MS.MSDNQTR.2003FEB.1033/cpref/html/frlrf{0}.htm", keyword);
			this.ActivateUrl(format);
		}

		private void ActivateUrl(string url)
		{
			try
			{
				// A Win32Exception, raised when nothing can open the address, is caught and
				// reported in a message box instead of being passed on.
				System.Diagnostics.Process.Start(url);
			}
			catch (Win32Exception)
			{
                string text = string.Format(CultureInfo.InvariantCulture, "Could not find a Web browser to open '{0}'", url);
				MessageBox.Show(null, text, Localizer.Localize("Reflector"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
	}
}
