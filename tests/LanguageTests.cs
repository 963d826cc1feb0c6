using System;
using System.IO;
using System.Security.Policy;
using Configuration2;
using CSharpOutput;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using Xunit;

namespace Security.Tests
{
	public class LanguageTests
	{
		/// <summary>
		/// Collects the text a writer produces, two spaces per indent level.
		/// </summary>
		private sealed class TextFormatter : IFormatter
		{
			private readonly StringWriter writer = new StringWriter();
			private int indent;
			private bool lineStart = true;

			public override string ToString()
			{
				return this.writer.ToString();
			}

			public void Write(string value)
			{
				if (this.lineStart)
				{
					this.writer.Write(new string(' ', Math.Max(0, this.indent) * 2));
					this.lineStart = false;
				}
				this.writer.Write(value);
			}

			public void WriteDeclaration(string value) { this.Write(value); }
			public void WriteDeclaration(string value, object target) { this.Write(value); }
			public void WriteComment(string value) { this.Write(value); }
			public void WriteLiteral(string value) { this.Write(value); }
			public void WriteKeyword(string value) { this.Write(value); }
			public void WriteReference(string value, string description, object target) { this.Write(value); }
			public void WriteProperty(string name, string value) { }
			public void WriteIndent() { this.indent++; }
			public void WriteOutdent() { this.indent--; }

			public void WriteLine()
			{
				this.writer.WriteLine();
				this.lineStart = true;
			}
		}

		/// <summary>
		/// A configuration that hands a writer delegate to the language.
		/// </summary>
		private sealed class DelegateConfiguration : ILanguageWriterConfiguration, ILanguageWriterDelegateConfiguration
		{
			public IVisibilityConfiguration Visibility { get { return new VisibilityFlags(); } }
			public string this[string name] { get { return string.Empty; } }
			public ILanguageWriterDelegate WriterDelegate { get { return new WriterDelegate(); } }
		}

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
		/// The manager an assembly consults to compare itself with a reference; it has no
		/// comparer of its own, so the code model's comparison is used.
		/// </summary>
		private sealed class AssemblyManager : IAssemblyManager
		{
			public event EventHandler AssemblyLoaded { add { } remove { } }
			public event EventHandler AssemblyUnloaded { add { } remove { } }
			public IAssembly LoadFile(string location) { throw new NotSupportedException(); }
			public void SaveFile(IAssembly value, string location) { throw new NotSupportedException(); }
			public IAssembly Load(IAssemblyReference value, string localPath) { throw new NotSupportedException(); }
			public void Unload(IAssembly value) { throw new NotSupportedException(); }
			public IAssemblyCollection Assemblies { get { throw new NotSupportedException(); } }
			public IAssemblyComparer Comparer { get { return null; } set { } }
			public IAssemblyResolver Resolver { get { return null; } set { } }
			public bool Symbols { get { return false; } set { } }
		}

		private static readonly string On = Resources2.StringTable.GetString(12733);

		/// <summary>
		/// The options the views turn on: attributes, namespace types, type members, method
		/// bodies, and the same for the writers with their own option names.
		/// </summary>
		private static LanguageWriterConfiguration NewConfiguration()
		{
			LanguageWriterConfiguration configuration = new LanguageWriterConfiguration(null);
			configuration.Visibility = new VisibilityFlags();
			foreach (int key in new int[] { 11435, 11493, 11518, 11551 })
			{
				configuration[Resources2.StringTable.GetString(key)] = On;
			}
			configuration["Method"] = "true";
			configuration["ScopeTypes"] = "true";
			configuration["ScopeMembers"] = "true";
			configuration["CommentLevel"] = "Additional";
			return configuration;
		}

		private static TypeReference NewType(object owner, string namespaceName, string name)
		{
			TypeReference type = new TypeReference();
			type.Owner = owner;
			type.Namespace = namespaceName;
			type.Name = name;
			return type;
		}

		private static MethodDeclaration NewMethod(TypeDeclaration type, string name, IType returnType, params string[] parameterNames)
		{
			MethodDeclaration method = new MethodDeclaration();
			method.Name = name;
			method.DeclaringType = type;
			method.Visibility = MethodVisibility.Public;
			method.ReturnType = new MethodReturnType();
			method.ReturnType.Type = returnType;
			foreach (string parameterName in parameterNames)
			{
				ParameterDeclaration parameter = new ParameterDeclaration();
				parameter.Name = parameterName;
				parameter.ParameterType = returnType;
				method.Parameters.Add(parameter);
			}
			type.Methods.Add(method);
			return method;
		}

		private static Instruction NewInstruction(int offset, int code, object value)
		{
			Instruction instruction = new Instruction();
			instruction.Offset = offset;
			instruction.Code = code;
			instruction.Value = value;
			return instruction;
		}

		private static ArgumentReferenceExpression NewArgument(IMethodDeclaration method, int index)
		{
			ArgumentReferenceExpression argument = new ArgumentReferenceExpression();
			argument.Parameter = method.Parameters[index];
			return argument;
		}

		private static BlockStatement NewBlock(params IStatement[] statements)
		{
			BlockStatement block = new BlockStatement();
			foreach (IStatement statement in statements)
			{
				block.Statements.Add(statement);
			}
			return block;
		}

		private static MethodReturnStatement NewReturn(IExpression value)
		{
			MethodReturnStatement statement = new MethodReturnStatement();
			statement.Expression = value;
			return statement;
		}

		/// <summary>
		/// namespace Sample { public class Calculator { int total; int Total { get; } event
		/// EventHandler Changed; public int Max(int a, int b) { int steps = 0; if (a > b) {
		/// return a; } while (steps &lt; b) { steps++; } return steps; } } } as the translator
		/// gives it.
		/// </summary>
		private sealed class Sample
		{
			public readonly Reflector.CodeModel.Memory.Assembly Assembly = new Reflector.CodeModel.Memory.Assembly();
			public readonly Module Module = new Module();
			public readonly Namespace Namespace = new Namespace();
			public readonly TypeDeclaration Type = new TypeDeclaration();
			public readonly MethodDeclaration Method;

			public Sample()
			{
				Reflector.CodeModel.Memory.Assembly mscorlib = new Reflector.CodeModel.Memory.Assembly();
				mscorlib.Name = "mscorlib";
				mscorlib.AssemblyManager = new AssemblyManager();
				this.Assembly.AssemblyManager = mscorlib.AssemblyManager;
				TypeReference int32 = NewType(mscorlib, "System", "Int32");
				this.Assembly.Name = "Sample";
				this.Assembly.Version = new Version(1, 2, 3, 4);
				this.Module.Name = "Sample.dll";
				this.Module.Location = "Sample.dll";
				this.Module.Assembly = this.Assembly;
				this.Assembly.Modules.Add(this.Module);
				this.Type.Name = "Calculator";
				this.Type.Namespace = "Sample";
				this.Type.Owner = this.Module;
				this.Type.Visibility = TypeVisibility.Public;
				this.Type.BaseType = NewType(mscorlib, "System", "Object");
				this.Module.Types.Add(this.Type);
				this.Namespace.Name = "Sample";
				this.Namespace.Types.Add(this.Type);

				FieldDeclaration field = new FieldDeclaration();
				field.Name = "total";
				field.FieldType = int32;
				field.DeclaringType = this.Type;
				field.Visibility = FieldVisibility.Private;
				this.Type.Fields.Add(field);
				PropertyDeclaration property = new PropertyDeclaration();
				property.Name = "Total";
				property.PropertyType = int32;
				property.DeclaringType = this.Type;
				property.GetMethod = NewMethod(this.Type, "get_Total", int32);
				this.Type.Properties.Add(property);
				EventDeclaration eventDeclaration = new EventDeclaration();
				eventDeclaration.Name = "Changed";
				eventDeclaration.EventType = NewType(mscorlib, "System", "EventHandler");
				eventDeclaration.DeclaringType = this.Type;
				eventDeclaration.AddMethod = NewMethod(this.Type, "add_Changed", NewType(mscorlib, "System", "Void"));
				this.Type.Events.Add(eventDeclaration);

				this.Method = NewMethod(this.Type, "Max", int32, "a", "b");
				VariableDeclaration steps = new VariableDeclaration();
				steps.Name = "steps";
				steps.VariableType = int32;
				VariableDeclarationExpression declaration = new VariableDeclarationExpression();
				declaration.Variable = steps;
				LiteralExpression zero = new LiteralExpression();
				zero.Value = 0;
				AssignExpression assign = new AssignExpression();
				assign.Target = declaration;
				assign.Expression = zero;
				ExpressionStatement initialize = new ExpressionStatement();
				initialize.Expression = assign;
				VariableReferenceExpression stepsReference = new VariableReferenceExpression();
				stepsReference.Variable = steps;

				BinaryExpression greater = new BinaryExpression();
				greater.Left = NewArgument(this.Method, 0);
				greater.Operator = BinaryOperator.GreaterThan;
				greater.Right = NewArgument(this.Method, 1);
				ConditionStatement condition = new ConditionStatement();
				condition.Condition = greater;
				condition.Then = NewBlock(NewReturn(NewArgument(this.Method, 0)));
				condition.Else = NewBlock();

				BinaryExpression less = new BinaryExpression();
				less.Left = stepsReference;
				less.Operator = BinaryOperator.LessThan;
				less.Right = NewArgument(this.Method, 1);
				UnaryExpression increment = new UnaryExpression();
				increment.Operator = UnaryOperator.PostIncrement;
				increment.Expression = stepsReference;
				ExpressionStatement step = new ExpressionStatement();
				step.Expression = increment;
				WhileStatement loop = new WhileStatement();
				loop.Condition = less;
				loop.Body = NewBlock(step);

				this.Method.Body = NewBlock(initialize, condition, loop, NewReturn(stepsReference));
			}

			/// <summary>
			/// Writes the assembly, the namespace with its type, and the method, one after the
			/// other, as the views do.
			/// </summary>
			public string Write(ILanguage language)
			{
				TextFormatter formatter = new TextFormatter();
				ILanguageWriter writer = language.GetWriter(formatter, NewConfiguration());
				writer.WriteAssembly(this.Assembly);
				formatter.WriteLine();
				writer.WriteNamespace(this.Namespace);
				formatter.WriteLine();
				writer.WriteMethodDeclaration(this.Method);
				return formatter.ToString();
			}
		}

		private static ILanguage[] NewLanguages()
		{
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
			manager.ActiveLanguage = manager.Languages[1];
			using (LanguageComboBox box = new LanguageComboBox(manager))
			{
				Assert.Equal(7, box.Items.Count);
				Assert.Equal(1, box.SelectedIndex);
				Sample sample = new Sample();
				for (int index = 0; index < manager.Languages.Count; index++)
				{
					box.SelectedIndex = index;
					Assert.Same(manager.Languages[index], manager.ActiveLanguage);
					Assert.Contains("Max", sample.Write(manager.ActiveLanguage));
					// A saved choice is restored by name, so no other language may share it.
					int sameName = 0;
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
				Assert.NotNull(language.GetWriter(new TextFormatter(), NewConfiguration()));
			}
		}

		[Fact]
		public void TheCSharpNumberFormatFollowsTheOptionThatTheOptionsPageSets()
		{
			LiteralExpression value = new LiteralExpression();
			value.Value = 255;
			string[] written = new string[3];
			int[] settings = new int[] { 23870, 23879, 23896 };
			for (int index = 0; index < settings.Length; index++)
			{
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
		public void IlLanguageWritesTheAssemblyTheTypeAndAMethodBodyAsInstructionsWithOperandsLocalsAndHandlers()
		{
			// The IL of:
			// object Parse(object text) { try { Check(text); if (...) "parsed"; } catch (Error) {} return total; }
			Sample sample = new Sample();
			TypeDeclaration type = sample.Type;
			TypeReference objectType = NewType(null, "Sample", "Value");
			MethodDeclaration check = NewMethod(type, "Check", objectType, "value");
			MethodDeclaration parse = NewMethod(type, "Parse", objectType, "text");
			parse.Static = true;
			VariableDeclaration total = new VariableDeclaration();
			total.Name = "total";
			total.VariableType = objectType;
			Reflector.CodeModel.Memory.MethodBody body = new Reflector.CodeModel.Memory.MethodBody();
			body.MaxStack = 2;
			body.LocalVariables.Add(total);
			body.Instructions.Add(NewInstruction(0, 0x02, null));
			body.Instructions.Add(NewInstruction(1, 0x28, check));
			body.Instructions.Add(NewInstruction(6, 0x2D, 14));
			body.Instructions.Add(NewInstruction(8, 0x72, "parsed"));
			body.Instructions.Add(NewInstruction(13, 0x26, null));
			body.Instructions.Add(NewInstruction(14, 0x11, 0));
			body.Instructions.Add(NewInstruction(16, 0x2A, null));
			ExceptionHandler handler = new ExceptionHandler();
			handler.Type = ExceptionHandlerType.Catch;
			handler.TryOffset = 0;
			handler.TryLength = 8;
			handler.HandlerOffset = 8;
			handler.HandlerLength = 6;
			handler.CatchType = NewType(null, "Sample", "Error");
			body.ExceptionHandlers.Add(handler);
			parse.Body = body;

			TextFormatter formatter = new TextFormatter();
			ILanguageWriter writer = new IlLanguage().GetWriter(formatter, NewConfiguration());
			writer.WriteAssembly(sample.Assembly);
			writer.WriteTypeDeclaration(type);
			string text = formatter.ToString();

			string label = Resources2.StringTable.GetString(34426);
			string space = Resources2.StringTable.GetString(186);
			Assert.Contains("ldarg.0" + space, text);
			Assert.Contains("call" + space, text);
			Assert.Contains("Check", text);
			Assert.Contains("brtrue.s" + space + label, text);
			Assert.Contains("ldstr" + space + Resources2.StringTable.GetString(22085) + "parsed" + Resources2.StringTable.GetString(22085), text);
			Assert.Contains("ldloc.s" + space + "total", text);
			Assert.Contains("ret" + space, text);
			// The locals line names the local, and the handler line its catch type.
			Assert.Contains(Resources2.StringTable.GetString(34399), text);
			Assert.Contains("total" + Resources2.StringTable.GetString(3103), text);
			Assert.Contains(Resources2.StringTable.GetString(30304) + space + "Sample" + Resources2.StringTable.GetString(22080) + "Error", text);
			Assert.Contains(" cil managed", text.Replace(space, " "));
			// The assembly header with its version, and the type with its field, property and
			// event, each under its directive.
			Assert.Contains(Resources2.StringTable.GetString(33567) + space + "Sample", text);
			Assert.Contains("1" + Resources2.StringTable.GetString(23185) + "2" + Resources2.StringTable.GetString(23185) + "3", text);
			Assert.Contains("auto" + space + "ansi" + space + "Calculator", text);
			Assert.Contains(Resources2.StringTable.GetString(34141) + space, text);
			Assert.Contains("Int32" + space + "total", text);
			Assert.Contains(Resources2.StringTable.GetString(34538) + space, text);
			Assert.Contains("Int32" + space + "Total", text);
			Assert.Contains(Resources2.StringTable.GetString(34582) + space, text);
			Assert.Contains("EventHandler" + space + "Changed", text);
		}

		[Theory]
		[InlineData(1, new string[] { "namespace Sample", "int Max(int a, int b)", "if (a > b)", "return a;", "while (steps < b)", "steps++;", "return steps;" })]
		[InlineData(2, new string[] { "class Calculator", "object Max(", "=>Int32", "var steps:Int32 = 0", "if ((a > b))", "return a", "while ((steps < b))", "return steps" })]
		[InlineData(3, new string[] { "Calculator = class", "delegate Calculator.Max(a : Int32, b : Int32) : Int32;", "dim", "steps : Int32;", "if (a > b) then", "Result := a;", "exit", "while (steps < b) do", "Result := steps\n" })]
		[InlineData(4, new string[] { "namespace Sample", "int Max(int a, int b)" })]
		[InlineData(5, new string[] { "Calculator", "Max", "var steps", "if (a ", "then", "Result", "exit", "while (steps ", "do" })]
		[InlineData(6, new string[] { "Max a b", "if (a", "then", "steps", "\n  s21626 " })]
		public void EachLanguageWritesTheAssemblyTypeAndMethodInItsOwnForm(int index, string[] fragments)
		{
			string text = new Sample().Write(NewLanguages()[index]).Replace("\r\n", "\n");
			string plain = text.Replace(Resources2.StringTable.GetString(186), " ").Replace(Resources2.StringTable.GetString(21201), "(").Replace(Resources2.StringTable.GetString(3103), ")").Replace(Resources2.StringTable.GetString(28237), ";").Replace(Resources2.StringTable.GetString(28417), " : ").Replace(Resources2.StringTable.GetString(22080), ".").Replace(Resources2.StringTable.GetString(23214), ">").Replace(Resources2.StringTable.GetString(23209), "<");
			foreach (string fragment in fragments)
			{
				Assert.Contains(fragment, plain);
			}
		}
	}
}
