/*
 * Checks the language writers against the sample assembly from TestSupport. Write loads the
 * sample, picks the Point type and Calculator.Max, and swaps in translator output when the
 * language asks for it. It then sends the assembly, the type and the method through one writer
 * into a single StringFormatter. Plain turns the table strings back into plain punctuation so the
 * fragment checks can be written literally. NewConfiguration builds a new option set on each call,
 * so a test that changes one option leaves the other tests alone. The tests cover the language
 * combo box, delegate refusal, C# number formats, C# output details, IL output and per-language
 * fragments.
 */
using System;
using System.Security.Policy;
using Configuration2;
using CSharpOutput;
using Reflector.CodeModel;
using Reflector;
using Reflector.CodeModel.Memory;
using Xunit;
using static Security.Tests.TestSupport;
using TextFormatter = CSharpOutput.CSharpLanguage3.CSharpWriter.StringFormatter;

namespace Security.Tests
{
	public class LanguageTests
	{
		/// <summary>
		/// A configuration that hands a writer delegate to the language.
		/// </summary>
		private sealed class DelegateConfiguration : ILanguageWriterConfiguration, ILanguageWriterDelegateConfiguration
		{
			/// <summary>
			/// A new VisibilityFlags is returned on every read; no visibility option is set on it
			/// here.
			/// </summary>
			public IVisibilityConfiguration Visibility { get { return new VisibilityFlags(); } }
			/// <summary>
			/// Every option name reads back as string.Empty, whatever it is.
			/// </summary>
			public string this[string name] { get { return string.Empty; } }
			/// <summary>
			/// The delegate type is defined in this test assembly, and the delegate test expects
			/// GetWriter to throw PolicyException when it is handed over.
			/// </summary>
			public ILanguageWriterDelegate WriterDelegate { get { return new WriterDelegate(); } }
		}

		/// <summary>
		/// Each callback does nothing; the type is used only as the delegate that
		/// DelegateConfiguration hands out.
		/// </summary>
		private sealed class WriterDelegate : ILanguageWriterDelegate
		{
			public void StartType(ITypeDeclaration type) { }
			public void EndType(ITypeDeclaration type) { }
			public void StartMethod(IMethodDeclaration method) { }
			public void EndMethod(IMethodDeclaration method) { }
			public void StartInsideFault() { }
			public void EndInsideFault() { }
			public void StartAnonymousMethod(IMethodDeclaration method) { }
			public void EndAnonymousMethod(IMethodDeclaration method) { }
			public void StartProperty(IMethodDeclaration property) { }
			public void EndProperty(IMethodDeclaration property) { }
			public void StartEvent(IMethodDeclaration property) { }
			public void EndEvent(IMethodDeclaration property) { }
			public void StartField(IFieldDeclaration field) { }
			public void EndField(IFieldDeclaration field) { }
			public void IlOffset(int offset) { }
			public void IlOffsetEnd(int offset) { }
			public void IlOffsetWeak(int offset) { }
			public void DefinitionEndStart() { }
			public void DefinitionEndEnd() { }
			public void LocalVariableAlias(int identifier, string alias) { }
			public void AddConstituentExpressionStart(int offset) { }
		}

		/// <summary>
		/// This is the value written for each of the four table-named options that NewConfiguration
		/// turns on.
		/// </summary>
		private static readonly string On = Resources2.StringTable.GetString(12733);

		/// <summary>
		/// The options the views turn on: attributes, namespace types, type members, method
		/// bodies, and the same for the writers with their own option names.
		/// </summary>
		private static LanguageWriterConfiguration NewConfiguration()
		{
			LanguageWriterConfiguration configuration = new LanguageWriterConfiguration(null);
			configuration.Visibility = new VisibilityFlags();
			// Each key is looked up in the string table to get an option name, and that option is
			// set to On.
			foreach (int key in new int[] { 11435, 11493, 11518, 11551 })
			{
				configuration[Resources2.StringTable.GetString(key)] = On;
			}
			// These options have plain names and take the literal "true" instead of On;
			// CommentLevel is set to Additional.
			configuration["Method"] = "true";
			configuration["ScopeTypes"] = "true";
			configuration["ScopeMembers"] = "true";
			configuration["CommentLevel"] = "Additional";
			return configuration;
		}

		/// <summary>
		/// Writes the sample assembly, its Point type and Calculator.Max with the language, as
		/// the views do: a language that translates is handed the translated code model.
		/// </summary>
		private static string Write(ILanguage language)
		{
			IAssembly assembly = LoadSample();
			ITypeDeclaration type = FindType(assembly, "Point");
			IMethodDeclaration method = MemberNameFormatter.GetMethod(FindType(assembly, "Calculator"), "Max");
			// When Translate is true, the assembly, the type and the method are all replaced by
			// what one translator gives back, so the writer never mixes raw and translated models.
			if (language.Translate)
			{
				ITranslator translator = NewTranslator();
				assembly = translator.TranslateAssembly(assembly, false);
				type = translator.TranslateTypeDeclaration(type, true, true);
				method = translator.TranslateMethodDeclaration(method);
			}
			// One formatter collects all three writes, and a WriteLine between them keeps the
			// assembly, type and method text from running into each other.
			TextFormatter formatter = new TextFormatter();
			ILanguageWriter writer = language.GetWriter(formatter, NewConfiguration());
			writer.WriteAssembly(assembly);
			formatter.WriteLine();
			writer.WriteTypeDeclaration(type);
			formatter.WriteLine();
			writer.WriteMethodDeclaration(method);
			return formatter.ToString();
		}

		/// <summary>
		/// The text with the placeholders of a few punctuation strings and of the int type name
		/// put back, so fragments of each language can be written plainly.
		/// </summary>
		private static string Plain(string text)
		{
			// ids and values are parallel arrays of nine entries: the table string under ids[i] is
			// replaced by values[i].
			int[] ids = new int[] { 28237, 28417, 28748, 21201, 3103, 23362, 23214, 22080, 186 };
			string[] values = new string[] { ";", " : ", " := ", "(", ")", "int", ">", ".", " " };
			// Line ends are set to LF first, so fragments such as "Result := a;\n        exit" in
			// the theory data match on any platform.
			text = text.Replace("\r\n", "\n");
			// Replacements run in array order over the whole text, so each later one also sees the
			// text put in by earlier ones.
			for (int index = 0; index < ids.Length; index++)
			{
				text = text.Replace(Resources2.StringTable.GetString(ids[index]), values[index]);
			}
			return text;
		}

		private static ILanguage[] NewLanguages()
		{
			// Order matters: the theory picks a language by its index here (0 is IL, 6 is
			// LanguageDefinition), and the combo box test expects seven entries.
			return new ILanguage[] { new IlLanguage(), new CSharpLanguage(), new CSharpLanguage2(), new CSharpLanguage3(), new CSharpLanguage4(), new CSharpLanguage5(), new LanguageDefinition() };
		}

		[Fact]
		public void TheLanguageBoxMakesEachRegisteredLanguageActiveAndEachIsFoundAgainByItsName()
		{
			LanguageManager manager = new LanguageManager();
			foreach (ILanguage language in NewLanguages())
			{
				manager.RegisterLanguage(language);
			}
			// The active language is set before the box is built, so the box has to start on index
			// 1.
			manager.ActiveLanguage = manager.Languages[1];
			using (LanguageComboBox box = new LanguageComboBox(manager))
			{
				Assert.Equal(7, box.Items.Count);
				Assert.Equal(1, box.SelectedIndex);
				for (int index = 0; index < manager.Languages.Count; index++)
				{
					// Selecting an index in the box must make the manager's active language the
					// one at that same index.
					box.SelectedIndex = index;
					Assert.Same(manager.Languages[index], manager.ActiveLanguage);
					// Every language, translating or not, must produce output that names Max.
					Assert.Contains("Max", Write(manager.ActiveLanguage));
					// A saved choice is restored by name, so no other language may share it.
					int sameName = 0;
					// The count includes the active language itself, so a total of 1 means no
					// other language has its name.
					foreach (ILanguage language in manager.Languages)
					{
						sameName += (language.Name == manager.ActiveLanguage.Name) ? 1 : 0;
					}
					Assert.Equal(1, sameName);
				}
			}
		}

		[Fact]
		public void EveryLanguageRefusesAWriterDelegateFromAnAssemblyTheSignatureCheckDoesNotAccept()
		{
			foreach (ILanguage language in NewLanguages())
			{
				if (language is LanguageDefinition)
				{
					// Its writer takes no delegate.
					continue;
				}
				Assert.Throws<PolicyException>(() => language.GetWriter(new TextFormatter(), new DelegateConfiguration()));
				// The same language still gives a writer with the plain configuration, so the
				// throw comes from the delegate configuration and not from the language being
				// unusable.
				Assert.NotNull(language.GetWriter(new TextFormatter(), NewConfiguration()));
			}
		}

		[Fact]
		public void TheCSharpNumberFormatFollowsTheOptionThatTheOptionsPageSets()
		{
			LiteralExpression value = new LiteralExpression();
			value.Value = 255;
			string[] written = new string[3];
			// These are three values of the number-format option (table key 23853); the expected
			// results are listed in the order of this array.
			int[] settings = new int[] { 23870, 23879, 23896 };
			for (int index = 0; index < settings.Length; index++)
			{
				// A fresh configuration on each pass means only the number-format option differs
				// between the three writes.
				LanguageWriterConfiguration configuration = NewConfiguration();
				configuration[Resources2.StringTable.GetString(23853)] = Resources2.StringTable.GetString(settings[index]);
				TextFormatter formatter = new TextFormatter();
				new CSharpLanguage().GetWriter(formatter, configuration).WriteExpression(value);
				written[index] = formatter.ToString();
			}
			// Automatic writes 255 in hex, like the explicit hex choice; decimal keeps it.
			Assert.Equal(new string[] { "0xFF", "0xFF", "255" }, written);
		}

		[Fact]
		public void TheCSharpWriterKeepsTheBracesOfABlockOfSeveralStatementsAndClosesTheBracketsItOpens()
		{
			// "if (...) { index = i; break; }": unbraced, the break would leave the loop every time.
			TextFormatter formatter = new TextFormatter();
			IMethodDeclaration method = MemberNameFormatter.GetMethod(FindType(LoadSample(), "Calculator"), "FirstNegative");
			// FirstNegative goes through the translator first, and the C# writer is handed the
			// translated method.
			new CSharpLanguage().GetWriter(formatter, NewConfiguration()).WriteMethodDeclaration(NewTranslator().TranslateMethodDeclaration(method));
			string text = formatter.ToString();
			// The text is cut at the first "if"; if there is no "if", IndexOf returns -1 and
			// Substring throws.
			text = text.Substring(text.IndexOf("if"));
			// The table string under key 300 must appear between the start of the if statement and
			// the break; if it is missing, -1 falls outside the range and the check fails.
			Assert.InRange(text.IndexOf(Resources2.StringTable.GetString(300)), 0, text.IndexOf("break"));

			// A float that is not finite.
			LiteralExpression value = new LiteralExpression();
			value.Value = float.NaN;
			formatter = new TextFormatter();
			new CSharpLanguage().GetWriter(formatter, NewConfiguration()).WriteExpression(value);
			text = formatter.ToString();
			// Split returns one more piece than there are separators, so equal piece counts mean
			// equal numbers of '(' and ')'.
			Assert.Equal(text.Split('(').Length, text.Split(')').Length);
			// Positive infinity is not written as NaN.
			value.Value = float.PositiveInfinity;
			formatter = new TextFormatter();
			new CSharpLanguage().GetWriter(formatter, NewConfiguration()).WriteExpression(value);
			// This compares the infinity output with the NaN text kept from the write above.
			Assert.NotEqual(text, formatter.ToString());

			// A protected internal field and nested type take the same access keyword.
			ITypeDeclaration shelf = FindType(LoadSample(), "Shelf");
			formatter = new TextFormatter();
			// The field is written with a bare configuration rather than NewConfiguration.
			new CSharpLanguage().GetWriter(formatter, new LanguageWriterConfiguration(null)).WriteFieldDeclaration(shelf.Fields[0]);
			string space = Resources2.StringTable.GetString(186);
			// The keyword is everything before the first table string under key 186, the same
			// string that Plain turns into a space.
			string keyword = formatter.ToString().Substring(0, formatter.ToString().IndexOf(space));
			formatter = new TextFormatter();
			new CSharpLanguage().GetWriter(formatter, new LanguageWriterConfiguration(null)).WriteTypeDeclaration(shelf.NestedTypes[0]);
			// The nested type's text must begin with that same keyword followed by the same
			// separator.
			Assert.StartsWith(keyword + space, formatter.ToString());
			// A private protected method is not written as protected internal.
			formatter = new TextFormatter();
			// CSharpLanguage2 writes Stock with the full option set.
			new CSharpLanguage2().GetWriter(formatter, NewConfiguration()).WriteMethodDeclaration(MemberNameFormatter.GetMethod(shelf, "Stock"));
			Assert.DoesNotContain("protected internal", formatter.ToString());
		}

		[Fact]
		public void IlLanguageWritesTheAssemblyATypeWithItsMembersAndAMethodBodyAsInstructions()
		{
			IAssembly assembly = LoadSample();
			TextFormatter formatter = new TextFormatter();
			// The IL writer gets the untranslated model, and all three parts go into one
			// formatter.
			ILanguageWriter writer = new IlLanguage().GetWriter(formatter, NewConfiguration());
			writer.WriteAssembly(assembly);
			writer.WriteTypeDeclaration(FindType(assembly, "Circle"));
			writer.WriteMethodDeclaration(MemberNameFormatter.GetMethod(FindType(assembly, "Calculator"), "Parse"));
			string text = Plain(formatter.ToString());

			// The assembly header with its version, and Circle with its field, property and event,
			// each under its directive.
			Assert.Contains(Resources2.StringTable.GetString(33567) + " Sample", text);
			// The version numbers 1, 2 and 3 are joined by the table string under key 23185.
			Assert.Contains("1" + Resources2.StringTable.GetString(23185) + "2" + Resources2.StringTable.GetString(23185) + "3", text);
			Assert.Contains("auto ansi", text);
			Assert.Contains(Resources2.StringTable.GetString(34141) + " ", text);
			Assert.Contains("radius", text);
			Assert.Contains(Resources2.StringTable.GetString(34538) + " ", text);
			Assert.Contains("Area", text);
			Assert.Contains(Resources2.StringTable.GetString(34582) + " ", text);
			Assert.Contains("System.EventHandler Changed", text);
			// Parse: its locals, one line per instruction with the mnemonic and the operand (a
			// branch label, a called method by name, a string), then its catch and finally blocks.
			string label = Resources2.StringTable.GetString(34426);
			Assert.Contains(Resources2.StringTable.GetString(34399) + " ", text);
			// The Plain call has already turned the separator after the label into " : ".
			Assert.Contains(label + Resources2.StringTable.GetString(31724) + " : ldarg.0 ", text);
			Assert.Contains("call ", text);
			Assert.Contains("System.Int32" + Resources2.StringTable.GetString(21322) + "Parse(", text);
			Assert.Contains("leave.s " + label, text);
			Assert.Contains("ldstr " + Resources2.StringTable.GetString(22085) + "parsed" + Resources2.StringTable.GetString(22085), text);
			Assert.Contains("System.Console" + Resources2.StringTable.GetString(21322) + "WriteLine(", text);
			Assert.Contains("endfinally ", text);
			Assert.Contains(Resources2.StringTable.GetString(34507) + " ", text);
			Assert.Contains(Resources2.StringTable.GetString(30304) + " ", text);
			Assert.Contains("System.FormatException", text);
			Assert.Contains(Resources2.StringTable.GetString(29819), text);
			Assert.Contains(" cil managed", text);
		}

		/// <summary>
		/// The index is a position in NewLanguages; index 0 (IL) has its own test and is not listed
		/// here.
		/// </summary>
		[Theory]
		[InlineData(1, new string[] { "Point", "public s21644 .ctor(int x, int y)", "X = x;", "return string.Format(", "int Max(int a, int b)", "if (a > b)", "return a;", "return b;" })]
		[InlineData(2, new string[] { "public struct Point", "this.X = x", "Max(a:int,b:int)=>int", "if ((a > b))", "return a", "return b" })]
		[InlineData(3, new string[] { "public Point = struct", "def Point._ctor(x : int, y : int);", "self.X := x;", "delegate Calculator.Max(a : int, b : int) : int;", "if (a > b) then", "Result := a;\n        exit", "Result := b\n" })]
		[InlineData(4, new string[] { "Point", "int Max(int a, int b);" })]
		[InlineData(5, new string[] { "Point", "self.X := x;", "Calculator.Max(a : int", "if (a > b) then", "Result := a;\n        exit" })]
		[InlineData(6, new string[] { "Max a b", "if (a", "then a else b", "\n    s21626 " })]
		public void EachLanguageWritesTheAssemblyATypeAndAMethodInItsOwnForm(int index, string[] fragments)
		{
			// Each fragment is looked up on its own in the whole text, so the order of fragments
			// is not checked.
			string text = Plain(Write(NewLanguages()[index]));
			foreach (string fragment in fragments)
			{
				Assert.Contains(fragment, text);
			}
		}
	}
}
