using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Configuration2;
using Reflector;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using Xunit;
using Assembly = System.Reflection.Assembly;
using Module = Reflector.CodeModel.Memory.Module;
using ExceptionHandler = Reflector.CodeModel.Memory.ExceptionHandler;

namespace Security.Tests
{
	public class DecompilerTests
	{
		private static readonly SampleModel Sample = new SampleModel(typeof(Sample.Calculator).Assembly);

		/// <summary>
		/// The translator that the program gets for a language that translates; the version value
		/// sorts after every threshold, so every simplification is on.
		/// </summary>
		private static IMethodDeclaration Translate(string typeName, string methodName)
		{
			ITranslator translator = new TranslatorManager(null).CreateDisassembler("s1", "s99999");
			return translator.TranslateMethodDeclaration(Sample.Method(typeName, methodName));
		}

		private static ArrayList Statements(IMethodDeclaration method)
		{
			StatementCollector collector = new StatementCollector();
			collector.VisitStatement((IStatement)method.Body);
			return collector.Statements;
		}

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
				new string[] { "Evens", "IMethodReturnStatement" },
				new string[] { "Sign", "IConditionStatement" },
			};
			foreach (string[] entry in expected)
			{
				IMethodDeclaration method = Translate("Calculator", entry[0]);
				Assert.Empty(OfKind(method, typeof(IGotoStatement)));
				Assert.Empty(OfKind(method, typeof(ILabeledStatement)));
				Assert.NotEmpty(OfKind(method, typeof(IStatement).Assembly.GetType("Reflector.CodeModel." + entry[1])));
			}

			IMethodDeclaration area = Sample.Method("Circle", "get_Area");
			Assert.IsAssignableFrom<IMethodReturnStatement>(((IBlockStatement)new TranslatorManager(null).CreateDisassembler("s1", "s99999").TranslateMethodDeclaration(area).Body).Statements[0]);

			string text = Write(Translate("Calculator", "Describe"));
			Assert.DoesNotContain("goto", text);
			Assert.True(text.IndexOf("zero") < text.IndexOf("one") && text.IndexOf("one") < text.IndexOf("two") && text.IndexOf("two") < text.IndexOf("many"));
		}

		[Fact]
		public void WithoutSimplificationTheTranslationKeepsItsGotos()
		{
			// One optimization value turns the passes off; the statements then stay as the IL
			// gave them, a switch of gotos.
			ITranslator translator = new TranslatorManager(null).CreateDisassembler("s1", "s21817");
			IMethodDeclaration method = translator.TranslateMethodDeclaration(Sample.Method("Calculator", "Describe"));
			Assert.Equal(4, OfKind(method, typeof(IGotoStatement)).Count);
			Assert.Equal(4, OfKind(method, typeof(ILabeledStatement)).Count);
		}

		[Fact]
		public void ValuesLeftOnTheStackAcrossABranchAreKeptInOneVariable()
		{
			// string.Concat(count.ToString(), count == 1 ? " item" : " items"): the call made before
			// the test is kept in a variable, each branch stores its string into one other variable,
			// and the call after the join reads the two.
			IMethodDeclaration source = Sample.Method("Calculator", "Plural");
			IMethodDeclaration method = new CodeModelCopying.ModelCopier().TransformMethodDeclaration(source);
			new global::BlockOptimizer(new CodeTransforms.FeatureFlags()).TranslateMethodDeclaration(method, (IMethodBody)source.Body);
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
					concat = (IMethodInvokeExpression)returnStatement.Expression;
				}
			}
			ArrayList first = (ArrayList)stores[((IVariableReferenceExpression)concat.Arguments[0]).Variable.Resolve()];
			ArrayList second = (ArrayList)stores[((IVariableReferenceExpression)concat.Arguments[1]).Variable.Resolve()];
			Assert.IsAssignableFrom<IMethodInvokeExpression>(Assert.Single(first));
			Assert.Equal(2, second.Count);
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
			Assert.Equal(1, counter.DelegateCreations);

			IConditionStatement test = (IConditionStatement)OfKind(Translate("Circle", "Touch"), typeof(IConditionStatement))[0];
			IBinaryExpression comparison = (IBinaryExpression)test.Condition;
			Assert.Equal(BinaryOperator.IdentityInequality, comparison.Operator);
			Assert.Null(((ILiteralExpression)comparison.Right).Value);

			ITryCatchFinallyStatement parse = (ITryCatchFinallyStatement)OfKind(Translate("Calculator", "Parse"), typeof(ITryCatchFinallyStatement))[0];
			Assert.Equal("FormatException", ((ITypeReference)parse.CatchClauses[0].Variable.VariableType).Name);
			Assert.Single(parse.Finally.Statements);
		}

		[Fact]
		public void SwitchKeepsOnlyItsCasesAndLeavesTheDefaultPathAfterIt()
		{
			// The jumps to the cases' code leave that code unreachable; it must be dropped, not
			// moved into a default case.
			IMethodDeclaration method = Translate("Calculator", "Describe");
			ISwitchStatement switchStatement = (ISwitchStatement)OfKind(method, typeof(ISwitchStatement))[0];
			Assert.Equal(3, switchStatement.Cases.Count);
			foreach (ISwitchCase switchCase in switchStatement.Cases)
			{
				Assert.IsAssignableFrom<IConditionCase>(switchCase);
				Assert.Single(switchCase.Body.Statements);
			}
			IBlockStatement body = (IBlockStatement)method.Body;
			Assert.Equal(2, body.Statements.Count);
			Assert.Equal("many", ((ILiteralExpression)((IMethodReturnStatement)body.Statements[1]).Expression).Value);
		}

		[Fact]
		public void LoopExitsBecomeBreakAndTheTestBeforeThemIsJoined()
		{
			// "if (v == 0) continue; if (v < 0) { index = i; break; }" in a for loop.
			IMethodDeclaration method = Translate("Calculator", "FirstNegative");
			IForStatement loop = (IForStatement)OfKind(method, typeof(IForStatement))[0];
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
			greater.Left = Argument(a);
			greater.Operator = BinaryOperator.GreaterThan;
			greater.Right = Argument(b);
			AssignExpression assign = new AssignExpression();
			assign.Target = Variable(flag);
			assign.Expression = greater;
			ExpressionStatement store = new ExpressionStatement();
			store.Expression = assign;
			ConditionStatement test = new ConditionStatement();
			test.Condition = Variable(flag);
			test.Then = new BlockStatement();
			test.Else = new BlockStatement();
			MethodReturnStatement returnA = new MethodReturnStatement();
			returnA.Expression = Argument(a);
			test.Then.Statements.Add(returnA);
			MethodReturnStatement returnB = new MethodReturnStatement();
			returnB.Expression = Argument(b);
			BlockStatement body = new BlockStatement();
			body.Statements.Add(store);
			body.Statements.Add(test);
			body.Statements.Add(returnB);
			method.Body = body;

			new CodeTransforms.ControlFlowSimplifier(new CodeTransforms.FeatureFlags()).TransformMethodDeclaration(method);

			Assert.Equal(2, body.Statements.Count);
			Assert.Equal(BinaryOperator.GreaterThan, ((IBinaryExpression)((IConditionStatement)body.Statements[0]).Condition).Operator);
		}

		private static IExpression Argument(IParameterDeclaration parameter)
		{
			ArgumentReferenceExpression reference = new ArgumentReferenceExpression();
			reference.Parameter = parameter;
			return reference;
		}

		private static IExpression Variable(IVariableDeclaration variable)
		{
			VariableReferenceExpression reference = new VariableReferenceExpression();
			reference.Variable = variable;
			return reference;
		}

		private sealed class ExpressionCounter : CodeModelCopying.CodeModelWalker
		{
			public int DelegateCreations;

			public override void VisitDelegateCreateExpression(IDelegateCreateExpression value)
			{
				this.DelegateCreations++;
				base.VisitDelegateCreateExpression(value);
			}
		}

		private sealed class StatementCollector : CodeModelCopying.CodeModelWalker
		{
			public readonly ArrayList Statements = new ArrayList();

			public override void VisitStatement(IStatement value)
			{
				this.Statements.Add(value);
				base.VisitStatement(value);
			}
		}

		private sealed class TextFormatter : IFormatter
		{
			private readonly System.Text.StringBuilder text = new System.Text.StringBuilder();

			public void Write(string value) { this.text.Append(value); }
			public void WriteKeyword(string value) { this.Write(value); }
			public void WriteLiteral(string value) { this.Write(value); }
			public void WriteComment(string value) { this.Write(value); }
			public void WriteDeclaration(string value) { this.Write(value); }
			public void WriteDeclaration(string value, object target) { this.Write(value); }
			public void WriteReference(string value, string description, object target) { this.Write(value); }
			public void WriteIndent() { }
			public void WriteOutdent() { }
			public void WriteLine() { this.text.Append('\n'); }
			public void WriteProperty(string name, string value) { }
			public override string ToString() { return this.text.ToString(); }
		}
	}

	/// <summary>
	/// Stands in for the loader while it is not there: the code model of the sample assembly with
	/// the IL of its methods, read through reflection.
	/// </summary>
	internal sealed class SampleModel
	{
		private readonly Module module = new Module();
		private readonly Hashtable declarations = new Hashtable();
		private readonly Hashtable opCodes = new Hashtable();
		private readonly Assembly assembly;

		public SampleModel(Assembly assembly)
		{
			this.assembly = assembly;
			this.module.Name = "Sample.dll";
			foreach (FieldInfo field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				OpCode code = (OpCode)field.GetValue(null);
				this.opCodes[(int)(ushort)code.Value] = code;
			}
			foreach (Type type in assembly.GetTypes())
			{
				this.Declare(type);
			}
			foreach (Type type in assembly.GetTypes())
			{
				this.Fill(type);
			}
		}

		public IMethodDeclaration Method(string typeName, string methodName)
		{
			TypeDeclaration type = (TypeDeclaration)this.declarations[this.assembly.GetType("Sample." + typeName)];
			foreach (IMethodDeclaration method in type.Methods)
			{
				if (method.Name == methodName)
				{
					return method;
				}
			}
			return null;
		}

		private TypeDeclaration Declare(Type type)
		{
			TypeDeclaration declaration = (TypeDeclaration)this.declarations[type];
			if (declaration == null)
			{
				declaration = new TypeDeclaration();
				this.declarations[type] = declaration;
				declaration.Name = type.Name;
				declaration.Namespace = type.IsNested ? string.Empty : type.Namespace;
				declaration.Interface = type.IsInterface;
				if (type.IsNested)
				{
					TypeDeclaration owner = this.Declare(type.DeclaringType);
					declaration.Owner = owner;
					owner.NestedTypes.Add(declaration);
				}
				else
				{
					declaration.Owner = this.module;
					this.module.Types.Add(declaration);
				}
			}
			return declaration;
		}

		private void Fill(Type type)
		{
			TypeDeclaration declaration = this.Declare(type);
			declaration.BaseType = (type.BaseType != null) ? (ITypeReference)this.Type(type.BaseType) : null;
			BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
			foreach (FieldInfo field in type.GetFields(all))
			{
				declaration.Fields.Add((IFieldDeclaration)this.Field(field));
			}
			ArrayList methods = new ArrayList();
			methods.AddRange(type.GetConstructors(all));
			methods.AddRange(type.GetMethods(all));
			foreach (MethodBase method in methods)
			{
				declaration.Methods.Add((IMethodDeclaration)this.Method(method));
			}
			foreach (MethodBase method in methods)
			{
				((MethodDeclaration)this.Method(method)).Body = this.Body(method);
			}
			foreach (PropertyInfo property in type.GetProperties(all))
			{
				PropertyDeclaration propertyDeclaration = new PropertyDeclaration();
				propertyDeclaration.Name = property.Name;
				propertyDeclaration.DeclaringType = declaration;
				propertyDeclaration.PropertyType = this.Type(property.PropertyType);
				propertyDeclaration.GetMethod = (property.GetGetMethod(true) != null) ? this.Method(property.GetGetMethod(true)) : null;
				propertyDeclaration.SetMethod = (property.GetSetMethod(true) != null) ? this.Method(property.GetSetMethod(true)) : null;
				declaration.Properties.Add(propertyDeclaration);
			}
		}

		private IType Type(Type type)
		{
			if (type.IsArray)
			{
				ArrayType arrayType = new ArrayType();
				arrayType.ElementType = this.Type(type.GetElementType());
				return arrayType;
			}
			if (type.IsByRef)
			{
				ReferenceType referenceType = new ReferenceType();
				referenceType.ElementType = this.Type(type.GetElementType());
				return referenceType;
			}
			if (type.IsPointer)
			{
				PointerType pointerType = new PointerType();
				pointerType.ElementType = this.Type(type.GetElementType());
				return pointerType;
			}
			if (type.IsGenericParameter)
			{
				GenericParameter parameter = new GenericParameter();
				parameter.Name = type.Name;
				parameter.Position = type.GenericParameterPosition;
				return parameter;
			}
			if (type.Assembly == this.assembly && !type.IsConstructedGenericType)
			{
				return this.Declare(type);
			}
			TypeReference reference = new TypeReference();
			reference.Name = type.Name;
			reference.Namespace = type.IsNested ? string.Empty : type.Namespace;
			reference.ValueType = type.IsValueType;
			reference.Owner = type.IsNested ? this.Type(type.DeclaringType) : (object)this.module;
			if (type.IsConstructedGenericType)
			{
				foreach (Type argument in type.GetGenericArguments())
				{
					reference.GenericArguments.Add(this.Type(argument));
				}
			}
			return reference;
		}

		private IMethodReference Method(MethodBase method)
		{
			object key = method;
			IMethodReference reference = (IMethodReference)this.declarations[key];
			if (reference != null)
			{
				return reference;
			}
			bool declared = method.DeclaringType.Assembly == this.assembly && !method.DeclaringType.IsConstructedGenericType && !(method.IsGenericMethod && !method.IsGenericMethodDefinition);
			IMethodReference methodReference = declared ? (method.IsConstructor ? new ConstructorDeclaration() : new MethodDeclaration()) : (IMethodReference)new MethodReference();
			this.declarations[key] = methodReference;
			methodReference.Name = method.Name;
			methodReference.DeclaringType = this.Type(method.DeclaringType);
			methodReference.HasThis = !method.IsStatic;
			methodReference.ReturnType = new MethodReturnType();
			methodReference.ReturnType.Type = this.Type((method is MethodInfo) ? ((MethodInfo)method).ReturnType : typeof(void));
			foreach (ParameterInfo parameter in method.GetParameters())
			{
				ParameterDeclaration parameterDeclaration = new ParameterDeclaration();
				parameterDeclaration.Name = parameter.Name;
				parameterDeclaration.ParameterType = this.Type(parameter.ParameterType);
				methodReference.Parameters.Add(parameterDeclaration);
			}
			MethodDeclaration declaration = methodReference as MethodDeclaration;
			if (declaration != null)
			{
				declaration.Static = method.IsStatic;
				declaration.Virtual = method.IsVirtual;
				declaration.SpecialName = method.IsSpecialName;
				declaration.Visibility = method.IsPublic ? MethodVisibility.Public : MethodVisibility.Private;
			}
			return methodReference;
		}

		private IFieldReference Field(FieldInfo field)
		{
			IFieldReference reference = (IFieldReference)this.declarations[field];
			if (reference == null)
			{
				IFieldReference fieldReference = (field.DeclaringType.Assembly == this.assembly && !field.DeclaringType.IsConstructedGenericType) ? new FieldDeclaration() : (IFieldReference)new FieldReference();
				this.declarations[field] = fieldReference;
				fieldReference.Name = field.Name;
				fieldReference.DeclaringType = this.Type(field.DeclaringType);
				fieldReference.FieldType = this.Type(field.FieldType);
				FieldDeclaration declaration = fieldReference as FieldDeclaration;
				if (declaration != null)
				{
					declaration.Static = field.IsStatic;
					declaration.Literal = field.IsLiteral;
				}
				reference = fieldReference;
			}
			return reference;
		}

		private IMethodBody Body(MethodBase method)
		{
			System.Reflection.MethodBody body = method.GetMethodBody();
			if (body == null)
			{
				return null;
			}
			Reflector.CodeModel.Memory.MethodBody result = new Reflector.CodeModel.Memory.MethodBody();
			result.MaxStack = body.MaxStackSize;
			result.InitializeLocalVariables = body.InitLocals;
			foreach (LocalVariableInfo local in body.LocalVariables)
			{
				VariableDeclaration variable = new VariableDeclaration();
				variable.Identifier = local.LocalIndex;
				variable.VariableType = this.Type(local.LocalType);
				variable.Pinned = local.IsPinned;
				result.LocalVariables.Add(variable);
			}
			foreach (ExceptionHandlingClause clause in body.ExceptionHandlingClauses)
			{
				ExceptionHandler handler = new ExceptionHandler();
				handler.TryOffset = clause.TryOffset;
				handler.TryLength = clause.TryLength;
				handler.HandlerOffset = clause.HandlerOffset;
				handler.HandlerLength = clause.HandlerLength;
				switch (clause.Flags)
				{
					case ExceptionHandlingClauseOptions.Finally: handler.Type = ExceptionHandlerType.Finally; break;
					case ExceptionHandlingClauseOptions.Fault: handler.Type = ExceptionHandlerType.Fault; break;
					case ExceptionHandlingClauseOptions.Filter: handler.Type = ExceptionHandlerType.Filter; handler.FilterOffset = clause.FilterOffset; break;
					default: handler.Type = ExceptionHandlerType.Catch; handler.CatchType = this.Type(clause.CatchType); break;
				}
				result.ExceptionHandlers.Add(handler);
			}
			byte[] il = body.GetILAsByteArray();
			Type[] typeArguments = method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null;
			Type[] methodArguments = (method.IsGenericMethod) ? method.GetGenericArguments() : null;
			int position = 0;
			while (position < il.Length)
			{
				Instruction instruction = new Instruction();
				instruction.Offset = position;
				int code = il[position++];
				if (code == 0xFE)
				{
					code = 0xFE00 | il[position++];
				}
				instruction.Code = code;
				OpCode opCode = (OpCode)this.opCodes[code];
				switch (opCode.OperandType)
				{
					case OperandType.ShortInlineBrTarget:
						instruction.Value = (int)(sbyte)il[position] + position + 1;
						position += 1;
						break;
					case OperandType.InlineBrTarget:
						instruction.Value = BitConverter.ToInt32(il, position) + position + 4;
						position += 4;
						break;
					case OperandType.ShortInlineI:
						instruction.Value = (sbyte)il[position];
						position += 1;
						break;
					case OperandType.ShortInlineVar:
						instruction.Value = (int)il[position];
						position += 1;
						break;
					case OperandType.InlineVar:
						instruction.Value = (int)BitConverter.ToUInt16(il, position);
						position += 2;
						break;
					case OperandType.InlineI:
						instruction.Value = BitConverter.ToInt32(il, position);
						position += 4;
						break;
					case OperandType.InlineI8:
						instruction.Value = BitConverter.ToInt64(il, position);
						position += 8;
						break;
					case OperandType.ShortInlineR:
						instruction.Value = BitConverter.ToSingle(il, position);
						position += 4;
						break;
					case OperandType.InlineR:
						instruction.Value = BitConverter.ToDouble(il, position);
						position += 8;
						break;
					case OperandType.InlineString:
						instruction.Value = method.Module.ResolveString(BitConverter.ToInt32(il, position));
						position += 4;
						break;
					case OperandType.InlineSwitch:
						int count = BitConverter.ToInt32(il, position);
						int[] targets = new int[count];
						int end = position + 4 + count * 4;
						for (int i = 0; i < count; i++)
						{
							targets[i] = BitConverter.ToInt32(il, position + 4 + i * 4) + end;
						}
						instruction.Value = targets;
						position = end;
						break;
					case OperandType.InlineNone:
						break;
					default:
						MemberInfo member = method.Module.ResolveMember(BitConverter.ToInt32(il, position), typeArguments, methodArguments);
						position += 4;
						if (member is Type)
						{
							instruction.Value = this.Type((Type)member);
						}
						else if (member is FieldInfo)
						{
							instruction.Value = this.Field((FieldInfo)member);
						}
						else
						{
							instruction.Value = this.Method((MethodBase)member);
						}
						break;
				}
				result.Instructions.Add(instruction);
			}
			return result;
		}
	}
}
