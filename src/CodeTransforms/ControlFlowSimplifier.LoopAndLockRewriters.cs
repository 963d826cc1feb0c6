/*
 * Rewrites low-level statement patterns inside block statements into foreach, do-while and lock
 * statements. ForEachRewriter looks for three shapes: a using statement wrapping a while loop
 * accepted by IsMoveNextLoop, an assignment followed by such a while loop, and an assignment
 * followed by a for loop that indexes an array or a name-matched type. Each rewrite records the
 * resulting loop variable in promotedVariables, except a clone made in the using shape.
 * RedundantDeclarationRemover strips declarations of one given variable. DoWhileRewriter and
 * LockStatementRewriter rewrite in place and then hand the block to the base transformer so nested
 * blocks are visited too.
 */
using System.Collections;
using CodeModelCopying;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		private sealed partial class ForEachRewriter : RewriterBase
		{
			public override IStatement TransformBlockStatement(IBlockStatement block)
			{
				// The cast result is used only by the for-loop pattern below; the other patterns
				// read the currentMethod field instead.
				IMethodDeclaration method = (IMethodDeclaration)GetCurrentMethod();
				for (int num = 0; num < block.Statements.Count; num++)
				{
					IUsingStatement usingStatement = PatternMatcher.GetStatementAt(block, num) as IUsingStatement;
					// The using body must hold the loop as its first statement and at most one
					// trailing statement, which is moved after the new foreach.
					if (usingStatement != null && usingStatement.Body.Statements.Count > 0 && usingStatement.Body.Statements.Count <= 2)
					{
						IAssignExpression assignExpression = usingStatement.Expression as IAssignExpression;
						if (assignExpression != null)
						{
							IVariableDeclaration variableDeclaration = PatternMatcher.GetAssignedVariable(assignExpression.Target);
							IExpression expression = GetEnumerableSource(assignExpression.Expression);
							if (variableDeclaration != null && expression != null)
							{
								ILabeledStatement labeledStatement = null;
								// The loop may sit inside a labeled statement; the label is kept
								// and only its inner statement is replaced.
								IWhileStatement whileStatement = usingStatement.Body.Statements[0] as IWhileStatement;
								if (whileStatement == null)
								{
									labeledStatement = usingStatement.Body.Statements[0] as ILabeledStatement;
									if (labeledStatement != null)
									{
										whileStatement = labeledStatement.Statement as IWhileStatement;
									}
								}
								if (IsMoveNextLoop(whileStatement, variableDeclaration))
								{
									// The first loop statement must assign a plain variable from
									// an expression that IsCurrentAccess accepts for the
									// enumerator variable; that variable becomes the foreach
									// variable.
									IAssignExpression assignExpression2 = PatternMatcher.GetAssignExpression(whileStatement.Body.Statements[0]);
									if (assignExpression2 != null)
									{
										IVariableReferenceExpression variableReferenceExpression = assignExpression2.Target as IVariableReferenceExpression;
										if (variableReferenceExpression != null)
										{
											IVariableDeclaration variableDeclaration2 = null;
											if (IsCurrentAccess(assignExpression2.Expression, variableDeclaration))
											{
												// Uses are counted in the whole method and in the
												// loop alone. Equal counts, say 3 and 3, mean every
												// use is inside the loop, so the variable itself is
												// promoted. With 4 and 3 the else branch runs
												// instead.
												UsageCounter usageCounter = new UsageCounter();
												usageCounter.VisitMethodDeclaration(currentMethod);
												UsageCounter usageCounter2 = new UsageCounter();
												usageCounter2.VisitWhileStatement(whileStatement);
												if (usageCounter.GetUseCount(variableReferenceExpression.Variable.Resolve()) == usageCounter2.GetUseCount(variableReferenceExpression.Variable.Resolve()))
												{
													variableDeclaration2 = variableReferenceExpression.Variable.Resolve();
													promotedVariables.Add(variableDeclaration2);
												}
												else
												{
													// A variable also used outside the loop gets a clone
													// only if IsUsedElsewhere reports false for the
													// using statement. ContinuationAppender is run over
													// the loop with the old reference and a reference to
													// the clone. Otherwise no variable is chosen and the
													// using statement is left unchanged.
													if (!VariableUsageChecker.IsUsedElsewhere(variableReferenceExpression.Variable.Resolve(), usingStatement, currentMethod))
													{
														variableDeclaration2 = CloneVariable(variableReferenceExpression.Variable.Resolve());
														new ContinuationAppender(variableReferenceExpression, PatternMatcher.CreateVariableReferenceExpression(variableDeclaration2)).TransformWhileStatement(whileStatement);
													}
												}
											}
											if (variableDeclaration2 != null)
											{
												IStatement statement = null;
												if (usingStatement.Body.Statements.Count == 2)
												{
													statement = usingStatement.Body.Statements[1];
												}
												// The new loop takes the condition's start offset at
												// construction, then its IlOffset is overwritten
												// with the element access's start offset.
												IForEachStatement forEachStatement = new ForEachStatement(whileStatement.Condition.StartIlOffset);
												forEachStatement.Variable = variableDeclaration2;
												forEachStatement.Expression = expression;
												// The while body is reused in place. Its first
												// statement, the element assignment, is dropped
												// because the foreach variable now carries that
												// value.
												forEachStatement.Body = whileStatement.Body;
												forEachStatement.Body.Statements.RemoveAt(0);
												forEachStatement.IlOffset = assignExpression2.Expression.StartIlOffset;
												if (labeledStatement != null)
												{
													labeledStatement.Statement = forEachStatement;
													PatternMatcher.ReplaceStatement(block, num, labeledStatement);
												}
												else
												{
													PatternMatcher.ReplaceStatement(block, num, forEachStatement);
												}
												// Inserting at num + 1 keeps the trailing statement
												// right after the loop. The outer loop then visits
												// it as the next candidate.
												if (statement != null)
												{
													block.Statements.Insert(num + 1, statement);
												}
												// A base-reference source is turned into a
												// this-reference and the IlOffset is set to -2.
												if (forEachStatement.Expression is IBaseReferenceExpression)
												{
													forEachStatement.Expression = new ThisReferenceExpression();
													forEachStatement.IlOffset = -2;
												}
											}
										}
									}
								}
							}
						}
					}
				}
				// The bound stops one short of the end so that num2 + 1 always indexes a
				// statement. An assignment must be directly followed by a while loop that
				// IsMoveNextLoop accepts for the assigned variable.
				for (int num2 = 0; num2 < block.Statements.Count - 1; num2++)
				{
					IAssignExpression assignExpression3 = PatternMatcher.GetAssignExpression(block.Statements[num2]);
					IWhileStatement whileStatement2 = block.Statements[num2 + 1] as IWhileStatement;
					if (assignExpression3 != null && whileStatement2 != null)
					{
						IVariableDeclaration variableDeclaration3 = PatternMatcher.GetAssignedVariable(assignExpression3.Target);
						IExpression expression2 = GetEnumerableSource(assignExpression3.Expression);
						if (variableDeclaration3 != null && expression2 != null && IsMoveNextLoop(whileStatement2, variableDeclaration3))
						{
							IAssignExpression assignExpression4 = PatternMatcher.GetAssignExpression(whileStatement2.Body.Statements[0]);
							if (assignExpression4 != null)
							{
								IVariableReferenceExpression variableReferenceExpression2 = assignExpression4.Target as IVariableReferenceExpression;
								if (variableReferenceExpression2 != null)
								{
									IVariableDeclaration variableDeclaration4 = variableReferenceExpression2.Variable.Resolve();
									UsageCounter usageCounter3 = new UsageCounter();
									usageCounter3.VisitMethodDeclaration(currentMethod);
									UsageCounter usageCounter4 = new UsageCounter();
									usageCounter4.VisitWhileStatement(whileStatement2);
									// Unlike the using pattern, there is no cloning here. The
									// element variable must be used only inside the loop, and the
									// enumerator variable fewer than 3 times there: a count of 2
									// passes, 3 fails.
									if (usageCounter3.GetUseCount(variableDeclaration4) == usageCounter4.GetUseCount(variableDeclaration4) && usageCounter4.GetUseCount(variableDeclaration3) < 3 && IsCurrentAccess(assignExpression4.Expression, variableDeclaration3))
									{
										IForEachStatement forEachStatement2 = new ForEachStatement(whileStatement2.Condition.StartIlOffset);
										forEachStatement2.Variable = variableDeclaration4;
										forEachStatement2.Expression = expression2;
										forEachStatement2.Body = new BlockStatement();
										forEachStatement2.IlOffset = assignExpression3.IlOffset;
										// Walking backwards and inserting at 0 keeps the original
										// order and skips statement 0. For example, the body
										// [assign, s1, s2] yields [s1, s2].
										for (int num3 = whileStatement2.Body.Statements.Count - 1; num3 >= 1; num3--)
										{
											forEachStatement2.Body.Statements.Insert(0, whileStatement2.Body.Statements[num3]);
										}
										// The assignment's slot receives the foreach and the while
										// is removed. Returning at once means at most one such
										// rewrite per call, and this path does not call the base
										// transformer.
										block.Statements[num2] = forEachStatement2;
										block.Statements.RemoveAt(num2 + 1);
										promotedVariables.Add(variableDeclaration4);
										return block;
									}
								}
							}
						}
					}
				}
				// The third shape is an assignment to a variable followed by a for loop whose
				// first body statement is an assignment.
				for (int num4 = 0; num4 < block.Statements.Count - 1; num4++)
				{
					IAssignExpression assignExpression5 = PatternMatcher.GetAssignExpression(block.Statements[num4]);
					IForStatement forStatement = block.Statements[num4 + 1] as IForStatement;
					if (assignExpression5 != null && forStatement != null && forStatement.Body.Statements.Count > 0)
					{
						IVariableReferenceExpression variableReferenceExpression3 = assignExpression5.Target as IVariableReferenceExpression;
						IAssignExpression assignExpression6 = PatternMatcher.GetAssignExpression(forStatement.Body.Statements[0]);
						if (variableReferenceExpression3 != null && assignExpression6 != null)
						{
							IType type = PatternMatcher.InferExpressionType(variableReferenceExpression3, GetDeclaringType());
							// The collection's inferred type must be an array or must match the
							// two names read from the string table.
							if (type != null && (type is IArrayType || PatternMatcher.MatchTypeName(type, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23416))))
							{
								// GetIndexVariable must find the loop's index variable for this
								// collection, and the first body statement must assign a plain
								// variable.
								IVariableReferenceExpression indexReference = GetIndexVariable(forStatement, variableReferenceExpression3);
								IVariableReferenceExpression variableReferenceExpression4 = assignExpression6.Target as IVariableReferenceExpression;
								if (indexReference != null && variableReferenceExpression4 != null)
								{
									IType type2 = PatternMatcher.InferExpressionType(variableReferenceExpression4, GetDeclaringType());
									IType type3 = PatternMatcher.InferExpressionType(assignExpression6.Expression, GetDeclaringType());
									// The element variable's type must equal the type of the value
									// it receives, and IsElementAccess must accept that value as
									// an access through the index on the collection.
									if (type2 != null && type2.Equals(type3) && IsElementAccess(assignExpression6.Expression, indexReference, variableReferenceExpression3, type2))
									{
										IVariableDeclaration variableDeclaration5 = variableReferenceExpression4.Variable.Resolve();
										UsageCounter usageCounter5 = new UsageCounter();
										usageCounter5.VisitMethodDeclaration((IMethodDeclaration)GetCurrentMethod());
										UsageCounter usageCounter6 = new UsageCounter();
										usageCounter6.VisitStatement(forStatement);
										// The collection and index variables must both pass
										// IsUsedElsewhere against the first body statement;
										// otherwise the for loop is kept.
										if (!VariableUsageChecker.IsUsedElsewhere(variableReferenceExpression3.Variable.Resolve(), forStatement.Body.Statements[0], method) && !VariableUsageChecker.IsUsedElsewhere(indexReference.Variable.Resolve(), forStatement.Body.Statements[0], method))
										{
											// A use count outside the for loop differing from the
											// count inside means the element variable is also used
											// elsewhere. A clone is then made and
											// ContinuationAppender runs over the loop body.
											if (usageCounter5.GetUseCount(variableDeclaration5) != usageCounter6.GetUseCount(variableDeclaration5))
											{
												variableDeclaration5 = CloneVariable(variableReferenceExpression4.Variable.Resolve());
												new ContinuationAppender(variableReferenceExpression4, PatternMatcher.CreateVariableReferenceExpression(variableDeclaration5)).TransformBlockStatement(forStatement.Body);
											}
											// The variable is recorded as promoted after any
											// cloning, so an element variable that is also used
											// outside the loop keeps its declaration.
											promotedVariables.Add(variableDeclaration5);
											// Built like the while-based case, but the IlOffset
											// comes from the collection assignment and the source
											// expression is that assignment's right side.
											IForEachStatement forEachStatement3 = new ForEachStatement(forStatement.Condition.StartIlOffset);
											forEachStatement3.Variable = variableDeclaration5;
											forEachStatement3.Expression = assignExpression5.Expression;
											forEachStatement3.Body = new BlockStatement();
											forEachStatement3.IlOffset = assignExpression5.IlOffset;
											// Statements after the element assignment are copied
											// in order into a fresh body; the for loop's
											// initializer, condition and increment are discarded.
											for (int num5 = 1; num5 < forStatement.Body.Statements.Count; num5++)
											{
												forEachStatement3.Body.Statements.Add(forStatement.Body.Statements[num5]);
											}
											block.Statements[num4] = forEachStatement3;
											block.Statements.RemoveAt(num4 + 1);
											return block;
										}
									}
								}
							}
						}
					}
				}
				return base.TransformBlockStatement(block);
			}
			/// <summary>
			/// Holds declarations that became foreach variables: the uncloned variable in the using
			/// pattern, and the chosen variable, clone or not, in the other two.
			/// </summary>
			private ArrayList promotedVariables = new ArrayList();
			/// <summary>
			/// Removes, from every block it visits, statements that declare the stored variable:
			/// either a bare declaration statement or an assignment whose target is that
			/// declaration. Matching is by reference, and an assignment removed this way drops its
			/// value as well.
			/// </summary>
			internal sealed class RedundantDeclarationRemover : CodeModelTransformer
			{
				private IVariableDeclaration variable;
				public RedundantDeclarationRemover(IVariableDeclaration variable)
				{
					this.variable = variable;
				}
				public override IStatement TransformBlockStatement(IBlockStatement block)
				{
					// Iterating backwards lets RemoveAt run without shifting the indexes still to
					// be visited.
					for (int num = block.Statements.Count - 1; num >= 0; num--)
					{
						IExpressionStatement expressionStatement = block.Statements[num] as IExpressionStatement;
						if (expressionStatement != null)
						{
							IVariableDeclarationExpression variableDeclarationExpression = expressionStatement.Expression as IVariableDeclarationExpression;
							if (variableDeclarationExpression != null && variable == variableDeclarationExpression.Variable)
							{
								block.Statements.RemoveAt(num);
								// The statement is gone, so the assignment check must not read
								// this index again.
								continue;
							}
						}
						IAssignExpression assignExpression = PatternMatcher.GetAssignExpression(block.Statements[num]);
						if (assignExpression != null)
						{
							IVariableDeclarationExpression variableDeclarationExpression2 = assignExpression.Target as IVariableDeclarationExpression;
							if (variableDeclarationExpression2 != null && variable == variableDeclarationExpression2.Variable)
							{
								block.Statements.RemoveAt(num);
							}
						}
					}
					return base.TransformBlockStatement(block);
				}
			}
		}
		/// <summary>
		/// Turns while(true) loops whose last statement is an if holding only a break into do-while
		/// loops. For example, while(true){a; if(c) break;} becomes do{a;} while(n), where n is
		/// NegateCondition(c). Nothing changes if NegateCondition returns null.
		/// </summary>
		private sealed class DoWhileRewriter : CodeModelTransformer
		{
			public override IStatement TransformBlockStatement(IBlockStatement block)
			{
				for (int num = 0; num < block.Statements.Count; num++)
				{
					IWhileStatement whileStatement = block.Statements[num] as IWhileStatement;
					if (whileStatement != null && whileStatement.Body.Statements.Count > 0)
					{
						ILiteralExpression literalExpression = whileStatement.Condition as ILiteralExpression;
						if (literalExpression != null && literalExpression.Value != null && literalExpression.Value.Equals(true))
						{
							IConditionStatement conditionStatement = whileStatement.Body.Statements[whileStatement.Body.Statements.Count - 1] as IConditionStatement;
							// The if must have exactly one then statement and an empty else, so
							// the break is its entire effect.
							if (conditionStatement != null && conditionStatement.Then.Statements.Count == 1 && conditionStatement.Else.Statements.Count == 0)
							{
								IBreakStatement breakStatement = conditionStatement.Then.Statements[0] as IBreakStatement;
								if (breakStatement != null)
								{
									IExpression expression = PatternMatcher.NegateCondition(conditionStatement.Condition);
									if (expression != null)
									{
										IDoStatement doStatement = new DoStatement();
										doStatement.Condition = expression;
										doStatement.Body = new BlockStatement();
										doStatement.IlOffset = whileStatement.IlOffset;
										// All statements are copied, then the trailing if is
										// dropped, because its test now lives in the do-while
										// condition.
										doStatement.Body.Statements.AddRange(whileStatement.Body.Statements);
										doStatement.Body.Statements.RemoveAt(doStatement.Body.Statements.Count - 1);
										block.Statements[num] = doStatement;
									}
								}
							}
						}
					}
				}
				return base.TransformBlockStatement(block);
			}
		}
		/// <summary>
		/// Collapses a statement followed by a try/finally into a LockStatement, in two shapes.
		/// Each shape needs a try with no catch clauses, no fault block and exactly one finally
		/// statement. Calls are matched with IsMethodInvokeOf against names from the string table;
		/// the last numeric argument is 1 or 2 depending on the shape.
		/// </summary>
		private sealed class LockStatementRewriter : CodeModelTransformer
		{
			public override IStatement TransformBlockStatement(IBlockStatement block)
			{
				// Pairs (num, num + 1) are examined, so the bound leaves room for the second
				// index.
				for (int num = 0; num < block.Statements.Count - 1; num++)
				{
					ITryCatchFinallyStatement tryCatchFinallyStatement = block.Statements[num + 1] as ITryCatchFinallyStatement;
					if (tryCatchFinallyStatement != null && tryCatchFinallyStatement.CatchClauses.Count == 0 && tryCatchFinallyStatement.Finally.Statements.Count == 1 && tryCatchFinallyStatement.Fault.Statements.Count == 0)
					{
						IExpressionStatement expressionStatement = block.Statements[num] as IExpressionStatement;
						IExpressionStatement expressionStatement2 = tryCatchFinallyStatement.Finally.Statements[0] as IExpressionStatement;
						if (expressionStatement != null && expressionStatement2 != null && PatternMatcher.IsMethodInvokeOf(expressionStatement.Expression, Resources2.StringTable.GetString(68888), Resources2.StringTable.GetString(68913), 0, Resources2.StringTable.GetString(68926), 0, 1) && PatternMatcher.IsMethodInvokeOf(expressionStatement2.Expression, Resources2.StringTable.GetString(68888), Resources2.StringTable.GetString(68913), 0, Resources2.StringTable.GetString(42216), 0, 1))
						{
							IMethodInvokeExpression methodInvokeExpression = expressionStatement.Expression as IMethodInvokeExpression;
							ILockStatement lockStatement = new LockStatement();
							// The locked expression is the first argument of the matched call
							// before the try, and the try block becomes the lock body unchanged.
							lockStatement.Expression = methodInvokeExpression.Arguments[0];
							lockStatement.Body = tryCatchFinallyStatement.Try;
							lockStatement.ReleaseIlOffset = expressionStatement2.StartIlOffset;
							lockStatement.IlOffset = expressionStatement.StartIlOffset;
							// The pair shrinks to one statement. After continue, checking resumes
							// with the statement that followed the try.
							block.Statements[num] = lockStatement;
							block.Statements.RemoveAt(num + 1);
							continue;
						}
					}
					// Second shape: a variable is set to literal false, and the try starts with a
					// matched call whose second argument is the address of that variable. The
					// finally is a single if that tests the variable and runs the other matched
					// call. For example, f = false; try { call(o, address of f); s; } finally { if
					// (f) call2(o); } becomes a lock on o with body s.
					ITryCatchFinallyStatement tryCatchFinallyStatement2 = block.Statements[num + 1] as ITryCatchFinallyStatement;
					if (tryCatchFinallyStatement2 != null && tryCatchFinallyStatement2.CatchClauses.Count == 0 && tryCatchFinallyStatement2.Finally.Statements.Count == 1 && tryCatchFinallyStatement2.Fault.Statements.Count == 0)
					{
						IExpressionStatement expressionStatement3 = block.Statements[num] as IExpressionStatement;
						if (expressionStatement3 != null)
						{
							IAssignExpression assignExpression = expressionStatement3.Expression as IAssignExpression;
							if (assignExpression != null)
							{
								ILiteralExpression literalExpression = assignExpression.Expression as ILiteralExpression;
								IVariableReferenceExpression variableReferenceExpression = assignExpression.Target as IVariableReferenceExpression;
								if (variableReferenceExpression != null && literalExpression != null && literalExpression.Value is bool && !(bool)literalExpression.Value && tryCatchFinallyStatement2.Try.Statements.Count > 0)
								{
									IExpressionStatement expressionStatement4 = tryCatchFinallyStatement2.Try.Statements[0] as IExpressionStatement;
									if (expressionStatement4 != null && PatternMatcher.IsMethodInvokeOf(expressionStatement4.Expression, Resources2.StringTable.GetString(68888), Resources2.StringTable.GetString(68913), 0, Resources2.StringTable.GetString(68926), 0, 2))
									{
										IMethodInvokeExpression methodInvokeExpression2 = expressionStatement4.Expression as IMethodInvokeExpression;
										IAddressReferenceExpression addressReferenceExpression = methodInvokeExpression2.Arguments[1] as IAddressReferenceExpression;
										if (addressReferenceExpression != null)
										{
											IVariableReferenceExpression variableReferenceExpression2 = addressReferenceExpression.Expression as IVariableReferenceExpression;
											if (variableReferenceExpression2 != null && variableReferenceExpression2.Variable.Equals(variableReferenceExpression.Variable))
											{
												IConditionStatement conditionStatement = tryCatchFinallyStatement2.Finally.Statements[0] as IConditionStatement;
												if (conditionStatement != null && conditionStatement.Then.Statements.Count == 1 && conditionStatement.Else.Statements.Count == 0)
												{
													IVariableReferenceExpression variableReferenceExpression3 = conditionStatement.Condition as IVariableReferenceExpression;
													IExpressionStatement expressionStatement5 = conditionStatement.Then.Statements[0] as IExpressionStatement;
													if (variableReferenceExpression3 != null && variableReferenceExpression3.Variable.Equals(variableReferenceExpression2.Variable) && expressionStatement5 != null && PatternMatcher.IsMethodInvokeOf(expressionStatement5.Expression, Resources2.StringTable.GetString(68888), Resources2.StringTable.GetString(68913), 0, Resources2.StringTable.GetString(42216), 0, 1))
													{
														ILockStatement lockStatement2 = new LockStatement();
														lockStatement2.Expression = methodInvokeExpression2.Arguments[0];
														lockStatement2.Body = tryCatchFinallyStatement2.Try;
														lockStatement2.ReleaseIlOffset = conditionStatement.StartIlOffset;
														lockStatement2.IlOffset = expressionStatement4.StartIlOffset;
														// The call that opened the try is removed, leaving
														// only the statements that followed it as the body.
														lockStatement2.Body.Statements.RemoveAt(0);
														// The lock is written over the try first and then
														// the flag assignment is removed, so the lock ends
														// up at index num.
														block.Statements[num + 1] = lockStatement2;
														block.Statements.RemoveAt(num);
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
				// Nested blocks, including lock bodies just built, are handled by the base
				// traversal.
				return base.TransformBlockStatement(block);
			}
		}
	}
}
