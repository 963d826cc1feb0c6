/*
 * Tests that sample methods, translated from IL, come out as structured C# statements with no
 * gotos or labels left, and that the C# writer prints them in the expected order. The sample
 * assembly is loaded once, and Method finds a declaration in it by type and method name. Translate
 * runs that declaration through a translator made by TestSupport.NewTranslator. Statements
 * flattens a translated body into a list of every nested statement, OfKind filters that list by
 * type, and Write renders a method to text. Most tests chain these helpers and then assert on
 * counts, node types or the order of substrings.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using App.Metadata;
using CodeTransforms;
using Configuration2;
using Reflector;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using Xunit;
using TextFormatter = CSharpOutput.CSharpLanguage3.CSharpWriter.StringFormatter;

namespace Security.Tests
{
	public class DecompilerTests
	{
		/// <summary>
		/// Initialized when the class is first used and shared by every test; tests only read
		/// declarations from it and translate them into new declarations.
		/// </summary>
		private static readonly IAssembly SampleAssembly = TestSupport.LoadSample();

		private static IMethodDeclaration Method(string typeName, string methodName)
		{
			// Returns the declaration as loaded, before any translation, so tests that run their
			// own translator or pass start from raw IL.
			return MemberNameFormatter.GetMethod(TestSupport.FindType(SampleAssembly, typeName), methodName);
		}

		private static IMethodDeclaration Translate(string typeName, string methodName)
		{
			// Each call makes its own translator through TestSupport.NewTranslator and returns the
			// translated declaration.
			return TestSupport.NewTranslator().TranslateMethodDeclaration(Method(typeName, methodName));
		}

		/// <summary>
		/// The collector adds each statement before calling base, so the list holds the body and
		/// every nested statement in visit order, parents before children.
		/// </summary>
		private static ArrayList Statements(IMethodDeclaration method)
		{
			StatementCollector collector = new StatementCollector();
			collector.VisitStatement((IStatement)method.Body);
			return collector.Statements;
		}

		/// <summary>
		/// IsInstanceOfType matches any class implementing the given interface, so an empty result
		/// means no statement of that kind exists anywhere in the body, which the Assert.Empty
		/// checks rely on.
		/// </summary>
		private static ArrayList OfKind(IMethodDeclaration method, Type kind)
		{
			ArrayList result = new ArrayList();
			foreach (IStatement statement in Statements(method))
			{
				if (kind.IsInstanceOfType(statement))
				{
					result.Add(statement);
				}
			}
			return result;
		}

		/// <summary>
		/// Uses a fresh formatter and configuration on each call, so the returned text holds only
		/// this one method.
		/// </summary>
		private static string Write(IMethodDeclaration method)
		{
			TextFormatter formatter = new TextFormatter();
			LanguageWriterConfiguration configuration = new LanguageWriterConfiguration(null);
			configuration["s11551"] = "s12733";
			new CSharpOutput.CSharpLanguage().GetWriter(formatter, configuration).WriteMethodDeclaration(method);
			return formatter.ToString();
		}

		[Fact]
		public void MethodsTranslateToStructuredStatementsAndAreWrittenAsCSharp()
		{
			// foreach, using and lock stay try statements here: their patterns are matched by names
			// that the hidden strings hold.
			string[][] expected = new string[][]
			{
				new string[] { "Max", "IConditionStatement" },
				new string[] { "Sum", "IForStatement" },
				new string[] { "CountDown", "IWhileStatement" },
				new string[] { "Digits", "IDoStatement" },
				new string[] { "FirstNegative", "IBreakStatement" },
				new string[] { "Describe", "ISwitchStatement" },
				new string[] { "Parse", "ITryCatchFinallyStatement" },
				new string[] { "SumAll", "IWhileStatement" },
				new string[] { "ReadFirstLine", "ITryCatchFinallyStatement" },
				new string[] { "Increment", "ITryCatchFinallyStatement" },
				new string[] { "Release", "ITryCatchFinallyStatement" },
				new string[] { "Evens", "IMethodReturnStatement" },
				new string[] { "Sign", "IConditionStatement" },
			};
			// Each entry pairs a Calculator method with the name of a statement interface that its
			// translated body must contain; the name is resolved in the assembly that defines
			// IStatement, and a name not found there makes GetType return null and the call in
			// OfKind throw.
			foreach (string[] entry in expected)
			{
				IMethodDeclaration method = Translate("Calculator", entry[0]);
				Assert.Empty(OfKind(method, typeof(IGotoStatement)));
				Assert.Empty(OfKind(method, typeof(ILabeledStatement)));
				Assert.NotEmpty(OfKind(method, typeof(IStatement).Assembly.GetType("Reflector.CodeModel." + entry[1])));
			}

			IMethodDeclaration area = Method("Circle", "get_Area");
			// A property getter such as get_Area must come out with a return statement as the
			// first statement of its body.
			Assert.IsAssignableFrom<IMethodReturnStatement>(((IBlockStatement)TestSupport.NewTranslator().TranslateMethodDeclaration(area).Body).Statements[0]);

			string text = Write(Translate("Calculator", "Describe"));
			Assert.DoesNotContain("goto", text);
			// IndexOf gives the first position of each literal, so this checks that the case
			// strings are printed in the order zero, one, two, many.
			Assert.True(text.IndexOf("zero") < text.IndexOf("one") && text.IndexOf("one") < text.IndexOf("two") && text.IndexOf("two") < text.IndexOf("many"));
			text = Write(Translate("Calculator", "Parse"));
			// The return must be printed after the finally block, outside the try statement.
			Assert.True(text.IndexOf("try") < text.IndexOf("catch") && text.IndexOf("catch") < text.IndexOf("finally") && text.IndexOf("finally") < text.IndexOf("return"));
		}

		[Fact]
		public void WithoutSimplificationTheTranslationKeepsItsGotos()
		{
			// One optimization value turns the passes off; the statements then stay as the IL
			// gave them, a switch of gotos.
			ITranslator translator = new TranslatorManager(null).CreateDisassembler("s1", "s21817");
			IMethodDeclaration method = translator.TranslateMethodDeclaration(Method("Calculator", "Describe"));
			// The same Describe method gives no gotos in the first test, so these four gotos and
			// four labels are what the passes remove.
			Assert.Equal(4, OfKind(method, typeof(IGotoStatement)).Count);
			Assert.Equal(4, OfKind(method, typeof(ILabeledStatement)).Count);
		}

		[Fact]
		public void ValuesLeftOnTheStackAcrossABranchAreKeptInOneVariable()
		{
			// string.Concat(count.ToString(), count == 1 ? " item" : " items"): the call made before
			// the test is kept in a variable, each branch stores its string into one other variable,
			// and the call after the join reads the two.
			IMethodDeclaration source = Method("Calculator", "Plural");
			// The declaration is copied and BlockOptimizer alone is given the copy and the
			// source's IL body, instead of a full translation through TestSupport.NewTranslator.
			IMethodDeclaration method = new CodeModelCopying.ModelCopier().TransformMethodDeclaration(source);
			new global::BlockOptimizer(new CodeTransforms.FeatureFlags()).TranslateMethodDeclaration(method, (IMethodBody)source.Body);
			// Maps each variable declaration to the expressions assigned to it, in visit order;
			// Resolve is used so that different reference expressions to one variable share a key.
			Hashtable stores = new Hashtable();
			IMethodInvokeExpression concat = null;
			foreach (IStatement statement in Statements(method))
			{
				IExpressionStatement expressionStatement = statement as IExpressionStatement;
				IAssignExpression assign = (expressionStatement != null) ? expressionStatement.Expression as IAssignExpression : null;
				if (assign != null)
				{
					IVariableDeclaration variable = ((IVariableReferenceExpression)assign.Target).Variable.Resolve();
					if (!stores.Contains(variable))
					{
						stores[variable] = new ArrayList();
					}
					((ArrayList)stores[variable]).Add(assign.Expression);
				}
				IMethodReturnStatement returnStatement = statement as IMethodReturnStatement;
				if (returnStatement != null)
				{
					// The last return statement visited is kept, and its value must be a method
					// call or the cast throws.
					concat = (IMethodInvokeExpression)returnStatement.Expression;
				}
			}
			// Both call arguments must be plain variable references: the first variable is stored
			// once with the ToString call, the second twice, once per branch.
			ArrayList first = (ArrayList)stores[((IVariableReferenceExpression)concat.Arguments[0]).Variable.Resolve()];
			ArrayList second = (ArrayList)stores[((IVariableReferenceExpression)concat.Arguments[1]).Variable.Resolve()];
			Assert.IsAssignableFrom<IMethodInvokeExpression>(Assert.Single(first));
			Assert.Equal(2, second.Count);
			// The " items" store is visited before the " item" store, so the branch taken when
			// count is not 1 comes first in the body.
			Assert.Equal(" items", ((ILiteralExpression)second[0]).Value);
			Assert.Equal(" item", ((ILiteralExpression)second[1]).Value);
		}

		[Fact]
		public void TranslationKeepsTheOrderAndCountOfEvaluations()
		{
			// A created delegate that is both stored and used is created once; a reference tested by
			// brtrue is compared with null, and a catch clause gets a variable of its type.
			IMethodDeclaration evens = Translate("Calculator", "Evens");
			ExpressionCounter counter = new ExpressionCounter();
			counter.VisitStatement((IStatement)evens.Body);
			// Evens must create its delegate exactly once, even though the delegate is both stored
			// and used.
			Assert.Equal(1, counter.DelegateCreations);

			IConditionStatement test = (IConditionStatement)OfKind(Translate("Circle", "Touch"), typeof(IConditionStatement))[0];
			IBinaryExpression comparison = (IBinaryExpression)test.Condition;
			// The brtrue on a reference must become a comparison with IdentityInequality whose
			// right side is a null literal.
			Assert.Equal(BinaryOperator.IdentityInequality, comparison.Operator);
			Assert.Null(((ILiteralExpression)comparison.Right).Value);

			ITryCatchFinallyStatement parse = (ITryCatchFinallyStatement)OfKind(Translate("Calculator", "Parse"), typeof(ITryCatchFinallyStatement))[0];
			Assert.Equal("FormatException", ((ITypeReference)parse.CatchClauses[0].Variable.VariableType).Name);
			// The first catch clause declares a FormatException variable, and the finally block
			// holds exactly one statement.
			Assert.Single(parse.Finally.Statements);
		}

		[Fact]
		public void AValueOfNoKnownTypeLeftOnTheStackGivesItsVariableTheTypeOfTheNextValueStoredIntoIt()
		{
			// string.Concat(count.ToString(), count == 1 ? " item" : null): the null is stored
			// first into the variable that joins the two branches.
			IMethodDeclaration method = Translate("Calculator", "Suffix");
			// Every variable declared in an expression statement must be typed String; if none are
			// declared the loop asserts nothing, and only the Concat check after it still applies.
			foreach (IStatement statement in OfKind(method, typeof(IExpressionStatement)))
			{
				IVariableDeclarationExpression declaration = ((IExpressionStatement)statement).Expression as IVariableDeclarationExpression;
				if (declaration != null)
				{
					Assert.Equal("String", ((ITypeReference)declaration.Variable.VariableType).Name);
				}
			}
			Assert.Contains("Concat(", Write(method));
		}

		[Fact]
		public void AnObjectCreationWithNothingFoldedIntoItKeepsNoInitializer()
		{
			// The creation must be followed directly by the entry read from
			// Resources2.StringTable, so any text printed after the closing parenthesis of the
			// constructor call makes this fail.
			Assert.Contains("new StreamReader(path)" + Resources2.StringTable.GetString(28237), Write(Translate("Calculator", "ReadFirstLine")));
		}

		[Fact]
		public void SwitchKeepsOnlyItsCasesAndLeavesTheDefaultPathAfterIt()
		{
			// The jumps to the cases' code leave that code unreachable; it must be dropped, not
			// moved into a default case.
			IMethodDeclaration method = Translate("Calculator", "Describe");
			ISwitchStatement switchStatement = (ISwitchStatement)OfKind(method, typeof(ISwitchStatement))[0];
			// Exactly three cases, each an IConditionCase with a one-statement body; no default
			// case is made.
			Assert.Equal(3, switchStatement.Cases.Count);
			foreach (ISwitchCase switchCase in switchStatement.Cases)
			{
				Assert.IsAssignableFrom<IConditionCase>(switchCase);
				Assert.Single(switchCase.Body.Statements);
			}
			IBlockStatement body = (IBlockStatement)method.Body;
			// The body holds only the switch and the final return of "many", so the default path
			// stays after the switch.
			Assert.Equal(2, body.Statements.Count);
			Assert.Equal("many", ((ILiteralExpression)((IMethodReturnStatement)body.Statements[1]).Expression).Value);
		}

		[Fact]
		public void LoopExitsBecomeBreakAndTheTestBeforeThemIsJoined()
		{
			// "if (v == 0) continue; if (v < 0) { index = i; break; }" in a for loop.
			IMethodDeclaration method = Translate("Calculator", "FirstNegative");
			IForStatement loop = (IForStatement)OfKind(method, typeof(IForStatement))[0];
			// The two ifs are joined into one condition with BooleanAnd, and the break is the
			// second statement of its Then block; no continue statement may remain.
			IConditionStatement test = (IConditionStatement)loop.Body.Statements[0];
			Assert.Equal(BinaryOperator.BooleanAnd, ((IBinaryExpression)test.Condition).Operator);
			Assert.IsAssignableFrom<IBreakStatement>(test.Then.Statements[1]);
			Assert.Empty(OfKind(method, typeof(IContinueStatement)));
		}

		[Fact]
		public void AFlagTestedOnceIsFoldedIntoItsCondition()
		{
			// flag = a > b; if (flag) return a; return b;
			MethodDeclaration method = new MethodDeclaration();
			method.Name = "Max";
			method.ReturnType = new MethodReturnType();
			ParameterDeclaration a = new ParameterDeclaration();
			a.Name = "a";
			ParameterDeclaration b = new ParameterDeclaration();
			b.Name = "b";
			method.Parameters.Add(a);
			method.Parameters.Add(b);
			VariableDeclaration flag = new VariableDeclaration();
			flag.Name = "flag";
			flag.Symbol = true;
			BinaryExpression greater = new BinaryExpression();
			greater.Left = PatternMatcher.CreateParameterReference(a);
			greater.Operator = BinaryOperator.GreaterThan;
			greater.Right = PatternMatcher.CreateParameterReference(b);
			AssignExpression assign = new AssignExpression();
			assign.Target = PatternMatcher.CreateVariableReferenceExpression(flag);
			assign.Expression = greater;
			ExpressionStatement store = new ExpressionStatement();
			store.Expression = assign;
			ConditionStatement test = new ConditionStatement();
			test.Condition = PatternMatcher.CreateVariableReferenceExpression(flag);
			test.Then = new BlockStatement();
			test.Else = new BlockStatement();
			MethodReturnStatement returnA = new MethodReturnStatement();
			returnA.Expression = PatternMatcher.CreateParameterReference(a);
			test.Then.Statements.Add(returnA);
			MethodReturnStatement returnB = new MethodReturnStatement();
			returnB.Expression = PatternMatcher.CreateParameterReference(b);
			BlockStatement body = new BlockStatement();
			body.Statements.Add(store);
			body.Statements.Add(test);
			body.Statements.Add(returnB);
			method.Body = body;

			// The asserts read the local body, so they check the block given to the simplifier
			// after it is changed in place: the store of flag is gone and a > b sits in the
			// condition.
			new CodeTransforms.ControlFlowSimplifier(new CodeTransforms.FeatureFlags()).TransformMethodDeclaration(method);

			Assert.Equal(2, body.Statements.Count);
			Assert.Equal(BinaryOperator.GreaterThan, ((IBinaryExpression)((IConditionStatement)body.Statements[0]).Condition).Operator);
		}

		[Fact]
		public void ALambdaCachedInAFieldOfItsClassComesOutAsAnAnonymousMethod()
		{
			// The passes know the lambda that a compiler caches in a static field of the declaring
			// class and compiles into a method named after the one that holds it ("<Evens>m__0"),
			// as Mono's mcs does; the current C# compiler's class of cached lambdas is not known.
			string folder = Path.Combine(Path.GetTempPath(), "lambda-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string source = Path.Combine(folder, "Lambdas.cs");
			string output = Path.Combine(folder, "Lambdas.dll");
			File.WriteAllText(source, "using System.Linq; public class Calculator { public static int[] Evens(int[] values) { return values.Where(x => x % 2 == 0).ToArray(); } }");
			ProcessStartInfo start = new ProcessStartInfo("mcs", "-target:library \"-out:" + output + "\" \"" + source + "\"");
			start.UseShellExecute = false;
			using (Process process = Process.Start(start))
			{
				process.WaitForExit();
			}
			IMethodDeclaration evens = MemberNameFormatter.GetMethod(TestSupport.FindType(new AssemblyManager().LoadFile(output), "Calculator"), "Evens");

			IMethodDeclaration method = TestSupport.NewTranslator().TranslateMethodDeclaration(evens);
			ExpressionCounter counter = new ExpressionCounter();
			counter.VisitStatement((IStatement)method.Body);
			// The cached delegate must become exactly one anonymous method with no delegate
			// creation left beside it, and the name of the generated method must not appear in the
			// text.
			Assert.Equal(1, counter.AnonymousMethods);
			Assert.Equal(0, counter.DelegateCreations);
			string text = Write(method);
			Assert.Contains("delegate(", text);
			Assert.Contains("(x % 2) == 0", text);
			Assert.DoesNotContain("m__0", text);
		}

		/// <summary>
		/// Counts two kinds of expression during a walk; each override calls base so expressions
		/// nested inside are still visited, and the public fields are read after the walk ends.
		/// </summary>
		private sealed class ExpressionCounter : CodeModelCopying.CodeModelWalker
		{
			public int DelegateCreations;
			public int AnonymousMethods;

			public override void VisitDelegateCreateExpression(IDelegateCreateExpression value)
			{
				this.DelegateCreations++;
				base.VisitDelegateCreateExpression(value);
			}

			public override void VisitAnonymousMethodExpression(IAnonymousMethodExpression value)
			{
				this.AnonymousMethods++;
				base.VisitAnonymousMethodExpression(value);
			}
		}

		/// <summary>
		/// Collects every statement the walker visits; Statements reads its list after a single
		/// walk of a method body.
		/// </summary>
		private sealed class StatementCollector : CodeModelCopying.CodeModelWalker
		{
			public readonly ArrayList Statements = new ArrayList();

			public override void VisitStatement(IStatement value)
			{
				this.Statements.Add(value);
				base.VisitStatement(value);
			}
		}
	}
}
