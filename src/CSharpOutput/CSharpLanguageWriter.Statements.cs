/*
 * Turns a code-model statement tree into C# text through an IFormatter. WriteStatement sends each
 * statement to a writer chosen by its interface type. Control statements write their head, then
 * pass their body to WriteBlockBody. WriteBlockBody picks an indented unbraced form or a braced
 * form and feeds the block back through WriteStatement. Statement heads are written inside a scope
 * taken from constituentOffsets for the statement's start IL offset, and inBinaryOperand is
 * cleared before each top-level expression. The remaining helpers escape char and string literals,
 * build signature strings on their own CodeFormatter, write comments and documentation, find an
 * event's backing field by matching accessor bodies, and prefix identifiers found in the keywords
 * array.
 */
using System;
using System.Globalization;
using System.IO;
using Reflector.CodeModel;
using StringTable = Resources2.StringTable;

namespace CSharpOutput {
    
    
    internal sealed partial class CSharpLanguage {
        
        private sealed partial class CSharpLanguageWriter : ILanguageWriter {

            /// <summary>
            /// Tests the statement against each supported interface in a fixed order and hands it
            /// to the first matching writer, so a node implementing two of these interfaces goes to
            /// the earlier one. A block statement goes to WriteBlockStatement, which writes its
            /// children flat with no braces; any braces come from WriteBlockBody, which calls back
            /// into this method with the whole block.
            /// </summary>
            private void WriteStatement(IStatement statement, IFormatter formatter) {
                object[] formatArguments = null;
                if (statement is IBlockStatement) {
                    this.WriteBlockStatement(statement as IBlockStatement, formatter);
                    return;
                }
                if (statement is IExpressionStatement) {
                    WriteExpressionStatement(statement as IExpressionStatement, formatter);
                    return;
                }
                if (statement is IGotoStatement) {
                    WriteGotoStatement(statement as IGotoStatement, formatter);
                    return;
                }
                if (statement is ILabeledStatement) {
                    WriteLabeledStatement(statement as ILabeledStatement, formatter);
                    return;
                }
                if (statement is IConditionStatement) {
                    WriteConditionStatement(statement as IConditionStatement, formatter);
                    return;
                }
                if (statement is IMethodReturnStatement) {
                    WriteMethodReturnStatement(statement as IMethodReturnStatement, formatter);
                    return;
                }
                if (statement is IForStatement) {
                    WriteForStatement(statement as IForStatement, formatter);
                    return;
                }
                if (statement is IForEachStatement) {
                    WriteForEachStatement(statement as IForEachStatement, formatter);
                    return;
                }
                if (statement is IUsingStatement) {
                    WriteUsingStatement(statement as IUsingStatement, formatter);
                    return;
                }
                if (statement is IFixedStatement) {
                    WriteFixedStatement(statement as IFixedStatement, formatter);
                    return;
                }
                if (statement is IWhileStatement) {
                    WriteWhileStatement(statement as IWhileStatement, formatter);
                    return;
                }
                if (statement is IDoStatement) {
                    WriteDoStatement(statement as IDoStatement, formatter);
                    return;
                }
                if (statement is ITryCatchFinallyStatement) {
                    WriteTryCatchFinallyStatement(statement as ITryCatchFinallyStatement, formatter);
                    return;
                }
                if (statement is IThrowExceptionStatement) {
                    WriteThrowExceptionStatement(statement as IThrowExceptionStatement, formatter);
                    return;
                }
                if (statement is IAttachEventStatement) {
                    WriteAttachEventStatement(statement as IAttachEventStatement, formatter);
                    return;
                }
                if (statement is IRemoveEventStatement) {
                    WriteRemoveEventStatement(statement as IRemoveEventStatement, formatter);
                    return;
                }
                if (statement is ISwitchStatement) {
                    WriteSwitchStatement(statement as ISwitchStatement, formatter);
                    return;
                }
                if (statement is IBreakStatement) {
                    WriteBreakStatement(statement as IBreakStatement, formatter);
                    return;
                }
                if (statement is IContinueStatement) {
                    WriteContinueStatement(statement as IContinueStatement, formatter);
                    return;
                }
                if (statement is ICommentStatement) {
                    WriteCommentStatement(statement as ICommentStatement, formatter);
                    return;
                }
                if (statement is ILockStatement) {
                    WriteLockStatement(statement as ILockStatement, formatter);
                    return;
                }
                if (statement is IMemoryCopyStatement) {
                    this.WriteMemoryCopyStatement(statement as IMemoryCopyStatement, formatter);
                    return;
                }
                if (statement is IMemoryInitializeStatement) {
                    this.WriteMemoryInitializeStatement(statement as IMemoryInitializeStatement, formatter);
                    return;
                }
                if (statement is IDebugBreakStatement) {
                    this.WriteDebugBreakStatement(statement as IDebugBreakStatement, formatter);
                    return;
                }
                // Reached only when no branch above returned. The runtime type's simple name is
                // the only argument formatted into the table message, and the exception's
                // parameter name is another table string.
                formatArguments = new object[] {
                        statement.GetType().Name};
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, StringTable.GetString(31507), formatArguments), StringTable.GetString(21607));
            }

            /// <summary>
            /// Writes the children in order, with no braces and no indentation of its own. An empty
            /// block writes nothing.
            /// </summary>
            private void WriteBlockStatement(IBlockStatement blockStatement, IFormatter formatter) {
                if (blockStatement.Statements.Count > 0) {
                    this.WriteStatements(blockStatement.Statements, formatter);
                }
            }

            /// <summary>
            /// Writes a table keyword, then destination, source and length. The three are separated
            /// by the same table string and enclosed by the opening and closing strings used for
            /// calls, then the terminator follows. Unlike most writers here, it opens no IL-offset
            /// scope.
            /// </summary>
            private void WriteMemoryCopyStatement(IMemoryCopyStatement statement, IFormatter formatter) {
                formatter.WriteKeyword(StringTable.GetString(29730));
                formatter.Write(StringTable.GetString(21201));
                WriteExpression(statement.Destination, formatter);
                formatter.Write(StringTable.GetString(25498));
                WriteExpression(statement.Source, formatter);
                formatter.Write(StringTable.GetString(25498));
                WriteExpression(statement.Length, formatter);
                formatter.Write(StringTable.GetString(3103));
                formatter.Write(StringTable.GetString(28237));
                formatter.WriteLine();
            }

            /// <summary>
            /// Same shape as WriteMemoryCopyStatement, with offset, value and length as the three
            /// arguments, and also without an offset scope.
            /// </summary>
            private void WriteMemoryInitializeStatement(IMemoryInitializeStatement statement, IFormatter formatter) {
                formatter.WriteKeyword(StringTable.GetString(29739));
                formatter.Write(StringTable.GetString(21201));
                WriteExpression(statement.Offset, formatter);
                formatter.Write(StringTable.GetString(25498));
                WriteExpression(statement.Value, formatter);
                formatter.Write(StringTable.GetString(25498));
                WriteExpression(statement.Length, formatter);
                formatter.Write(StringTable.GetString(3103));
                formatter.Write(StringTable.GetString(28237));
                formatter.WriteLine();
            }

            /// <summary>
            /// Writes only a table keyword and the terminator, then ends the line; no expression
            /// and no offset scope are involved.
            /// </summary>
            private void WriteDebugBreakStatement(IDebugBreakStatement statement, IFormatter formatter) {
                formatter.WriteKeyword(StringTable.GetString(29752));
                formatter.Write(StringTable.GetString(28237));
                formatter.WriteLine();
            }

            /// <summary>
            /// The expression and its terminator are written inside the scope for the statement's
            /// start IL offset, and the line break comes after the scope closes. Every
            /// offset-scoped writer in this class follows that pattern. The flag is cleared first
            /// so a value left by WriteWrappedExpression does not reach this expression.
            /// </summary>
            private void WriteExpressionStatement(IExpressionStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    this.inBinaryOperand = false;
                    WriteExpression(statement.Expression, formatter);
                    formatter.Write(StringTable.GetString(28237));
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// The label name goes through WriteIdentifier, so a name present in the keywords array
            /// gets the table prefix, just as it does where the label is declared.
            /// </summary>
            private void WriteGotoStatement(IGotoStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("goto");
                    formatter.Write(StringTable.GetString(186));
                    WriteIdentifier(statement.Name, formatter);
                    formatter.Write(StringTable.GetString(28237));
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// A label stands one level to the left of the statement it marks.
            /// </summary>
            private void WriteLabeledStatement(ILabeledStatement statement, IFormatter formatter) {
                // The outdent before the label and the indent after it cancel out, so the inner
                // statement is written at the level that was current before the label, and later
                // statements are unaffected.
                formatter.WriteOutdent();
                WriteDeclaration(statement.Name, formatter);
                formatter.Write(StringTable.GetString(23185));
                formatter.WriteLine();
                formatter.WriteIndent();
                // A label whose statement is null writes only the label line.
                if (statement.Statement != null) {
                    this.WriteStatement(statement.Statement, formatter);
                }
            }

            /// <summary>
            /// The then-part ends its own line only when no else-part follows.
            /// </summary>
            private void WriteConditionStatement(IConditionStatement statement, IFormatter formatter) {
                // An else block that exists but holds no statements counts as no else. Example:
                // Else with zero statements gives hasElse false, so the then-part gets omitLine
                // false and no else keyword is written.
                bool hasElse = (statement.Else != null) && (statement.Else.Statements.Count > 0);
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("if");
                    formatter.Write(StringTable.GetString(186));
                    formatter.Write(StringTable.GetString(21201));
                    this.inBinaryOperand = false;
                    WriteExpression(statement.Condition, formatter);
                    formatter.Write(StringTable.GetString(3103));
                }
                formatter.WriteLine();
                // hasElse is passed as omitLine, so an unbraced then-part adds no extra line break
                // before the else keyword.
                this.WriteBlockBody(statement.Then, formatter, hasElse);
                if (hasElse) {
                    formatter.WriteKeyword("else");
                    formatter.WriteLine();
                    this.WriteBlockBody(statement.Else, formatter, false);
                }
            }

            /// <summary>
            /// A return with no expression writes just the keyword and the terminator, without the
            /// table string that otherwise separates keyword and value.
            /// </summary>
            private void WriteMethodReturnStatement(IMethodReturnStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("return");
                    if (statement.Expression != null) {
                        formatter.Write(StringTable.GetString(186));
                        this.inBinaryOperand = false;
                        WriteExpression(statement.Expression, formatter);
                    }
                    formatter.Write(StringTable.GetString(28237));
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// The initializer and increment of a for loop are written inside its header, without
            /// their own terminators.
            /// </summary>
            private void WriteInlineStatement(IStatement statement, IFormatter formatter) {
                // The as-cast yields null for a null statement and for any statement that is not
                // an expression statement, so those write nothing and leave their slot in the
                // header empty.
                IExpressionStatement expressionStatement = statement as IExpressionStatement;
                if (expressionStatement != null) {
                    this.inBinaryOperand = false;
                    WriteExpression(expressionStatement.Expression, formatter);
                }
            }

            /// <summary>
            /// The header always writes both terminators and the opening and closing strings, even
            /// when a part is missing. Example: a loop with no initializer, condition or increment
            /// still writes the keyword, the opening string, two terminators with their following
            /// table strings, and the closing string. The body is passed to WriteBlockBody with
            /// omitLine false.
            /// </summary>
            private void WriteForStatement(IForStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("for");
                    formatter.Write(StringTable.GetString(186));
                    formatter.Write(StringTable.GetString(21201));
                    this.WriteInlineStatement(statement.Initializer, formatter);
                    formatter.Write(StringTable.GetString(28237));
                    formatter.Write(StringTable.GetString(186));
                    if (statement.Condition != null) {
                        this.inBinaryOperand = false;
                        WriteExpression(statement.Condition, formatter);
                    }
                    formatter.Write(StringTable.GetString(28237));
                    formatter.Write(StringTable.GetString(186));
                    this.WriteInlineStatement(statement.Increment, formatter);
                    formatter.Write(StringTable.GetString(3103));
                }
                formatter.WriteLine();
                this.WriteBlockBody(statement.Body, formatter, false);
            }

            /// <summary>
            /// A declared variable: its type, or var for an anonymous type, then its name.
            /// </summary>
            private void WriteVariableDeclaration(IVariableDeclaration variable, IFormatter formatter) {
                // IsAnonymousType decides between the keyword and the declared type written
                // through WriteType. The name goes through the WriteDeclaration overload that
                // checks keywords and passes the variable as target.
                if (this.IsAnonymousType(variable.VariableType)) {
                    formatter.WriteKeyword("var");
                }
                else {
                    WriteType(variable.VariableType, formatter);
                }
                formatter.Write(StringTable.GetString(186));
                WriteDeclaration(variable.Name, variable, formatter);
            }

            /// <summary>
            /// The loop variable is written as a declaration, then the in keyword and the
            /// collection expression, all inside the offset scope. The body follows after the line
            /// break.
            /// </summary>
            private void WriteForEachStatement(IForEachStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("foreach");
                    formatter.Write(StringTable.GetString(186));
                    formatter.Write(StringTable.GetString(21201));
                    this.WriteVariableDeclaration(statement.Variable, formatter);
                    formatter.Write(StringTable.GetString(186));
                    formatter.WriteKeyword("in");
                    formatter.Write(StringTable.GetString(186));
                    this.inBinaryOperand = false;
                    WriteExpression(statement.Expression, formatter);
                    formatter.Write(StringTable.GetString(3103));
                }
                formatter.WriteLine();
                this.WriteBlockBody(statement.Body, formatter, false);
            }

            /// <summary>
            /// Writes the keyword, the opening string, the resource expression and the closing
            /// string inside the offset scope, then passes the body to WriteBlockBody with omitLine
            /// false.
            /// </summary>
            private void WriteUsingStatement(IUsingStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("using");
                    formatter.Write(StringTable.GetString(186));
                    formatter.Write(StringTable.GetString(21201));
                    this.inBinaryOperand = false;
                    WriteExpression(statement.Expression, formatter);
                    formatter.Write(StringTable.GetString(3103));
                }
                formatter.WriteLine();
                this.WriteBlockBody(statement.Body, formatter, false);
            }

            /// <summary>
            /// Unlike using, fixed declares its variable through WriteVariableDeclaration and
            /// writes Resources.AssignmentOperator between the declaration and the pinned
            /// expression.
            /// </summary>
            private void WriteFixedStatement(IFixedStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("fixed");
                    formatter.Write(StringTable.GetString(186));
                    formatter.Write(StringTable.GetString(21201));
                    this.WriteVariableDeclaration(statement.Variable, formatter);
                    formatter.Write(Resources.AssignmentOperator);
                    this.inBinaryOperand = false;
                    WriteExpression(statement.Expression, formatter);
                    formatter.Write(StringTable.GetString(3103));
                }
                formatter.WriteLine();
                this.WriteBlockBody(statement.Body, formatter, false);
            }

            /// <summary>
            /// The head has the same shape as lock and using: keyword, opening string, condition
            /// and closing string inside the scope, with the body written after the scope closes.
            /// </summary>
            private void WriteWhileStatement(IWhileStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("while");
                    formatter.Write(StringTable.GetString(186));
                    formatter.Write(StringTable.GetString(21201));
                    this.inBinaryOperand = false;
                    WriteExpression(statement.Condition, formatter);
                    formatter.Write(StringTable.GetString(3103));
                }
                formatter.WriteLine();
                this.WriteBlockBody(statement.Body, formatter, false);
            }

            /// <summary>
            /// The body is written before the condition, so the offset scope covers only the
            /// trailing while part and its terminator, not the do keyword or the body.
            /// </summary>
            private void WriteDoStatement(IDoStatement statement, IFormatter formatter) {
                formatter.WriteKeyword("do");
                formatter.WriteLine();
                // Passing true keeps an unbraced body from adding a line break of its own before
                // the trailing while; the jump statement inside has already ended its line.
                this.WriteBlockBody(statement.Body, formatter, true);
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("while");
                    formatter.Write(StringTable.GetString(186));
                    formatter.Write(StringTable.GetString(21201));
                    this.inBinaryOperand = false;
                    WriteExpression(statement.Condition, formatter);
                    formatter.Write(StringTable.GetString(3103));
                    formatter.Write(StringTable.GetString(28237));
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// Writes try and its body, then every catch clause in order, even one with an empty
            /// body. Fault and finally follow only when they hold statements. No offset scope is
            /// opened for the try keyword, for a catch head or for a filter.
            /// </summary>
            private void WriteTryCatchFinallyStatement(ITryCatchFinallyStatement statement, IFormatter formatter) {
                formatter.WriteKeyword("try");
                formatter.WriteLine();
                this.WriteBlockBody(statement.Try, formatter, false);
                foreach (ICatchClause catchClause in statement.CatchClauses) {
                    formatter.WriteKeyword("catch");
                    // A catch whose variable is null, or whose variable type is named
                    // System.Object, writes no type part at all. The when filter may still follow.
                    if (catchClause.Variable != null && !IsTypeNamed(catchClause.Variable.VariableType, "System", "Object")) {
                        formatter.Write(StringTable.GetString(186));
                        formatter.Write(StringTable.GetString(21201));
                        WriteType(catchClause.Variable.VariableType, formatter);
                        // A null or empty name writes the type alone between the delimiters.
                        if (catchClause.Variable.Name != null && catchClause.Variable.Name.Length != 0) {
                            formatter.Write(StringTable.GetString(186));
                            WriteDeclaration(catchClause.Variable.Name, catchClause.Variable, formatter);
                        }
                        formatter.Write(StringTable.GetString(3103));
                    }
                    // The filter does not depend on the variable part and comes after it when
                    // present. Its expression is written with the flag cleared.
                    if (catchClause.Condition != null) {
                        formatter.Write(StringTable.GetString(186));
                        formatter.WriteKeyword("when");
                        formatter.Write(StringTable.GetString(186));
                        formatter.Write(StringTable.GetString(21201));
                        this.inBinaryOperand = false;
                        WriteExpression(catchClause.Condition, formatter);
                        formatter.Write(StringTable.GetString(3103));
                    }
                    formatter.WriteLine();
                    this.WriteBlockBody(catchClause.Body, formatter, false);
                }
                if (statement.Fault != null && statement.Fault.Statements.Count > 0) {
                    formatter.WriteKeyword("fault");
                    formatter.WriteLine();
                    // Only the fault body is written inside the StartInsideFault scope, and the
                    // offset scopes of its own statements open within that scope.
                    using (this.constituentOffsets.StartInsideFault()) {
                        this.WriteBlockBody(statement.Fault, formatter, false);
                    }
                }
                if (statement.Finally != null && statement.Finally.Statements.Count > 0) {
                    formatter.WriteKeyword("finally");
                    formatter.WriteLine();
                    this.WriteBlockBody(statement.Finally, formatter, false);
                }
            }

            /// <summary>
            /// A throw without an expression writes only the keyword and the terminator, which in
            /// C# is a rethrow.
            /// </summary>
            private void WriteThrowExceptionStatement(IThrowExceptionStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("throw");
                    if (statement.Expression != null) {
                        formatter.Write(StringTable.GetString(186));
                        this.inBinaryOperand = false;
                        WriteExpression(statement.Expression, formatter);
                    }
                    formatter.Write(StringTable.GetString(28237));
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// The operator is the literal string shown, not a table entry. The flag is cleared
            /// once before both expressions, and both are written inside the offset scope.
            /// </summary>
            private void WriteAttachEventStatement(IAttachEventStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    this.inBinaryOperand = false;
                    WriteExpression(statement.Event, formatter);
                    formatter.Write(" += ");
                    WriteExpression(statement.Listener, formatter);
                    formatter.Write(StringTable.GetString(28237));
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// Mirrors WriteAttachEventStatement, with the removal operator between event and
            /// listener.
            /// </summary>
            private void WriteRemoveEventStatement(IRemoveEventStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    this.inBinaryOperand = false;
                    WriteExpression(statement.Event, formatter);
                    formatter.Write(" -= ");
                    WriteExpression(statement.Listener, formatter);
                    formatter.Write(StringTable.GetString(28237));
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// Each case writes one label per value and then its statements one level deeper.
            /// </summary>
            private void WriteSwitchStatement(ISwitchStatement statement, IFormatter formatter) {
                // The offset scope covers only the switch head; the braces and the cases are
                // written after it closes.
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("switch");
                    formatter.Write(StringTable.GetString(186));
                    formatter.Write(StringTable.GetString(21201));
                    this.inBinaryOperand = false;
                    WriteExpression(statement.Expression, formatter);
                    formatter.Write(StringTable.GetString(3103));
                }
                formatter.WriteLine();
                formatter.Write(StringTable.GetString(300));
                formatter.WriteLine();
                // This indent puts the case labels one level inside the braces. Each case adds one
                // more level for its body and removes it afterwards, and the final outdent before
                // the closing string balances this first indent.
                formatter.WriteIndent();
                foreach (ISwitchCase switchCase in statement.Cases) {
                    IConditionCase conditionCase = switchCase as IConditionCase;
                    if (conditionCase != null) {
                        // One condition case can become several labels, one for each operand of a
                        // BooleanOr chain.
                        this.WriteBooleanOrGuard(conditionCase.Condition, formatter);
                    }
                    else {
                        formatter.WriteKeyword("default");
                        formatter.Write(StringTable.GetString(23185));
                        formatter.WriteLine();
                    }
                    formatter.WriteIndent();
                    // A case whose body is null writes only its labels.
                    if (switchCase.Body != null) {
                        this.WriteStatement(switchCase.Body, formatter);
                    }
                    formatter.WriteOutdent();
                }
                formatter.WriteOutdent();
                formatter.Write(StringTable.GetString(1313));
                formatter.WriteLine();
            }

            /// <summary>
            /// Break, like return, goto and throw, is one of the statement kinds WriteBlockBody may
            /// write without braces. Continue is not one of them.
            /// </summary>
            private void WriteBreakStatement(IBreakStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("break");
                    formatter.Write(StringTable.GetString(28237));
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// Same shape as WriteBreakStatement, with a different keyword.
            /// </summary>
            private void WriteContinueStatement(IContinueStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("continue");
                    formatter.Write(StringTable.GetString(28237));
                }
                formatter.WriteLine();
            }

            /// <summary>
            /// Comment statements carry no IL offset, so no scope is opened; line handling is left
            /// to WriteComment.
            /// </summary>
            private void WriteCommentStatement(ICommentStatement statement, IFormatter formatter) {
                this.WriteComment(statement.Comment, formatter);
            }

            /// <summary>
            /// The lock expression is written inside the offset scope, and the guarded body follows
            /// through WriteBlockBody.
            /// </summary>
            private void WriteLockStatement(ILockStatement statement, IFormatter formatter) {
                using (this.constituentOffsets.IlOffset(statement.StartIlOffset)) {
                    formatter.WriteKeyword("lock");
                    formatter.Write(StringTable.GetString(186));
                    formatter.Write(StringTable.GetString(21201));
                    this.inBinaryOperand = false;
                    WriteExpression(statement.Expression, formatter);
                    formatter.Write(StringTable.GetString(3103));
                }
                formatter.WriteLine();
                this.WriteBlockBody(statement.Body, formatter, false);
            }

            /// <summary>
            /// Writes a table keyword, then the generic argument type between the opening and
            /// closing table strings. As an expression it ends no line and opens no offset scope.
            /// </summary>
            private void WriteGenericDefaultExpression(IGenericDefaultExpression expression, IFormatter formatter) {
                formatter.WriteKeyword(StringTable.GetString(3751));
                formatter.Write(StringTable.GetString(21201));
                WriteType(expression.GenericArgument, formatter);
                formatter.Write(StringTable.GetString(3103));
            }

            /// <summary>
            /// Each statement goes through the full dispatch in WriteStatement, so nested blocks
            /// are flattened into the same level.
            /// </summary>
            private void WriteStatements(IStatementCollection statements, IFormatter formatter) {
                foreach (IStatement statement in statements) {
                    this.WriteStatement(statement, formatter);
                }
            }

            /// <summary>
            /// Splitting on the newline character always gives at least one element, so the first
            /// branch handles exactly one line. Example: text "a" writes the table line prefix and
            /// a, then a line break. Text "a\nb" writes a table opening line, then a and b on
            /// separate lines, then a table closing line.
            /// </summary>
            private void WriteComment(IComment comment, IFormatter formatter) {
                string[] lines = comment.Text.Split(new char[] {
                            '\n'});
                if (lines.Length <= 1) {
                    for (int index = 0; index < lines.Length; index = index + 1) {
                        string line = lines[index];
                        formatter.WriteComment(StringTable.GetString(28180));
                        formatter.WriteComment(line);
                        formatter.WriteLine();
                    }
                }
                else {
                    formatter.WriteComment(StringTable.GetString(21877));
                    formatter.WriteLine();
                    for (int index = 0; index < lines.Length; index = index + 1) {
                        string line = lines[index];
                        formatter.WriteComment(line);
                        formatter.WriteLine();
                    }
                    formatter.WriteComment(StringTable.GetString(21882));
                    formatter.WriteLine();
                }
            }

            /// <summary>
            /// Recurses into the left and right operands of each BooleanOr node and writes one
            /// label per leaf. Example: (a || b) || c gives labels for a, b and c in that order,
            /// each preceded by the table keyword and followed by the table suffix and a line
            /// break. A BooleanOr nested under any other operator is not split.
            /// </summary>
            private void WriteBooleanOrGuard(IExpression expression, IFormatter formatter) {
                IBinaryExpression binaryExpression = expression as IBinaryExpression;
                if ((binaryExpression != null) 
                            && (binaryExpression.Operator == BinaryOperator.BooleanOr)) {
                    this.WriteBooleanOrGuard(binaryExpression.Left, formatter);
                    this.WriteBooleanOrGuard(binaryExpression.Right, formatter);
                    return;
                }
                formatter.WriteKeyword(StringTable.GetString(30082));
                formatter.Write(StringTable.GetString(186));
                WriteExpression(expression, formatter);
                formatter.Write(StringTable.GetString(23185));
                formatter.WriteLine();
            }

            /// <summary>
            /// Writes the body of a control statement. Braces are left out only when the block
            /// holds one statement, a return, goto, break or throw, and no statement in it assigns
            /// to a variable declaration. A declaration must keep its braces, because C# does not
            /// allow a declaration as an embedded statement. With omitLine set, the unbraced form
            /// ends without a trailing line break, so the caller can continue on the same line.
            /// </summary>
            private void WriteBlockBody(IBlockStatement blockStatement, IFormatter formatter, bool omitLine) {
                IStatement lastStatement = null;
                bool hasVariableDeclaration = false;
                int index = 0;
                IExpressionStatement expressionStatement = null;
                IAssignExpression assignExpression = null;
                IVariableDeclarationExpression variableDeclaration = null;
                // Example: a then-part holding only a return is written indented on its own line
                // with no braces. A then-part holding a return and a call goes to the braced form
                // below.
                if (blockStatement.Statements.Count == 1) {
                    lastStatement = blockStatement.Statements[blockStatement.Statements.Count - 1];
                    if ((lastStatement is IMethodReturnStatement) 
                                || (lastStatement is IGotoStatement) 
                                || (lastStatement is IBreakStatement) 
                                || (lastStatement is IThrowExceptionStatement)) {
                        hasVariableDeclaration = false;
                        // The scan checks each statement for an expression statement whose
                        // assignment target is a variable declaration expression; any match sets
                        // the flag and sends the block to the braced form.
                        for (index = 0; index < blockStatement.Statements.Count; index = index + 1) {
                            expressionStatement = blockStatement.Statements[index] as IExpressionStatement;
                            if (expressionStatement != null) {
                                assignExpression = expressionStatement.Expression as IAssignExpression;
                                if (assignExpression != null) {
                                    variableDeclaration = assignExpression.Target as IVariableDeclarationExpression;
                                    if (variableDeclaration != null) {
                                        hasVariableDeclaration = true;
                                    }
                                }
                            }
                        }
                        if (!hasVariableDeclaration) {
                            // The block itself, not its single statement, goes to WriteStatement,
                            // which flattens it through WriteBlockStatement. The indent and
                            // outdent around the call put the statement one level deeper.
                            formatter.WriteIndent();
                            this.WriteStatement(blockStatement, formatter);
                            formatter.WriteOutdent();
                            // The inner jump statement has already ended its line, so omitLine
                            // controls only one more line break after it.
                            if (!omitLine) {
                                formatter.WriteLine();
                            }
                            return;
                        }
                    }
                }
                // Braced form. It is also used for an empty block, a block of several statements
                // and a block whose statement is not one of the four jump kinds.
                formatter.Write(StringTable.GetString(300));
                // The statements are written one level inside the opening and closing strings. A
                // line break always follows the closing string, whatever omitLine says.
                formatter.WriteLine();
                formatter.WriteIndent();
                if (blockStatement != null) {
                    this.WriteStatement(blockStatement, formatter);
                }
                formatter.WriteOutdent();
                formatter.Write(StringTable.GetString(1313));
                formatter.WriteLine();
            }

            /// <summary>
            /// Runs only when the configuration entry under one table key equals one table value;
            /// otherwise it writes nothing. Null or empty documentation also writes nothing. Each
            /// line is read through StringReader and stripped of leading whitespace, since
            /// TrimStart with an empty array trims whitespace. It is then written as a comment
            /// after a table prefix, followed by a line break.
            /// </summary>
            private void WriteDocumentation(IDocumentationProvider provider, IFormatter formatter) {
                string documentation = null;
                string line = null;
                if (this.configuration[StringTable.GetString(11401)] == StringTable.GetString(12733)) {
                    documentation = provider.Documentation;
                    if ((documentation != null) 
                                && (documentation.Length > 0)) {
                        using (StringReader reader = new StringReader(documentation)) {
                            while (reader.Peek() != -1) {
                                line = reader.ReadLine();
                                line = line.TrimStart(new char[0]);
                                formatter.WriteComment(StringTable.GetString(31650));
                                formatter.WriteComment(line);
                                formatter.WriteLine();
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Full names come from Configuration2.MemberNameFormatter. At the call sites the
            /// as-cast gives null when DeclaringType is not an ITypeReference.
            /// </summary>
            private static string GetTypeName(ITypeReference typeReference) {
                return Configuration2.MemberNameFormatter.GetFullName(typeReference);
            }

            /// <summary>
            /// Builds the text on a new CodeFormatter rather than on the caller's formatter and
            /// returns its ToString result. The order is field type, declaring type name, a table
            /// separator, field name and terminator.
            /// </summary>
            private string GetFieldSignature(IFieldReference fieldReference) {
                IFormatter formatter = new CodeFormatter();
                WriteType(fieldReference.FieldType, formatter);
                formatter.Write(StringTable.GetString(186));
                formatter.Write(GetTypeName(fieldReference.DeclaringType as ITypeReference));
                formatter.Write(StringTable.GetString(22080));
                formatter.WriteDeclaration(fieldReference.Name);
                formatter.Write(StringTable.GetString(28237));
                return formatter.ToString();
            }

            /// <summary>
            /// A constructor writes the declaring type's simple name in place of return type and
            /// method name. Generic arguments and parameters follow. For the variable-arguments
            /// calling convention a table keyword is added, with a table separator before it only
            /// when there are parameters. Example: a varargs method with zero parameters gets the
            /// keyword right after the opening string.
            /// </summary>
            private string GetMethodSignature(IMethodReference methodReference) {
                IFormatter formatter = new CodeFormatter();
                if (IsConstructorName(methodReference)) {
                    formatter.Write(GetTypeName(methodReference.DeclaringType as ITypeReference));
                    formatter.Write(StringTable.GetString(22080));
                    formatter.Write(Configuration2.MemberNameFormatter.GetSimpleName(methodReference.DeclaringType as ITypeReference));
                }
                else {
                    WriteType(methodReference.ReturnType.Type, formatter);
                    formatter.Write(StringTable.GetString(186));
                    formatter.Write(GetTypeName(methodReference.DeclaringType as ITypeReference));
                    formatter.Write(StringTable.GetString(22080));
                    formatter.Write(methodReference.Name);
                }
                WriteGenericParameters(methodReference.GenericArguments, formatter);
                formatter.Write(StringTable.GetString(21201));
                WriteParameters(methodReference.Parameters, formatter, null);
                if (methodReference.CallingConvention == MethodCallingConvention.VariableArguments) {
                    if (methodReference.Parameters.Count > 0) {
                        formatter.Write(StringTable.GetString(25498));
                    }
                    formatter.WriteKeyword(StringTable.GetString(29354));
                }
                formatter.Write(StringTable.GetString(3103));
                formatter.Write(StringTable.GetString(28237));
                return formatter.ToString();
            }

            private string GetPropertySignature(IPropertyReference propertyReference) {
                IFormatter formatter = new CodeFormatter();
                string name = null;
                IParameterDeclarationCollection parameters = null;
                WriteType(propertyReference.PropertyType, formatter);
                formatter.Write(StringTable.GetString(186));
                name = propertyReference.Name;
                // A property whose name equals one table string is written under another table
                // name; any other name is written unchanged.
                if (name == StringTable.GetString(30168)) {
                    name = StringTable.GetString(30277);
                }
                formatter.Write(GetTypeName(propertyReference.DeclaringType as ITypeReference));
                formatter.Write(StringTable.GetString(22080));
                formatter.WriteDeclaration(name);
                parameters = propertyReference.Parameters;
                // Parameters are written between a table opening and closing pair only when there
                // is at least one. The text then ends with a fixed table suffix instead of the
                // terminator.
                if (parameters.Count > 0) {
                    formatter.Write(StringTable.GetString(21303));
                    WriteParameters(parameters, formatter, null);
                    formatter.Write(StringTable.GetString(13301));
                }
                formatter.Write(StringTable.GetString(186));
                formatter.Write(StringTable.GetString(30177));
                return formatter.ToString();
            }

            /// <summary>
            /// Starts with a table keyword, then writes event type, declaring type, separator, name
            /// and terminator, and returns the text from its own CodeFormatter.
            /// </summary>
            private string GetEventSignature(IEventReference eventReference) {
                IFormatter formatter = new CodeFormatter();
                formatter.WriteKeyword(StringTable.GetString(28946));
                formatter.Write(StringTable.GetString(186));
                WriteType(eventReference.EventType, formatter);
                formatter.Write(StringTable.GetString(186));
                formatter.Write(GetTypeName(eventReference.DeclaringType as ITypeReference));
                formatter.Write(StringTable.GetString(22080));
                formatter.WriteDeclaration(eventReference.Name);
                formatter.Write(StringTable.GetString(28237));
                return formatter.ToString();
            }

            /// <summary>
            /// The char becomes a one-character string escaped with the apostrophe as the active
            /// quote. An apostrophe therefore gets the escaped form, while a double quote gets its
            /// plain table form. The result is wrapped in two copies of the same table string.
            /// </summary>
            private void WriteCharLiteral(char value, IFormatter formatter) {
                string text = null;
                char[] characters = null;
                characters = new char[] {
                        value};
                text = new string(characters);
                text = EscapeString(text, '\'');
                formatter.WriteLiteral(StringTable.GetString(22085) + text + StringTable.GetString(22085));
            }

            /// <summary>
            /// After escaping, one of two wrappings is chosen. The alternate one applies when table
            /// string 15227 occurs in the escaped text and every occurrence disappears once each
            /// table string 31659 is replaced with 2163. In that case each 31659 becomes 15227 and
            /// the text gets a distinct opening string. Otherwise it is wrapped in two copies of
            /// string 1318.
            /// </summary>
            private void WriteStringLiteral(string value, IFormatter formatter) {
                value = EscapeString(value, '\"');
                if ((value.IndexOf(StringTable.GetString(15227)) != -1) 
                            && (value.Replace(StringTable.GetString(31659), StringTable.GetString(2163)).IndexOf(StringTable.GetString(15227)) == -1)) {
                    value = StringTable.GetString(31664) + value.Replace(StringTable.GetString(31659), StringTable.GetString(15227)) + StringTable.GetString(1318);
                }
                else {
                    value = StringTable.GetString(1318) + value + StringTable.GetString(1318);
                }
                formatter.WriteLiteral(value);
            }

            /// <summary>
            /// Walks the text one UTF-16 unit at a time into an invariant StringWriter. Named
            /// control characters, the backslash, both quote characters and U+2028 and U+2029 have
            /// fixed replacements. Other units below 32 or from 127 through 255 get a table prefix
            /// and their code in a table format. Surrogate units are escaped with a second prefix,
            /// and every other unit is copied as is.
            /// </summary>
            private static string EscapeString(string text, char quote) {
                int index = 0;
                char character = default(char);
                ushort code = default(ushort);
                string result = null;
                using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture)) {
                    for (index = 0; index < text.Length; index = index + 1) {
                        character = text[index];
                        switch (character) {
                            case '\0':
                                writer.Write(StringTable.GetString(31704));
                                continue;
                            case '\a':
                                writer.Write(StringTable.GetString(31689));
                                continue;
                            case '\b':
                                writer.Write(StringTable.GetString(31694));
                                continue;
                            case '\t':
                                writer.Write(StringTable.GetString(31669));
                                continue;
                            case '\n':
                                writer.Write(StringTable.GetString(31679));
                                continue;
                            case '\v':
                                writer.Write(StringTable.GetString(31684));
                                continue;
                            case '\f':
                                writer.Write(StringTable.GetString(31699));
                                continue;
                            case '\r':
                                writer.Write(StringTable.GetString(31674));
                                continue;
                            case '"':
                                // The double quote gets the escaped form only when it is the
                                // active quote. For char literals the plain table string is
                                // written instead.
                                writer.Write((quote == '\"') ? StringTable.GetString(31709) : StringTable.GetString(1318));
                                continue;
                            case '\\':
                                writer.Write(StringTable.GetString(31659));
                                continue;
                            case '\'':
                                writer.Write((quote == '\'') ? StringTable.GetString(31714) : StringTable.GetString(22085));
                                continue;
                            // The Unicode line and paragraph separators use the same prefix as
                            // surrogates, not the prefix used for other control codes.
                            case '\u2028':
                            case '\u2029':
                                code = character;
                                writer.Write(StringTable.GetString(31719) + code.ToString(StringTable.GetString(31724), CultureInfo.InvariantCulture));
                                continue;
                        }
                        code = character;
                        // Example: code 7 never reaches this test because the bell character has
                        // its own case, but code 1 does. Codes 127 and 200 also take this branch,
                        // while 126 and 256 do not.
                        if ((code < 32) 
                                    || ((code > 126) 
                                    && (code < 256))) {
                            writer.Write(StringTable.GetString(31729) + code.ToString(StringTable.GetString(31724), CultureInfo.InvariantCulture));
                        }
                        else {
                            // 55296 through 57343 is the UTF-16 surrogate range. The unit is
                            // escaped, the index moves ahead, and the next unit, if any, is
                            // escaped with the same prefix whatever its value. A surrogate at the
                            // very end writes one escape, and the loop then ends.
                            if ((code >= 55296) 
                                        && (code <= 57343)) {
                                writer.Write(StringTable.GetString(31719) + code.ToString(StringTable.GetString(31724), CultureInfo.InvariantCulture));
                                index = index + 1;
                                if (index < text.Length) {
                                    code = text[index];
                                    writer.Write(StringTable.GetString(31719) + code.ToString(StringTable.GetString(31724), CultureInfo.InvariantCulture));
                                }
                            }
                            else {
                                writer.Write(character);
                            }
                        }
                    }
                    result = writer.ToString();
                }
                return result;
            }

            /// <summary>
            /// Recognizes a field-backed event only when the add and remove accessors resolve and
            /// there is no invoke method. Both accessors must pass the single-statement match, each
            /// with its own table method name, and must name equal fields. The field's GenericField
            /// is returned when set, otherwise the field itself. Any failed step returns null.
            /// </summary>
            private IFieldReference FindEventBackingField(IEventDeclaration eventDeclaration) {
                IMethodDeclaration addMethod = null;
                IMethodDeclaration removeMethod = null;
                IMethodDeclaration invokeMethod = null;
                IFieldReference addField = null;
                IFieldReference removeField = null;
                IFieldReference genericField = null;
                addMethod = null;
                if (eventDeclaration.AddMethod != null) {
                    addMethod = eventDeclaration.AddMethod.Resolve();
                }
                removeMethod = null;
                if (eventDeclaration.RemoveMethod != null) {
                    removeMethod = eventDeclaration.RemoveMethod.Resolve();
                }
                invokeMethod = null;
                if (eventDeclaration.InvokeMethod != null) {
                    invokeMethod = eventDeclaration.InvokeMethod.Resolve();
                }
                if ((addMethod != null) 
                            && (removeMethod != null) 
                            && (invokeMethod == null)) {
                    addField = this.FindEventBackingField(eventDeclaration, addMethod, StringTable.GetString(31734));
                    if (addField != null) {
                        removeField = this.FindEventBackingField(eventDeclaration, removeMethod, StringTable.GetString(31747));
                        if ((removeField != null) 
                                    && addField.Equals(removeField)) {
                            genericField = addField.GenericField;
                            if (genericField != null) {
                                return genericField;
                            }
                            return addField;
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Matches a body of exactly one statement of the form field = (EventType) M(field, x).
            /// M must be named delegateMethodName, take two parameters and be declared on the type
            /// given by two table strings. The cast's target must equal the event type, and the
            /// first argument must equal the assigned field reference. Returns that field, or null
            /// on any mismatch, including a body that is not a block.
            /// </summary>
            private IFieldReference FindEventBackingField(IEventDeclaration eventDeclaration, IMethodDeclaration accessor, string delegateMethodName) {
                IBlockStatement body = null;
                IExpressionStatement expressionStatement = null;
                IAssignExpression assignExpression = null;
                IFieldReferenceExpression fieldReferenceExpression = null;
                ICastExpression castExpression = null;
                IMethodInvokeExpression invokeExpression = null;
                IMethodReferenceExpression methodReferenceExpression = null;
                body = accessor.Body as IBlockStatement;
                if ((body != null) 
                            && (body.Statements.Count == 1)) {
                    expressionStatement = body.Statements[0] as IExpressionStatement;
                    if (expressionStatement != null) {
                        assignExpression = expressionStatement.Expression as IAssignExpression;
                        if (assignExpression != null) {
                            fieldReferenceExpression = assignExpression.Target as IFieldReferenceExpression;
                            if (fieldReferenceExpression != null) {
                                castExpression = assignExpression.Expression as ICastExpression;
                                if ((castExpression != null) 
                                            && castExpression.TargetType.Equals(eventDeclaration.EventType)) {
                                    invokeExpression = castExpression.Expression as IMethodInvokeExpression;
                                    if ((invokeExpression != null) 
                                                && (invokeExpression.Arguments.Count == 2) 
                                                && invokeExpression.Arguments[0].Equals(fieldReferenceExpression)) {
                                        methodReferenceExpression = invokeExpression.Method as IMethodReferenceExpression;
                                        if ((methodReferenceExpression != null) 
                                                    && IsTypeNamed(methodReferenceExpression.Method.DeclaringType, StringTable.GetString(16598), StringTable.GetString(25480)) 
                                                    && (methodReferenceExpression.Method.Name == delegateMethodName) 
                                                    && (methodReferenceExpression.Method.Parameters.Count == 2)) {
                                            return fieldReferenceExpression.Field;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Sets the flag for one WriteExpression call and then restores the earlier value, so
            /// nested calls unwind to whatever the outer writer had set.
            /// </summary>
            private void WriteWrappedExpression(IExpression expression, IFormatter formatter) {
                bool previousValue = this.inBinaryOperand;
                this.inBinaryOperand = true;
                WriteExpression(expression, formatter);
                this.inBinaryOperand = previousValue;
            }

            /// <summary>
            /// Writes one of two table separators. One is used when the expression is a variable
            /// reference whose resolved variable has a pointer type; the other is used for every
            /// other expression, including ones that are not variable references.
            /// </summary>
            private void WriteVariableReference(IExpression expression, IFormatter formatter) {
                IVariableReferenceExpression variableReference = null;
                IPointerType pointerType = null;
                variableReference = expression as IVariableReferenceExpression;
                if (variableReference != null) {
                    pointerType = variableReference.Variable.Resolve().VariableType as IPointerType;
                    if (pointerType != null) {
                        formatter.Write(StringTable.GetString(31756));
                        return;
                    }
                }
                formatter.Write(StringTable.GetString(22080));
            }

            private void WriteNoop(int value, IFormatter formatter) {
            }

            /// <summary>
            /// Array.IndexOf on the string array matches exactly and case-sensitively. A name
            /// listed in keywords gets the table prefix before it, and a name that differs only in
            /// case is written without it. The three methods below use the same check.
            /// </summary>
            private void WriteIdentifier(string identifier, IFormatter formatter) {
                if (Array.IndexOf(this.keywords, identifier) != -1) {
                    formatter.Write(StringTable.GetString(21533));
                }
                formatter.Write(identifier);
            }

            /// <summary>
            /// After the keyword check, the name is written as a reference that carries description
            /// and target.
            /// </summary>
            private void WriteIdentifierReference(string identifier, string description, object target, IFormatter formatter) {
                if (Array.IndexOf(this.keywords, identifier) != -1) {
                    formatter.Write(StringTable.GetString(21533));
                }
                formatter.WriteReference(identifier, description, target);
            }

            /// <summary>
            /// After the keyword check, the name is written through the formatter's declaration
            /// call, without a target.
            /// </summary>
            private void WriteDeclaration(string name, IFormatter formatter) {
                if (Array.IndexOf(this.keywords, name) != -1) {
                    formatter.Write(StringTable.GetString(21533));
                }
                formatter.WriteDeclaration(name);
            }

            /// <summary>
            /// Differs from the two-argument overload only in passing target on to the formatter.
            /// </summary>
            private void WriteDeclaration(string name, object target, IFormatter formatter) {
                if (Array.IndexOf(this.keywords, name) != -1) {
                    formatter.Write(StringTable.GetString(21533));
                }
                formatter.WriteDeclaration(name, target);
            }
        }
    }
}
