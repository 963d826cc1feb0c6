/*
 * Simplifies a method's code model by folding temporary variables and redundant control flow into
 * fewer statements. Two passes each override TransformBlockStatement, rewrite the block's
 * statement list in place, and then hand the block to the base RewriterBase. ReturnFoldingPass
 * moves values straight into return statements, drops returns that cannot run, and turns short
 * conditional returns into && and || expressions. StatementInliningPass substitutes single-use
 * temporaries into the statement that follows them, builds one-case switches, pulls assignments
 * out of conditions, and removes literal stores that are overwritten before being read. Both
 * passes read the whole method through GetCurrentMethod and count uses with UsageCounter, so a
 * rewrite inside one block depends on every use in the method. Within a block the steps run in a
 * fixed order on the same mutable list, and each loop rereads the statement count after a removal.
 */
using System;
using System.Collections;
using Reflector.CodeModel;

namespace CodeTransforms
{
    internal sealed partial class ControlFlowSimplifier : CodeModelCopying.CodeModelTransformer
    {
        /// <summary>
        /// Runs a fixed sequence of return-oriented rewrites on each block. Later steps see the
        /// statements that earlier steps have already merged or removed.
        /// </summary>
        private sealed class ReturnFoldingPass : ControlFlowSimplifier.RewriterBase
        {
            /// <summary>
            /// The block ends by assigning the variable.
            /// </summary>
            private static bool EndsWithAssignmentTo(IBlockStatement block, IVariableReferenceExpression variable)
            {
                // An empty block has no last statement, so it can never satisfy the
                // try/catch/finally fold below.
                if (block.Statements.Count == 0)
                {
                    return false;
                }
                // GetAssignExpression yields null when the last statement is not an assignment.
                // For example, a block ending in "x = 5;" matches the variable x, but a block
                // ending in a call does not.
                IAssignExpression assign = PatternMatcher.GetAssignExpression(PatternMatcher.GetStatementAt(block, block.Statements.Count - 1));
                return assign != null && variable.Equals(assign.Target);
            }

            /// <summary>
            /// The assignment that ends the block becomes a return of the assigned value.
            /// </summary>
            private static void ConvertAssignmentToReturn(IBlockStatement block)
            {
                // With no statements there is nothing to convert, so the block is left as it is.
                if (block.Statements.Count == 0)
                {
                    return;
                }
                IAssignExpression assign = PatternMatcher.GetAssignExpression(PatternMatcher.GetStatementAt(block, block.Statements.Count - 1));
                if (assign != null)
                {
                    // The new return takes over the assignment's IL offset so that it maps to the
                    // same code position. For example, "r = a + b;" becomes "return a + b;".
                    IMethodReturnStatement returnStatement = new Reflector.CodeModel.Memory.MethodReturnStatement();
                    returnStatement.Expression = assign.Expression;
                    returnStatement.IlOffset = assign.IlOffset;
                    PatternMatcher.ReplaceStatement(block, block.Statements.Count - 1, returnStatement);
                }
            }

            /// <summary>
            /// Each step scans this block's list from the top. A step that removes a statement
            /// keeps walking the shortened list, so later steps see the merged result.
            /// </summary>
            public override IStatement TransformBlockStatement(IBlockStatement block)
            {
                // Goto targets are looked up in the whole method body, not just this block,
                // because a label can sit anywhere in the method.
                IMethodDeclaration method = (IMethodDeclaration)GetCurrentMethod();
                IBlockStatement body = (IBlockStatement)method.Body;

                // Stops one short of the end because each match needs a following statement. For
                // example, "using (x) { ...; r = F(); } return r;" becomes "using (x) { ...;
                // return F(); }".
                for (int index = 0; index < ((ICollection)block.Statements).Count - 1; index++)
                {
                    IBlockStatement innerBody = null;
                    IUsingStatement usingStatement = PatternMatcher.GetStatementAt(block, index) as IUsingStatement;
                    if (usingStatement != null)
                    {
                        innerBody = usingStatement.Body;
                    }
                    ILockStatement lockStatement = PatternMatcher.GetStatementAt(block, index) as ILockStatement;
                    if (lockStatement != null)
                    {
                        innerBody = lockStatement.Body;
                    }
                    IMethodReturnStatement returnStatement = block.Statements[index + 1] as IMethodReturnStatement;
                    // The inner body must be non-empty and the return must carry a value. A plain
                    // "return;" has a null expression and is skipped.
                    if (innerBody != null && ((ICollection)innerBody.Statements).Count > 0 && returnStatement != null && returnStatement.Expression != null)
                    {
                        IAssignExpression assignExpression = PatternMatcher.GetAssignExpression(innerBody.Statements[((ICollection)innerBody.Statements).Count - 1]);
                        // The assigned target must equal the returned expression. The fold is
                        // limited to local variables, so an assigned field or argument is left
                        // alone.
                        if (assignExpression != null && assignExpression.Target.Equals((object)returnStatement.Expression))
                        {
                            IVariableReferenceExpression variableReference = assignExpression.Target as IVariableReferenceExpression;
                            if (variableReference != null)
                            {
                                // The outer return object is reused. Its expression is swapped for
                                // the assigned value, it replaces the inner assignment, and it is
                                // then removed from the outer list.
                                returnStatement.Expression = assignExpression.Expression;
                                innerBody.Statements[((ICollection)innerBody.Statements).Count - 1] = returnStatement;
                                block.Statements.RemoveAt(index + 1);
                            }
                        }
                    }
                }

                // Walks backward so that removing a statement does not shift entries that are
                // still unvisited. A return directly after another return can never run, so
                // "return a; return b; return c;" shrinks to "return a;".
                for (int returnIndex = ((ICollection)block.Statements).Count - 1; returnIndex >= 1; returnIndex--)
                {
                    IMethodReturnStatement currentReturn = block.Statements[returnIndex] as IMethodReturnStatement;
                    IMethodReturnStatement previousReturn = PatternMatcher.GetStatementAt(block, returnIndex - 1) as IMethodReturnStatement;
                    if (currentReturn != null && previousReturn != null)
                    {
                        block.Statements.RemoveAt(returnIndex);
                    }
                }

                // A goto whose label marks "return v" or "return arg" is replaced by its own copy
                // of that return. The goto then exits directly instead of jumping.
                for (int gotoIndex = 0; gotoIndex < ((ICollection)block.Statements).Count; gotoIndex++)
                {
                    IGotoStatement gotoStatement = block.Statements[gotoIndex] as IGotoStatement;
                    if (gotoStatement != null)
                    {
                        ILabeledStatement labeledStatement = PatternMatcher.FindLabeledStatement(gotoStatement, body);
                        if (labeledStatement != null)
                        {
                            IMethodReturnStatement targetReturn = labeledStatement.Statement as IMethodReturnStatement;
                            if (targetReturn != null)
                            {
                                IVariableReferenceExpression returnedVariable = targetReturn.Expression as IVariableReferenceExpression;
                                if (returnedVariable != null)
                                {
                                    IMethodReturnStatement variableReturn = new Reflector.CodeModel.Memory.MethodReturnStatement();
                                    // ModelCopier gives the new return its own copy of the
                                    // expression, so the two returns do not share one expression
                                    // node.
                                    variableReturn.Expression = new CodeModelCopying.ModelCopier().TransformExpression(targetReturn.Expression);
                                    variableReturn.IlOffset = targetReturn.IlOffset;
                                    block.Statements[gotoIndex] = variableReturn;
                                }
                                IArgumentReferenceExpression returnedArgument = targetReturn.Expression as IArgumentReferenceExpression;
                                if (returnedArgument != null)
                                {
                                    IMethodReturnStatement argumentReturn = new Reflector.CodeModel.Memory.MethodReturnStatement();
                                    argumentReturn.Expression = new CodeModelCopying.ModelCopier().TransformExpression(targetReturn.Expression);
                                    argumentReturn.IlOffset = targetReturn.IlOffset;
                                    block.Statements[gotoIndex] = argumentReturn;
                                }
                            }
                        }
                    }
                }

                // Handles a try statement followed by "return v" where the try body, the finally
                // block and every catch end by assigning v. Each of these branches then returns
                // the value itself, and the outer return is dropped. For example, "try { v = A();
                // } catch { v = B(); } return v;" becomes "try { return A(); } catch { return B();
                // }".
                for (int tryIndex = 0; tryIndex < ((ICollection)block.Statements).Count - 1; tryIndex++)
                {
                    ITryCatchFinallyStatement tryStatement = block.Statements[tryIndex] as ITryCatchFinallyStatement;
                    IMethodReturnStatement followingReturn = block.Statements[tryIndex + 1] as IMethodReturnStatement;
                    if (tryStatement != null && followingReturn != null && followingReturn.Expression != null)
                    {
                        IVariableReferenceExpression returnVariable = followingReturn.Expression as IVariableReferenceExpression;
                        // Applies the try and finally checks first; the catch clauses are checked
                        // one by one below.
                        if (returnVariable != null && EndsWithAssignmentTo(tryStatement.Try, returnVariable) && EndsWithAssignmentTo(tryStatement.Finally, returnVariable) && EndsWithAssignmentTo(tryStatement.Finally, returnVariable))
                        {
                            bool allCatchesAssign = true;
                            foreach (ICatchClause catchClause in tryStatement.CatchClauses)
                            {
                                // A single catch whose body is empty or does not end with the
                                // assignment stops the fold. A try with no catch clauses leaves
                                // the flag true.
                                if (((ICollection)catchClause.Body.Statements).Count == 0 || !EndsWithAssignmentTo(catchClause.Body, returnVariable))
                                {
                                    allCatchesAssign = false;
                                    break;
                                }
                            }
                            if (allCatchesAssign)
                            {
                                ConvertAssignmentToReturn(tryStatement.Try);
                                ConvertAssignmentToReturn(tryStatement.Fault);
                                ConvertAssignmentToReturn(tryStatement.Finally);
                                foreach (ICatchClause handler in tryStatement.CatchClauses)
                                {
                                    ConvertAssignmentToReturn(handler.Body);
                                }
                                // Once every branch returns, the return that followed the try
                                // statement is removed.
                                block.Statements.RemoveAt(tryIndex + 1);
                            }
                        }
                    }
                }

                // Repeats until a full sweep leaves the count unchanged. Each fold breaks out of
                // the sweep because the indexes have shifted. Starting from 0 forces at least one
                // sweep, except on an empty block, where the count is already 0.
                int previousCount = 0;
                while (previousCount != ((ICollection)block.Statements).Count)
                {
                    previousCount = ((ICollection)block.Statements).Count;
                    for (int statementIndex = ((ICollection)block.Statements).Count - 1; statementIndex >= 1; statementIndex--)
                    {
                        IMethodReturnStatement trailingReturn = block.Statements[statementIndex] as IMethodReturnStatement;
                        if (trailingReturn != null)
                        {
                            // Folds "v = e; return v;" and "T v = e; return v;" into "return e;".
                            // The return object takes the assignment's slot, and its old slot is
                            // then removed.
                            IAssignExpression precedingAssign = PatternMatcher.GetAssignExpression(PatternMatcher.GetStatementAt(block, statementIndex - 1));
                            if (precedingAssign != null && trailingReturn.Expression != null)
                            {
                                if (precedingAssign.Target is IVariableReferenceExpression || precedingAssign.Target is IVariableDeclarationExpression)
                                {
                                    if (trailingReturn.Expression.Equals((object)precedingAssign.Target))
                                    {
                                        trailingReturn.Expression = precedingAssign.Expression;
                                        PatternMatcher.ReplaceStatement(block, statementIndex - 1, (IStatement)trailingReturn);
                                        block.Statements.RemoveAt(statementIndex);
                                        break;
                                    }
                                }
                            }
                            // A return directly after a throw can never run, so it is removed.
                            // This check runs only when the assignment fold above did not break
                            // out first.
                            IThrowExceptionStatement precedingThrow = PatternMatcher.GetStatementAt(block, statementIndex - 1) as IThrowExceptionStatement;
                            if (precedingThrow != null)
                            {
                                block.Statements.RemoveAt(statementIndex);
                                break;
                            }
                        }
                    }
                }

                // Folds "if (c) return x; return false;" into "return c && x;". The condition must
                // have exactly one then-statement and an empty else branch.
                if (((ICollection)block.Statements).Count > 1)
                {
                    IMethodReturnStatement lastReturn = PatternMatcher.GetLastStatement(block) as IMethodReturnStatement;
                    IConditionStatement conditionStatement = block.Statements[((ICollection)block.Statements).Count - 2] as IConditionStatement;
                    if (lastReturn != null && PatternMatcher.IsLiteralValue((IExpression)lastReturn.Expression, (object)false) && conditionStatement != null && ((ICollection)conditionStatement.Then.Statements).Count == 1 && ((ICollection)conditionStatement.Else.Statements).Count == 0)
                    {
                        IMethodReturnStatement thenReturn = conditionStatement.Then.Statements[0] as IMethodReturnStatement;
                        if (thenReturn != null && thenReturn.Expression != null)
                        {
                            IType thenType = PatternMatcher.InferExpressionType(thenReturn.Expression, GetDeclaringType());
                            // The fold applies only when the inferred type of x matches the type
                            // name built from these two string-table entries.
                            if (PatternMatcher.MatchTypeName((IType)thenType, Resources2.StringTable.GetString(16598), Resources2.StringTable.GetString(23313)))
                            {
                                // The final return is reused and now holds "c && x", and the
                                // condition statement just before it is removed.
                                lastReturn.Expression = PatternMatcher.CreateBinaryExpression(BinaryOperator.BooleanAnd, conditionStatement.Condition, thenReturn.Expression);
                                block.Statements.RemoveAt(((ICollection)block.Statements).Count - 2);
                            }
                        }
                    }
                }
                // Runs after the && fold and folds "if (c) return true; return y;" into "return c
                // || y;". The same one-statement then-branch and empty else are required.
                if (((ICollection)block.Statements).Count > 1)
                {
                    IMethodReturnStatement finalReturn = block.Statements[((ICollection)block.Statements).Count - 1] as IMethodReturnStatement;
                    IConditionStatement finalCondition = block.Statements[((ICollection)block.Statements).Count - 2] as IConditionStatement;
                    if (finalReturn != null && finalReturn.Expression != null && finalCondition != null && ((ICollection)finalCondition.Then.Statements).Count == 1 && ((ICollection)finalCondition.Else.Statements).Count == 0)
                    {
                        IMethodReturnStatement trueReturn = finalCondition.Then.Statements[0] as IMethodReturnStatement;
                        if (trueReturn != null && PatternMatcher.IsLiteralValue((IExpression)trueReturn.Expression, (object)true))
                        {
                            finalReturn.Expression = PatternMatcher.CreateBinaryExpression(BinaryOperator.BooleanOr, finalCondition.Condition, finalReturn.Expression);
                            block.Statements.RemoveAt(((ICollection)block.Statements).Count - 2);
                        }
                    }
                }
                // The base transformer takes the rewritten block, so nested statements are handled
                // after this block's own rewrites.
                return base.TransformBlockStatement(block);
            }
        }

        /// <summary>
        /// Inlines temporaries whose value is read only in the next statement and applies several
        /// other local rewrites. The rewrites run in order on the same block, and each one rechecks
        /// the statement count after removing or inserting.
        /// </summary>
        private sealed class StatementInliningPass : ControlFlowSimplifier.RewriterBase
        {
            /// <summary>
            /// The variable, assigned just before the statement, is read there once and nowhere
            /// else in the method.
            /// </summary>
            private bool CanInline(IVariableReferenceExpression variable, IStatement statement)
            {
                // Two usage counts are taken: one over the whole method and one over the single
                // statement. For "t = F(); G(t);", the method-wide count of 2 covers the
                // assignment and the one read, and the statement count of 1 places that read in
                // G(t). Either count differing blocks the inline.
                IVariableDeclaration declaration = variable.Variable.Resolve();
                ControlFlowSimplifier.UsageCounter methodCounter = new ControlFlowSimplifier.UsageCounter();
                methodCounter.VisitMethodDeclaration(GetCurrentMethod());
                ControlFlowSimplifier.UsageCounter statementCounter = new ControlFlowSimplifier.UsageCounter();
                statementCounter.VisitStatement(statement);
                return methodCounter.GetUseCount(declaration) == 2 && statementCounter.GetUseCount(declaration) == 1;
            }

            /// <summary>
            /// 1 when the variable is the object the method is called on, 2 when it is the first
            /// argument, and 0 for any other place.
            /// </summary>
            private static int GetUsagePosition(IVariableReferenceExpression variable, IMethodInvokeExpression invoke)
            {
                // The call target is checked before the arguments, so "t.M(t)" reports 1. For
                // example, "M(t, x)" gives 2, and "M(x, t)" gives 0.
                IMethodReferenceExpression method = invoke.Method as IMethodReferenceExpression;
                if (method != null && variable.Equals(method.Target))
                {
                    return 1;
                }
                if (invoke.Arguments.Count > 0 && variable.Equals(invoke.Arguments[0]))
                {
                    return 2;
                }
                return 0;
            }

            /// <summary>
            /// Puts the value in place of the variable inside the argument; false when the argument
            /// does not hold the variable below its top.
            /// </summary>
            private static bool ReplaceInArgument(IExpression argument, IVariableReferenceExpression variable, IExpression value)
            {
                // An argument that is the variable itself is not handled here. Only an occurrence
                // nested inside a larger expression, such as "t + 1", is replaced.
                if (variable.Equals(argument))
                {
                    return false;
                }
                IVariableDeclaration declaration = variable.Variable.Resolve();
                ControlFlowSimplifier.UsageCounter counter = new ControlFlowSimplifier.UsageCounter();
                counter.VisitExpression(argument);
                // The variable must appear exactly once in the argument. "t * t" is rejected
                // because inlining would evaluate the value twice.
                if (counter.GetUseCount(declaration) != 1)
                {
                    return false;
                }
                new ExpressionPair(variable, value).TransformExpression(argument);
                return true;
            }

            /// <summary>
            /// The constant that a condition compares the variable with, as in "v == 3".
            /// </summary>
            private static IExpression GetCaseValue(IExpression condition, IVariableReferenceExpression variable)
            {
                // Only "v == constant" or an identity comparison, with the variable on the left,
                // is recognised. "3 == v" returns null.
                IBinaryExpression binary = condition as IBinaryExpression;
                if (binary != null && (binary.Operator == BinaryOperator.ValueEquality || binary.Operator == BinaryOperator.IdentityEquality) && variable.Equals(binary.Left) && PatternMatcher.IsConstantExpression(binary.Right))
                {
                    return binary.Right;
                }
                return null;
            }

            /// <summary>
            /// The constant stored into the variable is never read when the next statement of the
            /// block that refers to the variable assigns it anew without reading it.
            /// </summary>
            internal static bool CanRemoveLiteralAssignment(IBlockStatement block, IVariableDeclaration variable, ILiteralExpression literal)
            {
                // Finds the assignment whose value is this very literal object, compared by
                // reference, and then inspects the first later statement that mentions the
                // variable. "x = 0; y = 1; x = F();" gives true. "x = 0; x = x + 1;" and "x = 0;
                // G(x);" give false.
                bool found = false;
                for (int i = 0; i < block.Statements.Count; i++)
                {
                    IAssignExpression assign = PatternMatcher.GetAssignExpression(PatternMatcher.GetStatementAt(block, i));
                    if (!found)
                    {
                        found = assign != null && assign.Expression == literal;
                        continue;
                    }
                    ControlFlowSimplifier.UsageCounter counter = new ControlFlowSimplifier.UsageCounter();
                    counter.VisitStatement(block.Statements[i]);
                    if (counter.GetUseCount(variable) != 0)
                    {
                        if (assign == null || PatternMatcher.GetAssignedVariable(assign.Target) != variable)
                        {
                            return false;
                        }
                        ControlFlowSimplifier.UsageCounter valueCounter = new ControlFlowSimplifier.UsageCounter();
                        valueCounter.VisitExpression(assign.Expression);
                        // The overwriting statement must not read the variable in its value. It
                        // also must not be a labeled statement.
                        return valueCounter.GetUseCount(variable) == 0 && !(block.Statements[i] is ILabeledStatement);
                    }
                }
                // If the literal assignment is never found, or no later statement mentions the
                // variable, the result is false and the store is kept.
                return false;
            }

            /// <summary>
            /// Runs seven rewrite loops in a fixed order over the block's list. BlockOptimizer then
            /// runs only if the first loop changed anything.
            /// </summary>
            public override IStatement TransformBlockStatement(IBlockStatement block)
            {
                IMethodDeclaration method = (IMethodDeclaration)GetCurrentMethod();
                // Set only by the first loop's inlines, and it decides whether BlockOptimizer runs
                // at the end.
                bool changed = false;

                // Pairs each "t = e;" with the statement right after it. That statement is either
                // a return of an object creation or a call, optionally with its result assigned.
                for (int index = 0; index < ((ICollection)block.Statements).Count - 1; index++)
                {
                    IAssignExpression assign = PatternMatcher.GetAssignExpression(block.Statements[index]);
                    if (assign != null)
                    {
                        IVariableReferenceExpression variable = assign.Target as IVariableReferenceExpression;
                        if (variable != null)
                        {
                            IMethodReturnStatement returnStatement = block.Statements[index + 1] as IMethodReturnStatement;
                            if (returnStatement != null)
                            {
                                IObjectCreateExpression objectCreate = returnStatement.Expression as IObjectCreateExpression;
                                // The first argument equal to t is replaced. For example, "t =
                                // F(); return new C(a, t);" becomes "return new C(a, F());".
                                if (objectCreate != null && CanInline(variable, returnStatement))
                                {
                                    for (int argumentIndex = 0; argumentIndex < ((ICollection)objectCreate.Arguments).Count; argumentIndex++)
                                    {
                                        if (variable.Equals((object)objectCreate.Arguments[argumentIndex]))
                                        {
                                            objectCreate.Arguments[argumentIndex] = assign.Expression;
                                            block.Statements.RemoveAt(index);
                                            changed = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                IExpressionStatement expressionStatement = block.Statements[index + 1] as IExpressionStatement;
                                if (expressionStatement != null)
                                {
                                    IMethodInvokeExpression methodInvoke = expressionStatement.Expression as IMethodInvokeExpression;
                                    // Also covers "r = obj.M(...)". In that case the call is taken
                                    // from the assigned value.
                                    IAssignExpression invokeAssign = expressionStatement.Expression as IAssignExpression;
                                    if (invokeAssign != null)
                                    {
                                        methodInvoke = invokeAssign.Expression as IMethodInvokeExpression;
                                    }
                                    if (methodInvoke != null)
                                    {
                                        IMethodReferenceExpression methodReference = methodInvoke.Method as IMethodReferenceExpression;
                                        if (methodReference != null && !PatternMatcher.IsSpecialMethod(methodReference.Method))
                                        {
                                            IExpression target = methodReference.Target;
                                            // The call target must be a variable, argument, field,
                                            // type, this or base reference. Calls on any other
                                            // target expression are not inlined.
                                            if (target is IVariableReferenceExpression || target is IArgumentReferenceExpression || target is IFieldReferenceExpression || target is ITypeReferenceExpression || target is IThisReferenceExpression || target is IBaseReferenceExpression)
                                            {
                                                if (CanInline(variable, expressionStatement))
                                                {
                                                    int usage = GetUsagePosition(variable, methodInvoke);
                                                    bool isInterfaceCast = false;
                                                    // When t is the call target or the first argument,
                                                    // its declared type is compared with the inferred
                                                    // type of the value. If t's type is a different
                                                    // interface, the inline is skipped. The call was
                                                    // bound through the interface, and the value's own
                                                    // type need not expose that member in the same way.
                                                    if (usage == 1 || usage == 2)
                                                    {
                                                        ITypeReference targetType = PatternMatcher.InferExpressionType(assign.Target, GetDeclaringType()) as ITypeReference;
                                                        IType valueType = (IType)PatternMatcher.InferExpressionType(assign.Expression, GetDeclaringType());
                                                        if (targetType != null && !targetType.Equals((object)valueType))
                                                        {
                                                            ITypeDeclaration targetDeclaration = targetType.Resolve();
                                                            if (targetDeclaration != null && targetDeclaration.Interface)
                                                            {
                                                                isInterfaceCast = true;
                                                            }
                                                        }
                                                    }
                                                    if (!isInterfaceCast)
                                                    {
                                                        switch (usage)
                                                        {
                                                            // "t = e; t.M();" becomes "e.M();". The assignment
                                                            // is removed, and the loop moves on to the next
                                                            // index.
                                                            case 1:
                                                                methodReference.Target = assign.Expression;
                                                                block.Statements.RemoveAt(index);
                                                                changed = true;
                                                                continue;
                                                            // "t = e; M(t, x);" becomes "M(e, x);".
                                                            case 2:
                                                                methodInvoke.Arguments[0] = assign.Expression;
                                                                block.Statements.RemoveAt(index);
                                                                changed = true;
                                                                continue;
                                                            // The variable sits deeper in some argument. The
                                                            // first argument where ReplaceInArgument succeeds
                                                            // takes the value.
                                                            default:
                                                                for (int invokeArgumentIndex = 0; invokeArgumentIndex < ((ICollection)methodInvoke.Arguments).Count; invokeArgumentIndex++)
                                                                {
                                                                    if (ReplaceInArgument(methodInvoke.Arguments[invokeArgumentIndex], variable, assign.Expression))
                                                                    {
                                                                        block.Statements.RemoveAt(index);
                                                                        changed = true;
                                                                        if (index <= 0)
                                                                        {
                                                                            break;
                                                                        }
                                                                        // Steps back by two so that, after the loop's
                                                                        // increment, the statement just before the removed
                                                                        // assignment is paired with the updated call. At
                                                                        // index 0 there is no earlier statement, so no step
                                                                        // back is taken.
                                                                        index = index - 2;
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
                                }
                            }
                        }
                    }
                }

                // Folds "t = e; a[i] = t;" into "a[i] = e;". The store must use one index, a and i
                // must be simple and not t, and VariableUsageChecker must not report t as used.
                for (int arrayIndex = 0; arrayIndex < ((ICollection)block.Statements).Count - 1; arrayIndex++)
                {
                    IAssignExpression firstAssign = PatternMatcher.GetAssignExpression(block.Statements[arrayIndex]);
                    IAssignExpression secondAssign = PatternMatcher.GetAssignExpression(block.Statements[arrayIndex + 1]);
                    if (firstAssign != null && secondAssign != null)
                    {
                        IVariableReferenceExpression tempVariable = firstAssign.Target as IVariableReferenceExpression;
                        if (tempVariable != null && tempVariable.Equals((object)secondAssign.Expression))
                        {
                            IArrayIndexerExpression arrayIndexer = secondAssign.Target as IArrayIndexerExpression;
                            if (arrayIndexer != null && ((ICollection)arrayIndexer.Indices).Count == 1 && IsSimpleExpression(arrayIndexer.Target) && (!(arrayIndexer.Target).Equals((object)tempVariable)) && IsSimpleExpression(arrayIndexer.Indices[0]) && (!(arrayIndexer.Indices[0]).Equals((object)tempVariable)) && (!ControlFlowSimplifier.VariableUsageChecker.IsVariableUsed((IVariableDeclaration)tempVariable.Variable.Resolve(), (IExpression)secondAssign, method)))
                            {
                                secondAssign.Expression = firstAssign.Expression;
                                block.Statements.RemoveAt(arrayIndex);
                                // Steps back after a removal so that the statement now at this
                                // index is paired with its new neighbour.
                                arrayIndex--;
                            }
                        }
                    }
                }

                // Turns "t = s; if (t == K) { ... }" with no else into "switch (s) { case K: ...
                // }". The then-statements are copied into the single case body, and both original
                // statements are replaced by the switch.
                for (int switchIndex = 0; switchIndex < ((ICollection)block.Statements).Count - 1; switchIndex++)
                {
                    IAssignExpression switchAssign = PatternMatcher.GetAssignExpression(block.Statements[switchIndex]);
                    IConditionStatement conditionStatement = block.Statements[switchIndex + 1] as IConditionStatement;
                    if (switchAssign != null && conditionStatement != null && ((ICollection)conditionStatement.Else.Statements).Count == 0)
                    {
                        IVariableReferenceExpression switchTarget = switchAssign.Target as IVariableReferenceExpression;
                        IVariableReferenceExpression switchSource = switchAssign.Expression as IVariableReferenceExpression;
                        if (switchTarget != null && switchSource != null)
                        {
                            IExpression caseValue = GetCaseValue(conditionStatement.Condition, switchTarget);
                            if (caseValue != null && (!ControlFlowSimplifier.VariableUsageChecker.IsVariableUsed((IVariableDeclaration)switchTarget.Variable.Resolve(), conditionStatement.Condition, method)))
                            {
                                IConditionCase conditionCase = new Reflector.CodeModel.Memory.ConditionCase();
                                conditionCase.Condition = caseValue;
                                conditionCase.Body = new Reflector.CodeModel.Memory.BlockStatement();
                                conditionCase.Body.Statements.AddRange((ICollection)conditionStatement.Then.Statements);
                                ISwitchStatement switchStatement = new Reflector.CodeModel.Memory.SwitchStatement();
                                switchStatement.Expression = switchSource;
                                switchStatement.Cases.Add(conditionCase);
                                block.Statements[switchIndex] = switchStatement;
                                block.Statements.RemoveAt(switchIndex + 1);
                            }
                        }
                    }
                }

                // Folds "t = F(); return t.M(...);" into "return F().M(...);" when t appears
                // exactly once in the return.
                for (int callIndex = 0; callIndex < ((ICollection)block.Statements).Count - 1; callIndex++)
                {
                    IAssignExpression callAssign = PatternMatcher.GetAssignExpression(block.Statements[callIndex]);
                    if (callAssign != null)
                    {
                        IVariableReferenceExpression callVariable = callAssign.Target as IVariableReferenceExpression;
                        if (callVariable != null)
                        {
                            IMethodReturnStatement callReturn = block.Statements[callIndex + 1] as IMethodReturnStatement;
                            if (callAssign != null && callReturn != null && callReturn.Expression != null)
                            {
                                IMethodInvokeExpression assignedInvoke = callAssign.Expression as IMethodInvokeExpression;
                                IMethodInvokeExpression returnedInvoke = callReturn.Expression as IMethodInvokeExpression;
                                if (assignedInvoke != null && returnedInvoke != null)
                                {
                                    IMethodReferenceExpression returnedMethod = returnedInvoke.Method as IMethodReferenceExpression;
                                    if (returnedMethod != null && callVariable.Equals((object)returnedMethod.Target))
                                    {
                                        ControlFlowSimplifier.UsageCounter returnUsage = new ControlFlowSimplifier.UsageCounter();
                                        returnUsage.VisitStatement(callReturn);
                                        if (returnUsage.GetUseCount(callVariable.Variable.Resolve()) == 1)
                                        {
                                            // The IL offset of the dropped target is recorded as
                                            // elided on the method reference when it supports
                                            // IElidedOffsetInfo. Negative offsets, such as the -1
                                            // set below, are not recorded.
                                            int ilOffset = returnedMethod.Target.IlOffset;
                                            if (ilOffset >= 0)
                                            {
                                                IElidedOffsetInfo elidedOffsetInfo = returnedMethod as IElidedOffsetInfo;
                                                if (elidedOffsetInfo != null)
                                                {
                                                    elidedOffsetInfo.AddElidedOffset(ilOffset);
                                                }
                                            }
                                            returnedMethod.Target = callAssign.Expression;
                                            block.Statements.RemoveAt(callIndex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Folds "t = e; if (t < x)" into "if (e < x)". Here e must be a simple expression
                // or a property read, and t must be used exactly twice in the method.
                for (int compareIndex = 0; compareIndex < ((ICollection)block.Statements).Count - 1; compareIndex++)
                {
                    IAssignExpression compareAssign = PatternMatcher.GetAssignExpression(block.Statements[compareIndex]);
                    if (compareAssign != null)
                    {
                        IVariableReferenceExpression compareVariable = compareAssign.Target as IVariableReferenceExpression;
                        if (compareVariable != null)
                        {
                            IConditionStatement compareCondition = block.Statements[compareIndex + 1] as IConditionStatement;
                            if (compareCondition != null)
                            {
                                IBinaryExpression comparison = compareCondition.Condition as IBinaryExpression;
                                if (comparison != null && compareVariable.Equals((object)comparison.Left))
                                {
                                    IExpression comparedValue = compareAssign.Expression;
                                    if (IsSimpleExpression(comparedValue) || comparedValue is IPropertyReferenceExpression)
                                    {
                                        ControlFlowSimplifier.UsageCounter compareUsage = new ControlFlowSimplifier.UsageCounter();
                                        compareUsage.VisitMethodDeclaration(method);
                                        if (compareUsage.GetUseCount(compareVariable.Variable.Resolve()) == 2)
                                        {
                                            comparison.Left = comparedValue;
                                            block.Statements.RemoveAt(compareIndex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Splits "if ((v = e) == lit)" into "v = e; if (v == lit)". The assignment is
                // inserted as its own statement, and the comparison's left side becomes a copy of
                // v. Its IL offset is cleared to -1.
                for (int embeddedIndex = 0; embeddedIndex < ((ICollection)block.Statements).Count; embeddedIndex++)
                {
                    IConditionStatement embeddedCondition = block.Statements[embeddedIndex] as IConditionStatement;
                    if (embeddedCondition != null)
                    {
                        IBinaryExpression embeddedComparison = embeddedCondition.Condition as IBinaryExpression;
                        if (embeddedComparison != null)
                        {
                            IAssignExpression embeddedAssign = embeddedComparison.Left as IAssignExpression;
                            ILiteralExpression embeddedLiteral = embeddedComparison.Right as ILiteralExpression;
                            if (embeddedAssign != null && embeddedLiteral != null)
                            {
                                if (embeddedAssign.Target is IVariableReferenceExpression || embeddedAssign.Target is IFieldReferenceExpression)
                                {
                                    IExpressionStatement extractedStatement = new Reflector.CodeModel.Memory.ExpressionStatement();
                                    extractedStatement.Expression = embeddedAssign;
                                    // The insert moves the condition to the next index. When the
                                    // loop reaches it again, its left side is no longer an
                                    // assignment, so it is not split twice.
                                    block.Statements.Insert(embeddedIndex, extractedStatement);
                                    embeddedComparison.Left = new CodeModelCopying.ModelCopier().TransformExpression(embeddedAssign.Target);
                                    embeddedComparison.IlOffset = -1;
                                }
                            }
                        }
                    }
                }

                // Removes "v = literal;" when CanRemoveLiteralAssignment shows that v is
                // overwritten before any read. A plain variable reference needs a method-wide use
                // count of 2, while a declaration form such as "int v = 0;" needs a count of 1.
                for (int literalIndex = 0; literalIndex < ((ICollection)block.Statements).Count; literalIndex++)
                {
                    IExpressionStatement literalStatement = block.Statements[literalIndex] as IExpressionStatement;
                    if (literalStatement != null)
                    {
                        IAssignExpression literalAssign = literalStatement.Expression as IAssignExpression;
                        if (literalAssign != null)
                        {
                            ILiteralExpression literal = literalAssign.Expression as ILiteralExpression;
                            if (literal != null)
                            {
                                IVariableReferenceExpression literalVariable = literalAssign.Target as IVariableReferenceExpression;
                                if (literalVariable != null)
                                {
                                    IVariableDeclaration literalDeclaration = literalVariable.Variable.Resolve();
                                    if (literalDeclaration != null)
                                    {
                                        ControlFlowSimplifier.UsageCounter literalUsage = new ControlFlowSimplifier.UsageCounter();
                                        literalUsage.VisitMethodDeclaration(method);
                                        if (literalUsage.GetUseCount(literalDeclaration) == 2 && CanRemoveLiteralAssignment(block, (IVariableDeclaration)literalDeclaration, literal))
                                        {
                                            block.Statements.RemoveAt(literalIndex);
                                        }
                                    }
                                }
                                IVariableDeclarationExpression declarationExpression = literalAssign.Target as IVariableDeclarationExpression;
                                if (declarationExpression != null)
                                {
                                    IVariableDeclaration declaredVariable = declarationExpression.Variable;
                                    if (declaredVariable != null)
                                    {
                                        ControlFlowSimplifier.UsageCounter declarationUsage = new ControlFlowSimplifier.UsageCounter();
                                        declarationUsage.VisitMethodDeclaration(method);
                                        if (declarationUsage.GetUseCount(declaredVariable) == 1 && CanRemoveLiteralAssignment(block, declaredVariable, literal))
                                        {
                                            block.Statements.RemoveAt(literalIndex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // BlockOptimizer runs only after one of the first loop's inlines. The later loops
                // do not set the flag.
                if (changed)
                {
                    global::BlockOptimizer.Optimize(block);
                }
                // The base transformer takes the block after all seven loops have rewritten it.
                return base.TransformBlockStatement(block);
            }
        }
    }
}
