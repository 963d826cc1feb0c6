/*
 * Four nested transformers tidy a code model of types, members and expressions.
 * AutoPropertySimplifier checks property accessors marked CompilerGeneratedAttribute, and in some
 * cases replaces each accessor with the result of a ModelCopier pass with its attributes cleared.
 * MethodCallNormalizer adds casts to call and attribute arguments, and to call targets, where
 * another overload or a different declaring type makes the plain form ambiguous.
 * BinaryExpressionSimplifier removes element-size factors from the right operand of a binary
 * expression. EnumLiteralRewriter carries an expected type down through declarations, statements
 * and expressions in save-and-restore fields, and rewrites literals to fit that type. Almost every
 * method reports its id, locals and arguments to ExceptionReporter.Report and then rethrows, so
 * errors still reach the caller.
 */
namespace CodeTransforms
{
    using System;
    using System.Collections;
    using Diagnostics;
    using SmartAssembly.SmartExceptionsCore;
    using Reflector.CodeModel;
    using CodeModelCopying;

    internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
    {
        /// <summary>
        /// Acts on properties whose get and set accessors both carry CompilerGeneratedAttribute. It
        /// takes no state of its own, so one instance can be reused across properties.
        /// </summary>
        [TypeId(1033)]
        private sealed class AutoPropertySimplifier : CodeModelTransformer
        {
        /// <summary>
        /// The result is decided by the revert flag. The flag becomes true when an accessor body is
        /// not a block statement. It also becomes true when the getter is exactly "return this.f"
        /// and the setter is exactly "this.f = value" on the same compiler-generated field of the
        /// declaring type. Any other shape leaves the accessors untouched. In every case the
        /// property then goes on to the base transformer.
        /// </summary>
        public override IPropertyDeclaration TransformPropertyDeclaration(IPropertyDeclaration A_1)
        {
            IMethodDeclaration get = null;
            IMethodDeclaration set = null;
            bool revert = false;
            IBlockStatement getBody = null;
            IBlockStatement setBody = null;
            IMethodReturnStatement getStmt = null;
            IFieldReferenceExpression getField = null;
            IExpressionStatement setExprStmt = null;
            IAssignExpression setAssign = null;
            IArgumentReferenceExpression setArgument = null;
            IFieldReferenceExpression setField = null;
            try{
                get = A_1.GetMethod as IMethodDeclaration;
                set = A_1.SetMethod as IMethodDeclaration;
                // Both accessors must exist and both must be compiler-generated. A property with
                // only a getter or only a setter skips all of this.
                if ((get != null) && (set != null) && hur(get) && hur(set))
                {
                    // Set before the body check. If either body is missing or is not a block, the
                    // accessors are still replaced below.
                    revert = true;
                    getBody = get.Body as IBlockStatement;
                    setBody = set.Body as IBlockStatement;
                    if ((getBody != null) && (setBody != null))
                    {
                        // From here on the flag only turns back on when the whole pattern matches.
                        revert = false;
                        // Only single-statement bodies can match. For example, a getter with a
                        // null check before its return fails here.
                        if ((getBody.Statements.Count == 1) && (setBody.Statements.Count == 1))
                        {
                            getStmt = getBody.Statements[0] as IMethodReturnStatement;
                            if (getStmt != null)
                            {
                                getField = getStmt.Expression as IFieldReferenceExpression;
                                // The field has to be read through "this". A read from another
                                // object or from a static target is rejected.
                                if ((getField != null) && (getField.Target is IThisReferenceExpression))
                                {
                                    setExprStmt = setBody.Statements[0] as IExpressionStatement;
                                    if (setExprStmt != null)
                                    {
                                        setAssign = setExprStmt.Expression as IAssignExpression;
                                        if (setAssign != null)
                                        {
                                            setArgument = setAssign.Expression as IArgumentReferenceExpression;
                                            // The assigned value must be the setter's own first
                                            // parameter. This indexes Parameters[0], so a setter
                                            // with no parameters throws, and the error is reported
                                            // and rethrown.
                                            if ((setArgument != null) && (setArgument.Parameter.Resolve() == set.Parameters[0]))
                                            {
                                                setField = setAssign.Target as IFieldReferenceExpression;
                                                // Both accessors must touch the same field, and hup
                                                // must accept it against the property's declaring
                                                // type. A getter and setter that use different
                                                // fields fail here.
                                                if (((setField != null) && (setField.Target is IThisReferenceExpression)) && (getField.Field.Equals(setField.Field) && hup(getField.Field, A_1.DeclaringType)))
                                                {
                                                    revert = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (revert)
                    {
                        // The accessor is passed through a ModelCopier with all five options
                        // false. Its attributes are then cleared, so hur no longer matches it, and
                        // it is stored back on the property.
                        get = new ModelCopier(false, false, false, false, false).TransformMethodDeclaration(get);
                        get.Attributes.Clear();
                        A_1.GetMethod = get;
                        set = new ModelCopier(false, false, false, false, false).TransformMethodDeclaration(set);
                        set.Attributes.Clear();
                        A_1.SetMethod = set;
                    }
                }
                // Reached on every path, matched or not, so nested members are still visited by
                // the base transformer.
                return base.TransformPropertyDeclaration(A_1);
            } catch (Exception exception) {
                ExceptionReporter.Report(exception, 9631, get, set, revert, getBody, setBody, getStmt, getField, setExprStmt, setAssign, setArgument, setField, this, A_1);
                throw;
            }
        }

        /// <summary>
        /// An accessor that the compiler made, as it does for an auto-property.
        /// </summary>
        private static bool hur(IMethodDeclaration A_0)
        {
            // Matches by namespace and type name through PatternMatcher, not by type identity.
            return PatternMatcher.FindAttribute(A_0, "System.Runtime.CompilerServices", "CompilerGeneratedAttribute") != null;
        }

        /// <summary>
        /// A field of the property's own type that the compiler made to back it.
        /// </summary>
        private static bool hup(IFieldReference A_0, IType A_1)
        {
            // If the field cannot be resolved the result is false. The field must also be declared
            // on A_1 itself, so an inherited field fails.
            IFieldDeclaration field = A_0.Resolve();
            return field != null && A_1 != null && A_1.Equals(A_0.DeclaringType) && PatternMatcher.FindAttribute(field, "System.Runtime.CompilerServices", "CompilerGeneratedAttribute") != null;
        }

        public AutoPropertySimplifier()
        {
            try{
            }catch (Exception exception1) {
                ExceptionReporter.Report(exception1, 9635, this);
                throw;
            }
        }
        }





        /// <summary>
        /// Adds explicit casts so that a call or attribute argument keeps binding to the overload
        /// the reference names. It also casts a call target to the method's declaring type when the
        /// inferred target type differs.
        /// </summary>
        [TypeId(1034)]
        private sealed class MethodCallNormalizer : RewriterBase
        {
        /// <summary>
        /// hus indexes arguments by parameter position, so it only runs when there are at least as
        /// many arguments as parameters. Extra arguments beyond the parameters are left alone.
        /// </summary>
        public override ICustomAttribute TransformCustomAttribute(ICustomAttribute A_1)
        {
            try{
                if (A_1.Arguments.Count >= A_1.Constructor.Parameters.Count)
                {
                    hus(A_1.Arguments, A_1.Constructor);
                }
                return base.TransformCustomAttribute(A_1);
            } catch (Exception exception) {
                ExceptionReporter.Report(exception, 9636, this, A_1);
                throw;
            }
        }


        /// <summary>
        /// Argument casting only happens on an exact count match, which skips calls where the
        /// argument count does not equal the parameter count. Target casting runs for any
        /// method-reference call.
        /// </summary>
        public override IExpression TransformMethodInvokeExpression(IMethodInvokeExpression A_1)
        {
            IMethodReferenceExpression reference = null;
            IMethodReference method = null;
            IType type = null, type2 = null;
            try{
                reference = A_1.Method as IMethodReferenceExpression;
                if (reference != null)
                {
                    method = reference.Method;
                    if (A_1.Arguments.Count == method.Parameters.Count)
                    {
                        hus(A_1.Arguments, method);
                    }
                    // The target's type is inferred in the scope of the declaring type supplied by
                    // the base class. If it cannot be inferred (null), no cast is added.
                    type = PatternMatcher.InferExpressionType(reference.Target, GetDeclaringType());
                    type2 = method.DeclaringType;
                    if (type != null && !type.Equals(type2))
                    {
                        // Target casts are limited to numeric declaring types and one other type
                        // name from the string table. A mismatched reference-type target is left
                        // as it is.
                        if (PatternMatcher.IsNumericType(type2) || PatternMatcher.MatchTypeName(type2, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23425)))
                        {
                            reference.Target = PatternMatcher.CreateCastExpression(type2, reference.Target);
                        }
                    }
                }
                return base.TransformMethodInvokeExpression(A_1);
            } catch (Exception exception) {
                ExceptionReporter.Report(exception, 9637, reference, method, type, type2, this, A_1);
                throw;
            }
        }


        /// <summary>
        /// Returns true when at least one argument would need a cast for its parameter. It stops at
        /// the first such argument and returns false when there are no parameters. It indexes A_1
        /// by parameter position, so it relies on the caller's count check.
        /// </summary>
        private bool ArgumentsRequireCast(IExpressionCollection A_1, IMethodReference A_2)
        {
            int num = default (int);
            try{
                num = 0;
                while (num < A_2.Parameters.Count)
                {
                    if (ExpressionRequiresCast(A_1[num], A_2.Parameters[num].ParameterType))
                    {
                        return true;
                    }
                    num++;
                }
                return false;
            } catch (Exception exception) {
                ExceptionReporter.Report(exception, 9641, num, this, A_1, A_2);
                throw;
            }
        }


        /// <summary>
        /// Rules are checked in order, and the first that fires returns true. A null literal always
        /// needs a cast. A non-null literal needs one when the parameter is numeric and is not the
        /// excluded type name from the string table. Any binary expression needs one for a numeric
        /// parameter. Otherwise an inferred type that differs from the parameter type needs one. An
        /// unknown type, or no declaring type, gives false.
        /// </summary>
        private bool ExpressionRequiresCast(IExpression A_1, IType A_2)
        {
            ILiteralExpression expression = null;
            IBinaryExpression expression2 = null;
            IType type = null;
            try{
                expression = A_1 as ILiteralExpression;
                if (expression != null)
                {
                    if (expression.Value == null)
                    {
                        // A null literal fits any reference-type overload, so it is always treated
                        // as ambiguous.
                        return true;
                    }
                    if ((!PatternMatcher.MatchTypeName(A_2, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23362))) && PatternMatcher.IsNumericType(A_2))
                    {
                        return true;
                    }
                }
                expression2 = A_1 as IBinaryExpression;
                if ((expression2 != null) && PatternMatcher.IsNumericType(A_2))
                {
                    return true;
                }
                if (GetDeclaringType() != null)
                {
                    type = PatternMatcher.InferExpressionType(A_1, GetDeclaringType());
                    if ((type != null) && (!type.Equals(A_2)))
                    {
                        return true;
                    }
                }
                return false;
            } catch (Exception exception) {
                ExceptionReporter.Report(exception, 9642, expression, expression2, type, this, A_1, A_2);
                throw;
            }
        }


        /// <summary>
        /// Gathers the type at parameter position A_1 from each overload, in the overload order.
        /// FindOverloads only returns methods with the same parameter count as the reference, so
        /// A_1 is in range for all of them.
        /// </summary>
        private static IType[] CollectParameterTypes(IMethodDeclaration[] A_0, int A_1)
        {
            IType[] typeArray = default (IType[]);
            int num2 = default (int);
            try{
                typeArray = new IType[A_0.Length];
                num2 = 0;
                while (num2 < A_0.Length)
                {
                    typeArray[num2] = A_0[num2].Parameters[A_1].ParameterType;
                    num2++;
                }
                return typeArray;
            } catch (Exception exception) {
                ExceptionReporter.Report(exception, 9643, typeArray, num2, A_0, A_1);
                throw;
            }
        }


        /// <summary>
        /// Finds sibling methods on the resolved declaring type. A sibling must have the same name,
        /// parameter count and generic-argument count, and differ in at least one parameter type.
        /// The referenced method itself has all types equal, so it is never collected. For example,
        /// a reference to Foo(int) with Foo(long) and Foo(int, int) declared yields only Foo(long).
        /// If there are no matches or the type cannot be resolved, the result is an empty array.
        /// </summary>
        private static IMethodDeclaration[] FindOverloads(IMethodReference A_0)
        {
            ITypeReference reference = null;
            ITypeDeclaration declaration = null;
            ArrayList list = null;
            int num = default (int);
            IMethodDeclaration declaration2 = null;
            int num2 = default (int);
            IMethodDeclaration[] declarationArray = null;
            try{
                if (A_0.GenericMethod != null)
                {
                    // A generic instantiation is compared through its generic definition, so
                    // parameter types are matched in their open form.
                    A_0 = A_0.GenericMethod;
                }
                reference = A_0.DeclaringType as ITypeReference;
                if (reference != null)
                {
                    declaration = reference.Resolve();
                    if (declaration != null)
                    {
                        list = new ArrayList();
                        num = 0;
                        while (num < declaration.Methods.Count)
                        {
                            declaration2 = declaration.Methods[num];
                            if ((((declaration2.Name == A_0.Name) && (declaration2.Parameters.Count == A_0.Parameters.Count)) && (declaration2.GenericArguments.Count == A_0.GenericArguments.Count)))
                            {
                                num2 = 0;
                                while (num2 < A_0.Parameters.Count)
                                {
                                    // The first differing parameter type adds the candidate once
                                    // and stops checking it. This avoids adding duplicates when
                                    // several positions differ.
                                    if (!declaration2.Parameters[num2].ParameterType.Equals(A_0.Parameters[num2].ParameterType))
                                    {
                                        list.Add(declaration2);
                                        break;
                                    }
                                    num2++;
                                }
                            }
                            num++;
                        }
                        if (list.Count > 0)
                        {
                            declarationArray = new IMethodDeclaration[list.Count];
                            list.CopyTo(declarationArray, 0);
                            return declarationArray;
                        }
                    }
                }
                return new IMethodDeclaration[0];
            } catch (Exception exception) {
                ExceptionReporter.Report(exception, 9644, reference, declaration, list, num, declaration2, num2, declarationArray, A_0);
                throw;
            }
        }

        /// <summary>
        /// When the method has overloads that the arguments could bind to instead, each argument
        /// that would not bind to its parameter without help is cast to the parameter's type.
        /// </summary>
        private void hus(IExpressionCollection A_1, IMethodReference A_2)
        {
            // Returns early when there are no overloads or no argument needs a cast, so a call
            // with a single candidate is never changed.
            IMethodDeclaration[] overloads = FindOverloads(A_2);
            if (overloads.Length == 0 || !ArgumentsRequireCast(A_1, A_2))
            {
                return;
            }
            // For each position, the argument is cast when some overload has a different type
            // there and the argument would not already bind without help. For example, Foo(null)
            // with Foo(string) and Foo(object) becomes Foo((string) null).
            for (int i = 0; i < A_2.Parameters.Count; i++)
            {
                IType type = A_2.Parameters[i].ParameterType;
                foreach (IType other in CollectParameterTypes(overloads, i))
                {
                    if (!other.Equals(type) && ExpressionRequiresCast(A_1[i], type))
                    {
                        A_1[i] = PatternMatcher.CreateCastExpression(type, A_1[i]);
                        // One cast per argument is enough. The break stops further overloads from
                        // wrapping it a second time.
                        break;
                    }
                }
            }
        }

        public MethodCallNormalizer()
        {
            try{
            }catch (Exception exception1) {
                ExceptionReporter.Report(exception1, 9645, this);
                throw;
            }
        }
        }





        /// <summary>
        /// Tidies binary expressions whose right operand multiplies by an element size. A_2 is the
        /// element type whose size is being removed. Sizes come only from the fixed name table in
        /// GetPrimitiveSize.
        /// </summary>
        [TypeId(1035)]
        private sealed class BinaryExpressionSimplifier : RewriterBase
        {
            /// <summary>
            /// Steps run in order. Casts to the string-table type are stripped from both sides. The
            /// right side is then reduced by SimplifySizeFactor if possible. Otherwise a right side
            /// that is just the size becomes literal 1. For example, "p + 8" with a 4-byte element
            /// becomes "p + 2", and "p + sizeof(T)" becomes "p + 1". The expression is changed in
            /// place and returned.
            /// </summary>
            private IBinaryExpression SimplifyBinary(IBinaryExpression A_1, IType A_2)
            {
                IExpression right = default (IExpression);
                try{
                    A_1.Left = UnwrapIntCast(A_1.Left);
                    A_1.Right = UnwrapIntCast(A_1.Right);
                    right = SimplifySizeFactor(A_1.Right, A_2);
                    if (right != null)
                    {
                        A_1.Right = right;
                        return A_1;
                    }
                    if (IsSizeOfOrOne(A_1.Right, A_2))
                    {
                        A_1.Right = PatternMatcher.CreateLiteral(1);
                        return A_1;
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9648, right, this, A_1, A_2);
                    throw;
                }
            }


            /// <summary>
            /// Returns a replacement for the size-scaled operand, or null when there is none. A
            /// literal int divisible by the element size is divided in place. For example, 12 with
            /// size 4 becomes 3, and 10 with size 4 is not divided. A product where one factor is
            /// the size returns the other factor. A type of unknown size gives 0 and skips the
            /// division, which avoids dividing by zero.
            /// </summary>
            private IExpression SimplifySizeFactor(IExpression A_1, IType A_2)
            {
                ILiteralExpression exprEl = null;
                int elVal = default (int), pVal = default (int);
                IBinaryExpression expression2 = null;
                try{
                    exprEl = A_1 as ILiteralExpression;
                    if ((exprEl != null) && (exprEl.Value is int))
                    {
                        pVal = GetPrimitiveSize(A_2);
                        elVal = (int) exprEl.Value;
                        if ((pVal != 0) && ((elVal % pVal) == 0))
                        {
                            elVal = elVal / pVal;
                            exprEl.Value = elVal;
                            return exprEl;
                        }
                    }
                    expression2 = A_1 as IBinaryExpression;
                    if ((expression2 != null) && (expression2.Operator == BinaryOperator.Multiply))
                    {
                        expression2.Left = UnwrapIntCast(expression2.Left);
                        expression2.Right = UnwrapIntCast(expression2.Right);
                        // The right factor is tested first, so in "sizeof(T) * sizeof(T)" the left
                        // one is kept.
                        if (IsSizeOfOrOne(expression2.Right, A_2))
                        {
                            return expression2.Left;
                        }
                        if (IsSizeOfOrOne(expression2.Left, A_2))
                        {
                            return expression2.Right;
                        }
                    }
                    return null;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9649, exprEl, pVal, elVal, expression2, this, A_1, A_2);
                    throw;
                }
            }


            /// <summary>
            /// Removes one cast layer, and only when the cast targets the type named by the
            /// string-table pair. Any other cast or expression is returned unchanged.
            /// </summary>
            private IExpression UnwrapIntCast(IExpression A_1)
            {
                ICastExpression expression = null;
                try{
                    expression = A_1 as ICastExpression;
                    if ((expression != null) && PatternMatcher.MatchTypeName(expression.TargetType, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23434)))
                    {
                        return expression.Expression;
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9650, expression, this, A_1);
                    throw;
                }
            }


            /// <summary>
            /// Returns the pointed-to type when the inferred type is a pointer. It returns null for
            /// non-pointers and for expressions whose type cannot be inferred.
            /// </summary>
            private IType GetPointerElementType(IExpression A_1)
            {
                IType type = null;
                IPointerType type2 = null;
                try{
                    type = PatternMatcher.InferExpressionType(A_1, GetDeclaringType());
                    type2 = type as IPointerType;
                    if (type2 != null)
                    {
                        return type2.ElementType;
                    }
                    return null;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9651, type, type2, this, A_1);
                    throw;
                }
            }


            /// <summary>
            /// True for sizeof of exactly A_2, or for a literal equal to A_2's size. The literal
            /// test uses int.Equals(object), so only a boxed int matches. A long literal 4 does not
            /// equal a size of 4.
            /// </summary>
            private bool IsSizeOfOrOne(IExpression A_1, IType A_2)
            {
                ISizeOfExpression expression = null;
                ILiteralExpression exprEl = null;
                int elVal = default (int);
                try{
                    expression = A_1 as ISizeOfExpression;
                    if ((expression != null) && expression.Type.Equals(A_2))
                    {
                        return true;
                    }
                    exprEl = A_1 as ILiteralExpression;
                    if (exprEl != null)
                    {
                        elVal = GetPrimitiveSize(A_2);
                        if (elVal.Equals(exprEl.Value))
                        {
                            return true;
                        }
                    }
                    return false;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9652, expression, exprEl, elVal, this, A_1, A_2);
                    throw;
                }
            }


            /// <summary>
            /// Maps type names from the string table to byte sizes of 1, 2, 4 or 8, and returns 0
            /// for any other type. The groups are tested in order and a later match overwrites an
            /// earlier one.
            /// </summary>
            private int GetPrimitiveSize(IType A_1)
            {
                int num = default (int);
                try{
                    num = 0;
                    if (PatternMatcher.MatchTypeName(A_1, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23326)) || PatternMatcher.MatchTypeName(A_1, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23353)) || PatternMatcher.MatchTypeName(A_1, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23335)))
                    {
                        num = 1;
                    }
                    if (PatternMatcher.MatchTypeName(A_1, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23344)) || PatternMatcher.MatchTypeName(A_1, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23353)) || PatternMatcher.MatchTypeName(A_1, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23425)))
                    {
                        num = 2;
                    }
                    if (PatternMatcher.MatchTypeName(A_1, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23362)) || PatternMatcher.MatchTypeName(A_1, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23371)))
                    {
                        num = 4;
                    }
                    if (PatternMatcher.MatchTypeName(A_1, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23380)) || PatternMatcher.MatchTypeName(A_1, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23389)))
                    {
                        num = 8;
                    }
                    return num;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9653, num, this, A_1);
                    throw;
                }
            }

        public BinaryExpressionSimplifier()
        {
            try{
            }catch (Exception exception1) {
                ExceptionReporter.Report(exception1, 9654, this);
                throw;
            }
        }
        }





        [TypeId(1036)]
        private sealed partial class EnumLiteralRewriter : CodeModelTransformer
        {
            /// <summary>
            /// Type being walked by TransformTypeDeclaration, or null outside a type. It is
            /// restored on the way back out.
            /// </summary>
            private ITypeDeclaration currentType;
            /// <summary>
            /// Member currently being walked. It is saved and restored by each declaration
            /// override.
            /// </summary>
            private IMemberDeclaration currentMember;
            /// <summary>
            /// Set once, from the first method whose declaring type is a type reference, and not
            /// cleared in the code here. ResolveScope falls back to it when no type declaration is
            /// being walked.
            /// </summary>
            private ITypeDeclaration declaringType;
            /// <summary>
            /// Holds the type that hwe was given while it runs the nested TransformExpression call,
            /// and is restored afterwards.
            /// </summary>
            private IType expectedType;
            /// <summary>
            /// Return type that return statements are matched against. Method and anonymous-method
            /// overrides swap it in and restore it, so a lambda's returns use the lambda's type,
            /// not the enclosing method's.
            /// </summary>
            private IType currentReturnType;

            /// <summary>
            /// Save and restore keeps the right type in currentType for nested types. After leaving
            /// an inner type, the outer type is current again.
            /// </summary>
            public override ITypeDeclaration TransformTypeDeclaration(ITypeDeclaration A_1)
            {
                ITypeDeclaration type = this.currentType;
                this.currentType = A_1;
                A_1 = base.TransformTypeDeclaration(A_1);
                this.currentType = type;
                return A_1;
            }

            /// <summary>
            /// Returns in the body are matched against the method's return type; a method rewritten
            /// on its own finds the core types through its declaring type.
            /// </summary>
            public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration A_1)
            {
                IMemberDeclaration member = this.currentMember;
                IType returnType = this.currentReturnType;
                this.currentMember = A_1;
                this.currentReturnType = A_1.ReturnType.Type;
                ITypeReference owner = A_1.DeclaringType as ITypeReference;
                if (this.declaringType == null && owner != null)
                {
                    // If the reference is already a declaration it is used directly, and otherwise
                    // it is resolved. If resolving fails, the field stays null and a later method
                    // may fill it.
                    this.declaringType = owner as ITypeDeclaration ?? owner.Resolve();
                }
                A_1 = base.TransformMethodDeclaration(A_1);
                this.currentMember = member;
                this.currentReturnType = returnType;
                return A_1;
            }

            /// <summary>
            /// Returns the type declaration being walked, which may be null.
            /// </summary>
            private ITypeDeclaration hwg()
            {
                return this.currentType;
            }

            /// <summary>
            /// Rewrites the expression and, where it is a literal and the expected type is known,
            /// writes the literal as that type: false and true for a bool, a character for a char,
            /// the named constants of float, double and the unsigned types, and the members of an
            /// enumeration. A test or comparison passes the expected type on to its operands.
            /// </summary>
            private IExpression hwe(IExpression A_1, IType A_2)
            {
                // A null expression, such as a missing initializer or an empty return, passes
                // through as null.
                if (A_1 == null)
                {
                    return null;
                }
                IType type = this.expectedType;
                this.expectedType = A_2;
                // Sub-expressions are rewritten first. Only the result is then checked for the
                // shapes below.
                A_1 = this.TransformExpression(A_1);
                this.expectedType = type;
                IConditionExpression condition = A_1 as IConditionExpression;
                if (condition != null)
                {
                    // Both branches of a conditional get the same expected type. For example, "c ?
                    // 0 : 1" expected as bool becomes "c ? false : true".
                    condition.Then = this.hwe(condition.Then, A_2);
                    condition.Else = this.hwe(condition.Else, A_2);
                    return condition;
                }
                IBinaryExpression binary = A_1 as IBinaryExpression;
                if (binary != null)
                {
                    switch (binary.Operator)
                    {
                        case BinaryOperator.IdentityEquality:
                        case BinaryOperator.IdentityInequality:
                        case BinaryOperator.ValueEquality:
                        case BinaryOperator.ValueInequality:
                        case BinaryOperator.LessThan:
                        case BinaryOperator.LessThanOrEqual:
                        case BinaryOperator.GreaterThan:
                        case BinaryOperator.GreaterThanOrEqual:
                            // Only one literal operand is rewritten, typed from the other operand.
                            // The right side is checked first. For example, with e an enumeration,
                            // "e == 2" has 2 rewritten for e's inferred type. When neither operand
                            // is a literal, nothing changes.
                            if (binary.Right is ILiteralExpression)
                            {
                                binary.Right = this.hwe(binary.Right, PatternMatcher.InferExpressionType(binary.Left, this.ResolveScope()));
                            }
                            else if (binary.Left is ILiteralExpression)
                            {
                                binary.Left = this.hwe(binary.Left, PatternMatcher.InferExpressionType(binary.Right, this.ResolveScope()));
                            }
                            return binary;
                        case BinaryOperator.BooleanOr:
                            // A BooleanOr is passed to RewriteCondition with the expected type.
                            // Other operators, such as arithmetic ones, are returned as they are.
                            return this.RewriteCondition(binary, A_2);
                    }
                    return binary;
                }
                ILiteralExpression literal = A_1 as ILiteralExpression;
                ITypeReference typeReference = UnwrapReferenceType(A_2) as ITypeReference;
                // Only a non-null literal with a known expected type is rewritten. A null literal
                // or a null expected type returns the expression unchanged.
                if (literal == null || literal.Value == null || typeReference == null)
                {
                    return A_1;
                }
                // Core types are chosen by element type and sent to their Normalize method. Types
                // with no case here go on to the enumeration check.
                switch (PatternMatcher.GetElementType(typeReference))
                {
                    case Reflector.CodeModel.Assembly.ElementType.Boolean:
                        return this.NormalizeBoolLiteral(literal);
                    case Reflector.CodeModel.Assembly.ElementType.Char:
                        return this.NormalizeCharLiteral(literal);
                    case Reflector.CodeModel.Assembly.ElementType.Single:
                        return this.NormalizeFloatLiteral(literal);
                    case Reflector.CodeModel.Assembly.ElementType.Double:
                        return this.NormalizeDoubleLiteral(literal);
                    case Reflector.CodeModel.Assembly.ElementType.UInt32:
                        return this.NormalizeUIntLiteral(literal);
                    case Reflector.CodeModel.Assembly.ElementType.UInt64:
                        return this.NormalizeULongLiteral(literal);
                    case Reflector.CodeModel.Assembly.ElementType.IntPtr:
                        return this.NormalizeZeroLiteral(literal);
                }
                ITypeDeclaration declaration = typeReference.Resolve();
                // An enumeration is recognised by its resolved base type being System.Enum. An
                // unresolved type is left unchanged.
                if (declaration != null && declaration.BaseType != null && PatternMatcher.MatchTypeName(declaration.BaseType, "System", "Enum"))
                {
                    return this.ConvertLiteral(literal, typeReference);
                }
                return A_1;
            }

            /// <summary>
            /// Inferences inside a type use that type. A method transformed on its own uses the
            /// declaringType remembered from its owner.
            /// </summary>
            private ITypeDeclaration ResolveScope()
            {
                return (this.hwg() != null) ? this.hwg() : this.declaringType;
            }

            public override IFieldDeclaration TransformFieldDeclaration(IFieldDeclaration A_1)
            {
                IMemberDeclaration declaration = default (IMemberDeclaration);
                try{
                    declaration = this.currentMember;
                    this.currentMember = A_1;
                    // A field typed as its own declaring type is skipped, such as an enumeration's
                    // constant fields, which carry the enumeration's type. Their initializers are
                    // left as literals.
                    if (!A_1.FieldType.Equals(A_1.DeclaringType))
                    {
                        A_1.Initializer = this.hwe(A_1.Initializer, A_1.FieldType);
                    }
                    A_1 = base.TransformFieldDeclaration(A_1);
                    this.currentMember = declaration;
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9656, declaration, this, A_1);
                    throw;
                }
            }


            public override IPropertyDeclaration TransformPropertyDeclaration(IPropertyDeclaration A_1)
            {
                IMemberDeclaration declaration = default (IMemberDeclaration);
                try{
                    declaration = this.currentMember;
                    this.currentMember = A_1;
                    A_1 = base.TransformPropertyDeclaration(A_1);
                    this.currentMember = declaration;
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9658, declaration, this, A_1);
                    throw;
                }
            }


            public override IEventDeclaration TransformEventDeclaration(IEventDeclaration A_1)
            {
                IMemberDeclaration declaration = default (IMemberDeclaration);
                try{
                    declaration = this.currentMember;
                    this.currentMember = A_1;
                    A_1 = base.TransformEventDeclaration(A_1);
                    this.currentMember = declaration;
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9659, declaration, this, A_1);
                    throw;
                }
            }


            /// <summary>
            /// Each argument is matched to the constructor parameter in the same position.
            /// Arguments beyond the parameter list get a null type, so they are only transformed
            /// and never rewritten as typed literals. The base transformer is not called here.
            /// </summary>
            public override ICustomAttribute TransformCustomAttribute(ICustomAttribute A_1)
            {
                IMethodReference reference = default (IMethodReference);
                int num = default (int);
                IType type = default (IType);
                try{
                    reference = A_1.Constructor;
                    num = 0;
                    while (num < A_1.Arguments.Count)
                    {
                        type = (num < reference.Parameters.Count) ? reference.Parameters[num].ParameterType : null;
                        A_1.Arguments[num] = this.hwe(A_1.Arguments[num], type);
                        num++;
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9660, reference, num, type, this, A_1);
                    throw;
                }
            }


            public override IStatement TransformMethodReturnStatement(IMethodReturnStatement A_1)
            {
                try{
                    // With no return type set, for example outside any method, the return
                    // expression is not visited at all.
                    if (this.currentReturnType != null)
                    {
                        A_1.Expression = this.hwe(A_1.Expression, this.currentReturnType);
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9661, this, A_1);
                    throw;
                }
            }


            public override IExpression TransformAssignExpression(IAssignExpression A_1)
            {
                IType type = default (IType);
                try{
                    // The target's type is inferred before the target is rewritten, so the value
                    // is matched to what is being assigned. For example, "this.kind = 3" with an
                    // enumeration-typed field has 3 rewritten for that type.
                    type = PatternMatcher.InferExpressionType(A_1.Target, hwg());
                    A_1.Target = this.hwe(A_1.Target, null);
                    A_1.Expression = this.hwe(A_1.Expression, type);
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9664, type, this, A_1);
                    throw;
                }
            }


            public override IExpression TransformArrayIndexerExpression(IArrayIndexerExpression A_1)
            {
                int num = default (int);
                try{
                    num = 0;
                    while (num < A_1.Indices.Count)
                    {
                        // Array indices are expected to be the type named by the string-table
                        // pair, resolved through ResolveTypeReference, and the array itself is
                        // transformed with no expected type.
                        A_1.Indices[num] = this.hwe(A_1.Indices[num], ResolveTypeReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23362)));
                        num++;
                    }
                    A_1.Target = this.hwe(A_1.Target, null);
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9666, num, this, A_1);
                    throw;
                }
            }


            public override IExpression TransformPropertyIndexerExpression(IPropertyIndexerExpression A_1)
            {
                int num = default (int);
                IType type = default (IType);
                try{
                    num = 0;
                    while (num < A_1.Indices.Count)
                    {
                        // Each index takes the type of the indexer parameter at the same position.
                        // This assumes the indexer has at least as many parameters as there are
                        // indices, and fewer would throw.
                        type = A_1.Target.Property.Parameters[num].ParameterType;
                        A_1.Indices[num] = this.hwe(A_1.Indices[num], type);
                        num++;
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9667, num, type, this, A_1);
                    throw;
                }
            }


            public override IExpression TransformMethodInvokeExpression(IMethodInvokeExpression A_1)
            {
                IMethodReferenceExpression reference = null;
                IMethodReference method = null;
                int num = default (int);
                IType type = null;
                try{
                    reference = A_1.Method as IMethodReferenceExpression;
                    if (reference != null)
                    {
                        method = reference.Method;
                        // Arguments are typed only when their count equals the parameter count.
                        // Otherwise they are not visited.
                        if (A_1.Arguments.Count == method.Parameters.Count)
                        {
                            num = 0;
                            while (num < A_1.Arguments.Count)
                            {
                                type = method.Parameters[num].ParameterType;
                                A_1.Arguments[num] = this.hwe(A_1.Arguments[num], type);
                                num++;
                            }
                        }
                        reference.Target = this.hwe(reference.Target, null);
                    }
                    else
                    {
                        // A call through something other than a method-reference expression, such
                        // as a delegate value, only has that callee expression transformed.
                        A_1.Method = this.hwe(A_1.Method, null);
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9668, reference, method, num, type, this, A_1);
                    throw;
                }
            }


            public override IExpression TransformObjectCreateExpression(IObjectCreateExpression A_1)
            {
                IMethodReference reference = default (IMethodReference);
                int num = default (int);
                IType type = default (IType);
                int num2 = default (int);
                try{
                    // Constructor arguments are typed only when their count equals the
                    // constructor's parameter count.
                    if (A_1.Arguments.Count > 0)
                    {
                        reference = A_1.Constructor;
                        if (A_1.Arguments.Count == reference.Parameters.Count)
                        {
                            num = 0;
                            while (num < A_1.Arguments.Count)
                            {
                                type = reference.Parameters[num].ParameterType;
                                A_1.Arguments[num] = this.hwe(A_1.Arguments[num], type);
                                num++;
                            }
                        }
                    }
                    if ((A_1.Initializer != null) && (A_1.Initializer.Expressions.Count > 0))
                    {
                        // Member-initializer entries are transformed with no expected type.
                        // PatternMatcher.hkq then gets every non-empty initializer, whether or not
                        // it is a member initializer.
                        if (PatternMatcher.IsMemberInitializerExpression(A_1.Initializer))
                        {
                            num2 = 0;
                            while (num2 < A_1.Initializer.Expressions.Count)
                            {
                                A_1.Initializer.Expressions[num2] = this.hwe(A_1.Initializer.Expressions[num2], null);
                                num2++;
                            }
                        }
                        PatternMatcher.hkq(A_1.Initializer);
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9670, reference, num, type, num2, this, A_1);
                    throw;
                }
            }


            public override IExpression TransformAnonymousMethodExpression(IAnonymousMethodExpression A_1)
            {
                IType type = null;
                IExpression expression = null;
                try{
                    // The enclosing return type is saved and restored around the body. Without
                    // this, returns after the lambda would be matched against the lambda's type.
                    type = this.currentReturnType;
                    this.currentReturnType = A_1.ReturnType.Type;
                    expression = base.TransformAnonymousMethodExpression(A_1);
                    this.currentReturnType = type;
                    return expression;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9672, type, expression, this, A_1);
                    throw;
                }
            }


            private IExpression NormalizeBoolLiteral(ILiteralExpression A_1)
            {
                int num = default (int);
                try{
                    // Only int 0 and 1 change, to false and true. Other ints, such as 2, and
                    // non-int values stay as they are.
                    if (A_1.Value is int)
                    {
                        num = (int) A_1.Value;
                        if (num == 0)
                        {
                            A_1.Value = false;
                        }
                        if (num == 1)
                        {
                            A_1.Value = true;
                        }
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9679, num, this, A_1);
                    throw;
                }
            }


            private IExpression NormalizeFloatLiteral(ILiteralExpression A_1)
            {
                float val = default (float);
                try{
                    // Special float values (negative infinity, NaN, positive infinity, MaxValue,
                    // MinValue, Epsilon) become static field references built from string-table
                    // names. NaN is tested with IsNaN because NaN never compares equal to itself.
                    // Any other float, or a non-float value, is returned unchanged.
                    if (A_1.Value is float)
                    {
                        val = (float) A_1.Value;
                        if (float.IsNegativeInfinity(val))
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23398), Resources2.StringTable.adu(69324));
                        }
                        if (float.IsNaN(val))
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23398), Resources2.StringTable.adu(69349));
                        }
                        if (float.IsPositiveInfinity(val))
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23398), Resources2.StringTable.adu(69354));
                        }
                        if (val == float.MaxValue)
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23398), Resources2.StringTable.adu(69379));
                        }
                        if (val == float.MinValue)
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23398), Resources2.StringTable.adu(69392));
                        }
                        if (val == float.Epsilon)
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23398), Resources2.StringTable.adu(69405));
                        }
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9680, val, this, A_1);
                    throw;
                }
            }


            private IExpression NormalizeDoubleLiteral(ILiteralExpression A_1)
            {
                double val = default (double);
                try{
                    // Applies the same tests as the float case to double values. The three
                    // constants are compared exactly, so a value that is only close to them stays
                    // a literal.
                    if (A_1.Value is double)
                    {
                        val = (double) A_1.Value;
                        if (double.IsNegativeInfinity(val))
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23407), Resources2.StringTable.adu(69324));
                        }
                        if (double.IsNaN(val))
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23407), Resources2.StringTable.adu(69349));
                        }
                        if (double.IsPositiveInfinity(val))
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23407), Resources2.StringTable.adu(69354));
                        }
                        if (val == 1.7976931348623157E+308)
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23407), Resources2.StringTable.adu(69379));
                        }
                        if (val == -1.7976931348623157E+308)
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23407), Resources2.StringTable.adu(69392));
                        }
                        if (val == 4.9406564584124654E-324)
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23407), Resources2.StringTable.adu(69405));
                        }
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9681, val, this, A_1);
                    throw;
                }
            }


            private IExpression NormalizeUIntLiteral(ILiteralExpression A_1)
            {
                uint val = default (uint);
                try{
                    // An int is first reinterpreted as uint, so the result no longer depends on
                    // how the literal was stored. For example, -1 becomes 0xFFFFFFFF and then
                    // matches the test below.
                    if (A_1.Value is int)
                    {
                        A_1.Value = (uint) ((int) A_1.Value);
                    }
                    if (A_1.Value is uint)
                    {
                        val = (uint) A_1.Value;
                        if (val == 0xffffffff)
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23371), Resources2.StringTable.adu(69379));
                        }
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9682, val, this, A_1);
                    throw;
                }
            }


            private IExpression NormalizeULongLiteral(ILiteralExpression A_1)
            {
                int num = default (int);
                long num2 = default (long);
                ulong num3 = default (ulong);
                try{
                    // Only negative int and long values are converted to ulong, and positive ones
                    // keep their type. For example, int -1 converts to ulong.MaxValue, which then
                    // becomes a static field reference below.
                    if (A_1.Value is int)
                    {
                        num = (int) A_1.Value;
                        if (num < 0)
                        {
                            A_1.Value = (ulong) num;
                        }
                    }
                    if (A_1.Value is long)
                    {
                        num2 = (long) A_1.Value;
                        if (num2 < 0L)
                        {
                            A_1.Value = (ulong) num2;
                        }
                    }
                    if (A_1.Value is ulong)
                    {
                        num3 = (ulong) A_1.Value;
                        if (num3 == ulong.MaxValue)
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23389), Resources2.StringTable.adu(69379));
                        }
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9683, num, num2, num3, this, A_1);
                    throw;
                }
            }


            private IExpression NormalizeZeroLiteral(ILiteralExpression A_1)
            {
                int num = default (int);
                try{
                    // Only an int zero is replaced by a static field reference. Any other value,
                    // or a zero stored as another type, is kept.
                    if (A_1.Value is int)
                    {
                        num = (int) A_1.Value;
                        if (num == 0)
                        {
                            return this.CreateStaticFieldReference(Resources2.StringTable.adu(16598), Resources2.StringTable.adu(23434), Resources2.StringTable.adu(69418));
                        }
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9684, num, this, A_1);
                    throw;
                }
            }


            private IExpression NormalizeCharLiteral(ILiteralExpression A_1)
            {
                int num = default (int);
                try{
                    // Small integer literals below 0x8000 become char values. For example, int 65
                    // becomes 'A'. Larger values and other types, such as long, stay numeric.
                    if ((((A_1.Value is int) || (A_1.Value is short)) || (A_1.Value is sbyte)) || (A_1.Value is byte))
                    {
                        num = Convert.ToInt32(A_1.Value);
                        if (num < 0x8000)
                        {
                            A_1.Value = (char) num;
                        }
                    }
                    return A_1;
                } catch (Exception exception) {
                    ExceptionReporter.Report(exception, 9685, num, this, A_1);
                    throw;
                }
            }
        }

    }
}
