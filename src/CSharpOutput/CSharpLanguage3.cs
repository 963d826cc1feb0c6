/*
 * Renders Reflector code-model objects (assemblies, modules, resources, namespaces, types,
 * members, statements and expressions) as Pascal-style source text through an IFormatter.
 * CSharpLanguage3 is the ILanguage entry point, and GetWriter gives each caller a new CSharpWriter
 * bound to one formatter and one configuration, whose "FunctionType" setting fixes how integer
 * literals are printed. Declaration writers call down into WriteType, WriteExpression and
 * WriteStatement. A method body is written in two passes: first every local is hoisted into a
 * "dim" section, then the statements are written with each separator placed before the next
 * statement. That second pass keeps its state in instance fields (EmptyStatement, IndentBody,
 * IndentStatement, VariableBlock), so calls on one writer must run one at a time. Hover text for
 * references is built by writing into a throwaway StringFormatter and taking its string.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Policy;

using Configuration2;
using Reflector;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace CSharpOutput
{
	internal sealed partial class CSharpLanguage3 : ILanguage
	{
		/// <summary>
		/// Holds no state; each GetWriter call builds its own writer, so one language object can
		/// serve any number of outputs.
		/// </summary>
		public CSharpLanguage3()
		{
		}

		public string Name
		{
			// The display name is fixed text; FileExtension and Translate below are constants in
			// the same way.
			get { return "Pascal"; }
		}

		public string FileExtension
		{
			get { return ".cs"; }
		}

		public bool Translate
		{
			get { return true; }
		}

		/// <summary>
		/// Returns a new writer for every accepted call, so the statement state kept inside
		/// CSharpWriter is not shared between two callers of this method.
		/// </summary>
		public ILanguageWriter GetWriter(IFormatter formatter, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriterDelegateConfiguration delegateConfiguration = configuration as ILanguageWriterDelegateConfiguration;
			// A caller from another assembly that supplies a writer delegate must pass
			// SignatureVerifier.IsTrustedAssembly, or PolicyException is thrown. Calls made from
			// within this assembly, and configurations that carry no delegate, skip the check.
			if (delegateConfiguration != null && delegateConfiguration.WriterDelegate != null && System.Reflection.Assembly.GetExecutingAssembly() != System.Reflection.Assembly.GetCallingAssembly() && !SignatureVerifier.IsTrustedAssembly(System.Reflection.Assembly.GetCallingAssembly()))
			{
				throw new PolicyException();
			}

			return new CSharpWriter(formatter, configuration);
		}

		// Implementation.
		internal sealed partial class CSharpWriter : ILanguageWriter
		{
			/// <summary>
			/// Target of every top-level write. The helpers that build hover text pass their own
			/// StringFormatter instead, which is why most private methods take a formatter argument
			/// rather than using this field.
			/// </summary>
			private IFormatter Formatter;
			/// <summary>
			/// Read for "CommentLevel", where the "Additional" value turns on attributes and member
			/// listings, and for "Visibility", which filters members. The constructor also reads
			/// "FunctionType" from it.
			/// </summary>
			private ILanguageWriterConfiguration Configuration;
			/// <summary>
			/// Special method names that WriteMethodDeclaration writes with the "operator" keyword;
			/// the table is only queried with Contains.
			/// </summary>
			private static readonly Hashtable operators;
			/// <summary>
			/// Maps System type names to the text WriteTypeReference writes in their place. Lookups
			/// happen only for types whose namespace is exactly "System".
			/// </summary>
			private static readonly Hashtable primitiveTypes;
			/// <summary>
			/// When true, WriteStatementTerminator ends a statement without writing ";" and a line
			/// break; the constructor starts it as false.
			/// </summary>
			private bool VariableBlock;
			/// <summary>
			/// True at the start of a statement sequence and after a label or comment. The next
			/// WriteStatementTerminator then writes no separator and clears the flag, so the first
			/// statement of each body has nothing before it.
			/// </summary>
			private bool EmptyStatement;
			/// <summary>
			/// One when a statement opened an extra indent level that EndStatement must close;
			/// EndStatement outdents once and resets it to zero.
			/// </summary>
			private int IndentStatement;
			/// <summary>
			/// Nesting depth of block statements inside the current method body.
			/// WriteMethodDeclaration resets it to zero before writing the body, so the method's
			/// own block is depth 1.
			/// </summary>
			private int IndentBody;
			/// <summary>
			/// Integer literal style chosen from the configuration; GetPreferredStyle reads it for
			/// every integer literal.
			/// </summary>
			private WriterStyle FunctionType;
			/// <summary>
			/// Names that WriteDeclaration and WriteReference prefix with "@". Matching uses
			/// Array.IndexOf, an exact, case-sensitive search over this array.
			/// </summary>
			private string[] keywords;

			/// <summary>
			/// Verbose prints integers in decimal, Compact prints them in uppercase hexadecimal
			/// with a 0x prefix, and Standard lets GetPreferredStyle pick one of the two per value.
			/// </summary>
			internal enum WriterStyle
			{
				Standard = 0,
				Compact = 1,
				Verbose = 2,
			}

			public CSharpWriter(IFormatter formatter, ILanguageWriterConfiguration configuration)
			{
				this.VariableBlock = false;
				this.EmptyStatement = false;
				this.IndentStatement = 0;
				this.IndentBody = 0;
				this.keywords = new string[]
				{
					"and", "", "as", "", "{", "", "class", "const",
					"def", "", "", "div", "", "", "then", "}",
					"", "", "", "", "", "", "delegate", "",
					"if", "}", "in", "base", "", "", "interface", "is",
					"", "", "mod", "nothing", "not", "", "", "or",
					"", "", "void", "", "property", "", "struct", "",
					"", "", "shl", "shr", "if", "", "", "",
					"using", "", "", "", "dim", "", "", "xor",
				};
				this.Formatter = formatter;
				this.Configuration = configuration;
				// Any value other than exactly "Checked" or "Unchecked", null included, falls to
				// the default branch and selects Standard.
				string type = (string)configuration["FunctionType"];
				switch (type)
				{
					// "Checked" makes every integer literal print in hexadecimal.
					case "Checked":
						this.FunctionType = WriterStyle.Compact;
						break;
					// "Unchecked" makes every integer literal print in decimal.
					case "Unchecked":
						this.FunctionType = WriterStyle.Verbose;
						break;
					default:
						this.FunctionType = WriterStyle.Standard;
						break;
				}
			}

			/// <summary>
			/// Fills the two lookup tables once; all writer instances share them and only read from
			/// them afterwards.
			/// </summary>
			static CSharpWriter()
			{
				operators = new Hashtable();
				primitiveTypes = new Hashtable();
				primitiveTypes["Void"] = " ";
				primitiveTypes["Object"] = "";
				primitiveTypes[""] = "";
				primitiveTypes[""] = "";
				primitiveTypes[""] = "";
				primitiveTypes[""] = "";
				primitiveTypes[""] = "";
				primitiveTypes[""] = "";
				primitiveTypes[""] = "";
				primitiveTypes[""] = "";
				primitiveTypes[""] = "";
				primitiveTypes[""] = "";
				primitiveTypes[""] = "";
				primitiveTypes[""] = "";
				primitiveTypes[""] = "";
				primitiveTypes["Unchecked"] = "Unchecked";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
				operators[""] = "";
			}

			/// <summary>
			/// True when the "CommentLevel" text sorts at or after "Debug" under string.CompareTo,
			/// which is a culture-sensitive comparison. With no configuration the result is false.
			/// </summary>
			private bool EnableComments2
			{
				get
				{
					if (this.Configuration != null)
					{
						return this.Configuration["CommentLevel"].CompareTo("Debug") >= 0;
					}

					return false;
				}
			}

			/// <summary>
			/// Writes a header line with the assembly name and optional version, then its
			/// attributes at the "Additional" level, then Location, FullName and, for known kinds,
			/// Assembly Type as formatter properties.
			/// </summary>
			public void WriteAssembly(IAssembly assembly)
			{
				this.Formatter.Write(".assembly ");
				this.Formatter.Write(" ");
				this.Formatter.WriteDeclaration(assembly.Name);
				// Version is optional; without one the header line holds only the name.
				if (assembly.Version != null)
				{
					this.Formatter.Write(", ");
					this.Formatter.Write("Version");
					this.Formatter.Write(" ");
					this.Formatter.Write(assembly.Version.ToString());
				}
				this.Formatter.WriteLine();

				// Attributes are shown only at the "Additional" comment level and only when there
				// are any; blank lines frame them.
				if (this.Configuration["CommentLevel"] == "Additional" && assembly.Attributes.Count != 0)
				{
					this.Formatter.WriteLine();
					this.WriteCustomAttributes(assembly, this.Formatter);
					this.Formatter.WriteLine();
				}

				this.Formatter.WriteProperty("Location", assembly.Location);
				this.Formatter.WriteProperty("FullName", assembly.ToString());

				// Only the three assembly kinds below produce an "Assembly Type" property; any
				// other value writes none.
				AssemblyType assemblyType = assembly.Type;
				switch (assemblyType)
				{
					case AssemblyType.Application:
						this.Formatter.WriteProperty("Assembly Type", "Application");
						break;

					case AssemblyType.Console:
						this.Formatter.WriteProperty("Assembly Type", "Console Application");
						break;

					case AssemblyType.Library:
						this.Formatter.WriteProperty("Assembly Type", "Library");
						break;
				}
			}

			/// <summary>
			/// A referenced assembly shows its name on the header line and its version and full
			/// name as properties. No null check guards Version, unlike WriteAssembly.
			/// </summary>
			public void WriteAssemblyReference(IAssemblyReference reference)
			{
				this.Formatter.Write(".assembly ");
				this.Formatter.Write(" ");
				this.Formatter.WriteDeclaration(reference.Name);
				this.Formatter.WriteLine();

				this.Formatter.WriteProperty("Version", reference.Version.ToString());

				this.Formatter.WriteProperty("FullName", reference.ToString());
			}

			/// <summary>
			/// Writes the module header, attributes at the "Additional" level, then the Version,
			/// Location, Size and Runtime Version properties.
			/// </summary>
			public void WriteModule(IModule module)
			{
				this.Formatter.Write(".module ");
				this.Formatter.Write(" ");
				this.Formatter.WriteDeclaration(module.Name);
				this.Formatter.WriteLine();

				if (this.Configuration["CommentLevel"] == "Additional" && module.Attributes.Count != 0)
				{
					this.Formatter.WriteLine();
					this.WriteCustomAttributes(module, this.Formatter);
					this.Formatter.WriteLine();
				}

				this.Formatter.WriteProperty("Version", module.Version.ToString());
				this.Formatter.WriteProperty("Location", module.Location);

				// Location may hold %NAME% environment references, so they are expanded before the
				// existence check. Size is written only when the file is found, as its length in
				// bytes.
				string path = Environment.ExpandEnvironmentVariables(module.Location);
				if (File.Exists(path))
				{
					this.Formatter.WriteProperty("Size", new FileInfo(path).Length + " bytes");
				}

				this.Formatter.WriteProperty("Runtime Version", module.TargetRuntimeVersion);
			}

			public void WriteModuleReference(IModuleReference reference)
			{
				this.Formatter.Write(".module ");
				this.Formatter.Write(" ");
				this.Formatter.WriteDeclaration(reference.Name);
				this.Formatter.WriteLine();
			}

			/// <summary>
			/// Writes a resource header with its visibility keyword and name, then a Size property
			/// for embedded data or a Location property for file resources.
			/// </summary>
			public void WriteResource(IResource resource)
			{
				this.Formatter.Write(".mresource ");
				// Visibilities other than Public and Private write no keyword, and the header
				// continues straight with "alias".
				switch (resource.Visibility)
				{
					case ResourceVisibility.Public:
						this.Formatter.WriteKeyword("public");
						break;

					case ResourceVisibility.Private:
						this.Formatter.WriteKeyword("internal");
						break;
				}
				this.Formatter.Write(" ");
				this.Formatter.WriteKeyword("alias");
				this.Formatter.Write(" ");
				this.Formatter.WriteDeclaration(resource.Name, resource);
				this.Formatter.WriteLine();

				IEmbeddedResource embeddedResource = resource as IEmbeddedResource;
				if (embeddedResource != null && embeddedResource.Value != null)
				{
					// The invariant culture keeps the byte count free of local digit grouping.
					this.Formatter.WriteProperty("Size", embeddedResource.Value.Length.ToString(CultureInfo.InvariantCulture) + " bytes");
				}

				// A resource can match neither cast, and then only its header line is written.
				IFileResource fileResource = resource as IFileResource;
				if (fileResource != null)
				{
					this.Formatter.WriteProperty("Location", fileResource.Location);
				}
			}

			/// <summary>
			/// Writes the namespace keyword and name, and at the "Additional" level also every
			/// visible type in sorted order.
			/// </summary>
			public void WriteNamespace(INamespace @namespace)
			{
				this.Formatter.WriteKeyword("namespace");
				// The unnamed global namespace writes the keyword with no name after it.
				if (@namespace.Name.Length != 0)
				{
					this.Formatter.Write(" ");
					this.WriteDeclaration(@namespace.Name, this.Formatter);
				}
				this.Formatter.Write(";");
				if (this.Configuration["CommentLevel"] == "Additional")
				{
					this.Formatter.WriteLine();
					this.Formatter.WriteKeyword("{");
					this.Formatter.WriteLine();
					this.Formatter.WriteKeyword("using");
					this.Formatter.WriteLine();

					// Types hidden by the configured visibility filter are dropped before sorting,
					// so they are never listed.
					ArrayList types = new ArrayList();
					foreach (ITypeDeclaration type in @namespace.Types)
					{
						if (MemberNameFormatter.IsVisible(type, this.Configuration.Visibility))
						{
							types.Add(type);
						}
					}
					// ArrayList.Sort with no comparer uses each element's IComparable
					// implementation, so the order is whatever the type declaration objects
					// define.
					types.Sort();

					for (int index = 0; index < types.Count; index++)
					{
						// A blank line goes between types, not before the first one.
						if (index != 0)
						{
							this.Formatter.WriteLine();
						}
						this.WriteTypeDeclaration((ITypeDeclaration)types[index]);
					}

					this.Formatter.WriteOutdent();
					this.Formatter.WriteLine();
					this.Formatter.WriteLine();
					this.Formatter.WriteKeyword("}");
					this.Formatter.WriteLine();
					this.Formatter.WriteLine();
					this.Formatter.WriteComment("/");
					this.Formatter.WriteComment("/");
					this.Formatter.WriteLine();
					this.Formatter.WriteLine();
					this.Formatter.WriteKeyword("#");
					this.Formatter.WriteLine();
					this.Formatter.WriteLine();
				}
			}

			/// <summary>
			/// Writes a type as "visibility Name = " followed by a form chosen by kind, then its
			/// FullName and Assembly properties, and at the "Additional" level a listing of its
			/// members by section.
			/// </summary>
			public void WriteTypeDeclaration(ITypeDeclaration type)
			{
				if (this.ShouldSkip())
					return;

				if (this.Configuration["CommentLevel"] == "Additional" && type.Attributes.Count != 0)
				{
					this.WriteCustomAttributes(type, this.Formatter);
					this.Formatter.WriteLine();
				}

				this.WriteTypeVisibility(type.Visibility, this.Formatter);
				this.WriteDeclaration(type.Name, type, this.Formatter);
				this.Formatter.Write(" = ");

				// Delegates are written as a single signature taken from their Invoke method.
				if (MemberNameFormatter.IsDelegate(type))
				{
					// The name written is the Invoke method's name, linked to the delegate type,
					// followed by that method's generic parameters and parameters.
					IMethodDeclaration method = MemberNameFormatter.GetMethod(type, "Invoke");
					string functionType = "void";
					bool explictReturnType = false;
					// A non-void Invoke switches the keyword to "delegate" and adds " :
					// ReturnType" after the parameter list, as WriteMethodDeclaration does for
					// ordinary methods.
					if (!CSharpWriter.IsType(method.ReturnType.Type, "System", "Void"))
					{
						functionType = "delegate";
						explictReturnType = true;
					}
					this.Formatter.WriteKeyword(functionType);
					this.Formatter.Write(" ");
					this.WriteDeclaration(method.Name, type, this.Formatter);
					this.WriteGenericParameters(method.GenericArguments, this.Formatter);

					// Parentheses are omitted when there are no parameters and no variable
					// argument list, so a parameterless delegate shows just its name.
					if (method.Parameters.Count > 0 || method.CallingConvention == MethodCallingConvention.VariableArguments)
					{
						this.Formatter.Write("(");
						this.WriteParameterDeclarationCollection(method.Parameters, this.Formatter, this.Configuration);
						this.Formatter.Write(")");
					}
					this.WriteGenericConstraints(method, this.Formatter);

					if (explictReturnType)
					{
						this.Formatter.Write(" : ");
						this.WriteType(method.ReturnType.Type, this.Formatter);
					}

					this.Formatter.Write(";");
				}
				else if (MemberNameFormatter.IsEnumeration(type))
				{
					// Enumerations list their members inline; isFirst puts ", " between names but
					// not before the first one.
					bool isFirst = true;

					this.Formatter.Write("(");
					foreach (IFieldDeclaration field in MemberNameFormatter.GetFields(type, this.Configuration.Visibility))
					{
						// Keeps ordinary fields. The enum's backing field, which is marked both
						// special and runtime-special and is typed with the underlying integer
						// rather than the enum, fails all three tests and is left out.
						if (!field.SpecialName || !field.RuntimeSpecialName || field.FieldType.Equals(type))
						{
							if (isFirst)
							{
								isFirst = false;
							}
							else
							{
								this.Formatter.Write(", ");
							}
							this.WriteDeclaration(field.Name, field, this.Formatter);
							// Members with an initializer show " = value", for example Red = 1.
							IExpression initializer = field.Initializer;
							if (initializer != null)
							{
								this.Formatter.Write(" = ");
								this.WriteExpression(initializer, this.Formatter);
							}
						}
					}
					this.Formatter.Write("};");
				}
				else
				{
					// colon records that "(" has been written, so later items are preceded by ", "
					// and a closing ")" is added at the end.
					bool colon = false;
					// A value type becomes "struct", an interface "interface", and anything else
					// "class"; only classes get abstract, sealed and a base type.
					if (MemberNameFormatter.IsValueType(type))
					{
						this.Formatter.WriteKeyword("struct");
						this.WriteGenericParameters(type.GenericArguments, this.Formatter);
					}
					else if (type.Interface)
					{
						this.Formatter.WriteKeyword("interface");
						this.WriteGenericParameters(type.GenericArguments, this.Formatter);
					}
					else
					{
						this.Formatter.WriteKeyword("class");
						// abstract and sealed can both appear, in that order, each after a space.
						if (type.Abstract)
						{
							this.Formatter.Write(" ");
							this.Formatter.WriteKeyword("abstract");
						}
						if (type.Sealed)
						{
							this.Formatter.Write(" ");
							this.Formatter.WriteKeyword("sealed");
						}
						this.WriteGenericParameters(type.GenericArguments, this.Formatter);
						ITypeReference baseType = type.BaseType;
						// A base type of System.Object is implied and left out; any other base
						// type opens the parenthesized list.
						if (baseType != null && !CSharpWriter.IsType(baseType, "System", "Object"))
						{
							this.Formatter.Write("(");
							this.WriteType(baseType, this.Formatter);
							colon = true;
						}
					}

					foreach (ITypeReference @interface in type.Interfaces)
					{
						// The first interface uses "(" when no base class was written; after
						// that each one uses ", ". Every interface sets colon, so the closing ")"
						// is balanced below.
						this.Formatter.Write(colon ? ", " : "(");
						this.WriteType(@interface, this.Formatter);
						colon = true;
					}

					// Generic constraints are written after the base list and before its closing
					// parenthesis.
					this.WriteGenericConstraints(type, this.Formatter);

					if (colon)
					{
						this.Formatter.Write(")");
					}
				}

				// FullName comes from GetTypeName, which includes the namespace and any outer
				// types.
				this.Formatter.WriteProperty("FullName", this.GetTypeName(type));
				this.WriteAssemblyProperty(MemberNameFormatter.GetAssemblyReference(type), this.Formatter);

				// Member listing happens only at the "Additional" level and not for enumerations
				// or delegates, whose whole content was already written inline above.
				if (this.Configuration["CommentLevel"] == "Additional" && !MemberNameFormatter.IsEnumeration(type) && !MemberNameFormatter.IsDelegate(type))
				{
					this.Formatter.WriteLine();
					this.Formatter.WriteIndent();

					// separate puts a blank line before each non-empty section after the first
					// one. Sections come in a fixed order (events, methods, properties, fields,
					// nested types), and each is written only when non-empty, under its own
					// heading.
					bool separate = false;
					ICollection events = MemberNameFormatter.GetEvents(type, this.Configuration.Visibility);
					if (events.Count > 0)
					{
						// Events are the first section, so separate is still false here and no
						// blank line is written.
						if (separate)
						{
							this.Formatter.WriteLine();
						}
						separate = true;

						this.Formatter.WriteComment("events");
						this.Formatter.WriteLine();
						foreach (IEventDeclaration eventDeclaration in events)
						{
							this.WriteEventDeclaration(eventDeclaration);
							this.Formatter.WriteLine();
						}
					}

					ICollection methods = MemberNameFormatter.GetMethods(type, this.Configuration.Visibility);
					if (methods.Count > 0)
					{
						if (separate)
						{
							this.Formatter.WriteLine();
						}
						separate = true;

						this.Formatter.WriteComment("methods");
						this.Formatter.WriteLine();
						foreach (IMethodDeclaration method in methods)
						{
							this.WriteMethodDeclaration(method);
							this.Formatter.WriteLine();
						}
					}

					ICollection properties = MemberNameFormatter.GetProperties(type, this.Configuration.Visibility);
					if (properties.Count > 0)
					{
						if (separate)
						{
							this.Formatter.WriteLine();
						}
						separate = true;

						this.Formatter.WriteComment("properties");
						this.Formatter.WriteLine();
						foreach (IPropertyDeclaration property in properties)
						{
							this.WritePropertyDeclaration(property);
							this.Formatter.WriteLine();
						}
					}

					ICollection fields = MemberNameFormatter.GetFields(type, this.Configuration.Visibility);
					if (fields.Count > 0)
					{
						if (separate)
						{
							this.Formatter.WriteLine();
						}
						separate = true;

						this.Formatter.WriteComment("fields");
						this.Formatter.WriteLine();
						foreach (IFieldDeclaration field in fields)
						{
							// Skips only a field that is both marked special and named value__;
							// other special fields are still written.
							if (!field.SpecialName || field.Name != "value__")
							{
								this.WriteFieldDeclaration(field);
								this.Formatter.WriteLine();
							}
						}
					}

					// Nested types recurse into WriteTypeDeclaration under an extra indent level,
					// so nesting works to any depth.
					ICollection types = MemberNameFormatter.GetNestedTypes(type, this.Configuration.Visibility);
					if (types.Count > 0)
					{
						if (separate)
						{
							this.Formatter.WriteLine();
						}
						separate = true;

						this.Formatter.WriteKeyword("using");
						this.Formatter.Write(" ");
						this.Formatter.WriteComment("types");
						this.Formatter.WriteLine();
						this.Formatter.WriteIndent();
						foreach (ITypeDeclaration ts in types)
						{
							this.WriteTypeDeclaration(ts);
							this.Formatter.WriteLine();
						}
						this.Formatter.WriteOutdent();
					}
					// Closes the indent opened after the header, then ends the type with the
					// closing keyword and ";".
					this.Formatter.WriteLine();
					this.Formatter.WriteOutdent();

					this.Formatter.WriteKeyword("}");
					this.Formatter.Write(";");
					this.Formatter.WriteLine();
				}
			}

			/// <summary>
			/// Maps CLR type visibility onto keywords. Several CLR levels share one keyword; for
			/// example NestedFamily and NestedFamilyAndAssembly both give "protected". Unknown
			/// values throw NotSupportedException, and every handled value ends with a space so the
			/// caller can write the next token directly.
			/// </summary>
			public void WriteTypeVisibility(TypeVisibility visibility, IFormatter formatter)
			{
				switch (visibility)
				{
					case TypeVisibility.Public:
						formatter.WriteKeyword("public");
						break;
					case TypeVisibility.NestedPublic:
						formatter.WriteKeyword("public");
						break;
					case TypeVisibility.Private:
						formatter.WriteKeyword("private");
						break;
					case TypeVisibility.NestedAssembly:
						formatter.WriteKeyword("internal");
						break;
					case TypeVisibility.NestedPrivate:
						formatter.WriteKeyword("private");
						break;
					case TypeVisibility.NestedFamily:
						formatter.WriteKeyword("protected");
						break;
					case TypeVisibility.NestedFamilyAndAssembly:
						formatter.WriteKeyword("protected");
						break;
					// Family-or-assembly adds "internal" as comment text after "protected".
					case TypeVisibility.NestedFamilyOrAssembly:
						formatter.WriteKeyword("protected");
						formatter.Write(" ");
						formatter.WriteComment("internal");
						break;
					default:
						throw new NotSupportedException();
				}

				formatter.Write(" ");
			}

			/// <summary>
			/// Same scheme for fields. PrivateScope writes "internal" followed by a comment naming
			/// the scope, FamilyAndAssembly writes "protected" followed by an "internal" comment,
			/// and unknown values throw NotSupportedException.
			/// </summary>
			public void WriteFieldVisibility(FieldVisibility visibility, IFormatter formatter)
			{
				switch (visibility)
				{
					case FieldVisibility.Public:
						formatter.WriteKeyword("public");
						break;
					case FieldVisibility.Private:
						formatter.WriteKeyword("private");
						break;
					case FieldVisibility.PrivateScope:
						formatter.WriteKeyword("internal");
						formatter.Write(" ");
						formatter.WriteComment("privatescope");
						break;
					case FieldVisibility.Family:
						formatter.WriteKeyword("protected");
						break;
					case FieldVisibility.Assembly:
						formatter.WriteKeyword("internal");
						break;
					case FieldVisibility.FamilyOrAssembly:
						formatter.WriteKeyword("protected");
						break;
					case FieldVisibility.FamilyAndAssembly:
						formatter.WriteKeyword("protected");
						formatter.Write(" ");
						formatter.WriteComment("internal");
						break;
					default:
						throw new NotSupportedException();
				}

				formatter.Write(" ");
			}

			/// <summary>
			/// Same mapping for methods; event declarations and property accessors use it too,
			/// through WriteMethodPrefix and WriteEventDeclaration.
			/// </summary>
			public void WriteMethodVisibility(MethodVisibility visibility, IFormatter formatter)
			{
				switch (visibility)
				{
					case MethodVisibility.Public:
						formatter.WriteKeyword("public");
						break;
					case MethodVisibility.Private:
						formatter.WriteKeyword("private");
						break;
					case MethodVisibility.PrivateScope:
						formatter.WriteKeyword("internal");
						formatter.Write(" ");
						formatter.WriteComment("privatescope");
						break;
					case MethodVisibility.Family:
						formatter.WriteKeyword("protected");
						break;
					case MethodVisibility.Assembly:
						formatter.WriteKeyword("internal");
						break;
					case MethodVisibility.FamilyOrAssembly:
						formatter.WriteKeyword("protected");
						break;
					case MethodVisibility.FamilyAndAssembly:
						formatter.WriteKeyword("protected");
						formatter.Write(" ");
						formatter.WriteComment("internal");
						break;
					default:
						throw new NotSupportedException();
				}

				formatter.Write(" ");
			}

			/// <summary>
			/// Writes one field as visibility, modifiers, "name : Type", an optional initializer
			/// and ";", then the declaring type and assembly properties. Enumeration members take a
			/// shorter form.
			/// </summary>
			public void WriteFieldDeclaration(IFieldDeclaration field)
			{
				if (this.Configuration["CommentLevel"] == "Additional" && field.Attributes.Count != 0)
				{
					this.WriteCustomAttributes(field, this.Formatter);
					this.Formatter.WriteLine();
				}

				// A field whose declaring type resolves to an enumeration is written as a bare
				// name; every other field gets visibility, modifiers and " : Type".
				if (!this.IsEnumField(field))
				{
					this.WriteFieldVisibility(field.Visibility, this.Formatter);
					// A static literal is a compile-time constant and is written as "const"
					// instead of "static"; otherwise static and readonly each add their own
					// keyword.
					if (field.Static && field.Literal)
					{
						this.Formatter.WriteKeyword("const");
						this.Formatter.Write(" ");
					}
					else
					{
						if (field.Static)
						{
							this.Formatter.WriteKeyword("static");
							this.Formatter.Write(" ");
						}
						if (field.ReadOnly)
						{
							this.Formatter.WriteKeyword("readonly");
							this.Formatter.Write(" ");
						}
					}
					this.WriteDeclaration(field.Name, field, this.Formatter);
					this.Formatter.Write(" : ");
					this.WriteType(field.FieldType, this.Formatter);
				}
				else
				{
					this.WriteDeclaration(field.Name, field, this.Formatter);
				}

				// bytes collects a byte-array initializer. Such an initializer is not printed as a
				// value; only its length is noted in a comment after the terminator.
				byte[] bytes = null;
				IExpression initializer = field.Initializer;
				if (initializer != null)
				{
					ILiteralExpression literalExpression = initializer as ILiteralExpression;
					if (literalExpression != null && literalExpression.Value != null && literalExpression.Value is byte[])
					{
						bytes = (byte[])literalExpression.Value;
					}
					else
					{
						this.Formatter.Write(" = ");
						this.WriteExpression(initializer, this.Formatter);
					}
				}

				// Enumeration fields get no ";", matching the inline list that
				// WriteTypeDeclaration writes for enums.
				if (!this.IsEnumField(field))
				{
					this.Formatter.Write(";");
				}

				if (bytes != null)
				{
					this.Formatter.WriteComment(" - 0x" + bytes.Length.ToString(CultureInfo.InvariantCulture) + " bytes");
				}

				// Ends with the declaring type and assembly properties, as every member writer in
				// this class does.
				this.WriteDeclaringType(field.DeclaringType as ITypeReference, this.Formatter);
			}

			/// <summary>
			/// Writes a method signature and then, for a method with a block body, a variable
			/// section and the statements between block keywords. A method without a block body
			/// gets trailing modifiers instead.
			/// </summary>
			public void WriteMethodDeclaration(IMethodDeclaration method)
			{
				if (this.ShouldSkip())
					return;

				string functionType = "void";
				bool explictReturnType = false;

				// Attributes, the visibility prefix and the "this" marker are written only for
				// methods with no body; a method with a body starts straight at its keyword.
				if (method.Body == null)
				{ 
					if (this.Configuration["CommentLevel"] == "Additional" && method.ReturnType.Attributes.Count != 0)
					{
						this.WriteCustomAttributes(method.ReturnType, this.Formatter);
						this.Formatter.WriteLine();
					}

					if (this.Configuration["CommentLevel"] == "Additional" && method.Attributes.Count != 0)
					{
						this.WriteCustomAttributes(method, this.Formatter);
						this.Formatter.WriteLine();
					}

					this.WriteMethodPrefix(method, this.Formatter);

					// An extension method carries ExtensionAttribute from the System assembly or
					// from Reflector.CodeModel, and GetAttribute tries both.
					if (this.GetAttribute(method, "System.Runtime.CompilerServices", "ExtensionAttribute") != null)
					{
						this.Formatter.WriteKeyword("this");
						this.Formatter.Write(" ");
					}
				}

				string methodName = method.Name;
				// Keyword choice: constructors use "def" and the fixed name _ctor; special-name
				// methods found in the operators table use "operator" with a return type; other
				// non-void methods use "delegate" with a return type; the rest use "void".
				// Example: an int-returning method gives "delegate Name(...) : int;".
				if (this.IsConstructor(method))
				{
					functionType = "def";
					methodName = "_ctor";
				}
				else if (method.SpecialName && CSharpWriter.operators.Contains(methodName))
				{
					functionType = "operator";
					explictReturnType = true;
				}
				else if (!CSharpWriter.IsType(method.ReturnType.Type, "System", "Void"))
				{
					functionType = "delegate";
					explictReturnType = true;
				}
				this.Formatter.WriteKeyword(functionType);
				this.Formatter.Write(" ");

				// Methods with a body are qualified by their declaring type chain, for example
				// Outer.Inner.Name, because WriteTypeQualifier writes the outer types first.
				if (method.Body != null)
				{
					this.WriteTypeQualifier(method.DeclaringType as ITypeReference, this.Formatter);
				}

				this.WriteDeclaration(methodName, method, this.Formatter);
				this.WriteGenericParameters(method.GenericArguments, this.Formatter);

				// As for delegates, the parameter list is left out when empty. The exception is a
				// variable argument list, which keeps the parentheses and adds ", __arglist" after
				// the named parameters.
				if (method.Parameters.Count > 0 || method.CallingConvention == MethodCallingConvention.VariableArguments)
				{
					this.Formatter.Write("(");
					this.WriteParameterDeclarationCollection(method.Parameters, this.Formatter, this.Configuration);
					if (method.CallingConvention == MethodCallingConvention.VariableArguments)
					{
						this.Formatter.Write(", __arglist");
					}
					this.Formatter.Write(")");
				}
				this.WriteGenericConstraints(method, this.Formatter);

				if (explictReturnType)
				{
					this.Formatter.Write(" : ");
					this.WriteType(method.ReturnType.Type, this.Formatter);
				}

				this.Formatter.Write(";");

				// Without a block body the declaration ends with its modifiers. With one, two
				// passes follow: locals are hoisted into the variable section, then the statements
				// are written.
				IBlockStatement block = method.Body as IBlockStatement;
				if (block == null)
				{
					this.WriteMethodModifiers(method, this.Formatter);
				}
				else
				{
					// openBrace is set by the first hoisted local, which writes the "dim" heading
					// and an indent. The outdent below closes that indent; with no locals a plain
					// line break is written instead.
					bool openBrace = false;
					this.WriteStatements(block.Statements, this.Formatter, ref openBrace);
					if (openBrace)
					{
						this.Formatter.WriteOutdent();
					}
					else
					{
						this.Formatter.WriteLine();
					}
					this.Formatter.WriteKeyword("{");
					this.Formatter.WriteLine();
					this.Formatter.WriteIndent();
					// Reset so that WriteBlockStatement's increment makes this block depth 1, the
					// depth WriteMethodReturnStatement checks to let a final return skip "exit".
					this.IndentBody = 0;
					// The body is passed as a block, so its statements form one sequence whose
					// first statement writes no separator.
					this.WriteStatement(block, this.Formatter);
					// Closes any statement indent still open before the body ends.
					this.EndStatement(this.Formatter);
					this.Formatter.WriteLine();
					this.Formatter.WriteOutdent();
					this.Formatter.WriteKeyword("}");
					this.Formatter.Write(";");
					this.Formatter.WriteLine();
				}

				this.WriteDeclaringType(method.DeclaringType as ITypeReference, this.Formatter);
			}

			/// <summary>
			/// Writes a property as an optional shared prefix, "property Name[params] : Type", its
			/// get and set accessors as links, an optional initializer comment, then the declaring
			/// type and assembly properties.
			/// </summary>
			public void WritePropertyDeclaration(IPropertyDeclaration property)
			{
				if (this.ShouldSkip())
					return;

				if (this.Configuration["CommentLevel"] == "Additional" && property.Attributes.Count != 0)
				{
					this.WriteCustomAttributes(property, this.Formatter);
					this.Formatter.WriteLine();
				}

				// Accessors are resolved to declarations so that their modifiers can be compared.
				IMethodDeclaration getMethod = null;
				if (property.GetMethod != null)
				{
					getMethod = property.GetMethod.Resolve();
				}
				IMethodDeclaration setMethod = null;
				if (property.SetMethod != null)
				{
					setMethod = property.SetMethod.Resolve();
				}

				// equal stays true when only one accessor exists. With both, it is true only when
				// all six compared modifiers match.
				bool equal = true;
				if (getMethod != null && setMethod != null)
				{
					equal &= getMethod.Visibility == setMethod.Visibility;
					equal &= getMethod.Static == setMethod.Static;
					equal &= getMethod.Final == setMethod.Final;
					equal &= getMethod.Virtual == setMethod.Virtual;
					equal &= getMethod.Abstract == setMethod.Abstract;
					equal &= getMethod.NewSlot == setMethod.NewSlot;
				}

				// Shared modifiers are written once before "property", taken from the getter when
				// there is one and otherwise from the setter.
				if (equal)
				{
					if (getMethod != null)
					{
						this.WriteMethodPrefix(getMethod, this.Formatter);
					}
					else if (setMethod != null)
					{
						this.WriteMethodPrefix(setMethod, this.Formatter);
					}
				}

				this.Formatter.WriteKeyword("property");
				this.Formatter.Write(" ");
				string name = property.Name;
				this.WriteDeclaration(name, property, this.Formatter);
				IParameterDeclarationCollection parameters = property.Parameters;
				// Indexed properties list their parameters in brackets, for example Item[index :
				// int].
				if (parameters.Count > 0)
				{
					this.Formatter.Write("[");
					this.WriteParameterDeclarationCollection(parameters, this.Formatter, this.Configuration);
					this.Formatter.Write("]");
				}
				this.Formatter.Write(" : ");
				this.WriteType(property.PropertyType, this.Formatter);

				if (getMethod != null)
				{
					this.Formatter.Write(" ");

					// When the accessors' modifiers differ, each accessor gets its own prefix
					// after "{" and before ";", ahead of its get or set keyword.
					if (!equal)
					{
						this.Formatter.Write("{");
						this.WriteMethodPrefix(getMethod, this.Formatter);
						this.Formatter.Write(";");
						this.Formatter.Write(" ");
					}

					this.Formatter.WriteKeyword("get");
					this.Formatter.Write(" ");
					this.WriteMethodReference(getMethod, this.Formatter);
				}

				if (setMethod != null)
				{
					this.Formatter.Write(" ");
					if (!equal)
					{
						this.Formatter.Write("{");
						this.WriteMethodPrefix(setMethod, this.Formatter);
						this.Formatter.Write(";");
						this.Formatter.Write(" ");
					}

					this.Formatter.WriteKeyword("set");
					this.Formatter.Write(" ");
					this.WriteMethodReference(setMethod, this.Formatter);
				}

				// An initializer is shown between comment delimiters after the accessors.
				if (property.Initializer != null)
				{
					this.Formatter.Write(" /* = ");
					this.WriteExpression(property.Initializer, this.Formatter);
					this.Formatter.Write(" */");
				}

				this.Formatter.Write(";");

				this.WriteDeclaringType(property.DeclaringType as ITypeReference, this.Formatter);
			}

			/// <summary>
			/// Writes an event as visibility, static, "event", its type and its name, then the
			/// declaring type and assembly properties.
			/// </summary>
			public void WriteEventDeclaration(IEventDeclaration eventDeclaration)
			{
				if (this.Configuration["CommentLevel"] == "Additional" && eventDeclaration.Attributes.Count != 0)
				{
					this.WriteCustomAttributes(eventDeclaration, this.Formatter);
					this.Formatter.WriteLine();
				}

				ITypeDeclaration declaringType = ((ITypeReference)eventDeclaration.DeclaringType).Resolve();
				// Interface members carry no visibility. For other events the visibility comes
				// from MemberNameFormatter.GetVisibility and is written like a method's.
				if (!declaringType.Interface)
				{
					this.WriteMethodVisibility(MemberNameFormatter.GetVisibility(eventDeclaration), this.Formatter);
				}

				if (MemberNameFormatter.IsStatic(eventDeclaration))
				{
					this.Formatter.WriteKeyword("static");
					this.Formatter.Write(" ");
				}

				// The word "event" goes through plain Write and the event name through
				// WriteKeyword, so the formatter styles them differently from other member names.
				this.Formatter.Write("event");
				this.Formatter.Write(" ");
				this.WriteType(eventDeclaration.EventType, this.Formatter);
				this.Formatter.Write(" ");
				this.Formatter.WriteKeyword(eventDeclaration.Name);

				this.Formatter.Write(";");

				this.WriteDeclaringType(eventDeclaration.DeclaringType as ITypeReference, this.Formatter);
			}

			/// <summary>
			/// Recurses to the outermost owner first, so for Inner nested in Outer the text is
			/// "Outer.Inner." with a trailing dot, ready for the member name.
			/// </summary>
			private void WriteTypeQualifier(ITypeReference type, IFormatter formatter)
			{
				ITypeReference owner = type.Owner as ITypeReference;
				if (owner != null)
				{
					this.WriteTypeQualifier(owner, formatter);
				}
				this.WriteType(type, formatter);
				formatter.Write(".");
			}

			/// <summary>
			/// Builds a dotted name by walking owner links outwards. Example: Inner owned by Outer
			/// in namespace N gives Outer.Inner from the loop and N.Outer.Inner at the end; each
			/// part is that reference's ToString text.
			/// </summary>
			private string GetTypeName(ITypeReference type)
			{
				string name = type.ToString();
				ITypeReference owner = type.Owner as ITypeReference;
				while (owner != null)
				{
					type = owner;
					name = type.ToString() + "." + name;
					owner = type.Owner as ITypeReference;
				}

				// The namespace comes from the outermost type the loop reached; an empty namespace
				// adds no leading dot.
				string typeNamespace = type.Namespace;
				if (typeNamespace.Length == 0)
				{
					return name;
				}

				return typeNamespace + "." + name;
			}

			/// <summary>
			/// Writes a type by its concrete kind, tested in order; an unrecognized kind throws
			/// NotSupportedException. Element types recurse, so a pointer to a pointer to int
			/// writes int followed by two stars.
			/// </summary>
			private void WriteType(IType type, IFormatter formatter)
			{
				ITypeReference typeReference = type as ITypeReference;
				if (typeReference != null)
				{
					// Named types go through WriteTypeReference with their full name as hover
					// text.
					string typeName = MemberNameFormatter.GetFullName(typeReference);
					this.WriteTypeReference(typeReference, formatter, typeName, typeReference);
					return;
				}

				IArrayType arrayType = type as IArrayType;
				if (arrayType != null)
				{
					this.WriteType(arrayType.ElementType, formatter);
					formatter.Write("[");
					// Each dimension may add bounds text; the separator is written only between
					// dimensions.
					IArrayDimensionCollection dimensions = arrayType.Dimensions;
					for (int index = 0; index < dimensions.Count; index++)
					{
						if (index != 0)
						{
							formatter.Write("");
						}

						if (dimensions[index].LowerBound != 0 && dimensions[index].UpperBound != -1)
						{
							if (dimensions[index].LowerBound != -1 || dimensions[index].UpperBound != -1)
							{
								formatter.Write(dimensions[index].LowerBound == -1 ? "." : dimensions[index].LowerBound.ToString(CultureInfo.InvariantCulture));
								formatter.Write("");
								formatter.Write(dimensions[index].UpperBound == -1 ? "." : dimensions[index].UpperBound.ToString(CultureInfo.InvariantCulture));
							}
						}
					}
					formatter.Write("]");
					return;
				}

				IPointerType pointerType = type as IPointerType;
				if (pointerType != null)
				{
					this.WriteType(pointerType.ElementType, formatter);
					formatter.Write("*");
					return;
				}

				// A by-reference type prints only its element type; WriteParameterDeclaration
				// marks such parameters with "dim" instead.
				IReferenceType referenceType = type as IReferenceType;
				if (referenceType != null)
				{
					this.WriteType(referenceType.ElementType, formatter);
					return;
				}

				// Both modifier kinds print the element type, a keyword, then the modifier type in
				// parentheses.
				IOptionalModifier optionalModifier = type as IOptionalModifier;
				if (optionalModifier != null)
				{
					this.WriteType(optionalModifier.ElementType, formatter);
					formatter.Write(" ");
					formatter.WriteKeyword("");
					formatter.Write("(");
					this.WriteType(optionalModifier.Modifier, formatter);
					formatter.Write(")");
					return;
				}

				IRequiredModifier requiredModifier = type as IRequiredModifier;
				if (requiredModifier != null)
				{
					this.WriteType(requiredModifier.ElementType, formatter);
					formatter.Write(" ");
					formatter.WriteKeyword("");
					formatter.Write("(");
					this.WriteType(requiredModifier.Modifier, formatter);
					formatter.Write(")");
					return;
				}

				// Function pointers print the return type, then the parameter types separated by
				// ", ", then a closing ")".
				IFunctionPointer functionPointer = type as IFunctionPointer;
				if (functionPointer != null)
				{
					this.WriteType(functionPointer.ReturnType.Type, formatter);
					formatter.Write("");
					for (int index = 0; index < functionPointer.Parameters.Count; index++)
					{
						if (index != 0)
						{
							formatter.Write(", ");
						}
						this.WriteType(functionPointer.Parameters[index].ParameterType, formatter);
					}
					formatter.Write(")");
					return;
				}

				IGenericParameter genericParameter = type as IGenericParameter;
				if (genericParameter != null)
				{
					formatter.Write(genericParameter.Name);
					return;
				}

				// Generic arguments are resolved and the result is written, so they print as the
				// type they stand for.
				IGenericArgument genericArgument = type as IGenericArgument;
				if (genericArgument != null)
				{
					this.WriteType(genericArgument.Resolve(), formatter);
					return;
				}

				throw new NotSupportedException();
			}

			/// <summary>
			/// Writes visibility and, for static methods, "class" before the member keyword.
			/// Interface members get neither, which is why the declaring type is resolved and
			/// checked first.
			/// </summary>
			private void WriteMethodPrefix(IMethodDeclaration method, IFormatter formatter)
			{
				ITypeDeclaration declaringType = (method.DeclaringType as ITypeReference).Resolve();
				if (!declaringType.Interface)
				{
					this.WriteMethodVisibility(method.Visibility, formatter);
					if (method.Static)
					{
						formatter.WriteKeyword("class");
						formatter.Write(" ");
					}
				}
			}

			/// <summary>
			/// Writes trailing modifiers after the signature of a method with no block body;
			/// interface members again get nothing. Tokens depend on flag combinations: Static;
			/// Final without NewSlot; and for Virtual methods, Abstract or else NewSlot without
			/// Final, plus a further token when NewSlot is clear. Each token is followed by a
			/// space.
			/// </summary>
			private void WriteMethodModifiers(IMethodDeclaration method, IFormatter formatter)
			{
				ITypeDeclaration declaringType = (method.DeclaringType as ITypeReference).Resolve();
				if (!declaringType.Interface)
				{
					formatter.Write(" ");
					if (method.Static)
					{
						formatter.Write("");
						formatter.Write(" ");
					}

					if (method.Final && !method.NewSlot)
					{
						formatter.WriteKeyword("");
						formatter.Write(" ");
					}

					if (method.Virtual)
					{
						if (method.Abstract)
						{
							formatter.WriteKeyword("");
							formatter.Write(" ");
						}
						else if (method.NewSlot && !method.Final)
						{
							formatter.WriteKeyword("");
							formatter.Write(" ");
						}

						if (!method.NewSlot)
						{
							formatter.WriteKeyword("");
							formatter.Write(" ");
						}
					}
				}
			}

			/// <summary>
			/// Writes one parameter as optional attributes, a by-ref marker, "name : Type" and an
			/// optional default value.
			/// </summary>
			private void WriteParameterDeclaration(IParameterDeclaration parameter, IFormatter formatter, ILanguageWriterConfiguration configuration)
			{
				if (configuration != null && configuration["CommentLevel"] == "Additional" && parameter.Attributes.Count != 0)
				{
					this.WriteCustomAttributes(parameter, formatter);
					formatter.Write(" ");
				}

				IType parameterType = parameter.ParameterType;
				IReferenceType referenceType = parameterType as IReferenceType;
				// By-ref parameters get a "dim" prefix, and WriteType then prints only the element
				// type, so ref int x becomes "dim x : int".
				if (referenceType != null)
				{
					formatter.WriteKeyword("dim");
					formatter.Write(" ");
				}

				// An unnamed parameter shows its type in place of the name, so the type appears
				// both before and after " : ".
				if (parameter.Name != null && parameter.Name.Length > 0)
				{
					formatter.Write(parameter.Name);
				}
				else
				{
					formatter.Write("");
					if (parameterType != null)
					{
						this.WriteType(parameterType, formatter);
					}
				}

				formatter.Write(" : ");
				if (parameterType != null)
				{
					this.WriteType(parameterType, formatter);
				}
				else
				{
					formatter.Write("");
				}

				// A default value comes only from a DefaultParameterValueAttribute with exactly
				// one literal argument; anything else shows no default.
				IExpression defaultValue = this.GetDefaultValueExpression(parameter);
				if (defaultValue != null)
				{
					formatter.Write(" = ");
					this.WriteExpression(defaultValue, formatter);
				}
			}

			/// <summary>
			/// Joins parameters with ", ". A last parameter with no type is left out, while a
			/// parameter without a type in any other position is still written.
			/// </summary>
			private void WriteParameterDeclarationCollection(IParameterDeclarationCollection parameters, IFormatter formatter, ILanguageWriterConfiguration configuration)
			{
				for (int index = 0; index < parameters.Count; index++)
				{
					IParameterDeclaration parameter = parameters[index];
					IType parameterType = parameter.ParameterType;
					if (parameterType != null || index + 1 != parameters.Count)
					{
						if (index != 0)
						{
							formatter.Write(", ");
						}
						this.WriteParameterDeclaration(parameter, formatter, configuration);
					}
				}
			}

			/// <summary>
			/// Writes a provider's attributes in brackets, with a target word for assemblies,
			/// modules and return types.
			/// </summary>
			private void WriteCustomAttributes(Reflector.CodeModel.ICustomAttributeProvider provider, IFormatter formatter)
			{
				ArrayList list = new ArrayList();
				for (int index = 0; index < provider.Attributes.Count; index++)
				{
					ICustomAttribute attribute = provider.Attributes[index];
					// MarshalAsAttribute from the System assembly is dropped before anything is
					// written, so it never appears.
					if (!CSharpWriter.IsType(attribute.Constructor.DeclaringType, "System.Runtime.InteropServices", "MarshalAsAttribute", "System"))
					{
						list.Add(attribute);
					}
				}

				// When every attribute was dropped, no bracket is written at all.
				if (list.Count > 0)
				{
					// target names what the attributes apply to; providers that are not an
					// assembly, module or return type have none.
					string target = null;

					IAssembly assembly = provider as IAssembly;
					if (assembly != null)
					{
						target = "assembly";
					}

					IModule module = provider as IModule;
					if (module != null)
					{
						target = "module";
					}

					IMethodReturnType methodReturnType = provider as IMethodReturnType;
					if (methodReturnType != null)
					{
						target = "return";
					}

					// Assembly and module attributes each get their own bracket with the target,
					// one per line: two attributes give "[assembly A]" and then "[assembly B]" on
					// the next line.
					if (assembly != null || module != null)
					{
						for (int index = 0; index < list.Count; index++)
						{
							ICustomAttribute attribute = (ICustomAttribute)list[index];
							formatter.Write("[");
							formatter.WriteKeyword(target);
							formatter.Write(" ");
							this.WriteCustomAttribute(attribute, formatter);
							formatter.Write("]");
							if (index != list.Count - 1)
							{
								formatter.WriteLine();
							}
						}
					}
					else
					{
						// All other attributes share one bracket, for example "[return A, B]" for
						// a return type or "[A, B]" for a method.
						formatter.Write("[");
						if (target != null)
						{
							formatter.WriteKeyword(target);
							formatter.Write(" ");
						}

						for (int index = 0; index < list.Count; index++)
						{
							if (index != 0)
							{
								formatter.Write(", ");
							}
							ICustomAttribute attribute = (ICustomAttribute)list[index];
							this.WriteCustomAttribute(attribute, formatter);
						}
						formatter.Write("]");
					}
				}
			}

			/// <summary>
			/// Strips a trailing "Attribute" (9 characters) from the type name, so
			/// ObsoleteAttribute becomes Obsolete, and links the name to the constructor's
			/// signature text. Arguments appear in parentheses only when there are any.
			/// </summary>
			private void WriteCustomAttribute(ICustomAttribute attribute, IFormatter formatter)
			{ 
				ITypeReference declaringType = (ITypeReference)attribute.Constructor.DeclaringType;
				string name = declaringType.Name;
				if (name.EndsWith("Attribute"))
				{
					name = name.Substring(0, name.Length - 9);
				}
				this.WriteReference(name, formatter, this.GetTypeName(attribute.Constructor), attribute.Constructor);
				IExpressionCollection expressions = attribute.Arguments;

				if (expressions.Count != 0)
				{
					formatter.Write("(");

					for (int index = 0; index < expressions.Count; index++)
					{
						if (index != 0)
						{
							formatter.Write(", ");
						}
						this.WriteExpression(expressions[index], formatter);
					}

					formatter.Write(")");
				}
			}

			/// <summary>
			/// Writes &lt;A, B&gt; for a non-empty collection and nothing at all for an empty one.
			/// </summary>
			private void WriteGenericParameters(ITypeCollection arguments, IFormatter formatter)
			{ 
				if (arguments.Count > 0)
				{
					formatter.Write("<");
					for (int index = 0; index < arguments.Count; index++)
					{
						if (index != 0)
						{
							formatter.Write(", ");
						}
						this.WriteType(arguments[index], formatter);
					}
					formatter.Write(">");
				}
			}

			/// <summary>
			/// Special constraints become new(), class or struct; any other constraint is a type
			/// and is written through WriteType.
			/// </summary>
			private void WriteGenericConstraint(IType type, IFormatter formatter)
			{
				IDefaultConstructorConstraint defaultConstructorConstraint = type as IDefaultConstructorConstraint;
				if (defaultConstructorConstraint != null)
				{
					formatter.WriteKeyword("new");
					formatter.Write("()");
					return;
				}

				IReferenceTypeConstraint referenceTypeConstraint = type as IReferenceTypeConstraint;
				if (referenceTypeConstraint != null)
				{
					formatter.WriteKeyword("class");
					return;
				}

				IValueTypeConstraint valueTypeConstraint = type as IValueTypeConstraint;
				if (valueTypeConstraint != null)
				{
					formatter.WriteKeyword("struct");
					return;
				}

				this.WriteType(type, formatter);
			}

			/// <summary>
			/// Each generic parameter that has constraints adds " where T: c1, c2". Parameters
			/// without constraints, and arguments that are not generic parameters, add nothing.
			/// </summary>
			private void WriteGenericConstraints(IGenericArgumentProvider member, IFormatter formatter)
			{
				ITypeCollection parameters = member.GenericArguments;
				if (parameters.Count > 0)
				{
					for (int index = 0; index < parameters.Count; index++)
					{
						IGenericParameter parameter = parameters[index] as IGenericParameter;
						if (parameter != null && parameter.Constraints.Count > 0)
						{
							formatter.Write(" ");
							formatter.WriteKeyword("where");
							formatter.Write(" ");
							formatter.Write(parameter.Name);
							formatter.Write(":");
							formatter.Write(" ");

							for (int constraintIndex = 0; constraintIndex < parameter.Constraints.Count; constraintIndex++)
							{
								if (constraintIndex != 0)
								{
									formatter.Write(", ");
								}
								IType constraintType = parameter.Constraints[constraintIndex];
								this.WriteGenericConstraint(constraintType, formatter);
							}
						}
					}
				}
			}
			
			/// <summary>
			/// Public entry point that writes to the writer's own formatter.
			/// </summary>
			public void WriteExpression(IExpression expression)
			{
				this.WriteExpression(expression, this.Formatter);
			}

			/// <summary>
			/// Dispatches by interface, and the first matching test wins, so the order decides
			/// which writer handles an expression implementing several interfaces. A null
			/// expression throws ArgumentNullException and an unknown kind throws
			/// ArgumentException.
			/// </summary>
			private void WriteExpression(IExpression expression, IFormatter formatter)
			{
				if (expression == null)
				{
					throw new ArgumentNullException("expression");
				}
				
				if (expression is ILiteralExpression)
				{
					this.WriteLiteralExpression(expression as ILiteralExpression, formatter);
				}
				else if (expression is IAssignExpression)
				{
					this.WriteAssignExpression(expression as IAssignExpression, formatter);
				}
				else if (expression is ITypeOfExpression)
				{
					this.WriteTypeOfExpression(expression as ITypeOfExpression, formatter);
				}
				else if (expression is IFieldOfExpression)
				{
					this.WriteFieldOfExpression(expression as IFieldOfExpression, formatter);
				}
				else if (expression is IMethodOfExpression)
				{
					this.WriteMethodOfExpression(expression as IMethodOfExpression, formatter);
				}
				else if (expression is IMemberInitializerExpression)
				{
					this.WriteMemberInitializerExpression(expression as IMemberInitializerExpression, formatter);
				}
				else if (expression is ITypeReferenceExpression)
				{
					this.WriteTypeReferenceExpression(expression as ITypeReferenceExpression, formatter);
				}
				else if (expression is IFieldReferenceExpression)
				{
					this.WriteFieldReferenceExpression(expression as IFieldReferenceExpression, formatter);
				}
				else if (expression is IEventReferenceExpression)
				{
					this.WriteEventReferenceExpression(expression as IEventReferenceExpression, formatter);
				}
				else if (expression is IMethodReferenceExpression)
				{
					this.WriteMethodReferenceExpression(expression as IMethodReferenceExpression, formatter);
				}
				else if (expression is IArgumentListExpression)
				{
					this.WriteArgumentListExpression(expression as IArgumentListExpression, formatter);
				}
				else if (expression is IStackAllocateExpression)
				{
					this.WriteStackAllocateExpression(expression as IStackAllocateExpression, formatter);
				}
				else if (expression is IPropertyReferenceExpression)
				{
					this.WritePropertyReferenceExpression(expression as IPropertyReferenceExpression, formatter);
				}
				else if (expression is IArrayCreateExpression)
				{
					this.WriteArrayCreateExpression(expression as IArrayCreateExpression, formatter);
				}
				else if (expression is IBlockExpression)
				{
					this.WriteBlockExpression(expression as IBlockExpression, formatter);
				}
				else if (expression is IBaseReferenceExpression)
				{
					this.WriteBaseReferenceExpression(expression as IBaseReferenceExpression, formatter);
				}
				else if (expression is IUnaryExpression)
				{
					this.WriteUnaryExpression(expression as IUnaryExpression, formatter);
				}
				else if (expression is IBinaryExpression)
				{
					this.WriteBinaryExpression(expression as IBinaryExpression, formatter);
				}
				else if (expression is ITryCastExpression)
				{
					this.WriteTryCastExpression(expression as ITryCastExpression, formatter);
				}
				else if (expression is ICanCastExpression)
				{
					this.WriteCanCastExpression(expression as ICanCastExpression, formatter);
				}
				else if (expression is ICastExpression)
				{
					this.WriteCastExpression(expression as ICastExpression, formatter);
				}
				else if (expression is IConditionExpression)
				{
					this.WriteConditionExpression(expression as IConditionExpression, formatter);
				}
				else if (expression is INullCoalescingExpression)
				{
					this.WriteNullCoalescingExpression(expression as INullCoalescingExpression, formatter);
				}
				else if (expression is IDelegateCreateExpression)
				{
					this.WriteDelegateCreateExpression(expression as IDelegateCreateExpression, formatter);
				}
				else if (expression is IAnonymousMethodExpression)
				{
					this.WriteAnonymousMethodExpression(expression as IAnonymousMethodExpression, formatter);
				}
				else if (expression is IArgumentReferenceExpression)
				{
					this.WriteArgumentReferenceExpression(expression as IArgumentReferenceExpression, formatter);
				}
				else if (expression is IVariableDeclarationExpression)
				{
					this.WriteVariableDeclarationExpression(expression as IVariableDeclarationExpression, formatter);
				}
				else if (expression is IVariableReferenceExpression)
				{
					this.WriteVariableReferenceExpression(expression as IVariableReferenceExpression, formatter);
				}
				else if (expression is IPropertyIndexerExpression)
				{
					this.WritePropertyIndexerExpression(expression as IPropertyIndexerExpression, formatter);
				}
				else if (expression is IArrayIndexerExpression)
				{
					this.WriteArrayIndexerExpression(expression as IArrayIndexerExpression, formatter);
				}
				else if (expression is IMethodInvokeExpression)
				{
					this.WriteMethodInvokeExpression(expression as IMethodInvokeExpression, formatter);
				}
				else if (expression is IDelegateInvokeExpression)
				{
					this.WriteDelegateInvokeExpression(expression as IDelegateInvokeExpression, formatter);
				}
				else if (expression is IObjectCreateExpression)
				{
					this.WriteObjectCreateExpression(expression as IObjectCreateExpression, formatter);
				}
				else if (expression is IThisReferenceExpression)
				{
					this.WriteThisReferenceExpression(expression as IThisReferenceExpression, formatter);
				}
				else if (expression is IAddressOfExpression)
				{
					this.WriteAddressOfExpression(expression as IAddressOfExpression, formatter);
				}
				else if (expression is IAddressReferenceExpression)
				{
					this.WriteAddressReferenceExpression(expression as IAddressReferenceExpression, formatter);
				}
				else if (expression is IAddressOutExpression)
				{
					this.WriteAddressOutExpression(expression as IAddressOutExpression, formatter);
				}
				else if (expression is IAddressDereferenceExpression)
				{
					this.WriteAddressDereferenceExpression(expression as IAddressDereferenceExpression, formatter);
				}
				else if (expression is ISizeOfExpression)
				{
					this.WriteSizeOfExpression(expression as ISizeOfExpression, formatter);
				}
				else if (expression is ITypeOfTypedReferenceExpression)
				{
					this.WriteTypeOfTypedReferenceExpression(expression as ITypeOfTypedReferenceExpression, formatter);
				}
				else if (expression is IValueOfTypedReferenceExpression)
				{
					this.WriteValueOfTypedReferenceExpression(expression as IValueOfTypedReferenceExpression, formatter);
				}
				else if (expression is ITypedReferenceCreateExpression)
				{
					this.WriteTypedReferenceCreateExpression(expression as ITypedReferenceCreateExpression, formatter);
				}
				else if (expression is IGenericDefaultExpression)
				{
					this.WriteGenericDefaultExpression(expression as IGenericDefaultExpression, formatter);
				}
				else if (expression is IQueryExpression)
				{
					this.WriteQueryExpression(expression as IQueryExpression, formatter);
				}
				else if (expression is ILambdaExpression)
				{
					this.WriteLambdaExpression(expression as ILambdaExpression, formatter);
				}
				else if (expression is ISnippetExpression)
				{
					this.WriteSnippetExpression(expression as ISnippetExpression, formatter);
				}
				else
				{
					throw new ArgumentException("Unknown expression type", "expression");
				}
			}

			/// <summary>
			/// Comma-separated list with no brackets; callers add their own.
			/// </summary>
			private void WriteExpressionCollection(IExpressionCollection collection, IFormatter formatter)
			{
				for (int index = 0; index < collection.Count; index++)
				{
					if (index != 0)
					{
						formatter.Write(", ");
					}
					this.WriteExpression(collection[index], formatter);
				}
			}

			/// <summary>
			/// Written as default(T).
			/// </summary>
			private void WriteGenericDefaultExpression(IGenericDefaultExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("default");
				formatter.Write("(");
				this.WriteType(expression.GenericArgument, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// The three typed-reference forms share one shape: a keyword, then the operand in
			/// parentheses.
			/// </summary>
			private void WriteTypeOfTypedReferenceExpression(ITypeOfTypedReferenceExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("_replacementReftype");
				formatter.Write("(");
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(")");
			}

			private void WriteValueOfTypedReferenceExpression(IValueOfTypedReferenceExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("_replacementRefvalue");
				formatter.Write("(");
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(")");
			}

			private void WriteTypedReferenceCreateExpression(ITypedReferenceCreateExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("_replacementMkrefany");
				formatter.Write("(");
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// Member initializers are written as Member = value.
			/// </summary>
			private void WriteMemberInitializerExpression(IMemberInitializerExpression expression, IFormatter formatter)
			{
				this.WriteMemberReference(expression.Member, formatter);
				formatter.Write(" = ");
				this.WriteExpression(expression.Value, formatter);
			}

			/// <summary>
			/// Writes the reference by its kind. The tests are independent ifs, so a reference that
			/// matches none of them writes nothing.
			/// </summary>
			private void WriteMemberReference(IMemberReference reference, IFormatter formatter)
			{
				IFieldReference field = reference as IFieldReference;
				if (field != null)
				{
					this.WriteFieldReference(field, formatter);
				}
				IMethodReference method = reference as IMethodReference;
				if (method != null)
				{
					this.WriteMethodReference(method, formatter);
				}
				IPropertyReference property = reference as IPropertyReference;
				if (property != null)
				{
					this.WritePropertyReference(property, formatter);
				}
				IEventReference @event = reference as IEventReference;
				if (@event != null)
				{
					this.WriteEventReference(@event, formatter);
				}
			}

			/// <summary>
			/// Writes the operand exactly as WriteExpression would; no parentheses are added.
			/// </summary>
			private void WriteInnerExpression(IExpression expression, IFormatter formatter)
			{
				this.WriteExpression(expression, formatter);
			}

			private void WriteTypeOfExpression(ITypeOfExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("typeof");
				formatter.Write("(");
				this.WriteType(expression.Type, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// Writes fieldof(DeclaringType.name) with an optional type after a comma; the name
			/// links to the field's signature text.
			/// </summary>
			private void WriteFieldOfExpression(IFieldOfExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("fieldof");
				formatter.Write("(");
				this.WriteType(expression.Field.DeclaringType, formatter);
				formatter.Write(".");
				formatter.WriteReference(expression.Field.Name, this.GetTypeName(expression.Field), expression.Field);
				if (expression.Type != null)
				{
					formatter.Write(", ");
					this.WriteType(expression.Type, formatter);
				}
				formatter.Write(")");
			}

			/// <summary>
			/// Same shape as fieldof, for methods: methodof(DeclaringType.Name) and an optional
			/// type.
			/// </summary>
			private void WriteMethodOfExpression(IMethodOfExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("methodof");
				formatter.Write("(");
				this.WriteType(expression.Method.DeclaringType, formatter);
				formatter.Write(".");
				formatter.WriteReference(expression.Method.Name, this.GetTypeName(expression.Method), expression.Method);
				if (expression.Type != null)
				{
					formatter.Write(", ");
					this.WriteType(expression.Type, formatter);
				}
				formatter.Write(")");
			}

			/// <summary>
			/// Strips every array level, so an array of arrays of int is written as int; used where
			/// the brackets are written separately.
			/// </summary>
			private void WriteTypeName(IType type, IFormatter formatter)
			{
				IArrayType array = type as IArrayType;
				if (array != null)
				{
					this.WriteTypeName(array.ElementType, formatter);
					return;
				}
				this.WriteType(type, formatter);
			}

			/// <summary>
			/// Writes "new", the dimension expressions, then "[]" and the element type between
			/// comment delimiters. An initializer, when present, follows after " = ".
			/// </summary>
			private void WriteArrayCreateExpression(IArrayCreateExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("new");
				this.WriteExpressionCollection(expression.Dimensions, formatter);

				formatter.Write("[] /* ");
				this.WriteTypeName(expression.Type, formatter);
				
				if (expression.Initializer != null)
				{
					formatter.Write(" */ = ");
					this.WriteExpression(expression.Initializer, formatter);
				}
				else
				{
					formatter.Write(" */");
				}
			}

			/// <summary>
			/// Writes the elements as new[] { a, b, ... }. Above 16 elements the list opens on a
			/// new indented line and breaks after every 16th element. Example: 40 elements break
			/// before elements 16 and 32, and the closing brace goes on its own line; 16 or fewer
			/// stay on one line.
			/// </summary>
			private void WriteBlockExpression(IBlockExpression expression, IFormatter formatter)
			{
				formatter.Write("new[] {");
				if (expression.Expressions.Count > 16)
				{
					formatter.WriteLine();
					formatter.WriteIndent();
				}
				for (int index = 0; index < expression.Expressions.Count; index++)
				{
					if (index != 0)
					{
						formatter.Write(", ");
						if (index % 16 == 0)
						{
							formatter.WriteLine();
						}
					}
					this.WriteExpression(expression.Expressions[index], formatter);
				}
				if (expression.Expressions.Count > 16)
				{
					formatter.WriteOutdent();
					formatter.WriteLine();
				}
				formatter.Write("}");
			}

			/// <summary>
			/// Writes "base" with a trailing space; WriteTarget adds no dot after it.
			/// </summary>
			private void WriteBaseReferenceExpression(IBaseReferenceExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("base");
				formatter.Write(" ");
			}

			/// <summary>
			/// A try-cast is written as a call of the target type, T(x).
			/// </summary>
			private void WriteTryCastExpression(ITryCastExpression expression, IFormatter formatter)
			{
				this.WriteType(expression.TargetType, formatter);
				formatter.Write("(");
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// A type test is written as (x is T).
			/// </summary>
			private void WriteCanCastExpression(ICanCastExpression expression, IFormatter formatter)
			{
				formatter.Write("(");
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("is");
				formatter.Write(" ");
				this.WriteType(expression.TargetType, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// A cast is written as (x as T).
			/// </summary>
			private void WriteCastExpression(ICastExpression expression, IFormatter formatter)
			{
				formatter.Write("(");
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("as");
				formatter.Write(" ");
				this.WriteType(expression.TargetType, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// Written as a parenthesized if form built from Condition and Expression, preceded by
			/// a comment.
			/// </summary>
			private void WriteNullCoalescingExpression(INullCoalescingExpression expression, IFormatter formatter)
			{
				formatter.WriteComment("evaluates");
				formatter.Write("(");
				formatter.WriteKeyword("if");
				formatter.Write(" ");
				this.WriteExpression(expression.Condition, formatter);
				formatter.WriteKeyword("then");
				formatter.WriteKeyword("else");
				formatter.Write(" ");
				formatter.WriteKeyword("if");
				formatter.Write(" ");
				this.WriteExpression(expression.Condition, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("then");
				formatter.Write(" ");
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// Writes "into name" and a line break, then the continuation body, which can continue
			/// again, so chains of into recurse.
			/// </summary>
			private void WriteQueryContinuation(IQueryContinuation queryContinuation, IFormatter formatter)
			{
				formatter.WriteKeyword("into");
				formatter.Write(" ");
				this.WriteDeclaration(queryContinuation.Variable.Name, formatter);
				formatter.WriteLine();
				this.WriteQueryBody(queryContinuation.Body, formatter);
			}

			/// <summary>
			/// Dispatches a query clause by kind; an unknown kind throws NotSupportedException.
			/// </summary>
			private void WriteQueryClause(IQueryClause clause, IFormatter formatter)
			{
				if (clause is IWhereClause)
				{
					this.WriteWhereClause(clause as IWhereClause, formatter);
				}
				else if (clause is ILetClause)
				{
					this.WriteLetClause(clause as ILetClause, formatter);
				}
				else if (clause is IFromClause)
				{
					this.WriteFromClause(clause as IFromClause, formatter);
				}
				else if (clause is IJoinClause)
				{
					this.WriteJoinClause(clause as IJoinClause, formatter);
				}
				else if (clause is IOrderClause)
				{
					this.WriteOrderClause(clause as IOrderClause, formatter);
				}
				else
				{
					throw new NotSupportedException();
				}
			}

			/// <summary>
			/// Only select and group can end a query body; anything else throws
			/// NotSupportedException.
			/// </summary>
			private void WriteQueryOperation(IQueryOperation op, IFormatter formatter)
			{
				if (op is ISelectOperation)
				{
					this.WriteSelectOperation(op as ISelectOperation, formatter);
				}
				else if (op is IGroupOperation)
				{
					this.WriteGroupOperation(op as IGroupOperation, formatter);
				}
				else
				{
					throw new NotSupportedException();
				}
			}

			/// <summary>
			/// Written as "from v in source".
			/// </summary>
			private void WriteFromClause(IFromClause clause, IFormatter formatter)
			{
				formatter.WriteKeyword("from");
				formatter.Write(" ");
				this.WriteDeclaration(clause.Variable.Name, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("in");
				formatter.Write(" ");
				this.WriteExpression(clause.Expression, formatter);
			}

			private void WriteWhereClause(IWhereClause clause, IFormatter formatter)
			{
				formatter.WriteKeyword("where");
				formatter.Write(" ");
				this.WriteExpression(clause.Expression, formatter);
			}

			private void WriteLetClause(ILetClause clause, IFormatter formatter)
			{
				formatter.WriteKeyword("let");
				formatter.Write(" ");
				this.WriteDeclaration(clause.Variable.Name, formatter);
				formatter.Write(" = ");
				this.WriteExpression(clause.Expression, formatter);
			}

			/// <summary>
			/// Written as "join v in source on key equals otherKey", plus "into g" when the join is
			/// grouped.
			/// </summary>
			private void WriteJoinClause(IJoinClause clause, IFormatter formatter)
			{
				formatter.WriteKeyword("join");
				formatter.Write(" ");
				this.WriteDeclaration(clause.Variable.Name, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("in");
				formatter.Write(" ");
				this.WriteExpression(clause.In, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("on");
				formatter.Write(" ");
				this.WriteExpression(clause.On, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("equals");
				formatter.Write(" ");
				this.WriteExpression(clause.Equality, formatter);
				if (clause.Into != null)
				{
					formatter.Write(" ");
					formatter.WriteKeyword("into");
					formatter.Write(" ");
					this.WriteDeclaration(clause.Into.Name, formatter);
				}
			}

			/// <summary>
			/// Only Descending adds a word; ascending is the unmarked default.
			/// </summary>
			private void WriteOrderClause(IOrderClause clause, IFormatter formatter)
			{
				formatter.WriteKeyword("orderby");
				formatter.Write(" ");
				this.WriteExpression(clause.Expression, formatter);
				if (clause.Direction == OrderDirection.Descending)
				{
					formatter.Write(" ");
					formatter.WriteKeyword("descending");
				}
			}

			private void WriteSelectOperation(ISelectOperation op, IFormatter formatter)
			{
				formatter.WriteKeyword("select");
				formatter.Write(" ");
				this.WriteExpression(op.Expression, formatter);
			}

			private void WriteGroupOperation(IGroupOperation op, IFormatter formatter)
			{
				formatter.WriteKeyword("group");
				formatter.Write(" ");
				this.WriteExpression(op.Item, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("by");
				formatter.Write(" ");
				this.WriteExpression(op.Key, formatter);
			}

			/// <summary>
			/// Snippet text is written unchanged as a comment token.
			/// </summary>
			private void WriteSnippetExpression(ISnippetExpression expression, IFormatter formatter)
			{
				formatter.WriteComment(expression.Value);
			}

			/// <summary>
			/// Logical and bitwise not both use the keyword "not"; pre-forms write the operator
			/// first and post-forms after the operand. Other operators throw NotSupportedException.
			/// </summary>
			private void WriteUnaryExpression(IUnaryExpression expression, IFormatter formatter)
			{
				switch (expression.Operator)
				{
					case UnaryOperator.BitwiseNot:
						formatter.WriteKeyword("not");
						formatter.Write(" ");
						this.WriteExpression(expression.Expression, formatter);
						break;
					case UnaryOperator.BooleanNot:
						formatter.WriteKeyword("not");
						formatter.Write(" ");
						this.WriteExpression(expression.Expression, formatter);
						break;
					case UnaryOperator.Negate:
						formatter.Write("-");
						this.WriteExpression(expression.Expression, formatter);
						break;
					case UnaryOperator.PreIncrement:
						formatter.Write("++");
						this.WriteExpression(expression.Expression, formatter);
						break;
					case UnaryOperator.PreDecrement:
						formatter.Write("--");
						this.WriteExpression(expression.Expression, formatter);
						break;
					case UnaryOperator.PostIncrement:
						this.WriteExpression(expression.Expression, formatter);
						formatter.Write("++");
						break;
					case UnaryOperator.PostDecrement:
						this.WriteExpression(expression.Expression, formatter);
						formatter.Write("--");
						break;
					default:
						throw new NotSupportedException(expression.Operator.ToString());
				}
			}

			/// <summary>
			/// Every binary expression is fully parenthesized, so the output keeps the tree shape:
			/// a + (b * c) is written (a + (b * c)) and (a + b) * c is written ((a + b) * c).
			/// </summary>
			private void WriteBinaryExpression(IBinaryExpression expression, IFormatter formatter)
			{
				formatter.Write("(");
				this.WriteExpression(expression.Left, formatter);
				formatter.Write(" ");
				this.WriteBinaryOperator(expression.Operator, formatter);
				formatter.Write(" ");
				this.WriteExpression(expression.Right, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// Identity and value comparisons print the same symbols, and the boolean and bitwise
			/// forms share and/or; division, modulus and shifts use the words div, mod, shl and
			/// shr. Unlisted operators throw NotSupportedException.
			/// </summary>
			private void WriteBinaryOperator(BinaryOperator op, IFormatter formatter)
			{
				switch (op)
				{
					case BinaryOperator.Add:
						formatter.Write("+");
						break;
					case BinaryOperator.Subtract:
						formatter.Write("-");
						break;
					case BinaryOperator.Multiply:
						formatter.Write("*");
						break;
					case BinaryOperator.Divide:
						formatter.WriteKeyword("div");
						break;
					case BinaryOperator.Modulus:
						formatter.WriteKeyword("mod");
						break;
					case BinaryOperator.ShiftLeft:
						formatter.WriteKeyword("shl");
						break;
					case BinaryOperator.ShiftRight:
						formatter.WriteKeyword("shr");
						break;
					case BinaryOperator.IdentityInequality:
						formatter.Write("!=");
						break;
					case BinaryOperator.ValueInequality:
						formatter.Write("!=");
						break;
					case BinaryOperator.IdentityEquality:
						formatter.Write("==");
						break;
					case BinaryOperator.ValueEquality:
						formatter.Write("==");
						break;
					case BinaryOperator.BitwiseOr:
						formatter.WriteKeyword("or");
						break;
					case BinaryOperator.BitwiseAnd:
						formatter.WriteKeyword("and");
						break;
					case BinaryOperator.BitwiseExclusiveOr:
						formatter.WriteKeyword("xor");
						break;
					case BinaryOperator.BooleanOr:
						formatter.WriteKeyword("or");
						break;
					case BinaryOperator.BooleanAnd:
						formatter.WriteKeyword("and");
						break;
					case BinaryOperator.LessThan:
						formatter.Write("<");
						break;
					case BinaryOperator.LessThanOrEqual:
						formatter.Write("<=");
						break;
					case BinaryOperator.GreaterThan:
						formatter.Write(">");
						break;
					case BinaryOperator.GreaterThanOrEqual:
						formatter.Write(">=");
						break;

					default:
						throw new NotSupportedException(op.ToString());
				}
			}

			/// <summary>
			/// Chooses the text by the runtime type of the value. A null value prints "nothing" and
			/// any unlisted type throws ArgumentException.
			/// </summary>
			private void WriteLiteralExpression(ILiteralExpression expression, IFormatter formatter)
			{
				if (expression.Value == null)
				{
					formatter.WriteLiteral("nothing");
					return;
				}

				// A char is escaped like a one-character string and wrapped in single quotes.
				if (expression.Value is char)
				{
					char[] value = new char[1] { (char)expression.Value };
					string text = new string(value);
					text = this.GetEscapedString(text);
					formatter.WriteLiteral("'" + text + "'");
					return;
				}

				if (expression.Value is string)
				{
					string text = (string)expression.Value;
					text = this.GetEscapedString(text);
					formatter.WriteLiteral("\"" + text + "\"");
					return;
				}

				// The eight integer types go through WritePrimitive, which applies the configured
				// decimal or hexadecimal style.
				if (expression.Value is byte)
				{
					this.WritePrimitive((byte)expression.Value, formatter);
					return;
				}

				if (expression.Value is sbyte)
				{
					this.WritePrimitive((sbyte)expression.Value, formatter);
					return;
				}

				if (expression.Value is short)
				{
					this.WritePrimitive((short)expression.Value, formatter);
					return;
				}

				if (expression.Value is ushort)
				{
					this.WritePrimitive((ushort)expression.Value, formatter);
					return;
				}

				if (expression.Value is int)
				{
					this.WritePrimitive((int)expression.Value, formatter);
					return;
				}

				if (expression.Value is uint)
				{
					this.WritePrimitive((uint)expression.Value, formatter);
					return;
				}

				if (expression.Value is long)
				{
					this.WritePrimitive((long)expression.Value, formatter);
					return;
				}

				if (expression.Value is ulong)
				{
					this.WritePrimitive((ulong)expression.Value, formatter);
					return;
				}

				// Floating-point and decimal values use the invariant culture, so the decimal
				// separator is always a dot; double uses the general "G" format.
				if (expression.Value is float)
				{
					formatter.WriteLiteral(((float)expression.Value).ToString(CultureInfo.InvariantCulture));
					return;
				}

				if (expression.Value is double)
				{
					formatter.WriteLiteral(((double)expression.Value).ToString("G", CultureInfo.InvariantCulture));
					return;
				}

				if (expression.Value is decimal)
				{
					formatter.WriteLiteral(((decimal)expression.Value).ToString(CultureInfo.InvariantCulture));
					return;
				}

				if (expression.Value is bool)
				{
					formatter.WriteLiteral((bool)expression.Value ? "true" : "false");
					return;
				}

				throw new ArgumentException("Unknonwn literal");
			}

			/// <summary>
			/// Prints an integer either as decimal digits or as 0x plus uppercase hex, for example
			/// 255 as 0xFF. GetPreferredStyle turns Standard into one of the other two styles, and
			/// the switch covers only those two.
			/// </summary>
			private void WritePrimitive(IConvertible value, IFormatter formatter)
			{
				// Every integer type that WriteLiteralExpression passes here implements
				// IFormattable, so this cast holds for each of those callers.
				IFormattable formattable = (IFormattable)value;
				WriterStyle style = this.GetPreferredStyle(value);
				switch (style)
				{
					case WriterStyle.Verbose:
						formatter.WriteLiteral(formattable.ToString(null, CultureInfo.InvariantCulture));
						break;
					case WriterStyle.Compact:
						formatter.WriteLiteral("0x" + formattable.ToString("X", CultureInfo.InvariantCulture));
						break;
				}
			}

			/// <summary>
			/// Returns the configured style unless it is Standard, in which case the value itself
			/// decides between decimal and hexadecimal.
			/// </summary>
			private WriterStyle GetPreferredStyle(IConvertible value)
			{
				WriterStyle style = this.FunctionType;
				if (style == WriterStyle.Standard)
				{
					// A ulong is cast to long, which in the default unchecked context turns values
					// above long.MaxValue negative, so they fall under the first rule below.
					long long_value = (value is ulong ? (long)(ulong)value : value.ToInt64(CultureInfo.InvariantCulture));
					// Small values, every negative one included, print in decimal: 7 stays 7 and
					// -3 stays -3.
					if (long_value < 16)
					{
						return WriterStyle.Verbose;
					}

					// Round tens below 1000 also stay decimal: 100 and 990 print as they are,
					// while 255 and 1000 become 0xFF and 0x3E8.
					if (long_value % 10 == 0 && long_value < 1000)
					{
						return WriterStyle.Verbose;
					}

					return WriterStyle.Compact;
				}

				return style;
			}

			private void WriteTypeReference(ITypeReference type, IFormatter formatter)
			{
				this.WriteType(type, formatter);
			}

			/// <summary>
			/// Types in the System namespace whose name is in the primitive table print under the
			/// mapped name. A generic instance links to its generic definition and then lists its
			/// arguments, so List&lt;int&gt; keeps its argument list.
			/// </summary>
			private void WriteTypeReference(ITypeReference type, IFormatter formatter, string typeName, object state)
			{
				string name = type.Name;
				if (type.Namespace == "System" && CSharpWriter.primitiveTypes.Contains(name))
				{
					name = (string)CSharpWriter.primitiveTypes[name];
				}

				ITypeReference generic = type.GenericType;
				if (generic != null)
				{
					this.WriteReference(name, formatter, typeName, generic);
					this.WriteGenericParameters(type.GenericArguments, formatter);
				}
				else
				{
					this.WriteReference(name, formatter, typeName, state);
				}
			}

			private void WriteFieldReference(IFieldReference field, IFormatter formatter)
			{
				// The link's hover text is the field's signature built by GetTypeName.
				this.WriteReference(field.Name, formatter, this.GetTypeName(field), field);
			}

			/// <summary>
			/// A generic method instance links to its definition and appends its type arguments;
			/// other methods link to themselves.
			/// </summary>
			private void WriteMethodReference(IMethodReference method, IFormatter formatter)
			{
				IMethodReference generic = method.GenericMethod;
				if (generic != null)
				{
					this.WriteReference(method.Name, formatter, this.GetTypeName(method), generic);
					this.WriteGenericParameters(method.GenericArguments, formatter);
				}
				else
				{
					this.WriteReference(method.Name, formatter, this.GetTypeName(method), method);
				}
			}

			/// <summary>
			/// The hover text for a property is its getter-style signature from GetPropertyGetName.
			/// </summary>
			private void WritePropertyReference(IPropertyReference property, IFormatter formatter)
			{
				this.WriteReference(property.Name, formatter, this.GetPropertyGetName(property), property);
			}

			private void WriteEventReference(IEventReference value, IFormatter formatter)
			{
				this.WriteReference(value.Name, formatter, this.GetEventName(value), value);
			}

			/// <summary>
			/// Public entry point that writes to the writer's own formatter.
			/// </summary>
			public void WriteStatement(IStatement statement)
			{
				this.WriteStatement(statement, this.Formatter);
			}

			private void WriteStatement(IStatement statement, IFormatter formatter)
			{
				this.WriteStatement(statement, formatter, false);
			}

			/// <summary>
			/// Dispatches by interface in a fixed order. oneStatementLambda is true for the last
			/// statement of a sequence and matters only to return statements; unknown kinds throw
			/// ArgumentException.
			/// </summary>
			private void WriteStatement(IStatement statement, IFormatter formatter, bool oneStatementLambda)
			{
				if (statement == null)
				{
					throw new ArgumentNullException("statement");
				}
				if (statement is IBlockStatement)
				{
					this.WriteBlockStatement(statement as IBlockStatement, formatter);
				}
				else if (statement is IExpressionStatement)
				{
					this.WriteExpressionStatement(statement as IExpressionStatement, formatter);
				}
				else if (statement is IGotoStatement)
				{
					this.WriteGotoStatement(statement as IGotoStatement, formatter);
				}
				else if (statement is ILabeledStatement)
				{
					this.WriteLabeledStatement(statement as ILabeledStatement, formatter);
				}
				else if (statement is IConditionStatement)
				{
					this.WriteConditionStatement(statement as IConditionStatement, formatter);
				}
				else if (statement is IMethodReturnStatement)
				{
					this.WriteMethodReturnStatement(statement as IMethodReturnStatement, formatter, oneStatementLambda);
				}
				else if (statement is IForStatement)
				{
					this.WriteForStatement(statement as IForStatement, formatter);
				}
				else if (statement is IForEachStatement)
				{
					this.WriteForEachStatement(statement as IForEachStatement, formatter);
				}
				else if (statement is IUsingStatement)
				{
					this.WriteUsingStatement(statement as IUsingStatement, formatter);
				}
				else if (statement is IFixedStatement)
				{
					this.WriteFixedStatement(statement as IFixedStatement, formatter);
				}
				else if (statement is IWhileStatement)
				{
					this.WriteWhileStatement(statement as IWhileStatement, formatter);
				}
				else if (statement is IDoStatement)
				{
					this.WriteDoStatement(statement as IDoStatement, formatter);
				}
				else if (statement is ITryCatchFinallyStatement)
				{
					this.WriteTryStatement(statement as ITryCatchFinallyStatement, formatter);
				}
				else if (statement is IThrowExceptionStatement)
				{
					this.WriteThrowStatement(statement as IThrowExceptionStatement, formatter);
				}
				else if (statement is IAttachEventStatement)
				{
					this.WriteAttachEventStatement(statement as IAttachEventStatement, formatter);
				}
				else if (statement is IRemoveEventStatement)
				{
					this.WriteRemoveEventStatement(statement as IRemoveEventStatement, formatter);
				}
				else if (statement is ISwitchStatement)
				{
					this.WriteSwitchStatement(statement as ISwitchStatement, formatter);
				}
				else if (statement is IBreakStatement)
				{
					this.WriteBreakStatement(statement as IBreakStatement, formatter);
				}
				else if (statement is IContinueStatement)
				{
					this.WriteContinueStatement(statement as IContinueStatement, formatter);
				}
				else if (statement is IMemoryCopyStatement)
				{
					this.WriteMemoryCopyStatement(statement as IMemoryCopyStatement, formatter);
				}
				else if (statement is IMemoryInitializeStatement)
				{
					this.WriteMemoryInitializeStatement(statement as IMemoryInitializeStatement, formatter);
				}
				else if (statement is IDebugBreakStatement)
				{
					this.WriteDebugBreakStatement(statement as IDebugBreakStatement, formatter);
				}
				else if (statement is ILockStatement)
				{
					this.WriteLockStatement(statement as ILockStatement, formatter);
				}
				else if (statement is ICommentStatement)
				{
					this.WriteCommentStatement(statement as ICommentStatement, formatter);
				}
				else
				{
					throw new ArgumentException("Unknown statement type: ", "statement");
				}
			}

			/// <summary>
			/// Closes the extra indent a statement opened, at most once, and clears the flag so a
			/// second call does nothing.
			/// </summary>
			private void EndStatement(IFormatter formatter)
			{
				if (this.IndentStatement > 0)
				{
					formatter.WriteOutdent();
					this.IndentStatement = 0;
				}
			}

			/// <summary>
			/// Marks that the current statement opened an indent, which EndStatement will close
			/// once.
			/// </summary>
			private void DoIndentStatement()
			{
				this.IndentStatement = 1;
			}

			/// <summary>
			/// Ends the previous statement, not the current one: each statement writer calls this
			/// first. At the start of a sequence EmptyStatement is set, so nothing is written and
			/// the flag clears; otherwise ";" and a line break follow unless VariableBlock is on.
			/// Example: a := 1 then b := 2 gives "a := 1;" and "b := 2" on the next line, the last
			/// without ";".
			/// </summary>
			private void WriteStatementTerminator(IFormatter formatter)
			{
				if (this.EmptyStatement)
				{
					this.EmptyStatement = false;
				}
				else if (!this.VariableBlock)
				{
					formatter.Write(";");
					formatter.WriteLine();
				}
				this.EndStatement(formatter);
			}

			/// <summary>
			/// Counts depth for the return rule. An empty block writes nothing and leaves
			/// EmptyStatement as it was.
			/// </summary>
			private void WriteBlockStatement(IBlockStatement statement, IFormatter formatter)
			{
				this.IndentBody++;
				if (statement.Statements.Count > 0)
				{
					this.WriteStatements(statement.Statements, formatter);
				}
				this.IndentBody--;
			}

			private void WriteStatements(IStatementCollection statements, IFormatter formatter)
			{
				// Set so the first statement writes no separator. Each statement is also told
				// whether it is the last; in a three-statement list only index 2 passes true.
				this.EmptyStatement = true;
				for (int index = 0; index < statements.Count; index++)
				{
					this.WriteStatement(statements[index], formatter, index == statements.Count - 1);
				}
			}

			/// <summary>
			/// Terminator first, then a call-style form holding destination, source and length.
			/// </summary>
			private void WriteMemoryCopyStatement(IMemoryCopyStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("#Call");
				formatter.Write("(");
				this.WriteExpression(statement.Destination, formatter);
				formatter.Write(", ");
				this.WriteExpression(statement.Source, formatter);
				formatter.Write(", ");
				this.WriteExpression(statement.Length, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// Terminator first, then a call-style form holding offset, value and length.
			/// </summary>
			private void WriteMemoryInitializeStatement(IMemoryInitializeStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("#MemoryInitialize");
				formatter.Write("(");
				this.WriteExpression(statement.Offset, formatter);
				formatter.Write(", ");
				this.WriteExpression(statement.Value, formatter);
				formatter.Write(", ");
				this.WriteExpression(statement.Length, formatter);
				formatter.Write(")");
			}

			private void WriteDebugBreakStatement(IDebugBreakStatement statement, IFormatter formatter)
			{
				// Terminator first, then a single keyword with no operands.
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("#DebugBreak");
			}

			/// <summary>
			/// Nothing in this writer's state holds a declaration back, so every type, method and
			/// property is written.
			/// </summary>
			private bool ShouldSkip()
			{
				return false;
			}

			/// <summary>
			/// False when the declaring type is not a type reference or does not resolve; true only
			/// for fields of an enumeration.
			/// </summary>
			private bool IsEnumField(IFieldDeclaration field)
			{
				ITypeReference declaringType = field.DeclaringType as ITypeReference;
				ITypeDeclaration type = (declaringType != null) ? declaringType.Resolve() : null;
				return type != null && MemberNameFormatter.IsEnumeration(type);
			}

			/// <summary>
			/// Every member ends with the name of its declaring type and its assembly as
			/// properties.
			/// </summary>
			private void WriteDeclaringType(ITypeReference type, IFormatter formatter)
			{
				// A member whose declaring type is not a type reference gets neither property.
				if (type != null)
				{
					formatter.WriteProperty("Declaring Type", this.GetTypeName(type));
					this.WriteAssemblyProperty(MemberNameFormatter.GetAssemblyReference(type), formatter);
				}
			}

			private void WriteAssemblyProperty(IAssemblyReference assembly, IFormatter formatter)
			{
				// The Assembly property is skipped when MemberNameFormatter finds no assembly
				// reference.
				if (assembly != null)
				{
					formatter.WriteProperty("Assembly", assembly.ToString());
				}
			}

			/// <summary>
			/// The variable section of a body: every local declared anywhere in the statements is
			/// listed under the "dim" heading that the first one opens.
			/// </summary>
			private void WriteStatements(IStatementCollection statements, IFormatter formatter, ref bool openBrace)
			{
				// Top-level statements are walked in order, so locals appear in source order.
				foreach (IStatement statement in statements)
				{
					this.WriteVariableDeclarations(statement, formatter, ref openBrace);
				}
			}

			/// <summary>
			/// Walks a statement tree depth-first and writes each local it finds to the variable
			/// section. Expression statements count when the expression, or the target of an
			/// assignment, is a variable declaration, so int x = 5 is found through its assignment.
			/// A null statement returns at once, which covers a missing else, finally or fault
			/// part.
			/// </summary>
			private void WriteVariableDeclarations(IStatement statement, IFormatter formatter, ref bool openBrace)
			{
				if (statement == null)
				{
					return;
				}
				IBlockStatement block = statement as IBlockStatement;
				if (block != null)
				{
					this.WriteStatements(block.Statements, formatter, ref openBrace);
					return;
				}
				IExpressionStatement expressionStatement = statement as IExpressionStatement;
				if (expressionStatement != null)
				{
					IAssignExpression assign = expressionStatement.Expression as IAssignExpression;
					IVariableDeclarationExpression declaration = ((assign != null) ? assign.Target : expressionStatement.Expression) as IVariableDeclarationExpression;
					if (declaration != null)
					{
						this.WriteVariableDeclaration(declaration.Variable, formatter, ref openBrace);
					}
					return;
				}
				IConditionStatement condition = statement as IConditionStatement;
				if (condition != null)
				{
					// Both branches of a condition are searched, so locals from either branch
					// appear.
					this.WriteVariableDeclarations(condition.Then, formatter, ref openBrace);
					this.WriteVariableDeclarations(condition.Else, formatter, ref openBrace);
					return;
				}
				IForStatement forStatement = statement as IForStatement;
				if (forStatement != null)
				{
					// A for loop's initializer is searched too, which is where its counter is
					// usually declared.
					this.WriteVariableDeclarations(forStatement.Initializer, formatter, ref openBrace);
					this.WriteVariableDeclarations(forStatement.Body, formatter, ref openBrace);
					return;
				}
				IForEachStatement forEachStatement = statement as IForEachStatement;
				if (forEachStatement != null)
				{
					// foreach and fixed declare their variable outside any expression, so it is
					// written directly before their body is searched.
					this.WriteVariableDeclaration(forEachStatement.Variable, formatter, ref openBrace);
					this.WriteVariableDeclarations(forEachStatement.Body, formatter, ref openBrace);
					return;
				}
				IFixedStatement fixedStatement = statement as IFixedStatement;
				if (fixedStatement != null)
				{
					this.WriteVariableDeclaration(fixedStatement.Variable, formatter, ref openBrace);
					this.WriteVariableDeclarations(fixedStatement.Body, formatter, ref openBrace);
					return;
				}
				ITryCatchFinallyStatement tryStatement = statement as ITryCatchFinallyStatement;
				if (tryStatement != null)
				{
					// Try, every catch body, finally and fault are all searched; catch variables
					// themselves are not listed here.
					this.WriteVariableDeclarations(tryStatement.Try, formatter, ref openBrace);
					foreach (ICatchClause catchClause in tryStatement.CatchClauses)
					{
						this.WriteVariableDeclarations(catchClause.Body, formatter, ref openBrace);
					}
					this.WriteVariableDeclarations(tryStatement.Finally, formatter, ref openBrace);
					this.WriteVariableDeclarations(tryStatement.Fault, formatter, ref openBrace);
					return;
				}
				ISwitchStatement switchStatement = statement as ISwitchStatement;
				if (switchStatement != null)
				{
					foreach (ISwitchCase switchCase in switchStatement.Cases)
					{
						this.WriteVariableDeclarations(switchCase.Body, formatter, ref openBrace);
					}
					return;
				}
				ILabeledStatement labeledStatement = statement as ILabeledStatement;
				if (labeledStatement != null)
				{
					this.WriteVariableDeclarations(labeledStatement.Statement, formatter, ref openBrace);
					return;
				}
				IWhileStatement whileStatement = statement as IWhileStatement;
				IDoStatement doStatement = statement as IDoStatement;
				IUsingStatement usingStatement = statement as IUsingStatement;
				ILockStatement lockStatement = statement as ILockStatement;
				// The last four kinds share one path: whichever one matches supplies its body.
				// When none matches the result is null, which ends the walk for statements that
				// declare nothing.
				IBlockStatement body = (whileStatement != null) ? whileStatement.Body : ((doStatement != null) ? doStatement.Body : ((usingStatement != null) ? usingStatement.Body : ((lockStatement != null) ? lockStatement.Body : null)));
				this.WriteVariableDeclarations(body, formatter, ref openBrace);
			}

			/// <summary>
			/// One line per local: "name : Type;".
			/// </summary>
			private void WriteVariableDeclaration(IVariableDeclaration variable, IFormatter formatter)
			{
				this.WriteDeclaration(variable.Name, variable, formatter);
				formatter.Write(" : ");
				this.WriteType(variable.VariableType, formatter);
				formatter.Write(";");
				formatter.WriteLine();
			}

			/// <summary>
			/// A nested body between the block keywords. The statements start a new sequence, so
			/// the first one writes no separator.
			/// </summary>
			private void WriteBody(IFormatter formatter, params IStatement[] statements)
			{
				formatter.WriteKeyword("{");
				formatter.WriteLine();
				formatter.WriteIndent();
				// Reset so the first inner statement writes no separator, whatever the outer
				// sequence was in the middle of.
				this.EmptyStatement = true;
				foreach (IStatement statement in statements)
				{
					if (statement != null)
					{
						this.WriteStatement(statement, formatter);
					}
				}
				// Closes any statement indent still open before the closing keyword.
				this.EndStatement(formatter);
				formatter.WriteLine();
				formatter.WriteOutdent();
				formatter.WriteKeyword("}");
				// Cleared so the next statement of the outer sequence writes its separator after
				// this block.
				this.EmptyStatement = false;
			}

			private void WriteExpressionStatement(IExpressionStatement statement, IFormatter formatter)
			{
				// Expression statements rely on the terminator to end the previous statement;
				// their own end comes from the next statement or the enclosing body.
				this.WriteStatementTerminator(formatter);
				this.WriteExpression(statement.Expression, formatter);
			}

			private void WriteGotoStatement(IGotoStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("goto");
				formatter.Write(" ");
				this.WriteDeclaration(statement.Name, formatter);
			}

			/// <summary>
			/// Writes "label:" and a line break, then the labeled statement. EmptyStatement is set
			/// so that statement adds no separator after the label.
			/// </summary>
			private void WriteLabeledStatement(ILabeledStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				this.WriteDeclaration(statement.Name, formatter);
				formatter.Write(":");
				formatter.WriteLine();
				this.EmptyStatement = true;
				if (statement.Statement != null)
				{
					this.WriteStatement(statement.Statement, formatter);
				}
			}

			/// <summary>
			/// Writes "if cond then", a body, and an else body only when the else block has
			/// statements.
			/// </summary>
			private void WriteConditionStatement(IConditionStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("if");
				formatter.Write(" ");
				this.WriteExpression(statement.Condition, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("then");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Then);
				if (statement.Else != null && statement.Else.Statements.Count > 0)
				{
					formatter.WriteLine();
					formatter.WriteKeyword("else");
					formatter.WriteLine();
					this.WriteBody(formatter, statement.Else);
				}
			}

			/// <summary>
			/// A return assigns the result; only the last statement of the method's own block
			/// (IndentBody 1) does not also leave the method.
			/// </summary>
			private void WriteMethodReturnStatement(IMethodReturnStatement statement, IFormatter formatter, bool lastStatement)
			{
				this.WriteStatementTerminator(formatter);
				if (statement.Expression != null)
				{
					formatter.WriteKeyword("Result");
					formatter.Write(" := ");
					this.WriteExpression(statement.Expression, formatter);
					// Example: in int F() { if (a) return 1; return 2; } the inner return writes
					// "Result := 1;" and then "exit", while the final one writes only "Result :=
					// 2", since it is last and at depth 1.
					if (lastStatement && this.IndentBody == 1)
					{
						return;
					}
					this.WriteStatementTerminator(formatter);
				}
				// A return with no value is just "exit".
				formatter.WriteKeyword("exit");
			}

			/// <summary>
			/// A for loop is written as its initializer followed by a while loop whose body ends
			/// with the increment.
			/// </summary>
			private void WriteForStatement(IForStatement statement, IFormatter formatter)
			{
				// The initializer is written as its own statement, and the terminator after it
				// ends it before the loop header. Example: for (i = 0; i < n; i++) gives "i := 0;"
				// then "while (i < n) do", with i++ as the last statement of the body.
				if (statement.Initializer != null)
				{
					this.WriteStatement(statement.Initializer, formatter);
				}
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("while");
				formatter.Write(" ");
				if (statement.Condition != null)
				{
					this.WriteExpression(statement.Condition, formatter);
				}
				else
				{
					// A missing condition loops on true.
					formatter.WriteKeyword("true");
				}
				formatter.Write(" ");
				formatter.WriteKeyword("do");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Body, statement.Increment);
			}

			/// <summary>
			/// Writes "for v in collection do" and a body; v itself was already listed in the
			/// variable section.
			/// </summary>
			private void WriteForEachStatement(IForEachStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("for");
				formatter.Write(" ");
				this.WriteDeclaration(statement.Variable.Name, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("in");
				formatter.Write(" ");
				this.WriteExpression(statement.Expression, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("do");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Body);
			}

			/// <summary>
			/// A using statement becomes a "with" block over the resource expression.
			/// </summary>
			private void WriteUsingStatement(IUsingStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("with");
				formatter.Write(" ");
				this.WriteExpression(statement.Expression, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("do");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Body);
			}

			/// <summary>
			/// Writes "fixed v := expr do" and a body.
			/// </summary>
			private void WriteFixedStatement(IFixedStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("fixed");
				formatter.Write(" ");
				this.WriteDeclaration(statement.Variable.Name, formatter);
				formatter.Write(" := ");
				this.WriteExpression(statement.Expression, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("do");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Body);
			}

			/// <summary>
			/// Writes "while cond do" and a body.
			/// </summary>
			private void WriteWhileStatement(IWhileStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("while");
				formatter.Write(" ");
				this.WriteExpression(statement.Condition, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("do");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Body);
			}

			/// <summary>
			/// A do loop repeats until its condition fails, so the inverted condition ends it.
			/// </summary>
			private void WriteDoStatement(IDoStatement statement, IFormatter formatter)
			{
				// Example: do { ... } while (i < 10) is written "repeat ... until (i >= 10)",
				// because InvertCondition flips the comparison.
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("repeat");
				formatter.WriteLine();
				formatter.WriteIndent();
				this.EmptyStatement = true;
				if (statement.Body != null)
				{
					this.WriteStatement(statement.Body, formatter);
				}
				this.EndStatement(formatter);
				formatter.WriteLine();
				formatter.WriteOutdent();
				formatter.WriteKeyword("until");
				formatter.Write(" ");
				this.WriteExpression(CSharpWriter.InvertCondition(statement.Condition), formatter);
				this.EmptyStatement = false;
			}

			/// <summary>
			/// Writes "try", each catch as "on name : Type [when cond] do" with its body, then
			/// fault and finally sections only when they hold statements, then a closing keyword.
			/// </summary>
			private void WriteTryStatement(ITryCatchFinallyStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("try");
				formatter.WriteLine();
				this.WriteSection(statement.Try, formatter);
				if (statement.CatchClauses.Count > 0)
				{
					formatter.WriteKeyword("except");
					formatter.WriteLine();
					formatter.WriteIndent();
					foreach (ICatchClause catchClause in statement.CatchClauses)
					{
						formatter.WriteKeyword("on");
						formatter.Write(" ");
						// A catch with no variable writes no type at all; one with an unnamed
						// variable writes the type alone.
						if (catchClause.Variable != null)
						{
							if (catchClause.Variable.Name != null && catchClause.Variable.Name.Length != 0)
							{
								this.WriteDeclaration(catchClause.Variable.Name, formatter);
								formatter.Write(" : ");
							}
							this.WriteType(catchClause.Variable.VariableType, formatter);
						}
						if (catchClause.Condition != null)
						{
							formatter.Write(" ");
							formatter.WriteKeyword("when");
							formatter.Write(" ");
							this.WriteExpression(catchClause.Condition, formatter);
						}
						formatter.Write(" ");
						formatter.WriteKeyword("do");
						formatter.WriteLine();
						this.WriteBody(formatter, catchClause.Body);
						formatter.Write(";");
						formatter.WriteLine();
					}
					formatter.WriteOutdent();
				}
				if (statement.Fault != null && statement.Fault.Statements.Count > 0)
				{
					formatter.WriteKeyword("fault");
					formatter.WriteLine();
					this.WriteSection(statement.Fault, formatter);
				}
				if (statement.Finally != null && statement.Finally.Statements.Count > 0)
				{
					formatter.WriteKeyword("finally");
					formatter.WriteLine();
					this.WriteSection(statement.Finally, formatter);
				}
				formatter.WriteKeyword("}");
				// Cleared so the next statement writes its separator.
				this.EmptyStatement = false;
			}

			/// <summary>
			/// An indented run of statements that ends its last line.
			/// </summary>
			private void WriteSection(IStatement statement, IFormatter formatter)
			{
				formatter.WriteIndent();
				// Each section starts a new sequence, so its first statement writes no separator.
				this.EmptyStatement = true;
				if (statement != null)
				{
					this.WriteStatement(statement, formatter);
				}
				this.EndStatement(formatter);
				formatter.WriteLine();
				formatter.WriteOutdent();
			}

			/// <summary>
			/// Writes "raise", plus the exception expression when there is one; a bare rethrow is
			/// just "raise".
			/// </summary>
			private void WriteThrowStatement(IThrowExceptionStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("raise");
				if (statement.Expression != null)
				{
					formatter.Write(" ");
					this.WriteExpression(statement.Expression, formatter);
				}
			}

			/// <summary>
			/// Written as "event += listener".
			/// </summary>
			private void WriteAttachEventStatement(IAttachEventStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				this.WriteEventReferenceExpression(statement.Event, formatter);
				formatter.Write(" += ");
				this.WriteExpression(statement.Listener, formatter);
			}

			/// <summary>
			/// Written as "event -= listener".
			/// </summary>
			private void WriteRemoveEventStatement(IRemoveEventStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				this.WriteEventReferenceExpression(statement.Event, formatter);
				formatter.Write(" -= ");
				this.WriteExpression(statement.Listener, formatter);
			}

			/// <summary>
			/// Writes "case expr of", then each case as its label list and a colon, or "else" for a
			/// case without a condition, each followed by its body and ";".
			/// </summary>
			private void WriteSwitchStatement(ISwitchStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("case");
				formatter.Write(" ");
				this.WriteExpression(statement.Expression, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("of");
				formatter.WriteLine();
				formatter.WriteIndent();
				foreach (ISwitchCase switchCase in statement.Cases)
				{
					IConditionCase conditionCase = switchCase as IConditionCase;
					if (conditionCase != null)
					{
						this.WriteSwitchCaseCondition(conditionCase.Condition, formatter);
						formatter.Write(":");
					}
					else
					{
						formatter.WriteKeyword("else");
					}
					formatter.WriteLine();
					this.WriteBody(formatter, switchCase.Body);
					formatter.Write(";");
					formatter.WriteLine();
				}
				formatter.WriteOutdent();
				formatter.WriteKeyword("}");
			}

			/// <summary>
			/// Case labels joined by "or" are listed with commas.
			/// </summary>
			private void WriteSwitchCaseCondition(IExpression condition, IFormatter formatter)
			{
				IBinaryExpression binaryExpression = condition as IBinaryExpression;
				// Example: a condition tree (A or B) or C is written "A, B, C", left to right.
				if (binaryExpression != null && binaryExpression.Operator == BinaryOperator.BooleanOr)
				{
					this.WriteSwitchCaseCondition(binaryExpression.Left, formatter);
					formatter.Write(", ");
					this.WriteSwitchCaseCondition(binaryExpression.Right, formatter);
					return;
				}
				this.WriteExpression(condition, formatter);
			}

			/// <summary>
			/// Terminator first, then the keyword.
			/// </summary>
			private void WriteBreakStatement(IBreakStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("break");
			}

			private void WriteContinueStatement(IContinueStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("continue");
			}

			/// <summary>
			/// Written as "lock expr do" and a body.
			/// </summary>
			private void WriteLockStatement(ILockStatement statement, IFormatter formatter)
			{
				this.WriteStatementTerminator(formatter);
				formatter.WriteKeyword("lock");
				formatter.Write(" ");
				this.WriteExpression(statement.Expression, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("do");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Body);
			}

			/// <summary>
			/// A comment ends its own lines, so the statement after it writes no separator.
			/// </summary>
			private void WriteCommentStatement(ICommentStatement statement, IFormatter formatter)
			{
				// The terminator ends the previous statement before the comment starts.
				this.WriteStatementTerminator(formatter);
				this.WriteComment(statement.Comment, formatter);
				this.EmptyStatement = true;
			}

			/// <summary>
			/// Assignments use ":="; a declaration target prints only the name, since the local was
			/// already listed in the variable section.
			/// </summary>
			private void WriteAssignExpression(IAssignExpression expression, IFormatter formatter)
			{
				this.WriteExpression(expression.Target, formatter);
				formatter.Write(" := ");
				this.WriteExpression(expression.Expression, formatter);
			}

			private void WriteTypeReferenceExpression(ITypeReferenceExpression expression, IFormatter formatter)
			{
				this.WriteTypeReference(expression.Type, formatter);
			}

			/// <summary>
			/// The target of a member access, followed by the member separator.
			/// </summary>
			private void WriteTarget(IExpression target, IFormatter formatter)
			{
				// A null target writes nothing, so the member name stands alone.
				if (target != null)
				{
					this.WriteExpression(target, formatter);
					if (!(target is IBaseReferenceExpression))
					{
						formatter.Write(".");
					}
				}
			}

			private void WriteFieldReferenceExpression(IFieldReferenceExpression expression, IFormatter formatter)
			{
				this.WriteTarget(expression.Target, formatter);
				this.WriteFieldReference(expression.Field, formatter);
			}

			private void WriteEventReferenceExpression(IEventReferenceExpression expression, IFormatter formatter)
			{
				this.WriteTarget(expression.Target, formatter);
				this.WriteEventReference(expression.Event, formatter);
			}

			private void WriteMethodReferenceExpression(IMethodReferenceExpression expression, IFormatter formatter)
			{
				this.WriteTarget(expression.Target, formatter);
				this.WriteMethodReference(expression.Method, formatter);
			}

			private void WritePropertyReferenceExpression(IPropertyReferenceExpression expression, IFormatter formatter)
			{
				this.WriteTarget(expression.Target, formatter);
				this.WritePropertyReference(expression.Property, formatter);
			}

			/// <summary>
			/// Written as the keyword alone.
			/// </summary>
			private void WriteArgumentListExpression(IArgumentListExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("__arglist");
			}

			/// <summary>
			/// Written as stackalloc(Type, count).
			/// </summary>
			private void WriteStackAllocateExpression(IStackAllocateExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("stackalloc");
				formatter.Write("(");
				this.WriteType(expression.Type, formatter);
				formatter.Write(", ");
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// Written as (if c then a else b).
			/// </summary>
			private void WriteConditionExpression(IConditionExpression expression, IFormatter formatter)
			{
				formatter.Write("(");
				formatter.WriteKeyword("if");
				formatter.Write(" ");
				this.WriteExpression(expression.Condition, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("then");
				formatter.Write(" ");
				this.WriteExpression(expression.Then, formatter);
				formatter.Write(" ");
				formatter.WriteKeyword("else");
				formatter.Write(" ");
				this.WriteExpression(expression.Else, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// Writes "@" before the target and method, the same address-of marker
			/// WriteAddressOfExpression uses.
			/// </summary>
			private void WriteDelegateCreateExpression(IDelegateCreateExpression expression, IFormatter formatter)
			{
				formatter.Write("@");
				this.WriteTarget(expression.Target, formatter);
				this.WriteMethodReference(expression.Method, formatter);
			}

			/// <summary>
			/// Uses the same keyword rule as declarations: "delegate" with " : Type" when it
			/// returns a value, "void" otherwise. Parameters appear only when there are any, and
			/// the body is written in a block.
			/// </summary>
			private void WriteAnonymousMethodExpression(IAnonymousMethodExpression expression, IFormatter formatter)
			{
				bool function = !CSharpWriter.IsType(expression.ReturnType.Type, "System", "Void");
				formatter.WriteKeyword(function ? "delegate" : "void");
				if (expression.Parameters.Count > 0)
				{
					formatter.Write("(");
					this.WriteParameterDeclarationCollection(expression.Parameters, formatter, this.Configuration);
					formatter.Write(")");
				}
				if (function)
				{
					formatter.Write(" : ");
					this.WriteType(expression.ReturnType.Type, formatter);
				}
				formatter.WriteLine();
				this.WriteBody(formatter, expression.Body);
			}

			private void WriteArgumentReferenceExpression(IArgumentReferenceExpression expression, IFormatter formatter)
			{
				// Arguments link to their parameter declaration with no hover text.
				this.WriteReference(expression.Parameter.Name, formatter, null, expression.Parameter);
			}

			/// <summary>
			/// Locals are declared in the variable section, so in the body only the name remains.
			/// </summary>
			private void WriteVariableDeclarationExpression(IVariableDeclarationExpression expression, IFormatter formatter)
			{
				this.WriteDeclaration(expression.Variable.Name, expression.Variable, formatter);
			}

			private void WriteVariableReferenceExpression(IVariableReferenceExpression expression, IFormatter formatter)
			{
				// The reference is resolved so the link points at the declared variable.
				IVariableDeclaration variable = expression.Variable.Resolve();
				this.WriteReference(variable.Name, formatter, null, variable);
			}

			private void WritePropertyIndexerExpression(IPropertyIndexerExpression expression, IFormatter formatter)
			{
				// Written as target[i, j].
				this.WriteExpression(expression.Target, formatter);
				formatter.Write("[");
				this.WriteExpressionCollection(expression.Indices, formatter);
				formatter.Write("]");
			}

			private void WriteArrayIndexerExpression(IArrayIndexerExpression expression, IFormatter formatter)
			{
				this.WriteExpression(expression.Target, formatter);
				formatter.Write("[");
				this.WriteExpressionCollection(expression.Indices, formatter);
				formatter.Write("]");
			}

			private void WriteMethodInvokeExpression(IMethodInvokeExpression expression, IFormatter formatter)
			{
				// The callee expression is followed by arguments in parentheses, which are written
				// even when empty, as in F().
				this.WriteExpression(expression.Method, formatter);
				formatter.Write("(");
				this.WriteExpressionCollection(expression.Arguments, formatter);
				formatter.Write(")");
			}

			private void WriteDelegateInvokeExpression(IDelegateInvokeExpression expression, IFormatter formatter)
			{
				this.WriteExpression(expression.Target, formatter);
				formatter.Write("(");
				this.WriteExpressionCollection(expression.Arguments, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// Objects are made by calling the type's constructor, which is shown under the
			/// constructor name used for declarations.
			/// </summary>
			private void WriteObjectCreateExpression(IObjectCreateExpression expression, IFormatter formatter)
			{
				this.WriteType(expression.Type, formatter);
				formatter.Write(".");
				// A missing constructor gives no hover text.
				formatter.WriteReference("_ctor", (expression.Constructor != null) ? this.GetTypeName(expression.Constructor) : null, expression.Constructor);
				// Parentheses appear only with arguments, so a parameterless creation is written
				// Type._ctor.
				if (expression.Arguments.Count > 0)
				{
					formatter.Write("(");
					this.WriteExpressionCollection(expression.Arguments, formatter);
					formatter.Write(")");
				}
				if (expression.Initializer != null)
				{
					formatter.Write(" ");
					this.WriteBlockExpression(expression.Initializer, formatter);
				}
			}

			private void WriteThisReferenceExpression(IThisReferenceExpression expression, IFormatter formatter)
			{
				// Written as "self".
				formatter.WriteKeyword("self");
			}

			private void WriteAddressOfExpression(IAddressOfExpression expression, IFormatter formatter)
			{
				// Written as "@" before the operand.
				formatter.Write("@");
				this.WriteExpression(expression.Expression, formatter);
			}

			/// <summary>
			/// By-reference and out arguments pass the variable itself; the parameter declaration
			/// carries the marker.
			/// </summary>
			private void WriteAddressReferenceExpression(IAddressReferenceExpression expression, IFormatter formatter)
			{
				this.WriteExpression(expression.Expression, formatter);
			}

			private void WriteAddressOutExpression(IAddressOutExpression expression, IFormatter formatter)
			{
				this.WriteExpression(expression.Expression, formatter);
			}

			private void WriteAddressDereferenceExpression(IAddressDereferenceExpression expression, IFormatter formatter)
			{
				// Dereference is a postfix "^", as in p^.
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write("^");
			}

			private void WriteSizeOfExpression(ISizeOfExpression expression, IFormatter formatter)
			{
				// Written as sizeof(Type).
				formatter.WriteKeyword("sizeof");
				formatter.Write("(");
				this.WriteType(expression.Type, formatter);
				formatter.Write(")");
			}

			/// <summary>
			/// Writes "(from v in source", then the body under an indent, one clause per line, then
			/// the operation and a closing ")".
			/// </summary>
			private void WriteQueryExpression(IQueryExpression expression, IFormatter formatter)
			{
				formatter.Write("(");
				this.WriteFromClause(expression.From, formatter);
				formatter.WriteLine();
				formatter.WriteIndent();
				this.WriteQueryBody(expression.Body, formatter);
				formatter.WriteOutdent();
				formatter.Write(")");
			}

			private void WriteQueryBody(IQueryBody body, IFormatter formatter)
			{
				// Each clause ends with a line break; the select or group operation follows, and
				// an into continuation may extend it.
				foreach (IQueryClause clause in body.Clauses)
				{
					this.WriteQueryClause(clause, formatter);
					formatter.WriteLine();
				}
				this.WriteQueryOperation(body.Operation, formatter);
				if (body.Continuation != null)
				{
					formatter.Write(" ");
					this.WriteQueryContinuation(body.Continuation, formatter);
				}
			}

			/// <summary>
			/// Written as "(a, b) =&gt; body"; parameters print as names only, without types.
			/// </summary>
			private void WriteLambdaExpression(ILambdaExpression expression, IFormatter formatter)
			{
				formatter.Write("(");
				for (int index = 0; index < expression.Parameters.Count; index++)
				{
					if (index != 0)
					{
						formatter.Write(", ");
					}
					this.WriteDeclaration(expression.Parameters[index].Name, formatter);
				}
				formatter.Write(") => ");
				this.WriteExpression(expression.Body, formatter);
			}

			/// <summary>
			/// Builds the logical negation of a condition from new nodes, reusing the operand
			/// subtrees. Comparisons swap to their complements, and/or are rewritten by De Morgan's
			/// laws, not x returns x, and anything else is wrapped in not. Example: (a &lt; b)
			/// &amp;&amp; (c == d) becomes (a &gt;= b) || (c != d).
			/// </summary>
			internal static IExpression InvertCondition(IExpression input)
			{
				IBinaryExpression binaryExpression;
				IBinaryExpression binaryExpression2;
				IBinaryExpression binaryExpression3;
				IBinaryExpression binaryExpression4;
				IBinaryExpression binaryExpression5;
				IBinaryExpression binaryExpression6;
				IBinaryExpression binaryExpression7;
				IBinaryExpression binaryExpression8;
				IBinaryExpression binaryExpression9;
				IExpression left;
				IExpression right;
				IBinaryExpression binaryExpression10;
				IBinaryExpression binaryExpression11;
				IUnaryExpression unaryExpression;
				IUnaryExpression unaryExpression2;

				binaryExpression = input as IBinaryExpression;
				if (binaryExpression != null)
				{
					switch (binaryExpression.Operator)
					{
						// GreaterThan pairs with LessThanOrEqual and GreaterThanOrEqual with
						// LessThan, so each comparison maps to its exact complement.
						case BinaryOperator.GreaterThan:
							binaryExpression2 = new BinaryExpression();
							binaryExpression2.Left = binaryExpression.Left;
							binaryExpression2.Operator = BinaryOperator.LessThanOrEqual;
							binaryExpression2.Right = binaryExpression.Right;
							return binaryExpression2;
						case BinaryOperator.GreaterThanOrEqual:
							binaryExpression3 = new BinaryExpression();
							binaryExpression3.Left = binaryExpression.Left;
							binaryExpression3.Operator = BinaryOperator.LessThan;
							binaryExpression3.Right = binaryExpression.Right;
							return binaryExpression3;
						case BinaryOperator.LessThan:
							binaryExpression4 = new BinaryExpression();
							binaryExpression4.Left = binaryExpression.Left;
							binaryExpression4.Operator = BinaryOperator.GreaterThanOrEqual;
							binaryExpression4.Right = binaryExpression.Right;
							return binaryExpression4;
						case BinaryOperator.LessThanOrEqual:
							binaryExpression5 = new BinaryExpression();
							binaryExpression5.Left = binaryExpression.Left;
							binaryExpression5.Operator = BinaryOperator.GreaterThan;
							binaryExpression5.Right = binaryExpression.Right;
							return binaryExpression5;
						// Identity and value equality each flip to their own inequality, and back,
						// so the kind of comparison is kept.
						case BinaryOperator.IdentityEquality:
							binaryExpression6 = new BinaryExpression();
							binaryExpression6.Left = binaryExpression.Left;
							binaryExpression6.Operator = BinaryOperator.IdentityInequality;
							binaryExpression6.Right = binaryExpression.Right;
							return binaryExpression6;
						case BinaryOperator.IdentityInequality:
							binaryExpression7 = new BinaryExpression();
							binaryExpression7.Left = binaryExpression.Left;
							binaryExpression7.Operator = BinaryOperator.IdentityEquality;
							binaryExpression7.Right = binaryExpression.Right;
							return binaryExpression7;
						case BinaryOperator.ValueInequality:
							binaryExpression8 = new BinaryExpression();
							binaryExpression8.Left = binaryExpression.Left;
							binaryExpression8.Operator = BinaryOperator.ValueEquality;
							binaryExpression8.Right = binaryExpression.Right;
							return binaryExpression8;
						case BinaryOperator.ValueEquality:
							binaryExpression9 = new BinaryExpression();
							binaryExpression9.Left = binaryExpression.Left;
							binaryExpression9.Operator = BinaryOperator.ValueInequality;
							binaryExpression9.Right = binaryExpression.Right;
							return binaryExpression9;
						// De Morgan: not (A and B) is (not A) or (not B), with each side inverted
						// recursively; the or case below mirrors it.
						case BinaryOperator.BooleanAnd:
							left = CSharpWriter.InvertCondition(binaryExpression.Left);
							right = CSharpWriter.InvertCondition(binaryExpression.Right);
							if (left != null && right != null)
							{
								binaryExpression10 = new BinaryExpression();
								binaryExpression10.Left = left;
								binaryExpression10.Operator = BinaryOperator.BooleanOr;
								binaryExpression10.Right = right;
								return binaryExpression10;
							}
							break;
						case BinaryOperator.BooleanOr:
							IExpression left2 = CSharpWriter.InvertCondition(binaryExpression.Left);
							IExpression right2 = CSharpWriter.InvertCondition(binaryExpression.Right);
							if (left2 != null && right2 != null)
							{
								binaryExpression11 = new BinaryExpression();
								binaryExpression11.Left = left2;
								binaryExpression11.Operator = BinaryOperator.BooleanAnd;
								binaryExpression11.Right = right2;
								return binaryExpression11;
							}
							break;
					}
				}
				// Double negation is removed: not x inverts to x.
				unaryExpression = input as IUnaryExpression;
				if (unaryExpression != null)
				{
					if (unaryExpression.Operator == UnaryOperator.BooleanNot)
					{
						return unaryExpression.Expression;
					}
				}
				// Fallback for every other expression, such as calls or variables: wrap it in not,
				// so done becomes not done.
				unaryExpression2 = new UnaryExpression();
				unaryExpression2.Operator = UnaryOperator.BooleanNot;
				unaryExpression2.Expression = input;
				return unaryExpression2;
			}

			/// <summary>
			/// Writes the "dim" heading and indent before the first local of a method only.
			/// openBrace is shared by reference across the whole walk, so later locals join the
			/// same section; a null variable writes nothing.
			/// </summary>
			private void WriteVariableDeclaration(IVariableDeclaration variable, IFormatter formatter, ref bool openBrace)
			{
				if (variable != null)
				{
					if (!openBrace)
					{
						formatter.WriteLine();
						formatter.WriteKeyword("dim");
						formatter.WriteLine();
						formatter.WriteIndent();
						openBrace = true;
					}

					this.WriteVariableDeclaration(variable, formatter);
				}
			}

			private void WriteComment(IComment comment, IFormatter formatter)
			{ 
				string value = comment.Text;
				string[] lines = value.Split('\n');
				if (lines.Length <= 1)
				{
					foreach (string line in lines)
					{
						formatter.WriteComment("'");
						formatter.WriteComment(line);
						formatter.WriteLine();
					}
				}
				else
				{
					formatter.WriteComment("/*");
					formatter.WriteLine();
					foreach (string line in lines)
					{
						formatter.WriteComment(line);
						formatter.WriteLine();
					}
					formatter.WriteComment("*/");
					formatter.WriteLine();
				}
			}

			private string GetDeclaringTypeOf(ITypeReference type)
			{
				// Full type name used as the declaring-type part of hover text.
				return MemberNameFormatter.GetFullName(type);
			}

			/// <summary>
			/// Builds hover text for a field as its type, a space, the declaring type's full name,
			/// ".", the name and ";", in a throwaway StringFormatter.
			/// </summary>
			private string GetTypeName(IFieldReference field)
			{
				IFormatter formatter = new StringFormatter();

				this.WriteType(field.FieldType, formatter);
				formatter.Write(" ");
				formatter.Write(this.GetDeclaringTypeOf((ITypeReference)field.DeclaringType));
				formatter.Write(".");
				this.WriteDeclaration(field.Name, formatter);
				formatter.Write(";");

				return formatter.ToString();
			}

			/// <summary>
			/// Constructors show DeclaringType.DeclaringType(params); other methods show ReturnType
			/// DeclaringType.Name&lt;T&gt;(params). Parameters are written with a null
			/// configuration so no attributes appear, and a variable argument list adds __arglist.
			/// </summary>
			private string GetTypeName(IMethodReference method)
			{
				IFormatter formatter = new StringFormatter();

				if (this.IsConstructor(method))
				{
					formatter.Write(this.GetDeclaringTypeOf((ITypeReference)method.DeclaringType));
					formatter.Write(".");
					formatter.Write(MemberNameFormatter.GetFullName((ITypeReference)method.DeclaringType));
				}
				else
				{
					this.WriteType(method.ReturnType.Type, formatter);
					formatter.Write(" ");
					formatter.Write(MemberNameFormatter.GetFullName((ITypeReference)method.DeclaringType));
					formatter.Write(".");
					formatter.Write(method.Name);
				}
				this.WriteGenericParameters(method.GenericArguments, formatter);
				formatter.Write("(");
				this.WriteParameterDeclarationCollection(method.Parameters, formatter, null);
				if (method.CallingConvention == MethodCallingConvention.VariableArguments)
				{
					formatter.WriteKeyword(", __arglist");
				}
				formatter.Write(")");
				formatter.Write(";");

				return formatter.ToString();
			}

			private string GetPropertyGetName(IPropertyReference property)
			{
				IFormatter formatter = new StringFormatter();

				this.WriteType(property.PropertyType, formatter);
				formatter.Write(" ");
				string name = property.Name;
				// A property named Item is shown as "this", the indexer form.
				if (name == "Item")
				{
					name = "this";
				}
				formatter.Write(this.GetDeclaringTypeOf((ITypeReference)property.DeclaringType));
				formatter.Write(".");
				this.WriteDeclaration(name, formatter);
				IParameterDeclarationCollection parameters = property.Parameters;
				if (parameters.Count > 0)
				{
					formatter.Write("[");
					this.WriteParameterDeclarationCollection(parameters, formatter, null);
					formatter.Write("]");
				}
				formatter.Write(" ");
				// The text ends with {get;} whichever accessors the property has.
				formatter.Write("{get;}");

				return formatter.ToString();
			}

			/// <summary>
			/// Builds hover text for an event as "event Type DeclaringType.name;".
			/// </summary>
			private string GetEventName(IEventReference value)
			{ 
				IFormatter formatter = new StringFormatter();

				formatter.WriteKeyword("event");
				formatter.Write(" ");
				this.WriteType(value.EventType, formatter);
				formatter.Write(" ");
				formatter.Write(this.GetDeclaringTypeOf((ITypeReference)value.DeclaringType));
				formatter.Write(".");
				this.WriteDeclaration(value.Name, formatter);
				formatter.Write(";");

				return formatter.ToString();
			}

			#region Type Name Helper
			/// <summary>
			/// Matches by namespace and name, and requires the type's assembly to be named System
			/// or, failing that, Reflector.CodeModel.
			/// </summary>
			private static bool IsType(IType type, string typeNamespace, string typeName)
			{
				if (!CSharpWriter.IsType(type, typeNamespace, typeName, "System"))
				{
					return CSharpWriter.IsType(type, typeNamespace, typeName, "Reflector.CodeModel");
				}

				return true;
			}

			/// <summary>
			/// Required and optional modifiers are unwrapped, so a modified Void still counts as
			/// Void. Any other kind of type never matches.
			/// </summary>
			private static bool IsType(IType type, string typeNamespace, string typeName, string omitted)
			{
				ITypeReference reference = type as ITypeReference;
				if (reference != null)
				{
					if (reference.Name == typeName && reference.Namespace == typeNamespace)
					{
						return CSharpWriter.IsType(reference, omitted);
					}
					return false;
				}

				IRequiredModifier requiredModifier = type as IRequiredModifier;
				if (requiredModifier != null)
				{
					return CSharpWriter.IsType(requiredModifier.ElementType, typeNamespace, typeName);
				}

				IOptionalModifier optionalModifier = type as IOptionalModifier;
				if (optionalModifier != null)
				{
					return CSharpWriter.IsType(optionalModifier.ElementType, typeNamespace, typeName);
				}

				return false;
			}

			/// <summary>
			/// The comparison is made on the name of the type's assembly, as returned by
			/// MemberNameFormatter.
			/// </summary>
			private static bool IsType(ITypeReference type, string omitted)
			{
				// A type matches only when the assembly name equals omitted exactly.
				return MemberNameFormatter.GetAssemblyReference(type).Name == omitted;
			}

			/// <summary>
			/// Finds an attribute of the given type, searching first for one from the System
			/// assembly and then for one from Reflector.CodeModel; null when neither is present.
			/// </summary>
			private ICustomAttribute GetAttribute(Reflector.CodeModel.ICustomAttributeProvider provider, string typeNamespace, string typeName)
			{
				ICustomAttribute attribute;

				attribute = this.GetAttribute(provider, typeNamespace, typeName, "System");
				if (attribute == null)
				{
					attribute = this.GetAttribute(provider, typeNamespace, typeName, "Reflector.CodeModel");
				}

				return attribute;
			}

			private ICustomAttribute GetAttribute(Reflector.CodeModel.ICustomAttributeProvider provider, string typeNamespace, string typeName, string omitted)
			{
				// Returns the first match in attribute order.
				foreach (ICustomAttribute attribute in provider.Attributes)
				{
					if (CSharpWriter.IsType(attribute.Constructor.DeclaringType, typeNamespace, typeName, omitted))
					{
						return attribute;
					}
				}

				return null;
			}

			private ILiteralExpression GetDefaultValueExpression(IParameterDeclaration provider)
			{
				// The attribute must come from the System assembly and have exactly one argument;
				// an argument that is not a literal gives null.
				ICustomAttribute attribute = this.GetAttribute(provider, "System.Runtime.InteropServices", "DefaultParameterValueAttribute", "System");
				if (attribute != null && attribute.Arguments.Count == 1)
				{
					return attribute.Arguments[0] as ILiteralExpression;
				}

				return null;
			}

			private bool IsConstructor(IMethodReference method)
			{
				// True for ".ctor", or for a method whose name equals the second string exactly.
				if (method.Name == ".ctor")
				{
					return true;
				}

				return method.Name == "Reflector.CodeModel.ICustomAttributeProvider.Attributes.get";
			}

			/// <summary>
			/// Escapes a string for quoting, character by character, into an invariant-culture
			/// writer.
			/// </summary>
			private string GetEscapedString(string value)
			{
				using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
				{
					for (int index = 0; index < value.Length; index++)
					{
						char character = value[index];
						ushort ucharacter = (ushort)character;
						if (ucharacter > 0xFF)
						{
							writer.Write("\\u" + ucharacter.ToString("X4", CultureInfo.InvariantCulture));
						}
						else
						{
							switch (character)
							{
								case '\r':
									writer.Write("\\r");
									break;
								case '\t':
									writer.Write("\\t");
									break;
								case '\'':
									writer.Write("\\'");
									break;
								case '"':
									writer.Write("\\\"");
									break;
								case '\\':
									writer.Write("\\\\");
									break;
								case '\0':
									writer.Write("\\0");
									break;
								case '\n':
									writer.Write("\\n");
									break;
								// Vertical tab and form feed are written as raw characters, like
								// every character without its own case.
								case '\v':
								case '\f':
								default:
									writer.Write(character);
									break;
							}
						}
					}

					return writer.ToString();
				}
			}
			#endregion

			#region Writer Helpers
			private void WriteDeclaration(string name, IFormatter formatter)
			{
				if (Array.IndexOf(this.keywords, name) != -1)
				{
					name = "@" + name;
				}
				formatter.WriteDeclaration(name);
			}

			private void WriteDeclaration(string name, object owner, IFormatter formatter)
			{
				if (Array.IndexOf(this.keywords, name) != -1)
				{
					name = "@" + name;
				}
				formatter.WriteDeclaration(name, owner);
			}

			private void WriteReference(string name, IFormatter formatter, string typeName, object state)
			{
				string newName = name;
				if (name.Equals(".ctor"))
				{
					newName = "ThisClass";
				}

				if (name.Equals("get_Item"))
				{
					newName = "ThisClass";
				}

				if (Array.IndexOf(this.keywords, name) != -1)
				{
					newName = "@" + name;
				}
				formatter.WriteReference(newName, typeName, state);
			}
			#endregion

			// Implementation.
			internal sealed class StringFormatter : IFormatter
			{
				/// <summary>
				/// Plain-text IFormatter used for hover strings: all tokens go into one
				/// StringWriter, and this returns everything written so far.
				/// </summary>
				public override string ToString()
				{
					return stream.ToString();
				}

				public void Write(string value)
				{
					this.WriteIndentation();
					// Indentation, when due, is written before the value.
					stream.Write(value);
				}

				public void WriteDeclaration(string value)
				{
					this.WriteToken(value);
				}

				public void WriteDeclaration(string value, object owner)
				{
					// The owner is ignored; only the text is kept.
					this.WriteToken(value);
				}

				public void WriteComment(string value)
				{
					// The color is passed on, but WriteToken ignores it, so comments, literals and
					// keywords all come out as plain text.
					this.WriteToken(value, 0x808080);
				}

				public void WriteLiteral(string value)
				{
					this.WriteToken(value, 0x800000);
				}

				public void WriteKeyword(string value)
				{
					this.WriteToken(value, 0x000080);
				}

				/// <summary>
				/// Indent and outdent only change the level; the spaces appear with the first write
				/// on the next line.
				/// </summary>
				public void WriteIndent()
				{
					this.indentation++;
				}

				/// <summary>
				/// Sets draw so the next write begins with indentation.
				/// </summary>
				public void WriteLine()
				{
					this.stream.WriteLine();
					this.draw = true;
				}

				public void WriteOutdent()
				{
					this.indentation--;
				}

				public void WriteReference(string value, string typeName, object state)
				{
					// References keep only their text; hover text and state are dropped.
					this.WriteIndentation();
					this.stream.Write(value);
				}

				/// <summary>
				/// Properties are discarded, since hover strings carry only signature text.
				/// </summary>
				public void WriteProperty(string name, string value)
				{
				}

				private void WriteToken(string value)
				{
					this.WriteIndentation();
					this.stream.Write(value);
				}

				private void WriteToken(string value, int color)
				{
					this.WriteIndentation();
					this.stream.Write(value);
				}

				/// <summary>
				/// Writes indentation lazily, four spaces per level, at the first token after a
				/// line break. draw starts false, so the first line gets none even after
				/// WriteIndent.
				/// </summary>
				private void WriteIndentation()
				{
					if (this.draw)
					{
						for (int index = 0; index < this.indentation; index++)
						{
							this.stream.Write("    ");
						}
						this.draw = false;
					}
				}

				/// <summary>
				/// Collects all output for ToString; the invariant culture keeps formatting the
				/// same on every machine.
				/// </summary>
				private StringWriter stream = new StringWriter(CultureInfo.InvariantCulture);
				private int indentation = 0;
				private bool draw = false;

				public StringFormatter()
				{
				}
			}
		}
	}
}
