using System;
using System.Reflection;
using Reflector.CodeModel;

namespace CodeModelCopying
{
	/// <summary>
	/// Walks a code model without changing it: the read-only counterpart of CodeModelTransformer,
	/// over the same node kinds. Each Visit method visits the children of its node, statements
	/// through VisitStatement and expressions through VisitExpression, so a subclass that
	/// overrides one Visit method sees every node of that kind and returns early to skip a
	/// subtree.
	/// </summary>
	internal class CodeModelWalker
	{
		/// <summary>
		/// Assembly attributes are visited before any module, and module attributes before that
		/// module's types.
		/// </summary>
		public virtual void VisitAssembly(IAssembly value)
		{
			VisitCustomAttributes(value.Attributes);
			foreach (IModule module in value.Modules)
			{
				VisitModule(module);
			}
		}

		public virtual void VisitModule(IModule value)
		{
			VisitCustomAttributes(value.Attributes);
			foreach (ITypeDeclaration typeDeclaration in value.Types)
			{
				VisitTypeDeclaration(typeDeclaration);
			}
		}

		/// <summary>
		/// Only the types are visited here; a namespace contributes no attributes of its own.
		/// </summary>
		public virtual void VisitNamespace(INamespace value)
		{
			foreach (ITypeDeclaration typeDeclaration in value.Types)
			{
				VisitTypeDeclaration(typeDeclaration);
			}
		}

		/// <summary>
		/// The members are visited in the order of the transformer: nested types, fields,
		/// methods, properties, events. The base type and interfaces are references, not members.
		/// </summary>
		public virtual void VisitTypeDeclaration(ITypeDeclaration value)
		{
			VisitCustomAttributes(value.Attributes);
			foreach (ITypeDeclaration nestedType in value.NestedTypes)
			{
				VisitTypeDeclaration(nestedType);
			}
			foreach (IFieldDeclaration fieldDeclaration in value.Fields)
			{
				VisitFieldDeclaration(fieldDeclaration);
			}
			foreach (IMethodDeclaration methodDeclaration in value.Methods)
			{
				VisitMethodDeclaration(methodDeclaration);
			}
			foreach (IPropertyDeclaration propertyDeclaration in value.Properties)
			{
				VisitPropertyDeclaration(propertyDeclaration);
			}
			foreach (IEventDeclaration eventDeclaration in value.Events)
			{
				VisitEventDeclaration(eventDeclaration);
			}
		}

		public virtual void VisitFieldDeclaration(IFieldDeclaration value)
		{
			VisitCustomAttributes(value.Attributes);
			// VisitType passes a null field type over, and VisitExpression passes a null
			// initializer over.
			VisitType(value.FieldType);
			VisitExpression(value.Initializer);
		}

		/// <summary>
		/// A translated method has a statement block as its body, an untranslated one an IL method
		/// body; a constructor's initializer call is visited before the body.
		/// </summary>
		public virtual void VisitMethodDeclaration(IMethodDeclaration value)
		{
			VisitCustomAttributes(value.Attributes);
			VisitParameterDeclarations(value.Parameters);
			VisitMethodReturnType(value.ReturnType);
			IConstructorDeclaration constructorDeclaration = value as IConstructorDeclaration;
			if (constructorDeclaration != null)
			{
				VisitExpression(constructorDeclaration.Initializer);
			}
			// A body of neither kind, including null, is skipped, so only the signature parts are
			// visited.
			if (value.Body is IBlockStatement)
			{
				VisitStatement((IBlockStatement)value.Body);
			}
			else if (value.Body is IMethodBody)
			{
				VisitMethodBody((IMethodBody)value.Body);
			}
		}

		/// <summary>
		/// Only the property's own parts are visited; its accessor methods are not reached from
		/// here.
		/// </summary>
		public virtual void VisitPropertyDeclaration(IPropertyDeclaration value)
		{
			VisitCustomAttributes(value.Attributes);
			VisitType(value.PropertyType);
			VisitParameterDeclarations(value.Parameters);
			VisitExpression(value.Initializer);
		}

		/// <summary>
		/// Only attributes and the event type are visited; no accessor is reached from here.
		/// </summary>
		public virtual void VisitEventDeclaration(IEventDeclaration value)
		{
			VisitCustomAttributes(value.Attributes);
			VisitType(value.EventType);
		}

		public virtual void VisitParameterDeclaration(IParameterDeclaration value)
		{
			VisitCustomAttributes(value.Attributes);
			VisitType(value.ParameterType);
		}

		public virtual void VisitMethodReturnType(IMethodReturnType value)
		{
			// This is the one return-type visitor that checks for null, because method
			// declarations, function pointers and anonymous methods all pass their ReturnType
			// through it unchecked.
			if (value != null)
			{
				VisitCustomAttributes(value.Attributes);
				VisitType(value.Type);
			}
		}

		/// <summary>
		/// Only the argument expressions are visited; the attribute's constructor is not.
		/// </summary>
		public virtual void VisitCustomAttribute(ICustomAttribute value)
		{
			foreach (IExpression argument in value.Arguments)
			{
				VisitExpression(argument);
			}
		}

		public virtual void VisitMethodBody(IMethodBody value)
		{
			foreach (IVariableDeclaration variableDeclaration in value.LocalVariables)
			{
				VisitVariableDeclaration(variableDeclaration);
			}
			foreach (IInstruction instruction in value.Instructions)
			{
				VisitInstruction(instruction);
			}
			foreach (IExceptionHandler exceptionHandler in value.ExceptionHandlers)
			{
				VisitExceptionHandler(exceptionHandler);
			}
		}

		/// <summary>
		/// Instructions have no children in this walk; override this to inspect raw IL.
		/// </summary>
		public virtual void VisitInstruction(IInstruction value)
		{
		}

		public virtual void VisitExceptionHandler(IExceptionHandler value)
		{
			// VisitType passes a null CatchType over, so no check is needed here.
			VisitType(value.CatchType);
		}

		public virtual void VisitVariableDeclaration(IVariableDeclaration value)
		{
			// The null check covers callers that pass an optional variable unchecked, such as a
			// join's Into, a foreach or catch Variable, or a lambda parameter.
			if (value != null)
			{
				VisitType(value.VariableType);
			}
		}

		/// <summary>
		/// The reference visitors below are hooks that do nothing: a reference never leads into the
		/// declaration it names, which keeps the walk inside the current tree.
		/// </summary>
		public virtual void VisitVariableReference(IVariableReference value)
		{
		}

		public virtual void VisitFieldReference(IFieldReference value)
		{
		}

		public virtual void VisitMethodReference(IMethodReference value)
		{
		}

		public virtual void VisitPropertyReference(IPropertyReference value)
		{
		}

		public virtual void VisitEventReference(IEventReference value)
		{
		}

		/// <summary>
		/// Dispatches on the kind of type. Null and the constraint kinds have no children and are
		/// passed over. A generic parameter's constraints are not followed, because a constraint
		/// may name the parameter itself.
		/// </summary>
		public virtual void VisitType(IType value)
		{
			// Each object takes only the first branch it matches, so reordering these tests
			// changes which visitor runs for an object that implements more than one of these
			// interfaces. An unmatched kind, including null, is passed over without an exception,
			// unlike statements and expressions.
			if (value is ITypeReference)
			{
				VisitTypeReference((ITypeReference)value);
			}
			else if (value is IArrayType)
			{
				VisitArrayType((IArrayType)value);
			}
			else if (value is IPointerType)
			{
				VisitPointerType((IPointerType)value);
			}
			else if (value is IReferenceType)
			{
				VisitReferenceType((IReferenceType)value);
			}
			else if (value is IOptionalModifier)
			{
				VisitOptionalModifier((IOptionalModifier)value);
			}
			else if (value is IRequiredModifier)
			{
				VisitRequiredModifier((IRequiredModifier)value);
			}
			else if (value is IFunctionPointer)
			{
				VisitFunctionPointer((IFunctionPointer)value);
			}
			else if (value is IGenericParameter)
			{
				VisitGenericParameter((IGenericParameter)value);
			}
			else if (value is IGenericArgument)
			{
				VisitGenericArgument((IGenericArgument)value);
			}
		}

		public virtual void VisitTypeReference(ITypeReference value)
		{
			// By index: the loader's enumerator throws for a type that cannot be resolved.
			ITypeCollection genericArguments = value.GenericArguments;
			for (int i = 0; i < genericArguments.Count; i++)
			{
				// Each argument goes back through VisitType, so nested generic arguments are
				// walked to any depth.
				VisitType(genericArguments[i]);
			}
		}

		public virtual void VisitArrayType(IArrayType value)
		{
			VisitType(value.ElementType);
		}

		public virtual void VisitPointerType(IPointerType value)
		{
			VisitType(value.ElementType);
		}

		public virtual void VisitReferenceType(IReferenceType value)
		{
			VisitType(value.ElementType);
		}

		public virtual void VisitOptionalModifier(IOptionalModifier value)
		{
			// The modifier type is visited before the modified element type.
			VisitType(value.Modifier);
			VisitType(value.ElementType);
		}

		public virtual void VisitRequiredModifier(IRequiredModifier value)
		{
			VisitType(value.Modifier);
			VisitType(value.ElementType);
		}

		public virtual void VisitFunctionPointer(IFunctionPointer value)
		{
			VisitParameterDeclarations(value.Parameters);
			VisitMethodReturnType(value.ReturnType);
		}

		/// <summary>
		/// Empty on purpose: following constraints from here could loop on a parameter that names
		/// itself.
		/// </summary>
		public virtual void VisitGenericParameter(IGenericParameter value)
		{
		}

		public virtual void VisitGenericArgument(IGenericArgument value)
		{
		}

		/// <summary>
		/// Dispatches a statement to the visitor for its kind. Null is passed over, so optional
		/// parts such as a missing Else or Finally block need no check. An unlisted statement
		/// kind throws NotSupportedException with the runtime class name.
		/// </summary>
		public virtual void VisitStatement(IStatement value)
		{
			if (value == null)
			{
				return;
			}
			// Each object takes only the first branch it matches, so the order of these tests
			// decides the visitor for an object that implements more than one statement interface.
			if ((object)value is IExpressionStatement)
			{
				VisitExpressionStatement((object)value as IExpressionStatement);
				return;
			}
			if ((object)value is IBlockStatement)
			{
				VisitBlockStatement((object)value as IBlockStatement);
				return;
			}
			if ((object)value is IConditionStatement)
			{
				VisitConditionStatement((object)value as IConditionStatement);
				return;
			}
			if ((object)value is IMethodReturnStatement)
			{
				VisitMethodReturnStatement((object)value as IMethodReturnStatement);
				return;
			}
			if ((object)value is ILabeledStatement)
			{
				VisitLabeledStatement((object)value as ILabeledStatement);
				return;
			}
			if ((object)value is IGotoStatement)
			{
				VisitGotoStatement((object)value as IGotoStatement);
				return;
			}
			if ((object)value is IForStatement)
			{
				VisitForStatement((object)value as IForStatement);
				return;
			}
			if ((object)value is IForEachStatement)
			{
				VisitForEachStatement((object)value as IForEachStatement);
				return;
			}
			if ((object)value is IWhileStatement)
			{
				VisitWhileStatement((object)value as IWhileStatement);
				return;
			}
			if ((object)value is IDoStatement)
			{
				VisitDoStatement((object)value as IDoStatement);
				return;
			}
			if ((object)value is ITryCatchFinallyStatement)
			{
				VisitTryCatchFinallyStatement((object)value as ITryCatchFinallyStatement);
				return;
			}
			if ((object)value is IThrowExceptionStatement)
			{
				VisitThrowExceptionStatement((object)value as IThrowExceptionStatement);
				return;
			}
			if ((object)value is IAttachEventStatement)
			{
				VisitAttachEventStatement((object)value as IAttachEventStatement);
				return;
			}
			if ((object)value is IRemoveEventStatement)
			{
				VisitRemoveEventStatement((object)value as IRemoveEventStatement);
				return;
			}
			if ((object)value is ISwitchStatement)
			{
				VisitSwitchStatement((object)value as ISwitchStatement);
				return;
			}
			if ((object)value is IBreakStatement)
			{
				VisitBreakStatement((object)value as IBreakStatement);
				return;
			}
			if ((object)value is IContinueStatement)
			{
				VisitContinueStatement((object)value as IContinueStatement);
				return;
			}
			if ((object)value is ICommentStatement)
			{
				VisitCommentStatement((object)value as ICommentStatement);
				return;
			}
			if ((object)value is IUsingStatement)
			{
				VisitUsingStatement((object)value as IUsingStatement);
				return;
			}
			if ((object)value is IFixedStatement)
			{
				VisitFixedStatement((object)value as IFixedStatement);
				return;
			}
			if ((object)value is ILockStatement)
			{
				VisitLockStatement((object)value as ILockStatement);
				return;
			}
			if ((object)value is IMemoryCopyStatement)
			{
				VisitMemoryCopyStatement((object)value as IMemoryCopyStatement);
				return;
			}
			if ((object)value is IMemoryInitializeStatement)
			{
				VisitMemoryInitializeStatement((object)value as IMemoryInitializeStatement);
				return;
			}
			if ((object)value is IDebugBreakStatement)
			{
				VisitDebugBreakStatement((object)value as IDebugBreakStatement);
				return;
			}
			// The message is the bare class name, without its namespace.
			throw new NotSupportedException(((MemberInfo)value.GetType()).Name);
		}

		public virtual void VisitExpressionStatement(IExpressionStatement value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitBlockStatement(IBlockStatement value)
		{
			foreach (IStatement statement in value.Statements)
			{
				VisitStatement(statement);
			}
		}

		public virtual void VisitConditionStatement(IConditionStatement value)
		{
			VisitExpression(value.Condition);
			// Else may be null, and VisitStatement passes it over.
			VisitStatement(value.Then);
			VisitStatement(value.Else);
		}

		public virtual void VisitMethodReturnStatement(IMethodReturnStatement value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitLabeledStatement(ILabeledStatement value)
		{
			VisitStatement(value.Statement);
		}

		public virtual void VisitGotoStatement(IGotoStatement value)
		{
		}

		public virtual void VisitForStatement(IForStatement value)
		{
			// The parts are visited in source order, so Increment is seen before Body even though
			// it runs after each pass.
			VisitStatement(value.Initializer);
			VisitExpression(value.Condition);
			VisitStatement(value.Increment);
			VisitStatement(value.Body);
		}

		public virtual void VisitForEachStatement(IForEachStatement value)
		{
			VisitVariableDeclaration(value.Variable);
			VisitExpression(value.Expression);
			VisitStatement(value.Body);
		}

		public virtual void VisitWhileStatement(IWhileStatement value)
		{
			VisitExpression(value.Condition);
			VisitStatement(value.Body);
		}

		public virtual void VisitDoStatement(IDoStatement value)
		{
			// Body comes before Condition, matching the order in source.
			VisitStatement(value.Body);
			VisitExpression(value.Condition);
		}

		public virtual void VisitTryCatchFinallyStatement(ITryCatchFinallyStatement value)
		{
			VisitStatement(value.Try);
			// Catch clauses are visited in their listed order, after Try and before Finally and
			// Fault; a missing Finally or Fault is passed over.
			foreach (ICatchClause catchClause in value.CatchClauses)
			{
				VisitCatchClause(catchClause);
			}
			VisitStatement(value.Finally);
			VisitStatement(value.Fault);
		}

		public virtual void VisitCatchClause(ICatchClause value)
		{
			VisitVariableDeclaration(value.Variable);
			VisitExpression(value.Condition);
			VisitStatement(value.Body);
		}

		public virtual void VisitThrowExceptionStatement(IThrowExceptionStatement value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitAttachEventStatement(IAttachEventStatement value)
		{
			VisitExpression(value.Event);
			VisitExpression(value.Listener);
		}

		public virtual void VisitRemoveEventStatement(IRemoveEventStatement value)
		{
			VisitExpression(value.Event);
			VisitExpression(value.Listener);
		}

		public virtual void VisitSwitchStatement(ISwitchStatement value)
		{
			VisitExpression(value.Expression);
			foreach (ISwitchCase switchCase in value.Cases)
			{
				VisitSwitchCase(switchCase);
			}
		}

		public virtual void VisitSwitchCase(ISwitchCase value)
		{
			// Only a condition case has a label expression; any other case, such as a default
			// case, visits its body alone.
			IConditionCase conditionCase = value as IConditionCase;
			if (conditionCase != null)
			{
				VisitExpression(conditionCase.Condition);
			}
			VisitStatement(value.Body);
		}

		public virtual void VisitBreakStatement(IBreakStatement value)
		{
		}

		public virtual void VisitContinueStatement(IContinueStatement value)
		{
		}

		public virtual void VisitCommentStatement(ICommentStatement value)
		{
		}

		public virtual void VisitUsingStatement(IUsingStatement value)
		{
			VisitExpression(value.Expression);
			VisitStatement(value.Body);
		}

		public virtual void VisitFixedStatement(IFixedStatement value)
		{
			VisitVariableDeclaration(value.Variable);
			VisitExpression(value.Expression);
			VisitStatement(value.Body);
		}

		public virtual void VisitLockStatement(ILockStatement value)
		{
			VisitExpression(value.Expression);
			VisitStatement(value.Body);
		}

		public virtual void VisitMemoryCopyStatement(IMemoryCopyStatement value)
		{
			VisitExpression(value.Destination);
			VisitExpression(value.Source);
			VisitExpression(value.Length);
		}

		public virtual void VisitMemoryInitializeStatement(IMemoryInitializeStatement value)
		{
			VisitExpression(value.Offset);
			VisitExpression(value.Value);
			VisitExpression(value.Length);
		}

		public virtual void VisitDebugBreakStatement(IDebugBreakStatement value)
		{
		}

		/// <summary>
		/// Dispatches an expression to the visitor for its kind. Null is passed over. An unlisted
		/// expression kind throws NotSupportedException with the runtime class name.
		/// </summary>
		public virtual void VisitExpression(IExpression value)
		{
			if (value == null)
			{
				return;
			}
			// Each object takes only the first branch it matches, so the order of these tests
			// decides the visitor for an object that implements more than one expression
			// interface.
			if ((object)value is ILiteralExpression)
			{
				VisitLiteralExpression((object)value as ILiteralExpression);
				return;
			}
			if ((object)value is IBinaryExpression)
			{
				VisitBinaryExpression((object)value as IBinaryExpression);
				return;
			}
			if ((object)value is IUnaryExpression)
			{
				VisitUnaryExpression((object)value as IUnaryExpression);
				return;
			}
			if ((object)value is IVariableReferenceExpression)
			{
				VisitVariableReferenceExpression((object)value as IVariableReferenceExpression);
				return;
			}
			if ((object)value is IVariableDeclarationExpression)
			{
				VisitVariableDeclarationExpression((object)value as IVariableDeclarationExpression);
				return;
			}
			if ((object)value is IArgumentReferenceExpression)
			{
				VisitArgumentReferenceExpression((object)value as IArgumentReferenceExpression);
				return;
			}
			if ((object)value is IThisReferenceExpression)
			{
				VisitThisReferenceExpression((object)value as IThisReferenceExpression);
				return;
			}
			if ((object)value is IBaseReferenceExpression)
			{
				VisitBaseReferenceExpression((object)value as IBaseReferenceExpression);
				return;
			}
			if ((object)value is IFieldReferenceExpression)
			{
				VisitFieldReferenceExpression((object)value as IFieldReferenceExpression);
				return;
			}
			if ((object)value is IPropertyReferenceExpression)
			{
				VisitPropertyReferenceExpression((object)value as IPropertyReferenceExpression);
				return;
			}
			if ((object)value is IMethodReferenceExpression)
			{
				VisitMethodReferenceExpression((object)value as IMethodReferenceExpression);
				return;
			}
			if ((object)value is IEventReferenceExpression)
			{
				VisitEventReferenceExpression((object)value as IEventReferenceExpression);
				return;
			}
			if ((object)value is ITypeReferenceExpression)
			{
				VisitTypeReferenceExpression((object)value as ITypeReferenceExpression);
				return;
			}
			if ((object)value is IMethodInvokeExpression)
			{
				VisitMethodInvokeExpression((object)value as IMethodInvokeExpression);
				return;
			}
			if ((object)value is IDelegateInvokeExpression)
			{
				VisitDelegateInvokeExpression((object)value as IDelegateInvokeExpression);
				return;
			}
			if ((object)value is IPropertyIndexerExpression)
			{
				VisitPropertyIndexerExpression((object)value as IPropertyIndexerExpression);
				return;
			}
			if ((object)value is IArrayIndexerExpression)
			{
				VisitArrayIndexerExpression((object)value as IArrayIndexerExpression);
				return;
			}
			if ((object)value is IObjectCreateExpression)
			{
				VisitObjectCreateExpression((object)value as IObjectCreateExpression);
				return;
			}
			if ((object)value is IArrayCreateExpression)
			{
				VisitArrayCreateExpression((object)value as IArrayCreateExpression);
				return;
			}
			if ((object)value is IDelegateCreateExpression)
			{
				VisitDelegateCreateExpression((object)value as IDelegateCreateExpression);
				return;
			}
			if ((object)value is IAssignExpression)
			{
				VisitAssignExpression((object)value as IAssignExpression);
				return;
			}
			if ((object)value is ICastExpression)
			{
				VisitCastExpression((object)value as ICastExpression);
				return;
			}
			if ((object)value is ITryCastExpression)
			{
				VisitTryCastExpression((object)value as ITryCastExpression);
				return;
			}
			if ((object)value is ICanCastExpression)
			{
				VisitCanCastExpression((object)value as ICanCastExpression);
				return;
			}
			if ((object)value is IConditionExpression)
			{
				VisitConditionExpression((object)value as IConditionExpression);
				return;
			}
			if ((object)value is INullCoalescingExpression)
			{
				VisitNullCoalescingExpression((object)value as INullCoalescingExpression);
				return;
			}
			if ((object)value is ITypeOfExpression)
			{
				VisitTypeOfExpression((object)value as ITypeOfExpression);
				return;
			}
			if ((object)value is ISizeOfExpression)
			{
				VisitSizeOfExpression((object)value as ISizeOfExpression);
				return;
			}
			if ((object)value is IFieldOfExpression)
			{
				VisitFieldOfExpression((object)value as IFieldOfExpression);
				return;
			}
			if ((object)value is IMethodOfExpression)
			{
				VisitMethodOfExpression((object)value as IMethodOfExpression);
				return;
			}
			if ((object)value is IAddressOfExpression)
			{
				VisitAddressOfExpression((object)value as IAddressOfExpression);
				return;
			}
			if ((object)value is IAddressReferenceExpression)
			{
				VisitAddressReferenceExpression((object)value as IAddressReferenceExpression);
				return;
			}
			if ((object)value is IAddressOutExpression)
			{
				VisitAddressOutExpression((object)value as IAddressOutExpression);
				return;
			}
			if ((object)value is IAddressDereferenceExpression)
			{
				VisitAddressDereferenceExpression((object)value as IAddressDereferenceExpression);
				return;
			}
			if ((object)value is IArgumentListExpression)
			{
				VisitArgumentListExpression((object)value as IArgumentListExpression);
				return;
			}
			if ((object)value is IAnonymousMethodExpression)
			{
				VisitAnonymousMethodExpression((object)value as IAnonymousMethodExpression);
				return;
			}
			if ((object)value is ILambdaExpression)
			{
				VisitLambdaExpression((object)value as ILambdaExpression);
				return;
			}
			if ((object)value is IQueryExpression)
			{
				VisitQueryExpression((object)value as IQueryExpression);
				return;
			}
			if ((object)value is IBlockExpression)
			{
				VisitBlockExpression((object)value as IBlockExpression);
				return;
			}
			if ((object)value is IMemberInitializerExpression)
			{
				VisitMemberInitializerExpression((object)value as IMemberInitializerExpression);
				return;
			}
			if ((object)value is IGenericDefaultExpression)
			{
				VisitGenericDefaultExpression((object)value as IGenericDefaultExpression);
				return;
			}
			if ((object)value is IStackAllocateExpression)
			{
				VisitStackAllocateExpression((object)value as IStackAllocateExpression);
				return;
			}
			if ((object)value is ISnippetExpression)
			{
				VisitSnippetExpression((object)value as ISnippetExpression);
				return;
			}
			if ((object)value is ITypedReferenceCreateExpression)
			{
				VisitTypedReferenceCreateExpression((object)value as ITypedReferenceCreateExpression);
				return;
			}
			if ((object)value is ITypeOfTypedReferenceExpression)
			{
				VisitTypeOfTypedReferenceExpression((object)value as ITypeOfTypedReferenceExpression);
				return;
			}
			if ((object)value is IValueOfTypedReferenceExpression)
			{
				VisitValueOfTypedReferenceExpression((object)value as IValueOfTypedReferenceExpression);
				return;
			}
			if ((object)value is IDynamicBinaryExpression)
			{
				VisitDynamicBinaryExpression((object)value as IDynamicBinaryExpression);
				return;
			}
			if ((object)value is IDynamicUnaryExpression)
			{
				VisitDynamicUnaryExpression((object)value as IDynamicUnaryExpression);
				return;
			}
			if ((object)value is IDynamicMethodReferenceExpression)
			{
				VisitDynamicMethodReferenceExpression((object)value as IDynamicMethodReferenceExpression);
				return;
			}
			if ((object)value is IDynamicPropertyReferenceExpression)
			{
				VisitDynamicPropertyReferenceExpression((object)value as IDynamicPropertyReferenceExpression);
				return;
			}
			if ((object)value is IDynamicPropertyIndexerExpression)
			{
				VisitDynamicPropertyIndexerExpression((object)value as IDynamicPropertyIndexerExpression);
				return;
			}
			// The message is the bare class name, without its namespace.
			throw new NotSupportedException(((MemberInfo)value.GetType()).Name);
		}

		/// <summary>
		/// A literal's value is not a node, so nothing lies below it.
		/// </summary>
		public virtual void VisitLiteralExpression(ILiteralExpression value)
		{
		}

		public virtual void VisitBinaryExpression(IBinaryExpression value)
		{
			VisitExpression(value.Left);
			VisitExpression(value.Right);
		}

		public virtual void VisitUnaryExpression(IUnaryExpression value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitVariableReferenceExpression(IVariableReferenceExpression value)
		{
			VisitVariableReference(value.Variable);
		}

		public virtual void VisitVariableDeclarationExpression(IVariableDeclarationExpression value)
		{
			VisitVariableDeclaration(value.Variable);
		}

		public virtual void VisitArgumentReferenceExpression(IArgumentReferenceExpression value)
		{
		}

		public virtual void VisitThisReferenceExpression(IThisReferenceExpression value)
		{
		}

		public virtual void VisitBaseReferenceExpression(IBaseReferenceExpression value)
		{
		}

		public virtual void VisitFieldReferenceExpression(IFieldReferenceExpression value)
		{
			// The member is visited before Target, the reverse of source order, where the target
			// is written first. The same holds for the property, method and event visitors below.
			VisitFieldReference(value.Field);
			VisitExpression(value.Target);
		}

		public virtual void VisitPropertyReferenceExpression(IPropertyReferenceExpression value)
		{
			VisitPropertyReference(value.Property);
			VisitExpression(value.Target);
		}

		public virtual void VisitMethodReferenceExpression(IMethodReferenceExpression value)
		{
			VisitMethodReference(value.Method);
			VisitExpression(value.Target);
		}

		public virtual void VisitEventReferenceExpression(IEventReferenceExpression value)
		{
			VisitEventReference(value.Event);
			VisitExpression(value.Target);
		}

		public virtual void VisitTypeReferenceExpression(ITypeReferenceExpression value)
		{
			VisitType(value.Type);
		}

		/// <summary>
		/// The called method is visited before the arguments, in source order.
		/// </summary>
		public virtual void VisitMethodInvokeExpression(IMethodInvokeExpression value)
		{
			VisitExpression(value.Method);
			VisitExpressions(value.Arguments);
		}

		public virtual void VisitDelegateInvokeExpression(IDelegateInvokeExpression value)
		{
			VisitExpression(value.Target);
			VisitExpressions(value.Arguments);
		}

		public virtual void VisitPropertyIndexerExpression(IPropertyIndexerExpression value)
		{
			VisitExpression(value.Target);
			VisitExpressions(value.Indices);
		}

		public virtual void VisitArrayIndexerExpression(IArrayIndexerExpression value)
		{
			VisitExpression(value.Target);
			VisitExpressions(value.Indices);
		}

		public virtual void VisitObjectCreateExpression(IObjectCreateExpression value)
		{
			VisitType(value.Type);
			// The null check is made here because VisitMethodReference is a hook that overrides
			// may implement without a null check of their own.
			if (value.Constructor != null)
			{
				VisitMethodReference(value.Constructor);
			}
			VisitExpressions(value.Arguments);
			// Initializer may be null and is visited after the constructor arguments.
			VisitExpression(value.Initializer);
		}

		public virtual void VisitArrayCreateExpression(IArrayCreateExpression value)
		{
			VisitType(value.Type);
			VisitExpressions(value.Dimensions);
			VisitExpression(value.Initializer);
		}

		public virtual void VisitDelegateCreateExpression(IDelegateCreateExpression value)
		{
			VisitType(value.DelegateType);
			VisitMethodReference(value.Method);
			VisitExpression(value.Target);
		}

		public virtual void VisitAssignExpression(IAssignExpression value)
		{
			// The assigned-to target is visited before the assigned value.
			VisitExpression(value.Target);
			VisitExpression(value.Expression);
		}

		public virtual void VisitCastExpression(ICastExpression value)
		{
			VisitType(value.TargetType);
			VisitExpression(value.Expression);
		}

		public virtual void VisitTryCastExpression(ITryCastExpression value)
		{
			VisitType(value.TargetType);
			VisitExpression(value.Expression);
		}

		public virtual void VisitCanCastExpression(ICanCastExpression value)
		{
			VisitType(value.TargetType);
			VisitExpression(value.Expression);
		}

		public virtual void VisitConditionExpression(IConditionExpression value)
		{
			VisitExpression(value.Condition);
			VisitExpression(value.Then);
			VisitExpression(value.Else);
		}

		public virtual void VisitNullCoalescingExpression(INullCoalescingExpression value)
		{
			VisitExpression(value.Condition);
			VisitExpression(value.Expression);
		}

		public virtual void VisitTypeOfExpression(ITypeOfExpression value)
		{
			VisitType(value.Type);
		}

		public virtual void VisitSizeOfExpression(ISizeOfExpression value)
		{
			VisitType(value.Type);
		}

		public virtual void VisitFieldOfExpression(IFieldOfExpression value)
		{
			VisitFieldReference(value.Field);
		}

		public virtual void VisitMethodOfExpression(IMethodOfExpression value)
		{
			VisitMethodReference(value.Method);
		}

		public virtual void VisitAddressOfExpression(IAddressOfExpression value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitAddressReferenceExpression(IAddressReferenceExpression value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitAddressOutExpression(IAddressOutExpression value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitAddressDereferenceExpression(IAddressDereferenceExpression value)
		{
			VisitExpression(value.Expression);
		}

		/// <summary>
		/// No children are visited for an argument list.
		/// </summary>
		public virtual void VisitArgumentListExpression(IArgumentListExpression value)
		{
		}

		public virtual void VisitAnonymousMethodExpression(IAnonymousMethodExpression value)
		{
			VisitType(value.DelegateType);
			VisitParameterDeclarations(value.Parameters);
			VisitMethodReturnType(value.ReturnType);
			VisitStatement(value.Body);
		}

		public virtual void VisitLambdaExpression(ILambdaExpression value)
		{
			// Lambda parameters are variable declarations and go through VisitVariableDeclaration,
			// whereas anonymous method parameters go through VisitParameterDeclaration.
			foreach (IVariableDeclaration parameter in value.Parameters)
			{
				VisitVariableDeclaration(parameter);
			}
			VisitExpression(value.Body);
		}

		public virtual void VisitQueryExpression(IQueryExpression value)
		{
			// The opening from clause is visited before the body; later from clauses arrive
			// through VisitQueryClause.
			VisitFromClause(value.From);
			VisitQueryBody(value.Body);
		}

		public virtual void VisitQueryBody(IQueryBody value)
		{
			foreach (IQueryClause queryClause in value.Clauses)
			{
				VisitQueryClause(queryClause);
			}
			VisitQueryOperation(value.Operation);
			// A continuation's body goes back through VisitQueryBody, so chained continuations are
			// walked one after another.
			if (value.Continuation != null)
			{
				VisitQueryContinuation(value.Continuation);
			}
		}

		public virtual void VisitQueryClause(IQueryClause value)
		{
			// Null is not passed over here as it is in VisitExpression; a null clause ends in an
			// exception just as an unlisted kind does.
			if (value is IWhereClause)
			{
				VisitWhereClause((IWhereClause)value);
			}
			else if (value is ILetClause)
			{
				VisitLetClause((ILetClause)value);
			}
			else if (value is IFromClause)
			{
				VisitFromClause((IFromClause)value);
			}
			else if (value is IJoinClause)
			{
				VisitJoinClause((IJoinClause)value);
			}
			else if (value is IOrderClause)
			{
				VisitOrderClause((IOrderClause)value);
			}
			else
			{
				throw new NotSupportedException(((MemberInfo)value.GetType()).Name);
			}
		}

		public virtual void VisitQueryOperation(IQueryOperation value)
		{
			// Null is not passed over here as it is in VisitExpression; a null operation ends in
			// an exception just as an unlisted kind does.
			if (value is ISelectOperation)
			{
				VisitSelectOperation((ISelectOperation)value);
			}
			else if (value is IGroupOperation)
			{
				VisitGroupOperation((IGroupOperation)value);
			}
			else
			{
				throw new NotSupportedException(((MemberInfo)value.GetType()).Name);
			}
		}

		public virtual void VisitQueryContinuation(IQueryContinuation value)
		{
			VisitVariableDeclaration(value.Variable);
			VisitQueryBody(value.Body);
		}

		public virtual void VisitSelectOperation(ISelectOperation value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitGroupOperation(IGroupOperation value)
		{
			VisitExpression(value.Item);
			VisitExpression(value.Key);
		}

		public virtual void VisitWhereClause(IWhereClause value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitLetClause(ILetClause value)
		{
			VisitVariableDeclaration(value.Variable);
			VisitExpression(value.Expression);
		}

		public virtual void VisitFromClause(IFromClause value)
		{
			VisitVariableDeclaration(value.Variable);
			VisitExpression(value.Expression);
		}

		public virtual void VisitJoinClause(IJoinClause value)
		{
			// Into may be null and is passed over by VisitVariableDeclaration; it is visited last,
			// after the equality expression.
			VisitVariableDeclaration(value.Variable);
			VisitExpression(value.In);
			VisitExpression(value.On);
			VisitExpression(value.Equality);
			VisitVariableDeclaration(value.Into);
		}

		public virtual void VisitOrderClause(IOrderClause value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitBlockExpression(IBlockExpression value)
		{
			VisitExpressions(value.Expressions);
		}

		/// <summary>
		/// Only the assigned value is visited; the member being initialized is not.
		/// </summary>
		public virtual void VisitMemberInitializerExpression(IMemberInitializerExpression value)
		{
			VisitExpression(value.Value);
		}

		public virtual void VisitGenericDefaultExpression(IGenericDefaultExpression value)
		{
			VisitType(value.GenericArgument);
		}

		public virtual void VisitStackAllocateExpression(IStackAllocateExpression value)
		{
			VisitType(value.Type);
			VisitExpression(value.Expression);
		}

		/// <summary>
		/// A snippet holds no child nodes, so nothing is visited.
		/// </summary>
		public virtual void VisitSnippetExpression(ISnippetExpression value)
		{
		}

		public virtual void VisitTypedReferenceCreateExpression(ITypedReferenceCreateExpression value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitTypeOfTypedReferenceExpression(ITypeOfTypedReferenceExpression value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitValueOfTypedReferenceExpression(IValueOfTypedReferenceExpression value)
		{
			// The target type is visited before the expression, as in a cast.
			VisitType(value.TargetType);
			VisitExpression(value.Expression);
		}

		public virtual void VisitDynamicBinaryExpression(IDynamicBinaryExpression value)
		{
			VisitExpression(value.Left);
			VisitExpression(value.Right);
		}

		public virtual void VisitDynamicUnaryExpression(IDynamicUnaryExpression value)
		{
			VisitExpression(value.Expression);
		}

		public virtual void VisitDynamicMethodReferenceExpression(IDynamicMethodReferenceExpression value)
		{
			// Only the target is visited; the member itself is not a node in this walk.
			VisitExpression(value.Target);
		}

		public virtual void VisitDynamicPropertyReferenceExpression(IDynamicPropertyReferenceExpression value)
		{
			VisitExpression(value.Target);
		}

		public virtual void VisitDynamicPropertyIndexerExpression(IDynamicPropertyIndexerExpression value)
		{
			VisitExpression(value.Target);
			VisitExpressions(value.Indices);
		}

		/// <summary>
		/// These helpers are private and not virtual; override the per-item visitor they call
		/// instead.
		/// </summary>
		private void VisitExpressions(IExpressionCollection expressions)
		{
			foreach (IExpression expression in expressions)
			{
				VisitExpression(expression);
			}
		}

		private void VisitCustomAttributes(ICustomAttributeCollection customAttributes)
		{
			foreach (ICustomAttribute customAttribute in customAttributes)
			{
				VisitCustomAttribute(customAttribute);
			}
		}

		private void VisitParameterDeclarations(IParameterDeclarationCollection parameterDeclarations)
		{
			foreach (IParameterDeclaration parameterDeclaration in parameterDeclarations)
			{
				VisitParameterDeclaration(parameterDeclaration);
			}
		}
	}
}
