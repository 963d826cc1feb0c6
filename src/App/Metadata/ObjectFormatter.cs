using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Reflector.CodeModel;

namespace App.Metadata
{
	/// <summary>
	/// The documentation of loaded types and members: the XML documentation file beside each
	/// assembly (Name.xml), read once per assembly and kept until the assembly is unloaded. An
	/// item's text is the inner XML of its &lt;member name="ID"&gt; element, found by the
	/// documentation ID of the item ("T:Namespace.Type", "M:Namespace.Type.Method(System.Int32)").
	/// </summary>
	internal sealed class ObjectFormatter
	{
		private Hashtable documents = new Hashtable();

		public ObjectFormatter()
		{
		}

		/// <summary>
		/// The documentation of a type, field, method, property or event; null when its
		/// assembly has no documentation file or the file doesn't name the item.
		/// </summary>
		public string GetText(object value)
		{
			IMemberReference member = value as IMemberReference;
			TypeDefinition type = (member != null) ? member.DeclaringType as TypeDefinition : value as TypeDefinition;
			if (type == null || type.GetModule().Assembly == null)
			{
				return null;
			}
			Hashtable members = this.GetMembers(type.GetModule().Assembly);
			return (string) members[GetIdentifier(value)];
		}

		public void Unload(AssemblyModel assembly)
		{
			lock (this.documents)
			{
				this.documents.Remove(assembly);
			}
		}

		private Hashtable GetMembers(IAssembly assembly)
		{
			lock (this.documents)
			{
				Hashtable members = (Hashtable) this.documents[assembly];
				if (members == null)
				{
					members = new Hashtable();
					string file = Path.ChangeExtension(PathUtilities.ExpandPath(((IAssemblyLocation) assembly).Location), ".xml");
					if (File.Exists(file))
					{
						XmlDocument document = new XmlDocument();
						document.XmlResolver = null;
						document.Load(file);
						foreach (XmlElement element in document.SelectNodes("/doc/members/member"))
						{
							members[element.GetAttribute("name")] = element.InnerXml;
						}
					}
					this.documents[assembly] = members;
				}
				return members;
			}
		}

		private static string GetIdentifier(object value)
		{
			StringBuilder text = new StringBuilder();
			ITypeReference type = value as ITypeReference;
			if (type != null)
			{
				text.Append("T:");
				AppendTypeName(text, type, true);
				return text.ToString();
			}
			IMemberReference member = (IMemberReference) value;
			text.Append((value is IFieldReference) ? "F:" : (value is IPropertyReference) ? "P:" : (value is IEventReference) ? "E:" : "M:");
			AppendTypeName(text, (ITypeReference) member.DeclaringType, true);
			text.Append('.');
			text.Append(member.Name.Replace('.', '#'));
			IParameterDeclarationCollection parameters = null;
			IMethodReference method = value as IMethodReference;
			if (method != null)
			{
				if (method.GenericArguments.Count > 0)
				{
					text.Append("``" + method.GenericArguments.Count.ToString(CultureInfo.InvariantCulture));
				}
				parameters = method.Parameters;
			}
			else if (value is IPropertyReference)
			{
				parameters = ((IPropertyReference) value).Parameters;
			}
			if (parameters != null && parameters.Count > 0)
			{
				text.Append('(');
				for (int i = 0; i < parameters.Count; i++)
				{
					if (i != 0)
					{
						text.Append(',');
					}
					AppendType(text, parameters[i].ParameterType);
				}
				text.Append(')');
			}
			return text.ToString();
		}

		/// <summary>
		/// A type declaration's name: namespace, declaring types and the arity suffix of
		/// generic types, as "Namespace.Outer.Inner`1".
		/// </summary>
		private static void AppendTypeName(StringBuilder text, ITypeReference type, bool arity)
		{
			ITypeReference owner = type.Owner as ITypeReference;
			if (owner != null)
			{
				AppendTypeName(text, owner, true);
				text.Append('.');
			}
			else if (type.Namespace != null && type.Namespace.Length != 0)
			{
				text.Append(type.Namespace);
				text.Append('.');
			}
			text.Append(type.Name);
			int count = type.GenericArguments.Count - ((owner != null) ? owner.GenericArguments.Count : 0);
			if (arity && count > 0)
			{
				text.Append('`');
				text.Append(count.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// A parameter's type: generic instances with their arguments in braces, type
		/// parameters as `n and method type parameters as ``n, arrays, pointers (*) and
		/// by-reference types (@).
		/// </summary>
		private static void AppendType(StringBuilder text, IType type)
		{
			IGenericArgument argument = type as IGenericArgument;
			if (argument != null)
			{
				text.Append((argument.Owner is IMethodReference) ? "``" : "`");
				text.Append(argument.Position.ToString(CultureInfo.InvariantCulture));
				return;
			}
			ITypeReference reference = type as ITypeReference;
			if (reference != null)
			{
				if (reference.GenericType == null)
				{
					AppendTypeName(text, reference, true);
					return;
				}
				AppendTypeName(text, reference.GenericType, false);
				text.Append('{');
				for (int i = 0; i < reference.GenericArguments.Count; i++)
				{
					if (i != 0)
					{
						text.Append(',');
					}
					AppendType(text, reference.GenericArguments[i]);
				}
				text.Append('}');
				return;
			}
			IArrayType array = type as IArrayType;
			if (array != null)
			{
				AppendType(text, array.ElementType);
				text.Append('[');
				for (int i = 1; i < array.Dimensions.Count; i++)
				{
					text.Append("0:,");
				}
				text.Append(array.Dimensions.Count > 1 ? "0:]" : "]");
				return;
			}
			if (type is IPointerType)
			{
				AppendType(text, ((IPointerType) type).ElementType);
				text.Append('*');
			}
			else if (type is IReferenceType)
			{
				AppendType(text, ((IReferenceType) type).ElementType);
				text.Append('@');
			}
			else if (type is IOptionalModifier)
			{
				AppendType(text, ((IOptionalModifier) type).ElementType);
			}
			else if (type is IRequiredModifier)
			{
				AppendType(text, ((IRequiredModifier) type).ElementType);
			}
		}
	}
}
