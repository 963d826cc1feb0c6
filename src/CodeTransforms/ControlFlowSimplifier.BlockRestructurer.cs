/*
 * Rewrites goto-and-label patterns in a statement block into structured loops, and holds the
 * walkers that decide whether a pattern may be rewritten. TransformBlockStatement runs seven
 * passes over one block in a fixed order. Each pass scans the statements by index and splices them
 * in place, building while, do, infinite while and for loops, then moving a leading exit test into
 * a loop condition and folding a guarded do loop into a while loop. The finished block then goes
 * to the base transformer. The checks count gotos with JumpTargetAnalyzer, continues with
 * UsageCounter and breaks with CaseCollector, and find later uses of a variable with
 * VariableUsageChecker; each check walks the code model afresh. ForEachRewriter carries helpers
 * that recognize enumerator and indexed loops and give them a variable of their own.
 */
using System;
using System.Collections;
using CodeModelCopying;
using Diagnostics;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		private sealed partial class BlockRestructurer : RewriterBase
		{
			public override IStatement TransformBlockStatement(IBlockStatement block)
			{
				// All working variables are declared outside the try so that the catch block can
				// report their values at the moment of failure.
				IMethodDeclaration body = null;
				int i = 0;
				IGotoStatement gotoStatement = null;
				ILabeledStatement labeledStatement = null;
				int j = 0;
				ILabeledStatement labeledStatement2 = null;
				IConditionStatement conditionStatement = null;
				IGotoStatement gotoStatement2 = null;
				IWhileStatement whileStatement = null;
				int k = 0;
				int num = 0;
				ILabeledStatement labeledStatement3 = null;
				int num2 = 0;
				ILabeledStatement labeledStatement4 = null;
				IConditionStatement conditionStatement2 = null;
				IGotoStatement gotoStatement3 = null;
				IDoStatement doStatement = null;
				int num3 = 0;
				int num4 = 0;
				ILabeledStatement labeledStatement5 = null;
				int num5 = 0;
				ILabeledStatement labeledStatement6 = null;
				IGotoStatement gotoStatement4 = null;
				ILiteralExpression condition = null;
				IWhileStatement expression = null;
				int num6 = 0;
				int num7 = 0;
				ILabeledStatement labeledStatement7 = null;
				IConditionStatement conditionStatement3 = null;
				IGotoStatement gotoStatement5 = null;
				IWhileStatement whileStatement2 = null;
				int num8 = 0;
				IWhileStatement whileStatement3 = null;
				ILiteralExpression literalExpression = null;
				ILabeledStatement labeledStatement8 = null;
				IStatement incrementStatement = null;
				IVariableReferenceExpression variableReferenceExpression = null;
				IStatement statement = null;
				IAssignExpression assignExpression = null;
				UsageCounter firstAnalyzer = null;
				IVariableDeclaration variableDeclaration = null;
				IVariableDeclarationExpression variableDeclarationExpression = null;
				IVariableReferenceExpression variableReferenceExpression2 = null;
				IForStatement expression2 = null;
				int num9 = 0;
				IWhileStatement whileStatement4 = null;
				ILiteralExpression literalExpression2 = null;
				IConditionStatement conditionStatement4 = null;
				IStatement expression3 = null;
				IMethodReturnStatement expression4 = null;
				IGotoStatement expression5 = null;
				IExpression expression6 = null;
				CaseCollector zeroAnalyzer = null;
				int num10 = 0;
				IConditionStatement conditionStatement5 = null;
				IDoStatement expression7 = null;
				IBinaryExpression binaryExpression = null;
				IWhileStatement expression8 = null;
				try
				{
					// The current method is the scope for the whole-method goto counts and for the
					// check that a loop variable is not used later.
					body = (IMethodDeclaration) GetCurrentMethod();
					i = 0;
					while (i < block.Statements.Count)
					{
						// Pass 1 turns "goto B; A: ...; B: if (c) goto A;" into a while loop. For
						// example, [goto B, A: x(), y(), B: if (c) goto A, z()] with i = 0 and j =
						// 3 becomes [B: while (c) { A: x(), y() }, z()].
						if (i + 1 < block.Statements.Count)
						{
							gotoStatement = (block.Statements[i] as IGotoStatement);
							labeledStatement = (block.Statements[i + 1] as ILabeledStatement);
							if (gotoStatement != null && labeledStatement != null)
							{
								for (j = i + 2; j < block.Statements.Count; j++)
								{
									labeledStatement2 = (block.Statements[j] as ILabeledStatement);
									if (labeledStatement2 != null)
									{
										conditionStatement = (labeledStatement2.Statement as IConditionStatement);
										if (conditionStatement != null && conditionStatement.Then.Statements.Count == 1 && conditionStatement.Else.Statements.Count == 0)
										{
											gotoStatement2 = (conditionStatement.Then.Statements[0] as IGotoStatement);
											// Label A may have exactly one goto in the whole
											// method, the one in the test, so no jump from
											// elsewhere lands inside the new body. The leading
											// goto must target the label of the test.
											if (gotoStatement2 != null && labeledStatement.Name.Equals(gotoStatement2.Name) && AnalyzeReferences(labeledStatement, body) == 1 && labeledStatement2.Name.Equals(gotoStatement.Name))
											{
												whileStatement = new WhileStatement();
												// The loop takes the smaller IL offset of the two
												// labels.
												whileStatement.IlOffset = ((labeledStatement.IlOffset >= labeledStatement2.IlOffset) ? labeledStatement2.IlOffset : labeledStatement.IlOffset);
												whileStatement.Condition = conditionStatement.Condition;
												whileStatement.Body = new BlockStatement();
												// The test at j is removed first. The statements
												// from j-1 down to i+1 are then each inserted at the
												// front of the body, which keeps their order. The
												// goto at i is overwritten below.
												block.Statements.RemoveAt(j);
												for (k = j - 1; k > i; k--)
												{
													whileStatement.Body.Statements.Insert(0, block.Statements[k]);
													block.Statements.RemoveAt(k);
												}
												labeledStatement2.Statement = whileStatement;
												block.Statements[i] = labeledStatement2;
												// The break leaves only the search over j; scanning
												// continues at the next i.
												break;
											}
										}
									}
								}
							}
						}
						i++;
					}
					// Pass 2 turns "L: s; ...; if (c) goto L;" into a do loop. For example, [L:
					// a(), b(), if (c) goto L] becomes [L: do { ..., b() } while (c)].
					num = 0;
					// The scan stops one short of the end because a label in the last position
					// cannot be followed by a test.
					while (num < block.Statements.Count - 1)
					{
						labeledStatement3 = (block.Statements[num] as ILabeledStatement);
						if (labeledStatement3 != null)
						{
							num2 = num + 1;
							while (num2 < block.Statements.Count)
							{
								labeledStatement4 = (block.Statements[num2] as ILabeledStatement);
								if (labeledStatement4 != null)
								{
									// The search stops at the next label, because a label inside
									// the body could be the target of a jump from outside it.
									break;
								}
								conditionStatement2 = (block.Statements[num2] as IConditionStatement);
								if (conditionStatement2 != null && conditionStatement2.Then.Statements.Count == 1 && conditionStatement2.Else.Statements.Count == 0)
								{
									gotoStatement3 = (conditionStatement2.Then.Statements[0] as IGotoStatement);
									// Only gotos in the statements from num to num2, both
									// included, are counted. A count of 1 means the test's own
									// goto is the only one in that range.
									if (gotoStatement3 != null && gotoStatement3.Name == labeledStatement3.Name && AnalyzeReferences(labeledStatement3, block, num, num2) == 1)
									{
										doStatement = new DoStatement();
										doStatement.IlOffset = labeledStatement3.IlOffset;
										doStatement.Condition = conditionStatement2.Condition;
										doStatement.Body = new BlockStatement();
										block.Statements.RemoveAt(num2);
										for (num3 = num2 - 1; num3 > num; num3--)
										{
											doStatement.Body.Statements.Insert(0, block.Statements[num3]);
											block.Statements.RemoveAt(num3);
										}
										// The statement that PatternMatcher.GetStatementAt gives
										// for position num goes first in the body. The original
										// label then wraps the do loop.
										doStatement.Body.Statements.Insert(0, PatternMatcher.GetStatementAt(block, num));
										labeledStatement3.Statement = doStatement;
										block.Statements[num] = labeledStatement3;
										break;
									}
								}
								num2++;
							}
						}
						num++;
					}
					// Pass 3 turns "L: s; ...; goto L;" into an infinite loop. For example, [L:
					// a(), b(), goto L, c()] with num4 = 0 and num5 = 2 becomes [while (true) {
					// a(), b() }, c()].
					num4 = 0;
					while (num4 < block.Statements.Count)
					{
						labeledStatement5 = (block.Statements[num4] as ILabeledStatement);
						if (labeledStatement5 != null)
						{
							num5 = num4 + 1;
							while (num5 < block.Statements.Count)
							{
								labeledStatement6 = (block.Statements[num5] as ILabeledStatement);
								if (labeledStatement6 != null)
								{
									break;
								}
								gotoStatement4 = (block.Statements[num5] as IGotoStatement);
								// The goto being removed must be the only jump to L in the method,
								// so the label can be dropped.
								if (gotoStatement4 != null && gotoStatement4.Name == labeledStatement5.Name && AnalyzeReferences(labeledStatement5, body) == 1)
								{
									// The label is replaced by its inner statement. That statement
									// is then moved into the loop with the rest of the body.
									block.Statements[num4] = labeledStatement5.Statement;
									condition = PatternMatcher.CreateLiteral((object) true, -2);
									expression = new WhileStatement();
									expression.Condition = condition;
									expression.Body = new BlockStatement();
									expression.IlOffset = labeledStatement5.IlOffset;
									block.Statements.RemoveAt(num5);
									// The loop runs down to num4 itself, so the unlabeled first
									// statement is moved too.
									for (num6 = num5 - 1; num6 >= num4; num6--)
									{
										expression.Body.Statements.Insert(0, block.Statements[num6]);
										block.Statements.RemoveAt(num6);
									}
									// The loop takes the place of the statements it absorbed, and
									// the scan goes on from num5 + 1.
									block.Statements.Insert(num4, expression);
								}
								num5++;
							}
						}
						num4++;
					}
					// Pass 4 turns a labeled if whose Then block ends with a goto to its own label
					// into a while loop. For example, "L: if (c) { a(); goto L; }" becomes "L:
					// while (c) { a(); }".
					num7 = 0;
					while (num7 < block.Statements.Count)
					{
						labeledStatement7 = (block.Statements[num7] as ILabeledStatement);
						if (labeledStatement7 != null)
						{
							conditionStatement3 = (labeledStatement7.Statement as IConditionStatement);
							if (conditionStatement3 != null && conditionStatement3.Then.Statements.Count > 0 && conditionStatement3.Else.Statements.Count == 0)
							{
								gotoStatement5 = (conditionStatement3.Then.Statements[conditionStatement3.Then.Statements.Count - 1] as IGotoStatement);
								// Only gotos inside the if itself are counted, so the trailing
								// goto must be the only one there.
								if (gotoStatement5 != null && gotoStatement5.Name == labeledStatement7.Name && AnalyzeReferences(labeledStatement7, (IStatement) conditionStatement3) == 1)
								{
									// The trailing goto is removed. The Then block itself becomes
									// the loop body, and the label stays on the new loop.
									conditionStatement3.Then.Statements.RemoveAt(conditionStatement3.Then.Statements.Count - 1);
									whileStatement2 = new WhileStatement();
									whileStatement2.Condition = conditionStatement3.Condition;
									whileStatement2.Body = conditionStatement3.Then;
									labeledStatement7.Statement = whileStatement2;
								}
							}
						}
						num7++;
					}
					// Pass 5 turns an assignment followed by a while loop that ends in an update
					// into a for loop. For example, [i = 0, while (i < n) { f(i); i++; }] becomes
					// [for (i = 0; i < n; i++) { f(i); }].
					num8 = 0;
					while (num8 < block.Statements.Count - 1)
					{
						whileStatement3 = (block.Statements[num8 + 1] as IWhileStatement);
						if (whileStatement3 != null && whileStatement3.Body.Statements.Count > 0)
						{
							literalExpression = (whileStatement3.Condition as ILiteralExpression);
							// Loops with a literal condition, such as the while (true) loops from
							// pass 3, are left alone.
							if (literalExpression == null)
							{
								// If the last body statement is labeled, it is kept so that its
								// label can be restored after the update is moved out.
								labeledStatement8 = (whileStatement3.Body.Statements[whileStatement3.Body.Statements.Count - 1] as ILabeledStatement);
								incrementStatement = PatternMatcher.GetStatementAt(whileStatement3.Body, whileStatement3.Body.Statements.Count - 1);
								if (incrementStatement != null)
								{
									variableReferenceExpression = RecursiveGetFirstVariableReference(incrementStatement);
									if (variableReferenceExpression != null)
									{
										statement = block.Statements[num8];
										assignExpression = PatternMatcher.GetAssignExpression(statement);
										if (assignExpression != null)
										{
											firstAnalyzer = new UsageCounter();
											firstAnalyzer.AnalyzeBlockStatement(whileStatement3.Body);
											// Any continue in the body blocks the rewrite.
											if (firstAnalyzer.Count == 0)
											{
												// The initializer's variable comes either from a
												// declaration such as "int i = 0" or from a plain
												// reference such as "i = 0".
												variableDeclaration = null;
												variableDeclarationExpression = (assignExpression.Target as IVariableDeclarationExpression);
												if (variableDeclarationExpression != null)
												{
													variableDeclaration = variableDeclarationExpression.Variable;
												}
												variableReferenceExpression2 = (assignExpression.Target as IVariableReferenceExpression);
												if (variableReferenceExpression2 != null)
												{
													variableDeclaration = ((IVariableDeclaration) (variableReferenceExpression2.Variable.Resolve()));
												}
												// Three conditions must hold. The initializer sets a
												// variable, the method does not use that variable
												// after the while loop, and the update refers to the
												// same variable.
												if (variableDeclaration != null && !VariableUsageChecker.IsVariableUsed(variableDeclaration, (IStatement) whileStatement3, body) && (object) variableDeclaration == variableReferenceExpression.Variable.Resolve())
												{
													expression2 = new ForStatement();
													expression2.Initializer = statement;
													expression2.Condition = whileStatement3.Condition;
													expression2.Increment = incrementStatement;
													expression2.Body = whileStatement3.Body;
													// The update now lives in the loop header, so it is
													// dropped from the body.
													expression2.Body.Statements.RemoveAt(expression2.Body.Statements.Count - 1);
													// RemoveAt is called twice at the same index: the
													// first call removes the initializer and the second
													// removes the while loop that shifted into its
													// place.
													block.Statements.RemoveAt(num8);
													block.Statements.RemoveAt(num8);
													if (labeledStatement8 != null)
													{
														// The label is added back at the end of the body
														// with no statement, so gotos to it still have a
														// target.
														labeledStatement8.Statement = null;
														expression2.Body.Statements.Add(labeledStatement8);
													}
													block.Statements.Insert(num8, expression2);
												}
											}
										}
									}
								}
							}
						}
						num8++;
					}
					// Pass 6 moves a leading exit test of a while (true) loop into its condition.
					// For example, "while (true) { if (done) return; step(); }" becomes "while
					// (!done) { step(); } return;".
					num9 = 0;
					while (num9 < block.Statements.Count)
					{
						whileStatement4 = (block.Statements[num9] as IWhileStatement);
						if (whileStatement4 != null && whileStatement4.Body.Statements.Count > 0)
						{
							literalExpression2 = (whileStatement4.Condition as ILiteralExpression);
							if (literalExpression2 != null && literalExpression2.Value is bool && literalExpression2.Value.Equals((object) true))
							{
								// The rewrite applies only when the loop is last in the block or
								// the next statement is not labeled.
								if (num9 == block.Statements.Count - 1 || !(block.Statements[num9 + 1] is ILabeledStatement))
								{
									conditionStatement4 = (whileStatement4.Body.Statements[0] as IConditionStatement);
									if (conditionStatement4 != null && conditionStatement4.Then.Statements.Count == 1 && conditionStatement4.Else.Statements.Count == 0)
									{
										expression3 = conditionStatement4.Then.Statements[0];
										expression4 = (expression3 as IMethodReturnStatement);
										expression5 = (expression3 as IGotoStatement);
										// && binds tighter than ||. A return always qualifies,
										// while a goto qualifies only if it is the sole goto to
										// its label within the body.
										if (expression4 != null || expression5 != null && AnalyzeReferences(expression5.Name, whileStatement4.Body) == 1)
										{
											expression6 = PatternMatcher.NegateCondition(conditionStatement4.Condition);
											if (expression6 != null)
											{
												zeroAnalyzer = new CaseCollector();
												zeroAnalyzer.VisitStatement(whileStatement4.Body);
												// A break would leave the loop without passing the
												// test, and it would then reach the moved exit
												// statement. Any break therefore blocks the rewrite.
												if (zeroAnalyzer.Count == 0)
												{
													// The loop can now end only when the negated test
													// fails at the top. The exit statement placed after
													// the loop therefore runs where the if would have
													// run it.
													block.Statements.Insert(num9 + 1, expression3);
													whileStatement4.Condition = expression6;
													whileStatement4.Body.Statements.RemoveAt(0);
												}
											}
										}
									}
								}
							}
						}
						num9++;
					}
					// Pass 7 folds a do loop guarded by its own condition into a while loop. For
					// example, "if (n > 0) do { n--; } while (n > 0);" becomes "while (n > 0) {
					// n--; }".
					num10 = 0;
					while (num10 < block.Statements.Count)
					{
						conditionStatement5 = (block.Statements[num10] as IConditionStatement);
						if (conditionStatement5 != null && conditionStatement5.Then.Statements.Count == 1 && conditionStatement5.Else.Statements.Count == 0)
						{
							expression7 = (conditionStatement5.Then.Statements[0] as IDoStatement);
							if (expression7 != null)
							{
								binaryExpression = (conditionStatement5.Condition as IBinaryExpression);
								// The guard must be a binary expression with a variable on the
								// left and a literal on the right, and it must equal the do loop's
								// condition by Equals.
								if (binaryExpression != null && binaryExpression.Left is IVariableReferenceExpression && binaryExpression.Right is ILiteralExpression && conditionStatement5.Condition.Equals(expression7.Condition))
								{
									expression8 = new WhileStatement();
									expression8.Condition = conditionStatement5.Condition;
									expression8.IlOffset = conditionStatement5.IlOffset;
									expression8.Body = new BlockStatement();
									// The do loop's statements are added to a new block, and the
									// if is replaced in its place.
									expression8.Body.Statements.AddRange(expression7.Body.Statements);
									block.Statements[num10] = expression8;
								}
							}
						}
						num10++;
					}
					// Nested blocks are handled through the base transformer after this block's
					// own passes.
					return base.TransformBlockStatement(block);
				}
				catch (Exception ex)
				{
					// The report lists the locals in declaration order, then this and block.
					// "throw;" rethrows the same exception with its stack trace.
					object[] locals = new object[60];
					locals[0] = body;
					locals[1] = i;
					locals[2] = gotoStatement;
					locals[3] = labeledStatement;
					locals[4] = j;
					locals[5] = labeledStatement2;
					locals[6] = conditionStatement;
					locals[7] = gotoStatement2;
					locals[8] = whileStatement;
					locals[9] = k;
					locals[10] = num;
					locals[11] = labeledStatement3;
					locals[12] = num2;
					locals[13] = labeledStatement4;
					locals[14] = conditionStatement2;
					locals[15] = gotoStatement3;
					locals[16] = doStatement;
					locals[17] = num3;
					locals[18] = num4;
					locals[19] = labeledStatement5;
					locals[20] = num5;
					locals[21] = labeledStatement6;
					locals[22] = gotoStatement4;
					locals[23] = condition;
					locals[24] = expression;
					locals[25] = num6;
					locals[26] = num7;
					locals[27] = labeledStatement7;
					locals[28] = conditionStatement3;
					locals[29] = gotoStatement5;
					locals[30] = whileStatement2;
					locals[31] = num8;
					locals[32] = whileStatement3;
					locals[33] = literalExpression;
					locals[34] = labeledStatement8;
					locals[35] = incrementStatement;
					locals[36] = variableReferenceExpression;
					locals[37] = statement;
					locals[38] = assignExpression;
					locals[39] = firstAnalyzer;
					locals[40] = variableDeclaration;
					locals[41] = variableDeclarationExpression;
					locals[42] = variableReferenceExpression2;
					locals[43] = expression2;
					locals[44] = num9;
					locals[45] = whileStatement4;
					locals[46] = literalExpression2;
					locals[47] = conditionStatement4;
					locals[48] = expression3;
					locals[49] = expression4;
					locals[50] = expression5;
					locals[51] = expression6;
					locals[52] = zeroAnalyzer;
					locals[53] = num10;
					locals[54] = conditionStatement5;
					locals[55] = expression7;
					locals[56] = binaryExpression;
					locals[57] = expression8;
					locals[58] = this;
					locals[59] = block;
					ExceptionReporter.Report(ex, 9450, locals);
					throw;
				}
			}

			/// <summary>
			/// Counts the gotos to the label in the whole method, in the statements of the block from
			/// start up to end, in one statement, or by name in a block.
			/// </summary>
			private static int AnalyzeReferences(ILabeledStatement label, IMethodDeclaration method)
			{
				// The whole method is walked, so gotos in any block count toward the total.
				JumpTargetAnalyzer analyzer = new JumpTargetAnalyzer();
				analyzer.VisitMethodDeclaration(method);
				return analyzer.GetReferences(label.Name);
			}

			private static int AnalyzeReferences(ILabeledStatement label, IBlockStatement block, int start, int end)
			{
				JumpTargetAnalyzer analyzer = new JumpTargetAnalyzer();
				// The end index is inclusive and clipped to the block size. With start 2, end 5
				// and four statements, only statements 2 and 3 are walked.
				for (int i = start; i <= end && i < block.Statements.Count; i++)
				{
					analyzer.VisitStatement(block.Statements[i]);
				}
				return analyzer.GetReferences(label.Name);
			}

			private static int AnalyzeReferences(ILabeledStatement label, IStatement statement)
			{
				// Only the label's name is used.
				return AnalyzeReferences(label.Name, statement);
			}

			private static int AnalyzeReferences(string name, IStatement statement)
			{
				JumpTargetAnalyzer analyzer = new JumpTargetAnalyzer();
				analyzer.VisitStatement(statement);
				return analyzer.GetReferences(name);
			}

			/// <summary>
			/// The variable that a loop's last statement updates: the first variable the statement
			/// refers to, the target of an assignment coming before its value.
			/// </summary>
			private static IVariableReferenceExpression RecursiveGetFirstVariableReference(object node)
			{
				// "i++" yields i through the unary case, and "i = i + 1" yields the target i. "x =
				// i + 1" yields x, because the target is searched before the value.
				IVariableReferenceExpression reference = node as IVariableReferenceExpression;
				if (reference != null)
				{
					return reference;
				}
				IExpressionStatement statement = node as IExpressionStatement;
				if (statement != null)
				{
					return RecursiveGetFirstVariableReference(statement.Expression);
				}
				IAssignExpression assign = node as IAssignExpression;
				if (assign != null)
				{
					reference = RecursiveGetFirstVariableReference(assign.Target);
					// The value is searched only when the target holds no variable reference.
					return (reference != null) ? reference : RecursiveGetFirstVariableReference(assign.Expression);
				}
				IUnaryExpression unary = node as IUnaryExpression;
				if (unary != null)
				{
					return RecursiveGetFirstVariableReference(unary.Expression);
				}
				IBinaryExpression binary = node as IBinaryExpression;
				if (binary != null)
				{
					reference = RecursiveGetFirstVariableReference(binary.Left);
					return (reference != null) ? reference : RecursiveGetFirstVariableReference(binary.Right);
				}
				// Any other node, such as a method call, yields null. That makes pass 5 skip the
				// loop.
				return null;
			}

			public BlockRestructurer()
			{
				try
				{
				}
				catch (Exception e)
				{
					ExceptionReporter.Report(e, 9456, this);
					throw;
				}
			}

			/// <summary>
			/// Pass 5 uses this walker on a while body before it builds a for loop.
			/// </summary>
			internal sealed class UsageCounter : CodeModelWalker
			{
				/// <summary>
				/// The count starts at zero and only grows, so each check uses a new instance.
				/// </summary>
				private int count;

				public int Count
				{
					get
					{
						try
						{
							return count;
						}
						catch (Exception p)
						{
							ExceptionReporter.Report(p, 9457, this);
							throw;
						}
					}
				}

				public UsageCounter()
				{
					try
					{
					}
					catch (Exception e)
					{
						ExceptionReporter.Report(e, 9463, this);
						throw;
					}
				}

				/// <summary>
				/// Counts the continue statements of a loop body; a continue in a loop nested in it
				/// belongs to that loop and is not counted. In a for loop a continue would run the
				/// increment, which the while loop did not.
				/// </summary>
				public void AnalyzeBlockStatement(IBlockStatement block)
				{
					VisitBlockStatement(block);
				}

				public override void VisitContinueStatement(IContinueStatement value)
				{
					count++;
				}

				/// <summary>
				/// This override and the three below it do nothing, so the walk does not enter
				/// nested loops, whose continues belong to themselves.
				/// </summary>
				public override void VisitWhileStatement(IWhileStatement value)
				{
				}

				public override void VisitDoStatement(IDoStatement value)
				{
				}

				public override void VisitForStatement(IForStatement value)
				{
				}

				public override void VisitForEachStatement(IForEachStatement value)
				{
				}
			}
		}

		/// <summary>
		/// Pass 6 walks a loop body with this walker. Its empty loop overrides keep it from
		/// entering nested loops.
		/// </summary>
		private sealed class CaseCollector : CodeModelWalker
		{
			public int Count
			{
				get
				{
					try
					{
						return count;
					}
					catch (Exception p)
					{
						ExceptionReporter.Report(p, 9916, this);
						throw;
					}
				}
			}

			/// <summary>
			/// The count starts at zero and is never reset.
			/// </summary>
			private int count = 0;

			/// <summary>
			/// Counts the break statements, except those of loops nested in the walked statement.
			/// Code placed after the statement would be reached by such a break.
			/// </summary>
			public override void VisitBreakStatement(IBreakStatement value)
			{
				count++;
			}

			public override void VisitWhileStatement(IWhileStatement value)
			{
			}

			public override void VisitDoStatement(IDoStatement value)
			{
			}

			public override void VisitForStatement(IForStatement value)
			{
			}

			public override void VisitForEachStatement(IForEachStatement value)
			{
			}

			public CaseCollector()
			{
				try
				{
				}
				catch (Exception e)
				{
					ExceptionReporter.Report(e, 9922, this);
					throw;
				}
			}
		}

		private sealed partial class VariableUsageChecker : CodeModelWalker
		{
			/// <summary>
			/// The variable whose references are sought.
			/// </summary>
			private IVariableDeclaration variable;
			/// <summary>
			/// The statement target. It is set to null once the walk has passed it, so only its
			/// first match counts.
			/// </summary>
			private IStatement statement;
			/// <summary>
			/// The expression target, handled the same way as the statement target.
			/// </summary>
			private IExpression expression;
			/// <summary>
			/// The result that HasUsage returns.
			/// </summary>
			private bool isUsed = false;
			/// <summary>
			/// Set after the walk has finished with the target. In the After and ReadAfter modes,
			/// only references from then on count.
			/// </summary>
			private bool targetFound = false;
			/// <summary>
			/// True while the walk is inside the target. The Outside mode counts only references
			/// seen while it is false.
			/// </summary>
			private bool flagged = false;

			private VariableUsageChecker(IVariableDeclaration variable, IStatement statement)
			{
				try
				{
					this.variable = variable;
					this.statement = statement;
					this.expression = null;
				}
				catch (Exception e)
				{
					ExceptionReporter.Report(e, 9900, this, variable, statement);
					throw;
				}
			}

			private VariableUsageChecker(IVariableDeclaration variable, IExpression expression)
			{
				try
				{
					this.variable = variable;
					this.expression = expression;
					this.statement = null;
				}
				catch (Exception e)
				{
					ExceptionReporter.Report(e, 9901, this, variable, expression);
					throw;
				}
			}

			/// <summary>
			/// A statement matches the target only if it is the same object. The flag is set around
			/// the walk of that statement, and the target is marked as found after it.
			/// </summary>
			public override void VisitStatement(IStatement value)
			{
				bool isTarget = false;
				try
				{
					isTarget = false;
					if (statement != null)
					{
						isTarget = (object) value == (object) statement;
					}
					if (isTarget)
					{
						flagged = true;
					}
					base.VisitStatement(value);
					if (isTarget)
					{
						flagged = false;
						targetFound = isTarget;
						statement = null;
					}
				}
				catch (Exception p)
				{
					ExceptionReporter.Report(p, 9905, (object) isTarget, this, value);
					throw;
				}
			}

			/// <summary>
			/// What counts as a use: a reference after the target, a read after the target, or a
			/// reference outside the target.
			/// </summary>
			private int mode;

			private const int After = 0;
			private const int ReadAfter = 1;
			private const int Outside = 2;

			public override void VisitExpression(IExpression value)
			{
				// This works like VisitStatement, but for an expression target.
				bool isTarget = expression != null && (object)value == (object)expression;
				if (isTarget)
				{
					flagged = true;
				}
				base.VisitExpression(value);
				if (isTarget)
				{
					flagged = false;
					targetFound = true;
					expression = null;
				}
			}

			public override void VisitVariableReferenceExpression(IVariableReferenceExpression value)
			{
				if (value.Variable.Resolve() == variable)
				{
					// In the Outside mode, a reference before or after the target counts, but one
					// inside it does not. In the other modes, a reference counts only after the
					// target has been walked.
					if (mode == Outside ? !flagged : targetFound)
					{
						isUsed = true;
					}
				}
				base.VisitVariableReferenceExpression(value);
			}

			public override void VisitAssignExpression(IAssignExpression value)
			{
				// When only reads count, the variable being assigned is not visited as a use.
				IVariableReferenceExpression target = value.Target as IVariableReferenceExpression;
				// For "x = y" with x the tracked variable, only y is visited, so writing x does
				// not count as a read.
				if (mode == ReadAfter && target != null && target.Variable.Resolve() == variable)
				{
					VisitExpression(value.Expression);
					return;
				}
				base.VisitAssignExpression(value);
			}

			private static VariableUsageChecker Create(IVariableDeclaration variable, IHasIlOffset target, int mode)
			{
				// A target that is neither a statement nor an expression fails the cast and throws
				// InvalidCastException.
				VariableUsageChecker checker = (target is IStatement) ? new VariableUsageChecker(variable, (IStatement)target) : new VariableUsageChecker(variable, (IExpression)target);
				checker.mode = mode;
				return checker;
			}

			private static bool Check(IVariableDeclaration variable, IHasIlOffset target, IMethodDeclaration method, int mode)
			{
				VariableUsageChecker checker = Create(variable, target, mode);
				// The whole method is walked, so the target is found wherever it sits.
				checker.VisitMethodDeclaration(method);
				return checker.HasUsage;
			}

			/// <summary>
			/// True when the block refers to the variable.
			/// </summary>
			public static bool IsVariableUsed(IVariableDeclaration variable, IBlockStatement block)
			{
				// A null target and a preset targetFound, with mode left at its default of After,
				// make every reference in the block count.
				VariableUsageChecker checker = new VariableUsageChecker(variable, (IStatement)null);
				checker.targetFound = true;
				checker.VisitStatement(block);
				return checker.HasUsage;
			}

			/// <summary>
			/// True when the method refers to the variable after the statement or expression.
			/// </summary>
			public static bool IsVariableUsed(IVariableDeclaration variable, IHasIlOffset target, IMethodDeclaration method)
			{
				return Check(variable, target, method, After);
			}

			/// <summary>
			/// True when the method reads the variable after the statement or expression; an
			/// assignment to it is no read.
			/// </summary>
			public static bool IsVariableDereferenced(IVariableDeclaration variable, IHasIlOffset target, IMethodDeclaration method)
			{
				return Check(variable, target, method, ReadAfter);
			}

			/// <summary>
			/// True when the method refers to the variable anywhere outside the statement.
			/// </summary>
			public static bool IsUsedElsewhere(IVariableDeclaration variable, IHasIlOffset target, IMethodDeclaration method)
			{
				return Check(variable, target, method, Outside);
			}

			private bool HasUsage
			{
				get
				{
					try
					{
						return isUsed;
					}
					catch (Exception p)
					{
						ExceptionReporter.Report(p, 9915, this);
						throw;
					}
				}
			}
		}

		private sealed class JumpTargetAnalyzer : CodeModelWalker
		{
			private int lastIndex;
			private Hashtable labelMap = new Hashtable();

			public JumpTargetAnalyzer()
			{
				try
				{
				}
				catch (Exception e)
				{
					ExceptionReporter.Report(e, 9885, this);
					throw;
				}
			}

			public override void VisitGotoStatement(IGotoStatement value)
			{
				// Each goto adds one to the count for its label name. Two gotos to "L" give 2.
				labelMap[value.Name] = GetReferences(value.Name) + 1;
				base.VisitGotoStatement(value);
			}

			/// <summary>
			/// The number of gotos to the label among the statements walked.
			/// </summary>
			public int GetReferences(ILabeledStatement label)
			{
				return GetReferences(label.Name);
			}

			public int GetReferences(string name)
			{
				// A name with no goto counts 0.
				return labelMap.Contains(name) ? (int)labelMap[name] : 0;
			}
		}

		private sealed partial class ForEachRewriter : RewriterBase
		{
			private IMethodDeclaration currentMethod;

			/// <summary>
			/// A variable that became the variable of a foreach loses its separate declaration.
			/// </summary>
			public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration method)
			{
				// The enclosing method is saved and restored, so a nested method declaration does
				// not leave currentMethod wrong for the rest of its container.
				IMethodDeclaration savedMethod = currentMethod;
				currentMethod = method;
				method = base.TransformMethodDeclaration(method);
				// The declarations are removed only after the base transform has finished
				// rewriting the whole method.
				foreach (IVariableDeclaration variable in promotedVariables)
				{
					new RedundantDeclarationRemover(variable).TransformMethodDeclaration(method);
				}
				currentMethod = savedMethod;
				return method;
			}

			/// <summary>
			/// The collection an enumerator comes from: x in "x.GetEnumerator()".
			/// </summary>
			private static IExpression GetEnumerableSource(IExpression expression)
			{
				IMethodInvokeExpression invoke = expression as IMethodInvokeExpression;
				if (invoke != null && invoke.Arguments.Count == 0)
				{
					IMethodReferenceExpression method = invoke.Method as IMethodReferenceExpression;
					// The call must take no arguments and be made on an instance rather than a
					// type. A cast on the target is stripped, so
					// "((IEnumerable)x).GetEnumerator()" gives x; anything else gives null.
					if (method != null && method.Method.Name == "GetEnumerator" && !(method.Target is ITypeReferenceExpression))
					{
						ICastExpression cast = method.Target as ICastExpression;
						return (cast != null) ? cast.Expression : method.Target;
					}
				}
				return null;
			}

			/// <summary>
			/// "while (e.MoveNext()) { ... }" over the enumerator, with a body to take the item from.
			/// </summary>
			private static bool IsMoveNextLoop(IWhileStatement loop, IVariableDeclaration enumerator)
			{
				// A loop with an empty body is rejected, because the item has to be taken from its
				// first statements.
				if (loop == null || loop.Body.Statements.Count == 0)
				{
					return false;
				}
				IMethodInvokeExpression invoke = loop.Condition as IMethodInvokeExpression;
				if (invoke != null && invoke.Arguments.Count == 0)
				{
					IMethodReferenceExpression method = invoke.Method as IMethodReferenceExpression;
					return method != null && method.Method.Name == "MoveNext" && IsVariable(method.Target, enumerator);
				}
				return false;
			}

			/// <summary>
			/// A read of the enumerator's current item, possibly converted to the item type.
			/// </summary>
			private static bool IsCurrentAccess(IExpression expression, IVariableDeclaration enumerator)
			{
				// One cast is stripped, so "(string)e.Current" counts as a read. A property named
				// Current and a call to get_Current() are both accepted.
				ICastExpression cast = expression as ICastExpression;
				if (cast != null)
				{
					expression = cast.Expression;
				}
				IPropertyReferenceExpression property = expression as IPropertyReferenceExpression;
				if (property != null)
				{
					return property.Property.Name == "Current" && IsVariable(property.Target, enumerator);
				}
				IMethodInvokeExpression invoke = expression as IMethodInvokeExpression;
				if (invoke != null && invoke.Arguments.Count == 0)
				{
					IMethodReferenceExpression method = invoke.Method as IMethodReferenceExpression;
					return method != null && method.Method.Name == "get_Current" && IsVariable(method.Target, enumerator);
				}
				return false;
			}

			private static bool IsVariable(IExpression expression, IVariableDeclaration variable)
			{
				IVariableReferenceExpression reference = expression as IVariableReferenceExpression;
				// The variables are compared by reference, after resolving.
				return reference != null && reference.Variable.Resolve() == variable;
			}

			/// <summary>
			/// The index of "for (i = 0; i &lt; a.Length; ...)" over the collection a.
			/// </summary>
			private static IVariableReferenceExpression GetIndexVariable(IForStatement loop, IVariableReferenceExpression collection)
			{
				IBinaryExpression condition = loop.Condition as IBinaryExpression;
				IAssignExpression initializer = PatternMatcher.GetAssignExpression(loop.Initializer);
				// The loop needs a less-than condition and an initializer whose value
				// PatternMatcher.IsLiteralValue matches with 0.
				if (condition == null || condition.Operator != BinaryOperator.LessThan || initializer == null || !PatternMatcher.IsLiteralValue(initializer.Expression, 0))
				{
					return null;
				}
				IVariableReferenceExpression index = condition.Left as IVariableReferenceExpression;
				IExpression length = condition.Right;
				ICastExpression cast = length as ICastExpression;
				if (cast != null)
				{
					length = cast.Expression;
				}
				// Only the target of the property is compared with the collection, not its name. A
				// cast around the right side is stripped first.
				IPropertyReferenceExpression property = length as IPropertyReferenceExpression;
				if (index != null && index.Equals(initializer.Target) && property != null && collection.Equals(property.Target))
				{
					return index;
				}
				return null;
			}

			/// <summary>
			/// "a[i]" for the collection a and the index i.
			/// </summary>
			private static bool IsElementAccess(IExpression expression, IVariableReferenceExpression index, IVariableReferenceExpression collection, IType elementType)
			{
				IArrayIndexerExpression arrayIndexer = expression as IArrayIndexerExpression;
				if (arrayIndexer != null)
				{
					// Exactly one index is allowed. For an array it is "a[i]" on the collection
					// itself; for an indexer, the collection is the target of the indexer's
					// target.
					return arrayIndexer.Indices.Count == 1 && index.Equals(arrayIndexer.Indices[0]) && collection.Equals(arrayIndexer.Target);
				}
				IPropertyIndexerExpression propertyIndexer = expression as IPropertyIndexerExpression;
				if (propertyIndexer != null)
				{
					return propertyIndexer.Indices.Count == 1 && index.Equals(propertyIndexer.Indices[0]) && collection.Equals(propertyIndexer.Target.Target);
				}
				return false;
			}

			/// <summary>
			/// A new variable like the given one, for the loop to use in its place.
			/// </summary>
			private static IVariableDeclaration CloneVariable(IVariableDeclaration variable)
			{
				// Name, type, identifier and symbol are copied onto a new declaration, so the
				// original declaration object is not changed.
				IVariableDeclaration clone = new VariableDeclaration();
				clone.Name = variable.Name;
				clone.VariableType = variable.VariableType;
				clone.Identifier = variable.Identifier;
				clone.Symbol = variable.Symbol;
				return clone;
			}
		}
	}
}
