/*
 * Chains many rewriting passes over a type and its members once their bodies are translated.
 * Fields, properties and events each go through a short, fixed list of expression passes, and each
 * pass is wrapped in a LogWriter.Begin/End pair keyed by one table string. Methods with a block
 * body go through a long pipeline driven by Apply, which logs each pass under its class name and
 * hands the returned method to the next pass. A type is rewritten through the base transformer
 * first; AccessorLinker then attaches interface-implementing accessors to properties and events,
 * and FieldInitializerHoister moves leading constructor assignments into field initializers.
 * RewriterBase keeps the enclosing type and the current member while a pass walks, saving and
 * restoring them around each nested declaration.
 */
using System.Collections;
using Reflector.CodeModel;
using CodeModelCopying;

namespace CodeTransforms
{
    internal sealed partial class ControlFlowSimplifier : CodeModelTransformer
    {
        /// <summary>
        /// Read only by the property and method hooks below, to switch optional passes on or off.
        /// </summary>
        private FeatureFlags owner;

        /// <summary>
        /// The flags object is kept by reference and queried on every call, so each member is
        /// transformed under the flag values current at that moment.
        /// </summary>
        public ControlFlowSimplifier(FeatureFlags owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Fields get two passes: enum literals, then method calls. Each pass is a new instance, so
        /// nothing carries over from one field to the next. The same table string opens and closes
        /// each pass's log bracket.
        /// </summary>
        public override IFieldDeclaration TransformFieldDeclaration(IFieldDeclaration field)
        {
            LogWriter.Begin(Resources2.StringTable.Get(64281));
            field = new EnumLiteralRewriter().TransformFieldDeclaration(field);
            LogWriter.End(Resources2.StringTable.Get(64281));
            LogWriter.Begin(Resources2.StringTable.Get(64375));
            field = new MethodCallNormalizer().TransformFieldDeclaration(field);
            LogWriter.End(Resources2.StringTable.Get(64375));
            return field;
        }

        /// <summary>
        /// Properties get the decimal-constructor pass between the enum-literal and method-call
        /// passes. The auto-property pass runs last, so it works on the output of the other three.
        /// </summary>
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
            // Checked once per property; when it is off, the property is returned as the
            // method-call pass left it.
            if (this.owner.SimplifyAutoProperties())
            {
                LogWriter.Begin(Resources2.StringTable.Get(67941));
                property = new AutoPropertySimplifier().TransformPropertyDeclaration(property);
                LogWriter.End(Resources2.StringTable.Get(67941));
            }
            return property;
        }

        /// <summary>
        /// Events get the same three passes as properties but no auto-property step.
        /// </summary>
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

        /// <summary>
        /// The members are simplified first; then the accessors that implement interface members
        /// are linked to properties and events, and the field assignments that open the
        /// constructors become field initializers.
        /// </summary>
        public override ITypeDeclaration TransformTypeDeclaration(ITypeDeclaration type)
        {
            type = base.TransformTypeDeclaration(type);
            // AccessorLinker changes the property and event lists of the type in place. It runs
            // after the base call, so the methods it links already have rewritten bodies.
            type = new AccessorLinker().TransformTypeDeclaration(type);
            // Runs last, on constructor bodies that the method pipeline has already rewritten, so
            // the leading assignments it scans are in their final form.
            type = new FieldInitializerHoister().TransformTypeDeclaration(type);
            return type;
        }

        /// <summary>
        /// Runs the passes over a method whose body has been translated. The gotos and labels are
        /// first turned into ifs, loops, switches and try statements; the passes that do this
        /// feed one another, so they run until the body holds no goto or a round changes nothing.
        /// The compiler's patterns for the higher-level statements and expressions are then
        /// recognised, and last the declarations and names are tidied.
        /// </summary>
        public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration method)
        {
            // A Body that is not a block, including a null Body, makes the method come back
            // unchanged; every pass below is only ever given a block body.
            if (!(method.Body is IBlockStatement))
            {
                return method;
            }
            // These two passes run once, ahead of the loop, so every round starts from a body that
            // is already prepared and typed.
            method = this.Apply(new MethodPreparer(), method);
            method = this.Apply(new TypeInferenceRewriter(), method);
            // The count is never negative, so -1 can never equal it. The first round therefore
            // never stops the loop, and at least two rounds run before the counts can be compared.
            int previous = -1;
            // At most eight rounds run. With counts 40, 31, 31 the loop stops after the third
            // round. With counts that keep changing it ends after the eighth round and carries on
            // with whatever the body then holds.
            for (int round = 0; round < 8; round++)
            {
                method = this.Apply(new BlockRewriter(), method);
                method = this.Apply(new GotoTargetFinder(), method);
                method = this.Apply(new LabelInliner(), method);
                method = this.Apply(new GotoSimplifier(), method);
                method = this.Apply(new BlockRestructurer(), method);
                method = this.Apply(new GotoEliminator(), method);
                method = this.Apply(new ControlFlowSimplifier2(), method);
                method = this.Apply(new ConditionNormalizer(), method);
                method = this.Apply(new GotoChainMerger(), method);
                method = this.Apply(new UnusedLabelRemover(), method);
                method = this.Apply(new GotoCaseFolder(), method);
                method = this.Apply(new BlockOptimizer(), method);
                method = this.Apply(new NullStatementRemover(), method);
                // A new counter each round, because Count only ever grows during a walk and is
                // never reset.
                StatementCounter counter = new StatementCounter();
                counter.VisitMethodDeclaration(method);
                // Two equal totals in a row are taken to mean the last round changed nothing, and
                // the loop ends. The total is then saved for the next round's comparison.
                if (counter.Count == previous)
                {
                    break;
                }
                previous = counter.Count;
            }
            // These structural passes run once, after the loop, on whatever the loop left.
            method = this.Apply(new BlockSimplifier(), method);
            method = this.Apply(new BlockSimplifier.SwitchStatementBuilder(), method);
            method = this.Apply(new DoWhileRewriter(), method);
            method = this.Apply(new LoopBodyVisitor(), method);
            method = this.Apply(new EmptySwitchRemover(), method);
            // Each optional pass is skipped entirely when its flag is off; the next pass then gets
            // that pass's input unchanged. The flags are read again for every method.
            if (this.owner.InliningDynamicExpression())
            {
                method = this.Apply(new ConditionPruner(), method);
            }
            if (this.owner.GetFlag13())
            {
                method = this.Apply(new ClosureStatementRewriter(), method);
            }
            if (this.owner.SimplifyLambdas())
            {
                method = this.Apply(new ExpressionRewriter(), method);
                method = this.Apply(new ExpressionRewriter.AnonymousMethodToLambda(), method);
            }
            if (this.owner.SimplifyQueries())
            {
                method = this.Apply(new JoinContinuationRewriter(), method);
            }
            // The statement patterns are rebuilt first, so the inlining passes from
            // TempVariableInliner onward work on the rebuilt statements.
            method = this.Apply(new ArgumentTypeRewriter(), method);
            method = this.Apply(new UsingStatementBuilder(), method);
            method = this.Apply(new LockStatementRewriter(), method);
            method = this.Apply(new FixedStatementBuilder(), method);
            method = this.Apply(new ForEachRewriter(), method);
            method = this.Apply(new TempVariableInliner(), method);
            method = this.Apply(new StatementInliningPass(), method);
            method = this.Apply(new StatementInliner(), method);
            method = this.Apply(new AssignmentReorderer(), method);
            method = this.Apply(new ReturnFoldingPass(), method);
            method = this.Apply(new ReturnStatementCleaner(), method);
            method = this.Apply(new ConstructorCallRewriter(), method);
            method = this.Apply(new ConstructorChainer(), method);
            // Both initializer passes run only after the constructor-call passes above, and only
            // together.
            if (this.owner.SimplifyObjectInitializers())
            {
                method = this.Apply(new ObjectInitializerFolder(), method);
                method = this.Apply(new AnonymousInitializerRewriter(), method);
            }
            method = this.Apply(new StringConstructorFolder(), method);
            method = this.Apply(new OperatorCallSimplifier(), method);
            method = this.Apply(new TypeCoercionRewriter(), method);
            method = this.Apply(new PostfixIncrementRewriter(), method);
            method = this.Apply(new ExpressionNormalizer(), method);
            method = this.Apply(new RedundantCastRemover(), method);
            method = this.Apply(new NullConditionalSimplifier(), method);
            method = this.Apply(new InterfaceCallRewriter(), method);
            method = this.Apply(new ExplicitOverrideResolver(), method);
            // The same three expression passes that fields, properties and events get also run on
            // method bodies, but late in the chain.
            method = this.Apply(new EnumLiteralRewriter(), method);
            method = this.Apply(new DecimalConstructorRewriter(), method);
            method = this.Apply(new MethodCallNormalizer(), method);
            method = this.Apply(new BinaryExpressionSimplifier(), method);
            method = this.Apply(new AddressOfRemover(), method);
            method = this.Apply(new PointerFieldToArrayRewriter(), method);
            method = this.Apply(new ArrayIndexFolder(), method);
            method = this.Apply(new AssignmentInliner(), method);
            method = this.Apply(new LoopVariableInliner(), method);
            method = this.Apply(new RedundantInitializerRemover(), method);
            method = this.Apply(new DeclaredTypeHolder(), method);
            method = this.Apply(new CapturedScopeRewriter(), method);
            // BlockTransformer is the last pass; its result is what the caller receives.
            method = this.Apply(new BlockTransformer(), method);
            return method;
        }

        /// <summary>
        /// Counts the statements, each goto and label counting twice, so a round that changes
        /// nothing leaves the count as it was.
        /// </summary>
        private sealed class StatementCounter : CodeModelWalker
        {
            /// <summary>
            /// Starts at zero and adds up over one walk.
            /// </summary>
            public int Count;

            /// <summary>
            /// The base call goes on into nested statements, so blocks, loop bodies and the
            /// statement under a label are all counted. For example, "L: x = 1;" counts 2 for the
            /// label plus 1 for the assignment, which is 3. A round that swaps one goto for one if
            /// statement still lowers the total by one.
            /// </summary>
            public override void VisitStatement(IStatement value)
            {
                this.Count += (value is IGotoStatement || value is ILabeledStatement) ? 2 : 1;
                base.VisitStatement(value);
            }
        }

        /// <summary>
        /// Logs the pass by its runtime class name alone, so BlockSimplifier.SwitchStatementBuilder
        /// appears as "SwitchStatementBuilder". The pass's result may be a different object, so
        /// callers must keep the returned method.
        /// </summary>
        private IMethodDeclaration Apply(CodeModelTransformer pass, IMethodDeclaration method)
        {
            string name = pass.GetType().Name;
            LogWriter.Begin(name);
            method = pass.TransformMethodDeclaration(method);
            LogWriter.End(name);
            return method;
        }

        private sealed partial class AccessorLinker : CodeModelTransformer
        {
            /// <summary>
            /// Returns the method unchanged. Its only effect is on the property and event lists of
            /// the method's declaring type.
            /// </summary>
            public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration method)
            {
                TranslateMethodDeclaration(method);
                return method;
            }

            /// <summary>
            /// Parameter types are compared by position and names are ignored. For example,
            /// this[int] and this[int, int] differ in count, and this[int] and this[string] differ
            /// in the first type.
            /// </summary>
            private static bool SameParameters(IPropertyReference property, IPropertyReference other)
            {
                if (property.Parameters.Count != other.Parameters.Count)
                {
                    return false;
                }
                for (int i = 0; i < property.Parameters.Count; i++)
                {
                    if (!property.Parameters[i].ParameterType.Equals(other.Parameters[i].ParameterType))
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Events have no parameters; two events match when they carry the same handler type.
            /// </summary>
            private static bool SameParameters(IEventReference evt, IEventReference other)
            {
                return evt.EventType.Equals(other.EventType);
            }

            /// <summary>
            /// Properties are searched before events. The first accessor that matches ends the
            /// search with a return, even when no property could be created, so one method is
            /// linked to at most one accessor.
            /// </summary>
            private static void TranslateMethodDeclaration(IMethodDeclaration method)
            {
                if (method.SpecialName && method.Overrides.Count == 1) //imlplementation but not named explicitly
                {
                    IMethodReference overrides = method.Overrides[0];
                    // Only a declaring type that is a type reference and resolves to a declaration
                    // is searched; otherwise the method stays unlinked.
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
                                        // The accessor is set only when it differs, so running the
                                        // pass a second time over the same method leaves the
                                        // property as it was.
                                        if (!method.Equals(property2.GetMethod))
                                        {
                                            property2.GetMethod = method;
                                        }
                                    }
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

                            // Only reached when no property accessor matched; the add, remove and
                            // invoke methods are tried in that order for each event.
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

            /// <summary>
            /// The name is the full name of the interface, with '+' replaced by '.', then a table
            /// string, then the property name. For example, property Count on nested interface
            /// Outer+IInner gives "Outer.IInner", the separator, then "Count". A property of that
            /// name with the same parameter types is reused. Otherwise the interface property is
            /// copied, moved to the implementing type, renamed and added. Null comes back when the
            /// method's declaring type does not resolve.
            /// </summary>
            private static IPropertyDeclaration GetOrCreateProperty(IMethodDeclaration method, IPropertyDeclaration property)
            {
                if (method.DeclaringType is ITypeReference declaringType)
                {
                    ITypeDeclaration type = declaringType.Resolve();
                    if (type != null)
                    {
                        string name = PatternMatcher.GetFullTypeName((ITypeReference)property.DeclaringType).Replace('+', '.') + Resources2.StringTable.Get(22080) + property.Name;
                        foreach (IPropertyDeclaration property2 in type.Properties)
                        {
                            if (name == property2.Name && SameParameters(property, property2))
                            {
                                return property2;
                            }
                        }

                        property = new ModelCopier(false, false, false, false, false).TransformPropertyDeclaration(property);
                        ((IMemberReference)property).DeclaringType = type;
                        ((IMemberReference)property).Name = name;
                        // Both accessors are cleared, so the copy holds only the accessors that
                        // the caller links to it afterwards.
                        property.SetMethod = null;
                        property.GetMethod = null;
                        type.Properties.Add(property);

                        return property;
                    }
                }

                return null;
            }

            private static IEventDeclaration GetOrCreateEvent(IMethodDeclaration method, IEventDeclaration evt)
            {
                if (method.DeclaringType is ITypeReference declaringType)
                {
                    ITypeDeclaration type = declaringType.Resolve();
                    if (type != null)
                    {
                        // Built like the property name, but from the event's interface, with no
                        // '+' replacement.
                        string name = PatternMatcher.GetFullTypeName((ITypeReference)evt.DeclaringType) + Resources2.StringTable.Get(22080) + evt.Name;
                        foreach (IEventDeclaration evt2 in type.Events)
                        {
                            if (name == evt2.Name && SameParameters(evt, evt2))
                            {
                                return evt2;
                            }
                        }

                        // As for properties, the copy keeps only its handler type and loses all
                        // three accessors until they are linked.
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
            /// <summary>
            /// Set for the length of a type's transform and restored afterwards, so a nested type
            /// does not leave its own declaration behind for the rest of the outer type.
            /// </summary>
            private ITypeDeclaration enclosingType;
            /// <summary>
            /// The declaration whose parts are being walked. It is saved and restored around each
            /// member hook, so it is null outside any member.
            /// </summary>
            private IMemberDeclaration currentMember;

            /// <summary>
            /// The method whose body is being rewritten, or null outside a method.
            /// </summary>
            protected IMethodDeclaration GetCurrentMethod()
            {
                return this.currentMember as IMethodDeclaration;
            }

            /// <summary>
            /// An expression that reads a constant, a local, an argument, this, or a field of a type
            /// or of this: evaluating it has no effect and it may be moved.
            /// </summary>
            protected static bool IsSimpleExpression(IExpression expression)
            {
                // For example, this.count is simple, but local.count is not, because the field is
                // read through something other than a type or this.
                if (expression is ILiteralExpression || expression is IVariableReferenceExpression || expression is IArgumentReferenceExpression || expression is IThisReferenceExpression || expression is IBaseReferenceExpression || expression is ITypeReferenceExpression)
                {
                    return true;
                }
                IFieldReferenceExpression field = expression as IFieldReferenceExpression;
                return field != null && (field.Target is ITypeReferenceExpression || field.Target is IThisReferenceExpression);
            }

            /// <summary>
            /// A statement after which control does not go on to the next one, looked for through a
            /// label around it.
            /// </summary>
            protected static bool IsTerminatingStatement(IStatement statement)
            {
                // Only one label is unwrapped before the checks.
                ILabeledStatement label = statement as ILabeledStatement;
                if (label != null)
                {
                    statement = label.Statement;
                }
                return PatternMatcher.IsTerminalStatement(statement) || statement is IBreakStatement || statement is IContinueStatement;
            }

            /// <summary>
            /// The type that declares the member being rewritten; the passes read the type of this
            /// and find the core types through it.
            /// </summary>
            protected ITypeDeclaration GetDeclaringType()
            {
                return this.enclosingType;
            }

            /// <summary>
            /// The finally block restores the outer type even if a pass throws part-way through.
            /// </summary>
            public override ITypeDeclaration TransformTypeDeclaration(ITypeDeclaration typeDeclaration)
            {
                ITypeDeclaration saved = this.enclosingType;
                try
                {
                    this.enclosingType = typeDeclaration;
                    typeDeclaration = base.TransformTypeDeclaration(typeDeclaration);
                }
                finally
                {
                    this.enclosingType = saved;
                }
                return typeDeclaration;
            }

            /// <summary>
            /// A method rewritten on its own takes its declaring type from its declaration.
            /// </summary>
            public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration method)
            {
                IMemberDeclaration saved = this.currentMember;
                ITypeDeclaration savedType = this.enclosingType;
                try
                {
                    this.currentMember = method;
                    // The type comes from the declaration only when no enclosing type was set
                    // earlier. The reference is used directly if it is already a declaration,
                    // otherwise it is resolved, and that may still leave null. Both fields are
                    // restored afterwards.
                    if (this.enclosingType == null && method.DeclaringType is ITypeReference declaringType)
                    {
                        this.enclosingType = declaringType as ITypeDeclaration ?? declaringType.Resolve();
                    }
                    method = base.TransformMethodDeclaration(method);
                }
                finally
                {
                    this.currentMember = saved;
                    this.enclosingType = savedType;
                }
                return method;
            }

            /// <summary>
            /// Fields, properties and events set the current member the same way, so
            /// GetCurrentMethod returns null while their parts are walked.
            /// </summary>
            public override IFieldDeclaration TransformFieldDeclaration(IFieldDeclaration field)
            {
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
            /// <summary>
            /// The call is rewritten when it goes through an interface method, and the static type
            /// of its target is a class that, itself or through a base class, lists that interface
            /// and has a method overriding the called method. The target is then cast to the
            /// interface, so a.M() becomes ((I)a).M(). The base call runs afterwards, so the
            /// arguments and any nested calls are rewritten too.
            /// </summary>
            public override IExpression TransformMethodInvokeExpression(IMethodInvokeExpression expression)
            {
                if (expression.Method is IMethodReferenceExpression methodReference)
                {
                    IMethodReference method = methodReference.Method;
                    if (method.DeclaringType is ITypeReference declaringType)
                    {
                        ITypeReference targetType = PatternMatcher.InferExpressionType(methodReference.Target, this.GetDeclaringType()) as ITypeReference;
                        if (targetType != null)
                        {
                            ITypeDeclaration declaringTypeDeclaration = declaringType.Resolve();
                            if (declaringTypeDeclaration != null && declaringTypeDeclaration.Interface)
                            {
                                ITypeDeclaration targetTypeDeclaration = targetType.Resolve();
                                if (targetTypeDeclaration != null && !targetTypeDeclaration.Interface
                                    && this.OverridesInterfaceMethod(targetTypeDeclaration, method, declaringType))
                                {
                                    methodReference.Target = PatternMatcher.CreateCastExpression(declaringType, methodReference.Target);
                                }
                            }
                        }
                    }
                }

                return base.TransformMethodInvokeExpression(expression);
            }

            /// <summary>
            /// Each class along the base chain is checked. A class counts only if it both lists the
            /// interface and declares a method overriding the called method. The walk ends at the
            /// first such class, at a null base type, or at a base that does not resolve.
            /// </summary>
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
            /// <summary>
            /// The leading field assignments of the static constructor, and of the only instance
            /// constructor when it calls no other constructor, become initializers of their fields.
            /// </summary>
            public override ITypeDeclaration TransformTypeDeclaration(ITypeDeclaration type)
            {
                // Both constructors are handled before the base call. The index of each one in
                // type.Methods keys the IL offsets recorded for the fields it initializes.
                IMethodDeclaration staticConstructor = FindStaticInitMethod(type);
                if (staticConstructor != null && staticConstructor.Body is IBlockStatement)
                {
                    HoistFieldInitializers(type, (IBlockStatement)staticConstructor.Body, type.Methods.IndexOf(staticConstructor));
                }
                IConstructorDeclaration constructor = FindSimpleConstructor(type);
                if (constructor != null && constructor.Body is IBlockStatement)
                {
                    HoistFieldInitializers(type, (IBlockStatement)constructor.Body, type.Methods.IndexOf(constructor));
                }
                return base.TransformTypeDeclaration(type);
            }

            /// <summary>
            /// The index is never advanced: each hoisted statement is removed, so the next
            /// candidate moves to position 0. For example, with "x = 1; y = this.z; w = 2;" x is
            /// hoisted, y stops the scan because it reads this, and w stays in place even though it
            /// would qualify.
            /// </summary>
            private static void HoistFieldInitializers(ITypeDeclaration declaringType, IBlockStatement current, int i)
            {
                int index = 0;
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
                    // A static access needs the named type to equal the field's declaring type;
                    // access through this counts as instance access.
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

                    // An existing initializer ends the whole scan, so this assignment and every
                    // later one stay in the constructor.
                    if (fieldDeclaration.Initializer != null)
                    {
                        break;
                    }

                    // A static field must be reached through its type, and an instance field
                    // through this; any other pairing stops the scan.
                    if (fieldDeclaration.Static && !staticAccess || !fieldDeclaration.Static && !instanceAccess)
                    {
                        break;
                    }

                    // Any reference to this, base or a constructor argument stops hoisting, because
                    // a field initializer cannot see any of them.
                    if (HasSideEffects(expression.Expression))
                    {
                        break;
                    }

                    fieldDeclaration.Initializer = expression.Expression;
                    // A negative offset is not recorded; the initializer is set either way.
                    int offset = expression.Expression.IlOffset;
                    if (offset >= 0)
                    {
                        fieldDeclaration.ConstructionIlOffset[i] = offset;
                    }
                    current.Statements.RemoveAt(index);
                }
            }

            /// <summary>
            /// Matches only a parameterless call on base whose name equals a table string and whose
            /// method has this.
            /// </summary>
            private static bool IsBaseConstructorCall(IMethodInvokeExpression expression)
            {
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

            /// <summary>
            /// Only a type with exactly one constructor qualifies, because a field initializer runs
            /// in every constructor that does not chain to another one of its own type. A
            /// constructor that calls another constructor with arguments, or calls one of its own
            /// type, keeps its assignments.
            /// </summary>
            private static IConstructorDeclaration FindSimpleConstructor(ITypeDeclaration type)
            {
                IConstructorDeclaration[] constructors = GetConstructors(type);
                if (constructors != null && constructors.Length == 1)
                {
                    IConstructorDeclaration constructor = constructors[0];
                    IMethodInvokeExpression initializer = constructor.Initializer;
                    if (initializer == null || IsBaseConstructorCall(initializer))
                    {
                        return constructor;
                    }
                }

                return null;
            }

            /// <summary>
            /// The first static method with no parameters whose name matches the table string is
            /// taken.
            /// </summary>
            private static IMethodDeclaration FindStaticInitMethod(ITypeDeclaration type)
            {
                foreach (IMethodDeclaration method in type.Methods)
                {
                    if (method.Static)
                    {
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

            /// <summary>
            /// A type without constructors gives an empty array.
            /// </summary>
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

            /// <summary>
            /// Only fields declared in this type are searched, so an assignment to an inherited
            /// field stops the scan.
            /// </summary>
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

            /// <summary>
            /// Once the flag is set it stays set, and the walk still visits the rest of the
            /// expression.
            /// </summary>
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

                public override void VisitThisReferenceExpression(IThisReferenceExpression expression)
                {
                    referencesThis = true;
                    base.VisitThisReferenceExpression(expression);
                }

                private bool referencesThis = false;
            }
        }

        private sealed partial class ConditionPruner : RewriterBase
        {
            /// <summary>
            /// The matching indices are collected first and removed in reverse. For example, with
            /// matches at 1 and 3, removing 3 first keeps 1 valid, whereas removing 1 first would
            /// move the statement at 3 to position 2. The base call then walks the remaining
            /// statements, nested blocks included.
            /// </summary>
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
                    list.Reverse();

                    foreach (int index in list)
                    {
                        statement.Statements.RemoveAt(index);
                    }
                }

                return base.TransformBlockStatement(statement);
            }

            /// <summary>
            /// The statement that creates a call site on first use: "if (site == null) site =
            /// CallSite.Create(Binder.Kind(...))". What the binder call asks for is noted under the
            /// site's field, so the calls through the site can be rebuilt, and the statement is then
            /// dropped.
            /// </summary>
            private bool IsCorruptConditionStatement(IConditionStatement condition)
            {
                // The statement must have a single then-statement, an empty else, and an identity
                // comparison with null as its condition.
                if (condition.Then.Statements.Count != 1 || condition.Else.Statements.Count != 0 || !PatternMatcher.IsNullComparison(condition.Condition, BinaryOperator.IdentityEquality))
                {
                    return false;
                }
                // A null on the left side of the comparison leaves no field here, and the
                // statement is kept.
                IFieldReferenceExpression site = ((IBinaryExpression)condition.Condition).Left as IFieldReferenceExpression;
                IAssignExpression assign = PatternMatcher.GetAssignExpression(condition.Then.Statements[0]);
                // The assignment must store into the same field that was tested, and the field
                // name must begin with a table string.
                if (site == null || assign == null || !site.Equals(assign.Target) || !site.Field.Name.StartsWith(Resources2.StringTable.GetString(68006)))
                {
                    return false;
                }
                IMethodInvokeExpression create = assign.Expression as IMethodInvokeExpression;
                // The create call must take exactly one argument, and that argument must be the
                // binder call. The binder call needs at least two arguments, because its second
                // argument is the operand read below.
                IMethodInvokeExpression binder = (create != null && create.Arguments.Count == 1) ? create.Arguments[0] as IMethodInvokeExpression : null;
                IMethodReferenceExpression binderMethod = (binder != null) ? binder.Method as IMethodReferenceExpression : null;
                if (binderMethod == null || binder.Arguments.Count < 2)
                {
                    return false;
                }
                IExpression operand = binder.Arguments[1];
                // Each binder kind records a different fact under the site's field. Member kinds
                // store a string literal, index kinds store true, Convert stores the target type
                // with the statement's IL offset, and operation kinds store an int operator code.
                // Any other kind, or an operand of the wrong form, keeps the statement.
                switch (binderMethod.Method.Name)
                {
                    case "InvokeMember":
                        return RecordStringFieldLiteral(operand, directCallMap, site);
                    case "GetMember":
                        return RecordStringFieldLiteral(operand, dynamicPropertyMap, site);
                    case "SetMember":
                        return RecordStringFieldLiteral(operand, assignMap, site);
                    case "GetIndex":
                        dynamicIndexerMap[site] = true;
                        return true;
                    case "SetIndex":
                        assignTargetMap[site] = true;
                        return true;
                    case "Convert":
                        ITypeOfExpression typeOf = operand as ITypeOfExpression;
                        if (typeOf == null)
                        {
                            return false;
                        }
                        castTypeMap[site] = typeOf.Type;
                        // A list holding one offset, the one from the removed if statement.
                        elidedOffsetMap[site] = new ArrayList(new int[] { condition.IlOffset });
                        return true;
                    case "UnaryOperation":
                    case "BinaryOperation":
                        ILiteralExpression kind = operand as ILiteralExpression;
                        if (kind == null || !(kind.Value is int))
                        {
                            return false;
                        }
                        (binderMethod.Method.Name == "UnaryOperation" ? dynamicUnaryMap : dynamicBinaryMap)[site] = kind.Value;
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Only a string literal is stored, keyed by the field reference expression. Any other
            /// operand leaves the map unchanged and returns false.
            /// </summary>
            private static bool RecordStringFieldLiteral(IExpression expression, Hashtable fields, IFieldReferenceExpression field)
            {
                if (expression is ILiteralExpression literal)
                {
                    if (literal.Value is string value)
                    {
                        fields[field] = value;
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// A variable is marked only if it is not yet dynamic and its declared type is a type
            /// reference whose name equals a table string. Expressions that are not variable
            /// references are ignored.
            /// </summary>
            private static void MarkDynamicVariable(IExpression expression)
            {
                if (expression is IVariableReferenceExpression variableReference && variableReference.Variable != null)
                {
                    IVariableDeclaration variable = variableReference.Variable.Resolve();
                    if (variable is IDynamicVariableDeclaration dvariable && variable != null && !dvariable.Dynamic)
                    {
                        if (variable.VariableType is ITypeReference variableType)
                        {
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
