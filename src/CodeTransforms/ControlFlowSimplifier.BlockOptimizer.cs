/*
 * Rewrites one block's statement list in place through a fixed series of pattern passes that fold
 * conditions, gotos, temporaries and neighbouring switches into fewer and larger switch
 * statements. Each pass walks the list by index and may remove, insert or replace statements as it
 * goes, so every loop re-reads block.Statements.Count on each step instead of caching it. The
 * passes run in a set order, so a later pass sees the shapes an earlier one produced, such as
 * merged case conditions or a switch whose temporary was removed. PatternMatcher supplies the
 * shape tests, and the finished block is handed to base.TransformBlockStatement.
 */
using System.Collections;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace CodeTransforms
{
    internal sealed partial class ControlFlowSimplifier : CodeModelCopying.CodeModelTransformer
    {
        private sealed partial class BlockOptimizer : RewriterBase
        {
            public override IStatement TransformBlockStatement(IBlockStatement block)
            {
                // The current method is needed later by VariableUsageChecker, which looks for uses
                // of a switch temporary outside the switch. The cast throws if the current method
                // is not an IMethodDeclaration.
                var method = (IMethodDeclaration)this.GetCurrentMethod();
                // Pass 1 turns `if (v != lit) { switch (v) {...} } else { ...; goto or return }`
                // into the switch alone, with a new case for lit that holds the else body. When v
                // equals lit the original code takes the else branch, so that body belongs to a
                // case for lit.
                for (var i = 0; i < block.Statements.Count; i += 1)
                {
                    // The raw list entry is tested here, so a condition wrapped in a label is not
                    // matched by this pass.
                    var statement = block.Statements[i] as IConditionStatement;
                    if (statement != null && statement.Then.Statements.Count == 1 && statement.Else.Statements.Count > 0)
                    {
                        var expression = statement.Condition as IBinaryExpression;
                        if (expression != null && expression.Operator == BinaryOperator.ValueInequality)
                        {
                            var variableReference = expression.Left as IVariableReferenceExpression;
                            var literalExpression = expression.Right as ILiteralExpression;
                            if (variableReference != null && literalExpression != null)
                            {
                                // The else body must end in a goto or a statement that always
                                // returns, so the new case body cannot fall through into the next
                                // case.
                                var statementF = PatternMatcher.GetStatementAt(statement.Else, statement.Else.Statements.Count - 1);
                                if (statementF is IGotoStatement || PatternMatcher.AlwaysReturns(statementF))
                                {
                                    var switchStatement = statement.Then.Statements[0] as ISwitchStatement;
                                    // The switch must test the same variable as the condition, and
                                    // must not already have a case for lit, or the new case would
                                    // duplicate a label.
                                    if (switchStatement != null && variableReference.Equals(switchStatement.Expression) && !PatternMatcher.ContainsCaseFor(switchStatement, literalExpression))
                                    {
                                        var conditionCase = new ConditionCase();
                                        conditionCase.Condition = literalExpression;
                                        conditionCase.Body = new BlockStatement();
                                        // The else statements are moved into the case and then
                                        // cleared from the else block, so no statement belongs to
                                        // both places.
                                        conditionCase.Body.Statements.AddRange(statement.Else.Statements);
                                        statement.Else.Statements.Clear();
                                        // Inserting at index 0 puts the new case first. Case
                                        // labels are distinct constants, so their order does not
                                        // change which case runs.
                                        switchStatement.Cases.Insert(0, conditionCase);
                                        // The switch replaces the whole condition statement, and
                                        // the condition and its emptied else are dropped.
                                        block.Statements[i] = switchStatement;
                                    }
                                }
                            }
                        }
                    }
                }
                // Pass 2 merges, inside each switch, any two condition cases whose bodies are one
                // goto to the same label. For example `case 1: goto L; case 4: goto L;` becomes
                // one case with the condition `1 || 4`.
                for (var j = 0; j < block.Statements.Count; j += 1)
                {
                    var statement2 = PatternMatcher.GetStatementAt(block, j) as ISwitchStatement;
                    if (statement2 != null)
                    {
                        for (var k = 0; k < statement2.Cases.Count; k += 1)
                        {
                            for (var l = k + 1; l < statement2.Cases.Count; l += 1)
                            {
                                // The cases are read again on each inner step because a merge
                                // removes a case and shifts the later ones down.
                                var conditionCase2 = statement2.Cases[k] as IConditionCase;
                                var conditionCase3 = statement2.Cases[l] as IConditionCase;
                                if (conditionCase2 != null && conditionCase2.Body.Statements.Count == 1 && conditionCase3 != null && conditionCase3.Body.Statements.Count == 1)
                                {
                                    var gotoStatement = conditionCase2.Body.Statements[0] as IGotoStatement;
                                    var gotoStatement2 = conditionCase3.Body.Statements[0] as IGotoStatement;
                                    if (gotoStatement != null && gotoStatement2 != null && gotoStatement.Name == gotoStatement2.Name)
                                    {
                                        var binaryExpression = new BinaryExpression();
                                        binaryExpression.Operator = BinaryOperator.BooleanOr;
                                        binaryExpression.Left = conditionCase2.Condition;
                                        binaryExpression.Right = conditionCase3.Condition;
                                        binaryExpression.IlOffset = -2;
                                        // Case k keeps its body and takes the OR. Further matches
                                        // nest on the left, so three matching cases 1, 4 and 7 end
                                        // as `(1 || 4) || 7`.
                                        conditionCase2.Condition = binaryExpression;
                                        statement2.Cases.RemoveAt(l);
                                        // Stepping back after the removal makes the case that
                                        // moved into slot l get compared with case k too.
                                        l--;
                                    }
                                }
                            }
                        }
                    }
                }
                // Pass 3 gives RewriteSwitchGotos the body of each fixed statement that is
                // directly followed by a labeled statement, together with that label. The bound
                // stops one short because m + 1 is read.
                for (var m = 0; m < block.Statements.Count - 1; m += 1)
                {
                    var statement3 = block.Statements[m + 1] as ILabeledStatement;
                    if (statement3 != null)
                    {
                        var fixedStatement = PatternMatcher.GetStatementAt(block, m) as IFixedStatement;
                        if (fixedStatement != null)
                        {
                            RewriteSwitchGotos(fixedStatement.Body, statement3);
                        }
                    }
                }
                // The whole block then goes through RewriteSwitchGotos with no label.
                RewriteSwitchGotos(block, null);
                // Pass 4 removes a constant subtraction from a switch expression. `switch (x - 3)`
                // with cases 0 and 2 must become `switch (x)` with cases 3 and 5 to keep the same
                // behaviour, so each case condition is offset by the subtracted int literal.
                for (var n = 0; n < block.Statements.Count; n += 1)
                {
                    var statement4 = PatternMatcher.GetStatementAt(block, n) as ISwitchStatement;
                    if (statement4 != null)
                    {
                        var binaryExpression2 = statement4.Expression as IBinaryExpression;
                        if (binaryExpression2 != null && binaryExpression2.Operator == BinaryOperator.Subtract)
                        {
                            var literalExpression2 = binaryExpression2.Right as ILiteralExpression;
                            if (literalExpression2 != null && literalExpression2.Value is int)
                            {
                                // This is an all-or-nothing check. If any condition case fails
                                // IsIntCondition, no case is changed and the expression stays as
                                // it is, so a switch never mixes offset and unshifted values.
                                var flag = true;
                                for (var num = 0; num < statement4.Cases.Count; num++)
                                {
                                    if (statement4.Cases[num] is IConditionCase conditionCase4 && !IsIntCondition(conditionCase4.Condition))
                                    {
                                        flag = false;
                                        break;
                                    }
                                }
                                if (flag)
                                {
                                    for (var num2 = 0; num2 < statement4.Cases.Count; num2++)
                                    {
                                        // Cases that are not condition cases, such as a default
                                        // case, have no value to offset and are skipped.
                                        if (statement4.Cases[num2] is IConditionCase conditionCase5)
                                        {
                                            OffsetLiteralValues(conditionCase5.Condition, (int)literalExpression2.Value);
                                        }
                                    }
                                    statement4.Expression = binaryExpression2.Left;
                                }
                            }
                        }
                    }
                }
                // Pass 5 inlines a temporary: `t = e; switch (t)` becomes `switch (e)`, and `t =
                // e; switch (!t)` becomes `switch (!e)`. The assignment statement is then removed.
                for (var num3 = 0; num3 < block.Statements.Count - 1; num3++)
                {
                    var assignment = PatternMatcher.GetAssignExpression(PatternMatcher.GetStatementAt(block, num3));
                    if (assignment != null)
                    {
                        var statement5 = block.Statements[num3 + 1] as ISwitchStatement;
                        if (statement5 != null)
                        {
                            if (statement5.Expression.Equals(assignment.Target))
                            {
                                if (statement5.Expression is IVariableReferenceExpression variableReferenceExpression)
                                {
                                    var usageCounter = new UsageCounter();
                                    usageCounter.VisitStatement(statement5);
                                    // A use count of 1 inside the switch means the switch
                                    // expression is the only read, since any read in a case body
                                    // would raise the count. IsUsedElsewhere also rules out reads
                                    // anywhere else in the method, so dropping the assignment
                                    // loses no value that is read later.
                                    if (usageCounter.GetUseCount(variableReferenceExpression.Variable.Resolve()) == 1 && !VariableUsageChecker.IsUsedElsewhere(variableReferenceExpression.Variable.Resolve(), statement5, method))
                                    {
                                        statement5.Expression = assignment.Expression;
                                        // If the assignment carried a label, the label is kept and
                                        // made to wrap the switch, and the switch's own slot is
                                        // removed. Otherwise the assignment's slot is removed and
                                        // the switch moves up into index num3.
                                        if (block.Statements[num3] is ILabeledStatement labeledStatement)
                                        {
                                            labeledStatement.Statement = statement5;
                                            block.Statements.RemoveAt(num3 + 1);
                                        }
                                        else
                                        {
                                            block.Statements.RemoveAt(num3);
                                        }
                                    }
                                }
                            }
                            // This second check tests the expression as it stands after the check
                            // above, and it only matches a logical NOT applied directly to a
                            // variable.
                            if (statement5.Expression is IUnaryExpression unaryExpression && unaryExpression.Operator == UnaryOperator.BooleanNot && unaryExpression.Expression is IVariableReferenceExpression variableReferenceExpression2)
                            {
                                var usageCounter2 = new UsageCounter();
                                usageCounter2.VisitStatement(statement5);
                                if (usageCounter2.GetUseCount(variableReferenceExpression2.Variable.Resolve()) == 1 && !VariableUsageChecker.IsUsedElsewhere(variableReferenceExpression2.Variable.Resolve(), statement5, method))
                                {
                                    // Only the operand of the NOT is replaced, so the switch still
                                    // negates the inlined expression.
                                    unaryExpression.Expression = assignment.Expression;
                                    if (block.Statements[num3] is ILabeledStatement labeledStatement2)
                                    {
                                        labeledStatement2.Statement = statement5;
                                        block.Statements.RemoveAt(num3 + 1);
                                    }
                                    else
                                    {
                                        block.Statements.RemoveAt(num3);
                                    }
                                }
                            }
                        }
                    }
                }
                // Pass 6 matches two null-check gotos followed by a switch: `if ((t = e) == null)
                // goto L; if (<lookup> == null) goto L; switch (...)`. The bound num4 < Count - 3
                // means at least one statement must follow the switch.
                for (var num4 = 0; num4 < block.Statements.Count - 3; num4++)
                {
                    if (PatternMatcher.GetStatementAt(block, num4) is IConditionStatement left)
                    {
                        if (block.Statements[num4 + 1] is IConditionStatement right)
                        {
                            // Both conditions must have exactly one statement in Then and an empty
                            // Else. Both of those statements must be gotos to the same label,
                            // checked next.
                            if (block.Statements[num4 + 2] is ISwitchStatement littleSwitchStatement2 && left.Then.Statements.Count == 1 && right.Then.Statements.Count == 1 && left.Else.Statements.Count == 0 && right.Else.Statements.Count == 0)
                            {
                                var gotoStatement3 = left.Then.Statements[0] as IGotoStatement;
                                var gotoStatement4 = right.Then.Statements[0] as IGotoStatement;
                                if (gotoStatement3 != null && gotoStatement4 != null && gotoStatement3.Name == gotoStatement4.Name)
                                {
                                    var binaryExpression3 = left.Condition as IBinaryExpression;
                                    var binaryExpression4 = right.Condition as IBinaryExpression;
                                    if (binaryExpression3 != null && binaryExpression3.Operator == BinaryOperator.IdentityEquality && binaryExpression4 != null && binaryExpression4.Operator == BinaryOperator.IdentityEquality)
                                    {
                                        var right2 = binaryExpression3.Right as ILiteralExpression;
                                        var literalExpression3 = binaryExpression4.Right as ILiteralExpression;
                                        // Both comparisons must be identity comparisons against a
                                        // null literal.
                                        if (right2 != null && right2.Value == null && literalExpression3 != null && literalExpression3.Value == null)
                                        {
                                            IExpression expression2 = null;
                                            IExpression expression3 = null;
                                            // When the first check assigns inside the comparison,
                                            // the assigned target is what the lookup must refer
                                            // to, and the assigned value becomes the new switch
                                            // expression. Otherwise the compared expression serves
                                            // as both.
                                            if (binaryExpression3.Left is IAssignExpression assignExpression)
                                            {
                                                expression2 = assignExpression.Target;
                                                expression3 = assignExpression.Expression;
                                            }
                                            else if (binaryExpression3.Operator == BinaryOperator.IdentityEquality)
                                            {
                                                expression2 = binaryExpression3.Left;
                                                expression3 = binaryExpression3.Left;
                                            }
                                            if (expression2 != null && expression3 != null)
                                            {
                                                IExpression expression4 = littleSwitchStatement2.Expression;
                                                var castExpression = expression4 as ICastExpression;
                                                // A cast whose target type matches the two names
                                                // read from the string table is stripped, so the
                                                // lookup is matched against the value inside the
                                                // cast.
                                                if (castExpression != null && PatternMatcher.MatchTypeName(castExpression.TargetType, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23362)))
                                                {
                                                    expression4 = castExpression.Expression;
                                                }
                                                // FindTableField links the second null check, the
                                                // first check's expression and the switch expression
                                                // to one field reference. A null result means the
                                                // pattern does not apply.
                                                var fieldReferenceExpression = FindTableField(binaryExpression4.Left, expression2, expression4);
                                                if (fieldReferenceExpression != null)
                                                {
                                                    // fieldTargets is keyed by field, and its entry maps
                                                    // expressions for SubstituteExpression. A missing
                                                    // entry leaves the statements unchanged.
                                                    var transformationMap = (IDictionary)this.fieldTargets[fieldReferenceExpression.Field];
                                                    if (transformationMap != null)
                                                    {
                                                        foreach (ISwitchCase switchCase in littleSwitchStatement2.Cases)
                                                        {
                                                            if (switchCase is IConditionCase conditionCase6)
                                                            {
                                                                // Every condition case is rewritten through the map,
                                                                // so the cases now test values of the original
                                                                // expression instead of the looked-up result.
                                                                conditionCase6.Condition = SubstituteExpression(conditionCase6.Condition, transformationMap);
                                                            }
                                                        }
                                                        littleSwitchStatement2.Expression = expression3;
                                                        // The first RemoveAt drops the second null check.
                                                        // The switch then moves into num4 + 1, and the
                                                        // second RemoveAt takes it out of the list; the
                                                        // switch is still held in littleSwitchStatement2.
                                                        block.Statements.RemoveAt(num4 + 1);
                                                        block.Statements.RemoveAt(num4 + 1);
                                                        // The first null check is replaced by the switch. If
                                                        // it carried a label, the label now wraps the switch
                                                        // so gotos to it still land.
                                                        if (block.Statements[num4] is ILabeledStatement labeledStatement3)
                                                        {
                                                            labeledStatement3.Statement = littleSwitchStatement2;
                                                        }
                                                        else
                                                        {
                                                            block.Statements[num4] = littleSwitchStatement2;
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
                // Pass 7 handles `if (cond) { switch (x) {...} ... }` with no else, directly
                // followed by a label L. CollectAndTerms pulls terms from cond with respect to the
                // switch expression, and an empty result leaves the statement alone.
                for (var num5 = 0; num5 < block.Statements.Count - 1; num5++)
                {
                    if (block.Statements[num5] is IConditionStatement conditionStatement)
                    {
                        if (conditionStatement.Then.Statements.Count > 0 && conditionStatement.Else.Statements.Count == 0)
                        {
                            if (block.Statements[num5 + 1] is ILabeledStatement labeledStatement4)
                            {
                                if (conditionStatement.Then.Statements[0] is ISwitchStatement switchStatement2)
                                {
                                    ICollection list = CollectAndTerms(conditionStatement.Condition, switchStatement2.Expression);
                                    if (list.Count != 0)
                                    {
                                        for (var num6 = 0; num6 < switchStatement2.Cases.Count; num6++)
                                        {
                                            // Only a condition case whose body is a single goto to
                                            // the label that follows the if qualifies. The first
                                            // such case gets the terms, and the break below stops
                                            // the search.
                                            if (switchStatement2.Cases[num6] is IConditionCase conditionCase7 && conditionCase7.Body.Statements.Count == 1)
                                            {
                                                var gotoStatement5 = conditionCase7.Body.Statements[0] as IGotoStatement;
                                                if (gotoStatement5 != null && gotoStatement5.Name == labeledStatement4.Name)
                                                {
                                                    foreach (var obj in list)
                                                    {
                                                        var expression5 = (IExpression)obj;
                                                        var binaryExpression5 = new BinaryExpression();
                                                        binaryExpression5.Operator = BinaryOperator.BooleanOr;
                                                        binaryExpression5.Left = conditionCase7.Condition;
                                                        binaryExpression5.Right = expression5;
                                                        binaryExpression5.IlOffset = -2;
                                                        // Each term is ORed onto the case in turn, so terms
                                                        // t1 and t2 on a case for c give `(c || t1) || t2`.
                                                        conditionCase7.Condition = binaryExpression5;
                                                    }
                                                    // The if is unwrapped: it is removed, and its Then
                                                    // statements are inserted at its old index. Going
                                                    // from last to first keeps their original order.
                                                    block.Statements.RemoveAt(num5);
                                                    for (var num7 = conditionStatement.Then.Statements.Count - 1; num7 >= 0; num7--)
                                                    {
                                                        block.Statements.Insert(num5, conditionStatement.Then.Statements[num7]);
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
                // Pass 8 matches a switch on a variable with no default case, then `if (cond on
                // that variable) { ...; terminal }` with no else, then a label L. It becomes `if
                // (!cond) goto L;` followed by the old body, which sits just before L.
                for (var num8 = 0; num8 < block.Statements.Count - 2; num8++)
                {
                    if (block.Statements[num8] is ISwitchStatement switchStatement3)
                    {
                        if (!PatternMatcher.HasDefaultCase(switchStatement3))
                        {
                            if (block.Statements[num8 + 1] is IConditionStatement conditionStatement2)
                            {
                                if (conditionStatement2.Then.Statements.Count > 0 && conditionStatement2.Else.Statements.Count == 0)
                                {
                                    if (block.Statements[num8 + 2] is ILabeledStatement targetLabel)
                                    {
                                        var variableReferenceExpression3 = switchStatement3.Expression as IVariableReferenceExpression;
                                        var last = conditionStatement2.Then.Statements[conditionStatement2.Then.Statements.Count - 1];
                                        // The Then body's last statement must satisfy
                                        // IsTerminalStatement.
                                        if (variableReferenceExpression3 != null && PatternMatcher.IsTerminalStatement(last))
                                        {
                                            var variableReferenceExpression4 = PatternMatcher.GetComparedVariable(conditionStatement2.Condition, true);
                                            if (variableReferenceExpression4 != null && variableReferenceExpression3.Equals(variableReferenceExpression4))
                                            {
                                                // The compared variable's type is inferred from the
                                                // declaring type. Only primitive simple types and
                                                // struct types qualify.
                                                var typeReferenceDereference = PatternMatcher.InferExpressionType(variableReferenceExpression4, this.GetDeclaringType());
                                                if (PatternMatcher.IsPrimitiveSimpleType(typeReferenceDereference) || PatternMatcher.IsStructType(typeReferenceDereference))
                                                {
                                                    // NegateCondition returns null when it cannot negate
                                                    // the condition, and the pass then leaves these
                                                    // statements as they are.
                                                    var expression6 = PatternMatcher.NegateCondition(conditionStatement2.Condition);
                                                    if (expression6 != null)
                                                    {
                                                        conditionStatement2.Condition = expression6;
                                                        for (var num9 = conditionStatement2.Then.Statements.Count - 1; num9 >= 0; num9--)
                                                        {
                                                            // Inserting at num8 + 2, from last to first, places
                                                            // the moved body between the if and the label in its
                                                            // original order.
                                                            block.Statements.Insert(num8 + 2, conditionStatement2.Then.Statements[num9]);
                                                        }
                                                        conditionStatement2.Then.Statements.Clear();
                                                        var gotoStatement6 = new GotoStatement();
                                                        gotoStatement6.Name = targetLabel.Name;
                                                        gotoStatement6.IlOffset = -2;
                                                        conditionStatement2.Then.Statements.Add(gotoStatement6);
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
                // Pass 9 absorbs into a switch every `if (x == const) { ...; terminal }` that
                // directly follows it, turning each one into a new case until one fails to match.
                // After each absorption the next candidate moves up to num10 + 1, so the while
                // loop keeps reading that same index.
                for (var num10 = 0; num10 < block.Statements.Count - 1; num10++)
                {
                    var littleSwitch = PatternMatcher.GetStatementAt(block, num10) as ISwitchStatement;
                    if (littleSwitch != null)
                    {
                        while (num10 < block.Statements.Count - 1)
                        {
                            var conditionStatement3 = block.Statements[num10 + 1] as IConditionStatement;
                            // The loop stops at the first statement that is not a condition with a
                            // non-empty Then and an empty Else, or whose Then does not end in a
                            // terminal statement. A terminal last statement keeps the new case
                            // body from falling through.
                            if (conditionStatement3 == null || conditionStatement3.Then.Statements.Count <= 0 || conditionStatement3.Else.Statements.Count != 0 || !PatternMatcher.IsTerminalStatement(conditionStatement3.Then.Statements[conditionStatement3.Then.Statements.Count - 1]))
                            {
                                break;
                            }
                            var binaryExpression6 = conditionStatement3.Condition as IBinaryExpression;
                            // It also stops when the comparison is not on the switch expression
                            // against a constant, when the switch already has a case for that
                            // constant, or when the switch has a default. With a default, an
                            // unlisted value goes to the default and never reaches the if, so
                            // making it a case would change behaviour.
                            if (binaryExpression6 == null || (binaryExpression6.Operator != BinaryOperator.IdentityEquality && binaryExpression6.Operator != BinaryOperator.ValueEquality) || !littleSwitch.Expression.Equals(binaryExpression6.Left) || !PatternMatcher.IsConstantExpression(binaryExpression6.Right) || PatternMatcher.ContainsCaseFor(littleSwitch, binaryExpression6.Right) || PatternMatcher.HasDefaultCase(littleSwitch))
                            {
                                break;
                            }
                            var conditionCase8 = new ConditionCase();
                            conditionCase8.Condition = binaryExpression6.Right;
                            conditionCase8.Body = new BlockStatement();
                            conditionCase8.Body.Statements.AddRange(conditionStatement3.Then.Statements);
                            littleSwitch.Cases.Add(conditionCase8);
                            block.Statements.RemoveAt(num10 + 1);
                        }
                    }
                }
                // Pass 10 is the mirror of pass 9: the `if (x == const) { ...; terminal }` comes
                // directly before the switch. The body ends in a terminal statement, so any run
                // that reaches the switch already has x != const. Moving the body into a new case
                // is therefore equivalent when the switch has no default and no case for that
                // constant.
                for (var num11 = 0; num11 < block.Statements.Count - 1; num11++)
                {
                    if (block.Statements[num11 + 1] is ISwitchStatement switchStatement4)
                    {
                        if (PatternMatcher.GetStatementAt(block, num11) is IConditionStatement conditionStatement4)
                        {
                            if (conditionStatement4.Then.Statements.Count > 0 && conditionStatement4.Else.Statements.Count == 0 && PatternMatcher.IsTerminalStatement(conditionStatement4.Then.Statements[conditionStatement4.Then.Statements.Count - 1]))
                            {
                                var binaryExpression7 = conditionStatement4.Condition as IBinaryExpression;
                                if (binaryExpression7 != null)
                                {
                                    if (binaryExpression7.Operator == BinaryOperator.IdentityEquality || binaryExpression7.Operator == BinaryOperator.ValueEquality)
                                    {
                                        if (switchStatement4.Expression.Equals(binaryExpression7.Left) && PatternMatcher.IsConstantExpression(binaryExpression7.Right) && !PatternMatcher.ContainsCaseFor(switchStatement4, binaryExpression7.Right) && !PatternMatcher.HasDefaultCase(switchStatement4))
                                        {
                                            var conditionCase9 = new ConditionCase();
                                            conditionCase9.Condition = binaryExpression7.Right;
                                            conditionCase9.Body = new BlockStatement();
                                            conditionCase9.Body.Statements.AddRange(conditionStatement4.Then.Statements);
                                            switchStatement4.Cases.Add(conditionCase9);
                                            // A label on the if is kept and made to wrap the
                                            // switch, and the switch's own slot is removed.
                                            // Otherwise the if's slot is removed and the switch
                                            // moves up.
                                            if (block.Statements[num11] is ILabeledStatement labeledStatement6)
                                            {
                                                labeledStatement6.Statement = switchStatement4;
                                                block.Statements.RemoveAt(num11 + 1);
                                            }
                                            else
                                            {
                                                block.Statements.RemoveAt(num11);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Pass 11 matches `if (x <= k) { switch (x) {...}; jump }` with no else, followed
                // by another `switch (x)` and then a statement that AreSameJump treats as the same
                // jump as the if's second statement. The bound stops two short because num12 + 2
                // is read.
                for (var num12 = 0; num12 < block.Statements.Count - 2; num12++)
                {
                    if (block.Statements[num12] is IConditionStatement conditionStatement5)
                    {
                        if (conditionStatement5.Then.Statements.Count == 2 && conditionStatement5.Else.Statements.Count == 0)
                        {
                            if (conditionStatement5.Then.Statements[0] is ISwitchStatement switchStatement5 && !PatternMatcher.HasDefaultCase(switchStatement5))
                            {
                                var binaryExpression8 = conditionStatement5.Condition as IBinaryExpression;
                                if (binaryExpression8 != null && binaryExpression8.Operator == BinaryOperator.LessThanOrEqual)
                                {
                                    var variableReferenceExpression5 = binaryExpression8.Left as IVariableReferenceExpression;
                                    if (variableReferenceExpression5 != null && PatternMatcher.IsConstantExpression(binaryExpression8.Right))
                                    {
                                        var typeReferenceDereference2 = PatternMatcher.InferExpressionType(variableReferenceExpression5, this.GetDeclaringType());
                                        // As in pass 8, the variable's inferred type must be a
                                        // primitive simple type or a struct type.
                                        if (PatternMatcher.IsPrimitiveSimpleType(typeReferenceDereference2) || PatternMatcher.IsStructType(typeReferenceDereference2))
                                        {
                                            // CaseValuesOrdered checks the inner switch's cases
                                            // against the bound k, and the inner switch must test
                                            // the same variable as the comparison.
                                            if (CaseValuesOrdered(switchStatement5, binaryExpression8.Right) && variableReferenceExpression5.Equals(switchStatement5.Expression))
                                            {
                                                var nextSwitchStatement = block.Statements[num12 + 1] as ISwitchStatement;
                                                // Neither switch may have a default, and
                                                // CasesOverlap must find no shared cases, so that
                                                // appending cannot create duplicate labels.
                                                if (nextSwitchStatement != null && !CasesOverlap(switchStatement5, nextSwitchStatement) && variableReferenceExpression5.Equals(nextSwitchStatement.Expression) && !PatternMatcher.HasDefaultCase(nextSwitchStatement) && AreSameJump(conditionStatement5.Then.Statements[1], block.Statements[num12 + 2]))
                                                {
                                                    // The inner switch's cases are appended to the next
                                                    // switch and the if is removed. The jump after the
                                                    // next switch then serves both paths. For example,
                                                    // with `case 1` and `case 3` under `x <= 5` and
                                                    // `case 8` after, the result is one switch with
                                                    // cases 8, 1 and 3.
                                                    nextSwitchStatement.Cases.AddRange(switchStatement5.Cases);
                                                    block.Statements.RemoveAt(num12);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Pass 12 turns `if (x <= k) switch (x) {A} else switch (x) {B}` into one switch
                // with cases A followed by B. The rules match pass 11: no defaults, a primitive or
                // struct variable, CaseValuesOrdered on the first switch for k, the same variable
                // in both, and no overlap.
                for (var num13 = 0; num13 < block.Statements.Count; num13++)
                {
                    if (block.Statements[num13] is IConditionStatement conditionStatement6 && conditionStatement6.Then.Statements.Count == 1 && conditionStatement6.Else.Statements.Count == 1)
                    {
                        var firstSwitchStatement = conditionStatement6.Then.Statements[0] as ISwitchStatement;
                        var secondSwitchStatement = conditionStatement6.Else.Statements[0] as ISwitchStatement;
                        if (firstSwitchStatement != null && secondSwitchStatement != null && !PatternMatcher.HasDefaultCase(firstSwitchStatement) && !PatternMatcher.HasDefaultCase(secondSwitchStatement))
                        {
                            var binaryExpression9 = conditionStatement6.Condition as IBinaryExpression;
                            if (binaryExpression9 != null)
                            {
                                if (binaryExpression9.Operator == BinaryOperator.LessThanOrEqual)
                                {
                                    var variableReferenceExpression6 = binaryExpression9.Left as IVariableReferenceExpression;
                                    if (variableReferenceExpression6 != null && PatternMatcher.IsConstantExpression(binaryExpression9.Right))
                                    {
                                        var typeReferenceDereference3 = PatternMatcher.InferExpressionType(variableReferenceExpression6, this.GetDeclaringType());
                                        if (PatternMatcher.IsPrimitiveSimpleType(typeReferenceDereference3) || PatternMatcher.IsStructType(typeReferenceDereference3))
                                        {
                                            if (CaseValuesOrdered(firstSwitchStatement, binaryExpression9.Right) && variableReferenceExpression6.Equals(firstSwitchStatement.Expression) && variableReferenceExpression6.Equals(secondSwitchStatement.Expression) && !CasesOverlap(firstSwitchStatement, secondSwitchStatement))
                                            {
                                                firstSwitchStatement.Cases.AddRange(secondSwitchStatement.Cases);
                                                // The first switch, now holding both case sets,
                                                // replaces the whole if statement at its index.
                                                block.Statements[num13] = firstSwitchStatement;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Pass 13 merges two directly adjacent switches whose expressions are equal,
                // provided neither has a default and their cases do not overlap. The second
                // switch's cases are appended to the first and the second is removed. The <= Count
                // - 2 bound lets num14 + 1 reach the last statement.
                for (var num14 = 0; num14 <= block.Statements.Count - 2; num14++)
                {
                    var firstSwitchStatement2 = block.Statements[num14] as ISwitchStatement;
                    var secondSwitchStatement2 = block.Statements[num14 + 1] as ISwitchStatement;
                    if (firstSwitchStatement2 != null && secondSwitchStatement2 != null)
                    {
                        if (firstSwitchStatement2.Expression.Equals(secondSwitchStatement2.Expression))
                        {
                            if (!PatternMatcher.HasDefaultCase(firstSwitchStatement2) && !PatternMatcher.HasDefaultCase(secondSwitchStatement2))
                            {
                                if (!CasesOverlap(firstSwitchStatement2, secondSwitchStatement2))
                                {
                                    firstSwitchStatement2.Cases.AddRange(secondSwitchStatement2.Cases);
                                    block.Statements.RemoveAt(num14 + 1);
                                }
                            }
                        }
                    }
                }
                // Only after all passes have changed this block's list is it passed to the base
                // transformer.
                return base.TransformBlockStatement(block);
            }
        }
    }
}
