using System;
using System.Collections;
using System.Globalization;
using System.IO;

using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using CodeModelCopying;

namespace CodeTransforms
{
	internal sealed partial class PatternMatcher
	{
		private PatternMatcher()
		{
		}

		#region Custom Attribute

		/// <summary>
		/// Returns the first attribute whose constructor's declaring type matches, or null when
		/// none does. Later duplicates are ignored.
		/// </summary>
		public static ICustomAttribute FindAttribute(ICustomAttributeProvider attributeUsage, string @namespace, string name)
		{
			ICustomAttributeCollection coll = attributeUsage.Attributes;
			foreach (ICustomAttribute attribute in coll)
			{
				IType attributeType = attribute.Constructor.DeclaringType;
				if (MatchTypeName(attributeType, @namespace, name))
				{
					return attribute;
				}
			}
			return null;
		}
		
		#endregion
		
		#region Type Helpers
		
		/// <summary>
		/// Arity 0 means only non-generic references match.
		/// </summary>
		public static bool MatchTypeName(IType typeOrRef, string @namespace, string name)
		{
			return MatchTypeNameWithArity(typeOrRef, @namespace, name, 0);
		}
		
		/// <summary>
		/// Compares only name, namespace and generic argument count; a reference whose arity
		/// differs is rejected even when the name matches. Required and optional modifiers are
		/// stripped recursively so a modified type compares as its element type. Any other kind of
		/// type, such as an array or pointer, gives false.
		/// </summary>
		public static bool MatchTypeNameWithArity(IType typeOrRef, string @namespace, string name, int paramCount)
		{
			ITypeReference typeReference = typeOrRef as ITypeReference;
			if (typeReference != null)
			{
				if (typeReference.Name != name || typeReference.Namespace != @namespace)
				{
					return false;
				}
				return typeReference.GenericArguments.Count == paramCount;
			}
			
			IRequiredModifier requiredModifier = typeOrRef as IRequiredModifier;
			if (requiredModifier != null)
			{
				return MatchTypeNameWithArity(requiredModifier.ElementType, @namespace, name, paramCount);
			}
			
			IOptionalModifier optionalModifier = typeOrRef as IOptionalModifier;
			if (optionalModifier != null)
			{
				return MatchTypeNameWithArity(optionalModifier.ElementType, @namespace, name, paramCount);
			}

			return false;
		}

		public static bool MatchesTypeWithArity(IType type, string name, int paramCount)
		{
			if (MatchTypeNameWithArity(type, "ModuleNamespace1", name, paramCount))
			{
				return true;
			}
			if (MatchTypeNameWithArity(type, "ModuleNamespace2", name, paramCount))
			{
				return true;
			}
			return false;
		}

		#endregion
		
		#region Method Helpers

		public static bool MatchMethodName(IMethodReference methodReference, string @namespace, string name, int paramCount, string methodName, int methodArity)
		{
			if (!MatchTypeNameWithArity(methodReference.DeclaringType, @namespace, name, paramCount))
			{
				return false;
			}
			// Parameters.Count is compared against the method arity argument; generic arguments of
			// the method are not checked.
			if (methodReference.Name != methodName || methodReference.Parameters.Count != methodArity)
			{
				return false;
			}
			return true;
		}

		public static bool IsMethodInvokeOf(IExpression expression, string @namespace, string name, int paramCount, string methodName, int genericArgumentCount, int argumentCount)
		{
			IMethodInvokeExpression invokeExpression = expression as IMethodInvokeExpression;
			// The argument count is checked before the method reference, so a call with the wrong
			// number of arguments fails early.
			if (invokeExpression != null && invokeExpression.Arguments.Count == argumentCount)
			{
				IMethodReferenceExpression methodReferenceExpression = invokeExpression.Method as IMethodReferenceExpression;
				if (methodReferenceExpression != null && methodReferenceExpression.Method.Name == methodName && methodReferenceExpression.Method.GenericArguments.Count == genericArgumentCount && MatchTypeNameWithArity(methodReferenceExpression.Method.DeclaringType, @namespace, name, paramCount))
				{
					return true;
				}
			}
			return false;
		}

		public static bool IsEqualityCheckCall(IMethodInvokeExpression expression, string methodName, int genericArgumentCount, int argumentCount)
		{
			if (IsMethodInvokeOf(expression, "ComparerNamespace1", "ComparerType1", 0, methodName, genericArgumentCount, argumentCount))
			{
				return true;
			}
			if (IsMethodInvokeOf(expression, "ComparerNamespace1", "ComparerType2", 0, methodName, genericArgumentCount, argumentCount))
			{
				return true;
			}
			if (IsMethodInvokeOf(expression, "ComparerNamespace2", "ComparerType3", 0, methodName, genericArgumentCount, argumentCount))
			{
				return true;
			}
			if (IsMethodInvokeOf(expression, "ComparerNamespace2", "ComparerType2", 0, methodName, genericArgumentCount, argumentCount))
			{
				return true;
			}
			return false;
		}

		public static bool IsInvokeOfMethod(IMethodInvokeExpression expression, string name, int paramCount, string methodName, int genericArgumentCount, int argumentCount)
		{
			if (IsMethodInvokeOf(expression, "ModuleNamespace1", name, paramCount, methodName, genericArgumentCount, argumentCount))
			{
				return true;
			}
			if (IsMethodInvokeOf(expression, "ModuleNamespace2", name, paramCount, methodName, genericArgumentCount, argumentCount))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Both parameters must share one type and that type must be a primitive simple type; any
		/// other parameter count gives false.
		/// </summary>
		public static bool HasTwoIdenticalNumericParams(IMethodReference methodReference)
		{
			if (methodReference.Parameters.Count == 2)
			{
				IType firstType = methodReference.Parameters[0].ParameterType;
				IType secondType = methodReference.Parameters[1].ParameterType;
				if (firstType.Equals(secondType) && IsPrimitiveSimpleType(firstType) && IsPrimitiveSimpleType(secondType))
				{
					return true;
				}
			}
			return false;
		}
		
		#endregion
	
		#region Property Helpers

		public static bool MatchPropertyGetter(IPropertyReference propertyReference, string @namespace, string name, int paramCount, string propertyName, string propertyTypeNamespace, string propertyTypeName)
		{
			if (!MatchTypeNameWithArity(propertyReference.DeclaringType, @namespace, name, paramCount))
			{
				return false;
			}
			// An indexed property has parameters, so only plain getters match here.
			if (propertyReference.Name != propertyName || propertyReference.Parameters.Count != 0)
			{
				return false;
			}
			if (!MatchTypeName(propertyReference.PropertyType, propertyTypeNamespace, propertyTypeName))
			{
				return false;
			}
			return true;
		}

		#endregion
		
		#region Attributes
		
		public static bool IsObjectType(IType attributeType)
		{
			return MatchTypeName(attributeType, "System", "ObsoleteAttribute");
		}
	
		public static bool IsGenericEnumerable(IType attributeType)
		{
			return MatchTypeNameWithArity(attributeType, "System", "OneWayAttribute", 1);
		}

		/// <summary>
		/// Matches the generic type itself, then recurses through the interfaces of the resolved
		/// declaration. Base classes are not searched, and an unresolvable reference gives false.
		/// </summary>
		public static bool ImplementsEnumerator(IType type)
		{
			if (MatchTypeNameWithArity(type, "EnumeratorNamespace", "EnumeratorType", 1))
			{
				return true;
			}
			ITypeReference typeReference = type as ITypeReference;
			if (typeReference != null)
			{
				ITypeDeclaration declaration = typeReference.Resolve();
				if (declaration != null)
				{
					foreach (IType interfaceType in declaration.Interfaces)
					{
						if (ImplementsEnumerator(interfaceType))
						{
							return true;
						}
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// True when the declaring type carries a DefaultMemberAttribute whose single string
		/// argument equals the property name, as indexers are marked. Attributes with any other
		/// argument count are skipped.
		/// </summary>
		public static bool HasMatchingNameAttribute(IPropertyDeclaration property)
		{
			ITypeReference owner = property.DeclaringType as ITypeReference;
			if (owner != null)
			{
				ITypeDeclaration resolvedType = owner.Resolve();
				if (resolvedType != null)
				{
					ICustomAttributeCollection attributes = resolvedType.Attributes;
					for (int i = 0; i < attributes.Count; i++)
					{
						ICustomAttribute attribute = attributes[i];
						IExpressionCollection arguments = attribute.Arguments;
						if (MatchTypeName(attribute.Constructor.DeclaringType, "System.Reflection", "DefaultMemberAttribute") && arguments.Count == 1)
						{
							ILiteralExpression literalExpression = arguments[0] as ILiteralExpression;
							if (literalExpression != null && literalExpression.Value != null && literalExpression.Value is string && literalExpression.Value.Equals(property.Name))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}
		
		#endregion
		
		#region Type System
		
		/// <summary>
		/// Requires a two-parameter method whose first parameter is Object and second a
		/// native-sized integer, declared on a type that IsExceptionType accepts.
		/// </summary>
		public static bool IsEventHandler(IMethodReference methodReference)
		{
			ITypeReference owner = methodReference.DeclaringType as ITypeReference;
			if (owner != null)
			{
				if (methodReference.Parameters.Count == 2)
				{
					if (MatchTypeName(methodReference.Parameters[0].ParameterType, "System", "Object"))
					{
						if (MatchTypeName(methodReference.Parameters[1].ParameterType, "System", "IntPtr") || MatchTypeName(methodReference.Parameters[1].ParameterType, "System", "UIntPtr"))
						{
							if (IsExceptionType(owner))
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}
		
		public static bool HasMethodAttribute(IMethodDeclaration methodDeclaration)
		{
			return FindAttribute(methodDeclaration, "System.Runtime.CompilerServices", "MethodImplAttribute") != null;
		}

		public static bool IsMatchingAccessor(IMethodReference method, IMethodDeclaration event_)
		{
			string eventName = event_.Name;

			// Accessor names of the form "<Name>..." are cut back to "<Name>" so they prefix-match
			// the field; a plain name is wrapped in angle brackets. Example: "Changed" becomes
			// "<Changed>", matching "<Changed>k__BackingField". A ">" without a leading "<" leaves
			// the name untouched.
			int index = eventName.IndexOf(">");
			if (index != -1)
			{
				if (eventName.StartsWith("<"))
					eventName = eventName.Substring(0, index + 1);
			}
			else
			{
				eventName = "<" + eventName + ">";
			}

			if (method.Name.StartsWith(eventName))
			{
				if (method.Name.IndexOf("BackingField") >= 0)
					return true;
			}

			return false;
		}

		public static bool IsGeneratedNamePattern(string name)
		{
			// Generated anonymous type names start with "<>" and so always contain "<"; the
			// IndexOf test therefore adds nothing once a prefix has matched.
			if ((name.StartsWith("<>f__AnonymousType") || name.StartsWith("<>__AnonymousType")) && (name.IndexOf("<") >= 0))
				return true;

			return false;
		}

		public static bool IsPrimitiveSimpleType(IType type)
		{
			if (!IsNumericType(type) && !MatchTypeName(type, "System", "SimpleType1"))
			{
				return MatchTypeName(type, "System", "SimpleType2");
			}
			return true;
		}

		public static bool IsNumericType(IType type)
		{
			if (MatchTypeName(type, "System", "NumericType1") || MatchTypeName(type, "System", "NumericType2"))
			{
				return true;
			}
			if (MatchTypeName(type, "System", "NumericType3") || MatchTypeName(type, "System", "NumericType4"))
			{
				return true;
			}
			if (MatchTypeName(type, "System", "NumericType5") || MatchTypeName(type, "System", "NumericType6"))
			{
				return true;
			}
			if (MatchTypeName(type, "System", "NumericType7") || MatchTypeName(type, "System", "NumericType8"))
			{
				return true;
			}
			if (MatchTypeName(type, "System", "NumericType9") || MatchTypeName(type, "System", "NumericType10") || MatchTypeName(type, "System", "NumericType11"))
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// A reference to the named System type itself is excluded, and the test looks at the
		/// direct base type only, so deeper derivation is not detected. An unresolvable reference
		/// gives false.
		/// </summary>
		public static bool IsExceptionType(IType type)
		{
			ITypeReference typeReference = type as ITypeReference;
			if (typeReference != null)
			{
				if (typeReference.Name != "Enum" || typeReference.Namespace != "System")
				{
					ITypeDeclaration declaration = typeReference.Resolve();
					if (declaration != null)
					{
						ITypeReference baseType = declaration.BaseType;
						if (baseType != null && baseType.Namespace == "System")
						{
							if (baseType.Name == "Enum" || baseType.Name == "MulticastDelegate")
							{
								return baseType.Namespace == "System";
							}
						}
						return false;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Only the direct base type is checked against System.ValueType; unresolved references
		/// give false.
		/// </summary>
		public static bool IsStructType(IType type)
		{
			ITypeReference typeReference = type as ITypeReference;
			if (typeReference != null)
			{
				ITypeDeclaration declaration = typeReference.Resolve();
				if (declaration != null)
				{
					ITypeReference baseType = declaration.BaseType;
					if (baseType != null && baseType.Name == "ValueType")
					{
						return baseType.Namespace == "System";
					}
					return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Accepts a null reference and returns false for it.
		/// </summary>
		public static bool IsDelegateOrEnumBase(ITypeReference typeReference)
		{
			if (typeReference != null)
			{
				ITypeDeclaration declaration = typeReference.Resolve();
				if (declaration != null)
				{
					ITypeReference baseType = declaration.BaseType;
					if (baseType != null)
					{
						if (baseType.Name == "BaseTypeName" || baseType.Name == "ValueType")
						{
							return baseType.Namespace == "System";
						}
					}
					return false;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Builds "Name&lt;A, B&gt;" from the generic arguments. A null argument leaves an empty
		/// slot between the separators. Without arguments the bare name is returned.
		/// </summary>
		public static string FormatGenericName(ITypeReference typeRef)
		{
			ITypeCollection genericArgs = typeRef.GenericArguments;
			if (genericArgs.Count > 0)
			{
				using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
				{
					for (int i = 0; i < genericArgs.Count; i++)
					{
						if (i != 0)
						{
							writer.Write(", ");
						}
						IType genericArg = genericArgs[i];
						if (genericArg != null)
						{
							writer.Write(genericArg.ToString());
						}
					}
					return typeRef.Name + "<" + writer.ToString() + ">";
				}
			}
			return typeRef.Name;
		}
		
		/// <summary>
		/// Nested types are joined to their owner with "/", and the namespace prefix is read only
		/// at the outermost type. Example: Inner&lt;int&gt; inside N.Outer gives
		/// "N.Outer/Inner&lt;int&gt;". An empty namespace adds no leading dot.
		/// </summary>
		public static string GetFullTypeName(ITypeReference typeRef)
		{
			ITypeReference declType = typeRef.Owner as ITypeReference;
			if (declType != null)
			{
				return GetFullTypeName(declType) + "/" + PatternMatcher.FormatGenericName(typeRef);
			}
			string nameSpace = typeRef.Namespace;
			if (nameSpace.Length == 0)
			{
				return PatternMatcher.FormatGenericName(typeRef);
			}
			else
			{
				return nameSpace + "." + PatternMatcher.FormatGenericName(typeRef);
			}
		}
		
		#endregion

		#region Expression Helpers

		/// <summary>
		/// Only the right operand is tested for the null literal; "null != x" does not match.
		/// </summary>
		public static bool IsNullComparison(IExpression expression, BinaryOperator binaryOperator)
		{
			IBinaryExpression binaryExpression = expression as IBinaryExpression;
			if (binaryExpression != null && binaryExpression.Operator == binaryOperator)
			{
				ILiteralExpression literalExpression = binaryExpression.Right as ILiteralExpression;
				if (literalExpression != null && literalExpression.Value == null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A null value matches only a null literal; otherwise the comparison uses value's Equals,
		/// so a boxed int does not equal a long literal.
		/// </summary>
		public static bool IsLiteralValue(IExpression expression, object value)
		{
			ILiteralExpression literalExpression = expression as ILiteralExpression;
			if (literalExpression != null)
			{
				if (value == null)
				{
					return literalExpression.Value == null;
				}
				return value.Equals(literalExpression.Value);
			}
			return false;
		}

		public static bool IsTypeOfStringCall(IExpression expression)
		{
			IMethodInvokeExpression invokeExpression = expression as IMethodInvokeExpression;
			if (invokeExpression != null && IsInvokeOfMethod(invokeExpression, "TypeOfOwnerType", 0, "TypeOfMethod", 0, 2))
			{
				ITypeOfExpression typeOfExpression = invokeExpression.Arguments[0] as ITypeOfExpression;
				ILiteralExpression literalExpression = invokeExpression.Arguments[1] as ILiteralExpression;
				if (typeOfExpression != null && literalExpression != null && literalExpression.Value is string)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Literals, binary expressions of constants and constant field references count as
		/// constant. Unary expressions and casts do not.
		/// </summary>
		public static bool IsConstantExpression(IExpression expression)
		{
			ILiteralExpression literalExpression = expression as ILiteralExpression;
			if (literalExpression != null)
			{
				return true;
			}
			IBinaryExpression binaryExpression = expression as IBinaryExpression;
			if (binaryExpression != null && IsConstantExpression(binaryExpression.Left) && IsConstantExpression(binaryExpression.Right))
			{
				return true;
			}
			IFieldReferenceExpression fieldReferenceExpression = expression as IFieldReferenceExpression;
			if (fieldReferenceExpression != null && IsConstantFieldReference(fieldReferenceExpression))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns an expression that is true exactly when the input is false. Binary comparisons
		/// and boolean and/or are rewritten structurally, a leading not is removed, and anything
		/// else is wrapped in a new boolean not.
		/// </summary>
		public static IExpression NegateCondition(IExpression expression)
		{
			IBinaryExpression binaryExpression = expression as IBinaryExpression;
			if (binaryExpression != null)
			{
				switch (binaryExpression.Operator)
				{
					// Comparison operators are flipped in place through InvertComparison. Left and
					// Right are the original nodes, not copies, so the result shares its operands
					// with the input.
					case BinaryOperator.IdentityEquality:
					case BinaryOperator.IdentityInequality:
					case BinaryOperator.ValueEquality:
					case BinaryOperator.ValueInequality:
					case BinaryOperator.LessThan:
					case BinaryOperator.LessThanOrEqual:
					case BinaryOperator.GreaterThan:
					case BinaryOperator.GreaterThanOrEqual:
					{
						IBinaryExpression inverted = new BinaryExpression();
						inverted.IlOffset = expression.IlOffset;
						inverted.Left = binaryExpression.Left;
						inverted.Operator = InvertComparison(binaryExpression.Operator);
						inverted.Right = binaryExpression.Right;
						return inverted;
					}

					// De Morgan's rule: !(a && b) becomes !a || !b. The new node is built only
					// when both halves negate to a value; otherwise control falls through to the
					// generic wrapper below.
					case BinaryOperator.BooleanAnd:
					{
						IExpression left = NegateCondition(binaryExpression.Left);
						IExpression right = NegateCondition(binaryExpression.Right);
						if (left != null && right != null)
						{
							IBinaryExpression orExpression = new BinaryExpression();
							orExpression.IlOffset = expression.IlOffset;
							orExpression.Left = left;
							orExpression.Operator = BinaryOperator.BooleanOr;
							orExpression.Right = right;
							return orExpression;
						}
						break;
					}

					// De Morgan's rule for or: !(a || b) becomes !a && !b, with the same fallback
					// when either half gives null.
					case BinaryOperator.BooleanOr:
					{
						IExpression left = NegateCondition(binaryExpression.Left);
						IExpression right = NegateCondition(binaryExpression.Right);
						if (left != null && right != null)
						{
							IBinaryExpression andExpression = new BinaryExpression();
							andExpression.IlOffset = expression.IlOffset;
							andExpression.Left = left;
							andExpression.Operator = BinaryOperator.BooleanAnd;
							andExpression.Right = right;
							return andExpression;
						}
						break;
					}
				}
			}

			// An existing boolean not is unwrapped instead of stacked, so negating "!x" yields "x"
			// and repeated negation never grows the tree.
			IUnaryExpression unaryExpression = expression as IUnaryExpression;
			if (unaryExpression != null && unaryExpression.Operator == UnaryOperator.BooleanNot)
			{
				return unaryExpression.Expression;
			}

			IUnaryExpression negation = new UnaryExpression();
			negation.Operator = UnaryOperator.BooleanNot;
			negation.Expression = expression;
			// A synthesized negation gets offset -2 rather than the operand's offset, so it is not
			// tied to any single instruction of the original expression.
			negation.IlOffset = -2;
			return negation;
		}

		#endregion
		
		#region Statement Helpers

		/// <summary>
		/// True when control can never fall off the end of the statement because every path ends in
		/// a method return. Throws and gotos are not treated as returning here.
		/// </summary>
		public static bool AlwaysReturns(IStatement statement)
		{
			IMethodReturnStatement returnStatement = statement as IMethodReturnStatement;
			if (returnStatement != null)
			{
				return true;
			}

			ISwitchStatement switchStatement = statement as ISwitchStatement;
			if (switchStatement != null)
			{
				// A switch counts as always returning only when every case body returns and a
				// default case exists; without a default, a value that matches no case falls past
				// the switch.
				bool hasDefault = false;
				foreach (ISwitchCase switchCase in switchStatement.Cases)
				{
					if (switchCase is IDefaultCase)
					{
						hasDefault = true;
					}
					if (!AlwaysReturns(switchCase.Body))
					{
						return false;
					}
				}
				return hasDefault;
			}

			IBlockStatement blockStatement = statement as IBlockStatement;
			if (blockStatement != null && blockStatement.Statements.Count > 0)
			{
				// Only the last statement of a non-empty block decides the result, read through
				// any label so a labeled return still counts. An empty block yields false.
				return AlwaysReturns(GetStatementAt(blockStatement, blockStatement.Statements.Count - 1));
			}
			return false;
		}

		/// <summary>
		/// A goto, return or throw ends straight-line flow, so any statement after it in the same
		/// block is reachable only through a label.
		/// </summary>
		public static bool IsTerminalStatement(IStatement statement)
		{
			IGotoStatement gotoStatement = statement as IGotoStatement;
			if (gotoStatement != null)
			{
				return true;
			}
			IMethodReturnStatement returnStatement = statement as IMethodReturnStatement;
			if (returnStatement != null)
			{
				return true;
			}
			IThrowExceptionStatement throwStatement = statement as IThrowExceptionStatement;
			if (throwStatement != null)
			{
				return true;
			}
			return false;
		}

		public static bool ContainsCaseFor(ISwitchStatement switchStatement, IExpression expression)
		{
			for (int i = 0; i < switchStatement.Cases.Count; i++)
			{
				IConditionCase conditionCase = switchStatement.Cases[i] as IConditionCase;
				// Both sides must be constant before Equals is trusted; non-constant conditions
				// never count as a duplicate case.
				if (conditionCase != null && IsConstantExpression(conditionCase.Condition) && IsConstantExpression(expression) && conditionCase.Condition.Equals(expression))
				{
					return true;
				}
			}
			return false;
		}

		public static bool HasDefaultCase(ISwitchStatement switchStatement)
		{
			return FindDefaultCase(switchStatement) != null;
		}

		/// <summary>
		/// Returns the first default case in order, or null.
		/// </summary>
		public static IDefaultCase FindDefaultCase(ISwitchStatement switchStatement)
		{
			foreach (ISwitchCase switchCase in switchStatement.Cases)
			{
				IDefaultCase defaultCase = switchCase as IDefaultCase;
				if (defaultCase != null)
				{
					return defaultCase;
				}
			}
			return null;
		}

		public static IStatement GetLastStatement(IBlockStatement block)
		{
			// An empty block gives index -1 and therefore null; the label wrapper, if any, is
			// returned unchanged here.
			int index = block.Statements.Count - 1;
			if (index >= 0)
			{
				return block.Statements[index];
			}
			return null;
		}

		public static IStatement GetStatementAt(IBlockStatement block, int index)
		{
			// Labels are looked through so callers see the statement a label wraps. The index is
			// not range checked.
			IStatement statement = block.Statements[index];
			if (statement is ILabeledStatement)
			{
				return (statement as ILabeledStatement).Statement;
			}
			return statement;
		}

		/// <summary>
		/// Returns the index of the first labeled statement at or after start, or -1 when there is
		/// none. A start at or past the count also gives -1.
		/// </summary>
		public static int FindNextLabel(IBlockStatement block, int start)
		{
			for (int i = start; i < block.Statements.Count; i++)
			{
				ILabeledStatement labeledStatement = block.Statements[i] as ILabeledStatement;
				if (labeledStatement != null)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Scanning stops at the first label without looking further, because code after a label
		/// can be entered from elsewhere. Returns the index of the first terminal statement before
		/// that point, or -1. Example: for [a, return, label, b] from 0 the result is 1; for [a,
		/// label, return] it is -1.
		/// </summary>
		public static int FindNextTerminal(IBlockStatement block, int start)
		{
			for (int i = start; i < block.Statements.Count; i++)
			{
				ILabeledStatement labeledStatement = block.Statements[i] as ILabeledStatement;
				if (labeledStatement != null)
				{
					break;
				}
				if (IsTerminalStatement(block.Statements[i]))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Recognises four guarded-call shapes over the given variable, and as a fifth the bare
		/// call alone. Each guarded shape needs a then-branch of exactly one statement and an empty
		/// else-branch, and the guarded statement must satisfy IsNullGuardedCall.
		/// </summary>
		public static bool IsNullGuardPattern(IBlockStatement block, IExpression variable)
		{
			// Shape 1: a try-cast of the variable is assigned to a temporary, then the call runs
			// when that temporary is not null. The temporary must be the left operand of the
			// inequality.
			if (block.Statements.Count == 2)
			{
				IAssignExpression assignExpression = GetAssignExpression(block.Statements[0]);
				IConditionStatement conditionStatement = block.Statements[1] as IConditionStatement;
				if (assignExpression != null && conditionStatement != null && conditionStatement.Then.Statements.Count == 1 && conditionStatement.Else.Statements.Count == 0)
				{
					ITryCastExpression tryCastExpression = assignExpression.Expression as ITryCastExpression;
					if (tryCastExpression != null && tryCastExpression.Expression.Equals(variable) && MatchTypeName(tryCastExpression.TargetType, "System", "GuardedType"))
					{
						IBinaryExpression binaryExpression = conditionStatement.Condition as IBinaryExpression;
						if (binaryExpression != null && binaryExpression.Operator == BinaryOperator.IdentityInequality && assignExpression.Target.Equals(binaryExpression.Left))
						{
							ILiteralExpression literalExpression = binaryExpression.Right as ILiteralExpression;
							if (literalExpression != null && literalExpression.Value == null && IsNullGuardedCall(conditionStatement.Then.Statements[0], assignExpression.Target))
							{
								return true;
							}
						}
					}
				}
			}

			// Shape 2: a single is-type test on the variable guards the call.
			if (block.Statements.Count == 1)
			{
				IConditionStatement conditionStatement = block.Statements[0] as IConditionStatement;
				if (conditionStatement != null && conditionStatement.Then.Statements.Count == 1 && conditionStatement.Else.Statements.Count == 0)
				{
					ICanCastExpression canCastExpression = conditionStatement.Condition as ICanCastExpression;
					if (canCastExpression != null && canCastExpression.Expression.Equals(variable) && MatchTypeName(canCastExpression.TargetType, "System", "GuardedType") && IsNullGuardedCall(conditionStatement.Then.Statements[0], variable))
					{
						return true;
					}
				}
			}

			// Shape 3: a direct "variable != null" test guards the call, with the variable on the
			// left and the null literal on the right.
			if (block.Statements.Count == 1)
			{
				IConditionStatement conditionStatement = block.Statements[0] as IConditionStatement;
				if (conditionStatement != null && conditionStatement.Then.Statements.Count == 1 && conditionStatement.Else.Statements.Count == 0)
				{
					IBinaryExpression binaryExpression = conditionStatement.Condition as IBinaryExpression;
					if (binaryExpression != null && binaryExpression.Operator == BinaryOperator.IdentityInequality)
					{
						IVariableReferenceExpression variableReference = binaryExpression.Left as IVariableReferenceExpression;
						ILiteralExpression literalExpression = binaryExpression.Right as ILiteralExpression;
						if (variableReference != null && variableReference.Equals(variable) && literalExpression != null && literalExpression.Value == null && IsNullGuardedCall(conditionStatement.Then.Statements[0], variable))
						{
							return true;
						}
					}
				}
			}

			// Shape 4: "temp = variable == null" is assigned first and the call runs under
			// "!temp".
			if (block.Statements.Count == 2)
			{
				IAssignExpression assignExpression = GetAssignExpression(block.Statements[0]);
				IConditionStatement conditionStatement = block.Statements[1] as IConditionStatement;
				if (assignExpression != null && conditionStatement != null && conditionStatement.Then.Statements.Count == 1 && conditionStatement.Else.Statements.Count == 0)
				{
					IBinaryExpression binaryExpression = assignExpression.Expression as IBinaryExpression;
					if (binaryExpression != null && binaryExpression.Operator == BinaryOperator.IdentityEquality)
					{
						IVariableReferenceExpression variableReference = binaryExpression.Left as IVariableReferenceExpression;
						ILiteralExpression literalExpression = binaryExpression.Right as ILiteralExpression;
						if (variableReference != null && variableReference.Equals(variable) && literalExpression != null && literalExpression.Value == null)
						{
							IUnaryExpression unaryExpression = conditionStatement.Condition as IUnaryExpression;
							if (unaryExpression != null && unaryExpression.Operator == UnaryOperator.BooleanNot && assignExpression.Target.Equals(unaryExpression.Expression) && IsNullGuardedCall(conditionStatement.Then.Statements[0], variable))
							{
								return true;
							}
						}
					}
				}
			}

			// An unguarded call on its own also matches, so callers accept the call whether or not
			// a guard surrounds it.
			if (block.Statements.Count == 1 && IsNullGuardedCall(block.Statements[0], variable))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Matches a statement that invokes the named parameterless method on the variable, either
		/// directly or through a cast of the variable to the guarded type. Any argument makes it
		/// fail.
		/// </summary>
		public static bool IsNullGuardedCall(IStatement statement, IExpression variable)
		{
			IExpressionStatement expressionStatement = statement as IExpressionStatement;
			if (expressionStatement != null)
			{
				IMethodInvokeExpression invokeExpression = expressionStatement.Expression as IMethodInvokeExpression;
				if (invokeExpression != null && invokeExpression.Arguments.Count == 0)
				{
					IMethodReferenceExpression methodReferenceExpression = invokeExpression.Method as IMethodReferenceExpression;
					if (methodReferenceExpression != null && methodReferenceExpression.Method.Name == "GuardedMethod")
					{
						IVariableReferenceExpression variableReference = methodReferenceExpression.Target as IVariableReferenceExpression;
						if (variableReference == null)
						{
							ICastExpression castExpression = methodReferenceExpression.Target as ICastExpression;
							if (castExpression != null && MatchTypeName(castExpression.TargetType, "System", "GuardedType"))
							{
								variableReference = castExpression.Expression as IVariableReferenceExpression;
							}
						}
						if (variableReference != null && variableReference.Equals(variable))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public static ILabeledStatement CreateLabel(int offset)
		{
			ILabeledStatement stmt = new LabeledStatement();
			// The offset is written as at least four uppercase hex digits. Example: offset 26
			// gives "label_001A"; 70000 gives "label_11170".
			stmt.Name = String.Format(CultureInfo.InvariantCulture, "label_{0:X4}", offset);
			stmt.IlOffset = offset;
			return stmt;
		}

		public static bool CollectsMatchingStatements(IMethodDeclaration method)
		{
			StatementCollector collector = new StatementCollector();
			collector.VisitMethodDeclaration(method);
			return collector.GetResult();
		}

		public static int CountStatements(IMethodDeclaration method)
		{
			IndexCounter counter = new IndexCounter();
			counter.VisitMethodDeclaration(method);
			// The walker reports the highest index seen, starting from -1, so adding one turns it
			// into a count; a method with nothing counted yields 0.
			return counter.GetLastIndex() + 1;
		}
		
		#endregion

		#region Enumerations

		/// <summary>
		/// The numeric values are explicit and out of declaration order; Wide is 15 and 8 is
		/// unused. Code that stores or compares these numbers depends on them staying fixed.
		/// </summary>
		internal enum ValueKind
		{
			None = 0,
			Wide = 15,
			Narrow = 1,
			Pointer = 2,
			Reference = 3,
			Boxed = 4,
			Nullable = 5,
			Array = 6,
			Generic = 7,
			Delegate = 9,
			Enumeration = 10,
			Interface = 11,
			Structure = 12,
			Primitive = 13,
			Character = 14,
			Object = 16,
			Text = 17,
			Buffer = 18,
			Other = 19,
		}

		#endregion
		
		#region StatementCollector
		
		private sealed partial class StatementCollector : CodeModelWalker
		{
			private ArrayList gotoStmts = new ArrayList();
			private ArrayList labelStmts = new ArrayList();
		}
		
		#endregion
		
		#region GotoTargetFinder
		
		private sealed class GotoTargetFinder : CodeModelWalker
		{
			private ILabeledStatement label;

			[System.Runtime.CompilerServices.SpecialName]
			public ILabeledStatement GetLabel()
			{
				return label;
			}

			private IGotoStatement gotoStatement;
			
			public GotoTargetFinder(IGotoStatement gotoStatement)
			{
				this.gotoStatement = gotoStatement;
			}
			
			/// <summary>
			/// Walking stops descending once a label has been found, so the first match is kept.
			/// </summary>
			public override void VisitStatement(IStatement node)
			{
				if (label == null)
				{
					base.VisitStatement(node);
				}
			}
		}
		
		#endregion
		
		#region IndexCounter
		
		private sealed class IndexCounter : CodeModelWalker
		{
			public int GetLastIndex()
			{
				return maxState;
			}

			private ArrayList methodReturnStmts = new ArrayList();
			private int maxState = -1;
		}
		
		#endregion
    }
}
