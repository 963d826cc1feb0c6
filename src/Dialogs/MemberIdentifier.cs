/*
 * Parses a documentation-comment identifier such as
 * "M:System.String.Concat(System.String,System.String)" into kind prefix, namespace, type name,
 * member name and parameter list. It returns that identifier as display text (Text), rebuilds it
 * as an identifier (Identifier), or looks it up as a declaration in loaded assemblies (Resolve).
 * Resolve finds the type with FindType, which reaches nested types through their owners. It then
 * rebuilds each candidate member's signature with GetMethodName, GetParameterList and
 * GetTypeIdentifier and compares it as text with the parsed member name plus parameters. The
 * parsed fields are set once in the constructor and only read afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;

namespace Dialogs
{
    internal sealed partial class MemberIdentifier
    {
        private string identifier = string.Empty;

        private string prefix;
        private string namespaceName;
        private string typeName;
        private string memberName;
        private string parameters;

        private MemberIdentifier() { }

        /// <summary>
        /// The first character is taken as the kind prefix when the second is a colon, so "T:"
        /// and "M:" give "T" and "M" as the switches below compare; an input with no colon leaves
        /// the prefix empty and the whole text is read as a namespace-qualified type name.
        /// </summary>
        public MemberIdentifier(string value)
        {
            // text.Length is read without a null check, so value must not be null.
            string text = value;
            this.namespaceName = string.Empty;
            this.typeName = string.Empty;
            this.memberName = string.Empty;
            this.parameters = string.Empty;
            this.prefix = "";
            if ((text.Length >= 2) && (text[1] == ':'))
            {
                this.prefix = text.Substring(0, 1);
                text = text.Substring(2);
            }
            if (this.prefix != "")
            {
                // Parameters are cut off only for prefixed input, so an unprefixed text containing
                // "(" is read entirely as a type name.
                int parenIndex = text.IndexOf('(');
                if (parenIndex != -1)
                {
                    // The '@' marking a by-reference parameter becomes '&', the form
                    // GetTypeIdentifier writes, so Resolve can compare strings directly;
                    // Identifier turns it back.
                    this.parameters = text.Substring(parenIndex).Replace('@', '&');
                    text = text.Substring(0, parenIndex);
                }
            }
            if (this.prefix == "T")
            {
                // A "T:" identifier keeps its whole remaining text in namespaceName without
                // splitting off a type name; Text and Identifier return it as it is and Resolve
                // rejects it.
                this.namespaceName = text;
            }
            else
            {
                if (this.prefix != "")
                {
                    // The member is split off at the last dot before '#' becomes '.', so
                    // "M:A.B.C.System#IDisposable#Dispose" gives member
                    // "System.IDisposable.Dispose" on type "C" in namespace "A.B", and "#ctor"
                    // becomes ".ctor".
                    int memberIndex = text.LastIndexOf('.');
                    if (memberIndex != -1)
                    {
                        this.memberName = text.Substring(memberIndex + 1);
                        text = text.Substring(0, memberIndex);
                    }
                    else
                    {
                        // With no dot the whole text is the member name, and type and namespace
                        // stay empty.
                        this.memberName = text;
                        text = string.Empty;
                    }
                    this.memberName = this.memberName.Replace('#', '.');
                }
                if ((text != null) && (text.Length > 0))
                {
                    // The remainder splits at its last dot; for a nested type "A.Outer.Inner" this
                    // gives namespace "A.Outer" and type "Inner", which FindType resolves back
                    // through the owner.
                    int typeIndex = text.LastIndexOf('.');
                    if (typeIndex != -1)
                    {
                        this.typeName = text.Substring(typeIndex + 1);
                        this.namespaceName = text.Substring(0, typeIndex);
                    }
                    else
                    {
                        this.typeName = text;
                        this.namespaceName = string.Empty;
                    }
                }
            }
            // The input is kept for prefixes that no case in Text or Identifier handles; both then
            // return it unchanged.
            this.identifier = value;
        }

        /// <summary>
        /// Display form: a method such as "Foo``2" becomes "Foo&lt;,&gt;", and a bare type returns
        /// its type text.
        /// </summary>
        public string Text
        {
            get
            {
                switch (this.prefix)
                {
                    case "T":
                        return this.namespaceName;
                    case "":
                        return this.GetTypeText();
                    // For a method the parameter list is left out of the display text.
                    case "M":
                        return this.GetGenericMemberName();
                    case "P":
                    case "E":
                    case "F":
                        return this.memberName;
                }
                // Any other prefix, "N" for instance, falls back to the text given to the
                // constructor.
                return this.identifier;
            }
        }

        public string Identifier
        {
            get
            {
                // Reverses the constructor's substitutions: '.' in the member name goes back to
                // '#' and '&' in the parameters back to '@', so member ".ctor" is written "#ctor".
                string kind = (this.prefix.Length > 0) ? (this.prefix + ":") : string.Empty;
                if (this.prefix == "T")
                {
                    return (kind + this.namespaceName);
                }
                string namespacePrefix = ((this.namespaceName.Length > 0) ? (this.namespaceName + ".") : string.Empty);
                switch (this.prefix)
                {
                    case "":
                        return (kind + namespacePrefix + this.typeName);
                    case "E":
                    case "F":
                        return (kind + namespacePrefix + this.typeName + "." + this.memberName.Replace('.', '#'));
                    case "M":
                    case "P":
                        return (kind + namespacePrefix + this.typeName + "." + this.memberName.Replace('.', '#') + this.parameters.Replace('&', '@'));
                }
                return this.identifier;
            }
        }

        public object Resolve(IAssemblyManager assemblyManager)
        {
            if (assemblyManager == null)
            {
                throw new ArgumentNullException("assemblyManager");
            }
            // A "T:" identifier keeps no separate type name and is refused outright; a prefix with
            // no case below still searches but ends in null.
            if (this.prefix == "T")
            {
                throw new InvalidOperationException("The identifier cannot be resolved.");
            }
            // Assemblies and modules are searched in order, and the first type whose member
            // matches wins. When a type is found but lacks the member, the break leaves only the
            // switch and the search goes on in the next module.
            foreach (IAssembly assembly in assemblyManager.Assemblies)
            {
                foreach (IModule module in assembly.Modules)
                {
                    ITypeDeclaration typeDeclaration = FindType(module, this.namespaceName, this.typeName);
                    if (typeDeclaration != null)
                    {
                        // A parameterless member has an empty parameter list on both sides,
                        // because GetParameterList returns "" with no parameters, so "M:A.B.Run"
                        // matches a method Run().
                        string signature = (this.memberName + this.parameters);
                        switch (this.prefix)
                        {
                            case "":
                                return typeDeclaration;

                            case "F":
                                // Fields and events match by name alone.
                                foreach (IFieldDeclaration fieldDeclaration in typeDeclaration.Fields)
                                {
                                    if (this.memberName == fieldDeclaration.Name)
                                    {
                                        return fieldDeclaration;
                                    }
                                }
                                break;

                            case "M":
                                foreach (IMethodDeclaration methodDeclaration in typeDeclaration.Methods)
                                {
                                    if (signature ==
                                        this.GetMethodName(methodDeclaration) +
                                        this.GetParameterList(methodDeclaration.Parameters,
                                            methodDeclaration.CallingConvention, methodDeclaration.ReturnType,
                                            methodDeclaration.Name))
                                    {
                                        return methodDeclaration;
                                    }
                                }
                                break;

                            case "P":
                                foreach (IPropertyDeclaration propertyDeclaration in typeDeclaration.Properties)
                                {
                                    // Properties compare name plus parameter list, so an indexer
                                    // reads like "Item(System.Int32)"; passing a null return type
                                    // and name keeps the conversion suffix off.
                                    if (signature ==
                                        propertyDeclaration.Name +
                                        this.GetParameterList(propertyDeclaration.Parameters,
                                            MethodCallingConvention.Default, null, null))
                                    {
                                        return propertyDeclaration;
                                    }
                                }
                                break;

                            case "E":
                                foreach (IEventDeclaration eventDeclaration in typeDeclaration.Events)
                                {
                                    if (this.memberName == eventDeclaration.Name)
                                    {
                                        return eventDeclaration;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            return null;
        }

        private string GetMethodName(IMethodDeclaration method)
        {
            if (method.GenericArguments.Count != 0)
            {
                int count = method.GenericArguments.Count;
                // Example: a method with two generic arguments named "Map" becomes "Map``2", as
                // documentation identifiers write it.
                return (method.Name + "``" + count.ToString(CultureInfo.InvariantCulture));
            }
            return method.Name;
        }

        private string GetParameterList(IParameterDeclarationCollection parameterDeclarations,
            MethodCallingConvention callingConvention, IMethodReturnType returnType, string name)
        {
            // With no parameters the result is empty, so no "()" and no vararg comma are written.
            if (parameterDeclarations.Count > 0)
            {
                using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
                {
                    writer.Write("(");
                    for (int i = 0; i < parameterDeclarations.Count; i++)
                    {
                        if (i != 0)
                        {
                            writer.Write(",");
                        }
                        IType parameterType = parameterDeclarations[i].ParameterType;
                        writer.Write(this.GetTypeIdentifier(parameterType));
                    }
                    // A variable-argument method gets a trailing comma inside the parentheses: two
                    // Int32 parameters give "(System.Int32,System.Int32,)".
                    if (callingConvention == MethodCallingConvention.VariableArguments)
                    {
                        writer.Write(",");
                    }
                    writer.Write(")");
                    if ((returnType != null) && (name != null) && (name.Length > 0))
                    {
                        // Conversion operators can share a parameter list and differ only in
                        // return type, so their signature gets "~" and the return type, e.g.
                        // "(A.Meters)~System.Double".
                        if ((name == "op_Implicit") || (name == "op_Explicit"))
                        {
                            writer.Write("~");
                            writer.Write(this.GetTypeIdentifier(returnType.Type));
                        }
                    }
                    return writer.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Display form of a bare type name: "Foo`2" becomes "Foo&lt;,&gt;".
        /// </summary>
        private string GetTypeText()
        {
            // int.Parse reads everything after the backtick, so a non-numeric suffix throws
            // FormatException; "Foo`1" gives "Foo<>".
            int index = this.typeName.IndexOf("`");
            if (index != -1)
            {
                int count = int.Parse(this.typeName.Substring(index + 1), CultureInfo.InvariantCulture);
                return this.typeName.Substring(0, index) + "<" + new string(',', count - 1) + ">";
            }
            return this.typeName;
        }

        /// <summary>
        /// A parameter type as documentation identifiers write it: "System.Int32", "A.B`1" for a
        /// generic definition, "A.B{System.Int32}" for an instance, "[]", "&amp;" and "*" after
        /// the element type, and "`0" or "``0" for a generic parameter of a type or method.
        /// </summary>
        private string GetTypeIdentifier(IType type)
        {
            ITypeReference typeReference = type as ITypeReference;
            if (typeReference != null)
            {
                string ns = GetTypeNamespace(typeReference);
                string name = GetTypeName(typeReference);
                ITypeReference owner = typeReference.Owner as ITypeReference;
                // A nested reference also carries the arguments of its generic owner; start skips
                // them so that only the type's own arguments are examined and written.
                int start = (owner != null) ? owner.GenericArguments.Count : 0;
                // Own arguments that are generic parameters mark a definition, written "Name`n";
                // any other first argument marks an instance, whose "`n" is replaced by braces.
                // Example: List`1 of Int32 gives "System.Collections.Generic.List{System.Int32}".
                if ((typeReference.GenericArguments.Count > start) && !(typeReference.GenericArguments[start] is IGenericParameter))
                {
                    name = name.Substring(0, name.IndexOf('`')) + "{";
                    for (int i = start; i < typeReference.GenericArguments.Count; i++)
                    {
                        name += ((i > start) ? "," : string.Empty) + this.GetTypeIdentifier(typeReference.GenericArguments[i]);
                    }
                    name += "}";
                }
                return ((ns != null) && (ns.Length > 0)) ? (ns + "." + name) : name;
            }
            IArrayType arrayType = type as IArrayType;
            if (arrayType != null)
            {
                string dimensions = "[]";
                // A rank-2 array is written "[0:,0:]", one "0:" per dimension, while a
                // one-dimensional array keeps "[]".
                if (arrayType.Dimensions.Count > 1)
                {
                    dimensions = "[0:";
                    for (int i = 1; i < arrayType.Dimensions.Count; i++)
                    {
                        dimensions += ",0:";
                    }
                    dimensions += "]";
                }
                return this.GetTypeIdentifier(arrayType.ElementType) + dimensions;
            }
            IReferenceType referenceType = type as IReferenceType;
            if (referenceType != null)
            {
                return this.GetTypeIdentifier(referenceType.ElementType) + "&";
            }
            IPointerType pointerType = type as IPointerType;
            if (pointerType != null)
            {
                return this.GetTypeIdentifier(pointerType.ElementType) + "*";
            }
            IGenericArgument genericArgument = type as IGenericArgument;
            if (genericArgument != null)
            {
                // Positions count from zero, so the first generic parameter of a method is "``0"
                // and of a type "`0".
                return ((genericArgument.Owner is IMethodReference) ? "``" : "`") + genericArgument.Position.ToString(CultureInfo.InvariantCulture);
            }
            IRequiredModifier requiredModifier = type as IRequiredModifier;
            if (requiredModifier != null)
            {
                // Required and optional modifiers are dropped and only the modified type is
                // written.
                return this.GetTypeIdentifier(requiredModifier.ElementType);
            }
            IOptionalModifier optionalModifier = type as IOptionalModifier;
            if (optionalModifier != null)
            {
                return this.GetTypeIdentifier(optionalModifier.ElementType);
            }
            return type.ToString();
        }

        private string GetGenericMemberName()
        {
            int index = this.memberName.IndexOf("`");
            if (index != -1)
            {
                // Reads the count after the method form's double backtick: "Map``2" has index 3,
                // the count is parsed from "2", and the result is "Map<,>".
                int count = int.Parse(this.memberName.Substring(index + 2), CultureInfo.InvariantCulture);
                using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
                {
                    writer.Write(this.memberName.Substring(0, index));
                    writer.Write("<");
                    for (int i = 0; i < (count - 1); i++)
                    {
                        writer.Write(",");
                    }
                    writer.Write(">");
                    return writer.ToString();
                }
            }
            return this.memberName;
        }

        private static string GetTypeName(ITypeReference type)
        {
            // Subtracting the owner's arguments leaves the type's own arity, so Inner declared in
            // Outer<T> with no arguments of its own gets no suffix.
            int count = type.GenericArguments.Count;
            ITypeReference owner = type.Owner as ITypeReference;
            if (owner != null)
            {
                count -= owner.GenericArguments.Count;
            }
            if (count != 0)
            {
                return (type.Name + "`" + count.ToString(CultureInfo.InvariantCulture));
            }
            return type.Name;
        }

        /// <summary>
        /// For a nested type the owner chain, each owner with its arity, stands in for the
        /// namespace, giving e.g. "A.Outer`1" for Inner declared in A.Outer&lt;T&gt;.
        /// </summary>
        private static string GetTypeNamespace(ITypeReference type)
        {
            ITypeReference owner = type.Owner as ITypeReference;
            if (owner != null)
            {
                string text = GetTypeNamespace(owner);
                if (text.Length > 0)
                {
                    text = (text + ".");
                }
                return (text + GetTypeName(owner));
            }
            return type.Namespace;
        }

        private static ITypeDeclaration FindType(IModule module, string ns, string type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (ns == null)
            {
                throw new ArgumentNullException("ns");
            }
            if (module == null)
            {
                throw new ArgumentNullException("module");
            }
            int genericCount = 0;
            System.Collections.IEnumerable types = null;
            ITypeDeclaration ownerType = null;
            // The namespace is first tried as an owning type: its last dotted part is looked up
            // recursively as a type within the part before it, and when found, its nested types
            // are searched instead of the module's top-level types.
            int separatorIndex = ns.LastIndexOf('.');
            if (separatorIndex != -1)
            {
                string ownerNamespace = ns.Substring(0, separatorIndex);
                string ownerName = ns.Substring(separatorIndex + 1);
                ownerType = FindType(module, ownerNamespace, ownerName);
                if (ownerType != null)
                {
                    // The owner's generic argument count is added because a nested declaration is
                    // expected to list its owner's arguments as well as its own, as GetTypeName
                    // assumes when it subtracts them.
                    genericCount += ownerType.GenericArguments.Count;
                    types = ownerType.NestedTypes;
                }
            }
            if (types == null)
            {
                types = module.Types;
            }
            int tickIndex = type.IndexOf('`');
            if (tickIndex != -1)
            {
                // The "`n" suffix adds its arity and is dropped, so "List`1" matches a declaration
                // named "List" with one generic argument.
                genericCount += int.Parse(type.Substring(tickIndex + 1), CultureInfo.InvariantCulture);
                type = type.Substring(0, tickIndex);
            }
            foreach (ITypeDeclaration typeDeclaration in types)
            {
                if (type == typeDeclaration.Name)
                {
                    // The namespace is checked only for top-level types; a nested type is matched
                    // by name and arity within its owner.
                    if ((ownerType != null) || (ns == typeDeclaration.Namespace))
                    {
                        if (genericCount == typeDeclaration.GenericArguments.Count)
                        {
                            return typeDeclaration;
                        }
                    }
                }
            }
            return null;
        }
    }
}
