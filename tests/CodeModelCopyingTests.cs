using System;
using System.Collections;
using CodeModelCopying;
using CodeTransforms;
using CSharpOutput;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using Xunit;

namespace Security.Tests
{
	public class CodeModelCopyingTests
	{
		/// <summary>
		/// This single reference is shared by every node built in these tests; the identity checks
		/// below are made only on declarations and expression nodes, never on this reference.
		/// </summary>
		private static readonly TypeReference Int32Type = NewTypeReference("System", "Int32");

		private static TypeReference NewTypeReference(string namespaceName, string name)
		{
			TypeReference type = new TypeReference();
			type.Namespace = namespaceName;
			type.Name = name;
			return type;
		}

		/// <summary>
		/// The method is appended to type.Methods, so the call order sets the indexes: in the first
		/// test Add is Methods[0] and get_Count is Methods[1].
		/// </summary>
		private static MethodDeclaration NewMethod(TypeDeclaration type, string name, BlockStatement body)
		{
			MethodDeclaration method = new MethodDeclaration();
			method.Name = name;
			method.DeclaringType = type;
			method.ReturnType = new MethodReturnType();
			method.ReturnType.Type = Int32Type;
			method.Body = body;
			type.Methods.Add(method);
			return method;
		}

		private static FieldReferenceExpression NewFieldOfThis(FieldDeclaration field)
		{
			FieldReferenceExpression reference = new FieldReferenceExpression();
			reference.Field = field;
			// Each call creates a new this-expression, so every field access in a body has its own
			// Target node, and each copied one can be checked separately.
			reference.Target = new ThisReferenceExpression();
			return reference;
		}

		private static BlockStatement NewBlock(params IStatement[] statements)
		{
			BlockStatement block = new BlockStatement();
			block.Statements.AddRange(statements);
			return block;
		}

		private static ExpressionStatement NewAssign(IExpression target, IExpression value)
		{
			AssignExpression assign = new AssignExpression();
			assign.Target = target;
			assign.Expression = value;
			ExpressionStatement statement = new ExpressionStatement();
			statement.Expression = assign;
			return statement;
		}

		[Fact]
		public void ModelCopierCopiesATypeWholeWithItsMembersAndBodies()
		{
			// class Counter { int count; class Part {} int Add(int value) {...} int Count { get { return this.count; } } }
			TypeDeclaration type = new TypeDeclaration();
			type.Namespace = "Sample";
			type.Name = "Counter";
			type.Documentation = "<summary>Counts.</summary>";
			TypeDeclaration nested = new TypeDeclaration();
			nested.Name = "Part";
			// Owner and DeclaringType point at the original type here; the copy must point them at
			// the copied type instead.
			nested.Owner = type;
			type.NestedTypes.Add(nested);
			FieldDeclaration field = new FieldDeclaration();
			field.Name = "count";
			field.FieldType = Int32Type;
			field.DeclaringType = type;
			type.Fields.Add(field);

			// int total = this.count + value; if (total > 10) { throw new Exception(); } else { }
			// this.count = total; return total;
			VariableDeclaration total = new VariableDeclaration();
			total.Name = "total";
			total.VariableType = Int32Type;
			VariableDeclarationExpression declaration = new VariableDeclarationExpression();
			declaration.Variable = total;
			ParameterDeclaration parameter = new ParameterDeclaration();
			parameter.Name = "value";
			parameter.ParameterType = Int32Type;
			ArgumentReferenceExpression argument = new ArgumentReferenceExpression();
			argument.Parameter = parameter;
			BinaryExpression sum = new BinaryExpression();
			sum.Left = NewFieldOfThis(field);
			sum.Operator = BinaryOperator.Add;
			sum.Right = argument;
			// This one reference node is used in three places: the comparison, the store and the
			// return.
			VariableReferenceExpression totalReference = new VariableReferenceExpression();
			totalReference.Variable = total;
			LiteralExpression ten = new LiteralExpression();
			ten.Value = 10;
			BinaryExpression comparison = new BinaryExpression();
			comparison.Left = totalReference;
			comparison.Operator = BinaryOperator.GreaterThan;
			comparison.Right = ten;
			ObjectCreateExpression exception = new ObjectCreateExpression();
			exception.Type = NewTypeReference("System", "Exception");
			ThrowExceptionStatement throwStatement = new ThrowExceptionStatement();
			throwStatement.Expression = exception;
			ConditionStatement condition = new ConditionStatement();
			condition.Condition = comparison;
			condition.Then = NewBlock(throwStatement);
			condition.Else = NewBlock();
			MethodReturnStatement returnTotal = new MethodReturnStatement();
			returnTotal.Expression = totalReference;
			// The statements are, in order: declare, condition, store, return. The copy is read
			// back by these indexes 0 to 3.
			MethodDeclaration add = NewMethod(type, "Add", NewBlock(
				NewAssign(declaration, sum), condition, NewAssign(NewFieldOfThis(field), totalReference), returnTotal));
			add.Parameters.Add(parameter);

			MethodReturnStatement returnCount = new MethodReturnStatement();
			returnCount.Expression = NewFieldOfThis(field);
			MethodDeclaration getCount = NewMethod(type, "get_Count", NewBlock(returnCount));
			PropertyDeclaration property = new PropertyDeclaration();
			property.Name = "Count";
			property.PropertyType = Int32Type;
			property.DeclaringType = type;
			property.GetMethod = getCount;
			type.Properties.Add(property);

			// The default copier is used here, as it is on the bare assembly below.
			ITypeDeclaration copy = new ModelCopier().TransformTypeDeclaration(type);

			Assert.NotSame(type, copy);
			Assert.Equal("Sample", copy.Namespace);
			Assert.Equal("Counter", copy.Name);
			// A default copier leaves the documentation out.
			Assert.Null(copy.Documentation);
			Assert.NotSame(nested, copy.NestedTypes[0]);
			Assert.Same(copy, copy.NestedTypes[0].Owner);
			Assert.NotSame(field, copy.Fields[0]);
			Assert.Same(copy, copy.Fields[0].DeclaringType);

			IMethodDeclaration addCopy = copy.Methods[0];
			Assert.NotSame(add, addCopy);
			Assert.Same(copy, addCopy.DeclaringType);
			Assert.NotSame(parameter, addCopy.Parameters[0]);
			Assert.Equal("value", addCopy.Parameters[0].Name);
			// The body is equal node for node, and no node of it is shared with the original.
			IBlockStatement body = (IBlockStatement)addCopy.Body;
			Assert.Equal(add.Body, body);
			Assert.NotSame(add.Body, body);
			IAssignExpression declare = (IAssignExpression)((IExpressionStatement)body.Statements[0]).Expression;
			Assert.NotSame(total, ((IVariableDeclarationExpression)declare.Target).Variable);
			IBinaryExpression sumCopy = (IBinaryExpression)declare.Expression;
			Assert.NotSame(sum, sumCopy);
			Assert.NotSame(((IFieldReferenceExpression)sum.Left).Target, ((IFieldReferenceExpression)sumCopy.Left).Target);
			Assert.NotSame(argument, sumCopy.Right);
			IConditionStatement conditionCopy = (IConditionStatement)body.Statements[1];
			Assert.NotSame(ten, ((IBinaryExpression)conditionCopy.Condition).Right);
			Assert.NotSame(exception, ((IThrowExceptionStatement)conditionCopy.Then.Statements[0]).Expression);
			IAssignExpression store = (IAssignExpression)((IExpressionStatement)body.Statements[2]).Expression;
			Assert.IsAssignableFrom<IThisReferenceExpression>(((IFieldReferenceExpression)store.Target).Target);
			// This is the this-expression of the original store, a different node from the one in
			// sum.Left, so each of the two is checked on its own.
			Assert.NotSame(((IFieldReferenceExpression)((IAssignExpression)((IExpressionStatement)((IBlockStatement)add.Body).Statements[2]).Expression).Target).Target, ((IFieldReferenceExpression)store.Target).Target);

			// The property's accessor is the copied method, not a second copy and not the original.
			Assert.Same(copy.Methods[1], copy.Properties[0].GetMethod);
			Assert.Same(copy, copy.Properties[0].DeclaringType);
			// Equal and not Same: the accessor body is a copy of the original body.
			Assert.Equal(getCount.Body, copy.Methods[1].Body);
		}

		[Fact]
		public void ModelCopierIncludesTypesReferencesAndResourcesOfAnAssemblyOnlyWhenAsked()
		{
			Assembly assembly = new Assembly();
			assembly.Name = "Sample";
			Module module = new Module();
			module.Name = "Sample.dll";
			module.Assembly = assembly;
			assembly.Modules.Add(module);
			TypeDeclaration type = new TypeDeclaration();
			type.Namespace = "Sample";
			type.Name = "Circle";
			type.Owner = module;
			module.Types.Add(type);
			AssemblyReference mscorlib = new AssemblyReference();
			mscorlib.Name = "mscorlib";
			mscorlib.PublicKeyToken = new byte[] { 0xb7, 0x7a, 0x5c, 0x56, 0x19, 0x34, 0xe0, 0x89 };
			module.AssemblyReferences.Add(mscorlib);
			ModuleReference native = new ModuleReference();
			native.Name = "native.dll";
			module.ModuleReferences.Add(native);
			EmbeddedResource resource = new EmbeddedResource();
			resource.Name = "Sample.Note.txt";
			resource.Value = new byte[] { 1, 2, 3 };
			resource.Module = module;
			// The resource belongs to the assembly's list but refers to the module, so a copy must
			// point it at the copied module.
			assembly.Resources.Add(resource);

			// With the default copier only the assembly and its module are copied; their types,
			// references and resources are left empty.
			IAssembly bare = new ModelCopier().TransformAssembly(assembly);

			Assert.Equal("Sample", bare.Name);
			IModule bareModule = bare.Modules[0];
			Assert.NotSame(module, bareModule);
			Assert.Same(bare, bareModule.Assembly);
			Assert.Empty(bareModule.Types);
			Assert.Empty(bareModule.AssemblyReferences);
			Assert.Empty(bareModule.ModuleReferences);
			Assert.Empty(bare.Resources);

			// With the first four flags set, types, assembly references, module references and
			// resources are all copied; the fifth flag stays false.
			IAssembly full = new ModelCopier(true, true, true, true, false).TransformAssembly(assembly);

			IModule fullModule = full.Modules[0];
			Assert.Same(full, fullModule.Assembly);
			Assert.NotSame(type, fullModule.Types[0]);
			Assert.Equal("Circle", fullModule.Types[0].Name);
			Assert.Same(fullModule, fullModule.Types[0].Owner);
			Assert.NotSame(mscorlib, fullModule.AssemblyReferences[0]);
			Assert.Equal("mscorlib", fullModule.AssemblyReferences[0].Name);
			// Equal and not Same: the token bytes must match, whether or not the array itself is
			// shared.
			Assert.Equal(mscorlib.PublicKeyToken, fullModule.AssemblyReferences[0].PublicKeyToken);
			Assert.NotSame(native, fullModule.ModuleReferences[0]);
			Assert.Equal("native.dll", fullModule.ModuleReferences[0].Name);
			// The resource lives in the copied module, not in the original one.
			IEmbeddedResource resourceCopy = (IEmbeddedResource)full.Resources[0];
			Assert.NotSame(resource, resourceCopy);
			Assert.Equal(new byte[] { 1, 2, 3 }, resourceCopy.Value);
			Assert.Same(fullModule, resourceCopy.Module);
		}

		private static ICastExpression NewCast(string namespaceName, IExpression expression)
		{
			// Every cast targets a type named T in the namespace given, so each namespace marks
			// one place in the tree that the collector must reach.
			return PatternMatcher.CreateCastExpression(NewTypeReference(namespaceName, "T"), expression);
		}

		private static ICastExpression NewCast(string namespaceName)
		{
			return NewCast(namespaceName, new LiteralExpression());
		}

		private static ExpressionStatement NewStatement(IExpression expression)
		{
			ExpressionStatement statement = new ExpressionStatement();
			statement.Expression = expression;
			return statement;
		}

		private static ITypeReferenceExpression NewTypeTarget(string namespaceName)
		{
			return PatternMatcher.CreateTypeReferenceExpression(NewTypeReference(namespaceName, "T"));
		}

		[Fact]
		public void TypeReferenceCollectorReachesTheTypesUsedInEveryKindOfStatementAndNestedExpression()
		{
			TypeDeclaration type = new TypeDeclaration();
			type.Namespace = "Sample";
			type.Name = "Shape";
			Namespace sample = new Namespace();
			sample.Name = "Sample";
			sample.Types.Add(type);
			FieldDeclaration field = new FieldDeclaration();
			field.Name = "cache";
			field.FieldType = NewTypeReference("Sample", "Shape");
			// A field initializer is visited as well as the method bodies.
			field.Initializer = NewCast("N01");
			type.Fields.Add(field);

			// if (x is N02.T) { N03.T.Run((N04.T)x); } else { while (x as N05.T) { } }
			CanCastExpression canCast = new CanCastExpression();
			canCast.TargetType = NewTypeReference("N02", "T");
			// Literal operands carry no type, so they add no namespace.
			canCast.Expression = new LiteralExpression();
			MethodReferenceExpression run = new MethodReferenceExpression();
			run.Target = NewTypeTarget("N03");
			MethodInvokeExpression call = new MethodInvokeExpression();
			call.Method = run;
			call.Arguments.Add(NewCast("N04"));
			TryCastExpression tryCast = new TryCastExpression();
			tryCast.TargetType = NewTypeReference("N05", "T");
			tryCast.Expression = new LiteralExpression();
			WhileStatement whileStatement = new WhileStatement();
			whileStatement.Condition = tryCast;
			whileStatement.Body = NewBlock();
			ConditionStatement condition = new ConditionStatement();
			condition.Condition = canCast;
			condition.Then = NewBlock(NewStatement(call));
			condition.Else = NewBlock(whileStatement);

			// for (x = (N06.T)x; (N07.T)x + 1; -(N08.T)x) { }  foreach (v in (N09.T)x) { label: throw (N10.T)x; }
			BinaryExpression sum = new BinaryExpression();
			sum.Left = NewCast("N07");
			sum.Operator = BinaryOperator.Add;
			sum.Right = new LiteralExpression();
			UnaryExpression negate = new UnaryExpression();
			negate.Operator = UnaryOperator.Negate;
			negate.Expression = NewCast("N08");
			ForStatement forStatement = new ForStatement();
			forStatement.Initializer = NewAssign(new LiteralExpression(), NewCast("N06"));
			forStatement.Condition = sum;
			forStatement.Increment = NewStatement(negate);
			forStatement.Body = NewBlock();
			ThrowExceptionStatement throwStatement = new ThrowExceptionStatement();
			throwStatement.Expression = NewCast("N10");
			LabeledStatement labeled = new LabeledStatement();
			labeled.Name = "label";
			labeled.Statement = throwStatement;
			ForEachStatement forEach = new ForEachStatement(-1);
			forEach.Variable = new VariableDeclaration();
			forEach.Expression = NewCast("N09");
			forEach.Body = NewBlock(labeled);

			// do { } while ((N11.T)x);  try { lock ((N12.T)x) { } } catch { using ((N13.T)x) { } }
			// finally { switch ((N14.T)x) { case (N15.T)x: return c ? (N16.T)x : y; default: } }
			DoStatement doStatement = new DoStatement();
			doStatement.Condition = NewCast("N11");
			doStatement.Body = NewBlock();
			LockStatement lockStatement = new LockStatement();
			lockStatement.Expression = NewCast("N12");
			lockStatement.Body = NewBlock();
			UsingStatement usingStatement = new UsingStatement();
			usingStatement.Expression = NewCast("N13");
			usingStatement.Body = NewBlock();
			CatchClause catchClause = new CatchClause();
			catchClause.Body = NewBlock(usingStatement);
			ConditionExpression choice = new ConditionExpression();
			choice.Condition = new LiteralExpression();
			choice.Then = NewCast("N16");
			choice.Else = new LiteralExpression();
			MethodReturnStatement returnChoice = new MethodReturnStatement();
			returnChoice.Expression = choice;
			ConditionCase conditionCase = new ConditionCase();
			conditionCase.Condition = NewCast("N15");
			conditionCase.Body = NewBlock(returnChoice);
			DefaultCase defaultCase = new DefaultCase();
			defaultCase.Body = NewBlock();
			SwitchStatement switchStatement = new SwitchStatement();
			switchStatement.Expression = NewCast("N14");
			switchStatement.Cases.Add(conditionCase);
			switchStatement.Cases.Add(defaultCase);
			TryCatchFinallyStatement tryStatement = new TryCatchFinallyStatement();
			tryStatement.Try = NewBlock(lockStatement);
			tryStatement.CatchClauses.Add(catchClause);
			tryStatement.Finally = NewBlock(switchStatement);
			tryStatement.Fault = NewBlock();

			// N17.T.field = v => (N18.T)v;  new int[] { (N19.T)x }[(N20.T)x] = new Shape((N21.T)x);
			// delegate { (N22.T)x; }(from v in (N23.T)x where (N24.T)v select v);
			FieldReferenceExpression staticField = new FieldReferenceExpression();
			staticField.Field = field;
			staticField.Target = NewTypeTarget("N17");
			LambdaExpression lambda = new LambdaExpression();
			lambda.Parameters.Add(new VariableDeclaration());
			lambda.Body = NewCast("N18");
			BlockExpression initializer = new BlockExpression();
			initializer.Expressions.Add(NewCast("N19"));
			ArrayCreateExpression array = new ArrayCreateExpression();
			// Int32 here, and in the return type that NewMethod sets, is the only source of
			// System.
			array.Type = NewTypeReference("System", "Int32");
			array.Initializer = initializer;
			ArrayIndexerExpression element = new ArrayIndexerExpression();
			element.Target = array;
			element.Indices.Add(NewCast("N20"));
			ObjectCreateExpression create = new ObjectCreateExpression();
			create.Type = NewTypeReference("Sample", "Shape");
			create.Arguments.Add(NewCast("N21"));
			AnonymousMethodExpression anonymousMethod = new AnonymousMethodExpression();
			anonymousMethod.Body = NewBlock(NewStatement(NewCast("N22")));
			FromClause from = new FromClause();
			from.Variable = new VariableDeclaration();
			from.Expression = NewCast("N23");
			WhereClause where = new WhereClause();
			where.Expression = NewCast("N24");
			SelectOperation select = new SelectOperation();
			select.Expression = new LiteralExpression();
			QueryBody queryBody = new QueryBody();
			queryBody.Clauses.Add(where);
			queryBody.Operation = select;
			QueryExpression query = new QueryExpression();
			query.From = from;
			query.Body = queryBody;
			DelegateInvokeExpression invoke = new DelegateInvokeExpression();
			invoke.Target = anonymousMethod;
			invoke.Arguments.Add(query);

			// Sample.Shape is used as the field type and in the object creation, yet Sample, the
			// namespace being visited, is not among the expected namespaces.
			NewMethod(type, "Draw", NewBlock(condition, forStatement, forEach, doStatement, tryStatement,
				NewAssign(staticField, lambda), NewAssign(element, create), NewStatement(invoke)));

			TypeReferenceCollector collector = new TypeReferenceCollector();
			collector.VisitNamespace(sample);

			// The comparison is made in order over whole arrays, so each namespace must appear
			// exactly once: N01 to N24 first, then System.
			ArrayList expected = new ArrayList();
			for (int i = 1; i <= 24; i++)
			{
				expected.Add("N" + i.ToString("00"));
			}
			expected.Add("System");
			Assert.Equal(expected.ToArray(), new ArrayList(collector.GetNamespaces()).ToArray());
		}

		[Fact]
		public void ModelCopierCopiesALoadedTypeWithItsMembersAndMethodBodies()
		{
			// Unlike the first test, Circle here is loaded from Sample.dll rather than built in
			// memory.
			ITypeDeclaration circle = TestSupport.FindType(TestSupport.LoadSample(), "Circle");

			ITypeDeclaration copy = new ModelCopier().TransformTypeDeclaration(circle);

			// The copy is an in-memory TypeDeclaration even though the source was loaded from a
			// file.
			Assert.IsType<TypeDeclaration>(copy);
			Assert.Equal("Sample", copy.Namespace);
			Assert.Equal("Circle", copy.Name);
			Assert.Equal(circle.BaseType, copy.BaseType);
			Assert.Equal(circle.Interfaces.Count, copy.Interfaces.Count);
			Assert.Equal(circle.Attributes.Count, copy.Attributes.Count);
			Assert.Equal("Builder", copy.NestedTypes[0].Name);
			Assert.Same(copy, copy.NestedTypes[0].Owner);
			Assert.Equal(circle.NestedTypes[0].Methods.Count, copy.NestedTypes[0].Methods.Count);
			Assert.Equal(circle.Fields.Count, copy.Fields.Count);
			for (int i = 0; i < circle.Fields.Count; i++)
			{
				Assert.IsType<FieldDeclaration>(copy.Fields[i]);
				Assert.Equal(circle.Fields[i].Name, copy.Fields[i].Name);
				Assert.Equal(circle.Fields[i].FieldType, copy.Fields[i].FieldType);
				Assert.Same(copy, copy.Fields[i].DeclaringType);
			}

			// Every method is copied with its IL body: the same instructions, locals and handlers
			// in new collections.
			Assert.Equal(circle.Methods.Count, copy.Methods.Count);
			int instructions = 0;
			for (int i = 0; i < circle.Methods.Count; i++)
			{
				IMethodDeclaration method = circle.Methods[i];
				IMethodDeclaration methodCopy = copy.Methods[i];
				Assert.IsAssignableFrom<MethodDeclaration>(methodCopy);
				Assert.Equal(method.Name, methodCopy.Name);
				Assert.Same(copy, methodCopy.DeclaringType);
				Assert.Equal(method.Parameters.Count, methodCopy.Parameters.Count);
				Assert.Equal(method.ReturnType.Type, methodCopy.ReturnType.Type);
				IMethodBody body = (IMethodBody)method.Body;
				IMethodBody bodyCopy = (IMethodBody)methodCopy.Body;
				Assert.IsType<MethodBody>(bodyCopy);
				Assert.Equal(body.MaxStack, bodyCopy.MaxStack);
				Assert.Equal(body.LocalVariables.Count, bodyCopy.LocalVariables.Count);
				Assert.Equal(body.ExceptionHandlers.Count, bodyCopy.ExceptionHandlers.Count);
				Assert.Equal(body.Instructions.Count, bodyCopy.Instructions.Count);
				// Each instruction must keep its offset, opcode and operand.
				for (int j = 0; j < body.Instructions.Count; j++)
				{
					Assert.IsType<Instruction>(bodyCopy.Instructions[j]);
					Assert.Equal(body.Instructions[j].Offset, bodyCopy.Instructions[j].Offset);
					Assert.Equal(body.Instructions[j].Code, bodyCopy.Instructions[j].Code);
					Assert.Equal(body.Instructions[j].Value, bodyCopy.Instructions[j].Value);
				}
				instructions += body.Instructions.Count;
			}
			// Without this check the loop would also pass if no method had any instructions.
			Assert.True(instructions > 0);

			// Accessors are the copied methods themselves.
			Assert.Equal(circle.Properties.Count, copy.Properties.Count);
			foreach (IPropertyDeclaration property in copy.Properties)
			{
				bool copied = false;
				foreach (IMethodDeclaration method in copy.Methods)
				{
					// The cast to object makes this an identity check, so an equal but separate
					// method would not count.
					copied |= (object)method == property.GetMethod;
				}
				Assert.True(copied);
			}
			Assert.Equal("Changed", copy.Events[0].Name);
			Assert.Same(copy, ((IMethodDeclaration)copy.Events[0].AddMethod).DeclaringType);
		}

		// { if (c) { return 1; } return 2; }, which the return chain folder makes { return c ? 1 : 2; }
		private static BlockStatement NewReturnChain()
		{
			// Every call builds fresh nodes, so each block that uses it is folded on its own.
			MethodReturnStatement returnOne = new MethodReturnStatement();
			returnOne.Expression = new LiteralExpression();
			ConditionStatement condition = new ConditionStatement();
			condition.Condition = new LiteralExpression();
			condition.Then = NewBlock(returnOne);
			condition.Else = NewBlock();
			MethodReturnStatement returnTwo = new MethodReturnStatement();
			returnTwo.Expression = new LiteralExpression();
			return NewBlock(condition, returnTwo);
		}

		private static void AssertFolded(IBlockStatement block)
		{
			// The whole block must have been reduced to one return of a conditional expression.
			IMethodReturnStatement statement = (IMethodReturnStatement)Assert.Single(block.Statements);
			Assert.IsAssignableFrom<IConditionExpression>(statement.Expression);
		}

		[Fact]
		public void ReturnChainFolderFoldsTheBlocksOfEveryKindOfStatementAndOfAnonymousMethods()
		{
			WhileStatement whileStatement = new WhileStatement();
			whileStatement.Condition = new LiteralExpression();
			whileStatement.Body = NewReturnChain();
			ConditionCase conditionCase = new ConditionCase();
			conditionCase.Condition = new LiteralExpression();
			conditionCase.Body = NewReturnChain();
			SwitchStatement switchStatement = new SwitchStatement();
			switchStatement.Expression = new LiteralExpression();
			switchStatement.Cases.Add(conditionCase);
			CatchClause catchClause = new CatchClause();
			catchClause.Body = NewReturnChain();
			TryCatchFinallyStatement tryStatement = new TryCatchFinallyStatement();
			tryStatement.Try = NewReturnChain();
			tryStatement.CatchClauses.Add(catchClause);
			tryStatement.Finally = NewBlock();
			tryStatement.Fault = NewBlock();
			LabeledStatement labeled = new LabeledStatement();
			labeled.Name = "label";
			labeled.Statement = NewReturnChain();
			ForEachStatement forEach = new ForEachStatement(-1);
			forEach.Variable = new VariableDeclaration();
			forEach.Expression = new LiteralExpression();
			forEach.Body = NewReturnChain();
			DoStatement doStatement = new DoStatement();
			doStatement.Condition = new LiteralExpression();
			doStatement.Body = NewReturnChain();
			AnonymousMethodExpression anonymousMethod = new AnonymousMethodExpression();
			anonymousMethod.Body = NewReturnChain();
			anonymousMethod.ReturnType = new MethodReturnType();
			anonymousMethod.ReturnType.Type = Int32Type;
			DelegateInvokeExpression invoke = new DelegateInvokeExpression();
			invoke.Target = anonymousMethod;
			ConditionExpression choice = new ConditionExpression();
			choice.Condition = new LiteralExpression();
			choice.Then = new LiteralExpression();
			// The anonymous method is reached only through the Else of a conditional expression
			// and a delegate call, so the folder has to descend into expressions as well as
			// statements.
			choice.Else = invoke;
			MethodDeclaration method = NewMethod(new TypeDeclaration(), "Run", NewBlock(
				whileStatement, switchStatement, tryStatement, labeled, forEach, doStatement, NewStatement(choice)));

			// The folder changes the method in place, so the checks below read the original nodes.
			new ReturnChainFolder().TransformMethodDeclaration(method);

			AssertFolded(whileStatement.Body);
			AssertFolded(conditionCase.Body);
			AssertFolded(tryStatement.Try);
			AssertFolded(catchClause.Body);
			AssertFolded((IBlockStatement)labeled.Statement);
			AssertFolded(forEach.Body);
			AssertFolded(doStatement.Body);
			AssertFolded(anonymousMethod.Body);
			// The top-level block holds no return chain, so its seven statements stay; only the
			// blocks inside them are folded.
			Assert.Equal(7, ((IBlockStatement)method.Body).Statements.Count);
		}
	}
}
