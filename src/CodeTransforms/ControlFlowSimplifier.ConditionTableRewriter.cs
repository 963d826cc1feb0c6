/*
 * Pulls code reached only through jumps up into the switch cases that jump to it, and recognises
 * one initialisation pattern for a table-typed field. RewriteSwitchGotos finds a case whose whole
 * body is one goto, then moves the labelled run it targets into that case, using ContainsGotoTo to
 * decide when to add an explicit jump. SplitOrConditions, GetComparableValue and GetBitwiseOrValue
 * flatten `||` conditions and fold literals, constant fields and `|` into values that CasesOverlap
 * and CaseValuesOrdered compare. IsTableField and IsTableType are shared by FindTableField and
 * ConditionTableRewriter. ConditionTableRewriter strips the initialisation sequence and fills its
 * caseTables map, so CaseTables holds entries only after blocks have passed through
 * TransformBlockStatement.
 */
using System;
using System.Collections;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using CodeModelCopying;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		private sealed partial class BlockOptimizer : RewriterBase
		{
			public BlockOptimizer()
			{
			}

			/// <summary>
			/// Edits `block` in place. For each switch, a case whose body is just `goto L` gets the
			/// statements from label L up to the next goto, return, throw or label. This happens
			/// only when the statement before L is itself a goto, return or throw, so L is not
			/// reached by falling through. It also needs CountGotoReferences to report a single
			/// reference to L. When exitLabel is given and the run reaches the end of the block,
			/// the run is moved and a goto to exitLabel is appended to the case.
			/// </summary>
			private void RewriteSwitchGotos(IBlockStatement block, ILabeledStatement exitLabel)
			{
				// The method is needed for CountGotoReferences, which counts jumps to a label
				// across the whole method, not only this block.
				IMethodDeclaration method = (IMethodDeclaration)GetCurrentMethod();
				// The count is read again on every pass because statements are inserted into and
				// removed from `block` further down.
				for (int statementIndex = 0; statementIndex < ((ICollection)block.Statements).Count; statementIndex++)
				{
					ISwitchStatement switchStatement = PatternMatcher.GetStatementAt(block, statementIndex) as ISwitchStatement;
					if (switchStatement != null)
					{
						for (int caseIndex = 0; caseIndex < ((ICollection)switchStatement.Cases).Count; caseIndex++)
						{
							ISwitchCase switchCase = switchStatement.Cases[caseIndex];
							if (((ICollection)switchCase.Body.Statements).Count == 1)
							{
								IGotoStatement caseGoto = switchCase.Body.Statements[0] as IGotoStatement;
								if (caseGoto != null)
								{
									// Only statements after the switch are searched for the case's
									// target label.
									int firstIndex = statementIndex + 1;
									for (int labelIndex = firstIndex; labelIndex < ((ICollection)block.Statements).Count; labelIndex++)
									{
										ILabeledStatement label = block.Statements[labelIndex] as ILabeledStatement;
										// The statement just before the candidate label must end
										// in a jump, return or throw. If it does not, control
										// could fall into the label, and moving the code would
										// change behaviour.
										IGotoStatement previousGoto = PatternMatcher.GetStatementAt(block, labelIndex - 1) as IGotoStatement;
										IMethodReturnStatement previousReturn = PatternMatcher.GetStatementAt(block, labelIndex - 1) as IMethodReturnStatement;
										IThrowExceptionStatement previousThrow = PatternMatcher.GetStatementAt(block, labelIndex - 1) as IThrowExceptionStatement;
										if (previousGoto != null || previousReturn != null || previousThrow != null)
										{
											if (label != null && label.Name == caseGoto.Name)
											{
												// Scans forward from the label for the end of the
												// run. The loop stops at the next label, or at a
												// jump, return or throw once the run has been moved.
												for (int endIndex = labelIndex + 1; endIndex < ((ICollection)block.Statements).Count; endIndex++)
												{
													ILabeledStatement nextLabel = block.Statements[endIndex] as ILabeledStatement;
													// This is always the statement right after the
													// switch. It is checked because, if it jumps to the
													// next label, the code it skips into is itself
													// reached by a jump.
													IGotoStatement followingGoto = block.Statements[firstIndex] as IGotoStatement;
													if (nextLabel != null)
													{
														// Either the statement after the switch or the last
														// statement of some case jumps to this next label.
														// In that case the run in front of it is given an
														// explicit goto to it, so that once the run is moved
														// it still reaches the label instead of falling
														// through.
														if ((followingGoto != null && followingGoto.Name == nextLabel.Name) || ContainsGotoTo(switchStatement, nextLabel))
														{
															IGotoStatement jumpToNext = block.Statements[endIndex - 1] as IGotoStatement;
															// No jump is inserted if the statement before the
															// label already jumps to it, which keeps repeated
															// passes from stacking duplicate gotos.
															if (jumpToNext == null || jumpToNext.Name != nextLabel.Name)
															{
																jumpToNext = new GotoStatement();
																jumpToNext.Name = nextLabel.Name;
																jumpToNext.IlOffset = -2;
																block.Statements.Insert(endIndex, jumpToNext);
															}
														}
													}
													// After an insertion the statement at endIndex is
													// the new goto, not the label. The run therefore
													// does not stop here, and the goto checks below
													// treat the inserted jump as the run's end.
													ILabeledStatement endLabel = block.Statements[endIndex] as ILabeledStatement;
													if (endLabel != null)
													{
														break;
													}
													IGotoStatement endGoto = block.Statements[endIndex] as IGotoStatement;
													IMethodReturnStatement endReturn = block.Statements[endIndex] as IMethodReturnStatement;
													IThrowExceptionStatement endThrow = block.Statements[endIndex] as IThrowExceptionStatement;
													// Reaching a goto, return or throw closes the run,
													// including that statement. Nothing is moved unless
													// the label has exactly one referencing goto, which
													// is the case's own.
													if (endGoto != null || endReturn != null || endThrow != null)
													{
														if (CountGotoReferences(label, method) == 1)
														{
															switchCase.Body.Statements.Clear();
															// Case for a label followed directly by a goto when
															// GetStatementAt reports a return at the label. Only
															// the labelled statement moves into the case, and
															// the goto after it is removed instead of moved.
															if (endIndex - labelIndex == 1 && PatternMatcher.GetStatementAt(block, labelIndex) is IMethodReturnStatement && block.Statements[labelIndex + 1] is IGotoStatement)
															{
																switchCase.Body.Statements.Insert(0, block.Statements[labelIndex]);
																block.Statements.RemoveAt(labelIndex);
																block.Statements.RemoveAt(labelIndex);
																break;
															}
															// Walks backwards and inserts at position 0, so the
															// case keeps the original order. For example,
															// statements at indexes 5, 6 and 7 are inserted 7,
															// then 6, then 5 and end up as 5, 6, 7. Removing
															// from the end keeps the lower indexes valid.
															for (int moveIndex = endIndex; moveIndex >= labelIndex; moveIndex--)
															{
																switchCase.Body.Statements.Insert(0, block.Statements[moveIndex]);
																block.Statements.RemoveAt(moveIndex);
															}
															break;
														}
													}
													// The run reached the last statement of the block
													// without a closing jump. It is moved only if there
													// is an exit label to send control to afterwards.
													if (endIndex == ((ICollection)block.Statements).Count - 1 && exitLabel != null && CountGotoReferences(label, method) == 1)
													{
														switchCase.Body.Statements.Clear();
														for (int tailIndex = endIndex; tailIndex >= labelIndex; tailIndex--)
														{
															switchCase.Body.Statements.Insert(0, block.Statements[tailIndex]);
															block.Statements.RemoveAt(tailIndex);
														}
														// Control used to fall off the end of the block, so
														// the moved code now needs an explicit jump to the
														// exit label. It carries the same -2 IlOffset as the
														// jump inserted above.
														IGotoStatement exitGoto = new GotoStatement();
														exitGoto.Name = exitLabel.Name;
														exitGoto.IlOffset = -2;
														switchCase.Body.Statements.Add(exitGoto);
														break;
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			/// <summary>
			/// Checks only the final statement of each non-empty case body. A goto to the label
			/// anywhere else in a case is not counted.
			/// </summary>
			private bool ContainsGotoTo(ISwitchStatement switchStatement, ILabeledStatement label)
			{
				foreach (ISwitchCase switchCase in (IEnumerable)switchStatement.Cases)
				{
					if (((ICollection)switchCase.Body.Statements).Count > 0)
					{
						IGotoStatement gotoStatement = PatternMatcher.GetLastStatement(switchCase.Body) as IGotoStatement;
						if (gotoStatement != null && gotoStatement.Name == label.Name)
						{
							return true;
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Recurses only through `||` nodes and rebuilds their operands in place. Any other
			/// node is swapped for its entry in `replacements`, looked up by the expression's own
			/// equality, or returned unchanged. For example, with 1→A and 2→B, `1 || 2 || 3`
			/// becomes `A || B || 3`.
			/// </summary>
			private IExpression SubstituteExpression(IExpression expression, IDictionary replacements)
			{
				IBinaryExpression binaryExpression = expression as IBinaryExpression;
				if (binaryExpression != null && binaryExpression.Operator == BinaryOperator.BooleanOr)
				{
					binaryExpression.Left = this.SubstituteExpression(binaryExpression.Left, replacements);
					binaryExpression.Right = this.SubstituteExpression(binaryExpression.Right, replacements);
				}
				else if (replacements.Contains(expression))
				{
					return (IExpression)replacements[expression];
				}
				return expression;
			}

			/// <summary>
			/// Returns a non-empty result only when every leaf of the `&amp;&amp;` tree has the
			/// form `target != value`, and then gives those values from left to right. For example,
			/// `x != 1 &amp;&amp; x != 2` with target x yields [1, 2]. `x != 1 &amp;&amp; y &gt; 0`
			/// yields an empty collection, because the empty side drops the whole conjunction.
			/// </summary>
			private ICollection CollectAndTerms(IExpression expression, IExpression target)
			{
				IBinaryExpression binaryExpression = expression as IBinaryExpression;
				if (binaryExpression != null)
				{
					if (binaryExpression.Operator == BinaryOperator.BooleanAnd)
					{
						ICollection left = this.CollectAndTerms(binaryExpression.Left, target);
						ICollection right = this.CollectAndTerms(binaryExpression.Right, target);
						if (left.Count != 0 && right.Count != 0)
						{
							ArrayList arrayList = new ArrayList();
							arrayList.AddRange(left);
							arrayList.AddRange(right);
							return arrayList;
						}
					}
					if (binaryExpression.Operator == BinaryOperator.ValueInequality && binaryExpression.Left.Equals(target))
					{
						IExpression[] result = new IExpression[]
						{
							binaryExpression.Right
						};
						return result;
					}
				}
				return new IExpression[0];
			}

			/// <summary>
			/// A non-condition case in either switch counts as an overlap. Otherwise each pair of
			/// cases is compared on their `||`-split values, using Equals through Array.IndexOf. If
			/// `first` has no cases the result is false, and in that case `second` is never
			/// inspected.
			/// </summary>
			private static bool CasesOverlap(ISwitchStatement first, ISwitchStatement second)
			{
				for (int i = 0; i < ((ICollection)first.Cases).Count; i++)
				{
					IConditionCase firstCase = first.Cases[i] as IConditionCase;
					if (firstCase == null)
					{
						return true;
					}
					for (int j = 0; j < ((ICollection)second.Cases).Count; j++)
					{
						IConditionCase secondCase = second.Cases[j] as IConditionCase;
						if (secondCase == null)
						{
							return true;
						}
						IExpression[] firstValues = BlockOptimizer.SplitOrConditions(firstCase.Condition);
						IExpression[] secondValues = BlockOptimizer.SplitOrConditions(secondCase.Condition);
						for (int k = 0; k < firstValues.Length; k++)
						{
							if (Array.IndexOf<IExpression>(secondValues, firstValues[k]) != -1)
							{
								return true;
							}
						}
					}
				}
				return false;
			}

			/// <summary>
			/// When `limit` does not fold to a comparable constant, nothing is checked and the
			/// result is true. Otherwise every case must be a condition case whose split values all
			/// fold to the same runtime type as `limit` and are not greater than it. For example,
			/// with limit 5, cases `1` and `3 || 5` pass, while `7` fails, and so does a long 2
			/// against an int limit.
			/// </summary>
			private static bool CaseValuesOrdered(ISwitchStatement switchStatement, IExpression limit)
			{
				IComparable comparable = BlockOptimizer.GetComparableValue(limit);
				if (comparable != null)
				{
					for (int i = 0; i < ((ICollection)switchStatement.Cases).Count; i++)
					{
						IConditionCase conditionCase = switchStatement.Cases[i] as IConditionCase;
						if (conditionCase == null)
						{
							return false;
						}
						IExpression[] values = BlockOptimizer.SplitOrConditions(conditionCase.Condition);
						for (int j = 0; j < values.Length; j++)
						{
							IComparable value = BlockOptimizer.GetComparableValue(values[j]);
							if (value == null)
							{
								return false;
							}
							if (!value.GetType().Equals(comparable.GetType()))
							{
								return false;
							}
							if (value.CompareTo(comparable) > 0)
							{
								return false;
							}
						}
					}
				}
				return true;
			}

			/// <summary>
			/// Folds a literal, a constant field (by recursing into its resolved initializer), or
			/// an int `|` expression into a comparable value. Returns null for anything else,
			/// including a literal holding null.
			/// </summary>
			public static IComparable GetComparableValue(IExpression expression)
			{
				ILiteralExpression literalExpression = expression as ILiteralExpression;
				if (literalExpression != null && literalExpression.Value != null)
				{
					return literalExpression.Value as IComparable;
				}
				IFieldReferenceExpression fieldReferenceExpression = expression as IFieldReferenceExpression;
				if (fieldReferenceExpression != null && PatternMatcher.IsConstantFieldReference(fieldReferenceExpression))
				{
					IFieldDeclaration fieldDeclaration = fieldReferenceExpression.Field.Resolve();
					if (fieldDeclaration != null)
					{
						return BlockOptimizer.GetComparableValue(fieldDeclaration.Initializer);
					}
				}
				IBinaryExpression binaryExpression = expression as IBinaryExpression;
				if (binaryExpression != null && binaryExpression.Operator == BinaryOperator.BitwiseOr)
				{
					IComparable result = BlockOptimizer.GetBitwiseOrValue(binaryExpression) as IComparable;
					if (result != null)
					{
						return result;
					}
				}
				return null;
			}

			/// <summary>
			/// Only int operands are combined. For example, `1 | 4` gives 5, and a constant field
			/// whose initializer is 8 gives 8. A `|` with any non-int operand falls through the
			/// literal and field checks and ends up returning null.
			/// </summary>
			public static object GetBitwiseOrValue(IExpression expression)
			{
				IBinaryExpression binaryExpression = expression as IBinaryExpression;
				if (binaryExpression != null && binaryExpression.Operator == BinaryOperator.BitwiseOr)
				{
					object leftValue = BlockOptimizer.GetBitwiseOrValue(binaryExpression.Left);
					object rightValue = BlockOptimizer.GetBitwiseOrValue(binaryExpression.Right);
					if (leftValue != null && leftValue is int && rightValue != null && rightValue is int)
					{
						return (int)leftValue | (int)rightValue;
					}
				}
				ILiteralExpression literalExpression = expression as ILiteralExpression;
				if (literalExpression != null && literalExpression.Value != null && literalExpression.Value is int)
				{
					return literalExpression.Value;
				}
				IFieldReferenceExpression fieldReferenceExpression = expression as IFieldReferenceExpression;
				if (fieldReferenceExpression != null && PatternMatcher.IsConstantFieldReference(fieldReferenceExpression))
				{
					IFieldDeclaration fieldDeclaration = fieldReferenceExpression.Field.Resolve();
					if (fieldDeclaration != null)
					{
						return BlockOptimizer.GetBitwiseOrValue(fieldDeclaration.Initializer);
					}
				}
				return null;
			}

			/// <summary>
			/// Flattens a `||` tree left to right. `a || b || c` gives [a, b, c], and a non-`||`
			/// expression gives a single-element array.
			/// </summary>
			private static IExpression[] SplitOrConditions(IExpression expression)
			{
				IBinaryExpression binaryExpression = expression as IBinaryExpression;
				if (binaryExpression != null && binaryExpression.Operator == BinaryOperator.BooleanOr)
				{
					IExpression[] left = BlockOptimizer.SplitOrConditions(binaryExpression.Left);
					IExpression[] right = BlockOptimizer.SplitOrConditions(binaryExpression.Right);
					IExpression[] combined = new IExpression[left.Length + right.Length];
					Array.Copy(left, 0, combined, 0, left.Length);
					Array.Copy(right, 0, combined, left.Length, right.Length);
					return combined;
				}
				IExpression[] result = new IExpression[]
				{
					expression
				};
				return result;
			}

			/// <summary>
			/// Recognises two forms. One is an assignment whose target equals `key` and whose
			/// source indexes a property on a table field with `value` as its single index. The
			/// other is a two-argument call, with the method name from the string table, on a table
			/// field, where the first argument equals `key` and the second passes `value` as out or
			/// ref. Returns the table field, or null if neither form matches.
			/// </summary>
			private IFieldReferenceExpression FindTableField(IExpression expression, IExpression key, IExpression value)
			{
				IAssignExpression assignExpression = expression as IAssignExpression;
				if (assignExpression != null && key.Equals(assignExpression.Target))
				{
					IPropertyIndexerExpression propertyIndexerExpression = assignExpression.Expression as IPropertyIndexerExpression;
					if (propertyIndexerExpression != null && ((ICollection)propertyIndexerExpression.Indices).Count == 1 && value.Equals(propertyIndexerExpression.Indices[0]))
					{
						IPropertyReferenceExpression propertyReferenceExpression = propertyIndexerExpression.Target;
						if (propertyReferenceExpression != null)
						{
							IFieldReferenceExpression fieldReferenceExpression = propertyReferenceExpression.Target as IFieldReferenceExpression;
							if (fieldReferenceExpression != null && BlockOptimizer.IsTableField(fieldReferenceExpression.Field))
							{
								return fieldReferenceExpression;
							}
						}
					}
				}
				IMethodInvokeExpression methodInvokeExpression = expression as IMethodInvokeExpression;
				if (methodInvokeExpression != null && ((ICollection)methodInvokeExpression.Arguments).Count == 2)
				{
					IMethodReferenceExpression methodReferenceExpression = methodInvokeExpression.Method as IMethodReferenceExpression;
					if (methodReferenceExpression != null && ((IMemberReference)methodReferenceExpression.Method).Name == Resources2.StringTable.GetString(68935))
					{
						IFieldReferenceExpression tableField = methodReferenceExpression.Target as IFieldReferenceExpression;
						if (tableField != null && BlockOptimizer.IsTableField(tableField.Field) && key.Equals(methodInvokeExpression.Arguments[0]))
						{
							IAddressOutExpression addressOutExpression = methodInvokeExpression.Arguments[1] as IAddressOutExpression;
							if (addressOutExpression != null && value.Equals(addressOutExpression.Expression))
							{
								return tableField;
							}
							IAddressReferenceExpression addressReferenceExpression = methodInvokeExpression.Arguments[1] as IAddressReferenceExpression;
							if (addressReferenceExpression != null && value.Equals(addressReferenceExpression.Expression))
							{
								return tableField;
							}
						}
					}
				}
				return null;
			}

			/// <summary>
			/// A field qualifies only when its declaring type is in the global namespace, both the
			/// type and field names start with fixed prefixes from the string table, and its type
			/// passes IsTableType.
			/// </summary>
			private static bool IsTableField(IFieldReference field)
			{
				ITypeReference typeReference = ((IMemberReference)field).DeclaringType as ITypeReference;
				if (typeReference != null && typeReference.Namespace.Length == 0 && typeReference.Name.StartsWith(Resources2.StringTable.GetString(25235)) && ((IMemberReference)field).Name.StartsWith(Resources2.StringTable.GetString(68952)) && BlockOptimizer.IsTableType(field.FieldType))
				{
					return true;
				}
				return false;
			}

			/// <summary>
			/// Accepts one fixed non-generic type, or a fixed generic type with exactly two type
			/// arguments that must match two specific types. The names all come from the string
			/// table.
			/// </summary>
			private static bool IsTableType(IType type)
			{
				if (PatternMatcher.MatchTypeName(type, Resources2.StringTable.GetString(68965), Resources2.StringTable.GetString(68990)))
				{
					return true;
				}
				if (PatternMatcher.MatchTypeNameWithArity(type, Resources2.StringTable.GetString(63711), Resources2.StringTable.GetString(69003), 2))
				{
					ITypeReference typeReference = (ITypeReference)type;
					if (PatternMatcher.MatchTypeName(typeReference.GenericArguments[0], Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23416)) && PatternMatcher.MatchTypeName(typeReference.GenericArguments[1], Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23362)))
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Two statements count as the same jump when they are gotos to the same label or are
			/// both value-less returns. Returns that carry a value never match.
			/// </summary>
			private static bool AreSameJump(IStatement first, IStatement second)
			{
				IGotoStatement gotoStatement = first as IGotoStatement;
				IGotoStatement gotoStatement2 = second as IGotoStatement;
				if (gotoStatement != null && gotoStatement2 != null && gotoStatement.Name.Equals(gotoStatement2.Name))
				{
					return true;
				}
				IMethodReturnStatement methodReturnStatement = first as IMethodReturnStatement;
				IMethodReturnStatement methodReturnStatement2 = second as IMethodReturnStatement;
				if (methodReturnStatement != null && methodReturnStatement2 != null && methodReturnStatement.Expression == null && methodReturnStatement2.Expression == null)
				{
					return true;
				}
				return false;
			}

			/// <summary>
			/// True only when every leaf of the `||` tree is an int literal. Any other leaf, such
			/// as a field reference, makes it false.
			/// </summary>
			private bool IsIntCondition(IExpression expression)
			{
				IBinaryExpression binaryExpression = expression as IBinaryExpression;
				if (binaryExpression != null && binaryExpression.Operator == BinaryOperator.BooleanOr)
				{
					return this.IsIntCondition(binaryExpression.Left) && this.IsIntCondition(binaryExpression.Right);
				}
				ILiteralExpression literalExpression = expression as ILiteralExpression;
				if (literalExpression != null)
				{
					return literalExpression.Value is int;
				}
				return false;
			}

			/// <summary>
			/// Changes the literals in place. Every leaf must be an int literal, or the casts
			/// throw. For example, `1 || 3` with offset -1 becomes `0 || 2`.
			/// </summary>
			private void OffsetLiteralValues(IExpression expression, int offset)
			{
				IBinaryExpression binaryExpression = expression as IBinaryExpression;
				if (binaryExpression != null)
				{
					this.OffsetLiteralValues(binaryExpression.Left, offset);
					this.OffsetLiteralValues(binaryExpression.Right, offset);
				}
				else
				{
					ILiteralExpression literalExpression = (ILiteralExpression)expression;
					literalExpression.Value = (int)literalExpression.Value + offset;
				}
			}

			internal sealed class ConditionTableRewriter : RewriterBase
			{
				/// <summary>
				/// Maps each table field reference to the Hashtable built from its initialisation
				/// calls, keyed by each call's second argument and holding its first.
				/// </summary>
				public IDictionary CaseTables
				{
					get
					{
						return this.caseTables;
					}
				}

				/// <summary>
				/// Finds, then removes, the pattern `if (F != null) goto L; t = new T(); t.M(a, b);
				/// ... F = t; L:` where F is a table field and T a table type. The bound keeps at
				/// least four statements after `index`. The first label after the condition decides
				/// the match, and if its name is not L the pattern is dropped.
				/// </summary>
				public override IStatement TransformBlockStatement(IBlockStatement block)
				{
					for (int index = 0; index < ((ICollection)block.Statements).Count - 4; index++)
					{
						IConditionStatement conditionStatement = block.Statements[index] as IConditionStatement;
						if (conditionStatement != null && ((ICollection)conditionStatement.Then.Statements).Count == 1 && ((ICollection)conditionStatement.Else.Statements).Count == 0)
						{
							IGotoStatement gotoStatement = conditionStatement.Then.Statements[0] as IGotoStatement;
							if (gotoStatement != null)
							{
								IBinaryExpression binaryExpression = conditionStatement.Condition as IBinaryExpression;
								if (binaryExpression != null && binaryExpression.Operator == BinaryOperator.IdentityInequality)
								{
									ILiteralExpression literalExpression = binaryExpression.Right as ILiteralExpression;
									if (literalExpression != null && literalExpression.Value == null)
									{
										IFieldReferenceExpression fieldReferenceExpression = binaryExpression.Left as IFieldReferenceExpression;
										if (fieldReferenceExpression != null && BlockOptimizer.IsTableField(fieldReferenceExpression.Field))
										{
											for (int labelIndex = index + 1; labelIndex < ((ICollection)block.Statements).Count - 1; labelIndex++)
											{
												ILabeledStatement labeledStatement = block.Statements[labelIndex] as ILabeledStatement;
												if (labeledStatement == null)
												{
													continue;
												}
												if (labeledStatement.Name != gotoStatement.Name)
												{
													break;
												}
												// The first assignment must create the local that
												// the last assignment, just before the label, stores
												// into the field tested by the condition.
												IAssignExpression assignExpression = PatternMatcher.GetAssignExpression(block.Statements[index + 1]);
												IAssignExpression assignExpression2 = PatternMatcher.GetAssignExpression(block.Statements[labelIndex - 1]);
												if (assignExpression == null || assignExpression2 == null || !assignExpression2.Target.Equals(binaryExpression.Left) || !assignExpression.Target.Equals(assignExpression2.Expression))
												{
													break;
												}
												IObjectCreateExpression objectCreateExpression = assignExpression.Expression as IObjectCreateExpression;
												if (objectCreateExpression == null || !BlockOptimizer.IsTableType(((IMemberReference)objectCreateExpression.Constructor).DeclaringType))
												{
													break;
												}
												IDictionary dictionary = new Hashtable();
												// Every statement between the creation and the field
												// assignment must be a two-argument call. Anything
												// else discards the whole match. Second arguments
												// must be distinct, since Hashtable.Add rejects a
												// repeated key.
												for (int addIndex = index + 2; addIndex < labelIndex - 1; addIndex++)
												{
													IExpressionStatement expressionStatement = block.Statements[addIndex] as IExpressionStatement;
													if (expressionStatement == null)
													{
														dictionary = null;
														break;
													}
													IMethodInvokeExpression methodInvokeExpression = expressionStatement.Expression as IMethodInvokeExpression;
													if (methodInvokeExpression == null || ((ICollection)methodInvokeExpression.Arguments).Count != 2)
													{
														dictionary = null;
														break;
													}
													dictionary.Add(methodInvokeExpression.Arguments[1], methodInvokeExpression.Arguments[0]);
												}
												if (dictionary == null)
												{
													break;
												}
												// Recording the same field twice would throw here,
												// because Hashtable.Add rejects a repeated key.
												this.caseTables.Add(fieldReferenceExpression.Field, dictionary);
												// Removes the statements from back to front, so the
												// indexes still to be removed stay valid.
												for (int removeIndex = labelIndex - 1; removeIndex >= index + 1; removeIndex--)
												{
													block.Statements.RemoveAt(removeIndex);
												}
												ILabeledStatement conditionLabel = block.Statements[index] as ILabeledStatement;
												if (conditionLabel != null)
												{
													conditionLabel.Statement = null;
												}
												else
												{
													block.Statements.RemoveAt(index);
												}
												// After the removals the label L should now sit at
												// `index`. It is unwrapped only when an analysis of
												// the whole method finds no jumps left to it.
												ILabeledStatement targetLabel = block.Statements[index] as ILabeledStatement;
												if (targetLabel == null)
												{
													break;
												}
												IMethodDeclaration method = (IMethodDeclaration)this.GetCurrentMethod();
												JumpTargetAnalyzer analyzer = new JumpTargetAnalyzer();
												analyzer.VisitMethodDeclaration(method);
												if (analyzer.GetReferences(targetLabel) != 0)
												{
													break;
												}
												block.Statements[index] = targetLabel.Statement;
												break;
											}
										}
									}
								}
							}
						}
					}
					return base.TransformBlockStatement(block);
				}

				public ConditionTableRewriter()
				{
				}

				/// <summary>
				/// Filled only by TransformBlockStatement and read through CaseTables.
				/// </summary>
				private IDictionary caseTables = new Hashtable();
			}
		}
	}
}
