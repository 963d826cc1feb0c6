/*
 * Rewrites the statement list of each block the transformer visits, through a fixed series of
 * passes that reshape condition statements. The passes hoist guarded bodies out past early-exit
 * branches, split `&&` null tests, negate or swap conditions, and turn chains of equality tests on
 * one variable into switch statements. Each pass scans the block from left to right and changes
 * block.Statements in place, so later passes see what earlier passes produced. Switch building
 * goes through AddSwitchCase and ExtractCaseCondition, which only fill a new switch, so a
 * conversion that fails leaves the block untouched. After every pass has run, the block is handed
 * to the base transformer.
 */
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelCopying.CodeModelTransformer
	{
		private sealed partial class BlockSimplifier : RewriterBase
		{
			/// <summary>
			/// Runs ten independent passes in order over the block's top-level statements. Each
			/// pass rewrites only when every shape test and NegateCondition succeed. Otherwise it
			/// moves on to the next index.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement block)
			{
				// The declaring method is needed only by the usage checks in the two
				// switch-building passes.
				IMethodDeclaration method = (IMethodDeclaration)GetCurrentMethod();

				// Pass 1 turns `if (c) { A } else { B; goto X }` into `if (!c) { B; goto X } A`.
				// It does this only when c compares a primitive variable and CheckGuardChain
				// accepts A.
				for (int i = 0; i < block.Statements.Count; i++)
				{
					IConditionStatement condition = block.Statements[i] as IConditionStatement;
					if (condition != null && condition.Then.Statements.Count > 0 && condition.Else.Statements.Count > 0)
					{
						IVariableReferenceExpression variable = PatternMatcher.GetComparedVariable(condition.Condition, true);
						if (variable != null && PatternMatcher.IsPrimitiveSimpleType(PatternMatcher.GetVariableType(variable, GetDeclaringType())))
						{
							IStatement last = PatternMatcher.GetStatementAt(condition.Else, condition.Else.Statements.Count - 1);
							// Flattening is only sound when the else branch cannot fall through:
							// otherwise B would run into the hoisted A.
							if (last is IGotoStatement || PatternMatcher.AlwaysReturns(last))
							{
								if (CheckGuardChain(condition.Then, variable))
								{
									IExpression negated = PatternMatcher.NegateCondition(condition.Condition);
									if (negated != null)
									{
										// Inserting at i + 1 from the last statement backwards
										// keeps A in its order. The outer loop then visits the
										// hoisted statements too, so nested guards get flattened
										// in the same pass.
										for (int j = condition.Then.Statements.Count - 1; j >= 0; j--)
										{
											block.Statements.Insert(i + 1, condition.Then.Statements[j]);
											condition.Then.Statements.RemoveAt(j);
										}
										condition.Then.Statements.AddRange(condition.Else.Statements);
										condition.Else.Statements.Clear();
										condition.Condition = negated;
									}
								}
							}
						}
					}
				}

				// Pass 2 handles `if ((v = e) != null) { if (v != …) { A } else { B } } goto X;`.
				// It hoists A to follow the inner condition inside the outer one and negates the
				// inner test so that B comes first.
				for (int i = 0; i < block.Statements.Count - 1; i++)
				{
					IConditionStatement outer = block.Statements[i] as IConditionStatement;
					IGotoStatement nextGoto = block.Statements[i + 1] as IGotoStatement;
					// The loop stops one before the end because the statement after the condition
					// must be a goto.
					if (outer != null && outer.Then.Statements.Count == 1 && outer.Else.Statements.Count == 0 && nextGoto != null && PatternMatcher.IsNullComparison(outer.Condition, BinaryOperator.IdentityInequality))
					{
						IConditionStatement inner = outer.Then.Statements[0] as IConditionStatement;
						if (inner != null)
						{
							IBinaryExpression outerCondition = (IBinaryExpression)outer.Condition;
							IAssignExpression assign = outerCondition.Left as IAssignExpression;
							if (assign != null && inner.Then.Statements.Count > 0 && inner.Else.Statements.Count > 0)
							{
								IBinaryExpression innerCondition = inner.Condition as IBinaryExpression;
								IVariableReferenceExpression variable = assign.Target as IVariableReferenceExpression;
								if (variable != null && innerCondition != null && innerCondition.Left.Equals(variable) && innerCondition.Operator == BinaryOperator.IdentityInequality && CheckGuardChain(inner.Then, variable))
								{
									IExpression negated = PatternMatcher.NegateCondition(inner.Condition);
									if (negated != null)
									{
										// Inserting at index 1 places the hoisted statements right
										// after the inner condition, in their own order.
										for (int j = inner.Then.Statements.Count - 1; j >= 0; j--)
										{
											outer.Then.Statements.Insert(1, inner.Then.Statements[j]);
											inner.Then.Statements.RemoveAt(j);
										}
										inner.Then.Statements.AddRange(inner.Else.Statements);
										inner.Else.Statements.Clear();
										inner.Condition = negated;
										// Before the change, B fell out of both conditions and
										// reached the following goto. Ending B with that same goto
										// keeps it from running into the hoisted A statements.
										inner.Then.Statements.Add(nextGoto);
									}
								}
							}
						}
					}
				}

				// Pass 3 splits `if (L && (v = e) != null) { call; … }` into `if (L) { if ((v = e)
				// != null) { call; … } }`. The first statement must be a self-assigned call on v.
				for (int i = 0; i < block.Statements.Count; i++)
				{
					IConditionStatement condition = PatternMatcher.GetStatementAt(block, i) as IConditionStatement;
					if (condition != null && condition.Then.Statements.Count > 1 && condition.Else.Statements.Count == 0)
					{
						IBinaryExpression andExpression = condition.Condition as IBinaryExpression;
						if (andExpression != null && andExpression.Operator == BinaryOperator.BooleanAnd && PatternMatcher.IsNullComparison(andExpression.Right, BinaryOperator.IdentityInequality))
						{
							IBinaryExpression right = (IBinaryExpression)andExpression.Right;
							IAssignExpression assign = right.Left as IAssignExpression;
							if (assign != null)
							{
								IVariableReferenceExpression variable = assign.Target as IVariableReferenceExpression;
								if (variable != null && IsSelfAssignedCall(PatternMatcher.GetAssignExpression(condition.Then.Statements[0]), variable))
								{
									// The new inner condition takes the IL offset of the `&&`
									// expression and gets an empty else block. This matches the
									// non-null blocks the other passes read.
									IConditionStatement nested = new ConditionStatement();
									nested.Condition = andExpression.Right;
									nested.Then = new BlockStatement();
									nested.Else = new BlockStatement();
									nested.IlOffset = andExpression.IlOffset;
									nested.Then.Statements.AddRange(condition.Then.Statements);
									condition.Then.Statements.Clear();
									condition.Then.Statements.Add(nested);
									condition.Condition = andExpression.Left;
								}
							}
						}
					}
				}

				// Pass 4 applies to conditions whose two branches are both empty. Negating such a
				// condition cannot change behaviour, and it flips a comparison of a variable into
				// its opposite form.
				for (int i = 0; i < block.Statements.Count; i++)
				{
					IConditionStatement condition = block.Statements[i] as IConditionStatement;
					if (condition != null && condition.Then.Statements.Count == 0 && condition.Else.Statements.Count == 0)
					{
						IVariableReferenceExpression variable = PatternMatcher.GetComparedVariable(condition.Condition, true);
						if (variable != null)
						{
							IExpression negated = PatternMatcher.NegateCondition(condition.Condition);
							if (negated != null)
							{
								condition.Condition = negated;
							}
						}
					}
				}

				// Pass 5 handles a body of equality tests guarded by `if ((v = e) != null)`. For
				// example, `if ((v = e) != null) { if (v == 1) { …; return; } if (v == 2) { …;
				// goto L; } }` becomes `switch (e) { case 1: …; case 2: … }`.
				for (int i = 0; i < block.Statements.Count; i++)
				{
					IConditionStatement condition = PatternMatcher.GetStatementAt(block, i) as IConditionStatement;
					if (condition != null && condition.Then.Statements.Count > 1 && condition.Else.Statements.Count == 0 && PatternMatcher.IsNullComparison(condition.Condition, BinaryOperator.IdentityInequality))
					{
						IBinaryExpression comparison = (IBinaryExpression)condition.Condition;
						IAssignExpression assign = comparison.Left as IAssignExpression;
						if (assign != null)
						{
							IVariableReferenceExpression variable = assign.Target as IVariableReferenceExpression;
							if (variable != null)
							{
								// A leading self-assigned call on v belongs to the null test
								// rather than to any case, so it is left out of the switch.
								int skip = 0;
								if (IsSelfAssignedCall(PatternMatcher.GetAssignExpression(condition.Then.Statements[0]), variable))
								{
									skip = 1;
								}
								// The switch tests e directly, which drops both v and the null
								// check. So the rewrite needs the usage check to report v as
								// unused for this condition in the method.
								if (!VariableUsageChecker.IsVariableUsed(variable.Variable.Resolve(), (IStatement)condition, method))
								{
									IStatement[] statements = new IStatement[condition.Then.Statements.Count - skip];
									for (int j = skip; j < condition.Then.Statements.Count; j++)
									{
										statements[j - skip] = condition.Then.Statements[j];
									}
									ISwitchStatement switchStatement = new SwitchStatement();
									switchStatement.Expression = assign.Expression;
									bool converted = true;
									// Any statement AddSwitchCase rejects abandons the whole
									// conversion, and the new switch is thrown away.
									for (int j = 0; j < statements.Length; j++)
									{
										bool isLast = j == statements.Length - 1;
										if (!AddSwitchCase(switchStatement, variable, statements[j], isLast, null))
										{
											converted = false;
											break;
										}
									}
									if (converted)
									{
										// If the slot holds a labeled statement, only its inner
										// statement is replaced, so gotos aimed at the label still
										// resolve.
										ILabeledStatement labeled = block.Statements[i] as ILabeledStatement;
										if (labeled != null)
										{
											labeled.Statement = switchStatement;
										}
										else
										{
											block.Statements[i] = switchStatement;
										}
									}
								}
							}
						}
					}
				}

				// Pass 6 is the two-statement form of pass 5: `v = e; if (v != null) { tests on v
				// }`. The comparison may be identity or value inequality against a null literal.
				for (int i = 0; i < block.Statements.Count - 1; i++)
				{
					IAssignExpression assign = PatternMatcher.GetAssignExpression(block.Statements[i]);
					IConditionStatement condition = block.Statements[i + 1] as IConditionStatement;
					if (assign != null && condition != null && condition.Then.Statements.Count > 0 && condition.Else.Statements.Count == 0)
					{
						IVariableReferenceExpression variable = assign.Target as IVariableReferenceExpression;
						IBinaryExpression comparison = condition.Condition as IBinaryExpression;
						if (variable != null && comparison != null && variable.Equals(comparison.Left))
						{
							if (comparison.Operator == BinaryOperator.IdentityInequality || comparison.Operator == BinaryOperator.ValueInequality)
							{
								ILiteralExpression literal = comparison.Right as ILiteralExpression;
								if (literal != null && literal.Value == null && !VariableUsageChecker.IsVariableUsed(variable.Variable.Resolve(), (IStatement)condition, method))
								{
									IStatement[] statements = new IStatement[condition.Then.Statements.Count];
									condition.Then.Statements.CopyTo(statements, 0);
									ISwitchStatement switchStatement = new SwitchStatement();
									switchStatement.Expression = assign.Expression;
									bool converted = true;
									for (int j = 0; j < statements.Length; j++)
									{
										bool isLast = j == statements.Length - 1;
										if (!AddSwitchCase(switchStatement, variable, statements[j], isLast, null))
										{
											converted = false;
											break;
										}
									}
									if (converted)
									{
										// The switch takes over the assignment's slot and the
										// condition is removed, so v is no longer assigned at all.
										// That is why the usage check above is required.
										block.Statements[i] = switchStatement;
										block.Statements.RemoveAt(i + 1);
									}
								}
							}
						}
					}
				}

				// Pass 7 handles `if (c) { if (v …) … } else { B }` where both conditions compare
				// the same primitive or struct variable. It becomes `if (!c) { B } else { if (v …)
				// … }`, which leaves the nested test as an else-if.
				for (int i = 0; i < block.Statements.Count; i++)
				{
					IConditionStatement condition = block.Statements[i] as IConditionStatement;
					if (condition != null && condition.Then.Statements.Count == 1 && condition.Else.Statements.Count > 0)
					{
						IVariableReferenceExpression variable = PatternMatcher.GetComparedVariable(condition.Condition, true);
						if (variable != null)
						{
							IType type = PatternMatcher.GetVariableType(variable, GetDeclaringType());
							if (PatternMatcher.IsPrimitiveSimpleType(type) || PatternMatcher.IsStructType(type))
							{
								IConditionStatement inner = condition.Then.Statements[0] as IConditionStatement;
								if (inner != null)
								{
									IVariableReferenceExpression innerVariable = PatternMatcher.GetComparedVariable(inner.Condition, false);
									if (innerVariable != null && variable.Equals(innerVariable))
									{
										IExpression negated = PatternMatcher.NegateCondition(condition.Condition);
										if (negated != null)
										{
											IBlockStatement elseBlock = condition.Else;
											condition.Else = condition.Then;
											condition.Then = elseBlock;
											condition.Condition = negated;
										}
									}
								}
							}
						}
					}
				}

				// Pass 8 handles `if (c) { C1 … Cn; T } S1 … Sk`, where T and Sk are statements
				// IsTerminalStatement accepts. It becomes `if (!c) { S1 … Sk } C1 … Cn; T`, and
				// every Ci must be a condition.
				for (int i = 0; i < block.Statements.Count - 1; i++)
				{
					IConditionStatement condition = block.Statements[i] as IConditionStatement;
					if (condition != null && condition.Then.Statements.Count > 1 && condition.Else.Statements.Count == 0)
					{
						int end = PatternMatcher.FindNextTerminal(block, i + 1);
						if (end != -1 && PatternMatcher.IsTerminalStatement(condition.Then.Statements[condition.Then.Statements.Count - 1]))
						{
							IVariableReferenceExpression variable = PatternMatcher.GetComparedVariable(condition.Condition, true);
							if (variable != null && PatternMatcher.IsPrimitiveSimpleType(PatternMatcher.GetVariableType(variable, GetDeclaringType())) && AllAreConditions(condition.Then, 0, condition.Then.Statements.Count - 1))
							{
								IExpression negated = PatternMatcher.NegateCondition(condition.Condition);
								if (negated != null)
								{
									IBlockStatement moved = new BlockStatement();
									// The run from i + 1 through end inclusive is moved. For
									// example, with i = 0 and end = 3, count is 2 and the loop
									// moves three statements. Each RemoveAt shifts the next one
									// into slot i + 1.
									int count = end - (i + 1);
									for (int j = 0; j <= count; j++)
									{
										moved.Statements.Add(block.Statements[i + 1]);
										block.Statements.RemoveAt(i + 1);
									}
									// The Then statements are hoisted only after the run has been
									// lifted out, so they land exactly where that run used to be.
									for (int j = condition.Then.Statements.Count - 1; j >= 0; j--)
									{
										block.Statements.Insert(i + 1, condition.Then.Statements[j]);
										condition.Then.Statements.RemoveAt(j);
									}
									condition.Then.Statements.AddRange(moved.Statements);
									condition.Condition = negated;
									// The condition now takes its offset from the negated
									// expression, since its original test no longer appears.
									condition.IlOffset = negated.IlOffset;
								}
							}
						}
					}
				}

				// Pass 9 handles `if (c) { C1 … Cn; goto X } L: …`, which becomes `if (!c) goto L;
				// C1 … Cn; goto X; L: …`. When c is false, control still reaches L as it did
				// before.
				for (int i = 0; i < block.Statements.Count - 1; i++)
				{
					IConditionStatement condition = block.Statements[i] as IConditionStatement;
					if (condition != null && condition.Then.Statements.Count > 1 && condition.Else.Statements.Count == 0)
					{
						// The label is captured before hoisting, because the insertions push it
						// further down the block.
						ILabeledStatement label = block.Statements[i + 1] as ILabeledStatement;
						IGotoStatement lastGoto = condition.Then.Statements[condition.Then.Statements.Count - 1] as IGotoStatement;
						if (label != null && lastGoto != null)
						{
							IVariableReferenceExpression variable = PatternMatcher.GetComparedVariable(condition.Condition, true);
							if (variable != null && AllAreConditions(condition.Then, 0, condition.Then.Statements.Count - 1))
							{
								IExpression negated = PatternMatcher.NegateCondition(condition.Condition);
								if (negated != null)
								{
									for (int j = condition.Then.Statements.Count - 1; j >= 0; j--)
									{
										block.Statements.Insert(i + 1, condition.Then.Statements[j]);
										condition.Then.Statements.RemoveAt(j);
									}
									IGotoStatement gotoLabel = new GotoStatement();
									gotoLabel.Name = label.Name;
									// Every goto, break and OR expression created in this class
									// gets this same offset.
									gotoLabel.IlOffset = -2;
									condition.Then.Statements.Clear();
									condition.Then.Statements.Add(gotoLabel);
									condition.Condition = negated;
								}
							}
						}
					}
				}

				// Pass 10 looks for `if (v <= N) { switch (v) {…} goto D; } if (v != K) goto D; L:
				// …`. It rewrites the second condition as `switch (v) { case K: goto L; } goto D;`
				// and leaves the range check unchanged.
				for (int i = 0; i < block.Statements.Count - 2; i++)
				{
					IConditionStatement rangeCheck = block.Statements[i] as IConditionStatement;
					if (rangeCheck != null && rangeCheck.Then.Statements.Count == 2 && rangeCheck.Else.Statements.Count == 0)
					{
						ISwitchStatement switchStatement = rangeCheck.Then.Statements[0] as ISwitchStatement;
						IGotoStatement defaultGoto = rangeCheck.Then.Statements[1] as IGotoStatement;
						if (switchStatement != null && defaultGoto != null && !PatternMatcher.HasDefaultCase(switchStatement))
						{
							IBinaryExpression comparison = rangeCheck.Condition as IBinaryExpression;
							if (comparison != null && comparison.Operator == BinaryOperator.LessThanOrEqual)
							{
								IVariableReferenceExpression variable = comparison.Left as IVariableReferenceExpression;
								ILiteralExpression literal = comparison.Right as ILiteralExpression;
								// The range check must compare the very variable the existing
								// switch tests, against a non-null literal.
								if (variable != null && literal != null && literal.Value != null && PatternMatcher.IsPrimitiveSimpleType(PatternMatcher.GetVariableType(variable, GetDeclaringType())) && variable.Equals(switchStatement.Expression))
								{
									IConditionStatement next = block.Statements[i + 1] as IConditionStatement;
									if (next != null)
									{
										ILabeledStatement label = block.Statements[i + 2] as ILabeledStatement;
										if (label != null && next.Then.Statements.Count == 1 && next.Else.Statements.Count == 0)
										{
											IVariableReferenceExpression nextVariable = PatternMatcher.GetComparedVariable(next.Condition, true);
											if (nextVariable != null && nextVariable.Equals(variable))
											{
												IGotoStatement nextGoto = next.Then.Statements[0] as IGotoStatement;
												if (nextGoto != null && nextGoto.Name.Equals(defaultGoto.Name))
												{
													IExpression negated = PatternMatcher.NegateCondition(next.Condition);
													// Negation must produce an equality for
													// ExtractCaseCondition to yield a case. For example,
													// `v != 7` becomes `v == 7` and gives case 7.
													IExpression caseCondition = negated != null ? ExtractCaseCondition(negated, nextVariable) : null;
													if (caseCondition != null)
													{
														IGotoStatement gotoLabel = new GotoStatement();
														gotoLabel.Name = label.Name;
														gotoLabel.IlOffset = -2;
														IConditionCase conditionCase = new ConditionCase();
														conditionCase.Condition = caseCondition;
														conditionCase.Body = new BlockStatement();
														conditionCase.Body.Statements.Add(gotoLabel);
														ISwitchStatement newSwitch = new SwitchStatement();
														newSwitch.Expression = nextVariable;
														newSwitch.Cases.Add(conditionCase);
														block.Statements[i + 1] = newSwitch;
														// The original goto is moved after the new switch,
														// so values outside the case still reach D and the
														// label L follows immediately.
														block.Statements.Insert(i + 2, nextGoto);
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

				return base.TransformBlockStatement(block);
			}

			/// <summary>
			/// Returns true when every statement at index 0 up to, but not including, endIndex is a
			/// condition statement. When endIndex is 0 it returns true without looking at the
			/// block.
			/// </summary>
			private static bool AllAreConditions(IBlockStatement block, int startIndex, int endIndex)
			{
				for (int i = 0; i < endIndex; i++)
				{
					IConditionStatement condition = block.Statements[i] as IConditionStatement;
					if (condition == null)
					{
						return false;
					}
				}
				return true;
			}

			/// <summary>
			/// Turns one `if (v == K) { … } [else …]` into a case of the switch and returns false
			/// to reject the statement. The variable must not be used inside the branch, because
			/// the case body would no longer have v bound. The else branch may hold at most one
			/// statement, which is handled recursively as an else-if chain. A case value the switch
			/// already contains is also rejected.
			/// </summary>
			private static bool AddSwitchCase(ISwitchStatement switchStatement, IVariableReferenceExpression variable, IStatement statement, bool isLast, ILabeledStatement exitLabel)
			{
				IConditionStatement condition = statement as IConditionStatement;
				if (condition != null)
				{
					if (condition.Then.Statements.Count > 0 && condition.Else.Statements.Count <= 1 && !VariableUsageChecker.IsVariableUsed(variable.Variable.Resolve(), condition.Then))
					{
						IExpression caseCondition = ExtractCaseCondition(condition.Condition, variable);
						if (caseCondition != null && !PatternMatcher.ContainsCaseFor(switchStatement, caseCondition))
						{
							IConditionCase conditionCase = new ConditionCase();
							conditionCase.Condition = caseCondition;
							conditionCase.Body = new BlockStatement();
							conditionCase.Body.Statements.AddRange(condition.Then.Statements);
							IStatement last = PatternMatcher.GetStatementAt(condition.Then, condition.Then.Statements.Count - 1);
							// A branch that ends in a goto or always returns can be added as is,
							// whatever its position in the chain.
							if (last is IGotoStatement || PatternMatcher.AlwaysReturns(last))
							{
								switchStatement.Cases.Add(conditionCase);
							}
							else
							{
								// A branch that would fall through is only allowed as the final
								// case. Earlier in the chain, control after it would have reached
								// the following tests, which a case cannot express.
								if (!isLast)
								{
									return false;
								}
								// A falling-through final case is closed with a goto to exitLabel
								// when one is given, and with a break otherwise.
								if (exitLabel != null)
								{
									IGotoStatement gotoStatement = new GotoStatement();
									gotoStatement.Name = exitLabel.Name;
									gotoStatement.IlOffset = -2;
									conditionCase.Body.Statements.Add(gotoStatement);
								}
								else
								{
									IBreakStatement breakStatement = new BreakStatement();
									breakStatement.IlOffset = -2;
									conditionCase.Body.Statements.Add(breakStatement);
								}
								switchStatement.Cases.Add(conditionCase);
							}
							// The single else statement is tried as the next case and treated as
							// the last one. Its result decides the whole call.
							if (condition.Else.Statements.Count == 1)
							{
								return AddSwitchCase(switchStatement, variable, condition.Else.Statements[0], true, null);
							}
							return true;
						}
					}
					// An empty condition can still become a break-only case, but only at the end
					// of the chain. It is also reached when the non-empty path above found no
					// usable or new case value.
					if (condition.Then.Statements.Count == 0 && condition.Else.Statements.Count == 0)
					{
						if (isLast)
						{
							IExpression emptyCaseCondition = ExtractCaseCondition(condition.Condition, variable);
							if (emptyCaseCondition != null && !PatternMatcher.ContainsCaseFor(switchStatement, emptyCaseCondition))
							{
								IConditionCase emptyCase = new ConditionCase();
								emptyCase.Condition = emptyCaseCondition;
								emptyCase.Body = new BlockStatement();
								BreakStatement breakStatement = new BreakStatement();
								breakStatement.IlOffset = -2;
								emptyCase.Body.Statements.Add(breakStatement);
								switchStatement.Cases.Add(emptyCase);
								return true;
							}
						}
					}
				}
				return false;
			}

			/// <summary>
			/// Maps a test on the variable to case values. `v == 3` yields 3, and `v == 1 || v ==
			/// 2` yields the OR of 1 and 2. It returns null if any part is not an equality with the
			/// variable on the left and a constant on the right.
			/// </summary>
			private static IExpression ExtractCaseCondition(IExpression expression, IVariableReferenceExpression variable)
			{
				IBinaryExpression binary = expression as IBinaryExpression;
				if (binary != null)
				{
					if (binary.Operator == BinaryOperator.IdentityEquality || binary.Operator == BinaryOperator.ValueEquality)
					{
						if (binary.Left.Equals(variable) && PatternMatcher.IsConstantExpression(binary.Right))
						{
							return binary.Right;
						}
					}
					// An OR yields a result only when both sides do. `&&` and every other operator
					// give null.
					if (binary.Operator == BinaryOperator.BooleanOr)
					{
						IExpression left = ExtractCaseCondition(binary.Left, variable);
						IExpression right = ExtractCaseCondition(binary.Right, variable);
						if (left != null && right != null)
						{
							IBinaryExpression combined = new BinaryExpression();
							combined.Operator = BinaryOperator.BooleanOr;
							combined.Left = left;
							combined.Right = right;
							combined.IlOffset = -2;
							return combined;
						}
					}
				}
				return null;
			}
		}
	}
}
