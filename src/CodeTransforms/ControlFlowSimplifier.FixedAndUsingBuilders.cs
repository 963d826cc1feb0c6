/*
 * Rebuilds `fixed` and `using` statements from flat statement lists by editing `block.Statements`
 * in place. FixedStatementBuilder finds a store into a pinned local and the later store that
 * releases it, in one of three shapes. It moves the statements in between into a FixedStatement,
 * retypes the local as a pointer, and lets PinnedVariableHolder strip pointer casts of it from the
 * new body. UsingStatementBuilder folds an assignment plus a try/finally, whose finally guards the
 * assigned variable, into a UsingStatement. The private helpers hrn, hro and hrp do the shared
 * matching and splicing, and BlockOptimizer loads condition tables before its own block rewrite.
 */
using System.Collections;
using Resources2;
using CodeModelCopying;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace CodeTransforms
{
	internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
	{
		private sealed partial class FixedStatementBuilder : RewriterBase
		{
			/// <summary>
			/// Every variable turned into a `fixed` local by this builder instance is appended
			/// here, across all calls, and never removed in this code.
			/// </summary>
			private ArrayList pinnedVariables = new ArrayList();

			/// <summary>
			/// Tries three shapes in order (array pinning, try/finally pinning, then a bare
			/// pin/reset pair) and rewrites only the first match, returning at once; the new body
			/// is fed back through this method to catch nested pins.
			/// </summary>
			public override IStatement TransformBlockStatement(IBlockStatement block)
			{
				// The array shape spans the condition plus at least five more statements, so a
				// start closer than six from the end cannot match.
				for (int index = 0; index < block.Statements.Count - 5; index++)
				{
					IConditionStatement conditionStatement = PatternMatcher.GetStatementAt(block, index) as IConditionStatement;
					if (conditionStatement == null || conditionStatement.Then.Statements.Count != 1 || conditionStatement.Else.Statements.Count != 0)
					{
						continue;
					}

					IBinaryExpression condition = conditionStatement.Condition as IBinaryExpression;
					if (condition == null || condition.Operator != BinaryOperator.BooleanAnd)
					{
						continue;
					}

					IBinaryExpression nullCheck = condition.Left as IBinaryExpression;
					IBinaryExpression lengthCheck = condition.Right as IBinaryExpression;
					if (nullCheck == null || nullCheck.Operator != BinaryOperator.IdentityInequality || lengthCheck == null || lengthCheck.Operator != BinaryOperator.IdentityInequality)
					{
						continue;
					}

					IAssignExpression arrayAssign = nullCheck.Left as IAssignExpression;
					ILiteralExpression nullLiteral = nullCheck.Right as ILiteralExpression;
					IPropertyReferenceExpression lengthProperty = lengthCheck.Left as IPropertyReferenceExpression;
					ILiteralExpression zeroLiteral = lengthCheck.Right as ILiteralExpression;
					// Accepted condition: `(v = expr) != null && v.P != 0`, with P's name taken
					// from the string table; `Equals(0)` compares against a boxed int, so a zero
					// literal of another numeric type does not match.
					if (arrayAssign == null || nullLiteral == null || nullLiteral.Value != null || lengthProperty == null || !arrayAssign.Target.Equals(lengthProperty.Target) || ((IMemberReference)lengthProperty.Property).Name != StringTable.adu(1727) || zeroLiteral == null || zeroLiteral.Value == null || !zeroLiteral.Value.Equals(0))
					{
						continue;
					}

					IVariableReferenceExpression arrayVariable = arrayAssign.Target as IVariableReferenceExpression;
					if (arrayVariable == null)
					{
						continue;
					}

					IGotoStatement emptyGoto = conditionStatement.Then.Statements[0] as IGotoStatement;
					if (emptyGoto == null)
					{
						continue;
					}

					// Expected layout: the pointer store at index+1, `goto end` at index+2, the
					// labelled fallback store of the array variable at index+3, and the end label
					// at index+4.
					IAssignExpression pointerAssign = PatternMatcher.GetAssignExpression(PatternMatcher.GetStatementAt(block, index + 1));
					IGotoStatement endGoto = block.Statements[index + 2] as IGotoStatement;
					IAssignExpression fallbackAssign = PatternMatcher.GetAssignExpression(PatternMatcher.GetStatementAt(block, index + 3));
					// Index+3 must be both a labelled statement and an assignment, and its label
					// must be the one the condition's goto jumps to.
					ILabeledStatement emptyLabel = block.Statements[index + 3] as ILabeledStatement;
					ILabeledStatement endLabel = block.Statements[index + 4] as ILabeledStatement;
					if (pointerAssign == null || endGoto == null || fallbackAssign == null || !pointerAssign.Target.Equals(fallbackAssign.Target) || !fallbackAssign.Expression.Equals(arrayVariable) || emptyLabel == null || emptyLabel.Name != emptyGoto.Name || endLabel == null || endLabel.Name != endGoto.Name)
					{
						continue;
					}

					IVariableReferenceExpression pointerVariable = pointerAssign.Target as IVariableReferenceExpression;
					if (pointerVariable == null)
					{
						continue;
					}

					// The pinned local must become a pointer to the array's element type, and the
					// array's Dimensions list must be empty.
					IPointerType pointerType = GetPinnedVariableType(pointerVariable.Variable.Resolve()) as IPointerType;
					IArrayType arrayType = PatternMatcher.InferExpressionType(arrayAssign.Expression, GetDeclaringType()) as IArrayType;
					if (pointerType == null || arrayType == null || !pointerType.ElementType.Equals(arrayType.ElementType) || arrayType.Dimensions.Count != 0)
					{
						continue;
					}

					IVariableDeclaration variable = pointerVariable.Variable.Resolve();
					// The body starts right after the fallback store, so the end label at index+4
					// becomes the first body statement.
					int bodyStart = index + 3;
					// Scanning backwards means the last qualifying reset in the block closes the
					// `fixed`, not the first.
					for (int end = block.Statements.Count - 1; end > bodyStart; end--)
					{
						IAssignExpression resetAssign = hrn(block, end);
						if (resetAssign != null)
						{
							// Past the first body slot a reset must store null or zero into this
							// same pointer; directly after the fallback only the target is checked
							// below.
							if (end > bodyStart + 1)
							{
								resetAssign = hro(block, end, pointerVariable);
							}
							if (resetAssign != null && resetAssign.Target.Equals(pointerVariable))
							{
								// The type must be read before Pinned is cleared, because
								// GetPinnedVariableType returns null for a local that is no longer
								// pinned.
								variable.VariableType = GetPinnedVariableType(variable);
								variable.Pinned = false;
								IFixedStatement fixedStatement = new FixedStatement();
								fixedStatement.Variable = variable;
								fixedStatement.Expression = arrayAssign.Expression;
								fixedStatement.Body = new BlockStatement();
								fixedStatement.IlOffset = conditionStatement.IlOffset;
								// Statements are moved from the back, inserting each at the front
								// of the body, so source order is kept and lower indices stay
								// valid during removal.
								for (int i = end - 1; i > bodyStart; i--)
								{
									fixedStatement.Body.Statements.Insert(0, block.Statements[i]);
									block.Statements.RemoveAt(i);
								}
								hrp(block, index, fixedStatement);
								// Once the condition slot holds the `fixed`, three removals at
								// index+1 drop the pointer store, the goto and the labelled
								// fallback store.
								for (int i = 0; i < 3; i++)
								{
									block.Statements.RemoveAt(index + 1);
								}
								// After those removals the reset store has shifted down to
								// index+1, where it is dropped or its label emptied.
								hrp(block, index + 1, null);
								pinnedVariables.Add(variable);
								new PinnedVariableHolder(variable).TransformBlockStatement(fixedStatement.Body);
								fixedStatement.Body = (IBlockStatement)TransformBlockStatement(fixedStatement.Body);
								// The block is returned without the base traversal, so its
								// remaining statements are not visited in this call.
								return block;
							}
						}
						// When no reset is found by the first body slot, everything after the
						// fallback store becomes the body.
						if (end == bodyStart + 1)
						{
							variable.VariableType = GetPinnedVariableType(variable);
							variable.Pinned = false;
							IFixedStatement fixedStatement = new FixedStatement();
							fixedStatement.Variable = variable;
							fixedStatement.Expression = arrayAssign.Expression;
							fixedStatement.Body = new BlockStatement();
							fixedStatement.IlOffset = conditionStatement.IlOffset;
							for (int i = block.Statements.Count - 1; i > bodyStart; i--)
							{
								fixedStatement.Body.Statements.Insert(0, block.Statements[i]);
								block.Statements.RemoveAt(i);
							}
							hrp(block, index, fixedStatement);
							for (int i = 0; i < 3; i++)
							{
								block.Statements.RemoveAt(index + 1);
							}
							pinnedVariables.Add(variable);
							new PinnedVariableHolder(variable).TransformBlockStatement(fixedStatement.Body);
							fixedStatement.Body = (IBlockStatement)TransformBlockStatement(fixedStatement.Body);
							return block;
						}
					}
				}

				// Second shape: a try/finally with no catch or fault, a non-empty try whose first
				// statement is a pinned store, and a single finally statement.
				for (int index = 0; index < block.Statements.Count; index++)
				{
					ITryCatchFinallyStatement tryStatement = PatternMatcher.GetStatementAt(block, index) as ITryCatchFinallyStatement;
					if (tryStatement == null || tryStatement.Try.Statements.Count == 0 || tryStatement.CatchClauses.Count != 0 || tryStatement.Finally.Statements.Count != 1 || tryStatement.Fault.Statements.Count != 0)
					{
						continue;
					}

					IAssignExpression pinAssign = hrn(tryStatement.Try, 0);
					if (pinAssign == null)
					{
						continue;
					}

					IVariableReferenceExpression pointerVariable = pinAssign.Target as IVariableReferenceExpression;
					IVariableDeclaration variable = pointerVariable.Variable.Resolve();
					// Any pinned store in the finally counts as the release; its target and value
					// are not compared with the pin.
					IAssignExpression resetAssign = hrn(tryStatement.Finally, 0);
					if (resetAssign != null)
					{
						variable.VariableType = GetPinnedVariableType(variable);
						variable.Pinned = false;
						// The pin store is taken out of the try before its statements are copied,
						// so only the protected code forms the body.
						tryStatement.Try.Statements.RemoveAt(0);
						IFixedStatement fixedStatement = new FixedStatement();
						fixedStatement.Variable = variable;
						fixedStatement.Expression = pinAssign.Expression;
						fixedStatement.Body = new BlockStatement();
						fixedStatement.IlOffset = tryStatement.IlOffset;
						fixedStatement.Body.Statements.AddRange(tryStatement.Try.Statements);
						hrp(block, index, fixedStatement);
						pinnedVariables.Add(variable);
						new PinnedVariableHolder(variable).TransformBlockStatement(fixedStatement.Body);
						return block;
					}
				}

				// Third shape, e.g. `[A, p = &x, B, C, p = null, D]`: start is 1, and the backward
				// scan passes D and accepts `p = null` at 4. Removing it gives `[A, p = &x, B, C,
				// D]`, moving B and C gives body `[B, C]`, and the result is `[A, fixed, D]`.
				for (int start = 0; start < block.Statements.Count; start++)
				{
					IAssignExpression pinAssign = hrn(block, start);
					if (pinAssign == null)
					{
						continue;
					}

					IVariableReferenceExpression pointerVariable = pinAssign.Target as IVariableReferenceExpression;
					IVariableDeclaration variable = pointerVariable.Variable.Resolve();
					for (int end = block.Statements.Count - 1; end > start; end--)
					{
						IAssignExpression resetAssign = hrn(block, end);
						if (resetAssign != null)
						{
							if (end > start + 1)
							{
								resetAssign = hro(block, end, pointerVariable);
							}
							if (resetAssign != null && resetAssign.Target.Equals(pointerVariable))
							{
								variable.VariableType = GetPinnedVariableType(variable);
								variable.Pinned = false;
								IFixedStatement fixedStatement = new FixedStatement();
								fixedStatement.Variable = variable;
								fixedStatement.Expression = pinAssign.Expression;
								fixedStatement.Body = new BlockStatement();
								fixedStatement.IlOffset = pinAssign.IlOffset;
								// The reset is removed before the body is moved, while its index
								// is still valid; the moves below touch only lower positions.
								hrp(block, end, null);
								for (int i = end - 1; i > start; i--)
								{
									fixedStatement.Body.Statements.Insert(0, block.Statements[i]);
									block.Statements.RemoveAt(i);
								}
								hrp(block, start, fixedStatement);
								pinnedVariables.Add(variable);
								new PinnedVariableHolder(variable).TransformBlockStatement(fixedStatement.Body);
								fixedStatement.Body = (IBlockStatement)TransformBlockStatement(fixedStatement.Body);
								return block;
							}
						}
						if (end == start + 1)
						{
							variable.VariableType = GetPinnedVariableType(variable);
							variable.Pinned = false;
							IFixedStatement fixedStatement = new FixedStatement();
							fixedStatement.Variable = variable;
							fixedStatement.Expression = pinAssign.Expression;
							fixedStatement.Body = new BlockStatement();
							fixedStatement.IlOffset = pinAssign.IlOffset;
							for (int i = block.Statements.Count - 1; i > start; i--)
							{
								fixedStatement.Body.Statements.Insert(0, block.Statements[i]);
								block.Statements.RemoveAt(i);
							}
							hrp(block, start, fixedStatement);
							pinnedVariables.Add(variable);
							new PinnedVariableHolder(variable).TransformBlockStatement(fixedStatement.Body);
							fixedStatement.Body = (IBlockStatement)TransformBlockStatement(fixedStatement.Body);
							return block;
						}
					}
				}

				// Reached only when no shape matched anywhere in the block.
				return base.TransformBlockStatement(block);
			}

			/// <summary>
			/// Maps a pinned local's declared type to the pointer type its `fixed` form uses; a
			/// reference type becomes a pointer to its element type.
			/// </summary>
			private IType GetPinnedVariableType(IVariableDeclaration variable)
			{
				if (variable.Pinned)
				{
					IReferenceType referenceType = variable.VariableType as IReferenceType;
					if (referenceType != null)
					{
						IPointerType pointerType = new PointerType();
						pointerType.ElementType = referenceType.ElementType;
						return pointerType;
					}
					// A type matching this namespace and name is pinned as a pointer to a second
					// type looked up from the declaring type.
					if (PatternMatcher.MatchTypeName(variable.VariableType, StringTable.adu(16598), StringTable.adu(23416)))
					{
						IPointerType pointerType2 = new PointerType();
						pointerType2.ElementType = PatternMatcher.FindType(GetDeclaringType(), StringTable.adu(16598), StringTable.adu(23425));
						return pointerType2;
					}
				}
				// Null for unpinned locals and unmatched types, which makes the array shape's
				// pointer check fail.
				return null;
			}

			/// <summary>
			/// The assignment at the index when it stores into a pinned variable, which pins a value
			/// or releases the pin.
			/// </summary>
			private static IAssignExpression hrn(IBlockStatement block, int index)
			{
				IAssignExpression assign = PatternMatcher.GetAssignExpression(PatternMatcher.GetStatementAt(block, index));
				if (assign != null)
				{
					IVariableDeclaration variable = PatternMatcher.GetAssignedVariable(assign.Target);
					if (variable != null && variable.Pinned)
					{
						return assign;
					}
				}
				return null;
			}

			/// <summary>
			/// The assignment at the index when it releases the pin of the variable by storing null
			/// or zero into it; null otherwise.
			/// </summary>
			private static IAssignExpression hro(IBlockStatement block, int index, IVariableReferenceExpression variable)
			{
				IAssignExpression assign = hrn(block, index);
				if (assign != null && assign.Target.Equals(variable))
				{
					IExpression value = assign.Expression;
					// One cast is unwrapped so that a reset written as a typed null or zero still
					// counts.
					ICastExpression cast = value as ICastExpression;
					if (cast != null)
					{
						value = cast.Expression;
					}
					if (PatternMatcher.IsLiteralValue(value, null) || PatternMatcher.IsLiteralValue(value, 0))
					{
						return assign;
					}
				}
				return null;
			}

			/// <summary>
			/// Puts the statement at the index, keeping a label that stands there; without a
			/// statement the one at the index is removed, a label again staying in place.
			/// </summary>
			private static void hrp(IBlockStatement block, int index, IStatement statement)
			{
				if (index >= block.Statements.Count)
				{
					return;
				}
				if (statement == null)
				{
					ILabeledStatement label = block.Statements[index] as ILabeledStatement;
					if (label != null)
					{
						label.Statement = null;
					}
					else
					{
						block.Statements.RemoveAt(index);
					}
					return;
				}
				PatternMatcher.ReplaceStatement(block, index, statement);
			}

			/// <summary>
			/// In the body of the fixed statement the variable is a pointer already, so the
			/// conversions of it to a pointer are dropped.
			/// </summary>
			internal sealed class PinnedVariableHolder : CodeModelTransformer
			{
				private IVariableDeclaration variable;

				public PinnedVariableHolder(IVariableDeclaration variable)
				{
					this.variable = variable;
				}

				public override IExpression TransformCastExpression(ICastExpression value)
				{
					IVariableReferenceExpression reference = value.Expression as IVariableReferenceExpression;
					// Only casts of this exact declaration, by reference identity, to a pointer
					// type are unwrapped.
					if (reference != null && reference.Variable.Resolve() == variable && value.TargetType is IPointerType)
					{
						return reference;
					}
					return base.TransformCastExpression(value);
				}
			}
		}

		private sealed class UsingStatementBuilder : RewriterBase
		{
			public override IStatement TransformBlockStatement(IBlockStatement block)
			{
				// Each step looks at an assignment at index followed by a try statement at
				// index+1.
				for (int index = 0; index < block.Statements.Count - 1; index++)
				{
					IAssignExpression assignExpression = PatternMatcher.GetAssignExpression(PatternMatcher.GetStatementAt(block, index));
					ITryCatchFinallyStatement tryStatement = block.Statements[index + 1] as ITryCatchFinallyStatement;
					bool assignInsideTry = false;
					// If neither is there, the statement at index may be the try itself with the
					// assignment as its first protected statement.
					if (assignExpression == null && tryStatement == null)
					{
						tryStatement = PatternMatcher.GetStatementAt(block, index) as ITryCatchFinallyStatement;
						if (tryStatement != null && tryStatement.Try.Statements.Count > 0)
						{
							assignExpression = PatternMatcher.GetAssignExpression(tryStatement.Try.Statements[0]);
							assignInsideTry = true;
						}
					}

					if (assignExpression == null || tryStatement == null || tryStatement.CatchClauses.Count != 0 || tryStatement.Fault.Statements.Count != 0)
					{
						continue;
					}

					IExpression target = assignExpression.Target;
					IExpression value = assignExpression.Expression;
					// The target must resolve to a variable, and the finally block must satisfy
					// PatternMatcher.IsNullGuardPattern for that same target.
					if (PatternMatcher.GetAssignedVariable(target) != null && PatternMatcher.IsNullGuardPattern(tryStatement.Finally, target))
					{
						IUsingStatement usingStatement = new UsingStatement();
						usingStatement.Expression = assignExpression;
						usingStatement.Body = tryStatement.Try;
						// The offset is taken from the assigned value rather than from the try
						// statement.
						usingStatement.IlOffset = value.IlOffset;
						if (assignInsideTry)
						{
							// With the assignment inside the try, it now lives in the using header
							// and is taken out of the reused try block.
							usingStatement.Body.Statements.RemoveAt(0);
						}

						ILabeledStatement labeledStatement = block.Statements[index] as ILabeledStatement;
						if (labeledStatement != null)
						{
							labeledStatement.Statement = usingStatement;
						}
						else
						{
							block.Statements[index] = usingStatement;
						}

						// With the assignment before the try, the try at index+1 is spent and
						// removed, so the next step sees the following statement.
						if (!assignInsideTry)
						{
							block.Statements.RemoveAt(index + 1);
						}
					}
				}

				return base.TransformBlockStatement(block);
			}
		}

		private sealed partial class BlockOptimizer : RewriterBase
		{
			/// <summary>
			/// Replaced on every TransformMethodDeclaration call, so it holds the tables read from
			/// the method now being rewritten.
			/// </summary>
			private IDictionary fieldTargets;

			/// <summary>
			/// The tables that the method fills for its switches on strings are read first; the
			/// block rewrite then looks the switch values up in them.
			/// </summary>
			public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration method)
			{
				ConditionTableRewriter tables = new ConditionTableRewriter();
				method = tables.TransformMethodDeclaration(method);
				this.fieldTargets = tables.CaseTables;
				return base.TransformMethodDeclaration(method);
			}

			/// <summary>
			/// Walks the whole method anew on each call and returns the count the analyzer reports
			/// for this label.
			/// </summary>
			private static int CountGotoReferences(ILabeledStatement label, IMethodDeclaration method)
			{
				JumpTargetAnalyzer analyzer = new JumpTargetAnalyzer();
				analyzer.VisitMethodDeclaration(method);
				return analyzer.GetReferences(label);
			}
		}
	}
}
