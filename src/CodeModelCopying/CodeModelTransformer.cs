/*
 * Walks a Reflector code model tree from an assembly down through modules, types, members, method
 * bodies, statements and expressions, and hands each node to a virtual Transform method chosen by
 * interface tests on the node. In the base class each method writes the results for a node's
 * children back into that node's properties or collection slots, then returns the node itself. A
 * default walk therefore leaves the tree's shape unchanged but passes every visited child through
 * an overridable hook. A subclass overrides the hook for the kind it wants to change and returns a
 * replacement, which the caller stores back into the parent. Two kinds of collection handling
 * exist: private helpers that rewrite a node's own collection slot by slot, and public
 * TransformXCollection methods that build a new collection from the transformed elements. Node
 * kinds that a dispatcher does not list end the walk with NotSupportedException.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace CodeModelCopying
{
	internal partial class CodeModelTransformer
	{
		/// <summary>
		/// Only the attributes are visited, and they are updated in place. The same field object is
		/// returned, so a subclass that wants a copy must override this.
		/// </summary>
		/// <summary>
		/// The assembly's attributes and modules are rewritten in place, and the same assembly is
		/// returned.
		/// </summary>
		public virtual IAssembly TransformAssembly(IAssembly assembly)
		{
			// Attributes are rewritten before the modules. TransformAssembly does not visit the
			// assembly's resources or references; those are reached through the public collection
			// transforms further down.
			TransformCustomAttributes(assembly.Attributes);
			// Each module slot receives what TransformModule returns, so an override that builds a
			// new module has it stored in the assembly's own collection rather than in a copy.
			TransformModules(assembly.Modules);
			return assembly;
		}

		/// <summary>
		/// Rewrites the module in place: its attributes first, then every top-level type through
		/// TransformTypeDeclarations. The module itself is returned, so in the base class the slot
		/// write in TransformModules stores back the same reference it read.
		/// </summary>
		public virtual IModule TransformModule(IModule module)
		{
			TransformCustomAttributes(module.Attributes);
			TransformTypeDeclarations(module.Types);
			return module;
		}

		/// <summary>
		/// Nested types come first, then fields, methods, properties and events, each rewritten in
		/// place in its own collection.
		/// </summary>
		public virtual ITypeDeclaration TransformTypeDeclaration(ITypeDeclaration typeDeclaration)
		{
			// Nested types recurse through TransformTypeDeclarations before the outer type's
			// fields are reached. For an outer type A holding B, which holds C, the calls run A's
			// attributes, B's attributes, all of C, B's members, and only then A's fields,
			// methods, properties and events.
			TransformCustomAttributes(typeDeclaration.Attributes);
			TransformTypeDeclarations(typeDeclaration.NestedTypes);
			TransformFieldDeclarations(typeDeclaration.Fields);
			TransformMethodDeclarations(typeDeclaration.Methods);
			TransformPropertyDeclarations(typeDeclaration.Properties);
			TransformEventDeclarations(typeDeclaration.Events);
			return typeDeclaration;
		}

		/// <summary>
		/// A body is either a statement block (a translated method) or an IL method body; each goes
		/// to its own transform. A constructor's initializer call is transformed before the body.
		/// </summary>
		public virtual IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration methodDeclaration)
		{
			// Attributes and parameters are rewritten inside the collections the method already
			// owns. The return type is replaced by the result of TransformMethodReturnType, and
			// that call reads ReturnType.Attributes, so ReturnType must be non-null here.
			TransformCustomAttributes(methodDeclaration.Attributes);
			TransformParameterDeclarations(methodDeclaration.Parameters);
			methodDeclaration.ReturnType = TransformMethodReturnType(methodDeclaration.ReturnType);
			// The as-cast yields null for ordinary methods, so only a constructor that carries an
			// Initializer reaches the next step.
			IConstructorDeclaration constructorDeclaration = methodDeclaration as IConstructorDeclaration;
			if (constructorDeclaration != null && constructorDeclaration.Initializer != null)
			{
				// The result goes through a hard cast, so an override that returns some other
				// expression kind for the initializer fails with InvalidCastException. A null
				// result passes the cast and clears the initializer.
				constructorDeclaration.Initializer = (IMethodInvokeExpression)TransformExpression(constructorDeclaration.Initializer);
			}
			// The tests use is rather than as. A null body, or a body of any other kind, matches
			// neither branch and is left untouched. A block body goes through TransformStatement,
			// whose dispatch routes it on to TransformBlockStatement.
			if (methodDeclaration.Body is IBlockStatement)
			{
				methodDeclaration.Body = TransformStatement((IBlockStatement)methodDeclaration.Body);
			}
			else if (methodDeclaration.Body is IMethodBody)
			{
				// The IL body is rewritten in place by TransformMethodBody. The result is assigned
				// back so that an override can supply a different body object.
				methodDeclaration.Body = TransformMethodBody((IMethodBody)methodDeclaration.Body);
			}
			return methodDeclaration;
		}

		/// <summary>
		/// Leaf hooks like this one return their input unchanged, and a subclass overrides one to
		/// substitute references. TransformMethodReferenceCollection routes each of its elements
		/// through this hook.
		/// </summary>
		public virtual IMethodReference TransformMethodReference(IMethodReference methodReference)
		{
			return methodReference;
		}

		/// <summary>
		/// Reached through TransformAssemblyReferenceCollection. The base class gives back the same
		/// reference.
		/// </summary>
		public virtual IAssemblyReference TransformAssemblyReference(IAssemblyReference assemblyReference)
		{
			return assemblyReference;
		}

		public virtual IModuleReference TransformModuleReference(IModuleReference moduleReference)
		{
			return moduleReference;
		}

		/// <summary>
		/// Called for IL locals, lambda parameters, catch, foreach and fixed variables, query
		/// range, join and continuation variables, and variable declaration expressions. A
		/// different object returned here replaces the declaration at each of those sites. Variable
		/// reference expressions use the separate TransformVariableReference hook.
		/// </summary>
		public virtual IVariableDeclaration TransformVariableDeclaration(IVariableDeclaration variableDeclaration)
		{
			return variableDeclaration;
		}

		/// <summary>
		/// TransformVariableReferenceExpression passes its Variable through this hook. The base
		/// class keeps the same reference object.
		/// </summary>
		public virtual IVariableReference TransformVariableReference(IVariableReference variableReference)
		{
			return variableReference;
		}

		public virtual IFieldDeclaration TransformFieldDeclaration(IFieldDeclaration fieldDeclaration)
		{
			// The cast reaches Attributes through Reflector.CodeModel.ICustomAttributeProvider.
			// The namespace is spelled out because System.Reflection, imported above, also
			// declares an ICustomAttributeProvider.
			TransformCustomAttributes(((Reflector.CodeModel.ICustomAttributeProvider)fieldDeclaration).Attributes);
			return fieldDeclaration;
		}

		/// <summary>
		/// TransformFieldReferenceExpression does not pass its field through this hook; it
		/// transforms only the Target. This hook is reached only from code that calls it directly.
		/// </summary>
		public virtual IFieldReference TransformFieldReference(IFieldReference fieldReference)
		{
			return fieldReference;
		}

		public virtual IPropertyDeclaration TransformPropertyDeclaration(IPropertyDeclaration propertyDeclaration)
		{
			// Same pattern as for a field: the property's attributes are rewritten in place
			// through the Reflector interface, and the same declaration is returned.
			TransformCustomAttributes(((Reflector.CodeModel.ICustomAttributeProvider)propertyDeclaration).Attributes);
			return propertyDeclaration;
		}

		public virtual IPropertyReference TransformPropertyReference(IPropertyReference propertyReference)
		{
			return propertyReference;
		}

		public virtual IEventDeclaration TransformEventDeclaration(IEventDeclaration eventDeclaration)
		{
			// Only the event's attributes are visited; the declaration comes back unchanged so the
			// slot in TransformEventDeclarations keeps the same object.
			TransformCustomAttributes(((Reflector.CodeModel.ICustomAttributeProvider)eventDeclaration).Attributes);
			return eventDeclaration;
		}

		public virtual IEventReference TransformEventReference(IEventReference eventReference)
		{
			return eventReference;
		}

		public virtual IMethodReturnType TransformMethodReturnType(IMethodReturnType returnType)
		{
			// Reached from TransformMethodDeclaration and TransformAnonymousMethodExpression. Only
			// the return type's attributes are rewritten, and the same object is returned, so each
			// caller stores back what it read.
			TransformCustomAttributes(returnType.Attributes);
			return returnType;
		}

		public virtual IParameterDeclaration TransformParameterDeclaration(IParameterDeclaration parameterDeclaration)
		{
			// Parameters reach this hook from TransformParameterDeclarations for methods and
			// anonymous methods. Only their attributes change in the base class.
			TransformCustomAttributes(parameterDeclaration.Attributes);
			return parameterDeclaration;
		}

		public virtual IMethodBody TransformMethodBody(IMethodBody methodBody)
		{
			// The local variables, then the instructions, then the exception handlers are
			// rewritten slot by slot through chc, chi and chj. The base
			// TransformVariableDeclaration, TransformInstruction and TransformExceptionHandler
			// return their input, so an IL body stays as it is unless one of those hooks is
			// overridden.
			chc(methodBody.LocalVariables);
			chi(methodBody.Instructions);
			// Every instruction slot has been written before the first exception handler is passed
			// to TransformExceptionHandler.
			chj(methodBody.ExceptionHandlers);
			return methodBody;
		}

		public virtual IInstruction TransformInstruction(IInstruction instruction)
		{
			return instruction;
		}

		public virtual IExceptionHandler TransformExceptionHandler(IExceptionHandler exceptionHandler)
		{
			return exceptionHandler;
		}

		public virtual IResource TransformResource(IResource resource)
		{
			// The (object) cast makes each is test a plain runtime check on the instance. Embedded
			// resources are tested first, so an object that implements both resource interfaces
			// goes to TransformEmbeddedResource.
			if ((object)resource is IEmbeddedResource)
			{
				return TransformEmbeddedResource((object)resource as IEmbeddedResource);
			}
			if ((object)resource is IFileResource)
			{
				return TransformFileResource((object)resource as IFileResource);
			}
			// Any other resource kind ends the walk. The message is formatted with the invariant
			// culture from the string Resources2.StringTable.adu returns, with the instance's
			// class name as its single argument.
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			string format = Resources2.StringTable.adu(43666);
			object[] args = new object[1];
			// GetType returns a System.Type, and the (MemberInfo) cast is only an upcast. Name is
			// therefore the simple class name without its namespace.
			args[0] = ((MemberInfo)((object)resource).GetType()).Name;
			throw new NotSupportedException(string.Format(invariantCulture, format, args));
		}

		public virtual IResource TransformEmbeddedResource(IEmbeddedResource embeddedResource)
		{
			return embeddedResource;
		}

		public virtual IResource TransformFileResource(IFileResource fileResource)
		{
			return fileResource;
		}

		public virtual IUnmanagedResource TransformUnmanagedResource(IUnmanagedResource unmanagedResource)
		{
			// Reached through TransformUnmanagedResourceCollection. The base class returns the
			// resource unchanged.
			return unmanagedResource;
		}

		public virtual IType TransformType(IType type)
		{
			// The nine locals start as null and are filled by the as-casts below. Each test runs
			// only after every earlier one has failed, so an object implementing two of these
			// interfaces goes to the earlier handler. For example, an ITypeReference that is also
			// an IGenericArgument is treated as a type reference.
			ITypeReference iTypeReference = default(ITypeReference);
			IArrayType iArrayType = default(IArrayType);
			IPointerType iPointerType = default(IPointerType);
			IReferenceType iReferenceType = default(IReferenceType);
			IOptionalModifier iOptionalModifier = default(IOptionalModifier);
			IRequiredModifier iRequiredModifier = default(IRequiredModifier);
			IFunctionPointer iFunctionPointer = default(IFunctionPointer);
			IGenericParameter iGenericParameter = default(IGenericParameter);
			IGenericArgument iGenericArgument = default(IGenericArgument);
			// A null type yields null, so callers such as the cast, typeof and array-create
			// transforms can pass an optional type slot without checking it first.
			if (type == null)
			{
				return null;
			}
			iTypeReference = type as ITypeReference;
			if (iTypeReference != null)
			{
				return TransformTypeReference(iTypeReference);
			}
			iArrayType = type as IArrayType;
			if (iArrayType != null)
			{
				return TransformArrayType(iArrayType);
			}
			iPointerType = type as IPointerType;
			if (iPointerType != null)
			{
				return TransformPointerType(iPointerType);
			}
			iReferenceType = type as IReferenceType;
			if (iReferenceType != null)
			{
				return TransformReferenceType(iReferenceType);
			}
			iOptionalModifier = type as IOptionalModifier;
			if (iOptionalModifier != null)
			{
				return TransformOptionalModifier(iOptionalModifier);
			}
			iRequiredModifier = type as IRequiredModifier;
			if (iRequiredModifier != null)
			{
				return TransformRequiredModifier(iRequiredModifier);
			}
			iFunctionPointer = type as IFunctionPointer;
			if (iFunctionPointer != null)
			{
				return TransformFunctionPointer(iFunctionPointer);
			}
			iGenericParameter = type as IGenericParameter;
			if (iGenericParameter != null)
			{
				return TransformGenericParameter(iGenericParameter);
			}
			iGenericArgument = type as IGenericArgument;
			if (iGenericArgument != null)
			{
				return TransformGenericArgument(iGenericArgument);
			}
			// An unknown type kind throws. The message is built as in TransformResource, with the
			// runtime class name filled into the format string.
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			string format = Resources2.StringTable.adu(32157);
			object[] args = new object[1];
			args[0] = ((MemberInfo)((object)type).GetType()).Name;
			throw new NotSupportedException(string.Format(invariantCulture, format, args));
		}

		/// <summary>
		/// Types are references into the metadata and are shared between models, so the base
		/// returns each kind unchanged; a subclass overrides the kind it replaces.
		/// </summary>
		public virtual ITypeReference TransformTypeReference(ITypeReference typeReference)
		{
			return typeReference;
		}

		public virtual IType TransformArrayType(IArrayType arrayType)
		{
			// The base class does not look inside the array type. An override that needs its parts
			// rewritten must visit them itself and return the new type.
			return arrayType;
		}

		public virtual IType TransformPointerType(IPointerType pointerType)
		{
			return pointerType;
		}

		public virtual IType TransformReferenceType(IReferenceType referenceType)
		{
			return referenceType;
		}

		public virtual IType TransformOptionalModifier(IOptionalModifier optionalModifier)
		{
			return optionalModifier;
		}

		public virtual IType TransformRequiredModifier(IRequiredModifier requiredModifier)
		{
			return requiredModifier;
		}

		public virtual IType TransformFunctionPointer(IFunctionPointer functionPointer)
		{
			return functionPointer;
		}

		public virtual IType TransformGenericParameter(IGenericParameter genericParameter)
		{
			return genericParameter;
		}

		public virtual IType TransformGenericArgument(IGenericArgument genericArgument)
		{
			return genericArgument;
		}

		public virtual IArrayDimension TransformArrayDimension(IArrayDimension arrayDimension)
		{
			// Used by TransformArrayDimensionCollection. The Dimensions of an
			// IArrayCreateExpression are expressions and go through chb and TransformExpression
			// instead.
			return arrayDimension;
		}

		public virtual ICustomAttribute TransformCustomAttribute(ICustomAttribute customAttribute)
		{
			// The arguments are expressions rewritten in place by chb. Every argument therefore
			// goes through TransformExpression's dispatch, and an argument of an unlisted
			// expression kind throws NotSupportedException.
			chb(customAttribute.Arguments);
			return customAttribute;
		}

		public virtual IStatement TransformStatement(IStatement statement)
		{
			// A null statement, such as an absent Else, Finally or Fault block, comes back as
			// null, so callers can pass optional parts without a check.
			if (statement == null)
			{
				return null;
			}
			// Kinds are tried in the order listed and the first match wins. Expression statements
			// are tested ahead of blocks, and each test is a runtime check on the instance.
			if ((object)statement is IExpressionStatement)
			{
				return TransformExpressionStatement((object)statement as IExpressionStatement);
			}
			if ((object)statement is IBlockStatement)
			{
				return TransformBlockStatement((object)statement as IBlockStatement);
			}
			if ((object)statement is IConditionStatement)
			{
				return TransformConditionStatement((object)statement as IConditionStatement);
			}
			if ((object)statement is IMethodReturnStatement)
			{
				return TransformMethodReturnStatement((object)statement as IMethodReturnStatement);
			}
			if ((object)statement is ILabeledStatement)
			{
				return TransformLabeledStatement((object)statement as ILabeledStatement);
			}
			if ((object)statement is IGotoStatement)
			{
				return TransformGotoStatement((object)statement as IGotoStatement);
			}
			if ((object)statement is IForStatement)
			{
				return TransformForStatement((object)statement as IForStatement);
			}
			if ((object)statement is IForEachStatement)
			{
				return TransformForEachStatement((object)statement as IForEachStatement);
			}
			if ((object)statement is IWhileStatement)
			{
				return TransformWhileStatement((object)statement as IWhileStatement);
			}
			if ((object)statement is IDoStatement)
			{
				return TransformDoStatement((object)statement as IDoStatement);
			}
			if ((object)statement is ITryCatchFinallyStatement)
			{
				return TransformTryCatchFinallyStatement((object)statement as ITryCatchFinallyStatement);
			}
			if ((object)statement is IThrowExceptionStatement)
			{
				return TransformThrowExceptionStatement((object)statement as IThrowExceptionStatement);
			}
			if ((object)statement is IAttachEventStatement)
			{
				return TransformAttachEventStatement((object)statement as IAttachEventStatement);
			}
			if ((object)statement is IRemoveEventStatement)
			{
				return TransformRemoveEventStatement((object)statement as IRemoveEventStatement);
			}
			if ((object)statement is ISwitchStatement)
			{
				return TransformSwitchStatement((object)statement as ISwitchStatement);
			}
			if ((object)statement is IBreakStatement)
			{
				return TransformBreakStatement((object)statement as IBreakStatement);
			}
			if ((object)statement is IContinueStatement)
			{
				return TransformContinueStatement((object)statement as IContinueStatement);
			}
			if ((object)statement is ICommentStatement)
			{
				return TransformCommentStatement((object)statement as ICommentStatement);
			}
			if ((object)statement is IUsingStatement)
			{
				return TransformUsingStatement((object)statement as IUsingStatement);
			}
			if ((object)statement is IFixedStatement)
			{
				return TransformFixedStatement((object)statement as IFixedStatement);
			}
			if ((object)statement is ILockStatement)
			{
				return TransformLockStatement((object)statement as ILockStatement);
			}
			if ((object)statement is IMemoryCopyStatement)
			{
				return TransformMemoryCopyStatement((object)statement as IMemoryCopyStatement);
			}
			if ((object)statement is IMemoryInitializeStatement)
			{
				return TransformMemoryInitializeStatement((object)statement as IMemoryInitializeStatement);
			}
			if ((object)statement is IDebugBreakStatement)
			{
				return TransformDebugBreakStatement((object)statement as IDebugBreakStatement);
			}
			// A statement kind not in the list throws. As with types and resources, the message
			// carries the runtime class name.
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			string format = Resources2.StringTable.adu(31507);
			object[] args = new object[1];
			args[0] = ((MemberInfo)statement.GetType()).Name;
			throw new NotSupportedException(string.Format(invariantCulture, format, args));
		}

		public virtual IStatement TransformBlockStatement(IBlockStatement blockStatement)
		{
			// The block's own collection is rewritten in place by cha, and the same block is
			// returned. Returning the same block is what lets the IBlockStatement casts in the
			// loop, condition and try transforms succeed in the base class. For a block holding s0
			// and s1, where s1's expression is mapped to null, the block afterwards holds s0 and a
			// null entry.
			cha(blockStatement.Statements);
			return blockStatement;
		}

		public virtual IStatement TransformCommentStatement(ICommentStatement commentStatement)
		{
			return commentStatement;
		}

		public virtual IStatement TransformMethodReturnStatement(IMethodReturnStatement returnStatement)
		{
			// A null Expression comes back as null, so a return without a value passes through
			// unchanged.
			returnStatement.Expression = TransformExpression(returnStatement.Expression);
			return returnStatement;
		}

		public virtual IStatement TransformConditionStatement(IConditionStatement conditionStatement)
		{
			// The condition is transformed first, then Then and Else. Each branch goes through
			// TransformStatement and is cast back to IBlockStatement, so an override must return a
			// block or null for it. A missing Else is null and stays null.
			conditionStatement.Condition = TransformExpression(conditionStatement.Condition);
			conditionStatement.Then = (IBlockStatement)TransformStatement(conditionStatement.Then);
			conditionStatement.Else = (IBlockStatement)TransformStatement(conditionStatement.Else);
			return conditionStatement;
		}

		public virtual IStatement TransformTryCatchFinallyStatement(ITryCatchFinallyStatement tryStatement)
		{
			// The parts are visited in source order: Try, the catch clauses in place through chd,
			// Finally, then Fault. An absent Finally or Fault is null and stays null because of
			// TransformStatement's null check.
			tryStatement.Try = (IBlockStatement)TransformStatement(tryStatement.Try);
			chd(tryStatement.CatchClauses);
			tryStatement.Finally = (IBlockStatement)TransformStatement(tryStatement.Finally);
			tryStatement.Fault = (IBlockStatement)TransformStatement(tryStatement.Fault);
			return tryStatement;
		}

		public virtual IStatement TransformLabeledStatement(ILabeledStatement labeledStatement)
		{
			// If the labelled statement is an expression statement whose expression is transformed
			// to null, Statement becomes null here while the labelled statement itself is kept.
			labeledStatement.Statement = TransformStatement(labeledStatement.Statement);
			return labeledStatement;
		}

		public virtual IStatement TransformGotoStatement(IGotoStatement gotoStatement)
		{
			// The goto is returned as is; nothing inside it is visited.
			return gotoStatement;
		}

		public virtual IStatement TransformDoStatement(IDoStatement doStatement)
		{
			// The body is visited before the condition, the order in which they appear in a
			// do-while loop.
			doStatement.Body = (IBlockStatement)TransformStatement(doStatement.Body);
			doStatement.Condition = TransformExpression(doStatement.Condition);
			return doStatement;
		}

		public virtual IStatement TransformThrowExceptionStatement(IThrowExceptionStatement throwExceptionStatement)
		{
			// A null Expression passes through as null, so a throw without an operand is kept as
			// it is.
			throwExceptionStatement.Expression = TransformExpression(throwExceptionStatement.Expression);
			return throwExceptionStatement;
		}

		public virtual IStatement TransformAttachEventStatement(IAttachEventStatement attachEventStatement)
		{
			// The Event slot is typed IEventReferenceExpression, so the transformed event must
			// stay that kind or the cast throws. The Listener may become any expression.
			attachEventStatement.Event = (IEventReferenceExpression)TransformExpression(attachEventStatement.Event);
			attachEventStatement.Listener = TransformExpression(attachEventStatement.Listener);
			return attachEventStatement;
		}

		public virtual IStatement TransformRemoveEventStatement(IRemoveEventStatement removeEventStatement)
		{
			// Same rules as TransformAttachEventStatement: Event must come back as an
			// IEventReferenceExpression, while Listener is unconstrained.
			removeEventStatement.Event = (IEventReferenceExpression)TransformExpression(removeEventStatement.Event);
			removeEventStatement.Listener = TransformExpression(removeEventStatement.Listener);
			return removeEventStatement;
		}

		/// <summary>
		/// The cases are rewritten in place, in order, after the switch expression.
		/// </summary>
		public virtual IStatement TransformSwitchStatement(ISwitchStatement switchStatement)
		{
			switchStatement.Expression = TransformExpression(switchStatement.Expression);
			int index = 0;
			// Count is read again on each pass, and each case is replaced by whatever
			// TransformSwitchCase returns, including a different object. The switch keeps its own
			// case collection.
			while (index < ((ICollection)switchStatement.Cases).Count)
			{
				switchStatement.Cases[index] = TransformSwitchCase(switchStatement.Cases[index]);
				index++;
			}
			return switchStatement;
		}

		/// <summary>
		/// A condition case has its condition transformed; every case has its body transformed.
		/// </summary>
		public virtual ISwitchCase TransformSwitchCase(ISwitchCase switchCase)
		{
			// Only a condition case has a Condition. A case of any other kind goes straight to its
			// body.
			IConditionCase conditionCase = switchCase as IConditionCase;
			if (conditionCase != null)
			{
				conditionCase.Condition = TransformExpression(conditionCase.Condition);
			}
			// The body cast accepts only a block or null, so an override of
			// TransformBlockStatement must keep returning a block.
			switchCase.Body = (IBlockStatement)TransformStatement(switchCase.Body);
			return switchCase;
		}

		public virtual ICatchClause TransformCatchClause(ICatchClause catchClause)
		{
			// The variable, the Condition and the Body are visited in that order. A Condition that
			// is not set comes back null and stays null.
			catchClause.Variable = TransformVariableDeclaration(catchClause.Variable);
			catchClause.Condition = TransformExpression(catchClause.Condition);
			catchClause.Body = (IBlockStatement)TransformStatement(catchClause.Body);
			return catchClause;
		}

		public virtual IStatement TransformBreakStatement(IBreakStatement breakStatement)
		{
			return breakStatement;
		}

		public virtual IStatement TransformContinueStatement(IContinueStatement continueStatement)
		{
			return continueStatement;
		}

		public virtual IStatement TransformMemoryCopyStatement(IMemoryCopyStatement memoryCopyStatement)
		{
			// Destination, Source and Length are each replaced by their transformed expression, in
			// that order.
			memoryCopyStatement.Destination = TransformExpression(memoryCopyStatement.Destination);
			memoryCopyStatement.Source = TransformExpression(memoryCopyStatement.Source);
			memoryCopyStatement.Length = TransformExpression(memoryCopyStatement.Length);
			return memoryCopyStatement;
		}

		public virtual IStatement TransformMemoryInitializeStatement(IMemoryInitializeStatement memoryInitializeStatement)
		{
			// Offset, Value and Length are each replaced in turn. A null part passes through as
			// null.
			memoryInitializeStatement.Offset = TransformExpression(memoryInitializeStatement.Offset);
			memoryInitializeStatement.Value = TransformExpression(memoryInitializeStatement.Value);
			memoryInitializeStatement.Length = TransformExpression(memoryInitializeStatement.Length);
			return memoryInitializeStatement;
		}

		public virtual IStatement TransformDebugBreakStatement(IDebugBreakStatement debugBreakStatement)
		{
			return debugBreakStatement;
		}

		/// <summary>
		/// Dispatches an expression to the handler for its kind. Null yields null, so optional
		/// parts such as a missing target, initializer or thrown expression pass straight through.
		/// An unlisted expression kind throws NotSupportedException with the runtime class name.
		/// </summary>
		public virtual IExpression TransformExpression(IExpression expression)
		{
			if (expression == null)
			{
				return null;
			}
			// The tests run top to bottom and the first match wins. This order decides which
			// handler an object implementing two of these interfaces reaches, and the dynamic
			// kinds are tested last.
			if ((object)expression is ILiteralExpression)
			{
				return TransformLiteralExpression((object)expression as ILiteralExpression);
			}
			if ((object)expression is IBinaryExpression)
			{
				return TransformBinaryExpression((object)expression as IBinaryExpression);
			}
			if ((object)expression is IUnaryExpression)
			{
				return TransformUnaryExpression((object)expression as IUnaryExpression);
			}
			if ((object)expression is IVariableReferenceExpression)
			{
				return TransformVariableReferenceExpression((object)expression as IVariableReferenceExpression);
			}
			if ((object)expression is IVariableDeclarationExpression)
			{
				return TransformVariableDeclarationExpression((object)expression as IVariableDeclarationExpression);
			}
			if ((object)expression is IArgumentReferenceExpression)
			{
				return TransformArgumentReferenceExpression((object)expression as IArgumentReferenceExpression);
			}
			if ((object)expression is IThisReferenceExpression)
			{
				return TransformThisReferenceExpression((object)expression as IThisReferenceExpression);
			}
			if ((object)expression is IBaseReferenceExpression)
			{
				return TransformBaseReferenceExpression((object)expression as IBaseReferenceExpression);
			}
			if ((object)expression is IFieldReferenceExpression)
			{
				return TransformFieldReferenceExpression((object)expression as IFieldReferenceExpression);
			}
			if ((object)expression is IPropertyReferenceExpression)
			{
				return TransformPropertyReferenceExpression((object)expression as IPropertyReferenceExpression);
			}
			if ((object)expression is IMethodReferenceExpression)
			{
				return TransformMethodReferenceExpression((object)expression as IMethodReferenceExpression);
			}
			if ((object)expression is IEventReferenceExpression)
			{
				return TransformEventReferenceExpression((object)expression as IEventReferenceExpression);
			}
			if ((object)expression is ITypeReferenceExpression)
			{
				return TransformTypeReferenceExpression((object)expression as ITypeReferenceExpression);
			}
			if ((object)expression is IMethodInvokeExpression)
			{
				return TransformMethodInvokeExpression((object)expression as IMethodInvokeExpression);
			}
			if ((object)expression is IDelegateInvokeExpression)
			{
				return TransformDelegateInvokeExpression((object)expression as IDelegateInvokeExpression);
			}
			if ((object)expression is IPropertyIndexerExpression)
			{
				return TransformPropertyIndexerExpression((object)expression as IPropertyIndexerExpression);
			}
			if ((object)expression is IArrayIndexerExpression)
			{
				return TransformArrayIndexerExpression((object)expression as IArrayIndexerExpression);
			}
			if ((object)expression is IObjectCreateExpression)
			{
				return TransformObjectCreateExpression((object)expression as IObjectCreateExpression);
			}
			if ((object)expression is IArrayCreateExpression)
			{
				return TransformArrayCreateExpression((object)expression as IArrayCreateExpression);
			}
			if ((object)expression is IDelegateCreateExpression)
			{
				return TransformDelegateCreateExpression((object)expression as IDelegateCreateExpression);
			}
			if ((object)expression is IAssignExpression)
			{
				return TransformAssignExpression((object)expression as IAssignExpression);
			}
			if ((object)expression is ICastExpression)
			{
				return TransformCastExpression((object)expression as ICastExpression);
			}
			if ((object)expression is ITryCastExpression)
			{
				return TransformTryCastExpression((object)expression as ITryCastExpression);
			}
			if ((object)expression is ICanCastExpression)
			{
				return TransformCanCastExpression((object)expression as ICanCastExpression);
			}
			if ((object)expression is IConditionExpression)
			{
				return TransformConditionExpression((object)expression as IConditionExpression);
			}
			if ((object)expression is INullCoalescingExpression)
			{
				return TransformNullCoalescingExpression((object)expression as INullCoalescingExpression);
			}
			if ((object)expression is ITypeOfExpression)
			{
				return TransformTypeOfExpression((object)expression as ITypeOfExpression);
			}
			if ((object)expression is ISizeOfExpression)
			{
				return TransformSizeOfExpression((object)expression as ISizeOfExpression);
			}
			if ((object)expression is IFieldOfExpression)
			{
				return TransformFieldOfExpression((object)expression as IFieldOfExpression);
			}
			if ((object)expression is IMethodOfExpression)
			{
				return TransformMethodOfExpression((object)expression as IMethodOfExpression);
			}
			if ((object)expression is IAddressOfExpression)
			{
				return TransformAddressOfExpression((object)expression as IAddressOfExpression);
			}
			if ((object)expression is IAddressReferenceExpression)
			{
				return TransformAddressReferenceExpression((object)expression as IAddressReferenceExpression);
			}
			if ((object)expression is IAddressOutExpression)
			{
				return TransformAddressOutExpression((object)expression as IAddressOutExpression);
			}
			if ((object)expression is IAddressDereferenceExpression)
			{
				return TransformAddressDereferenceExpression((object)expression as IAddressDereferenceExpression);
			}
			if ((object)expression is IArgumentListExpression)
			{
				return TransformArgumentListExpression((object)expression as IArgumentListExpression);
			}
			if ((object)expression is IAnonymousMethodExpression)
			{
				return TransformAnonymousMethodExpression((object)expression as IAnonymousMethodExpression);
			}
			if ((object)expression is ILambdaExpression)
			{
				return TransformLambdaExpression((object)expression as ILambdaExpression);
			}
			if ((object)expression is IQueryExpression)
			{
				return TransformQueryExpression((object)expression as IQueryExpression);
			}
			if ((object)expression is IBlockExpression)
			{
				return TransformBlockExpression((object)expression as IBlockExpression);
			}
			if ((object)expression is IMemberInitializerExpression)
			{
				return TransformMemberInitializerExpression((object)expression as IMemberInitializerExpression);
			}
			if ((object)expression is IGenericDefaultExpression)
			{
				return TransformGenericDefaultExpression((object)expression as IGenericDefaultExpression);
			}
			if ((object)expression is IStackAllocateExpression)
			{
				return TransformStackAllocateExpression((object)expression as IStackAllocateExpression);
			}
			if ((object)expression is ISnippetExpression)
			{
				return TransformSnippetExpression((object)expression as ISnippetExpression);
			}
			if ((object)expression is ITypedReferenceCreateExpression)
			{
				return TransformTypedReferenceCreateExpression((object)expression as ITypedReferenceCreateExpression);
			}
			if ((object)expression is ITypeOfTypedReferenceExpression)
			{
				return TransformTypeOfTypedReferenceExpression((object)expression as ITypeOfTypedReferenceExpression);
			}
			if ((object)expression is IValueOfTypedReferenceExpression)
			{
				return TransformValueOfTypedReferenceExpression((object)expression as IValueOfTypedReferenceExpression);
			}
			if ((object)expression is IDynamicBinaryExpression)
			{
				return TransformDynamicBinaryExpression((object)expression as IDynamicBinaryExpression);
			}
			if ((object)expression is IDynamicUnaryExpression)
			{
				return TransformDynamicUnaryExpression((object)expression as IDynamicUnaryExpression);
			}
			if ((object)expression is IDynamicMethodReferenceExpression)
			{
				return TransformDynamicMethodReferenceExpression((object)expression as IDynamicMethodReferenceExpression);
			}
			if ((object)expression is IDynamicPropertyReferenceExpression)
			{
				return TransformDynamicPropertyReferenceExpression((object)expression as IDynamicPropertyReferenceExpression);
			}
			if ((object)expression is IDynamicPropertyIndexerExpression)
			{
				return TransformDynamicPropertyIndexerExpression((object)expression as IDynamicPropertyIndexerExpression);
			}
			// Unlike the other dispatchers, this message is only the runtime class name, with no
			// format string around it.
			throw new NotSupportedException(((MemberInfo)expression.GetType()).Name);
		}

		public virtual IExpression TransformAssignExpression(IAssignExpression assignExpression)
		{
			// The target is transformed before the source expression, and both results are stored
			// on the same assign node.
			assignExpression.Target = TransformExpression(assignExpression.Target);
			assignExpression.Expression = TransformExpression(assignExpression.Expression);
			return assignExpression;
		}

		public virtual IStatement TransformExpressionStatement(IExpressionStatement expressionStatement)
		{
			// In the base class, this is the only statement transform that turns a non-null
			// statement into null. When the expression comes back null, the whole statement is
			// dropped by returning null, and callers store that null in their slot.
			expressionStatement.Expression = TransformExpression(expressionStatement.Expression);
			if (expressionStatement.Expression == null)
			{
				return null;
			}
			return expressionStatement;
		}

		public virtual IStatement TransformForStatement(IForStatement forStatement)
		{
			// Initializer and Increment are statements, not expressions, so they go through
			// TransformStatement. An expression statement among them whose expression maps to null
			// leaves that slot null.
			forStatement.Initializer = TransformStatement(forStatement.Initializer);
			forStatement.Condition = TransformExpression(forStatement.Condition);
			forStatement.Increment = TransformStatement(forStatement.Increment);
			forStatement.Body = (IBlockStatement)TransformStatement(forStatement.Body);
			return forStatement;
		}

		public virtual IStatement TransformForEachStatement(IForEachStatement forEachStatement)
		{
			// The loop variable is visited first, then the collection expression, then the body,
			// which must remain a block or null.
			forEachStatement.Variable = TransformVariableDeclaration(forEachStatement.Variable);
			forEachStatement.Expression = TransformExpression(forEachStatement.Expression);
			forEachStatement.Body = (IBlockStatement)TransformStatement(forEachStatement.Body);
			return forEachStatement;
		}

		public virtual IStatement TransformUsingStatement(IUsingStatement usingStatement)
		{
			// The resource expression is visited before the body, and the body cast requires a
			// block or null.
			usingStatement.Expression = TransformExpression(usingStatement.Expression);
			usingStatement.Body = (IBlockStatement)TransformStatement(usingStatement.Body);
			return usingStatement;
		}

		public virtual IStatement TransformFixedStatement(IFixedStatement fixedStatement)
		{
			// The fixed variable, then the pinned expression, then the body are visited in that
			// order.
			fixedStatement.Variable = TransformVariableDeclaration(fixedStatement.Variable);
			fixedStatement.Expression = TransformExpression(fixedStatement.Expression);
			fixedStatement.Body = (IBlockStatement)TransformStatement(fixedStatement.Body);
			return fixedStatement;
		}

		public virtual IStatement TransformLockStatement(ILockStatement lockStatement)
		{
			// The locked expression is visited before the body.
			lockStatement.Expression = TransformExpression(lockStatement.Expression);
			lockStatement.Body = (IBlockStatement)TransformStatement(lockStatement.Body);
			return lockStatement;
		}

		public virtual IStatement TransformWhileStatement(IWhileStatement whileStatement)
		{
			// The condition is visited before the body, the reverse of TransformDoStatement.
			whileStatement.Condition = TransformExpression(whileStatement.Condition);
			whileStatement.Body = (IBlockStatement)TransformStatement(whileStatement.Body);
			return whileStatement;
		}

		public virtual IExpression TransformAnonymousMethodExpression(IAnonymousMethodExpression anonymousMethod)
		{
			// DelegateType goes through TransformType, the body through TransformStatement, and
			// ReturnType through TransformMethodReturnType, which reads its Attributes and so
			// needs a non-null return type. The parameters are rewritten in place last, after the
			// body.
			anonymousMethod.DelegateType = TransformType(anonymousMethod.DelegateType);
			anonymousMethod.Body = (IBlockStatement)TransformStatement(anonymousMethod.Body);
			anonymousMethod.ReturnType = TransformMethodReturnType(anonymousMethod.ReturnType);
			TransformParameterDeclarations(anonymousMethod.Parameters);
			return anonymousMethod;
		}

		public virtual IExpression TransformQueryExpression(IQueryExpression queryExpression)
		{
			// The first from clause is kept apart from the body and sent straight to
			// TransformFromClause, not through TransformQueryClause's dispatch.
			queryExpression.From = TransformFromClause(queryExpression.From);
			queryExpression.Body = TransformQueryBody(queryExpression.Body);
			return queryExpression;
		}

		public virtual IQueryBody TransformQueryBody(IQueryBody queryBody)
		{
			// The select or group operation is transformed before the clauses, although the
			// clauses come first in query syntax. An override that tracks visiting order sees
			// select or group ahead of where and let.
			queryBody.Operation = TransformQueryOperation(queryBody.Operation);
			chf(queryBody.Clauses);
			// The continuation is visited only when present. TransformQueryContinuation recurses
			// into a further body, so a query with two into continuations leads to three
			// TransformQueryBody calls.
			if (queryBody.Continuation != null)
			{
				queryBody.Continuation = TransformQueryContinuation(queryBody.Continuation);
			}
			return queryBody;
		}

		public virtual IQueryClause TransformQueryClause(IQueryClause queryClause)
		{
			// There is no null check here, so every clause handed in must be non-null. A from
			// clause found in this list is an additional from after the first and is handled like
			// the first.
			if ((object)queryClause is IWhereClause)
			{
				return TransformWhereClause((object)queryClause as IWhereClause);
			}
			if ((object)queryClause is ILetClause)
			{
				return TransformLetClause((object)queryClause as ILetClause);
			}
			if ((object)queryClause is IFromClause)
			{
				return TransformFromClause((object)queryClause as IFromClause);
			}
			if ((object)queryClause is IJoinClause)
			{
				return TransformJoinClause((object)queryClause as IJoinClause);
			}
			if ((object)queryClause is IOrderClause)
			{
				return TransformOrderClause((object)queryClause as IOrderClause);
			}
			// Clause kinds other than the five above throw, with the runtime class name in the
			// formatted message.
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			string format = Resources2.StringTable.adu(32227);
			object[] args = new object[1];
			args[0] = ((MemberInfo)queryClause.GetType()).Name;
			throw new NotSupportedException(string.Format(invariantCulture, format, args));
		}

		public virtual IQueryOperation TransformQueryOperation(IQueryOperation queryOperation)
		{
			// There is no null check, so the body's Operation must be set. Select and group are
			// the only kinds accepted; anything else throws with the runtime class name.
			if ((object)queryOperation is ISelectOperation)
			{
				return TransformSelectOperation((object)queryOperation as ISelectOperation);
			}
			if ((object)queryOperation is IGroupOperation)
			{
				return TransformGroupOperation((object)queryOperation as IGroupOperation);
			}
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			string format = Resources2.StringTable.adu(32272);
			object[] args = new object[1];
			args[0] = ((MemberInfo)queryOperation.GetType()).Name;
			throw new NotSupportedException(string.Format(invariantCulture, format, args));
		}

		public virtual IQueryContinuation TransformQueryContinuation(IQueryContinuation continuation)
		{
			// The into variable is replaced first, and then the continuation's own body is walked
			// under the same rules as the outer body.
			continuation.Variable = TransformVariableDeclaration(continuation.Variable);
			continuation.Body = TransformQueryBody(continuation.Body);
			return continuation;
		}

		public virtual ISelectOperation TransformSelectOperation(ISelectOperation selectOperation)
		{
			selectOperation.Expression = TransformExpression(selectOperation.Expression);
			return selectOperation;
		}

		public virtual IGroupOperation TransformGroupOperation(IGroupOperation groupOperation)
		{
			// Item is transformed before Key, and both results are stored on the same group node.
			groupOperation.Item = TransformExpression(groupOperation.Item);
			groupOperation.Key = TransformExpression(groupOperation.Key);
			return groupOperation;
		}

		public virtual IWhereClause TransformWhereClause(IWhereClause whereClause)
		{
			whereClause.Expression = TransformExpression(whereClause.Expression);
			return whereClause;
		}

		public virtual ILetClause TransformLetClause(ILetClause letClause)
		{
			letClause.Expression = TransformExpression(letClause.Expression);
			return letClause;
		}

		public virtual IFromClause TransformFromClause(IFromClause fromClause)
		{
			// The range variable is visited before its source expression.
			fromClause.Variable = TransformVariableDeclaration(fromClause.Variable);
			fromClause.Expression = TransformExpression(fromClause.Expression);
			return fromClause;
		}

		public virtual IJoinClause TransformJoinClause(IJoinClause joinClause)
		{
			// Into is optional and is passed to TransformVariableDeclaration only when set.
			// Variable, In, On and Equality are passed as they are, and null expressions among
			// them come back null.
			joinClause.Variable = TransformVariableDeclaration(joinClause.Variable);
			joinClause.In = TransformExpression(joinClause.In);
			joinClause.On = TransformExpression(joinClause.On);
			joinClause.Equality = TransformExpression(joinClause.Equality);
			if (joinClause.Into != null)
			{
				joinClause.Into = TransformVariableDeclaration(joinClause.Into);
			}
			return joinClause;
		}

		public virtual IOrderClause TransformOrderClause(IOrderClause orderClause)
		{
			orderClause.Expression = TransformExpression(orderClause.Expression);
			return orderClause;
		}

		public virtual IExpression TransformLambdaExpression(ILambdaExpression lambdaExpression)
		{
			// Lambda parameters are variable declarations, not parameter declarations, so they go
			// through chc and TransformVariableDeclaration. The body is a single expression and
			// goes through TransformExpression.
			chc(lambdaExpression.Parameters);
			lambdaExpression.Body = TransformExpression(lambdaExpression.Body);
			return lambdaExpression;
		}

		public virtual IExpression TransformTypeReferenceExpression(ITypeReferenceExpression typeReferenceExpression)
		{
			// The referenced type is not passed to TransformType, unlike the type in a cast or
			// typeof, so an override of TransformTypeReference does not see types named here.
			return typeReferenceExpression;
		}

		public virtual IExpression TransformFieldReferenceExpression(IFieldReferenceExpression fieldReferenceExpression)
		{
			// Only the Target is rewritten. A static field reference has a null or type target,
			// and that target passes through the dispatcher.
			fieldReferenceExpression.Target = TransformExpression(fieldReferenceExpression.Target);
			return fieldReferenceExpression;
		}

		public virtual IExpression TransformArgumentReferenceExpression(IArgumentReferenceExpression argumentReferenceExpression)
		{
			// The argument reference is returned as is; the parameter it names is not passed to
			// any hook.
			return argumentReferenceExpression;
		}

		public virtual IExpression TransformArgumentListExpression(IArgumentListExpression argumentListExpression)
		{
			return argumentListExpression;
		}

		public virtual IExpression TransformVariableReferenceExpression(IVariableReferenceExpression variableReferenceExpression)
		{
			// The reference goes through TransformVariableReference, not
			// TransformVariableDeclaration, so the two hooks must be overridden together if both
			// sites need changing.
			variableReferenceExpression.Variable = TransformVariableReference(variableReferenceExpression.Variable);
			return variableReferenceExpression;
		}

		public virtual IExpression TransformPropertyIndexerExpression(IPropertyIndexerExpression propertyIndexerExpression)
		{
			// The indices are rewritten in place before the target. The target is cast back to
			// IPropertyReferenceExpression, so it must keep that kind.
			chb(propertyIndexerExpression.Indices);
			propertyIndexerExpression.Target = (IPropertyReferenceExpression)TransformExpression(propertyIndexerExpression.Target);
			return propertyIndexerExpression;
		}

		public virtual IExpression TransformDynamicPropertyIndexerExpression(IDynamicPropertyIndexerExpression dynamicPropertyIndexerExpression)
		{
			// Same as the static indexer, except that the target must come back as an
			// IDynamicPropertyReferenceExpression.
			chb(dynamicPropertyIndexerExpression.Indices);
			dynamicPropertyIndexerExpression.Target = (IDynamicPropertyReferenceExpression)TransformExpression(dynamicPropertyIndexerExpression.Target);
			return dynamicPropertyIndexerExpression;
		}

		public virtual IExpression TransformArrayIndexerExpression(IArrayIndexerExpression arrayIndexerExpression)
		{
			// The indices are visited first. The target may become any expression, since no cast
			// is applied.
			chb(arrayIndexerExpression.Indices);
			arrayIndexerExpression.Target = TransformExpression(arrayIndexerExpression.Target);
			return arrayIndexerExpression;
		}

		public virtual IExpression TransformMethodInvokeExpression(IMethodInvokeExpression methodInvokeExpression)
		{
			// The arguments are visited first, then the Method expression. When the Method is a
			// method reference expression, a call a.b(c) is visited as c, then the reference to b,
			// then a.
			chb(methodInvokeExpression.Arguments);
			methodInvokeExpression.Method = TransformExpression(methodInvokeExpression.Method);
			return methodInvokeExpression;
		}

		public virtual IExpression TransformMethodReferenceExpression(IMethodReferenceExpression methodReferenceExpression)
		{
			// Only the Target is rewritten. The referenced method is left in place, and
			// TransformMethodReference is not called.
			methodReferenceExpression.Target = TransformExpression(methodReferenceExpression.Target);
			return methodReferenceExpression;
		}

		public virtual IExpression TransformDynamicMethodReferenceExpression(IDynamicMethodReferenceExpression dynamicMethodReferenceExpression)
		{
			// Like TransformMethodReferenceExpression, only the Target of the dynamic reference is
			// transformed.
			dynamicMethodReferenceExpression.Target = TransformExpression(dynamicMethodReferenceExpression.Target);
			return dynamicMethodReferenceExpression;
		}

		public virtual IExpression TransformEventReferenceExpression(IEventReferenceExpression eventReferenceExpression)
		{
			// Only the event's owner expression is rewritten; the event itself stays as
			// referenced.
			eventReferenceExpression.Target = TransformExpression(eventReferenceExpression.Target);
			return eventReferenceExpression;
		}

		public virtual IExpression TransformDelegateInvokeExpression(IDelegateInvokeExpression delegateInvokeExpression)
		{
			// The arguments are visited before the delegate expression they are applied to.
			chb(delegateInvokeExpression.Arguments);
			delegateInvokeExpression.Target = TransformExpression(delegateInvokeExpression.Target);
			return delegateInvokeExpression;
		}

		public virtual IExpression TransformObjectCreateExpression(IObjectCreateExpression objectCreateExpression)
		{
			chb(objectCreateExpression.Arguments);
			// The initializer is optional. When set, it goes straight to TransformBlockExpression,
			// skipping TransformExpression's dispatch, and must come back as an IBlockExpression.
			if (objectCreateExpression.Initializer != null)
			{
				objectCreateExpression.Initializer = (IBlockExpression)TransformBlockExpression(objectCreateExpression.Initializer);
			}
			return objectCreateExpression;
		}

		public virtual IExpression TransformPropertyReferenceExpression(IPropertyReferenceExpression propertyReferenceExpression)
		{
			// Only the Target is rewritten. An override of TransformPropertyIndexerExpression
			// relies on this method returning a property reference.
			propertyReferenceExpression.Target = TransformExpression(propertyReferenceExpression.Target);
			return propertyReferenceExpression;
		}

		public virtual IExpression TransformDynamicPropertyReferenceExpression(IDynamicPropertyReferenceExpression dynamicPropertyReferenceExpression)
		{
			dynamicPropertyReferenceExpression.Target = TransformExpression(dynamicPropertyReferenceExpression.Target);
			return dynamicPropertyReferenceExpression;
		}

		public virtual IExpression TransformThisReferenceExpression(IThisReferenceExpression thisReferenceExpression)
		{
			return thisReferenceExpression;
		}

		public virtual IExpression TransformAddressOfExpression(IAddressOfExpression addressOfExpression)
		{
			// The operand is replaced in place. The address-of node itself is returned to its
			// parent.
			addressOfExpression.Expression = TransformExpression(addressOfExpression.Expression);
			return addressOfExpression;
		}

		public virtual IExpression TransformAddressReferenceExpression(IAddressReferenceExpression addressReferenceExpression)
		{
			addressReferenceExpression.Expression = TransformExpression(addressReferenceExpression.Expression);
			return addressReferenceExpression;
		}

		public virtual IExpression TransformAddressOutExpression(IAddressOutExpression addressOutExpression)
		{
			addressOutExpression.Expression = TransformExpression(addressOutExpression.Expression);
			return addressOutExpression;
		}

		public virtual IExpression TransformLiteralExpression(ILiteralExpression literalExpression)
		{
			return literalExpression;
		}

		public virtual IExpression TransformBinaryExpression(IBinaryExpression binaryExpression)
		{
			binaryExpression.Left = TransformExpression(binaryExpression.Left);
			binaryExpression.Right = TransformExpression(binaryExpression.Right);
			return binaryExpression;
		}

		public virtual IExpression TransformUnaryExpression(IUnaryExpression unaryExpression)
		{
			unaryExpression.Expression = TransformExpression(unaryExpression.Expression);
			return unaryExpression;
		}

		public virtual IExpression TransformVariableDeclarationExpression(IVariableDeclarationExpression variableDeclarationExpression)
		{
			variableDeclarationExpression.Variable = TransformVariableDeclaration(variableDeclarationExpression.Variable);
			return variableDeclarationExpression;
		}

		public virtual IExpression TransformBaseReferenceExpression(IBaseReferenceExpression baseReferenceExpression)
		{
			return baseReferenceExpression;
		}

		/// <summary>
		/// The dimensions are rewritten in place. The initializer is optional and must still be an
		/// IBlockExpression after it is transformed.
		/// </summary>
		public virtual IExpression TransformArrayCreateExpression(IArrayCreateExpression arrayCreateExpression)
		{
			// Type goes through TransformType, so a null type comes back null before the dimension
			// expressions are visited.
			arrayCreateExpression.Type = TransformType(arrayCreateExpression.Type);
			chb(arrayCreateExpression.Dimensions);
			if (arrayCreateExpression.Initializer != null)
			{
				arrayCreateExpression.Initializer = (IBlockExpression)TransformBlockExpression(arrayCreateExpression.Initializer);
			}
			return arrayCreateExpression;
		}

		public virtual IExpression TransformDelegateCreateExpression(IDelegateCreateExpression delegateCreateExpression)
		{
			// Only the Target instance expression is rewritten; the method the delegate binds to
			// is not visited.
			delegateCreateExpression.Target = TransformExpression(delegateCreateExpression.Target);
			return delegateCreateExpression;
		}

		public virtual IExpression TransformCastExpression(ICastExpression castExpression)
		{
			// The target type is transformed before the operand. The same order holds for the
			// try-cast and can-cast transforms below.
			castExpression.TargetType = TransformType(castExpression.TargetType);
			castExpression.Expression = TransformExpression(castExpression.Expression);
			return castExpression;
		}

		public virtual IExpression TransformTryCastExpression(ITryCastExpression tryCastExpression)
		{
			tryCastExpression.TargetType = TransformType(tryCastExpression.TargetType);
			tryCastExpression.Expression = TransformExpression(tryCastExpression.Expression);
			return tryCastExpression;
		}

		public virtual IExpression TransformCanCastExpression(ICanCastExpression canCastExpression)
		{
			canCastExpression.TargetType = TransformType(canCastExpression.TargetType);
			canCastExpression.Expression = TransformExpression(canCastExpression.Expression);
			return canCastExpression;
		}

		public virtual IExpression TransformConditionExpression(IConditionExpression conditionExpression)
		{
			// The condition, then the Then value, then the Else value are visited, each through
			// the full dispatcher.
			conditionExpression.Condition = TransformExpression(conditionExpression.Condition);
			conditionExpression.Then = TransformExpression(conditionExpression.Then);
			conditionExpression.Else = TransformExpression(conditionExpression.Else);
			return conditionExpression;
		}

		public virtual IExpression TransformNullCoalescingExpression(INullCoalescingExpression nullCoalescingExpression)
		{
			// Condition is visited before Expression, and both are replaced on the same node.
			nullCoalescingExpression.Condition = TransformExpression(nullCoalescingExpression.Condition);
			nullCoalescingExpression.Expression = TransformExpression(nullCoalescingExpression.Expression);
			return nullCoalescingExpression;
		}

		public virtual IExpression TransformTypeOfExpression(ITypeOfExpression typeOfExpression)
		{
			// The type goes through TransformType's dispatch, so a null type stays null and an
			// unknown type kind throws.
			typeOfExpression.Type = TransformType(typeOfExpression.Type);
			return typeOfExpression;
		}

		public virtual IExpression TransformSizeOfExpression(ISizeOfExpression sizeOfExpression)
		{
			sizeOfExpression.Type = TransformType(sizeOfExpression.Type);
			return sizeOfExpression;
		}

		public virtual IExpression TransformFieldOfExpression(IFieldOfExpression fieldOfExpression)
		{
			// The field or method named here is not passed to TransformFieldReference or
			// TransformMethodReference.
			return fieldOfExpression;
		}

		public virtual IExpression TransformMethodOfExpression(IMethodOfExpression methodOfExpression)
		{
			return methodOfExpression;
		}

		public virtual IExpression TransformAddressDereferenceExpression(IAddressDereferenceExpression addressDereferenceExpression)
		{
			addressDereferenceExpression.Expression = TransformExpression(addressDereferenceExpression.Expression);
			return addressDereferenceExpression;
		}

		public virtual IExpression TransformBlockExpression(IBlockExpression blockExpression)
		{
			// Reached through TransformExpression and directly from the object-create and
			// array-create initializers. Each element is replaced in place through chb.
			chb(blockExpression.Expressions);
			return blockExpression;
		}

		public virtual IExpression TransformMemberInitializerExpression(IMemberInitializerExpression memberInitializerExpression)
		{
			// Only the assigned Value is rewritten; the member being set is left as it is.
			memberInitializerExpression.Value = TransformExpression(memberInitializerExpression.Value);
			return memberInitializerExpression;
		}

		public virtual IExpression TransformGenericDefaultExpression(IGenericDefaultExpression genericDefaultExpression)
		{
			return genericDefaultExpression;
		}

		public virtual IExpression TransformStackAllocateExpression(IStackAllocateExpression stackAllocateExpression)
		{
			// The element type is visited before the count expression.
			stackAllocateExpression.Type = TransformType(stackAllocateExpression.Type);
			stackAllocateExpression.Expression = TransformExpression(stackAllocateExpression.Expression);
			return stackAllocateExpression;
		}

		public virtual IExpression TransformSnippetExpression(ISnippetExpression snippetExpression)
		{
			// A snippet is returned as is; nothing inside it is visited.
			return snippetExpression;
		}

		public virtual IExpression TransformTypedReferenceCreateExpression(ITypedReferenceCreateExpression typedReferenceCreateExpression)
		{
			// Only the operand is rewritten. The same holds for the two typed-reference transforms
			// below, and the value-of form also visits its TargetType first.
			typedReferenceCreateExpression.Expression = TransformExpression(typedReferenceCreateExpression.Expression);
			return typedReferenceCreateExpression;
		}

		public virtual IExpression TransformTypeOfTypedReferenceExpression(ITypeOfTypedReferenceExpression typeOfTypedReferenceExpression)
		{
			typeOfTypedReferenceExpression.Expression = TransformExpression(typeOfTypedReferenceExpression.Expression);
			return typeOfTypedReferenceExpression;
		}

		public virtual IExpression TransformValueOfTypedReferenceExpression(IValueOfTypedReferenceExpression valueOfTypedReferenceExpression)
		{
			valueOfTypedReferenceExpression.TargetType = TransformType(valueOfTypedReferenceExpression.TargetType);
			valueOfTypedReferenceExpression.Expression = TransformExpression(valueOfTypedReferenceExpression.Expression);
			return valueOfTypedReferenceExpression;
		}

		public virtual IExpression TransformDynamicBinaryExpression(IDynamicBinaryExpression dynamicBinaryExpression)
		{
			// Left before Right, the same order as TransformBinaryExpression.
			dynamicBinaryExpression.Left = TransformExpression(dynamicBinaryExpression.Left);
			dynamicBinaryExpression.Right = TransformExpression(dynamicBinaryExpression.Right);
			return dynamicBinaryExpression;
		}

		public virtual IExpression TransformDynamicUnaryExpression(IDynamicUnaryExpression dynamicUnaryExpression)
		{
			dynamicUnaryExpression.Expression = TransformExpression(dynamicUnaryExpression.Expression);
			return dynamicUnaryExpression;
		}

		public virtual IAssemblyReferenceCollection TransformAssemblyReferenceCollection(IAssemblyReferenceCollection collection)
		{
			// Builds a fresh array of the same length and fills it slot by slot, leaving the input
			// collection untouched. The checked cast to uint turns a negative Count into
			// OverflowException instead of a wrapped size. For three references, the result holds
			// the three objects TransformAssemblyReference returned, which in the base class are
			// the same three objects.
			IAssemblyReference[] array = new IAssemblyReference[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformAssemblyReference(collection[index]);
				index++;
			}
			// The elements themselves are not copied. The new collection shares nodes with the
			// input unless the element hook returns new ones.
			IAssemblyReferenceCollection iAssemblyReferenceCollection = new AssemblyReferenceCollection();
			iAssemblyReferenceCollection.AddRange(array);
			return iAssemblyReferenceCollection;
		}

		public virtual IModuleReferenceCollection TransformModuleReferenceCollection(IModuleReferenceCollection collection)
		{
			// Same pattern as the assembly reference collection, with TransformModuleReference as
			// the element hook.
			IModuleReference[] array = new IModuleReference[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformModuleReference(collection[index]);
				index++;
			}
			IModuleReferenceCollection iModuleReferenceCollection = new ModuleReferenceCollection();
			iModuleReferenceCollection.AddRange(array);
			return iModuleReferenceCollection;
		}

		public virtual IResourceCollection TransformResourceCollection(IResourceCollection collection)
		{
			// An unsupported resource kind throws from TransformResource partway through the loop,
			// and no collection is returned.
			IResource[] array = new IResource[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformResource(collection[index]);
				index++;
			}
			IResourceCollection iResourceCollection = new ResourceCollection();
			iResourceCollection.AddRange(array);
			return iResourceCollection;
		}

		public virtual ITypeDeclarationCollection TransformTypeDeclarationCollection(ITypeDeclarationCollection collection)
		{
			// Each type declaration is rewritten in place through TransformTypeDeclaration, nested
			// collections included, before it is stored in the new collection. The input's types
			// are therefore changed even though the input collection itself is not.
			ITypeDeclaration[] array = new ITypeDeclaration[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformTypeDeclaration(collection[index]);
				index++;
			}
			ITypeDeclarationCollection iTypeDeclarationCollection = new TypeDeclarationCollection();
			iTypeDeclarationCollection.AddRange(array);
			return iTypeDeclarationCollection;
		}

		public virtual ITypeCollection TransformTypeCollection(ITypeCollection collection)
		{
			// Null entries are allowed here because TransformType returns null for null.
			IType[] array = new IType[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformType(collection[index]);
				index++;
			}
			ITypeCollection iTypeCollection = new TypeCollection();
			iTypeCollection.AddRange(array);
			return iTypeCollection;
		}

		public virtual ITypeReferenceCollection TransformTypeReferenceCollection(ITypeReferenceCollection collection)
		{
			// The elements go to TransformTypeReference directly, not through TransformType's
			// dispatch.
			ITypeReference[] array = new ITypeReference[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformTypeReference(collection[index]);
				index++;
			}
			ITypeReferenceCollection iTypeReferenceCollection = new TypeReferenceCollection();
			iTypeReferenceCollection.AddRange(array);
			return iTypeReferenceCollection;
		}

		public virtual IFieldDeclarationCollection TransformFieldDeclarationCollection(IFieldDeclarationCollection collection)
		{
			IFieldDeclaration[] array = new IFieldDeclaration[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformFieldDeclaration(collection[index]);
				index++;
			}
			IFieldDeclarationCollection iFieldDeclarationCollection = new FieldDeclarationCollection();
			iFieldDeclarationCollection.AddRange(array);
			return iFieldDeclarationCollection;
		}

		public virtual IMethodDeclarationCollection TransformMethodDeclarationCollection(IMethodDeclarationCollection collection)
		{
			// Every method is rewritten in place, body included, before it is stored in the new
			// collection.
			IMethodDeclaration[] array = new IMethodDeclaration[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformMethodDeclaration(collection[index]);
				index++;
			}
			IMethodDeclarationCollection iMethodDeclarationCollection = new MethodDeclarationCollection();
			iMethodDeclarationCollection.AddRange(array);
			return iMethodDeclarationCollection;
		}

		public virtual IPropertyDeclarationCollection TransformPropertyDeclarationCollection(IPropertyDeclarationCollection collection)
		{
			IPropertyDeclaration[] array = new IPropertyDeclaration[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformPropertyDeclaration(collection[index]);
				index++;
			}
			IPropertyDeclarationCollection iPropertyDeclarationCollection = new PropertyDeclarationCollection();
			iPropertyDeclarationCollection.AddRange(array);
			return iPropertyDeclarationCollection;
		}

		public virtual IEventDeclarationCollection TransformEventDeclarationCollection(IEventDeclarationCollection collection)
		{
			IEventDeclaration[] array = new IEventDeclaration[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformEventDeclaration(collection[index]);
				index++;
			}
			IEventDeclarationCollection iEventDeclarationCollection = new EventDeclarationCollection();
			iEventDeclarationCollection.AddRange(array);
			return iEventDeclarationCollection;
		}

		public virtual ICustomAttributeCollection TransformCustomAttributeCollection(ICustomAttributeCollection collection)
		{
			// Each attribute's arguments are rewritten in place on the attribute object while the
			// new collection is being filled.
			ICustomAttribute[] array = new ICustomAttribute[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformCustomAttribute(collection[index]);
				index++;
			}
			ICustomAttributeCollection iCustomAttributeCollection = new CustomAttributeCollection();
			iCustomAttributeCollection.AddRange(array);
			return iCustomAttributeCollection;
		}

		public virtual IParameterDeclarationCollection TransformParameterDeclarationCollection(IParameterDeclarationCollection collection)
		{
			// The element hook only rewrites each parameter's attributes, so the new collection
			// holds the same parameter objects.
			IParameterDeclaration[] array = new IParameterDeclaration[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformParameterDeclaration(collection[index]);
				index++;
			}
			IParameterDeclarationCollection iParameterDeclarationCollection = new ParameterDeclarationCollection();
			iParameterDeclarationCollection.AddRange(array);
			return iParameterDeclarationCollection;
		}

		public virtual IMethodReferenceCollection TransformMethodReferenceCollection(IMethodReferenceCollection collection)
		{
			IMethodReference[] array = new IMethodReference[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformMethodReference(collection[index]);
				index++;
			}
			IMethodReferenceCollection iMethodReferenceCollection = new MethodReferenceCollection();
			iMethodReferenceCollection.AddRange(array);
			return iMethodReferenceCollection;
		}

		public virtual IStatementCollection TransformStatementCollection(IStatementCollection collection)
		{
			// Count is read once before the loop here, whereas the other collection transforms
			// read it on each pass. Entries can come back null from TransformStatement, for
			// example an expression statement whose expression is dropped, and those nulls are
			// passed to AddRange.
			int count = ((ICollection)collection).Count;
			IStatement[] array = new IStatement[checked((uint)count)];
			int index = 0;
			while (index < count)
			{
				array[index] = TransformStatement(collection[index]);
				index++;
			}
			IStatementCollection iStatementCollection = new StatementCollection();
			iStatementCollection.AddRange(array);
			return iStatementCollection;
		}

		public virtual IExpressionCollection TransformExpressionCollection(IExpressionCollection collection)
		{
			// Each element goes through the full expression dispatcher, so null entries stay null
			// and an unlisted kind throws.
			IExpression[] array = new IExpression[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformExpression(collection[index]);
				index++;
			}
			IExpressionCollection iExpressionCollection = new ExpressionCollection();
			iExpressionCollection.AddRange(array);
			return iExpressionCollection;
		}

		public virtual ICatchClauseCollection TransformCatchClauseCollection(ICatchClauseCollection collection)
		{
			// Each catch clause is rewritten in place by TransformCatchClause before it is stored
			// in the new collection.
			ICatchClause[] array = new ICatchClause[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformCatchClause(collection[index]);
				index++;
			}
			ICatchClauseCollection iCatchClauseCollection = new CatchClauseCollection();
			iCatchClauseCollection.AddRange(array);
			return iCatchClauseCollection;
		}

		public virtual ISwitchCaseCollection TransformSwitchCaseCollection(ISwitchCaseCollection collection)
		{
			// Mirrors the in-place loop in TransformSwitchStatement, but leaves the input
			// collection alone.
			ISwitchCase[] array = new ISwitchCase[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformSwitchCase(collection[index]);
				index++;
			}
			ISwitchCaseCollection iSwitchCaseCollection = new SwitchCaseCollection();
			iSwitchCaseCollection.AddRange(array);
			return iSwitchCaseCollection;
		}

		public virtual IQueryClauseCollection TransformQueryClauseCollection(IQueryClauseCollection collection)
		{
			// Every entry must be non-null, as TransformQueryClause has no null check.
			IQueryClause[] array = new IQueryClause[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformQueryClause(collection[index]);
				index++;
			}
			IQueryClauseCollection iQueryClauseCollection = new QueryClauseCollection();
			iQueryClauseCollection.AddRange(array);
			return iQueryClauseCollection;
		}

		public virtual IArrayDimensionCollection TransformArrayDimensionCollection(IArrayDimensionCollection collection)
		{
			// Uses TransformArrayDimension, the hook that array-create dimensions do not go
			// through.
			IArrayDimension[] array = new IArrayDimension[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformArrayDimension(collection[index]);
				index++;
			}
			IArrayDimensionCollection iArrayDimensionCollection = new ArrayDimensionCollection();
			iArrayDimensionCollection.AddRange(array);
			return iArrayDimensionCollection;
		}

		public virtual IUnmanagedResourceCollection TransformUnmanagedResourceCollection(IUnmanagedResourceCollection collection)
		{
			// The new collection holds whatever TransformUnmanagedResource returns for each
			// element, in the same order.
			IUnmanagedResource[] array = new IUnmanagedResource[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformUnmanagedResource(collection[index]);
				index++;
			}
			IUnmanagedResourceCollection iUnmanagedResourceCollection = new UnmanagedResourceCollection();
			iUnmanagedResourceCollection.AddRange(array);
			return iUnmanagedResourceCollection;
		}

		public virtual IInstructionCollection TransformInstructionCollection(IInstructionCollection collection)
		{
			// The same instruction hook that chi uses, but the result goes into a new collection
			// instead of back into the body.
			IInstruction[] array = new IInstruction[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformInstruction(collection[index]);
				index++;
			}
			IInstructionCollection iInstructionCollection = new InstructionCollection();
			iInstructionCollection.AddRange(array);
			return iInstructionCollection;
		}

		public virtual IExceptionHandlerCollection TransformExceptionHandlerCollection(IExceptionHandlerCollection collection)
		{
			// Handlers are passed to TransformExceptionHandler in collection order.
			IExceptionHandler[] array = new IExceptionHandler[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformExceptionHandler(collection[index]);
				index++;
			}
			IExceptionHandlerCollection iExceptionHandlerCollection = new ExceptionHandlerCollection();
			iExceptionHandlerCollection.AddRange(array);
			return iExceptionHandlerCollection;
		}

		public virtual IVariableDeclarationCollection TransformVariableDeclarationCollection(IVariableDeclarationCollection collection)
		{
			// The elements go through TransformVariableDeclaration; a replacement declaration
			// lands only in the new collection.
			IVariableDeclaration[] array = new IVariableDeclaration[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = TransformVariableDeclaration(collection[index]);
				index++;
			}
			IVariableDeclarationCollection iVariableDeclarationCollection = new VariableDeclarationCollection();
			iVariableDeclarationCollection.AddRange(array);
			return iVariableDeclarationCollection;
		}

		private void TransformModules(IModuleCollection modules)
		{
			// Writes each result back into the same slot of the caller's collection, so the owner
			// node keeps its collection object and only its entries may change. Count is read
			// again on every pass.
			int index = 0;
			while (index < ((ICollection)modules).Count)
			{
				modules[index] = TransformModule(modules[index]);
				index++;
			}
		}

		private void TransformTypeDeclarations(ITypeDeclarationCollection typeDeclarations)
		{
			// Used for a module's types and a type's nested types, so this loop and
			// TransformTypeDeclaration call each other until a type has no nested types.
			int index = 0;
			while (index < ((ICollection)typeDeclarations).Count)
			{
				typeDeclarations[index] = TransformTypeDeclaration(typeDeclarations[index]);
				index++;
			}
		}

		private void TransformFieldDeclarations(IFieldDeclarationCollection fieldDeclarations)
		{
			// In the base class, only the attributes of each field change inside this loop.
			int index = 0;
			while (index < ((ICollection)fieldDeclarations).Count)
			{
				fieldDeclarations[index] = TransformFieldDeclaration(fieldDeclarations[index]);
				index++;
			}
		}

		private void TransformMethodDeclarations(IMethodDeclarationCollection methodDeclarations)
		{
			// Each method's whole body walk happens inside this loop, so the methods of a type are
			// finished one at a time in collection order.
			int index = 0;
			while (index < ((ICollection)methodDeclarations).Count)
			{
				methodDeclarations[index] = TransformMethodDeclaration(methodDeclarations[index]);
				index++;
			}
		}

		private void TransformPropertyDeclarations(IPropertyDeclarationCollection propertyDeclarations)
		{
			int index = 0;
			while (index < ((ICollection)propertyDeclarations).Count)
			{
				propertyDeclarations[index] = TransformPropertyDeclaration(propertyDeclarations[index]);
				index++;
			}
		}

		private void TransformEventDeclarations(IEventDeclarationCollection eventDeclarations)
		{
			int index = 0;
			while (index < ((ICollection)eventDeclarations).Count)
			{
				eventDeclarations[index] = TransformEventDeclaration(eventDeclarations[index]);
				index++;
			}
		}

		private void TransformCustomAttributes(ICustomAttributeCollection customAttributes)
		{
			// Called for assemblies, modules, types, members, parameters and return types. An
			// empty attribute collection makes the loop do nothing.
			int index = 0;
			while (index < ((ICollection)customAttributes).Count)
			{
				customAttributes[index] = TransformCustomAttribute(customAttributes[index]);
				index++;
			}
		}

		private void TransformParameterDeclarations(IParameterDeclarationCollection parameterDeclarations)
		{
			// Used for method and anonymous method parameters; lambda parameters go through chc
			// instead.
			int index = 0;
			while (index < ((ICollection)parameterDeclarations).Count)
			{
				parameterDeclarations[index] = TransformParameterDeclaration(parameterDeclarations[index]);
				index++;
			}
		}

		/// <summary>
		/// The in-place helpers below rewrite a node's own collection slot by slot, like
		/// TransformFieldDeclarations above. A null result stays in its slot.
		/// </summary>
		private void cha(IStatementCollection statements)
		{
			// Used by TransformBlockStatement, so every nested block in a method body is rewritten
			// through this loop.
			int index = 0;
			while (index < ((ICollection)statements).Count)
			{
				statements[index] = TransformStatement(statements[index]);
				index++;
			}
		}

		private void chb(IExpressionCollection expressions)
		{
			// The shared loop for expression lists: call and constructor arguments, indices, array
			// dimensions, attribute arguments and block expression elements.
			int index = 0;
			while (index < ((ICollection)expressions).Count)
			{
				expressions[index] = TransformExpression(expressions[index]);
				index++;
			}
		}

		private void chc(IVariableDeclarationCollection variableDeclarations)
		{
			// Used for IL body locals and for lambda parameters.
			int index = 0;
			while (index < ((ICollection)variableDeclarations).Count)
			{
				variableDeclarations[index] = TransformVariableDeclaration(variableDeclarations[index]);
				index++;
			}
		}

		private void chd(ICatchClauseCollection catchClauses)
		{
			// Used for the catch clauses of a try statement, between its Try and Finally blocks.
			int index = 0;
			while (index < ((ICollection)catchClauses).Count)
			{
				catchClauses[index] = TransformCatchClause(catchClauses[index]);
				index++;
			}
		}

		private void chf(IQueryClauseCollection queryClauses)
		{
			// Used for the clauses of a query body, after its operation has been transformed.
			int index = 0;
			while (index < ((ICollection)queryClauses).Count)
			{
				queryClauses[index] = TransformQueryClause(queryClauses[index]);
				index++;
			}
		}

		private void chi(IInstructionCollection instructions)
		{
			// Used only for an IL method body's instruction list.
			int index = 0;
			while (index < ((ICollection)instructions).Count)
			{
				instructions[index] = TransformInstruction(instructions[index]);
				index++;
			}
		}

		private void chj(IExceptionHandlerCollection exceptionHandlers)
		{
			// Runs after chi in TransformMethodBody, for the body's exception handlers.
			int index = 0;
			while (index < ((ICollection)exceptionHandlers).Count)
			{
				exceptionHandlers[index] = TransformExceptionHandler(exceptionHandlers[index]);
				index++;
			}
		}

		public CodeModelTransformer()
		{
		}
	}
}
