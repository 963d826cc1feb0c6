using System.Collections;
using Reflector.CodeModel;
using CodeModelCopying;

namespace CodeTransforms
{
    internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
    {
        private FeatureFlags owner;

        public ControlFlowSimplifier(FeatureFlags owner)
        {
            this.owner = owner;
        }

        public override IFieldDeclaration TransformFieldDeclaration(IFieldDeclaration field)
        {
            // Each pass is wrapped in matching Begin and End log calls with the same key, so the
            // log nests one entry per pass.
            LogWriter.Begin(Resources2.StringTable.Get(64281));
            field = new EnumLiteralRewriter().TransformFieldDeclaration(field);
            LogWriter.End(Resources2.StringTable.Get(64281));
            LogWriter.Begin(Resources2.StringTable.Get(64375));
            field = new MethodCallNormalizer().TransformFieldDeclaration(field);
            LogWriter.End(Resources2.StringTable.Get(64375));
            return field;
        }

        public override IPropertyDeclaration TransformPropertyDeclaration(IPropertyDeclaration property)
        {
            LogWriter.Begin(Resources2.StringTable.Get(64281));
            property = new EnumLiteralRewriter().TransformPropertyDeclaration(property);
            LogWriter.End(Resources2.StringTable.Get(64281));
            LogWriter.Begin(Resources2.StringTable.Get(64330));
            property = new DecimalConstructorRewriter().TransformPropertyDeclaration(property);
            LogWriter.End(Resources2.StringTable.Get(64330));
            LogWriter.Begin(Resources2.StringTable.Get(64375));
            property = new MethodCallNormalizer().TransformPropertyDeclaration(property);
            LogWriter.End(Resources2.StringTable.Get(64375));
            // The auto-property pass runs last and only when the owner's setting allows it, after
            // the other rewrites have settled the accessor bodies.
            if (this.owner.SimplifyAutoProperties())
            {
                LogWriter.Begin(Resources2.StringTable.Get(67941));
                property = new AutoPropertySimplifier().TransformPropertyDeclaration(property);
                LogWriter.End(Resources2.StringTable.Get(67941));
            }
            return property;
        }

        public override IEventDeclaration TransformEventDeclaration(IEventDeclaration evt)
        {
            LogWriter.Begin(Resources2.StringTable.Get(64281));
            evt = new EnumLiteralRewriter().TransformEventDeclaration(evt);
            LogWriter.End(Resources2.StringTable.Get(64281));
            LogWriter.Begin(Resources2.StringTable.Get(64330));
            evt = new DecimalConstructorRewriter().TransformEventDeclaration(evt);
            LogWriter.End(Resources2.StringTable.Get(64330));
            LogWriter.Begin(Resources2.StringTable.Get(64375));
            evt = new MethodCallNormalizer().TransformEventDeclaration(evt);
            LogWriter.End(Resources2.StringTable.Get(64375));
            return evt;
        }

        private sealed partial class AccessorLinker : CodeModelTransformer
        {
            private static void TranslateMethodDeclaration(IMethodDeclaration method)
            {
                // A special-name method overriding exactly one interface member is an accessor; a
                // method with no override or several is skipped.
                if (method.SpecialName && method.Overrides.Count == 1) //imlplementation but not named explicitly
                {
                    IMethodReference overrides = method.Overrides[0];
                    if (overrides.DeclaringType is ITypeReference declaringType)
                    {
                        ITypeDeclaration type = declaringType.Resolve();
                        if (type != null)
                        {
                            foreach (IPropertyDeclaration property in type.Properties)
                            {
                                if (overrides.Equals(property.GetMethod))
                                {
                                    IPropertyDeclaration property2 = GetOrCreateProperty(method, property);
                                    if (property2 != null)
                                    {
                                        // The accessor is assigned only when it differs, so an
                                        // existing link is left untouched.
                                        if (!method.Equals(property2.GetMethod))
                                        {
                                            property2.GetMethod = method;
                                        }
                                    }
                                    // Returns after the first match, so one accessor is attached
                                    // to at most one property or event.
                                    return;
                                }
                                else if (overrides.Equals(property.SetMethod))
                                {
                                    IPropertyDeclaration property2 = GetOrCreateProperty(method, property);
                                    if (property2 != null)
                                    {
                                        if (!method.Equals(property2.SetMethod))
                                        {
                                            property2.SetMethod = method;
                                        }
                                    }
                                    return;
                                }
                            }

                            foreach (IEventDeclaration evt in type.Events)
                            {
                                if (overrides.Equals(evt.AddMethod))
                                {
                                    IEventDeclaration evt2 = GetOrCreateEvent(method, evt);
                                    if (evt2 != null)
                                    {
                                        if (!method.Equals(evt2.AddMethod))
                                        {
                                            evt2.AddMethod = method;
                                        }
                                    }
                                    return;
                                }
                                else if (overrides.Equals(evt.RemoveMethod))
                                {
                                    IEventDeclaration evt2 = GetOrCreateEvent(method, evt);
                                    if (evt2 != null)
                                    {
                                        if (!method.Equals(evt2.RemoveMethod))
                                        {
                                            evt2.RemoveMethod = method;
                                        }
                                    }
                                    return;
                                }
                                else if (overrides.Equals(evt.InvokeMethod))
                                {
                                    IEventDeclaration evt2 = GetOrCreateEvent(method, evt);
                                    if (evt2 != null)
                                    {
                                        if (!method.Equals(evt2.InvokeMethod))
                                        {
                                            evt2.InvokeMethod = method;
                                        }
                                    }
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            private static IPropertyDeclaration GetOrCreateProperty(IMethodDeclaration method, IPropertyDeclaration property)
            {
                if (method.DeclaringType is ITypeReference declaringType)
                {
                    ITypeDeclaration type = declaringType.Resolve();
                    if (type != null)
                    {
                        // The generated name is the interface's full type name with nested-type
                        // plus signs turned into dots, then a separator and the member name, which
                        // is how explicit implementations are named.
                        string name = PatternMatcher.GetFullTypeName((ITypeReference)property.DeclaringType).Replace('+', '.') + Resources2.StringTable.Get(22080) + property.Name;
                        foreach (IPropertyDeclaration property2 in type.Properties)
                        {
                            // Indexers share a name, so parameters must match too before an
                            // existing property is reused.
                            if (name == property2.Name && SameParameters(property, property2))
                            {
                                return property2;
                            }
                        }

                        // The copy starts with no accessors; the caller attaches only the accessor
                        // it is linking, so a property with one explicit accessor gets only that
                        // one.
                        property = new ModelCopier(false, false, false, false, false).TransformPropertyDeclaration(property);
                        ((IMemberReference)property).DeclaringType = type;
                        ((IMemberReference)property).Name = name;
                        property.SetMethod = null;
                        property.GetMethod = null;
                        type.Properties.Add(property);

                        return property;
                    }
                }

                // Null when the declaring type cannot be resolved; the caller then links nothing.
                return null;
            }

            private static IEventDeclaration GetOrCreateEvent(IMethodDeclaration method, IEventDeclaration evt)
            {
                if (method.DeclaringType is ITypeReference declaringType)
                {
                    ITypeDeclaration type = declaringType.Resolve();
                    if (type != null)
                    {
                        // Unlike the property case, plus signs in nested interface names are not
                        // replaced with dots here.
                        string name = PatternMatcher.GetFullTypeName((ITypeReference)evt.DeclaringType) + Resources2.StringTable.Get(22080) + evt.Name;
                        foreach (IEventDeclaration evt2 in type.Events)
                        {
                            if (name == evt2.Name && SameParameters(evt, evt2))
                            {
                                return evt2;
                            }
                        }

                        evt = new ModelCopier().TransformEventDeclaration(evt);
                        ((IMemberReference)evt).DeclaringType = type;
                        ((IMemberReference)evt).Name = name;
                        evt.AddMethod = null;
                        evt.RemoveMethod = null;
                        evt.InvokeMethod = null;
                        type.Events.Add(evt);

                        return evt;
                    }
                }
                return null;
            }
        }

        private partial class RewriterBase : CodeModelTransformer
        {
            private ITypeDeclaration enclosingType;
            private IMemberDeclaration currentMember;

            public override IFieldDeclaration TransformFieldDeclaration(IFieldDeclaration field)
            {
                // The outer member is saved and restored in finally, so nested member transforms
                // leave currentMember correct even when a transform throws.
                IMemberDeclaration saved = this.currentMember;
                try
                {
                    this.currentMember = field;
                    field = base.TransformFieldDeclaration(field);
                }
                finally
                {
                    this.currentMember = saved;
                }
                return field;
            }

            public override IPropertyDeclaration TransformPropertyDeclaration(IPropertyDeclaration property)
            {
                IMemberDeclaration saved = this.currentMember;
                try
                {
                    this.currentMember = property;
                    property = base.TransformPropertyDeclaration(property);
                }
                finally
                {
                    this.currentMember = saved;
                }
                return property;
            }

            public override IEventDeclaration TransformEventDeclaration(IEventDeclaration evt)
            {
                IMemberDeclaration saved = this.currentMember;
                try
                {
                    this.currentMember = evt;
                    evt = base.TransformEventDeclaration(evt);
                }
                finally
                {
                    this.currentMember = saved;
                }
                return evt;
            }
        }

        private sealed class InterfaceCallRewriter : RewriterBase
        {
            public override IExpression TransformMethodInvokeExpression(IMethodInvokeExpression expression)
            {
                if (expression.Method is IMethodReferenceExpression methodReference)
                {
                    IMethodReference method = methodReference.Method;
                    if (method.DeclaringType is ITypeReference declaringType)
                    {
                        ITypeReference targetType = PatternMatcher.InferExpressionType(methodReference.Target, this.GetMethodContext()) as ITypeReference;
                        if (targetType != null)
                        {
                            ITypeDeclaration declaringTypeDeclaration = declaringType.Resolve();
                            if (declaringTypeDeclaration != null && declaringTypeDeclaration.Interface)
                            {
                                ITypeDeclaration targetTypeDeclaration = targetType.Resolve();
                                // Only class or struct receivers are cast; a receiver already
                                // typed as an interface needs no cast.
                                if (targetTypeDeclaration != null && !targetTypeDeclaration.Interface
                                    && this.OverridesInterfaceMethod(targetTypeDeclaration, method, declaringType))
                                {
                                    // Cast the receiver to the interface so the call binds to the
                                    // interface member rather than to a class member that cannot
                                    // be reached by that name.
                                    methodReference.Target = PatternMatcher.CreateCast(declaringType, methodReference.Target);
                                }
                            }
                        }
                    }
                }

                return base.TransformMethodInvokeExpression(expression);
            }

            private bool OverridesInterfaceMethod(ITypeDeclaration type, IMethodReference method, ITypeReference iface)
            {
                if (type.Interfaces.Contains(iface))
                {
                    foreach (IMethodDeclaration methodDeclaration in type.Methods)
                    {
                        if (methodDeclaration.Overrides.Contains(method))
                        {
                            return true;
                        }
                    }
                }

                ITypeReference baseType = type.BaseType;
                if (baseType != null)
                {
                    ITypeDeclaration baseTypeDeclaration = baseType.Resolve();
                    if (baseTypeDeclaration != null)
                    {
                        return this.OverridesInterfaceMethod(baseTypeDeclaration, method, iface);
                    }
                }

                return false;
            }
        }

        private sealed class FieldInitializerHoister : RewriterBase
        {
            private static void HoistFieldInitializers(ITypeDeclaration declaringType, IBlockStatement current, int i)
            {
                int index = 0;
                // Only the leading run of simple field assignments is hoisted; the first statement
                // that fails any check ends the scan, so later assignments keep their order
                // relative to other constructor code.
                while (index < current.Statements.Count)
                {
                    if (!(current.Statements[index] is IExpressionStatement statement))
                    {
                        break;
                    }

                    if (!(statement.Expression is IAssignExpression expression))
                    {
                        break;
                    }

                    if (!(expression.Target is IFieldReferenceExpression fieldReference))
                    {
                        break;
                    }

                    IFieldReference field = fieldReference.Field;

                    bool staticAccess = false;
                    bool instanceAccess = false;
                    if (fieldReference.Target is ITypeReferenceExpression targetReference)
                    {
                        if (targetReference.Type.Equals(field.DeclaringType))
                        {
                            staticAccess = true;
                        }
                    }

                    if (fieldReference.Target is IThisReferenceExpression)
                    {
                        instanceAccess = true;
                    }

                    if (!staticAccess && !instanceAccess)
                    {
                        break;
                    }

                    IFieldDeclaration fieldDeclaration = FindFieldDeclaration(field, declaringType);
                    if (fieldDeclaration == null)
                    {
                        break;
                    }

                    // A field that already has an initializer is left alone, so the first hoisted
                    // assignment never gets overwritten by a later one.
                    if (fieldDeclaration.Initializer != null)
                    {
                        break;
                    }

                    // The access form must match the field kind: static fields only through their
                    // type name, instance fields only through this.
                    if (fieldDeclaration.Static && !staticAccess || !fieldDeclaration.Static && !instanceAccess)
                    {
                        break;
                    }

                    // Any reference to base or to a constructor argument stops hoisting, because a
                    // field initializer cannot see either.
                    if (HasSideEffects(expression.Expression))
                    {
                        break;
                    }

                    fieldDeclaration.Initializer = expression.Expression;
                    int offset = expression.Expression.IlOffset;
                    if (offset >= 0)
                    {
                        // The IL offset is recorded per constructor slot i, so each constructor's
                        // original position for this initializer is kept separately.
                        fieldDeclaration.ConstructionIlOffset[i] = offset;
                    }
                    // Index is not advanced after removal, because the next statement has moved
                    // into this slot.
                    current.Statements.RemoveAt(index);
                }
            }

            private static bool IsBaseConstructorCall(IMethodInvokeExpression expression)
            {
                // Only the parameterless base call counts, so a base call that passes values is
                // never treated as trivial.
                if (expression.Arguments.Count == 0)
                {
                    if (expression.Method is IMethodReferenceExpression methodReference)
                    {
                        IMethodReference method = methodReference.Method;
                        if (method.HasThis)
                        {
                            if (method.Name == Resources2.StringTable.Get(9699))
                            {
                                if (methodReference.Target is IBaseReferenceExpression)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                return false;
            }

            private static IConstructorDeclaration FindSimpleConstructor(ITypeDeclaration type)
            {
                IConstructorDeclaration[] constructors = GetConstructors(type);
                // Only a type with exactly one constructor qualifies; with several, moving an
                // assignment into an initializer would run it for constructors that did not have
                // it.
                if (constructors != null && constructors.Length == 1)
                {
                    IConstructorDeclaration constructor = constructors[0];
                    IMethodInvokeExpression initializer = constructor.Initializer;
                    // A constructor chaining to another constructor of the same type, or passing
                    // arguments to the base, is rejected; only an absent initializer or an
                    // argument-free base call is accepted.
                    if (initializer == null || IsBaseConstructorCall(initializer))
                    {
                        return constructor;
                    }
                }

                return null;
            }

            private static IMethodDeclaration FindStaticInitMethod(ITypeDeclaration type)
            {
                foreach (IMethodDeclaration method in type.Methods)
                {
                    if (method.Static)
                    {
                        // Only a static method with this name and no parameters is accepted; the
                        // first such method wins.
                        if (method.Name == Resources2.StringTable.Get(21538))
                        {
                            if (method.Parameters.Count == 0)
                            {
                                return method;
                            }
                        }
                    }
                }

                return null;
            }

            private static IConstructorDeclaration[] GetConstructors(ITypeDeclaration type)
            {
                ArrayList temp = new ArrayList();
                foreach (IMethodDeclaration method in type.Methods)
                {
                    IConstructorDeclaration constructor = method as IConstructorDeclaration;
                    if (constructor != null)
                    {
                        temp.Add(constructor);
                    }
                }

                IConstructorDeclaration[] constructors = new IConstructorDeclaration[temp.Count];
                temp.CopyTo(constructors, 0);

                return constructors;
            }

            private static IFieldDeclaration FindFieldDeclaration(IFieldReference fieldReference, ITypeDeclaration declaringType)
            {
                foreach (IFieldDeclaration field in declaringType.Fields)
                {
                    if (field.Equals(fieldReference))
                    {
                        return field;
                    }
                }

                return null;
            }

            private static bool HasSideEffects(IExpression expression)
            {
                ThisReferenceFinder visitor = new ThisReferenceFinder();
                visitor.VisitExpression(expression);
                return visitor.ReferencesThis();
            }

            internal sealed class ThisReferenceFinder : CodeModelWalker
            {
                public bool ReferencesThis()
                {
                    return referencesThis;
                }

                public override void VisitBaseReferenceExpression(IBaseReferenceExpression expression)
                {
                    referencesThis = true;
                    base.VisitBaseReferenceExpression(expression);
                }

                public override void VisitArgumentReferenceExpression(IArgumentReferenceExpression expression)
                {
                    referencesThis = true;
                    base.VisitArgumentReferenceExpression(expression);
                }

                private bool referencesThis = false;
            }
        }

        private sealed partial class ConditionPruner : RewriterBase
        {
            public override IStatement TransformBlockStatement(IBlockStatement statement)
            {
                ArrayList list = new ArrayList();
                for (int i = 0; i < statement.Statements.Count; i++)
                {
                    IConditionStatement condition = statement.Statements[i] as IConditionStatement;
                    if (condition != null && IsCorruptConditionStatement(condition))
                    {
                        list.Add(i);
                    }
                }

                if (list.Count > 0)
                {
                    // Removing from the highest index down keeps the lower recorded indexes valid;
                    // removing in ascending order would shift them and delete the wrong
                    // statements.
                    list.Reverse();

                    foreach (int index in list)
                    {
                        statement.Statements.RemoveAt(index);
                    }
                }

                // Nested blocks are pruned by the base walk after this block's own statements are
                // removed.
                return base.TransformBlockStatement(statement);
            }

            private static bool RecordStringFieldLiteral(IExpression expression, Hashtable fields, IFieldReferenceExpression field)
            {
                if (expression is ILiteralExpression literal)
                {
                    if (literal.Value is string value)
                    {
                        // A later literal for the same field replaces the earlier one.
                        fields[field] = value;
                        // True only for a string literal; any other expression leaves the table
                        // unchanged.
                        return true;
                    }
                }

                return false;
            }

            private static void MarkDynamicVariable(IExpression expression)
            {
                if (expression is IVariableReferenceExpression variableReference && variableReference.Variable != null)
                {
                    IVariableDeclaration variable = variableReference.Variable.Resolve();
                    // A variable already marked dynamic is skipped, so the flag is only ever set,
                    // never cleared.
                    if (variable is IDynamicVariableDeclaration dvariable && variable != null && !dvariable.Dynamic)
                    {
                        if (variable.VariableType is ITypeReference variableType)
                        {
                            // Only a variable whose declared type has this exact name is marked
                            // dynamic.
                            if (variableType.Name == Resources2.StringTable.Get(1210))
                            {
                                dvariable.Dynamic = true;
                            }
                        }
                    }
                }
            }
        }
    }
}
