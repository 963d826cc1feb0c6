/*
 * Rewrites a Reflector code model in place through a set of independent passes that each override
 * a few visitor hooks and hand everything else to the base transformer. Argument expressions are
 * re-marked as by-reference or out depending on the called parameter. Standalone prefix increments
 * become postfix, and negated or boolean-compared conditions are simplified. Literals are coerced
 * to the type their context expects, and variable declarations are merged with their first
 * assignment or moved into the nested block that alone uses them. Passes that carry context
 * (expected type, return type, owner type) save the old value, set the new one, recurse and
 * restore, so nested constructs see their own context.
 */
using System;
using System.Collections;
using Reflector;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using CodeModelCopying;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		private sealed partial class ArgumentTypeRewriter : ControlFlowSimplifier.RewriterBase
		{
			private IExpression WrapAddressOfReference(IExpression expression, IType targetType)
			{
				// Only a by-reference target type changes the expression; any other type returns
				// it untouched.
				IReferenceType referenceType = targetType as IReferenceType;
				if (referenceType != null)
				{
					IAddressOfExpression addressOfExpression = expression as IAddressOfExpression;
					if (addressOfExpression != null)
					{
						// An address-of taken for a reference parameter is turned into an
						// address-reference over the same operand, with IlOffset set to -2.
						return new AddressReferenceExpression
						{
							Expression = addressOfExpression.Expression,
							IlOffset = -2
						};
					}
				}
				return expression;
			}

			private IExpression RewriteOutArgument(IExpression expression, IMethodReference methodReference, int index)
			{
				// Precondition: index must be valid for the method's parameters. Non-reference
				// parameters fall through and return the argument unchanged.
				IReferenceType referenceType = ((IMethodSignature)methodReference).Parameters[index].ParameterType as IReferenceType;
				if (referenceType != null)
				{
					IAddressOutExpression addressOutExpression = expression as IAddressOutExpression;
					if (addressOutExpression != null)
					{
						// Arguments already marked as out or address-of are kept as they are.
						return addressOutExpression;
					}
					IAddressOfExpression addressOfExpression = expression as IAddressOfExpression;
					if (addressOfExpression != null)
					{
						return addressOfExpression;
					}
					IAddressReferenceExpression addressReferenceExpression = expression as IAddressReferenceExpression;
					if (addressReferenceExpression != null)
					{
						// Telling out from ref needs the parameter's attributes, which only the
						// resolved declaration carries; if it cannot be resolved the
						// address-reference is kept.
						IMethodDeclaration methodDeclaration = methodReference.Resolve();
						if (methodDeclaration != null)
						{
							bool flag = false;
							ICustomAttributeCollection attributes = ((IMethodSignature)methodDeclaration).Parameters[index].Attributes;
							// OutAttribute sets the flag, but InAttribute clears it and stops the
							// scan, so a parameter with both stays by-reference whatever their
							// order.
							for (int i = 0; i < attributes.Count; i++)
							{
								if (PatternMatcher.MatchTypeName(attributes[i].Constructor.DeclaringType, "System.Runtime.InteropServices", "OutAttribute"))
								{
									flag = true;
								}
								if (PatternMatcher.MatchTypeName(attributes[i].Constructor.DeclaringType, "System.Runtime.InteropServices", "InAttribute"))
								{
									flag = false;
									break;
								}
							}
							if (flag)
							{
								return new AddressOutExpression
								{
									Expression = addressReferenceExpression.Expression,
									IlOffset = -2
								};
							}
						}
					}
					else
					{
						// Any other argument passed to a by-reference parameter is wrapped as an
						// address-reference, keeping the argument's own IlOffset.
						return new AddressReferenceExpression
						{
							Expression = expression,
							IlOffset = expression.IlOffset
						};
					}
				}
				return expression;
			}
		}
		private sealed class PostfixIncrementRewriter : ControlFlowSimplifier.RewriterBase
		{
			public override IStatement TransformExpressionStatement(IExpressionStatement expressionStatement)
			{
				// Only an increment or decrement that is a whole statement is touched; its value
				// is discarded there, so prefix and postfix forms behave the same.
				IUnaryExpression unaryExpression = expressionStatement.Expression as IUnaryExpression;
				if (unaryExpression != null)
				{
					if (unaryExpression.Operator == UnaryOperator.PreIncrement)
					{
						unaryExpression.Operator = UnaryOperator.PostIncrement;
					}
					if (unaryExpression.Operator == UnaryOperator.PreDecrement)
					{
						unaryExpression.Operator = UnaryOperator.PostDecrement;
					}
				}
				// The base call then transforms the statement's subexpressions.
				return base.TransformExpressionStatement(expressionStatement);
			}
		}
		/// <summary>
		/// Declares no overrides, so a pass with it only runs the base rewriter's behaviour.
		/// </summary>
		private sealed class IdentityTransform : ControlFlowSimplifier.RewriterBase
		{
		}
		private sealed partial class ExpressionNormalizer : ControlFlowSimplifier.RewriterBase
		{
			public override IExpression TransformExpression(IExpression value)
			{
				// Children are transformed first and the result is normalized, so rewriting
				// proceeds bottom-up and each parent sees already simplified operands.
				return this.NormalizeExpression(base.TransformExpression(value));
			}

			/// <summary>
			/// A negated comparison or test is written as the opposite one: !(a == b) as a != b.
			/// </summary>
			private IExpression ApplyFirstPass(IExpression expression)
			{
				IUnaryExpression unary = expression as IUnaryExpression;
				if (unary != null && unary.Operator == UnaryOperator.BooleanNot && (unary.Expression is IBinaryExpression || unary.Expression is IUnaryExpression))
				{
					IExpression negated = PatternMatcher.NegateCondition(unary.Expression);
					// If negating merely wraps the same operand in another not, the original
					// expression is kept.
					if (!(negated is IUnaryExpression && ((IUnaryExpression)negated).Expression == unary.Expression))
					{
						return negated;
					}
				}
				return expression;
			}

			/// <summary>
			/// A comparison with true or false is written as the test itself or its negation.
			/// </summary>
			private IExpression ApplySecondPass(IExpression expression)
			{
				IBinaryExpression binary = expression as IBinaryExpression;
				if (binary != null && (binary.Operator == BinaryOperator.ValueEquality || binary.Operator == BinaryOperator.IdentityEquality || binary.Operator == BinaryOperator.ValueInequality || binary.Operator == BinaryOperator.IdentityInequality))
				{
					ILiteralExpression literal = binary.Right as ILiteralExpression;
					if (literal != null && literal.Value is bool)
					{
						bool equality = binary.Operator == BinaryOperator.ValueEquality || binary.Operator == BinaryOperator.IdentityEquality;
						// Operator kind and literal decide the outcome: x == true and x != false
						// give x; x == false and x != true give the negation of x. Only a literal
						// on the right side is recognised.
						return (equality == (bool)literal.Value) ? binary.Left : PatternMatcher.NegateCondition(binary.Left);
					}
				}
				return expression;
			}

			private IExpression NormalizeExpression(IExpression expression)
			{
				// The first pass runs before the second, so !(x == true) becomes x != true and
				// then !x within one call.
				expression = this.ApplyFirstPass(expression);
				expression = this.ApplySecondPass(expression);
				return expression;
			}
		}
		private partial class TypeInferenceRewriter : ControlFlowSimplifier.RewriterBase
		{
			/// <summary>
			/// Expected type of the expression currently being rewritten; CoerceExpression sets it
			/// for the span of one TransformExpression call and restores it afterwards, and it is
			/// null when no type is expected.
			/// </summary>
			private IType targetType;

			/// <summary>
			/// Declaring type of the method being transformed, used for type lookups when
			/// GetDeclaringType returns null.
			/// </summary>
			private ITypeDeclaration fallbackDeclaration;

			/// <summary>
			/// Return type of the innermost anonymous method being transformed; null outside any
			/// anonymous method.
			/// </summary>
			private IType anonymousReturnType;

			public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration method)
			{
				ITypeReference owner = method.DeclaringType as ITypeReference;
				if (owner != null)
				{
					// The declaring type is used directly when it is already a declaration,
					// otherwise it is resolved. A method whose declaring type is not a type
					// reference leaves the previous fallback in place.
					this.fallbackDeclaration = owner as ITypeDeclaration ?? owner.Resolve();
				}
				return base.TransformMethodDeclaration(method);
			}

			/// <summary>
			/// Rewrites the expression with the type it is expected to have: a literal becomes a
			/// literal of that type, and both results of a conditional expression get it. Without
			/// a type only the parts of the expression are rewritten.
			/// </summary>
			private IExpression CoerceExpression(IExpression expression, IType type)
			{
				if (expression == null)
				{
					return null;
				}
				// The expected type is saved and restored around the recursive transform, so
				// nested coercions such as a method argument inside a return expression do not
				// leak their type into the outer expression.
				IType saved = this.targetType;
				this.targetType = type;
				expression = this.TransformExpression(expression);
				this.targetType = saved;
				IConditionExpression condition = expression as IConditionExpression;
				if (condition != null)
				{
					// Both branches of a conditional get the same expected type, so for an int
					// context c ? 'a' : 0 has each branch literal converted on its own.
					condition.Then = this.CoerceExpression(condition.Then, type);
					condition.Else = this.CoerceExpression(condition.Else, type);
					return condition;
				}
				// Any other expression goes to ConvertLiteral with the expected type, which may be
				// null.
				return PatternMatcher.ConvertLiteral(expression, type);
			}

			private IType GetReturnType()
			{
				// Inside an anonymous method, return statements return from that method, so its
				// return type takes precedence over the enclosing method's.
				if (this.anonymousReturnType != null)
				{
					return this.anonymousReturnType;
				}
				return ((IMethodSignature)(IMethodDeclaration)this.GetCurrentMethod()).ReturnType.Type;
			}

			public override IExpression TransformAnonymousMethodExpression(IAnonymousMethodExpression anonymousMethodExpression)
			{
				// The previous value is restored after the body, so a return after a nested
				// anonymous method again uses the outer one's type.
				IType previousReturnType = this.anonymousReturnType;
				this.anonymousReturnType = anonymousMethodExpression.ReturnType.Type;
				IExpression result = base.TransformAnonymousMethodExpression(anonymousMethodExpression);
				this.anonymousReturnType = previousReturnType;
				return result;
			}

			protected IType TargetType
			{
				get
				{
					return this.targetType;
				}
			}

			protected ITypeReference ResolveTypeReference(string namespaceName, string name)
			{
				// Type names are looked up from the type currently being transformed, falling back
				// to the method's declaring type.
				ITypeDeclaration declaration = this.GetDeclaringType();
				if (declaration == null)
				{
					declaration = this.fallbackDeclaration;
				}
				return PatternMatcher.FindType(declaration, namespaceName, name);
			}

			private IExpression RewriteOrOperands(IExpression expression, IType type)
			{
				IBinaryExpression binaryExpression = expression as IBinaryExpression;
				// Chains of || are walked down recursively, so in a || b || c each of a, b and c
				// is coerced to the type, while the || nodes themselves are not.
				if (binaryExpression != null && binaryExpression.Operator == BinaryOperator.BooleanOr)
				{
					binaryExpression.Left = this.RewriteOrOperands(binaryExpression.Left, type);
					binaryExpression.Right = this.RewriteOrOperands(binaryExpression.Right, type);
					return binaryExpression;
				}
				return this.CoerceExpression(expression, type);
			}

			public override ICustomAttribute TransformCustomAttribute(ICustomAttribute attribute)
			{
				IMethodReference constructor = attribute.Constructor;
				for (int i = 0; i < attribute.Arguments.Count; i++)
				{
					// Arguments beyond the constructor's parameter count get no expected type and
					// are only rewritten in their parts.
					IType type = (i >= ((IMethodSignature)constructor).Parameters.Count) ? null : ((IMethodSignature)constructor).Parameters[i].ParameterType;
					attribute.Arguments[i] = this.CoerceExpression(attribute.Arguments[i], type);
				}
				return attribute;
			}

			public override IStatement TransformMethodReturnStatement(IMethodReturnStatement statement)
			{
				IType type = this.GetReturnType();
				// The expected type is the anonymous method's return type when inside one,
				// otherwise the current method's.
				statement.Expression = this.CoerceExpression(statement.Expression, type);
				return statement;
			}

			public override IExpression TransformAssignExpression(IAssignExpression assignExpression)
			{
				// The target's type is inferred before the target is rewritten, and that type then
				// drives the coercion of the assigned value.
				IType type = PatternMatcher.InferExpressionType(assignExpression.Target, this.GetDeclaringType());
				assignExpression.Target = this.CoerceExpression(assignExpression.Target, null);
				assignExpression.Expression = this.CoerceExpression(assignExpression.Expression, type);
				return assignExpression;
			}

			public override IExpression TransformArrayIndexerExpression(IArrayIndexerExpression arrayIndexerExpression)
			{
				for (int i = 0; i < arrayIndexerExpression.Indices.Count; i++)
				{
					// Every array index is coerced to Int32, resolved from the current or fallback
					// declaring type.
					arrayIndexerExpression.Indices[i] = this.CoerceExpression(arrayIndexerExpression.Indices[i], this.ResolveTypeReference("System", "Int32"));
				}
				arrayIndexerExpression.Target = this.CoerceExpression(arrayIndexerExpression.Target, null);
				return arrayIndexerExpression;
			}

			public override IExpression TransformPropertyIndexerExpression(IPropertyIndexerExpression propertyIndexerExpression)
			{
				for (int i = 0; i < propertyIndexerExpression.Indices.Count; i++)
				{
					// Precondition: the property has at least as many parameters as the indexer
					// has indices. The indexer's target is not rewritten by this override.
					IType type = propertyIndexerExpression.Target.Property.Parameters[i].ParameterType;
					propertyIndexerExpression.Indices[i] = this.CoerceExpression(propertyIndexerExpression.Indices[i], type);
				}
				return propertyIndexerExpression;
			}

			public override IExpression TransformMethodInvokeExpression(IMethodInvokeExpression methodInvokeExpression)
			{
				IMethodReferenceExpression methodReferenceExpression = methodInvokeExpression.Method as IMethodReferenceExpression;
				if (methodReferenceExpression != null)
				{
					IMethodReference method = methodReferenceExpression.Method;
					// Arguments are coerced only when the argument count equals the parameter
					// count; when the counts differ the arguments are left as they are.
					if (methodInvokeExpression.Arguments.Count == ((IMethodSignature)method).Parameters.Count)
					{
						for (int i = 0; i < methodInvokeExpression.Arguments.Count; i++)
						{
							IType type = ((IMethodSignature)method).Parameters[i].ParameterType;
							methodInvokeExpression.Arguments[i] = this.CoerceExpression(methodInvokeExpression.Arguments[i], type);
						}
					}
					// The receiver is rewritten with no expected type.
					methodReferenceExpression.Target = this.CoerceExpression(methodReferenceExpression.Target, null);
				}
				else
				{
					// A call through anything other than a method reference, such as a delegate
					// expression, has only its callee rewritten; its arguments are not coerced.
					methodInvokeExpression.Method = this.CoerceExpression(methodInvokeExpression.Method, null);
				}
				return methodInvokeExpression;
			}

			public override IExpression TransformObjectCreateExpression(IObjectCreateExpression objectCreateExpression)
			{
				if (objectCreateExpression.Arguments.Count > 0)
				{
					IMethodReference constructor = objectCreateExpression.Constructor;
					// As with method calls, constructor arguments are coerced only when their
					// count equals the parameter count.
					if (objectCreateExpression.Arguments.Count == ((IMethodSignature)constructor).Parameters.Count)
					{
						for (int i = 0; i < objectCreateExpression.Arguments.Count; i++)
						{
							IType type = ((IMethodSignature)constructor).Parameters[i].ParameterType;
							objectCreateExpression.Arguments[i] = this.CoerceExpression(objectCreateExpression.Arguments[i], type);
						}
					}
				}
				return objectCreateExpression;
			}
		}
		private sealed class SimpleTypeInferenceRewriter : ControlFlowSimplifier.TypeInferenceRewriter
		{
		}
		private sealed partial class RedundantInitializerRemover : CodeModelTransformer
		{
			/// <summary>
			/// The null stored into the variable is never read: the next statement that refers to
			/// the variable assigns it anew.
			/// </summary>
			private bool IsRedundantInitializer(IBlockStatement block, IVariableReferenceExpression variable, ILiteralExpression literal)
			{
				// Whether the null can be dropped is decided by StatementInliningPass over the
				// whole block, for the resolved variable.
				return StatementInliningPass.CanRemoveLiteralAssignment(block, variable.Variable.Resolve(), literal);
			}

			public override IStatement TransformBlockStatement(IBlockStatement blockStatement)
			{
				int i;
				// Skips the leading run of declaration statements; i ends at the first statement
				// that is not a declaration.
				for (i = 0; i < blockStatement.Statements.Count; i++)
				{
					IExpressionStatement expressionStatement = blockStatement.Statements[i] as IExpressionStatement;
					if (expressionStatement == null)
					{
						break;
					}
					IVariableDeclarationExpression declaration = expressionStatement.Expression as IVariableDeclarationExpression;
					if (declaration == null)
					{
						break;
					}
				}
				// j-- and j++ cancel out, so j stays at i: each removal shifts the next statement
				// to the same index and the loop ends at the first statement that does not match.
				// For "string s; s = null; s = F();" the null assignment at index 1 is removed and
				// s = F() then stops the scan.
				for (int j = i; j < blockStatement.Statements.Count; j--, j++)
				{
					IAssignExpression assignExpression = PatternMatcher.GetAssignExpression(blockStatement.Statements[j]);
					if (assignExpression == null)
					{
						break;
					}
					IVariableReferenceExpression variableReference = assignExpression.Target as IVariableReferenceExpression;
					ILiteralExpression literal = assignExpression.Expression as ILiteralExpression;
					// Only an assignment of a null literal to a variable is a candidate; the first
					// other statement ends the run.
					if (variableReference == null || literal == null || literal.Value != null || !this.IsRedundantInitializer(blockStatement, variableReference, literal))
					{
						break;
					}
					blockStatement.Statements.RemoveAt(j);
				}
				return blockStatement;
			}
		}
		private sealed class ConstantLocalPropagator : ControlFlowSimplifier.RewriterBase
		{
			/// <summary>
			/// A literal assignment is removed only when this depth equals 1 and the variable is
			/// tracked.
			/// </summary>
			private int assignmentDepth = 0;

			/// <summary>
			/// Variables whose literal assignments may be removed; a non-literal assignment at
			/// depth 0 removes the variable from the list.
			/// </summary>
			private ArrayList trackedVariables = new ArrayList();

			public override IStatement TransformBlockStatement(IBlockStatement blockStatement)
			{
				for (int i = 0; i < blockStatement.Statements.Count; i++)
				{
					IExpressionStatement expressionStatement = PatternMatcher.GetStatementAt(blockStatement, i) as IExpressionStatement;
					if (expressionStatement != null)
					{
						IAssignExpression assignExpression = expressionStatement.Expression as IAssignExpression;
						if (assignExpression != null)
						{
							IVariableReferenceExpression variableReference = assignExpression.Target as IVariableReferenceExpression;
							if (variableReference != null)
							{
								IVariableDeclaration variable = variableReference.Variable.Resolve();
								// Only variables of simple primitive types are considered.
								if (variable != null && PatternMatcher.IsPrimitiveSimpleType(variable.VariableType))
								{
									ILiteralExpression literal = assignExpression.Expression as ILiteralExpression;
									if (literal != null)
									{
										// Literal assignments that are kept are skipped without
										// being transformed, since the continue bypasses the
										// TransformStatement call below.
										if (this.assignmentDepth != 1 || !this.trackedVariables.Contains(variable))
										{
											continue;
										}
										ILabeledStatement labeledStatement = blockStatement.Statements[i] as ILabeledStatement;
										if (labeledStatement != null)
										{
											// A labeled statement keeps its label so jumps to it
											// stay valid; only the statement under it is cleared.
											labeledStatement.Statement = null;
											continue;
										}
										blockStatement.Statements.RemoveAt(i);
										// Stepping back keeps the loop on the statement that moved
										// into the removed slot.
										i--;
										continue;
									}
									else if (this.assignmentDepth == 0 && this.trackedVariables.Contains(variable))
									{
										this.trackedVariables.Remove(variable);
									}
								}
							}
						}
					}
					// Statements that are not literal assignments to a variable are transformed
					// recursively.
					blockStatement.Statements[i] = this.TransformStatement(blockStatement.Statements[i]);
				}
				return blockStatement;
			}
		}
		private sealed partial class LoopVariableInliner : ControlFlowSimplifier.RewriterBase
		{
			/// <summary>
			/// Use counts for the whole current method, built on the first CountVariableUses call
			/// and reused afterwards.
			/// </summary>
			private ControlFlowSimplifier.UsageCounter usageCounter = null;

			public override IStatement TransformBlockStatement(IBlockStatement blockStatement)
			{
				IMethodDeclaration method = (IMethodDeclaration)this.GetCurrentMethod();
				// Declarations are visited from the end of the block backwards, so removing one
				// does not shift the declarations still to be visited.
				for (int i = blockStatement.Statements.Count - 1; i >= 0; i--)
				{
					IExpressionStatement expressionStatement = blockStatement.Statements[i] as IExpressionStatement;
					if (expressionStatement != null)
					{
						IVariableDeclarationExpression declaration = expressionStatement.Expression as IVariableDeclarationExpression;
						if (declaration != null)
						{
							// Scans forward from the declaration for the first assignment to it or
							// the first statement that uses it.
							for (int j = i; j < blockStatement.Statements.Count; j++)
							{
								IAssignExpression assignExpression = PatternMatcher.GetAssignExpression(blockStatement.Statements[j]);
								IForStatement forStatement;
								// A for loop whose initializer assigns a variable, where the for
								// loop holds every use of the declared variable in the method, is
								// treated as that assignment, so the declaration can merge into
								// the initializer.
								if (assignExpression == null && (forStatement = (PatternMatcher.GetStatementAt(blockStatement, j) as IForStatement)) != null && this.CountVariableUses(declaration.Variable) == this.CountVariableUses(declaration.Variable, forStatement))
								{
									IAssignExpression initializer = PatternMatcher.GetAssignExpression(forStatement.Initializer);
									if (initializer != null && initializer.Target is IVariableReferenceExpression)
									{
										assignExpression = initializer;
									}
								}
								IUsingStatement usingStatement;
								if (assignExpression == null && (usingStatement = (PatternMatcher.GetStatementAt(blockStatement, j) as IUsingStatement)) != null)
								{
									IAssignExpression usingAssign;
									// A using statement whose resource assignment targets the
									// declared variable may take over the declaration.
									if ((usingAssign = (usingStatement.Expression as IAssignExpression)) != null && usingAssign.Target.Equals(declaration))
									{
										int usingUses = this.CountVariableUses(declaration.Variable, usingStatement);
										int totalUses = this.CountVariableUses(declaration.Variable);
										// When the using holds every use, the declaration becomes
										// the resource's target and the standalone declaration is
										// removed.
										if (totalUses == usingUses)
										{
											usingAssign.Target = declaration;
											blockStatement.Statements.RemoveAt(i);
											continue;
										}
										else if (usingUses == 1)
										{
											IAssignExpression innerAssign = usingAssign.Expression as IAssignExpression;
											if (innerAssign != null)
											{
												IVariableReferenceExpression innerTarget = innerAssign.Target as IVariableReferenceExpression;
												if (innerTarget != null)
												{
													usingStatement.Expression = innerAssign;
													if (this.CountVariableUses(declaration.Variable, blockStatement) == 0)
													{
														blockStatement.Statements.RemoveAt(i);
														continue;
													}
												}
											}
										}
									}
								}
								if (assignExpression != null)
								{
									ControlFlowSimplifier.UsageCounter expressionCounter = new ControlFlowSimplifier.UsageCounter();
									expressionCounter.VisitExpression(assignExpression.Expression);
									// If the assigned value reads the variable itself, as in x = x
									// + 1, it cannot become the initializer and the scan stops.
									if (expressionCounter.GetUseCount(declaration.Variable) != 0)
									{
										break;
									}
									IVariableReferenceExpression target = assignExpression.Target as IVariableReferenceExpression;
									// For "int x; x = 5;" the assignment takes over the
									// declaration as its target and the standalone declaration is
									// removed, giving "int x = 5;"; the IlOffset is moved to the
									// target's start.
									if (target != null && target.Equals(declaration))
									{
										assignExpression.IlOffset = target.StartIlOffset;
										assignExpression.Target = declaration;
										blockStatement.Statements.RemoveAt(i);
										break;
									}
								}
								IStatement statement;
								if ((statement = PatternMatcher.GetStatementAt(blockStatement, j)) != null)
								{
									ControlFlowSimplifier.UsageCounter statementCounter = new ControlFlowSimplifier.UsageCounter();
									statementCounter.VisitStatement(statement);
									int uses = statementCounter.GetUseCount(declaration.Variable);
									// The first later statement that uses the variable ends the
									// scan, whether or not the declaration could be moved into one
									// of its nested blocks.
									if (uses != 0)
									{
										IConditionStatement conditionStatement;
										if ((conditionStatement = (statement as IConditionStatement)) != null && (this.TryMoveDeclarationInto(conditionStatement.Then, blockStatement, i) || this.TryMoveDeclarationInto(conditionStatement.Else, blockStatement, i)))
										{
											break;
										}
										IForStatement forBody;
										if ((forBody = (statement as IForStatement)) != null && this.TryMoveDeclarationInto(forBody.Body, blockStatement, i))
										{
											break;
										}
										IForEachStatement forEachStatement;
										if ((forEachStatement = (statement as IForEachStatement)) != null && this.TryMoveDeclarationInto(forEachStatement.Body, blockStatement, i))
										{
											break;
										}
										IWhileStatement whileStatement;
										if ((whileStatement = (statement as IWhileStatement)) != null && this.TryMoveDeclarationInto(whileStatement.Body, blockStatement, i))
										{
											break;
										}
										IDoStatement doStatement;
										if ((doStatement = (statement as IDoStatement)) != null && this.TryMoveDeclarationInto(doStatement.Body, blockStatement, i))
										{
											break;
										}
										ILockStatement lockStatement;
										if ((lockStatement = (statement as ILockStatement)) != null && this.TryMoveDeclarationInto(lockStatement.Body, blockStatement, i))
										{
											break;
										}
										IUsingStatement usingBody;
										if ((usingBody = (statement as IUsingStatement)) != null && this.TryMoveDeclarationInto(usingBody.Body, blockStatement, i))
										{
											break;
										}
										IFixedStatement fixedStatement;
										if ((fixedStatement = (statement as IFixedStatement)) != null && this.TryMoveDeclarationInto(fixedStatement.Body, blockStatement, i))
										{
											break;
										}
										ISwitchStatement switchStatement;
										if ((switchStatement = (statement as ISwitchStatement)) != null)
										{
											// Within a switch, the first case body that accepts
											// the declaration stops the search over cases.
											foreach (ISwitchCase switchCase in switchStatement.Cases)
											{
												if (this.TryMoveDeclarationInto(switchCase.Body, blockStatement, i))
												{
													break;
												}
											}
										}
										ITryCatchFinallyStatement tryStatement;
										// Any statement that is not a try statement ends the scan
										// here; a try statement first offers its try, finally and
										// fault blocks, then its catch bodies below.
										if ((tryStatement = (statement as ITryCatchFinallyStatement)) == null || this.TryMoveDeclarationInto(tryStatement.Try, blockStatement, i) || this.TryMoveDeclarationInto(tryStatement.Finally, blockStatement, i) || this.TryMoveDeclarationInto(tryStatement.Fault, blockStatement, i))
										{
											break;
										}
										foreach (ICatchClause catchClause in tryStatement.CatchClauses)
										{
											if (this.TryMoveDeclarationInto(catchClause.Body, blockStatement, i))
											{
												break;
											}
										}
										break;
									}
								}
							}
						}
					}
				}
				// Folds "T x = a; y = x;" into "y = a;" when x is used exactly once in the method
				// and the reorder has no conflicting side effects.
				for (int k = 0; k < blockStatement.Statements.Count - 1; k++)
				{
					IAssignExpression first = PatternMatcher.GetAssignExpression(blockStatement.Statements[k]);
					IAssignExpression second = PatternMatcher.GetAssignExpression(blockStatement.Statements[k + 1]);
					if (first != null && second != null)
					{
						IVariableDeclarationExpression declaration = first.Target as IVariableDeclarationExpression;
						if (declaration != null)
						{
							ControlFlowSimplifier.UsageCounter methodCounter = new ControlFlowSimplifier.UsageCounter();
							// The count is taken over the whole method, not just this block, so a
							// use elsewhere prevents the fold.
							methodCounter.VisitMethodDeclaration(method);
							if (declaration.Equals(second.Expression) && methodCounter.GetUseCount(declaration.Variable) == 1 && !this.HasConflictingAccess(first, second))
							{
								second.Expression = first.Expression;
								blockStatement.Statements.RemoveAt(k);
							}
						}
					}
				}
				return base.TransformBlockStatement(blockStatement);
			}

			/// <summary>
			/// The declaration at the index moves to the start of the nested block when every use
			/// of its variable in the method lies in that block.
			/// </summary>
			private bool TryMoveDeclarationInto(IBlockStatement target, IBlockStatement block, int index)
			{
				IExpressionStatement statement = block.Statements[index] as IExpressionStatement;
				IVariableDeclarationExpression declaration = (statement != null) ? statement.Expression as IVariableDeclarationExpression : null;
				// Moving requires at least one use inside the target and no use outside it; a null
				// target or a non-declaration at the index also refuses.
				if (target == null || declaration == null || this.CountVariableUses(declaration.Variable, target) == 0 || this.CountVariableUses(declaration.Variable) != this.CountVariableUses(declaration.Variable, target))
				{
					return false;
				}
				block.Statements.RemoveAt(index);
				// The declaration goes to the start of the nested block, ahead of every use inside
				// it.
				target.Statements.Insert(0, statement);
				return true;
			}

			/// <summary>
			/// Folding "T x = a; y = x;" into "y = a;" moves a past the evaluation of y; that is safe
			/// when one of the two has no effect.
			/// </summary>
			private bool HasConflictingAccess(IAssignExpression first, IAssignExpression second)
			{
				// A conflict needs both a non-simple value being moved and a target that is not a
				// plain variable and is not simple itself, judged by IsSimpleExpression.
				return !IsSimpleExpression(first.Expression) && !(second.Target is IVariableReferenceExpression || second.Target is IVariableDeclarationExpression || IsSimpleExpression(second.Target));
			}

			private int CountVariableUses(IVariableDeclaration variableDeclaration)
			{
				if (this.usageCounter == null)
				{
					IMethodDeclaration method = (IMethodDeclaration)this.GetCurrentMethod();
					this.usageCounter = new ControlFlowSimplifier.UsageCounter();
					this.usageCounter.VisitMethodDeclaration(method);
				}
				return this.usageCounter.GetUseCount(variableDeclaration);
			}

			private int CountVariableUses(IVariableDeclaration variableDeclaration, IStatement statement)
			{
				// A fresh counter is built on each call, so these counts reflect the statement as
				// it is at the time of the call.
				ControlFlowSimplifier.UsageCounter counter = new ControlFlowSimplifier.UsageCounter();
				counter.VisitStatement(statement);
				return counter.GetUseCount(variableDeclaration);
			}
		}
		private sealed partial class DeclaredTypeHolder : CodeModelTransformer
		{
			/// <summary>
			/// Type declaration currently being transformed; for nested types it holds the
			/// innermost one.
			/// </summary>
			private IType OwnerType;

			public override ITypeDeclaration TransformTypeDeclaration(ITypeDeclaration value)
			{
				IType ownerType = OwnerType;
				// The outer owner is saved and restored around the base call, so after a nested
				// type finishes its members see the enclosing type again.
				OwnerType = value;
				value = base.TransformTypeDeclaration(value);
				OwnerType = ownerType;
				return value;
			}

			/// <summary>
			/// The uses of the method's variables are counted before its blocks are pruned.
			/// </summary>
			public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration value)
			{
				// A fresh counter is built for each method, so counts from one method never carry
				// over to the next.
				UsageTracker = new UsageCounter();
				UsageTracker.VisitMethodDeclaration(value);
				return base.TransformMethodDeclaration(value);
			}
		}
	}
}
