/*
 * Rewrites the statement trees of method bodies so that gotos, labels and flag variables give way
 * to structured switch, if, continue and return statements. Every rewriter here overrides
 * TransformBlockStatement and edits the block's statement list in place. Most reach nested blocks
 * through base recursion after their own passes, while SwitchStatementBuilder and
 * TempVariableInliner transform each child themselves. Those two keep instance fields as context
 * across that recursion: the enclosing condition and label, or the flag assignment being tracked.
 * GotoEliminator applies a fixed series of pattern passes to each block before descending into it.
 */
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace CodeTransforms {
    internal sealed partial class ControlFlowSimplifier : CodeModelCopying.CodeModelTransformer {
        private sealed partial class BlockSimplifier : RewriterBase {
            /// <summary>
            /// Returns true only when every statement of the block is an if with a non-empty then
            /// branch and no else, whose condition compares the given variable and whose then
            /// branch ends in a return or goto. The first statement that fails any test returns
            /// false at once, and an empty block passes. For example, "if (v == 1) return a; if (v
            /// == 2) goto L;" gives true, while adding "x++;" anywhere gives false.
            /// </summary>
            private bool CheckGuardChain(IBlockStatement block, IVariableReferenceExpression variable) {
                for (int i = 0; i < block.Statements.Count; i++) {
                    IConditionStatement condition = block.Statements[i] as IConditionStatement;
                    if (condition != null && condition.Then.Statements.Count > 0 && condition.Else.Statements.Count == 0) {
                        IVariableReferenceExpression reference = PatternMatcher.GetComparedVariable(condition.Condition, false);
                        if (reference != null && reference.Equals(variable)) {
                            IStatement last = PatternMatcher.GetStatementAt(condition.Then, condition.Then.Statements.Count - 1);
                            if (last is IMethodReturnStatement || last is IGotoStatement) {
                                continue;
                            }
                        }
                    }
                    return false;
                }
                return true;
            }

            /// <summary>
            /// True for an assignment back into the variable whose right side the pattern matcher
            /// accepts as a call to System.Diagnostics.Debug.Assert and whose first argument is
            /// that same variable, the shape "v = Assert(v)". Any other expression, a different
            /// target or a different first argument gives false.
            /// </summary>
            private static bool IsSelfAssignedCall(IExpression expression, IVariableReferenceExpression variable) {
                IAssignExpression assign = expression as IAssignExpression;
                if (assign != null && variable.Equals(assign.Target) && PatternMatcher.IsMethodInvokeOf(assign.Expression, "System.Diagnostics.Debug", "Assert", 0, "Boolean", 0, 1)) {
                    // The cast rests on the matcher having accepted the right side as a method
                    // invocation.
                    IMethodInvokeExpression invoke = (IMethodInvokeExpression)assign.Expression;
                    if (invoke.Arguments[0].Equals(variable)) {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Turns runs of if statements that test the same variable into switch statements. The
            /// four fields describe where the current block sits: the second loop of
            /// TransformBlockStatement sets them just before a statement is visited and restores
            /// them right after, so a nested block sees only its own chain of enclosing statements.
            /// </summary>
            internal sealed class SwitchStatementBuilder : RewriterBase {
                /// <summary>
                /// The nearest if statement enclosing the block now being transformed, or null at
                /// the top; IsReferencedInPriorCondition and the usage check for the if/else case
                /// read it.
                /// </summary>
                private IConditionStatement previousCondition = null;

                /// <summary>
                /// Block and index at which previousCondition stands in its parent, set and
                /// restored together with it.
                /// </summary>
                private IBlockStatement previousBlock = null;

                private int previousIndex = 0;

                /// <summary>
                /// Name of the label that directly follows the while loop whose body is being
                /// transformed, or null.
                /// </summary>
                private string previousLabel = null;

                /// <summary>
                /// Works in two loops: the first rewrites if statements of this block into
                /// switches, the second descends into each statement with the context fields set.
                /// </summary>
                public override IStatement TransformBlockStatement(IBlockStatement value) {
                    // Needed for the method-wide usage check in the if/else case below.
                    IMethodDeclaration method = (IMethodDeclaration)GetCurrentMethod();
                    for (int i = 0; i < value.Statements.Count; i++) {
                        IConditionStatement condition = PatternMatcher.GetStatementAt(value, i) as IConditionStatement;
                        if (condition != null && condition.Then.Statements.Count > 0) {
                            IVariableReferenceExpression variable = PatternMatcher.GetComparedVariable(condition.Condition, false);
                            if (variable != null) {
                                IType type = PatternMatcher.GetVariableType(variable, GetDeclaringType());
                                if (PatternMatcher.IsPrimitiveSimpleType(type) || PatternMatcher.IsStructType(type)) {
                                    // Each guard must hold: the variable is not read by the
                                    // enclosing condition, no statement before i assigns it, and
                                    // the block holds nothing the case collector finds. When i is
                                    // 0 the index passed is -1, so the assignment check looks at
                                    // no statement.
                                    if (!IsReferencedInPriorCondition(variable) && !IsAssignedBefore(value, i - 1, variable) && !ContainsUnsupportedJumps(value)) {
                                        // An if without else becomes the first case only when its
                                        // then branch does not use the variable itself.
                                        if (condition.Else.Statements.Count == 0 && !VariableUsageChecker.IsVariableUsed(variable.Variable.Resolve(), condition.Then)) {
                                            ISwitchStatement switchStatement = new SwitchStatement();
                                            switchStatement.Expression = variable;
                                            if (BlockSimplifier.AddSwitchCase(switchStatement, variable, condition, true, null)) {
                                                IBinaryExpression binary = condition.Condition as IBinaryExpression;
                                                // For an || condition the switch replaces the single
                                                // if, and nothing after it is absorbed.
                                                if (binary != null && binary.Operator == BinaryOperator.BooleanOr) {
                                                    PatternMatcher.ReplaceStatement(value, i, switchStatement);
                                                }
                                                else {
                                                    // Otherwise the statements after the if are offered
                                                    // one by one as further cases, each with the label
                                                    // that follows it. An accepted one is removed, so
                                                    // next keeps pointing at the following statement,
                                                    // and the switch is put back at i; the first refused
                                                    // statement ends the run. Example: with the if at 2
                                                    // and cases accepted at 3 and 4, both go, and the
                                                    // statement that stood at 5 is tried at 3.
                                                    int next = i + 1;
                                                    while (next < value.Statements.Count) {
                                                        ILabeledStatement followingLabel = null;
                                                        // The last statement of the block has nothing after
                                                        // it and gets a null label.
                                                        if (next < value.Statements.Count - 1) {
                                                            followingLabel = value.Statements[next + 1] as ILabeledStatement;
                                                        }
                                                        if (!BlockSimplifier.AddSwitchCase(switchStatement, variable, value.Statements[next], true, followingLabel)) {
                                                            break;
                                                        }
                                                        value.Statements.RemoveAt(next);
                                                        PatternMatcher.ReplaceStatement(value, i, switchStatement);
                                                    }
                                                }
                                            }
                                        }
                                        // An if with exactly one else statement is tried on its
                                        // own. The usage check covers the enclosing condition when
                                        // there is one and this if otherwise, with the method
                                        // passed along.
                                        if (condition.Else.Statements.Count == 1) {
                                            bool used = previousCondition != null ? VariableUsageChecker.IsVariableUsed(variable.Variable.Resolve(), previousCondition, method) : VariableUsageChecker.IsVariableUsed(variable.Variable.Resolve(), condition, method);
                                            if (!used) {
                                                ISwitchStatement elseSwitch = new SwitchStatement();
                                                elseSwitch.Expression = variable;
                                                if (BlockSimplifier.AddSwitchCase(elseSwitch, variable, condition, true, null)) {
                                                    PatternMatcher.ReplaceStatement(value, i, elseSwitch);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Each statement is visited with the context this block had, which is restored
                    // afterwards, so siblings never see each other's condition or label.
                    for (int i = 0; i < value.Statements.Count; i++) {
                        IConditionStatement savedCondition = previousCondition;
                        IBlockStatement savedBlock = previousBlock;
                        int savedIndex = previousIndex;
                        string savedLabel = previousLabel;
                        // A condition statement becomes the enclosing condition of the blocks
                        // inside it.
                        IConditionStatement condition = PatternMatcher.GetStatementAt(value, i) as IConditionStatement;
                        if (condition != null) {
                            previousCondition = condition;
                            previousBlock = value;
                            previousIndex = i;
                        }
                        IWhileStatement loop = PatternMatcher.GetStatementAt(value, i) as IWhileStatement;
                        // A while loop followed directly by a label passes that label's name to
                        // its body; the bounds check keeps i + 1 inside the list.
                        if (loop != null && i < value.Statements.Count - 1) {
                            ILabeledStatement label = value.Statements[i + 1] as ILabeledStatement;
                            if (label != null) {
                                previousLabel = label.Name;
                            }
                        }
                        // The returned statement is not stored; what the nested transforms change
                        // in place is what remains.
                        TransformStatement(value.Statements[i]);
                        previousCondition = savedCondition;
                        previousBlock = savedBlock;
                        previousIndex = savedIndex;
                        previousLabel = savedLabel;
                    }
                    return value;
                }

                /// <summary>
                /// A condition that assigns the variable while testing it, as in "(v = e) != null".
                /// </summary>
                private static bool IsGuardAssignment(IExpression condition, IVariableReferenceExpression variable) {
                    // Only the left operand of a binary condition is checked, so "x != (v = e)"
                    // does not count, and a non-binary condition gives false.
                    IBinaryExpression binary = condition as IBinaryExpression;
                    if (binary != null) {
                        IAssignExpression assign = binary.Left as IAssignExpression;
                        return assign != null && variable.Equals(assign.Target);
                    }
                    return false;
                }

                /// <summary>
                /// True when one of the statements of the block up to the index assigns the variable.
                /// </summary>
                private static bool IsAssignedBefore(IBlockStatement block, int index, IVariableReferenceExpression variable) {
                    // index is -1 when called for the first statement, and then the loop runs zero
                    // times; it is also capped at the block's length.
                    for (int i = 0; i <= index && i < block.Statements.Count; i++) {
                        IAssignExpression assign = PatternMatcher.GetAssignExpression(PatternMatcher.GetStatementAt(block, i));
                        if (assign != null && variable.Equals(assign.Target)) {
                            return true;
                        }
                    }
                    return false;
                }

                /// <summary>
                /// A break in the block would leave the switch instead of the loop around it.
                /// </summary>
                private static bool ContainsUnsupportedJumps(IBlockStatement block) {
                    // The whole block is visited, so one item collected anywhere in it stops
                    // switch building for every if in that block.
                    CaseCollector collector = new CaseCollector();
                    collector.VisitStatement(block);
                    return collector.Count != 0;
                }

                /// <summary>
                /// True when the enclosing condition reads the variable, with one exception: a
                /// condition that assigns the variable while testing it does not count. With no
                /// enclosing condition the answer is false.
                /// </summary>
                private bool IsReferencedInPriorCondition(IVariableReferenceExpression variable) {
                    if (previousCondition != null) {
                        if (IsGuardAssignment(previousCondition.Condition, variable)) {
                            return false;
                        }
                        UsageCounter counter = new UsageCounter();
                        counter.VisitExpression(previousCondition.Condition);
                        // Only the condition expression is counted, not the branches of that if.
                        return counter.GetUseCount(variable.Variable.Resolve()) != 0;
                    }
                    return false;
                }
            }
        }

        /// <summary>
        /// Folds a flag assignment into the if that follows it: "v = e; if (v) ..." or "if (!v)
        /// ..." becomes a test of e when v is used nowhere else and is not assigned again inside
        /// the if. The fields hold the flag while that if is transformed, so
        /// TransformAssignExpression can cancel the fold.
        /// </summary>
        private sealed class TempVariableInliner : RewriterBase {
            /// <summary>
            /// Variable of the assignment being folded, or null when nothing is tracked.
            /// </summary>
            private IVariableDeclaration trackedVariable = null;

            /// <summary>
            /// Block and index of that assignment, used to remove it once folded.
            /// </summary>
            private IBlockStatement trackedBlock = null;

            private int trackedIndex = 0;

            private int trackingDepth = 0;

            public override IStatement TransformBlockStatement(IBlockStatement value) {
                // Each statement is transformed before the pattern check, so nested blocks are
                // rewritten first.
                for (int i = 0; i < value.Statements.Count; i++) {
                    value.Statements[i] = TransformStatement(value.Statements[i]);
                    // A new pair is looked for only when nothing is tracked and a statement
                    // follows i.
                    if (trackedVariable == null && trackingDepth == 0 && i <= value.Statements.Count - 2) {
                        IAssignExpression assign = PatternMatcher.GetAssignExpression(PatternMatcher.GetStatementAt(value, i));
                        IConditionStatement condition = value.Statements[i + 1] as IConditionStatement;
                        if (assign != null && condition != null) {
                            IUnaryExpression unary = condition.Condition as IUnaryExpression;
                            // The condition must be exactly the assigned target or its boolean
                            // negation; && binds tighter than ||, so the second form needs the
                            // unary to be a ! of the target.
                            if (condition.Condition.Equals(assign.Target) || unary != null && unary.Operator == UnaryOperator.BooleanNot && unary.Expression.Equals(assign.Target)) {
                                IVariableReferenceExpression reference = assign.Target as IVariableReferenceExpression;
                                if (reference != null) {
                                    trackedVariable = reference.Variable.Resolve();
                                    trackedBlock = value;
                                    trackedIndex = i;
                                    trackingDepth = 0;
                                    // The if is transformed while the variable is tracked, so any
                                    // assignment to it inside clears trackedVariable and blocks
                                    // the fold.
                                    value.Statements[i + 1] = TransformStatement(value.Statements[i + 1]);
                                    // A flag that the condition left unchanged and that nothing
                                    // else reads is folded into the condition: "if (e)".
                                    if (trackedVariable != null && !(trackedBlock.Statements[trackedIndex] is ILabeledStatement)) {
                                        UsageCounter counter = new UsageCounter();
                                        counter.VisitMethodDeclaration(GetCurrentMethod());
                                        // The two uses across the whole method are the assignment
                                        // and the read in the condition. Example: "b = x > 0; if
                                        // (!b) return;" with b used nowhere else counts 2, so the
                                        // condition is rewritten from the pair of b and "x > 0",
                                        // and the assignment is removed.
                                        if (counter.GetUseCount(trackedVariable) == 2) {
                                            condition.Condition = new ExpressionPair(assign.Target, assign.Expression).TransformExpression(condition.Condition);
                                            trackedBlock.Statements.RemoveAt(trackedIndex);
                                            // With the assignment removed, the if sits at i; i--
                                            // and the i++ below let the loop's own step land just
                                            // past it. Without the removal, i++ alone skips the
                                            // if, which was already transformed above.
                                            i--;
                                        }
                                        // Tracking ends here whether or not the fold happened.
                                        trackedVariable = null;
                                    }
                                    i++;
                                }
                            }
                        }
                    }
                }
                return value;
            }

            /// <summary>
            /// An assignment to the tracked variable met while it is tracked means v holds more
            /// than e, so tracking is dropped and the fold is skipped.
            /// </summary>
            public override IExpression TransformAssignExpression(IAssignExpression value) {
                if (trackedVariable != null && trackingDepth == 0) {
                    IVariableReferenceExpression reference = value.Target as IVariableReferenceExpression;
                    if (reference != null && reference.Variable.Equals(trackedVariable)) {
                        trackedVariable = null;
                    }
                }
                return base.TransformAssignExpression(value);
            }
        }

        /// <summary>
        /// Runs the block optimizer on each block before base recursion visits its children, so an
        /// outer block is optimized before the blocks inside it.
        /// </summary>
        private sealed class MethodPreparer : RewriterBase {
            public override IStatement TransformBlockStatement(IBlockStatement value) {
                global::BlockOptimizer.Optimize(value, (IMethodDeclaration)GetCurrentMethod());
                return base.TransformBlockStatement(value);
            }
        }

        /// <summary>
        /// Flips the test of an if whose condition is a negation when both paths end in a jump, and
        /// swaps the branches of an if/else with such a condition.
        /// </summary>
        private sealed class ConditionNormalizer : RewriterBase {
            /// <summary>
            /// Only a condition whose negation is simpler is turned around: one that is itself a
            /// negation, "!c" or "a != b".
            /// </summary>
            private static bool CanNegateCondition(IExpression condition) {
                IUnaryExpression unary = condition as IUnaryExpression;
                if (unary != null) {
                    return unary.Operator == UnaryOperator.BooleanNot;
                }
                IBinaryExpression binary = condition as IBinaryExpression;
                return binary != null && (binary.Operator == BinaryOperator.IdentityInequality || binary.Operator == BinaryOperator.ValueInequality);
            }

            public override IStatement TransformBlockStatement(IBlockStatement value) {
                // First pass: in "if (!c) { A; T1 } T2", where T1 and the next statement T2 are
                // both terminal, the if becomes "if (c) { T2 }" and A; T1 move after it. The bound
                // keeps i + 1 inside the list, so the last statement is never taken as an if.
                for (int i = 0; i < value.Statements.Count - 1; i++) {
                    IConditionStatement condition = value.Statements[i] as IConditionStatement;
                    if (condition != null && condition.Then.Statements.Count > 0 && condition.Else.Statements.Count == 0) {
                        IStatement next = value.Statements[i + 1];
                        IStatement last = condition.Then.Statements[condition.Then.Statements.Count - 1];
                        if (PatternMatcher.IsTerminalStatement(next) && PatternMatcher.IsTerminalStatement(last) && CanNegateCondition(condition.Condition)) {
                            IExpression negated = PatternMatcher.NegateCondition(condition.Condition);
                            if (negated != null) {
                                condition.Condition = negated;
                                value.Statements.RemoveAt(i + 1);
                                // Inserting from the end at i + 1 keeps the moved statements in
                                // their original order.
                                for (int j = condition.Then.Statements.Count - 1; j >= 0; j--) {
                                    value.Statements.Insert(i + 1, condition.Then.Statements[j]);
                                }
                                condition.Then.Statements.Clear();
                                condition.Then.Statements.Add(next);
                            }
                        }
                    }
                }

                // Second pass: an if/else with a negatable condition gets the negated condition
                // and its branches swapped, so "if (a != b) X else Y" becomes a test of the
                // negated form with Y first. The same bound leaves the last statement out.
                for (int i = 0; i < value.Statements.Count - 1; i++) {
                    IConditionStatement condition = value.Statements[i] as IConditionStatement;
                    if (condition != null && condition.Then.Statements.Count > 0 && condition.Else.Statements.Count > 0 && CanNegateCondition(condition.Condition)) {
                        IExpression negated = PatternMatcher.NegateCondition(condition.Condition);
                        if (negated != null) {
                            condition.Condition = negated;
                            IBlockStatement then = condition.Then;
                            condition.Then = condition.Else;
                            condition.Else = then;
                        }
                    }
                }
                // Nested blocks are normalized only after both passes have run on this one.
                return base.TransformBlockStatement(value);
            }
        }

        /// <summary>
        /// Removes gotos from a block by a fixed series of pattern passes, each reading the list as
        /// the earlier ones left it; base recursion then repeats the series on nested blocks.
        /// </summary>
        private sealed class GotoEliminator : RewriterBase {
            /// <summary>
            /// Number of blocks of this pass currently being transformed; FoldTrailingGotos treats
            /// a depth above 1 as nested.
            /// </summary>
            private int nestingDepth = 0;

            /// <summary>
            /// In the body of a loop that the label stands on, a goto to the label starts the next
            /// round: it becomes continue. Loops nested in the body keep their gotos.
            /// </summary>
            internal static void RewriteLoopGotos(IBlockStatement body, ILabeledStatement label) {
                // Only condition branches and bare blocks are entered; any other statement, such
                // as a nested loop, keeps its gotos.
                for (int i = 0; i < body.Statements.Count; i++) {
                    IStatement statement = PatternMatcher.GetStatementAt(body, i);
                    IGotoStatement gotoStatement = statement as IGotoStatement;
                    if (gotoStatement != null && gotoStatement.Name == label.Name) {
                        IContinueStatement continueStatement = new ContinueStatement();
                        // The IL offset moves to the continue, so it keeps the goto's position.
                        continueStatement.IlOffset = gotoStatement.IlOffset;
                        PatternMatcher.ReplaceStatement(body, i, continueStatement);
                    }
                    IConditionStatement condition = statement as IConditionStatement;
                    if (condition != null) {
                        RewriteLoopGotos(condition.Then, label);
                        RewriteLoopGotos(condition.Else, label);
                    }
                    IBlockStatement block = statement as IBlockStatement;
                    if (block != null) {
                        RewriteLoopGotos(block, label);
                    }
                }
            }

            /// <summary>
            /// A block that ends in a goto to a label holding a plain return ends in that return
            /// instead. At the level of the method a goto to a label with nothing after it, the end
            /// of the method, becomes a bare return as well.
            /// </summary>
            private void FoldTrailingGotos(IBlockStatement block, bool nested) {
                // The label is looked up in the whole method body, not just this block. Any other
                // goto, including one to a label that returns a non-literal value, stays as it is.
                IGotoStatement gotoStatement = PatternMatcher.GetLastStatement(block) as IGotoStatement;
                IBlockStatement body = GetCurrentMethod().Body as IBlockStatement;
                if (gotoStatement == null || body == null) {
                    return;
                }
                ILabeledStatement label = PatternMatcher.FindLabeledStatement(gotoStatement, body);
                if (label == null) {
                    return;
                }
                IMethodReturnStatement target = label.Statement as IMethodReturnStatement;
                // Example: a block ending in "goto L;" with "L: return 0;" elsewhere in the method
                // now ends in "return 0;".
                if (target != null && (target.Expression == null || target.Expression is ILiteralExpression)) {
                    IMethodReturnStatement returnStatement = new MethodReturnStatement();
                    returnStatement.Expression = target.Expression;
                    returnStatement.IlOffset = gotoStatement.IlOffset;
                    block.Statements[block.Statements.Count - 1] = returnStatement;
                }
                else if (!nested && label.Statement == null && body.Statements.IndexOf(label) == body.Statements.Count - 1) {
                    IMethodReturnStatement returnStatement = new MethodReturnStatement();
                    returnStatement.IlOffset = gotoStatement.IlOffset;
                    block.Statements[block.Statements.Count - 1] = returnStatement;
                }
            }

            public override IStatement TransformBlockStatement(IBlockStatement value) {
                // Depth counts nesting of blocks during this pass; it is restored after base
                // recursion so the whole subtree is processed at the right level.
                nestingDepth++;
                // First pass: "if (c) goto L; S1; S2; L: ..." becomes "if (!c) { S1; S2 } L: ..."
                // when L is the first label after the if. Only that nearest label is compared by
                // name.
                for (int i = 0; i < value.Statements.Count; i++) {
                    IConditionStatement condition = PatternMatcher.GetStatementAt(value, i) as ConditionStatement;
                    if (condition != null && condition.Then.Statements.Count == 1 && condition.Else.Statements.Count == 0) {
                        IGotoStatement gotoStatement = condition.Then.Statements[0] as GotoStatement;
                        if (gotoStatement != null) {
                            int labelIndex = PatternMatcher.FindNextLabel(value, i + 1);
                            if (labelIndex != -1) {
                                ILabeledStatement label = (ILabeledStatement)value.Statements[labelIndex];
                                if (label != null && label.Name == gotoStatement.Name) {
                                    IExpression negated = PatternMatcher.NegateCondition(condition.Condition);
                                    if (negated != null) {
                                        condition.Condition = negated;
                                        condition.Then.Statements.Remove(gotoStatement);
                                        // Moving from the label downward and inserting at 0 keeps
                                        // the order; with the if at 0 and the label at 3, j takes
                                        // 2 then 1.
                                        for (int j = labelIndex - 1; j > i; j--) {
                                            condition.Then.Statements.Insert(0, value.Statements[j]);
                                            value.Statements.RemoveAt(j);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Second pass: a labeled while loop turns gotos to its own label in its body into
                // continue.
                for (int i = 0; i < value.Statements.Count; i++) {
                    ILabeledStatement label = value.Statements[i] as ILabeledStatement;
                    if (label != null) {
                        IWhileStatement loop = label.Statement as IWhileStatement;
                        if (loop != null && loop.Body.Statements.Count > 0) {
                            RewriteLoopGotos(loop.Body, label);
                        }
                    }
                }

                // Third pass: "if (a) { if (b) goto L; rest } L:" becomes "if (a && !b) { rest }",
                // because jumping to the label right after the outer if is the same as skipping
                // the rest.
                for (int i = 0; i < value.Statements.Count - 1; i++) {
                    IConditionStatement outer = PatternMatcher.GetStatementAt(value, i) as ConditionStatement;
                    ILabeledStatement label = value.Statements[i + 1] as LabeledStatement;
                    if (outer != null && outer.Else.Statements.Count == 0 && outer.Then.Statements.Count > 0 && label != null) {
                        IConditionStatement inner = outer.Then.Statements[0] as ConditionStatement;
                        if (inner != null && inner.Else.Statements.Count == 0 && inner.Then.Statements.Count == 1) {
                            IGotoStatement gotoStatement = inner.Then.Statements[0] as GotoStatement;
                            if (gotoStatement != null && label.Name == gotoStatement.Name) {
                                IExpression negated = PatternMatcher.NegateCondition(inner.Condition);
                                if (negated != null) {
                                    IBinaryExpression combined = new BinaryExpression();
                                    combined.Operator = BinaryOperator.BooleanAnd;
                                    combined.Left = outer.Condition;
                                    combined.Right = negated;
                                    combined.IlOffset = -2;
                                    outer.Condition = combined;
                                    outer.Then.Statements.RemoveAt(0);
                                }
                            }
                        }
                    }
                }

                // Fourth pass: inside an if followed by label L, an "if (b) goto L" found scanning
                // back from the second-last statement wraps what follows it, so "if (a) { X; if
                // (b) goto L; Y; Z } L:" becomes "if (a) { X; if (!b) { Y; Z } }". The scan stops
                // at a label in the branch and continues past a rewrite, so an earlier goto can
                // wrap the new if too.
                for (int i = 0; i < value.Statements.Count - 1; i++) {
                    IConditionStatement outer = PatternMatcher.GetStatementAt(value, i) as ConditionStatement;
                    ILabeledStatement label = value.Statements[i + 1] as LabeledStatement;
                    if (outer != null && outer.Else.Statements.Count == 0 && label != null) {
                        for (int j = outer.Then.Statements.Count - 2; j >= 0; j--) {
                            ILabeledStatement innerLabel = outer.Then.Statements[j] as LabeledStatement;
                            if (innerLabel != null) {
                                break;
                            }
                            IConditionStatement inner = outer.Then.Statements[j] as ConditionStatement;
                            if (inner != null && inner.Then.Statements.Count == 1 && inner.Else.Statements.Count == 0) {
                                IGotoStatement gotoStatement = inner.Then.Statements[0] as GotoStatement;
                                if (gotoStatement != null && label.Name == gotoStatement.Name) {
                                    IExpression negated = PatternMatcher.NegateCondition(inner.Condition);
                                    if (negated != null) {
                                        inner.Condition = negated;
                                        inner.Then.Statements.Clear();
                                        // Statements after j move into the inner if in order,
                                        // taken from the end and inserted at 0.
                                        for (int k = outer.Then.Statements.Count - 1; k > j; k--) {
                                            inner.Then.Statements.Insert(0, outer.Then.Statements[k]);
                                            outer.Then.Statements.RemoveAt(k);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The block itself is folded first, then the then branch of each if with at least
                // two statements and no else. Those branches count as nested, so only the copy of
                // a plain return applies there.
                FoldTrailingGotos(value, nestingDepth > 1);
                for (int i = 0; i < value.Statements.Count - 1; i++) {
                    IConditionStatement condition = PatternMatcher.GetStatementAt(value, i) as IConditionStatement;
                    if (condition != null && condition.Then.Statements.Count >= 2 && condition.Else.Statements.Count == 0) {
                        FoldTrailingGotos(condition.Then, true);
                    }
                }

                // Fifth pass: "if (c) return; A; B; return;" becomes "if (!c) { A; B } return;". A
                // break matches any break, a goto an equal goto, and a return one with an equal or
                // absent value; the search ends at a label or at any other jump. The bound leaves
                // at least two statements after the if.
                for (int i = 0; i < value.Statements.Count - 2; i++) {
                    IConditionStatement condition = PatternMatcher.GetStatementAt(value, i) as IConditionStatement;
                    if (condition != null && condition.Then.Statements.Count == 1 && condition.Else.Statements.Count == 0) {
                        IBreakStatement breakStatement = condition.Then.Statements[0] as IBreakStatement;
                        IGotoStatement gotoStatement = condition.Then.Statements[0] as IGotoStatement;
                        IMethodReturnStatement returnStatement = condition.Then.Statements[0] as IMethodReturnStatement;
                        if (breakStatement != null || gotoStatement != null || returnStatement != null) {
                            for (int j = i + 1; j < value.Statements.Count; j++) {
                                ILabeledStatement label = value.Statements[j] as ILabeledStatement;
                                if (label != null) {
                                    break;
                                }
                                IBreakStatement otherBreak = value.Statements[j] as IBreakStatement;
                                IGotoStatement otherGoto = value.Statements[j] as IGotoStatement;
                                IMethodReturnStatement otherReturn = value.Statements[j] as IMethodReturnStatement;
                                if (breakStatement != null && otherBreak != null || (gotoStatement != null && otherGoto != null && gotoStatement.Equals(otherGoto) || returnStatement != null && otherReturn != null && (returnStatement.Expression == null && otherReturn.Expression == null || returnStatement.Expression.Equals(otherReturn.Expression)))) {
                                    IExpression negated = PatternMatcher.NegateCondition(condition.Condition);
                                    if (negated != null) {
                                        condition.Then.Statements.Clear();
                                        condition.Condition = negated;
                                        // Statements between the if and the matching jump move
                                        // into the if in order; with the if at 0 and the jump at
                                        // 3, k takes 2 then 1.
                                        for (int k = j - 1; k > i; k--) {
                                            condition.Then.Statements.Insert(0, value.Statements[k]);
                                            value.Statements.RemoveAt(k);
                                        }
                                        break;
                                    }
                                }
                                // Code after a different jump is not reached by falling through
                                // from the if, so the search stops there.
                                bool isGoto = value.Statements[j] is IGotoStatement;
                                bool isBreak = value.Statements[j] is IBreakStatement;
                                bool isContinue = value.Statements[j] is IContinueStatement;
                                bool isReturn = value.Statements[j] is IMethodReturnStatement;
                                if (isGoto || isBreak || isContinue || isReturn) {
                                    break;
                                }
                            }
                        }
                    }
                }

                // Sixth pass: when an if's branch ends in "if (b) goto L;" followed by a break or
                // return, the two jumps trade places, as in "if (!b) break; goto L;".
                for (int i = 0; i < value.Statements.Count - 1; i++) {
                    IConditionStatement outer = PatternMatcher.GetStatementAt(value, i) as IConditionStatement;
                    if (outer != null && outer.Then.Statements.Count >= 2 && outer.Else.Statements.Count == 0) {
                        int lastIndex = outer.Then.Statements.Count - 1;
                        IConditionStatement inner = outer.Then.Statements[lastIndex - 1] as IConditionStatement;
                        if (inner != null && inner.Then.Statements.Count == 1 && inner.Else.Statements.Count == 0) {
                            IStatement last = outer.Then.Statements[lastIndex];
                            IStatement jump = inner.Then.Statements[0];
                            if (jump is IGotoStatement) {
                                if (last is IBreakStatement || last is IMethodReturnStatement) {
                                    IExpression negated = PatternMatcher.NegateCondition(inner.Condition);
                                    if (negated != null) {
                                        inner.Condition = negated;
                                        inner.Then.Statements[0] = last;
                                        outer.Then.Statements[lastIndex] = jump;
                                    }
                                }
                            }
                        }
                    }
                }
                // Nested blocks get the whole series only after this block is done, and depth
                // drops only once they return.
                IStatement result = base.TransformBlockStatement(value);
                nestingDepth--;
                return result;
            }
        }
    }
}
