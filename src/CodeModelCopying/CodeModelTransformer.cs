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
		public virtual IFieldDeclaration TransformFieldDeclaration(IFieldDeclaration fieldDeclaration)
		{
			TransformCustomAttributes(((ICustomAttributeProvider)fieldDeclaration).Attributes);
			return fieldDeclaration;
		}

		public virtual IFieldReference TransformFieldReference(IFieldReference fieldReference)
		{
			return fieldReference;
		}

		public virtual IPropertyDeclaration TransformPropertyDeclaration(IPropertyDeclaration propertyDeclaration)
		{
			TransformCustomAttributes(((ICustomAttributeProvider)propertyDeclaration).Attributes);
			return propertyDeclaration;
		}

		public virtual IPropertyReference TransformPropertyReference(IPropertyReference propertyReference)
		{
			return propertyReference;
		}

		public virtual IEventDeclaration TransformEventDeclaration(IEventDeclaration eventDeclaration)
		{
			TransformCustomAttributes(((ICustomAttributeProvider)eventDeclaration).Attributes);
			return eventDeclaration;
		}

		public virtual IEventReference TransformEventReference(IEventReference eventReference)
		{
			return eventReference;
		}

		public virtual IMethodReturnType TransformMethodReturnType(IMethodReturnType returnType)
		{
			TransformCustomAttributes(returnType.Attributes);
			return returnType;
		}

		public virtual IParameterDeclaration TransformParameterDeclaration(IParameterDeclaration parameterDeclaration)
		{
			TransformCustomAttributes(parameterDeclaration.Attributes);
			return parameterDeclaration;
		}

		/// <summary>
		/// Visits the locals, instructions and exception handlers in that order. Each helper's
		/// result is not assigned back, so these collections are handled through their own
		/// references.
		/// </summary>
		public virtual IMethodBody TransformMethodBody(IMethodBody methodBody)
		{
			chh(methodBody.LocalVariables);
			chi(methodBody.Instructions);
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

		/// <summary>
		/// Only embedded and file resources are supported. Any other resource kind throws
		/// NotSupportedException naming its runtime class.
		/// </summary>
		public virtual IResource TransformResource(IResource resource)
		{
			if ((object)resource is IEmbeddedResource)
			{
				return TransformEmbeddedResource((object)resource as IEmbeddedResource);
			}
			if ((object)resource is IFileResource)
			{
				return TransformFileResource((object)resource as IFileResource);
			}
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			string format = b.StringTable.adu(43666);
			object[] args = new object[1];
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
			return unmanagedResource;
		}

		/// <summary>
		/// Dispatches on the runtime type of a type node. Null comes back as null, so optional
		/// types such as a missing delegate type pass through. The first matching interface wins,
		/// so a node that implements more than one of them goes to the earliest branch. Any kind
		/// not listed throws NotSupportedException naming the runtime class, so a new type kind
		/// needs its own branch here.
		/// </summary>
		public virtual IType TransformType(IType type)
		{
			ITypeReference iTypeReference = default(ITypeReference);
			IArrayType iArrayType = default(IArrayType);
			IPointerType iPointerType = default(IPointerType);
			IReferenceType iReferenceType = default(IReferenceType);
			IOptionalModifier iOptionalModifier = default(IOptionalModifier);
			IRequiredModifier iRequiredModifier = default(IRequiredModifier);
			IFunctionPointer iFunctionPointer = default(IFunctionPointer);
			IGenericParameter iGenericParameter = default(IGenericParameter);
			IGenericArgument iGenericArgument = default(IGenericArgument);
			if (type == null)
			{
				return null;
			}
			iTypeReference = type as ITypeReference;
			if (iTypeReference != null)
			{
				return __n70f5565e967f8d3f021c3f7a(iTypeReference);
			}
			iArrayType = type as IArrayType;
			if (iArrayType != null)
			{
				return __n49bb50716bc1127d4b0c6633(iArrayType);
			}
			iPointerType = type as IPointerType;
			if (iPointerType != null)
			{
				return __n7779d048ffe8696172f4a6bb(iPointerType);
			}
			iReferenceType = type as IReferenceType;
			if (iReferenceType != null)
			{
				return __ncd3e99fc1b3b63c8e5ff5852(iReferenceType);
			}
			iOptionalModifier = type as IOptionalModifier;
			if (iOptionalModifier != null)
			{
				return __n08c36e6126693925b616885f(iOptionalModifier);
			}
			iRequiredModifier = type as IRequiredModifier;
			if (iRequiredModifier != null)
			{
				return __nf4292b0ff934be441e90fe52(iRequiredModifier);
			}
			iFunctionPointer = type as IFunctionPointer;
			if (iFunctionPointer != null)
			{
				return __nccc0a97d92e91b6b4f310ad9(iFunctionPointer);
			}
			iGenericParameter = type as IGenericParameter;
			if (iGenericParameter != null)
			{
				return __n8ad8c2154eddeaf2e4606c8c(iGenericParameter);
			}
			iGenericArgument = type as IGenericArgument;
			if (iGenericArgument != null)
			{
				return __n1501c8ec883466da4657fef0(iGenericArgument);
			}
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			string format = b.StringTable.adu(32157);
			object[] args = new object[1];
			args[0] = ((MemberInfo)((object)type).GetType()).Name;
			throw new NotSupportedException(string.Format(invariantCulture, format, args));
		}

		public virtual ICustomAttribute TransformCustomAttribute(ICustomAttribute customAttribute)
		{
			chb(customAttribute.Arguments);
			return customAttribute;
		}

		/// <summary>
		/// Dispatches a statement to the handler for its kind. Null yields null, which lets callers
		/// pass optional parts such as a missing Else, Finally or Fault block straight through. The
		/// order of the checks decides which handler a node implementing several interfaces
		/// reaches. An unlisted statement kind throws NotSupportedException with the runtime class
		/// name.
		/// </summary>
		public virtual IStatement TransformStatement(IStatement statement)
		{
			if (statement == null)
			{
				return null;
			}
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
				return __n276ae9cc807c71e62d1e53ca((object)statement as ILabeledStatement);
			}
			if ((object)statement is IGotoStatement)
			{
				return __n60ecce6475cb5770c8291d3a((object)statement as IGotoStatement);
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
				return __nb6cd680fa4be24db3c4f88f0((object)statement as IDoStatement);
			}
			if ((object)statement is ITryCatchFinallyStatement)
			{
				return TransformTryCatchFinallyStatement((object)statement as ITryCatchFinallyStatement);
			}
			if ((object)statement is IThrowExceptionStatement)
			{
				return __n2c08da9ae0816cc4fb2e9954((object)statement as IThrowExceptionStatement);
			}
			if ((object)statement is IAttachEventStatement)
			{
				return __n8d0a706d303f028a8202f535((object)statement as IAttachEventStatement);
			}
			if ((object)statement is IRemoveEventStatement)
			{
				return __n93781415ddbc4e954a43c83a((object)statement as IRemoveEventStatement);
			}
			if ((object)statement is ISwitchStatement)
			{
				return __nb23d39f19fa5885dcce0deeb((object)statement as ISwitchStatement);
			}
			if ((object)statement is IBreakStatement)
			{
				return __n0ec6b81855838649e6c86452((object)statement as IBreakStatement);
			}
			if ((object)statement is IContinueStatement)
			{
				return __n073fe5d46e8bbc2d1353282c((object)statement as IContinueStatement);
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
				return __nbba30c22fdc8d1025c41ce34((object)statement as IMemoryCopyStatement);
			}
			if ((object)statement is IMemoryInitializeStatement)
			{
				return __n9378aaac7a89a7d8a7855c3c((object)statement as IMemoryInitializeStatement);
			}
			if ((object)statement is IDebugBreakStatement)
			{
				return __n89d874477371dc5c7977a022((object)statement as IDebugBreakStatement);
			}
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			string format = b.StringTable.adu(31507);
			object[] args = new object[1];
			// Only the runtime class name goes into the message, so the exception text stays the
			// same whatever the node's contents.
			args[0] = ((MemberInfo)statement.GetType()).Name;
			throw new NotSupportedException(string.Format(invariantCulture, format, args));
		}

		public virtual IStatement TransformBlockStatement(IBlockStatement blockStatement)
		{
			cha(blockStatement.Statements);
			return blockStatement;
		}

		public virtual IStatement TransformCommentStatement(ICommentStatement commentStatement)
		{
			return commentStatement;
		}

		public virtual IStatement TransformMethodReturnStatement(IMethodReturnStatement returnStatement)
		{
			returnStatement.Expression = __n9f4d6a857d4d2cf7e6488582(returnStatement.Expression);
			return returnStatement;
		}

		public virtual IStatement TransformConditionStatement(IConditionStatement conditionStatement)
		{
			conditionStatement.Condition = __n9f4d6a857d4d2cf7e6488582(conditionStatement.Condition);
			// Then and Else go through the general statement dispatcher and are cast back to
			// IBlockStatement. An override that returns a statement which is not a block makes
			// this cast throw InvalidCastException. A null Else passes through as null.
			conditionStatement.Then = (IBlockStatement)TransformStatement(conditionStatement.Then);
			conditionStatement.Else = (IBlockStatement)TransformStatement(conditionStatement.Else);
			return conditionStatement;
		}

		/// <summary>
		/// The steps run in source order: Try, then the catch clauses, then Finally, then Fault.
		/// Finally and Fault may be null, and null comes back unchanged.
		/// </summary>
		public virtual IStatement TransformTryCatchFinallyStatement(ITryCatchFinallyStatement tryStatement)
		{
			tryStatement.Try = (IBlockStatement)TransformStatement(tryStatement.Try);
			chd(tryStatement.CatchClauses);
			tryStatement.Finally = (IBlockStatement)TransformStatement(tryStatement.Finally);
			tryStatement.Fault = (IBlockStatement)TransformStatement(tryStatement.Fault);
			return tryStatement;
		}

		public virtual IExpression TransformAssignExpression(IAssignExpression assignExpression)
		{
			assignExpression.Target = __n9f4d6a857d4d2cf7e6488582(assignExpression.Target);
			assignExpression.Expression = __n9f4d6a857d4d2cf7e6488582(assignExpression.Expression);
			return assignExpression;
		}

		/// <summary>
		/// A subclass may drop a statement by having its expression transform return null. In that
		/// case this returns null instead of an empty expression statement, and the caller must
		/// allow null entries.
		/// </summary>
		public virtual IStatement TransformExpressionStatement(IExpressionStatement expressionStatement)
		{
			expressionStatement.Expression = __n9f4d6a857d4d2cf7e6488582(expressionStatement.Expression);
			// The check runs after the assignment, so it looks at the transformed expression, not
			// the original one.
			if (expressionStatement.Expression == null)
			{
				return null;
			}
			return expressionStatement;
		}

		/// <summary>
		/// The initializer and increment can be any statement, so they are not cast. The body must
		/// still come back as a block.
		/// </summary>
		public virtual IStatement TransformForStatement(IForStatement forStatement)
		{
			forStatement.Initializer = TransformStatement(forStatement.Initializer);
			forStatement.Condition = __n9f4d6a857d4d2cf7e6488582(forStatement.Condition);
			forStatement.Increment = TransformStatement(forStatement.Increment);
			forStatement.Body = (IBlockStatement)TransformStatement(forStatement.Body);
			return forStatement;
		}

		public virtual IStatement TransformForEachStatement(IForEachStatement forEachStatement)
		{
			forEachStatement.Variable = __ndda2d2460985087f05bc081f(forEachStatement.Variable);
			forEachStatement.Expression = __n9f4d6a857d4d2cf7e6488582(forEachStatement.Expression);
			forEachStatement.Body = (IBlockStatement)TransformStatement(forEachStatement.Body);
			return forEachStatement;
		}

		public virtual IStatement TransformUsingStatement(IUsingStatement usingStatement)
		{
			usingStatement.Expression = __n9f4d6a857d4d2cf7e6488582(usingStatement.Expression);
			usingStatement.Body = (IBlockStatement)TransformStatement(usingStatement.Body);
			return usingStatement;
		}

		public virtual IStatement TransformFixedStatement(IFixedStatement fixedStatement)
		{
			fixedStatement.Variable = __ndda2d2460985087f05bc081f(fixedStatement.Variable);
			fixedStatement.Expression = __n9f4d6a857d4d2cf7e6488582(fixedStatement.Expression);
			fixedStatement.Body = (IBlockStatement)TransformStatement(fixedStatement.Body);
			return fixedStatement;
		}

		public virtual IStatement TransformLockStatement(ILockStatement lockStatement)
		{
			lockStatement.Expression = __n9f4d6a857d4d2cf7e6488582(lockStatement.Expression);
			lockStatement.Body = (IBlockStatement)TransformStatement(lockStatement.Body);
			return lockStatement;
		}

		public virtual IStatement TransformWhileStatement(IWhileStatement whileStatement)
		{
			whileStatement.Condition = __n9f4d6a857d4d2cf7e6488582(whileStatement.Condition);
			whileStatement.Body = (IBlockStatement)TransformStatement(whileStatement.Body);
			return whileStatement;
		}

		/// <summary>
		/// The delegate type, body and return type are reassigned. The parameters are rewritten in
		/// place in their own collection.
		/// </summary>
		public virtual IExpression TransformAnonymousMethodExpression(IAnonymousMethodExpression anonymousMethod)
		{
			anonymousMethod.DelegateType = TransformType(anonymousMethod.DelegateType);
			anonymousMethod.Body = (IBlockStatement)TransformStatement(anonymousMethod.Body);
			anonymousMethod.ReturnType = TransformMethodReturnType(anonymousMethod.ReturnType);
			TransformParameterDeclarations(anonymousMethod.Parameters);
			return anonymousMethod;
		}

		public virtual IExpression TransformQueryExpression(IQueryExpression queryExpression)
		{
			queryExpression.From = TransformFromClause(queryExpression.From);
			queryExpression.Body = TransformQueryBody(queryExpression.Body);
			return queryExpression;
		}

		/// <summary>
		/// The continuation is optional, and it is transformed only when it is present. A
		/// continuation's body calls back into this method, so chained continuations are followed
		/// recursively.
		/// </summary>
		public virtual IQueryBody TransformQueryBody(IQueryBody queryBody)
		{
			queryBody.Operation = TransformQueryOperation(queryBody.Operation);
			chf(queryBody.Clauses);
			if (queryBody.Continuation != null)
			{
				queryBody.Continuation = TransformQueryContinuation(queryBody.Continuation);
			}
			return queryBody;
		}

		/// <summary>
		/// Handles where, let, from, join and order clauses only. Any other kind throws
		/// NotSupportedException.
		/// </summary>
		public virtual IQueryClause TransformQueryClause(IQueryClause queryClause)
		{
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
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			string format = b.StringTable.adu(32227);
			object[] args = new object[1];
			args[0] = ((MemberInfo)queryClause.GetType()).Name;
			throw new NotSupportedException(string.Format(invariantCulture, format, args));
		}

		/// <summary>
		/// Only select and group operations are supported. Unlike types and statements, a null
		/// operation is not passed through: it matches no branch and throws.
		/// </summary>
		public virtual IQueryOperation TransformQueryOperation(IQueryOperation queryOperation)
		{
			if ((object)queryOperation is ISelectOperation)
			{
				return TransformSelectOperation((object)queryOperation as ISelectOperation);
			}
			if ((object)queryOperation is IGroupOperation)
			{
				return TransformGroupOperation((object)queryOperation as IGroupOperation);
			}
			CultureInfo invariantCulture = CultureInfo.InvariantCulture;
			string format = b.StringTable.adu(32272);
			object[] args = new object[1];
			args[0] = ((MemberInfo)queryOperation.GetType()).Name;
			throw new NotSupportedException(string.Format(invariantCulture, format, args));
		}

		public virtual IQueryContinuation TransformQueryContinuation(IQueryContinuation continuation)
		{
			continuation.Variable = __ndda2d2460985087f05bc081f(continuation.Variable);
			continuation.Body = TransformQueryBody(continuation.Body);
			return continuation;
		}

		public virtual ISelectOperation TransformSelectOperation(ISelectOperation selectOperation)
		{
			selectOperation.Expression = __n9f4d6a857d4d2cf7e6488582(selectOperation.Expression);
			return selectOperation;
		}

		public virtual IGroupOperation TransformGroupOperation(IGroupOperation groupOperation)
		{
			groupOperation.Item = __n9f4d6a857d4d2cf7e6488582(groupOperation.Item);
			groupOperation.Key = __n9f4d6a857d4d2cf7e6488582(groupOperation.Key);
			return groupOperation;
		}

		public virtual IWhereClause TransformWhereClause(IWhereClause whereClause)
		{
			whereClause.Expression = __n9f4d6a857d4d2cf7e6488582(whereClause.Expression);
			return whereClause;
		}

		public virtual ILetClause TransformLetClause(ILetClause letClause)
		{
			letClause.Expression = __n9f4d6a857d4d2cf7e6488582(letClause.Expression);
			return letClause;
		}

		public virtual IFromClause TransformFromClause(IFromClause fromClause)
		{
			fromClause.Variable = __ndda2d2460985087f05bc081f(fromClause.Variable);
			fromClause.Expression = __n9f4d6a857d4d2cf7e6488582(fromClause.Expression);
			return fromClause;
		}

		/// <summary>
		/// Into is optional and is transformed only when it is set. Variable, In, On and Equality
		/// are always passed to the transform.
		/// </summary>
		public virtual IJoinClause TransformJoinClause(IJoinClause joinClause)
		{
			joinClause.Variable = __ndda2d2460985087f05bc081f(joinClause.Variable);
			joinClause.In = __n9f4d6a857d4d2cf7e6488582(joinClause.In);
			joinClause.On = __n9f4d6a857d4d2cf7e6488582(joinClause.On);
			joinClause.Equality = __n9f4d6a857d4d2cf7e6488582(joinClause.Equality);
			if (joinClause.Into != null)
			{
				joinClause.Into = __ndda2d2460985087f05bc081f(joinClause.Into);
			}
			return joinClause;
		}

		public virtual IOrderClause TransformOrderClause(IOrderClause orderClause)
		{
			orderClause.Expression = __n9f4d6a857d4d2cf7e6488582(orderClause.Expression);
			return orderClause;
		}

		public virtual IExpression TransformLambdaExpression(ILambdaExpression lambdaExpression)
		{
			chc(lambdaExpression.Parameters);
			lambdaExpression.Body = __n9f4d6a857d4d2cf7e6488582(lambdaExpression.Body);
			return lambdaExpression;
		}

		public virtual IExpression TransformTypeReferenceExpression(ITypeReferenceExpression typeReferenceExpression)
		{
			return typeReferenceExpression;
		}

		public virtual IExpression TransformFieldReferenceExpression(IFieldReferenceExpression fieldReferenceExpression)
		{
			fieldReferenceExpression.Target = __n9f4d6a857d4d2cf7e6488582(fieldReferenceExpression.Target);
			return fieldReferenceExpression;
		}

		public virtual IExpression TransformArgumentReferenceExpression(IArgumentReferenceExpression argumentReferenceExpression)
		{
			return argumentReferenceExpression;
		}

		public virtual IExpression TransformArgumentListExpression(IArgumentListExpression argumentListExpression)
		{
			return argumentListExpression;
		}

		public virtual IExpression TransformVariableReferenceExpression(IVariableReferenceExpression variableReferenceExpression)
		{
			variableReferenceExpression.Variable = __nb489e582d2d69fd6383c5354(variableReferenceExpression.Variable);
			return variableReferenceExpression;
		}

		public virtual IExpression TransformPropertyIndexerExpression(IPropertyIndexerExpression propertyIndexerExpression)
		{
			chb(propertyIndexerExpression.Indices);
			// The result is cast back to IPropertyReferenceExpression. A transform that returns
			// some other expression kind makes this throw InvalidCastException.
			propertyIndexerExpression.Target = (IPropertyReferenceExpression)__n9f4d6a857d4d2cf7e6488582(propertyIndexerExpression.Target);
			return propertyIndexerExpression;
		}

		public virtual IExpression TransformDynamicPropertyIndexerExpression(IDynamicPropertyIndexerExpression dynamicPropertyIndexerExpression)
		{
			chb(dynamicPropertyIndexerExpression.Indices);
			dynamicPropertyIndexerExpression.Target = (IDynamicPropertyReferenceExpression)__n9f4d6a857d4d2cf7e6488582(dynamicPropertyIndexerExpression.Target);
			return dynamicPropertyIndexerExpression;
		}

		public virtual IExpression TransformArrayIndexerExpression(IArrayIndexerExpression arrayIndexerExpression)
		{
			chb(arrayIndexerExpression.Indices);
			arrayIndexerExpression.Target = __n9f4d6a857d4d2cf7e6488582(arrayIndexerExpression.Target);
			return arrayIndexerExpression;
		}

		public virtual IExpression TransformMethodInvokeExpression(IMethodInvokeExpression methodInvokeExpression)
		{
			chb(methodInvokeExpression.Arguments);
			methodInvokeExpression.Method = __n9f4d6a857d4d2cf7e6488582(methodInvokeExpression.Method);
			return methodInvokeExpression;
		}

		public virtual IExpression TransformMethodReferenceExpression(IMethodReferenceExpression methodReferenceExpression)
		{
			methodReferenceExpression.Target = __n9f4d6a857d4d2cf7e6488582(methodReferenceExpression.Target);
			return methodReferenceExpression;
		}

		public virtual IExpression TransformDynamicMethodReferenceExpression(IDynamicMethodReferenceExpression dynamicMethodReferenceExpression)
		{
			dynamicMethodReferenceExpression.Target = __n9f4d6a857d4d2cf7e6488582(dynamicMethodReferenceExpression.Target);
			return dynamicMethodReferenceExpression;
		}

		public virtual IExpression TransformEventReferenceExpression(IEventReferenceExpression eventReferenceExpression)
		{
			eventReferenceExpression.Target = __n9f4d6a857d4d2cf7e6488582(eventReferenceExpression.Target);
			return eventReferenceExpression;
		}

		public virtual IExpression TransformDelegateInvokeExpression(IDelegateInvokeExpression delegateInvokeExpression)
		{
			chb(delegateInvokeExpression.Arguments);
			delegateInvokeExpression.Target = __n9f4d6a857d4d2cf7e6488582(delegateInvokeExpression.Target);
			return delegateInvokeExpression;
		}

		/// <summary>
		/// The initializer is optional and must still be an IBlockExpression after it is
		/// transformed. Note that the created type itself is not visited here.
		/// </summary>
		public virtual IExpression TransformObjectCreateExpression(IObjectCreateExpression objectCreateExpression)
		{
			chb(objectCreateExpression.Arguments);
			if (objectCreateExpression.Initializer != null)
			{
				objectCreateExpression.Initializer = (IBlockExpression)__neda04410ac4ca8743544a2ba(objectCreateExpression.Initializer);
			}
			return objectCreateExpression;
		}

		public virtual IExpression TransformPropertyReferenceExpression(IPropertyReferenceExpression propertyReferenceExpression)
		{
			propertyReferenceExpression.Target = __n9f4d6a857d4d2cf7e6488582(propertyReferenceExpression.Target);
			return propertyReferenceExpression;
		}

		public virtual IExpression TransformDynamicPropertyReferenceExpression(IDynamicPropertyReferenceExpression dynamicPropertyReferenceExpression)
		{
			dynamicPropertyReferenceExpression.Target = __n9f4d6a857d4d2cf7e6488582(dynamicPropertyReferenceExpression.Target);
			return dynamicPropertyReferenceExpression;
		}

		public virtual IExpression TransformThisReferenceExpression(IThisReferenceExpression thisReferenceExpression)
		{
			return thisReferenceExpression;
		}

		public virtual IExpression TransformAddressOfExpression(IAddressOfExpression addressOfExpression)
		{
			addressOfExpression.Expression = __n9f4d6a857d4d2cf7e6488582(addressOfExpression.Expression);
			return addressOfExpression;
		}

		public virtual IExpression TransformAddressReferenceExpression(IAddressReferenceExpression addressReferenceExpression)
		{
			addressReferenceExpression.Expression = __n9f4d6a857d4d2cf7e6488582(addressReferenceExpression.Expression);
			return addressReferenceExpression;
		}

		public virtual IExpression TransformAddressOutExpression(IAddressOutExpression addressOutExpression)
		{
			addressOutExpression.Expression = __n9f4d6a857d4d2cf7e6488582(addressOutExpression.Expression);
			return addressOutExpression;
		}

		/// <summary>
		/// Builds a new collection and leaves the input unchanged, which is what lets a subclass
		/// produce a copy instead of rewriting in place. The order matches the source, index for
		/// index.
		/// </summary>
		public virtual IAssemblyReferenceCollection TransformAssemblyReferenceCollection(IAssemblyReferenceCollection collection)
		{
			// The checked cast to uint cannot fail for the non-negative count of an ICollection.
			// An empty collection gives a zero-length array and an empty result.
			IAssemblyReference[] array = new IAssemblyReference[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			// Count is read again on each pass. This holds only because the element transform is
			// not expected to add to or remove from the source collection.
			while (index < ((ICollection)collection).Count)
			{
				array[index] = __n12e26d8b3ab17394bcdef8f3(collection[index]);
				index++;
			}
			IAssemblyReferenceCollection iAssemblyReferenceCollection = new AssemblyReferenceCollection();
			iAssemblyReferenceCollection.AddRange(array);
			return iAssemblyReferenceCollection;
		}

		public virtual IModuleReferenceCollection TransformModuleReferenceCollection(IModuleReferenceCollection collection)
		{
			IModuleReference[] array = new IModuleReference[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = __nc5db09c79365b268afa37ebd(collection[index]);
				index++;
			}
			IModuleReferenceCollection iModuleReferenceCollection = new ModuleReferenceCollection();
			iModuleReferenceCollection.AddRange(array);
			return iModuleReferenceCollection;
		}

		public virtual IResourceCollection TransformResourceCollection(IResourceCollection collection)
		{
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
			ITypeDeclaration[] array = new ITypeDeclaration[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = __nb63bbf4dead776baf32d10e4(collection[index]);
				index++;
			}
			ITypeDeclarationCollection iTypeDeclarationCollection = new TypeDeclarationCollection();
			iTypeDeclarationCollection.AddRange(array);
			return iTypeDeclarationCollection;
		}

		public virtual ITypeCollection TransformTypeCollection(ITypeCollection collection)
		{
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
			ITypeReference[] array = new ITypeReference[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = __n70f5565e967f8d3f021c3f7a(collection[index]);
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
			IMethodDeclaration[] array = new IMethodDeclaration[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = __n4861f3493bc9258468bd63a1(collection[index]);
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
				array[index] = __nf6108e5d79f8c49b5a619296(collection[index]);
				index++;
			}
			IMethodReferenceCollection iMethodReferenceCollection = new MethodReferenceCollection();
			iMethodReferenceCollection.AddRange(array);
			return iMethodReferenceCollection;
		}

		/// <summary>
		/// Null results from TransformStatement are kept at their index and passed on to AddRange,
		/// so a removed statement leaves a null slot rather than shortening the list. For example,
		/// three statements where the second transforms to null give an array of three with a null
		/// in the middle.
		/// </summary>
		public virtual IStatementCollection TransformStatementCollection(IStatementCollection collection)
		{
			// The count is read once, before the loop, so the array length and the loop bound
			// always agree.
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
			IExpression[] array = new IExpression[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = __n9f4d6a857d4d2cf7e6488582(collection[index]);
				index++;
			}
			IExpressionCollection iExpressionCollection = new ExpressionCollection();
			iExpressionCollection.AddRange(array);
			return iExpressionCollection;
		}

		public virtual ICatchClauseCollection TransformCatchClauseCollection(ICatchClauseCollection collection)
		{
			ICatchClause[] array = new ICatchClause[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = __ne9d11fbe8d3e508f2a1d46bb(collection[index]);
				index++;
			}
			ICatchClauseCollection iCatchClauseCollection = new CatchClauseCollection();
			iCatchClauseCollection.AddRange(array);
			return iCatchClauseCollection;
		}

		public virtual ISwitchCaseCollection TransformSwitchCaseCollection(ISwitchCaseCollection collection)
		{
			ISwitchCase[] array = new ISwitchCase[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = __n305ecbb480db77ba96873d59(collection[index]);
				index++;
			}
			ISwitchCaseCollection iSwitchCaseCollection = new SwitchCaseCollection();
			iSwitchCaseCollection.AddRange(array);
			return iSwitchCaseCollection;
		}

		public virtual IQueryClauseCollection TransformQueryClauseCollection(IQueryClauseCollection collection)
		{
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
			IArrayDimension[] array = new IArrayDimension[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = __n5085835c7a88b85210b617b4(collection[index]);
				index++;
			}
			IArrayDimensionCollection iArrayDimensionCollection = new ArrayDimensionCollection();
			iArrayDimensionCollection.AddRange(array);
			return iArrayDimensionCollection;
		}

		public virtual IUnmanagedResourceCollection TransformUnmanagedResourceCollection(IUnmanagedResourceCollection collection)
		{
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
			IVariableDeclaration[] array = new IVariableDeclaration[checked((uint)((ICollection)collection).Count)];
			int index = 0;
			while (index < ((ICollection)collection).Count)
			{
				array[index] = __ndda2d2460985087f05bc081f(collection[index]);
				index++;
			}
			IVariableDeclarationCollection iVariableDeclarationCollection = new VariableDeclarationCollection();
			iVariableDeclarationCollection.AddRange(array);
			return iVariableDeclarationCollection;
		}

		/// <summary>
		/// Rewrites the collection in place, slot by slot: each element is replaced by what the
		/// transform returns. The count is read on every pass, so the loop depends on the transform
		/// not changing the number of elements. Unlike the Transform…Collection methods, no new
		/// collection is made.
		/// </summary>
		private void TransformModules(IModuleCollection modules)
		{
			int index = 0;
			while (index < ((ICollection)modules).Count)
			{
				modules[index] = __nb68b32855bf7d3475ea0d1d7(modules[index]);
				index++;
			}
		}

		private void TransformTypeDeclarations(ITypeDeclarationCollection typeDeclarations)
		{
			int index = 0;
			while (index < ((ICollection)typeDeclarations).Count)
			{
				typeDeclarations[index] = __nb63bbf4dead776baf32d10e4(typeDeclarations[index]);
				index++;
			}
		}

		private void TransformFieldDeclarations(IFieldDeclarationCollection fieldDeclarations)
		{
			int index = 0;
			while (index < ((ICollection)fieldDeclarations).Count)
			{
				fieldDeclarations[index] = TransformFieldDeclaration(fieldDeclarations[index]);
				index++;
			}
		}

		private void TransformMethodDeclarations(IMethodDeclarationCollection methodDeclarations)
		{
			int index = 0;
			while (index < ((ICollection)methodDeclarations).Count)
			{
				methodDeclarations[index] = __n4861f3493bc9258468bd63a1(methodDeclarations[index]);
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

		/// <summary>
		/// Writes each transformed attribute back into the same collection. The declaration,
		/// parameter and return-type transforms use this, so they change the attributes of the node
		/// they are given instead of copying them.
		/// </summary>
		private void TransformCustomAttributes(ICustomAttributeCollection customAttributes)
		{
			int index = 0;
			while (index < ((ICollection)customAttributes).Count)
			{
				customAttributes[index] = TransformCustomAttribute(customAttributes[index]);
				index++;
			}
		}

		private void TransformParameterDeclarations(IParameterDeclarationCollection parameterDeclarations)
		{
			int index = 0;
			while (index < ((ICollection)parameterDeclarations).Count)
			{
				parameterDeclarations[index] = TransformParameterDeclaration(parameterDeclarations[index]);
				index++;
			}
		}

		/// <summary>
		/// The type has no state of its own. Its behavior comes entirely from the virtual Transform
		/// methods that subclasses override.
		/// </summary>
		public CodeModelTransformer()
		{
		}
	}
}
