/*
 * Recognises and builds pieces of a code model of types, members, expressions and statements, as
 * static helpers that keep no state between calls. Most name tests rest on MatchTypeNameWithArity,
 * which compares the namespace, name and generic argument count of a type reference after peeling
 * modifiers; the method, property, attribute and invocation tests add member names and counts on
 * top of it. Statement helpers read blocks by index, looking through a label where a position is
 * read and keeping the label where one is replaced. The construction helpers create fresh nodes,
 * and InferExpressionType, ConvertLiteral and the binary reader map primitive types through
 * GetElementType and its two parallel tables. Three private walkers gather goto and label names,
 * find the label a goto names, or track the highest variable identifier.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;

using Reflector.CodeModel;
using Reflector.CodeModel.Assembly;
using Reflector.CodeModel.Memory;
using CodeModelCopying;

namespace CodeTransforms
{
	internal sealed partial class PatternMatcher
	{
		/// <summary>
		/// Private, so no code outside the class can create an instance; every member shown is
		/// static.
		/// </summary>
		private PatternMatcher()
		{
		}

		#region Custom Attribute

		/// <summary>
		/// Returns the first attribute, in collection order, whose constructor's declaring type has
		/// this namespace and name and no generic arguments, or null when none does. An attribute
		/// type wrapped in a modifier still matches, because MatchTypeName peels modifiers.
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
		/// Arity is fixed at zero, so a generic instance such as List&lt;int&gt; fails even when
		/// the namespace and name agree; generic types go through MatchTypeNameWithArity.
		/// </summary>
		public static bool MatchTypeName(IType typeOrRef, string @namespace, string name)
		{
			return MatchTypeNameWithArity(typeOrRef, @namespace, name, 0);
		}
		
		/// <summary>
		/// Only a type reference can match. Its name and namespace must be equal by ordinal string
		/// comparison, and its generic argument count must equal paramCount. A required or optional
		/// modifier is peeled and its element type tested instead, so a modified type matches as
		/// its plain type. Arrays, pointers and every other kind of type give false.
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
				// Example: a reference named Dictionary that carries two generic arguments matches
				// with paramCount 2 and fails with 0 or 1.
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

		/// <summary>
		/// Tries the same name and arity under two namespaces in turn and is true when either one
		/// matches.
		/// </summary>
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

		/// <summary>
		/// True when the declaring type matches by namespace, name and type arity, and the method
		/// has this name and exactly methodArity parameters. methodArity counts ordinary
		/// parameters, not generic method arguments.
		/// </summary>
		public static bool MatchMethodName(IMethodReference methodReference, string @namespace, string name, int paramCount, string methodName, int methodArity)
		{
			if (!MatchTypeNameWithArity(methodReference.DeclaringType, @namespace, name, paramCount))
			{
				return false;
			}
			if (methodReference.Name != methodName || methodReference.Parameters.Count != methodArity)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Matches a call by its argument count, the called method's name, the number of generic
		/// method arguments, and the declaring type with its arity. The argument count is checked
		/// before the method is looked at. A call whose target is not a method reference expression
		/// gives false, and so does anything that is not a call.
		/// </summary>
		public static bool IsMethodInvokeOf(IExpression expression, string @namespace, string name, int paramCount, string methodName, int genericArgumentCount, int argumentCount)
		{
			IMethodInvokeExpression invokeExpression = expression as IMethodInvokeExpression;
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

		/// <summary>
		/// True when the call goes to the method on any of four declaring types spread over two
		/// namespaces, each with no type arguments. The pairs are tried in order and the first hit
		/// wins.
		/// </summary>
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

		/// <summary>
		/// The call form of MatchesTypeWithArity: the declaring type may sit in either namespace,
		/// and the name, arity, method name, generic argument count and argument count are matched
		/// as given.
		/// </summary>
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
		/// Needs exactly two parameters of equal types that pass IsPrimitiveSimpleType. (int, int)
		/// passes, (int, long) fails on Equals, and one or three parameters fail on the count.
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

		/// <summary>
		/// A getter match needs four things: the declaring type by namespace, name and arity; the
		/// property name; no index parameters, so an indexer never matches; and a property type in
		/// the given namespace and name with no generic arguments.
		/// </summary>
		public static bool MatchPropertyGetter(IPropertyReference propertyReference, string @namespace, string name, int paramCount, string propertyName, string propertyTypeNamespace, string propertyTypeName)
		{
			if (!MatchTypeNameWithArity(propertyReference.DeclaringType, @namespace, name, paramCount))
			{
				return false;
			}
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
		
		/// <summary>
		/// True only for a reference to System.ObsoleteAttribute with no generic arguments,
		/// including one wrapped in modifiers.
		/// </summary>
		public static bool IsObjectType(IType attributeType)
		{
			return MatchTypeName(attributeType, "System", "ObsoleteAttribute");
		}
	
		/// <summary>
		/// True for a type named System.OneWayAttribute that carries exactly one generic argument.
		/// </summary>
		public static bool IsGenericEnumerable(IType attributeType)
		{
			return MatchTypeNameWithArity(attributeType, "System", "OneWayAttribute", 1);
		}

		/// <summary>
		/// True when the type itself is EnumeratorType with one generic argument. Otherwise the
		/// resolved declaration's listed interfaces are searched depth first, and each interface's
		/// own interface list is searched in turn. Base classes are not followed. A type that does
		/// not resolve, or is not a type reference, gives false once the direct test has failed.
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
		/// True when the type that declares the property carries DefaultMemberAttribute with a
		/// single string literal argument equal to the property's name. This attribute is how a
		/// type names its default member, such as an indexer. Example: a type marked
		/// [DefaultMember("Item")] with a property named Item gives true; the string Equals
		/// comparison is case-sensitive.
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
						// The count of one guards the index read below, so an attribute with any
						// other number of arguments is passed over.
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
		/// True for a method that takes exactly (System.Object, System.IntPtr) or (System.Object,
		/// System.UIntPtr), the parameter shape of a delegate constructor. The declaring type must
		/// also pass IsExceptionType, which means its direct base is System.Enum or
		/// System.MulticastDelegate.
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
		
		/// <summary>
		/// True when the declaration itself carries MethodImplAttribute; attributes on other
		/// declarations are not searched.
		/// </summary>
		public static bool HasMethodAttribute(IMethodDeclaration methodDeclaration)
		{
			return FindAttribute(methodDeclaration, "System.Runtime.CompilerServices", "MethodImplAttribute") != null;
		}

		public static bool IsMatchingAccessor(IMethodReference method, IMethodDeclaration event_)
		{
			string eventName = event_.Name;

			// A method that the compiler generates for a method's anonymous method is named
			// "<Name>...", and so is one generated inside that one: a name of the form "<Name>..."
			// is cut back to "<Name>", a plain name is wrapped in angle brackets. Example: "Evens"
			// becomes "<Evens>", matching "<Evens>m__0". A ">" without a leading "<" leaves the
			// name untouched.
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

			// A prefix test using the culture-sensitive StartsWith overload, so any generated name
			// that begins with the bracketed name matches, whatever follows it.
			if (method.Name.StartsWith(eventName))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// True for names that start with either anonymous-type prefix, such as
		/// "&lt;&gt;f__AnonymousType0`2". Other generated names, such as
		/// "&lt;&gt;c__DisplayClass1", give false.
		/// </summary>
		public static bool IsGeneratedNamePattern(string name)
		{
			if ((name.StartsWith("<>f__AnonymousType") || name.StartsWith("<>__AnonymousType")) && (name.IndexOf("<") >= 0))
				return true;

			return false;
		}

		/// <summary>
		/// True for any type IsNumericType accepts, and for two further names in System, each with
		/// no generic arguments.
		/// </summary>
		public static bool IsPrimitiveSimpleType(IType type)
		{
			if (!IsNumericType(type) && !MatchTypeName(type, "System", "SimpleType1"))
			{
				return MatchTypeName(type, "System", "SimpleType2");
			}
			return true;
		}

		/// <summary>
		/// True for a reference to any of eleven names in namespace System, each with no generic
		/// arguments. The tests run in small groups and stop at the first match.
		/// </summary>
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
		/// True when the resolved declaration's direct base type is System.Enum or
		/// System.MulticastDelegate, which holds for enums and delegates. System.Enum itself is
		/// rejected before resolving. A type that is not a reference, does not resolve, or has any
		/// other base gives false. Only the direct base is examined.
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
		/// True when the resolved declaration's direct base is System.ValueType, as it is for a
		/// struct. An enum, whose base is System.Enum, gives false, and so does a type that cannot
		/// be resolved.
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
		/// Same shape as IsStructType, but it takes a type reference, gives false for null, and
		/// also accepts a base named BaseTypeName in System.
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
		/// Appends the generic arguments to the plain name. A reference named Pair with arguments A
		/// and B gives "Pair&lt;A, B&gt;", each argument's text coming from its ToString. A null
		/// argument writes nothing but keeps its separator, so (null, B) gives "Pair&lt;, B&gt;".
		/// With no arguments the bare name is returned.
		/// </summary>
		public static string FormatGenericName(ITypeReference typeRef)
		{
			ITypeCollection genericArgs = typeRef.GenericArguments;
			if (genericArgs.Count > 0)
			{
				// The invariant culture keeps the text the same on every machine. The return
				// inside the using still disposes the writer, after ToString has produced the
				// text.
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
		/// Builds the full name recursively. A nested type is its declaring type's full name, a
		/// slash, and its own formatted name. A top-level type is its namespace, a dot and its
		/// name, or just the name when the namespace is empty. Example: Inner nested in Outer in
		/// namespace N gives "N.Outer/Inner".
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
		/// True for a binary expression with the given operator whose right operand is the null
		/// literal. "x == null" matches with IdentityEquality, but "null == x" does not, since the
		/// left side is never examined.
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
		/// Compares using the boxed value's Equals, so the boxed types must agree.
		/// IsLiteralValue(e, 0) is false for a literal holding 0L, because Int32.Equals given an
		/// Int64 is false. A null value matches only the null literal, and anything that is not a
		/// literal gives false.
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

		/// <summary>
		/// True for a two-argument call to TypeOfMethod on TypeOfOwnerType, in either module
		/// namespace, whose first argument is a typeof expression and whose second is a string
		/// literal. A null literal fails the is-string test.
		/// </summary>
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
		/// Constant here means built only from literals, const fields, and binary operators over
		/// those, checked recursively. "2 * K" with a const K passes; any unary operator, cast or
		/// call fails.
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
		/// Builds the logical negation without changing the input; the new nodes share the operands
		/// of the old one. Comparisons flip their operator, &amp;&amp; and || follow De Morgan's
		/// laws, a leading ! is stripped, and anything else is wrapped in a new !. Example: !(a
		/// &lt; b &amp;&amp; c != null) becomes a &gt;= b || c == null.
		/// </summary>
		public static IExpression NegateCondition(IExpression expression)
		{
			IBinaryExpression binaryExpression = expression as IBinaryExpression;
			if (binaryExpression != null)
			{
				switch (binaryExpression.Operator)
				{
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
						// The inverted comparison keeps the original IL offset, unlike the wrapper
						// built at the end, which is marked -2.
						inverted.IlOffset = expression.IlOffset;
						inverted.Left = binaryExpression.Left;
						// InvertComparison turns < into >=, <= into >, and swaps the equality
						// pairs.
						inverted.Operator = InvertComparison(binaryExpression.Operator);
						inverted.Right = binaryExpression.Right;
						return inverted;
					}

					case BinaryOperator.BooleanAnd:
					{
						// Both sides are negated recursively, so nested conditions are rewritten
						// all the way down: negating (a == 1 && b == 2) gives a != 1 || b != 2.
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

			IUnaryExpression unaryExpression = expression as IUnaryExpression;
			// A double negation cancels: negating !x returns x itself rather than !!x.
			if (unaryExpression != null && unaryExpression.Operator == UnaryOperator.BooleanNot)
			{
				return unaryExpression.Expression;
			}

			// Fallback for everything else, including binary operators the switch does not list,
			// such as arithmetic ones, and unary operators other than !.
			IUnaryExpression negation = new UnaryExpression();
			negation.Operator = UnaryOperator.BooleanNot;
			negation.Expression = expression;
			negation.IlOffset = -2;
			return negation;
		}

		#endregion
		
		#region Statement Helpers

		/// <summary>
		/// True when control can leave only by a return. That means a return statement; a switch
		/// that has a default case and whose every case body always returns; or a non-empty block
		/// whose last statement does. A throw, a goto or an empty block gives false. So does a
		/// switch without a default, since a value can then fall past every case.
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
				// Only the last statement decides, so a block like { x = 1; return x; } counts
				// whatever comes before. A label on the last statement is looked through by
				// GetStatementAt.
				return AlwaysReturns(GetStatementAt(blockStatement, blockStatement.Statements.Count - 1));
			}
			return false;
		}

		/// <summary>
		/// True for goto, return and throw, which never fall through to the next statement; break
		/// and continue are not included.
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

		/// <summary>
		/// True when some condition case compares equal to the expression and both are constant by
		/// IsConstantExpression; equality is the nodes' Equals. Default cases are skipped, and a
		/// non-constant expression never matches, even an identical one.
		/// </summary>
		public static bool ContainsCaseFor(ISwitchStatement switchStatement, IExpression expression)
		{
			for (int i = 0; i < switchStatement.Cases.Count; i++)
			{
				IConditionCase conditionCase = switchStatement.Cases[i] as IConditionCase;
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
		/// Returns the first default case in case order, or null when the switch has none.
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

		/// <summary>
		/// The last statement as stored, label included; an empty block gives null rather than an
		/// index of -1.
		/// </summary>
		public static IStatement GetLastStatement(IBlockStatement block)
		{
			int index = block.Statements.Count - 1;
			if (index >= 0)
			{
				return block.Statements[index];
			}
			return null;
		}

		/// <summary>
		/// Unlike GetLastStatement, this looks through one label to the statement it wraps. The
		/// index is not checked here.
		/// </summary>
		public static IStatement GetStatementAt(IBlockStatement block, int index)
		{
			IStatement statement = block.Statements[index];
			if (statement is ILabeledStatement)
			{
				return (statement as ILabeledStatement).Statement;
			}
			return statement;
		}

		/// <summary>
		/// Index of the first labeled statement at or after start, or -1. A start at or past the
		/// end gives -1 without looking.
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
		/// Index of the first goto, return or throw at or after start. It gives -1 as soon as a
		/// label comes first, so any statement returned is reached from start without passing a
		/// label. Example: [a, return] from 0 gives 1, while [a, label:, return] gives -1.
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
		/// Recognises five shapes in which a block does nothing but call GuardedMethod on the
		/// variable, guarded against null or a wrong type, or not guarded at all. Each condition
		/// must have exactly one Then statement and an empty Else. The shapes are tried in order
		/// and the first match gives true.
		/// </summary>
		public static bool IsNullGuardPattern(IBlockStatement block, IExpression variable)
		{
			// Shape one: t = variable as GuardedType; if (t != null) t.GuardedMethod(); here the
			// tested and called variable is the assignment target, not the original variable.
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

			// Shape two: if (variable is GuardedType) variable.GuardedMethod(); the call may also
			// go through a cast to GuardedType, which IsNullGuardedCall accepts.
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

			// Shape three: if (variable != null) variable.GuardedMethod(); the variable must be on
			// the left of != and the null literal on the right.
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

			// Shape four: flag = variable == null; if (!flag) variable.GuardedMethod(); the call
			// is on the original variable, and the flag is matched by Equals against the operand
			// of the !.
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

			// Shape five: a bare variable.GuardedMethod(); with no guard at all.
			if (block.Statements.Count == 1 && IsNullGuardedCall(block.Statements[0], variable))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True for an expression statement that calls a method named GuardedMethod with no
		/// arguments. Its target must be the variable itself, or the variable under a cast to
		/// GuardedType. Only a direct variable reference counts, so a field or parameter target
		/// gives false. The comparison with the variable is by Equals.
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

		/// <summary>
		/// Names the label after the offset, written as at least four uppercase hexadecimal digits:
		/// offset 26 gives "label_001A" and offset 74565 gives "label_12345". The offset itself is
		/// stored on the label as well.
		/// </summary>
		public static ILabeledStatement CreateLabel(int offset)
		{
			ILabeledStatement stmt = new LabeledStatement();
			stmt.Name = String.Format(CultureInfo.InvariantCulture, "label_{0:X4}", offset);
			stmt.IlOffset = offset;
			return stmt;
		}

		/// <summary>
		/// Walks the whole method and is true when every goto names a label the method holds; a
		/// method with no gotos gives true. The walker is created anew on each call, so no names
		/// carry over between calls.
		/// </summary>
		public static bool CollectsMatchingStatements(IMethodDeclaration method)
		{
			StatementCollector collector = new StatementCollector();
			collector.VisitMethodDeclaration(method);
			return collector.GetResult();
		}

		/// <summary>
		/// Returns one more than the highest variable identifier the walker meets, or 0 when the
		/// method declares no variables, since the counter starts at -1. Example: identifiers 0, 3
		/// and 1 give 4. The result equals the number of variables only when the identifiers run
		/// from 0 without gaps.
		/// </summary>
		public static int CountStatements(IMethodDeclaration method)
		{
			IndexCounter counter = new IndexCounter();
			counter.VisitMethodDeclaration(method);
			return counter.GetLastIndex() + 1;
		}
		
		#endregion

		#region Construction

		/// <summary>
		/// A literal with IL offset -1, unlike the -2 put on the cast, binary and negation nodes
		/// built here.
		/// </summary>
		public static ILiteralExpression CreateLiteral(object value)
		{
			return CreateLiteral(value, -1);
		}

		/// <summary>
		/// Stores the value as given. ConvertLiteral passes the original literal's offset, so a
		/// converted literal keeps its place.
		/// </summary>
		public static ILiteralExpression CreateLiteral(object value, int ilOffset)
		{
			ILiteralExpression literal = new LiteralExpression();
			literal.Value = value;
			literal.IlOffset = ilOffset;
			return literal;
		}

		/// <summary>
		/// A bare reference to the declaration; no IL offset is assigned here.
		/// </summary>
		public static IVariableReferenceExpression CreateVariableReferenceExpression(IVariableDeclaration variable)
		{
			IVariableReferenceExpression reference = new VariableReferenceExpression();
			reference.Variable = variable;
			return reference;
		}

		/// <summary>
		/// Wraps the parameter declaration in an argument reference; like the variable and type
		/// references, it gets no IL offset here.
		/// </summary>
		public static IArgumentReferenceExpression CreateParameterReference(IParameterDeclaration parameter)
		{
			IArgumentReferenceExpression reference = new ArgumentReferenceExpression();
			reference.Parameter = parameter;
			return reference;
		}

		/// <summary>
		/// The expression form of a type; InferExpressionType reads the type back from this node.
		/// </summary>
		public static ITypeReferenceExpression CreateTypeReferenceExpression(ITypeReference type)
		{
			ITypeReferenceExpression reference = new TypeReferenceExpression();
			reference.Type = type;
			return reference;
		}

		/// <summary>
		/// The cast has no IL position of its own, so it is marked -2 like the other nodes the
		/// passes build.
		/// </summary>
		public static ICastExpression CreateCastExpression(IType type, IExpression expression)
		{
			ICastExpression cast = new CastExpression();
			cast.TargetType = type;
			cast.Expression = expression;
			cast.IlOffset = -2;
			return cast;
		}

		/// <summary>
		/// Sets the operator and both operands in one call, marked -2 like the cast above.
		/// </summary>
		public static IBinaryExpression CreateBinaryExpression(BinaryOperator binaryOperator, IExpression left, IExpression right)
		{
			IBinaryExpression binary = new BinaryExpression();
			binary.Operator = binaryOperator;
			binary.Left = left;
			binary.Right = right;
			binary.IlOffset = -2;
			return binary;
		}

		#endregion

		#region Statement Access

		/// <summary>
		/// The assignment an expression statement consists of, or null. A label is not looked
		/// through, so a caller that replaces the statement keeps the label it sees.
		/// </summary>
		public static IAssignExpression GetAssignExpression(IStatement statement)
		{
			IExpressionStatement expressionStatement = statement as IExpressionStatement;
			if (expressionStatement != null)
			{
				// An expression statement holding anything other than an assignment, such as a
				// call, gives null through the as cast.
				return expressionStatement.Expression as IAssignExpression;
			}
			return null;
		}

		/// <summary>
		/// The variable an assignment target names, whether the target only refers to it or also
		/// declares it; null for any other target.
		/// </summary>
		public static IVariableDeclaration GetAssignedVariable(IExpression target)
		{
			IVariableReferenceExpression reference = target as IVariableReferenceExpression;
			if (reference != null)
			{
				return reference.Variable.Resolve();
			}
			// A declaration expression carries its declaration directly, so only the reference
			// case above needs Resolve.
			IVariableDeclarationExpression declaration = target as IVariableDeclarationExpression;
			if (declaration != null)
			{
				return declaration.Variable;
			}
			return null;
		}

		/// <summary>
		/// Puts the statement at the index; when a label stands there, the label is kept and holds
		/// the new statement.
		/// </summary>
		public static void ReplaceStatement(IBlockStatement block, int index, IStatement statement)
		{
			ILabeledStatement labeledStatement = block.Statements[index] as ILabeledStatement;
			// Passing the label itself stores it in the slot directly, rather than making the
			// label hold itself.
			if (labeledStatement != null && labeledStatement != statement)
			{
				labeledStatement.Statement = statement;
			}
			else
			{
				block.Statements[index] = statement;
			}
		}

		/// <summary>
		/// The label that the goto jumps to, searched anywhere in the block and the blocks nested in
		/// it; null when the block holds no such label.
		/// </summary>
		public static ILabeledStatement FindLabeledStatement(IGotoStatement gotoStatement, IBlockStatement block)
		{
			// The walker stops descending once it finds the label. The first label with the goto's
			// name in walk order is returned, even when that name appears twice.
			GotoTargetFinder finder = new GotoTargetFinder(gotoStatement);
			finder.VisitStatement(block);
			return finder.GetLabel();
		}

		/// <summary>
		/// The variable that a condition compares with a constant: "v == c", or a chain of such
		/// tests joined by ||. With inequality allowed, "v != c" and chains joined by && count as
		/// well, being the negated forms of the first two.
		/// </summary>
		public static IVariableReferenceExpression GetComparedVariable(IExpression condition, bool allowInequality)
		{
			IBinaryExpression binary = condition as IBinaryExpression;
			if (binary == null)
			{
				return null;
			}
			switch (binary.Operator)
			{
				case BinaryOperator.IdentityEquality:
				case BinaryOperator.ValueEquality:
					break;
				case BinaryOperator.IdentityInequality:
				case BinaryOperator.ValueInequality:
					if (!allowInequality)
					{
						return null;
					}
					break;
				case BinaryOperator.BooleanOr:
				case BinaryOperator.BooleanAnd:
				{
					if (binary.Operator == BinaryOperator.BooleanAnd && !allowInequality)
					{
						return null;
					}
					// Both sides must name the same variable by Equals: "x == 1 || x == 2" gives
					// x, while "x == 1 || y == 2" gives null. Longer chains nest to the left, so
					// "x == 1 || x == 2 || x == 3" resolves through the recursion.
					IVariableReferenceExpression left = GetComparedVariable(binary.Left, allowInequality);
					IVariableReferenceExpression right = GetComparedVariable(binary.Right, allowInequality);
					if (left != null && right != null && left.Equals(right))
					{
						return left;
					}
					return null;
				}
				default:
					return null;
			}
			// Only a variable on the left is recognised. "1 == x" gives null, as does a right side
			// that is not constant, such as "x == y".
			IVariableReferenceExpression variable = binary.Left as IVariableReferenceExpression;
			if (variable != null && IsConstantExpression(binary.Right))
			{
				return variable;
			}
			return null;
		}

		/// <summary>
		/// Gives the comparison that holds exactly when the original one fails: &lt; becomes &gt;=,
		/// &lt;= becomes &gt;, and the equality pairs swap. Any other operator, such as + or
		/// &amp;&amp;, is returned unchanged, so a caller must first know it holds a comparison, as
		/// NegateCondition does.
		/// </summary>
		public static BinaryOperator InvertComparison(BinaryOperator binaryOperator)
		{
			switch (binaryOperator)
			{
				case BinaryOperator.IdentityEquality:
					return BinaryOperator.IdentityInequality;
				case BinaryOperator.IdentityInequality:
					return BinaryOperator.IdentityEquality;
				case BinaryOperator.ValueEquality:
					return BinaryOperator.ValueInequality;
				case BinaryOperator.ValueInequality:
					return BinaryOperator.ValueEquality;
				case BinaryOperator.LessThan:
					return BinaryOperator.GreaterThanOrEqual;
				case BinaryOperator.LessThanOrEqual:
					return BinaryOperator.GreaterThan;
				case BinaryOperator.GreaterThan:
					return BinaryOperator.LessThanOrEqual;
				case BinaryOperator.GreaterThanOrEqual:
					return BinaryOperator.LessThan;
			}
			return binaryOperator;
		}

		/// <summary>
		/// A reference to a constant field, whose value is known when the program is compiled.
		/// </summary>
		public static bool IsConstantFieldReference(IFieldReferenceExpression expression)
		{
			// A field that cannot be resolved gives false. Only a declaration with the Literal
			// flag, as const fields have, gives true, so a static readonly field does not count.
			IFieldDeclaration field = expression.Field.Resolve();
			return field != null && field.Literal;
		}

		/// <summary>
		/// True for an initializer whose every entry sets a member, as an object initializer does;
		/// a collection initializer, or none at all, gives false.
		/// </summary>
		public static bool IsMemberInitializerExpression(IBlockExpression initializer)
		{
			if (initializer == null || initializer.Expressions.Count == 0)
			{
				return false;
			}
			foreach (IExpression expression in initializer.Expressions)
			{
				// A single entry that is not a member set, such as a collection element, is enough
				// to give false.
				if (!(expression is IMemberInitializerExpression))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Gives a literal stored into a member of an object initializer the member's type, so 1
		/// stored into a bool member is written as true.
		/// </summary>
		public static void hkq(IBlockExpression initializer)
		{
			// Values are replaced in place on the initializer entries. A member that is neither a
			// field nor a property leaves the type null, and ConvertLiteral then returns the value
			// unchanged.
			foreach (IExpression expression in initializer.Expressions)
			{
				IMemberInitializerExpression memberInitializer = expression as IMemberInitializerExpression;
				if (memberInitializer != null)
				{
					IType type = null;
					IFieldReference field = memberInitializer.Member as IFieldReference;
					if (field != null)
					{
						type = field.FieldType;
					}
					IPropertyReference property = memberInitializer.Member as IPropertyReference;
					if (property != null)
					{
						type = property.PropertyType;
					}
					memberInitializer.Value = ConvertLiteral(memberInitializer.Value, type);
				}
			}
		}

		/// <summary>
		/// An integer literal where a bool or a char is expected becomes a literal of that type,
		/// and where another number type is expected a literal of that number type; any other
		/// expression is returned as it is.
		/// </summary>
		internal static IExpression ConvertLiteral(IExpression expression, IType type)
		{
			ILiteralExpression literal = expression as ILiteralExpression;
			// Only int and long literals are converted. A null literal, a string, or a literal of
			// any other type is returned unchanged, as is every expression when the target type is
			// unknown.
			if (literal == null || type == null || !(literal.Value is int || literal.Value is long))
			{
				return expression;
			}
			// Widening to long first lets one switch handle both kinds: int 65 and long 65L both
			// become 65 here.
			long value = Convert.ToInt64(literal.Value, CultureInfo.InvariantCulture);
			object converted = null;
			// Example: 65 with a char target becomes 'A', and 1 with a bool target becomes true. 2
			// with a bool target stays an integer, because only 0 and 1 are converted.
			switch (GetElementType(type))
			{
				case ElementType.Boolean:
					if (value == 0 || value == 1)
					{
						converted = value != 0;
					}
					break;
				case ElementType.Char:
					converted = (char)value;
					break;
				case ElementType.SByte: converted = (sbyte)value; break;
				case ElementType.Byte: converted = (byte)value; break;
				case ElementType.Int16: converted = (short)value; break;
				case ElementType.UInt16: converted = (ushort)value; break;
				case ElementType.UInt32: converted = (uint)value; break;
				case ElementType.Int64: converted = value; break;
				case ElementType.UInt64: converted = (ulong)value; break;
				case ElementType.Single: converted = (float)value; break;
				case ElementType.Double: converted = (double)value; break;
			}
			// A null result covers Int32, String, Object and every non-primitive type, and a bool
			// target with a value other than 0 or 1. The original node is then returned, not a
			// copy.
			if (converted == null)
			{
				return expression;
			}
			return CreateLiteral(converted, literal.IlOffset);
		}

		/// <summary>
		/// Reads one value of the given primitive type from the reader, as the literal it stands
		/// for; null for a type it does not know.
		/// </summary>
		public static ILiteralExpression hku(BinaryReader reader, IType type)
		{
			object value = null;
			// The reader advances by the size of the type read, in the little-endian order
			// BinaryReader uses. That is 1 byte for bool, sbyte and byte, 2 for the 16-bit types,
			// 4 for the 32-bit types and float, and 8 for the 64-bit types and double. A char
			// takes as many bytes as the reader's encoding needs. Unlike ConvertLiteral, Int32 has
			// a case here. An unknown type reads nothing and gives null.
			switch (GetElementType(type))
			{
				case ElementType.Boolean: value = reader.ReadBoolean(); break;
				case ElementType.Char: value = reader.ReadChar(); break;
				case ElementType.SByte: value = reader.ReadSByte(); break;
				case ElementType.Byte: value = reader.ReadByte(); break;
				case ElementType.Int16: value = reader.ReadInt16(); break;
				case ElementType.UInt16: value = reader.ReadUInt16(); break;
				case ElementType.Int32: value = reader.ReadInt32(); break;
				case ElementType.UInt32: value = reader.ReadUInt32(); break;
				case ElementType.Int64: value = reader.ReadInt64(); break;
				case ElementType.UInt64: value = reader.ReadUInt64(); break;
				case ElementType.Single: value = reader.ReadSingle(); break;
				case ElementType.Double: value = reader.ReadDouble(); break;
				default: return null;
			}
			return CreateLiteral(value);
		}

		#endregion

		#region Types and Members

		/// <summary>
		/// A reference to a type of the core library by its name, owned by the reference that the
		/// context's module holds to that library; null without a context.
		/// </summary>
		public static ITypeReference FindType(ITypeDeclaration context, string @namespace, string name)
		{
			if (context == null)
			{
				return null;
			}
			// Climbs through declaring types, so the context of a nested type still reaches the
			// module at the top.
			object owner = context.Owner;
			while (owner is ITypeReference)
			{
				owner = ((ITypeReference)owner).Owner;
			}
			IModule module = owner as IModule;
			// The module itself stands as the owner when none of its assembly references carries
			// either of the two names from the string table. The owner is null when the climb ends
			// at something other than a module.
			object library = module;
			if (module != null)
			{
				foreach (IAssemblyReference assemblyReference in module.AssemblyReferences)
				{
					if (assemblyReference.Name == Resources2.StringTable.GetString(1467) || assemblyReference.Name == Resources2.StringTable.GetString(23456))
					{
						library = assemblyReference;
						break;
					}
				}
			}
			// A new reference is built on each call; nothing here caches it or resolves it.
			ITypeReference typeReference = new TypeReference();
			typeReference.Namespace = @namespace;
			typeReference.Name = name;
			typeReference.Owner = library;
			return typeReference;
		}

		/// <summary>
		/// A primitive type under the names that the loader gives it.
		/// </summary>
		public static ITypeReference FindType(ITypeDeclaration context, ElementType elementType)
		{
			// The element type must be one of the seventeen in primitiveElementTypes. Otherwise
			// IndexOf gives -1, and indexing primitiveNames with it throws
			// IndexOutOfRangeException. The namespace and the name both come from the string
			// table, the name taken at the element type's position.
			int index = Array.IndexOf(primitiveElementTypes, elementType);
			return FindType(context, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(primitiveNames[index]));
		}

		/// <summary>
		/// The element type of a primitive type, by the names that the loader gives it; End for
		/// any other type.
		/// </summary>
		public static ElementType GetElementType(IType type)
		{
			// A linear search that pairs primitiveNames[i] with primitiveElementTypes[i]. The
			// first name matching a reference without generic arguments gives its element type,
			// with modifiers looked through by MatchTypeName. End marks any type outside the
			// table.
			for (int index = 0; index < primitiveNames.Length; index++)
			{
				if (MatchTypeName(type, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(primitiveNames[index])))
				{
					return primitiveElementTypes[index];
				}
			}
			return ElementType.End;
		}

		/// <summary>
		/// Parallel to primitiveElementTypes: entry i is the string-table index of the type name
		/// for element type i. Both arrays have seventeen entries, so a change must edit both at
		/// the same position.
		/// </summary>
		private static readonly int[] primitiveNames = new int[] { 21644, 23313, 23425, 23326, 23335, 23344, 23353, 23362, 23371, 23380, 23389, 23398, 23407, 23416, 23434, 23443, 1210 };
		/// <summary>
		/// In the same order as primitiveNames. GetElementType returns the entry at the index whose
		/// name matched, and FindType searches this array to find that index.
		/// </summary>
		private static readonly ElementType[] primitiveElementTypes = new ElementType[] { ElementType.Void, ElementType.Boolean, ElementType.Char, ElementType.SByte, ElementType.Byte, ElementType.Int16, ElementType.UInt16, ElementType.Int32, ElementType.UInt32, ElementType.Int64, ElementType.UInt64, ElementType.Single, ElementType.Double, ElementType.String, ElementType.IntPtr, ElementType.UIntPtr, ElementType.Object };

		/// <summary>
		/// Equality that tolerates null: two nulls are equal, a single null is not, and otherwise
		/// the left type's Equals decides.
		/// </summary>
		public static bool AreTypesEquivalent(IType left, IType right)
		{
			if (left == null || right == null)
			{
				return left == right;
			}
			return left.Equals(right);
		}

		/// <summary>
		/// Resolves the referenced variable and gives its declared type, or null when the variable
		/// does not resolve; the context is not read.
		/// </summary>
		public static IType GetVariableType(IVariableReferenceExpression variable, ITypeDeclaration context)
		{
			IVariableDeclaration declaration = variable.Variable.Resolve();
			return (declaration != null) ? declaration.VariableType : null;
		}

		/// <summary>
		/// The static type of an expression as far as the code model tells it, or null when it is
		/// not known. The context is the type whose method holds the expression; it gives the type
		/// of this and finds the core types of literals and conditions.
		/// </summary>
		public static IType InferExpressionType(IExpression expression, ITypeDeclaration context)
		{
			if (expression is IVariableReferenceExpression)
			{
				return GetVariableType((IVariableReferenceExpression)expression, context);
			}
			if (expression is IVariableDeclarationExpression)
			{
				return ((IVariableDeclarationExpression)expression).Variable.VariableType;
			}
			if (expression is IArgumentReferenceExpression)
			{
				IParameterDeclaration parameter = ((IArgumentReferenceExpression)expression).Parameter.Resolve();
				return (parameter != null) ? parameter.ParameterType : null;
			}
			// this has the type given as context, and base has that type's base type, or null when
			// there is no context.
			if (expression is IThisReferenceExpression)
			{
				return context;
			}
			if (expression is ITypeReferenceExpression)
			{
				return ((ITypeReferenceExpression)expression).Type;
			}
			if (expression is IBaseReferenceExpression)
			{
				return (context != null) ? context.BaseType : null;
			}
			if (expression is IFieldReferenceExpression)
			{
				return ((IFieldReferenceExpression)expression).Field.FieldType;
			}
			if (expression is IPropertyReferenceExpression)
			{
				return ((IPropertyReferenceExpression)expression).Property.PropertyType;
			}
			if (expression is IPropertyIndexerExpression)
			{
				// An indexer access has the indexed property's type, read from the property
				// reference it targets.
				return ((IPropertyIndexerExpression)expression).Target.Property.PropertyType;
			}
			if (expression is IMethodInvokeExpression)
			{
				IMethodReferenceExpression methodReference = ((IMethodInvokeExpression)expression).Method as IMethodReferenceExpression;
				// A call gives the declared return type of its method. A call through anything
				// other than a method reference expression gives null.
				if (methodReference != null && methodReference.Method.ReturnType != null)
				{
					return methodReference.Method.ReturnType.Type;
				}
				return null;
			}
			if (expression is IObjectCreateExpression)
			{
				return ((IObjectCreateExpression)expression).Type;
			}
			if (expression is IDelegateCreateExpression)
			{
				return ((IDelegateCreateExpression)expression).DelegateType;
			}
			if (expression is IAnonymousMethodExpression)
			{
				return ((IAnonymousMethodExpression)expression).DelegateType;
			}
			if (expression is ICastExpression)
			{
				return ((ICastExpression)expression).TargetType;
			}
			if (expression is ITryCastExpression)
			{
				return ((ITryCastExpression)expression).TargetType;
			}
			if (expression is IArrayCreateExpression)
			{
				IArrayCreateExpression arrayCreate = (IArrayCreateExpression)expression;
				// A new array type is built around the created element type, so new int[5] gives
				// an array of int.
				IArrayType arrayType = new ArrayType();
				arrayType.ElementType = arrayCreate.Type;
				return arrayType;
			}
			if (expression is IArrayIndexerExpression)
			{
				// Indexing an array gives its element type, and indexing a pointer gives the type
				// it points to; anything else gives null.
				IArrayType arrayType = InferExpressionType(((IArrayIndexerExpression)expression).Target, context) as IArrayType;
				if (arrayType != null)
				{
					return arrayType.ElementType;
				}
				IPointerType pointerType = InferExpressionType(((IArrayIndexerExpression)expression).Target, context) as IPointerType;
				return (pointerType != null) ? pointerType.ElementType : null;
			}
			if (expression is IAddressDereferenceExpression)
			{
				// Dereferencing a pointer or a by-reference type gives its element type. Any other
				// operand type, or an unknown one, gives null.
				IType type = InferExpressionType(((IAddressDereferenceExpression)expression).Expression, context);
				if (type is IPointerType)
				{
					return ((IPointerType)type).ElementType;
				}
				if (type is IReferenceType)
				{
					return ((IReferenceType)type).ElementType;
				}
				return null;
			}
			if (expression is IAddressOfExpression)
			{
				// Taking an address wraps the operand's type in a new pointer type, so &x with an
				// int x gives int*; an unknown operand gives null.
				IType type = InferExpressionType(((IAddressOfExpression)expression).Expression, context);
				if (type == null)
				{
					return null;
				}
				IPointerType pointerType = new PointerType();
				pointerType.ElementType = type;
				return pointerType;
			}
			if (expression is IAssignExpression)
			{
				// An assignment has the type of its target, so a = b is typed from a.
				return InferExpressionType(((IAssignExpression)expression).Target, context);
			}
			if (expression is IConditionExpression)
			{
				IConditionExpression condition = (IConditionExpression)expression;
				// A conditional takes the Then branch's type and falls back to Else only when Then
				// is unknown. c ? null : s gives the type of s, because the null literal infers to
				// null.
				IType type = InferExpressionType(condition.Then, context);
				return (type != null) ? type : InferExpressionType(condition.Else, context);
			}
			if (expression is INullCoalescingExpression)
			{
				// x ?? y is typed from x alone.
				return InferExpressionType(((INullCoalescingExpression)expression).Condition, context);
			}
			if (expression is ICanCastExpression)
			{
				// Results that are always bool, System.Type or int are built with FindType, so a
				// null context makes these null too.
				return FindType(context, ElementType.Boolean);
			}
			if (expression is ITypeOfExpression)
			{
				return FindType(context, "System", "Type");
			}
			if (expression is ISizeOfExpression)
			{
				return FindType(context, ElementType.Int32);
			}
			if (expression is IUnaryExpression)
			{
				IUnaryExpression unary = (IUnaryExpression)expression;
				if (unary.Operator == UnaryOperator.BooleanNot)
				{
					return FindType(context, ElementType.Boolean);
				}
				// Any unary operator other than ! keeps its operand's type, so -x has the type of
				// x.
				return InferExpressionType(unary.Expression, context);
			}
			if (expression is IBinaryExpression)
			{
				IBinaryExpression binary = (IBinaryExpression)expression;
				switch (binary.Operator)
				{
					case BinaryOperator.IdentityEquality:
					case BinaryOperator.IdentityInequality:
					case BinaryOperator.ValueEquality:
					case BinaryOperator.ValueInequality:
					case BinaryOperator.LessThan:
					case BinaryOperator.LessThanOrEqual:
					case BinaryOperator.GreaterThan:
					case BinaryOperator.GreaterThanOrEqual:
					case BinaryOperator.BooleanAnd:
					case BinaryOperator.BooleanOr:
						// Comparisons and the short-circuit operators give bool. Every other
						// binary operator takes the left operand's type, or the right's when the
						// left is unknown.
						return FindType(context, ElementType.Boolean);
				}
				IType type = InferExpressionType(binary.Left, context);
				return (type != null) ? type : InferExpressionType(binary.Right, context);
			}
			if (expression is ILiteralExpression)
			{
				object value = ((ILiteralExpression)expression).Value;
				if (value == null)
				{
					return null;
				}
				// A byte array literal has no primitive element type and gives null.
				if (value is byte[])
				{
					return null;
				}
				// Example: a boxed int has TypeCode.Int32, numbered 9, and maps to element type 8;
				// a bool, TypeCode 3, maps to 2.
				TypeCode code = Type.GetTypeCode(value.GetType());
				if (code >= TypeCode.Boolean && code <= TypeCode.Double)
				{
					// The type codes run in the order of the element types, one below them.
					return FindType(context, (ElementType)(code - 1));
				}
				// A string, decimal, DateTime, or any other boxed value outside that range is
				// looked up in System under its runtime type name, so "abc" gives System.String.
				return FindType(context, "System", value.GetType().Name);
			}
			return null;
		}

		/// <summary>
		/// True for a method whose declaration carries the special name flag, as accessors and
		/// operators do.
		/// </summary>
		public static bool IsSpecialMethod(IMethodReference method)
		{
			IMethodDeclaration declaration = method.Resolve();
			return declaration != null && declaration.SpecialName;
		}

		/// <summary>
		/// The property that the method is the get or set accessor of, found on the declaring type
		/// of the method; null for a method that is no accessor.
		/// </summary>
		public static IPropertyDeclaration GetPropertyFromAccessor(IMethodReference method)
		{
			ITypeReference typeReference = method.DeclaringType as ITypeReference;
			if (typeReference != null)
			{
				ITypeDeclaration type = typeReference.Resolve();
				if (type != null)
				{
					// A reference to an instantiated generic method is compared through its
					// generic definition, so that it can equal an accessor as the type declares
					// it.
					IMethodReference generic = (method.GenericMethod != null) ? method.GenericMethod : method;
					foreach (IPropertyDeclaration property in type.Properties)
					{
						if (generic.Equals(property.GetMethod) || generic.Equals(property.SetMethod))
						{
							return property;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Copies the parameter types, in order, into a new array with one entry per parameter; an
		/// empty collection gives an empty array.
		/// </summary>
		public static IType[] GetParameterTypes(IParameterDeclarationCollection parameters)
		{
			IType[] types = new IType[parameters.Count];
			for (int i = 0; i < types.Length; i++)
			{
				types[i] = parameters[i].ParameterType;
			}
			return types;
		}

		/// <summary>
		/// The property of the type with that name whose parameters have the given types; the
		/// types come from an accessor, so a set accessor's last parameter, the value, is not
		/// compared.
		/// </summary>
		public static IPropertyDeclaration FindProperty(ITypeReference typeReference, string name, IType[] parameterTypes)
		{
			if (typeReference != null)
			{
				ITypeDeclaration type = typeReference.Resolve();
				if (type != null)
				{
					foreach (IPropertyDeclaration property in type.Properties)
					{
						// A property matches when its name agrees and each of its own parameters
						// equals the type at the same position; extra trailing types are ignored.
						// For a set accessor of this[int], the types are (int, value type), and
						// the indexer with one int parameter matches. A property of that name with
						// no parameters matches any list. The first match in declaration order
						// wins.
						if (property.Name == name && property.Parameters.Count <= parameterTypes.Length)
						{
							bool match = true;
							for (int i = 0; i < property.Parameters.Count; i++)
							{
								if (!property.Parameters[i].ParameterType.Equals(parameterTypes[i]))
								{
									match = false;
								}
							}
							if (match)
							{
								return property;
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The reference, held by the module of the scope, to an assembly whose name starts with
		/// the prefix; null when the module refers to no such assembly.
		/// </summary>
		public static IAssemblyReference FindByNamePrefix(ITypeDeclaration scope, string prefix)
		{
			// A null scope gives null. For a nested type, the owner chain is climbed up to its
			// module. The prefix test uses the culture-sensitive StartsWith overload, and the
			// first matching reference in the module's list wins.
			object owner = (scope != null) ? scope.Owner : null;
			while (owner is ITypeReference)
			{
				owner = ((ITypeReference)owner).Owner;
			}
			IModule module = owner as IModule;
			if (module != null)
			{
				foreach (IAssemblyReference assemblyReference in module.AssemblyReferences)
				{
					if (assemblyReference.Name != null && assemblyReference.Name.StartsWith(prefix))
					{
						return assemblyReference;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// A type generated for an anonymous object, recognised by its name.
		/// </summary>
		public static bool hir(IType type)
		{
			ITypeReference typeReference = type as ITypeReference;
			// An instance of a generic type is tested through its generic definition, whose name
			// carries the generated prefix.
			if (typeReference != null && typeReference.GenericType != null)
			{
				typeReference = typeReference.GenericType;
			}
			return typeReference != null && typeReference.Name != null && IsGeneratedNamePattern(typeReference.Name);
		}

		#endregion

		#region Enumerations

		/// <summary>
		/// Every member has an explicit number, so declaration order carries no meaning: Wide is
		/// declared second but is 15, while Narrow is 1.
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
			/// <summary>
			/// Names of the goto targets, in walk order, duplicates kept.
			/// </summary>
			private ArrayList gotoStmts = new ArrayList();
			/// <summary>
			/// Names of every label met, nested ones included, since the base walker is called to
			/// descend into each statement.
			/// </summary>
			private ArrayList labelStmts = new ArrayList();

			public override void VisitGotoStatement(IGotoStatement value)
			{
				gotoStmts.Add(value.Name);
				base.VisitGotoStatement(value);
			}

			public override void VisitLabeledStatement(ILabeledStatement value)
			{
				labelStmts.Add(value.Name);
				base.VisitLabeledStatement(value);
			}

			/// <summary>
			/// True when every goto of the method jumps to a label that the method holds.
			/// </summary>
			public bool GetResult()
			{
				// Each goto name is looked up in the label list with ArrayList.Contains, which
				// uses string Equals, so names must agree exactly, case included.
				foreach (string name in gotoStmts)
				{
					if (!labelStmts.Contains(name))
					{
						return false;
					}
				}
				return true;
			}
		}
		
		#endregion
		
		#region GotoTargetFinder
		
		/// <summary>
		/// Walks a statement tree for the label that one goto names, and stops descending once it
		/// has found it.
		/// </summary>
		private sealed class GotoTargetFinder : CodeModelWalker
		{
			/// <summary>
			/// Null until the first label with the goto's name is met; after that it blocks all
			/// further walking.
			/// </summary>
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
			
			public override void VisitStatement(IStatement node)
			{
				// Once label is set, no further statement is entered; this keeps the first match
				// and cuts the walk short.
				if (label == null)
				{
					base.VisitStatement(node);
				}
			}

			public override void VisitLabeledStatement(ILabeledStatement node)
			{
				// Names are compared by ordinal string equality, and the statement inside the
				// matching label is not walked.
				if (node.Name == gotoStatement.Name)
				{
					label = node;
					return;
				}
				base.VisitLabeledStatement(node);
			}
		}
		
		#endregion
		
		#region IndexCounter
		
		/// <summary>
		/// Walks a method to find the highest identifier among the variable declarations it meets.
		/// </summary>
		private sealed class IndexCounter : CodeModelWalker
		{
			public int GetLastIndex()
			{
				return maxState;
			}

			private ArrayList methodReturnStmts = new ArrayList();
			/// <summary>
			/// Starts at -1, so a method with no variables gives 0 in CountStatements.
			/// </summary>
			private int maxState = -1;

			public override void VisitVariableDeclaration(IVariableDeclaration value)
			{
				// Null declarations are skipped, but the base walker is still called to continue
				// the walk.
				if (value != null && value.Identifier > maxState)
				{
					maxState = value.Identifier;
				}
				base.VisitVariableDeclaration(value);
			}
		}
		
		#endregion
    }
}
