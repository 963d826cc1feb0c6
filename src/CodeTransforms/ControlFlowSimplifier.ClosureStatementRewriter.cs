/*
 * Rewrites lowered closure code and dynamic call-site code in a code model back into source-level
 * forms. ConditionPruner turns a call whose first argument is a recognised call-site field into a
 * dynamic member call, property read, assignment, indexer, cast or operator, using tables keyed by
 * that site field. ClosureStatementRewriter works block by block: it replaces a closure-class
 * instance with one local per captured field, records which field reads map to which local, drops
 * statements that only copy values into those fields, and folds a cached "if (x == null) x = new
 * D(...)" delegate into an inline anonymous method built from a cleaned copy of the target method.
 * Its replacement tables and identifier counter are shared by every block and nested body that one
 * instance rewrites, so a block's mappings are recorded before its statements are rewritten by the
 * base class. ContinuationAppender substitutes a variable for each match of one variable, argument
 * or property reference.
 */
using System;
using System.Collections;
using CodeModelCopying;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;

namespace CodeTransforms
{
    internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
    {
        private sealed partial class ConditionPruner : RewriterBase
        {
            /// <summary>
            /// Each rewrite is checked against the site tables in a fixed order, and the first
            /// table holding the site field wins. A call that fails the name, argument-count or
            /// field-name tests, or that matches no table, falls through to the base rewrite with
            /// only its children rewritten. Each rewritten node is transformed again, so site calls
            /// nested in its receiver or arguments are rewritten too.
            /// </summary>
            public override IExpression TransformMethodInvokeExpression(IMethodInvokeExpression expression)
            {
                IMethodReferenceExpression methodReference = expression.Method as IMethodReferenceExpression;
                if (methodReference != null)
                {
                    // The call must carry at least the site field and a receiver: argument 0 is
                    // always the site and argument 1 the receiver or operand in every builder
                    // below.
                    if (methodReference.Method.Name == Resources2.StringTable.GetString(21509) && expression.Arguments.Count >= 2)
                    {
                        IFieldReferenceExpression fieldReference = expression.Arguments[0] as IFieldReferenceExpression;
                        if (fieldReference != null)
                        {
                            if (fieldReference.Field.Name.StartsWith(Resources2.StringTable.GetString(68006)))
                            {
                                // Example: with arguments (site, obj, a, b) and
                                // directCallMap[site] holding "M", the call becomes the late-bound
                                // invocation obj.M(a, b).
                                if (directCallMap.ContainsKey(fieldReference))
                                {
                                    MethodInvokeExpression r = CreateMethodInvoke(expression, fieldReference);
                                    return TransformMethodInvokeExpression(r);
                                }

                                // Property reads use only argument 1 as the target, and any later
                                // arguments are ignored.
                                if (dynamicPropertyMap.ContainsKey(fieldReference))
                                {
                                    DynamicPropertyReferenceExpression r = CreateDynamicProperty(expression, fieldReference);
                                    return TransformDynamicPropertyReferenceExpression(r);
                                }

                                // assignMap names a member to set; CreateAdd shows how the
                                // arguments are laid out.
                                if (assignMap.ContainsKey(fieldReference))
                                {
                                    AssignExpression r = CreateAdd(expression, fieldReference);
                                    return TransformAssignExpression(r);
                                }

                                // Only the presence of the site in dynamicIndexerMap matters here,
                                // because the value stored against it is never read.
                                if (dynamicIndexerMap.ContainsKey(fieldReference))
                                {
                                    DynamicPropertyIndexerExpression r = CreateIndexer(expression, fieldReference);
                                    return TransformDynamicPropertyIndexerExpression(r);
                                }

                                // As with the indexer table, only membership is checked;
                                // CreateRemove builds the element-setting shape.
                                if (assignTargetMap.ContainsKey(fieldReference))
                                {
                                    AssignExpression r = CreateRemove(expression, fieldReference);
                                    return TransformAssignExpression(r);
                                }

                                // A cast site turns "call(site, value)" into "(T)value", where T
                                // is the type stored for the site.
                                if (castTypeMap.ContainsKey(fieldReference))
                                {
                                    IType delegateType = (IType) castTypeMap[fieldReference];

                                    CastExpression r = new CastExpression();
                                    r.TargetType = delegateType;
                                    r.Expression = expression.Arguments[1];

                                    // Offsets recorded for the site are carried onto the cast only
                                    // when the new node exposes IElidedOffsetInfo, and otherwise
                                    // they are dropped. The stored value must be an ArrayList of
                                    // ints, or the cast in the loop throws.
                                    if (elidedOffsetMap.Contains(fieldReference))
                                    {
                                        IElidedOffsetInfo eo = r as IElidedOffsetInfo;
                                        if (eo != null)
                                        {
                                            foreach (int offset in (ArrayList) elidedOffsetMap[fieldReference])
                                            {
                                                eo.AddElidedOffset(offset);
                                            }
                                        }
                                    }

                                    return TransformCastExpression(r);
                                }

                                if (dynamicUnaryMap.ContainsKey(fieldReference))
                                {
                                    // Unary sites read their operand from argument 1 only, while
                                    // binary sites below read arguments 1 and 2.
                                    DynamicUnaryExpression r = CreateDynamicUnaryExpression(expression, fieldReference);
                                    return TransformDynamicUnaryExpression(r);
                                }

                                if (dynamicBinaryMap.ContainsKey(fieldReference))
                                {
                                    DynamicBinaryExpression r = CreateDynamicBinaryExpression(expression, fieldReference);
                                    return TransformDynamicBinaryExpression(r);
                                }
                            }
                        }
                    }
                }
                return base.TransformMethodInvokeExpression(expression);
            }

            /// <summary>
            /// Builds a late-bound call. The receiver is argument 1, the member name comes from
            /// directCallMap, and the arguments from index 2 onward become the call's arguments in
            /// order. Both new nodes keep the original IL offset, so position mapping still points
            /// at the site call.
            /// </summary>
            private MethodInvokeExpression CreateMethodInvoke(IMethodInvokeExpression expression, IFieldReferenceExpression site)
            {
                DynamicMethodReferenceExpression method = new DynamicMethodReferenceExpression();
                method.Target = expression.Arguments[1];
                method.MethodName = (string)directCallMap[site];
                method.IlOffset = expression.IlOffset;
                MethodInvokeExpression invoke = new MethodInvokeExpression();
                invoke.Method = method;
                // Starting at 2 skips the site field and the receiver, so a site call with exactly
                // two arguments produces a call with none.
                for (int i = 2; i < expression.Arguments.Count; i++)
                {
                    invoke.Arguments.Add(expression.Arguments[i]);
                }
                invoke.IlOffset = expression.IlOffset;
                return invoke;
            }

            private DynamicPropertyReferenceExpression CreateDynamicProperty(IMethodInvokeExpression expression, IFieldReferenceExpression site)
            {
                return CreateDynamicProperty(expression.Arguments[1], (string)dynamicPropertyMap[site], expression.IlOffset);
            }

            /// <summary>
            /// Property reads, member assignments and indexers all share this helper. A null name
            /// gives a nameless property reference, which the indexer uses as its target.
            /// </summary>
            private static DynamicPropertyReferenceExpression CreateDynamicProperty(IExpression target, string name, int ilOffset)
            {
                DynamicPropertyReferenceExpression property = new DynamicPropertyReferenceExpression();
                property.Target = target;
                property.PropertyName = name;
                property.IlOffset = ilOffset;
                return property;
            }

            /// <summary>
            /// A site that sets a member: "target.Name = value".
            /// </summary>
            private AssignExpression CreateAdd(IMethodInvokeExpression expression, IFieldReferenceExpression site)
            {
                // Example: arguments (site, obj, v) with assignMap[site] holding "P" give "obj.P =
                // v". Argument 2 is read unconditionally, so such a site needs at least three
                // arguments.
                AssignExpression assign = new AssignExpression();
                assign.Target = CreateDynamicProperty(expression.Arguments[1], (string)assignMap[site], expression.IlOffset);
                assign.Expression = expression.Arguments[2];
                assign.IlOffset = expression.IlOffset;
                return assign;
            }

            private DynamicPropertyIndexerExpression CreateIndexer(IMethodInvokeExpression expression, IFieldReferenceExpression site)
            {
                // The site is not consulted, and every argument after the receiver becomes an
                // index.
                return CreateIndexer(expression, expression.Arguments.Count);
            }

            /// <summary>
            /// The end index is exclusive, which lets the caller decide whether the last argument
            /// is an index or a value. Example: arguments (site, obj, i, j) with end 4 give obj[i,
            /// j].
            /// </summary>
            private static DynamicPropertyIndexerExpression CreateIndexer(IMethodInvokeExpression expression, int end)
            {
                DynamicPropertyIndexerExpression indexer = new DynamicPropertyIndexerExpression();
                // The receiver is wrapped in a nameless property reference, and that reference
                // serves as the indexer's target.
                indexer.Target = CreateDynamicProperty(expression.Arguments[1], null, expression.IlOffset);
                for (int i = 2; i < end; i++)
                {
                    indexer.Indices.Add(expression.Arguments[i]);
                }
                indexer.IlOffset = expression.IlOffset;
                return indexer;
            }

            /// <summary>
            /// A site that sets an element: "target[index] = value", the value being the last
            /// argument.
            /// </summary>
            private AssignExpression CreateRemove(IMethodInvokeExpression expression, IFieldReferenceExpression site)
            {
                // Example: arguments (site, obj, i, j, v) pass end 4, so the indices are i and j
                // and v becomes the assigned value.
                AssignExpression assign = new AssignExpression();
                assign.Target = CreateIndexer(expression, expression.Arguments.Count - 1);
                assign.Expression = expression.Arguments[expression.Arguments.Count - 1];
                assign.IlOffset = expression.IlOffset;
                return assign;
            }

            /// <summary>
            /// The operation of the site is noted by its System.Linq.Expressions.ExpressionType
            /// value.
            /// </summary>
            private DynamicUnaryExpression CreateDynamicUnaryExpression(IMethodInvokeExpression expression, IFieldReferenceExpression site)
            {
                DynamicUnaryExpression unary = new DynamicUnaryExpression();
                // The stored value is unboxed as int, so the table must hold ints. Example: a
                // stored 82 yields BitwiseNot, while any code not listed, such as 28, falls to
                // Negate instead of being rejected.
                switch ((int)dynamicUnaryMap[site])
                {
                    case 34: unary.Operator = UnaryOperator.BooleanNot; break;
                    case 82: unary.Operator = UnaryOperator.BitwiseNot; break;
                    case 54: unary.Operator = UnaryOperator.PreIncrement; break;
                    case 44: unary.Operator = UnaryOperator.PreDecrement; break;
                    default: unary.Operator = UnaryOperator.Negate; break;
                }
                // Only argument 1 is read. The operator alone decides between not, prefix
                // increment or decrement, and negation.
                unary.Expression = expression.Arguments[1];
                unary.IlOffset = expression.IlOffset;
                return unary;
            }

            private DynamicBinaryExpression CreateDynamicBinaryExpression(IMethodInvokeExpression expression, IFieldReferenceExpression site)
            {
                DynamicBinaryExpression binary = new DynamicBinaryExpression();
                // Two codes map to Add and two to Subtract. Any code missing from the list yields
                // Multiply, so an unmapped code still produces an expression.
                switch ((int)dynamicBinaryMap[site])
                {
                    case 0: case 1: binary.Operator = BinaryOperator.Add; break;
                    case 2: binary.Operator = BinaryOperator.BitwiseAnd; break;
                    case 3: binary.Operator = BinaryOperator.BooleanAnd; break;
                    case 12: binary.Operator = BinaryOperator.Divide; break;
                    case 13: binary.Operator = BinaryOperator.ValueEquality; break;
                    case 14: binary.Operator = BinaryOperator.BitwiseExclusiveOr; break;
                    case 15: binary.Operator = BinaryOperator.GreaterThan; break;
                    case 16: binary.Operator = BinaryOperator.GreaterThanOrEqual; break;
                    case 19: binary.Operator = BinaryOperator.ShiftLeft; break;
                    case 20: binary.Operator = BinaryOperator.LessThan; break;
                    case 21: binary.Operator = BinaryOperator.LessThanOrEqual; break;
                    case 25: binary.Operator = BinaryOperator.Modulus; break;
                    case 35: binary.Operator = BinaryOperator.ValueInequality; break;
                    case 36: binary.Operator = BinaryOperator.BitwiseOr; break;
                    case 37: binary.Operator = BinaryOperator.BooleanOr; break;
                    case 41: binary.Operator = BinaryOperator.ShiftRight; break;
                    case 42: case 43: binary.Operator = BinaryOperator.Subtract; break;
                    default: binary.Operator = BinaryOperator.Multiply; break;
                }
                // The left and right operands are arguments 1 and 2 in that order, so operand
                // order matches the site call.
                binary.Left = expression.Arguments[1];
                binary.Right = expression.Arguments[2];
                binary.IlOffset = expression.IlOffset;
                return binary;
            }

            /// <summary>
            /// These site tables are keyed by the site field-reference expression. directCallMap,
            /// dynamicPropertyMap and assignMap hold member names as strings, castTypeMap holds an
            /// IType, the unary and binary tables hold int operation codes, and elidedOffsetMap
            /// holds an ArrayList of int offsets. A lookup with a field reference taken from the
            /// tree finds an entry only if equality of these expressions compares their contents.
            /// </summary>
            private readonly Hashtable directCallMap = new Hashtable();
            private readonly Hashtable dynamicPropertyMap = new Hashtable();
            private readonly Hashtable assignMap = new Hashtable();
            private readonly Hashtable dynamicIndexerMap = new Hashtable();
            private readonly Hashtable assignTargetMap = new Hashtable();
            private readonly Hashtable castTypeMap = new Hashtable();
            private readonly Hashtable dynamicUnaryMap = new Hashtable();
            private readonly Hashtable dynamicBinaryMap = new Hashtable();
            private readonly Hashtable elidedOffsetMap = new Hashtable();
            private readonly Hashtable reserveMap = new Hashtable();
        }

        private sealed class StatementCollector : CodeModelWalker
        {
            public static ArrayList CollectStatements(IConditionStatement conditionStatement)
            {
                // A fresh collector is created for each call, so lists returned by separate calls
                // never share entries.
                StatementCollector transform = new StatementCollector();
                transform.VisitConditionStatement(conditionStatement);
                return transform.collectedStatements;
            }

            private readonly ArrayList collectedStatements = new ArrayList();
        }

        private sealed class ClosureStatementRewriter : RewriterBase
        {
            /// <summary>
            /// Two passes run over the block before the base rewrite. The first dissolves closure
            /// instances into locals, and the second inlines cached delegates. Because both run
            /// first, the field-read mappings they record already apply when the base class
            /// rewrites the block's statements, including the ones just inserted.
            /// </summary>
            public override IStatement TransformBlockStatement(IBlockStatement statement)
            {
                for (int i = 0; i < statement.Statements.Count; i++)
                {
                    // This matches "v = new C { ... }", where C's name marks it as a closure type
                    // and the constructor takes no arguments.
                    IAssignExpression assignment = PatternMatcher.GetAssignExpression(statement.Statements[i]);
                    if (assignment != null)
                    {
                        IVariableReferenceExpression variableReference = assignment.Target as IVariableReferenceExpression;
                        IObjectCreateExpression objectCreate = assignment.Expression as IObjectCreateExpression;
                        if (variableReference != null && objectCreate != null && objectCreate.Arguments.Count == 0 && PatternMatcher.IsMemberInitializerExpression(objectCreate.Initializer))
                        {
                            ITypeReference typeReference = objectCreate.Type as ITypeReference;
                            ITypeDeclaration delegateDeclaration = ResolveClosureType(typeReference);
                            if (delegateDeclaration != null)
                            {
                                // Member initializers become separate assignments inserted right
                                // after the creation, in their original order: initializer j goes
                                // to position i + j + 1. Example: "v = new C { A = 1, B = 2 }" at
                                // index 5 gives "v.A = 1" at 6 and "v.B = 2" at 7.
                                if ((objectCreate.Initializer != null) && (objectCreate.Initializer.Expressions.Count > 0))
                                {
                                    for (int j = 0; j < objectCreate.Initializer.Expressions.Count; j++)
                                    {
                                        IMemberInitializerExpression memberInitializer = (IMemberInitializerExpression) objectCreate.Initializer.Expressions[j];
                                        IAssignExpression assign = new AssignExpression();
                                        assign.Expression = memberInitializer.Value;
                                        // Every node this rewriter synthesizes gets -2 as its IL
                                        // offset. Field targets get it too, so they carry the same
                                        // offset as the table keys built below.
                                        assign.IlOffset = -2;
                                        if (memberInitializer.Member is IPropertyReference)
                                        {
                                            IPropertyReferenceExpression propertyReference = new PropertyReferenceExpression();
                                            propertyReference.Property = (IPropertyReference) memberInitializer.Member;
                                            propertyReference.Target = assignment.Target;
                                            propertyReference.IlOffset = memberInitializer.IlOffset;
                                            assign.Target = propertyReference;
                                        }
                                        if (memberInitializer.Member is IFieldReference)
                                        {
                                            IFieldReferenceExpression fieldReference = new FieldReferenceExpression();
                                            fieldReference.Field = (IFieldReference) memberInitializer.Member;
                                            fieldReference.Target = assignment.Target;
                                            fieldReference.IlOffset = -2;
                                            assign.Target = fieldReference;
                                        }
                                        IExpressionStatement expressionStatement = new ExpressionStatement();
                                        expressionStatement.Expression = assign;
                                        statement.Statements.Insert(i + j + 1, expressionStatement);
                                    }
                                    // The initializer is cleared because its members now exist as
                                    // separate statements.
                                    objectCreate.Initializer = null;
                                }
                                // The creation statement itself is removed. The closure variable
                                // then survives only as the target of the inserted member
                                // assignments and field reads, which the tables below redirect to
                                // locals.
                                statement.Statements.RemoveAt(i);
                                // Fields are walked from last to first while inserting at i each
                                // time, which leaves the declarations in field order ahead of the
                                // member assignments. Example: fields A and B insert B at i, then
                                // A at i, giving "A; B;" followed by the assignments.
                                for (int j = delegateDeclaration.Fields.Count - 1; j >= 0; j--)
                                {
                                    IFieldDeclaration field = delegateDeclaration.Fields[j];
                                    capturedFieldNames.Add(field.Name);
                                    IVariableDeclaration delegateVariable = new VariableDeclaration();
                                    delegateVariable.Name = field.Name;
                                    delegateVariable.VariableType = field.FieldType;
                                    // Locals get negative identifiers counted down from -1, and
                                    // the counter is shared with IdentifierSource, so no two
                                    // synthesized variables in one rewrite share an identifier.
                                    // Example: a closure with two fields yields -1 and -2, and the
                                    // next nested body starts at -3.
                                    delegateVariable.Identifier = identifierCounter--;
                                    delegateVariable.Symbol = true;
                                    delegateVariable.IntroducedViaAnonymousMethod = true;
                                    IVariableDeclarationExpression delegateDeclarationExpression = new
                                        VariableDeclarationExpression();
                                    delegateDeclarationExpression.Variable = delegateVariable;
                                    delegateDeclarationExpression.IlOffset = -2;
                                    IExpressionStatement delegateDeclarationStatement = new ExpressionStatement();
                                    delegateDeclarationStatement.Expression = delegateDeclarationExpression;
                                    statement.Statements.Insert(i, delegateDeclarationStatement);
                                    IVariableReferenceExpression delegateVariableReference = PatternMatcher.CreateVariableReferenceExpression(delegateVariable);
                                    IFieldReferenceExpression fieldReferenceFromVariable = new FieldReferenceExpression();
                                    fieldReferenceFromVariable.Target = variableReference;
                                    fieldReferenceFromVariable.Field = field;
                                    fieldReferenceFromVariable.IlOffset = -2;
                                    // Reads of "v.field" and of "this.field" both map to the new
                                    // local. Hashtable.Add throws ArgumentException if an equal
                                    // key is already present.
                                    replacementByField.Add(fieldReferenceFromVariable, delegateVariableReference);
                                    IFieldReferenceExpression fieldReferenceFromThis = new FieldReferenceExpression();
                                    fieldReferenceFromThis.Target = new ThisReferenceExpression();
                                    fieldReferenceFromThis.Field = field;
                                    fieldReferenceFromThis.IlOffset = -2;
                                    replacementByThis.Add(fieldReferenceFromThis, delegateVariableReference);
                                    // The closure variable is recorded so that later statements
                                    // copying it, and delegates that target it, are recognised as
                                    // captured.
                                    capturedVariables.Add(variableReference);
                                }
                            }
                        }
                    }
                }

                // The second pass folds "if (x == null) x = new D(...);" into an anonymous method
                // placed at x's single later use. Here x must be a compiler-generated field or a
                // local with a generated name.
                for (int i = 0; i < statement.Statements.Count; i++)
                {
                    IConditionStatement condition = statement.Statements[i] as IConditionStatement;
                    if (condition != null)
                    {
                        if ((condition.Then.Statements.Count == 1) && (condition.Else.Statements.Count == 0))
                        {
                            IBinaryExpression binary = condition.Condition as IBinaryExpression;
                            if (binary != null)
                            {
                                if (binary.Operator == BinaryOperator.IdentityEquality)
                                {
                                    ILiteralExpression literal = binary.Right as ILiteralExpression;
                                    if (literal != null)
                                    {
                                        if (literal.Value == null)
                                        {
                                            if (IsCapturedVariable(binary.Left))
                                            {
                                                IAssignExpression leftAssign = PatternMatcher.GetAssignExpression(condition.Then.Statements[0]);
                                                if (leftAssign != null)
                                                {
                                                    // The assignment must store into the same expression
                                                    // the null test reads, which makes the if a lazy
                                                    // cache fill.
                                                    if (binary.Left.Equals(leftAssign.Target))
                                                    {
                                                        IDelegateCreateExpression delegateCreate = leftAssign.Expression as IDelegateCreateExpression;
                                                        if (delegateCreate != null)
                                                        {
                                                            // Only uses after the if are counted, and exactly
                                                            // one is required, so the inlined method body
                                                            // appears in just one place.
                                                            if (CountUsages(statement, i + 1, statement.Statements.Count, binary.Left) == 1)
                                                            {
                                                                IAnonymousMethodExpression anonymousMethod = CreateAnonymousMethod(delegateCreate);
                                                                if (anonymousMethod != null)
                                                                {
                                                                    // Removing the if shifts later statements down by
                                                                    // one, so the replacement starts at i. The i-- then
                                                                    // makes the loop re-examine whatever statement now
                                                                    // sits at i.
                                                                    statement.Statements.RemoveAt(i);
                                                                    ReplaceReferences(statement, i, statement.Statements.Count, binary.Left, anonymousMethod);
                                                                    i--;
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
                    }
                }
                return base.TransformBlockStatement(statement);
            }

            /// <summary>
            /// Drops statements that only store a value into a registered closure field, and makes
            /// later reads of that field, through the variable or through this, resolve to the
            /// stored expression. A stored value qualifies when the field name passes the name
            /// test, when it is a parameter with the field's name, or when it is a variable already
            /// recorded as captured. A cast of this also qualifies. Returning null removes the
            /// statement.
            /// </summary>
            public override IStatement TransformExpressionStatement(IExpressionStatement statement)
            {
                IAssignExpression assign = statement.Expression as IAssignExpression;
                if (assign != null)
                {
                    IFieldReferenceExpression field = assign.Target as IFieldReferenceExpression;
                    if (field != null)
                    {
                        // The name test uses two string-table entries, and the first prefix is the
                        // same one used to recognise closure types.
                        bool buffer = field.Field.Name.StartsWith(Resources2.StringTable.GetString(29597)) && (field.Field.Name.IndexOf(Resources2.StringTable.GetString(31900)) != -1);
                        IArgumentReferenceExpression argument = assign.Expression as IArgumentReferenceExpression;
                        bool hasSameName = (argument != null) && (field.Field.Name == argument.Parameter.Name);
                        IVariableReferenceExpression variable = assign.Expression as IVariableReferenceExpression;
                        bool localVariable = (variable != null) && capturedVariables.Contains(variable);
                        if (buffer || hasSameName || localVariable)
                        {
                            // Only fields already registered from a closure creation are eligible,
                            // and other assignments are kept. Example: after "v.count = count"
                            // with a parameter named count, each later "v.count" reads as "count"
                            // and the assignment disappears.
                            if (replacementByField.Contains(field))
                            {
                                // Indexer assignment overwrites rather than adding, so a later
                                // store into the same field replaces the earlier mapping instead
                                // of throwing.
                                replacementByField[field] = assign.Expression;

                                IFieldReferenceExpression fieldReference = new FieldReferenceExpression();
                                fieldReference.Target = new ThisReferenceExpression();
                                fieldReference.Field = field.Field;
                                fieldReference.IlOffset = -2;
                                replacementByThis[fieldReference] = assign.Expression;
                                return null;
                            }
                        }
                        // A field holding "(T)this" is mapped to the this reference itself, and
                        // the cast is dropped.
                        ICastExpression castExpression = assign.Expression as ICastExpression;
                        if (castExpression != null)
                        {
                            if (castExpression.Expression is IThisReferenceExpression)
                            {
                                if (replacementByField.Contains(field))
                                {
                                    replacementByField[field] = castExpression.Expression;
                                    IFieldReferenceExpression fieldReference = new FieldReferenceExpression();
                                    fieldReference.Target = new ThisReferenceExpression();
                                    fieldReference.Field = field.Field;
                                    fieldReference.IlOffset = -2;
                                    replacementByThis[fieldReference] = castExpression.Expression;
                                    return null;
                                }
                            }
                        }
                    }
                }
                return base.TransformExpressionStatement(statement);
            }

            public override IExpression TransformFieldReferenceExpression(IFieldReferenceExpression expression)
            {
                // The target is rewritten first, so a nested closure-field read resolves before
                // this node is looked up.
                expression.Target = TransformExpression(expression.Target);
                IExpression referenceExpression = (IExpression) replacementByField[expression];
                if (referenceExpression != null)
                {
                    // Each use gets its own copy of the mapped expression, placed at the use's
                    // start offset, so one tree node is never shared by several uses. The copy is
                    // transformed again in case it contains mapped reads of its own.
                    referenceExpression = new ModelCopier().TransformExpression(referenceExpression);
                    referenceExpression.IlOffset = expression.StartIlOffset;
                    return TransformExpression(referenceExpression);
                }
                IExpression renamedReferenceExpression = (IExpression) replacementByThis[expression];
                if (renamedReferenceExpression != null)
                {
                    // Unlike the variable-based table, a value from the this-based table is
                    // returned without copying.
                    return TransformExpression(renamedReferenceExpression);
                }
                return base.TransformFieldReferenceExpression(expression);
            }

            public override IExpression TransformMethodInvokeExpression(IMethodInvokeExpression expression)
            {
                // This recognises an outer two-argument call whose arguments are an inner
                // one-argument call on a variable and a fieldof expression. The outer call is
                // collapsed to the inner call, whose argument becomes the rewritten
                // "variable.field". When no mapping exists, that argument is the plain field read.
                if (PatternMatcher.IsInvokeOfMethod(expression, Resources2.StringTable.GetString(63954), 0, Resources2.StringTable.GetString(1201), 0, 2))
                {
                    IMethodInvokeExpression methodInvokeExpression = expression.Arguments[0] as IMethodInvokeExpression;
                    IFieldOfExpression fieldOfExpression = expression.Arguments[1] as IFieldOfExpression;
                    if ((methodInvokeExpression != null) && (fieldOfExpression != null))
                    {
                        if (PatternMatcher.IsInvokeOfMethod(methodInvokeExpression, Resources2.StringTable.GetString(63954), 0, Resources2.StringTable.GetString(68261), 0, 1))
                        {
                            IVariableReferenceExpression variableReferenceExpression = methodInvokeExpression.Arguments[0] as IVariableReferenceExpression;
                            if (variableReferenceExpression != null)
                            {
                                IFieldReferenceExpression fieldReferenceExpression = new FieldReferenceExpression();
                                fieldReferenceExpression.Target = variableReferenceExpression;
                                fieldReferenceExpression.Field = fieldOfExpression.Field;
                                fieldReferenceExpression.IlOffset = -2;
                                IExpression expressionReference = TransformFieldReferenceExpression(fieldReferenceExpression);
                                if (expressionReference != null)
                                {
                                    methodInvokeExpression.Arguments[0] = expressionReference;
                                    expression = methodInvokeExpression;
                                }
                            }
                        }
                    }
                }
                return base.TransformMethodInvokeExpression(expression);
            }

            private IAnonymousMethodExpression CreateAnonymousMethod(IDelegateCreateExpression expression)
            {
                // Three delegate target forms are tried in order: this, a captured closure
                // variable, and a type reference to the declaring type. When none of them builds,
                // null is returned and the caller keeps the cached delegate.
                if (expression.Target is IThisReferenceExpression)
                {
                    IAnonymousMethodExpression methodInvoke = BuildAnonymousMethod(expression.DelegateType, expression.Method, expression.IlOffset);
                    if (methodInvoke != null)
                    {
                        return methodInvoke;
                    }
                }
                if ((expression.Target is IVariableReferenceExpression) && capturedVariables.Contains(expression.Target))
                {
                    // For an instance of a generic method, the generic definition is used so that
                    // the declared body is the one resolved.
                    IMethodReference method = (expression.Method.GenericMethod != null) ? expression.Method.GenericMethod : expression.Method;
                    IAnonymousMethodExpression methodInvoke = BuildAnonymousMethod(expression.DelegateType, method, expression.IlOffset);
                    if (methodInvoke != null)
                    {
                        return methodInvoke;
                    }
                }
                if (expression.Target is ITypeReferenceExpression)
                {
                    ITypeReferenceExpression typeRef = (ITypeReferenceExpression) expression.Target;
                    ITypeReference refType = typeRef.Type;
                    // A constructed generic type is reduced to its definition before it is
                    // compared with the declaring type, so a static method on any other type is
                    // not inlined.
                    if ((refType != null) && (refType.GenericType != null))
                        refType = refType.GenericType;
                    if (GetDeclaringType().Equals(refType))
                    {
                        IAnonymousMethodExpression methodInvoke = BuildAnonymousMethod(expression.DelegateType, expression.Method, expression.IlOffset);
                        if (methodInvoke != null)
                        {
                            return methodInvoke;
                        }
                    }
                }
                return null;
            }

            private IAnonymousMethodExpression BuildAnonymousMethod(ITypeReference type, IMethodReference methodReference, int ilOffset)
            {
                // Only a method that the compiler generated for the method being rewritten is
                // inlined; for any other method null is returned and the caller keeps the delegate.
                if (PatternMatcher.IsMatchingAccessor(methodReference, (IMethodDeclaration) GetCurrentMethod()))
                {
                    IMethodDeclaration methodDeclaration = methodReference.Resolve();
                    if (methodDeclaration != null)
                    {
                        // The copy goes through the same cleanup as a top-level method: block
                        // optimisation with dynamic-expression inlining turned off, then a nested
                        // simplifier, then PendingList given the captured field names. The
                        // resolved declaration itself is left untouched.
                        FeatureFlags pipe = new FeatureFlags();
                        pipe.SetInliningDynamicExpression(false);
                        IMethodDeclaration methodDeclarationClone = new ModelCopier().TransformMethodDeclaration(methodDeclaration);
                        // Translation reads the original declaration's body while writing into the
                        // clone.
                        new global::BlockOptimizer(pipe).TranslateMethodDeclaration(methodDeclarationClone, methodDeclaration.Body as IMethodBody);
                        methodDeclarationClone = new ControlFlowSimplifier(pipe).TransformMethodDeclaration(methodDeclarationClone);
                        new PendingList(capturedFieldNames).TransformMethodDeclaration(methodDeclarationClone);
                        // Renumbering continues from the shared counter and stores the new low
                        // mark back, so later locals and later nested bodies keep counting down
                        // without clashes.
                        IdentifierSource renameVariables = new IdentifierSource(identifierCounter);
                        methodDeclarationClone = renameVariables.TransformMethodDeclaration(methodDeclarationClone);
                        identifierCounter = renameVariables.Identifier;
                        IAnonymousMethodExpression result = new AnonymousMethodExpression();
                        result.DelegateType = type;
                        result.Body = (IBlockStatement) methodDeclarationClone.Body;
                        result.ReturnType = methodDeclarationClone.ReturnType;
                        result.CapturedMethodDeclaration = methodDeclarationClone;
                        result.IlOffset = ilOffset;
                        // Parameters are taken from the clone, so they are the same objects its
                        // body refers to.
                        for (int i = 0; i < methodDeclarationClone.Parameters.Count; i++)
                        {
                            result.Parameters.Add(methodDeclarationClone.Parameters[i]);
                        }
                        return result;
                    }
                }
                return null;
            }

            private int CountUsages(IBlockStatement statement, int start, int end, IExpression target)
            {
                // Only matches in statements[start, end) of this block are counted, with end
                // exclusive.
                CountedExpression fieldCounter = new CountedExpression(target);
                for (int i = start; i < end; i++)
                {
                    fieldCounter.VisitStatement(statement.Statements[i]);
                }
                return fieldCounter.Count;
            }

            private int CountUsages(IExpression expression)
            {
                IMethodDeclaration methodDeclaration = (IMethodDeclaration) GetCurrentMethod();
                // Matches are counted across the whole body of the current method rather than one
                // block.
                CountedExpression fieldCounter = new CountedExpression(expression);
                fieldCounter.VisitMethodDeclaration(methodDeclaration);
                return fieldCounter.Count;
            }

            private void ReplaceReferences(IBlockStatement statement, int start, int end, IExpression target, IExpression value)
            {
                // Every match of target in statements[start, end) is replaced with value, with end
                // exclusive.
                ExpressionPair replacement = new ExpressionPair(target, value);
                for (int i = start; i < end; i++)
                {
                    replacement.TransformStatement(statement.Statements[i]);
                }
            }

            private bool IsCapturedVariable(IExpression expresion)
            {
                // An expression counts as captured if it is a field marked with
                // CompilerGeneratedAttribute or a variable whose name fits the generated-name
                // pattern. A field that does not resolve, and any other kind of expression, counts
                // as not captured.
                IFieldReferenceExpression fieldReference = expresion as IFieldReferenceExpression;
                if (fieldReference != null)
                {
                    IFieldDeclaration field = fieldReference.Field.Resolve();
                    return (field != null) && (PatternMatcher.FindAttribute(field, "System.Runtime.CompilerServices", "CompilerGeneratedAttribute") != null);
                }
                IVariableReferenceExpression variableReference = expresion as IVariableReferenceExpression;
                if (variableReference != null)
                {
                    return PatternMatcher.IsGeneratedNamePattern(variableReference.Variable.Resolve().Name);
                }
                return false;
            }

            private ITypeDeclaration ResolveClosureType(ITypeReference typeReference)
            {
                // A type counts as a closure only when its name passes both string-table tests,
                // and only then is it resolved. A null reference or a name that does not match
                // gives null.
                if (typeReference != null)
                {
                    string typeName = typeReference.Name;
                    if (typeName.StartsWith(Resources2.StringTable.GetString(29597)) && (typeName.IndexOf(Resources2.StringTable.GetString(68274)) >= 0))
                    {
                        return typeReference.Resolve();
                    }
                }
                return null;
            }

            /// <summary>
            /// This is the shared counter for synthesized local identifiers. It starts at -1 and
            /// only ever decreases.
            /// </summary>
            private int identifierCounter = -1;
            /// <summary>
            /// Keys are closure-field reads through the closure variable, and values are what those
            /// reads become: first the new local, and later possibly the expression stored into the
            /// field. replacementByThis holds the same mapping keyed by reads through this.
            /// </summary>
            private Hashtable replacementByField = new Hashtable();
            private Hashtable replacementByThis = new Hashtable();
            private Hashtable pendingMap = new Hashtable();
            /// <summary>
            /// capturedVariables holds closure instance variables with one entry per closure field,
            /// so a variable may appear more than once. capturedFieldNames feeds PendingList when
            /// nested bodies are cleaned.
            /// </summary>
            private ArrayList capturedVariables = new ArrayList();
            private ArrayList capturedFieldNames = new ArrayList();

            internal sealed class IdentifierSource : RewriterBase
            {
                /// <summary>
                /// This is the next identifier to hand out. Identifier reports it after a pass so
                /// the caller can continue from there.
                /// </summary>
                private int identifier;

                public IdentifierSource(int identifier)
                {
                    this.identifier = identifier;
                }

                public int Identifier
                {
                    get { return identifier; }
                }

                /// <summary>
                /// Each variable declared in the nested body gets the next identifier, so it never
                /// shares one with a variable of the outer method.
                /// </summary>
                public override IVariableDeclaration TransformVariableDeclaration(IVariableDeclaration variable)
                {
                    // The renumbered list stops a declaration visited twice from taking two
                    // identifiers. Example: starting at -3, two declarations get -3 and -4, and
                    // Identifier then returns -5.
                    if (variable != null && !this.renumbered.Contains(variable))
                    {
                        this.renumbered.Add(variable);
                        variable.Identifier = this.identifier--;
                    }
                    return base.TransformVariableDeclaration(variable);
                }

                private ArrayList renumbered = new ArrayList();
            }
        }

        // We must match uses of ArgumentReference, PropertyReference and
        // VariableReferences
        private sealed class ContinuationAppender : CodeModelTransformer
        {
            public ContinuationAppender(IVariableReferenceExpression target, IVariableReferenceExpression replacement)
            {
                // Each constructor sets exactly one target kind and clears the other two, so an
                // instance replaces matches of that one kind only.
                variableTarget = target;
                argumentTarget = null;
                propertyTarget = null;
                this.replacement = replacement;
            }

            public ContinuationAppender(IArgumentReferenceExpression target, IVariableReferenceExpression replacement)
            {
                variableTarget = null;
                argumentTarget = target;
                propertyTarget = null;
                this.replacement = replacement;
            }

            public ContinuationAppender(IPropertyReferenceExpression target, IVariableReferenceExpression replacement)
            {
                variableTarget = null;
                argumentTarget = null;
                propertyTarget = target;
                this.replacement = replacement;
            }

            public override IExpression TransformVariableReferenceExpression(IVariableReferenceExpression expression)
            {
                // A null replacement turns substitution off. Each match gets its own copy of the
                // replacement variable reference.
                if ((replacement != null) && (variableTarget != null) && variableTarget.Equals(expression))
                {
                    return new ModelCopier().TransformVariableReferenceExpression(replacement);
                }
                return base.TransformVariableReferenceExpression(expression);
            }

            public override IExpression TransformArgumentReferenceExpression(IArgumentReferenceExpression expression)
            {
                if ((replacement != null) && (argumentTarget != null) && argumentTarget.Equals(expression))
                {
                    // A matching argument or property reference is replaced by a variable
                    // reference, not by another expression of its own kind.
                    return new ModelCopier().TransformVariableReferenceExpression(replacement);
                }
                return base.TransformArgumentReferenceExpression(expression);
            }

            public override IExpression TransformPropertyReferenceExpression(IPropertyReferenceExpression expression)
            {
                if ((replacement != null) && (propertyTarget != null) && propertyTarget.Equals(expression))
                {
                    return new ModelCopier().TransformVariableReferenceExpression(replacement);
                }
                return base.TransformPropertyReferenceExpression(expression);
            }

            /// <summary>
            /// Exactly one of these three targets is non-null after construction.
            /// </summary>
            private IVariableReferenceExpression variableTarget;
            private IArgumentReferenceExpression argumentTarget;
            private IPropertyReferenceExpression propertyTarget;
            private IVariableReferenceExpression replacement;
        }
    }
}
