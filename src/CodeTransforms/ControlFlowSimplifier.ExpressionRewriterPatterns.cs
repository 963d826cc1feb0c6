/*
 * Rewrites one code-model expression, mostly calls that build expression nodes, into the
 * equivalent direct code-model node, and returns null when nothing fits. RewriteExpression first
 * resolves variable references and assignments through the shared variableMap, then tests the call
 * against a long chain of PatternMatcher.IsInvokeOfMethod checks, where the first branch that
 * builds a node wins. Arguments are rewritten by recursing into RewriteExpression, so a null from
 * any level tells the caller that the subtree could not be converted. The lambda branch seeds a
 * ParameterCollector from the nestingDepth field and brackets the body rewrite with
 * AddDictionaryEntries and RemoveDictionaryEntries. Any exception is reported with the current
 * method and expression, then rethrown.
 */
using System;
using CodeModelCopying;
using Diagnostics;
using Reflector;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using Resources2;

namespace CodeTransforms {
	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer {
		private sealed partial class ExpressionRewriter : RewriterBase {
			/// <summary>
			/// Returns the rewritten node or null. A branch whose pattern matches but whose parts
			/// fail usually falls through to the later checks, so the order of the branches decides
			/// which one wins. A few branches return null at once, and the conditional branch
			/// throws.
			/// </summary>
			private IExpression RewriteExpression(IExpression expression) {
				// Declared outside the try so the catch can pass it to the report. It stays null
				// if the cast below fails.
				IMethodDeclaration methodDeclaration = null;

				try {
					// Inside the try, so a failed cast to IMethodDeclaration is reported like any
					// other error.
					methodDeclaration = (IMethodDeclaration)GetCurrentMethod();

					var variableReference = expression as IVariableReferenceExpression;

					// Variable references and assignments are resolved only while a variable map
					// is present. Otherwise they drop through to the invoke checks and end up as
					// null.
					if (variableReference != null && variableMap != null) {
						return ResolveVariableReference(variableReference, variableMap);
					}

					var assign = expression as IAssignExpression;

					if (assign != null && variableMap != null) {
						return ResolveAssignedVariable(assign, variableMap);
					}

					var invoke = expression as IMethodInvokeExpression;

					if (invoke != null) {
						// The one-argument form hands back its argument as it is, without
						// rewriting it recursively.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68261), 0, 1)) {
							return invoke.Arguments[0];
						}

						// In the two-argument form the second argument is ignored. A cast to a
						// generic enumerable type around the first argument is stripped, and any
						// other first argument is returned unchanged.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68261), 0, 2)) {
							var cast = invoke.Arguments[0] as ICastExpression;

							if (cast != null && PatternMatcher.IsGenericEnumerable(cast.TargetType)) {
								return cast.Expression;
							}

							return invoke.Arguments[0];
						}

						// The second argument must be a cast of a method-of expression to the
						// matched type. The accessor method is mapped back to its property, and
						// the first argument becomes the property's target.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(40978), 0, 2)) {
							var cast = invoke.Arguments[1] as ICastExpression;

							if (cast != null && PatternMatcher.MatchTypeName(cast.TargetType, StringTable.GetString(30767), StringTable.GetString(68325))) {
								var methodOf = cast.Expression as IMethodOfExpression;

								if (methodOf != null) {
									var property = PatternMatcher.GetPropertyFromAccessor(methodOf.Method);

									if (property != null) {
										var propertyReference = new PropertyReferenceExpression();

										// RewriteMemberTarget receives the property's declaring
										// type. A null result makes the whole expression fail
										// right away instead of falling through.
										propertyReference.Target = RewriteMemberTarget(invoke.Arguments[0], (ITypeReference)property.DeclaringType);
										propertyReference.Property = property;
										propertyReference.IlOffset = invoke.IlOffset;

										if (propertyReference.Target == null) {
											return null;
										}

										return propertyReference;
									}
								}
							}
						}

						// All three operands are rewritten before any of them is checked, so each
						// subtree is visited even if an earlier one fails.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68342), 0, 3)) {
							var condition = RewriteExpression(invoke.Arguments[0]);
							var thenExpression = RewriteExpression(invoke.Arguments[1]);
							var elseExpression = RewriteExpression(invoke.Arguments[2]);

							if (condition != null && thenExpression != null && elseExpression != null) {
								var conditionExpression = new ConditionExpression();

								conditionExpression.Condition = condition;
								conditionExpression.Then = thenExpression;
								conditionExpression.Else = elseExpression;
								conditionExpression.IlOffset = -2;

								return conditionExpression;
							}

							// Unlike the other branches, a failed operand here throws. The catch
							// below reports it at this level and again at every enclosing
							// recursive level.
							throw new NotSupportedException(StringTable.GetString(68355));
						}

						// The value is rewritten first, and the member checks run only if that
						// succeeds. A property reached through a cast of a method-of expression is
						// tried before a plain field-of expression.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68416), 0, 2)) {
							var value = RewriteExpression(invoke.Arguments[1]);

							if (value != null) {
								var cast = invoke.Arguments[0] as ICastExpression;

								if (cast != null && PatternMatcher.MatchTypeName(cast.TargetType, StringTable.GetString(30767), StringTable.GetString(68325))) {
									var methodOf = cast.Expression as IMethodOfExpression;

									if (methodOf != null) {
										var property = PatternMatcher.GetPropertyFromAccessor(methodOf.Method);

										if (property != null) {
											var initializer = new MemberInitializerExpression();

											initializer.Member = property;
											initializer.Value = value;
											initializer.IlOffset = -2;

											return initializer;
										}
									}
								}

								var fieldOf = invoke.Arguments[0] as IFieldOfExpression;

								if (fieldOf != null) {
									var initializer = new MemberInitializerExpression();

									initializer.Member = fieldOf.Field;
									initializer.Value = value;
									initializer.IlOffset = -2;

									return initializer;
								}
							}
						}

						// The first argument must rewrite to an object creation. The second must
						// be a one-dimensional array creation with an initializer whose element
						// type matches one of two names.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68425), 0, 2)) {
							var objectCreate = RewriteExpression(invoke.Arguments[0]) as IObjectCreateExpression;
							var arrayCreate = invoke.Arguments[1] as IArrayCreateExpression;

							if (objectCreate != null && arrayCreate != null && arrayCreate.Dimensions.Count == 1 && arrayCreate.Initializer != null) {
								if (PatternMatcher.MatchesTypeWithArity(arrayCreate.Type, StringTable.GetString(68442), 0) || PatternMatcher.MatchesTypeWithArity(arrayCreate.Type, StringTable.GetString(68455), 0)) {
									var succeeded = true;
									var source = arrayCreate.Initializer;
									var block = new BlockExpression();

									block.IlOffset = -2;

									// Every element is rewritten in order. With three elements
									// where the second returns null, the loop stops, the new block
									// is discarded and objectCreate is left untouched.
									foreach (IExpression element in source.Expressions) {
										var rewritten = RewriteExpression(element);

										if (rewritten == null) {
											succeeded = false;
											break;
										}

										block.Expressions.Add(rewritten);
									}

									if (succeeded) {
										// The rewritten object creation is modified in place by
										// attaching the block as its initializer.
										objectCreate.Initializer = block;
										return objectCreate;
									}
								}
							}
						}

						// Field access: the field comes from the field-of expression in the second
						// argument, and the first argument is rewritten against the field's
						// declaring type.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(1201), 0, 2)) {
							var fieldOf = invoke.Arguments[1] as IFieldOfExpression;

							if (fieldOf != null) {
								var fieldReference = new FieldReferenceExpression();

								fieldReference.Target = RewriteMemberTarget(invoke.Arguments[0], fieldOf.Field.DeclaringType);
								fieldReference.Field = fieldOf.Field;
								fieldReference.IlOffset = -2;

								if (fieldReference.Target == null) {
									return null;
								}

								return fieldReference;
							}
						}

						// Builds a direct method call. The positions of the target and of the
						// method argument depend on the declaring type of the invoked call.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68476), 0, 3) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68485), 0, 3) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68485), 0, 2)) {
							var targetIndex = 0;
							var methodIndex = 1;
							var invokedMethod = (IMethodReferenceExpression)invoke.Method;

							// When the invoked method's declaring type matches these names, the
							// target sits at index 1 and the method at index 0. The argument array
							// stays at index 2 in both layouts.
							if (PatternMatcher.MatchTypeName(invokedMethod.Method.DeclaringType, StringTable.GetString(63929), StringTable.GetString(63954))) {
								targetIndex = 1;
								methodIndex = 0;
							}

							var cast = invoke.Arguments[methodIndex] as ICastExpression;

							// A method argument that is not already a cast is rewritten first. The
							// three branches further down that return a cast unchanged supply
							// exactly that shape here.
							if (cast == null) {
								cast = RewriteExpression(invoke.Arguments[methodIndex]) as ICastExpression;
							}

							if (cast != null && PatternMatcher.MatchTypeName(cast.TargetType, StringTable.GetString(30767), StringTable.GetString(68325))) {
								var methodOf = cast.Expression as IMethodOfExpression;

								if (methodOf != null) {
									var methodReference = new MethodReferenceExpression();

									methodReference.Method = methodOf.Method;
									methodReference.IlOffset = cast.IlOffset;

									// A literal null target means no instance, so the target
									// becomes a type reference to the method's declaring type.
									if (PatternMatcher.IsLiteralValue(invoke.Arguments[targetIndex], null)) {
										methodReference.Target = PatternMatcher.CreateTypeReferenceExpression((ITypeReference)methodOf.Method.DeclaringType);
									}
									else {
										methodReference.Target = RewriteExpression(invoke.Arguments[targetIndex]);

										if (methodReference.Target == null) {
											return null;
										}
									}

									// A call with only two arguments has no argument array and
									// produces a call with an empty argument list. When
									// GetArrayElements returns null, the branch falls through.
									var arguments = new IExpression[0];

									if (invoke.Arguments.Count > 2) {
										arguments = GetArrayElements(invoke.Arguments[2]);
									}

									if (arguments != null) {
										var methodInvoke = new MethodInvokeExpression();

										methodInvoke.Method = methodReference;
										methodInvoke.Arguments.AddRange(arguments);
										// Takes the offset of the whole original expression, while
										// the method reference above keeps the cast's offset.
										methodInvoke.IlOffset = expression.IlOffset;

										return methodInvoke;
									}
								}
							}
						}

						// The three variants below differ only in the numbers passed to the
						// matcher. Each returns the inner cast itself, not rewritten, when it
						// wraps a method-of expression converted to the matched type name.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68502), 1, 1)) {
							var cast = invoke.Arguments[0] as ICastExpression;

							if (cast != null && PatternMatcher.MatchTypeName(cast.TargetType, StringTable.GetString(30767), StringTable.GetString(68325))) {
								var methodOf = cast.Expression as IMethodOfExpression;

								if (methodOf != null) {
									return cast;
								}
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68502), 2, 1)) {
							var cast = invoke.Arguments[0] as ICastExpression;

							if (cast != null && PatternMatcher.MatchTypeName(cast.TargetType, StringTable.GetString(30767), StringTable.GetString(68325))) {
								var methodOf = cast.Expression as IMethodOfExpression;

								if (methodOf != null) {
									return cast;
								}
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68502), 0, 2)) {
							var cast = invoke.Arguments[0] as ICastExpression;

							if (cast != null && PatternMatcher.MatchTypeName(cast.TargetType, StringTable.GetString(30767), StringTable.GetString(68325))) {
								var methodOf = cast.Expression as IMethodOfExpression;

								if (methodOf != null) {
									return cast;
								}
							}
						}

						// Only the first argument is used. A second argument, if present, is
						// ignored.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(40257), 0, 1) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(40257), 0, 2)) {
							var operand = RewriteExpression(invoke.Arguments[0]);

							if (operand != null) {
								var unary = new UnaryExpression();

								unary.Expression = operand;
								unary.Operator = UnaryOperator.BooleanNot;
								unary.IlOffset = -2;

								return unary;
							}
						}

						// Each comparison group below accepts three call shapes. It rewrites only
						// the first two arguments and ignores any others, and it needs both sides
						// non-null or it falls through.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27650), 0, 4) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68527), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27650), 0, 2)) {
							var left = RewriteExpression(invoke.Arguments[0]);
							var right = RewriteExpression(invoke.Arguments[1]);

							if (left != null && right != null) {
								var binary = new BinaryExpression();

								binary.Operator = BinaryOperator.IdentityEquality;
								binary.Left = left;
								binary.Right = right;
								binary.IlOffset = -2;

								return binary;
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68532), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27680), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27680), 0, 4)) {
							var left = RewriteExpression(invoke.Arguments[0]);
							var right = RewriteExpression(invoke.Arguments[1]);

							if (left != null && right != null) {
								var binary = new BinaryExpression();

								binary.Operator = BinaryOperator.IdentityInequality;
								binary.Left = left;
								binary.Right = right;
								binary.IlOffset = -2;

								return binary;
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68537), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27722), 0, 4) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27722), 0, 2)) {
							var left = RewriteExpression(invoke.Arguments[0]);
							var right = RewriteExpression(invoke.Arguments[1]);

							if (left != null && right != null) {
								var binary = new BinaryExpression();

								binary.Operator = BinaryOperator.GreaterThanOrEqual;
								binary.Left = left;
								binary.Right = right;
								binary.IlOffset = -2;

								return binary;
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68542), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27814), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27814), 0, 4)) {
							var left = RewriteExpression(invoke.Arguments[0]);
							var right = RewriteExpression(invoke.Arguments[1]);

							if (left != null && right != null) {
								var binary = new BinaryExpression();

								binary.Operator = BinaryOperator.GreaterThan;
								binary.Left = left;
								binary.Right = right;
								binary.IlOffset = -2;

								return binary;
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68547), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27772), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27772), 0, 4)) {
							var left = RewriteExpression(invoke.Arguments[0]);
							var right = RewriteExpression(invoke.Arguments[1]);

							if (left != null && right != null) {
								var binary = new BinaryExpression();

								binary.Operator = BinaryOperator.LessThanOrEqual;
								binary.Left = left;
								binary.Right = right;
								binary.IlOffset = -2;

								return binary;
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68552), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27848), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27848), 0, 4)) {
							var left = RewriteExpression(invoke.Arguments[0]);
							var right = RewriteExpression(invoke.Arguments[1]);

							if (left != null && right != null) {
								var binary = new BinaryExpression();

								binary.Operator = BinaryOperator.LessThan;
								binary.Left = left;
								binary.Right = right;
								binary.IlOffset = -2;

								return binary;
							}
						}

						// Operators with two or three arguments are passed whole to
						// BuildBinaryOrDelegateCall. A null result lets the chain keep looking.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(41937), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(41937), 0, 3)) {
							var result = BuildBinaryOrDelegateCall(BinaryOperator.BooleanOr, invoke.Arguments);

							if (result != null) {
								return result;
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(41946), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(41946), 0, 3)) {
							var result = BuildBinaryOrDelegateCall(BinaryOperator.BooleanAnd, invoke.Arguments);

							if (result != null) {
								return result;
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27344), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27344), 0, 3)) {
							var result = BuildBinaryOrDelegateCall(BinaryOperator.Divide, invoke.Arguments);

							if (result != null) {
								return result;
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27164), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27164), 0, 3)) {
							var result = BuildBinaryOrDelegateCall(BinaryOperator.Add, invoke.Arguments);

							if (result != null) {
								return result;
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27254), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(27254), 0, 3)) {
							var result = BuildBinaryOrDelegateCall(BinaryOperator.Subtract, invoke.Arguments);

							if (result != null) {
								return result;
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68557), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68557), 0, 3)) {
							var result = BuildBinaryOrDelegateCall(BinaryOperator.Modulus, invoke.Arguments);

							if (result != null) {
								return result;
							}
						}

						// Conversion: the second argument must be a type-of expression. When the
						// target type matches these names, no cast is added.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68566), 0, 2) || PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68088), 0, 2)) {
							var operand = RewriteExpression(invoke.Arguments[0]);
							var typeOf = invoke.Arguments[1] as ITypeOfExpression;

							if (operand != null && typeOf != null) {
								if (!PatternMatcher.MatchTypeName(typeOf.Type, StringTable.GetString(16598), StringTable.GetString(1210))) {
									// A cast is added only if the inferred type of the operand
									// differs from the target. When the two are equivalent, the
									// operand is returned bare.
									var operandType = PatternMatcher.InferExpressionType(operand, GetDeclaringType());

									if (!PatternMatcher.AreTypesEquivalent(typeOf.Type, operandType)) {
										return PatternMatcher.CreateCastExpression(typeOf.Type, operand);
									}
								}

								return operand;
							}
						}

						// Builds a try-cast node from the operand and the type-of argument, under
						// the same type-name exclusion as the conversion branch.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(40708), 0, 2)) {
							var operand = RewriteExpression(invoke.Arguments[0]);
							var typeOf = invoke.Arguments[1] as ITypeOfExpression;

							if (operand != null && typeOf != null && !PatternMatcher.MatchTypeName(typeOf.Type, StringTable.GetString(16598), StringTable.GetString(1210))) {
								var tryCast = new TryCastExpression();

								tryCast.TargetType = typeOf.Type;
								tryCast.Expression = operand;
								tryCast.IlOffset = -2;

								return tryCast;
							}
						}

						// Same guard as the try-cast branch, but it builds a can-cast test node
						// instead.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(41453), 0, 2)) {
							var operand = RewriteExpression(invoke.Arguments[0]);
							var typeOf = invoke.Arguments[1] as ITypeOfExpression;

							if (operand != null && typeOf != null && !PatternMatcher.MatchTypeName(typeOf.Type, StringTable.GetString(16598), StringTable.GetString(1210))) {
								var canCast = new CanCastExpression();

								canCast.TargetType = typeOf.Type;
								canCast.Expression = operand;
								canCast.IlOffset = -2;

								return canCast;
							}
						}

						// The one-, two- and three-argument forms all go through
						// CreateObjectFromInvoke, which receives the whole invoke. The guards that
						// differ come before that call.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(40921), 0, 1)) {
							var created = CreateObjectFromInvoke(invoke);

							if (created != null) {
								return created;
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(40921), 0, 2)) {
							var argumentArray = invoke.Arguments[1] as IArrayCreateExpression;

							// The two-argument form needs a one-dimensional argument array whose
							// length is an int literal.
							if (argumentArray != null && argumentArray.Dimensions.Count == 1) {
								var length = argumentArray.Dimensions[0] as ILiteralExpression;

								if (length != null && length.Value is int) {
									var created = CreateObjectFromInvoke(invoke);

									if (created != null) {
										return created;
									}
								}
							}
						}

						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(40921), 0, 3)) {
							var argumentArray = invoke.Arguments[1] as IArrayCreateExpression;
							var memberArray = invoke.Arguments[2] as IArrayCreateExpression;

							// The three-argument form needs two initialized one-dimensional arrays
							// with the same non-zero number of elements. Two against two passes,
							// while zero against zero or two against three fails.
							if (argumentArray != null && memberArray != null && argumentArray.Dimensions.Count == 1 && memberArray.Dimensions.Count == 1 && argumentArray.Initializer != null && memberArray.Initializer != null && argumentArray.Initializer.Expressions.Count > 0 && argumentArray.Initializer.Expressions.Count == memberArray.Initializer.Expressions.Count) {
								var created = CreateObjectFromInvoke(invoke);

								if (created != null) {
									return created;
								}
							}
						}

						// The element type is taken from the type-of first argument, and the
						// elements come from the second argument through GetArrayElements.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68575), 0, 2)) {
							var typeOf = invoke.Arguments[0] as ITypeOfExpression;

							if (typeOf != null) {
								var elements = GetArrayElements(invoke.Arguments[1]);

								if (elements != null) {
									var arrayCreate = new ArrayCreateExpression();

									arrayCreate.Type = typeOf.Type;
									arrayCreate.Initializer = new BlockExpression();
									arrayCreate.Initializer.Expressions.AddRange(elements);
									arrayCreate.Initializer.IlOffset = -2;
									arrayCreate.IlOffset = -2;

									return arrayCreate;
								}
							}
						}

						// Produces an indexer with exactly one index, built from the rewritten
						// second argument.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68592), 0, 2)) {
							var target = RewriteExpression(invoke.Arguments[0]);
							var index = RewriteExpression(invoke.Arguments[1]);

							if (target != null && index != null) {
								var indexer = new ArrayIndexerExpression();

								indexer.Target = target;
								indexer.Indices.Add(index);
								indexer.IlOffset = -2;

								return indexer;
							}
						}

						// Unwraps a single argument, but unlike the first branch it rewrites that
						// argument recursively and falls through if the result is null.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68601), 0, 1)) {
							var inner = RewriteExpression(invoke.Arguments[0]);

							if (inner != null) {
								return inner;
							}
						}

						// Lambda: the second argument must produce a list of variable references,
						// and the first argument is the body.
						if (PatternMatcher.IsInvokeOfMethod(invoke, StringTable.GetString(63954), 0, StringTable.GetString(68316), 1, 2)) {
							var variables = GetArrayVariableReferences(invoke.Arguments[1]);

							if (variables != null) {
								// -1 marks the depth as not yet computed, so the statement count
								// of the method is taken only once per rewriter.
								if (nestingDepth == -1) {
									nestingDepth = PatternMatcher.CountStatements(methodDeclaration);
								}

								var collector = new ParameterCollector(variables);

								// The collector starts from the current depth and walks both the
								// body and the parameter array. Its final count is stored back, so
								// a later lambda starts from where this one ended.
								collector.SetInitialCount(nestingDepth);
								collector.TransformExpression(invoke.Arguments[0]);
								collector.TransformExpression(invoke.Arguments[1]);

								nestingDepth = collector.VariableCount();

								var parameters = collector.GetParameters();

								if (parameters != null) {
									var map = collector.GetVariableMap();

									// The collector's map entries are added only for the duration
									// of the body rewrite, and they are removed before the result
									// is checked. If they cannot be added, the lambda branch gives
									// up.
									if (AddDictionaryEntries(map)) {
										var body = RewriteExpression(invoke.Arguments[0]);

										RemoveDictionaryEntries(map);

										if (body != null) {
											var lambda = new LambdaExpression();

											lambda.Body = body;
											lambda.Parameters.AddRange(parameters);
											lambda.IlOffset = -2;

											return lambda;
										}
									}
								}
							}
						}
					}

					// No branch produced a node. Callers such as the element loop and the
					// method-target rewrite treat null as failure.
					return null;
				}
				catch (Exception ex) {
					// Reports the exception with the method, the rewriter and the expression, then
					// rethrows with the original stack. Because of the recursion, one failure is
					// reported once for each nested call.
					ExceptionReporter.Report(ex, 9406, new object[] { methodDeclaration, this, expression });
					throw;
				}
			}
		}
	}
}
