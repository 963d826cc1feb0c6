/*
 * Renders a code model of assemblies, modules, resources, namespaces, types, members and method
 * bodies as IL assembler text through an IFormatter. IlLanguage.GetWriter builds an
 * IlLanguageWriter, whose public writers descend from namespaces to types, members and instruction
 * listings, sending types, references, literals and attribute arguments through shared private
 * helpers. The writer's currentAssembly is shared state: each declaration writer saves it, points
 * it at the declaring assembly and restores it, and reference output compares against it. Static
 * tables, built once, supply type keywords, native type names, opcode names and descriptions.
 * TextFormatter is an IFormatter that collects plain text.
 */
namespace CSharpOutput
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.IO;
	using System.Reflection;
	using System.Security.Policy;
	using Reflector.CodeModel;
	using Configuration2;
	using ICustomAttributeProvider = Reflector.CodeModel.ICustomAttributeProvider;

	internal sealed partial class IlLanguage : ILanguage
	{
		public string Name
		{
			get
			{
				// The display name is looked up in the shared string table by index rather than
				// held in this class; FileExtension below is resolved the same way.
				return Resources2.StringTable.GetString(32143);
			}
		}

		public string FileExtension
		{
			get
			{
				return Resources2.StringTable.GetString(33031);
			}
		}

		public bool Translate
		{
			get
			{
				// Always false, whatever the configuration or writer state.
				return false;
			}
		}

		/// <summary>
		/// A new writer is built on every call, so two writers never share the mutable
		/// currentAssembly scope. The formatter and configuration are passed through unchanged, and
		/// the writer reads configuration entries by key again each time it writes a section.
		/// </summary>
		public ILanguageWriter GetWriter(IFormatter formatter, ILanguageWriterConfiguration configuration)
		{
			// Only a delegate-aware configuration can carry a WriterDelegate. With any other
			// configuration, or with a null delegate, the calling-assembly check is skipped and
			// the writer is built directly.
			ILanguageWriterDelegateConfiguration delegateConfiguration = configuration as ILanguageWriterDelegateConfiguration;
			if (delegateConfiguration != null && delegateConfiguration.WriterDelegate != null)
			{
				// A writer delegate can only be attached when the call comes from this assembly or
				// from one that passes SignatureVerifier.IsTrustedAssembly. Any other caller gets a
				// PolicyException before a writer is built.
				if (Assembly.GetExecutingAssembly() != Assembly.GetCallingAssembly())
				{
					if (!SignatureVerifier.IsTrustedAssembly(Assembly.GetCallingAssembly()))
					{
						throw new PolicyException();
					}
				}
			}
			return new IlLanguageWriter(formatter, configuration);
		}

		private sealed partial class IlLanguageWriter : ILanguageWriter
		{
			/// <summary>
			/// Destination of all output from the public write methods. Private helpers take a
			/// formatter argument, and every caller in this class passes this same instance.
			/// </summary>
			private IFormatter formatter;

			/// <summary>
			/// Sections are switched on by key: attributes, namespace contents, type members and
			/// method bodies are each written only when their entry equals table entry 12733, the
			/// same text WriteLiteral writes for a true boolean. Number format is read once, in the
			/// constructor.
			/// </summary>
			private ILanguageWriterConfiguration configuration;

			/// <summary>
			/// Receives notifications scoped by StartType, StartMethod and IlOffset. The delegate
			/// is wrapped even when it is null, so those calls are made unconditionally around
			/// type, method and instruction output and their disposables always close the scope.
			/// </summary>
			private readonly ExceptionGuardingLanguageWriter delegateWriter;

			/// <summary>
			/// Maps a short type name to its IL keyword. WriteType uses it only for references in
			/// one namespace that come from one of two assemblies; WriteLiteralExpression uses it
			/// for the runtime type of a literal value.
			/// </summary>
			private static readonly Hashtable typeKeywords;

			/// <summary>
			/// Maps an opcode mnemonic to a description line read from a manifest resource;
			/// WriteMethodBody appends the entry to the tooltip of the linked mnemonic when the
			/// table has one.
			/// </summary>
			private static readonly IDictionary opCodeDescriptions;

			/// <summary>
			/// Maps a numeric native type code to its keyword for marshalling clauses. Codes absent
			/// from the table, such as 13 or 14, are written by WriteNativeType as plain numbers.
			/// </summary>
			private static readonly IDictionary unmanagedTypeNames;

			/// <summary>
			/// Scope against which type references are compared: WriteTypeReference prefixes a
			/// reference with its assembly only when both are known and differ. It stays null until
			/// a declaration writer sets it, and each such writer restores the previous value when
			/// it finishes. WriteMethodDeclaration also resolves it to find the entry point.
			/// </summary>
			private IAssemblyReference currentAssembly;

			/// <summary>
			/// Chosen once in the constructor; Default defers the choice to GetNumberFormat for
			/// each integer value.
			/// </summary>
			private IlLanguageWriter.NumberFormat numberFormat;

			/// <summary>
			/// Five names that WriteDeclaration and WriteReference compare, ignoring case, against
			/// declared and referenced names; a match is wrapped in the same delimiters
			/// WriteLiteral puts around strings.
			/// </summary>
			private string[] keywords = new string[] { Resources2.StringTable.GetString(22051), Resources2.StringTable.GetString(28625), Resources2.StringTable.GetString(30376), Resources2.StringTable.GetString(28775), Resources2.StringTable.GetString(21607) };

			/// <summary>
			/// Stores formatter and configuration and settles the number format: the configured
			/// value is compared with two table entries, selecting Hex or Decimal, and any other
			/// value leaves Default.
			/// </summary>
			public IlLanguageWriter(IFormatter formatter, ILanguageWriterConfiguration configuration)
			{
				this.formatter = formatter;
				this.configuration = configuration;
				ILanguageWriterDelegateConfiguration delegateConfiguration = configuration as ILanguageWriterDelegateConfiguration;
				this.delegateWriter = new ExceptionGuardingLanguageWriter(new NullCheckingLanguageWriter((delegateConfiguration != null) ? delegateConfiguration.WriterDelegate : null));
				string text = configuration[Resources2.StringTable.GetString(23853)];
				if (text == Resources2.StringTable.GetString(23879))
				{
					this.numberFormat = IlLanguageWriter.NumberFormat.Hex;
				}
				else if (text == Resources2.StringTable.GetString(23896))
				{
					this.numberFormat = IlLanguageWriter.NumberFormat.Decimal;
				}
				else
				{
					this.numberFormat = IlLanguageWriter.NumberFormat.Default;
				}
			}

			/// <summary>
			/// Builds the lookup tables once, before the writer's static members are first used.
			/// The opCodes field initializer further down runs before this body, because static
			/// field initializers always execute before a static constructor body, whatever their
			/// position in the class.
			/// </summary>
			static IlLanguageWriter()
			{
				IlLanguageWriter.typeKeywords = new Hashtable();
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(21644)] = Resources2.StringTable.GetString(30295);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(1210)] = Resources2.StringTable.GetString(30376);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23416)] = Resources2.StringTable.GetString(29392);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23326)] = Resources2.StringTable.GetString(33036);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23335)] = Resources2.StringTable.GetString(33045);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23344)] = Resources2.StringTable.GetString(33054);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23353)] = Resources2.StringTable.GetString(33063);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23362)] = Resources2.StringTable.GetString(33072);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23371)] = Resources2.StringTable.GetString(33081);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23380)] = Resources2.StringTable.GetString(33090);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23389)] = Resources2.StringTable.GetString(33099);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23425)] = Resources2.StringTable.GetString(30250);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23313)] = Resources2.StringTable.GetString(30232);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23398)] = Resources2.StringTable.GetString(33108);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23407)] = Resources2.StringTable.GetString(33121);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23434)] = Resources2.StringTable.GetString(33134);
				IlLanguageWriter.typeKeywords[Resources2.StringTable.GetString(23443)] = Resources2.StringTable.GetString(33151);
				// Keys are boxed ints; WriteNativeType looks them up with an int, which matches
				// because boxed integers compare by value in a Hashtable.
				IlLanguageWriter.unmanagedTypeNames = new Hashtable();
				IlLanguageWriter.unmanagedTypeNames[2] = Resources2.StringTable.GetString(33180);
				IlLanguageWriter.unmanagedTypeNames[3] = Resources2.StringTable.GetString(33189);
				IlLanguageWriter.unmanagedTypeNames[4] = Resources2.StringTable.GetString(33194);
				IlLanguageWriter.unmanagedTypeNames[5] = Resources2.StringTable.GetString(33199);
				IlLanguageWriter.unmanagedTypeNames[6] = Resources2.StringTable.GetString(33204);
				IlLanguageWriter.unmanagedTypeNames[7] = Resources2.StringTable.GetString(33209);
				IlLanguageWriter.unmanagedTypeNames[8] = Resources2.StringTable.GetString(33214);
				IlLanguageWriter.unmanagedTypeNames[9] = Resources2.StringTable.GetString(33219);
				IlLanguageWriter.unmanagedTypeNames[10] = Resources2.StringTable.GetString(33224);
				IlLanguageWriter.unmanagedTypeNames[11] = Resources2.StringTable.GetString(33229);
				IlLanguageWriter.unmanagedTypeNames[12] = Resources2.StringTable.GetString(33234);
				IlLanguageWriter.unmanagedTypeNames[15] = Resources2.StringTable.GetString(33239);
				IlLanguageWriter.unmanagedTypeNames[19] = Resources2.StringTable.GetString(33252);
				IlLanguageWriter.unmanagedTypeNames[20] = Resources2.StringTable.GetString(33261);
				IlLanguageWriter.unmanagedTypeNames[21] = Resources2.StringTable.GetString(33270);
				IlLanguageWriter.unmanagedTypeNames[22] = Resources2.StringTable.GetString(33279);
				IlLanguageWriter.unmanagedTypeNames[23] = Resources2.StringTable.GetString(33288);
				IlLanguageWriter.unmanagedTypeNames[25] = Resources2.StringTable.GetString(33301);
				IlLanguageWriter.unmanagedTypeNames[26] = Resources2.StringTable.GetString(33314);
				IlLanguageWriter.unmanagedTypeNames[27] = Resources2.StringTable.GetString(33327);
				IlLanguageWriter.unmanagedTypeNames[28] = Resources2.StringTable.GetString(33336);
				IlLanguageWriter.unmanagedTypeNames[29] = Resources2.StringTable.GetString(33349);
				IlLanguageWriter.unmanagedTypeNames[30] = Resources2.StringTable.GetString(33362);
				IlLanguageWriter.unmanagedTypeNames[31] = Resources2.StringTable.GetString(33379);
				IlLanguageWriter.unmanagedTypeNames[32] = Resources2.StringTable.GetString(33388);
				IlLanguageWriter.unmanagedTypeNames[34] = Resources2.StringTable.GetString(33401);
				IlLanguageWriter.unmanagedTypeNames[35] = Resources2.StringTable.GetString(33418);
				IlLanguageWriter.unmanagedTypeNames[36] = Resources2.StringTable.GetString(33431);
				IlLanguageWriter.unmanagedTypeNames[37] = Resources2.StringTable.GetString(33440);
				IlLanguageWriter.unmanagedTypeNames[38] = Resources2.StringTable.GetString(33457);
				IlLanguageWriter.unmanagedTypeNames[40] = Resources2.StringTable.GetString(33474);
				IlLanguageWriter.unmanagedTypeNames[42] = Resources2.StringTable.GetString(33483);
				IlLanguageWriter.unmanagedTypeNames[43] = Resources2.StringTable.GetString(33496);
				IlLanguageWriter.unmanagedTypeNames[44] = Resources2.StringTable.GetString(33509);
				IlLanguageWriter.unmanagedTypeNames[45] = Resources2.StringTable.GetString(1736);
				IlLanguageWriter.opCodeDescriptions = new Hashtable();
				// The resource is read from the assembly that holds IlLanguage. If it is missing,
				// the stream is null and the StreamReader constructor throws, failing the type
				// initializer.
				using (Stream manifestResourceStream = typeof(IlLanguage).Assembly.GetManifestResourceStream(Resources2.StringTable.GetString(33530)))
				{
					using (StreamReader streamReader = new StreamReader(manifestResourceStream))
					{
						// Each line is split at the first separator: the text before it is the
						// mnemonic key, and the text from one character after it is the
						// description. Every line must contain the separator, and a later line
						// with the same key overwrites an earlier one.
						while (streamReader.Peek() != -1)
						{
							string text = streamReader.ReadLine();
							int num = text.IndexOf(Resources2.StringTable.GetString(23827));
							string key = text.Substring(0, num);
							string value = text.Substring(num + 1);
							IlLanguageWriter.opCodeDescriptions[key] = value;
						}
					}
				}
			}

			/// <summary>
			/// Writes the assembly header and a block with version, hash algorithm, public key and
			/// optional attributes, then any type forwarders as separate declarations after the
			/// block. currentAssembly points at this assembly for the whole call, so type
			/// references inside attributes and forwarders are compared with it, and the earlier
			/// value is restored at the end.
			/// </summary>
			public void WriteAssembly(IAssembly assembly)
			{
				IAssemblyReference assemblyReference = this.currentAssembly;
				this.currentAssembly = assembly;
				this.formatter.WriteKeyword(Resources2.StringTable.GetString(33567));
				this.formatter.Write(Resources2.StringTable.GetString(186));
				this.formatter.WriteDeclaration(assembly.Name);
				this.formatter.WriteLine();
				this.formatter.Write(Resources2.StringTable.GetString(300));
				this.formatter.WriteLine();
				this.formatter.WriteIndent();
				if (assembly.Version != null)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(33580));
					this.formatter.Write(Resources2.StringTable.GetString(186));
					this.formatter.WriteLiteral(assembly.Version.Major.ToString());
					this.formatter.Write(Resources2.StringTable.GetString(23185));
					this.formatter.WriteLiteral(assembly.Version.Minor.ToString());
					this.formatter.Write(Resources2.StringTable.GetString(23185));
					this.formatter.WriteLiteral(assembly.Version.Build.ToString());
					this.formatter.Write(Resources2.StringTable.GetString(23185));
					this.formatter.WriteLiteral(assembly.Version.Revision.ToString());
					this.formatter.WriteLine();
				}
				this.formatter.WriteKeyword(Resources2.StringTable.GetString(33589));
				this.formatter.Write(Resources2.StringTable.GetString(186));
				// The algorithm id follows the same prefix that WriteInteger puts before hex
				// numbers, but it is formatted with its own format string rather than through
				// WriteInteger, so the configured number format does not apply.
				this.formatter.WriteLiteral(Resources2.StringTable.GetString(29647));
				this.formatter.WriteLiteral(((int)assembly.HashAlgorithm).ToString(Resources2.StringTable.GetString(33610), CultureInfo.InvariantCulture));
				this.formatter.WriteLine();
				// A null or empty key writes nothing; otherwise WriteBytes prints the bytes in
				// brackets after entry 21244.
				if (assembly.PublicKey != null)
				{
					if (assembly.PublicKey.Length != 0)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(33615));
						this.formatter.Write(Resources2.StringTable.GetString(21244));
						this.WriteBytes(assembly.PublicKey, this.formatter);
						this.formatter.WriteLine();
					}
				}
				// The same key and value guard the attribute listing in every declaration writer,
				// and the assembly also needs at least one attribute. Forwarded types below are
				// written regardless of this setting.
				if (this.configuration[Resources2.StringTable.GetString(11435)] == Resources2.StringTable.GetString(12733))
				{
					if (assembly.Attributes.Count != 0)
					{
						this.WriteCustomAttributes(assembly, this.formatter);
					}
				}
				this.formatter.WriteOutdent();
				this.formatter.Write(Resources2.StringTable.GetString(1313));
				this.formatter.WriteLine();
				// Runs after the closing line, while currentAssembly still names this assembly;
				// WriteForwardedTypes sets and restores it again around each forwarder.
				this.WriteForwardedTypes(assembly, this.formatter);
				this.currentAssembly = assemblyReference;
			}

			/// <summary>
			/// Writes a reference header with keyword entry 30367, also used for module references
			/// and forwarders, then a block with version, public key token and hash. The version is
			/// read without a null check, so the reference must carry one; its text has entry 22080
			/// replaced by entry 23185 throughout.
			/// </summary>
			public void WriteAssemblyReference(IAssemblyReference assemblyReference)
			{
				this.formatter.WriteKeyword(Resources2.StringTable.GetString(33567));
				this.formatter.Write(Resources2.StringTable.GetString(186));
				this.formatter.WriteKeyword(Resources2.StringTable.GetString(30367));
				this.formatter.Write(Resources2.StringTable.GetString(186));
				this.formatter.WriteDeclaration(assemblyReference.Name);
				this.formatter.WriteLine();
				this.formatter.Write(Resources2.StringTable.GetString(300));
				this.formatter.WriteLine();
				this.formatter.WriteIndent();
				this.formatter.WriteKeyword(Resources2.StringTable.GetString(33580));
				this.formatter.Write(Resources2.StringTable.GetString(186));
				this.formatter.Write(assemblyReference.Version.ToString().Replace(Resources2.StringTable.GetString(22080), Resources2.StringTable.GetString(23185)));
				this.formatter.WriteLine();
				// Token and hash are each written only when non-null and non-empty, through
				// WriteBytes.
				if (assemblyReference.PublicKeyToken != null)
				{
					if (assemblyReference.PublicKeyToken.Length != 0)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(33632));
						this.formatter.Write(Resources2.StringTable.GetString(21244));
						this.WriteBytes(assemblyReference.PublicKeyToken, this.formatter);
						this.formatter.WriteLine();
					}
				}
				if (assemblyReference.HashValue != null)
				{
					if (assemblyReference.HashValue.Length != 0)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(33653));
						this.formatter.Write(Resources2.StringTable.GetString(21244));
						this.WriteBytes(assemblyReference.HashValue, this.formatter);
						this.formatter.WriteLine();
					}
				}
				this.formatter.WriteOutdent();
				this.formatter.Write(Resources2.StringTable.GetString(1313));
				this.formatter.WriteLine();
			}

			/// <summary>
			/// Writes the module line, a subsystem line for the first module of its assembly only,
			/// and three comments: version, target runtime and platform. The last comment ends
			/// without a line break, so the caller decides what follows it.
			/// </summary>
			public void WriteModule(IModule module)
			{
				this.formatter.WriteKeyword(Resources2.StringTable.GetString(33662));
				this.formatter.Write(Resources2.StringTable.GetString(186));
				this.formatter.WriteDeclaration(module.Name);
				this.formatter.WriteLine();
				IAssembly assembly = module.Assembly;
				// Equals decides whether this is the assembly's first module, and the assembly
				// must have at least one module. Assembly types other than Application and Console
				// write no subsystem line.
				if (module.Equals(assembly.Modules[0]))
				{
					switch (assembly.Type)
					{
						case AssemblyType.Application:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(33675));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							this.formatter.WriteLiteral(Resources2.StringTable.GetString(33692));
							this.formatter.WriteLine();
							break;
						case AssemblyType.Console:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(33675));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							this.formatter.WriteLiteral(Resources2.StringTable.GetString(33701));
							this.formatter.WriteLine();
							break;
					}
				}
				// The module version is upper-cased with the invariant culture and wrapped in the
				// block delimiters, entries 300 and 1313, before being placed in the comment
				// format.
				this.formatter.WriteComment(string.Format(CultureInfo.InvariantCulture, Resources2.StringTable.GetString(33710), new object[]
				{
					Resources2.StringTable.GetString(300) + module.Version.ToString().ToUpper(CultureInfo.InvariantCulture) + Resources2.StringTable.GetString(1313)
				}));
				this.formatter.WriteLine();
				this.formatter.WriteComment(string.Format(CultureInfo.InvariantCulture, Resources2.StringTable.GetString(33727), new object[]
				{
					module.TargetRuntimeVersion
				}));
				this.formatter.WriteLine();
				// Pe32Plus takes precedence over Required32Bit; a module with neither flag gets
				// the third text.
				this.formatter.WriteComment(string.Format(CultureInfo.InvariantCulture, Resources2.StringTable.GetString(33768), new object[]
				{
					module.Pe32Plus ? Resources2.StringTable.GetString(30744) : (module.Required32Bit ? Resources2.StringTable.GetString(6417) : Resources2.StringTable.GetString(30739))
				}));
			}

			/// <summary>
			/// Writes only the module keyword, entry 30367 and the name, with no block.
			/// </summary>
			public void WriteModuleReference(IModuleReference moduleReference)
			{
				this.formatter.WriteKeyword(Resources2.StringTable.GetString(33662));
				this.formatter.Write(Resources2.StringTable.GetString(186));
				this.formatter.WriteKeyword(Resources2.StringTable.GetString(30367));
				this.formatter.Write(Resources2.StringTable.GetString(186));
				this.formatter.WriteDeclaration(moduleReference.Name);
				this.formatter.WriteLine();
			}

			/// <summary>
			/// Only Public and Private visibility write a keyword; any other value leaves just the
			/// separating space before the name. A file resource adds its location and offset
			/// inside the block, and any other resource gets an empty block.
			/// </summary>
			public void WriteResource(IResource resource)
			{
				this.formatter.WriteKeyword(Resources2.StringTable.GetString(33801));
				this.formatter.Write(Resources2.StringTable.GetString(186));
				switch (resource.Visibility)
				{
					case ResourceVisibility.Public:
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(28185));
						break;
					case ResourceVisibility.Private:
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(28194));
						break;
				}
				this.formatter.Write(Resources2.StringTable.GetString(186));
				this.formatter.WriteDeclaration(resource.Name, resource);
				this.formatter.WriteLine();
				this.formatter.Write(Resources2.StringTable.GetString(300));
				this.formatter.WriteLine();
				IFileResource fileResource = resource as IFileResource;
				if (fileResource != null)
				{
					this.formatter.WriteIndent();
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(33818));
					this.formatter.Write(Resources2.StringTable.GetString(186));
					this.formatter.Write(fileResource.Location);
					this.formatter.Write(Resources2.StringTable.GetString(186));
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(33827));
					this.formatter.Write(Resources2.StringTable.GetString(186));
					// The offset is written as prefix 29647 plus its own format string,
					// independent of the configured number format.
					this.formatter.WriteLiteral(Resources2.StringTable.GetString(29647) + fileResource.Offset.ToString(Resources2.StringTable.GetString(33832)));
					this.formatter.WriteLine();
					this.formatter.WriteOutdent();
				}
				this.formatter.Write(Resources2.StringTable.GetString(1313));
				this.formatter.WriteLine();
			}

			/// <summary>
			/// An empty namespace name writes no header. When the namespace-contents setting is
			/// off, nothing else is written, not even a line break after the header.
			/// </summary>
			public void WriteNamespace(INamespace value)
			{
				if (value.Name.Length != 0)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(33837));
					this.formatter.Write(Resources2.StringTable.GetString(186));
					this.formatter.WriteDeclaration(value.Name);
				}
				if (this.configuration[Resources2.StringTable.GetString(11493)] == Resources2.StringTable.GetString(12733))
				{
					this.formatter.WriteLine();
					this.formatter.Write(Resources2.StringTable.GetString(300));
					this.formatter.WriteLine();
					this.formatter.WriteIndent();
					// Only types visible under the configured visibility are kept, then sorted by
					// the declarations' own comparison; ArrayList.Sort needs them to be comparable
					// and throws InvalidOperationException otherwise.
					ArrayList arrayList = new ArrayList(0);
					foreach (ITypeDeclaration typeDeclaration in value.Types)
					{
						if (MemberNameFormatter.IsVisible(typeDeclaration, this.configuration.Visibility))
						{
							arrayList.Add(typeDeclaration);
						}
					}
					arrayList.Sort();
					// A blank line separates consecutive types; none is written before the first,
					// and an empty list leaves an empty block.
					for (int i = 0; i < arrayList.Count; i++)
					{
						if (i != 0)
						{
							this.formatter.WriteLine();
						}
						this.WriteTypeDeclaration((ITypeDeclaration)arrayList[i]);
					}
					this.formatter.WriteOutdent();
					this.formatter.Write(Resources2.StringTable.GetString(1313));
					this.formatter.WriteLine();
				}
			}

			/// <summary>
			/// Writes the type header, extends and implements clauses, then a block holding
			/// attributes and, when the member setting is on, events, methods, properties, fields
			/// and nested types in that fixed order. Nested types recurse into this method, each
			/// setting and restoring currentAssembly for its own scope. All output sits inside the
			/// delegate writer's StartType scope.
			/// </summary>
			public void WriteTypeDeclaration(ITypeDeclaration value)
			{
				IAssemblyReference assemblyReference = this.currentAssembly;
				// Types take their scope from MemberNameFormatter.GetAssemblyReference. Members use the scope of
				// their declaring type.
				this.currentAssembly = MemberNameFormatter.GetAssemblyReference(value);
				using (this.delegateWriter.StartType(value))
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(33854));
					this.formatter.Write(Resources2.StringTable.GetString(186));
					// Visibility is tested twice: this switch handles top-level values and the
					// later one handles nested values. The cases are disjoint, so at most one
					// visibility keyword is written, and its position depends on whether the type
					// is nested.
					TypeVisibility visibility = value.Visibility;
					switch (visibility)
					{
						case TypeVisibility.Public:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(28185));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							break;
						case TypeVisibility.Private:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(28194));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							break;
					}
					if (value.Interface)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(28242));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					if (value.Abstract)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(30504));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					// Layout and string format come from the layout pseudo-attribute through
					// WriteTypeLayout, which writes its two default keywords when the attribute is
					// absent.
					this.WriteTypeLayout(value, this.formatter);
					// These two attribute lookups turn pseudo-attributes into header keywords.
					// WriteCustomAttributes skips both types, so they do not appear again in the
					// attribute listing.
					if (this.FindCustomAttribute(value, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31774)) != null)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(33863));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					if (this.FindCustomAttribute(value, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(33872)) != null)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(33901));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					if (value.Sealed)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(28467));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					if (value.SpecialName)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(33918));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					if (value.RuntimeSpecialName)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(33935));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					visibility = value.Visibility;
					switch (visibility)
					{
						case TypeVisibility.NestedPublic:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(33956));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							break;
						case TypeVisibility.NestedAssembly:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(33977));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							break;
						case TypeVisibility.NestedPrivate:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(33998));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							break;
						case TypeVisibility.NestedFamily:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34019));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							break;
						case TypeVisibility.NestedFamilyAndAssembly:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34040));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							break;
						case TypeVisibility.NestedFamilyOrAssembly:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34065));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							break;
					}
					if (value.BeforeFieldInit)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(34090));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					// The name is a declaration linked to the type, followed directly by its
					// generic arguments with their constraints and variance.
					this.formatter.WriteDeclaration(value.Name, value);
					this.WriteGenericArguments(value, this.formatter);
					this.formatter.WriteLine();
					// Extends and implements each go on their own indented line; the types are
					// written without class keyword or type keyword substitution, so base types
					// keep their full reference form.
					if (value.BaseType != null)
					{
						this.formatter.WriteIndent();
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(34111));
						this.formatter.Write(Resources2.StringTable.GetString(186));
						this.WriteType(value.BaseType, this.formatter, false, false);
						this.formatter.WriteLine();
						this.formatter.WriteOutdent();
					}
					if (value.Interfaces.Count > 0)
					{
						this.formatter.WriteIndent();
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(34124));
						this.formatter.Write(Resources2.StringTable.GetString(186));
						// Interfaces are joined by entry 25498, the list separator also used for
						// parameters and generic arguments.
						for (int i = 0; i < value.Interfaces.Count; i++)
						{
							if (i != 0)
							{
								this.formatter.Write(Resources2.StringTable.GetString(25498));
							}
							this.WriteType(value.Interfaces[i], this.formatter, false, false);
						}
						this.formatter.WriteLine();
						this.formatter.WriteOutdent();
					}
					// The block opens after the header clauses; its contents are indented one
					// level until WriteOutdent before the closing line.
					this.formatter.Write(Resources2.StringTable.GetString(300));
					this.formatter.WriteLine();
					this.formatter.WriteIndent();
					if (this.configuration[Resources2.StringTable.GetString(11435)] == Resources2.StringTable.GetString(12733))
					{
						if (value.Attributes.Count != 0)
						{
							this.WriteCustomAttributes(value, this.formatter);
						}
					}
					if (this.configuration[Resources2.StringTable.GetString(11518)] == Resources2.StringTable.GetString(12733))
					{
						// hasPrevious starts false, so no blank line precedes the first non-empty
						// group, and each later non-empty group gets exactly one blank line before
						// it. Empty groups are skipped without affecting spacing.
						bool hasPrevious = false;
						// Members come from MemberNameFormatter already filtered by the configured
						// visibility, and each member is followed by a line break.
						ICollection list = MemberNameFormatter.GetEvents(value, this.configuration.Visibility);
						if (list.Count > 0)
						{
							if (hasPrevious)
							{
								this.formatter.WriteLine();
							}
							hasPrevious = true;
							foreach (IEventDeclaration eventDeclaration in list)
							{
								this.WriteEventDeclaration(eventDeclaration);
								this.formatter.WriteLine();
							}
						}
						ICollection list2 = MemberNameFormatter.GetMethods(value, this.configuration.Visibility);
						if (list2.Count > 0)
						{
							if (hasPrevious)
							{
								this.formatter.WriteLine();
							}
							hasPrevious = true;
							foreach (IMethodDeclaration methodDeclaration in list2)
							{
								this.WriteMethodDeclaration(methodDeclaration);
								this.formatter.WriteLine();
							}
						}
						ICollection list3 = MemberNameFormatter.GetProperties(value, this.configuration.Visibility);
						if (list3.Count > 0)
						{
							if (hasPrevious)
							{
								this.formatter.WriteLine();
							}
							hasPrevious = true;
							foreach (IPropertyDeclaration propertyDeclaration in list3)
							{
								this.WritePropertyDeclaration(propertyDeclaration);
								this.formatter.WriteLine();
							}
						}
						ICollection list4 = MemberNameFormatter.GetFields(value, this.configuration.Visibility);
						if (list4.Count > 0)
						{
							if (hasPrevious)
							{
								this.formatter.WriteLine();
							}
							hasPrevious = true;
							foreach (IFieldDeclaration fieldDeclaration in list4)
							{
								this.WriteFieldDeclaration(fieldDeclaration);
								this.formatter.WriteLine();
							}
						}
						ICollection list5 = MemberNameFormatter.GetNestedTypes(value, this.configuration.Visibility);
						if (list5.Count > 0)
						{
							if (hasPrevious)
							{
								this.formatter.WriteLine();
							}
							hasPrevious = true;
							// Nested types get a line break before each one instead of after, so a
							// nested type is separated from what precedes it by that line's own
							// break plus this one.
							foreach (ITypeDeclaration typeDeclaration in list5)
							{
								this.formatter.WriteLine();
								this.WriteTypeDeclaration(typeDeclaration);
							}
						}
					}
					this.formatter.WriteOutdent();
					this.formatter.Write(Resources2.StringTable.GetString(1313));
					this.formatter.WriteLine();
					// Restoring happens inside the using block, so the StartType scope is disposed
					// after currentAssembly already holds the outer value.
					this.currentAssembly = assemblyReference;
				}
			}

			/// <summary>
			/// Writes one field line: keyword, visibility, flags, optional marshal clause, type,
			/// name and initializer, then, when enabled, a separate block with the remaining
			/// attributes. Every known visibility value has a keyword; an unrecognised one throws
			/// NotSupportedException after the header keyword has been written.
			/// </summary>
			public void WriteFieldDeclaration(IFieldDeclaration value)
			{
				IAssemblyReference assemblyReference = this.currentAssembly;
				this.currentAssembly = MemberNameFormatter.GetAssemblyReference(value.DeclaringType);
				this.formatter.WriteKeyword(Resources2.StringTable.GetString(34141));
				this.formatter.Write(Resources2.StringTable.GetString(186));
				switch (value.Visibility)
				{
					case FieldVisibility.Public:
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(28185));
						break;
					case FieldVisibility.Private:
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(28194));
						break;
					case FieldVisibility.PrivateScope:
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(34150));
						break;
					case FieldVisibility.Family:
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(34175));
						break;
					case FieldVisibility.Assembly:
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(28625));
						break;
					case FieldVisibility.FamilyOrAssembly:
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(34184));
						break;
					case FieldVisibility.FamilyAndAssembly:
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(34201));
						break;
					default:
						throw new NotSupportedException();
				}
				this.formatter.Write(Resources2.StringTable.GetString(186));
				// The flag keywords follow the order of the Static, ReadOnly, Literal, SpecialName
				// and RuntimeSpecialName checks, each followed by entry 186.
				if (value.Static)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(30394));
					this.formatter.Write(Resources2.StringTable.GetString(186));
				}
				if (value.ReadOnly)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(34218));
					this.formatter.Write(Resources2.StringTable.GetString(186));
				}
				if (value.Literal)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(34231));
					this.formatter.Write(Resources2.StringTable.GetString(186));
				}
				if (value.SpecialName)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(33918));
					this.formatter.Write(Resources2.StringTable.GetString(186));
				}
				if (value.RuntimeSpecialName)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(33935));
					this.formatter.Write(Resources2.StringTable.GetString(186));
				}
				// A marshalling pseudo-attribute becomes a clause before the type. WriteNativeType
				// reads Arguments[0] without a count check, so the attribute must have at least
				// one argument.
				ICustomAttribute customAttribute = this.FindCustomAttribute(value, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(34244));
				if (customAttribute != null)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(34269));
					this.formatter.Write(Resources2.StringTable.GetString(21201));
					this.WriteNativeType(customAttribute.Arguments[0], customAttribute.Arguments, this.formatter);
					this.formatter.Write(Resources2.StringTable.GetString(3103));
					this.formatter.Write(Resources2.StringTable.GetString(186));
				}
				// The type is written with the class keyword, so a value type that is not replaced
				// by a type keyword gets entry 34743 in front of it and any other reference type
				// gets entry 28489.
				this.WriteType(value.FieldType, this.formatter, true);
				this.formatter.Write(Resources2.StringTable.GetString(186));
				this.formatter.WriteDeclaration(value.Name);
				// An initializer goes through WriteExpression, which supports only a fixed set of
				// expression kinds and throws ArgumentException for others.
				if (value.Initializer != null)
				{
					this.formatter.Write(Resources2.StringTable.GetString(21244));
					this.WriteExpression(value.Initializer, this.formatter);
				}
				this.formatter.WriteLine();
				// Field attributes pass through GetListedAttributes first, and the attribute block is opened only
				// when something remains after that.
				ICollection attributeCollection = this.GetListedAttributes(value.Attributes);
				if (this.configuration[Resources2.StringTable.GetString(11435)] == Resources2.StringTable.GetString(12733) && attributeCollection.Count != 0)
				{
					this.formatter.Write(Resources2.StringTable.GetString(300));
					this.formatter.WriteLine();
					this.formatter.WriteIndent();
					this.WriteCustomAttributes((IEnumerable)attributeCollection, this.formatter);
					this.formatter.WriteOutdent();
					this.formatter.Write(Resources2.StringTable.GetString(1313));
					this.formatter.WriteLine();
				}
				this.currentAssembly = assemblyReference;
			}

			/// <summary>
			/// Writes the method header with visibility, flags, platform-invoke clause, calling
			/// convention, return type and marshalling, name, generic arguments, parameters and
			/// implementation flags, then a block with attributes, an entry point marker, parameter
			/// entries, overrides and, when enabled, the body. Output is scoped by the delegate
			/// writer's StartMethod, and currentAssembly holds the declaring type's assembly
			/// throughout.
			/// </summary>
			public void WriteMethodDeclaration(IMethodDeclaration value)
			{
				IAssemblyReference assemblyReference = this.currentAssembly;
				this.currentAssembly = MemberNameFormatter.GetAssemblyReference(value.DeclaringType);
				using (this.delegateWriter.StartMethod(value))
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(34282));
					this.formatter.Write(Resources2.StringTable.GetString(186));
					// As for fields, each known visibility value maps to one keyword and an
					// unknown value throws NotSupportedException.
					MethodVisibility visibility = value.Visibility;
					switch (visibility)
					{
						case MethodVisibility.Public:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(28185));
							break;
						case MethodVisibility.Private:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(28194));
							break;
						case MethodVisibility.PrivateScope:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34295));
							break;
						case MethodVisibility.Family:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34175));
							break;
						case MethodVisibility.Assembly:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(28625));
							break;
						case MethodVisibility.FamilyOrAssembly:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34184));
							break;
						case MethodVisibility.FamilyAndAssembly:
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34201));
							break;
						default:
							throw new NotSupportedException();
					}
					this.formatter.Write(Resources2.StringTable.GetString(186));
					if (value.HideBySignature)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(34312));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					if (value.SpecialName)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(33918));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					if (value.RuntimeSpecialName)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(33935));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					if (value.Static)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(30394));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					if (value.NewSlot)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(34325));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					if (value.Abstract)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(30504));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					if (value.Virtual)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(30491));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					if (value.Final)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(34338));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					// WritePlatformInvoke writes nothing unless the import pseudo-attribute with
					// at least one argument is present; WriteCallingConvention then writes any
					// instance and convention keywords.
					this.WritePlatformInvoke(value, this.formatter);
					this.WriteCallingConvention(value, this.formatter);
					this.WriteType(value.ReturnType.Type, this.formatter, true);
					this.formatter.Write(Resources2.StringTable.GetString(186));
					ICustomAttribute customAttribute = this.FindCustomAttribute(value.ReturnType, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(34244));
					if (customAttribute != null)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(34269));
						this.formatter.Write(Resources2.StringTable.GetString(21201));
						this.WriteNativeType(customAttribute.Arguments[0], customAttribute.Arguments, this.formatter);
						this.formatter.Write(Resources2.StringTable.GetString(3103));
						this.formatter.Write(Resources2.StringTable.GetString(186));
					}
					this.formatter.WriteDeclaration(value.Name, value);
					this.WriteGenericArguments(value, this.formatter);
					this.WriteParameters(value.Parameters, this.formatter, this.configuration);
					// WriteCodeType and WriteManagedFlags both read the implementation-flags
					// pseudo-attribute, each looking it up again through GetImplementationFlags.
					this.WriteCodeType(value, this.formatter);
					this.WriteManagedFlags(value, this.formatter);
					this.formatter.WriteLine();
					this.formatter.Write(Resources2.StringTable.GetString(300));
					this.formatter.WriteLine();
					this.formatter.WriteIndent();
					if (this.configuration[Resources2.StringTable.GetString(11435)] == Resources2.StringTable.GetString(12733))
					{
						if (value.Attributes.Count != 0)
						{
							this.WriteCustomAttributes(value, this.formatter);
						}
					}
					// Resolve must return an assembly here, because its EntryPoint is read without
					// a null check. The entry point marker is written only when this method equals
					// that entry point.
					IAssembly assembly = this.currentAssembly.Resolve();
					if (assembly.EntryPoint != null)
					{
						if (value.Equals(assembly.EntryPoint))
						{
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34347));
							this.formatter.WriteLine();
						}
					}
					// A parameter entry is written when the parameter has a default value, or when
					// attributes are enabled and some remain after GetListedAttributes. Entries
					// are numbered from 1, so the third parameter, at i = 2, is written with
					// number 3.
					for (int i = 0; i < value.Parameters.Count; i++)
					{
						IParameterDeclaration parameterDeclaration = value.Parameters[i];
						ICollection attributeCollection = this.GetListedAttributes(parameterDeclaration.Attributes);
						ILiteralExpression literalExpression = this.GetDefaultValue(parameterDeclaration);
						// A default value is written even when the attribute setting is off,
						// because the first test does not depend on it; attributes under the entry
						// line still need the setting.
						if (literalExpression != null || (this.configuration[Resources2.StringTable.GetString(11435)] == Resources2.StringTable.GetString(12733) && attributeCollection.Count > 0))
						{
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34364));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							this.formatter.Write(Resources2.StringTable.GetString(21303));
							int num = i + 1;
							this.formatter.Write(num.ToString(CultureInfo.InvariantCulture));
							this.formatter.Write(Resources2.StringTable.GetString(13301));
							if (literalExpression != null)
							{
								this.formatter.Write(Resources2.StringTable.GetString(21244));
								this.WriteLiteralExpression(literalExpression, this.formatter);
							}
							this.formatter.WriteLine();
							if (this.configuration[Resources2.StringTable.GetString(11435)] == Resources2.StringTable.GetString(12733) && attributeCollection.Count > 0)
							{
								this.WriteCustomAttributes((IEnumerable)attributeCollection, this.formatter);
							}
						}
					}
					// Each override is written as its declaring type in full form, then separator
					// 21322 and the method name with any generic arguments.
					if (value.Overrides.Count != 0)
					{
						for (int j = 0; j < value.Overrides.Count; j++)
						{
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34373));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							this.WriteType(value.Overrides[j].DeclaringType, this.formatter, false, true);
							this.formatter.Write(Resources2.StringTable.GetString(21322));
							this.WriteMethodName(value.Overrides[j], this.formatter);
							this.formatter.WriteLine();
						}
					}
					// The body is written only when its setting is on; WriteMethodBody itself
					// writes nothing for bodies that are not IMethodBody.
					if (this.configuration[Resources2.StringTable.GetString(11551)] == Resources2.StringTable.GetString(12733))
					{
						this.WriteMethodBody(value);
					}
					this.formatter.WriteOutdent();
					this.formatter.Write(Resources2.StringTable.GetString(1313));
					this.formatter.WriteLine();
					this.currentAssembly = assemblyReference;
				}
			}

			/// <summary>
			/// Writes max stack, the locals list, one line per instruction and one line per
			/// exception handler. Renamed locals are kept in localNames so instruction operands
			/// show the same names as the declarations.
			/// </summary>
			private void WriteMethodBody(IMethodDeclaration method)
			{
				IMethodBody methodBody = method.Body as IMethodBody;
				if (methodBody != null)
				{
					// The body is skipped only when MaxStack is zero and there are no
					// instructions; a body with a max stack but no instructions still writes its
					// header, locals and handlers.
					if (methodBody.MaxStack > 0 || methodBody.Instructions.Count > 0)
					{
						this.formatter.WriteKeyword(Resources2.StringTable.GetString(34386));
						this.formatter.Write(Resources2.StringTable.GetString(186));
						this.formatter.Write(methodBody.MaxStack.ToString(CultureInfo.InvariantCulture));
						this.formatter.WriteLine();
						// Maps a local's declaration object to its generated name; only renamed
						// locals are added, and operand lookup falls back to the declared name for
						// the rest.
						Hashtable localNames = new Hashtable();
						IVariableDeclarationCollection localVariables = methodBody.LocalVariables;
						if (localVariables.Count > 0)
						{
							// The init flag keyword follows the locals keyword only when
							// InitializeLocalVariables is set.
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34399));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							if (methodBody.InitializeLocalVariables)
							{
								this.formatter.WriteKeyword(Resources2.StringTable.GetString(34412));
								this.formatter.Write(Resources2.StringTable.GetString(186));
							}
							this.formatter.Write(Resources2.StringTable.GetString(21201));
							this.formatter.WriteLine();
							this.formatter.WriteIndent();
							// Each local is written as its index in brackets, its type with class
							// keyword, an optional pinned marker and its name; locals after the
							// first are preceded by separator 10017 and a line break.
							for (int i = 0; i < localVariables.Count; i++)
							{
								IVariableDeclaration variableDeclaration = localVariables[i];
								if (i != 0)
								{
									this.formatter.Write(Resources2.StringTable.GetString(10017));
									this.formatter.WriteLine();
								}
								this.formatter.Write(Resources2.StringTable.GetString(21303));
								this.formatter.WriteLiteral(i.ToString(CultureInfo.InvariantCulture));
								this.formatter.Write(Resources2.StringTable.GetString(13301));
								this.formatter.Write(Resources2.StringTable.GetString(186));
								this.WriteType(variableDeclaration.VariableType, this.formatter, true);
								if (variableDeclaration.Pinned)
								{
									this.formatter.Write(Resources2.StringTable.GetString(186));
									this.formatter.WriteKeyword(Resources2.StringTable.GetString(31614));
								}
								this.formatter.Write(Resources2.StringTable.GetString(186));
								string text = variableDeclaration.Name;
								// A local is renamed when its name is null, empty, or equal to the
								// name of any earlier local. For example, locals "a", "b", "a"
								// keep the first two names, and the third gets the generated
								// prefix plus 2. The first local is never compared, because there
								// is no earlier local for i = 0.
								for (int j = 0; j <= i; j++)
								{
									if (text == null || text.Length == 0 || (j < i && text.Equals(localVariables[j].Name)))
									{
										text = Resources2.StringTable.GetString(34421) + i.ToString(CultureInfo.InvariantCulture);
										// The loop breaks right after adding, so one index adds at
										// most one entry.
										localNames.Add(variableDeclaration, text);
										break;
									}
								}
								// WriteDeclaration wraps a name that matches one of the five
								// keywords, in any letter case, in the string delimiters.
								this.WriteDeclaration(text, this.formatter);
							}
							this.formatter.Write(Resources2.StringTable.GetString(3103));
							this.formatter.WriteLine();
							this.formatter.WriteOutdent();
						}
						// Each instruction is written inside an IlOffset scope of the delegate
						// writer; the line break after it falls outside that scope.
						foreach (IInstruction instruction in methodBody.Instructions)
						{
							using (this.delegateWriter.IlOffset(instruction.Offset))
							{
								// The line starts with its offset label: prefix 34426, the offset
								// in format 31724 and separator 28417. Integer, ShortInteger and
								// switch operands below use the same prefix and format, so they
								// read like these labels.
								this.formatter.Write(Resources2.StringTable.GetString(34426) + instruction.Offset.ToString(Resources2.StringTable.GetString(31724), CultureInfo.InvariantCulture) + Resources2.StringTable.GetString(28417));
								// The mnemonic is a reference whose description holds the name,
								// the code in the same format in brackets and, when the
								// description table has the name, its description after the
								// separator. Unknown codes use their formatted number as the name.
								string text2 = this.GetOpCodeName(instruction.Code);
								string text3 = text2 + Resources2.StringTable.GetString(1304) + instruction.Code.ToString(Resources2.StringTable.GetString(31724), CultureInfo.InvariantCulture) + Resources2.StringTable.GetString(3103);
								if (IlLanguageWriter.opCodeDescriptions.Contains(text2))
								{
									text3 = text3 + Resources2.StringTable.GetString(28417) + (string)IlLanguageWriter.opCodeDescriptions[text2];
								}
								this.formatter.WriteReference(text2, text3, null);
								// GetOpCodeName has trimmed this code's name, and the writer puts
								// the suffix back here, outside the linked mnemonic.
								if (instruction.Code == 65043)
								{
									this.formatter.Write(Resources2.StringTable.GetString(22080));
								}
								this.formatter.Write(Resources2.StringTable.GetString(186));
								// The operand form is chosen by GetOperandKind; Name2 and
								// Signature have no case here and write nothing after the space.
								switch (this.GetOperandKind(instruction.Code))
								{
									case OperandKind.Integer:
									case OperandKind.ShortInteger:
									{
										// The value must be a boxed int; any other boxed type
										// makes the cast throw. It is written with the label
										// prefix and format, so it matches the offset labels at
										// line starts.
										int num = (int)instruction.Value;
										this.formatter.Write(Resources2.StringTable.GetString(34426) + num.ToString(Resources2.StringTable.GetString(31724), CultureInfo.InvariantCulture));
										break;
									}
									case OperandKind.Literal:
									case OperandKind.Float:
									case OperandKind.Argument:
									case OperandKind.ArgumentIndex:
									case OperandKind.LocalIndex:
										// WriteLiteral chooses the format by the runtime type of
										// the value and applies the configured number format to
										// integers.
										this.WriteLiteral(instruction.Value, this.formatter);
										break;
									case OperandKind.String:
										this.WriteLiteral(instruction.Value, this.formatter);
										break;
									case OperandKind.Variable:
									case OperandKind.Reference:
									{
										// The value is an int index. The six codes listed treat it
										// as an argument number, and all other codes of these
										// kinds treat it as a local number.
										int num2 = (int)instruction.Value;
										if (instruction.Code == 65033 || instruction.Code == 65034 || instruction.Code == 14 || instruction.Code == 15 || instruction.Code == 65035 || instruction.Code == 16)
										{
											// In an instance method argument 0 is written as the
											// number itself. Other numbers are shifted down by
											// one, so operand 2 names Parameters[1], while a
											// static method uses operand 2 as Parameters[2]. A
											// negative result throws IndexOutOfRangeException.
											if (!method.Static && num2 == 0)
											{
												this.formatter.Write(num2.ToString(CultureInfo.InvariantCulture));
											}
											else
											{
												int num3 = num2;
												if (!method.Static)
												{
													num3--;
												}
												if (num3 < 0)
												{
													throw new IndexOutOfRangeException();
												}
												// An index past the parameter list, or a parameter
												// without a name, gets prefix 34431 plus the shifted
												// number: in an instance method with three
												// parameters, operand 4 shifts to 3, which is past
												// the list and becomes prefix 34431 plus 3.
												string text4 = null;
												if (num3 < method.Parameters.Count)
												{
													text4 = method.Parameters[num3].Name;
												}
												if (text4 == null || text4.Length == 0)
												{
													text4 = Resources2.StringTable.GetString(34431) + num3.ToString(CultureInfo.InvariantCulture);
												}
												this.WriteReference(text4, Resources2.StringTable.GetString(34436), null, this.formatter);
											}
										}
										else
										{
											// A local number within the list uses the generated
											// name from localNames when that local was renamed,
											// else its declared name; a number past the list gets
											// prefix 34421 plus the number, the same prefix
											// renamed locals use.
											string text5 = null;
											if (num2 < localVariables.Count)
											{
												IVariableDeclaration variableDeclaration2 = localVariables[num2];
												if (localNames.Contains(variableDeclaration2))
												{
													text5 = (string)localNames[variableDeclaration2];
												}
												else
												{
													text5 = variableDeclaration2.Name;
												}
											}
											else
											{
												text5 = Resources2.StringTable.GetString(34421) + num2.ToString(CultureInfo.InvariantCulture);
											}
											this.WriteReference(text5, Resources2.StringTable.GetString(34449), null, this.formatter);
										}
										break;
									}
									case OperandKind.SwitchTargets:
									{
										this.formatter.Write(Resources2.StringTable.GetString(21201));
										// The value must be an int array of targets, each written
										// with the label prefix and format, separated by entry
										// 25498 and enclosed in brackets; an empty array writes
										// only the brackets.
										int[] array = (int[])instruction.Value;
										for (int k = 0; k < array.Length; k++)
										{
											if (k != 0)
											{
												this.formatter.Write(Resources2.StringTable.GetString(25498));
											}
											this.formatter.Write(Resources2.StringTable.GetString(34426) + array[k].ToString(Resources2.StringTable.GetString(31724), CultureInfo.InvariantCulture));
										}
										this.formatter.Write(Resources2.StringTable.GetString(3103));
										break;
									}
									case OperandKind.Token:
									case OperandKind.Index:
									case OperandKind.Local:
									case OperandKind.Type:
									case OperandKind.Member:
									{
										// The value is tested against each kind in turn without
										// returning early. A null writes only the placeholder, and
										// a value that is none of type, field, method or boxed int
										// zero writes nothing.
										object value = instruction.Value;
										if (value == null)
										{
											this.formatter.Write(Resources2.StringTable.GetString(11352));
										}
										IType type = value as IType;
										if (type != null)
										{
											this.WriteType(type, this.formatter, false);
										}
										IFieldReference fieldReference = value as IFieldReference;
										if (fieldReference != null)
										{
											this.WriteFieldReference(fieldReference, this.formatter);
										}
										IMethodReference methodReference = value as IMethodReference;
										if (methodReference != null)
										{
											this.WriteMethodReference(methodReference, this.formatter);
										}
										// A boxed int 0 is written as literal entry 1856; other
										// integers write nothing here.
										if (value is int && value.Equals(0))
										{
											this.formatter.WriteLiteral(Resources2.StringTable.GetString(1856));
										}
										break;
									}
									// Unknown opcodes reach this case through GetOperandKind and
									// get a fixed comment instead of an operand.
									case OperandKind.Comment:
										this.formatter.Write(Resources2.StringTable.GetString(186));
										this.formatter.WriteComment(Resources2.StringTable.GetString(34470));
										break;
								}
							}
							this.formatter.WriteLine();
						}
						// Each handler line gives the protected range as two labels, start and
						// start plus length: TryOffset 16 with TryLength 32 writes the labels of
						// offsets 16 and 48. The handler range is written the same way from
						// HandlerOffset and HandlerLength.
						foreach (IExceptionHandler exceptionHandler in methodBody.ExceptionHandlers)
						{
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34507));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							this.formatter.Write(Resources2.StringTable.GetString(34426) + exceptionHandler.TryOffset.ToString(Resources2.StringTable.GetString(31724), CultureInfo.InvariantCulture));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(32612));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							this.formatter.Write(Resources2.StringTable.GetString(34426) + (exceptionHandler.TryOffset + exceptionHandler.TryLength).ToString(Resources2.StringTable.GetString(31724), CultureInfo.InvariantCulture));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							// Only catch writes a type, only filter writes the filter label, and
							// finally and fault write just a keyword; a handler type outside these
							// four writes only the two ranges.
							if (exceptionHandler.Type == ExceptionHandlerType.Catch)
							{
								this.formatter.WriteKeyword(Resources2.StringTable.GetString(30304));
								this.formatter.Write(Resources2.StringTable.GetString(186));
								this.WriteType(exceptionHandler.CatchType, this.formatter, false);
							}
							if (exceptionHandler.Type == ExceptionHandlerType.Filter)
							{
								this.formatter.WriteKeyword(Resources2.StringTable.GetString(34516));
								this.formatter.Write(Resources2.StringTable.GetString(186));
								this.formatter.Write(Resources2.StringTable.GetString(34426) + exceptionHandler.FilterOffset.ToString(Resources2.StringTable.GetString(31724), CultureInfo.InvariantCulture));
							}
							if (exceptionHandler.Type == ExceptionHandlerType.Finally)
							{
								this.formatter.WriteKeyword(Resources2.StringTable.GetString(29819));
							}
							if (exceptionHandler.Type == ExceptionHandlerType.Fault)
							{
								this.formatter.WriteKeyword(Resources2.StringTable.GetString(31557));
							}
							this.formatter.Write(Resources2.StringTable.GetString(186));
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(34525));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							this.formatter.Write(Resources2.StringTable.GetString(34426) + exceptionHandler.HandlerOffset.ToString(Resources2.StringTable.GetString(31724), CultureInfo.InvariantCulture));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							this.formatter.WriteKeyword(Resources2.StringTable.GetString(32612));
							this.formatter.Write(Resources2.StringTable.GetString(186));
							this.formatter.Write(Resources2.StringTable.GetString(34426) + (exceptionHandler.HandlerOffset + exceptionHandler.HandlerLength).ToString(Resources2.StringTable.GetString(31724), CultureInfo.InvariantCulture));
							this.formatter.WriteLine();
						}
					}
				}
			}

			/// <summary>
			/// Writes the property header with one of two keywords chosen by HasThis, the type,
			/// name and optional initializer, then a block naming the getter and setter and, when
			/// enabled, the attributes.
			/// </summary>
			public void WritePropertyDeclaration(IPropertyDeclaration value)
			{
				IAssemblyReference assemblyReference = this.currentAssembly;
				this.currentAssembly = MemberNameFormatter.GetAssemblyReference(value.DeclaringType);
				this.formatter.WriteKeyword(Resources2.StringTable.GetString(34538));
				this.formatter.Write(Resources2.StringTable.GetString(186));
				// HasThis selects entry 34551, the same keyword WriteCallingConvention writes when
				// HasThis is set; otherwise entry 28489 is written.
				if (value.HasThis)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(34551));
					this.formatter.Write(Resources2.StringTable.GetString(186));
				}
				else
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(28489));
					this.formatter.Write(Resources2.StringTable.GetString(186));
				}
				if (value.SpecialName)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(33918));
					this.formatter.Write(Resources2.StringTable.GetString(186));
				}
				if (value.SpecialName)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(33935));
					this.formatter.Write(Resources2.StringTable.GetString(186));
				}
				this.WriteType(value.PropertyType, this.formatter, true);
				this.formatter.Write(Resources2.StringTable.GetString(186));
				this.formatter.WriteDeclaration(value.Name, value);
				if (value.Initializer != null)
				{
					this.formatter.Write(Resources2.StringTable.GetString(21244));
					this.WriteExpression(value.Initializer, this.formatter);
				}
				this.formatter.WriteLine();
				this.formatter.Write(Resources2.StringTable.GetString(300));
				this.formatter.WriteLine();
				this.formatter.WriteIndent();
				// Accessors are written as full method references with calling convention, return
				// type, declaring type and parameter types; an absent accessor is skipped.
				if (value.GetMethod != null)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(34564));
					this.formatter.Write(Resources2.StringTable.GetString(186));
					this.WriteMethodReference(value.GetMethod, this.formatter);
					this.formatter.WriteLine();
				}
				if (value.SetMethod != null)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(34573));
					this.formatter.Write(Resources2.StringTable.GetString(186));
					this.WriteMethodReference(value.SetMethod, this.formatter);
					this.formatter.WriteLine();
				}
				if (this.configuration[Resources2.StringTable.GetString(11435)] == Resources2.StringTable.GetString(12733))
				{
					if (value.Attributes.Count != 0)
					{
						this.WriteCustomAttributes(value, this.formatter);
					}
				}
				this.formatter.WriteOutdent();
				this.formatter.Write(Resources2.StringTable.GetString(1313));
				this.formatter.WriteLine();
				this.currentAssembly = assemblyReference;
			}

			/// <summary>
			/// Writes the event header, event type without class keyword, and name, then a block
			/// with the add, remove and invoke method references and, when enabled, the attributes.
			/// </summary>
			public void WriteEventDeclaration(IEventDeclaration value)
			{
				IAssemblyReference assemblyReference = this.currentAssembly;
				this.currentAssembly = MemberNameFormatter.GetAssemblyReference(value.DeclaringType);
				this.formatter.WriteKeyword(Resources2.StringTable.GetString(34582));
				this.formatter.Write(Resources2.StringTable.GetString(186));
				if (value.SpecialName)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(33918));
					this.formatter.Write(Resources2.StringTable.GetString(186));
				}
				if (value.SpecialName)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(33935));
					this.formatter.Write(Resources2.StringTable.GetString(186));
				}
				this.WriteType(value.EventType, this.formatter, false);
				this.formatter.Write(Resources2.StringTable.GetString(186));
				this.formatter.WriteDeclaration(value.Name, value);
				this.formatter.WriteLine();
				this.formatter.Write(Resources2.StringTable.GetString(300));
				this.formatter.WriteLine();
				this.formatter.WriteIndent();
				// Each of the three accessor methods is optional and written only when non-null,
				// in the fixed order add, remove, invoke.
				if (value.AddMethod != null)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(34591));
					this.formatter.Write(Resources2.StringTable.GetString(186));
					this.WriteMethodReference(value.AddMethod, this.formatter);
					this.formatter.WriteLine();
				}
				if (value.RemoveMethod != null)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(34600));
					this.formatter.Write(Resources2.StringTable.GetString(186));
					this.WriteMethodReference(value.RemoveMethod, this.formatter);
					this.formatter.WriteLine();
				}
				if (value.InvokeMethod != null)
				{
					this.formatter.WriteKeyword(Resources2.StringTable.GetString(34613));
					this.formatter.Write(Resources2.StringTable.GetString(186));
					this.WriteMethodReference(value.InvokeMethod, this.formatter);
					this.formatter.WriteLine();
				}
				if (this.configuration[Resources2.StringTable.GetString(11435)] == Resources2.StringTable.GetString(12733))
				{
					if (value.Attributes.Count != 0)
					{
						this.WriteCustomAttributes(value, this.formatter);
					}
				}
				this.formatter.WriteOutdent();
				this.formatter.Write(Resources2.StringTable.GetString(1313));
				this.formatter.WriteLine();
				this.currentAssembly = assemblyReference;
			}

			/// <summary>
			/// Casts the provider's collection to IEnumerable so the call reaches the overload that
			/// filters and writes each attribute.
			/// </summary>
			private void WriteCustomAttributes(ICustomAttributeProvider provider, IFormatter formatter)
			{
				this.WriteCustomAttributes((IEnumerable)provider.Attributes, formatter);
			}

			/// <summary>
			/// Writes every attribute except eight types that the writer shows in other forms. Six
			/// are the types read by GetImplementationFlags, WritePlatformInvoke, WriteTypeLayout,
			/// the two header checks in WriteTypeDeclaration and WriteForwardedTypes, so those do
			/// not also appear as attribute lines. Each check accepts the type from either of the
			/// two assemblies IsType tries.
			/// </summary>
			private void WriteCustomAttributes(IEnumerable attributes, IFormatter formatter)
			{
				foreach (ICustomAttribute customAttribute in attributes)
				{
					IType declaringType = customAttribute.Constructor.DeclaringType;
					if (!IlLanguageWriter.IsType(declaringType, Resources2.StringTable.GetString(25276), Resources2.StringTable.GetString(31930)))
					{
						if (!IlLanguageWriter.IsType(declaringType, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(9812)))
						{
							if (!IlLanguageWriter.IsType(declaringType, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(34622)))
							{
								if (!IlLanguageWriter.IsType(declaringType, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31799)))
								{
									if (!IlLanguageWriter.IsType(declaringType, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(33872)))
									{
										if (!IlLanguageWriter.IsType(declaringType, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31774)))
										{
											if (!IlLanguageWriter.IsType(declaringType, Resources2.StringTable.GetString(25276), Resources2.StringTable.GetString(34651)))
											{
												if (!IlLanguageWriter.IsType(declaringType, Resources2.StringTable.GetString(30767), Resources2.StringTable.GetString(34684)))
												{
													this.WriteCustomAttribute(customAttribute, formatter);
													formatter.WriteLine();
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Writes the attribute keyword and the constructor as a full method reference.
			/// Arguments, if any, follow entry 21244 inside entries 28857 and 21013, separated by
			/// entry 186 and written through WriteExpression, which throws for unsupported kinds.
			/// </summary>
			private void WriteCustomAttribute(ICustomAttribute customAttribute, IFormatter formatter)
			{
				formatter.WriteKeyword(Resources2.StringTable.GetString(34717));
				formatter.Write(Resources2.StringTable.GetString(186));
				this.WriteMethodReference(customAttribute.Constructor, formatter);
				if (customAttribute.Arguments.Count > 0)
				{
					formatter.Write(Resources2.StringTable.GetString(21244));
					formatter.Write(Resources2.StringTable.GetString(28857));
					for (int i = 0; i < customAttribute.Arguments.Count; i++)
					{
						if (i != 0)
						{
							formatter.Write(Resources2.StringTable.GetString(186));
						}
						this.WriteExpression(customAttribute.Arguments[i], formatter);
					}
					formatter.Write(Resources2.StringTable.GetString(21013));
				}
			}

			/// <summary>
			/// Writes a forwarder declaration for each forwarding attribute that has exactly one
			/// argument, a typeof expression naming a type reference owned by an assembly
			/// reference. The target assembly is named inside the forwarder's block as a link to
			/// that reference.
			/// </summary>
			private void WriteForwardedTypes(ICustomAttributeProvider provider, IFormatter formatter)
			{
				foreach (ICustomAttribute customAttribute in provider.Attributes)
				{
					if (IlLanguageWriter.IsType(customAttribute.Constructor.DeclaringType, Resources2.StringTable.GetString(25276), Resources2.StringTable.GetString(34651)))
					{
						if (customAttribute.Arguments.Count == 1)
						{
							// An argument other than a typeof expression, or a typeof naming a
							// type that is not a reference, such as an array, produces no output.
							ITypeOfExpression typeOfExpression = customAttribute.Arguments[0] as ITypeOfExpression;
							if (typeOfExpression != null)
							{
								ITypeReference typeReference = typeOfExpression.Type as ITypeReference;
								if (typeReference != null)
								{
									// currentAssembly is set to the target assembly so that
									// WriteTypeReference sees the reference's owner as current and
									// writes the type without an assembly prefix. The previous
									// scope is restored whether or not the owner was an assembly.
									IAssemblyReference assemblyReference = this.currentAssembly;
									this.currentAssembly = (typeReference.Owner as IAssemblyReference);
									if (this.currentAssembly != null)
									{
										this.formatter.WriteKeyword(Resources2.StringTable.GetString(33854));
										this.formatter.Write(Resources2.StringTable.GetString(186));
										this.formatter.WriteKeyword(Resources2.StringTable.GetString(30367));
										this.formatter.Write(Resources2.StringTable.GetString(186));
										this.formatter.WriteKeyword(Resources2.StringTable.GetString(34730));
										this.formatter.Write(Resources2.StringTable.GetString(186));
										this.WriteTypeReference(typeReference, this.formatter, false);
										this.formatter.WriteLine();
										this.formatter.Write(Resources2.StringTable.GetString(300));
										this.formatter.WriteLine();
										this.formatter.WriteIndent();
										this.formatter.WriteKeyword(Resources2.StringTable.GetString(33567));
										this.formatter.Write(Resources2.StringTable.GetString(186));
										this.formatter.WriteKeyword(Resources2.StringTable.GetString(30367));
										this.formatter.Write(Resources2.StringTable.GetString(186));
										// The assembly name is both the text and the description
										// of the link, with the assembly reference as target.
										this.formatter.WriteReference(this.currentAssembly.Name, this.currentAssembly.Name, this.currentAssembly);
										this.formatter.WriteLine();
										this.formatter.WriteOutdent();
										this.formatter.Write(Resources2.StringTable.GetString(1313));
										this.formatter.WriteLine();
									}
									this.currentAssembly = assemblyReference;
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Writes the bytes inside entries 21201 and 3103, each formatted with format 9043 as a
			/// literal and separated by entry 186; an empty array writes just the two brackets.
			/// </summary>
			private void WriteBytes(byte[] bytes, IFormatter formatter)
			{
				formatter.Write(Resources2.StringTable.GetString(21201));
				for (int i = 0; i < bytes.Length; i++)
				{
					if (i != 0)
					{
						formatter.Write(Resources2.StringTable.GetString(186));
					}
					formatter.WriteLiteral(bytes[i].ToString(Resources2.StringTable.GetString(9043), CultureInfo.InvariantCulture));
				}
				formatter.Write(Resources2.StringTable.GetString(3103));
			}

			/// <summary>
			/// Keyword substitution is on by default. Callers that want full reference forms, such
			/// as base types, interfaces and declaring types, use the four-argument form with
			/// useKeywords false.
			/// </summary>
			private void WriteType(IType type, IFormatter formatter, bool writeClassKeyword)
			{
				this.WriteType(type, formatter, writeClassKeyword, true);
			}

			/// <summary>
			/// Dispatches on the kind of type: references, arrays, pointers, by-ref types, optional
			/// and required modifiers, function pointers, generic parameters and generic arguments;
			/// any other kind throws NotSupportedException. Composite kinds recurse into their
			/// element type through the three-argument overload, which turns keyword substitution
			/// back on for the element.
			/// </summary>
			private void WriteType(IType type, IFormatter formatter, bool writeClassKeyword, bool useKeywords)
			{
				ITypeReference typeReference = type as ITypeReference;
				if (typeReference != null)
				{
					if (useKeywords)
					{
						// A keyword replaces the reference only when the namespace is entry 16598,
						// the name is in typeKeywords and the type comes from one of the two
						// assemblies checked. A same-named type from any other assembly is written
						// in full.
						if (typeReference.Namespace == Resources2.StringTable.GetString(16598))
						{
							if (IlLanguageWriter.typeKeywords.Contains(typeReference.Name))
							{
								if (IlLanguageWriter.IsAssembly(typeReference, Resources2.StringTable.GetString(1467)) || IlLanguageWriter.IsAssembly(typeReference, Resources2.StringTable.GetString(23456)))
								{
									string text = (string)IlLanguageWriter.typeKeywords[typeReference.Name];
									formatter.WriteReference(text, text, typeReference);
									return;
								}
							}
						}
					}
					// With the class keyword requested, value types get entry 34743 and other
					// types entry 28489, the same words WriteGenericConstraint uses for value-type
					// and reference-type constraints.
					if (writeClassKeyword)
					{
						if (typeReference.ValueType)
						{
							formatter.WriteKeyword(Resources2.StringTable.GetString(34743));
							formatter.Write(Resources2.StringTable.GetString(186));
						}
						else
						{
							formatter.WriteKeyword(Resources2.StringTable.GetString(28489));
							formatter.Write(Resources2.StringTable.GetString(186));
						}
					}
					this.WriteTypeReference(typeReference, formatter, true);
					return;
				}
				IArrayType arrayType = type as IArrayType;
				if (arrayType != null)
				{
					// The element is written with the same class keyword choice and its brackets
					// come first, so for an array whose element is itself an array the element's
					// brackets precede the outer ones.
					this.WriteType(arrayType.ElementType, formatter, writeClassKeyword);
					formatter.Write(Resources2.StringTable.GetString(21303));
					// Each dimension writes its bounds only when at least one is set, with -1
					// meaning unset and shown as entry 22080. Bounds 0 and -1 write 0, entry
					// 28964, entry 22080; a dimension with both -1 writes nothing, so two such
					// dimensions give only separator 10017 in the brackets.
					IArrayDimensionCollection dimensions = arrayType.Dimensions;
					for (int i = 0; i < dimensions.Count; i++)
					{
						if (i != 0)
						{
							formatter.Write(Resources2.StringTable.GetString(10017));
						}
						if (dimensions[i].LowerBound != -1 || dimensions[i].UpperBound != -1)
						{
							if (dimensions[i].LowerBound == -1)
							{
								formatter.Write(Resources2.StringTable.GetString(22080));
							}
							else
							{
								formatter.Write(dimensions[i].LowerBound.ToString(CultureInfo.InvariantCulture));
							}
							formatter.Write(Resources2.StringTable.GetString(28964));
							if (dimensions[i].UpperBound == -1)
							{
								formatter.Write(Resources2.StringTable.GetString(22080));
							}
							else
							{
								formatter.Write(dimensions[i].UpperBound.ToString(CultureInfo.InvariantCulture));
							}
						}
					}
					formatter.Write(Resources2.StringTable.GetString(13301));
					return;
				}
				IPointerType pointerType = type as IPointerType;
				if (pointerType != null)
				{
					// Pointer and by-ref types write their element, then a single suffix entry,
					// 18809 or 23219.
					this.WriteType(pointerType.ElementType, formatter, writeClassKeyword);
					formatter.Write(Resources2.StringTable.GetString(18809));
					return;
				}
				IReferenceType referenceType = type as IReferenceType;
				if (referenceType != null)
				{
					this.WriteType(referenceType.ElementType, formatter, writeClassKeyword);
					formatter.Write(Resources2.StringTable.GetString(23219));
					return;
				}
				// Modifiers write the element, then the modifier keyword and the modifier type in
				// brackets, without class keyword.
				IOptionalModifier optionalModifier = type as IOptionalModifier;
				if (optionalModifier != null)
				{
					this.WriteType(optionalModifier.ElementType, formatter, writeClassKeyword);
					formatter.Write(Resources2.StringTable.GetString(186));
					formatter.WriteKeyword(Resources2.StringTable.GetString(28979));
					formatter.Write(Resources2.StringTable.GetString(21201));
					this.WriteType(optionalModifier.Modifier, formatter, false);
					formatter.Write(Resources2.StringTable.GetString(3103));
					return;
				}
				IRequiredModifier requiredModifier = type as IRequiredModifier;
				if (requiredModifier != null)
				{
					this.WriteType(requiredModifier.ElementType, formatter, writeClassKeyword);
					formatter.Write(Resources2.StringTable.GetString(186));
					formatter.WriteKeyword(Resources2.StringTable.GetString(28988));
					formatter.Write(Resources2.StringTable.GetString(21201));
					this.WriteType(requiredModifier.Modifier, formatter, false);
					formatter.Write(Resources2.StringTable.GetString(3103));
					return;
				}
				IFunctionPointer functionPointer = type as IFunctionPointer;
				// A function pointer writes its keyword, calling convention, return type, the
				// pointer suffix and the parameter types in brackets.
				if (functionPointer != null)
				{
					formatter.WriteKeyword(Resources2.StringTable.GetString(28775));
					formatter.Write(Resources2.StringTable.GetString(186));
					this.WriteCallingConvention(functionPointer, formatter);
					this.WriteType(functionPointer.ReturnType.Type, formatter, writeClassKeyword);
					formatter.Write(Resources2.StringTable.GetString(186));
					formatter.Write(Resources2.StringTable.GetString(18809));
					this.WriteParameterTypes(functionPointer, formatter);
					return;
				}
				IGenericParameter genericParameter = type as IGenericParameter;
				if (genericParameter != null)
				{
					// A generic parameter is written by name only; its constraints and variance
					// are written by WriteGenericArguments.
					formatter.Write(genericParameter.Name);
					return;
				}
				// A generic argument is written by owner: a type owner gives prefix 24397 and a
				// method owner prefix 34785, followed by the resolved parameter name for
				// declarations or by the position otherwise. An owner of neither kind that is not
				// null writes nothing.
				IGenericArgument genericArgument = type as IGenericArgument;
				if (genericArgument != null)
				{
					ITypeReference typeReference2 = genericArgument.Owner as ITypeReference;
					if (typeReference2 != null)
					{
						formatter.Write(Resources2.StringTable.GetString(24397));
						ITypeDeclaration typeDeclaration = typeReference2 as ITypeDeclaration;
						if (typeDeclaration != null)
						{
							IGenericParameter genericParameter2 = (IGenericParameter)genericArgument.Resolve();
							formatter.WriteReference(genericParameter2.Name, genericParameter2.Name + Resources2.StringTable.GetString(34756), null);
						}
						else
						{
							formatter.Write(genericArgument.Position.ToString(CultureInfo.InvariantCulture));
						}
					}
					IMethodReference methodReference = genericArgument.Owner as IMethodReference;
					if (methodReference != null)
					{
						formatter.Write(Resources2.StringTable.GetString(34785));
						IMethodDeclaration methodDeclaration = methodReference as IMethodDeclaration;
						if (methodDeclaration != null)
						{
							IGenericParameter genericParameter3 = (IGenericParameter)genericArgument.Resolve();
							if (genericParameter3 != null)
							{
								formatter.WriteReference(genericParameter3.Name, genericParameter3.Name + Resources2.StringTable.GetString(34756), null);
							}
							else
							{
								formatter.WriteComment(Resources2.StringTable.GetString(25503));
							}
						}
						else
						{
							formatter.Write(genericArgument.Position.ToString(CultureInfo.InvariantCulture));
						}
					}
					// With no owner, the type prefix and the position are written, as for a type
					// owner that is not a declaration.
					if (genericArgument.Owner == null)
					{
						formatter.Write(Resources2.StringTable.GetString(24397));
						formatter.Write(genericArgument.Position.ToString(CultureInfo.InvariantCulture));
					}
					return;
				}
				throw new NotSupportedException();
			}

			/// <summary>
			/// Writes field type with class keyword, declaring type, separator 21322 and the field
			/// name linked to the field with description prefix 34790. The declaring type goes
			/// through an as-cast, so it must be an ITypeReference.
			/// </summary>
			private void WriteFieldReference(IFieldReference fieldReference, IFormatter formatter)
			{
				this.WriteType(fieldReference.FieldType, formatter, true);
				formatter.Write(Resources2.StringTable.GetString(186));
				this.WriteTypeReference(fieldReference.DeclaringType as ITypeReference, formatter, true);
				formatter.Write(Resources2.StringTable.GetString(21322));
				formatter.WriteReference(fieldReference.Name, Resources2.StringTable.GetString(34790) + fieldReference.Name, fieldReference);
			}

			/// <summary>
			/// Writes calling convention, return type with class keyword, declaring type in full
			/// form, separator 21322, name and parameter types. Property accessors, event methods,
			/// attribute constructors and method operands of instructions all use this form.
			/// </summary>
			private void WriteMethodReference(IMethodReference methodReference, IFormatter formatter)
			{
				this.WriteCallingConvention(methodReference, formatter);
				this.WriteType(methodReference.ReturnType.Type, formatter, true);
				formatter.Write(Resources2.StringTable.GetString(186));
				this.WriteType(methodReference.DeclaringType, formatter, false, false);
				formatter.Write(Resources2.StringTable.GetString(21322));
				this.WriteMethodName(methodReference, formatter);
				this.WriteParameterTypes(methodReference, formatter);
			}

			/// <summary>
			/// A generic instance links its name to GenericMethod and then lists its own generic
			/// arguments; any other reference links to itself.
			/// </summary>
			private void WriteMethodName(IMethodReference methodReference, IFormatter formatter)
			{
				IMethodReference genericMethod = methodReference.GenericMethod;
				if (genericMethod != null)
				{
					formatter.WriteReference(methodReference.Name, methodReference.Name, genericMethod);
					this.WriteGenericArguments(methodReference, formatter);
					return;
				}
				formatter.WriteReference(methodReference.Name, methodReference.Name, methodReference);
			}

			/// <summary>
			/// Writes the full parameter declarations in brackets separated by entry 25498;
			/// WriteParameterTypes writes only the types, for references.
			/// </summary>
			private void WriteParameters(IParameterDeclarationCollection parameters, IFormatter formatter, ILanguageWriterConfiguration configuration)
			{
				formatter.Write(Resources2.StringTable.GetString(21201));
				for (int i = 0; i < parameters.Count; i++)
				{
					if (i != 0)
					{
						formatter.Write(Resources2.StringTable.GetString(25498));
					}
					this.WriteParameter(parameters[i], formatter, configuration);
				}
				formatter.Write(Resources2.StringTable.GetString(3103));
			}

			/// <summary>
			/// Writes up to three bracketed parameter keywords from pseudo-attributes, one
			/// separator after them if any was written, the type with class keyword, an optional
			/// marshal clause and the name. Two present attributes give two bracketed keywords with
			/// nothing between them.
			/// </summary>
			private void WriteParameter(IParameterDeclaration parameter, IFormatter formatter, ILanguageWriterConfiguration configuration)
			{
				bool flag = false;
				if (this.FindCustomAttribute(parameter, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31195)) != null)
				{
					formatter.Write(Resources2.StringTable.GetString(21303));
					formatter.WriteKeyword(Resources2.StringTable.GetString(29482));
					formatter.Write(Resources2.StringTable.GetString(13301));
					flag = true;
				}
				if (this.FindCustomAttribute(parameter, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(29069)) != null)
				{
					formatter.Write(Resources2.StringTable.GetString(21303));
					formatter.WriteKeyword(Resources2.StringTable.GetString(29086));
					formatter.Write(Resources2.StringTable.GetString(13301));
					flag = true;
				}
				if (this.FindCustomAttribute(parameter, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31170)) != null)
				{
					formatter.Write(Resources2.StringTable.GetString(21303));
					formatter.WriteKeyword(Resources2.StringTable.GetString(34803));
					formatter.Write(Resources2.StringTable.GetString(13301));
					flag = true;
				}
				if (flag)
				{
					formatter.Write(Resources2.StringTable.GetString(186));
				}
				this.WriteType(parameter.ParameterType, formatter, true);
				ICustomAttribute customAttribute = this.FindCustomAttribute(parameter, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(34244));
				if (customAttribute != null)
				{
					formatter.Write(Resources2.StringTable.GetString(186));
					formatter.WriteKeyword(Resources2.StringTable.GetString(34269));
					formatter.Write(Resources2.StringTable.GetString(21201));
					this.WriteNativeType(customAttribute.Arguments[0], customAttribute.Arguments, formatter);
					formatter.Write(Resources2.StringTable.GetString(3103));
				}
				// A null or empty name writes nothing; other names go through WriteDeclaration,
				// which wraps keyword collisions.
				if (parameter.Name != null)
				{
					if (parameter.Name.Length > 0)
					{
						formatter.Write(Resources2.StringTable.GetString(186));
						this.WriteDeclaration(parameter.Name, formatter);
					}
				}
			}

			/// <summary>
			/// Writes entry 34551 when HasThis is set and entry 30530 only when ExplicitThis is set
			/// as well, then one keyword for the calling convention. Default writes no convention
			/// keyword and any unlisted value throws NotSupportedException. The convention keyword
			/// is not followed by a separator.
			/// </summary>
			private void WriteCallingConvention(IMethodSignature signature, IFormatter formatter)
			{
				if (signature.HasThis)
				{
					formatter.WriteKeyword(Resources2.StringTable.GetString(34551));
					formatter.Write(Resources2.StringTable.GetString(186));
					if (signature.ExplicitThis)
					{
						formatter.WriteKeyword(Resources2.StringTable.GetString(30530));
						formatter.Write(Resources2.StringTable.GetString(186));
					}
				}
				switch (signature.CallingConvention)
				{
					case MethodCallingConvention.C:
						formatter.WriteKeyword(Resources2.StringTable.GetString(34808));
						return;
					case MethodCallingConvention.FastCall:
						formatter.WriteKeyword(Resources2.StringTable.GetString(34833));
						return;
					case MethodCallingConvention.StandardCall:
						formatter.WriteKeyword(Resources2.StringTable.GetString(34862));
						return;
					case MethodCallingConvention.ThisCall:
						formatter.WriteKeyword(Resources2.StringTable.GetString(34887));
						return;
					case MethodCallingConvention.VariableArguments:
						formatter.WriteKeyword(Resources2.StringTable.GetString(34916));
						return;
					case MethodCallingConvention.Default:
						return;
					default:
						throw new NotSupportedException();
				}
			}

			/// <summary>
			/// Writes a type reference: the owning type first for nested types, an assembly prefix
			/// when the owning assembly differs from currentAssembly, the namespace-qualified name
			/// with a generic arity suffix for non-nested types, and a link whose description is
			/// the full name when requested.
			/// </summary>
			private void WriteTypeReference(ITypeReference typeReference, IFormatter formatter, bool withDescription)
			{
				bool flag = true;
				ITypeReference ownerType = typeReference.Owner as ITypeReference;
				// A nested type writes its owner recursively, then separator 1485. The owner's
				// call writes any assembly prefix, and this call finds no assembly owner, so the
				// prefix appears once, before the outermost type.
				if (ownerType != null)
				{
					flag = false;
					this.WriteTypeReference(ownerType, formatter, true);
					formatter.Write(Resources2.StringTable.GetString(1485));
				}
				IAssemblyReference assemblyReference = typeReference.Owner as IAssemblyReference;
				IModule module = typeReference.Owner as IModule;
				// A module owner counts as its assembly. The prefix is skipped when either side is
				// unknown, so it is never written while currentAssembly is null.
				if (module != null)
				{
					assemblyReference = module.Assembly;
				}
				if (assemblyReference != null && this.currentAssembly != null && !assemblyReference.Equals(this.currentAssembly))
				{
					formatter.Write(Resources2.StringTable.GetString(21303));
					formatter.WriteReference(assemblyReference.Name, assemblyReference.ToString(), assemblyReference);
					formatter.Write(Resources2.StringTable.GetString(13301));
				}
				string text = typeReference.Namespace;
				string text2 = typeReference.Name;
				// An empty namespace leaves the name alone; otherwise the two are joined by entry
				// 22080. Namespace must not be null.
				if (text.Length != 0)
				{
					text2 = text + Resources2.StringTable.GetString(22080) + text2;
				}
				if (flag)
				{
					// Only a non-nested type with generic arguments gets the arity suffix: a
					// top-level type with two arguments gets entry 31489 and 2 appended.
					if (typeReference.GenericArguments.Count > 0)
					{
						text2 = text2 + Resources2.StringTable.GetString(31489) + typeReference.GenericArguments.Count.ToString(CultureInfo.InvariantCulture);
					}
				}
				// Building the description calls GetTypeFullName, and that happens only when the caller wants
				// a tooltip.
				string text3 = withDescription ? this.GetTypeFullName(typeReference) : string.Empty;
				IType genericType = typeReference.GenericType;
				// A generic instance links to its generic type and lists its arguments after the
				// name; other references link to themselves.
				if (genericType != null && typeReference.GenericArguments.Count > 0)
				{
					formatter.WriteReference(text2, text3, genericType);
					this.WriteGenericArguments(typeReference, formatter);
					return;
				}
				formatter.WriteReference(text2, text3, typeReference);
			}

			/// <summary>
			/// Writes the arguments between entries 23209 and 23214, separated by entry 25498. A
			/// generic parameter first gets its constraints, separated by entry 186 and followed by
			/// it, then its variance marker, then its name through WriteType; a null argument is
			/// written as a placeholder comment.
			/// </summary>
			private void WriteGenericArguments(IGenericArgumentProvider provider, IFormatter formatter)
			{
				ITypeCollection genericArguments = provider.GenericArguments;
				if (genericArguments.Count > 0)
				{
					formatter.Write(Resources2.StringTable.GetString(23209));
					for (int i = 0; i < genericArguments.Count; i++)
					{
						if (i != 0)
						{
							formatter.Write(Resources2.StringTable.GetString(25498));
						}
						IGenericParameter genericParameter = genericArguments[i] as IGenericParameter;
						if (genericParameter != null)
						{
							if (genericParameter.Constraints.Count > 0)
							{
								for (int j = 0; j < genericParameter.Constraints.Count; j++)
								{
									if (j != 0)
									{
										formatter.Write(Resources2.StringTable.GetString(186));
									}
									this.WriteGenericConstraint(genericParameter.Constraints[j], formatter);
								}
								formatter.Write(Resources2.StringTable.GetString(186));
							}
							// Only covariant and contravariant parameters write a marker. A
							// covariant parameter with two constraints writes constraint,
							// separator, constraint, separator, marker, name.
							switch (genericParameter.Variance)
							{
								case GenericParameterVariance.Covariant:
									formatter.Write(Resources2.StringTable.GetString(35930));
									break;
								case GenericParameterVariance.Contravariant:
									formatter.Write(Resources2.StringTable.GetString(35935));
									break;
							}
						}
						IType type = genericArguments[i];
						if (type != null)
						{
							this.WriteType(genericArguments[i], formatter, true);
						}
						else
						{
							formatter.WriteComment(Resources2.StringTable.GetString(25503));
						}
					}
					formatter.Write(Resources2.StringTable.GetString(23214));
				}
			}

			/// <summary>
			/// The three special constraints write a keyword; any other constraint is a type,
			/// written in brackets without class keyword.
			/// </summary>
			private void WriteGenericConstraint(IType constraint, IFormatter formatter)
			{
				IDefaultConstructorConstraint defaultConstructorConstraint = constraint as IDefaultConstructorConstraint;
				if (defaultConstructorConstraint != null)
				{
					formatter.WriteKeyword(Resources2.StringTable.GetString(9699));
					return;
				}
				IReferenceTypeConstraint referenceTypeConstraint = constraint as IReferenceTypeConstraint;
				if (referenceTypeConstraint != null)
				{
					formatter.WriteKeyword(Resources2.StringTable.GetString(28489));
					return;
				}
				IValueTypeConstraint valueTypeConstraint = constraint as IValueTypeConstraint;
				if (valueTypeConstraint != null)
				{
					formatter.WriteKeyword(Resources2.StringTable.GetString(34743));
					return;
				}
				formatter.Write(Resources2.StringTable.GetString(21201));
				this.WriteType(constraint, formatter, false);
				formatter.Write(Resources2.StringTable.GetString(3103));
			}

			/// <summary>
			/// Writes the creation keyword, element type, and the dimension expressions in
			/// brackets. A non-empty initializer is written through the one-argument
			/// WriteExpression, which uses this writer's own formatter.
			/// </summary>
			private void WriteArrayCreateExpression(IArrayCreateExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword(Resources2.StringTable.GetString(29314));
				formatter.Write(Resources2.StringTable.GetString(186));
				this.WriteType(expression.Type, formatter, false);
				formatter.Write(Resources2.StringTable.GetString(21303));
				this.WriteExpressionList(expression.Dimensions, formatter);
				formatter.Write(Resources2.StringTable.GetString(13301));
				IBlockExpression initializer = expression.Initializer;
				if (initializer != null && initializer.Expressions.Count > 0)
				{
					this.WriteExpression(initializer);
				}
			}

			/// <summary>
			/// The expressions are separated by entry 25498 and enclosed in the block delimiters,
			/// with entry 186 on both sides of each delimiter.
			/// </summary>
			private void WriteBlockExpression(IBlockExpression expression, IFormatter formatter)
			{
				formatter.Write(Resources2.StringTable.GetString(186));
				formatter.Write(Resources2.StringTable.GetString(300));
				formatter.Write(Resources2.StringTable.GetString(186));
				this.WriteExpressionList(expression.Expressions, formatter);
				formatter.Write(Resources2.StringTable.GetString(186));
				formatter.Write(Resources2.StringTable.GetString(1313));
			}

			/// <summary>
			/// The snippet text is written verbatim as a comment.
			/// </summary>
			private void WriteSnippetExpression(ISnippetExpression expression, IFormatter formatter)
			{
				formatter.WriteComment(expression.Value);
			}

			/// <summary>
			/// Writes a type keyword for the literal's runtime type when that type is in namespace
			/// entry 16598 and has a table entry, then the value in brackets. A null value writes
			/// no keyword, and WriteLiteral writes the null placeholder inside the brackets.
			/// </summary>
			private void WriteLiteralExpression(ILiteralExpression expression, IFormatter formatter)
			{
				if (expression != null && expression.Value != null)
				{
					Type type = expression.Value.GetType();
					if (type.Namespace == Resources2.StringTable.GetString(16598) && IlLanguageWriter.typeKeywords.Contains(type.Name))
					{
						string value = (string)IlLanguageWriter.typeKeywords[type.Name];
						formatter.WriteReference(value, type.FullName, null);
					}
				}
				formatter.Write(Resources2.StringTable.GetString(21201));
				this.WriteLiteral(expression.Value, formatter);
				formatter.Write(Resources2.StringTable.GetString(3103));
			}

			/// <summary>
			/// Chooses the output by the value's runtime type: characters and strings are escaped
			/// by QuoteString and enclosed in entry 22085, integers go through WriteInteger,
			/// floating types and decimal use invariant formatting, booleans use two table entries
			/// and byte arrays use WriteBytes. Any other type throws ArgumentException naming the
			/// type.
			/// </summary>
			private void WriteLiteral(object value, IFormatter formatter)
			{
				if (value == null)
				{
					formatter.WriteLiteral(Resources2.StringTable.GetString(35940));
					return;
				}
				if (value is char)
				{
					char[] chars = new char[]
					{
						(char)value
					};
					// A single char is turned into a one-character string so it shares the
					// escaping rules of strings.
					string text = new string(chars);
					text = this.QuoteString(text);
					formatter.WriteLiteral(Resources2.StringTable.GetString(22085) + text + Resources2.StringTable.GetString(22085));
					return;
				}
				if (value is string)
				{
					string text2 = this.QuoteString((string)value);
					formatter.WriteLiteral(Resources2.StringTable.GetString(22085) + text2 + Resources2.StringTable.GetString(22085));
					return;
				}
				if (value is byte)
				{
					this.WriteInteger((byte)value, formatter);
					return;
				}
				if (value is sbyte)
				{
					this.WriteInteger((sbyte)value, formatter);
					return;
				}
				if (value is short)
				{
					this.WriteInteger((short)value, formatter);
					return;
				}
				if (value is ushort)
				{
					this.WriteInteger((ushort)value, formatter);
					return;
				}
				if (value is int)
				{
					this.WriteInteger((int)value, formatter);
					return;
				}
				if (value is uint)
				{
					this.WriteInteger((uint)value, formatter);
					return;
				}
				if (value is long)
				{
					this.WriteInteger((long)value, formatter);
					return;
				}
				if (value is ulong)
				{
					this.WriteInteger((ulong)value, formatter);
					return;
				}
				if (value is float)
				{
					float num = (float)value;
					formatter.WriteLiteral(num.ToString(CultureInfo.InvariantCulture));
					return;
				}
				// Double uses format 29642, while float and decimal use their default invariant
				// text.
				if (value is double)
				{
					double num2 = (double)value;
					formatter.WriteLiteral(num2.ToString(Resources2.StringTable.GetString(29642), CultureInfo.InvariantCulture));
					return;
				}
				if (value is decimal)
				{
					decimal num3 = (decimal)value;
					formatter.WriteLiteral(num3.ToString(CultureInfo.InvariantCulture));
					return;
				}
				if (value is bool)
				{
					formatter.WriteLiteral((bool)value ? Resources2.StringTable.GetString(12733) : Resources2.StringTable.GetString(11426));
					return;
				}
				if (value is byte[])
				{
					byte[] bytes = (byte[])value;
					this.WriteBytes(bytes, formatter);
					return;
				}
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resources2.StringTable.GetString(35953), new object[]
				{
					value.GetType().Name
				}), Resources2.StringTable.GetString(21607));
			}

			/// <summary>
			/// The value must also be IFormattable, which every integer type WriteLiteral passes
			/// is. GetNumberFormat resolves Default to one of the other two values, so the default
			/// branch is not taken.
			/// </summary>
			private void WriteInteger(IConvertible value, IFormatter formatter)
			{
				IFormattable formattable = (IFormattable)value;
				IlLanguageWriter.NumberFormat format = this.GetNumberFormat(value);
				switch (format)
				{
					default:
						return;
					case IlLanguageWriter.NumberFormat.Decimal:
						formatter.WriteLiteral(formattable.ToString(null, CultureInfo.InvariantCulture));
						return;
					case IlLanguageWriter.NumberFormat.Hex:
						// Hex output is prefix 29647 followed by the value in format 1081; the
						// same prefix precedes the assembly hash algorithm.
						formatter.WriteLiteral(Resources2.StringTable.GetString(29647) + formattable.ToString(Resources2.StringTable.GetString(1081), CultureInfo.InvariantCulture));
						return;
				}
			}

			/// <summary>
			/// With Hex or Decimal configured, that choice is used for every value. Under Default,
			/// values below 16 are decimal, as are multiples of 10 below 1000, and everything else
			/// is hex: 7 and 200 are decimal, 255 and 1000 are hex, and a negative value such as -5
			/// is decimal because it is below 16.
			/// </summary>
			private IlLanguageWriter.NumberFormat GetNumberFormat(IConvertible value)
			{
				IlLanguageWriter.NumberFormat format = this.numberFormat;
				if (format == IlLanguageWriter.NumberFormat.Default)
				{
					// A ulong is cast rather than passed to ToInt64, which throws
					// OverflowException for values above long.MaxValue.
					long num = (value is ulong) ? ((long)((ulong)value)) : value.ToInt64(CultureInfo.InvariantCulture);
					if (num < 16L)
					{
						return IlLanguageWriter.NumberFormat.Decimal;
					}
					if (num % 10L == 0L && num < 1000L)
					{
						return IlLanguageWriter.NumberFormat.Decimal;
					}
					return IlLanguageWriter.NumberFormat.Hex;
				}
				return format;
			}

			/// <summary>
			/// Writes the member name, separator 23827 and the value; the separator is the same
			/// entry that splits the opcode description resource.
			/// </summary>
			private void WriteMemberInitializerExpression(IMemberInitializerExpression expression, IFormatter formatter)
			{
				formatter.Write(expression.Member.Name);
				formatter.Write(Resources2.StringTable.GetString(23827));
				this.WriteExpression(expression.Value, formatter);
			}

			/// <summary>
			/// Only the inner expression is written; the target type of the cast does not appear.
			/// </summary>
			private void WriteCastExpression(ICastExpression expression, IFormatter formatter)
			{
				this.WriteExpression(expression.Expression, formatter);
			}

			/// <summary>
			/// Writes entry 22051, the first of the five wrapped keywords, then the type in
			/// brackets without class keyword.
			/// </summary>
			private void WriteTypeOfExpression(ITypeOfExpression expression, IFormatter formatter)
			{
				formatter.Write(Resources2.StringTable.GetString(22051));
				formatter.Write(Resources2.StringTable.GetString(21201));
				this.WriteType(expression.Type, formatter, false);
				formatter.Write(Resources2.StringTable.GetString(3103));
			}

			private void WriteExpressionList(IExpressionCollection expressions, IFormatter formatter)
			{
				for (int i = 0; i < expressions.Count; i++)
				{
					if (i != 0)
					{
						formatter.Write(Resources2.StringTable.GetString(25498));
					}
					this.WriteExpression(expressions[i], formatter);
				}
			}

			/// <summary>
			/// Statements produce no output; this writer handles declarations, expressions and
			/// method bodies only.
			/// </summary>
			public void WriteStatement(IStatement value)
			{
			}

			/// <summary>
			/// Public entry point that writes to the writer's own formatter.
			/// </summary>
			public void WriteExpression(IExpression value)
			{
				this.WriteExpression(value, this.formatter);
			}

			/// <summary>
			/// Dispatches on expression kind in a fixed order, first match winning: literal,
			/// typeof, member initializer, type reference, field reference, array creation, block,
			/// cast and snippet. Any other kind throws ArgumentException naming its type.
			/// </summary>
			private void WriteExpression(IExpression value, IFormatter formatter)
			{
				if (value is ILiteralExpression)
				{
					this.WriteLiteralExpression(value as ILiteralExpression, formatter);
					return;
				}
				if (value is ITypeOfExpression)
				{
					this.WriteTypeOfExpression(value as ITypeOfExpression, formatter);
					return;
				}
				if (value is IMemberInitializerExpression)
				{
					this.WriteMemberInitializerExpression(value as IMemberInitializerExpression, formatter);
					return;
				}
				if (value is ITypeReferenceExpression)
				{
					this.WriteTypeReferenceExpression(value as ITypeReferenceExpression, formatter);
					return;
				}
				if (value is IFieldReferenceExpression)
				{
					this.WriteFieldReferenceExpression(value as IFieldReferenceExpression, formatter);
					return;
				}
				if (value is IArrayCreateExpression)
				{
					this.WriteArrayCreateExpression(value as IArrayCreateExpression, formatter);
					return;
				}
				if (value is IBlockExpression)
				{
					this.WriteBlockExpression(value as IBlockExpression, formatter);
					return;
				}
				if (value is ICastExpression)
				{
					this.WriteCastExpression(value as ICastExpression, formatter);
					return;
				}
				if (value is ISnippetExpression)
				{
					this.WriteSnippetExpression(value as ISnippetExpression, formatter);
					return;
				}
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resources2.StringTable.GetString(32186), new object[]
				{
					value.GetType().Name
				}), Resources2.StringTable.GetString(21184));
			}

			/// <summary>
			/// Escapes one character at a time: the null character, bell, backspace, tab, line
			/// feed, vertical tab, form feed, carriage return, double quote, apostrophe and
			/// backslash each get a fixed escape. Other characters from 32 to 126 are copied, codes
			/// above 126 get prefix 31719 and the code in format 31724, and remaining control codes
			/// get prefix 31729 and format 23195. 'A' is copied, 233 and 127 take the first numeric
			/// form, 1 takes the second. Each half of a surrogate pair is escaped on its own.
			/// </summary>
			private string QuoteString(string value)
			{
				string result;
				using (StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture))
				{
					for (int i = 0; i < value.Length; i++)
					{
						char character = value[i];
						char c = character;
						if (c <= '\r')
						{
							if (c <= '\b')
							{
								if (c != '\0')
								{
									if (c == '\a')
									{
										stringWriter.Write(Resources2.StringTable.GetString(31689));
										continue;
									}
									if (c == '\b')
									{
										stringWriter.Write(Resources2.StringTable.GetString(31694));
										continue;
									}
								}
								else
								{
									stringWriter.Write(Resources2.StringTable.GetString(31704));
									continue;
								}
							}
							else
							{
								if (c == '\t')
								{
									stringWriter.Write(Resources2.StringTable.GetString(31669));
									continue;
								}
								if (c == '\n')
								{
									stringWriter.Write(Resources2.StringTable.GetString(31679));
									continue;
								}
								if (c == '\v')
								{
									stringWriter.Write(Resources2.StringTable.GetString(31684));
									continue;
								}
								if (c == '\f')
								{
									stringWriter.Write(Resources2.StringTable.GetString(31699));
									continue;
								}
								if (c == '\r')
								{
									stringWriter.Write(Resources2.StringTable.GetString(31674));
									continue;
								}
							}
						}
						else
						{
							if (c == '"')
							{
								stringWriter.Write(Resources2.StringTable.GetString(31709));
								continue;
							}
							if (c == '\'')
							{
								stringWriter.Write(Resources2.StringTable.GetString(31714));
								continue;
							}
							if (c == '\\')
							{
								stringWriter.Write(Resources2.StringTable.GetString(31659));
								continue;
							}
						}
						// Characters with a fixed escape continued the loop above; those reaching
						// here matched none of them, including control codes 1 to 6 and 14 to 31.
						ushort num = (ushort)character;
						if (num > 126)
						{
							stringWriter.Write(Resources2.StringTable.GetString(31719) + num.ToString(Resources2.StringTable.GetString(31724), CultureInfo.InvariantCulture));
						}
						else
						{
							if (num >= 32)
							{
								stringWriter.Write(character);
								continue;
							}
							stringWriter.Write(Resources2.StringTable.GetString(31729) + num.ToString(Resources2.StringTable.GetString(23195), CultureInfo.InvariantCulture));
						}
					}
					result = stringWriter.ToString();
				}
				return result;
			}

			/// <summary>
			/// True when the type is the named type defined in either of two assemblies, entries
			/// 1467 and 23456, tried in that order.
			/// </summary>
			private static bool IsType(IType type, string typeNamespace, string typeName)
			{
				return IlLanguageWriter.IsType(type, typeNamespace, typeName, Resources2.StringTable.GetString(1467)) || IlLanguageWriter.IsType(type, typeNamespace, typeName, Resources2.StringTable.GetString(23456));
			}

			/// <summary>
			/// Matches name, then namespace, then the defining assembly's name, all by exact
			/// ordinal string comparison. Required and optional modifiers are looked through to
			/// their element type; any other non-reference kind, such as an array, is never a
			/// match.
			/// </summary>
			private static bool IsType(IType type, string typeNamespace, string typeName, string assemblyName)
			{
				ITypeReference typeReference = type as ITypeReference;
				if (typeReference != null)
				{
					if (typeReference.Name == typeName)
					{
						if (typeReference.Namespace == typeNamespace)
						{
							return IlLanguageWriter.IsAssembly(typeReference, assemblyName);
						}
					}
					return false;
				}
				IRequiredModifier requiredModifier = type as IRequiredModifier;
				if (requiredModifier != null)
				{
					return IlLanguageWriter.IsType(requiredModifier.ElementType, typeNamespace, typeName);
				}
				IOptionalModifier optionalModifier = type as IOptionalModifier;
				return optionalModifier != null && IlLanguageWriter.IsType(optionalModifier.ElementType, typeNamespace, typeName);
			}

			/// <summary>
			/// Compares, case-sensitively, the name of the assembly MemberNameFormatter reports for
			/// the reference.
			/// </summary>
			private static bool IsAssembly(ITypeReference typeReference, string assemblyName)
			{
				return MemberNameFormatter.GetAssemblyReference(typeReference).Name == assemblyName;
			}

			/// <summary>
			/// Searches the whole attribute list for the first assembly before trying the second,
			/// so a match from entry 1467 wins even when a match from entry 23456 comes earlier in
			/// the list.
			/// </summary>
			private ICustomAttribute FindCustomAttribute(ICustomAttributeProvider provider, string typeNamespace, string typeName)
			{
				ICustomAttribute customAttribute = this.FindCustomAttribute(provider, typeNamespace, typeName, Resources2.StringTable.GetString(1467));
				if (customAttribute == null)
				{
					customAttribute = this.FindCustomAttribute(provider, typeNamespace, typeName, Resources2.StringTable.GetString(23456));
				}
				return customAttribute;
			}

			/// <summary>
			/// Returns the first attribute in list order whose constructor's declaring type
			/// matches, or null when none does.
			/// </summary>
			private ICustomAttribute FindCustomAttribute(ICustomAttributeProvider provider, string typeNamespace, string typeName, string assemblyName)
			{
				foreach (ICustomAttribute customAttribute in provider.Attributes)
				{
					if (IlLanguageWriter.IsType(customAttribute.Constructor.DeclaringType, typeNamespace, typeName, assemblyName))
					{
						return customAttribute;
					}
				}
				return null;
			}

			/// <summary>
			/// Looks for this one attribute in the single assembly passed explicitly, not through
			/// the two-assembly search. An attribute with exactly one argument yields it when it is
			/// a literal; any other shape, or no attribute, yields null.
			/// </summary>
			private ILiteralExpression GetDefaultValue(IParameterDeclaration parameter)
			{
				ICustomAttribute customAttribute = this.FindCustomAttribute(parameter, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(29114), Resources2.StringTable.GetString(16598));
				if (customAttribute != null && customAttribute.Arguments.Count == 1)
				{
					return (customAttribute.Arguments[0] as ILiteralExpression);
				}
				return null;
			}

			/// <summary>
			/// The name is compared in lower case with the invariant culture, so a name matching
			/// one of the five keywords in any letter case is wrapped in entry 22085 on both sides.
			/// The name must not be null.
			/// </summary>
			private void WriteDeclaration(string name, IFormatter formatter)
			{
				if (Array.IndexOf(this.keywords, name.ToLower(CultureInfo.InvariantCulture)) != -1)
				{
					formatter.Write(Resources2.StringTable.GetString(22085));
					formatter.WriteDeclaration(name);
					formatter.Write(Resources2.StringTable.GetString(22085));
					return;
				}
				formatter.WriteDeclaration(name);
			}

			/// <summary>
			/// Same keyword wrapping as WriteDeclaration, applied to a reference link; used for
			/// argument and local names in instruction operands.
			/// </summary>
			private void WriteReference(string name, string description, object target, IFormatter formatter)
			{
				if (Array.IndexOf(this.keywords, name.ToLower(CultureInfo.InvariantCulture)) != -1)
				{
					formatter.Write(Resources2.StringTable.GetString(22085));
					formatter.WriteReference(name, description, target);
					formatter.Write(Resources2.StringTable.GetString(22085));
					return;
				}
				formatter.WriteReference(name, description, target);
			}

			/// <summary>
			/// Every opcode of the instruction set keyed by its code: one-byte opcodes by their
			/// byte, two-byte ones by 0xFE00 plus the second byte.
			/// </summary>
			private static readonly Hashtable opCodes = IlLanguageWriter.CreateOpCodeTable();

			/// <summary>
			/// Reads every public static OpCode field. Casting the short Value through ushort is
			/// what turns a negative two-byte value into its unsigned key; a cast straight to int
			/// would keep it negative and miss the instruction codes. A later field with the same
			/// value replaces an earlier one.
			/// </summary>
			private static Hashtable CreateOpCodeTable()
			{
				Hashtable table = new Hashtable();
				foreach (FieldInfo field in typeof(System.Reflection.Emit.OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
				{
					System.Reflection.Emit.OpCode opCode = (System.Reflection.Emit.OpCode)field.GetValue(null);
					table[(int)(ushort)opCode.Value] = opCode;
				}
				return table;
			}

			/// <summary>
			/// The mnemonic of an opcode. The volatile prefix is given without its trailing dot,
			/// which the body writer adds itself; an unknown code is given as its number.
			/// </summary>
			private string GetOpCodeName(int code)
			{
				// Unknown codes are formatted with the same format string as instruction offsets.
				if (!IlLanguageWriter.opCodes.Contains(code))
				{
					return code.ToString(Resources2.StringTable.GetString(31724), CultureInfo.InvariantCulture);
				}
				string name = ((System.Reflection.Emit.OpCode)IlLanguageWriter.opCodes[code]).Name;
				return (code == 65043) ? name.TrimEnd('.') : name;
			}

			/// <summary>
			/// The operand kind of an opcode; OperandKind follows the numbering of the instruction
			/// set's operand types. An unknown code gets a comment in place of its operand.
			/// </summary>
			private OperandKind GetOperandKind(int code)
			{
				// The cast relies on the two enums sharing numbers; OperandKind.Comment covers
				// codes missing from the table.
				if (!IlLanguageWriter.opCodes.Contains(code))
				{
					return OperandKind.Comment;
				}
				return (OperandKind)(int)((System.Reflection.Emit.OpCode)IlLanguageWriter.opCodes[code]).OperandType;
			}

			/// <summary>
			/// The parameter types of a method signature or function pointer, in the list brackets.
			/// </summary>
			private void WriteParameterTypes(IMethodSignature signature, IFormatter formatter)
			{
				// Each parameter type is written with the class keyword; names, marshal clauses
				// and parameter keywords are left out.
				formatter.Write(Resources2.StringTable.GetString(21201));
				for (int i = 0; i < signature.Parameters.Count; i++)
				{
					if (i != 0)
					{
						formatter.Write(Resources2.StringTable.GetString(25498));
					}
					this.WriteType(signature.Parameters[i].ParameterType, formatter, true);
				}
				formatter.Write(Resources2.StringTable.GetString(3103));
			}

			/// <summary>
			/// Layout and string format of a type, from its layout pseudo-attribute: the layout kind
			/// is the first argument, the char set a named one. A type without it is auto ansi.
			/// </summary>
			private void WriteTypeLayout(ITypeDeclaration value, IFormatter formatter)
			{
				string layout = "auto";
				string charSet = "ansi";
				ICustomAttribute customAttribute = this.FindCustomAttribute(value, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31799));
				if (customAttribute != null)
				{
					// An unnamed argument is taken as the layout kind, and only a field reference
					// whose name matches one of two entries changes it to sequential or explicit;
					// other arguments, including plain numbers, leave auto. The named argument
					// entry 34997 is matched the same way for unicode or autochar.
					foreach (IExpression argument in customAttribute.Arguments)
					{
						IMemberInitializerExpression initializer = argument as IMemberInitializerExpression;
						if (initializer == null)
						{
							string name = IlLanguageWriter.GetFieldName(argument);
							layout = (name == Resources2.StringTable.GetString(31828)) ? "sequential" : ((name == Resources2.StringTable.GetString(27943)) ? "explicit" : layout);
						}
						else if (initializer.Member.Name == Resources2.StringTable.GetString(34997))
						{
							string name = IlLanguageWriter.GetFieldName(initializer.Value);
							charSet = (name == Resources2.StringTable.GetString(36015)) ? "unicode" : ((name == Resources2.StringTable.GetString(23870)) ? "autochar" : charSet);
						}
					}
				}
				formatter.WriteKeyword(layout);
				formatter.Write(Resources2.StringTable.GetString(186));
				formatter.WriteKeyword(charSet);
				formatter.Write(Resources2.StringTable.GetString(186));
			}

			/// <summary>
			/// Gives the referenced field's name for a field reference expression and null for
			/// anything else.
			/// </summary>
			private static string GetFieldName(IExpression value)
			{
				IFieldReferenceExpression fieldReferenceExpression = value as IFieldReferenceExpression;
				return (fieldReferenceExpression != null) ? fieldReferenceExpression.Field.Name : null;
			}

			/// <summary>
			/// The platform-invoke clause of a method with the import pseudo-attribute: the library
			/// and, when it is named, the entry point.
			/// </summary>
			private void WritePlatformInvoke(IMethodDeclaration value, IFormatter formatter)
			{
				ICustomAttribute customAttribute = this.FindCustomAttribute(value, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(9812));
				// Nothing is written without at least one argument. The library is written only
				// when the first argument is a literal, and each named argument matching entry
				// 34946 with a literal value adds an as clause; the clause ends with its bracket
				// and a separator.
				if (customAttribute != null && customAttribute.Arguments.Count > 0)
				{
					formatter.WriteKeyword("pinvokeimpl");
					formatter.Write(Resources2.StringTable.GetString(21201));
					ILiteralExpression library = customAttribute.Arguments[0] as ILiteralExpression;
					if (library != null)
					{
						this.WriteLiteral(library.Value, formatter);
					}
					foreach (IExpression argument in customAttribute.Arguments)
					{
						IMemberInitializerExpression initializer = argument as IMemberInitializerExpression;
						if (initializer != null && initializer.Member.Name == Resources2.StringTable.GetString(34946) && initializer.Value is ILiteralExpression)
						{
							formatter.Write(Resources2.StringTable.GetString(186));
							formatter.WriteKeyword("as");
							formatter.Write(Resources2.StringTable.GetString(186));
							this.WriteLiteral(((ILiteralExpression)initializer.Value).Value, formatter);
						}
					}
					formatter.Write(Resources2.StringTable.GetString(3103));
					formatter.Write(Resources2.StringTable.GetString(186));
				}
			}

			/// <summary>
			/// The implementation flags of a method, from the literal argument of its
			/// implementation pseudo-attribute; 0 (cil managed) without one.
			/// </summary>
			private int GetImplementationFlags(IMethodDeclaration value)
			{
				// Flags come from a literal first argument converted with Convert.ToInt32; a
				// missing attribute, no arguments or a non-literal first argument give 0.
				ICustomAttribute customAttribute = this.FindCustomAttribute(value, Resources2.StringTable.GetString(25276), Resources2.StringTable.GetString(31930));
				if (customAttribute != null && customAttribute.Arguments.Count > 0 && customAttribute.Arguments[0] is ILiteralExpression)
				{
					return Convert.ToInt32(((ILiteralExpression)customAttribute.Arguments[0]).Value, CultureInfo.InvariantCulture);
				}
				return 0;
			}

			/// <summary>
			/// The code type of a method body: cil, native, optil or runtime.
			/// </summary>
			private void WriteCodeType(IMethodDeclaration value, IFormatter formatter)
			{
				formatter.Write(Resources2.StringTable.GetString(186));
				// The low two bits index the four names: flags 0x83 have low bits 3 and give
				// runtime, flags 0 give cil.
				formatter.WriteKeyword(new string[] { "cil", "native", "optil", "runtime" }[this.GetImplementationFlags(value) & 3]);
			}

			/// <summary>
			/// Managed or unmanaged, then the keywords of the other implementation flags.
			/// </summary>
			private void WriteManagedFlags(IMethodDeclaration value, IFormatter formatter)
			{
				// Bit 4 picks unmanaged over managed; then each flag in the table adds its keyword
				// in table order, not bit order. Flags 0x88 write managed, preservesig,
				// noinlining; bits outside the table, such as 0x200, write nothing.
				int flags = this.GetImplementationFlags(value);
				formatter.Write(Resources2.StringTable.GetString(186));
				formatter.WriteKeyword(((flags & 4) != 0) ? "unmanaged" : "managed");
				int[] values = new int[] { 0x10, 0x80, 0x1000, 0x20, 0x08, 0x40, 0x100 };
				string[] names = new string[] { "forwardref", "preservesig", "internalcall", "synchronized", "noinlining", "nooptimization", "aggressiveinlining" };
				for (int i = 0; i < values.Length; i++)
				{
					if ((flags & values[i]) != 0)
					{
						formatter.Write(Resources2.StringTable.GetString(186));
						formatter.WriteKeyword(names[i]);
					}
				}
			}

			/// <summary>
			/// The native type of a marshalling pseudo-attribute: its first argument, a number or
			/// an enum member, then a fixed size when one is given.
			/// </summary>
			private void WriteNativeType(IExpression value, IExpressionCollection arguments, IFormatter formatter)
			{
				// A literal first argument is converted to int and written as its keyword when the
				// table has it, else as a number, so 999 is written as 999. A field reference
				// writes the field name as keyword; any other expression writes no type.
				ILiteralExpression literalExpression = value as ILiteralExpression;
				if (literalExpression != null)
				{
					int type = Convert.ToInt32(literalExpression.Value, CultureInfo.InvariantCulture);
					if (IlLanguageWriter.unmanagedTypeNames.Contains(type))
					{
						formatter.WriteKeyword((string)IlLanguageWriter.unmanagedTypeNames[type]);
					}
					else
					{
						formatter.WriteLiteral(type.ToString(CultureInfo.InvariantCulture));
					}
				}
				else if (IlLanguageWriter.GetFieldName(value) != null)
				{
					formatter.WriteKeyword(IlLanguageWriter.GetFieldName(value));
				}
				// Every named argument matching entry 35368 with a literal value adds a size in
				// brackets after the type, written through WriteLiteral.
				foreach (IExpression argument in arguments)
				{
					IMemberInitializerExpression initializer = argument as IMemberInitializerExpression;
					if (initializer != null && initializer.Member.Name == Resources2.StringTable.GetString(35368) && initializer.Value is ILiteralExpression)
					{
						formatter.Write(Resources2.StringTable.GetString(186));
						formatter.Write(Resources2.StringTable.GetString(21303));
						this.WriteLiteral(((ILiteralExpression)initializer.Value).Value, formatter);
						formatter.Write(Resources2.StringTable.GetString(13301));
					}
				}
			}

			/// <summary>
			/// The attributes left for the custom attribute listing of a field or parameter: those
			/// written as marshal clauses, parameter keywords or default values are taken out.
			/// </summary>
			private ICollection GetListedAttributes(ICustomAttributeCollection attributes)
			{
				// Keeps attribute order and drops the marshalling attribute, the three parameter
				// keyword attributes WriteParameter reads, and the attribute GetDefaultValue
				// reads, matched with the same single assembly name.
				ArrayList list = new ArrayList();
				foreach (ICustomAttribute customAttribute in attributes)
				{
					IType type = customAttribute.Constructor.DeclaringType;
					if (!IlLanguageWriter.IsType(type, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(34244)) && !IlLanguageWriter.IsType(type, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31195)) && !IlLanguageWriter.IsType(type, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(29069)) && !IlLanguageWriter.IsType(type, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(31170)) && !IlLanguageWriter.IsType(type, Resources2.StringTable.GetString(9771), Resources2.StringTable.GetString(29114), Resources2.StringTable.GetString(16598)))
					{
						list.Add(customAttribute);
					}
				}
				return list;
			}

			private string GetTypeFullName(ITypeReference typeReference)
			{
				return MemberNameFormatter.GetFullName(typeReference);
			}

			private void WriteTypeReferenceExpression(ITypeReferenceExpression expression, IFormatter formatter)
			{
				// Writes the type in full reference form, without class keyword or type keyword
				// substitution.
				this.WriteType(expression.Type, formatter, false, false);
			}

			/// <summary>
			/// A field reference in an attribute argument or initializer: its target, or else its
			/// declaring type, then the field name.
			/// </summary>
			private void WriteFieldReferenceExpression(IFieldReferenceExpression expression, IFormatter formatter)
			{
				// A target expression takes precedence; a reference without one is qualified by
				// its declaring type in full form.
				if (expression.Target != null)
				{
					this.WriteExpression(expression.Target, formatter);
				}
				else
				{
					this.WriteType(expression.Field.DeclaringType, formatter, false, false);
				}
				formatter.Write(Resources2.StringTable.GetString(21322));
				formatter.WriteReference(expression.Field.Name, Resources2.StringTable.GetString(34790) + expression.Field.Name, expression.Field);
			}

			/// <summary>
			/// Plain-text IFormatter that appends to an invariant StringWriter; ToString returns
			/// everything written so far. Keywords, literals and comments are written like plain
			/// text, their color values and reference descriptions and targets are dropped, and
			/// WriteProperty does nothing.
			/// </summary>
			internal sealed class TextFormatter : IFormatter
			{
				private StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);

				/// <summary>
				/// Indent depth in units of entry 25424; WriteIndent and WriteOutdent only change
				/// this counter, and a negative depth writes no indent.
				/// </summary>
				private int indent = 0;

				/// <summary>
				/// Set by WriteLine and cleared once the indent is written, so the indent is
				/// applied by the first write on each line. It starts false, so the first line is
				/// never indented, and a depth change made after WriteLine but before the next
				/// write still applies to that line.
				/// </summary>
				private bool newLine;

				public TextFormatter()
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
					this.newLine = true;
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
				/// WriteLine, WriteIndent twice and then Write of a name produce two indent units
				/// before the name; a later write on the same line adds none.
				/// </summary>
				private void ApplyIndent()
				{
					if (this.newLine)
					{
						for (int i = 0; i < this.indent; i++)
						{
							this.writer.Write(Resources2.StringTable.GetString(25424));
						}
						this.newLine = false;
					}
				}
			}

			/// <summary>
			/// Default lets GetNumberFormat choose per value; Hex and Decimal force one format for
			/// every integer.
			/// </summary>
			internal enum NumberFormat
			{
				Default,

				Hex,

				Decimal
			}

			/// <summary>
			/// These values must match the operand kinds returned by GetOperandKind. They are not sequential:
			/// ShortInteger is 15, and 8 is not used.
			/// </summary>
			internal enum OperandKind
			{
				/// <summary>
				/// Integer and ShortInteger operands are written with the offset label prefix and
				/// format.
				/// </summary>
				Integer = 0,
				ShortInteger = 15,
				Token = 1,
				Literal = 2,
				Float = 3,
				Index = 4,
				/// <summary>
				/// Name2 and Signature have no case in WriteMethodBody, so such operands write
				/// nothing after the mnemonic.
				/// </summary>
				Name2 = 5,
				Signature = 6,
				Argument = 7,
				Local = 9,
				String = 10,
				SwitchTargets = 11,
				Type = 12,
				Member = 13,
				Variable = 14,
				ArgumentIndex = 16,
				LocalIndex = 17,
				Reference = 18,
				/// <summary>
				/// Returned by GetOperandKind for codes missing from the opcode table;
				/// WriteMethodBody writes a fixed comment for it.
				/// </summary>
				Comment = 19
			}
		}
	}
}
