/*
 * Turns code-model expressions into C# source text through an IFormatter: binary expressions and
 * their operators, query-expression clauses and operations, literals of every primitive kind, and
 * references to types, fields, methods, properties and events. Each writer emits keywords,
 * literals, punctuation and linked references as separate formatter calls and hands subexpressions
 * back to WriteExpression, so nesting of arbitrary depth comes from that mutual recursion.
 * Parenthesizing of binary operands hangs on the shared inBinaryOperand flag, which each binary
 * expression saves, overrides for its operands and restores. Number and type-name rendering read
 * writer state set elsewhere, such as numberFormatStyle, showAttributes, currentType,
 * currentDeclaringType, currentFilter and conflictingNames.
 */
namespace CSharpOutput
{
    using Configuration2;
    using Reflector.CodeModel;
    using System;
    using System.Globalization;

    internal sealed partial class CSharpLanguage : ILanguage
    {
        private sealed partial class CSharpLanguageWriter : ILanguageWriter
        {
            // Methods
            private void WriteBinaryExpression(IBinaryExpression binaryExpression, IFormatter formatter)
            {
                this.AddElidedOffsets(binaryExpression as IElidedOffsetInfo);
                // By default any binary expression that appears as an operand of this one is
                // wrapped in parentheses, which keeps the output's grouping the same as the tree's
                // without checking operator precedence.
                bool parenthesizeOperands = true;
                IFieldReferenceExpression leftField = binaryExpression.Left as IFieldReferenceExpression;
                IBinaryExpression rightBinary = binaryExpression.Right as IBinaryExpression;
                // The one exception is a field OR'd with another OR, as in F | x | y, where the
                // inner OR is written without parentheses. The value is unchanged because | is
                // associative.
                if (((leftField != null) && (rightBinary != null)) && ((binaryExpression.Operator == BinaryOperator.BitwiseOr) && (rightBinary.Operator == BinaryOperator.BitwiseOr)))
                {
                    parenthesizeOperands = false;
                }
                // The flag says whether this expression is itself an operand of an enclosing
                // binary expression. A top-level binary is therefore never wrapped, but a + b
                // under a * c comes out as (a + b) * c.
                if (this.inBinaryOperand)
                {
                    formatter.Write("(");
                }
                // The old value is saved so that the operands see this expression's choice and the
                // caller's state returns afterwards. Restoring it before the closing check makes
                // ")" depend on the same value that decided "(", so the parentheses always
                // balance.
                bool previousInBinaryOperand = this.inBinaryOperand;
                this.inBinaryOperand = parenthesizeOperands;
                this.WriteExpression(binaryExpression.Left, formatter);
                formatter.Write(" ");
                this.WriteBinaryOperator(binaryExpression.Operator, formatter);
                formatter.Write(" ");
                this.WriteExpression(binaryExpression.Right, formatter);
                this.inBinaryOperand = previousInBinaryOperand;
                if (this.inBinaryOperand)
                {
                    formatter.Write(")");
                }
            }

            /// <summary>
            /// Maps each operator to its C# token. The identity and value forms of equality and
            /// inequality share one spelling, since C# writes both as == and !=.
            /// </summary>
            private void WriteBinaryOperator(BinaryOperator binaryOperator, IFormatter formatter)
            {
                switch (binaryOperator)
                {
                    case BinaryOperator.Add:
                        formatter.Write("+");
                        return;

                    case BinaryOperator.Subtract:
                        formatter.Write("-");
                        return;

                    case BinaryOperator.Multiply:
                        formatter.Write("*");
                        return;

                    case BinaryOperator.Divide:
                        formatter.Write("/");
                        return;

                    case BinaryOperator.Modulus:
                        formatter.Write("%");
                        return;

                    case BinaryOperator.ShiftLeft:
                        formatter.Write("<<");
                        return;

                    case BinaryOperator.ShiftRight:
                        formatter.Write(">>");
                        return;

                    case BinaryOperator.IdentityInequality:
                    case BinaryOperator.ValueInequality:
                        formatter.Write("!=");
                        return;

                    case BinaryOperator.IdentityEquality:
                    case BinaryOperator.ValueEquality:
                        formatter.Write("==");
                        return;

                    case BinaryOperator.BitwiseOr:
                        formatter.Write("|");
                        return;

                    case BinaryOperator.BitwiseAnd:
                        formatter.Write("&");
                        return;

                    case BinaryOperator.BitwiseExclusiveOr:
                        formatter.Write("^");
                        return;

                    case BinaryOperator.BooleanOr:
                        formatter.Write("||");
                        return;

                    case BinaryOperator.BooleanAnd:
                        formatter.Write("&&");
                        return;

                    case BinaryOperator.LessThan:
                        formatter.Write("<");
                        return;

                    case BinaryOperator.LessThanOrEqual:
                        formatter.Write("<=");
                        return;

                    case BinaryOperator.GreaterThan:
                        formatter.Write(">");
                        return;

                    case BinaryOperator.GreaterThanOrEqual:
                        formatter.Write(">=");
                        return;
                }
                // Any operator without a case ends up here, and its enum name is carried in the
                // exception message.
                throw new NotSupportedException(binaryOperator.ToString());
            }

            private void WriteQueryContinuation(IQueryContinuation continuation, IFormatter formatter)
            {
                // Written as "into name", then a new line and the continued query body, so the
                // rest of the query starts on its own line.
                formatter.WriteKeyword("into");
                formatter.Write(" ");
                this.WriteDeclaration(continuation.Variable.Name, formatter);
                formatter.WriteLine();
                this.WriteQueryBody(continuation.Body, formatter);
            }

            /// <summary>
            /// Sends each clause to its writer by its runtime interface. A clause that is none of
            /// where, let, from, join or orderby throws NotSupportedException.
            /// </summary>
            private void WriteQueryClause(IQueryClause clause, IFormatter formatter)
            {
                if (clause is IWhereClause)
                {
                    this.WriteWhereClause((IWhereClause) clause, formatter);
                }
                else if (clause is ILetClause)
                {
                    this.WriteLetClause((ILetClause) clause, formatter);
                }
                else if (clause is IFromClause)
                {
                    this.WriteFromClause((IFromClause) clause, formatter);
                }
                else
                {
                    if (!(clause is IJoinClause))
                    {
                        if (clause is IOrderClause)
                        {
                            this.WriteOrderClause((IOrderClause) clause, formatter);
                            return;
                        }
                        throw new NotSupportedException();
                    }
                    this.WriteJoinClause((IJoinClause) clause, formatter);
                }
            }

            /// <summary>
            /// A query ends in either a select or a group operation. Any other operation type
            /// throws NotSupportedException.
            /// </summary>
            private void WriteQueryOperation(IQueryOperation operation, IFormatter formatter)
            {
                if (operation is ISelectOperation)
                {
                    this.WriteSelectOperation((ISelectOperation) operation, formatter);
                }
                else
                {
                    if (!(operation is IGroupOperation))
                    {
                        throw new NotSupportedException();
                    }
                    this.WriteGroupOperation((IGroupOperation) operation, formatter);
                }
            }

            private void WriteFromClause(IFromClause clause, IFormatter formatter)
            {
                // Produces "from x in source". Only the range variable's name is declared here,
                // and the source goes through the general expression writer.
                formatter.WriteKeyword("from");
                formatter.Write(" ");
                this.WriteNoop(clause.Variable.Identifier, formatter);
                this.WriteDeclaration(clause.Variable.Name, formatter);
                formatter.Write(" ");
                formatter.WriteKeyword("in");
                formatter.Write(" ");
                this.WriteExpression(clause.Expression, formatter);
            }

            private void WriteWhereClause(IWhereClause clause, IFormatter formatter)
            {
                formatter.WriteKeyword("where");
                formatter.Write(" ");
                this.WriteExpression(clause.Expression, formatter);
            }

            private void WriteLetClause(ILetClause clause, IFormatter formatter)
            {
                formatter.WriteKeyword("let");
                formatter.Write(" ");
                // Produces "let name = expression".
                this.WriteDeclaration(clause.Variable.Name, formatter);
                formatter.Write(" = ");
                this.WriteExpression(clause.Expression, formatter);
            }

            private void WriteJoinClause(IJoinClause clause, IFormatter formatter)
            {
                // Produces "join x in source on left equals right", followed by "into group" only
                // when the clause has an Into variable.
                formatter.WriteKeyword("join");
                formatter.Write(" ");
                this.WriteDeclaration(clause.Variable.Name, formatter);
                formatter.Write(" ");
                formatter.WriteKeyword("in");
                formatter.Write(" ");
                this.WriteExpression(clause.In, formatter);
                formatter.Write(" ");
                formatter.WriteKeyword("on");
                formatter.Write(" ");
                this.WriteExpression(clause.On, formatter);
                formatter.Write(" ");
                formatter.WriteKeyword("equals");
                formatter.Write(" ");
                this.WriteExpression(clause.Equality, formatter);
                if (clause.Into != null)
                {
                    formatter.Write(" ");
                    formatter.WriteKeyword("into");
                    formatter.Write(" ");
                    this.WriteDeclaration(clause.Into.Name, formatter);
                }
            }

            private void WriteOrderClause(IOrderClause clause, IFormatter formatter)
            {
                formatter.WriteKeyword("orderby");
                formatter.Write(" ");
                this.WriteExpression(clause.Expression, formatter);
                // Ascending order is the C# default, so only the Descending direction adds a
                // keyword.
                if (clause.Direction == OrderDirection.Descending)
                {
                    formatter.Write(" ");
                    formatter.WriteKeyword("descending");
                }
            }

            private void WriteSelectOperation(ISelectOperation operation, IFormatter formatter)
            {
                formatter.WriteKeyword("select");
                formatter.Write(" ");
                this.WriteExpression(operation.Expression, formatter);
            }

            private void WriteGroupOperation(IGroupOperation operation, IFormatter formatter)
            {
                formatter.WriteKeyword("group");
                formatter.Write(" ");
                // Produces "group item by key".
                this.WriteExpression(operation.Item, formatter);
                formatter.Write(" ");
                formatter.WriteKeyword("by");
                formatter.Write(" ");
                this.WriteExpression(operation.Key, formatter);
            }

            private void WriteSnippetExpression(ISnippetExpression expression, IFormatter formatter)
            {
                // The raw snippet text is emitted through the formatter's comment channel, not as
                // code.
                formatter.WriteComment(expression.Value);
            }

            /// <summary>
            /// The value's runtime type picks the literal form. Null, char and string come first,
            /// then the integer types, the floating types, decimal, and finally bool. Any other
            /// type throws ArgumentException.
            /// </summary>
            private void WriteLiteralExpression(ILiteralExpression expression, IFormatter formatter)
            {
                if (expression.Value == null)
                {
                    formatter.WriteLiteral("null");
                }
                else if (expression.Value is char)
                {
                    this.WriteCharLiteral((char) expression.Value, formatter);
                }
                else if (expression.Value is string)
                {
                    this.WriteStringLiteral((string) expression.Value, formatter);
                }
                else if (expression.Value is byte)
                {
                    this.WriteNumericLiteral((byte) expression.Value, formatter);
                }
                else if (expression.Value is sbyte)
                {
                    this.WriteNumericLiteral((sbyte) expression.Value, formatter);
                }
                else if (expression.Value is short)
                {
                    this.WriteNumericLiteral((short) expression.Value, formatter);
                }
                else if (expression.Value is ushort)
                {
                    this.WriteNumericLiteral((ushort) expression.Value, formatter);
                }
                else if (expression.Value is int)
                {
                    this.WriteNumericLiteral((int) expression.Value, formatter);
                }
                else if (expression.Value is uint)
                {
                    this.WriteNumericLiteral((uint) expression.Value, formatter);
                }
                else if (expression.Value is long)
                {
                    this.WriteNumericLiteral((long) expression.Value, formatter);
                    // An L suffix follows the digits so the literal keeps a 64-bit type. For
                    // example, 5L would otherwise be read back as an int.
                    formatter.WriteLiteral("L");
                }
                else if (expression.Value is ulong)
                {
                    this.WriteNumericLiteral((ulong) expression.Value, formatter);
                    formatter.WriteLiteral("L");
                }
                else if (expression.Value is float)
                {
                    float floatValue = (float) expression.Value;
                    if (float.IsNaN(floatValue))
                    {
                        this.WriteNonFiniteLiteral(formatter, "float", "NaN", "JSFloat");
                    }
                    else if (float.IsPositiveInfinity(floatValue))
                    {
                        this.WriteNonFiniteLiteral(formatter, "float", "PositiveInfinity", "JSFloat");
                    }
                    else if (float.IsNegativeInfinity(floatValue))
                    {
                        this.WriteNonFiniteLiteral(formatter, "-", "NaN", "JSFloat");
                    }
                    else
                    {
                        // The invariant culture keeps '.' as the decimal separator whatever the
                        // machine's locale is, and the F suffix marks the literal as float, so
                        // 1.5f becomes "1.5F".
                        formatter.WriteLiteral(floatValue.ToString(CultureInfo.InvariantCulture) + "F");
                    }
                }
                else if (expression.Value is double)
                {
                    double doubleValue = (double) expression.Value;
                    if (double.IsNaN(doubleValue))
                    {
                        this.WriteNonFiniteLiteral(formatter, "float", "NaN", "JSNumber");
                    }
                    else if (double.IsPositiveInfinity(doubleValue))
                    {
                        this.WriteNonFiniteLiteral(formatter, "float", "PositiveInfinity", "JSNumber");
                    }
                    else if (double.IsNegativeInfinity(doubleValue))
                    {
                        this.WriteNonFiniteLiteral(formatter, "-", "NaN", "JSNumber");
                    }
                    else
                    {
                        // "R" formats the value so that it parses back to the same double. When
                        // the value equals its truncation to long, ".0" is appended, so 3.0
                        // becomes "3.0" rather than the int literal "3", while 2.5 stays "2.5".
                        formatter.WriteLiteral(doubleValue.ToString("R", CultureInfo.InvariantCulture) + ((doubleValue == ((double) ((long) doubleValue))) ? ".0" : string.Empty));
                    }
                }
                else if (expression.Value is decimal)
                {
                    decimal decimalValue = (decimal) expression.Value;
                    // The M suffix marks a decimal literal, so 1.25m becomes "1.25M".
                    formatter.WriteLiteral(decimalValue.ToString(CultureInfo.InvariantCulture));
                    formatter.WriteLiteral("M");
                }
                else
                {
                    if (!(expression.Value is bool))
                    {
                        throw new ArgumentException("Unsupported value type.", "value");
                    }
                    bool boolValue = (bool) expression.Value;
                    formatter.WriteLiteral(boolValue ? "true" : "false");
                }
            }

            private void WriteNumericLiteral(IConvertible value, IFormatter formatter)
            {
                // The cast assumes every numeric value passed in also implements IFormattable, as
                // all the integer types that WriteLiteralExpression passes here do.
                IFormattable formattable = (IFormattable) value;
                // GetNumberFormatStyle returns only Decimal or Hexadecimal, so one of the two
                // cases below always runs.
                NumberFormatStyle style = this.GetNumberFormatStyle(value);
                switch (style)
                {
                    case NumberFormatStyle.Decimal:
                        formatter.WriteLiteral(formattable.ToString(null, CultureInfo.InvariantCulture));
                        return;

                    case NumberFormatStyle.Hexadecimal:
                        // "X" gives uppercase hex digits, so 255 becomes "0xFF".
                        formatter.WriteLiteral("0x" + formattable.ToString("X", CultureInfo.InvariantCulture));
                        return;
                }
            }

            /// <summary>
            /// An explicit Decimal or Hexadecimal setting always wins. Under Default, the value itself
            /// decides the style.
            /// </summary>
            private NumberFormatStyle GetNumberFormatStyle(IConvertible value)
            {
                NumberFormatStyle style = this.numberFormatStyle;
                if (style != NumberFormatStyle.Default)
                {
                    return style;
                }
                // A ulong is cast directly rather than through ToInt64, because ToInt64 throws
                // OverflowException for values above long.MaxValue.
                long number = (value is ulong) ? ((long) ((ulong) value)) : value.ToInt64(CultureInfo.InvariantCulture);
                // The rules, traced: 15 is below 16 and stays decimal. 17 and 255 are not
                // multiples of ten and become 0x11 and 0xFF. 20 and 500 are round and below 1000,
                // so they stay decimal. 1000 is round but not below 1000 and becomes 0x3E8.
                // Negative numbers are always below 16 and stay decimal.
                if (number < 0x10L)
                {
                    return NumberFormatStyle.Decimal;
                }
                if ((number % ((long) 10L)) != 0L)
                {
                    return NumberFormatStyle.Hexadecimal;
                }
                if (number < 0x3e8L)
                {
                    return NumberFormatStyle.Decimal;
                }
                return NumberFormatStyle.Hexadecimal;
            }

            /// <summary>
            /// Writes a parenthesized dotted chain made of the type reference, the left literal,
            /// the type reference again and the right literal. The type name is written as a
            /// reference with an empty description and no target.
            /// </summary>
            private void WriteNonFiniteLiteral(IFormatter formatter, string leftLiteral, string rightLiteral, string typeName)
            {
                formatter.Write("(");
                formatter.WriteReference(typeName, string.Empty, null);
                formatter.Write(".");
                formatter.WriteLiteral(leftLiteral);
                formatter.Write(".");
                formatter.WriteReference(typeName, string.Empty, null);
                formatter.Write(".");
                formatter.WriteLiteral(rightLiteral);
                formatter.Write(")");
            }

            /// <summary>
            /// Passing null for typeArguments means the overload below takes the arguments from the
            /// reference itself when it needs them.
            /// </summary>
            private void WriteTypeReference(ITypeReference typeReference, IFormatter formatter, string description, object target)
            {
                this.WriteTypeReference(typeReference, formatter, description, target, null);
            }

            private void WriteTypeReference(ITypeReference typeReference, IFormatter formatter, string description, object target, IType[] typeArguments)
            {
                // The name is settled first through one of several qualification branches. The
                // generic-argument list is appended afterwards, in a second stage.
                string name = typeReference.Name;
                // A System type that has a keyword alias, such as Int32, is written as its
                // keyword, and no other qualification applies.
                if ((typeReference.Namespace == "System") && keywordAliases.Contains(name))
                {
                    name = (string) keywordAliases[name];
                }
                else
                {
                    ITypeReference owner = typeReference.Owner as ITypeReference;
                    // The full name is used when attributes are shown, or when a non-generic type
                    // name is hidden by a parameter of the current method. The '+' that marks
                    // nesting in the full name becomes '.', as C# writes it.
                    if (this.showAttributes || (this.IsAmbiguousName(name) && (typeReference.GenericArguments.Count == 0)))
                    {
                        name = MemberNameFormatter.GetFullName(typeReference).Replace("+", ".");
                    }
                    else if ((owner != null) && ((!owner.Equals(this.currentType) && !owner.Equals(this.currentDeclaringType)) || ((this.currentFilter != null) && !this.currentFilter.IsNameAvailable(typeReference.Name))))
                    {
                        // A nested type is prefixed with its owner when the owner is neither the
                        // type being written nor its declaring type, or when the filter hides the
                        // name. Type arguments are split between owner and nested type: for
                        // Outer<int>.Inner<string>, the list [int, string] gives [int] to Outer
                        // and keeps [string] for Inner.
                        if (typeArguments == null)
                        {
                            ITypeCollection genericArguments = typeReference.GenericArguments;
                            typeArguments = new IType[genericArguments.Count];
                            genericArguments.CopyTo(typeArguments, 0);
                        }
                        int ownerArgumentCount = 0;
                        if (typeArguments.Length > 0)
                        {
                            // The owner reference may carry no arguments of its own. In that case
                            // the count comes from the resolved declaration, and it stays 0 if the
                            // owner cannot be resolved.
                            ownerArgumentCount = owner.GenericArguments.Count;
                            if (ownerArgumentCount == 0)
                            {
                                ITypeDeclaration declaration = owner.Resolve();
                                if (declaration != null)
                                {
                                    ownerArgumentCount = declaration.GenericArguments.Count;
                                }
                            }
                        }
                        IType[] ownerArguments = null;
                        // When there are fewer arguments than the owner needs, ownerArguments
                        // stays null. The owner is then written from its own reference, and the
                        // nested type keeps the whole list.
                        if (typeArguments.Length >= ownerArgumentCount)
                        {
                            ownerArguments = new IType[ownerArgumentCount];
                            Array.Copy(typeArguments, 0, ownerArguments, 0, ownerArguments.Length);
                        }
                        // Recursing with the owner as the target lets a chain of nested owners
                        // each be qualified in turn, outermost first.
                        this.WriteTypeReference(owner, formatter, string.Empty, owner, ownerArguments);
                        formatter.Write(".");
                        if (ownerArguments != null)
                        {
                            IType[] remainingArguments = new IType[typeArguments.Length - ownerArguments.Length];
                            Array.Copy(typeArguments, ownerArguments.Length, remainingArguments, 0, remainingArguments.Length);
                            typeArguments = remainingArguments;
                        }
                    }
                    else
                    {
                        // The moniker adds "``" and the arity to generic names, so List``1 and a
                        // non-generic List are checked against conflictingNames separately.
                        string moniker = name;
                        int argumentCount = typeReference.GenericArguments.Count;
                        if (argumentCount != 0)
                        {
                            moniker = moniker + "``" + argumentCount.ToString(CultureInfo.InvariantCulture);
                        }
                        // Only a top-level type whose moniker is listed as conflicting is written
                        // fully qualified.
                        if ((owner == null) && (this.conflictingNames != null) && this.conflictingNames.Contains(moniker))
                        {
                            name = MemberNameFormatter.GetFullName(typeReference).Replace("+", ".");
                        }
                        else
                        {
                            string namespaceName = typeReference.Namespace;
                            if ((namespaceName != null) && (namespaceName.Length != 0))
                            {
                                string lastNamespacePart = namespaceName;
                                int index = lastNamespacePart.LastIndexOf('.');
                                if (index != -1)
                                {
                                    lastNamespacePart = lastNamespacePart.Substring(index + 1);
                                }
                                // When the type's name equals the last segment of its namespace,
                                // the whole namespace is prefixed. For example, type Foo in
                                // namespace A.Foo is written "A.Foo.Foo".
                                if (lastNamespacePart == name)
                                {
                                    name = namespaceName + "." + name;
                                }
                            }
                        }
                    }
                }

                // A non-null GenericType means this reference is a constructed generic. Its name
                // is linked to the generic definition, not to the target.
                ITypeReference genericType = typeReference.GenericType;
                if (genericType != null)
                {
                    // A one-argument generic from System whose name matches this string-table
                    // entry is written as its argument's type followed by a suffix taken from the
                    // table. It returns at once, so no argument list follows.
                    if ((typeReference.Name == Resources2.StringTable.GetString(31494)) && (typeReference.Namespace == "System") && (typeReference.GenericArguments.Count == 1))
                    {
                        this.WriteType(typeReference.GenericArguments[0], formatter);
                        formatter.WriteReference(Resources2.StringTable.GetString(11352), description, genericType);
                        return;
                    }
                    formatter.WriteReference(name, description, genericType);
                    // When no arguments were handed down, for example from the nested-type split
                    // above, they are copied from the reference.
                    if (typeArguments == null)
                    {
                        ITypeCollection genericArguments2 = typeReference.GenericArguments;
                        typeArguments = new IType[genericArguments2.Count];
                        genericArguments2.CopyTo(typeArguments, 0);
                    }
                    this.WriteGenericParameters(typeArguments, formatter);
                }
                else
                {
                    formatter.WriteReference(name, description, target);
                    // A non-generic reference gets an argument list only when one was handed down,
                    // which happens for a nested type that received the remaining arguments after
                    // its owner took its share.
                    if (typeArguments != null)
                    {
                        this.WriteGenericParameters(typeArguments, formatter);
                    }
                }
            }

            private void WriteFieldReference(IFieldReference fieldReference, IFormatter formatter)
            {
                this.WriteIdentifierReference(fieldReference.Name, this.GetFieldSignature(fieldReference), fieldReference, formatter);
            }

            private void WriteMethodReference(IMethodReference methodReference, IFormatter formatter)
            {
                // A constructed generic method is linked to its generic definition, while the
                // signature text is still computed from the constructed reference.
                IMethodReference genericMethod = methodReference.GenericMethod;
                if (genericMethod != null)
                {
                    this.WriteIdentifierReference(methodReference.Name, this.GetMethodSignature(methodReference), genericMethod, formatter);
                    // If any type argument is an anonymous type, the whole argument list is left
                    // out, because an anonymous type has no name that C# source could spell.
                    bool hasAnonymousArgument = false;
                    ITypeCollection genericArguments = methodReference.GenericArguments;
                    for (int index = 0; index < genericArguments.Count; index++)
                    {
                        if (this.IsAnonymousType(genericArguments[index]))
                        {
                            hasAnonymousArgument = true;
                            break;
                        }
                    }
                    if (!hasAnonymousArgument)
                    {
                        this.WriteGenericParameters(genericArguments, formatter);
                    }
                }
                else
                {
                    this.WriteIdentifierReference(methodReference.Name, this.GetMethodSignature(methodReference), methodReference, formatter);
                }
            }

            private void WritePropertyReference(IPropertyReference propertyReference, IFormatter formatter)
            {
                this.WriteIdentifierReference(propertyReference.Name, this.GetPropertySignature(propertyReference), propertyReference, formatter);
            }

            private void WriteEventReference(IEventReference eventReference, IFormatter formatter)
            {
                this.WriteIdentifierReference(eventReference.Name, this.GetEventSignature(eventReference), eventReference, formatter);
            }

            /// <summary>
            /// A type name that a parameter of the method being written hides.
            /// </summary>
            private bool IsAmbiguousName(string name)
            {
                return (this.currentFilter != null) && !this.currentFilter.IsNameAvailable(name);
            }

            /// <summary>
            /// The compiler names anonymous types "&lt;&gt;f__AnonymousType" and a number.
            /// </summary>
            private bool IsAnonymousType(IType type)
            {
                ITypeReference typeReference = type as ITypeReference;
                // Both tests use ordinal comparison, so culture-specific string rules cannot
                // change the result.
                return (typeReference != null) && typeReference.Name.StartsWith("<>", StringComparison.Ordinal) && (typeReference.Name.IndexOf("AnonymousType", StringComparison.Ordinal) != -1);
            }

            public void WriteStatement(IStatement statement)
            {
                // Uses the formatter stored on the writer, letting callers write a statement
                // without passing one in.
                this.WriteStatement(statement, this.formatter);
            }
        }
    }
}
