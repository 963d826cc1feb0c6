/*
 * Renders code-model objects as text. CSharpLanguage5 is the language entry point that hands out
 * writers, and CSharpLanguageWriter turns assemblies, modules, resources, namespaces, types,
 * members, statements and expressions into calls on an IFormatter. Most keywords and punctuation
 * come from numbered StringTable entries, while statement keywords such as if/then, while/do,
 * repeat/until, try/except and raise are literals. Declarations flow from WriteNamespace through
 * WriteTypeDeclaration to the member writers, which call WriteType and WriteExpression; statements
 * go through WriteStatement, whose writers share the indenting, curlyBrace and indent fields, so
 * their call order matters. Cross-reference strings come from rendering signatures into a private
 * StringFormatter.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Policy;
using System.Text;
using Configuration2;
using Reflector.CodeModel;
using StringTable = Resources2.StringTable;

namespace CSharpOutput
{
	internal sealed partial class CSharpLanguage5 : ILanguage
	{
		/// <summary>
		/// The display name is a string-table entry, like the file extension below, so changing
		/// either means changing the table entry rather than this code.
		/// </summary>
		public string Name {
			get {
				return StringTable.Get(26051);
			}
		}
		public string FileExtension {
			get {
				return StringTable.Get(26064);
			}
		}
		public bool Translate {
			get {
				return true;
			}
		}
		/// <summary>
		/// Each call builds a new CSharpLanguageWriter bound to the given formatter and
		/// configuration, so per-writer state such as the indenting and curlyBrace fields is never
		/// shared between callers. Before that, a configuration carrying a WriterDelegate is
		/// refused with PolicyException when the caller is another assembly that
		/// SignatureVerifier.IsTrustedAssembly does not accept.
		/// </summary>
		public ILanguageWriter GetWriter(IFormatter formatter, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriterDelegateConfiguration configuration2 = default(ILanguageWriterDelegateConfiguration);
			// The as-cast leaves configuration2 null for configurations that do not implement the
			// delegate interface, which switches the whole check off.
			configuration2 = configuration as ILanguageWriterDelegateConfiguration;
			// The conditions are joined with short-circuit AND, so the assembly comparison runs
			// only when a delegate is present and the trust lookup only when the caller is a
			// different assembly.
			if ((configuration2 != null) && (configuration2.WriterDelegate != null) && ((object) Assembly.GetExecutingAssembly() != (object) Assembly.GetCallingAssembly()) && !SignatureVerifier.IsTrustedAssembly(Assembly.GetCallingAssembly()))
				throw new PolicyException();
			return new CSharpLanguageWriter(formatter, configuration);
		}

		internal sealed partial class CSharpLanguageWriter : ILanguageWriter
		{

			/// <summary>
			/// Formatter used by the public Write methods. The private overloads take a formatter
			/// argument instead, so the same rendering code can write either here or into a
			/// StringFormatter when GetShortName builds a cross-reference string.
			/// </summary>
			private IFormatter formatter;
			/// <summary>
			/// Settings read by string key. Many switches are compared against the single entry
			/// 12733, which is also the text WriteLiteralExpression writes for a true literal.
			/// </summary>
			private ILanguageWriterConfiguration configuration;
			/// <summary>
			/// Shared by all writers and filled once by the static constructor.
			/// WriteMethodDeclaration tests only whether a SpecialName method's name is one of its
			/// keys to pick the operator form.
			/// </summary>
			private static readonly Hashtable operators;
			/// <summary>
			/// Consulted by WriteTypeReference for types in namespace entry 16598; a matching name
			/// is replaced by the stored value.
			/// </summary>
			private static readonly Hashtable typeAliases;
			/// <summary>
			/// Reserved words filled by the constructor. IsKeyword upper-cases its argument with
			/// the invariant culture before searching, so a word only matches if its stored entry
			/// is upper-case too.
			/// </summary>
			private ArrayList keywords;
			/// <summary>
			/// True while the next statement is the first of a new sequence. WriteIndexer clears it
			/// instead of writing a terminator; writers that open a sequence set it, and several
			/// statement writers clear it again on exit so the following statement terminates them.
			/// </summary>
			private bool indenting = false;
			/// <summary>
			/// When true, WriteIndexer writes no terminator and newline before a statement that is
			/// not first in its sequence.
			/// </summary>
			private bool space = false;
			/// <summary>
			/// Pending extra indent level. ResetFirstIndent writes one outdent when it is above
			/// zero and puts it back to 0.
			/// </summary>
			private int indent = 0;
			/// <summary>
			/// Depth of block statements inside the method body being written.
			/// WriteMethodDeclaration resets it to 0 and WriteBlockStatement raises and lowers it,
			/// so the method's own block is depth 1.
			/// </summary>
			private int curlyBrace = 0;
			/// <summary>
			/// Chosen once by the constructor; Automatic leaves the choice to GetNumberFormat for
			/// each value.
			/// </summary>
			private CSharpLanguageWriter.NumberFormat numberFormat;
			/// <summary>
			/// Builds the keyword list and picks the number format. The constructor indexes the
			/// configuration directly, so a null configuration cannot be used with this writer.
			/// </summary>
			public CSharpLanguageWriter(IFormatter formatter, ILanguageWriterConfiguration configuration)
			{
				string numberFormatSetting = default(string);
				this.formatter = formatter;
				this.configuration = configuration;
				// The capacity only presizes the list; the table below supplies 112 ids.
				this.keywords = new ArrayList(250);

				// Each id is looked up once and the resulting strings are stored, so IsKeyword
				// compares text, not ids.
				int[] keywordIds = new int[] {
					26073, 26086, 26091, 26096, 26105, 26110, 26123, 26132, 26141, 26150,
					26155, 26164, 26173, 26190, 26203, 26212, 26217, 26230, 26243, 26248,
					26253, 26262, 26271, 26280, 26289, 26294, 26303, 26312, 26321, 26330,
					26339, 26348, 26361, 26370, 26379, 26392, 26405, 26414, 26419, 26432,
					26445, 26454, 26459, 26480, 26497, 26502, 26507, 26520, 26533, 26550,
					26555, 26568, 26577, 26590, 26599, 26608, 26613, 26622, 26635, 26640,
					26645, 26650, 26663, 26668, 26673, 26678, 26691, 26696, 26701, 26706,
					26719, 26732, 26745, 26754, 26767, 26780, 26793, 26806, 26819, 26828,
					26841, 26850, 26859, 26872, 26881, 26898, 26907, 26916, 26929, 26938,
					26947, 26956, 26961, 26966, 26971, 26980, 26985, 26994, 26999, 27008,
					27017, 27026, 27035, 27044, 27053, 27058, 27071, 27080, 27089, 27098,
					27107, 27112 };
				foreach (int keywordId in keywordIds)
				{
					this.keywords.Add(StringTable.Get(keywordId));
				}

				// Exact string equality: a value matching neither entry, null included, falls
				// through to Automatic.
				numberFormatSetting = configuration[StringTable.Get(23853)];
				if (numberFormatSetting == StringTable.Get(23879))
				{
					this.numberFormat = CSharpLanguageWriter.NumberFormat.Hexadecimal;
					return;
				}
				else if (numberFormatSetting == StringTable.Get(23896))
				{
					this.numberFormat = CSharpLanguageWriter.NumberFormat.Decimal;
					return;
				}
				this.numberFormat = CSharpLanguageWriter.NumberFormat.Automatic;
			}

			/// <summary>
			/// Runs once per type before first use, so every writer shares the same operator table.
			/// </summary>
			static CSharpLanguageWriter()
			{
				operators = new Hashtable();
				typeAliases = new Hashtable();
				// Read in pairs: an even index holds the key and the next odd index its value,
				// giving 26 pairs from 52 ids. The array length must stay even, or the last step
				// reads one past the end.
				int[] operatorIds = new int[] {
					27121, 27138, 27147, 27164, 27169, 27186, 27199, 27224, 27233, 27254,
					27267, 27284, 27297, 27314, 27327, 27344, 27353, 27370, 27383, 27404,
					27421, 27438, 27451, 27472, 27489, 27506, 27523, 27548, 27565, 27582,
					27595, 27616, 27633, 27650, 27659, 27680, 27693, 27722, 27747, 27772,
					27793, 27814, 27831, 27848, 27861, 3521, 27874, 27887, 27896, 27913,
					27926, 27943 };
				for (int index = 0; index < operatorIds.Length; index += 2)
				{
					// Indexer assignment, unlike Hashtable.Add, lets a repeated key overwrite the
					// earlier value instead of throwing.
					CSharpLanguageWriter.operators[StringTable.Get(operatorIds[index])] = StringTable.Get(operatorIds[index + 1]);
				}
			}
			/// <summary>
			/// Compares the setting with entry 23953 through string.CompareTo, a culture-aware
			/// ordering, so any value that sorts at or after the entry gives true. Without a
			/// configuration the answer is false.
			/// </summary>
			private bool CanOutputAttributes
			{
				get {
					if (this.configuration != null)
						return ((string) this.configuration[StringTable.Get(11379)]).CompareTo(StringTable.Get(23953)) >= 0;
					return false;
				}
			}
			/// <summary>
			/// Writes a heading of label, separator and the assembly name as a declaration, with an
			/// optional version suffix, then optional attributes and two properties. Assembly
			/// attributes are laid out one per line by WriteCustomAttributesCSharp with no newline
			/// after the last, so this method adds a blank line before and a newline after the
			/// block.
			/// </summary>
			public void WriteAssembly(IAssembly assembly)
			{
				this.formatter.Write(StringTable.Get(28053));
				this.formatter.Write(StringTable.Get(186));
				this.formatter.WriteDeclaration(assembly.Name);

				// A null Version drops the whole suffix, its label included.
				if (assembly.Version != null)
				{
					this.formatter.Write(StringTable.Get(25498));
					this.formatter.Write(StringTable.Get(7723));
					this.formatter.Write(StringTable.Get(186));
					this.formatter.Write(assembly.Version.ToString());
				}

				this.formatter.WriteLine();

				// Attributes appear only when switch 11435 equals the shared on-value and at least
				// one attribute exists; the same two checks guard attributes on modules, types,
				// fields, methods, properties and events.
				if ((((string)this.configuration[StringTable.Get(11435)]) == StringTable.Get(12733)) && (assembly.Attributes.Count != 0))
				{
					this.formatter.WriteLine();
					this.WriteCustomAttributesCSharp(assembly, this.formatter);
					this.formatter.WriteLine();
				}

				this.formatter.WriteProperty(StringTable.Get(9176), assembly.Location);
				this.formatter.WriteProperty(StringTable.Get(1346), assembly.ToString());
			}

			/// <summary>
			/// Unlike WriteAssembly, the version goes into a property and is read without a null
			/// check, and no attributes are written.
			/// </summary>
			public void WriteAssemblyReference(IAssemblyReference reference)
			{
				this.formatter.Write(StringTable.Get(28070));
				this.formatter.Write(StringTable.Get(186));
				this.formatter.WriteDeclaration(reference.Name);
				this.formatter.WriteLine();
				this.formatter.WriteProperty(StringTable.Get(7723), reference.Version.ToString());
				this.formatter.WriteProperty(StringTable.Get(1346), reference.ToString());
			}

			/// <summary>
			/// Heading and optional attributes as for assemblies, then the module version,
			/// location, file size when the file can be found, and target runtime as properties, in
			/// that order.
			/// </summary>
			public void WriteModule(IModule module)
			{
				string location = default(string);
				System.IO.FileStream fs = default(System.IO.FileStream);
				Guid mvid = default(Guid);
				this.formatter.Write(StringTable.Get(28099));
				this.formatter.Write(StringTable.Get(186));
				this.formatter.WriteDeclaration(module.Name);
				this.formatter.WriteLine();

				if ((((string)this.configuration[StringTable.Get(11435)]) == StringTable.Get(12733)) && (module.Attributes.Count != 0))
				{
					this.formatter.WriteLine();
					this.WriteCustomAttributesCSharp(module, this.formatter);
					this.formatter.WriteLine();
				}

				// The module version is a Guid, written with its default ToString format.
				mvid = module.Version;
				this.formatter.WriteProperty(StringTable.Get(7723), mvid.ToString());
				this.formatter.WriteProperty(StringTable.Get(9176), module.Location);

				// Environment variables in the stored location are expanded before the existence
				// test. A missing file simply omits the size property; an existing one is opened
				// read-only only to read its Length, and the using block closes the stream again.
				location = Environment.ExpandEnvironmentVariables(module.Location);
				if (File.Exists(location))
				{
					using (fs = new System.IO.FileStream(location, FileMode.Open, FileAccess.Read))
					{
						// FileStream.Length is a byte count of type long; string concatenation
						// appends entry 28121 to it.
						this.formatter.WriteProperty(StringTable.Get(28112), fs.Length + StringTable.Get(28121));
					}
				}

				this.formatter.WriteProperty(StringTable.Get(28130), module.TargetRuntimeVersion);
			}

			public void WriteModuleReference(IModuleReference reference)
			{
				this.formatter.Write(StringTable.Get(28151));
				this.formatter.Write(StringTable.Get(186));
				this.formatter.WriteDeclaration(reference.Name);
				this.formatter.WriteLine();
			}

			/// <summary>
			/// Visibility values other than Public and Private write no keyword, but the separator
			/// after the switch is written in every case.
			/// </summary>
			public void WriteResource(IResource resource)
			{
				ResourceVisibility visibility = default(ResourceVisibility);
				this.formatter.Write(StringTable.Get(28180));

				visibility = resource.Visibility;
				switch (visibility) {
					case ResourceVisibility.Public:
						this.formatter.WriteKeyword(StringTable.Get(28185));
						break;

					case ResourceVisibility.Private:
						this.formatter.WriteKeyword(StringTable.Get(28194));
						break;
				}

				this.formatter.Write(StringTable.Get(186));

				this.formatter.WriteKeyword(StringTable.Get(28207));
				this.formatter.Write(StringTable.Get(186));
				this.formatter.WriteDeclaration(resource.Name, resource);

				this.formatter.WriteLine();
			}

			/// <summary>
			/// The heading is always written; the type listing appears only under switch 11493.
			/// Types are filtered by the configured visibility, optionally sorted, and each is
			/// written by WriteTypeDeclaration inside one indent/outdent pair, framed by the
			/// keyword and comment entries before and after.
			/// </summary>
			public void WriteNamespace(INamespace @namespace)
			{
				ArrayList types = default(ArrayList);
				ITypeDeclaration type = default(ITypeDeclaration);
				int num1 = default(int);
				IEnumerator enumerator = default(IEnumerator);
				IDisposable disposable = default(IDisposable);
				this.formatter.WriteKeyword(StringTable.Get(28220));
				// The global namespace has an empty name, so only the keyword and the terminator
				// are written for it.
				if (@namespace.Name.Length != 0)
				{
					this.formatter.Write(StringTable.Get(186));
					this.WriteDeclaration(@namespace.Name, formatter);
				}
				this.formatter.Write(StringTable.Get(28237));

				if ((string) this.configuration[StringTable.Get(11493)] == StringTable.Get(12733))
				{
					this.formatter.WriteLine();
					this.formatter.WriteLine();
					this.formatter.WriteKeyword(StringTable.Get(28242));
					this.formatter.WriteLine();

					this.formatter.WriteLine();
					this.formatter.WriteKeyword(StringTable.Get(22051));
					this.formatter.WriteLine();
					this.formatter.WriteIndent();

					// Visible types are copied into a new list so they can be sorted without
					// touching the namespace's own collection.
					types = new ArrayList();
					// Manual enumerator with Dispose in a finally block, the expanded form of
					// foreach; the same pattern recurs for each collection walked in
					// WriteTypeDeclaration.
					enumerator = ((IEnumerable) @namespace.Types).GetEnumerator();
					try {
						while (enumerator.MoveNext()) {
							type = (ITypeDeclaration) enumerator.Current;
							if (MemberNameFormatter.IsVisible(type, this.configuration.Visibility))
							{
								types.Add(type);
							}
						}
					} finally {
						disposable = enumerator as IDisposable;
						if (disposable != null) {
							disposable.Dispose();
						}
					}

					// ArrayList.Sort without a comparer orders items through their IComparable
					// implementation, so the type declarations must implement it when this switch
					// is on.
					if (this.configuration[StringTable.Get(28255)] == StringTable.Get(12733))
					{
						types.Sort();
					}

					// num1 != 0 puts one blank line between neighbouring types and none before the
					// first.
					for (num1 = 0; (num1 < types.Count); num1 = (num1 + 1))
					{
						if (num1 != 0)
							this.formatter.WriteLine();
						this.WriteTypeDeclaration((ITypeDeclaration) types[num1]);
					}

					this.formatter.WriteOutdent();
					this.formatter.WriteLine();

					this.formatter.WriteLine();
					this.formatter.WriteKeyword(StringTable.Get(28280));
					this.formatter.WriteLine();

					this.formatter.WriteLine();
					this.formatter.WriteComment(StringTable.Get(28301));
					this.formatter.WriteComment(StringTable.Get(28306));
					this.formatter.WriteLine();
					this.formatter.WriteLine();

					this.formatter.WriteKeyword(StringTable.Get(28315));
					this.formatter.WriteLine();
					this.formatter.WriteLine();
				}
			}

			/// <summary>
			/// Scans the attributes in order and returns true at the first whose declaring type has
			/// the simple Name entry 28324; namespace and assembly are not compared, unlike IsType.
			/// WriteTypeDeclaration uses the answer to choose between its two enum keywords.
			/// </summary>
			public bool HasMarkerAttribute(Reflector.CodeModel.ICustomAttributeProvider reference)
			{
				int num1 = default(int);
				ITypeReference attributeType = default(ITypeReference);
				string name = default(string);
				for (num1 = 0; (num1 < reference.Attributes.Count); num1 = (num1 + 1))
				{
					attributeType = reference.Attributes[num1].Constructor.DeclaringType as ITypeReference;
					name = attributeType.Name;
					if (name == StringTable.Get(28324))
						return true;
				}

				return false;
			}

			/// <summary>
			/// Writes one type: optional attributes, the heading with name, generic parameters and
			/// owner, then a form chosen by kind (delegate signature, enum member list, or
			/// struct/interface/class heading with bases), then full-name and assembly properties.
			/// Under switch 11518 ordinary types also get an indented member listing in the fixed
			/// order fields, methods, properties, events, followed by nested types written
			/// recursively.
			/// </summary>
			public void WriteTypeDeclaration(ITypeDeclaration declaration)
			{
				IFieldDeclaration field = default(IFieldDeclaration);
				IMethodDeclaration method = default(IMethodDeclaration);
				bool first = default(bool);
				IFieldDeclaration field2 = default(IFieldDeclaration);
				IExpression initializer = default(IExpression);
				bool @delegate = default(bool);
				ITypeReference baseTypeReference = default(ITypeReference), interfaceReference = default(ITypeReference);
				bool flag4 = default(bool);
				ICollection fields = default(ICollection);
				IFieldDeclaration fieldDeclaration = default(IFieldDeclaration);
				ICollection methods = default(ICollection);
				IMethodDeclaration methodDeclaration = default(IMethodDeclaration);
				ICollection properties = default(ICollection);
				IPropertyDeclaration propertyDeclaration = default(IPropertyDeclaration);
				ICollection events = default(ICollection);
				IEventDeclaration eventDeclaration = default(IEventDeclaration);
				ICollection cctors = default(ICollection);
				ITypeDeclaration cctor = default(ITypeDeclaration);
				TypeVisibility visibility = default(TypeVisibility);
				IEnumerator enumerator = default(IEnumerator);
				IDisposable disposable = default(IDisposable);

				if (this.FilterType())
				{
					return;
				}

				if ((string) this.configuration[StringTable.Get(11435)] == StringTable.Get(12733) && declaration.Attributes.Count != 0)
				{
					this.WriteCustomAttributesCSharp(declaration, this.formatter);
					this.formatter.WriteLine();
				}

				// The name comes first, then generic parameters, then for nested types keyword
				// 28345 and the owner, then entry 21244; everything after that describes the
				// type's form.
				this.WriteDeclaration(declaration.Name, declaration, this.formatter);
				this.WriteGenericArguments(declaration.GenericArguments, this.formatter);

				// Nested types are recognised by visibility: only the six Nested values write the
				// owner, so top-level Public and Private types write nothing here.
				visibility = declaration.Visibility;
				switch (visibility) {
					case TypeVisibility.NestedPublic:
					case TypeVisibility.NestedPrivate:
					case TypeVisibility.NestedFamily:
					case TypeVisibility.NestedAssembly:
					case TypeVisibility.NestedFamilyAndAssembly:
					case TypeVisibility.NestedFamilyOrAssembly:
						this.formatter.WriteKeyword(StringTable.Get(28345));
						this.WriteTypeReference(declaration.Owner as ITypeReference, this.formatter);
						break;

				}
				this.formatter.Write(StringTable.Get(21244));

				// A sealed, abstract, private type with exactly one field, static and named by
				// entry 28362, is written as the public keyword, that field's type and comment
				// 28371, and the method returns before visibility, members or properties. Any
				// other shape, for example two fields or an instance field, takes the normal path
				// below.
				if ((declaration.Sealed) && (declaration.Abstract) && (declaration.Visibility == TypeVisibility.Private) && (declaration.Fields.Count == 1))
				{
					field = declaration.Fields[0];
					if ((field.Static) && ((field.Name == StringTable.Get(28362))))
					{
						this.formatter.WriteKeyword(StringTable.Get(28185));
						this.formatter.Write(StringTable.Get(186));
						this.WriteType(field.FieldType, this.formatter);
						this.formatter.Write(StringTable.Get(186));
						this.formatter.WriteComment(StringTable.Get(28371));
						return;
					}
				}

				/* write visibility */
				this.WriteTypeVisibility(declaration.Visibility, this.formatter);

				/* write declaration */
				if (MemberNameFormatter.IsDelegate(declaration))
				{
					// The delegate's signature is taken from its method named by entry 21509; the
					// result is used without a null check, so the delegate must declare that
					// method.
					method = MemberNameFormatter.GetMethod(declaration, StringTable.Get(21509));

					this.formatter.WriteKeyword(StringTable.Get(28404));
					this.formatter.Write(StringTable.Get(186));

					this.WriteGenericArguments(method.GenericArguments, this.formatter);

					// The bracketed parameter list is left out entirely when there are no
					// parameters and the method is not varargs.
					if ((method.Parameters.Count > 0) || (method.CallingConvention == MethodCallingConvention.VariableArguments))
					{
						this.formatter.Write(StringTable.Get(21201));
						this.WriteParameterDeclarationCollection(method.Parameters, this.formatter, this.configuration);
						this.formatter.Write(StringTable.Get(3103));
					}

					this.WriteGenericConstraints(method.GenericArguments, this.formatter);

					// When IsSystemValueType matches the return type no return type is written;
					// any other return type follows entry 28417. The same test decides
					// writeReturnType in WriteMethodDeclaration and the return type of anonymous
					// methods.
					if (!IsSystemValueType(method.ReturnType.Type as ITypeReference))
					{
						this.formatter.Write(StringTable.Get(28417));
						this.WriteType(method.ReturnType.Type, this.formatter);
					}
					this.formatter.Write(StringTable.Get(28237));
					this.formatter.WriteLine();
				}
				else if (MemberNameFormatter.IsEnumeration(declaration))
				{
					// first suppresses the separator before the first member, so members form one
					// list joined by entry 25498 between entry 3098 and entry 28453.
					first = true;
					if ((this.HasMarkerAttribute(declaration)))
					{
						this.formatter.WriteKeyword(StringTable.Get(28422));
					}
					else
					{
						this.formatter.WriteKeyword(StringTable.Get(28431));
					}
					this.formatter.Write(StringTable.Get(3098));

					enumerator = ((IEnumerable) MemberNameFormatter.GetFields(declaration, this.configuration.Visibility)).GetEnumerator();
					try {
						while (enumerator.MoveNext()) {
							field2 = (IFieldDeclaration) enumerator.Current;
							// A SpecialName field named by entry 28440 is skipped here and in the
							// field section below; every other visible field becomes an enum
							// member, with its initializer after entry 23827 when it has one.
							if (!((field2.SpecialName && (field2.Name == StringTable.Get(28440)))))
							{
								if (first)
								{
									first = false;
								}
								else
								{
									this.formatter.Write(StringTable.Get(25498));
								}
								this.WriteDeclaration(field2.Name, field2, this.formatter);
								initializer = field2.Initializer;
								if (initializer != null)
								{
									this.formatter.Write(StringTable.Get(23827));
									this.WriteExpression(initializer, this.formatter);
								}
							}
						}
					} finally {
						disposable = enumerator as IDisposable;
						if (disposable != null) {
							disposable.Dispose();
						}
					}
					this.formatter.Write(StringTable.Get(28453));
					this.formatter.WriteLine();
				}
				else
				{
					// @delegate records that a base-type list has been opened, so later bases get
					// entry 25498 instead of another opener and the closer 3103 is written once.
					// Example: base B with interfaces I1 and I2 gives 21201, B, 25498, I1, 25498,
					// I2, 3103; no base and one interface I1 gives 3098, I1, 3103.
					@delegate = false;
					// Value types and interfaces get only their keyword; the sealed and abstract
					// keywords and the base type are written only for classes.
					if (MemberNameFormatter.IsValueType(declaration))
					{
						this.formatter.WriteKeyword(StringTable.Get(28458));
					}
					else if ((declaration.Interface))
					{
						this.formatter.WriteKeyword(StringTable.Get(28242));
					}
					else
					{
						if (declaration.Sealed)
						{
							this.formatter.WriteKeyword(StringTable.Get(28467));
							this.formatter.Write(StringTable.Get(186));
						}

						if (declaration.Abstract)
						{
							this.formatter.WriteKeyword(StringTable.Get(28476));
							this.formatter.Write(StringTable.Get(186));
						}

						this.formatter.WriteKeyword(StringTable.Get(28489));
						baseTypeReference = declaration.BaseType;
						// A missing base, or one IsSystemObject recognises as the object type, is
						// left out and opens no list.
						if ((baseTypeReference != null) && (!IsSystemObject(baseTypeReference)))
						{
							this.formatter.Write(StringTable.Get(21201));
							this.WriteType(baseTypeReference, this.formatter);
							@delegate = true;
						}
					}

					enumerator = ((IEnumerable) declaration.Interfaces).GetEnumerator();
					try {
						while (enumerator.MoveNext()) {
							interfaceReference = (ITypeReference) enumerator.Current;
							this.formatter.Write(((@delegate) ? StringTable.Get(25498) : StringTable.Get(3098)));

							this.WriteType(interfaceReference, this.formatter);

							@delegate = true;
						}
					} finally {
						disposable = enumerator as IDisposable;
						if (disposable != null) {
							disposable.Dispose();
						}
					}

					if ((@delegate))
					{
						this.formatter.Write(StringTable.Get(3103));
					}
				}

				/* write metadata */
				this.formatter.WriteProperty(StringTable.Get(1346), this.GetFullName(declaration));
				// The type's full name from GetFullName and its assembly are written as properties
				// for every type that got past the early return above.
				this.WriteAssemblyInformation(MemberNameFormatter.GetAssemblyReference(declaration), this.formatter);

				/* write declarations */
				if ((this.configuration[StringTable.Get(11518)] == StringTable.Get(12733)) && (!MemberNameFormatter.IsEnumeration(declaration)) && (!MemberNameFormatter.IsDelegate(declaration)))
				{
					// Members are listed only under switch 11518 and never for enums or delegates,
					// whose bodies were already written in the heading. The listing is indented
					// once here and closed by keyword 28570 below.
					this.formatter.WriteLine();
					this.formatter.WriteIndent();

					/* Members */
					flag4 = false;

					// Ordinary types write their generic constraints as the first thing inside the
					// indented block, while delegates write them on the heading.
					this.WriteGenericConstraints(declaration.GenericArguments, this.formatter);

					/* Fields */
					this.formatter.WriteLine();
					fields = MemberNameFormatter.GetFields(declaration, this.configuration.Visibility);
					// flag4 turns true once any section has been written, so each later section is
					// preceded by one blank line and the first by none. A section with no visible
					// members writes nothing, not even its comment label.
					if (fields.Count > 0)
					{
						this.formatter.WriteComment(StringTable.Get(28498));
						this.formatter.WriteLine();
						flag4 = true;
						enumerator = ((IEnumerable) fields).GetEnumerator();
						try {
							while (enumerator.MoveNext()) {
								fieldDeclaration = (IFieldDeclaration) enumerator.Current;
								if (!(((fieldDeclaration.SpecialName) && (fieldDeclaration.Name == StringTable.Get(28440)))))
								{
									this.WriteFieldDeclaration(fieldDeclaration);
									this.formatter.WriteLine();
								}
							}
						} finally {
							disposable = enumerator as IDisposable;
							if (disposable != null) {
								disposable.Dispose();
							}
						}
					}

					/* Methods */
					methods = MemberNameFormatter.GetMethods(declaration, this.configuration.Visibility);
					if (methods.Count > 0)
					{
						if (flag4)
							this.formatter.WriteLine();
						this.formatter.WriteComment(StringTable.Get(28515));
						this.formatter.WriteLine();

						flag4 = true;
						enumerator = ((IEnumerable) methods).GetEnumerator();
						try 
						{
							while (enumerator.MoveNext()) 
							{
								methodDeclaration = (IMethodDeclaration) enumerator.Current;
								this.WriteMethodDeclaration(methodDeclaration);
								this.formatter.WriteLine();
							}
						} 
						finally 
						{
							disposable = enumerator as IDisposable;
							if (disposable != null) 
							{
								disposable.Dispose();
							}
						}
					}

					/* Properties */
					properties = MemberNameFormatter.GetProperties(declaration, this.configuration.Visibility);
					if (properties.Count > 0)
					{
						if (flag4)
							this.formatter.WriteLine();
						this.formatter.WriteComment(StringTable.Get(28532));
						this.formatter.WriteLine();

						flag4 = true;
						enumerator = ((IEnumerable) properties).GetEnumerator();
						try {
							while (enumerator.MoveNext()) {
								propertyDeclaration = (IPropertyDeclaration) enumerator.Current;
								this.WritePropertyDeclaration(propertyDeclaration);
								this.formatter.WriteLine();
							}
						} finally {
							disposable = enumerator as IDisposable;
							if (disposable != null) {
								disposable.Dispose();
							}
						}
					}

					/* Events */
					events = MemberNameFormatter.GetEvents(declaration, this.configuration.Visibility);
					if (events.Count > 0)
					{
						if (flag4)
							this.formatter.WriteLine();
						this.formatter.WriteComment(StringTable.Get(28553));
						this.formatter.WriteLine();
						flag4 = true;
						enumerator = ((IEnumerable) events).GetEnumerator();
						try {
							while (enumerator.MoveNext()) {
								eventDeclaration = (IEventDeclaration) enumerator.Current;
								this.WriteEventDeclaration(eventDeclaration);
								this.formatter.WriteLine();
							}
						} finally {
							disposable = enumerator as IDisposable;
							if (disposable != null) {
								disposable.Dispose();
							}
						}
					}

					// The member block is closed with an outdent and keyword 28570 before nested
					// types are written.
					this.formatter.WriteOutdent();
					this.formatter.WriteKeyword(StringTable.Get(28570));
					this.formatter.WriteLine();

					/* Nested types */
					cctors = MemberNameFormatter.GetNestedTypes(declaration, this.configuration.Visibility);
					// Nested types are filtered by the configured visibility like members. A
					// NestedPublic type named by entry 28579 becomes a one-line declaration naming
					// the outer type, ending in comment 28592; every other nested type is written
					// in full by a recursive call, each after a blank line.
					if (cctors.Count > 0)
					{
						enumerator = ((IEnumerable) cctors).GetEnumerator();
						try {
							while (enumerator.MoveNext()) {
								cctor = (ITypeDeclaration) enumerator.Current;
								if ((cctor.Visibility == TypeVisibility.NestedPublic) && (cctor.Name == StringTable.Get(28579)))
								{
									this.formatter.WriteLine();
									this.WriteDeclaration(StringTable.Get(28579), this.formatter);
									this.formatter.Write(StringTable.Get(21244));
									this.formatter.WriteKeyword(StringTable.Get(28489));
									this.formatter.Write(StringTable.Get(186));
									this.formatter.WriteKeyword(StringTable.Get(22075));
									this.formatter.Write(StringTable.Get(186));
									this.WriteDeclaration(declaration.Name, declaration, this.formatter);
									this.formatter.Write(StringTable.Get(186));
									this.formatter.WriteComment(StringTable.Get(28592));
								}
								else
								{
									this.formatter.WriteLine();
									this.WriteTypeDeclaration(cctor);
								}
							}
						} finally {
							disposable = enumerator as IDisposable;
							if (disposable != null) {
								disposable.Dispose();
							}
						}

						this.formatter.WriteOutdent();
						return;
					}
				}
				else
				{
					// Without the member listing the heading ends with a separator and the generic
					// constraints, which add their own terminator and newline only when some
					// parameter has constraints.
					this.formatter.Write(StringTable.Get(186));
					this.WriteGenericConstraints(declaration.GenericArguments, this.formatter);
				}
			}

			/// <summary>
			/// Maps each type visibility to a keyword and then writes the separator. Top-level
			/// Private shares entry 28625 with NestedAssembly, and Public shares entry 28185 with
			/// NestedPublic. A value outside the eight listed throws NotSupportedException before
			/// any text is written.
			/// </summary>
			public void WriteTypeVisibility(TypeVisibility visibility, IFormatter formatter)
			{
				TypeVisibility num1 = default(TypeVisibility);
				num1 = visibility;
				switch (num1) {
					case TypeVisibility.Public:
					formatter.WriteKeyword(StringTable.Get(28185));
					break;
					case TypeVisibility.NestedPublic:
					formatter.WriteKeyword(StringTable.Get(28185));
					break;
					case TypeVisibility.Private:
					formatter.WriteKeyword(StringTable.Get(28625));
					break;
					case TypeVisibility.NestedAssembly:
					formatter.WriteKeyword(StringTable.Get(28625));
					break;
					case TypeVisibility.NestedPrivate:
					formatter.WriteKeyword(StringTable.Get(28194));
					break;
					case TypeVisibility.NestedFamily:
					formatter.WriteKeyword(StringTable.Get(28638));
					break;
					case TypeVisibility.NestedFamilyAndAssembly:
					formatter.WriteKeyword(StringTable.Get(28651));
					break;
					case TypeVisibility.NestedFamilyOrAssembly:
					formatter.WriteKeyword(StringTable.Get(28684));
					break;

					default:
						throw new NotSupportedException();

				}

				formatter.Write(StringTable.Get(186));
			}

			/// <summary>
			/// PrivateScope writes the private keyword, a separator and comment 28713, and the
			/// trailing separator after the switch is still added. Values not listed throw
			/// NotSupportedException.
			/// </summary>
			public void WriteFieldVisibility(FieldVisibility visibility, IFormatter formatter)
			{
				FieldVisibility num1 = default(FieldVisibility);
				num1 = visibility;
				switch (num1) {
					case FieldVisibility.Public:
					formatter.WriteKeyword(StringTable.Get(28185));
					break;
					case FieldVisibility.Private:
					formatter.WriteKeyword(StringTable.Get(28194));
					break;
					case FieldVisibility.PrivateScope:
					formatter.WriteKeyword(StringTable.Get(28194));
					formatter.Write(StringTable.Get(186));
					formatter.WriteComment(StringTable.Get(28713));
					break;
					case FieldVisibility.Family:
					formatter.WriteKeyword(StringTable.Get(28638));
					break;
					case FieldVisibility.Assembly:
					formatter.WriteKeyword(StringTable.Get(28625));
					break;
					case FieldVisibility.FamilyOrAssembly:
					formatter.WriteKeyword(StringTable.Get(28684));
					break;
					case FieldVisibility.FamilyAndAssembly:
					formatter.WriteKeyword(StringTable.Get(28651));
					break;

					default:
						throw new NotSupportedException();

				}

				formatter.Write(StringTable.Get(186));
			}

			/// <summary>
			/// Same keyword table as WriteFieldVisibility for the method enum; the
			/// IMethodDeclaration overload of WriteMethodVisibility decides whether this is reached
			/// at all.
			/// </summary>
			public void WriteMethodVisibility(MethodVisibility visibility, IFormatter formatter)
			{
				MethodVisibility num1 = default(MethodVisibility);
				num1 = visibility;
				switch (num1) {
					case MethodVisibility.Public:
					formatter.WriteKeyword(StringTable.Get(28185));
					break;
					case MethodVisibility.Private:
					formatter.WriteKeyword(StringTable.Get(28194));
					break;
					case MethodVisibility.PrivateScope:
					formatter.WriteKeyword(StringTable.Get(28194));
					formatter.Write(StringTable.Get(186));
					formatter.WriteComment(StringTable.Get(28713));
					break;
					case MethodVisibility.Family:
					formatter.WriteKeyword(StringTable.Get(28638));
					break;
					case MethodVisibility.Assembly:
					formatter.WriteKeyword(StringTable.Get(28625));
					break;
					case MethodVisibility.FamilyOrAssembly:
					formatter.WriteKeyword(StringTable.Get(28684));
					break;
					case MethodVisibility.FamilyAndAssembly:
					formatter.WriteKeyword(StringTable.Get(28651));
					break;

					default:
						throw new NotSupportedException();

				}

				formatter.Write(StringTable.Get(186));
			}

			/// <summary>
			/// Writes optional attributes, then either an enum member (bare name) or a full field
			/// (visibility, static modifier, name, entry 28417, type), then the initializer, the
			/// terminator for non-enum fields, a trailing read-only marker and the declaring-type
			/// properties.
			/// </summary>
			public void WriteFieldDeclaration(IFieldDeclaration declaration)
			{
				IExpression initializer = default(IExpression);
				if (((string) this.configuration[StringTable.Get(11435)] == StringTable.Get(12733)) && (declaration.Attributes.Count != 0))
				{
					this.WriteCustomAttributesCSharp(declaration, this.formatter);
					this.formatter.WriteLine();
				}

				// IsCSharpEnumLiteral is true when the declaring type resolves to an enumeration;
				// such a field gets no visibility, modifier or type.
				if (!IsCSharpEnumLiteral(declaration))
				{
					this.WriteFieldVisibility(declaration.Visibility, this.formatter);

					// Static literal fields get keyword 28726, other static fields keyword 28735,
					// and instance fields neither; a non-static literal gets no modifier.
					if ((declaration.Static) && (declaration.Literal))
					{
						this.formatter.WriteKeyword(StringTable.Get(28726));
						this.formatter.Write(StringTable.Get(186));
					}
					else if ((declaration.Static))
					{
						this.formatter.WriteKeyword(StringTable.Get(28735));
						this.formatter.Write(StringTable.Get(186));
					}

					this.WriteDeclaration(declaration.Name, declaration, this.formatter);
					this.formatter.Write(StringTable.Get(28417));
					this.WriteType(declaration.FieldType, this.formatter);
				}
				else
				{
					this.WriteDeclaration(declaration.Name, declaration, this.formatter);
				}

				// The initializer follows entry 28748, the same text WriteAssignExpression puts
				// between target and value.
				initializer = declaration.Initializer;
				if (initializer != null)
				{
					this.formatter.Write(StringTable.Get(28748));
					this.WriteExpression(initializer, this.formatter);
				}

				if (!(IsCSharpEnumLiteral(declaration)))
				{
					this.formatter.Write(StringTable.Get(28237));
				}

				// The read-only marker, keyword 28757 and entry 28770, is written after the
				// terminator, so it trails the declaration instead of preceding it.
				if (declaration.ReadOnly)
				{
					this.formatter.WriteKeyword(StringTable.Get(28757));
					this.formatter.Write(StringTable.Get(28770));
				}

				// The as-cast gives null for a declaring type that is not an ITypeReference, and
				// WriteDeclaringType then writes nothing.
				this.WriteDeclaringType(((IMemberReference) declaration).DeclaringType as ITypeReference, this.formatter);
			}

			/// <summary>
			/// Writes one method: attributes, visibility and static, a modifier keyword, the
			/// qualified or plain name, generic parameters, parameters, constraints, return type
			/// and terminator. Bodyless methods then get trailing modifiers; under switch 11551
			/// methods with a body get the body, framed by keywords 28835 and 28862, with a
			/// constructor initializer written as its first statement.
			/// </summary>
			public void WriteMethodDeclaration(IMethodDeclaration declaration)
			{
				string modifiers = default(string);
				bool writeReturnType = default(bool);
				string name = default(string);
				IConstructorDeclaration constructor = default(IConstructorDeclaration);
				IMethodReferenceExpression mref = default(IMethodReferenceExpression);
				if (this.FilterType())
				{
					return;
				}

				// modifiers starts as entry 28775 and is replaced for constructors by 28784 and
				// for operator methods by 28801; whichever wins is written as one keyword.
				modifiers = StringTable.Get(28775);
				writeReturnType = false;
				if ((((string) this.configuration[StringTable.Get(11435)]) == StringTable.Get(12733)) && (declaration.Attributes.Count != 0))
				{
					this.WriteCustomAttributesCSharp(declaration, this.formatter);
					this.formatter.WriteLine();
				}

				// Visibility and static come from the IMethodDeclaration overload, which writes
				// visibility only for methods without a body and nothing at all for interface
				// members.
				this.WriteMethodVisibility(declaration, this.formatter);

				name = ((IMemberReference) declaration).Name;
				// The order of tests matters: a constructor is recognised by name first, even when
				// SpecialName; next a SpecialName method whose name is a key of operators;
				// otherwise the return type is written unless IsSystemValueType matches it.
				// Constructors never get a return type.
				if (IsConstructor(declaration))
				{
					modifiers = StringTable.Get(28784);
					// Constructors are declared under entry 2163, the same name
					// WriteObjectCreateExpression uses when calling one.
					name = StringTable.Get(2163);
				}
				else if ((declaration.SpecialName) && operators.Contains(name))
				{
					modifiers = StringTable.Get(28801);
					writeReturnType = true;
				}
				else if (!IsSystemValueType(declaration.ReturnType.Type as ITypeReference)) 
				{
					writeReturnType = true;
				}

				this.formatter.WriteKeyword(modifiers);
				// With a body the name is qualified: a constructor by its declaring type, any
				// other method by the chain of declaring types from WriteDeclaringTypeReference,
				// each part followed by entry 22080.
				if (declaration.Body != null)
				{
					this.formatter.Write(StringTable.Get(186));
					if (IsConstructor(declaration))
					{
						this.WriteType(((IMemberReference) declaration).DeclaringType, this.formatter);
					}
					else
					{
						this.WriteDeclaringTypeReference(((IMemberReference) declaration).DeclaringType as ITypeReference, this.formatter);
					}
				}
				else if (!(string.IsNullOrEmpty(name)))
				{
					// Without a body the name is not qualified; the separator is skipped only for
					// a null or empty name.
					this.formatter.Write(StringTable.Get(186));
				}
				this.WriteDeclaration(name, ((object) declaration), this.formatter);
				this.WriteGenericArguments(declaration.GenericArguments, this.formatter);

				// Brackets appear only with parameters or varargs; a varargs method adds entry
				// 28814 after the last parameter.
				if ((declaration.Parameters.Count > 0) || (declaration.CallingConvention == MethodCallingConvention.VariableArguments))
				{
					this.formatter.Write(StringTable.Get(21201));
					this.WriteParameterDeclarationCollection(declaration.Parameters, this.formatter, this.configuration);
					if (declaration.CallingConvention == MethodCallingConvention.VariableArguments)
					{
						this.formatter.Write(StringTable.Get(28814));
					}
					this.formatter.Write(StringTable.Get(3103));
				}

				this.WriteGenericConstraints(declaration.GenericArguments, this.formatter);

				if (writeReturnType)
				{
					this.formatter.Write(StringTable.Get(28417));

					// Attributes on the return value are placed between entry 28417 and the return
					// type, under the same attribute switch as the method's own attributes.
					if ((((string) this.configuration[StringTable.Get(11435)]) == StringTable.Get(12733)) && (declaration.ReturnType.Attributes.Count != 0))
					{
						this.WriteCustomAttributesCSharp(declaration.ReturnType, this.formatter);
						this.formatter.Write(StringTable.Get(186));
					}

					this.WriteType(declaration.ReturnType.Type, this.formatter);
				}
				this.formatter.Write(StringTable.Get(28237));

				// Bodyless methods get their trailing modifiers from WriteMethodModifier after the
				// terminator; methods with a body get none.
				if (declaration.Body == null)
				{
					this.WriteMethodModifier(declaration, this.formatter);
				}
				this.WriteDeclaringType(((IMemberReference) declaration).DeclaringType as ITypeReference, this.formatter);
				// The body is written only under switch 11551 and only when one exists; it sits
				// between keywords 28835 and 28862 with one indent level.
				if ((string) this.configuration[StringTable.Get(11551)] == StringTable.Get(12733) && declaration.Body != null)
				{
					this.formatter.WriteLine();
					this.formatter.WriteKeyword(StringTable.Get(28835));
					this.formatter.WriteLine();
					this.formatter.WriteIndent();
					// A constructor initializer becomes a call using keyword 28784: a base target
					// is prefixed with keyword 28844, a this target gets no prefix, and any other
					// target gets a comment-formatted separator. Nothing is written when
					// Initializer.Method is not a method reference.
					constructor = declaration as IConstructorDeclaration;
					if (constructor != null && constructor.Initializer != null)
					{
						mref = constructor.Initializer.Method as IMethodReferenceExpression;
						if (mref != null)
						{
							if (mref.Target is IBaseReferenceExpression)
							{
								this.formatter.WriteKeyword(StringTable.Get(28844));
								this.formatter.Write(StringTable.Get(186));
							}
							else if (!(mref.Target is IThisReferenceExpression))
							{
								this.formatter.WriteComment(StringTable.Get(186));
								this.formatter.Write(StringTable.Get(186));
							}
							this.formatter.WriteKeyword(StringTable.Get(28784));
							// The argument brackets appear only when there is at least one
							// argument.
							if (constructor.Initializer.Arguments.Count > 0)
							{
								this.formatter.Write(StringTable.Get(21201));
								this.WriteExpressionCollection(constructor.Initializer.Arguments, this.formatter);
								this.formatter.Write(StringTable.Get(3103));
							}
							this.formatter.Write(StringTable.Get(28237));
							this.formatter.WriteLine();
						}
					}
					// Reset so the method's outermost block counts as depth 1, which
					// WriteMethodReturnStatement relies on to leave out the exit after a final
					// return.
					this.curlyBrace = 0;
					// Only block bodies are rendered; any other body kind is replaced by a comment
					// naming its CLR type.
					if (declaration.Body is IBlockStatement)
					{
						this.WriteStatement(declaration.Body as IBlockStatement, this.formatter);
					}
					else
					{
						this.formatter.WriteComment(StringTable.Get(28857) + declaration.Body.GetType().Name + StringTable.Get(21013));
					}
					// Drops any pending extra indent before the closing keyword, so the closer
					// lines up with the opener.
					this.ResetFirstIndent(this.formatter);
					this.formatter.WriteLine();
					this.formatter.WriteOutdent();
					this.formatter.WriteKeyword(StringTable.Get(28862));
					this.formatter.Write(StringTable.Get(28237));
					this.formatter.WriteLine();
				}
			}

			/// <summary>
			/// Writes a property as optional attributes, shared or per-accessor visibility, keyword
			/// 28867, name, indexer parameters, entry 28417, type, the accessors, an optional
			/// initializer and the terminator, then modifiers and declaring-type properties for
			/// properties outside interfaces.
			/// </summary>
			public void WritePropertyDeclaration(IPropertyDeclaration declaration)
			{
				IMethodDeclaration method = default(IMethodDeclaration), getMethod = default(IMethodDeclaration), setMethod = default(IMethodDeclaration);
				bool isInline = default(bool);
				string name = default(string);
				IParameterDeclarationCollection indexers = default(IParameterDeclarationCollection);
				bool isInterface = default(bool);
				if (this.FilterType())
				{
					return;
				}

				if ((string) this.configuration[StringTable.Get(11435)] == StringTable.Get(12733) && declaration.Attributes.Count != 0)
				{
					this.WriteCustomAttributesCSharp(declaration, this.formatter);
					this.formatter.WriteLine();
				}

				method = null;
				getMethod = null;
				if (declaration.GetMethod != null)
				{
					// Resolve turns each accessor reference into its declaration. method becomes
					// the getter when there is one, else the setter, and supplies the trailing
					// modifiers.
					getMethod = declaration.GetMethod.Resolve();
					method = getMethod;
				}
				setMethod = null;
				if (declaration.SetMethod != null)
				{
					setMethod = declaration.SetMethod.Resolve();
					if (method == null)
					{
						method = setMethod;
					}
				}

				/* inline */
				isInline = true;
				// isInline stays true unless both accessors exist and differ in visibility,
				// static, final, virtual, abstract or new-slot. Example: a public getter with a
				// private setter makes it false, so each accessor writes its own visibility
				// instead of one shared visibility before the keyword.
				if ((getMethod != null) && (setMethod != null))
				{
					isInline = isInline && (getMethod.Visibility == setMethod.Visibility);
					isInline = isInline && (getMethod.Static == setMethod.Static);
					isInline = isInline && (getMethod.Final == setMethod.Final);
					isInline = isInline && (getMethod.Virtual == setMethod.Virtual);
					isInline = isInline && (getMethod.Abstract == setMethod.Abstract);
					isInline = isInline && (getMethod.NewSlot == setMethod.NewSlot);
				}
				// Shared visibility comes from the getter when present, else the setter, through
				// the IMethodDeclaration overload, which writes visibility only for a bodyless
				// accessor and adds the static keyword when the accessor is static.
				if ((isInline))
				{
					if (getMethod != null)
					{
						this.WriteMethodVisibility(getMethod, this.formatter);
					}
					else if (setMethod != null)
					{
						this.WriteMethodVisibility(setMethod, this.formatter);
					}
				}

				this.formatter.WriteKeyword(StringTable.Get(28867));
				this.formatter.Write(StringTable.Get(186));
				name = ((IMemberReference) declaration).Name;

				this.WriteDeclaration(name, declaration, this.formatter);

				// Indexer parameters go between entries 21303 and 13301; a plain property has none
				// and gets no brackets.
				indexers = declaration.Parameters;
				if (indexers.Count > 0)
				{
					this.formatter.Write(StringTable.Get(21303));
					this.WriteParameterDeclarationCollection(indexers, this.formatter, this.configuration);
					this.formatter.Write(StringTable.Get(13301));
				}

				this.formatter.Write(StringTable.Get(28417));
				this.WriteType(declaration.PropertyType, this.formatter);

				// isInterface is true inside interfaces and for any property with an abstract
				// accessor; the accessor keywords are then written without references to the
				// accessor methods.
				isInterface = false;
				if ((((IMemberReference) declaration).DeclaringType as ITypeDeclaration).Interface)
				{
					isInterface = true;
				}
				if ((getMethod != null) && (getMethod.Abstract))
				{
					isInterface = true;
				}
				if ((setMethod != null) && (setMethod.Abstract))
				{
					isInterface = true;
				}

				// Each accessor starts with the separator; when not inline it carries its own
				// visibility between entries 300 and 1313. Then comes its keyword and, unless
				// isInterface, a reference to the accessor method.
				if (getMethod != null)
				{
					this.formatter.Write(StringTable.Get(186));
					if (!(isInline))
					{
						this.formatter.Write(StringTable.Get(300));
						this.WriteMethodVisibility(getMethod, this.formatter);
						this.formatter.Write(StringTable.Get(1313));
						this.formatter.Write(StringTable.Get(186));
					}
					this.formatter.WriteKeyword(StringTable.Get(28880));
					if (!(isInterface))
					{
						this.formatter.Write(StringTable.Get(186));
						this.WriteMethodReference(getMethod, this.formatter);
					}
				}
				if (setMethod != null)
				{
					this.formatter.Write(StringTable.Get(186));
					if (!(isInline))
					{
						this.formatter.Write(StringTable.Get(300));
						this.WriteMethodVisibility(setMethod, this.formatter);
						this.formatter.Write(StringTable.Get(1313));
						this.formatter.Write(StringTable.Get(186));
					}
					this.formatter.WriteKeyword(StringTable.Get(28889));
					if (!(isInterface))
					{
						this.formatter.Write(StringTable.Get(186));
						this.WriteMethodReference(setMethod, this.formatter);
					}
				}

				if (declaration.Initializer != null)
				{
					this.formatter.Write(StringTable.Get(28748));
					this.WriteExpression(declaration.Initializer, this.formatter);
				}

				this.formatter.Write(StringTable.Get(28237));

				// Modifiers follow the same final/virtual/abstract/new-slot table as
				// WriteMethodModifier, read from method. Example: a virtual accessor that is not
				// new-slot gets 28933; virtual, new-slot and not final gets 28920; abstract gets
				// 28907, plus 28933 when not new-slot. Declaring-type properties are written only
				// inside this branch, so interface properties get none.
				if (!(((IMemberReference) declaration).DeclaringType as ITypeDeclaration).Interface && (method != null))
				{
					if ((method.Final && !(method.NewSlot)))
					{
						this.formatter.Write(StringTable.Get(186));
						this.formatter.WriteKeyword(StringTable.Get(28898));
					}
					if (method.Virtual)
					{
						if (method.Abstract)
						{
							this.formatter.Write(StringTable.Get(186));
							this.formatter.WriteKeyword(StringTable.Get(28907));
						}
						else if (method.NewSlot && !(method.Final))
						{
							this.formatter.Write(StringTable.Get(186));
							this.formatter.WriteKeyword(StringTable.Get(28920));
						}

						if (!(method.NewSlot))
						{
							this.formatter.Write(StringTable.Get(186));
							this.formatter.WriteKeyword(StringTable.Get(28933));
						}
					}
					this.WriteDeclaringType(((IMemberReference) declaration).DeclaringType as ITypeReference, this.formatter);
				}
			}

			/// <summary>
			/// Writes an event as optional attributes, visibility, static keyword, keyword 28946,
			/// name, entry 28417, type and terminator, then trailing modifiers and the
			/// declaring-type properties.
			/// </summary>
			public void WriteEventDeclaration(IEventDeclaration declaration)
			{
				ITypeDeclaration eventDeclaration = default(ITypeDeclaration);
				IMethodDeclaration method = default(IMethodDeclaration);
				if (((string) this.configuration[StringTable.Get(11435)] == StringTable.Get(12733)) && (declaration.Attributes.Count != 0))
				{
					this.WriteCustomAttributesCSharp(declaration, this.formatter);
					this.formatter.WriteLine();
				}

				// The declaring type is resolved to tell interface events apart: they get no
				// visibility and no modifiers.
				eventDeclaration = (((IMemberReference) declaration).DeclaringType as ITypeReference).Resolve();
				//inside interface, don't write visibility
				if ((!(eventDeclaration.Interface)))
				{
					// Visibility is the one the accessors agree on, from
					// GetEventDeclarationVisibility; static keyword 28489 is written when any
					// accessor is static.
					this.WriteMethodVisibility(this.GetEventDeclarationVisibility(declaration), this.formatter);
				}
				if ((this.IsDeclarationStatic(declaration)))
				{
					this.formatter.WriteKeyword(StringTable.Get(28489));
					this.formatter.Write(StringTable.Get(186));
				}
				this.formatter.WriteKeyword(StringTable.Get(28946));
				this.formatter.Write(StringTable.Get(186));
				this.WriteDeclaration(((IMemberReference) declaration).Name, declaration, this.formatter);
				this.formatter.Write(StringTable.Get(28417));
				this.WriteType(declaration.EventType, this.formatter);
				this.formatter.Write(StringTable.Get(28237));
				// Modifiers are read from the add accessor alone, with the same table as
				// properties; an event without an add accessor gets none.
				if (!(eventDeclaration.Interface) && declaration.AddMethod != null)
				{
					method = declaration.AddMethod.Resolve();
					if ((method.Final && !(method.NewSlot)))
					{
						this.formatter.Write(StringTable.Get(186));
						this.formatter.WriteKeyword(StringTable.Get(28898));
					}
					if (method.Virtual)
					{
						if (method.Abstract)
						{
							this.formatter.Write(StringTable.Get(186));
							this.formatter.WriteKeyword(StringTable.Get(28907));
						}
						else if (method.NewSlot && !(method.Final))
						{
							this.formatter.Write(StringTable.Get(186));
							this.formatter.WriteKeyword(StringTable.Get(28920));
						}

						if (!(method.NewSlot))
						{
							this.formatter.Write(StringTable.Get(186));
							this.formatter.WriteKeyword(StringTable.Get(28933));
						}
					}
				}
				this.WriteDeclaringType(((IMemberReference) declaration).DeclaringType as ITypeReference, this.formatter);
			}

			/// <summary>
			/// Recurses to the outermost owner first, so the qualification reads from outer to
			/// inner. Example: Inner nested in Outer writes Outer, entry 22080, Inner, entry 22080,
			/// ready for the member name.
			/// </summary>
			private void WriteDeclaringTypeReference(ITypeReference declaringTypeReference, IFormatter formatter)
			{
				ITypeReference outerDeclaringTypeReference = default(ITypeReference);
				outerDeclaringTypeReference = declaringTypeReference.Owner as ITypeReference;
				if (outerDeclaringTypeReference != null)
				{
					WriteDeclaringTypeReference(outerDeclaringTypeReference, formatter);
				}
				this.WriteType(declaringTypeReference, formatter);
				formatter.Write(StringTable.Get(22080));
			}

			/// <summary>
			/// Walks the owners outward, prepending each owner's ToString and entry 22080, then
			/// prepends the outermost type's namespace unless it is empty. Example: Inner in Outer
			/// in namespace N gives N, 22080, Outer, 22080, Inner; with an empty namespace the
			/// result starts at Outer.
			/// </summary>
			private string GetFullName(ITypeReference reference)
			{
				string name = default(string);
				ITypeReference owner = default(ITypeReference);
				string @namespace = default(string);
				name = reference.ToString();
				while (true)
				{ 
					owner = reference.Owner as ITypeReference;

					if (owner == null)
					{
						@namespace = reference.Namespace;

						if (@namespace.Length == 0)
							return name;

						return @namespace + StringTable.Get(22080) + name;
					} 

					reference = owner;
					name = reference.ToString() + StringTable.Get(22080) + name;
				}
			}

			/// <summary>
			/// Dispatches on the runtime kind of type with the first match winning: references,
			/// arrays, pointers, by-ref types, optional and required modifiers, function pointers,
			/// generic parameters and arguments, and the two constraint kinds. Composite kinds
			/// recurse into their element types; any other kind throws NotSupportedException naming
			/// its CLR type.
			/// </summary>
			private void WriteType(IType type, IFormatter formatter)
			{
				ITypeReference declaringTypeReference = default(ITypeReference);
				string name = default(string);
				IArrayType arrayType = default(IArrayType);
				IArrayDimensionCollection dimensions = default(IArrayDimensionCollection);
				bool literal = default(bool), any = default(bool);
				int num2 = default(int);
				IPointerType pointerType = default(IPointerType);
				IReferenceType referenceType = default(IReferenceType);
				IOptionalModifier omod = default(IOptionalModifier);
				IRequiredModifier rmod = default(IRequiredModifier);
				IFunctionPointer funcPtrType = default(IFunctionPointer);
				int num3 = default(int);
				IGenericParameter gpar = default(IGenericParameter);
				IGenericArgument garg = default(IGenericArgument);
				IType resolvedGarg = default(IType);
				IGenericParameter resolvedGpar = default(IGenericParameter);
				string xref = default(string);
				IReferenceTypeConstraint referenceTypeConstraint = default(IReferenceTypeConstraint);
				IValueTypeConstraint valueTypeConstraint = default(IValueTypeConstraint);

				// A type reference is written by name, with MemberNameFormatter.GetFullName as the
				// cross-reference string and the reference itself as target.
				declaringTypeReference = type as ITypeReference;
				if (declaringTypeReference != null)
				{
					name = MemberNameFormatter.GetFullName(declaringTypeReference);
					WriteTypeReference(declaringTypeReference, name, declaringTypeReference, formatter);
					return;
				}

				arrayType = type as IArrayType;
				if (arrayType != null)
				{
					// Arrays write entry 28955, an optional bounds list, entry 28974 and then the
					// element type, so arrays of arrays recurse one level at a time.
					formatter.Write(StringTable.Get(28955));

					dimensions = arrayType.Dimensions;
					literal = true;
					any = false;
					for (num2 = 0; (num2 < dimensions.Count); num2 = (num2 + 1))
					{
						if (num2 != 0)
							formatter.Write(StringTable.Get(25498));

						// A dimension contributes bounds only when LowerBound is not 0 and
						// UpperBound is not -1; a lower bound of -1 is shown as entry 22080.
						// Example: bounds 1 and 5 give 1, entry 28964, 5, while a zero-based
						// dimension writes only its separator. Bracket 21303 opens at the first
						// bounded dimension and 28969 closes the list after the loop.
						if ((dimensions[num2].LowerBound != 0) && (dimensions[num2].UpperBound != -1))
						{
							if ((dimensions[num2].LowerBound != -1) || (dimensions[num2].UpperBound != -1))
							{
								if (literal)
								{
									literal = false;
									any = true;
									formatter.Write(StringTable.Get(21303));
								}

								formatter.Write((dimensions[num2].LowerBound == -1) ? StringTable.Get(22080) : dimensions[num2].LowerBound.ToString());
								formatter.Write(StringTable.Get(28964));
								formatter.Write((dimensions[num2].UpperBound == -1) ? StringTable.Get(22080) : dimensions[num2].UpperBound.ToString());
							}
						}
					}

					if (any)
						formatter.Write(StringTable.Get(28969));

					formatter.Write(StringTable.Get(28974));

					WriteType(arrayType.ElementType, formatter);

					return;
				}

				pointerType = type as IPointerType;
				if (pointerType != null)
				{
					// Pointers write entry 25195 before the pointee type.
					formatter.Write(StringTable.Get(25195));
					WriteType(pointerType.ElementType, formatter);
					return;
				}

				referenceType = type as IReferenceType;
				if (referenceType != null)
				{	
					// By-ref types write only their element type; the ref or out marker comes from
					// WriteParameterDeclaration instead.
					WriteType(referenceType.ElementType, formatter);
					return;
				}

				omod = type as IOptionalModifier;
				if (omod != null)
				{
					// A modifier follows its element type as keyword 28979 or 28988 with the
					// modifier type in brackets.
					WriteType(omod.ElementType, formatter);
					formatter.Write(StringTable.Get(186));
					formatter.WriteKeyword(StringTable.Get(28979));
					formatter.Write(StringTable.Get(21201));
					WriteType(omod.Modifier, formatter);
					formatter.Write(StringTable.Get(3103));
					return;
				}

				rmod = type as IRequiredModifier;
				if (rmod != null)
				{
					WriteType(rmod.ElementType, formatter);
					formatter.Write(StringTable.Get(186));
					formatter.WriteKeyword(StringTable.Get(28988));
					formatter.Write(StringTable.Get(21201));
					WriteType(rmod.Modifier, formatter);
					formatter.Write(StringTable.Get(3103));
					return;
				}

				funcPtrType = type as IFunctionPointer;
				if (funcPtrType != null)
				{
					// Function pointers write the return type, entry 28997, the parameter types
					// joined by 25498, and entry 3103.
					WriteType(funcPtrType.ReturnType.Type, formatter);
					formatter.Write(StringTable.Get(28997));
					for (num3=0; num3 < funcPtrType.Parameters.Count; num3++)
					{
						if (num3 != 0)
							formatter.Write(StringTable.Get(25498));
						WriteType(funcPtrType.Parameters[num3].ParameterType, formatter);
					}
					formatter.Write(StringTable.Get(3103));
					return;
				}

				// generics
				gpar = type as IGenericParameter;
				if (gpar != null)
				{
					// A generic parameter is written as its plain name, with neither declaration
					// nor reference formatting.
					formatter.Write(gpar.Name);
					return;
				}

				garg = type as IGenericArgument;
				if (garg != null)
				{
					// A generic argument is resolved first. If it resolves to a generic parameter
					// it becomes a reference with xref name plus entry 29002 and no target;
					// otherwise the resolved type is written recursively.
					resolvedGarg = garg.Resolve();
					resolvedGpar = resolvedGarg as IGenericParameter;
					if (resolvedGpar != null)
					{
						xref = resolvedGpar.Name + StringTable.Get(29002);
						formatter.WriteReference(resolvedGpar.Name, xref, null);
						return;
					} 
					WriteType(resolvedGarg, formatter);
					return;
				}

				referenceTypeConstraint = type as IReferenceTypeConstraint;
				if (referenceTypeConstraint != null)
				{
					// The constraint kinds reuse type keywords: a reference-type constraint writes
					// 28489 and a value-type constraint writes 28458.
					formatter.WriteKeyword(StringTable.Get(28489));
					return;
				}

				valueTypeConstraint = type as IValueTypeConstraint;
				if (valueTypeConstraint != null)
				{
					formatter.WriteKeyword(StringTable.Get(28458));
					return;
				}

				throw new System.NotSupportedException(StringTable.Get(29031) + type.GetType().FullName);
			}

			/// <summary>
			/// Writes nothing for interface members. Otherwise visibility is written only when the
			/// method has no body, and the static keyword whenever the method is static. The
			/// declaring type must be an ITypeReference that resolves, since the Interface test is
			/// made without a null check.
			/// </summary>
			private void WriteMethodVisibility(IMethodDeclaration method, IFormatter formatter)
			{
				ITypeDeclaration declaringType = (((IMemberReference) method).DeclaringType as ITypeReference).Resolve();
				if (!declaringType.Interface)
				{
					if (method.Body == null)
					{
						this.WriteMethodVisibility(method.Visibility, formatter);
					}
					if (method.Static)
					{
						formatter.WriteKeyword(StringTable.Get(28489));
						formatter.Write(StringTable.Get(186));
					}
				}
			}

			/// <summary>
			/// Output order: keyword 29056 when the method carries attribute 9771/9812; 28898 for a
			/// final method that is not new-slot; for virtual methods 28907 when abstract or 28920
			/// when new-slot and not final; and last 28933 for any virtual method that is not
			/// new-slot. Example: a final, virtual, not new-slot method writes 28898 then 28933.
			/// Interface methods get nothing.
			/// </summary>
			private void WriteMethodModifier(IMethodDeclaration method, IFormatter formatter)
			{
				ITypeDeclaration declaringType = (((IMemberReference) method).DeclaringType as ITypeReference).Resolve();
				if (!declaringType.Interface)
				{
					if (this.GetAttribute(method, StringTable.Get(9771), StringTable.Get(9812)) != null)
					{
						formatter.Write(StringTable.Get(186));
						formatter.WriteKeyword(StringTable.Get(29056));
					}
					if (method.Final && !method.NewSlot)
					{
						formatter.Write(StringTable.Get(186));
						formatter.WriteKeyword(StringTable.Get(28898));
					}
					if (method.Virtual)
					{
						if (method.Abstract)
						{
							formatter.Write(StringTable.Get(186));
							formatter.WriteKeyword(StringTable.Get(28907));
						}
						else if (method.NewSlot && !method.Final)
						{
							formatter.Write(StringTable.Get(186));
							formatter.WriteKeyword(StringTable.Get(28920));
						}
						if (!method.NewSlot)
						{
							formatter.Write(StringTable.Get(186));
							formatter.WriteKeyword(StringTable.Get(28933));
						}
					}
				}
			}

			/// <summary>
			/// Writes attributes, a by-reference marker, name, entry 28417, type and default value,
			/// in that order. configuration may be null, as GetShortName passes it, and attributes
			/// are then skipped.
			/// </summary>
			private void WriteParameterDeclaration(IParameterDeclaration parameter, IFormatter formatter, ILanguageWriterConfiguration configuration)
			{
				if (configuration != null && configuration[StringTable.Get(11435)] == StringTable.Get(12733) && parameter.Attributes.Count != 0)
				{
					this.WriteCustomAttributesCSharp(parameter, formatter);
					formatter.Write(StringTable.Get(186));
				}

				IType parameterType = parameter.ParameterType;
				IReferenceType referenceType = parameterType as IReferenceType;
				// A by-reference parameter gets keyword 29086 when it carries attribute 9771/29069
				// and keyword 29091 otherwise; WriteType then writes only its element type.
				if (referenceType != null)
				{
					if (this.GetAttribute(parameter, StringTable.Get(9771), StringTable.Get(29069)) != null)
					{
						formatter.WriteKeyword(StringTable.Get(29086));
					}
					else
					{
						formatter.WriteKeyword(StringTable.Get(29091));
					}
					formatter.Write(StringTable.Get(186));
				}

				// Names pass through Write, so a name matching a keyword is escaped. An unnamed
				// parameter is shown as entry 29096 followed by its type text, and a parameter
				// with no type shows entry 23190 in place of the type.
				if (parameter.Name != null && parameter.Name.Length > 0)
				{
					this.Write(parameter.Name, formatter);
				}
				else
				{
					formatter.Write(StringTable.Get(29096));
					if (parameterType != null)
					{
						this.WriteType(parameterType, formatter);
					}
				}

				formatter.Write(StringTable.Get(28417));
				if (parameterType != null)
				{
					this.WriteType(parameterType, formatter);
				}
				else
				{
					formatter.Write(StringTable.Get(23190));
				}

				// A default value appears only when GetDefaultExpression finds the default-value
				// attribute with a single literal argument.
				IExpression defaultValue = this.GetDefaultExpression(parameter);
				if (defaultValue != null)
				{
					formatter.Write(StringTable.Get(28748));
					this.WriteExpression(defaultValue, formatter);
				}
			}

			/// <summary>
			/// Parameters are joined by entry 28770. The last parameter is skipped when its type is
			/// null, while a null type anywhere else is still written. Example: three parameters
			/// whose third has no type write only the first two with one separator.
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
							formatter.Write(StringTable.Get(28770));
						}
						this.WriteParameterDeclaration(parameter, formatter, configuration);
					}
				}
			}

			/// <summary>
			/// The attribute is named by its constructor's declaring type; when that name ends with
			/// entry 29101, nine characters are cut from the end. The name is written as a
			/// reference whose xref is the constructor's signature from GetShortName, followed by
			/// any arguments between 21201 and 3103, joined by 25498.
			/// </summary>
			private void WriteCustomAttribute(ICustomAttribute customAttribute, IFormatter formatter)
			{
				ITypeReference type = ((IMemberReference) customAttribute.Constructor).DeclaringType as ITypeReference;
				string name = type.Name;
				if (name.EndsWith(StringTable.Get(29101)))
				{
					name = name.Substring(0, name.Length - 9);
				}

				this.WriteReference(name, this.GetShortName(customAttribute.Constructor), customAttribute.Constructor, formatter);

				IExpressionCollection arguments = customAttribute.Arguments;
				if (arguments.Count != 0)
				{
					formatter.Write(StringTable.Get(21201));
					for (int index = 0; index < arguments.Count; index++)
					{
						if (index != 0)
						{
							formatter.Write(StringTable.Get(25498));
						}
						this.WriteExpression(arguments[index], formatter);
					}
					formatter.Write(StringTable.Get(3103));
				}
			}

			/// <summary>
			/// First drops attributes of type 9771/29114 from assembly 16598, the attribute
			/// GetDefaultExpression reads as a parameter default, so a parameter's default is shown
			/// once, after its type. Nothing is written when no attributes remain.
			/// </summary>
			private void WriteCustomAttributesCSharp(Reflector.CodeModel.ICustomAttributeProvider provider, IFormatter formatter)
			{
				ArrayList attributes = new ArrayList();
				for (int index = 0; index < provider.Attributes.Count; index++)
				{
					ICustomAttribute attribute = provider.Attributes[index];
					if (!IsType(((IMemberReference) attribute.Constructor).DeclaringType, StringTable.Get(9771), StringTable.Get(29114), StringTable.Get(16598)))
					{
						attributes.Add(attribute);
					}
				}

				if (attributes.Count > 0)
				{
					string prefix = null;

					IAssembly assembly = provider as IAssembly;
					if (assembly != null)
					{
						prefix = StringTable.Get(29155);
					}

					IModule module = provider as IModule;
					if (module != null)
					{
						prefix = StringTable.Get(23037);
					}

					// Assembly and module attributes each get their own bracket with target
					// keyword 29155 or 23037, on separate lines with no newline after the last;
					// the caller adds it. All other providers put their attributes in one bracket
					// joined by 25498.
					if (assembly != null || module != null)
					{
						for (int index = 0; index < attributes.Count; index++)
						{
							ICustomAttribute attribute = (ICustomAttribute) attributes[index];
							formatter.Write(StringTable.Get(21303));
							formatter.WriteKeyword(prefix);
							formatter.Write(StringTable.Get(186));
							this.WriteCustomAttribute(attribute, formatter);
							formatter.Write(StringTable.Get(13301));

							if (index != attributes.Count - 1)
							{
								formatter.WriteLine();
							}
						}
						return;
					}

					formatter.Write(StringTable.Get(21303));
					if (prefix != null)
					{
						formatter.WriteKeyword(prefix);
						formatter.Write(StringTable.Get(186));
					}

					for (int index = 0; index < attributes.Count; index++)
					{
						if (index != 0)
						{
							formatter.Write(StringTable.Get(25498));
						}
						ICustomAttribute attribute = (ICustomAttribute) attributes[index];
						this.WriteCustomAttribute(attribute, formatter);
					}
					formatter.Write(StringTable.Get(13301));
				}
			}

			/// <summary>
			/// Writes nothing for an empty collection; otherwise the arguments joined by 25498
			/// between 23209 and 23214, the same entries WriteBinaryOperator uses for less-than and
			/// greater-than.
			/// </summary>
			private void WriteGenericArguments(ITypeCollection genericArguments, IFormatter formatter)
			{
				if (genericArguments.Count > 0)
				{
					formatter.Write(StringTable.Get(23209));
					for (int index = 0; index < genericArguments.Count; index++)
					{
						if (index != 0)
						{
							formatter.Write(StringTable.Get(25498));
						}
						this.WriteType(genericArguments[index], formatter);
					}
					formatter.Write(StringTable.Get(23214));
				}
			}

			/// <summary>
			/// Only generic parameters with constraints contribute. Keyword 29168 opens the clause
			/// once; each constraint is the parameter name, a separator, and either keyword 29177
			/// with 28784 for a default-constructor constraint or keyword 29182 with the constraint
			/// type. Everything is joined by 25498, so T with two constraints writes T twice, and
			/// the clause ends with 28237 and a newline only when something was written.
			/// </summary>
			private void WriteGenericConstraints(ITypeCollection genericArguments, IFormatter formatter)
			{
				if (genericArguments.Count > 0)
				{
					bool first = true;
					for (int index = 0; index < genericArguments.Count; index++)
					{
						IGenericParameter parameter = genericArguments[index] as IGenericParameter;
						if (parameter != null && parameter.Constraints.Count > 0)
						{
							if (first)
							{
								formatter.WriteKeyword(StringTable.Get(29168));
								formatter.Write(StringTable.Get(186));
								first = false;
							}
							else
							{
								formatter.Write(StringTable.Get(25498));
							}

							for (int constraintIndex = 0; constraintIndex < parameter.Constraints.Count; constraintIndex++)
							{
								if (constraintIndex != 0)
								{
									formatter.Write(StringTable.Get(25498));
								}

								formatter.Write(parameter.Name);
								formatter.Write(StringTable.Get(186));

								if (parameter.Constraints[constraintIndex] is IDefaultConstructorConstraint)
								{
									formatter.WriteKeyword(StringTable.Get(29177));
									formatter.Write(StringTable.Get(186));
									formatter.WriteKeyword(StringTable.Get(28784));
								}
								else
								{
									formatter.WriteKeyword(StringTable.Get(29182));
									formatter.Write(StringTable.Get(186));
									this.WriteType(parameter.Constraints[constraintIndex], formatter);
								}
							}
						}
					}

					if (!first)
					{
						formatter.Write(StringTable.Get(28237));
						formatter.WriteLine();
					}
				}
			}

			/// <summary>
			/// Public entry point writing to the writer's own formatter; the private overload takes
			/// the formatter explicitly.
			/// </summary>
			public void WriteExpression(IExpression expression)
			{
				this.WriteExpression(expression, this.formatter);
			}

			/// <summary>
			/// A null expression throws ArgumentNullException. The is-tests run in order and the
			/// first match wins, so an object implementing several of these interfaces goes to the
			/// earliest; ITryCastExpression and ICanCastExpression, for example, are tested before
			/// ICastExpression. Unknown kinds become a comment naming the CLR type rather than an
			/// exception.
			/// </summary>
			private void WriteExpression(IExpression expression, IFormatter formatter)
			{
				if (expression == null)
				{
					throw new ArgumentNullException(StringTable.Get(21607));
				}

				if (expression is ILiteralExpression)
				{
					this.WriteLiteralExpression(expression as ILiteralExpression, formatter);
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
				else if (expression is IAssignExpression)
				{
					this.WriteAssignExpression(expression as IAssignExpression, formatter);
				}
				else
				{
					formatter.WriteComment(StringTable.Get(29187) + expression.GetType().Name + StringTable.Get(21013));
				}
			}

			/// <summary>
			/// Joined by entry 25498; an empty collection writes nothing.
			/// </summary>
			private void WriteExpressionCollection(IExpressionCollection expressions, IFormatter formatter)
			{
				for (int index = 0; index < expressions.Count; index++)
				{
					if (index != 0)
					{
						formatter.Write(StringTable.Get(25498));
					}
					this.WriteExpression(expressions[index], formatter);
				}
			}

			/// <summary>
			/// Written as keyword 3751 with the generic argument's type in brackets.
			/// </summary>
			private void WriteGenericDefaultExpression(IGenericDefaultExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(3751));
				formatter.Write(StringTable.Get(21201));
				this.WriteType(expression.GenericArgument, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// Written as keyword 29240 with the typed-reference expression as its single argument.
			/// </summary>
			private void WriteTypeOfTypedReferenceExpression(ITypeOfTypedReferenceExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(29240));
				formatter.Write(StringTable.Get(21201));
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// Written as keyword 29253 with the expression and the target type as two bracketed
			/// arguments.
			/// </summary>
			private void WriteValueOfTypedReferenceExpression(IValueOfTypedReferenceExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(29253));
				formatter.Write(StringTable.Get(21201));
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(StringTable.Get(25498));
				this.WriteType(expression.TargetType, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// A member initializer writes the member, entry 28748 and the value, as an assignment
			/// does.
			/// </summary>
			private void WriteMemberInitializerExpression(IMemberInitializerExpression expression, IFormatter formatter)
			{
				this.WriteMemberReference(expression.Member, formatter);
				formatter.Write(StringTable.Get(28748));
				this.WriteExpression(expression.Value, formatter);
			}

			/// <summary>
			/// The four type tests are independent rather than else-if; a member that is none of
			/// these kinds writes nothing.
			/// </summary>
			private void WriteMemberReference(IMemberReference memberReference, IFormatter formatter)
			{
				IFieldReference fieldReference = memberReference as IFieldReference;
				if (fieldReference != null)
				{
					this.WriteFieldReference(fieldReference, formatter);
				}

				IMethodReference methodReference = memberReference as IMethodReference;
				if (methodReference != null)
				{
					this.WriteMethodReference(methodReference, formatter);
				}

				IPropertyReference propertyReference = memberReference as IPropertyReference;
				if (propertyReference != null)
				{
					this.WritePropertyReference(propertyReference, formatter);
				}

				IEventReference eventReference = memberReference as IEventReference;
				if (eventReference != null)
				{
					this.WriteEventReference(eventReference, formatter);
				}
			}

			private void WriteTargetExpression(IExpression expression, IFormatter formatter)
			{
				this.WriteExpression(expression, formatter);
			}

			/// <summary>
			/// For a generic type definition, one with arguments but no GenericType, the argument
			/// count is appended between 23209 and 23214 after the name. Example: a definition with
			/// two parameters gets 2 in those brackets; an instantiation does not, because
			/// WriteType has already written its arguments.
			/// </summary>
			private void WriteTypeOfExpression(ITypeOfExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(29270));
				formatter.Write(StringTable.Get(21201));
				this.WriteType(expression.Type, formatter);

				ITypeReference typeReference = expression.Type as ITypeReference;
				if (typeReference != null && typeReference.GenericArguments.Count > 0 && typeReference.GenericType == null)
				{
					formatter.Write(StringTable.Get(23209));
					formatter.Write(typeReference.GenericArguments.Count.ToString());
					formatter.Write(StringTable.Get(23214));
				}

				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// Written as keyword 29279 with the declaring type, entry 22080 and the field
			/// reference, plus the optional type after 25498.
			/// </summary>
			private void WriteFieldOfExpression(IFieldOfExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(29279));
				formatter.Write(StringTable.Get(21201));
				this.WriteType(((IMemberReference) expression.Field).DeclaringType, formatter);
				formatter.Write(StringTable.Get(22080));
				formatter.WriteReference(((IMemberReference) expression.Field).Name, this.GetShortName(expression.Field), expression.Field);
				if (expression.Type != null)
				{
					formatter.Write(StringTable.Get(25498));
					this.WriteType(expression.Type, formatter);
				}
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// Same layout as the field form with keyword 29292 and the method's name and
			/// signature.
			/// </summary>
			private void WriteMethodOfExpression(IMethodOfExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(29292));
				formatter.Write(StringTable.Get(21201));
				this.WriteType(((IMemberReference) expression.Method).DeclaringType, formatter);
				formatter.Write(StringTable.Get(22080));
				formatter.WriteReference(((IMemberReference) expression.Method).Name, this.GetShortName(expression.Method), expression.Method);
				if (expression.Type != null)
				{
					formatter.Write(StringTable.Get(25498));
					this.WriteType(expression.Type, formatter);
				}
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// A non-empty initializer produces keyword 29305, a separator, keyword 22075 and the
			/// initializer, whose own 21303/13301 brackets sit inside the 21201/3103 pair.
			/// Otherwise keyword 29314, the type and the dimension sizes in 21303/13301; an
			/// initializer with no expressions also takes this second form.
			/// </summary>
			private void WriteArrayCreateExpression(IArrayCreateExpression expression, IFormatter formatter)
			{
				IBlockExpression initializer = expression.Initializer;
				if (initializer != null && initializer.Expressions.Count > 0)
				{
					formatter.WriteKeyword(StringTable.Get(29305));
					formatter.Write(StringTable.Get(186));
					formatter.WriteKeyword(StringTable.Get(22075));
					formatter.Write(StringTable.Get(21201));
					this.WriteBlockExpression(initializer, formatter);
					formatter.Write(StringTable.Get(3103));
					return;
				}

				formatter.WriteKeyword(StringTable.Get(29314));
				formatter.Write(StringTable.Get(186));
				this.WriteType(expression.Type, formatter);
				formatter.Write(StringTable.Get(21303));
				this.WriteExpressionCollection(expression.Dimensions, formatter);
				formatter.Write(StringTable.Get(13301));
			}

			/// <summary>
			/// Block expressions are the bracketed list form, used for array initializers and
			/// object initializers alike.
			/// </summary>
			private void WriteBlockExpression(IBlockExpression expression, IFormatter formatter)
			{
				formatter.Write(StringTable.Get(21303));
				this.WriteExpressionCollection(expression.Expressions, formatter);
				formatter.Write(StringTable.Get(13301));
			}

			/// <summary>
			/// Writes keyword 28844 and a separator; WriteTarget adds no member separator after a
			/// base reference, so the member name follows that separator directly.
			/// </summary>
			private void WriteBaseReferenceExpression(IBaseReferenceExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(28844));
				formatter.Write(StringTable.Get(186));
			}

			/// <summary>
			/// Written in call form: the target type followed by the expression in 21201/3103.
			/// </summary>
			private void WriteTryCastExpression(ITryCastExpression expression, IFormatter formatter)
			{
				this.WriteType(expression.TargetType, formatter);
				formatter.Write(StringTable.Get(21201));
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// Same shape as WriteCastExpression with keyword 29182 instead of 29319; 29182 is also
			/// the constraint keyword in WriteGenericConstraints.
			/// </summary>
			private void WriteCanCastExpression(ICanCastExpression expression, IFormatter formatter)
			{
				formatter.Write(StringTable.Get(21201));
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword(StringTable.Get(29182));
				formatter.Write(StringTable.Get(186));
				this.WriteType(expression.TargetType, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			private void WriteCastExpression(ICastExpression expression, IFormatter formatter)
			{
				formatter.Write(StringTable.Get(21201));
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword(StringTable.Get(29319));
				formatter.Write(StringTable.Get(186));
				this.WriteType(expression.TargetType, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// Keyword 29464 and the variable, then a new line and the continued body, which may
			/// continue again.
			/// </summary>
			private void WriteQueryContinuation(IQueryContinuation continuation, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(29464));
				formatter.Write(StringTable.Get(186));
				this.WriteDeclaration(continuation.Variable.Name, formatter);
				formatter.WriteLine();
				this.WriteQueryBody(continuation.Body, formatter);
			}

			/// <summary>
			/// Clause kinds other than the five listed throw NotSupportedException.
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
			/// Only select and group operations are handled; any other kind throws
			/// NotSupportedException.
			/// </summary>
			private void WriteQueryOperation(IQueryOperation operation, IFormatter formatter)
			{
				if (operation is ISelectOperation)
				{
					this.WriteSelectOperation(operation as ISelectOperation, formatter);
				}
				else if (operation is IGroupOperation)
				{
					this.WriteGroupOperation(operation as IGroupOperation, formatter);
				}
				else
				{
					throw new NotSupportedException();
				}
			}

			/// <summary>
			/// Keyword 29473, the range variable, keyword 29482 and the source expression.
			/// </summary>
			private void WriteFromClause(IFromClause clause, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(29473));
				formatter.Write(StringTable.Get(186));
				this.WriteDeclaration(clause.Variable.Name, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword(StringTable.Get(29482));
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(clause.Expression, formatter);
			}

			private void WriteWhereClause(IWhereClause clause, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(29168));
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(clause.Expression, formatter);
			}

			private void WriteLetClause(ILetClause clause, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(21616));
				formatter.Write(StringTable.Get(186));
				this.WriteDeclaration(clause.Variable.Name, formatter);
				formatter.Write(StringTable.Get(21244));
				this.WriteExpression(clause.Expression, formatter);
			}

			/// <summary>
			/// Written in fixed order: keyword 29487 and variable, 29482 and In, 29496 and On,
			/// 29501 and Equality, then 29464 and Into when present. Entries 29482 and 29464 are
			/// the same ones the from clause and continuation use.
			/// </summary>
			private void WriteJoinClause(IJoinClause clause, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(29487));
				formatter.Write(StringTable.Get(186));
				this.WriteDeclaration(clause.Variable.Name, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword(StringTable.Get(29482));
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(clause.In, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword(StringTable.Get(29496));
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(clause.On, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword(StringTable.Get(29501));
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(clause.Equality, formatter);
				if (clause.Into != null)
				{
					formatter.Write(StringTable.Get(186));
					formatter.WriteKeyword(StringTable.Get(29464));
					formatter.Write(StringTable.Get(186));
					this.WriteDeclaration(clause.Into.Name, formatter);
				}
			}

			/// <summary>
			/// Ascending is the unmarked default; only Descending adds keyword 29523.
			/// </summary>
			private void WriteOrderClause(IOrderClause clause, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(29510));
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(clause.Expression, formatter);
				if (clause.Direction == OrderDirection.Descending)
				{
					formatter.Write(StringTable.Get(186));
					formatter.WriteKeyword(StringTable.Get(29523));
				}
			}

			private void WriteSelectOperation(ISelectOperation operation, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(11640));
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(operation.Expression, formatter);
			}

			private void WriteGroupOperation(IGroupOperation operation, IFormatter formatter)
			{
				formatter.WriteKeyword(StringTable.Get(29540));
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(operation.Item, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword(StringTable.Get(29549));
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(operation.Key, formatter);
			}

			/// <summary>
			/// A snippet is written as a comment holding its raw text, not as code.
			/// </summary>
			private void WriteSnippetExpression(ISnippetExpression expression, IFormatter formatter)
			{
				formatter.WriteComment(expression.Value);
			}

			/// <summary>
			/// BitwiseNot and BooleanNot write the same keyword; Negate writes entry 21018, the
			/// subtraction entry, as a prefix. Increments and decrements are written in call form
			/// with the operand between 29559 or 29568 and 3103, so pre and post forms come out
			/// alike. Other operators throw NotSupportedException carrying the operator name.
			/// </summary>
			private void WriteUnaryExpression(IUnaryExpression expression, IFormatter formatter)
			{
				switch (expression.Operator)
				{
					case UnaryOperator.BitwiseNot:
						formatter.WriteKeyword(StringTable.Get(29554));
						formatter.Write(StringTable.Get(186));
						this.WriteExpression(expression.Expression, formatter);
						break;

					case UnaryOperator.BooleanNot:
						formatter.WriteKeyword(StringTable.Get(29554));
						formatter.Write(StringTable.Get(186));
						this.WriteExpression(expression.Expression, formatter);
						break;

					case UnaryOperator.Negate:
						formatter.Write(StringTable.Get(21018));
						this.WriteExpression(expression.Expression, formatter);
						break;

					case UnaryOperator.PreIncrement:
					case UnaryOperator.PostIncrement:
						formatter.Write(StringTable.Get(29559));
						this.WriteExpression(expression.Expression, formatter);
						formatter.Write(StringTable.Get(3103));
						break;

					case UnaryOperator.PreDecrement:
					case UnaryOperator.PostDecrement:
						formatter.Write(StringTable.Get(29568));
						this.WriteExpression(expression.Expression, formatter);
						formatter.Write(StringTable.Get(3103));
						break;

					default:
						throw new NotSupportedException(expression.Operator.ToString());
				}
			}

			/// <summary>
			/// Every binary expression is wrapped in 21201/3103, so nesting is explicit and no
			/// precedence rules are needed. Example: Add(a, Multiply(b, c)) writes the outer
			/// opener, a, the Add entry, the inner opener, b, the Multiply entry, c and both
			/// closers, with a separator on each side of each operator.
			/// </summary>
			private void WriteBinaryExpression(IBinaryExpression expression, IFormatter formatter)
			{
				formatter.Write(StringTable.Get(21201));
				this.WriteExpression(expression.Left, formatter);
				formatter.Write(StringTable.Get(186));
				this.WriteBinaryOperator(expression.Operator, formatter);
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(expression.Right, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// Symbol-like operators go through Write and word-like ones through WriteKeyword.
			/// Identity and value comparisons share output, as do BitwiseOr with BooleanOr and
			/// BitwiseAnd with BooleanAnd, so the written form does not tell them apart. Unlisted
			/// operators throw NotSupportedException with the operator name.
			/// </summary>
			private void WriteBinaryOperator(BinaryOperator operatorType, IFormatter formatter)
			{
				switch (operatorType)
				{
					case BinaryOperator.Add:
						formatter.Write(StringTable.Get(1480));
						break;

					case BinaryOperator.Subtract:
						formatter.Write(StringTable.Get(21018));
						break;

					case BinaryOperator.Multiply:
						formatter.Write(StringTable.Get(18809));
						break;

					case BinaryOperator.Divide:
						formatter.WriteKeyword(StringTable.Get(29577));
						break;

					case BinaryOperator.Modulus:
						formatter.WriteKeyword(StringTable.Get(29582));
						break;

					case BinaryOperator.ShiftLeft:
						formatter.WriteKeyword(StringTable.Get(29587));
						break;

					case BinaryOperator.ShiftRight:
						formatter.WriteKeyword(StringTable.Get(29592));
						break;

					case BinaryOperator.IdentityInequality:
					case BinaryOperator.ValueInequality:
						formatter.Write(StringTable.Get(29597));
						break;

					case BinaryOperator.IdentityEquality:
					case BinaryOperator.ValueEquality:
						formatter.Write(StringTable.Get(23827));
						break;

					case BinaryOperator.BitwiseOr:
						formatter.WriteKeyword(StringTable.Get(29602));
						break;

					case BinaryOperator.BitwiseAnd:
						formatter.WriteKeyword(StringTable.Get(29607));
						break;

					case BinaryOperator.BitwiseExclusiveOr:
						formatter.WriteKeyword(StringTable.Get(29612));
						break;

					case BinaryOperator.BooleanOr:
						formatter.WriteKeyword(StringTable.Get(29602));
						break;

					case BinaryOperator.BooleanAnd:
						formatter.WriteKeyword(StringTable.Get(29607));
						break;

					case BinaryOperator.LessThan:
						formatter.Write(StringTable.Get(23209));
						break;

					case BinaryOperator.LessThanOrEqual:
						formatter.Write(StringTable.Get(29617));
						break;

					case BinaryOperator.GreaterThan:
						formatter.Write(StringTable.Get(23214));
						break;

					case BinaryOperator.GreaterThanOrEqual:
						formatter.Write(StringTable.Get(29622));
						break;

					default:
						throw new NotSupportedException(operatorType.ToString());
				}
			}

			/// <summary>
			/// Builds a literal from runs: printable characters inside single-quoted runs, and each
			/// character below space outside quotes as '#' plus its decimal code. Example: a, tab,
			/// b gives 'a'#9'b'. An apostrophe writes entry 29627 inside a run and 29632 outside
			/// and leaves the run state unchanged. An empty value returns entry 29627.
			/// </summary>
			private string QuoteLiteralString(string value)
			{
				bool quoted = false;
				StringBuilder builder = new StringBuilder(value.Length + 5);
				if (value == null || value.Length == 0)
				{
					return StringTable.Get(29627);
				}

				for (int index = 0; index < value.Length; index++)
				{
					char character = value[index];
					if (character < ' ')
					{
						if (quoted)
						{
							builder.Append('\'');
							quoted = false;
						}
						builder.Append('#');
						builder.Append(((ushort) character).ToString());
					}
					else if (character == '\'')
					{
						if (quoted)
						{
							builder.Append(StringTable.Get(29627));
						}
						else
						{
							builder.Append(StringTable.Get(29632));
						}
					}
					else
					{
						if (!quoted)
						{
							builder.Append('\'');
							quoted = true;
						}
						builder.Append(character);
					}
				}

				// A run still open at the end is closed, so the result never ends inside a quote.
				if (quoted)
				{
					builder.Append('\'');
					quoted = false;
				}

				return builder.ToString();
			}

			/// <summary>
			/// Dispatches on the CLR type of Value: null writes entry 29637, strings go through
			/// QuoteLiteralString, integral types through WriteNumber, and float, double and
			/// decimal use the invariant culture so the decimal point does not depend on the user's
			/// locale. Any other type throws ArgumentException.
			/// </summary>
			private void WriteLiteralExpression(ILiteralExpression literal, IFormatter formatter)
			{
				object value = literal.Value;
				if (value == null)
				{
					formatter.WriteLiteral(StringTable.Get(29637));
				}
				else if (value is char)
				{
					// A char is written as entry 25534 followed by its code as a decimal number;
					// for example 'A' gives 25534 then 65.
					formatter.WriteLiteral(StringTable.Get(25534) + ((ushort) (char) value).ToString());
				}
				else if (value is string)
				{
					formatter.WriteLiteral(this.QuoteLiteralString((string) value));
				}
				else if (value is byte)
				{
					this.WriteNumber((byte) value, formatter);
				}
				else if (value is sbyte)
				{
					this.WriteNumber((sbyte) value, formatter);
				}
				else if (value is short)
				{
					this.WriteNumber((short) value, formatter);
				}
				else if (value is ushort)
				{
					this.WriteNumber((ushort) value, formatter);
				}
				else if (value is int)
				{
					this.WriteNumber((int) value, formatter);
				}
				else if (value is uint)
				{
					this.WriteNumber((uint) value, formatter);
				}
				else if (value is long)
				{
					this.WriteNumber((long) value, formatter);
				}
				else if (value is ulong)
				{
					this.WriteNumber((ulong) value, formatter);
				}
				else if (value is float)
				{
					formatter.WriteLiteral(((float) value).ToString(CultureInfo.InvariantCulture));
				}
				else if (value is double)
				{
					formatter.WriteLiteral(((double) value).ToString(StringTable.Get(29642), CultureInfo.InvariantCulture));
				}
				else if (value is decimal)
				{
					formatter.WriteLiteral(((decimal) value).ToString(CultureInfo.InvariantCulture));
				}
				else if (value is bool)
				{
					// true writes entry 12733, the same text configuration switches are compared
					// to; false writes entry 11426.
					formatter.WriteLiteral((bool) value ? StringTable.Get(12733) : StringTable.Get(11426));
				}
				else if (value is byte[])
				{
					// Byte arrays are written between 28857 and 21013, each byte as entry 29647
					// plus the byte in format 9043, joined by 25498.
					formatter.Write(StringTable.Get(28857));
					byte[] bytes = (byte[]) value;
					for (int index = 0; index < bytes.Length; index++)
					{
						if (index != 0)
						{
							formatter.Write(StringTable.Get(25498));
						}
						formatter.WriteLiteral(StringTable.Get(29647) + bytes[index].ToString(StringTable.Get(9043), CultureInfo.InvariantCulture));
					}
					formatter.Write(StringTable.Get(21013));
				}
				else
				{
					throw new ArgumentException(StringTable.Get(29652), StringTable.Get(21184));
				}
			}

			/// <summary>
			/// Formats through IFormattable with the invariant culture: Decimal uses the default
			/// format, Hexadecimal writes entry 21528 before the value in format 1081.
			/// GetNumberFormat never returns Automatic, so these two cases cover every call.
			/// </summary>
			private void WriteNumber(IConvertible value, IFormatter formatter)
			{
				IFormattable formattable = (IFormattable) value;
				switch (this.GetNumberFormat(value))
				{
					case CSharpLanguageWriter.NumberFormat.Decimal:
						formatter.WriteLiteral(formattable.ToString(null, CultureInfo.InvariantCulture));
						break;

					case CSharpLanguageWriter.NumberFormat.Hexadecimal:
						formatter.WriteLiteral(StringTable.Get(21528) + formattable.ToString(StringTable.Get(1081), CultureInfo.InvariantCulture));
						break;
				}
			}

			/// <summary>
			/// A fixed configured format is returned unchanged. Under Automatic the value is
			/// widened to long: below 16 it is decimal, a multiple of 10 below 1000 is decimal,
			/// anything else hexadecimal. Examples: 9 and 100 are decimal, 255 is hexadecimal, and
			/// 1000 is hexadecimal because it is not below 1000. Negative values are below 16 and
			/// therefore decimal.
			/// </summary>
			private CSharpLanguageWriter.NumberFormat GetNumberFormat(IConvertible value)
			{
				CSharpLanguageWriter.NumberFormat format = this.numberFormat;
				if (format == CSharpLanguageWriter.NumberFormat.Automatic)
				{
					// ulong is cast directly because IConvertible.ToInt64 throws OverflowException
					// for values above long.MaxValue.
					long number = (value is ulong) ? (long) (ulong) value : value.ToInt64(CultureInfo.InvariantCulture);
					if (number < 16)
					{
						return CSharpLanguageWriter.NumberFormat.Decimal;
					}
					if (((number % 10) == 0) && (number < 1000))
					{
						return CSharpLanguageWriter.NumberFormat.Decimal;
					}
					return CSharpLanguageWriter.NumberFormat.Hexadecimal;
				}
				return format;
			}

			private void WriteTypeReference(ITypeReference typeReference, IFormatter formatter)
			{
				this.WriteType(typeReference, formatter);
			}

			/// <summary>
			/// For a type in namespace 16598 whose name is a key of typeAliases, the alias replaces
			/// the name. A generic instance is written as a reference to its generic definition
			/// followed by its own arguments; any other type refers to target.
			/// </summary>
			private void WriteTypeReference(ITypeReference typeReference, string xref, object target, IFormatter formatter)
			{
				string name = typeReference.Name;
				if (typeReference.Namespace == StringTable.Get(16598) && typeAliases.Contains(name))
				{
					name = (string) typeAliases[name];
				}

				if (typeReference.GenericType != null)
				{
					this.WriteReference(name, xref, typeReference.GenericType, formatter);
					this.WriteGenericArguments(typeReference.GenericArguments, formatter);
					return;
				}

				this.WriteReference(name, xref, target, formatter);
			}

			/// <summary>
			/// Field, property and event references all link to the member itself with its
			/// GetShortName signature as xref.
			/// </summary>
			private void WriteFieldReference(IFieldReference reference, IFormatter formatter)
			{
				this.WriteReference(((IMemberReference) reference).Name, GetShortName(reference), reference, formatter);
			}

			/// <summary>
			/// A generic method instance links to its GenericMethod definition and then writes its
			/// own generic arguments; a plain method links to itself.
			/// </summary>
			private void WriteMethodReference(IMethodReference reference, IFormatter formatter)
			{
				if (reference.GenericMethod != null)
				{
					this.WriteReference(((IMemberReference) reference).Name, GetShortName(reference), reference.GenericMethod, formatter);
					this.WriteGenericArguments(reference.GenericArguments, formatter);
					return;
				} 
				else 
				{
					this.WriteReference(((IMemberReference) reference).Name, GetShortName(reference), reference, formatter);
				}
			}

			private void WritePropertyReference(IPropertyReference reference, IFormatter formatter)
			{
				this.WriteReference(((IMemberReference) reference).Name, GetShortName(reference), reference, formatter);
			}

			private void WriteEventReference(IEventReference reference, IFormatter formatter)
			{
				this.WriteReference(((IMemberReference) reference).Name, GetShortName(reference), reference, formatter);
			}

			public void WriteStatement(IStatement statement)
			{
				this.WriteStatement(statement, this.formatter);
			}

			private void WriteStatement(IStatement statement, IFormatter formatter)
			{
				this.WriteStatement(statement, formatter, false);
			}

			/// <summary>
			/// Dispatch in order with the first match winning; lastInBody reaches only
			/// WriteMethodReturnStatement. An unknown statement kind throws ArgumentException.
			/// </summary>
			private void WriteStatement(IStatement statement, IFormatter formatter, bool lastInBody)
			{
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
					this.WriteMethodReturnStatement(statement as IMethodReturnStatement, formatter, lastInBody);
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
					this.WriteTryCatchFinallyStatement(statement as ITryCatchFinallyStatement, formatter);
				}
				else if (statement is IThrowExceptionStatement)
				{
					this.WriteThrowExceptionStatement(statement as IThrowExceptionStatement, formatter);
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
					throw new ArgumentException(StringTable.Get(29697), StringTable.Get(21607));
				}
			}

			/// <summary>
			/// Called before each closing line and by WriteIndexer, so at most one pending level is
			/// undone each time.
			/// </summary>
			private void ResetFirstIndent(IFormatter formatter)
			{
				if (this.indent > 0)
				{
					formatter.WriteOutdent();
					indent = 0;
				}
			}

			/// <summary>
			/// Sets rather than adds, so repeated calls still leave a single pending level.
			/// </summary>
			private void IncreaseFirstIndent()
			{
				indent = 1;
			}

			/// <summary>
			/// Separator between statements, called first by every statement writer. The first
			/// statement of a sequence finds indenting true, clears it and writes nothing; later
			/// ones end the previous statement with 28237 and a newline unless space is set.
			/// Example: for A then B in a block, A writes no terminator, B writes the terminator
			/// and newline before itself, and B's own ending is left to the enclosing writer.
			/// </summary>
			private void WriteIndexer(IFormatter formatter)
			{
				if (this.indenting)
				{
					this.indenting = false;
				}
				else if (!this.space)
				{
					formatter.Write(StringTable.Get(28237));
					formatter.WriteLine();
				}
				ResetFirstIndent(formatter);
			}

			/// <summary>
			/// Raises curlyBrace while the block is written so return statements know their depth;
			/// an empty block writes nothing and leaves indenting as it was.
			/// </summary>
			private void WriteBlockStatement(IBlockStatement block, IFormatter formatter)
			{
				this.curlyBrace++;
				if (block.Statements.Count > 0)
				{
					ArrangeBlockStatement(block.Statements, formatter);
				}
				this.curlyBrace--;
			}

			/// <summary>
			/// Marks the sequence start, then tells each statement whether it is the last of this
			/// list; only a return in the method's own block at depth 1 acts on that.
			/// </summary>
			private void ArrangeBlockStatement(IStatementCollection list, IFormatter formatter)
			{
				int index = default(int);
				this.indenting = true;
				for (index = 0; (index < list.Count); index = (index + 1))
				{
					this.WriteStatement(list[index], formatter, (index == (list.Count - 1)));
				}
			}

			/// <summary>
			/// Written as keyword 29730 with destination, source and length as three arguments.
			/// </summary>
			private void WriteMemoryCopyStatement(IMemoryCopyStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword(StringTable.Get(29730));
				formatter.Write(StringTable.Get(21201));
				this.WriteExpression(statement.Destination, formatter);
				formatter.Write(StringTable.Get(25498));
				this.WriteExpression(statement.Source, formatter);
				formatter.Write(StringTable.Get(25498));
				this.WriteExpression(statement.Length, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// Written as keyword 29739 with offset, value and length as three arguments.
			/// </summary>
			private void WriteMemoryInitializeStatement(IMemoryInitializeStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword(StringTable.Get(29739));
				formatter.Write(StringTable.Get(21201));
				this.WriteExpression(statement.Offset, formatter);
				formatter.Write(StringTable.Get(25498));
				this.WriteExpression(statement.Value, formatter);
				formatter.Write(StringTable.Get(25498));
				this.WriteExpression(statement.Length, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			private void WriteDebugBreakStatement(IDebugBreakStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword(StringTable.Get(29752));
			}

			private bool FilterType()
			{
				return false;
			}

			/// <summary>
			/// A declaring type that is not an ITypeReference, or that does not resolve, counts as
			/// not an enumeration.
			/// </summary>
			private static bool IsCSharpEnumLiteral(IFieldDeclaration field)
			{
				ITypeReference declaringType = ((IMemberReference)field).DeclaringType as ITypeReference;
				ITypeDeclaration type = (declaringType != null) ? declaringType.Resolve() : null;
				return type != null && MemberNameFormatter.IsEnumeration(type);
			}

			/// <summary>
			/// Every member ends with the name of its declaring type and its assembly as
			/// properties.
			/// </summary>
			private void WriteDeclaringType(ITypeReference type, IFormatter formatter)
			{
				// A null type writes neither the declaring-type nor the assembly property.
				if (type != null)
				{
					formatter.WriteProperty("Declaring Type", this.GetFullName(type));
					this.WriteAssemblyInformation(MemberNameFormatter.GetAssemblyReference(type), formatter);
				}
			}

			private void WriteAssemblyInformation(IAssemblyReference assembly, IFormatter formatter)
			{
				if (assembly != null)
				{
					formatter.WriteProperty("Assembly", assembly.ToString());
				}
			}

			/// <summary>
			/// A nested body between the block keywords. The statements start a new sequence, so
			/// the first one writes no terminator.
			/// </summary>
			private void WriteBody(IFormatter formatter, params IStatement[] statements)
			{
				formatter.WriteKeyword(StringTable.Get(28835));
				formatter.WriteLine();
				formatter.WriteIndent();
				// Set so the first body statement writes no terminator after the opening keyword's
				// line.
				this.indenting = true;
				foreach (IStatement statement in statements)
				{
					// Null statements are skipped, which lets WriteForStatement pass a missing
					// body or increment.
					if (statement != null)
					{
						this.WriteStatement(statement, formatter);
					}
				}
				this.ResetFirstIndent(formatter);
				formatter.WriteLine();
				formatter.WriteOutdent();
				formatter.WriteKeyword(StringTable.Get(28862));
				// Cleared on exit so the statement after the body terminates it, even when the
				// body was empty and the flag was never consumed.
				this.indenting = false;
			}

			/// <summary>
			/// An expression statement is the expression alone; its terminator comes from the next
			/// statement's WriteIndexer.
			/// </summary>
			private void WriteExpressionStatement(IExpressionStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				this.WriteExpression(statement.Expression, formatter);
			}

			/// <summary>
			/// The label name goes through WriteDeclaration, so a label spelled like a keyword is
			/// escaped.
			/// </summary>
			private void WriteGotoStatement(IGotoStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("goto");
				formatter.Write(StringTable.Get(186));
				this.WriteDeclaration(statement.Name, formatter);
			}

			/// <summary>
			/// The label ends its own line, so indenting is set and the labeled statement starts as
			/// a first statement without a terminator.
			/// </summary>
			private void WriteLabeledStatement(ILabeledStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				this.WriteDeclaration(statement.Name, formatter);
				formatter.Write(":");
				formatter.WriteLine();
				this.indenting = true;
				if (statement.Statement != null)
				{
					this.WriteStatement(statement.Statement, formatter);
				}
			}

			/// <summary>
			/// Each branch goes through WriteBody; the else part is written only for a non-null
			/// block that holds statements.
			/// </summary>
			private void WriteConditionStatement(IConditionStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("if");
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(statement.Condition, formatter);
				formatter.Write(StringTable.Get(186));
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
			/// (curlyBrace 1) does not also leave the method.
			/// </summary>
			private void WriteMethodReturnStatement(IMethodReturnStatement statement, IFormatter formatter, bool lastStatement)
			{
				// Example: a return of x inside an if, at depth 2, writes Result, entry 28748, x,
				// then a WriteIndexer terminator and newline, then exit; as the final statement of
				// the method's own block only the assignment is written. A return without a value
				// writes exit alone.
				this.WriteIndexer(formatter);
				if (statement.Expression != null)
				{
					formatter.WriteKeyword("Result");
					formatter.Write(StringTable.Get(28748));
					this.WriteExpression(statement.Expression, formatter);
					if (lastStatement && this.curlyBrace == 1)
					{
						return;
					}
					this.WriteIndexer(formatter);
				}
				formatter.WriteKeyword("exit");
			}

			/// <summary>
			/// A for loop is written as its initializer followed by a while loop whose body ends
			/// with the increment.
			/// </summary>
			private void WriteForStatement(IForStatement statement, IFormatter formatter)
			{
				// The initializer writes itself as a statement, and the WriteIndexer that follows
				// ends it before the while keyword. A missing condition is written as the keyword
				// true.
				if (statement.Initializer != null)
				{
					this.WriteStatement(statement.Initializer, formatter);
				}
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("while");
				formatter.Write(StringTable.Get(186));
				if (statement.Condition != null)
				{
					this.WriteExpression(statement.Condition, formatter);
				}
				else
				{
					formatter.WriteKeyword("true");
				}
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword("do");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Body, statement.Increment);
			}

			/// <summary>
			/// Written as for, the loop variable, in, the collection expression and do, followed by
			/// the body.
			/// </summary>
			private void WriteForEachStatement(IForEachStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("for");
				formatter.Write(StringTable.Get(186));
				this.WriteDeclaration(statement.Variable.Name, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword("in");
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(statement.Expression, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword("do");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Body);
			}

			/// <summary>
			/// The resource expression goes into a with ... do header, followed by the body.
			/// </summary>
			private void WriteUsingStatement(IUsingStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("with");
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(statement.Expression, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword("do");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Body);
			}

			/// <summary>
			/// The variable is assigned the pinned expression with entry 28748 inside a fixed ...
			/// do header.
			/// </summary>
			private void WriteFixedStatement(IFixedStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("fixed");
				formatter.Write(StringTable.Get(186));
				this.WriteDeclaration(statement.Variable.Name, formatter);
				formatter.Write(StringTable.Get(28748));
				this.WriteExpression(statement.Expression, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword("do");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Body);
			}

			private void WriteWhileStatement(IWhileStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("while");
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(statement.Condition, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword("do");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Body);
			}

			/// <summary>
			/// A do loop repeats until its condition fails.
			/// </summary>
			private void WriteDoStatement(IDoStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("repeat");
				formatter.WriteLine();
				formatter.WriteIndent();
				// Set so the body's first statement writes no terminator after the repeat line.
				this.indenting = true;
				if (statement.Body != null)
				{
					this.WriteStatement(statement.Body, formatter);
				}
				this.ResetFirstIndent(formatter);
				formatter.WriteLine();
				formatter.WriteOutdent();
				formatter.WriteKeyword("until");
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword("not");
				// The condition is negated because a do loop runs while it holds, whereas the
				// written loop runs until its condition holds.
				formatter.Write(StringTable.Get(21201));
				this.WriteExpression(statement.Condition, formatter);
				formatter.Write(StringTable.Get(3103));
				// Cleared so the next statement in the outer sequence writes its terminator.
				this.indenting = false;
			}

			/// <summary>
			/// Written as try, the try section, an except block when there are catch clauses, fault
			/// and finally sections when they hold statements, and closer 28862. Each catch clause
			/// is on, an optional variable name with 28417, the type, an optional when condition,
			/// do and a body ending with 28237 and a newline.
			/// </summary>
			private void WriteTryCatchFinallyStatement(ITryCatchFinallyStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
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
						formatter.Write(StringTable.Get(186));
						// A catch without a variable writes no type; a variable with a null or
						// empty name writes the type alone.
						if (catchClause.Variable != null)
						{
							if (catchClause.Variable.Name != null && catchClause.Variable.Name.Length != 0)
							{
								this.WriteDeclaration(catchClause.Variable.Name, formatter);
								formatter.Write(StringTable.Get(28417));
							}
							this.WriteType(catchClause.Variable.VariableType, formatter);
						}
						if (catchClause.Condition != null)
						{
							formatter.Write(StringTable.Get(186));
							formatter.WriteKeyword("when");
							formatter.Write(StringTable.Get(186));
							this.WriteExpression(catchClause.Condition, formatter);
						}
						formatter.Write(StringTable.Get(186));
						formatter.WriteKeyword("do");
						formatter.WriteLine();
						this.WriteBody(formatter, catchClause.Body);
						formatter.Write(StringTable.Get(28237));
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
				formatter.WriteKeyword(StringTable.Get(28862));
				// Cleared for the same reason as in WriteBody: the next statement must terminate
				// this one.
				this.indenting = false;
			}

			/// <summary>
			/// An indented run of statements that ends its last line.
			/// </summary>
			private void WriteSection(IStatement statement, IFormatter formatter)
			{
				// Unlike WriteBody it writes no opening or closing keyword;
				// WriteTryCatchFinallyStatement supplies them around each section.
				formatter.WriteIndent();
				this.indenting = true;
				if (statement != null)
				{
					this.WriteStatement(statement, formatter);
				}
				this.ResetFirstIndent(formatter);
				formatter.WriteLine();
				formatter.WriteOutdent();
			}

			/// <summary>
			/// A rethrow has no expression and writes raise alone.
			/// </summary>
			private void WriteThrowExceptionStatement(IThrowExceptionStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("raise");
				if (statement.Expression != null)
				{
					formatter.Write(StringTable.Get(186));
					this.WriteExpression(statement.Expression, formatter);
				}
			}

			/// <summary>
			/// Attach and remove use the literal += and -= operators between the event reference
			/// and the listener.
			/// </summary>
			private void WriteAttachEventStatement(IAttachEventStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				this.WriteEventReferenceExpression(statement.Event, formatter);
				formatter.Write(" += ");
				this.WriteExpression(statement.Listener, formatter);
			}

			private void WriteRemoveEventStatement(IRemoveEventStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				this.WriteEventReferenceExpression(statement.Event, formatter);
				formatter.Write(" -= ");
				this.WriteExpression(statement.Listener, formatter);
			}

			/// <summary>
			/// Condition cases list their labels and a colon; the default case is else. Each case
			/// body is framed by WriteBody and ends with 28237 and a newline, and the whole
			/// statement closes with 28862.
			/// </summary>
			private void WriteSwitchStatement(ISwitchStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("case");
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(statement.Expression, formatter);
				formatter.Write(StringTable.Get(186));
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
					formatter.Write(StringTable.Get(28237));
					formatter.WriteLine();
				}
				formatter.WriteOutdent();
				formatter.WriteKeyword(StringTable.Get(28862));
			}

			/// <summary>
			/// Case labels joined by "or" are listed with commas.
			/// </summary>
			private void WriteSwitchCaseCondition(IExpression condition, IFormatter formatter)
			{
				// Example: (a or b) or c, with BooleanOr at each node, is visited left first and
				// gives a, b, c joined by 25498. Any other operator, including BooleanAnd, is
				// written as an ordinary expression.
				IBinaryExpression binaryExpression = condition as IBinaryExpression;
				if (binaryExpression != null && binaryExpression.Operator == BinaryOperator.BooleanOr)
				{
					this.WriteSwitchCaseCondition(binaryExpression.Left, formatter);
					formatter.Write(StringTable.Get(25498));
					this.WriteSwitchCaseCondition(binaryExpression.Right, formatter);
					return;
				}
				this.WriteExpression(condition, formatter);
			}

			private void WriteBreakStatement(IBreakStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("break");
			}

			private void WriteContinueStatement(IContinueStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("continue");
			}

			/// <summary>
			/// Written as lock, the expression and do, followed by the body.
			/// </summary>
			private void WriteLockStatement(ILockStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				formatter.WriteKeyword("lock");
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(statement.Expression, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword("do");
				formatter.WriteLine();
				this.WriteBody(formatter, statement.Body);
			}

			/// <summary>
			/// A comment ends its own lines, so the statement after it writes no separator.
			/// </summary>
			private void WriteCommentStatement(ICommentStatement statement, IFormatter formatter)
			{
				this.WriteIndexer(formatter);
				// Only '\n' splits lines, so text with '\r\n' endings keeps the '\r' at the end of
				// each piece. Each piece gets the literal prefix and its own newline.
				foreach (string line in statement.Comment.Text.Split('\n'))
				{
					formatter.WriteComment("// " + line);
					formatter.WriteLine();
				}
				this.indenting = true;
			}

			/// <summary>
			/// Target and value are joined by entry 28748, the same entry that introduces
			/// initializers and parameter defaults.
			/// </summary>
			private void WriteAssignExpression(IAssignExpression expression, IFormatter formatter)
			{
				this.WriteExpression(expression.Target, formatter);
				formatter.Write(StringTable.Get(28748));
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
				// A null target writes nothing, and the member name then stands alone.
				if (target != null)
				{
					this.WriteTargetExpression(target, formatter);
					if (!(target is IBaseReferenceExpression))
					{
						formatter.Write(StringTable.Get(22080));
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

			private void WriteArgumentListExpression(IArgumentListExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("__arglist");
			}

			/// <summary>
			/// Written as stackalloc with the element type and the count as two bracketed
			/// arguments.
			/// </summary>
			private void WriteStackAllocateExpression(IStackAllocateExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("stackalloc");
				formatter.Write(StringTable.Get(21201));
				this.WriteType(expression.Type, formatter);
				formatter.Write(StringTable.Get(25498));
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// An inline if with then and else, bracketed by 21201/3103 so it can sit inside a
			/// larger expression.
			/// </summary>
			private void WriteConditionExpression(IConditionExpression expression, IFormatter formatter)
			{
				formatter.Write(StringTable.Get(21201));
				formatter.WriteKeyword("if");
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(expression.Condition, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword("then");
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(expression.Then, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.WriteKeyword("else");
				formatter.Write(StringTable.Get(186));
				this.WriteExpression(expression.Else, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// Delegate creation uses the same @ prefix as WriteAddressOfExpression, followed by
			/// the target and the method reference.
			/// </summary>
			private void WriteDelegateCreateExpression(IDelegateCreateExpression expression, IFormatter formatter)
			{
				formatter.Write("@");
				this.WriteTarget(expression.Target, formatter);
				this.WriteMethodReference(expression.Method, formatter);
			}

			/// <summary>
			/// Keyword 28775, as for ordinary methods. Parameters are bracketed only when present,
			/// and the return type is written unless IsSystemValueType matches it; the body follows
			/// on a new line through WriteBody.
			/// </summary>
			private void WriteAnonymousMethodExpression(IAnonymousMethodExpression expression, IFormatter formatter)
			{
				bool function = !IsSystemValueType(expression.ReturnType.Type as ITypeReference);
				formatter.WriteKeyword(StringTable.Get(28775));
				if (expression.Parameters.Count > 0)
				{
					formatter.Write(StringTable.Get(21201));
					this.WriteParameterDeclarationCollection(expression.Parameters, formatter, this.configuration);
					formatter.Write(StringTable.Get(3103));
				}
				if (function)
				{
					formatter.Write(StringTable.Get(28417));
					this.WriteType(expression.ReturnType.Type, formatter);
				}
				formatter.WriteLine();
				this.WriteBody(formatter, expression.Body);
			}

			/// <summary>
			/// Parameters are referenced by name with no xref string, the parameter object as
			/// target.
			/// </summary>
			private void WriteArgumentReferenceExpression(IArgumentReferenceExpression expression, IFormatter formatter)
			{
				this.WriteReference(expression.Parameter.Name, null, expression.Parameter, formatter);
			}

			/// <summary>
			/// A local is declared where it is first used.
			/// </summary>
			private void WriteVariableDeclarationExpression(IVariableDeclarationExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("var");
				formatter.Write(StringTable.Get(186));
				this.WriteDeclaration(expression.Variable.Name, expression.Variable, formatter);
				formatter.Write(StringTable.Get(28417));
				this.WriteType(expression.Variable.VariableType, formatter);
			}

			private void WriteVariableReferenceExpression(IVariableReferenceExpression expression, IFormatter formatter)
			{
				// The reference is resolved to its declaration, which supplies the name and serves
				// as target.
				IVariableDeclaration variable = expression.Variable.Resolve();
				this.WriteReference(variable.Name, null, variable, formatter);
			}

			/// <summary>
			/// Property and array indexers are written the same way: the target, then the indices
			/// joined by 25498 inside literal square brackets.
			/// </summary>
			private void WritePropertyIndexerExpression(IPropertyIndexerExpression expression, IFormatter formatter)
			{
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

			/// <summary>
			/// The method expression precedes the argument list; the brackets are written even with
			/// no arguments, unlike object creation.
			/// </summary>
			private void WriteMethodInvokeExpression(IMethodInvokeExpression expression, IFormatter formatter)
			{
				this.WriteExpression(expression.Method, formatter);
				formatter.Write(StringTable.Get(21201));
				this.WriteExpressionCollection(expression.Arguments, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			private void WriteDelegateInvokeExpression(IDelegateInvokeExpression expression, IFormatter formatter)
			{
				this.WriteExpression(expression.Target, formatter);
				formatter.Write(StringTable.Get(21201));
				this.WriteExpressionCollection(expression.Arguments, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// Objects are made by calling the type's constructor, which is shown under the
			/// constructor name used for declarations.
			/// </summary>
			private void WriteObjectCreateExpression(IObjectCreateExpression expression, IFormatter formatter)
			{
				this.WriteType(expression.Type, formatter);
				formatter.Write(StringTable.Get(22080));
				// A null Constructor keeps the name but gives no xref. Argument brackets appear
				// only with arguments, and an initializer follows after a separator.
				formatter.WriteReference(StringTable.Get(2163), (expression.Constructor != null) ? this.GetShortName(expression.Constructor) : null, expression.Constructor);
				if (expression.Arguments.Count > 0)
				{
					formatter.Write(StringTable.Get(21201));
					this.WriteExpressionCollection(expression.Arguments, formatter);
					formatter.Write(StringTable.Get(3103));
				}
				if (expression.Initializer != null)
				{
					formatter.Write(StringTable.Get(186));
					this.WriteBlockExpression(expression.Initializer, formatter);
				}
			}

			private void WriteThisReferenceExpression(IThisReferenceExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("self");
			}

			private void WriteAddressOfExpression(IAddressOfExpression expression, IFormatter formatter)
			{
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
				// Dereference is postfix: the pointer expression, then ^.
				this.WriteExpression(expression.Expression, formatter);
				formatter.Write("^");
			}

			private void WriteSizeOfExpression(ISizeOfExpression expression, IFormatter formatter)
			{
				formatter.WriteKeyword("sizeof");
				formatter.Write(StringTable.Get(21201));
				this.WriteType(expression.Type, formatter);
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// The whole query is bracketed by 21201/3103; the from clause is on the first line and
			/// the rest of the body is indented one level.
			/// </summary>
			private void WriteQueryExpression(IQueryExpression expression, IFormatter formatter)
			{
				formatter.Write(StringTable.Get(21201));
				this.WriteFromClause(expression.From, formatter);
				formatter.WriteLine();
				formatter.WriteIndent();
				this.WriteQueryBody(expression.Body, formatter);
				formatter.WriteOutdent();
				formatter.Write(StringTable.Get(3103));
			}

			/// <summary>
			/// Each clause ends with a newline; the operation ends the body, and a continuation, if
			/// any, follows after a separator and recurses through WriteQueryContinuation.
			/// </summary>
			private void WriteQueryBody(IQueryBody body, IFormatter formatter)
			{
				foreach (IQueryClause clause in body.Clauses)
				{
					this.WriteQueryClause(clause, formatter);
					formatter.WriteLine();
				}
				this.WriteQueryOperation(body.Operation, formatter);
				if (body.Continuation != null)
				{
					formatter.Write(StringTable.Get(186));
					this.WriteQueryContinuation(body.Continuation, formatter);
				}
			}

			/// <summary>
			/// Only parameter names are written, without types, joined by 25498; the closing
			/// bracket and arrow come from the literal text after the loop.
			/// </summary>
			private void WriteLambdaExpression(ILambdaExpression expression, IFormatter formatter)
			{
				formatter.Write(StringTable.Get(21201));
				for (int index = 0; index < expression.Parameters.Count; index++)
				{
					if (index != 0)
					{
						formatter.Write(StringTable.Get(25498));
					}
					this.WriteDeclaration(expression.Parameters[index].Name, formatter);
				}
				formatter.Write(") => ");
				this.WriteExpression(expression.Body, formatter);
			}

			/// <summary>
			/// Returns the same full name as MemberNameFormatter.GetFullName; it supplies the
			/// declaring-type part of each signature string.
			/// </summary>
			private string GetSimpleName(ITypeReference reference)
			{
				return MemberNameFormatter.GetFullName(reference);
			}

			/// <summary>
			/// The GetShortName overloads build signature strings used as cross-references. Each
			/// renders into a fresh StringFormatter, which keeps only text. The field form is type,
			/// separator, declaring type, 22080, name and 28237.
			/// </summary>
			private string GetShortName(IFieldReference reference)
			{
				IFormatter formatter = default(IFormatter);
				formatter = new CSharpLanguageWriter.StringFormatter();
				this.WriteType(reference.FieldType, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.Write(this.GetSimpleName(((IMemberReference) reference).DeclaringType as ITypeReference));
				formatter.Write(StringTable.Get(22080));
				this.WriteDeclaration(((IMemberReference) reference).Name, formatter);
				formatter.Write(StringTable.Get(28237));

				return formatter.ToString();
			}

			/// <summary>
			/// Constructors show the declaring type's full name, 22080 and
			/// MemberNameFormatter.GetSimpleName of that type; other methods show return type,
			/// separator, declaring type, 22080 and name. Generic arguments and parameters follow,
			/// written with a null configuration so no parameter attributes enter the signature;
			/// varargs adds keyword 30151 inside the brackets.
			/// </summary>
			private string GetShortName(IMethodReference reference)
			{
				IFormatter formatter = default(IFormatter);
				formatter = new CSharpLanguageWriter.StringFormatter();
				if (IsConstructor(reference))
				{
					formatter.Write(this.GetSimpleName(((IMemberReference) reference).DeclaringType as ITypeReference));
					formatter.Write(StringTable.Get(22080));
					formatter.Write(MemberNameFormatter.GetSimpleName(((IMemberReference) reference).DeclaringType as ITypeReference));
				}
				else
				{
					this.WriteType(reference.ReturnType.Type, formatter);
					formatter.Write(StringTable.Get(186));
					formatter.Write(MemberNameFormatter.GetFullName(((IMemberReference) reference).DeclaringType as ITypeReference));
					formatter.Write(StringTable.Get(22080));
					formatter.Write(((IMemberReference) reference).Name);
				}
				this.WriteGenericArguments(reference.GenericArguments, formatter);
				formatter.Write(StringTable.Get(21201));
				this.WriteParameterDeclarationCollection(reference.Parameters, formatter, null);
				if (reference.CallingConvention == MethodCallingConvention.VariableArguments)
				{
					formatter.WriteKeyword(StringTable.Get(30151));
				}
				formatter.Write(StringTable.Get(3103));
				formatter.Write(StringTable.Get(28237));
				return formatter.ToString();
			}

			/// <summary>
			/// A property named by entry 30168 is shown under entry 29410. Indexer parameters go
			/// between 21303 and 13301, and the string ends with a separator and entry 30177.
			/// </summary>
			private string GetShortName(IPropertyReference reference)
			{
				IFormatter formatter = default(IFormatter);
				string name = default(string);
				IParameterDeclarationCollection indexers = default(IParameterDeclarationCollection);
				formatter = new CSharpLanguageWriter.StringFormatter();
				this.WriteType(reference.PropertyType, formatter);
				formatter.Write(StringTable.Get(186));
				name = ((IMemberReference) reference).Name;
				if (name == StringTable.Get(30168))
				{
					name = StringTable.Get(29410);
				}
				formatter.Write(this.GetSimpleName(((IMemberReference) reference).DeclaringType as ITypeReference));
				formatter.Write(StringTable.Get(22080));
				this.WriteDeclaration(name, formatter);
				indexers = reference.Parameters;
				if (indexers.Count > 0)
				{
					formatter.Write(StringTable.Get(21303));
					this.WriteParameterDeclarationCollection(indexers, formatter, null);
					formatter.Write(StringTable.Get(13301));
				}
				formatter.Write(StringTable.Get(186));
				formatter.Write(StringTable.Get(30177));
				return formatter.ToString();
			}

			/// <summary>
			/// Keyword 28946, event type, declaring type, 22080 and name, ending with 28237.
			/// </summary>
			private string GetShortName(IEventReference reference)
			{
				IFormatter formatter = default(IFormatter);
				formatter = new CSharpLanguageWriter.StringFormatter();
				formatter.WriteKeyword(StringTable.Get(28946));
				formatter.Write(StringTable.Get(186));
				this.WriteType(reference.EventType, formatter);
				formatter.Write(StringTable.Get(186));
				formatter.Write(this.GetSimpleName(((IMemberReference) reference).DeclaringType as ITypeReference));
				formatter.Write(StringTable.Get(22080));
				this.WriteDeclaration(((IMemberReference) reference).Name, formatter);
				formatter.Write(StringTable.Get(28237));
				return formatter.ToString();
			}

			/// <summary>
			/// True when the name equals entry 9699 or entry 21538; nothing else about the method
			/// is checked.
			/// </summary>
			private bool IsConstructor(IMethodReference reference)
			{
				string name = ((IMemberReference) reference).Name;
				if (!(name == StringTable.Get(9699)))
				{
					return name == StringTable.Get(21538);
				}
				return true;
			}

			/// <summary>
			/// Static if any existing add, remove or invoke accessor is static; an event with no
			/// accessors is not static.
			/// </summary>
			private bool IsDeclarationStatic(IEventDeclaration declaration)
			{
				IMethodDeclaration addMethod = null;
				if (declaration.AddMethod != null)
				{
					addMethod = declaration.AddMethod.Resolve();
				}

				IMethodDeclaration removeMethod = null;
				if (declaration.RemoveMethod != null)
				{
					removeMethod = declaration.RemoveMethod.Resolve();
				}

				IMethodDeclaration invokeMethod = null;
				if (declaration.InvokeMethod != null)
				{
					invokeMethod = declaration.InvokeMethod.Resolve();
				}

				bool isStatic = false;
				if (addMethod != null)
				{
					isStatic |= addMethod.Static;
				}
				if (removeMethod != null)
				{
					isStatic |= removeMethod.Static;
				}
				if (invokeMethod != null)
				{
					isStatic |= invokeMethod.Static;
				}
				return isStatic;
			}

			/// <summary>
			/// Works with the accessors that exist. With two or three, their visibility is returned
			/// only when all agree; with one, that one's visibility is returned. Disagreement, or
			/// no accessors, falls back to Public. Example: add and remove both Private give
			/// Private; add Family with remove Private gives Public.
			/// </summary>
			private MethodVisibility GetEventDeclarationVisibility(IEventDeclaration declaration)
			{
				IMethodDeclaration addMethod = null;
				if (declaration.AddMethod != null)
				{
					addMethod = declaration.AddMethod.Resolve();
				}

				IMethodDeclaration removeMethod = null;
				if (declaration.RemoveMethod != null)
				{
					removeMethod = declaration.RemoveMethod.Resolve();
				}

				IMethodDeclaration invokeMethod = null;
				if (declaration.InvokeMethod != null)
				{
					invokeMethod = declaration.InvokeMethod.Resolve();
				}

				if (addMethod != null && removeMethod != null && invokeMethod != null)
				{
					if (addMethod.Visibility == removeMethod.Visibility && addMethod.Visibility == invokeMethod.Visibility)
					{
						return addMethod.Visibility;
					}
				}
				else if (addMethod != null && removeMethod != null)
				{
					if (addMethod.Visibility == removeMethod.Visibility)
					{
						return addMethod.Visibility;
					}
				}
				else if (addMethod != null && invokeMethod != null)
				{
					if (addMethod.Visibility == invokeMethod.Visibility)
					{
						return addMethod.Visibility;
					}
				}
				else if (removeMethod != null && invokeMethod != null)
				{
					if (removeMethod.Visibility == invokeMethod.Visibility)
					{
						return removeMethod.Visibility;
					}
				}
				else
				{
					if (addMethod != null)
					{
						return addMethod.Visibility;
					}
					if (removeMethod != null)
					{
						return removeMethod.Visibility;
					}
					if (invokeMethod != null)
					{
						return invokeMethod.Visibility;
					}
				}

				return MethodVisibility.Public;
			}

			/// <summary>
			/// Upper-casing with the invariant culture makes the test case-insensitive against
			/// upper-case entries, whatever the user's locale.
			/// </summary>
			private bool IsKeyword(string keyword)
			{
				return this.keywords.Contains(keyword.ToUpper(CultureInfo.InvariantCulture));
			}

			/// <summary>
			/// A name that is a keyword gets prefix 23219; the three helpers below differ only in
			/// which formatter call receives the name.
			/// </summary>
			private void WriteDeclaration(string name, IFormatter formatter)
			{
				formatter.WriteDeclaration(((this.IsKeyword(name)) ? StringTable.Get(23219) + name : name));
			}

			private void WriteDeclaration(string name, object target, IFormatter formatter)
			{
				formatter.WriteDeclaration(((this.IsKeyword(name)) ? StringTable.Get(23219) + name : name), target);
			}

			private void Write(string name, IFormatter formatter)
			{
				formatter.Write(((this.IsKeyword(name)) ? StringTable.Get(23219) + name : name));
			}

			/// <summary>
			/// Names equal to entry 9699 or 30199 are displayed as entry 30190. The keyword test
			/// then looks at the original name and, when it matches, replaces the display text with
			/// the escaped name, overriding that substitution.
			/// </summary>
			private void WriteReference(string name, string xref, object target, IFormatter formatter)
			{
				string refName = default(string);
				refName = name;
				if (name.Equals(StringTable.Get(9699)))
				{
					refName = StringTable.Get(30190);
				}
				if (name.Equals(StringTable.Get(30199)))
				{
					refName = StringTable.Get(30190);
				}

				if ((this.IsKeyword(name)))
				{
					refName = StringTable.Get(23219) + name;
				}
				formatter.WriteReference(refName, xref, target);
			}

			/// <summary>
			/// A null reference is not the object type; otherwise IsType checks namespace 16598 and
			/// name 1210 in either accepted assembly.
			/// </summary>
			public static bool IsSystemObject(ITypeReference typeReference)
			{
				if (typeReference != null)
				{
					return IsType((IType) typeReference, StringTable.Get(16598), StringTable.Get(1210));
				}

				return false;
			}

			/// <summary>
			/// Same test as IsSystemObject with type name 21644; null gives false.
			/// </summary>
			public static bool IsSystemValueType(ITypeReference typeReference)
			{
				if (typeReference != null)
				{
					return IsType((IType) typeReference, StringTable.Get(16598), StringTable.Get(21644));
				}

				return false;
			}

			/// <summary>
			/// Accepts the type when it lives in assembly 1467 or in assembly 23456, trying them in
			/// that order.
			/// </summary>
			private static bool IsType(IType typeReference, string namespaceName, string typeName)
			{
				if (!IsType(typeReference, namespaceName, typeName, StringTable.Get(1467)))
				{
					return IsType(typeReference, namespaceName, typeName, StringTable.Get(23456));
				}

				return true;
			}

			/// <summary>
			/// A type reference matches on exact Name, Namespace and assembly name. Required and
			/// optional modifiers are looked through, but the recursion calls the three-argument
			/// overload, so a wrapped type is checked against the two default assemblies rather
			/// than assemblyName. Any other kind of type does not match.
			/// </summary>
			private static bool IsType(IType type, string namespaceName, string typeName, string assemblyName)
			{
				ITypeReference r = default(ITypeReference);
				IRequiredModifier rmod = default(IRequiredModifier);
				IOptionalModifier omod = default(IOptionalModifier);
				r = type as ITypeReference;
				if (r != null)
				{
					if ((r.Name == typeName) && (r.Namespace == namespaceName))
					{
						return IsAssemblyIdentity(r, assemblyName);
					}
					return false;
				}

				rmod = type as IRequiredModifier;
				if (rmod != null)
				{
					return IsType(rmod.ElementType, namespaceName, typeName);
				}

				omod = type as IOptionalModifier;
				if (omod != null)
				{
					return IsType(omod.ElementType, namespaceName, typeName);
				}

				return false;
			}

			/// <summary>
			/// Compares only the referenced assembly's Name, not version or public key.
			/// </summary>
			private static bool IsAssemblyIdentity(ITypeReference typeReference, string name)
			{
				return MemberNameFormatter.GetAssemblyReference(typeReference).Name == name;
			}

			/// <summary>
			/// Same two-assembly fallback as IsType: the first matching attribute from assembly
			/// 1467, else one from 23456, else null.
			/// </summary>
			private ICustomAttribute GetAttribute(Reflector.CodeModel.ICustomAttributeProvider provider, string @namespace, string name)
			{
				ICustomAttribute attribute = default(ICustomAttribute);
				attribute = this.GetAttribute(provider, @namespace, name, StringTable.Get(1467));
				if (attribute == null)
				{
					attribute = this.GetAttribute(provider, @namespace, name, StringTable.Get(23456));
				}

				return attribute;
			}

			/// <summary>
			/// Returns the first match in attribute order; later attributes of the same type are
			/// ignored.
			/// </summary>
			private ICustomAttribute GetAttribute(Reflector.CodeModel.ICustomAttributeProvider provider, string @namespace, string name, string asm)
			{
				foreach (ICustomAttribute attribute in provider.Attributes)
				{
					if (IsType(((IMemberReference) attribute.Constructor).DeclaringType, @namespace, name, asm))
					{
						return attribute;
					}
				}
				return null;
			}

			/// <summary>
			/// Looks only in assembly 16598. The attribute counts only with exactly one argument,
			/// and a non-literal argument gives null through the as-cast.
			/// </summary>
			private ILiteralExpression GetDefaultExpression(IParameterDeclaration parameter)
			{
				ICustomAttribute attribute = default(ICustomAttribute);
				attribute = this.GetAttribute(parameter, StringTable.Get(9771), StringTable.Get(29114), StringTable.Get(16598));
				if ((attribute != null) && (attribute.Arguments.Count == 1))
				{
					return attribute.Arguments[0] as ILiteralExpression;
				} 
				return null;
			}

			/// <summary>
			/// Renders into an in-memory StringWriter for GetShortName: every write path ends in
			/// plain text, indentation is applied lazily after a WriteLine, and ToString returns
			/// everything written so far.
			/// </summary>
			internal sealed class StringFormatter : IFormatter
			{
				/// <summary>
				/// Starts false, so the first line is never indented; WriteLine sets it so the next
				/// write adds the indent.
				/// </summary>
				private bool first;
				private StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
				/// <summary>
				/// Level count with no floor: WriteOutdent can take it below zero, and ApplyIndent
				/// then writes nothing.
				/// </summary>
				private int indent = 0;

				public override string ToString()
				{
					return this.writer.ToString();
				}

				public void Write(string text)
				{
					this.ApplyIndent();
					this.writer.Write(text);
				}

				public void WriteDeclaration(string text)
				{
					this.WriteDeclarationText(text);
				}

				public void WriteDeclaration(string text, object target)
				{
					this.WriteDeclarationText(text);
				}

				public void WriteComment(string text)
				{
					this.WriteText(text, 8421504);
				}

				public void WriteLiteral(string text)
				{
					this.WriteText(text, 8388608);
				}

				public void WriteKeyword(string keyword)
				{
					this.WriteText(keyword, 128);
				}

				public void WriteIndent()
				{
					this.indent++;
				}

				public void WriteLine()
				{
					this.writer.WriteLine();
					this.first = true;
				}

				public void WriteOutdent()
				{
					this.indent--;
				}

				public void WriteReference(string text, string xref, object target)
				{
					this.ApplyIndent();
					this.writer.Write(text);
				}

				/// <summary>
				/// Properties are discarded, so code that writes properties leaves no trace of them
				/// in the resulting string.
				/// </summary>
				public void WriteProperty(string name, string value)
				{
				}

				private void WriteDeclarationText(string text)
				{
					this.ApplyIndent();
					this.writer.Write(text);
				}

				private void WriteText(string text, int color)
				{
					this.ApplyIndent();
					this.writer.Write(text);
				}

				/// <summary>
				/// Writes entry 25424 once per indent level before the first text on a line.
				/// Example: after two WriteIndent calls and a WriteLine, the next Write is preceded
				/// by two copies.
				/// </summary>
				private void ApplyIndent()
				{
					int index = default(int);
					if (this.first)
					{
						for (index = 0; (index < this.indent); index = (index + 1))
						{
							this.writer.Write(StringTable.Get(25424));
						}
						this.first = false;
					}
				}
			}

			/// <summary>
			/// Automatic is the zero default and is resolved per value by GetNumberFormat;
			/// Hexadecimal and Decimal are fixed choices from the configuration.
			/// </summary>
			internal enum NumberFormat
			{
				Automatic = 0,
				Hexadecimal = 1,
				Decimal = 2
			}
		}
	}
}
