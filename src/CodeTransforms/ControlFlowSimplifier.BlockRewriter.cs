/*
 * Simplifies the statements of a block around try statements, as a nested transformer of
 * ControlFlowSimplifier. TransformBlockStatement runs a fixed sequence of passes over one
 * statement list and mutates it in place. The passes drop trailing gotos to a label that directly
 * follows a try, and hoist a goto or value-less return shared by a try's parts to just after it.
 * They also fold a copy of a catch variable into its clause, clear a label's goto to itself after
 * a try whose finally only throws, and merge a lone nested try-catch into a try-finally. The catch
 * folding needs currentMethod, which TransformMethodDeclaration sets around the base transform.
 * The locals it reuses are kept in touchedVariables so their separate declarations can be removed
 * once the method is done. The CanMove helpers and CountInnerReferences decide whether a goto may
 * go by counting other jumps to its label.
 */
namespace CodeTransforms
{
	using System.Collections;
	using CodeModelCopying;
	using Reflector.CodeModel;

	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		private sealed partial class BlockRewriter : CodeModelTransformer
		{
			#region TransformBlockStatement
			/// <summary>
			/// Each pass below mutates block.Statements in place, so every later pass sees what the
			/// earlier ones left.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement block)
			{
				for (int i = 0; i < block.Statements.Count; i++)
				{
					ITryCatchFinallyStatement @try = PatternMatcher.GetStatementAt(block, i) as ITryCatchFinallyStatement;

					// First pass: a try statement directly followed by a labeled statement. A
					// trailing goto to that label in the try part, a catch body or the finally
					// part is dropped, but only when no other statement in the try's parts jumps
					// to the label. The last statement of each part is left out of that count.
					if ((@try != null) && (i + 1 < block.Statements.Count))
					{
						ILabeledStatement labeled = block.Statements[i + 1] as ILabeledStatement;
						if (labeled != null)
						{
							if (@try.Try.Statements.Count > 0)
							{
								int index = @try.Try.Statements.Count - 1;
								IGotoStatement @goto = @try.Try.Statements[index] as IGotoStatement;

								if ((@goto != null) &&
									(@goto.Name == labeled.Name) &&
									CanMoveToEnd(@try, labeled) &&
									CanMoveToBegin(@try, labeled) &&
									CanMoveToFault(@try, labeled))
								{
									// Example: try { A; goto L; } finally { F; } L: B; becomes try
									// { A; } finally { F; } L: B;.
									@try.Try.Statements.RemoveAt(index);
								}
							}

							foreach (ICatchClause @catch in @try.CatchClauses)
							{
								if (@catch.Body.Statements.Count > 0)
								{
									int index = @catch.Body.Statements.Count - 1;
									IGotoStatement @goto = @catch.Body.Statements[index] as IGotoStatement;

									if ((@goto != null) &&
										(@goto.Name == labeled.Name) &&
										CanMoveToTry(@try, labeled) &&
										CanMoveToEnd(@try, labeled) &&
										CanMoveToBegin(@try, labeled) &&
										CanMoveToFault(@try, labeled))
									{
										@catch.Body.Statements.RemoveAt(index);
									}
								}
							}

							if (@try.Finally.Statements.Count > 0)
							{
								int index = @try.Finally.Statements.Count - 1;
								IGotoStatement @goto = @try.Finally.Statements[index] as IGotoStatement;

								if ((@goto != null) &&
									(@goto.Name == labeled.Name) &&
									CanMoveToTry(@try, labeled) &&
									CanMoveToEnd(@try, labeled) &&
									CanMoveToBegin(@try, labeled) &&
									CanMoveToFault(@try, labeled))
								{
									@try.Finally.Statements.RemoveAt(index);
								}
							}
						}
					}
				}

				// Second pass: the try part and every nonempty catch, finally and fault part must
				// all end in a goto to the same label. Those trailing gotos are then removed and
				// one goto is inserted after the try statement. The bound Count - 1 leaves the
				// block's last statement out. The first try that does not fit ends the pass for
				// the rest of the block instead of skipping to the next statement.
				for (int index = 0; index < block.Statements.Count - 1; index++)
				{
					ITryCatchFinallyStatement @try = PatternMatcher.GetStatementAt(block, index) as ITryCatchFinallyStatement;

					if ((@try != null) && (@try.Try.Statements.Count > 0))
					{
						IGotoStatement @goto = PatternMatcher.GetLastStatement(@try.Try) as IGotoStatement;

						if (@goto == null)
						{
							break;
						}

						bool all = true;
						foreach (ICatchClause @catch in @try.CatchClauses)
						{
							if (@catch.Body.Statements.Count > 0)
							{
								IGotoStatement handlerGoto = PatternMatcher.GetLastStatement(@catch.Body) as IGotoStatement;

								// Empty catch bodies need no trailing goto and are left untouched
								// by the removal below.
								if ((handlerGoto == null) || (handlerGoto.Name != @goto.Name))
								{
									all = false;
								}
							}
						}

						if (!all)
						{
							break;
						}

						if (@try.Finally.Statements.Count > 0)
						{
							IGotoStatement finallyGoto = PatternMatcher.GetLastStatement(@try.Finally) as IGotoStatement;

							if ((finallyGoto == null) || (finallyGoto.Name != @goto.Name))
							{
								break;
							}
						}

						if (@try.Fault.Statements.Count > 0)
						{
							IGotoStatement faultGoto = @try.Fault.Statements[@try.Fault.Statements.Count - 1] as IGotoStatement;

							if ((faultGoto == null) || (faultGoto.Name != @goto.Name))
							{
								break;
							}
						}

						if (@try.Try.Statements.Count > 0)
						{
							@try.Try.Statements.RemoveAt(@try.Try.Statements.Count - 1);
						}

						foreach (ICatchClause @catch in @try.CatchClauses)
						{
							if (@catch.Body.Statements.Count > 0)
							{
								@catch.Body.Statements.RemoveAt(@catch.Body.Statements.Count - 1);
							}
						}

						if (@try.Finally.Statements.Count > 0)
						{
							@try.Finally.Statements.RemoveAt(@try.Finally.Statements.Count - 1);
						}

						if (@try.Fault.Statements.Count > 0)
						{
							@try.Fault.Statements.RemoveAt(@try.Fault.Statements.Count - 1);
						}

						// Example: try { A; goto L; } catch { B; goto L; } becomes try { A; }
						// catch { B; } goto L;. The inserted goto is at index + 1, so the next
						// iteration meets it, finds no try and moves on.
						block.Statements.Insert(index + 1, @goto);
					}
				}

				// Third pass: the same hoisting for a return without a value, so each trailing
				// statement checked must be a return whose Expression is null. A try with an empty
				// try part is skipped with continue, while any other mismatch ends the pass.
				for (int index = 0; index < block.Statements.Count - 1; index++)
				{
					ITryCatchFinallyStatement @try = PatternMatcher.GetStatementAt(block, index) as ITryCatchFinallyStatement;

					if (@try != null)
					{
						IMethodReturnStatement @return = null;

						if (@try.Try.Statements.Count > 0)
						{
							@return = @try.Try.Statements[@try.Try.Statements.Count - 1] as IMethodReturnStatement;
							if ((@return == null) || (@return.Expression != null))
							{
								break;
							}
						}
						else
						{
							continue;
						}

						bool all = true;
						foreach (ICatchClause @catch in @try.CatchClauses)
						{
							if (@catch.Body.Statements.Count > 0)
							{
								IMethodReturnStatement handlerReturn = @catch.Body.Statements[@catch.Body.Statements.Count - 1] as IMethodReturnStatement;

								if ((handlerReturn == null) || (handlerReturn.Expression != null))
								{
									all = false;
								}
							}
						}

						if (!all)
						{
							break;
						}

						if (@try.Finally.Statements.Count > 0)
						{
							IMethodReturnStatement finallyReturn = @try.Finally.Statements[@try.Finally.Statements.Count - 1] as IMethodReturnStatement;

							if ((finallyReturn == null) || (finallyReturn.Expression != null))
							{
								break;
							}
						}

						if (@try.Fault.Statements.Count > 0)
						{
							IMethodReturnStatement faultReturn = @try.Fault.Statements[@try.Fault.Statements.Count - 1] as IMethodReturnStatement;

							if ((faultReturn == null) || (faultReturn.Expression != null))
							{
								break;
							}
						}

						if (@try.Try.Statements.Count > 0)
						{
							@try.Try.Statements.RemoveAt(@try.Try.Statements.Count - 1);
						}

						foreach (ICatchClause @catch in @try.CatchClauses)
						{
							if (@catch.Body.Statements.Count > 0)
							{
								@catch.Body.Statements.RemoveAt(@catch.Body.Statements.Count - 1);
							}
						}

						if (@try.Finally.Statements.Count > 0)
						{
							@try.Finally.Statements.RemoveAt(@try.Finally.Statements.Count - 1);
						}

						if (@try.Fault.Statements.Count > 0)
						{
							@try.Fault.Statements.RemoveAt(@try.Fault.Statements.Count - 1);
						}

						// The return object taken from the try part is the one placed after the
						// try statement.
						block.Statements.Insert(index + 1, @return);
					}
				}

				#region Remove redundant catch
				// Example: catch (Exception e) { ex = e; Use(ex); } becomes catch (Exception ex) {
				// Use(ex); }. This holds when the method-wide use count of e is 1 and every use of
				// ex lies inside this clause. Only catch clauses without a condition are
				// considered.
				for (int index = 0; index < block.Statements.Count; index++)
				{
					ITryCatchFinallyStatement @try = PatternMatcher.GetStatementAt(block, index) as ITryCatchFinallyStatement;

					if (@try != null)
					{
						foreach (ICatchClause @catch in @try.CatchClauses)
						{
							if ((@catch.Body.Statements.Count > 0) && (@catch.Condition == null))
							{
								IAssignExpression assign = PatternMatcher.GetAssignExpression(@catch.Body.Statements[0]);
								if (assign != null)
								{
									// Despite the names, left holds the assigned value and right
									// holds the assignment's target.
									IVariableReferenceExpression left = assign.Expression as IVariableReferenceExpression;
									IVariableReferenceExpression right = assign.Target as IVariableReferenceExpression;

									if ((left != null) && (right != null) &&
										(@catch.Variable == left.Variable.Resolve()) &&
										(GetVariableUseCount(@catch.Variable, currentMethod) == 1))
									{
										IVariableDeclaration local = right.Variable.Resolve();

										UsageCounter counter = new UsageCounter();
										counter.VisitCatchClause(@catch);
										// The local's uses counted in this clause alone must equal
										// its uses across the whole method, so no code outside the
										// clause touches it.
										if (GetVariableUseCount(local, currentMethod) == counter.GetUseCount(local))
										{
											@catch.Variable = local;
											// Recorded so that TransformMethodDeclaration can
											// remove the local's own declaration afterwards.
											touchedVariables.Add(local);

											@catch.Body.Statements.RemoveAt(0);
										}
									}
								}
							}
						}
					}
				}
				#endregion

				#region Remove final try block
				// Checks the last two statements. The first must be a try with no catch clauses,
				// no fault part and a finally that is a single throw. The second must be a label
				// whose statement is a goto to itself. Because that finally always throws, control
				// cannot fall out of the try into the label, and the self-goto is cleared so only
				// the label remains.
				if (block.Statements.Count >= 2)
				{
					ITryCatchFinallyStatement @try = block.Statements[block.Statements.Count - 2] as ITryCatchFinallyStatement;
					ILabeledStatement labeled = block.Statements[block.Statements.Count - 1] as ILabeledStatement;

					if ((labeled != null) &&
						(@try != null) &&
						(@try.CatchClauses.Count == 0) &&
						(@try.Fault.Statements.Count == 0) &&
						(@try.Finally.Statements.Count == 1))
					{
						IThrowExceptionStatement @throw = @try.Finally.Statements[0] as IThrowExceptionStatement;

						if (@throw != null)
						{
							IGotoStatement @goto = labeled.Statement as IGotoStatement;
							if ((@goto != null) && (@goto.Name == labeled.Name))
							{
								labeled.Statement = null;
							}
						}
					}
				}
				#endregion

				#region Remove redundant try blocks
				// Merges a lone nested try-catch into its enclosing try-finally. Example: try {
				// try { A } catch (X) { B } } finally { C } becomes try { A } catch (X) { B }
				// finally { C }. The outer try must have no catch clauses, and the inner one must
				// have no finally or fault part, which the merge would lose.
				for (int index = 0; index < block.Statements.Count; index++)
				{
					ITryCatchFinallyStatement @try = PatternMatcher.GetStatementAt(block, index) as ITryCatchFinallyStatement;

					if ((@try != null) &&
						(@try.Finally.Statements.Count > 0) &&
						(@try.CatchClauses.Count == 0) &&
						(@try.Try.Statements.Count == 1))
					{
						ITryCatchFinallyStatement child = @try.Try.Statements[0] as ITryCatchFinallyStatement;

						if ((child != null) &&
							(child.Finally.Statements.Count == 0) &&
							(child.Fault.Statements.Count == 0))
						{
							@try.Try = child.Try;
							@try.CatchClauses.AddRange(child.CatchClauses);
						}
					}
				}
				#endregion

				// The base transformer runs last, on the block as the passes above left it.
				return base.TransformBlockStatement(block);
			}
			#endregion

			/// <summary>
			/// A local that became the variable of a catch clause loses its separate declaration.
			/// </summary>
			public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration method)
			{
				// The previous method is saved and restored, so a transform entered for another
				// method hands currentMethod back unchanged.
				IMethodDeclaration savedMethod = currentMethod;
				currentMethod = method;
				method = base.TransformMethodDeclaration(method);
				// By now the catch folding has run for this method's blocks, so every local it
				// reused is listed.
				foreach (IVariableDeclaration variable in touchedVariables)
				{
					new ForEachRewriter.RedundantDeclarationRemover(variable).TransformMethodDeclaration(method);
				}
				currentMethod = savedMethod;
				return method;
			}

			/// <summary>
			/// The parts of the try statement other than the one whose trailing goto is removed must
			/// not jump to the label from inside, or removing one jump would leave the label used
			/// from a place that no longer leads to it the same way: the try part, the catch
			/// clauses, the finally part and the fault part.
			/// </summary>
			private static bool CanMoveToTry(ITryCatchFinallyStatement @try, ILabeledStatement labeled)
			{
				return CountInnerReferences(@try.Try, labeled) == 0;
			}

			/// <summary>
			/// Checks every catch body, including the one whose trailing goto is being removed;
			/// each is counted without its last statement.
			/// </summary>
			private static bool CanMoveToBegin(ITryCatchFinallyStatement @try, ILabeledStatement labeled)
			{
				foreach (ICatchClause @catch in @try.CatchClauses)
				{
					if (CountInnerReferences(@catch.Body, labeled) != 0)
					{
						return false;
					}
				}
				return true;
			}

			private static bool CanMoveToEnd(ITryCatchFinallyStatement @try, ILabeledStatement labeled)
			{
				return CountInnerReferences(@try.Finally, labeled) == 0;
			}

			private static bool CanMoveToFault(ITryCatchFinallyStatement @try, ILabeledStatement labeled)
			{
				return CountInnerReferences(@try.Fault, labeled) == 0;
			}

			/// <summary>
			/// The gotos to the label in the block, its trailing statement left out.
			/// </summary>
			private static int CountInnerReferences(IBlockStatement block, ILabeledStatement labeled)
			{
				JumpTargetAnalyzer analyzer = new JumpTargetAnalyzer();
				// For an empty block the bound is -1 and nothing is visited, so an empty part
				// counts as having no references.
				for (int i = 0; i < block.Statements.Count - 1; i++)
				{
					analyzer.VisitStatement(block.Statements[i]);
				}
				return analyzer.GetReferences(labeled);
			}

			/// <summary>
			/// Walks the whole method with a fresh UsageCounter on every call.
			/// </summary>
			private int GetVariableUseCount(IVariableDeclaration variable, IMethodDeclaration method)
			{
				UsageCounter counter = new UsageCounter();
				counter.VisitMethodDeclaration(method);

				return counter.GetUseCount(variable);
			}

			/// <summary>
			/// Filled by the catch folding pass and read by TransformMethodDeclaration.
			/// </summary>
			private ArrayList touchedVariables = new ArrayList();
		}
	}
}
