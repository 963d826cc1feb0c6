using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using Configuration2;
using Reflector.CodeModel;

namespace CSharpOutput
{
    internal sealed partial class CSharpLanguage2 : Reflector.CodeModel.ILanguage
    {
        /// <summary>
        /// Chooses which of the two spellings Name reports. The constructor sets it to true, which
        /// makes Name report "CSharp"; when it is false, Name reports "C#".
        /// </summary>
        private bool useAlternateName;

        public CSharpLanguage2()
        {
            // The alternate name keeps this language apart from CSharpLanguage, so a saved choice
            // restores the language that was chosen.
            this.useAlternateName = true;
        }

        /// <summary>
        /// Both results go through String.Intern, which returns the same instance a literal with
        /// that text has, so a caller may compare the returned name by reference as well as by
        /// value.
        /// </summary>
        public string Name
        {
            get
            {
                if (this.useAlternateName)
                {
                    return System.String.Intern("CSharp");
                }
                else
                {
                    return System.String.Intern("C#");
                }
            }
        }

        public string FileExtension
        {
            get
            {
                return System.String.Intern(".cs");
            }
        }

        public bool Translate
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns a new CSharpLanguageWriter for the formatter and configuration, unless the
        /// configuration carries a writer delegate and the caller is not allowed to use one. A
        /// configuration that is not an ILanguageWriterDelegateConfiguration, or one whose
        /// WriterDelegate is null, always gets a writer. With a delegate present, the caller's
        /// assembly must either be this assembly or be accepted by
        /// SignatureVerifier.IsTrustedAssembly; any other caller gets a PolicyException and no
        /// writer is created.
        /// </summary>
        public Reflector.CodeModel.ILanguageWriter GetWriter(Reflector.CodeModel.IFormatter formatter, Reflector.CodeModel.ILanguageWriterConfiguration configuration)
        {
            Reflector.CodeModel.ILanguageWriterDelegateConfiguration delegateConfiguration = configuration as Reflector.CodeModel.ILanguageWriterDelegateConfiguration;
            // The && chain short-circuits from left to right, so Assembly.GetCallingAssembly and
            // the SignatureVerifier check only run when a delegate is actually present.
            // GetCallingAssembly reports the assembly of the method that called GetWriter.
            if (delegateConfiguration != null && delegateConfiguration.WriterDelegate != null && !System.Reflection.Assembly.GetExecutingAssembly().Equals(System.Reflection.Assembly.GetCallingAssembly()) && !SignatureVerifier.IsTrustedAssembly(System.Reflection.Assembly.GetCallingAssembly()))
            {
                throw new System.Security.Policy.PolicyException();
            }
            // Each call builds a fresh writer, so per-writer state such as useFullTypeNames and
            // the number format never carries over from one output to the next.
            return new CSharpLanguage2.CSharpLanguageWriter(formatter, configuration);
        }

        internal sealed partial class CSharpLanguageWriter : Reflector.CodeModel.ILanguageWriter
        {
            /// <summary>
            /// The sink for every public Write method. Private helpers take their own formatter
            /// argument instead, so the same code can render either here or into a StringFormatter
            /// when a hover description is being built.
            /// </summary>
            private Reflector.CodeModel.IFormatter formatter;
            /// <summary>
            /// Read by string key for every decision, as in configuration["Attributes"] == "true".
            /// Any value other than exactly "true" therefore counts as off for the boolean
            /// settings.
            /// </summary>
            private Reflector.CodeModel.ILanguageWriterConfiguration configuration;
            /// <summary>
            /// Receives the structural callbacks: type, field, method, property, event and
            /// anonymous-method scopes, IL offsets, constituent expression starts and definition
            /// ends. It is built once in the constructor around the configuration's writer
            /// delegate, or around null when there is none.
            /// </summary>
            private readonly ExceptionGuardingLanguageWriter languageWriter;
            /// <summary>
            /// Maps special method names to the operator token shown in their declaration. The
            /// table is static, so all writers share it, and the static constructor fills it once.
            /// </summary>
            private static readonly System.Collections.Hashtable operatorNames;
            /// <summary>
            /// Maps type names in the System namespace to the spelling WriteTypeReference prints. A
            /// name found here bypasses the full-name form that useFullTypeNames would otherwise
            /// produce.
            /// </summary>
            private static readonly System.Collections.Hashtable specialTypeNames;
            private CSharpLanguage2.CSharpLanguageWriter.IndentLevel indentLevel;
            private bool newLinePending;
            private bool indentPending;
            private bool suppressNewLine;
            /// <summary>
            /// Fixed from the "Notation" setting in the constructor. GetNumberFormat makes a
            /// per-value choice only when this is Default.
            /// </summary>
            private CSharpLanguage2.CSharpLanguageWriter.NumberFormat numberFormat;
            /// <summary>
            /// When true, attribute and type names print as their full name with every dot removed.
            /// WriteAssembly and WriteModule switch it on only while writing their own attribute
            /// lists, and they restore the previous value in a finally block.
            /// </summary>
            private bool useFullTypeNames;
            /// <summary>
            /// Words that WriteDeclaration and WriteReference prefix with "@". The lookup
            /// lower-cases the name with the invariant culture and uses Array.IndexOf, so "Class"
            /// and "CLASS" are escaped just like "class".
            /// </summary>
            private string[] keywords;

            public CSharpLanguageWriter(Reflector.CodeModel.IFormatter formatter, Reflector.CodeModel.ILanguageWriterConfiguration configuration)
            {
                this.indentLevel = CSharpLanguage2.CSharpLanguageWriter.IndentLevel.None;
                this.newLinePending = true;
                this.indentPending = true;
                this.suppressNewLine = false;
                this.useFullTypeNames = false;
                // Entries are compared after lower-casing the candidate name, so only lower-case
                // entries can ever match. Entries containing "?" or ";" affect only names that
                // contain those characters.
                this.keywords = new string[] { "abstract", "as", "base", "bool", "break", "byte", "case", "catch", "char", "checked", "class", "const", "continue", "decimal", "default", "delegate", "do", "double", "else", "enum", "event", "explicit", "extern", "false", "fixed", "float", "finally", "for", "foreach", "goto", "if", "implicit", "in", "int", "interface", "internal", "is", "lock", "long", "namespace", "new", "null", "object", "operator", "out", "override", "params", "private", "protected", "public", "readonly", "ref", "return", "sbyte", "sealed", "short", "sizeof", "stackalloc", "static", "string", "struct", "switch", "this", "throw", "true", "try", "typeof", "uint", "ulong", "unchecked", "unsafe", "ushort", "using", "var", "virtual", "void", "while", "from", "get", "on", "orderby", "partial", "remove", "set", "value", "where", "select", "yield", "descending", "group", "by", "let", "join", "into", "ascending", "equals", "double?", "float?", "decimal?", "string?", "int?", "uint?", "long?", "ulong?", "short?", "ushort?", "byte?", "sbyte?", "bool?", "char?", "return;", "var", "base" };
                // Neither argument is checked. A null configuration fails at the indexer read a
                // few steps below, before the writer is usable.
                this.formatter = formatter;
                this.configuration = configuration;
                Reflector.CodeModel.ILanguageWriterDelegateConfiguration delegateConfiguration = configuration as Reflector.CodeModel.ILanguageWriterDelegateConfiguration;
                // The delegate may be null. NullCheckingLanguageWriter wraps it,
                // ExceptionGuardingLanguageWriter wraps that, and every scope and offset call in
                // this class goes through the outer wrapper.
                this.languageWriter = new ExceptionGuardingLanguageWriter(new NullCheckingLanguageWriter((delegateConfiguration != null) ? delegateConfiguration.WriterDelegate : null));
                // Notation is read once, here, so a later change to the setting does not affect
                // this writer. "double" selects hexadecimal, "float" selects decimal, and any
                // other value leaves the choice to GetNumberFormat for each literal.
                string notation = configuration[System.String.Intern("Notation")];
                if (notation == System.String.Intern("double"))
                {
                    this.numberFormat = CSharpLanguage2.CSharpLanguageWriter.NumberFormat.Hexadecimal;
                }
                else if (notation == System.String.Intern("float"))
                {
                    this.numberFormat = CSharpLanguage2.CSharpLanguageWriter.NumberFormat.Decimal;
                }
                else
                {
                    this.numberFormat = CSharpLanguage2.CSharpLanguageWriter.NumberFormat.Default;
                }
            }

            /// <summary>
            /// Fills both lookup tables once, before the first writer uses them. Hashtable compares
            /// string keys by value, so looking up a non-interned name such as value.Name still
            /// finds these interned keys.
            /// </summary>
            static CSharpLanguageWriter()
            {
                operatorNames = new System.Collections.Hashtable();
                specialTypeNames = new System.Collections.Hashtable();
                // Most entries map a name to itself; only Object and String change spelling, to
                // object and string. The self-mapped names still matter, because
                // WriteTypeReference then uses the short name even when useFullTypeNames is on.
                specialTypeNames[System.String.Intern("IntPtr")] = System.String.Intern("IntPtr");
                specialTypeNames[System.String.Intern("Object")] = System.String.Intern("object");
                specialTypeNames[System.String.Intern("String")] = System.String.Intern("string");
                specialTypeNames[System.String.Intern("Boolean")] = System.String.Intern("Boolean");
                specialTypeNames[System.String.Intern("Byte")] = System.String.Intern("Byte");
                specialTypeNames[System.String.Intern("Char")] = System.String.Intern("Char");
                specialTypeNames[System.String.Intern("Decimal")] = System.String.Intern("Decimal");
                specialTypeNames[System.String.Intern("Double")] = System.String.Intern("Double");
                specialTypeNames[System.String.Intern("Int16")] = System.String.Intern("Int16");
                specialTypeNames[System.String.Intern("Int32")] = System.String.Intern("Int32");
                specialTypeNames[System.String.Intern("Int64")] = System.String.Intern("Int64");
                specialTypeNames[System.String.Intern("Single")] = System.String.Intern("Single");
                // Both the CLR operator method names and the plain names Add and Subtract map to
                // tokens. WriteMethodDeclaration consults this table only for methods flagged
                // SpecialName, so an ordinary method called Add keeps its name.
                operatorNames[System.String.Intern("op_Addition")] = System.String.Intern("+");
                operatorNames[System.String.Intern("Add")] = System.String.Intern("+");
                operatorNames[System.String.Intern("op_Subtraction")] = System.String.Intern("-");
                operatorNames[System.String.Intern("Subtract")] = System.String.Intern("-");
                operatorNames[System.String.Intern("op_Multiply")] = System.String.Intern("*");
                operatorNames[System.String.Intern("op_Division")] = System.String.Intern("/");
                operatorNames[System.String.Intern("op_Modulus")] = System.String.Intern("%");
                operatorNames[System.String.Intern("op_BitwiseAnd")] = System.String.Intern("&");
                operatorNames[System.String.Intern("op_BitwiseOr")] = System.String.Intern("|");
                operatorNames[System.String.Intern("op_ExclusiveOr")] = System.String.Intern("^");
                operatorNames[System.String.Intern("op_LeftShift")] = System.String.Intern("<<");
                operatorNames[System.String.Intern("op_RightShift")] = System.String.Intern(">>");
                operatorNames[System.String.Intern("op_Equality")] = System.String.Intern("==");
                operatorNames[System.String.Intern("op_Inequality")] = System.String.Intern("!=");
                operatorNames[System.String.Intern("op_GreaterThanOrEqual")] = System.String.Intern(">=");
                operatorNames[System.String.Intern("op_LessThanOrEqual")] = System.String.Intern("<=");
                operatorNames[System.String.Intern("op_GreaterThan")] = System.String.Intern(">");
                operatorNames[System.String.Intern("op_LessThan")] = System.String.Intern("<");
                operatorNames[System.String.Intern("op_UnaryPlus")] = System.String.Intern("+");
                operatorNames[System.String.Intern("op_UnaryNegation")] = System.String.Intern("-");
                operatorNames[System.String.Intern("op_LogicalNot")] = System.String.Intern("!");
                operatorNames[System.String.Intern("op_OnesComplement")] = System.String.Intern("~");
                operatorNames[System.String.Intern("op_Increment")] = System.String.Intern("++");
                operatorNames[System.String.Intern("op_Decrement")] = System.String.Intern("--");
                // op_True and op_False map to the words true and false. WriteMethodDeclaration
                // checks for exactly these two values and writes them as "true operator bool" and
                // "false operator bool" instead of "operator true".
                operatorNames[System.String.Intern("op_True")] = System.String.Intern("true");
                operatorNames[System.String.Intern("op_False")] = System.String.Intern("false");
            }

            /// <summary>
            /// Writes a header line naming the assembly, then, when enabled, its assembly-level
            /// attributes, then location, identity and assembly kind as formatter properties.
            /// </summary>
            public void WriteAssembly(Reflector.CodeModel.IAssembly value)
            {
                // The header is a line comment: "//", a space, then the assembly name written as a
                // declaration so the formatter can link it.
                this.formatter.Write(System.String.Intern("//"));
                this.formatter.Write(System.String.Intern(" "));
                this.formatter.WriteDeclaration(value.Name);
                // Only an assembly with a version gets the version on the header: a comma and two
                // separate spaces, then Version.ToString().
                if (value.Version != null)
                {
                    this.formatter.Write(System.String.Intern(","));
                    this.formatter.Write(System.String.Intern(" "));
                    this.formatter.Write(System.String.Intern(" "));
                    this.formatter.Write(value.Version.ToString());
                }
                this.formatter.WriteLine();
                // Attributes appear only when the "Attributes" setting is exactly "true" and the
                // assembly has at least one attribute, so an assembly without attributes gets no
                // blank lines for them either.
                if (this.configuration[System.String.Intern("Attributes")] == System.String.Intern("true") && value.Attributes.Count != 0)
                {
                    // The previous flag is saved because WriteCustomAttribute and
                    // WriteTypeReference read useFullTypeNames while the list is written; the
                    // finally block puts it back even if an attribute argument fails to render.
                    bool previousUseFullTypeNames = this.useFullTypeNames;
                    try
                    {
                        // Full names are used for assembly attributes only when
                        // "ShowCustomAttributes" is "true"; otherwise attribute names stay short.
                        this.useFullTypeNames = (this.configuration[System.String.Intern("ShowCustomAttributes")] == System.String.Intern("true"));
                        this.formatter.WriteLine();
                        // "Assembly" becomes the target keyword that WriteCustomAttributeList
                        // writes inside each bracket. For assemblies that method gives every
                        // attribute its own bracket and line.
                        this.WriteCustomAttributeList(value, this.formatter, System.String.Intern("Assembly"));
                        this.formatter.WriteLine();
                    }
                    finally
                    {
                        this.useFullTypeNames = previousUseFullTypeNames;
                    }
                }
                // Location and identity are written without conditions; the identity is the
                // assembly's own ToString() text.
                this.formatter.WriteProperty(System.String.Intern("Location"), value.Location);
                this.formatter.WriteProperty(System.String.Intern("Identity"), value.ToString());
                // Only Application, Console and Library produce an "Assembly type" property; any
                // other kind writes no such property and no error.
                switch (value.Type)
                {
                    case Reflector.CodeModel.AssemblyType.Application:
                        this.formatter.WriteProperty(System.String.Intern("Assembly type"), System.String.Intern("application (.exe)"));
                        break;
                    case Reflector.CodeModel.AssemblyType.Console:
                        this.formatter.WriteProperty(System.String.Intern("Assembly type"), System.String.Intern("console (.exe)"));
                        break;
                    case Reflector.CodeModel.AssemblyType.Library:
                        this.formatter.WriteProperty(System.String.Intern("Assembly type"), System.String.Intern("library (.dll)"));
                        break;
                }
            }

            /// <summary>
            /// Writes the referenced assembly's name after a fixed prefix and a space, then its
            /// version and identity as properties. Version must be non-null here, because ToString
            /// is called on it directly.
            /// </summary>
            public void WriteAssemblyReference(Reflector.CodeModel.IAssemblyReference value)
            {
                this.formatter.Write(System.String.Intern("/// <reference assembly=\""));
                this.formatter.Write(System.String.Intern(" "));
                this.formatter.WriteDeclaration(value.Name);
                this.formatter.WriteLine();
                this.formatter.WriteProperty(System.String.Intern("Version"), value.Version.ToString());
                this.formatter.WriteProperty(System.String.Intern("Identity"), value.ToString());
            }

            /// <summary>
            /// Writes a header line naming the module, its module-level attributes when enabled,
            /// then version, location, file size, target runtime and architecture as properties.
            /// </summary>
            public void WriteModule(Reflector.CodeModel.IModule value)
            {
                this.formatter.Write(System.String.Intern("//"));
                this.formatter.Write(System.String.Intern(" "));
                this.formatter.WriteDeclaration(value.Name);
                this.formatter.WriteLine();
                if (this.configuration[System.String.Intern("Attributes")] == System.String.Intern("true") && value.Attributes.Count != 0)
                {
                    // Same save-and-restore pattern as in WriteAssembly: full names apply only to
                    // the attribute list, and the finally block restores the flag even when the
                    // list throws.
                    bool previousUseFullTypeNames = this.useFullTypeNames;
                    try
                    {
                        this.useFullTypeNames = (this.configuration[System.String.Intern("ShowCustomAttributes")] == System.String.Intern("true"));
                        this.formatter.WriteLine();
                        this.WriteCustomAttributeList(value, this.formatter, System.String.Intern("Module"));
                        this.formatter.WriteLine();
                    }
                    finally
                    {
                        this.useFullTypeNames = previousUseFullTypeNames;
                    }
                }
                // A module's Version is a Guid, so the property shows the Guid's default string
                // form.
                System.Guid version = value.Version;
                this.formatter.WriteProperty(System.String.Intern("Version"), version.ToString());
                this.formatter.WriteProperty(System.String.Intern("Location"), value.Location);
                // The location may contain environment-variable references such as %SystemRoot%,
                // so it is expanded before File.Exists. When the expanded path does not exist, no
                // Size property is written, while Location still shows the unexpanded text.
                string path = System.Environment.ExpandEnvironmentVariables(value.Location);
                if (System.IO.File.Exists(path))
                {
                    // The size is FileInfo.Length in bytes followed by " bytes". Here the long is
                    // concatenated with the current culture's formatting, unlike the resource
                    // size, which uses the invariant culture.
                    this.formatter.WriteProperty(System.String.Intern("Size"), new System.IO.FileInfo(path).Length + System.String.Intern(" bytes"));
                }
                this.formatter.WriteProperty(System.String.Intern("Target runtime version"), value.TargetRuntimeVersion);
                // Pe32Plus is tested first, so a PE32+ image reads "AMD64" whatever Required32Bit
                // says. Otherwise Required32Bit gives "X86", and everything else is "MSIL".
                this.formatter.WriteProperty(System.String.Intern("Architecture"), value.Pe32Plus ? System.String.Intern("AMD64") : (value.Required32Bit ? System.String.Intern("X86") : System.String.Intern("MSIL")));
            }

            /// <summary>
            /// Writes only a header line with the referenced module's name; module references carry
            /// no properties here.
            /// </summary>
            public void WriteModuleReference(Reflector.CodeModel.IModuleReference value)
            {
                this.formatter.Write(System.String.Intern("//"));
                this.formatter.Write(System.String.Intern(" "));
                this.formatter.WriteDeclaration(value.Name);
                this.formatter.WriteLine();
            }

            /// <summary>
            /// Writes a one-line resource header with its visibility, then the byte size for
            /// embedded resources and the location for file resources.
            /// </summary>
            public void WriteResource(Reflector.CodeModel.IResource value)
            {
                this.formatter.Write(System.String.Intern("/// "));
                // Visibilities other than Public and Private write no keyword, but the space after
                // it is still written.
                switch (value.Visibility)
                {
                    case Reflector.CodeModel.ResourceVisibility.Public:
                        this.formatter.WriteKeyword(System.String.Intern("public"));
                        break;
                    case Reflector.CodeModel.ResourceVisibility.Private:
                        this.formatter.WriteKeyword(System.String.Intern("private"));
                        break;
                }
                this.formatter.Write(System.String.Intern(" "));
                this.formatter.Write(System.String.Intern("resource"));
                this.formatter.Write(System.String.Intern(" "));
                this.formatter.WriteDeclaration(value.Name);
                this.formatter.WriteLine();
                // The two casts are checked independently, so a resource implementing both
                // interfaces would get both properties. An embedded resource with null Value gets
                // no size.
                Reflector.CodeModel.IEmbeddedResource embeddedResource = value as Reflector.CodeModel.IEmbeddedResource;
                if (embeddedResource != null && embeddedResource.Value != null)
                {
                    int length = embeddedResource.Value.Length;
                    // The size is the byte array's length in invariant digits, e.g. a 2048-byte
                    // resource shows "2048 bytes".
                    this.formatter.WriteProperty(System.String.Intern("Size"), length.ToString(System.Globalization.CultureInfo.InvariantCulture) + System.String.Intern(" bytes"));
                }
                Reflector.CodeModel.IFileResource fileResource = value as Reflector.CodeModel.IFileResource;
                if (fileResource != null)
                {
                    this.formatter.WriteProperty(System.String.Intern("Location"), fileResource.Location);
                }
            }

            /// <summary>
            /// Writes one namespace: optional using lines for the namespaces its types refer to, a
            /// namespace header unless it is the global namespace, and, when "ScopeTypes" is
            /// "true", every visible type in sorted order.
            /// </summary>
            public void WriteNamespace(Reflector.CodeModel.INamespace value)
            {
                if (this.configuration[System.String.Intern("ScopeImports")] == System.String.Intern("true"))
                {
                    // importsWritten records whether at least one using line was written, so the
                    // blank line after the using block appears only when there is a block.
                    bool importsWritten = false;
                    TypeReferenceCollector collector = new TypeReferenceCollector();
                    collector.VisitNamespace(value);
                    // TypeReferenceCollector walks the namespace and GetNamespaces yields the
                    // names it gathered. Null or empty names are skipped, so the global namespace
                    // never produces a bare "using".
                    foreach (string namespaceName in collector.GetNamespaces())
                    {
                        if (namespaceName != null && namespaceName.Length != 0)
                        {
                            this.formatter.WriteKeyword(System.String.Intern("using"));
                            this.formatter.Write(System.String.Intern(" "));
                            this.formatter.Write(namespaceName);
                            this.formatter.WriteLine();
                            importsWritten = true;
                        }
                    }
                    if (importsWritten)
                    {
                        this.formatter.WriteLine();
                    }
                }
                // The global namespace has an empty name, so it gets no namespace header, no
                // indent and no closing brace; its types are written at the current level.
                if (value.Name.Length != 0)
                {
                    this.formatter.WriteKeyword(System.String.Intern("namespace"));
                    this.formatter.Write(System.String.Intern(" "));
                    this.formatter.WriteDeclaration(value.Name);
                }
                if (this.configuration[System.String.Intern("ScopeTypes")] == System.String.Intern("true"))
                {
                    if (value.Name.Length != 0)
                    {
                        this.formatter.WriteLine();
                        this.formatter.WriteIndent();
                    }
                    // Only types that MemberNameFormatter.IsVisible accepts for the configured
                    // Visibility are kept. Hidden types are dropped before sorting, so they never
                    // take a slot or a separating blank line.
                    System.Collections.ArrayList types = new System.Collections.ArrayList(0);
                    foreach (Reflector.CodeModel.ITypeDeclaration typeDeclaration in value.Types)
                    {
                        if (MemberNameFormatter.IsVisible(typeDeclaration, this.configuration.Visibility))
                        {
                            types.Add(typeDeclaration);
                        }
                    }
                    // ArrayList.Sort with no comparer uses each element's IComparable
                    // implementation, so the type declarations must be comparable with each other
                    // or Sort throws InvalidOperationException.
                    types.Sort();
                    for (int i = 0; i < types.Count; i++)
                    {
                        // A blank line separates consecutive types; none is written before the
                        // first, so a namespace with one visible type has no leading blank line.
                        if (i != 0)
                        {
                            this.formatter.WriteLine();
                        }
                        this.WriteTypeDeclaration((Reflector.CodeModel.ITypeDeclaration)types[i]);
                    }
                    // A named namespace closes by undoing the indent opened after its header and
                    // writing "}". The global namespace only ends the line, which keeps its
                    // indentation balanced because it never indented.
                    if (value.Name.Length != 0)
                    {
                        this.formatter.WriteOutdent();
                        this.formatter.WriteKeyword(System.String.Intern("}"));
                        this.formatter.WriteLine();
                    }
                    else
                    {
                        this.formatter.WriteLine();
                    }
                }
            }

            /// <summary>
            /// Writes one type. The steps are documentation, attributes, a header with modifiers,
            /// kind and name, the identity and assembly properties, and then, when "ScopeMembers"
            /// is "true", its members followed by a closing line. Everything after the
            /// &lt;Module&gt; check runs inside the scope from languageWriter.StartType. The
            /// finally block disposes that scope on every exit, including the early return for
            /// delegates and any exception from a member writer.
            /// </summary>
            public void WriteTypeDeclaration(Reflector.CodeModel.ITypeDeclaration value)
            {
                if (value == null)
                {
                    // A null type throws before any output or scope, with "typeDeclaration" as the
                    // reported parameter name.
                    throw new System.ArgumentNullException(System.String.Intern("typeDeclaration"));
                }
                // The CLR's special <Module> type, which sits in the global namespace and holds
                // module-level members, is skipped completely: no output, and StartType is never
                // called for it.
                if (((Reflector.CodeModel.ITypeReference)value).Namespace.Length == 0 && ((Reflector.CodeModel.ITypeReference)value).Name == System.String.Intern("<Module>"))
                {
                    return;
                }
                System.IDisposable typeScope = this.languageWriter.StartType(value);
                try
                {
                    this.WriteDocumentation(value, this.formatter);
                    if (this.configuration[System.String.Intern("Attributes")] == System.String.Intern("true") && value.Attributes.Count != 0)
                    {
                        this.WriteCustomAttributeList(value, this.formatter);
                        this.formatter.Write(System.String.Intern(" "));
                        this.formatter.Write(System.String.Intern("]"));
                        this.formatter.WriteLine();
                    }
                    // Top-level Private and NestedAssembly both print "internal", and
                    // NestedFamilyAndAssembly prints "internal" as well. Any visibility outside
                    // the listed cases throws NotSupportedException, which aborts the type after
                    // StartType has run; the finally block still disposes the scope.
                    switch (value.Visibility)
                    {
                        case Reflector.CodeModel.TypeVisibility.Public:
                        case Reflector.CodeModel.TypeVisibility.NestedPublic:
                            this.formatter.WriteKeyword(System.String.Intern("public"));
                            break;
                        case Reflector.CodeModel.TypeVisibility.Private:
                        case Reflector.CodeModel.TypeVisibility.NestedAssembly:
                            this.formatter.WriteKeyword(System.String.Intern("internal"));
                            break;
                        case Reflector.CodeModel.TypeVisibility.NestedPrivate:
                            this.formatter.WriteKeyword(System.String.Intern("private"));
                            break;
                        case Reflector.CodeModel.TypeVisibility.NestedFamily:
                            this.formatter.WriteKeyword(System.String.Intern("protected"));
                            break;
                        case Reflector.CodeModel.TypeVisibility.NestedFamilyOrAssembly:
                            this.formatter.WriteKeyword(System.String.Intern("protected internal"));
                            break;
                        case Reflector.CodeModel.TypeVisibility.NestedFamilyAndAssembly:
                            this.formatter.WriteKeyword(System.String.Intern("internal"));
                            break;
                        default:
                            throw new System.NotSupportedException();
                    }
                    this.formatter.Write(System.String.Intern(" "));
                    // A type that is both abstract and sealed, which is how a static class appears
                    // in metadata, gets neither keyword. Otherwise "abstract" is skipped for
                    // interfaces, which are always abstract, and "sealed" is skipped for value
                    // types and delegates, which are always sealed.
                    if (!value.Abstract || !value.Sealed)
                    {
                        if (value.Abstract && !value.Interface)
                        {
                            this.formatter.WriteKeyword(System.String.Intern("abstract"));
                            this.formatter.Write(System.String.Intern(" "));
                        }
                        if (value.Sealed && !MemberNameFormatter.IsValueType(value) && !MemberNameFormatter.IsDelegate(value))
                        {
                            this.formatter.WriteKeyword(System.String.Intern("sealed"));
                            this.formatter.Write(System.String.Intern(" "));
                        }
                    }
                    // A delegate prints as a one-line signature built from its Invoke method and
                    // returns straight away, so the members section and the closing keyword never
                    // apply to delegates.
                    if (MemberNameFormatter.IsDelegate(value))
                    {
                        this.formatter.WriteKeyword(System.String.Intern("delegate"));
                        this.formatter.Write(System.String.Intern(" "));
                        Reflector.CodeModel.IMethodDeclaration invokeMethod = MemberNameFormatter.GetMethod(value, System.String.Intern("Invoke"));
                        // returnsVoid is also true whenever invokeMethod is null. That guarantees
                        // that the invokeMethod.ReturnType dereference further down only runs when
                        // an Invoke method was found.
                        bool returnsVoid = (invokeMethod == null || IsType(invokeMethod.ReturnType.Type, System.String.Intern("System"), System.String.Intern("Void")));
                        // The word before the name is only "void" or "object"; for non-void
                        // delegates the real return type follows "=>" after the parameter list.
                        this.formatter.WriteKeyword(returnsVoid ? System.String.Intern("void") : System.String.Intern("object"));
                        this.formatter.Write(System.String.Intern(" "));
                        this.WriteDeclaration(((Reflector.CodeModel.ITypeReference)value).Name, value, this.formatter);
                        // GetOwnGenericArguments leaves out the arguments inherited from an
                        // enclosing generic type, so a nested delegate lists only its own type
                        // parameters.
                        this.WriteGenericArgumentList(this.GetOwnGenericArguments(value), this.formatter);
                        this.formatter.Write(System.String.Intern("("));
                        if (invokeMethod != null)
                        {
                            this.WriteParameterDeclarationList(invokeMethod.Parameters, this.formatter, this.configuration);
                        }
                        else
                        {
                            this.formatter.WriteComment(System.String.Intern("/* params */"));
                        }
                        this.formatter.Write(System.String.Intern(")"));
                        if (!returnsVoid)
                        {
                            this.formatter.WriteKeyword(System.String.Intern("=>"));
                            this.WriteType(invokeMethod.ReturnType.Type, this.formatter);
                        }
                        this.formatter.WriteLine();
                        return;
                    }
                    else
                    {
                        // An enum prints "enum Name" and, at most, one base type. The base is
                        // taken from the first field that is both SpecialName and
                        // RuntimeSpecialName, the value__ field in metadata, and only when that
                        // field's type is neither the enum itself nor Int32. A default int-backed
                        // enum therefore shows no ": type".
                        if (MemberNameFormatter.IsEnumeration(value))
                        {
                            this.formatter.WriteKeyword(System.String.Intern("enum"));
                            this.formatter.Write(System.String.Intern(" "));
                            this.WriteDeclaration(((Reflector.CodeModel.ITypeReference)value).Name, value, this.formatter);
                            for (int i = 0; i < value.Fields.Count; i++)
                            {
                                Reflector.CodeModel.IFieldDeclaration field = value.Fields[i];
                                if (field.SpecialName && field.RuntimeSpecialName && !field.FieldType.Equals(value) && !IsType(field.FieldType, System.String.Intern("System"), System.String.Intern("Int32")))
                                {
                                    this.formatter.Write(System.String.Intern(" "));
                                    this.formatter.WriteKeyword(System.String.Intern(":"));
                                    this.formatter.Write(System.String.Intern(" "));
                                    this.WriteType(field.FieldType, this.formatter);
                                    // break stops at the first qualifying field, so at most one
                                    // base type is ever written.
                                    break;
                                }
                            }
                            this.formatter.WriteLine();
                        }
                        else
                        {
                            // Value types are checked before the interface flag, so a struct
                            // always prints as "struct" here. Each of the three kinds writes its
                            // own generic parameter list right after the name.
                            if (MemberNameFormatter.IsValueType(value))
                            {
                                this.formatter.WriteKeyword(System.String.Intern("struct"));
                                this.formatter.Write(System.String.Intern(" "));
                                this.WriteDeclaration(((Reflector.CodeModel.ITypeReference)value).Name, value, this.formatter);
                                this.WriteGenericArgumentList(this.GetOwnGenericArguments(value), this.formatter);
                                this.formatter.WriteLine();
                            }
                            else if (value.Interface)
                            {
                                this.formatter.WriteKeyword(System.String.Intern("interface"));
                                this.formatter.Write(System.String.Intern(" "));
                                this.WriteDeclaration(((Reflector.CodeModel.ITypeReference)value).Name, value, this.formatter);
                                this.WriteGenericArgumentList(this.GetOwnGenericArguments(value), this.formatter);
                                this.formatter.WriteLine();
                            }
                            else
                            {
                                this.formatter.WriteKeyword(System.String.Intern("class"));
                                this.formatter.Write(System.String.Intern(" "));
                                this.WriteDeclaration(((Reflector.CodeModel.ITypeReference)value).Name, value, this.formatter);
                                this.WriteGenericArgumentList(this.GetOwnGenericArguments(value), this.formatter);
                                this.formatter.WriteLine();
                                // A class shows its base type on its own line unless the base is
                                // null or System.Object. The WriteIndent and WriteOutdent pair
                                // around that line leaves the indentation level where it was.
                                Reflector.CodeModel.ITypeReference baseType = value.BaseType;
                                if (baseType != null && !IsType(baseType, System.String.Intern("System"), System.String.Intern("Object")))
                                {
                                    this.formatter.WriteIndent();
                                    this.formatter.WriteKeyword(System.String.Intern(":"));
                                    this.formatter.Write(System.String.Intern(" "));
                                    this.WriteType(baseType, this.formatter);
                                    this.formatter.WriteLine();
                                    this.formatter.WriteOutdent();
                                }
                            }
                            // An interface introduces its inherited interfaces with ":", while
                            // classes and structs use "where". The entries are joined with a bare
                            // comma, and the line is indented and then outdented like the
                            // base-type line.
                            if (value.Interfaces.Count > 0)
                            {
                                this.formatter.WriteIndent();
                                this.formatter.WriteKeyword(value.Interface ? System.String.Intern(":") : System.String.Intern("where"));
                                this.formatter.Write(System.String.Intern(" "));
                                for (int i = 0; i < value.Interfaces.Count; i++)
                                {
                                    if (i != 0)
                                    {
                                        this.formatter.Write(System.String.Intern(","));
                                    }
                                    Reflector.CodeModel.ITypeReference interfaceType = value.Interfaces[i];
                                    this.WriteType(interfaceType, this.formatter);
                                }
                                this.formatter.WriteLine();
                                this.formatter.WriteOutdent();
                            }
                        }
                    }
                    // Identity is the full name from MemberNameFormatter; WriteAssemblyProperty
                    // adds the containing assembly only when GetAssemblyReference returns one.
                    this.formatter.WriteProperty(System.String.Intern("Identity"), MemberNameFormatter.GetFullName(value));
                    this.WriteAssemblyProperty(MemberNameFormatter.GetAssemblyReference(value), this.formatter);
                    if (this.configuration[System.String.Intern("ScopeMembers")] == System.String.Intern("true"))
                    {
                        // This indent is closed by the WriteOutdent before the closing brace at
                        // the end of this block, so every member written in between sits one level
                        // deeper.
                        this.formatter.WriteIndent();
                        bool sectionWritten = false;
                        // Types with explicit or sequential layout, as reported by their
                        // StructLayoutAttribute, keep the metadata order of their members. Fields
                        // come first, then methods, properties and events, with accessors folded
                        // into the properties and events they belong to. All other types are
                        // written in sections by kind.
                        if (this.HasExplicitLayout(value) || this.HasSequentialLayout(value))
                        {
                            System.Collections.ArrayList members = new System.Collections.ArrayList();
                            members.AddRange(value.Fields);
                            members.AddRange(value.Methods);
                            members.AddRange(value.Properties);
                            members.AddRange(value.Events);
                            // Each property takes the place of its accessors in the list. Take [f,
                            // get_X, set_X, X]: the setter is found at index 2, X is removed from
                            // the end, and X overwrites index 2, giving [f, get_X, X]. The getter
                            // is then found at index 1, X is removed from index 2, and X
                            // overwrites index 1, giving [f, X]. A property with both accessors
                            // therefore ends up where its getter was.
                            foreach (Reflector.CodeModel.IPropertyDeclaration property in value.Properties)
                            {
                                Reflector.CodeModel.IMethodDeclaration getMethod = null;
                                if (property.GetMethod != null)
                                {
                                    getMethod = property.GetMethod.Resolve();
                                }
                                Reflector.CodeModel.IMethodDeclaration setMethod = null;
                                if (property.SetMethod != null)
                                {
                                    setMethod = property.SetMethod.Resolve();
                                }
                                // ArrayList.IndexOf(null) returns -1 because the list holds no
                                // nulls, so a missing accessor simply skips its step.
                                int setIndex = members.IndexOf(setMethod);
                                if (setIndex != -1)
                                {
                                    // The property is removed before being stored again, so it
                                    // never appears twice. The index is looked up again after the
                                    // removal because the removal can shift the accessor down by
                                    // one.
                                    members.Remove(property);
                                    setIndex = members.IndexOf(setMethod);
                                    members[setIndex] = property;
                                }
                                int getIndex = members.IndexOf(getMethod);
                                if (getIndex != -1)
                                {
                                    members.Remove(property);
                                    getIndex = members.IndexOf(getMethod);
                                    members[getIndex] = property;
                                }
                            }
                            // Event accessors are just removed, and the event keeps its own place
                            // near the end of the list. Remove with null, for an absent accessor,
                            // finds nothing and changes nothing.
                            foreach (Reflector.CodeModel.IEventDeclaration eventDeclaration in value.Events)
                            {
                                Reflector.CodeModel.IMethodDeclaration addMethod = null;
                                if (eventDeclaration.AddMethod != null)
                                {
                                    addMethod = eventDeclaration.AddMethod.Resolve();
                                }
                                Reflector.CodeModel.IMethodDeclaration removeMethod = null;
                                if (eventDeclaration.RemoveMethod != null)
                                {
                                    removeMethod = eventDeclaration.RemoveMethod.Resolve();
                                }
                                Reflector.CodeModel.IMethodDeclaration invokeMethod = null;
                                if (eventDeclaration.InvokeMethod != null)
                                {
                                    invokeMethod = eventDeclaration.InvokeMethod.Resolve();
                                }
                                members.Remove(addMethod);
                                members.Remove(removeMethod);
                                members.Remove(invokeMethod);
                            }
                            // index counts the members written so far, so the method branch can
                            // tell when it is handling the last member.
                            int index = 0;
                            foreach (Reflector.CodeModel.IMemberDeclaration member in members)
                            {
                                Reflector.CodeModel.IFieldDeclaration fieldDeclaration = member as Reflector.CodeModel.IFieldDeclaration;
                                if (fieldDeclaration != null)
                                {
                                    this.WriteFieldDeclaration(fieldDeclaration);
                                    this.formatter.WriteLine();
                                }
                                Reflector.CodeModel.IMethodDeclaration methodDeclaration = member as Reflector.CodeModel.IMethodDeclaration;
                                if (methodDeclaration != null)
                                {
                                    this.WriteMethodDeclaration(methodDeclaration);
                                    // A line break follows each method except when it is the last
                                    // member and IsBodyless reports that nothing more was written
                                    // for it.
                                    if (index != members.Count - 1 || !this.IsBodyless(methodDeclaration))
                                    {
                                        this.formatter.WriteLine();
                                    }
                                }
                                Reflector.CodeModel.IPropertyDeclaration propertyDeclaration = member as Reflector.CodeModel.IPropertyDeclaration;
                                if (propertyDeclaration != null)
                                {
                                    this.WritePropertyDeclaration(propertyDeclaration);
                                    this.formatter.WriteLine();
                                }
                                Reflector.CodeModel.IEventDeclaration eventDeclaration = member as Reflector.CodeModel.IEventDeclaration;
                                if (eventDeclaration != null)
                                {
                                    this.WriteEventDeclaration(eventDeclaration);
                                    this.formatter.WriteLine();
                                }
                                index++;
                            }
                        }
                        else
                        {
                            // Without a layout attribute, members are written in sections: events,
                            // methods, properties, fields, then nested types, each filtered by the
                            // configured visibility. sectionWritten puts a blank line before every
                            // section after the first one actually written, so empty sections
                            // leave no gaps.
                            System.Collections.ICollection events = MemberNameFormatter.GetEvents(value, this.configuration.Visibility);
                            if (events.Count > 0)
                            {
                                if (sectionWritten)
                                {
                                    this.formatter.WriteLine();
                                }
                                sectionWritten = true;
                                this.formatter.WriteComment(System.String.Intern("// public events"));
                                this.formatter.WriteLine();
                                foreach (Reflector.CodeModel.IEventDeclaration eventDeclaration in events)
                                {
                                    this.WriteEventDeclaration(eventDeclaration);
                                    this.formatter.WriteLine();
                                }
                            }
                            System.Collections.ICollection methods = MemberNameFormatter.GetMethods(value, this.configuration.Visibility);
                            if (methods.Count > 0)
                            {
                                if (sectionWritten)
                                {
                                    this.formatter.WriteLine();
                                }
                                sectionWritten = true;
                                this.formatter.WriteComment(System.String.Intern("// public methods"));
                                this.formatter.WriteLine();
                                foreach (Reflector.CodeModel.IMethodDeclaration methodDeclaration in methods)
                                {
                                    this.WriteMethodDeclaration(methodDeclaration);
                                    this.formatter.WriteLine();
                                }
                            }
                            System.Collections.ICollection properties = MemberNameFormatter.GetProperties(value, this.configuration.Visibility);
                            if (properties.Count > 0)
                            {
                                if (sectionWritten)
                                {
                                    this.formatter.WriteLine();
                                }
                                sectionWritten = true;
                                this.formatter.WriteComment(System.String.Intern("// properties"));
                                this.formatter.WriteLine();
                                foreach (Reflector.CodeModel.IPropertyDeclaration propertyDeclaration in properties)
                                {
                                    this.WritePropertyDeclaration(propertyDeclaration);
                                    this.formatter.WriteLine();
                                }
                            }
                            // Fields that back field-like events, as recognised by GetEventField,
                            // are collected first so the fields section can leave them out and the
                            // event appears only once.
                            System.Collections.ArrayList eventFields = new System.Collections.ArrayList();
                            foreach (Reflector.CodeModel.IEventDeclaration eventDeclaration in value.Events)
                            {
                                Reflector.CodeModel.IFieldReference eventField = GetEventField(eventDeclaration);
                                if (eventField != null)
                                {
                                    eventFields.Add(eventField);
                                }
                            }
                            System.Collections.ArrayList fields = new System.Collections.ArrayList();
                            foreach (Reflector.CodeModel.IFieldDeclaration fieldDeclaration in MemberNameFormatter.GetFields(value, this.configuration.Visibility))
                            {
                                // A field is dropped only when it is both SpecialName and
                                // RuntimeSpecialName and its type is not the declaring type, which
                                // is the enum's value__ field. Enum members have the enum as their
                                // type and are kept.
                                if (!fieldDeclaration.SpecialName || !fieldDeclaration.RuntimeSpecialName || fieldDeclaration.FieldType.Equals(value))
                                {
                                    if (!eventFields.Contains(fieldDeclaration))
                                    {
                                        fields.Add(fieldDeclaration);
                                    }
                                }
                            }
                            if (fields.Count > 0)
                            {
                                if (sectionWritten)
                                {
                                    this.formatter.WriteLine();
                                }
                                sectionWritten = true;
                                this.formatter.WriteComment(System.String.Intern("// fields"));
                                this.formatter.WriteLine();
                                foreach (Reflector.CodeModel.IFieldDeclaration fieldDeclaration in fields)
                                {
                                    this.WriteFieldDeclaration(fieldDeclaration);
                                    this.formatter.WriteLine();
                                }
                            }
                            // Nested types are written recursively through WriteTypeDeclaration,
                            // each with its own StartType scope nested inside this one. The
                            // section comment has no line break of its own; the WriteLine before
                            // each nested type ends the previous line.
                            System.Collections.ICollection nestedTypes = MemberNameFormatter.GetNestedTypes(value, this.configuration.Visibility);
                            if (nestedTypes.Count > 0)
                            {
                                if (sectionWritten)
                                {
                                    this.formatter.WriteLine();
                                }
                                sectionWritten = true;
                                this.formatter.WriteComment(System.String.Intern("// nested types"));
                                foreach (Reflector.CodeModel.ITypeDeclaration nestedType in nestedTypes)
                                {
                                    this.formatter.WriteLine();
                                    this.WriteTypeDeclaration(nestedType);
                                }
                            }
                        }
                        // Closes the member indent, then writes "}" followed by the kind word.
                        // Enum, interface, struct and class are tested in a different order than
                        // the header uses, but each type still matches exactly one word.
                        this.formatter.WriteOutdent();
                        this.formatter.WriteKeyword(System.String.Intern("}"));
                        if (MemberNameFormatter.IsDelegate(value))
                        {
                            this.formatter.WriteKeyword(System.String.Intern("delegate"));
                        }
                        else if (MemberNameFormatter.IsEnumeration(value))
                        {
                            this.formatter.WriteKeyword(System.String.Intern("enum"));
                        }
                        else if (value.Interface)
                        {
                            this.formatter.WriteKeyword(System.String.Intern("interface"));
                        }
                        else if (MemberNameFormatter.IsValueType(value))
                        {
                            this.formatter.WriteKeyword(System.String.Intern("struct"));
                        }
                        else
                        {
                            this.formatter.WriteKeyword(System.String.Intern("class"));
                        }
                        this.formatter.WriteLine();
                    }
                }
                finally
                {
                    // Disposes the StartType scope on every path out of the try block; a null
                    // scope is allowed and skipped.
                    if (typeScope != null)
                    {
                        typeScope.Dispose();
                    }
                }
            }

            /// <summary>
            /// Writes one field as documentation, attributes, modifiers, "name : type", an optional
            /// initializer, and its declaring type as a property. Everything from the modifiers
            /// onward runs inside the StartField scope, which the finally block disposes even if an
            /// initializer fails to render.
            /// </summary>
            public void WriteFieldDeclaration(Reflector.CodeModel.IFieldDeclaration value)
            {
                this.WriteDocumentation(value, this.formatter);
                if (this.configuration[System.String.Intern("Attributes")] == System.String.Intern("true") && value.Attributes.Count != 0)
                {
                    this.WriteCustomAttributeList(value, this.formatter);
                    this.formatter.Write(System.String.Intern(" "));
                    this.formatter.Write(System.String.Intern("]"));
                    this.formatter.WriteLine();
                }
                System.IDisposable fieldScope = this.languageWriter.StartField(value);
                try
                {
                    // Enum members get no modifiers and no type; only their name and initializer
                    // appear. IsEnumMember resolves the declaring type to decide this, and it is
                    // asked again before the type is written.
                    if (!this.IsEnumMember(value))
                    {
                        switch (value.Visibility)
                        {
                            case Reflector.CodeModel.FieldVisibility.Public:
                                this.formatter.WriteKeyword(System.String.Intern("public"));
                                break;
                            case Reflector.CodeModel.FieldVisibility.Private:
                                this.formatter.WriteKeyword(System.String.Intern("private"));
                                break;
                            case Reflector.CodeModel.FieldVisibility.PrivateScope:
                                this.formatter.WriteKeyword(System.String.Intern("/*PrivateScope*/"));
                                break;
                            case Reflector.CodeModel.FieldVisibility.Assembly:
                                this.formatter.WriteKeyword(System.String.Intern("internal"));
                                break;
                            case Reflector.CodeModel.FieldVisibility.Family:
                                this.formatter.WriteKeyword(System.String.Intern("protected"));
                                break;
                            case Reflector.CodeModel.FieldVisibility.FamilyOrAssembly:
                                this.formatter.WriteKeyword(System.String.Intern("protected internal"));
                                break;
                            case Reflector.CodeModel.FieldVisibility.FamilyAndAssembly:
                                this.formatter.WriteKeyword(System.String.Intern("internal"));
                                break;
                            default:
                                throw new System.NotSupportedException();
                        }
                        this.formatter.Write(System.String.Intern(" "));
                        // A static literal field prints "const" and a static non-literal field
                        // prints "static". A literal that is not static gets neither word.
                        if (value.Static)
                        {
                            this.formatter.WriteKeyword(value.Literal ? System.String.Intern("const") : System.String.Intern("static"));
                            this.formatter.Write(System.String.Intern(" "));
                        }
                        if (value.ReadOnly)
                        {
                            this.formatter.WriteKeyword(System.String.Intern("readonly"));
                            this.formatter.Write(System.String.Intern(" "));
                        }
                    }
                    this.WriteDeclaration(value.Name, value, this.formatter);
                    if (!this.IsEnumMember(value))
                    {
                        // The type follows a ":" keyword directly after the name, the same "name :
                        // type" form used for variables and properties.
                        this.formatter.WriteKeyword(System.String.Intern(":"));
                        this.WriteType(value.FieldType, this.formatter);
                    }
                    Reflector.CodeModel.IExpression initializer = value.Initializer;
                    if (initializer != null)
                    {
                        Reflector.CodeModel.ILiteralExpression literal = initializer as Reflector.CodeModel.ILiteralExpression;
                        // A byte-array initializer is summarised by its length instead of its
                        // contents. A 16-byte array, for example, becomes the comment " // length
                        // = 16 bytes", and no "=" is written.
                        if (literal != null && literal.Value != null && literal.Value is byte[])
                        {
                            byte[] data = (byte[])literal.Value;
                            int length = data.Length;
                            this.formatter.WriteComment(System.String.Intern(" // length = ") + length.ToString(System.Globalization.CultureInfo.InvariantCulture) + System.String.Intern(" bytes"));
                        }
                        else
                        {
                            // Any other initializer is written as "=" followed by the expression,
                            // which also reports the expression's IL offset through
                            // WriteExpression.
                            this.formatter.Write(System.String.Intern("="));
                            this.WriteExpression(initializer, this.formatter);
                        }
                    }
                    // The "as" cast yields null when the declaring type is not a type reference,
                    // and WriteDeclaringType then writes nothing.
                    this.WriteDeclaringType(value.DeclaringType as Reflector.CodeModel.ITypeReference, this.formatter);
                }
                finally
                {
                    if (fieldScope != null)
                    {
                        fieldScope.Dispose();
                    }
                }
            }

            /// <summary>
            /// Returns a weak IL-offset scope at offset 0 when the member's body has no statements
            /// or its first statement starts at some offset other than 0. It returns null when
            /// there is no body or the first statement itself starts at 0. Callers dispose the
            /// result right after writing the member's header, so offset 0 goes to the header only
            /// when no statement already begins there. For example, a first statement at offset 0
            /// gives null, and a first statement at offset 6 gives a scope at 0.
            /// </summary>
            private System.IDisposable StartBodyOffset(Reflector.CodeModel.IBlockStatement body)
            {
                if (body == null)
                {
                    return null;
                }
                bool startsAtZero = (body.Statements.Count == 0 || body.Statements[0].StartIlOffset != 0);
                if (!startsAtZero)
                {
                    return null;
                }
                return this.languageWriter.IlOffsetWeak(0);
            }

            /// <summary>
            /// Writes one method inside the StartMethod scope. It writes documentation and
            /// attributes, then a header under the StartBodyOffset scope, then the declaring type,
            /// and then, when "Method" is "true" and the type is not an interface, the body
            /// followed by a closing return word. The header holds the modifiers, the name or
            /// operator, generic arguments, parameters, the return type, explicit overrides and the
            /// constructor initializer. The methodScope is disposed in the outer finally block
            /// whatever happens inside.
            /// </summary>
            public void WriteMethodDeclaration(Reflector.CodeModel.IMethodDeclaration value)
            {
                System.IDisposable methodScope = this.languageWriter.StartMethod(value);
                try
                {
                    this.WriteDocumentation(value, this.formatter);
                    if (this.configuration[System.String.Intern("Attributes")] == System.String.Intern("true") && value.Attributes.Count != 0)
                    {
                        this.WriteCustomAttributeList(value, this.formatter);
                        this.formatter.Write(System.String.Intern(" "));
                        this.formatter.Write(System.String.Intern("]"));
                        this.formatter.WriteLine();
                    }
                    // Computed once and used twice: to choose the header's leading word and the
                    // "=>" return type, and later to choose "return;" or "return" after the body.
                    bool returnsVoid = IsType(value.ReturnType.Type, System.String.Intern("System"), System.String.Intern("Void"));
                    // The offset scope covers only the header and is disposed in the inner finally
                    // block before the body is written, so statements report their own offsets.
                    System.IDisposable offsetScope = this.StartBodyOffset(value.Body as Reflector.CodeModel.IBlockStatement);
                    try
                    {
                        this.WriteMethodAttributes(value, this.formatter);
                        // A SpecialName method whose name is in operatorNames prints as an
                        // operator. For example, op_Addition prints "operator +", op_Equality
                        // prints "operator ==", and op_True prints "true operator bool".
                        if (value.SpecialName && operatorNames.Contains(value.Name))
                        {
                            string operatorName = (string)operatorNames[value.Name];
                            if (operatorName == System.String.Intern("false") || operatorName == System.String.Intern("true"))
                            {
                                this.formatter.WriteDeclaration(operatorName, value);
                                this.formatter.Write(System.String.Intern(" "));
                                this.formatter.WriteDeclaration(System.String.Intern("operator"));
                                this.formatter.Write(System.String.Intern(" "));
                                this.formatter.WriteDeclaration(System.String.Intern("bool"));
                            }
                            else
                            {
                                this.formatter.WriteDeclaration(System.String.Intern("operator"));
                                this.formatter.Write(System.String.Intern(" "));
                                this.formatter.WriteDeclaration(operatorName, value);
                            }
                        }
                        else
                        {
                            // The return type is not spelled out before the name: void methods
                            // start with "void" and all others with "object", and the real type
                            // follows "=>" after the parameters.
                            if (returnsVoid)
                            {
                                this.formatter.WriteKeyword(System.String.Intern("void"));
                                this.formatter.Write(System.String.Intern(" "));
                            }
                            else
                            {
                                this.formatter.WriteKeyword(System.String.Intern("object"));
                                this.formatter.Write(System.String.Intern(" "));
                            }
                            // Special-name ".ctor" and ".cctor" methods are declared under the
                            // name "Main" and linked to the method. Any other name goes through
                            // WriteDeclaration, which adds "@" when the name is in the keyword
                            // list.
                            if (value.SpecialName && (value.Name == System.String.Intern(".ctor") || value.Name == System.String.Intern(".cctor")))
                            {
                                this.formatter.WriteDeclaration(System.String.Intern("Main"), value);
                            }
                            else
                            {
                                this.WriteDeclaration(value.Name, value, this.formatter);
                            }
                        }
                        // A method's own generic parameters, with their constraints, follow the
                        // name in the "[of ...]" form that WriteGenericArgumentList produces.
                        this.WriteGenericArgumentList(value.GenericArguments, this.formatter);
                        this.formatter.Write(System.String.Intern("("));
                        this.WriteParameterDeclarationList(value.Parameters, this.formatter, this.configuration);
                        // A varargs method ends its list with "...", preceded by a comma only when
                        // there are fixed parameters, so a varargs method with no fixed parameters
                        // prints "(...)".
                        if (value.CallingConvention == Reflector.CodeModel.MethodCallingConvention.VariableArguments)
                        {
                            if (value.Parameters.Count > 0)
                            {
                                this.formatter.Write(System.String.Intern(","));
                            }
                            this.formatter.Write(System.String.Intern("..."));
                        }
                        this.formatter.Write(System.String.Intern(")"));
                        // Non-void methods get "=>", then any return-type attributes when
                        // "Attributes" is "true", then "ref" for a by-reference return. WriteType
                        // writes only the element type of a reference type, so "ref" is the only
                        // sign of the by-reference return.
                        if (!returnsVoid)
                        {
                            this.formatter.WriteKeyword(System.String.Intern("=>"));
                            if (this.configuration[System.String.Intern("Attributes")] == System.String.Intern("true") && value.ReturnType.Attributes.Count != 0)
                            {
                                this.WriteCustomAttributeList(value.ReturnType, this.formatter);
                                this.formatter.Write(System.String.Intern(" "));
                            }
                            Reflector.CodeModel.IReferenceType referenceType = value.ReturnType.Type as Reflector.CodeModel.IReferenceType;
                            if (referenceType != null)
                            {
                                this.formatter.WriteKeyword(System.String.Intern("ref"));
                            }
                            this.WriteType(value.ReturnType.Type, this.formatter);
                        }
                        // Explicitly implemented methods are listed after "implements" as
                        // "DeclaringType.Method" pairs separated by a comma and two spaces.
                        if (value.Overrides.Count != 0)
                        {
                            this.formatter.Write(System.String.Intern(" "));
                            this.formatter.WriteKeyword(System.String.Intern("implements"));
                            this.formatter.Write(System.String.Intern(" "));
                            for (int i = 0; i < value.Overrides.Count; i++)
                            {
                                if (i != 0)
                                {
                                    this.formatter.Write(System.String.Intern(", "));
                                    this.formatter.Write(System.String.Intern(" "));
                                }
                                this.WriteType(value.Overrides[i].DeclaringType, this.formatter);
                                this.formatter.Write(System.String.Intern("."));
                                this.WriteMethodReference(value.Overrides[i], this.formatter);
                            }
                        }
                        // A constructor initializer is shown on its own indented line, except for
                        // a call on base with no arguments, which is left out. Calls on this, and
                        // base calls with arguments, print as the target expression, then
                        // ".this(", the arguments and ")".
                        Reflector.CodeModel.IConstructorDeclaration constructorDeclaration = value as Reflector.CodeModel.IConstructorDeclaration;
                        if (constructorDeclaration != null && constructorDeclaration.Initializer != null)
                        {
                            Reflector.CodeModel.IMethodReferenceExpression initializerMethod = constructorDeclaration.Initializer.Method as Reflector.CodeModel.IMethodReferenceExpression;
                            if (initializerMethod != null)
                            {
                                Reflector.CodeModel.IBaseReferenceExpression baseReference = initializerMethod.Target as Reflector.CodeModel.IBaseReferenceExpression;
                                // The WriteIndent and WriteOutdent around the initializer line
                                // keep the indentation balanced; the line break that ends it comes
                                // later, from the body or no-body branch.
                                if (baseReference == null || constructorDeclaration.Initializer.Arguments.Count != 0)
                                {
                                    this.formatter.WriteLine();
                                    this.formatter.WriteIndent();
                                    this.WriteExpression(initializerMethod.Target, this.formatter);
                                    this.formatter.Write(System.String.Intern("."));
                                    this.formatter.WriteKeyword(System.String.Intern("this"));
                                    this.formatter.Write(System.String.Intern("("));
                                    this.WriteExpressionList(constructorDeclaration.Initializer.Arguments, this.formatter);
                                    this.formatter.Write(System.String.Intern(")"));
                                    this.formatter.WriteOutdent();
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (offsetScope != null)
                        {
                            offsetScope.Dispose();
                        }
                    }
                    // The declaring type must be a type reference that resolves to a declaration;
                    // otherwise the cast yields null or Resolve's result is dereferenced at
                    // declaringType.Interface. Interface methods never get a body section.
                    Reflector.CodeModel.ITypeDeclaration declaringType = (value.DeclaringType as Reflector.CodeModel.ITypeReference).Resolve();
                    this.WriteDeclaringType(declaringType, this.formatter);
                    if (this.configuration[System.String.Intern("Method")] == System.String.Intern("true") && !declaringType.Interface)
                    {
                        Reflector.CodeModel.IBlockStatement body = value.Body as Reflector.CodeModel.IBlockStatement;
                        // A body section is written when the body is a block, or when RequiresBody
                        // accepts it: a non-block, non-null body on a method that is not abstract.
                        // In the second case only the indent, the outdent and the closing word
                        // appear, with no statements between them.
                        if (body != null || this.RequiresBody(value))
                        {
                            this.formatter.WriteLine();
                            this.formatter.WriteIndent();
                            if (body != null)
                            {
                                this.WriteStatement(body, this.formatter);
                            }
                            this.formatter.WriteOutdent();
                            // The closing word is written inside a StartDefinitionEnd scope so the
                            // writer can mark where the definition ends. offsetScope is reused
                            // here because the header scope was already disposed above.
                            offsetScope = this.languageWriter.StartDefinitionEnd();
                            try
                            {
                                // Void methods close with "return;" and other methods with
                                // "return", chosen only by returnsVoid and not by anything in the
                                // body.
                                if (returnsVoid)
                                {
                                    this.formatter.WriteKeyword(System.String.Intern("return;"));
                                }
                                else
                                {
                                    this.formatter.WriteKeyword(System.String.Intern("return"));
                                }
                            }
                            finally
                            {
                                if (offsetScope != null)
                                {
                                    offsetScope.Dispose();
                                }
                            }
                            this.formatter.WriteLine();
                        }
                        else
                        {
                            this.formatter.WriteLine();
                        }
                    }
                }
                finally
                {
                    if (methodScope != null)
                    {
                        methodScope.Dispose();
                    }
                }
            }

            /// <summary>
            /// Writes one property: documentation, attributes, modifiers taken from its accessors,
            /// read-only or write-only markers, "this" for the default member, then "[ Name(params)
            /// : Type". When "Method" is "true", it also writes an accessor block with a "get" part
            /// and a "set(value)" part, each inside its own StartProperty scope.
            /// </summary>
            public void WritePropertyDeclaration(Reflector.CodeModel.IPropertyDeclaration value)
            {
                // The "Attributes" setting is read once here, because property, return-type and
                // accessor attributes all depend on it.
                bool writeAttributes = (this.configuration[System.String.Intern("Attributes")] == System.String.Intern("true"));
                this.WriteDocumentation(value, this.formatter);
                if (writeAttributes && value.Attributes.Count != 0)
                {
                    this.WriteCustomAttributeList(value, this.formatter);
                    this.formatter.Write(System.String.Intern(" "));
                    this.formatter.Write(System.String.Intern("]"));
                    this.formatter.WriteLine();
                }
                Reflector.CodeModel.IMethodDeclaration getMethod = null;
                if (value.GetMethod != null)
                {
                    getMethod = value.GetMethod.Resolve();
                }
                Reflector.CodeModel.IMethodDeclaration setMethod = null;
                if (value.SetMethod != null)
                {
                    setMethod = value.SetMethod.Resolve();
                }
                // sameAttributes stays true when only one accessor exists. With both accessors
                // present, it is true only if visibility, Static, Final, Virtual, Abstract and
                // NewSlot all match.
                bool sameAttributes = true;
                if (getMethod != null && setMethod != null)
                {
                    sameAttributes = (sameAttributes && getMethod.Visibility == setMethod.Visibility);
                    sameAttributes = (sameAttributes && getMethod.Static == setMethod.Static);
                    sameAttributes = (sameAttributes && getMethod.Final == setMethod.Final);
                    sameAttributes = (sameAttributes && getMethod.Virtual == setMethod.Virtual);
                    sameAttributes = (sameAttributes && getMethod.Abstract == setMethod.Abstract);
                    sameAttributes = (sameAttributes && getMethod.NewSlot == setMethod.NewSlot);
                }
                // isAbstract is computed only in the shared-modifiers case. When the accessors
                // differ it stays false, so the accessor block is written even for an abstract
                // property.
                bool isAbstract = false;
                if (sameAttributes)
                {
                    // With shared modifiers, they are written once, taken from the getter when
                    // there is one and from the setter otherwise; the accessors then skip their
                    // own modifiers.
                    if (getMethod != null)
                    {
                        this.WriteMethodAttributes(getMethod, this.formatter);
                        isAbstract = IsAbstractMember(getMethod);
                    }
                    else if (setMethod != null)
                    {
                        this.WriteMethodAttributes(setMethod, this.formatter);
                        isAbstract = IsAbstractMember(setMethod);
                    }
                }
                // A getter without a setter adds "readonly", and a setter without a getter adds
                // "writeonly". A property with both, or with neither, gets no marker.
                if (getMethod != null && setMethod == null)
                {
                    this.formatter.WriteKeyword(System.String.Intern("readonly"));
                    this.formatter.Write(System.String.Intern(" "));
                }
                if (getMethod == null && setMethod != null)
                {
                    this.formatter.WriteKeyword(System.String.Intern("writeonly"));
                    this.formatter.Write(System.String.Intern(" "));
                }
                // The declaring type's DefaultMemberAttribute names the type's indexer. A property
                // whose name equals that attribute's single string literal argument gets "this"
                // before its name. The declaring type is cast directly to ITypeDeclaration, so any
                // other kind throws InvalidCastException here.
                Reflector.CodeModel.ICustomAttribute defaultMemberAttribute = this.FindCustomAttribute((Reflector.CodeModel.ITypeDeclaration)value.DeclaringType, System.String.Intern("System.Reflection"), System.String.Intern("DefaultMemberAttribute"));
                if (defaultMemberAttribute != null && defaultMemberAttribute.Arguments.Count == 1)
                {
                    Reflector.CodeModel.ILiteralExpression literal = defaultMemberAttribute.Arguments[0] as Reflector.CodeModel.ILiteralExpression;
                    if (literal != null && literal.Value is string)
                    {
                        string defaultMemberName = (string)literal.Value;
                        if (defaultMemberName == value.Name)
                        {
                            this.formatter.WriteKeyword(System.String.Intern("this"));
                            this.formatter.Write(System.String.Intern(" "));
                        }
                    }
                }
                this.formatter.WriteKeyword(System.String.Intern("["));
                this.formatter.Write(System.String.Intern(" "));
                this.WriteDeclaration(value.Name, value, this.formatter);
                Reflector.CodeModel.IParameterDeclarationCollection parameters = value.Parameters;
                // Only indexed properties get a parenthesised parameter list; an ordinary property
                // prints just its name before the ":".
                if (parameters.Count > 0)
                {
                    this.formatter.Write(System.String.Intern("("));
                    this.WriteParameterDeclarationList(value.Parameters, this.formatter, this.configuration);
                    this.formatter.Write(System.String.Intern(")"));
                }
                this.formatter.WriteKeyword(System.String.Intern(":"));
                if (getMethod != null)
                {
                    // Attributes on the getter's return value are placed between ":" and the
                    // property type; a setter-only property never shows return-type attributes.
                    if (writeAttributes && getMethod.ReturnType.Attributes.Count != 0)
                    {
                        this.WriteCustomAttributeList(getMethod.ReturnType, this.formatter);
                        this.formatter.Write(System.String.Intern(" "));
                    }
                }
                this.WriteType(value.PropertyType, this.formatter);
                if (this.configuration[System.String.Intern("Method")] == System.String.Intern("true"))
                {
                    this.formatter.WriteLine();
                    // An abstract property ends after its header line with no accessor block.
                    // isAbstract is true only when the accessors share modifiers and the shared
                    // one is a virtual abstract member of a non-interface type.
                    if (!isAbstract)
                    {
                        this.formatter.WriteIndent();
                        if (getMethod != null)
                        {
                            if (writeAttributes && getMethod.Attributes.Count != 0)
                            {
                                this.WriteCustomAttributeList(getMethod, this.formatter);
                                this.formatter.Write(System.String.Intern(" "));
                                this.formatter.Write(System.String.Intern("]"));
                                this.formatter.WriteLine();
                            }
                            // When the accessors differ, each one writes its own modifiers in
                            // front of its keyword.
                            if (!sameAttributes)
                            {
                                this.WriteMethodAttributes(getMethod, this.formatter);
                            }
                            // Each accessor runs in its own StartProperty scope. Inside it,
                            // StartBodyOffset covers just the accessor keyword, so the keyword
                            // takes offset 0 unless the first statement of the accessor's body
                            // starts there.
                            System.IDisposable accessorScope = this.languageWriter.StartProperty(getMethod);
                            try
                            {
                                System.IDisposable offsetScope = this.StartBodyOffset(getMethod.Body as Reflector.CodeModel.IBlockStatement);
                                try
                                {
                                    this.formatter.WriteKeyword(System.String.Intern("get"));
                                }
                                finally
                                {
                                    if (offsetScope != null)
                                    {
                                        offsetScope.Dispose();
                                    }
                                }
                                this.formatter.WriteLine();
                                // An accessor without a block body shows only its keyword line. An
                                // accessor with one shows its indented statements, then a "}"
                                // written inside a StartDefinitionEnd scope.
                                Reflector.CodeModel.IBlockStatement getBody = getMethod.Body as Reflector.CodeModel.IBlockStatement;
                                if (getBody != null)
                                {
                                    this.formatter.WriteIndent();
                                    this.WriteStatement(getBody, this.formatter);
                                    this.formatter.WriteOutdent();
                                    offsetScope = this.languageWriter.StartDefinitionEnd();
                                    try
                                    {
                                        this.formatter.WriteKeyword(System.String.Intern("}"));
                                    }
                                    finally
                                    {
                                        if (offsetScope != null)
                                        {
                                            offsetScope.Dispose();
                                        }
                                    }
                                    this.formatter.WriteLine();
                                }
                            }
                            finally
                            {
                                if (accessorScope != null)
                                {
                                    accessorScope.Dispose();
                                }
                            }
                        }
                        if (setMethod != null)
                        {
                            if (writeAttributes && setMethod.Attributes.Count != 0)
                            {
                                this.WriteCustomAttributeList(setMethod, this.formatter);
                                this.formatter.Write(System.String.Intern(" "));
                                this.formatter.Write(System.String.Intern("]"));
                                this.formatter.WriteLine();
                            }
                            if (!sameAttributes)
                            {
                                this.WriteMethodAttributes(setMethod, this.formatter);
                            }
                            System.IDisposable accessorScope = this.languageWriter.StartProperty(setMethod);
                            try
                            {
                                System.IDisposable offsetScope = this.StartBodyOffset(setMethod.Body as Reflector.CodeModel.IBlockStatement);
                                try
                                {
                                    this.formatter.WriteKeyword(System.String.Intern("set"));
                                    this.formatter.Write(System.String.Intern("("));
                                    // The value parameter is taken as the last parameter, because
                                    // an indexer setter receives the index parameters first; for a
                                    // setter (int i, T value), Count - 1 picks value. The setter
                                    // must have at least one parameter.
                                    this.WriteParameterDeclaration(setMethod.Parameters[setMethod.Parameters.Count - 1], this.formatter, this.configuration);
                                    this.formatter.Write(System.String.Intern(")"));
                                }
                                finally
                                {
                                    if (offsetScope != null)
                                    {
                                        offsetScope.Dispose();
                                    }
                                }
                                this.formatter.WriteLine();
                                Reflector.CodeModel.IBlockStatement setBody = setMethod.Body as Reflector.CodeModel.IBlockStatement;
                                if (setBody != null)
                                {
                                    this.formatter.WriteIndent();
                                    this.WriteStatement(setBody, this.formatter);
                                    this.formatter.WriteOutdent();
                                    offsetScope = this.languageWriter.StartDefinitionEnd();
                                    try
                                    {
                                        this.formatter.WriteKeyword(System.String.Intern("}"));
                                    }
                                    finally
                                    {
                                        if (offsetScope != null)
                                        {
                                            offsetScope.Dispose();
                                        }
                                    }
                                    this.formatter.WriteLine();
                                }
                            }
                            finally
                            {
                                if (accessorScope != null)
                                {
                                    accessorScope.Dispose();
                                }
                            }
                        }
                        // Closes the accessor indent with "]". The trailing line break is written
                        // only when at least one accessor had a block body.
                        this.formatter.WriteOutdent();
                        this.formatter.WriteKeyword(System.String.Intern("]"));
                        if ((getMethod != null && getMethod.Body is Reflector.CodeModel.IBlockStatement) || (setMethod != null && setMethod.Body is Reflector.CodeModel.IBlockStatement))
                        {
                            this.formatter.WriteLine();
                        }
                    }
                }
                // The declaring type property is written whether or not the accessor block was.
                this.WriteDeclaringType(value.DeclaringType as Reflector.CodeModel.ITypeReference, this.formatter);
            }

            /// <summary>
            /// Writes one event: documentation and attributes, attributes of its backing field,
            /// then modifiers, the "event" keyword, "name : type", and, when the event is not
            /// field-like and has accessor bodies, an add, remove and raise block.
            /// </summary>
            public void WriteEventDeclaration(Reflector.CodeModel.IEventDeclaration value)
            {
                if (value == null)
                {
                    // A null event throws before any output, with "eventDeclaration" as the
                    // reported parameter name.
                    throw new System.ArgumentNullException(System.String.Intern("eventDeclaration"));
                }
                this.WriteDocumentation(value, this.formatter);
                if (this.configuration[System.String.Intern("Attributes")] == System.String.Intern("true") && value.Attributes.Count != 0)
                {
                    this.WriteCustomAttributeList(value, this.formatter);
                    this.formatter.Write(System.String.Intern(" "));
                    this.formatter.Write(System.String.Intern("]"));
                    this.formatter.WriteLine();
                }
                // GetEventField returns the backing field only for a field-like event whose add
                // and remove accessors combine and remove on the same field. The field's own
                // attributes are then written with the "field:" target.
                Reflector.CodeModel.IFieldReference eventField = GetEventField(value);
                if (eventField != null)
                {
                    Reflector.CodeModel.IFieldDeclaration fieldDeclaration = eventField.Resolve();
                    if (fieldDeclaration != null && this.configuration[System.String.Intern("Attributes")] == System.String.Intern("true") && fieldDeclaration.Attributes.Count != 0)
                    {
                        this.WriteCustomAttributeList(fieldDeclaration, this.formatter, System.String.Intern("field:"));
                        this.formatter.Write(System.String.Intern(" "));
                        this.formatter.Write(System.String.Intern("]"));
                        this.formatter.WriteLine();
                    }
                }
                Reflector.CodeModel.IMethodDeclaration addMethod = MemberNameFormatter.GetAddMethod(value);
                Reflector.CodeModel.IMethodDeclaration removeMethod = MemberNameFormatter.GetRemoveMethod(value);
                Reflector.CodeModel.IMethodDeclaration invokeMethod = MemberNameFormatter.GetInvokeMethod(value);
                // The declaring type must be a type reference that resolves. Interface events get
                // no visibility keyword, just as WriteMethodAttributes writes no modifiers for
                // interface members.
                Reflector.CodeModel.ITypeDeclaration declaringType = (value.DeclaringType as Reflector.CodeModel.ITypeReference).Resolve();
                if (!declaringType.Interface)
                {
                    // The event's visibility is taken from MemberNameFormatter.GetVisibility.
                    // FamilyAndAssembly prints "internal", and any other unlisted value throws
                    // NotSupportedException.
                    switch (MemberNameFormatter.GetVisibility(value))
                    {
                        case Reflector.CodeModel.MethodVisibility.Public:
                            this.formatter.WriteKeyword(System.String.Intern("public"));
                            break;
                        case Reflector.CodeModel.MethodVisibility.Private:
                            this.formatter.WriteKeyword(System.String.Intern("private"));
                            break;
                        case Reflector.CodeModel.MethodVisibility.PrivateScope:
                            this.formatter.WriteKeyword(System.String.Intern("/*PrivateScope*/"));
                            break;
                        case Reflector.CodeModel.MethodVisibility.Family:
                            this.formatter.WriteKeyword(System.String.Intern("protected"));
                            break;
                        case Reflector.CodeModel.MethodVisibility.Assembly:
                            this.formatter.WriteKeyword(System.String.Intern("internal"));
                            break;
                        case Reflector.CodeModel.MethodVisibility.FamilyOrAssembly:
                            this.formatter.WriteKeyword(System.String.Intern("protected internal"));
                            break;
                        case Reflector.CodeModel.MethodVisibility.FamilyAndAssembly:
                            this.formatter.WriteKeyword(System.String.Intern("internal"));
                            break;
                        default:
                            throw new System.NotSupportedException();
                    }
                    this.formatter.Write(System.String.Intern(" "));
                }
                if (MemberNameFormatter.IsStatic(value))
                {
                    this.formatter.WriteKeyword(System.String.Intern("static"));
                    this.formatter.Write(System.String.Intern(" "));
                }
                // && binds more tightly than ||, so this holds when there is no backing field and
                // an add accessor exists, or whenever a remove or raise accessor exists. The
                // "event" keyword below is written in every case.
                if (eventField == null && addMethod != null || (removeMethod != null || invokeMethod != null))
                {
                    this.formatter.WriteKeyword(System.String.Intern("event"));
                    this.formatter.Write(System.String.Intern(" "));
                }
                this.formatter.WriteKeyword(System.String.Intern("event"));
                this.formatter.Write(System.String.Intern(" "));
                this.WriteDeclaration(value.Name, value, this.formatter);
                this.formatter.WriteKeyword(System.String.Intern(":"));
                this.WriteType(value.EventType, this.formatter);
                // hasBodies is true when any of the three accessors has a block body. The accessor
                // block is written only for events that are not field-like, so a field-like event
                // stays on one line.
                bool hasBodies = (addMethod != null && addMethod.Body is Reflector.CodeModel.IBlockStatement || (removeMethod != null && removeMethod.Body is Reflector.CodeModel.IBlockStatement || (invokeMethod != null && invokeMethod.Body is Reflector.CodeModel.IBlockStatement)));
                if (hasBodies && eventField == null)
                {
                    if (hasBodies)
                    {
                        this.formatter.WriteLine();
                        this.formatter.WriteIndent();
                        if (addMethod != null && addMethod.Body is Reflector.CodeModel.IBlockStatement)
                        {
                            // Each accessor is written inside its own StartEvent scope, and its
                            // closing "}" inside a StartDefinitionEnd scope, mirroring the
                            // property accessors.
                            System.IDisposable accessorScope = this.languageWriter.StartEvent(addMethod);
                            try
                            {
                                this.formatter.WriteKeyword(System.String.Intern("add"));
                                this.formatter.Write(System.String.Intern("("));
                                // add and remove show only their first parameter, the handler
                                // being added or removed; the accessor must have at least one
                                // parameter.
                                this.WriteParameterDeclaration(addMethod.Parameters[0], this.formatter, this.configuration);
                                this.formatter.Write(System.String.Intern(")"));
                                this.formatter.WriteLine();
                                this.formatter.WriteIndent();
                                this.WriteStatement((Reflector.CodeModel.IBlockStatement)addMethod.Body, this.formatter);
                                this.formatter.WriteOutdent();
                                System.IDisposable endScope = this.languageWriter.StartDefinitionEnd();
                                try
                                {
                                    this.formatter.WriteKeyword(System.String.Intern("}"));
                                }
                                finally
                                {
                                    if (endScope != null)
                                    {
                                        endScope.Dispose();
                                    }
                                }
                                this.formatter.WriteLine();
                            }
                            finally
                            {
                                if (accessorScope != null)
                                {
                                    accessorScope.Dispose();
                                }
                            }
                        }
                        if (removeMethod != null && removeMethod.Body is Reflector.CodeModel.IBlockStatement)
                        {
                            System.IDisposable accessorScope = this.languageWriter.StartEvent(removeMethod);
                            try
                            {
                                this.formatter.WriteKeyword(System.String.Intern("remove"));
                                this.formatter.Write(System.String.Intern("("));
                                this.WriteParameterDeclaration(removeMethod.Parameters[0], this.formatter, this.configuration);
                                this.formatter.Write(System.String.Intern(")"));
                                this.formatter.WriteLine();
                                this.formatter.WriteIndent();
                                this.WriteStatement((Reflector.CodeModel.IBlockStatement)removeMethod.Body, this.formatter);
                                this.formatter.WriteOutdent();
                                System.IDisposable endScope = this.languageWriter.StartDefinitionEnd();
                                try
                                {
                                    this.formatter.WriteKeyword(System.String.Intern("}"));
                                }
                                finally
                                {
                                    if (endScope != null)
                                    {
                                        endScope.Dispose();
                                    }
                                }
                                this.formatter.WriteLine();
                            }
                            finally
                            {
                                if (accessorScope != null)
                                {
                                    accessorScope.Dispose();
                                }
                            }
                        }
                        if (invokeMethod != null && invokeMethod.Body is Reflector.CodeModel.IBlockStatement)
                        {
                            System.IDisposable accessorScope = this.languageWriter.StartEvent(invokeMethod);
                            try
                            {
                                this.formatter.WriteKeyword(System.String.Intern("raise"));
                                this.formatter.Write(System.String.Intern("("));
                                // raise shows its full parameter list, since it forwards every
                                // argument of the event invocation.
                                this.WriteParameterDeclarationList(invokeMethod.Parameters, this.formatter, this.configuration);
                                this.formatter.Write(System.String.Intern(")"));
                                this.formatter.WriteLine();
                                this.formatter.WriteIndent();
                                this.WriteStatement((Reflector.CodeModel.IBlockStatement)invokeMethod.Body, this.formatter);
                                this.formatter.WriteOutdent();
                                System.IDisposable endScope = this.languageWriter.StartDefinitionEnd();
                                try
                                {
                                    this.formatter.WriteKeyword(System.String.Intern("}"));
                                }
                                finally
                                {
                                    if (endScope != null)
                                    {
                                        endScope.Dispose();
                                    }
                                }
                                this.formatter.WriteLine();
                            }
                            finally
                            {
                                if (accessorScope != null)
                                {
                                    accessorScope.Dispose();
                                }
                            }
                        }
                        // Closes the accessor indent with "]". No line break follows here; the
                        // caller's WriteLine ends the line.
                        this.formatter.WriteOutdent();
                        this.formatter.WriteKeyword(System.String.Intern("]"));
                    }
                }
                this.WriteDeclaringType(value.DeclaringType as Reflector.CodeModel.ITypeReference, this.formatter);
            }

            /// <summary>
            /// Writes any code-model type by testing its interfaces in a fixed order; a kind
            /// matching none of them throws NotSupportedException. Type references go to
            /// WriteTypeReference with their full name as the description. Every other branch
            /// recurses into its element or component types.
            /// </summary>
            private void WriteType(Reflector.CodeModel.IType type, Reflector.CodeModel.IFormatter formatter)
            {
                Reflector.CodeModel.ITypeReference typeReference = type as Reflector.CodeModel.ITypeReference;
                if (typeReference != null)
                {
                    this.WriteTypeReference(typeReference, formatter, this.GetTypeReferenceDescription(typeReference), typeReference);
                    return;
                }
                Reflector.CodeModel.IArrayType arrayType = type as Reflector.CodeModel.IArrayType;
                if (arrayType != null)
                {
                    // An array prints its element type, then one bracketed slot per dimension
                    // separated by commas. A dimension with a known bound prints "lower to upper",
                    // where -1 means that side is unknown and prints nothing. For example, an
                    // int[,] with unknown bounds prints "Int32[,]", and a single dimension 0..9
                    // prints "[0 to 9]".
                    this.WriteType(arrayType.ElementType, formatter);
                    formatter.Write(System.String.Intern("["));
                    Reflector.CodeModel.IArrayDimensionCollection dimensions = arrayType.Dimensions;
                    for (int i = 0; i < dimensions.Count; i++)
                    {
                        if (i != 0)
                        {
                            formatter.Write(System.String.Intern(","));
                        }
                        if (dimensions[i].LowerBound != -1 || dimensions[i].UpperBound != -1)
                        {
                            formatter.Write((dimensions[i].LowerBound == -1) ? System.String.Intern("") : dimensions[i].LowerBound.ToString(System.Globalization.CultureInfo.InvariantCulture));
                            formatter.Write(System.String.Intern(" "));
                            formatter.WriteKeyword(System.String.Intern("to"));
                            formatter.Write(System.String.Intern(" "));
                            formatter.Write((dimensions[i].UpperBound == -1) ? System.String.Intern("") : dimensions[i].UpperBound.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        }
                    }
                    formatter.Write(System.String.Intern("]"));
                    return;
                }
                Reflector.CodeModel.IPointerType pointerType = type as Reflector.CodeModel.IPointerType;
                if (pointerType != null)
                {
                    // Pointers print their element type followed by "*".
                    this.WriteType(pointerType.ElementType, formatter);
                    formatter.Write(System.String.Intern("*"));
                    return;
                }
                Reflector.CodeModel.IReferenceType referenceType = type as Reflector.CodeModel.IReferenceType;
                if (referenceType != null)
                {
                    // A by-reference type prints only its element type; callers such as
                    // WriteParameterDeclaration and WriteMethodDeclaration add the "ref" keyword
                    // themselves.
                    this.WriteType(referenceType.ElementType, formatter);
                    return;
                }
                Reflector.CodeModel.IOptionalModifier optionalModifier = type as Reflector.CodeModel.IOptionalModifier;
                if (optionalModifier != null)
                {
                    // Custom modifiers print after the type they modify, as "modopt(Type)" or
                    // "modreq(Type)".
                    this.WriteType(optionalModifier.ElementType, formatter);
                    formatter.Write(System.String.Intern(" "));
                    formatter.WriteKeyword(System.String.Intern("modopt"));
                    formatter.Write(System.String.Intern("("));
                    this.WriteType(optionalModifier.Modifier, formatter);
                    formatter.Write(System.String.Intern(")"));
                    return;
                }
                Reflector.CodeModel.IRequiredModifier requiredModifier = type as Reflector.CodeModel.IRequiredModifier;
                if (requiredModifier != null)
                {
                    this.WriteType(requiredModifier.ElementType, formatter);
                    formatter.Write(System.String.Intern(" "));
                    formatter.WriteKeyword(System.String.Intern("modreq"));
                    formatter.Write(System.String.Intern("("));
                    this.WriteType(requiredModifier.Modifier, formatter);
                    formatter.Write(System.String.Intern(")"));
                    return;
                }
                Reflector.CodeModel.IFunctionPointer functionPointer = type as Reflector.CodeModel.IFunctionPointer;
                if (functionPointer != null)
                {
                    // A function pointer prints its return type, then "function(*", then the
                    // parameter types separated by bare commas, then ")".
                    this.WriteType(functionPointer.ReturnType.Type, formatter);
                    formatter.Write(System.String.Intern(" "));
                    formatter.WriteKeyword(System.String.Intern("function"));
                    formatter.Write(System.String.Intern("("));
                    formatter.Write(System.String.Intern("*"));
                    for (int i = 0; i < functionPointer.Parameters.Count; i++)
                    {
                        if (i != 0)
                        {
                            formatter.Write(System.String.Intern(","));
                        }
                        this.WriteType(functionPointer.Parameters[i].ParameterType, formatter);
                    }
                    formatter.Write(System.String.Intern(")"));
                    return;
                }
                Reflector.CodeModel.IGenericParameter genericParameter = type as Reflector.CodeModel.IGenericParameter;
                if (genericParameter != null)
                {
                    // A generic parameter is written as a declaration by its name alone, with no
                    // link target.
                    formatter.WriteDeclaration(genericParameter.Name);
                    return;
                }
                Reflector.CodeModel.IGenericArgument genericArgument = type as Reflector.CodeModel.IGenericArgument;
                if (genericArgument != null)
                {
                    // A generic argument is resolved first. If it resolves to a generic parameter,
                    // it is written as a reference whose description is the name plus "_", e.g. T
                    // shows the description "T_". Otherwise the resolved type is written
                    // recursively.
                    Reflector.CodeModel.IType resolvedType = genericArgument.Resolve();
                    Reflector.CodeModel.IGenericParameter resolvedParameter = resolvedType as Reflector.CodeModel.IGenericParameter;
                    if (resolvedParameter != null)
                    {
                        string description = resolvedParameter.Name + System.String.Intern("_");
                        formatter.WriteReference(resolvedParameter.Name, description, null);
                        return;
                    }
                    this.WriteType(resolvedType, formatter);
                    return;
                }
                throw new System.NotSupportedException();
            }

            /// <summary>
            /// Writes parameters separated by bare commas. A parameter with a null type is still
            /// written, showing "...", unless it is the last one, in which case both it and its
            /// comma are skipped. The configuration is passed through so that description
            /// rendering, which passes null, leaves out parameter attributes.
            /// </summary>
            private void WriteParameterDeclarationList(Reflector.CodeModel.IParameterDeclarationCollection parameters, Reflector.CodeModel.IFormatter formatter, Reflector.CodeModel.ILanguageWriterConfiguration configuration)
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    Reflector.CodeModel.IParameterDeclaration parameter = parameters[i];
                    Reflector.CodeModel.IType parameterType = parameter.ParameterType;
                    if (parameterType != null || i + 1 != parameters.Count)
                    {
                        if (i != 0)
                        {
                            formatter.Write(System.String.Intern(","));
                        }
                        this.WriteParameterDeclaration(parameter, formatter, configuration);
                    }
                }
            }

            /// <summary>
            /// Writes one parameter: its remaining attributes, then "ref", "out" and "params" as
            /// they apply, then "name:" and the type, then an optional "=" default value taken from
            /// DefaultParameterValueAttribute.
            /// </summary>
            private void WriteParameterDeclaration(Reflector.CodeModel.IParameterDeclaration value, Reflector.CodeModel.IFormatter formatter, Reflector.CodeModel.ILanguageWriterConfiguration configuration)
            {
                // The attributes are copied into a new list so that Out and ParamArray can be
                // removed for printing without changing the parameter's own collection.
                System.Collections.ArrayList attributes = new System.Collections.ArrayList();
                attributes.AddRange(value.Attributes);
                // The loop runs backwards so RemoveAt does not shift elements that are still to be
                // visited. It drops OutAttribute only when it comes from an assembly named exactly
                // "System".
                for (int i = attributes.Count - 1; i >= 0; i--)
                {
                    Reflector.CodeModel.ICustomAttribute attribute = (Reflector.CodeModel.ICustomAttribute)attributes[i];
                    if (IsType(attribute.Constructor.DeclaringType, System.String.Intern("System.Runtime.InteropServices"), System.String.Intern("OutAttribute"), System.String.Intern("System")))
                    {
                        attributes.RemoveAt(i);
                    }
                }
                // FindCustomAttribute also tries an assembly named "system"; the attribute it
                // finds decides whether "out" is written, and Remove does nothing when the loop
                // already dropped it.
                Reflector.CodeModel.ICustomAttribute outAttribute = this.FindCustomAttribute(value, System.String.Intern("System.Runtime.InteropServices"), System.String.Intern("OutAttribute"));
                if (outAttribute != null)
                {
                    attributes.Remove(outAttribute);
                }
                // A ParamArrayAttribute is likewise kept out of the printed list and turned into
                // the "params" keyword.
                Reflector.CodeModel.ICustomAttribute paramArrayAttribute = this.FindCustomAttribute(value, System.String.Intern("System"), System.String.Intern("ParamArrayAttribute"));
                if (paramArrayAttribute != null)
                {
                    attributes.Remove(paramArrayAttribute);
                }
                // A null configuration, as passed while building descriptions, suppresses
                // parameter attributes. So does a setting other than "true", or an empty list
                // after the removals. Remaining attributes print in one bracket, separated by bare
                // commas, followed by a space.
                if (configuration != null && configuration[System.String.Intern("Attributes")] == System.String.Intern("true") && attributes.Count != 0)
                {
                    formatter.Write(System.String.Intern("["));
                    for (int i = 0; i < attributes.Count; i++)
                    {
                        if (i != 0)
                        {
                            formatter.Write(System.String.Intern(","));
                        }
                        Reflector.CodeModel.ICustomAttribute attribute = (Reflector.CodeModel.ICustomAttribute)attributes[i];
                        this.WriteCustomAttribute(attribute, formatter);
                    }
                    formatter.Write(System.String.Intern("]"));
                    formatter.Write(System.String.Intern(" "));
                }
                Reflector.CodeModel.IType parameterType = value.ParameterType;
                Reflector.CodeModel.IPointerType pointerType = parameterType as Reflector.CodeModel.IPointerType;
                // By-ref and pointer types get the direction keyword "ref"; a parameter passed by
                // value gets none.
                if (parameterType != null)
                {
                    Reflector.CodeModel.IReferenceType referenceType = parameterType as Reflector.CodeModel.IReferenceType;
                    if (referenceType != null || pointerType != null)
                    {
                        formatter.WriteKeyword(System.String.Intern("ref"));
                        formatter.Write(System.String.Intern(" "));
                    }
                }
                // An OutAttribute adds "out" after the keyword above.
                if (outAttribute != null)
                {
                    formatter.WriteKeyword(System.String.Intern("out"));
                    formatter.Write(System.String.Intern(" "));
                }
                if (paramArrayAttribute != null)
                {
                    formatter.WriteKeyword(System.String.Intern("params"));
                    formatter.Write(System.String.Intern(" "));
                }
                // A parameter with no name, or an empty one, shows only its type, with no "name:"
                // prefix.
                if (value.Name != null && value.Name.Length > 0)
                {
                    this.WriteDeclaration(value.Name, formatter);
                    formatter.WriteKeyword(System.String.Intern(":"));
                }
                // For a pointer parameter only the element type is written, since "ref" was
                // already written for it. A parameter with no type prints "...".
                if (pointerType != null)
                {
                    this.WriteType(pointerType.ElementType, formatter);
                }
                else if (parameterType != null)
                {
                    this.WriteType(parameterType, formatter);
                }
                else
                {
                    formatter.Write(System.String.Intern("..."));
                }
                // A default value exists only when DefaultParameterValueAttribute has exactly one
                // argument and that argument is a literal.
                Reflector.CodeModel.IExpression defaultValue = this.GetDefaultParameterValue(value);
                if (defaultValue != null)
                {
                    formatter.Write(System.String.Intern("="));
                    Reflector.CodeModel.ILiteralExpression literal = defaultValue as Reflector.CodeModel.ILiteralExpression;
                    // A null default is shown as the parameter type in parentheses with spaces,
                    // e.g. "( String ) ", and the method returns without writing an expression.
                    if (literal != null && literal.Value == null)
                    {
                        formatter.Write(System.String.Intern("( "));
                        this.WriteType(value.ParameterType, formatter);
                        formatter.Write(System.String.Intern(" ) "));
                        return;
                    }
                    this.WriteExpression(defaultValue, formatter);
                }
            }

            /// <summary>
            /// Writes one attribute use as its short name, linked to the constructor, followed by
            /// its arguments in parentheses when there are any. The constructor's declaring type
            /// must be a type reference, because its Name is read without a null check.
            /// </summary>
            private void WriteCustomAttribute(Reflector.CodeModel.ICustomAttribute customAttribute, Reflector.CodeModel.IFormatter formatter)
            {
                Reflector.CodeModel.ITypeReference attributeType = customAttribute.Constructor.DeclaringType as Reflector.CodeModel.ITypeReference;
                string name = attributeType.Name;
                // With useFullTypeNames set, the name is the full name with every dot removed, so
                // an attribute named A in namespace N.M becomes "NMA" before the suffix is
                // trimmed.
                if (this.useFullTypeNames)
                {
                    name = MemberNameFormatter.GetFullName(attributeType).Replace(System.String.Intern("."), System.String.Intern(""));
                }
                // A trailing "Attribute", 9 characters, is cut off, so "ObsoleteAttribute" prints
                // "Obsolete". A type named exactly "Attribute" ends with an empty name.
                if (name.EndsWith(System.String.Intern("Attribute")))
                {
                    name = name.Substring(0, name.Length - 9);
                }
                // The link goes to the constructor, with GetMethodReferenceDescription as hover
                // text, and WriteReference adds "@" when the trimmed name is in the keyword list.
                this.WriteReference(name, this.GetMethodReferenceDescription(customAttribute.Constructor), customAttribute.Constructor, formatter);
                Reflector.CodeModel.IExpressionCollection arguments = customAttribute.Arguments;
                if (arguments.Count != 0)
                {
                    formatter.Write(System.String.Intern("("));
                    for (int i = 0; i < arguments.Count; i++)
                    {
                        if (i != 0)
                        {
                            formatter.Write(System.String.Intern(","));
                        }
                        this.WriteExpression(arguments[i], formatter);
                    }
                    formatter.Write(System.String.Intern(")"));
                }
            }

            /// <summary>
            /// Convenience overload that writes the list with no target keyword.
            /// </summary>
            private void WriteCustomAttributeList(Reflector.CodeModel.ICustomAttributeProvider provider, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteCustomAttributeList(provider, formatter, null);
            }

            /// <summary>
            /// Assemblies and modules get one bracket per attribute, each starting with the target
            /// keyword, with a line break between brackets but none after the last. Every other
            /// provider gets a single bracket: the optional target, then the attributes separated
            /// by ", ". For example, two attributes on a method print "[A, B]".
            /// </summary>
            private void WriteCustomAttributeList(Reflector.CodeModel.ICustomAttributeProvider provider, Reflector.CodeModel.IFormatter formatter, string target)
            {
                if (provider is Reflector.CodeModel.IAssembly || provider is Reflector.CodeModel.IModule)
                {
                    for (int i = 0; i < provider.Attributes.Count; i++)
                    {
                        formatter.Write(System.String.Intern("["));
                        formatter.WriteKeyword(target);
                        formatter.Write(System.String.Intern(" "));
                        this.WriteCustomAttribute(provider.Attributes[i], formatter);
                        formatter.Write(System.String.Intern("]"));
                        if (i != provider.Attributes.Count - 1)
                        {
                            formatter.WriteLine();
                        }
                    }
                    return;
                }
                formatter.Write(System.String.Intern("["));
                if (target != null)
                {
                    formatter.WriteKeyword(target);
                    formatter.Write(System.String.Intern(" "));
                }
                for (int i = 0; i < provider.Attributes.Count; i++)
                {
                    if (i != 0)
                    {
                        formatter.Write(System.String.Intern(", "));
                    }
                    this.WriteCustomAttribute(provider.Attributes[i], formatter);
                }
                formatter.Write(System.String.Intern("]"));
            }

            /// <summary>
            /// Writes nothing for an empty collection. Otherwise it writes "[of " and the arguments
            /// separated by bare commas, each with its variance word and constraints, and then "]".
            /// For example, a parameter T constrained to class and IDisposable prints
            /// "T:{class,IDisposable}".
            /// </summary>
            private void WriteGenericArgumentList(System.Collections.ICollection arguments, Reflector.CodeModel.IFormatter formatter)
            {
                if (arguments.Count > 0)
                {
                    formatter.Write(System.String.Intern("["));
                    formatter.WriteKeyword(System.String.Intern("of"));
                    formatter.Write(System.String.Intern(" "));
                    int index = 0;
                    foreach (Reflector.CodeModel.IType argument in arguments)
                    {
                        if (index != 0)
                        {
                            formatter.Write(System.String.Intern(","));
                        }
                        Reflector.CodeModel.IGenericParameter genericParameter = argument as Reflector.CodeModel.IGenericParameter;
                        if (genericParameter != null)
                        {
                            // Variance is written directly before the type with no space: a
                            // covariant T prints "outT" and a contravariant one prints "inT".
                            switch (genericParameter.Variance)
                            {
                                case Reflector.CodeModel.GenericParameterVariance.Covariant:
                                    formatter.Write(System.String.Intern("out"));
                                    break;
                                case Reflector.CodeModel.GenericParameterVariance.Contravariant:
                                    formatter.Write(System.String.Intern("in"));
                                    break;
                            }
                        }
                        this.WriteType(argument, formatter);
                        Reflector.CodeModel.IGenericParameter constrainedParameter = argument as Reflector.CodeModel.IGenericParameter;
                        if (constrainedParameter != null && constrainedParameter.Constraints.Count > 0)
                        {
                            // Constraints are filtered in list order. System.Object is always
                            // dropped. Once a value-type constraint has been seen, later
                            // default-constructor and System.ValueType constraints are dropped as
                            // well, because a struct constraint already implies both. For example,
                            // [struct, new(), ValueType] keeps only struct and prints "T:struct",
                            // while a new() listed before struct is kept.
                            bool isValueType = false;
                            System.Collections.ArrayList constraints = new System.Collections.ArrayList();
                            foreach (Reflector.CodeModel.IType constraint in constrainedParameter.Constraints)
                            {
                                if (constraint is Reflector.CodeModel.IValueTypeConstraint)
                                {
                                    isValueType = true;
                                }
                                if (!isValueType || (!(constraint is Reflector.CodeModel.IDefaultConstructorConstraint) && !IsType(constraint, System.String.Intern("System"), System.String.Intern("ValueType"))))
                                {
                                    if (!IsType(constraint, System.String.Intern("System"), System.String.Intern("Object")))
                                    {
                                        constraints.Add(constraint);
                                    }
                                }
                            }
                            // A single constraint prints after ":" alone; two or more are wrapped
                            // in braces and separated by bare commas.
                            if (constraints.Count > 0)
                            {
                                formatter.WriteKeyword(System.String.Intern(":"));
                                if (constraints.Count > 1)
                                {
                                    formatter.Write(System.String.Intern("{"));
                                }
                                for (int i = 0; i < constraints.Count; i++)
                                {
                                    if (i != 0)
                                    {
                                        formatter.Write(System.String.Intern(","));
                                    }
                                    Reflector.CodeModel.IType constraint = (Reflector.CodeModel.IType)constraints[i];
                                    this.WriteGenericParameterConstraint(constraint, formatter);
                                }
                                if (constraints.Count > 1)
                                {
                                    formatter.Write(System.String.Intern("}"));
                                }
                            }
                        }
                        index++;
                    }
                    formatter.Write(System.String.Intern("]"));
                }
            }

            /// <summary>
            /// Special constraints print as the keywords new, class and struct; any other
            /// constraint is a type and goes through WriteType.
            /// </summary>
            private void WriteGenericParameterConstraint(Reflector.CodeModel.IType constraint, Reflector.CodeModel.IFormatter formatter)
            {
                Reflector.CodeModel.IDefaultConstructorConstraint defaultConstructorConstraint = constraint as Reflector.CodeModel.IDefaultConstructorConstraint;
                if (defaultConstructorConstraint != null)
                {
                    formatter.WriteKeyword(System.String.Intern("new"));
                    return;
                }
                Reflector.CodeModel.IReferenceTypeConstraint referenceTypeConstraint = constraint as Reflector.CodeModel.IReferenceTypeConstraint;
                if (referenceTypeConstraint != null)
                {
                    formatter.WriteKeyword(System.String.Intern("class"));
                    return;
                }
                Reflector.CodeModel.IValueTypeConstraint valueTypeConstraint = constraint as Reflector.CodeModel.IValueTypeConstraint;
                if (valueTypeConstraint != null)
                {
                    formatter.WriteKeyword(System.String.Intern("struct"));
                    return;
                }
                this.WriteType(constraint, formatter);
            }

            /// <summary>
            /// Writes the modifier keywords of a method, each followed by a space; interface
            /// methods get none at all. The declaring type must be a type reference that resolves,
            /// as in WriteMethodDeclaration.
            /// </summary>
            private void WriteMethodAttributes(Reflector.CodeModel.IMethodDeclaration methodDeclaration, Reflector.CodeModel.IFormatter formatter)
            {
                Reflector.CodeModel.ITypeDeclaration declaringType = (methodDeclaration.DeclaringType as Reflector.CodeModel.ITypeReference).Resolve();
                if (!declaringType.Interface)
                {
                    if (!this.IsConstructor(methodDeclaration) || !methodDeclaration.Static)
                    {
                        switch (methodDeclaration.Visibility)
                        {
                            case Reflector.CodeModel.MethodVisibility.Public:
                                formatter.WriteKeyword(System.String.Intern("public"));
                                break;
                            case Reflector.CodeModel.MethodVisibility.Private:
                                formatter.WriteKeyword(System.String.Intern("private"));
                                break;
                            case Reflector.CodeModel.MethodVisibility.PrivateScope:
                                formatter.WriteKeyword(System.String.Intern("/*PrivateScope*/"));
                                break;
                            case Reflector.CodeModel.MethodVisibility.Family:
                                formatter.WriteKeyword(System.String.Intern("protected"));
                                break;
                            case Reflector.CodeModel.MethodVisibility.Assembly:
                                formatter.WriteKeyword(System.String.Intern("internal"));
                                break;
                            case Reflector.CodeModel.MethodVisibility.FamilyOrAssembly:
                                formatter.WriteKeyword(System.String.Intern("protected internal"));
                                break;
                            case Reflector.CodeModel.MethodVisibility.FamilyAndAssembly:
                                formatter.WriteKeyword(System.String.Intern("internal"));
                                break;
                            default:
                                throw new System.NotSupportedException();
                        }
                        formatter.Write(System.String.Intern(" "));
                    }
                    if (methodDeclaration.Static)
                    {
                        formatter.WriteKeyword(System.String.Intern("static"));
                        formatter.Write(System.String.Intern(" "));
                    }
                    // Final without NewSlot means a sealed override, so "sealed" appears only in
                    // that case. A final NewSlot method, such as a sealed interface
                    // implementation, gets neither sealed nor virtual.
                    if (methodDeclaration.Final && !methodDeclaration.NewSlot)
                    {
                        formatter.WriteKeyword(System.String.Intern("sealed"));
                        formatter.Write(System.String.Intern(" "));
                    }
                    // For virtual methods: Abstract adds "abstract"; otherwise a NewSlot method
                    // that is not Final adds "virtual". Any non-NewSlot method also adds
                    // "override". Traced through: abstract NewSlot prints "abstract ", abstract
                    // non-NewSlot prints "abstract override ", and Final non-NewSlot prints
                    // "sealed override ".
                    if (methodDeclaration.Virtual)
                    {
                        if (methodDeclaration.Abstract)
                        {
                            formatter.WriteKeyword(System.String.Intern("abstract"));
                            formatter.Write(System.String.Intern(" "));
                        }
                        else if (methodDeclaration.NewSlot && !methodDeclaration.Final)
                        {
                            formatter.WriteKeyword(System.String.Intern("virtual"));
                            formatter.Write(System.String.Intern(" "));
                        }
                        if (!methodDeclaration.NewSlot)
                        {
                            formatter.WriteKeyword(System.String.Intern("override"));
                            formatter.Write(System.String.Intern(" "));
                        }
                    }
                }
            }

            /// <summary>
            /// Public entry point that writes to the writer's own formatter.
            /// </summary>
            public void WriteExpression(Reflector.CodeModel.IExpression value)
            {
                this.WriteExpression(value, this.formatter);
            }

            /// <summary>
            /// Reports the expression's IL offset through AddConstituentExpressionStart before
            /// dispatching, so every nested expression, not only the outermost one, reports its
            /// offset. The interfaces are tested in a fixed order and the first match wins, so an
            /// expression implementing several of them is handled by the earliest test. An
            /// unmatched kind throws ArgumentException.
            /// </summary>
            private void WriteExpression(Reflector.CodeModel.IExpression value, Reflector.CodeModel.IFormatter formatter)
            {
                this.languageWriter.AddConstituentExpressionStart(value.IlOffset);
                if (value is Reflector.CodeModel.ILiteralExpression)
                {
                    this.WriteLiteralExpression((Reflector.CodeModel.ILiteralExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IAssignExpression)
                {
                    this.WriteAssignExpression((Reflector.CodeModel.IAssignExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ITypeOfExpression)
                {
                    this.WriteTypeOfExpression((Reflector.CodeModel.ITypeOfExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IFieldOfExpression)
                {
                    this.WriteFieldOfExpression((Reflector.CodeModel.IFieldOfExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IMethodOfExpression)
                {
                    this.WriteMethodOfExpression((Reflector.CodeModel.IMethodOfExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IMemberInitializerExpression)
                {
                    this.WriteMemberInitializerExpression((Reflector.CodeModel.IMemberInitializerExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ITypeReferenceExpression)
                {
                    this.WriteTypeReferenceExpression((Reflector.CodeModel.ITypeReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IFieldReferenceExpression)
                {
                    this.WriteFieldReferenceExpression((Reflector.CodeModel.IFieldReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IEventReferenceExpression)
                {
                    this.WriteEventReferenceExpression((Reflector.CodeModel.IEventReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IMethodReferenceExpression)
                {
                    this.WriteMethodReferenceExpression((Reflector.CodeModel.IMethodReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IArgumentListExpression)
                {
                    this.WriteArgumentListExpression((Reflector.CodeModel.IArgumentListExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IStackAllocateExpression)
                {
                    this.WriteStackAllocateExpression((Reflector.CodeModel.IStackAllocateExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IPropertyReferenceExpression)
                {
                    this.WritePropertyReferenceExpression((Reflector.CodeModel.IPropertyReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IArrayCreateExpression)
                {
                    this.WriteArrayCreateExpression((Reflector.CodeModel.IArrayCreateExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IBlockExpression)
                {
                    this.WriteBlockExpression((Reflector.CodeModel.IBlockExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IBaseReferenceExpression)
                {
                    this.WriteBaseReferenceExpression((Reflector.CodeModel.IBaseReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IUnaryExpression)
                {
                    this.WriteUnaryExpression((Reflector.CodeModel.IUnaryExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IDynamicUnaryExpression)
                {
                    this.WriteDynamicUnaryExpression((Reflector.CodeModel.IDynamicUnaryExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IBinaryExpression)
                {
                    this.WriteBinaryExpression((Reflector.CodeModel.IBinaryExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IDynamicBinaryExpression)
                {
                    this.WriteDynamicBinaryExpression((Reflector.CodeModel.IDynamicBinaryExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ITryCastExpression)
                {
                    this.WriteTryCastExpression((Reflector.CodeModel.ITryCastExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ICanCastExpression)
                {
                    this.WriteCanCastExpression((Reflector.CodeModel.ICanCastExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ICastExpression)
                {
                    this.WriteCastExpression((Reflector.CodeModel.ICastExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IConditionExpression)
                {
                    this.WriteConditionExpression((Reflector.CodeModel.IConditionExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.INullCoalescingExpression)
                {
                    this.WriteNullCoalescingExpression((Reflector.CodeModel.INullCoalescingExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IDelegateCreateExpression)
                {
                    this.WriteDelegateCreateExpression((Reflector.CodeModel.IDelegateCreateExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IAnonymousMethodExpression)
                {
                    this.WriteAnonymousMethodExpression((Reflector.CodeModel.IAnonymousMethodExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IArgumentReferenceExpression)
                {
                    this.WriteArgumentReferenceExpression((Reflector.CodeModel.IArgumentReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IVariableDeclarationExpression)
                {
                    this.WriteVariableDeclarationExpression((Reflector.CodeModel.IVariableDeclarationExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IVariableReferenceExpression)
                {
                    this.WriteVariableReferenceExpression((Reflector.CodeModel.IVariableReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IPropertyIndexerExpression)
                {
                    this.WritePropertyIndexerExpression((Reflector.CodeModel.IPropertyIndexerExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IArrayIndexerExpression)
                {
                    this.WriteArrayIndexerExpression((Reflector.CodeModel.IArrayIndexerExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IMethodInvokeExpression)
                {
                    this.WriteMethodInvokeExpression((Reflector.CodeModel.IMethodInvokeExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IDelegateInvokeExpression)
                {
                    this.WriteDelegateInvokeExpression((Reflector.CodeModel.IDelegateInvokeExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IObjectCreateExpression)
                {
                    this.WriteObjectCreateExpression((Reflector.CodeModel.IObjectCreateExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IThisReferenceExpression)
                {
                    this.WriteThisReferenceExpression((Reflector.CodeModel.IThisReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IAddressOfExpression)
                {
                    this.WriteAddressOfExpression((Reflector.CodeModel.IAddressOfExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IAddressReferenceExpression)
                {
                    this.WriteAddressReferenceExpression((Reflector.CodeModel.IAddressReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IAddressOutExpression)
                {
                    this.WriteAddressOutExpression((Reflector.CodeModel.IAddressOutExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IAddressDereferenceExpression)
                {
                    this.WriteAddressDereferenceExpression((Reflector.CodeModel.IAddressDereferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ISizeOfExpression)
                {
                    this.WriteSizeOfExpression((Reflector.CodeModel.ISizeOfExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ITypeOfTypedReferenceExpression)
                {
                    this.WriteTypeOfTypedReferenceExpression((Reflector.CodeModel.ITypeOfTypedReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IValueOfTypedReferenceExpression)
                {
                    this.WriteValueOfTypedReferenceExpression((Reflector.CodeModel.IValueOfTypedReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ITypedReferenceCreateExpression)
                {
                    this.WriteTypedReferenceCreateExpression((Reflector.CodeModel.ITypedReferenceCreateExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IGenericDefaultExpression)
                {
                    this.WriteGenericDefaultExpression((Reflector.CodeModel.IGenericDefaultExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IQueryExpression)
                {
                    this.WriteQueryExpression((Reflector.CodeModel.IQueryExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ILambdaExpression)
                {
                    this.WriteLambdaExpression((Reflector.CodeModel.ILambdaExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ISnippetExpression)
                {
                    this.WriteSnippetExpression((Reflector.CodeModel.ISnippetExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IDynamicMethodReferenceExpression)
                {
                    this.WriteDynamicMethodReferenceExpression((Reflector.CodeModel.IDynamicMethodReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IDynamicPropertyReferenceExpression)
                {
                    this.WriteDynamicPropertyReferenceExpression((Reflector.CodeModel.IDynamicPropertyReferenceExpression)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IDynamicPropertyIndexerExpression)
                {
                    this.WriteDynamicPropertyIndexerExpression((Reflector.CodeModel.IDynamicPropertyIndexerExpression)value, formatter);
                    return;
                }
                throw new System.ArgumentException(System.String.Intern("Unknown expression type."), System.String.Intern("expression"));
            }

            /// <summary>
            /// Writes expressions separated by bare commas; an empty collection writes nothing.
            /// </summary>
            private void WriteExpressionList(Reflector.CodeModel.IExpressionCollection expressions, Reflector.CodeModel.IFormatter formatter)
            {
                for (int i = 0; i < expressions.Count; i++)
                {
                    if (i != 0)
                    {
                        formatter.Write(System.String.Intern(","));
                    }
                    this.WriteExpression(expressions[i], formatter);
                }
            }

            /// <summary>
            /// Prints a generic default value as "default(typeof,T)", with T written through
            /// WriteType.
            /// </summary>
            private void WriteGenericDefaultExpression(Reflector.CodeModel.IGenericDefaultExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("default"));
                formatter.Write(System.String.Intern("("));
                formatter.WriteKeyword(System.String.Intern("typeof"));
                formatter.Write(System.String.Intern(","));
                this.WriteType(expression.GenericArgument, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// With a non-empty initializer, an array creation prints "new Type = [ a,b ]" and
            /// stops there. Otherwise each dimension expression is followed by " to" and a literal
            /// 0, and the list is wrapped in parentheses and followed by " {}".
            /// </summary>
            private void WriteArrayCreateExpression(Reflector.CodeModel.IArrayCreateExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("new"));
                formatter.Write(System.String.Intern(" "));
                this.WriteType(expression.Type, formatter);
                Reflector.CodeModel.IBlockExpression initializer = expression.Initializer;
                if (initializer != null && initializer.Expressions.Count > 0)
                {
                    formatter.Write(System.String.Intern("="));
                    formatter.Write(System.String.Intern(" "));
                    this.WriteExpression(initializer, formatter);
                    return;
                }
                formatter.Write(System.String.Intern("("));
                for (int i = 0; i < expression.Dimensions.Count; i++)
                {
                    if (i != 0)
                    {
                        formatter.Write(System.String.Intern(", "));
                        formatter.Write(System.String.Intern(" "));
                    }
                    this.WriteExpression(expression.Dimensions[i]);
                    formatter.Write(System.String.Intern(" "));
                    formatter.Write(System.String.Intern("to"));
                    formatter.WriteLiteral(System.String.Intern("0"));
                }
                formatter.Write(System.String.Intern(")"));
                formatter.Write(System.String.Intern(" "));
                formatter.Write(System.String.Intern("{}"));
            }

            /// <summary>
            /// A block expression prints as its elements between "[ " and " ]", separated by bare
            /// commas; an empty block prints "[  ]".
            /// </summary>
            private void WriteBlockExpression(Reflector.CodeModel.IBlockExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.Write(System.String.Intern("["));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpressionList(expression.Expressions, formatter);
                formatter.Write(System.String.Intern(" "));
                formatter.Write(System.String.Intern("]"));
            }

            private void WriteBaseReferenceExpression(Reflector.CodeModel.IBaseReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("base"));
            }

            /// <summary>
            /// Every binary expression is fully parenthesised, so nesting never needs precedence
            /// rules; a + b * c prints "(a + (b * c))". Reference inequality is marked with a
            /// leading object keyword, as in "(object a != b)".
            /// </summary>
            private void WriteBinaryExpression(Reflector.CodeModel.IBinaryExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                if (expression.Operator == Reflector.CodeModel.BinaryOperator.IdentityInequality)
                {
                    formatter.Write(System.String.Intern("("));
                    formatter.WriteKeyword(System.String.Intern("object"));
                    formatter.Write(System.String.Intern(" "));
                    this.WriteExpression(expression.Left, formatter);
                    formatter.Write(System.String.Intern(" "));
                    formatter.WriteKeyword(System.String.Intern("!="));
                    formatter.Write(System.String.Intern(" "));
                    this.WriteExpression(expression.Right, formatter);
                    formatter.Write(System.String.Intern(")"));
                    return;
                }
                formatter.Write(System.String.Intern("("));
                this.WriteExpression(expression.Left, formatter);
                formatter.Write(System.String.Intern(" "));
                this.WriteBinaryOperator(expression.Operator, formatter);
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(expression.Right, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// GetUnaryOperator gives either a prefix or a suffix and leaves the other empty, so -x
            /// prints "-x" and x++ prints "x++". An unknown operator throws before anything is
            /// written.
            /// </summary>
            private void WriteUnaryExpression(Reflector.CodeModel.IUnaryExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                string prefix;
                string suffix;
                this.GetUnaryOperator(expression.Operator, out prefix, out suffix);
                formatter.Write(prefix);
                this.WriteExpression(expression.Expression, formatter);
                formatter.Write(suffix);
            }

            /// <summary>
            /// Prints a dynamic indexer as target[i,j] with bare commas.
            /// </summary>
            private void WriteDynamicPropertyIndexerExpression(Reflector.CodeModel.IDynamicPropertyIndexerExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteTarget(expression.Target, formatter);
                formatter.Write(System.String.Intern("["));
                for (int i = 0; i < expression.Indices.Count; i++)
                {
                    if (i != 0)
                    {
                        formatter.Write(System.String.Intern(","));
                    }
                    this.WriteExpression(expression.Indices[i], formatter);
                }
                formatter.Write(System.String.Intern("]"));
            }

            /// <summary>
            /// Each offset from GetElidedOffsets is passed to AddConstituentExpressionStart, the
            /// same callback WriteExpression uses for an expression's own offset. A null info,
            /// meaning the expression does not implement IElidedOffsetInfo, adds nothing.
            /// </summary>
            private void AddElidedOffsets(Reflector.CodeModel.IElidedOffsetInfo elidedOffsetInfo)
            {
                if (elidedOffsetInfo != null)
                {
                    int[] offsets = elidedOffsetInfo.GetElidedOffsets();
                    for (int i = 0; i < offsets.Length; i++)
                    {
                        int offset = offsets[i];
                        this.languageWriter.AddConstituentExpressionStart(offset);
                    }
                }
            }

            /// <summary>
            /// Dynamic method references report their elided offsets before anything is written,
            /// then print "target.Name", or just the name when there is no target.
            /// </summary>
            private void WriteDynamicMethodReferenceExpression(Reflector.CodeModel.IDynamicMethodReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                this.AddElidedOffsets(expression as Reflector.CodeModel.IElidedOffsetInfo);
                if (expression.Target != null)
                {
                    this.WriteTargetAndDot(expression.Target, formatter);
                }
                formatter.Write(expression.MethodName);
            }

            private void WriteTargetAndDot(Reflector.CodeModel.IExpression target, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteTarget(target, formatter);
                formatter.Write(System.String.Intern("."));
            }

            /// <summary>
            /// A target of "this" is left out, so this.Click prints "Click"; any other target
            /// prints with a dot.
            /// </summary>
            private void WriteEventReferenceWithTarget(Reflector.CodeModel.IEventReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                if (expression.Target != null)
                {
                    bool isThisReference = (expression.Target is Reflector.CodeModel.IThisReferenceExpression);
                    if (!isThisReference)
                    {
                        this.WriteTarget(expression.Target, formatter);
                        formatter.Write(System.String.Intern("."));
                    }
                }
                this.WriteEventReference(expression.Event, formatter);
            }

            /// <summary>
            /// For an open generic type, one that has arguments but no GenericType, an "(of ...)"
            /// suffix with Count - 1 commas follows the type. A two-argument type therefore gets
            /// "(of ,)" and a one-argument type gets "(of )".
            /// </summary>
            private void WriteTypeOfExpression(Reflector.CodeModel.ITypeOfExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("typeof"));
                formatter.Write(System.String.Intern("("));
                this.WriteType(expression.Type, formatter);
                Reflector.CodeModel.ITypeReference typeReference = expression.Type as Reflector.CodeModel.ITypeReference;
                if (typeReference != null && typeReference.GenericArguments.Count > 0 && typeReference.GenericType == null)
                {
                    formatter.Write(System.String.Intern("("));
                    formatter.WriteKeyword(System.String.Intern("of"));
                    formatter.Write(System.String.Intern(" "));
                    for (int i = 0; i < typeReference.GenericArguments.Count - 1; i++)
                    {
                        formatter.Write(System.String.Intern(","));
                    }
                    formatter.Write(System.String.Intern(")"));
                }
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// Prints "fieldof(Type.field)", with the field linked and described, and adds ",Type"
            /// when the expression carries a type.
            /// </summary>
            private void WriteFieldOfExpression(Reflector.CodeModel.IFieldOfExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("fieldof"));
                formatter.Write(System.String.Intern("("));
                this.WriteType(expression.Field.DeclaringType, formatter);
                formatter.Write(System.String.Intern("."));
                formatter.WriteReference(expression.Field.Name, this.GetFieldReferenceDescription(expression.Field), expression.Field);
                if (expression.Type != null)
                {
                    formatter.Write(System.String.Intern(","));
                    this.WriteType(expression.Type, formatter);
                }
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// Same shape as fieldof, for methods: "methodof(Type.Method)" with an optional
            /// ",Type".
            /// </summary>
            private void WriteMethodOfExpression(Reflector.CodeModel.IMethodOfExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("methodof"));
                formatter.Write(System.String.Intern("("));
                this.WriteType(expression.Method.DeclaringType, formatter);
                formatter.Write(System.String.Intern("."));
                formatter.WriteReference(expression.Method.Name, this.GetMethodReferenceDescription(expression.Method), expression.Method);
                if (expression.Type != null)
                {
                    formatter.Write(System.String.Intern(","));
                    this.WriteType(expression.Type, formatter);
                }
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// Typed-reference expressions print as pseudo-calls: typeof(expr), valueof(expr,Type)
            /// and typedref(expr).
            /// </summary>
            private void WriteTypeOfTypedReferenceExpression(Reflector.CodeModel.ITypeOfTypedReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("typeof"));
                formatter.Write(System.String.Intern("("));
                this.WriteExpression(expression.Expression, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            private void WriteValueOfTypedReferenceExpression(Reflector.CodeModel.IValueOfTypedReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("valueof"));
                formatter.Write(System.String.Intern("("));
                this.WriteExpression(expression.Expression, formatter);
                formatter.Write(System.String.Intern(","));
                this.WriteType(expression.TargetType, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            private void WriteTypedReferenceCreateExpression(Reflector.CodeModel.ITypedReferenceCreateExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("typedref"));
                formatter.Write(System.String.Intern("("));
                this.WriteExpression(expression.Expression, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// An initializer entry prints as "member = value"; WriteMemberReference picks the link
            /// by member kind.
            /// </summary>
            private void WriteMemberInitializerExpression(Reflector.CodeModel.IMemberInitializerExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteMemberReference(expression.Member, formatter);
                formatter.Write(System.String.Intern(" = "));
                this.WriteExpression(expression.Value, formatter);
            }

            /// <summary>
            /// The member is tested against each of the four reference kinds, and each matching
            /// kind writes its reference. A member of none of these kinds writes nothing.
            /// </summary>
            private void WriteMemberReference(Reflector.CodeModel.IMemberReference memberReference, Reflector.CodeModel.IFormatter formatter)
            {
                Reflector.CodeModel.IFieldReference fieldReference = memberReference as Reflector.CodeModel.IFieldReference;
                if (fieldReference != null)
                {
                    this.WriteFieldReference(fieldReference, formatter);
                }
                Reflector.CodeModel.IMethodReference methodReference = memberReference as Reflector.CodeModel.IMethodReference;
                if (methodReference != null)
                {
                    this.WriteMethodReference(methodReference, formatter);
                }
                Reflector.CodeModel.IPropertyReference propertyReference = memberReference as Reflector.CodeModel.IPropertyReference;
                if (propertyReference != null)
                {
                    this.WritePropertyReference(propertyReference, formatter);
                }
                Reflector.CodeModel.IEventReference eventReference = memberReference as Reflector.CodeModel.IEventReference;
                if (eventReference != null)
                {
                    this.WriteEventReference(eventReference, formatter);
                }
            }

            private void WriteTarget(Reflector.CodeModel.IExpression target, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteExpression(target, formatter);
            }

            /// <summary>
            /// A try-cast prints as asinst(expr,Type), with WriteArrayDimensions appending bracket
            /// pairs for array target types.
            /// </summary>
            private void WriteTryCastExpression(Reflector.CodeModel.ITryCastExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("asinst"));
                formatter.Write(System.String.Intern("("));
                this.WriteExpression(expression.Expression, formatter);
                formatter.Write(System.String.Intern(","));
                this.WriteType(expression.TargetType, formatter);
                this.WriteArrayDimensions(expression.TargetType, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// A type test prints as "caninst expr != Type", again with array dimension brackets
            /// appended.
            /// </summary>
            private void WriteCanCastExpression(Reflector.CodeModel.ICanCastExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("caninst"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(expression.Expression, formatter);
                formatter.Write(System.String.Intern(" "));
                formatter.WriteKeyword(System.String.Intern("!="));
                formatter.Write(System.String.Intern(" "));
                this.WriteType(expression.TargetType, formatter);
                this.WriteArrayDimensions(expression.TargetType, formatter);
            }

            /// <summary>
            /// Casts to System primitives print as a keyword call, so (int)x prints int(x) and
            /// (object)x prints object(x). IsType checks the assembly name as well, so a type that
            /// only shares the namespace and name does not match. Any other cast prints
            /// cast(expr,Type).
            /// </summary>
            private void WriteCastExpression(Reflector.CodeModel.ICastExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                string keyword = null;
                if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("Int16")))
                {
                    keyword = System.String.Intern("short");
                }
                else if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("UInt16")))
                {
                    keyword = System.String.Intern("ushort");
                }
                else if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("Int32")))
                {
                    keyword = System.String.Intern("int");
                }
                else if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("UInt32")))
                {
                    keyword = System.String.Intern("uint");
                }
                else if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("Int64")))
                {
                    keyword = System.String.Intern("long");
                }
                else if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("UInt64")))
                {
                    keyword = System.String.Intern("ulong");
                }
                else if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("Byte")))
                {
                    keyword = System.String.Intern("byte");
                }
                else if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("SByte")))
                {
                    keyword = System.String.Intern("sbyte");
                }
                else if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("Single")))
                {
                    keyword = System.String.Intern("float");
                }
                else if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("Double")))
                {
                    keyword = System.String.Intern("double");
                }
                else if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("Char")))
                {
                    keyword = System.String.Intern("char");
                }
                else if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("Boolean")))
                {
                    keyword = System.String.Intern("bool");
                }
                else if (IsType(expression.TargetType, System.String.Intern("System"), System.String.Intern("Object")))
                {
                    keyword = System.String.Intern("object");
                }
                if (keyword != null)
                {
                    formatter.WriteKeyword(keyword);
                    formatter.Write(System.String.Intern("("));
                    this.WriteExpression(expression.Expression, formatter);
                    formatter.Write(System.String.Intern(")"));
                    return;
                }
                formatter.WriteKeyword(System.String.Intern("cast"));
                formatter.Write(System.String.Intern("("));
                this.WriteExpression(expression.Expression, formatter);
                formatter.Write(System.String.Intern(","));
                this.WriteType(expression.TargetType, formatter);
                this.WriteArrayDimensions(expression.TargetType, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// "??" is returned only when "Language" is exactly "CSharp2.0" or "CSharp1.0"; any
            /// other setting, including a missing one, gives "?".
            /// </summary>
            private string GetNullCoalescingOperator()
            {
                string language = this.configuration[System.String.Intern("Language")];
                if (language == System.String.Intern("CSharp2.0") || language == System.String.Intern("CSharp1.0"))
                {
                    return System.String.Intern("??");
                }
                return System.String.Intern("?");
            }

            /// <summary>
            /// Writes the operator keyword, then the condition, then a pseudo-call
            /// "(Terenary_NullCoalescing,condition,expression)". The condition is written twice, so
            /// its IL offset is reported twice.
            /// </summary>
            private void WriteNullCoalescingExpression(Reflector.CodeModel.INullCoalescingExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(this.GetNullCoalescingOperator());
                this.WriteExpression(expression.Condition, formatter);
                formatter.Write(System.String.Intern("("));
                formatter.WriteKeyword(System.String.Intern("Terenary_NullCoalescing"));
                formatter.Write(System.String.Intern(","));
                this.WriteExpression(expression.Condition, formatter);
                formatter.Write(System.String.Intern(","));
                this.WriteExpression(expression.Expression, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// "into name" starts a new line and then recurses into WriteQueryBody for the
            /// continued query.
            /// </summary>
            private void WriteQueryContinuation(Reflector.CodeModel.IQueryContinuation continuation, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("into"));
                formatter.Write(System.String.Intern(" "));
                this.WriteDeclaration(continuation.Variable.Name, formatter);
                formatter.WriteLine();
                this.WriteQueryBody(continuation.Body, formatter);
            }

            /// <summary>
            /// Dispatches a query clause by interface; any other clause kind throws
            /// NotSupportedException.
            /// </summary>
            private void WriteQueryClause(Reflector.CodeModel.IQueryClause clause, Reflector.CodeModel.IFormatter formatter)
            {
                if (clause is Reflector.CodeModel.IWhereClause)
                {
                    this.WriteWhereClause((Reflector.CodeModel.IWhereClause)clause, formatter);
                    return;
                }
                if (clause is Reflector.CodeModel.ILetClause)
                {
                    this.WriteLetClause((Reflector.CodeModel.ILetClause)clause, formatter);
                    return;
                }
                if (clause is Reflector.CodeModel.IFromClause)
                {
                    this.WriteFromClause((Reflector.CodeModel.IFromClause)clause, formatter);
                    return;
                }
                if (clause is Reflector.CodeModel.IJoinClause)
                {
                    this.WriteJoinClause((Reflector.CodeModel.IJoinClause)clause, formatter);
                    return;
                }
                if (clause is Reflector.CodeModel.IOrderClause)
                {
                    this.WriteOrderClause((Reflector.CodeModel.IOrderClause)clause, formatter);
                    return;
                }
                throw new System.NotSupportedException();
            }

            /// <summary>
            /// Dispatches the final select or group operation; anything else throws
            /// NotSupportedException.
            /// </summary>
            private void WriteQueryOperation(Reflector.CodeModel.IQueryOperation operation, Reflector.CodeModel.IFormatter formatter)
            {
                if (operation is Reflector.CodeModel.ISelectOperation)
                {
                    this.WriteSelectOperation((Reflector.CodeModel.ISelectOperation)operation, formatter);
                    return;
                }
                if (operation is Reflector.CodeModel.IGroupOperation)
                {
                    this.WriteGroupOperation((Reflector.CodeModel.IGroupOperation)operation, formatter);
                    return;
                }
                throw new System.NotSupportedException();
            }

            private void WriteFromClause(Reflector.CodeModel.IFromClause clause, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("from"));
                formatter.Write(System.String.Intern(" "));
                this.WriteDeclaration(clause.Variable.Name, formatter);
                formatter.Write(System.String.Intern(" "));
                formatter.WriteKeyword(System.String.Intern("in"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(clause.Expression, formatter);
            }

            private void WriteWhereClause(Reflector.CodeModel.IWhereClause clause, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("where"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(clause.Expression, formatter);
            }

            private void WriteLetClause(Reflector.CodeModel.ILetClause clause, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("let"));
                formatter.Write(System.String.Intern(" "));
                this.WriteDeclaration(clause.Variable.Name, formatter);
                formatter.Write(System.String.Intern("="));
                this.WriteExpression(clause.Expression, formatter);
            }

            /// <summary>
            /// Prints "join x in source on key equals key", and adds "into name" when the join
            /// groups its results.
            /// </summary>
            private void WriteJoinClause(Reflector.CodeModel.IJoinClause clause, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("join"));
                formatter.Write(System.String.Intern(" "));
                this.WriteDeclaration(clause.Variable.Name, formatter);
                formatter.Write(System.String.Intern(" "));
                formatter.WriteKeyword(System.String.Intern("in"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(clause.In, formatter);
                formatter.Write(System.String.Intern(" "));
                formatter.WriteKeyword(System.String.Intern("on"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(clause.On, formatter);
                formatter.Write(System.String.Intern(" "));
                formatter.WriteKeyword(System.String.Intern("equals"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(clause.Equality, formatter);
                if (clause.Into != null)
                {
                    formatter.Write(System.String.Intern(" "));
                    formatter.WriteKeyword(System.String.Intern("into"));
                    formatter.Write(System.String.Intern(" "));
                    this.WriteDeclaration(clause.Into.Name, formatter);
                }
            }

            /// <summary>
            /// Only a descending order is marked; ascending order prints the expression alone.
            /// </summary>
            private void WriteOrderClause(Reflector.CodeModel.IOrderClause clause, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("orderby"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(clause.Expression, formatter);
                if (clause.Direction == Reflector.CodeModel.OrderDirection.Descending)
                {
                    formatter.Write(System.String.Intern(" "));
                    formatter.WriteKeyword(System.String.Intern("descending"));
                }
            }

            private void WriteSelectOperation(Reflector.CodeModel.ISelectOperation operation, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("select"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(operation.Expression, formatter);
            }

            private void WriteGroupOperation(Reflector.CodeModel.IGroupOperation operation, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("group"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(operation.Item, formatter);
                formatter.Write(System.String.Intern(" "));
                formatter.WriteKeyword(System.String.Intern("by"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(operation.Key, formatter);
            }

            /// <summary>
            /// A snippet is passed to the formatter verbatim as comment text.
            /// </summary>
            private void WriteSnippetExpression(Reflector.CodeModel.ISnippetExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteComment(expression.Value);
            }

            /// <summary>
            /// Writes the target and a dot when a target is given. It always writes to the writer's
            /// own formatter.
            /// </summary>
            private void WriteOptionalTargetAndDot(Reflector.CodeModel.IExpression target)
            {
                if (target != null)
                {
                    this.WriteTarget(target, this.formatter);
                    this.formatter.Write(System.String.Intern("."));
                }
            }

            /// <summary>
            /// Prints a dynamic property as "target.Name", or just the name when there is no
            /// target.
            /// </summary>
            private void WriteDynamicPropertyReferenceExpression(Reflector.CodeModel.IDynamicPropertyReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteOptionalTargetAndDot(expression.Target);
                formatter.Write(expression.PropertyName);
            }

            /// <summary>
            /// Maps each binary operator to its token. Identity and value equality share "==", and
            /// the same goes for "!=". Some tokens go through WriteKeyword and others through
            /// Write, which changes only how the formatter styles them. An unlisted operator throws
            /// NotSupportedException carrying the operator's name.
            /// </summary>
            private void WriteBinaryOperator(Reflector.CodeModel.BinaryOperator binaryOperator, Reflector.CodeModel.IFormatter formatter)
            {
                switch (binaryOperator)
                {
                    case Reflector.CodeModel.BinaryOperator.Add:
                        formatter.Write(System.String.Intern("+"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.Subtract:
                        formatter.Write(System.String.Intern("-"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.Multiply:
                        formatter.Write(System.String.Intern("*"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.Divide:
                        formatter.Write(System.String.Intern("/"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.ShiftLeft:
                        formatter.Write(System.String.Intern("<<"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.ShiftRight:
                        formatter.Write(System.String.Intern(">>"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.IdentityEquality:
                        formatter.WriteKeyword(System.String.Intern("=="));
                        break;
                    case Reflector.CodeModel.BinaryOperator.IdentityInequality:
                        formatter.WriteKeyword(System.String.Intern("!="));
                        break;
                    case Reflector.CodeModel.BinaryOperator.ValueEquality:
                        formatter.Write(System.String.Intern("=="));
                        break;
                    case Reflector.CodeModel.BinaryOperator.ValueInequality:
                        formatter.Write(System.String.Intern("!="));
                        break;
                    case Reflector.CodeModel.BinaryOperator.BooleanOr:
                        formatter.WriteKeyword(System.String.Intern("||"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.BooleanAnd:
                        formatter.WriteKeyword(System.String.Intern("&&"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.Modulus:
                        formatter.WriteKeyword(System.String.Intern("%"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.BitwiseOr:
                        formatter.WriteKeyword(System.String.Intern("|"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.BitwiseAnd:
                        formatter.WriteKeyword(System.String.Intern("&"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.BitwiseExclusiveOr:
                        formatter.WriteKeyword(System.String.Intern("^"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.LessThan:
                        formatter.Write(System.String.Intern("<"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.LessThanOrEqual:
                        formatter.Write(System.String.Intern("<="));
                        break;
                    case Reflector.CodeModel.BinaryOperator.GreaterThan:
                        formatter.Write(System.String.Intern(">"));
                        break;
                    case Reflector.CodeModel.BinaryOperator.GreaterThanOrEqual:
                        formatter.Write(System.String.Intern(">="));
                        break;
                    default:
                        throw new System.NotSupportedException(binaryOperator.ToString());
                }
            }

            /// <summary>
            /// Short form that lets WriteType supply the full-name description and the type itself
            /// as the link target.
            /// </summary>
            private void WriteTypeReference(Reflector.CodeModel.ITypeReference typeReference, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteType(typeReference, formatter);
            }

            /// <summary>
            /// Chooses a display name and writes the reference. System names in specialTypeNames
            /// take their mapped spelling; otherwise, with useFullTypeNames set, the full name with
            /// its dots removed is used. A generic instance links to its generic definition and is
            /// followed by its argument list, e.g. a List`1 of Int32 prints "List`1[of Int32]".
            /// </summary>
            private void WriteTypeReference(Reflector.CodeModel.ITypeReference typeReference, Reflector.CodeModel.IFormatter formatter, string description, object target)
            {
                string name = typeReference.Name;
                if (typeReference.Namespace == System.String.Intern("System") && specialTypeNames.Contains(name))
                {
                    name = (string)specialTypeNames[name];
                }
                else
                {
                    if (this.useFullTypeNames)
                    {
                        name = MemberNameFormatter.GetFullName(typeReference).Replace(System.String.Intern("."), System.String.Intern(""));
                    }
                }
                Reflector.CodeModel.ITypeReference genericType = typeReference.GenericType;
                if (genericType != null)
                {
                    // Only when "Language" is exactly "CSharp2.0" does System.Nullable`1 with one
                    // argument print as that argument followed by "?", e.g. "Int32?", with the "?"
                    // linked to the generic definition.
                    if (typeReference.Name == System.String.Intern("Nullable`1") && typeReference.Namespace == System.String.Intern("System") && typeReference.GenericArguments.Count == 1 && this.configuration[System.String.Intern("Language")] == System.String.Intern("CSharp2.0"))
                    {
                        this.WriteType(typeReference.GenericArguments[0], formatter);
                        formatter.WriteReference(System.String.Intern("?"), description, genericType);
                        return;
                    }
                    else
                    {
                        formatter.WriteReference(name, description, genericType);
                        this.WriteGenericArgumentList(typeReference.GenericArguments, formatter);
                        return;
                    }
                }
                // A non-generic type links to the target passed in, which WriteType sets to the
                // type reference itself.
                formatter.WriteReference(name, description, target);
            }

            private void WriteFieldReference(Reflector.CodeModel.IFieldReference fieldReference, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteReference(fieldReference.Name, this.GetFieldReferenceDescription(fieldReference), fieldReference);
            }

            /// <summary>
            /// A generic method instance links to its generic definition and is followed by its own
            /// "[of ...]" arguments; a plain method links to itself.
            /// </summary>
            private void WriteMethodReference(Reflector.CodeModel.IMethodReference methodReference, Reflector.CodeModel.IFormatter formatter)
            {
                Reflector.CodeModel.IMethodReference genericMethod = methodReference.GenericMethod;
                if (genericMethod != null)
                {
                    formatter.WriteReference(methodReference.Name, this.GetMethodReferenceDescription(methodReference), genericMethod);
                    this.WriteGenericArgumentList(methodReference.GenericArguments, formatter);
                    return;
                }
                formatter.WriteReference(methodReference.Name, this.GetMethodReferenceDescription(methodReference), methodReference);
            }

            private void WritePropertyReference(Reflector.CodeModel.IPropertyReference propertyReference, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteReference(propertyReference.Name, this.GetPropertyReferenceDescription(propertyReference), propertyReference);
            }

            private void WriteEventReference(Reflector.CodeModel.IEventReference eventReference, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteReference(eventReference.Name, this.GetEventReferenceDescription(eventReference), eventReference);
            }

            /// <summary>
            /// Public entry point that writes to the writer's own formatter.
            /// </summary>
            public void WriteStatement(Reflector.CodeModel.IStatement value)
            {
                this.WriteStatement(value, this.formatter);
            }

            /// <summary>
            /// Dispatches on the statement's interface in a fixed order, with the first match
            /// winning; an unmatched kind throws ArgumentException. Most statement writers wrap the
            /// statement's head in an IlOffset scope and leave the line break and any nested body
            /// outside it.
            /// </summary>
            private void WriteStatement(Reflector.CodeModel.IStatement value, Reflector.CodeModel.IFormatter formatter)
            {
                if (value is Reflector.CodeModel.IBlockStatement)
                {
                    this.WriteBlockStatement((Reflector.CodeModel.IBlockStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IExpressionStatement)
                {
                    this.WriteExpressionStatement((Reflector.CodeModel.IExpressionStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IGotoStatement)
                {
                    this.WriteGotoStatement((Reflector.CodeModel.IGotoStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ILabeledStatement)
                {
                    this.WriteLabeledStatement((Reflector.CodeModel.ILabeledStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IConditionStatement)
                {
                    this.WriteConditionStatement((Reflector.CodeModel.IConditionStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IMethodReturnStatement)
                {
                    this.WriteMethodReturnStatement((Reflector.CodeModel.IMethodReturnStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IForStatement)
                {
                    this.WriteForStatement((Reflector.CodeModel.IForStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IWhileStatement)
                {
                    this.WriteWhileStatement((Reflector.CodeModel.IWhileStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IDoStatement)
                {
                    this.WriteDoStatement((Reflector.CodeModel.IDoStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ITryCatchFinallyStatement)
                {
                    this.WriteTryCatchFinallyStatement((Reflector.CodeModel.ITryCatchFinallyStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IThrowExceptionStatement)
                {
                    this.WriteThrowExceptionStatement((Reflector.CodeModel.IThrowExceptionStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IAttachEventStatement)
                {
                    this.WriteAttachEventStatement((Reflector.CodeModel.IAttachEventStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IRemoveEventStatement)
                {
                    this.WriteRemoveEventStatement((Reflector.CodeModel.IRemoveEventStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ISwitchStatement)
                {
                    this.WriteSwitchStatement((Reflector.CodeModel.ISwitchStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ICommentStatement)
                {
                    this.WriteCommentStatement((Reflector.CodeModel.ICommentStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IBreakStatement)
                {
                    this.WriteBreakStatement((Reflector.CodeModel.IBreakStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IContinueStatement)
                {
                    this.WriteContinueStatement((Reflector.CodeModel.IContinueStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IForEachStatement)
                {
                    this.WriteForEachStatement((Reflector.CodeModel.IForEachStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IUsingStatement)
                {
                    this.WriteUsingStatement((Reflector.CodeModel.IUsingStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IFixedStatement)
                {
                    this.WriteFixedStatement((Reflector.CodeModel.IFixedStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IMemoryCopyStatement)
                {
                    this.WriteMemoryCopyStatement((Reflector.CodeModel.IMemoryCopyStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IMemoryInitializeStatement)
                {
                    this.WriteMemoryInitializeStatement((Reflector.CodeModel.IMemoryInitializeStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.IDebugBreakStatement)
                {
                    this.WriteDebugBreakStatement((Reflector.CodeModel.IDebugBreakStatement)value, formatter);
                    return;
                }
                if (value is Reflector.CodeModel.ILockStatement)
                {
                    this.WriteLockStatement((Reflector.CodeModel.ILockStatement)value, formatter);
                    return;
                }
                throw new System.ArgumentException(System.String.Intern("Unknown statement type."), System.String.Intern("statement"));
            }

            /// <summary>
            /// The generic arguments a type adds to those of its owner.
            /// </summary>
            private System.Collections.ICollection GetOwnGenericArguments(Reflector.CodeModel.ITypeDeclaration value)
            {
                Reflector.CodeModel.ITypeReference owner = value.Owner as Reflector.CodeModel.ITypeReference;
                // A nested type carries its owner's generic arguments first. For
                // Outer<T>.Inner<U>, the arguments are T and U and the owner has 1, so the loop
                // starts at index 1 and returns only U. A type whose owner is not a type reference
                // starts at 0 and returns all its arguments.
                int ownerCount = (owner != null) ? owner.GenericArguments.Count : 0;
                System.Collections.ArrayList arguments = new System.Collections.ArrayList();
                for (int i = ownerCount; i < value.GenericArguments.Count; i++)
                {
                    arguments.Add(value.GenericArguments[i]);
                }
                return arguments;
            }

            /// <summary>
            /// Both outputs start empty and exactly one is set, so callers can write prefix,
            /// operand and suffix without further checks. An unlisted operator throws
            /// NotSupportedException carrying the operator's name.
            /// </summary>
            private void GetUnaryOperator(Reflector.CodeModel.UnaryOperator unaryOperator, out string prefix, out string suffix)
            {
                prefix = System.String.Intern("");
                suffix = System.String.Intern("");
                switch (unaryOperator)
                {
                    case Reflector.CodeModel.UnaryOperator.BitwiseNot:
                        prefix = System.String.Intern("~");
                        break;
                    case Reflector.CodeModel.UnaryOperator.BooleanNot:
                        prefix = System.String.Intern("!");
                        break;
                    case Reflector.CodeModel.UnaryOperator.Negate:
                        prefix = System.String.Intern("-");
                        break;
                    case Reflector.CodeModel.UnaryOperator.PreIncrement:
                        prefix = System.String.Intern("++");
                        break;
                    case Reflector.CodeModel.UnaryOperator.PreDecrement:
                        prefix = System.String.Intern("--");
                        break;
                    case Reflector.CodeModel.UnaryOperator.PostIncrement:
                        suffix = System.String.Intern("++");
                        break;
                    case Reflector.CodeModel.UnaryOperator.PostDecrement:
                        suffix = System.String.Intern("--");
                        break;
                    default:
                        throw new System.NotSupportedException(unaryOperator.ToString());
                }
            }

            /// <summary>
            /// Compares the layout name that GetLayoutKind reports; a type without the layout
            /// attribute returns null, which matches neither "Explicit" nor "Sequential".
            /// </summary>
            private bool HasExplicitLayout(Reflector.CodeModel.ITypeDeclaration value)
            {
                return this.GetLayoutKind(value) == System.String.Intern("Explicit");
            }

            private bool HasSequentialLayout(Reflector.CodeModel.ITypeDeclaration value)
            {
                return this.GetLayoutKind(value) == System.String.Intern("Sequential");
            }

            /// <summary>
            /// The layout kind named by the type's layout attribute, given as an enum member or as
            /// its number; null without the attribute.
            /// </summary>
            private string GetLayoutKind(Reflector.CodeModel.ITypeDeclaration value)
            {
                Reflector.CodeModel.ICustomAttribute customAttribute = this.FindCustomAttribute(value, System.String.Intern("System.Runtime.InteropServices"), System.String.Intern("StructLayoutAttribute"));
                if (customAttribute == null || customAttribute.Arguments.Count == 0)
                {
                    return null;
                }
                // An argument written as an enum member, LayoutKind.Explicit, is a field reference
                // whose name is the answer.
                Reflector.CodeModel.IFieldReferenceExpression fieldReferenceExpression = customAttribute.Arguments[0] as Reflector.CodeModel.IFieldReferenceExpression;
                if (fieldReferenceExpression != null)
                {
                    return fieldReferenceExpression.Field.Name;
                }
                Reflector.CodeModel.ILiteralExpression literalExpression = customAttribute.Arguments[0] as Reflector.CodeModel.ILiteralExpression;
                if (literalExpression != null && literalExpression.Value is System.IConvertible)
                {
                    // A numeric argument is mapped through
                    // System.Runtime.InteropServices.LayoutKind, so 0 gives "Sequential", 2 gives
                    // "Explicit" and 3 gives "Auto". A number that is not a member gives null from
                    // Enum.GetName, and a value Convert.ToInt32 cannot convert throws.
                    return System.Enum.GetName(typeof(System.Runtime.InteropServices.LayoutKind), System.Convert.ToInt32(literalExpression.Value, System.Globalization.CultureInfo.InvariantCulture));
                }
                return null;
            }

            /// <summary>
            /// A method that has code to show but no translated body still gets an empty block.
            /// </summary>
            private bool RequiresBody(Reflector.CodeModel.IMethodDeclaration value)
            {
                // True for a non-null body on anything except a virtual abstract method of a
                // non-interface type. WriteMethodDeclaration consults it only when the body is not
                // a block.
                return value.Body != null && !IsAbstractMember(value);
            }

            /// <summary>
            /// True when there is no block body and RequiresBody rejects the method, meaning
            /// WriteMethodDeclaration wrote no body section. It decides whether the last
            /// layout-ordered member gets a trailing line break.
            /// </summary>
            private bool IsBodyless(Reflector.CodeModel.IMethodDeclaration value)
            {
                return !(value.Body is Reflector.CodeModel.IBlockStatement) && !this.RequiresBody(value);
            }

            /// <summary>
            /// Resolves the field's declaring type and asks whether it is an enumeration. A
            /// declaring type that is not a type reference, or that does not resolve, counts as not
            /// an enum.
            /// </summary>
            private bool IsEnumMember(Reflector.CodeModel.IFieldDeclaration value)
            {
                Reflector.CodeModel.ITypeReference declaringType = value.DeclaringType as Reflector.CodeModel.ITypeReference;
                Reflector.CodeModel.ITypeDeclaration typeDeclaration = (declaringType != null) ? declaringType.Resolve() : null;
                return typeDeclaration != null && MemberNameFormatter.IsEnumeration(typeDeclaration);
            }

            /// <summary>
            /// Writes the "Assembly" property from the reference's ToString() text; a null
            /// reference writes nothing.
            /// </summary>
            private void WriteAssemblyProperty(Reflector.CodeModel.IAssemblyReference value, Reflector.CodeModel.IFormatter formatter)
            {
                if (value != null)
                {
                    formatter.WriteProperty(System.String.Intern("Assembly"), value.ToString());
                }
            }

            /// <summary>
            /// Every member notes its declaring type and that type's assembly as properties.
            /// </summary>
            private void WriteDeclaringType(Reflector.CodeModel.ITypeReference value, Reflector.CodeModel.IFormatter formatter)
            {
                // A null declaring type writes nothing, which is what callers get when their "as
                // ITypeReference" cast fails.
                if (value != null)
                {
                    formatter.WriteProperty(System.String.Intern("Declaring type"), MemberNameFormatter.GetFullName(value));
                    this.WriteAssemblyProperty(MemberNameFormatter.GetAssemblyReference(value), formatter);
                }
            }

            /// <summary>
            /// A nested body: its statements one level deeper.
            /// </summary>
            private void WriteIndentedStatement(Reflector.CodeModel.IStatement value, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteIndent();
                // The indent and the outdent happen even for a null statement, so indentation
                // levels stay paired whatever the body holds.
                if (value != null)
                {
                    this.WriteStatement(value, formatter);
                }
                formatter.WriteOutdent();
            }

            /// <summary>
            /// A statement inside a loop header, without its line break.
            /// </summary>
            private void WriteInlineStatement(Reflector.CodeModel.IStatement value, Reflector.CodeModel.IFormatter formatter)
            {
                Reflector.CodeModel.IExpressionStatement expressionStatement = value as Reflector.CodeModel.IExpressionStatement;
                // Only expression statements are written; any other statement, or null, leaves the
                // slot empty. A for loop without an initializer therefore prints "for (;
                // condition; increment)".
                if (expressionStatement != null)
                {
                    this.WriteExpression(expressionStatement.Expression, formatter);
                }
            }

            /// <summary>
            /// Variables print in the "name : type" form, with the name linked to the declaration
            /// and escaped with "@" when it is a keyword.
            /// </summary>
            private void WriteVariableDeclaration(Reflector.CodeModel.IVariableDeclaration value, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteDeclaration(value.Name, value, formatter);
                formatter.WriteKeyword(System.String.Intern(":"));
                this.WriteType(value.VariableType, formatter);
            }

            private void WriteExpressionStatement(Reflector.CodeModel.IExpressionStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                // The IlOffset scope covers only the expression; the line break is written after
                // the scope is disposed.
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    this.WriteExpression(statement.Expression, formatter);
                }
                formatter.WriteLine();
            }

            private void WriteGotoStatement(Reflector.CodeModel.IGotoStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("goto"));
                    formatter.Write(System.String.Intern(" "));
                    this.WriteDeclaration(statement.Name, formatter);
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// Labels stand one level to the left of the statements they mark.
            /// </summary>
            private void WriteLabeledStatement(Reflector.CodeModel.ILabeledStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteOutdent();
                this.WriteDeclaration(statement.Name, formatter);
                formatter.Write(System.String.Intern(":"));
                formatter.WriteLine();
                formatter.WriteIndent();
                // The outdent and indent pair returns to the current level before the labeled
                // statement is written. A label with no statement leaves just the "name:" line.
                if (statement.Statement != null)
                {
                    this.WriteStatement(statement.Statement, formatter);
                }
            }

            private void WriteConditionStatement(Reflector.CodeModel.IConditionStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                // Only the "if (condition)" head sits inside the offset scope. The branches are
                // indented below it without braces, so indentation alone shows where each branch
                // ends.
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("if"));
                    formatter.Write(System.String.Intern(" "));
                    formatter.Write(System.String.Intern("("));
                    this.WriteExpression(statement.Condition, formatter);
                    formatter.Write(System.String.Intern(")"));
                }
                formatter.WriteLine();
                this.WriteIndentedStatement(statement.Then, formatter);
                // An else part is written only when it has at least one statement; an empty else
                // block disappears from the output.
                if (statement.Else != null && statement.Else.Statements.Count > 0)
                {
                    formatter.WriteKeyword(System.String.Intern("else"));
                    formatter.WriteLine();
                    this.WriteIndentedStatement(statement.Else, formatter);
                }
            }

            private void WriteMethodReturnStatement(Reflector.CodeModel.IMethodReturnStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("return"));
                    // A return without a value prints the bare keyword.
                    if (statement.Expression != null)
                    {
                        formatter.Write(System.String.Intern(" "));
                        this.WriteExpression(statement.Expression, formatter);
                    }
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// The whole header, "for (init; condition; increment)", is inside the offset scope. A
            /// missing condition leaves the middle slot empty, and the body follows indented.
            /// </summary>
            private void WriteForStatement(Reflector.CodeModel.IForStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("for"));
                    formatter.Write(System.String.Intern(" "));
                    formatter.Write(System.String.Intern("("));
                    this.WriteInlineStatement(statement.Initializer, formatter);
                    formatter.Write(System.String.Intern("; "));
                    if (statement.Condition != null)
                    {
                        this.WriteExpression(statement.Condition, formatter);
                    }
                    formatter.Write(System.String.Intern("; "));
                    this.WriteInlineStatement(statement.Increment, formatter);
                    formatter.Write(System.String.Intern(")"));
                }
                formatter.WriteLine();
                this.WriteIndentedStatement(statement.Body, formatter);
            }

            private void WriteWhileStatement(Reflector.CodeModel.IWhileStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("while"));
                    formatter.Write(System.String.Intern(" "));
                    formatter.Write(System.String.Intern("("));
                    this.WriteExpression(statement.Condition, formatter);
                    formatter.Write(System.String.Intern(")"));
                }
                formatter.WriteLine();
                this.WriteIndentedStatement(statement.Body, formatter);
            }

            /// <summary>
            /// For a do loop, the "do" keyword and body are written before the offset scope opens,
            /// which then covers the trailing "while (condition)".
            /// </summary>
            private void WriteDoStatement(Reflector.CodeModel.IDoStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("do"));
                formatter.WriteLine();
                this.WriteIndentedStatement(statement.Body, formatter);
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("while"));
                    formatter.Write(System.String.Intern(" "));
                    formatter.Write(System.String.Intern("("));
                    this.WriteExpression(statement.Condition, formatter);
                    formatter.Write(System.String.Intern(")"));
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// Writes the try block, then each catch clause with its optional variable and "when"
            /// filter, then fault and finally blocks, each only when it has statements. No offset
            /// scope is opened for the try statement itself.
            /// </summary>
            private void WriteTryCatchFinallyStatement(Reflector.CodeModel.ITryCatchFinallyStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("try"));
                formatter.WriteLine();
                this.WriteIndentedStatement(statement.Try, formatter);
                foreach (Reflector.CodeModel.ICatchClause catchClause in statement.CatchClauses)
                {
                    formatter.WriteKeyword(System.String.Intern("catch"));
                    if (catchClause.Variable != null)
                    {
                        formatter.Write(System.String.Intern(" "));
                        formatter.Write(System.String.Intern("("));
                        this.WriteVariableDeclaration(catchClause.Variable, formatter);
                        formatter.Write(System.String.Intern(")"));
                    }
                    if (catchClause.Condition != null)
                    {
                        formatter.Write(System.String.Intern(" "));
                        formatter.WriteKeyword(System.String.Intern("when"));
                        formatter.Write(System.String.Intern(" "));
                        formatter.Write(System.String.Intern("("));
                        this.WriteExpression(catchClause.Condition, formatter);
                        formatter.Write(System.String.Intern(")"));
                    }
                    formatter.WriteLine();
                    this.WriteIndentedStatement(catchClause.Body, formatter);
                }
                if (statement.Fault != null && statement.Fault.Statements.Count > 0)
                {
                    formatter.WriteKeyword(System.String.Intern("fault"));
                    formatter.WriteLine();
                    // The fault body is written inside StartInsideFault, so the writer is told
                    // which statements belong to a fault handler; the using block closes that
                    // scope right after the body.
                    using (this.languageWriter.StartInsideFault())
                    {
                        this.WriteIndentedStatement(statement.Fault, formatter);
                    }
                }
                if (statement.Finally != null && statement.Finally.Statements.Count > 0)
                {
                    formatter.WriteKeyword(System.String.Intern("finally"));
                    formatter.WriteLine();
                    this.WriteIndentedStatement(statement.Finally, formatter);
                }
            }

            private void WriteThrowExceptionStatement(Reflector.CodeModel.IThrowExceptionStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("throw"));
                    // A throw without an expression, a rethrow, prints the bare keyword.
                    if (statement.Expression != null)
                    {
                        formatter.Write(System.String.Intern(" "));
                        this.WriteExpression(statement.Expression, formatter);
                    }
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// Event subscription prints as "event += listener", and removal below as "event -=
            /// listener", with a "this" target left out by WriteEventReferenceWithTarget.
            /// </summary>
            private void WriteAttachEventStatement(Reflector.CodeModel.IAttachEventStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    this.WriteEventReferenceWithTarget(statement.Event, formatter);
                    formatter.Write(System.String.Intern(" += "));
                    this.WriteExpression(statement.Listener, formatter);
                }
                formatter.WriteLine();
            }

            private void WriteRemoveEventStatement(Reflector.CodeModel.IRemoveEventStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    this.WriteEventReferenceWithTarget(statement.Event, formatter);
                    formatter.Write(System.String.Intern(" -= "));
                    this.WriteExpression(statement.Listener, formatter);
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// The switch head is inside the offset scope. The cases are indented one level; each
            /// case prints its labels, or "default:" for a case without a condition, with its body
            /// indented one level further.
            /// </summary>
            private void WriteSwitchStatement(Reflector.CodeModel.ISwitchStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("switch"));
                    formatter.Write(System.String.Intern(" "));
                    formatter.Write(System.String.Intern("("));
                    this.WriteExpression(statement.Expression, formatter);
                    formatter.Write(System.String.Intern(")"));
                }
                formatter.WriteLine();
                formatter.WriteIndent();
                foreach (Reflector.CodeModel.ISwitchCase switchCase in statement.Cases)
                {
                    Reflector.CodeModel.IConditionCase conditionCase = switchCase as Reflector.CodeModel.IConditionCase;
                    if (conditionCase != null)
                    {
                        this.WriteSwitchCaseCondition(conditionCase.Condition, formatter);
                    }
                    else
                    {
                        formatter.WriteKeyword(System.String.Intern("default"));
                        formatter.Write(System.String.Intern(":"));
                        formatter.WriteLine();
                    }
                    this.WriteIndentedStatement(switchCase.Body, formatter);
                }
                formatter.WriteOutdent();
            }

            /// <summary>
            /// Case values joined by "||" get one case label each.
            /// </summary>
            private void WriteSwitchCaseCondition(Reflector.CodeModel.IExpression condition, Reflector.CodeModel.IFormatter formatter)
            {
                Reflector.CodeModel.IBinaryExpression binaryExpression = condition as Reflector.CodeModel.IBinaryExpression;
                // The condition is a tree of values joined by "||" and is walked left then right,
                // so (1 || 2) || 3 prints "case 1:", "case 2:" and "case 3:" in that order. Any
                // other expression, including a single value, becomes one label.
                if (binaryExpression != null && binaryExpression.Operator == Reflector.CodeModel.BinaryOperator.BooleanOr)
                {
                    this.WriteSwitchCaseCondition(binaryExpression.Left, formatter);
                    this.WriteSwitchCaseCondition(binaryExpression.Right, formatter);
                    return;
                }
                formatter.WriteKeyword(System.String.Intern("case"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(condition, formatter);
                formatter.Write(System.String.Intern(":"));
                formatter.WriteLine();
            }

            /// <summary>
            /// Comment statements go through WriteComment, which writes one "// " line for each
            /// line of the text.
            /// </summary>
            private void WriteCommentStatement(Reflector.CodeModel.ICommentStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteComment(statement.Comment, formatter);
            }

            private void WriteBreakStatement(Reflector.CodeModel.IBreakStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("break"));
                }
                formatter.WriteLine();
            }

            private void WriteContinueStatement(Reflector.CodeModel.IContinueStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("continue"));
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// Prints "foreach (name : type in expression)", with the header in the offset scope
            /// and the body indented below it.
            /// </summary>
            private void WriteForEachStatement(Reflector.CodeModel.IForEachStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("foreach"));
                    formatter.Write(System.String.Intern(" "));
                    formatter.Write(System.String.Intern("("));
                    this.WriteVariableDeclaration(statement.Variable, formatter);
                    formatter.Write(System.String.Intern(" "));
                    formatter.WriteKeyword(System.String.Intern("in"));
                    formatter.Write(System.String.Intern(" "));
                    this.WriteExpression(statement.Expression, formatter);
                    formatter.Write(System.String.Intern(")"));
                }
                formatter.WriteLine();
                this.WriteIndentedStatement(statement.Body, formatter);
            }

            /// <summary>
            /// using, fixed and lock share one shape: a keyword header with its expression in the
            /// offset scope, then the indented body.
            /// </summary>
            private void WriteUsingStatement(Reflector.CodeModel.IUsingStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("using"));
                    formatter.Write(System.String.Intern(" "));
                    formatter.Write(System.String.Intern("("));
                    this.WriteExpression(statement.Expression, formatter);
                    formatter.Write(System.String.Intern(")"));
                }
                formatter.WriteLine();
                this.WriteIndentedStatement(statement.Body, formatter);
            }

            /// <summary>
            /// fixed also declares its pinned variable, as "(name : type = expression)".
            /// </summary>
            private void WriteFixedStatement(Reflector.CodeModel.IFixedStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("fixed"));
                    formatter.Write(System.String.Intern(" "));
                    formatter.Write(System.String.Intern("("));
                    this.WriteVariableDeclaration(statement.Variable, formatter);
                    formatter.Write(System.String.Intern(" = "));
                    this.WriteExpression(statement.Expression, formatter);
                    formatter.Write(System.String.Intern(")"));
                }
                formatter.WriteLine();
                this.WriteIndentedStatement(statement.Body, formatter);
            }

            private void WriteLockStatement(Reflector.CodeModel.ILockStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                using (this.languageWriter.IlOffset(statement.StartIlOffset))
                {
                    formatter.WriteKeyword(System.String.Intern("lock"));
                    formatter.Write(System.String.Intern(" "));
                    formatter.Write(System.String.Intern("("));
                    this.WriteExpression(statement.Expression, formatter);
                    formatter.Write(System.String.Intern(")"));
                }
                formatter.WriteLine();
                this.WriteIndentedStatement(statement.Body, formatter);
            }

            /// <summary>
            /// Prints "target = value" with single spaces around "=".
            /// </summary>
            private void WriteAssignExpression(Reflector.CodeModel.IAssignExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteExpression(expression.Target, formatter);
                formatter.Write(System.String.Intern(" = "));
                this.WriteExpression(expression.Expression, formatter);
            }

            private void WriteTypeReferenceExpression(Reflector.CodeModel.ITypeReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteTypeReference(expression.Type, formatter);
            }

            /// <summary>
            /// A field reference prints as "target.field", or just the field when it is static or
            /// implicit with no target. Property and method references below follow the same rule.
            /// </summary>
            private void WriteFieldReferenceExpression(Reflector.CodeModel.IFieldReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                if (expression.Target != null)
                {
                    this.WriteTargetAndDot(expression.Target, formatter);
                }
                this.WriteFieldReference(expression.Field, formatter);
            }

            private void WriteEventReferenceExpression(Reflector.CodeModel.IEventReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteEventReferenceWithTarget(expression, formatter);
            }

            private void WriteMethodReferenceExpression(Reflector.CodeModel.IMethodReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                if (expression.Target != null)
                {
                    this.WriteTargetAndDot(expression.Target, formatter);
                }
                this.WriteMethodReference(expression.Method, formatter);
            }

            private void WritePropertyReferenceExpression(Reflector.CodeModel.IPropertyReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                if (expression.Target != null)
                {
                    this.WriteTargetAndDot(expression.Target, formatter);
                }
                this.WritePropertyReference(expression.Property, formatter);
            }

            /// <summary>
            /// The argument list of a varargs call prints as the keyword "__arglist", whatever
            /// arguments it holds.
            /// </summary>
            private void WriteArgumentListExpression(Reflector.CodeModel.IArgumentListExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("__arglist"));
            }

            /// <summary>
            /// Prints "stackalloc Type[count]".
            /// </summary>
            private void WriteStackAllocateExpression(Reflector.CodeModel.IStackAllocateExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("stackalloc"));
                formatter.Write(System.String.Intern(" "));
                this.WriteType(expression.Type, formatter);
                formatter.Write(System.String.Intern("["));
                this.WriteExpression(expression.Expression, formatter);
                formatter.Write(System.String.Intern("]"));
            }

            /// <summary>
            /// Conditional expressions are fully parenthesised, "(c ? a : b)", as binary
            /// expressions are.
            /// </summary>
            private void WriteConditionExpression(Reflector.CodeModel.IConditionExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.Write(System.String.Intern("("));
                this.WriteExpression(expression.Condition, formatter);
                formatter.Write(System.String.Intern(" ? "));
                this.WriteExpression(expression.Then, formatter);
                formatter.Write(System.String.Intern(" : "));
                this.WriteExpression(expression.Else, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// A delegate creation prints as "new DelegateType(target.Method)", with the target
            /// left out when there is none.
            /// </summary>
            private void WriteDelegateCreateExpression(Reflector.CodeModel.IDelegateCreateExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("new"));
                formatter.Write(System.String.Intern(" "));
                this.WriteTypeReference(expression.DelegateType, formatter);
                formatter.Write(System.String.Intern("("));
                if (expression.Target != null)
                {
                    this.WriteTargetAndDot(expression.Target, formatter);
                }
                this.WriteMethodReference(expression.Method, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// An anonymous method prints "delegate(params)" on one line and its body indented
            /// below. The body is written inside StartAnonymousMethod for the captured method
            /// declaration, and the using block closes that scope afterwards.
            /// </summary>
            private void WriteAnonymousMethodExpression(Reflector.CodeModel.IAnonymousMethodExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("delegate"));
                formatter.Write(System.String.Intern("("));
                this.WriteParameterDeclarationList(expression.Parameters, formatter, this.configuration);
                formatter.Write(System.String.Intern(")"));
                formatter.WriteLine();
                using (this.languageWriter.StartAnonymousMethod(expression.CapturedMethodDeclaration))
                {
                    this.WriteIndentedStatement(expression.Body, formatter);
                }
            }

            /// <summary>
            /// Parameter and variable references link to their declarations with no description. A
            /// variable reference is resolved first, and the resolved declaration supplies the
            /// name.
            /// </summary>
            private void WriteArgumentReferenceExpression(Reflector.CodeModel.IArgumentReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteReference(expression.Parameter.Name, null, expression.Parameter, formatter);
            }

            /// <summary>
            /// A declaration inside an expression prints as "var name : type".
            /// </summary>
            private void WriteVariableDeclarationExpression(Reflector.CodeModel.IVariableDeclarationExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("var"));
                formatter.Write(System.String.Intern(" "));
                this.WriteVariableDeclaration(expression.Variable, formatter);
            }

            private void WriteVariableReferenceExpression(Reflector.CodeModel.IVariableReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                Reflector.CodeModel.IVariableDeclaration variable = expression.Variable.Resolve();
                this.WriteReference(variable.Name, null, variable, formatter);
            }

            private void WritePropertyIndexerExpression(Reflector.CodeModel.IPropertyIndexerExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteExpression(expression.Target, formatter);
                formatter.Write(System.String.Intern("["));
                this.WriteExpressionList(expression.Indices, formatter);
                formatter.Write(System.String.Intern("]"));
            }

            private void WriteArrayIndexerExpression(Reflector.CodeModel.IArrayIndexerExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteTarget(expression.Target, formatter);
                formatter.Write(System.String.Intern("["));
                this.WriteExpressionList(expression.Indices, formatter);
                formatter.Write(System.String.Intern("]"));
            }

            /// <summary>
            /// A call prints the method expression, which usually carries its target, then the
            /// arguments in parentheses.
            /// </summary>
            private void WriteMethodInvokeExpression(Reflector.CodeModel.IMethodInvokeExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteExpression(expression.Method, formatter);
                formatter.Write(System.String.Intern("("));
                this.WriteExpressionList(expression.Arguments, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            private void WriteDelegateInvokeExpression(Reflector.CodeModel.IDelegateInvokeExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                this.WriteTarget(expression.Target, formatter);
                formatter.Write(System.String.Intern("("));
                this.WriteExpressionList(expression.Arguments, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// Prints "new Type(args)" and, when there is an initializer, a space followed by that
            /// block expression, e.g. "new Point() [ X = 1,Y = 2 ]".
            /// </summary>
            private void WriteObjectCreateExpression(Reflector.CodeModel.IObjectCreateExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("new"));
                formatter.Write(System.String.Intern(" "));
                this.WriteType(expression.Type, formatter);
                formatter.Write(System.String.Intern("("));
                this.WriteExpressionList(expression.Arguments, formatter);
                formatter.Write(System.String.Intern(")"));
                if (expression.Initializer != null)
                {
                    formatter.Write(System.String.Intern(" "));
                    this.WriteBlockExpression(expression.Initializer, formatter);
                }
            }

            private void WriteThisReferenceExpression(Reflector.CodeModel.IThisReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("this"));
            }

            /// <summary>
            /// Address-of prints "&amp;expr", dereference prints "*expr", and ref and out arguments
            /// print their keyword followed by a space.
            /// </summary>
            private void WriteAddressOfExpression(Reflector.CodeModel.IAddressOfExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.Write(System.String.Intern("&"));
                this.WriteExpression(expression.Expression, formatter);
            }

            private void WriteAddressReferenceExpression(Reflector.CodeModel.IAddressReferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("ref"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(expression.Expression, formatter);
            }

            private void WriteAddressOutExpression(Reflector.CodeModel.IAddressOutExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("out"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(expression.Expression, formatter);
            }

            private void WriteAddressDereferenceExpression(Reflector.CodeModel.IAddressDereferenceExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.Write(System.String.Intern("*"));
                this.WriteExpression(expression.Expression, formatter);
            }

            private void WriteSizeOfExpression(Reflector.CodeModel.ISizeOfExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteKeyword(System.String.Intern("sizeof"));
                formatter.Write(System.String.Intern("("));
                this.WriteType(expression.Type, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// A query is wrapped in parentheses: the from clause on the first line, then the body
            /// indented one level.
            /// </summary>
            private void WriteQueryExpression(Reflector.CodeModel.IQueryExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.Write(System.String.Intern("("));
                this.WriteFromClause(expression.From, formatter);
                formatter.WriteLine();
                formatter.WriteIndent();
                this.WriteQueryBody(expression.Body, formatter);
                formatter.WriteOutdent();
                formatter.Write(System.String.Intern(")"));
            }

            /// <summary>
            /// Each clause gets its own line, and the final operation follows without a line break.
            /// A continuation is written after a space and recurses into this method for the next
            /// body.
            /// </summary>
            private void WriteQueryBody(Reflector.CodeModel.IQueryBody body, Reflector.CodeModel.IFormatter formatter)
            {
                foreach (Reflector.CodeModel.IQueryClause clause in body.Clauses)
                {
                    this.WriteQueryClause(clause, formatter);
                    formatter.WriteLine();
                }
                this.WriteQueryOperation(body.Operation, formatter);
                if (body.Continuation != null)
                {
                    formatter.Write(System.String.Intern(" "));
                    this.WriteQueryContinuation(body.Continuation, formatter);
                }
            }

            /// <summary>
            /// Lambda parameters print by name only, with no types, as "(a,b) =&gt; body", where
            /// the body is a single expression.
            /// </summary>
            private void WriteLambdaExpression(Reflector.CodeModel.ILambdaExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.Write(System.String.Intern("("));
                for (int i = 0; i < expression.Parameters.Count; i++)
                {
                    if (i != 0)
                    {
                        formatter.Write(System.String.Intern(","));
                    }
                    this.WriteDeclaration(expression.Parameters[i].Name, formatter);
                }
                formatter.Write(System.String.Intern(")"));
                formatter.Write(System.String.Intern(" "));
                formatter.WriteKeyword(System.String.Intern("=>"));
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(expression.Body, formatter);
            }

            /// <summary>
            /// Dynamic binary and unary expressions print exactly like their static counterparts,
            /// using the same operator tables.
            /// </summary>
            private void WriteDynamicBinaryExpression(Reflector.CodeModel.IDynamicBinaryExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                formatter.Write(System.String.Intern("("));
                this.WriteExpression(expression.Left, formatter);
                formatter.Write(System.String.Intern(" "));
                this.WriteBinaryOperator(expression.Operator, formatter);
                formatter.Write(System.String.Intern(" "));
                this.WriteExpression(expression.Right, formatter);
                formatter.Write(System.String.Intern(")"));
            }

            private void WriteDynamicUnaryExpression(Reflector.CodeModel.IDynamicUnaryExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                string prefix;
                string suffix;
                this.GetUnaryOperator(expression.Operator, out prefix, out suffix);
                formatter.Write(prefix);
                this.WriteExpression(expression.Expression, formatter);
                formatter.Write(suffix);
            }

            private void WriteStatementList(Reflector.CodeModel.IStatementCollection statements, Reflector.CodeModel.IFormatter formatter)
            {
                foreach (Reflector.CodeModel.IStatement statement in statements)
                {
                    this.WriteStatement(statement, formatter);
                }
            }

            /// <summary>
            /// A block writes its statements in order with no braces; an empty block writes nothing
            /// at all.
            /// </summary>
            private void WriteBlockStatement(Reflector.CodeModel.IBlockStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                if (statement.Statements.Count > 0)
                {
                    this.WriteStatementList(statement.Statements, formatter);
                }
            }

            /// <summary>
            /// The explicit try/finally does what the using blocks elsewhere do: the offset scope
            /// is disposed even if an argument fails to render, and the line break comes after the
            /// scope.
            /// </summary>
            private void WriteMemoryCopyStatement(Reflector.CodeModel.IMemoryCopyStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                System.IDisposable offsetScope = this.languageWriter.IlOffset(statement.StartIlOffset);
                try
                {
                    formatter.WriteKeyword(System.String.Intern("memcpy"));
                    formatter.Write(System.String.Intern("("));
                    this.WriteExpression(statement.Destination, formatter);
                    formatter.Write(System.String.Intern(","));
                    this.WriteExpression(statement.Source, formatter);
                    formatter.Write(System.String.Intern(","));
                    this.WriteExpression(statement.Length, formatter);
                    formatter.Write(System.String.Intern(")"));
                }
                finally
                {
                    if (offsetScope != null)
                    {
                        offsetScope.Dispose();
                    }
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// A debugger break prints the keyword "break". Unlike the other statements, its line
            /// break is written inside the offset scope.
            /// </summary>
            private void WriteDebugBreakStatement(Reflector.CodeModel.IDebugBreakStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                System.IDisposable offsetScope = this.languageWriter.IlOffset(statement.StartIlOffset);
                try
                {
                    formatter.WriteKeyword(System.String.Intern("break"));
                    formatter.WriteLine();
                }
                finally
                {
                    if (offsetScope != null)
                    {
                        offsetScope.Dispose();
                    }
                }
            }

            /// <summary>
            /// Prints "memset(offset,value,length)" inside the offset scope, mirroring memcpy.
            /// </summary>
            private void WriteMemoryInitializeStatement(Reflector.CodeModel.IMemoryInitializeStatement statement, Reflector.CodeModel.IFormatter formatter)
            {
                System.IDisposable offsetScope = this.languageWriter.IlOffset(statement.StartIlOffset);
                try
                {
                    formatter.WriteKeyword(System.String.Intern("memset"));
                    formatter.Write(System.String.Intern("("));
                    this.WriteExpression(statement.Offset, formatter);
                    formatter.Write(System.String.Intern(","));
                    this.WriteExpression(statement.Value, formatter);
                    formatter.Write(System.String.Intern(","));
                    this.WriteExpression(statement.Length, formatter);
                    formatter.Write(System.String.Intern(")"));
                }
                finally
                {
                    if (offsetScope != null)
                    {
                        offsetScope.Dispose();
                    }
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// The text is split on '\n' only, so a "\r\n" line ending leaves a '\r' at the end of
            /// each piece. Every piece, including a blank one between two line breaks, gets its own
            /// "// " line.
            /// </summary>
            private void WriteComment(Reflector.CodeModel.IComment comment, Reflector.CodeModel.IFormatter formatter)
            {
                string text = comment.Text;
                char[] separators = new char[] { '\n' };
                string[] lines = text.Split(separators);
                for (int i = 0; i < lines.Length; i++)
                {
                    string line = lines[i];
                    formatter.WriteComment(System.String.Intern("// "));
                    formatter.WriteComment(line);
                    formatter.WriteLine();
                }
            }

            /// <summary>
            /// Recurses into the element type first, then writes one bracket pair per array level
            /// with Count - 1 commas, so a two-dimensional array adds "[,]". Non-array types add
            /// nothing.
            /// </summary>
            private void WriteArrayDimensions(Reflector.CodeModel.IType type, Reflector.CodeModel.IFormatter formatter)
            {
                Reflector.CodeModel.IArrayType arrayType = type as Reflector.CodeModel.IArrayType;
                if (arrayType != null)
                {
                    if (arrayType.ElementType != null)
                    {
                        this.WriteArrayDimensions(arrayType.ElementType, formatter);
                    }
                    if (arrayType.Dimensions.Count > 0)
                    {
                        formatter.Write(System.String.Intern("["));
                        for (int i = 1; i < arrayType.Dimensions.Count; i++)
                        {
                            formatter.Write(System.String.Intern(","));
                        }
                        formatter.Write(System.String.Intern("]"));
                    }
                }
            }

            /// <summary>
            /// Dispatches on the literal's runtime type. Null prints "null", chars and strings use
            /// their own writers, and all eight integer types go to WriteIntegerLiteral. Any other
            /// type throws ArgumentException.
            /// </summary>
            private void WriteLiteralExpression(Reflector.CodeModel.ILiteralExpression expression, Reflector.CodeModel.IFormatter formatter)
            {
                if (expression.Value == null)
                {
                    this.WriteNullLiteral(formatter);
                    return;
                }
                if (expression.Value is char)
                {
                    this.WriteCharLiteral((char)expression.Value, formatter);
                    return;
                }
                if (expression.Value is string)
                {
                    this.WriteStringLiteral((string)expression.Value, formatter);
                    return;
                }
                if (expression.Value is byte)
                {
                    this.WriteIntegerLiteral((System.IConvertible)expression.Value, formatter);
                    return;
                }
                if (expression.Value is sbyte)
                {
                    this.WriteIntegerLiteral((System.IConvertible)expression.Value, formatter);
                    return;
                }
                if (expression.Value is short)
                {
                    this.WriteIntegerLiteral((System.IConvertible)expression.Value, formatter);
                    return;
                }
                if (expression.Value is ushort)
                {
                    this.WriteIntegerLiteral((System.IConvertible)expression.Value, formatter);
                    return;
                }
                if (expression.Value is int)
                {
                    this.WriteIntegerLiteral((System.IConvertible)expression.Value, formatter);
                    return;
                }
                if (expression.Value is uint)
                {
                    this.WriteIntegerLiteral((System.IConvertible)expression.Value, formatter);
                    return;
                }
                if (expression.Value is long)
                {
                    this.WriteIntegerLiteral((System.IConvertible)expression.Value, formatter);
                    return;
                }
                if (expression.Value is ulong)
                {
                    this.WriteIntegerLiteral((System.IConvertible)expression.Value, formatter);
                    return;
                }
                // A float prints in invariant culture with an "f" suffix, e.g. 1.5f prints "1.5f".
                // A double uses the "r" round-trip format, so 0.1 prints "0.1" and reads back as
                // the same value.
                if (expression.Value is float)
                {
                    float singleValue = (float)expression.Value;
                    formatter.WriteLiteral(singleValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    formatter.WriteLiteral(System.String.Intern("f"));
                    return;
                }
                if (expression.Value is double)
                {
                    double doubleValue = (double)expression.Value;
                    formatter.WriteLiteral(doubleValue.ToString(System.String.Intern("r"), System.Globalization.CultureInfo.InvariantCulture));
                    return;
                }
                // A decimal prints its invariant digits with no suffix, and a bool prints the word
                // true or false.
                if (expression.Value is decimal)
                {
                    decimal decimalValue = (decimal)expression.Value;
                    formatter.WriteLiteral(decimalValue.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    return;
                }
                if (expression.Value is bool)
                {
                    bool booleanValue = (bool)expression.Value;
                    formatter.WriteLiteral(booleanValue ? System.String.Intern("true") : System.String.Intern("false"));
                    return;
                }
                throw new System.ArgumentException(System.String.Intern("Unknown literal type."), System.String.Intern("expression"));
            }

            /// <summary>
            /// Codes below 32 or at 127 and above print as "chr(n)", e.g. a line feed prints
            /// "chr(10)" and 'é' prints "chr(233)". Printable characters sit in single quotes, and
            /// a double quote character is written as \".
            /// </summary>
            private void WriteCharLiteral(char value, Reflector.CodeModel.IFormatter formatter)
            {
                ushort code = value;
                if (code < 32 || code >= 127)
                {
                    formatter.WriteKeyword(System.String.Intern("chr"));
                    formatter.Write(System.String.Intern("("));
                    formatter.WriteLiteral(code.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    formatter.Write(System.String.Intern(")"));
                    return;
                }
                formatter.WriteLiteral(System.String.Intern("'"));
                formatter.WriteLiteral((value == '"') ? System.String.Intern("\\\"") : value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                formatter.WriteLiteral(System.String.Intern("'"));
            }

            /// <summary>
            /// Splits the string into runs of printable characters and "chr(n)" calls joined by
            /// "+". Tracing "A\nB": 'A' is pending, the line feed writes "\"A\"", "+" and
            /// "chr(10)", then 'B' is pending and the end writes "+" and "\"B\"", giving
            /// "A"+chr(10)+"B". Two control characters in a row give "chr(13)+chr(10)". Null and
            /// empty strings print "\"\"".
            /// </summary>
            private void WriteStringLiteral(string value, Reflector.CodeModel.IFormatter formatter)
            {
                if (value == null || value.Length == 0)
                {
                    formatter.WriteLiteral(System.String.Intern("\"\""));
                    return;
                }
                string pending = string.Empty;
                bool afterCharCode = false;
                for (int i = 0; i < value.Length; i++)
                {
                    char character = value[i];
                    ushort code = character;
                    if (code < 32 || code > 126)
                    {
                        // afterCharCode makes the "+" come before the next piece only after a
                        // chr() call, so the output never starts or ends with "+".
                        if (afterCharCode)
                        {
                            formatter.Write(System.String.Intern("+"));
                            afterCharCode = false;
                        }
                        if (pending.Length != 0)
                        {
                            formatter.WriteLiteral(System.String.Intern("\"") + pending + System.String.Intern("\""));
                            formatter.Write(System.String.Intern("+"));
                        }
                        formatter.WriteKeyword(System.String.Intern("chr"));
                        formatter.Write(System.String.Intern("("));
                        formatter.WriteLiteral(code.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        formatter.Write(System.String.Intern(")"));
                        pending = string.Empty;
                        afterCharCode = true;
                    }
                    else if (character == '"')
                    {
                        // Double quotes are escaped inside the pending run rather than ending it.
                        pending += System.String.Intern("\\\"");
                    }
                    else
                    {
                        pending = string.Concat(pending, character);
                    }
                }
                if (pending.Length != 0)
                {
                    if (afterCharCode)
                    {
                        formatter.Write(System.String.Intern("+"));
                    }
                    formatter.WriteLiteral(System.String.Intern("\"") + pending + System.String.Intern("\""));
                }
            }

            /// <summary>
            /// Decimal writes the invariant digits. Hexadecimal writes "0x" followed by uppercase
            /// hex digits, e.g. 255 gives "0xFF", and a negative int shows its two's-complement
            /// form, so -1 gives "0xFFFFFFFF".
            /// </summary>
            private void WriteIntegerLiteral(System.IConvertible value, Reflector.CodeModel.IFormatter formatter)
            {
                System.IFormattable formattable = (System.IFormattable)value;
                switch (this.GetNumberFormat(value))
                {
                    case CSharpLanguage2.CSharpLanguageWriter.NumberFormat.Decimal:
                        formatter.WriteLiteral(formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture));
                        break;
                    case CSharpLanguage2.CSharpLanguageWriter.NumberFormat.Hexadecimal:
                        formatter.WriteLiteral(System.String.Intern("0x") + formattable.ToString(System.String.Intern("X"), System.Globalization.CultureInfo.InvariantCulture));
                        break;
                }
            }

            private CSharpLanguage2.CSharpLanguageWriter.NumberFormat GetNumberFormat(System.IConvertible value)
            {
                CSharpLanguage2.CSharpLanguageWriter.NumberFormat format = this.numberFormat;
                if (format == CSharpLanguage2.CSharpLanguageWriter.NumberFormat.Default)
                {
                    // Under Default the choice is per value. Numbers below 16, including every
                    // negative number, print in decimal. Multiples of 10 below 1000 also print in
                    // decimal, and everything else prints in hex: 15 gives "15", 100 gives "100",
                    // 255 gives "0xFF" and 1000 gives "0x3E8". A ulong is unboxed and cast because
                    // ToInt64 would throw for values above long.MaxValue; in an unchecked context
                    // such values wrap to negative numbers and so print in decimal.
                    long number = (value is ulong) ? (long)(ulong)value : value.ToInt64(System.Globalization.CultureInfo.InvariantCulture);
                    if (number < 16L)
                    {
                        return CSharpLanguage2.CSharpLanguageWriter.NumberFormat.Decimal;
                    }
                    if (number % 10L == 0L && number < 1000L)
                    {
                        return CSharpLanguage2.CSharpLanguageWriter.NumberFormat.Decimal;
                    }
                    return CSharpLanguage2.CSharpLanguageWriter.NumberFormat.Hexadecimal;
                }
                return format;
            }

            private void WriteNullLiteral(Reflector.CodeModel.IFormatter formatter)
            {
                formatter.WriteLiteral(System.String.Intern("null"));
            }

            /// <summary>
            /// Writes a member's documentation text only when "Documentation" is "true" and the
            /// text is non-empty. Each line has its leading white space trimmed and is written as a
            /// "// " line.
            /// </summary>
            private void WriteDocumentation(Reflector.CodeModel.IDocumentationProvider provider, Reflector.CodeModel.IFormatter formatter)
            {
                if (this.configuration[System.String.Intern("Documentation")] == System.String.Intern("true"))
                {
                    string documentation = provider.Documentation;
                    if (documentation != null && documentation.Length > 0)
                    {
                        using (System.IO.StringReader reader = new System.IO.StringReader(documentation))
                        {
                            while (reader.Peek() != -1)
                            {
                                string line = reader.ReadLine();
                                // TrimStart with an empty array trims leading white space, so
                                // indented XML documentation lines start at the comment marker.
                                line = line.TrimStart(new char[] { });
                                formatter.WriteComment(System.String.Intern("// "));
                                formatter.WriteComment(line);
                                formatter.WriteLine();
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// A type's hover text is its full name as MemberNameFormatter builds it.
            /// </summary>
            private string GetTypeReferenceDescription(Reflector.CodeModel.ITypeReference typeReference)
            {
                return MemberNameFormatter.GetFullName(typeReference);
            }

            /// <summary>
            /// Renders "name:Type" into a fresh StringFormatter and returns its text, so
            /// descriptions use the same type spelling as the main output.
            /// </summary>
            private string GetFieldReferenceDescription(Reflector.CodeModel.IFieldReference fieldReference)
            {
                Reflector.CodeModel.IFormatter description = new CSharpLanguage2.CSharpLanguageWriter.StringFormatter();
                description.Write(fieldReference.Name);
                description.WriteKeyword(System.String.Intern(":"));
                this.WriteType(fieldReference.FieldType, description);
                return description.ToString();
            }

            /// <summary>
            /// Builds "Namespace.Type.Name[of T](params)", with "..." added for varargs methods.
            /// The configuration passed to WriteParameterDeclarationList is null, so parameter
            /// attributes never appear in the description.
            /// </summary>
            private string GetMethodReferenceDescription(Reflector.CodeModel.IMethodReference methodReference)
            {
                Reflector.CodeModel.IFormatter description = new CSharpLanguage2.CSharpLanguageWriter.StringFormatter();
                description.Write(this.GetTypeReferenceDescription(methodReference.DeclaringType as Reflector.CodeModel.ITypeReference));
                description.Write(System.String.Intern("."));
                description.Write(methodReference.Name);
                this.WriteGenericArgumentList(methodReference.GenericArguments, description);
                description.Write(System.String.Intern("("));
                this.WriteParameterDeclarationList(methodReference.Parameters, description, null);
                if (methodReference.CallingConvention == Reflector.CodeModel.MethodCallingConvention.VariableArguments)
                {
                    if (methodReference.Parameters.Count > 0)
                    {
                        description.Write(System.String.Intern(","));
                    }
                    description.Write(System.String.Intern("..."));
                }
                description.Write(System.String.Intern(")"));
                return description.ToString();
            }

            private string GetPropertyReferenceDescription(Reflector.CodeModel.IPropertyReference propertyReference)
            {
                Reflector.CodeModel.IFormatter description = new CSharpLanguage2.CSharpLanguageWriter.StringFormatter();
                description.WriteKeyword(System.String.Intern("this"));
                description.Write(System.String.Intern("@"));
                description.Write(this.GetTypeReferenceDescription(propertyReference.DeclaringType as Reflector.CodeModel.ITypeReference));
                description.Write(System.String.Intern("."));
                description.WriteDeclaration(propertyReference.Name);
                Reflector.CodeModel.IParameterDeclarationCollection parameters = propertyReference.Parameters;
                if (parameters.Count > 0)
                {
                    description.Write(System.String.Intern("("));
                    this.WriteParameterDeclarationList(parameters, description, null);
                    description.Write(System.String.Intern(")"));
                }
                description.WriteKeyword(System.String.Intern(":"));
                this.WriteType(propertyReference.PropertyType, description);
                return description.ToString();
            }

            private string GetEventReferenceDescription(Reflector.CodeModel.IEventReference eventReference)
            {
                Reflector.CodeModel.IFormatter description = new CSharpLanguage2.CSharpLanguageWriter.StringFormatter();
                description.WriteKeyword(System.String.Intern("event"));
                description.Write(System.String.Intern("@"));
                description.Write(this.GetTypeReferenceDescription(eventReference.DeclaringType as Reflector.CodeModel.ITypeReference));
                description.Write(System.String.Intern("."));
                description.WriteDeclaration(eventReference.Name);
                description.WriteKeyword(System.String.Intern(":"));
                this.WriteType(eventReference.EventType, description);
                return description.ToString();
            }

            /// <summary>
            /// Checks the namespace and name, and also requires the type's assembly to be named
            /// exactly "SYSTEM" or exactly "system". IsFromAssembly compares names with a
            /// case-sensitive ==, so no other spelling of the assembly name matches.
            /// </summary>
            private static bool IsType(Reflector.CodeModel.IType type, string namespaceName, string name)
            {
                if (!IsType(type, namespaceName, name, System.String.Intern("SYSTEM")))
                {
                    return IsType(type, namespaceName, name, System.String.Intern("system"));
                }
                return true;
            }

            /// <summary>
            /// Custom modifiers are looked through, so a modreq or modopt wrapper around a type
            /// matches the same check as the bare type. Any other type kind never matches.
            /// </summary>
            private static bool IsType(Reflector.CodeModel.IType type, string namespaceName, string name, string assemblyName)
            {
                Reflector.CodeModel.ITypeReference typeReference = type as Reflector.CodeModel.ITypeReference;
                if (typeReference != null)
                {
                    if (typeReference.Name == name && typeReference.Namespace == namespaceName)
                    {
                        return IsFromAssembly(typeReference, assemblyName);
                    }
                    return false;
                }
                Reflector.CodeModel.IRequiredModifier requiredModifier = type as Reflector.CodeModel.IRequiredModifier;
                if (requiredModifier != null)
                {
                    return IsType(requiredModifier.ElementType, namespaceName, name);
                }
                Reflector.CodeModel.IOptionalModifier optionalModifier = type as Reflector.CodeModel.IOptionalModifier;
                if (optionalModifier != null)
                {
                    return IsType(optionalModifier.ElementType, namespaceName, name);
                }
                return false;
            }

            private static bool IsFromAssembly(Reflector.CodeModel.ITypeReference typeReference, string assemblyName)
            {
                return MemberNameFormatter.GetAssemblyReference(typeReference).Name == assemblyName;
            }

            /// <summary>
            /// Tries an assembly named exactly "System" first and then "system", and returns the
            /// first attribute on the provider, in declaration order, whose constructor's type
            /// matches; null when none does.
            /// </summary>
            private Reflector.CodeModel.ICustomAttribute FindCustomAttribute(Reflector.CodeModel.ICustomAttributeProvider provider, string namespaceName, string name)
            {
                Reflector.CodeModel.ICustomAttribute customAttribute = this.FindCustomAttribute(provider, namespaceName, name, System.String.Intern("System"));
                if (customAttribute == null)
                {
                    customAttribute = this.FindCustomAttribute(provider, namespaceName, name, System.String.Intern("system"));
                }
                return customAttribute;
            }

            private Reflector.CodeModel.ICustomAttribute FindCustomAttribute(Reflector.CodeModel.ICustomAttributeProvider provider, string namespaceName, string name, string assemblyName)
            {
                foreach (Reflector.CodeModel.ICustomAttribute customAttribute in provider.Attributes)
                {
                    if (IsType(customAttribute.Constructor.DeclaringType, namespaceName, name, assemblyName))
                    {
                        return customAttribute;
                    }
                }
                return null;
            }

            /// <summary>
            /// Only a DefaultParameterValueAttribute from an assembly named exactly "System", with
            /// exactly one argument, counts. An argument that is not a literal also gives null.
            /// </summary>
            private Reflector.CodeModel.ILiteralExpression GetDefaultParameterValue(Reflector.CodeModel.IParameterDeclaration parameter)
            {
                Reflector.CodeModel.ICustomAttribute customAttribute = this.FindCustomAttribute(parameter, System.String.Intern("System.Runtime.InteropServices"), System.String.Intern("DefaultParameterValueAttribute"), System.String.Intern("System"));
                if (customAttribute != null && customAttribute.Arguments.Count == 1)
                {
                    return customAttribute.Arguments[0] as Reflector.CodeModel.ILiteralExpression;
                }
                return null;
            }

            /// <summary>
            /// Recognises a field-like event: add and remove accessors present, no raise accessor,
            /// and both accessors following the Combine or Remove pattern on the same field. It
            /// returns that field, or null in every other case.
            /// </summary>
            private static Reflector.CodeModel.IFieldReference GetEventField(Reflector.CodeModel.IEventDeclaration eventDeclaration)
            {
                Reflector.CodeModel.IMethodDeclaration addMethod = MemberNameFormatter.GetAddMethod(eventDeclaration);
                Reflector.CodeModel.IMethodDeclaration removeMethod = MemberNameFormatter.GetRemoveMethod(eventDeclaration);
                Reflector.CodeModel.IMethodDeclaration invokeMethod = MemberNameFormatter.GetInvokeMethod(eventDeclaration);
                if (addMethod != null && removeMethod != null && invokeMethod == null)
                {
                    Reflector.CodeModel.IFieldReference addField = GetEventField(eventDeclaration, addMethod, System.String.Intern("Combine"));
                    if (addField != null)
                    {
                        Reflector.CodeModel.IFieldReference removeField = GetEventField(eventDeclaration, removeMethod, System.String.Intern("Remove"));
                        if (removeField != null && addField.Equals(removeField))
                        {
                            return addField;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Matches the exact accessor body field = (EventType) System.Delegate.Combine(field,
            /// value), or Remove in place of Combine. The body must hold exactly one statement, the
            /// cast must target the event's own type, the first call argument must equal the
            /// assigned field reference, and the called method must take two parameters. Any
            /// deviation returns null.
            /// </summary>
            private static Reflector.CodeModel.IFieldReference GetEventField(Reflector.CodeModel.IEventDeclaration eventDeclaration, Reflector.CodeModel.IMethodDeclaration accessor, string delegateMethodName)
            {
                Reflector.CodeModel.IBlockStatement body = accessor.Body as Reflector.CodeModel.IBlockStatement;
                if (body != null && body.Statements.Count == 1)
                {
                    Reflector.CodeModel.IExpressionStatement expressionStatement = body.Statements[0] as Reflector.CodeModel.IExpressionStatement;
                    if (expressionStatement != null)
                    {
                        Reflector.CodeModel.IAssignExpression assignExpression = expressionStatement.Expression as Reflector.CodeModel.IAssignExpression;
                        if (assignExpression != null)
                        {
                            Reflector.CodeModel.IFieldReferenceExpression fieldReferenceExpression = assignExpression.Target as Reflector.CodeModel.IFieldReferenceExpression;
                            if (fieldReferenceExpression != null)
                            {
                                Reflector.CodeModel.ICastExpression castExpression = assignExpression.Expression as Reflector.CodeModel.ICastExpression;
                                if (castExpression != null && castExpression.TargetType.Equals(eventDeclaration.EventType))
                                {
                                    Reflector.CodeModel.IMethodInvokeExpression invokeExpression = castExpression.Expression as Reflector.CodeModel.IMethodInvokeExpression;
                                    if (invokeExpression != null && invokeExpression.Arguments.Count == 2 && invokeExpression.Arguments[0].Equals(fieldReferenceExpression))
                                    {
                                        Reflector.CodeModel.IMethodReferenceExpression methodReferenceExpression = invokeExpression.Method as Reflector.CodeModel.IMethodReferenceExpression;
                                        if (methodReferenceExpression != null && IsType(methodReferenceExpression.Method.DeclaringType, System.String.Intern("System"), System.String.Intern("Delegate")) && methodReferenceExpression.Method.Name == delegateMethodName && methodReferenceExpression.Method.Parameters.Count == 2)
                                        {
                                            return fieldReferenceExpression.Field;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// True only for a method that is both virtual and abstract in a type that is not an
            /// interface. Interface members never count, so they are not treated as abstract
            /// bodies. The declaring type must resolve.
            /// </summary>
            private static bool IsAbstractMember(Reflector.CodeModel.IMethodDeclaration methodDeclaration)
            {
                Reflector.CodeModel.ITypeDeclaration declaringType = (methodDeclaration.DeclaringType as Reflector.CodeModel.ITypeReference).Resolve();
                if (!declaringType.Interface && methodDeclaration.Virtual && methodDeclaration.Abstract)
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Decides by name alone, ".ctor" or ".cctor"; the SpecialName flag is not consulted
            /// here.
            /// </summary>
            private bool IsConstructor(Reflector.CodeModel.IMethodDeclaration methodDeclaration)
            {
                return methodDeclaration.Name == System.String.Intern(".ctor") || methodDeclaration.Name == System.String.Intern(".cctor");
            }

            private void WriteDeclaration(string name, Reflector.CodeModel.IFormatter formatter)
            {
                if (System.Array.IndexOf(this.keywords, name.ToLower(System.Globalization.CultureInfo.InvariantCulture)) != -1)
                {
                    formatter.Write(System.String.Intern("@"));
                    formatter.WriteDeclaration(name);
                    formatter.Write(System.String.Intern(""));
                    return;
                }
                formatter.WriteDeclaration(name);
            }

            /// <summary>
            /// Same escaping as above, but the declaration is linked to the target object.
            /// </summary>
            private void WriteDeclaration(string name, object target, Reflector.CodeModel.IFormatter formatter)
            {
                if (System.Array.IndexOf(this.keywords, name.ToLower(System.Globalization.CultureInfo.InvariantCulture)) != -1)
                {
                    formatter.Write(System.String.Intern("@"));
                    formatter.WriteDeclaration(name, target);
                    formatter.Write(System.String.Intern(""));
                    return;
                }
                formatter.WriteDeclaration(name, target);
            }

            /// <summary>
            /// Same escaping for references, which keep their description and link target.
            /// </summary>
            private void WriteReference(string name, string description, object target, Reflector.CodeModel.IFormatter formatter)
            {
                if (System.Array.IndexOf(this.keywords, name.ToLower(System.Globalization.CultureInfo.InvariantCulture)) != -1)
                {
                    formatter.Write(System.String.Intern("@"));
                    formatter.WriteReference(name, description, target);
                    formatter.Write(System.String.Intern(""));
                    return;
                }
                formatter.WriteReference(name, description, target);
            }

            /// <summary>
            /// A plain-text IFormatter used for building descriptions. It keeps only the text:
            /// links, declaration targets and styling are dropped, and properties are not written.
            /// Indentation is one space per level, applied to the first write after a line break.
            /// </summary>
            internal sealed class StringFormatter : Reflector.CodeModel.IFormatter
            {
                /// <summary>
                /// Writes with the invariant culture, so line breaks and any numbers the writer
                /// formats do not depend on the current culture.
                /// </summary>
                private System.IO.StringWriter writer = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
                private int indent = 0;
                /// <summary>
                /// Starts false, so the first line gets no indent even after WriteIndent; only text
                /// after a WriteLine is indented.
                /// </summary>
                private bool lineStart;

                public StringFormatter()
                {
                }

                public override string ToString()
                {
                    return this.writer.ToString();
                }

                public void Write(string value)
                {
                    this.ApplyIndent();
                    this.writer.Write(value);
                }

                public void WriteDeclaration(string value)
                {
                    this.WriteText(value);
                }

                public void WriteDeclaration(string value, object target)
                {
                    this.WriteText(value);
                }

                public void WriteComment(string value)
                {
                    this.WriteColored(value, 8421504);
                }

                public void WriteLiteral(string value)
                {
                    this.WriteColored(value, 8388608);
                }

                public void WriteKeyword(string value)
                {
                    this.WriteColored(value, 128);
                }

                public void WriteIndent()
                {
                    this.indent++;
                }

                public void WriteLine()
                {
                    this.writer.WriteLine();
                    this.lineStart = true;
                }

                public void WriteOutdent()
                {
                    this.indent--;
                }

                public void WriteReference(string value, string description, object target)
                {
                    this.ApplyIndent();
                    this.writer.Write(value);
                }

                /// <summary>
                /// Writes nothing; descriptions carry no properties.
                /// </summary>
                public void WriteProperty(string name, string value)
                {
                }

                private void WriteText(string value)
                {
                    this.ApplyIndent();
                    this.writer.Write(value);
                }

                private void WriteColored(string value, int color)
                {
                    this.ApplyIndent();
                    this.writer.Write(value);
                }

                /// <summary>
                /// Runs before every text write, and writes the indent only once per line. A
                /// negative indent, after more outdents than indents, writes nothing.
                /// </summary>
                private void ApplyIndent()
                {
                    if (this.lineStart)
                    {
                        for (int i = 0; i < this.indent; i++)
                        {
                            this.writer.Write(System.String.Intern(" "));
                        }
                        this.lineStart = false;
                    }
                }
            }

            internal enum IndentLevel : int
            {
                None = 0,
                Single = 1,
                Double = 2,
                Triple = 3,
                Quadruple = 4,
            }

            /// <summary>
            /// Default leaves the choice to GetNumberFormat for each value; Hexadecimal and Decimal
            /// force one form for every integer literal.
            /// </summary>
            internal enum NumberFormat : int
            {
                Default = 0,
                Hexadecimal = 1,
                Decimal = 2,
            }
        }
    }
}
