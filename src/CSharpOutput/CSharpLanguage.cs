/*
 * Serves as the C# output language: GetWriter checks any caller-supplied writer delegate and then
 * returns a new CSharpLanguageWriter bound to one formatter and one configuration. Each writer
 * reads its options from the configuration when it is built, while a static constructor fills
 * three lookup tables that all writers share. The Write methods send header lines, optional
 * attributes and name/value properties for assemblies, references, modules, resources and
 * namespaces to the formatter. showAttributes is switched for the length of an attribute block and
 * then put back. conflictingNames exists only while WriteNamespace runs and is set to null when it
 * ends.
 */
using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Security;
using System.Security.Policy;
using System.Reflection;

using Reflector;
using Reflector.CodeModel;

using Configuration2;

namespace CSharpOutput
{
	#pragma warning disable 1591

	internal sealed partial class CSharpLanguage : ILanguage
	{
		#region ILanguage Members

		/// <summary>
		/// Fixed values: the language is shown as "C#" and files get the ".cs" extension.
		/// </summary>
		public String Name { get{ return "C#"; } }
		public String FileExtension { get{ return ".cs"; } }

		/// <summary>
		/// Always true for this language, whatever the configuration.
		/// </summary>
		public bool Translate { get{ return true; } }

		/// <summary>
		/// Each call builds a new writer and caches nothing. The delegate check runs before the
		/// writer is made, so a refused caller gets no writer at all.
		/// </summary>
		public ILanguageWriter GetWriter(IFormatter format, ILanguageWriterConfiguration configuration)
		{
			// The `as` cast gives null when the configuration does not implement the delegate
			// interface, and then the trust check is skipped.
			ILanguageWriterDelegateConfiguration cfgDelegate = configuration as ILanguageWriterDelegateConfiguration;
			if (cfgDelegate != null && cfgDelegate.WriterDelegate != null)
			{
				// A caller in another assembly that supplies its own writer delegate must pass
				// SignatureVerifier.IsTrustedAssembly, or a PolicyException is thrown; callers without a
				// delegate, and calls from this assembly, skip the check.
				if (Assembly.GetExecutingAssembly() != Assembly.GetCallingAssembly() && SignatureVerifier.IsTrustedAssembly(Assembly.GetCallingAssembly()) == false)
					throw new PolicyException();
			}
			
			// Because every writer is new, per-writer state such as showAttributes,
			// conflictingNames and itemCache is never shared between writers.
			return new CSharpLanguageWriter(format, configuration);
		}

		#endregion

        private sealed partial class CSharpLanguageWriter : ILanguageWriter
        {
            #region Class Data Members

            IFormatter formatter;
            ILanguageWriterConfiguration configuration;
            /// <summary>
            /// Wraps the configured writer delegate first in a NullCheckingLanguageWriter and then
            /// in an ExceptionGuardingLanguageWriter. It is built even when there is no delegate,
            /// with null passed inside.
            /// </summary>
            readonly ExceptionGuardingLanguageWriter constituentOffsets;
            /// <summary>
            /// The three static tables are filled once by the static constructor and are only read
            /// afterwards in the code here. All writers share them.
            /// </summary>
            private static readonly Hashtable emphasisNames;
            private static readonly Hashtable keywordAliases;
            private static readonly Hashtable dev;
            /// <summary>
            /// conflictingNames is filled only by WriteNamespace, and only when attributes are
            /// shown; it is null at other times.
            /// </summary>
            private ArrayList conflictingNames, enclosingTypes;
            private bool writeHeaders = true;
            private bool showAttributes;
            private bool inBinaryOperand = true;
            private bool compactMode;
            private MemberNameFilter currentFilter;
            private IParameterDeclaration currentParameter;
            private ITypeDeclaration currentType;
            private IType currentDeclaringType;
            /// <summary>
            /// Keeps the enum's zero default when the number-format option is absent, because the
            /// constructor assigns it only inside the null check.
            /// </summary>
            private NumberFormatStyle numberFormatStyle;
            /// <summary>
            /// Created per writer instance, so no cache entries are shared between writers.
            /// </summary>
            private readonly Hashtable itemCache = new Hashtable();
            /// <summary>
            /// C# keywords, laid out four to a row.
            /// </summary>
            private string[] keywords = new string[] {
													"abstract", "event",	"new",			"struct",
													"as",		"explicit", "null",			"switch",
													"base",		"extern",	"object",		"this",
													"bool",		"false",	"operator",		"throw",
													"break",	"finally",	"out",			"true",
													"byte",		"fixed",	"override",		"try",
													"case",		"float",	"params",		"typeof",
													"catch",	"for",		"private",		"uint",
													"char",		"foreach",	"protected",	"ulong",
													"checked",	"goto",		"public",		"unchecked",
													"class",	"if",		"readonly",		"unsafe",
													"const",	"implicit",	"ref",			"ushort",
													"continue",	"in",		"return",		"using",
													"decimal",	"int",		"sbyte",		"virtual",
													"default",	"interface","sealed",		"void",
													"delegate",	"internal",	"short",		"while",
													"double",	"is",		"sizeof",
													"do",		"lock",		"stackalloc",
													"else",		"long",		"static",
													"enum",		"namespace","string"
												};

            #endregion

        	public CSharpLanguageWriter(IFormatter format, ILanguageWriterConfiguration configuration)
			{
				formatter = format;
				this.configuration = configuration;
				ILanguageWriterDelegateConfiguration cfgDelegate = configuration as ILanguageWriterDelegateConfiguration;
				// cfgDelegate?.WriterDelegate gives null both when the interface is missing and
				// when no delegate is set, so the inner writer can receive null.
				constituentOffsets = new ExceptionGuardingLanguageWriter(new NullCheckingLanguageWriter(cfgDelegate?.WriterDelegate));

				string name;

				// The number format is the option the other parts and the options page use; any
				// other value, a missing one included, leaves the choice to each number.
				if((name = configuration[Resources2.StringTable.adu(23853)]) != null)
				{
					if (name == Resources2.StringTable.adu(23879))
						numberFormatStyle = NumberFormatStyle.Hexadecimal;
					else if (name == Resources2.StringTable.adu(23896))
						numberFormatStyle = NumberFormatStyle.Decimal;
					else
						numberFormatStyle = NumberFormatStyle.Default;
				}
			}

			/// <summary>
			/// Runs once, before the first writer is created or any static table is read.
			/// </summary>
			static CSharpLanguageWriter()
			{
				emphasisNames = new	Hashtable();
				// "(None)" and "None" map to the same emphasis, so both spellings of the option
				// give the same result.
				emphasisNames["(None)"]						= "NoneEmphasis";
				emphasisNames["None"]						= "NoneEmphasis";
				emphasisNames["Attribute"]					= "AttributeEmphasis";
				emphasisNames["Boolean"]					= "BooleanEmphasis";
				emphasisNames["Char"]						= "BooleanEmphasis";
				emphasisNames["Class"]						= "ClassEmphasis";
				emphasisNames["Delegate"]					= "DelegateEmphasis";
				emphasisNames["Enum"]						= "EnumEmphasis";
				emphasisNames["Interface"]					= "InterfaceEmphasis";
				emphasisNames["Namespace"]					= "NamespaceEmphasis";
				emphasisNames["Numeric"]					= "NumericEmphasis";
				emphasisNames["Resource"]					= "ResourceEmphasis";
				emphasisNames["String"]						= "StringEmphasis";
				emphasisNames["Structure"]					= "StructEmphasis";
				emphasisNames["Object"]						= "ObjectEmphasis";
				emphasisNames["Array"]						= "ArrayEmphasis";
				emphasisNames["Comment"]					= "CommentEmphasis";
				emphasisNames["Keyword"]					= "KeywordEmphasis";
				emphasisNames["Constant"]					= "ConstantEmphasis";
				emphasisNames["EnumItem"]					= "EnumItemEmphasis";
				emphasisNames["Label"]						= "LabelEmphasis";
				emphasisNames["Property"]					= "PropertyEmphasis";
				emphasisNames["Method"]						= "MethodEmphasis";
				emphasisNames["MethodPointer"]				= "MethodPointerEmphasis";
				emphasisNames["Event"]						= "EventEmphasis";
				emphasisNames["EventPointer"]				= "EventPointerEmphasis";

				// Lookup from the name of a System type to the C# keyword written for it.
				keywordAliases =  new Hashtable();
				// Keys are short type names with no namespace, so a lookup only matches when it
				// uses the bare name, such as "Int32", which gives "int".
				keywordAliases["Boolean"]					= "bool";
				keywordAliases["Byte"]						= "byte";
				keywordAliases["SByte"]						= "sbyte";
				keywordAliases["Char"]						= "char";
				keywordAliases["Int16"]						= "short";
				keywordAliases["UInt16"]					= "ushort";
				keywordAliases["Int32"]						= "int";
				keywordAliases["UInt32"]					= "uint";
				keywordAliases["Int64"]						= "long";
				keywordAliases["UInt64"]					= "ulong";
				keywordAliases["Single"]					= "float";
				keywordAliases["Double"]					= "double";
				keywordAliases["Decimal"]					= "decimal";
				keywordAliases["Object"]					= "object";
				keywordAliases["String"]					= "string";
				keywordAliases["Void"]						= "void";

				// Lookup from an operator method's name to the operator written in its
				// declaration; conversions give the keyword written before "operator".
				dev = new Hashtable();
				dev["op_Addition"]							= "+";
				dev["op_Subtraction"]						= "-";
				dev["op_Multiply"]							= "*";
				dev["op_Division"]							= "/";
				dev["op_Modulus"]							= "%";
				dev["op_BitwiseAnd"]						= "&";
				dev["op_BitwiseOr"]							= "|";
				dev["op_ExclusiveOr"]						= "^";
				dev["op_LeftShift"]							= "<<";
				dev["op_RightShift"]						= ">>";
				dev["op_Equality"]							= "==";
				dev["op_Inequality"]						= "!=";
				dev["op_GreaterThan"]						= ">";
				dev["op_GreaterThanOrEqual"]				= ">=";
				dev["op_LessThan"]							= "<";
				dev["op_LessThanOrEqual"]					= "<=";
				// Unary plus and negation reuse the symbols of addition and subtraction, so two
				// method names map to the same text and the table cannot be reversed.
				dev["op_UnaryPlus"]							= "+";
				dev["op_UnaryNegation"]						= "-";
				dev["op_LogicalNot"]						= "!";
				dev["op_OnesComplement"]					= "~";
				dev["op_Increment"]							= "++";
				dev["op_Decrement"]							= "--";
				dev["op_True"]								= "true";
				dev["op_False"]								= "false";
				dev["op_Explicit"]							= Resources2.StringTable.adu(30530);
				dev["op_Implicit"]							= Resources2.StringTable.adu(30543);
			}

            #region ILanguageWriter Members

            /// <summary>
            /// Writes "assembly Name", optionally followed by "  // " and the version, then any
            /// attribute block, then the Location, Class and Type properties, in that order.
            /// </summary>
            public void WriteAssembly(IAssembly value)
			{
				if (value == null)
					throw new ArgumentNullException("value");

				formatter.Write("assembly");
				formatter.Write(" ");
				formatter.WriteDeclaration(value.Name);

				// The version comment is added only when Version is not null, so an assembly
				// without one gets a bare declaration line.
				if (value.Version != null)
				{
					formatter.Write("  ");
					formatter.Write("//");
					formatter.Write(" ");
					formatter.Write(value.Version.ToString());
				}

				formatter.WriteLine();

				// Attributes are written only when the option matches and the assembly has at
				// least one, so an empty list adds no blank lines.
				if (configuration[Resources2.StringTable.adu(11435)] == Resources2.StringTable.adu(12733) && value.Attributes.Count > 0)
				{
					// The old flag is restored in finally, so an exception from WriteAttributes
					// cannot leave showAttributes changed for later calls on this writer.
					bool isShowAttrib = this.showAttributes;
					try
					{
						this.showAttributes = configuration["ShowCodeAttributes"] == "ShowAttributes";
						formatter.WriteLine();
						WriteAttributes(value, formatter, "Assembly");
						formatter.WriteLine();
					}
					finally
					{
						showAttributes = isShowAttrib;
					}
				}

				formatter.WriteProperty("Location", value.Location);
				formatter.WriteProperty("Class", value.ToString());

				// Any AssemblyType other than these three writes no Type property.
				switch (value.Type)
				{
					case (AssemblyType.Console):
						formatter.WriteProperty("Type", "Console");
						break;

					case (AssemblyType.Application):
						formatter.WriteProperty("Type", "Windows");
						break;

					case (AssemblyType.Library):
						formatter.WriteProperty("Type", "Library");
						break;
				}
			}

			/// <summary>
			/// Writes one "assemblyref Name" line, then the Version and Class properties.
			/// </summary>
			public void WriteAssemblyReference(IAssemblyReference value)
			{
				if (value == null)
					throw new ArgumentNullException("value");

				formatter.Write("assemblyref");
				formatter.Write(" ");
				formatter.WriteDeclaration(value.Name);

				formatter.WriteLine();

				formatter.WriteProperty("Version", value.Version.ToString());
				formatter.WriteProperty("Class", value.ToString());
			}

			/// <summary>
			/// Writes the declaration line, an optional attribute block, then Version, Location, an
			/// optional Size, CLR Version and Platform.
			/// </summary>
			public void WriteModule(IModule value)
			{
				if (value == null)
					throw new ArgumentNullException("value");

				formatter.Write("module");
				formatter.Write(" ");
				formatter.WriteDeclaration(value.Name);
				formatter.WriteLine();

				if (configuration[Resources2.StringTable.adu(11435)] == Resources2.StringTable.adu(12733) && value.Attributes.Count > 0)
				{
					bool isShowAttrib = this.showAttributes;
					try
					{
						this.showAttributes = configuration["ShowCodeAttributes"] == "ShowAttributes";
						formatter.WriteLine();
						WriteAttributes(value, formatter, "Module");
						formatter.WriteLine();
					}
					finally
					{
						showAttributes = isShowAttrib;
					}
				}

				formatter.WriteProperty("Version", value.Version.ToString());
				formatter.WriteProperty("Location", value.Location);

				// Environment variables in the location are expanded before the file check; when
				// no file is found, the Size property is left out.
				string fileName = Environment.ExpandEnvironmentVariables(value.Location);

				if (File.Exists(fileName))
					formatter.WriteProperty("Size", new FileInfo(fileName).Length + " bytes");

				formatter.WriteProperty("CLR Version", value.TargetRuntimeVersion);
				// Pe32Plus takes priority over Required32Bit. For example, Pe32Plus false with
				// Required32Bit true gives "x86", and both false gives "Any".
				formatter.WriteProperty("Platform", value.Pe32Plus ? "x64" : value.Required32Bit ? "x86" : "Any");
			}

			/// <summary>
			/// Writes only the "modref Name" line, with no properties.
			/// </summary>
			public void WriteModuleReference(IModuleReference value)
			{

				if (value == null)
					throw new ArgumentNullException("value");

				formatter.Write("modref");
				formatter.Write(" ");
				formatter.WriteDeclaration(value.Name);

				formatter.WriteLine();

			}

			public void WriteResource(IResource value)
			{
				formatter.Write("resource");

				// Visibilities other than Public and Private write no keyword.
				switch (value.Visibility)
				{
					case(ResourceVisibility.Public):
						formatter.WriteKeyword ("public");
						break;
					case(ResourceVisibility.Private):
						formatter.WriteKeyword ("private");
						break;
				}

				formatter.Write(" ");
				formatter.WriteKeyword("embedded");
				formatter.Write(" ");
				formatter.WriteDeclaration(value.Name, value);

				formatter.WriteLine();

				IEmbeddedResource embedded = value as IEmbeddedResource;
				// Size is written only for embedded resources that hold data. Formatting with the
				// invariant culture keeps the digits the same on any machine.
				if (embedded != null && embedded.Value != null)
				{
					formatter.WriteProperty("Size", embedded.Value.Length.ToString(CultureInfo.InvariantCulture) + " bytes");
				}

				// File resources add their location and their offset, the offset also formatted
				// with the invariant culture.
				if (value is IFileResource file)
				{
					formatter.WriteProperty("Location", file.Location);
					formatter.WriteProperty("Offset", file.Offset.ToString(CultureInfo.InvariantCulture));
				}
			}

			public void WriteNamespace(INamespace value)
			{
				// A namespace with an empty name gets no keyword here and no braces below, so its
				// types are written at the outer level.
				if (value.Name.Length > 0)
				{
					formatter.WriteKeyword("namespace");
					formatter.Write(" ");
					WriteDeclaration(value.Name, formatter);
				}

				// Unless the namespace-types option is on, only the header line is written and no
				// types are listed.
				if (configuration[Resources2.StringTable.adu(11493)] == Resources2.StringTable.adu(12733))
				{
					if (value.Name.Length > 0)
					{
						formatter.WriteLine();

						formatter.Write("{");
						formatter.WriteLine();
						formatter.WriteIndent();
					}

					if (configuration["ShowCodeAttributes"] == "ShowAttributes")
					{
						// The collector walks the namespace once; GetNamespaces is then read
						// twice, once for the using lines and once for the merge list.
						TypeReferenceCollector visitor = new TypeReferenceCollector();

						visitor.VisitNamespace(value);

						// Records whether any using line was written, so the blank separator line
						// appears only after at least one.
						bool usages = false;

						foreach (string namespaceUsage in visitor.GetNamespaces())
						{
							if ((namespaceUsage != null) && (namespaceUsage.Length > 0))
							{
								formatter.WriteKeyword("using");
								formatter.Write(" ");
								formatter.Write(namespaceUsage);
								formatter.Write(";");
								formatter.WriteLine();

								usages = true;
							}
						}

						if (usages)
							formatter.WriteLine();

						// The namespace's own name comes first, followed by every entry from GetNamespaces,
						// including any null or empty ones skipped above.
						ArrayList mergedNamespaces = new ArrayList();
						mergedNamespaces.Add(value.Name);
						mergedNamespaces.AddRange(visitor.GetNamespaces());

						NamespaceNameEnumerator merger = new NamespaceNameEnumerator(mergedNamespaces, value);

						// Rebuilt on every call, so names from an earlier namespace never carry
						// over.
						conflictingNames = new ArrayList();

						foreach (string child in merger)
							conflictingNames.Add(child);
					}

					// Despite its name, the list holds every visible type of the namespace, not
					// only delegates.
					ArrayList delegates = new ArrayList(0);

					// Only types that pass MemberNameFormatter.IsVisible for the configured visibility
					// are written.
					foreach (ITypeDeclaration type in value.Types)
						if (MemberNameFormatter.IsVisible(type, configuration.Visibility))
							delegates.Add(type);

					// The order comes from the elements' own IComparable comparison, since
					// ArrayList.Sort is called with no comparer.
					delegates.Sort();

					for (int index = 0; index < delegates.Count; index++)
					{
						// A blank line goes between types but not before the first, so a single
						// type gets no separator.
						if (index != 0)
							formatter.WriteLine();

						WriteTypeDeclaration((ITypeDeclaration) delegates[index]);
					}

					// Closes the brace opened above, under the same non-empty-name condition,
					// after outdenting to match the earlier indent.
					if (value.Name.Length > 0)
					{
						formatter.WriteOutdent();
						formatter.Write("}");
						formatter.WriteLine();
					}
				}

				// Cleared whether or not the namespace-types option was on, so no later write sees
				// this namespace's name list.
				this.conflictingNames = null;
			}

            #endregion
        }

		#pragma warning restore 1591
	}
}
