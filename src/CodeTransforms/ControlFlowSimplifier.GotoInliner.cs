/*
 * Rewrites method bodies so that goto-and-label control flow becomes structured statements, and
 * tidies the code that results. The passes are nested classes that walk the code model and change
 * statement collections in place. GotoChainMerger cuts a labeled run that follows a statement
 * passing IsTerminatingStatement, and GotoInliner puts that run where its single goto was.
 * UnusedLabelRemover turns gotos that aim at a loop's own label, or at the label just after the
 * loop, into continue and break. Other passes drop trailing gotos and continues, add interface
 * casts for explicitly implemented members, fold temporaries into conditions and drop empty
 * switches.
 */
using System.Collections;
using CodeModelCopying;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier
	{
		private sealed partial class GotoTargetFinder : CodeModelTransformer
		{
			/// <summary>
			/// Strips gotos to the label from the ends of the block's paths. If the block ends with
			/// such a goto, that goto is deleted. Otherwise the method recurses into every block of
			/// the last statement that can end it. Last, it scans backward for an if without else
			/// whose then-branch ends with the goto, and turns the statements after that if into
			/// its else-branch.
			/// </summary>
			private void RemoveTrailingGoto(IBlockStatement value, string label)
			{
				if (value.Statements.Count > 0)
				{
					IStatement lastStatement = value.Statements[value.Statements.Count - 1];

					IGotoStatement gotoStatement = lastStatement as IGotoStatement;
					// The block itself ends in the goto, so deleting it is enough, and no deeper
					// search is made.
					if (gotoStatement != null && gotoStatement.Name == label)
					{
						value.Statements.RemoveAt(value.Statements.Count - 1);
						return;
					}

					// The checks that follow are not exclusive. Each type test simply fails for a
					// statement of another kind.
					IConditionStatement conditionStatement = lastStatement as IConditionStatement;
					if (conditionStatement != null)
					{
						RemoveTrailingGoto(conditionStatement.Then, label);
						RemoveTrailingGoto(conditionStatement.Else, label);
					}

					IUsingStatement usingStatement = lastStatement as IUsingStatement;
					if (usingStatement != null)
					{
						RemoveTrailingGoto(usingStatement.Body, label);
					}

					ILockStatement lockStatement = lastStatement as ILockStatement;
					if (lockStatement != null)
					{
						RemoveTrailingGoto(lockStatement.Body, label);
					}

					IFixedStatement fixedStatement = lastStatement as IFixedStatement;
					if (fixedStatement != null)
					{
						RemoveTrailingGoto(fixedStatement.Body, label);
					}

					ITryCatchFinallyStatement tryStatement = lastStatement as ITryCatchFinallyStatement;
					if (tryStatement != null)
					{
						// A try statement can end on any of its blocks, so each catch body is
						// visited as well as the try, finally and fault blocks.
						RemoveTrailingGoto(tryStatement.Try, label);
						RemoveTrailingGoto(tryStatement.Finally, label);
						RemoveTrailingGoto(tryStatement.Fault, label);

						foreach (ICatchClause catchClause in tryStatement.CatchClauses)
						{
							RemoveTrailingGoto(catchClause.Body, label);
						}
					}

					// Worked case: [a; if (c) { x; goto L; } b; d] becomes [a; if (c) { x; } else
					// { b; d; }]. Control reaches b and d only when c is false, and after x it
					// falls through past the if.
					for (int index = value.Statements.Count - 1; index >= 0; index--)
					{
						IConditionStatement condition = PatternMatcher.GetStatementAt(value, index) as IConditionStatement;
						// A non-empty else branch would need a different merge, so only an if
						// without else is rewritten.
						if (condition != null && condition.Then.Statements.Count > 0 && condition.Else.Statements.Count == 0)
						{
							IGotoStatement thenGoto = condition.Then.Statements[condition.Then.Statements.Count - 1] as IGotoStatement;
							if (thenGoto != null && thenGoto.Name == label)
							{
								condition.Then.Statements.Remove(thenGoto);

								// The walk runs from the end and each statement is inserted at
								// position 0, so the moved statements keep their order in the else
								// branch.
								for (int moveIndex = value.Statements.Count - 1; moveIndex > index; moveIndex--)
								{
									condition.Else.Statements.Insert(0, value.Statements[moveIndex]);
									value.Statements.RemoveAt(moveIndex);
								}

								return;
							}
						}

						// A label marks an entry point that other jumps may reach, so statements
						// past it can't be moved under an earlier condition. The search stops
						// there.
						ILabeledStatement labeledStatement = value.Statements[index] as ILabeledStatement;
						if (labeledStatement != null)
						{
							return;
						}
					}
				}
			}
		}

		private sealed partial class GotoChainMerger : RewriterBase
		{
			/// <summary>
			/// Repeats whole passes over the block until one pass inlines nothing that sets
			/// removed. A label is treated only when the statement before it passes
			/// IsTerminatingStatement. The run from the label to the next statement that passes it
			/// is moved into the place of the label's single goto.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				IMethodDeclaration method = (IMethodDeclaration) GetCurrentMethod();
				bool removed;
				// Maps each moved label to the goto target that ended its last run. A repeat of
				// the same pair halts the work on that label instead of moving the same chain
				// again.
				Hashtable gotoStatements = new Hashtable();
				// Records labels for which a goto was inserted before them. Inlining a run that
				// starts at one of these labels does not by itself start a new pass.
				Hashtable labeledStatements = new Hashtable();

				do
				{
					removed = false;

					for (int index = 1; index < value.Statements.Count; index++)
					{
						IStatement startStatement = value.Statements[index - 1];
						// Only statements that follow a terminating one are handled, since they
						// can be reached by a jump alone.
						if (!IsTerminatingStatement(startStatement)) continue;

						ILabeledStatement labeledStatement = value.Statements[index] as ILabeledStatement;

						if (labeledStatement == null)
						{
							// Two terminating statements in a row: the second is deleted. index--
							// makes the loop check the same position again against the new
							// follower.
							if (IsTerminatingStatement(value.Statements[index]))
							{
								value.Statements.RemoveAt(index);
								index--;
							}
						}
						else
						{
							// Grows the run forward from the label until it reaches a statement
							// that passes IsTerminatingStatement.
							for (int nextIndex = index; nextIndex < value.Statements.Count; nextIndex++)
							{
								if (nextIndex != index)
								{
									ILabeledStatement nextLabeledStatement = value.Statements[nextIndex] as ILabeledStatement;

									if (nextLabeledStatement != null)
									{
										// A later label ends the run. If the run may be cut there,
										// an explicit goto to that label is put before it, so the
										// moved run still flows on to the label. Otherwise the
										// label is left alone.
										if (!CanBreakBetweenStatements(labeledStatement, value, index, nextIndex, method)) break;

										IGotoStatement origin = new GotoStatement();
										origin.Name = nextLabeledStatement.Name;

										labeledStatements[nextLabeledStatement.Name] = true;

										value.Statements.Insert(nextIndex, origin);
									}
								}

								bool canBreak = IsTerminatingStatement(value.Statements[nextIndex]);

								// The run falls off the end of the block. When
								// PatternMatcher.IsObjectType accepts the method's return type, a
								// return is appended and the run ends on it.
								if (!canBreak && nextIndex == value.Statements.Count - 1)
								{
									if (PatternMatcher.IsObjectType(method.ReturnType.Type) && CanBreakBetweenStatements(labeledStatement, value, index, nextIndex, method))
									{
										IMethodReturnStatement returnStatement = new MethodReturnStatement();
										returnStatement.IlOffset = -2;

										value.Statements.Add(returnStatement);

										nextIndex++;
										canBreak = true;
									}
								}

								if (canBreak && CanBreakBetweenStatements(labeledStatement, value, index, nextIndex, method))
								{
									bool ok = true;

									IGotoStatement destination = value.Statements[nextIndex] as IGotoStatement;

									if (destination != null)
									{
										string source = labeledStatement.Name;
										string target = destination.Name;

										// For a run that ends in a goto, the label-to-target pair
										// is noted. Seeing the same pair again sets ok to false,
										// so the label is left in place.
										if (!gotoStatements.ContainsKey(source))
										{
											gotoStatements[source] = target;
										}
										else
										{
											string other = (string) gotoStatements[source];

											if (other != target)
											{
												gotoStatements[source] = target;
											}
											else
											{
												ok = false;
											}
										}
									}

									if (!ok) break;

									IStatementCollection Statements = new StatementCollection();

									// Cuts the statements from index to nextIndex out of the
									// block, going backward and inserting at 0 so they keep their
									// order.
									for (int i = nextIndex; i >= index; i--)
									{
										Statements.Insert(0, value.Statements[i]);
										value.Statements.RemoveAt(i);
									}

									// Replaces the one goto to this label anywhere in the method
									// with the cut run. CanBreakBetweenStatements has confirmed
									// that exactly one such goto exists and that it lies outside
									// the run.
									new GotoInliner(labeledStatement, Statements).TransformMethodDeclaration(method);

									if (!labeledStatements.ContainsKey(labeledStatement.Name))
									{
										removed = true;
									}

									// Together with the loop's index++, this brings the scan back
									// to the same position, which now holds whatever followed the
									// cut run.
									index--;
									break;
								}
							}
						}
					}
				}
				while (removed);

				return value;
			}

			/// <summary>
			/// The run from the label up to the statement at the end index may be cut out and put
			/// in place of the goto to the label: that goto is the only one in the method, and it
			/// is not part of the run itself.
			/// </summary>
			private static bool CanBreakBetweenStatements(ILabeledStatement label, IBlockStatement block, int index, int endIndex, IMethodDeclaration method)
			{
				// One count covers the whole method and one covers only the run. Both are rebuilt
				// on every call because the statements change between calls.
				JumpTargetAnalyzer methodAnalyzer = new JumpTargetAnalyzer();
				methodAnalyzer.VisitMethodDeclaration(method);
				JumpTargetAnalyzer runAnalyzer = new JumpTargetAnalyzer();
				// Caps the run at the end of the block when the end index lies past it.
				for (int i = index; i <= endIndex && i < block.Statements.Count; i++)
				{
					runAnalyzer.VisitStatement(block.Statements[i]);
				}
				return methodAnalyzer.GetReferences(label) == 1 && runAnalyzer.GetReferences(label) == 0;
			}

			/// <summary>
			/// Replaces the first goto to the target label that it meets with the replacement
			/// statements. It then clears both fields, so the rest of the walk only recurses and
			/// one inliner changes at most one goto.
			/// </summary>
			internal sealed class GotoInliner : CodeModelTransformer
			{
				public override IStatement TransformBlockStatement(IBlockStatement value)
				{
					// Set when a goto has already been replaced, or when no target was given. Such
					// blocks are only walked.
					if (target == null || replacement == null) return base.TransformBlockStatement(value);

					for (int index = 0; index < value.Statements.Count; index++)
					{
						IGotoStatement gotoStatement = value.Statements[index] as IGotoStatement;

						if (gotoStatement != null && gotoStatement.Name == target.Name)
						{
							value.Statements.RemoveAt(index);

							// Inserting from the last replacement statement to the first, all at
							// the same index, leaves them in their original order where the goto
							// was.
							for (int statementIndex = replacement.Count - 1; statementIndex >= 0; statementIndex--)
							{
								value.Statements.Insert(index, replacement[statementIndex]);
							}

							target = null;
							replacement = null;

							break;
						}
					}

					return base.TransformBlockStatement(value);
				}

				public GotoInliner(ILabeledStatement sourceLabel, IStatementCollection sourceStatements)
				{
					target = sourceLabel;
					replacement = sourceStatements;
				}

				private ILabeledStatement	target		= null;
				private IStatementCollection replacement	= null;
			}
		}

		private sealed partial class ExplicitOverrideResolver : RewriterBase
		{
			/// <summary>
			/// The declaration of the type that the target expression has.
			/// </summary>
			private ITypeDeclaration GetTargetTypeDeclaration(IExpression target)
			{
				// Null when the inferred type isn't a type reference or can't be resolved. The
				// callers then leave the expression unchanged.
				ITypeReference type = PatternMatcher.InferExpressionType(target, GetDeclaringType()) as ITypeReference;
				return (type != null) ? type.Resolve() : null;
			}

			/// <summary>
			/// The interface that declares the member, or null for a member of a class or struct.
			/// </summary>
			private static ITypeReference GetDeclaringInterface(IMemberReference member)
			{
				ITypeReference type = member.DeclaringType as ITypeReference;
				ITypeDeclaration declaration = (type != null) ? type.Resolve() : null;
				return (declaration != null && declaration.Interface) ? type : null;
			}

			/// <summary>
			/// A call to an interface method on a target whose type has a private method with that
			/// interface method as its only override gets the target cast to the interface.
			/// Example: obj.Dispose() becomes ((IDisposable) obj).Dispose() when obj's type
			/// implements Dispose explicitly.
			/// </summary>
			public override IExpression TransformMethodReferenceExpression(IMethodReferenceExpression value)
			{
				ITypeDeclaration targetType = GetTargetTypeDeclaration(value.Target);
				if (targetType != null)
				{
					ITypeReference interfaceType = GetDeclaringInterface(value.Method);
					if (interfaceType != null)
					{
						foreach (IMethodDeclaration method in targetType.Methods)
						{
							// A private method with exactly one override is what the checks treat
							// as an explicit interface implementation, and the first match ends
							// the search.
							if (method.Visibility == MethodVisibility.Private && method.Overrides.Count == 1 && value.Method.Equals(method.Overrides[0]))
							{
								value.Target = PatternMatcher.CreateCastExpression(interfaceType, value.Target);
								break;
							}
						}
					}
				}

				return base.TransformMethodReferenceExpression(value);
			}

			public override IExpression TransformPropertyReferenceExpression(IPropertyReferenceExpression value)
			{
				ITypeDeclaration targetType = GetTargetTypeDeclaration(value.Target);
				if (targetType != null)
				{
					ITypeReference interfaceType = GetDeclaringInterface(value.Property);
					if (interfaceType != null)
					{
						IPropertyDeclaration propertyDeclaration = value.Property.Resolve();
						if (propertyDeclaration != null)
						{
							IMethodReference getMethod = propertyDeclaration.GetMethod;
							IMethodReference setMethod = propertyDeclaration.SetMethod;

							foreach (IPropertyDeclaration property in targetType.Properties)
							{
								// When the interface property has a getter, a property is matched
								// by its getter alone. A mismatch continues to the next property,
								// and that property's setter is never compared.
								if (getMethod != null)
								{
									IMethodReference getter = property.GetMethod;
									IMethodDeclaration getterDeclaration = (getter == null) ? null : getter.Resolve();

									if (getterDeclaration == null || getterDeclaration.Visibility != MethodVisibility.Private || getterDeclaration.Overrides.Count != 1 || !getterDeclaration.Overrides[0].Equals(getMethod))
									{
										continue;
									}

									value.Target = PatternMatcher.CreateCastExpression(interfaceType, value.Target);
									break;
								}

								// Reached only when the interface property has no getter, so the
								// setter is what decides the match.
								if (setMethod != null)
								{
									IMethodReference setter = property.SetMethod;
									IMethodDeclaration setterDeclaration = (setter == null) ? null : setter.Resolve();

									if (setterDeclaration != null && setterDeclaration.Visibility == MethodVisibility.Private && setterDeclaration.Overrides.Count == 1 && setterDeclaration.Overrides[0].Equals(setMethod))
									{
										value.Target = PatternMatcher.CreateCastExpression(interfaceType, value.Target);
										break;
									}
								}
							}
						}
					}
				}

				return base.TransformPropertyReferenceExpression(value);
			}

			public override IExpression TransformEventReferenceExpression(IEventReferenceExpression value)
			{
				ITypeDeclaration targetType = GetTargetTypeDeclaration(value.Target);
				if (targetType != null)
				{
					ITypeReference interfaceType = GetDeclaringInterface(value.Event);
				}

				return base.TransformEventReferenceExpression(value);
			}
		}

		private sealed class UnusedLabelRemover : RewriterBase
		{
			/// <summary>
			/// For each statement, works out a source label and a target label. The source is the
			/// statement's own label, or a bare label ending a for body. The target is the label of
			/// the next statement, or the name in a goto that follows it. Loop bodies are rewritten
			/// with these labels. Any other statement is transformed as usual.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				for (int index = 0; index < value.Statements.Count; index++)
				{
					ILabeledStatement labeled;

					string sourceLabel = null;
					string targetLabel = null;

					labeled = value.Statements[index] as ILabeledStatement;
					if (labeled != null)
					{
						sourceLabel = labeled.Name;
					}

					// A bare label that ends a for body is reached just before the next round. A
					// goto to it therefore acts like a continue.
					if (sourceLabel == null)
					{
						IForStatement forStatement = value.Statements[index] as IForStatement;
						if (forStatement != null && forStatement.Body.Statements.Count > 0)
						{
							ILabeledStatement initialized = PatternMatcher.GetLastStatement(forStatement.Body) as ILabeledStatement;
							if (initialized != null && initialized.Statement == null)
							{
								sourceLabel = initialized.Name;
							}
						}
					}

					// A goto right after the statement leads to the same place as its target
					// label, so either serves as the exit label.
					if (index + 1 < value.Statements.Count)
					{
						IStatement followerStatement = value.Statements[index + 1];
						
						labeled = followerStatement as ILabeledStatement;
						if (labeled != null)
						{
							targetLabel = labeled.Name;
						}

						if (targetLabel == null)
						{
							IGotoStatement gotoStatement = followerStatement as IGotoStatement;
							if (gotoStatement != null)
							{
								targetLabel = gotoStatement.Name;
							}
						}
					}

					IStatement statement = PatternMatcher.GetStatementAt(value, index);

					// ApplyLabelRemoval returns true when it has already rewritten a loop body,
					// and then the statement is not transformed again.
					if (!ApplyLabelRemoval(statement, sourceLabel, targetLabel))
					{	
						value.Statements[index] = TransformStatement(value.Statements[index]);
					}
				}
				
				return value;
			}

			/// <summary>
			/// Installs the labels in the currentLabel and nextLabel fields while a loop body is
			/// transformed, then restores the values saved on entry. Because the fields are set
			/// anew for each loop, even to null, gotos inside a loop in a nested block are matched
			/// against that loop's labels.
			/// </summary>
			private bool ApplyLabelRemoval(IStatement value, string sourceLabel, string targetLabel)
			{
				bool removed = false;

				string oldSourceLabel = currentLabel;
				string oldTargetLabel = nextLabel;

				// A loop that is the last statement of a branch shares the follower of the whole
				// if. It gets that exit label but no source label.
				IConditionStatement conditionStatement = value as IConditionStatement;
				if (conditionStatement != null)
				{
					if (conditionStatement.Then.Statements.Count > 0)
					{
						removed = ApplyLabelRemoval(conditionStatement.Then.Statements[conditionStatement.Then.Statements.Count - 1], null, targetLabel);
					}

					if (conditionStatement.Else.Statements.Count > 0)
					{
						removed = ApplyLabelRemoval(conditionStatement.Else.Statements[conditionStatement.Else.Statements.Count - 1], null, targetLabel);
					}
				}

				// Set only after the branch recursion, which saves and restores the fields on its
				// own.
				currentLabel = sourceLabel;
				nextLabel = targetLabel;

				IWhileStatement whileStatement = value as IWhileStatement;
				if (whileStatement != null)
				{
					whileStatement.Body = (IBlockStatement) TransformStatement(whileStatement.Body);
					removed = true;
				}

				IDoStatement doStatement = value as IDoStatement;
				if (doStatement != null)
				{
					doStatement.Body = (IBlockStatement) TransformStatement(doStatement.Body);
					removed = true;
				}

				IForStatement forStatement = value as IForStatement;
				if (forStatement != null)
				{
					forStatement.Body = (IBlockStatement) TransformStatement(forStatement.Body);
					removed = true;
				}

				IForEachStatement forEachStatement = value as IForEachStatement;
				if (forEachStatement != null)
				{
					forEachStatement.Body = (IBlockStatement) TransformStatement(forEachStatement.Body);
					removed = true;
				}

				currentLabel = oldSourceLabel;
				nextLabel = oldTargetLabel;

				return removed;
			}
	
			/// <summary>
			/// In a loop, a goto to the loop's own label starts the next round and a goto to the
			/// label after the loop leaves it.
			/// </summary>
			public override IStatement TransformGotoStatement(IGotoStatement value)
			{
				// The loop's own label is checked first, so when both labels are the same name the
				// goto becomes a continue. The new statement keeps the goto's IlOffset.
				if (currentLabel != null && value.Name == currentLabel)
				{
					IContinueStatement continueStatement = new ContinueStatement();
					continueStatement.IlOffset = value.IlOffset;
					return continueStatement;
				}
				if (nextLabel != null && value.Name == nextLabel)
				{
					IBreakStatement breakStatement = new BreakStatement();
					breakStatement.IlOffset = value.IlOffset;
					return breakStatement;
				}
				return base.TransformGotoStatement(value);
			}

			/// <summary>
			/// A break in a switch leaves the switch, so the label after the loop is not reached by
			/// one there.
			/// </summary>
			public override IStatement TransformSwitchStatement(ISwitchStatement value)
			{
				string oldTargetLabel = nextLabel;
				// currentLabel stays set, because a continue inside a switch still reaches the
				// enclosing loop.
				nextLabel = null;
				IStatement result = base.TransformSwitchStatement(value);
				nextLabel = oldTargetLabel;
				return result;
			}

			/// <summary>
			/// Both are null outside a loop body, so gotos met there are left as they are.
			/// </summary>
			private string	currentLabel	= null;
			private string	nextLabel	= null;
		}

		private sealed partial class LoopBodyVisitor : CodeModelTransformer
		{
			/// <summary>
			/// A continue that ends a loop body does what the end of the body does anyway.
			/// </summary>
			private static void StitchLoopStatements(IBlockStatement body)
			{
				// The removal repeats, so a run of trailing continues is removed in full. Nested
				// loops are handled when the base walk reaches them.
				while (body.Statements.Count > 0 && body.Statements[body.Statements.Count - 1] is IContinueStatement)
				{
					body.Statements.RemoveAt(body.Statements.Count - 1);
				}
			}

			public override IStatement TransformForEachStatement(IForEachStatement value)
			{
				StitchLoopStatements(value.Body);
				return base.TransformForEachStatement(value);
			}

			public override IStatement TransformForStatement(IForStatement value)
			{
				StitchLoopStatements(value.Body);
				return base.TransformForStatement(value);
			}

			public override IStatement TransformWhileStatement(IWhileStatement value)
			{
				StitchLoopStatements(value.Body);
				return base.TransformWhileStatement(value);
			}
		}

		private sealed class AssignmentInliner : CodeModelTransformer
		{
			/// <summary>
			/// A top-level assignment has its two sides transformed separately instead of going
			/// through TransformAssignExpression. That keeps the outer store from being replaced by
			/// its value.
			/// </summary>
			public override IStatement TransformExpressionStatement(IExpressionStatement value)
			{
				IAssignExpression assignExpression = value.Expression as IAssignExpression;
				if (assignExpression != null)
				{
					assignExpression.Target = TransformExpression(assignExpression.Target);
					assignExpression.Expression = TransformExpression(assignExpression.Expression);
					return value;
				}

				return base.TransformExpressionStatement(value);
			}

			public override IExpression TransformAssignExpression(IAssignExpression value)
			{
				IVariableReferenceExpression leftExpression = value.Target as IVariableReferenceExpression;

				if (leftExpression != null)
				{
					IVariableDeclaration variable = leftExpression.Variable.Resolve();

					// A nested assignment to a variable with one counted use is replaced by its
					// value, and the store is dropped. Example: x = (t = f()) becomes x = f(). A
					// value that PatternMatcher.IsTypeOfStringCall accepts is kept as an
					// assignment.
					if (usageCounter.GetUseCount(variable) == 1 && !PatternMatcher.IsTypeOfStringCall(value.Expression))
					{
						return TransformExpression(value.Expression);
					}
				}

				return base.TransformAssignExpression(value);
			}
			
			/// <summary>
			/// Folds "a = (t = e); if (t op r)" into "if ((a = e) op r)" when t is a variable with
			/// exactly two counted uses. The loop stops one statement early because each match
			/// needs a following statement.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				for (int index = 0; index < value.Statements.Count - 1; index++)
				{
					IAssignExpression assignExpression = PatternMatcher.GetAssignExpression(PatternMatcher.GetStatementAt(value, index));
					IConditionStatement conditionalStatement = value.Statements[index + 1] as IConditionStatement;

					if (assignExpression != null && conditionalStatement != null)
					{
						IAssignExpression innerAssignExpression = assignExpression.Expression as IAssignExpression;

						if (innerAssignExpression != null)
						{
							IBinaryExpression binaryExpression = conditionalStatement.Condition as IBinaryExpression;

							if (binaryExpression != null && binaryExpression.Left.Equals(innerAssignExpression.Target))
							{
								IVariableReferenceExpression variableReferenceExpression = innerAssignExpression.Target as IVariableReferenceExpression;

								if (variableReferenceExpression != null)
								{
									IVariableDeclaration variableDeclaration = variableReferenceExpression.Variable.Resolve();

									if (usageCounter.GetUseCount(variableDeclaration) == 2)
									{
										// The inner assignment now stores into a. The whole
										// assignment then becomes the left side of the comparison,
										// so e is still evaluated once, before the comparison.
										innerAssignExpression.Target = assignExpression.Target;
										binaryExpression.Left = assignExpression.Expression;
										
										// A labeled assignment keeps its label, which is moved
										// onto the condition so that jumps to it still land on the
										// merged statement.
										ILabeledStatement labeledStatement = value.Statements[index] as ILabeledStatement;

										if (labeledStatement != null)
										{
											labeledStatement.Statement = conditionalStatement;
											value.Statements.RemoveAt(index + 1);
										}
										else
										{
											value.Statements[index] = conditionalStatement;
											value.Statements.RemoveAt(index + 1);
										}
									}
								}
							}
						}
					}
				}

				return base.TransformBlockStatement(value);
			}

			private UsageCounter usageCounter = new UsageCounter();

			public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration value)
			{
				// Counts are rebuilt per method before the base walk, so the use-count checks
				// above see that method's variables.
				usageCounter = new UsageCounter();
				usageCounter.VisitMethodDeclaration(value);
				return base.TransformMethodDeclaration(value);
			}
		}

		private sealed class EmptySwitchRemover : CodeModelTransformer
		{
			public override IStatement TransformBlockStatement(IBlockStatement value)
			{
				for (int index = 0; index < value.Statements.Count; index++)
				{
					ISwitchStatement switchStatement = value.Statements[index] as ISwitchStatement;
					if (switchStatement != null && switchStatement.Cases.Count == 0)
					{
						IVariableReferenceExpression variableExpression = switchStatement.Expression as IVariableReferenceExpression;
						IArgumentReferenceExpression argumentExpression = switchStatement.Expression as IArgumentReferenceExpression;
						ILiteralExpression literalExpression = switchStatement.Expression as ILiteralExpression;

						// A switch with no cases does nothing beyond evaluating its expression. It
						// is deleted only when that expression is a local, an argument or a
						// literal, whose evaluation has no side effects.
						if (variableExpression != null || argumentExpression != null || literalExpression != null)
						{
							value.Statements.RemoveAt(index);
						}
					}
				}

				return base.TransformBlockStatement(value);
			}
		}
	}
}
