/*
 * Builds a deep copy of a Reflector code model by overriding the transformer's hooks, one per node
 * kind, so each returns a new in-memory object in place of the original. The copy runs top down:
 * an assembly copies its modules, each module its types, each type its nested types, fields,
 * methods, properties and events, and each method its signature and either its statement body or
 * its IL body. Maps keyed by the original object make modules, module references, assembly
 * references, types, fields and methods come out as one copy each. The copiedType field names the
 * type copy being built, so members created meanwhile take it as their declaring type. The include
 * flags are fixed at construction and decide which parts of an assembly or module are copied at
 * all. One instance keeps its maps across calls, so a later call returns copies made by an earlier
 * one.
 */
namespace CodeModelCopying
{
    /// <summary>
    /// <see cref="ModelCopier"/> provides a strongly typed access to code
    /// movement operations.
    /// </summary>
    internal sealed class ModelCopier : CodeModelTransformer
    {
        /// <summary>
        /// Both constructors assign every include flag, so these initial values are replaced before
        /// any copy runs. When this flag is false, TransformModule leaves type declarations out of
        /// each module copy, so no fields, methods or bodies are copied through the assembly path
        /// and the entry point falls back to the original method.
        /// </summary>
        private bool includeAssemblyDefinitions = true;
        /// <summary>
        /// Governs the assembly references of each module copy; when false, a module copy lists
        /// none.
        /// </summary>
        private bool includeAssemblyReferences = true;
        /// <summary>
        /// Governs only the managed Resources of the assembly copy; the unmanaged resources of each
        /// module are copied whatever this flag says.
        /// </summary>
        private bool includeModuleResources = true;
        /// <summary>
        /// Governs the module references of each module copy; when false, a module copy lists none.
        /// </summary>
        private bool includeModuleReferences = true;
        /// <summary>
        /// When false, the copies of types, methods, fields, properties and events get no
        /// documentation at all, not even an empty one.
        /// </summary>
        private bool includeDocumentation = false;
        /// <summary>
        /// The type copy whose members are being built, or null outside any type. Methods, fields,
        /// properties and events take it as their declaring type, and a type copied while it is set
        /// takes it as its owner. TransformTypeDeclaration sets it for the length of its member
        /// loop and then puts the outer value back.
        /// </summary>
        private object copiedType;
        /// <summary>
        /// Assembly reference copies keyed by the original reference, so two modules that list the
        /// same reference object share one copy.
        /// </summary>
        private System.Collections.IDictionary copiedAssemblyReferences = new System.Collections.Hashtable();
        /// <summary>
        /// Shared by TransformModule and TransformModuleReference, so both modules and module
        /// references are keyed here by their original. Resources and top-level types look up their
        /// module's copy here, which only works after the module has been copied.
        /// </summary>
        private System.Collections.IDictionary copiedModuleReferences = new System.Collections.Hashtable();
        /// <summary>
        /// Type copies keyed by the original declaration; an entry is added before the type's
        /// members are copied.
        /// </summary>
        private System.Collections.IDictionary copiedTypes = new System.Collections.Hashtable();
        /// <summary>
        /// Holds field copies only; properties and events are never recorded, so copying one of
        /// them twice gives two separate copies.
        /// </summary>
        private System.Collections.IDictionary copiedMembers = new System.Collections.Hashtable();
        /// <summary>
        /// Method and constructor copies keyed by the original declaration; TransformAssembly reads
        /// it for the entry point and property and event accessors resolve through it.
        /// </summary>
        private System.Collections.IDictionary copiedMethods = new System.Collections.Hashtable();
        private System.Collections.IDictionary copiedResources = new System.Collections.Hashtable();

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelCopier"/> class.
        /// </summary>
        public ModelCopier()
        {
            // With every flag false, an assembly copy carries its identity, attributes, modules
            // with their attributes and unmanaged resources, and nothing else: no types,
            // references, managed resources or documentation.
            this.includeAssemblyDefinitions = false;
            this.includeAssemblyReferences = false;
            this.includeModuleResources = false;
            this.includeModuleReferences = false;
            this.includeDocumentation = false;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ModelCopier"/> class.
        /// </summary>
        /// <param name="includeAssemblyDefinitions">If set to <c>true</c> includes the assembly definition.</param>
        /// <param name="includeAssemblyReferences">If set to <c>true</c> includes the assembly references.</param>
        /// <param name="includeModuleResources">If set to <c>true</c> includes the module resources.</param>
        /// <param name="includeModuleReferences">If set to <c>true</c> includes the module references.</param>
        /// <param name="includeDocumentation">If set to <c>true</c> includes the documentation.</param>
        public ModelCopier(bool includeAssemblyDefinitions, bool includeAssemblyReferences, bool includeModuleResources, bool includeModuleReferences, bool includeDocumentation)
        {
            // Each argument maps straight to one flag and none is checked against another, so, for
            // example, including assembly references without definitions gives module copies that
            // list references but no types.
            this.includeAssemblyDefinitions = includeAssemblyDefinitions;
            this.includeAssemblyReferences = includeAssemblyReferences;
            this.includeModuleResources = includeModuleResources;
            this.includeModuleReferences = includeModuleReferences;
            this.includeDocumentation = includeDocumentation;
        }

        /// <summary>
        /// Copies the specified assembly. Its modules are copied first, so that the resources,
        /// which are copied only when module resources are included, point at the module copies.
        /// </summary>
        /// <param name="assembly">The assembly.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IAssembly TransformAssembly(Reflector.CodeModel.IAssembly assembly)
        {
            Reflector.CodeModel.IAssembly item = default(Reflector.CodeModel.IAssembly);
            Reflector.CodeModel.IModule module = default(Reflector.CodeModel.IModule);
            // A new in-memory assembly; the identity values below are assigned as they are, while
            // attributes and modules are rebuilt through this copier.
            item = new Reflector.CodeModel.Memory.Assembly();
            // The assembly manager is assigned as the same object, so the copy and the original
            // are held by one manager.
            item.AssemblyManager = assembly.AssemblyManager;
            item.Name = assembly.Name;
            item.Version = assembly.Version;
            item.Culture = assembly.Culture;
            item.PublicKey = assembly.PublicKey;
            item.PublicKeyToken = assembly.PublicKeyToken;
            item.HashAlgorithm = assembly.HashAlgorithm;
            item.HashValue = assembly.HashValue;
            item.Retargetable = assembly.Retargetable;
            item.Type = assembly.Type;
            item.Location = assembly.Location;
            // Each attribute goes through TransformCustomAttribute, which rebuilds its constructor
            // reference and its argument expressions.
            item.Attributes.AddRange(this.TransformCustomAttributeCollection(assembly.Attributes));
            foreach (Reflector.CodeModel.IModule original in assembly.Modules)
            {
                module = this.TransformModule(original);
                // TransformModule gives the module copy the original assembly as its Assembly;
                // this line repoints it at the new assembly. A module this instance copied earlier
                // comes back from the map and is repointed and added here too.
                module.Assembly = item;
                item.Modules.Add(module);
            }
            // The entry point is a method of one of the modules, so it is looked up among the
            // copies; a copier that left the types out keeps the original.
            if (assembly.EntryPoint != null)
            {
                item.EntryPoint = this.copiedMethods.Contains(assembly.EntryPoint) ? (Reflector.CodeModel.IMethodDeclaration)this.copiedMethods[assembly.EntryPoint] : assembly.EntryPoint;
            }
            // With this flag off the assembly copy holds no managed resources, while each module
            // copy still carries its unmanaged ones.
            if (this.includeModuleResources)
            {
                item.Resources.AddRange(this.TransformResourceCollection(assembly.Resources));
            }
            return item;
        }
        /// <summary>
        /// Copies the specified module. The copy is recorded before its types are copied, so
        /// that the types and the resources copied later point at it.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IModule TransformModule(Reflector.CodeModel.IModule module)
        {
            Reflector.CodeModel.IModule item = default(Reflector.CodeModel.IModule);
            // An early return keeps one copy per original module when TransformAssembly and a
            // direct call both reach it; the flags cannot differ between the two calls because
            // they are fixed at construction.
            if (this.copiedModuleReferences.Contains(module)) return (Reflector.CodeModel.IModule)this.copiedModuleReferences[module];

            item = new Reflector.CodeModel.Memory.Module();
            this.copiedModuleReferences[module] = item;
            // Still the original assembly at this point; TransformAssembly replaces it with the
            // assembly copy, while a direct call to this method leaves the original in place.
            item.Assembly = module.Assembly;
            item.Name = module.Name;
            item.Location = module.Location;
            item.Version = module.Version;
            item.TargetRuntimeVersion = module.TargetRuntimeVersion;
            item.FileAlignment = module.FileAlignment;
            item.Pe32Plus = module.Pe32Plus;
            item.Required32Bit = module.Required32Bit;
            item.Attributes.AddRange(this.TransformCustomAttributeCollection(module.Attributes));
            // Unmanaged resources are copied for every module, outside the include flags, through
            // TransformUnmanagedResource.
            item.UnmanagedResources.AddRange(this.TransformUnmanagedResourceCollection(module.UnmanagedResources));
            if (this.includeAssemblyDefinitions)
            {
                // Top-level types reach TransformTypeDeclaration with copiedType null, so each
                // finds this module copy in the map, recorded above, and takes it as owner.
                item.Types.AddRange(this.TransformTypeDeclarationCollection(module.Types));
            }
            if (this.includeAssemblyReferences)
            {
                // References go through TransformAssemblyReference, which returns the copy already
                // in the map for an original seen before.
                item.AssemblyReferences.AddRange(this.TransformAssemblyReferenceCollection(module.AssemblyReferences));
            }
            if (this.includeModuleReferences)
            {
                // Module references are keyed in the same map as modules, so an original already
                // present, stored here or by TransformModule, is returned rather than copied
                // again.
                item.ModuleReferences.AddRange(this.TransformModuleReferenceCollection(module.ModuleReferences));
            }
            return item;
        }
        /// <summary>
        /// Copies the specified assembly reference. The context module is kept, so the copy
        /// still resolves through the original assembly manager.
        /// </summary>
        /// <param name="assemblyReference">The assembly reference.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IAssemblyReference TransformAssemblyReference(Reflector.CodeModel.IAssemblyReference assemblyReference)
        {
            Reflector.CodeModel.IAssemblyReference item = default(Reflector.CodeModel.IAssemblyReference);
            // A reference seen before returns its earlier copy, so every module that names this
            // reference object ends up pointing at one copy.
            if (this.copiedAssemblyReferences.Contains(assemblyReference)) return (Reflector.CodeModel.IAssemblyReference)this.copiedAssemblyReferences[assemblyReference];

            item = new Reflector.CodeModel.Memory.AssemblyReference();
            item.Context = assemblyReference.Context;
            item.Name = assemblyReference.Name;
            item.Version = assemblyReference.Version;
            item.Culture = assemblyReference.Culture;
            // Setting a key also sets the token from it, and setting a token clears the key, so
            // only one of the two is copied.
            if (assemblyReference.PublicKey != null && assemblyReference.PublicKey.Length != 0)
            {
                item.PublicKey = assemblyReference.PublicKey;
            }
            else
            {
                item.PublicKeyToken = assemblyReference.PublicKeyToken;
            }
            item.HashValue = assemblyReference.HashValue;
            item.Retargetable = assemblyReference.Retargetable;
            // Recorded only once every property is set; nothing between creation and here calls
            // back into this copier, so no caller can get a partly filled reference from the map.
            this.copiedAssemblyReferences[assemblyReference] = item;
            return item;
        }
        /// <summary>
        /// Copies the specified module reference.
        /// </summary>
        /// <param name="moduleReference">The module reference.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IModuleReference TransformModuleReference(Reflector.CodeModel.IModuleReference moduleReference)
        {
            Reflector.CodeModel.IModuleReference item = default(Reflector.CodeModel.IModuleReference);
            // The map is shared with modules, so a key found here may have been stored by
            // TransformModule as well as by this method.
            if (this.copiedModuleReferences.Contains(moduleReference)) return (Reflector.CodeModel.IModuleReference)this.copiedModuleReferences[moduleReference];

            item = new Reflector.CodeModel.Memory.ModuleReference();
            // The context module is kept as the original object, as with assembly references.
            item.Context = moduleReference.Context;
            item.Name = moduleReference.Name;
            this.copiedModuleReferences[moduleReference] = item;
            return item;
        }
        /// <summary>
        /// Copies the specified type with its members. While the members and nested types are
        /// copied, the copy is their declaring type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.ITypeDeclaration TransformTypeDeclaration(Reflector.CodeModel.ITypeDeclaration type)
        {
            Reflector.CodeModel.ITypeDeclaration item = default(Reflector.CodeModel.ITypeDeclaration);
            object outerType = default(object);
            // A type seen before returns its earlier copy, which keeps one copy per declaration
            // when a type is reached both from its module and from another path.
            if (this.copiedTypes.Contains(type)) return (Reflector.CodeModel.ITypeDeclaration)this.copiedTypes[type];

            item = new Reflector.CodeModel.Memory.TypeDeclaration();
            // Recorded before the base type, interfaces and members are copied, so any path that
            // comes back to this declaration through TransformTypeDeclaration gets the partly
            // built copy instead of recursing without end.
            this.copiedTypes[type] = item;
            // A nested type belongs to the copy of its declaring type; a top-level type belongs
            // to the copy of its module when that module is being copied.
            if (this.copiedType != null)
            {
                item.Owner = this.copiedType;
            }
            else
            {
                // A type whose owner is not a module, or whose module this instance has not
                // copied, keeps the original owner object.
                item.Owner = type.Owner is Reflector.CodeModel.IModule && this.copiedModuleReferences.Contains(type.Owner) ? this.copiedModuleReferences[type.Owner] : type.Owner;
            }
            item.Name = type.Name;
            item.Namespace = type.Namespace;
            // The base type and interfaces go through the reference hooks, while the generic
            // arguments on the next line are added as the original objects.
            item.BaseType = this.TransformTypeReference(type.BaseType);
            item.GenericArguments.AddRange(type.GenericArguments);
            item.Visibility = type.Visibility;
            item.Interface = type.Interface;
            item.Abstract = type.Abstract;
            item.Sealed = type.Sealed;
            item.SpecialName = type.SpecialName;
            item.RuntimeSpecialName = type.RuntimeSpecialName;
            item.BeforeFieldInit = type.BeforeFieldInit;
            item.Interfaces.AddRange(this.TransformTypeReferenceCollection(type.Interfaces));
            item.Attributes.AddRange(this.TransformCustomAttributeCollection(type.Attributes));

            // Methods are copied before properties and events, so the accessors those look up
            // are found among the method copies instead of being copied a second time.
            outerType = this.copiedType;
            // Example: for an outer type A with a nested type B, A arrives with copiedType null,
            // so outerType is null and copiedType becomes A's copy; copying B saves A's copy, sets
            // B's copy and gives B's members B's copy as declaring type; B then puts A's copy back
            // before A's own fields, methods, properties and events are copied.
            this.copiedType = item;
            // Nested types come first, and each takes this copy as owner through copiedType.
            item.NestedTypes.AddRange(this.TransformTypeDeclarationCollection(type.NestedTypes));
            item.Fields.AddRange(this.TransformFieldDeclarationCollection(type.Fields));
            item.Methods.AddRange(this.TransformMethodDeclarationCollection(type.Methods));
            item.Properties.AddRange(this.TransformPropertyDeclarationCollection(type.Properties));
            item.Events.AddRange(this.TransformEventDeclarationCollection(type.Events));
            // Restoring the saved value means a top-level type leaves copiedType null again, so
            // later top-level types of the module find their owner through the map.
            this.copiedType = outerType;

            if (this.includeDocumentation)
            {
                // Documentation is assigned after the members, only when the flag is set;
                // otherwise the copy keeps none.
                item.Documentation = type.Documentation;
            }
            return item;
        }
        /// <summary>
        /// Copies the specified method, with its body: a statement block or an IL method body.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IMethodDeclaration TransformMethodDeclaration(Reflector.CodeModel.IMethodDeclaration method)
        {
            Reflector.CodeModel.IMethodDeclaration item = default(Reflector.CodeModel.IMethodDeclaration);
            Reflector.CodeModel.IConstructorDeclaration constructor = default(Reflector.CodeModel.IConstructorDeclaration);
            // A method seen before returns its earlier copy; this is how property and event
            // accessors, copied after the type's methods, share the method copies.
            if (this.copiedMethods.Contains(method)) return (Reflector.CodeModel.IMethodDeclaration)this.copiedMethods[method];

            constructor = method as Reflector.CodeModel.IConstructorDeclaration;
            // Constructors become ConstructorDeclaration copies so their initializer can be set
            // below; every other method becomes a plain MethodDeclaration.
            item = constructor != null ? new Reflector.CodeModel.Memory.ConstructorDeclaration() : new Reflector.CodeModel.Memory.MethodDeclaration();
            // Recorded before the signature and body are copied, so the entry point lookup in
            // TransformAssembly and accessor lookups in properties and events find this copy.
            this.copiedMethods[method] = item;
            // Outside a type copy the method keeps the original declaring type, so copying a lone
            // method yields a copy that still names the original type.
            item.DeclaringType = this.copiedType != null ? (Reflector.CodeModel.IType)this.copiedType : method.DeclaringType;
            item.Name = method.Name;
            item.Visibility = method.Visibility;
            item.Static = method.Static;
            item.Final = method.Final;
            item.Virtual = method.Virtual;
            item.NewSlot = method.NewSlot;
            item.Abstract = method.Abstract;
            item.SpecialName = method.SpecialName;
            item.RuntimeSpecialName = method.RuntimeSpecialName;
            item.HideBySignature = method.HideBySignature;
            item.HasThis = method.HasThis;
            item.ExplicitThis = method.ExplicitThis;
            item.CallingConvention = method.CallingConvention;
            // Generic arguments are added as the original objects; overrides, return type,
            // parameters and attributes are rebuilt through this copier.
            item.GenericArguments.AddRange(method.GenericArguments);
            item.Overrides.AddRange(this.TransformMethodReferenceCollection(method.Overrides));
            item.ReturnType = this.TransformMethodReturnType(method.ReturnType);
            item.Parameters.AddRange(this.TransformParameterDeclarationCollection(method.Parameters));
            item.Attributes.AddRange(this.TransformCustomAttributeCollection(method.Attributes));
            // The initializer is copied through TransformExpression and cast back; the method
            // invoke override returns a MethodInvokeExpression, which satisfies the cast.
            if (constructor != null && constructor.Initializer != null)
            {
                ((Reflector.CodeModel.IConstructorDeclaration)item).Initializer = (Reflector.CodeModel.IMethodInvokeExpression)this.TransformExpression(constructor.Initializer);
            }
            // A body that is neither a statement block nor an IL method body, including no body,
            // is never assigned, so the copy keeps its default.
            if (method.Body is Reflector.CodeModel.IBlockStatement)
            {
                item.Body = this.TransformBlockStatement((Reflector.CodeModel.IBlockStatement)method.Body);
            }
            else if (method.Body is Reflector.CodeModel.IMethodBody)
            {
                item.Body = this.TransformMethodBody((Reflector.CodeModel.IMethodBody)method.Body);
            }
            // Documentation is carried over only when the flag is set.
            if (this.includeDocumentation)
            {
                item.Documentation = method.Documentation;
            }
            return item;
        }
        /// <summary>
        /// Copies the specified variable.
        /// </summary>
        /// <param name="variable">The variable.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IVariableDeclaration TransformVariableDeclaration(Reflector.CodeModel.IVariableDeclaration variable)
        {
            Reflector.CodeModel.Memory.VariableDeclaration item = default(Reflector.CodeModel.Memory.VariableDeclaration);
            Reflector.CodeModel.IDynamicVariableDeclaration dynamicVariable = default(Reflector.CodeModel.IDynamicVariableDeclaration);
            // An optional variable, such as the one of a catch clause without a name or a join
            // without into, stays null.
            if (variable == null) return null;

            // Not recorded in any map, so every call yields a distinct declaration; two paths that
            // copy one original variable get two different objects.
            item = new Reflector.CodeModel.Memory.VariableDeclaration();
            item.Name = variable.Name;
            item.Identifier = variable.Identifier;
            item.VariableType = this.TransformType(variable.VariableType);
            item.Pinned = variable.Pinned;
            // The symbol is assigned as the same object, while the variable type is rebuilt
            // through TransformType.
            item.Symbol = variable.Symbol;
            item.IntroducedViaAnonymousMethod = variable.IntroducedViaAnonymousMethod;
            // The dynamic flag is read only when the original implements the dynamic variable
            // interface; otherwise the copy keeps its default.
            dynamicVariable = variable as Reflector.CodeModel.IDynamicVariableDeclaration;
            if (dynamicVariable != null)
            {
                item.Dynamic = dynamicVariable.Dynamic;
            }
            return item;
        }
        /// <summary>
        /// Copies the specified field.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IFieldDeclaration TransformFieldDeclaration(Reflector.CodeModel.IFieldDeclaration field)
        {
            Reflector.CodeModel.IFieldDeclaration item = default(Reflector.CodeModel.IFieldDeclaration);
            // Unlike TransformVariableDeclaration, which maps null to null, a null field is
            // rejected with ArgumentNullException.
            if (field == null) throw new System.ArgumentNullException("field");
            // Fields already copied by this instance are looked up by the original declaration, so
            // the same source field always maps to one copy.
            if (this.copiedMembers.Contains(field)) return (Reflector.CodeModel.IFieldDeclaration)this.copiedMembers[field];

            item = new Reflector.CodeModel.Memory.FieldDeclaration();
            // Recorded before the initializer is copied, so any later request for the same field
            // returns this copy.
            this.copiedMembers[field] = item;
            // Fields copied outside a type copy keep the original declaring type.
            item.DeclaringType = this.copiedType != null ? (Reflector.CodeModel.IType)this.copiedType : field.DeclaringType;
            item.Name = field.Name;
            // The initializer expression is rebuilt, while the field type on the next line is
            // assigned as the original object.
            item.Initializer = this.TransformExpression(field.Initializer);
            item.FieldType = field.FieldType;
            item.Literal = field.Literal;
            item.ReadOnly = field.ReadOnly;
            item.RuntimeSpecialName = field.RuntimeSpecialName;
            item.SpecialName = field.SpecialName;
            item.Static = field.Static;
            item.Visibility = field.Visibility;
            // The construction offset is copied verbatim, like the other IL offsets, so it stays
            // in step with instruction offsets kept by TransformInstruction.
            item.ConstructionIlOffset = field.ConstructionIlOffset;
            item.Attributes.AddRange(this.TransformCustomAttributeCollection(field.Attributes));

            if (this.includeDocumentation)
            {
                item.Documentation = field.Documentation;
            }
            return item;
        }
        /// <summary>
        /// Copies the specified property.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IPropertyDeclaration TransformPropertyDeclaration(Reflector.CodeModel.IPropertyDeclaration property)
        {
            Reflector.CodeModel.IPropertyDeclaration item = default(Reflector.CodeModel.IPropertyDeclaration);
            // Not looked up or recorded in any map, so each call makes a new property, even for
            // the same original.
            item = new Reflector.CodeModel.Memory.PropertyDeclaration();
            // Outside a type copy the property keeps the original declaring type.
            item.DeclaringType = this.copiedType != null ? (Reflector.CodeModel.IType)this.copiedType : property.DeclaringType;
            item.Name = property.Name;
            item.SpecialName = property.SpecialName;
            item.RuntimeSpecialName = property.RuntimeSpecialName;
            item.HasThis = property.HasThis;
            // The property type is assigned as the original object, while the index parameters are
            // rebuilt through TransformParameterDeclaration.
            item.PropertyType = property.PropertyType;
            item.Parameters.AddRange(this.TransformParameterDeclarationCollection(property.Parameters));
            item.Attributes.AddRange(this.TransformCustomAttributeCollection(property.Attributes));

            if (property.SetMethod != null)
            {
                // Each accessor reference is resolved to its declaration and passed to
                // TransformMethodDeclaration. When the declaring type has already copied its
                // methods, the map returns those copies, so the property and the type's Methods
                // list hold the same accessor object.
                item.SetMethod = this.TransformMethodDeclaration(property.SetMethod.Resolve());
            }
            if (property.GetMethod != null)
            {
                // The getter follows the same path as the setter; a property without a getter
                // leaves GetMethod unassigned.
                item.GetMethod = this.TransformMethodDeclaration(property.GetMethod.Resolve());
            }
            if (this.includeDocumentation)
            {
                item.Documentation = property.Documentation;
            }
            return item;
        }
        /// <summary>
        /// Copies the specified event.
        /// </summary>
        /// <param name="event">The event.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IEventDeclaration TransformEventDeclaration(Reflector.CodeModel.IEventDeclaration @event)
        {
            Reflector.CodeModel.IEventDeclaration item = default(Reflector.CodeModel.IEventDeclaration);
            item = new Reflector.CodeModel.Memory.EventDeclaration();
            // Outside a type copy the event keeps the original declaring type; the event type is
            // assigned as the original object.
            item.DeclaringType = this.copiedType != null ? (Reflector.CodeModel.IType)this.copiedType : @event.DeclaringType;
            item.Name = @event.Name;
            item.EventType = @event.EventType;
            item.RuntimeSpecialName = @event.RuntimeSpecialName;
            item.SpecialName = @event.SpecialName;
            item.Attributes.AddRange(this.TransformCustomAttributeCollection(@event.Attributes));

            if (@event.AddMethod != null)
            {
                // The accessor is resolved and copied through TransformMethodDeclaration, so an
                // add method already copied with the type is shared.
                item.AddMethod = this.TransformMethodDeclaration(@event.AddMethod.Resolve());
            }
            if (@event.RemoveMethod != null)
            {
                // The remove method follows the same path; an event without one leaves
                // RemoveMethod unassigned.
                item.RemoveMethod = this.TransformMethodDeclaration(@event.RemoveMethod.Resolve());
            }
            if (@event.InvokeMethod != null)
            {
                // The invoke method is optional in the same way as the other two accessors.
                item.InvokeMethod = this.TransformMethodDeclaration(@event.InvokeMethod.Resolve());
            }
            if (this.includeDocumentation)
            {
                // Event documentation is carried over only when the flag is set.
                item.Documentation = @event.Documentation;
            }
            return item;
        }
        /// <summary>
        /// Copies the specified body.
        /// </summary>
        /// <param name="body">The body.</param>
        /// <returns>The copy</returns>
		public override Reflector.CodeModel.IMethodBody TransformMethodBody(Reflector.CodeModel.IMethodBody body)
        {
            Reflector.CodeModel.IMethodBody item = default(Reflector.CodeModel.IMethodBody);
            // Not cached; each call builds a new body, so the same body copied twice gives two
            // objects.
            item = new Reflector.CodeModel.Memory.MethodBody();
            item.MaxStack = body.MaxStack;
            item.InitializeLocalVariables = body.InitializeLocalVariables;

            // Instructions keep their offsets, and the handlers below keep theirs, so every
            // handler range still points at the matching instructions in the copy.
            item.Instructions.AddRange(this.TransformInstructionCollection(body.Instructions));
            item.ExceptionHandlers.AddRange(this.TransformExceptionHandlerCollection(body.ExceptionHandlers));
            // Each local goes through TransformVariableDeclaration, which makes a new declaration
            // per call.
            item.LocalVariables.AddRange(this.TransformVariableDeclarationCollection(body.LocalVariables));
            return item;
        }
        /// <summary>
        /// Copies the specified instruction.
        /// </summary>
        /// <param name="instruction">The instruction.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IInstruction TransformInstruction(Reflector.CodeModel.IInstruction instruction)
        {
            Reflector.CodeModel.IInstruction item = default(Reflector.CodeModel.IInstruction);
            object value = default(object);
            int[] indices = default(int[]), indexTable = default(int[]);
            // A new instruction per call; the offset and opcode are copied verbatim.
            item = new Reflector.CodeModel.Memory.Instruction();
            item.Offset = instruction.Offset;
            item.Code = instruction.Code;

            value = instruction.Value;
            // An instruction without an operand leaves Value unassigned.
            if (value != null)
            {
                // Operand kinds are tested in this order; field and method references come first
                // so they are rebuilt through the reference hooks instead of being placed in the
                // copy as they are.
                if (value is Reflector.CodeModel.IFieldReference)
                {
                    item.Value = this.TransformFieldReference(value as Reflector.CodeModel.IFieldReference);
                }
                else if (value is Reflector.CodeModel.IMethodReference)
                {
                    item.Value = this.TransformMethodReference(value as Reflector.CodeModel.IMethodReference);
                }
                else if (value is string || value is System.ValueType)
                {
                    item.Value = value;
                }
                else if (value is Reflector.CodeModel.IType)
                {
                    // A type operand is rebuilt through TransformType.
                    item.Value = this.TransformType(value as Reflector.CodeModel.IType);
                }
                else if (value is int[])
                {
                    // An integer array gets a new array of the same length filled by CopyTo, so
                    // changing the copy's table leaves the original alone; for example a table of
                    // 4, 9 and 15 becomes a separate array holding 4, 9 and 15.
                    indices = (int[])value;
                    indexTable = new int[indices.Length];
                    indices.CopyTo(indexTable, 0);
                    item.Value = indexTable;
                }
                else
                {
                    // Any operand not matched above throws NotSupportedException, which leaves
                    // TransformMethodBody and every copy above it without a result.
                    throw new System.NotSupportedException("Copier.Copy(IInstruction)");
                }
            }
            return item;
        }
        /// <summary>
        /// Copies the specified handler.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExceptionHandler TransformExceptionHandler(Reflector.CodeModel.IExceptionHandler handler)
        {
            Reflector.CodeModel.IExceptionHandler item = default(Reflector.CodeModel.IExceptionHandler);
            item = new Reflector.CodeModel.Memory.ExceptionHandler();
            // The handler kind, offsets and lengths are copied unchanged, matching the unchanged
            // instruction offsets; the filter offset is copied whatever the handler kind.
            item.Type = handler.Type;
            item.TryOffset = handler.TryOffset;
            item.TryLength = handler.TryLength;
            item.HandlerOffset = handler.HandlerOffset;
            item.HandlerLength = handler.HandlerLength;
            item.FilterOffset = handler.FilterOffset;
            // The catch type is rebuilt through TransformType.
            item.CatchType = this.TransformType(handler.CatchType);
            return item;
        }
        /// <summary>
        /// Copies a field reference.
        /// </summary>
        /// <param name="fieldReference">The field reference.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IFieldReference TransformFieldReference(Reflector.CodeModel.IFieldReference fieldReference)
        {
            // Routed straight to the base transformer; instruction operands and fieldof
            // expressions reach that behaviour through this override.
            return base.TransformFieldReference(fieldReference);
        }
        /// <summary>
        /// Copies the specified resource.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IResource TransformEmbeddedResource(Reflector.CodeModel.IEmbeddedResource resource)
        {
            Reflector.CodeModel.IEmbeddedResource item = default(Reflector.CodeModel.IEmbeddedResource);
            // Resources are not cached, so copying one twice gives two objects.
            item = new Reflector.CodeModel.Memory.EmbeddedResource();
            item.Visibility = resource.Visibility;
            item.Name = resource.Name;
            // The resource value is assigned as the same object.
            item.Value = resource.Value;
            // When the resource's module was copied by this instance, the copy points at that
            // module copy; otherwise it keeps the original module. TransformAssembly copies
            // modules before resources, so resources of one of its modules find that module's
            // copy.
            item.Module = this.copiedModuleReferences.Contains(resource.Module) ? (Reflector.CodeModel.IModule)this.copiedModuleReferences[resource.Module] : resource.Module;
            return item;
        }
        /// <summary>
        /// Copies the specified resource.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IResource TransformFileResource(Reflector.CodeModel.IFileResource resource)
        {
            Reflector.CodeModel.IFileResource item = default(Reflector.CodeModel.IFileResource);
            item = new Reflector.CodeModel.Memory.FileResource();
            item.Visibility = resource.Visibility;
            item.Name = resource.Name;
            // The location, offset and hash value are assigned as they are.
            item.Location = resource.Location;
            item.Offset = resource.Offset;
            item.HashValue = resource.HashValue;
            // The module is mapped to its copy the same way as for embedded resources.
            item.Module = this.copiedModuleReferences.Contains(resource.Module) ? (Reflector.CodeModel.IModule)this.copiedModuleReferences[resource.Module] : resource.Module;
            return item;
        }
        /// <summary>
        /// Copies the specified return.
        /// </summary>
        /// <param name="methodReturnType">Type of the method return.</param>
        /// <returns>The copy</returns>
		public override Reflector.CodeModel.IMethodReturnType TransformMethodReturnType(Reflector.CodeModel.IMethodReturnType methodReturnType)
        {
            Reflector.CodeModel.IMethodReturnType item = default(Reflector.CodeModel.IMethodReturnType);
            item = new Reflector.CodeModel.Memory.MethodReturnType();
            item.Type = this.TransformType(methodReturnType.Type);
            // The return type's attributes are added as the original objects, unlike parameter and
            // method attributes, which go through TransformCustomAttributeCollection.
            item.Attributes.AddRange(methodReturnType.Attributes);
            return item;
        }
        /// <summary>
        /// Copies the specified parameter.
        /// </summary>
        /// <param name="parameterDeclaration">The parameter declaration.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IParameterDeclaration TransformParameterDeclaration(Reflector.CodeModel.IParameterDeclaration parameterDeclaration)
        {
            Reflector.CodeModel.IParameterDeclaration item = default(Reflector.CodeModel.IParameterDeclaration);
            // Only the name, type and attributes are carried over; parameters are not recorded in
            // any map.
            item = new Reflector.CodeModel.Memory.ParameterDeclaration();
            item.Name = parameterDeclaration.Name;
            item.ParameterType = this.TransformType(parameterDeclaration.ParameterType);
            item.Attributes.AddRange(this.TransformCustomAttributeCollection(parameterDeclaration.Attributes));

            return item;
        }
        /// <summary>
        /// Copies the specified attribute.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.ICustomAttribute TransformCustomAttribute(Reflector.CodeModel.ICustomAttribute attribute)
        {
            Reflector.CodeModel.ICustomAttribute item = default(Reflector.CodeModel.ICustomAttribute);
            item = new Reflector.CodeModel.Memory.CustomAttribute();
            // The attribute constructor is rebuilt through TransformMethodReference and each
            // argument through the expression hooks.
            item.Constructor = this.TransformMethodReference(attribute.Constructor);
            item.Arguments.AddRange(this.TransformExpressionCollection(attribute.Arguments));

            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformThisReferenceExpression(Reflector.CodeModel.IThisReferenceExpression expression)
        {
            Reflector.CodeModel.IExpression item = default(Reflector.CodeModel.IExpression);
            // A this reference has no operand, so only the IL offset is copied.
            item = new Reflector.CodeModel.Memory.ThisReferenceExpression();
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified return statement.
        /// </summary>
        /// <param name="methodReturnStatement">The method return statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformMethodReturnStatement(Reflector.CodeModel.IMethodReturnStatement methodReturnStatement)
        {
            Reflector.CodeModel.IMethodReturnStatement item = default(Reflector.CodeModel.IMethodReturnStatement);
            item = new Reflector.CodeModel.Memory.MethodReturnStatement();
            // The returned expression goes through TransformExpression, so the copy shares no
            // expression nodes with the original.
            item.Expression = this.TransformExpression(methodReturnStatement.Expression);
            item.IlOffset = methodReturnStatement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformAddressOfExpression(Reflector.CodeModel.IAddressOfExpression expression)
        {
            Reflector.CodeModel.IAddressOfExpression item = default(Reflector.CodeModel.IAddressOfExpression);
            item = new Reflector.CodeModel.Memory.AddressOfExpression();
            // The operand goes through TransformExpression, so the whole operand tree is rebuilt.
            item.Expression = this.TransformExpression(expression.Expression);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformArgumentReferenceExpression(Reflector.CodeModel.IArgumentReferenceExpression reference)
        {
            Reflector.CodeModel.IArgumentReferenceExpression item = default(Reflector.CodeModel.IArgumentReferenceExpression);
            item = new Reflector.CodeModel.Memory.ArgumentReferenceExpression();
            // The parameter is assigned as the original declaration object, not looked up among
            // parameter copies, since parameters have no map.
            item.Parameter = reference.Parameter;
            item.IlOffset = reference.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformFieldReferenceExpression(Reflector.CodeModel.IFieldReferenceExpression reference)
        {
            Reflector.CodeModel.IFieldReferenceExpression item = default(Reflector.CodeModel.IFieldReferenceExpression);
            item = new Reflector.CodeModel.Memory.FieldReferenceExpression();
            // The field is shared with the original; the target expression is copied.
            item.Field = reference.Field;
            item.Target = this.TransformExpression(reference.Target);
            item.IlOffset = reference.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified reference.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns>The copy</returns>
		public override Reflector.CodeModel.IExpression TransformVariableReferenceExpression(Reflector.CodeModel.IVariableReferenceExpression reference)
        {
            Reflector.CodeModel.IVariableReferenceExpression item = default(Reflector.CodeModel.IVariableReferenceExpression);
            item = new Reflector.CodeModel.Memory.VariableReferenceExpression();
            // The variable is passed to TransformVariableReference of the base transformer, not to
            // TransformVariableDeclaration.
            item.Variable = this.TransformVariableReference(reference.Variable);
            item.IlOffset = reference.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformBlockStatement(Reflector.CodeModel.IBlockStatement statement)
        {
            Reflector.CodeModel.IBlockStatement item = default(Reflector.CodeModel.IBlockStatement);
            item = new Reflector.CodeModel.Memory.BlockStatement();
            // Each statement goes through TransformStatement, which dispatches to the override for
            // its kind.
            item.Statements.AddRange(this.TransformStatementCollection(statement.Statements));
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified conditional.
        /// </summary>
        /// <param name="conditional">The conditional.</param>
        /// <returns>The copy</returns>
		public override Reflector.CodeModel.IStatement TransformConditionStatement(Reflector.CodeModel.IConditionStatement conditional)
        {
            Reflector.CodeModel.IConditionStatement item = default(Reflector.CodeModel.IConditionStatement);
            item = new Reflector.CodeModel.Memory.ConditionStatement();
            item.Condition = this.TransformExpression(conditional.Condition);
            // Then and Else go straight to TransformBlockStatement and are cast back; that
            // override returns a BlockStatement, so the cast holds.
            item.Then = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(conditional.Then);
            item.Else = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(conditional.Else);
            item.IlOffset = conditional.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
		public override Reflector.CodeModel.IStatement TransformTryCatchFinallyStatement(Reflector.CodeModel.ITryCatchFinallyStatement statement)
        {
            Reflector.CodeModel.ITryCatchFinallyStatement item = default(Reflector.CodeModel.ITryCatchFinallyStatement);
            item = new Reflector.CodeModel.Memory.TryCatchFinallyStatement();
            // Try, fault and finally blocks are each copied through the block override and cast
            // back; the catch clauses follow through TransformCatchClause.
            item.Try = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(statement.Try);
            item.Fault = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(statement.Fault);
            item.Finally = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(statement.Finally);
            item.CatchClauses.AddRange(this.TransformCatchClauseCollection(statement.CatchClauses));
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformAssignExpression(Reflector.CodeModel.IAssignExpression expression)
        {
            Reflector.CodeModel.IAssignExpression item = default(Reflector.CodeModel.IAssignExpression);
            item = new Reflector.CodeModel.Memory.AssignExpression();
            item.Target = this.TransformExpression(expression.Target);
            item.Expression = this.TransformExpression(expression.Expression);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression statement.
        /// </summary>
        /// <param name="expressionStatement">The expression statement.</param>
        /// <returns>The copy</returns>
		public override Reflector.CodeModel.IStatement TransformExpressionStatement(Reflector.CodeModel.IExpressionStatement expressionStatement)
        {
            Reflector.CodeModel.IExpressionStatement item = default(Reflector.CodeModel.IExpressionStatement);
            item = new Reflector.CodeModel.Memory.ExpressionStatement();
            // The wrapped expression is rebuilt through dispatch, whatever its kind.
            item.Expression = this.TransformExpression(expressionStatement.Expression);
            item.IlOffset = expressionStatement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified loop.
        /// </summary>
        /// <param name="conditional">The conditional.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformForStatement(Reflector.CodeModel.IForStatement conditional)
        {
            Reflector.CodeModel.IForStatement item = default(Reflector.CodeModel.IForStatement);
            item = new Reflector.CodeModel.Memory.ForStatement();
            // The body and condition are copied in every case, while initializer and increment are
            // copied only when present.
            item.Body = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(conditional.Body);
            item.Condition = this.TransformExpression(conditional.Condition);
            if (conditional.Initializer != null)
            {
                // The initializer and increment are statements of any kind, so they go through
                // TransformStatement rather than the block override.
                item.Initializer = this.TransformStatement(conditional.Initializer);
            }
            if (conditional.Increment != null)
            {
                item.Increment = this.TransformStatement(conditional.Increment);
            }
            item.IlOffset = conditional.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified for each.
        /// </summary>
        /// <param name="statement">The repeat.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformForEachStatement(Reflector.CodeModel.IForEachStatement statement)
        {
            Reflector.CodeModel.Memory.ForEachStatement ret = default(Reflector.CodeModel.Memory.ForEachStatement);
            Reflector.CodeModel.IForEachStatement item = default(Reflector.CodeModel.IForEachStatement);
            // The next offset is read only from the concrete Memory type; an original of any other
            // class passes -1 to the constructor.
            ret = statement as Reflector.CodeModel.Memory.ForEachStatement;
            item = new Reflector.CodeModel.Memory.ForEachStatement(ret != null ? ret.NextOffset : -1);
            // The loop variable becomes a new declaration through TransformVariableDeclaration.
            item.Variable = this.TransformVariableDeclaration(statement.Variable);
            item.Expression = this.TransformExpression(statement.Expression);
            item.Body = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(statement.Body);
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified using.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformUsingStatement(Reflector.CodeModel.IUsingStatement statement)
        {
            Reflector.CodeModel.IUsingStatement item = default(Reflector.CodeModel.IUsingStatement);
            item = new Reflector.CodeModel.Memory.UsingStatement();
            // The resource expression and the body are rebuilt; the body goes straight to the
            // block override and is cast back.
            item.Expression = this.TransformExpression(statement.Expression);
            item.Body = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(statement.Body);
            return item;
        }
        /// <summary>
        /// Copies the specified fixed.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformFixedStatement(Reflector.CodeModel.IFixedStatement statement)
        {
            Reflector.CodeModel.IFixedStatement item = default(Reflector.CodeModel.IFixedStatement);
            item = new Reflector.CodeModel.Memory.FixedStatement();
            // The pinned variable becomes a new declaration, and the expression and body are
            // rebuilt.
            item.Variable = this.TransformVariableDeclaration(statement.Variable);
            item.Expression = this.TransformExpression(statement.Expression);
            item.Body = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(statement.Body);
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified lock.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformLockStatement(Reflector.CodeModel.ILockStatement statement)
        {
            Reflector.CodeModel.ILockStatement item = default(Reflector.CodeModel.ILockStatement);
            item = new Reflector.CodeModel.Memory.LockStatement();
            // The lock expression and the body are rebuilt in the same way.
            item.Expression = this.TransformExpression(statement.Expression);
            item.Body = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(statement.Body);
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified loop.
        /// </summary>
        /// <param name="conditional">The conditional.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformWhileStatement(Reflector.CodeModel.IWhileStatement conditional)
        {
            Reflector.CodeModel.IWhileStatement item = default(Reflector.CodeModel.IWhileStatement);
            item = new Reflector.CodeModel.Memory.WhileStatement();
            // The condition is rebuilt through dispatch and the body through the block override.
            item.Condition = this.TransformExpression(conditional.Condition);
            item.Body = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(conditional.Body);
            item.IlOffset = conditional.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformTypeReferenceExpression(Reflector.CodeModel.ITypeReferenceExpression expression)
        {
            Reflector.CodeModel.ITypeReferenceExpression item = default(Reflector.CodeModel.ITypeReferenceExpression);
            item = new Reflector.CodeModel.Memory.TypeReferenceExpression();
            // The referenced type goes through TransformTypeReference.
            item.Type = this.TransformTypeReference(expression.Type);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformArgumentListExpression(Reflector.CodeModel.IArgumentListExpression expression)
        {
            Reflector.CodeModel.IExpression item = default(Reflector.CodeModel.IExpression);
            // Only the IL offset is carried over.
            item = new Reflector.CodeModel.Memory.ArgumentListExpression();
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformPropertyIndexerExpression(Reflector.CodeModel.IPropertyIndexerExpression expression)
        {
            Reflector.CodeModel.IPropertyIndexerExpression item = default(Reflector.CodeModel.IPropertyIndexerExpression);
            item = new Reflector.CodeModel.Memory.PropertyIndexerExpression();
            // The target goes straight to the property reference override, which returns a
            // PropertyReferenceExpression, so the cast back holds.
            item.Target = (Reflector.CodeModel.IPropertyReferenceExpression)this.TransformPropertyReferenceExpression(expression.Target);
            item.Indices.AddRange(this.TransformExpressionCollection(expression.Indices));
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformDynamicPropertyIndexerExpression(Reflector.CodeModel.IDynamicPropertyIndexerExpression expression)
        {
            Reflector.CodeModel.Memory.DynamicPropertyIndexerExpression ret = default(Reflector.CodeModel.Memory.DynamicPropertyIndexerExpression);
            // The concrete Memory type is used so that CopyElidedOffsets can be called on it.
            ret = new Reflector.CodeModel.Memory.DynamicPropertyIndexerExpression();
            ret.Target = (Reflector.CodeModel.IDynamicPropertyReferenceExpression)this.TransformDynamicPropertyReferenceExpression(expression.Target);
            ret.Indices.AddRange(this.TransformExpressionCollection(expression.Indices));
            ret.IlOffset = expression.IlOffset;
            // An original that does not implement IElidedOffsetInfo is passed as null.
            ret.CopyElidedOffsets(expression as Reflector.CodeModel.IElidedOffsetInfo);
            return ret;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformArrayIndexerExpression(Reflector.CodeModel.IArrayIndexerExpression expression)
        {
            Reflector.CodeModel.IArrayIndexerExpression item = default(Reflector.CodeModel.IArrayIndexerExpression);
            item = new Reflector.CodeModel.Memory.ArrayIndexerExpression();
            // The target and every index are rebuilt through dispatch.
            item.Target = this.TransformExpression(expression.Target);
            item.Indices.AddRange(this.TransformExpressionCollection(expression.Indices));
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformMethodInvokeExpression(Reflector.CodeModel.IMethodInvokeExpression expression)
        {
            Reflector.CodeModel.IMethodInvokeExpression item = default(Reflector.CodeModel.IMethodInvokeExpression);
            item = new Reflector.CodeModel.Memory.MethodInvokeExpression();
            // The invoked method is typed as an expression, so it goes through
            // TransformExpression; each argument is rebuilt the same way.
            item.Method = this.TransformExpression(expression.Method);
            item.Arguments.AddRange(this.TransformExpressionCollection(expression.Arguments));
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformMethodReferenceExpression(Reflector.CodeModel.IMethodReferenceExpression expression)
        {
            Reflector.CodeModel.Memory.MethodReferenceExpression ret = default(Reflector.CodeModel.Memory.MethodReferenceExpression);
            Reflector.CodeModel.IMethodReferenceExpression item = default(Reflector.CodeModel.IMethodReferenceExpression);
            ret = new Reflector.CodeModel.Memory.MethodReferenceExpression();
            // ret and item are the same object: the interface view sets the common properties and
            // the concrete view reaches CopyElidedOffsets.
            item = ret;
            item.Method = this.TransformMethodReference(expression.Method);
            item.Target = this.TransformExpression(expression.Target);
            item.IlOffset = expression.IlOffset;
            ret.CopyElidedOffsets(expression as Reflector.CodeModel.IElidedOffsetInfo);
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformDynamicMethodReferenceExpression(Reflector.CodeModel.IDynamicMethodReferenceExpression expression)
        {
            Reflector.CodeModel.Memory.DynamicMethodReferenceExpression ret = default(Reflector.CodeModel.Memory.DynamicMethodReferenceExpression);
            ret = new Reflector.CodeModel.Memory.DynamicMethodReferenceExpression();
            // The method name and the compile-time type positions are assigned as they are; only
            // the target is rebuilt.
            ret.MethodName = expression.MethodName;
            ret.Target = this.TransformExpression(expression.Target);
            ret.IlOffset = expression.IlOffset;
            ret.CopyElidedOffsets(expression as Reflector.CodeModel.IElidedOffsetInfo);
            ret.CompileTimeTypePositions = expression.CompileTimeTypePositions;
            return ret;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformEventReferenceExpression(Reflector.CodeModel.IEventReferenceExpression expression)
        {
            Reflector.CodeModel.IEventReferenceExpression item = default(Reflector.CodeModel.IEventReferenceExpression);
            item = new Reflector.CodeModel.Memory.EventReferenceExpression();
            // The event goes through TransformEventReference and the target through dispatch.
            item.Event = this.TransformEventReference(expression.Event);
            item.Target = this.TransformExpression(expression.Target);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformDelegateInvokeExpression(Reflector.CodeModel.IDelegateInvokeExpression expression)
        {
            Reflector.CodeModel.IDelegateInvokeExpression item = default(Reflector.CodeModel.IDelegateInvokeExpression);
            item = new Reflector.CodeModel.Memory.DelegateInvokeExpression();
            // The delegate target and each argument are rebuilt through dispatch.
            item.Target = this.TransformExpression(expression.Target);
            item.Arguments.AddRange(this.TransformExpressionCollection(expression.Arguments));
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
		public override Reflector.CodeModel.IExpression TransformObjectCreateExpression(Reflector.CodeModel.IObjectCreateExpression expression)
        {
            Reflector.CodeModel.IObjectCreateExpression item = default(Reflector.CodeModel.IObjectCreateExpression);
            item = new Reflector.CodeModel.Memory.ObjectCreateExpression();
            // The created type is rebuilt through TransformType and each constructor argument
            // through dispatch.
            item.Type = this.TransformType(expression.Type);
            item.Arguments.AddRange(this.TransformExpressionCollection(expression.Arguments));
            if (expression.Constructor != null)
            {
                // The constructor reference is optional and copied only when present.
                item.Constructor = this.TransformMethodReference(expression.Constructor);
            }
            if (expression.Initializer != null)
            {
                // The initializer is rebuilt through dispatch and cast back; the block expression
                // override returns a BlockExpression, so the cast holds.
                item.Initializer = (Reflector.CodeModel.IBlockExpression)this.TransformExpression(expression.Initializer);
            }
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformPropertyReferenceExpression(Reflector.CodeModel.IPropertyReferenceExpression expression)
        {
            Reflector.CodeModel.IPropertyReferenceExpression item = default(Reflector.CodeModel.IPropertyReferenceExpression);
            item = new Reflector.CodeModel.Memory.PropertyReferenceExpression();
            // The target is rebuilt through dispatch and the property through
            // TransformPropertyReference.
            item.Target = this.TransformExpression(expression.Target);
            item.Property = this.TransformPropertyReference(expression.Property);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
		public override Reflector.CodeModel.IExpression TransformDynamicPropertyReferenceExpression(Reflector.CodeModel.IDynamicPropertyReferenceExpression expression)
        {
            Reflector.CodeModel.Memory.DynamicPropertyReferenceExpression ret = default(Reflector.CodeModel.Memory.DynamicPropertyReferenceExpression);
            ret = new Reflector.CodeModel.Memory.DynamicPropertyReferenceExpression();
            // The target is rebuilt, while the property name and compile-time type positions are
            // assigned as they are.
            ret.Target = this.TransformExpression(expression.Target);
            ret.PropertyName = expression.PropertyName;
            ret.IlOffset = expression.IlOffset;
            ret.CopyElidedOffsets(expression as Reflector.CodeModel.IElidedOffsetInfo);
			ret.CompileTimeTypePositions = expression.CompileTimeTypePositions;
            return ret;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformAddressReferenceExpression(Reflector.CodeModel.IAddressReferenceExpression expression)
        {
            Reflector.CodeModel.IAddressReferenceExpression item = default(Reflector.CodeModel.IAddressReferenceExpression);
            item = new Reflector.CodeModel.Memory.AddressReferenceExpression();
            // The referenced expression is rebuilt through dispatch.
            item.Expression = this.TransformExpression(expression.Expression);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformAddressOutExpression(Reflector.CodeModel.IAddressOutExpression expression)
        {
            Reflector.CodeModel.IAddressOutExpression item = default(Reflector.CodeModel.IAddressOutExpression);
            item = new Reflector.CodeModel.Memory.AddressOutExpression();
            // The out operand is rebuilt through dispatch.
            item.Expression = this.TransformExpression(expression.Expression);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
		public override Reflector.CodeModel.IExpression TransformAnonymousMethodExpression(Reflector.CodeModel.IAnonymousMethodExpression expression)
        {
            Reflector.CodeModel.IAnonymousMethodExpression item = default(Reflector.CodeModel.IAnonymousMethodExpression);
            item = new Reflector.CodeModel.Memory.AnonymousMethodExpression();
            item.Body = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(expression.Body);
            // The captured method declaration, delegate type and return type are assigned as the
            // original objects; only the body and parameters are rebuilt.
            item.CapturedMethodDeclaration = expression.CapturedMethodDeclaration;
            item.DelegateType = expression.DelegateType;
            item.ReturnType = expression.ReturnType;
            item.Parameters.AddRange(this.TransformParameterDeclarationCollection(expression.Parameters));
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
		public override Reflector.CodeModel.IExpression TransformLambdaExpression(Reflector.CodeModel.ILambdaExpression expression)
        {
            Reflector.CodeModel.ILambdaExpression item = default(Reflector.CodeModel.ILambdaExpression);
            item = new Reflector.CodeModel.Memory.LambdaExpression();
            // The lambda body is an expression, so it goes through dispatch; its parameters are
            // variable declarations, each made new.
            item.Body = this.TransformExpression(expression.Body);
            item.Parameters.AddRange(this.TransformVariableDeclarationCollection(expression.Parameters));
            item.IlOffset = expression.IlOffset;
            item.CapturedMethodDeclaration = expression.CapturedMethodDeclaration;
            return item;
        }
        /// <summary>
        /// Copies the specified query.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformQueryExpression(Reflector.CodeModel.IQueryExpression query)
        {
            Reflector.CodeModel.IQueryExpression item = default(Reflector.CodeModel.IQueryExpression);
            item = new Reflector.CodeModel.Memory.QueryExpression();
            // The from clause is copied before the body, each through its own hook.
            item.From = this.TransformFromClause(query.From);
            item.Body = this.TransformQueryBody(query.Body);
            item.IlOffset = query.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified query part.
        /// </summary>
        /// <param name="queryPart">The querypart.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IQueryBody TransformQueryBody(Reflector.CodeModel.IQueryBody queryPart)
        {
            Reflector.CodeModel.IQueryBody item = default(Reflector.CodeModel.IQueryBody);
            item = new Reflector.CodeModel.Memory.QueryBody();
            item.Clauses.AddRange(this.TransformQueryClauseCollection(queryPart.Clauses));
            // The clauses are copied in order, then the final operation through
            // TransformQueryOperation.
            item.Operation = this.TransformQueryOperation(queryPart.Operation);
            if (queryPart.Continuation != null)
            {
                // A continuation is optional; when present it is copied through
                // TransformQueryContinuation, which comes back to this method for its body.
                item.Continuation = this.TransformQueryContinuation(queryPart.Continuation);
            }
            return item;
        }
        /// <summary>
        /// Copies the specified from clause.
        /// </summary>
        /// <param name="fromClause">From clause.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IFromClause TransformFromClause(Reflector.CodeModel.IFromClause fromClause)
        {
            Reflector.CodeModel.IFromClause item = default(Reflector.CodeModel.IFromClause);
            item = new Reflector.CodeModel.Memory.FromClause();
            // The range variable becomes a new declaration and the source expression is rebuilt.
            item.Variable = this.TransformVariableDeclaration(fromClause.Variable);
            item.Expression = this.TransformExpression(fromClause.Expression);
            return item;
        }
        /// <summary>
        /// Copies the specified where clause.
        /// </summary>
        /// <param name="whereClause">Where clause.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IWhereClause TransformWhereClause(Reflector.CodeModel.IWhereClause whereClause)
        {
            Reflector.CodeModel.IWhereClause item = default(Reflector.CodeModel.IWhereClause);
            item = new Reflector.CodeModel.Memory.WhereClause();
            // The filter expression is rebuilt through dispatch.
            item.Expression = this.TransformExpression(whereClause.Expression);
            return item;
        }
        /// <summary>
        /// Copies the specified let clause.
        /// </summary>
        /// <param name="letClause">Let clause.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.ILetClause TransformLetClause(Reflector.CodeModel.ILetClause letClause)
        {
            Reflector.CodeModel.ILetClause item = default(Reflector.CodeModel.ILetClause);
            item = new Reflector.CodeModel.Memory.LetClause();
            // The let variable becomes a new declaration and its expression is rebuilt.
            item.Variable = this.TransformVariableDeclaration(letClause.Variable);
            item.Expression = this.TransformExpression(letClause.Expression);
            return item;
        }
        /// <summary>
        /// Copies the select operation.
        /// </summary>
        /// <param name="op">The op.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.ISelectOperation TransformSelectOperation(Reflector.CodeModel.ISelectOperation op)
        {
            Reflector.CodeModel.ISelectOperation item = default(Reflector.CodeModel.ISelectOperation);
            item = new Reflector.CodeModel.Memory.SelectOperation();
            // The projected expression is rebuilt through dispatch.
            item.Expression = this.TransformExpression(op.Expression);
            return item;
        }
        /// <summary>
        /// Copies the specified group operation.
        /// </summary>
        /// <param name="op">The op.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IGroupOperation TransformGroupOperation(Reflector.CodeModel.IGroupOperation op)
        {
            Reflector.CodeModel.IGroupOperation item = default(Reflector.CodeModel.IGroupOperation);
            item = new Reflector.CodeModel.Memory.GroupOperation();
            // Both the grouped item and the key are rebuilt through dispatch.
            item.Item = this.TransformExpression(op.Item);
            item.Key = this.TransformExpression(op.Key);
            return item;
        }
        /// <summary>
        /// Copies the specified join clause.
        /// </summary>
        /// <param name="joinClause">Join clause.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IJoinClause TransformJoinClause(Reflector.CodeModel.IJoinClause joinClause)
        {
            Reflector.CodeModel.IJoinClause item = default(Reflector.CodeModel.IJoinClause);
            item = new Reflector.CodeModel.Memory.JoinClause();
            item.Variable = this.TransformVariableDeclaration(joinClause.Variable);
            item.In = this.TransformExpression(joinClause.In);
            item.On = this.TransformExpression(joinClause.On);
            item.Equality = this.TransformExpression(joinClause.Equality);
            // A join without into passes a null variable, which TransformVariableDeclaration maps
            // to null.
            item.Into = this.TransformVariableDeclaration(joinClause.Into);
            return item;
        }
        /// <summary>
        /// Copies the specified order clause.
        /// </summary>
        /// <param name="orderClause">Order clause.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IOrderClause TransformOrderClause(Reflector.CodeModel.IOrderClause orderClause)
        {
            Reflector.CodeModel.IOrderClause item = default(Reflector.CodeModel.IOrderClause);
            item = new Reflector.CodeModel.Memory.OrderClause();
            item.Expression = this.TransformExpression(orderClause.Expression);
            // The direction is copied as it is; only the key expression is rebuilt.
            item.Direction = orderClause.Direction;
            return item;
        }
        /// <summary>
        /// Copies the specified continuation.
        /// </summary>
        /// <param name="continuation">The continuation.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IQueryContinuation TransformQueryContinuation(Reflector.CodeModel.IQueryContinuation continuation)
        {
            Reflector.CodeModel.IQueryContinuation item = default(Reflector.CodeModel.IQueryContinuation);
            item = new Reflector.CodeModel.Memory.QueryContinuation();
            item.Variable = this.TransformVariableDeclaration(continuation.Variable);
            // The body goes back through TransformQueryBody, so a chain of continuations is copied
            // to its end.
            item.Body = this.TransformQueryBody(continuation.Body);
            return item;
        }
        /// <summary>
        /// Copies the specified switch with its cases.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformSwitchStatement(Reflector.CodeModel.ISwitchStatement statement)
        {
            Reflector.CodeModel.ISwitchStatement item = default(Reflector.CodeModel.ISwitchStatement);
            item = new Reflector.CodeModel.Memory.SwitchStatement();
            item.Expression = this.TransformExpression(statement.Expression);
            // Each case goes through TransformSwitchCase, in order.
            item.Cases.AddRange(this.TransformSwitchCaseCollection(statement.Cases));
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified case; a condition case keeps its kind, any other case becomes a
        /// default case.
        /// </summary>
        /// <param name="switchCase">The case.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.ISwitchCase TransformSwitchCase(Reflector.CodeModel.ISwitchCase switchCase)
        {
            Reflector.CodeModel.ISwitchCase item = default(Reflector.CodeModel.ISwitchCase);
            Reflector.CodeModel.IConditionCase conditionCase = default(Reflector.CodeModel.IConditionCase);
            conditionCase = switchCase as Reflector.CodeModel.IConditionCase;
            // Only the condition case kind is told apart; a case of any other kind is rebuilt as a
            // default case without a condition.
            if (conditionCase != null)
            {
                Reflector.CodeModel.IConditionCase copy = new Reflector.CodeModel.Memory.ConditionCase();
                copy.Condition = this.TransformExpression(conditionCase.Condition);
                item = copy;
            }
            else
            {
                item = new Reflector.CodeModel.Memory.DefaultCase();
            }
            // Both kinds copy their body through the block override and cast it back.
            item.Body = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(switchCase.Body);
            return item;
        }
        /// <summary>
        /// Copies the specified catch clause.
        /// </summary>
        /// <param name="catchClause">The catch clause.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.ICatchClause TransformCatchClause(Reflector.CodeModel.ICatchClause catchClause)
        {
            Reflector.CodeModel.ICatchClause item = default(Reflector.CodeModel.ICatchClause);
            item = new Reflector.CodeModel.Memory.CatchClause();
            // A catch without a named variable passes null, which TransformVariableDeclaration
            // returns as null; the filter condition and body are rebuilt.
            item.Variable = this.TransformVariableDeclaration(catchClause.Variable);
            item.Condition = this.TransformExpression(catchClause.Condition);
            item.Body = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(catchClause.Body);
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformArrayCreateExpression(Reflector.CodeModel.IArrayCreateExpression expression)
        {
            Reflector.CodeModel.IArrayCreateExpression item = default(Reflector.CodeModel.IArrayCreateExpression);
            item = new Reflector.CodeModel.Memory.ArrayCreateExpression();
            item.Type = this.TransformType(expression.Type);
            // Each dimension expression is rebuilt through dispatch.
            item.Dimensions.AddRange(this.TransformExpressionCollection(expression.Dimensions));
            if (expression.Initializer != null)
            {
                // The initializer goes straight to the block expression override and is cast back;
                // it is copied only when present.
                item.Initializer = (Reflector.CodeModel.IBlockExpression)this.TransformBlockExpression(expression.Initializer);
            }
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformBlockExpression(Reflector.CodeModel.IBlockExpression expression)
        {
            Reflector.CodeModel.IBlockExpression item = default(Reflector.CodeModel.IBlockExpression);
            item = new Reflector.CodeModel.Memory.BlockExpression();
            // Each element expression is rebuilt through dispatch.
            item.Expressions.AddRange(this.TransformExpressionCollection(expression.Expressions));
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformCommentStatement(Reflector.CodeModel.ICommentStatement statement)
        {
            Reflector.CodeModel.ICommentStatement item = default(Reflector.CodeModel.ICommentStatement);
            item = new Reflector.CodeModel.Memory.CommentStatement();
            // A new comment object is made and only its text is carried over.
            item.Comment = new Reflector.CodeModel.Memory.Comment();
            item.Comment.Text = statement.Comment.Text;
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformLabeledStatement(Reflector.CodeModel.ILabeledStatement statement)
        {
            Reflector.CodeModel.ILabeledStatement item = default(Reflector.CodeModel.ILabeledStatement);
            item = new Reflector.CodeModel.Memory.LabeledStatement();
            item.Name = statement.Name;
            // The label name is copied as a string and the labelled statement is rebuilt through
            // dispatch.
            item.Statement = this.TransformStatement(statement.Statement);
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformGotoStatement(Reflector.CodeModel.IGotoStatement statement)
        {
            Reflector.CodeModel.IGotoStatement item = default(Reflector.CodeModel.IGotoStatement);
            item = new Reflector.CodeModel.Memory.GotoStatement();
            // Only the label name links a goto to its label, so copying the name keeps the two
            // paired in the copy.
            item.Name = statement.Name;
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformDoStatement(Reflector.CodeModel.IDoStatement statement)
        {
            Reflector.CodeModel.IDoStatement item = default(Reflector.CodeModel.IDoStatement);
            item = new Reflector.CodeModel.Memory.DoStatement();
            // The condition is rebuilt through dispatch and the body through the block override.
            item.Condition = this.TransformExpression(statement.Condition);
            item.Body = (Reflector.CodeModel.IBlockStatement)this.TransformBlockStatement(statement.Body);
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformThrowExceptionStatement(Reflector.CodeModel.IThrowExceptionStatement statement)
        {
            Reflector.CodeModel.IThrowExceptionStatement item = default(Reflector.CodeModel.IThrowExceptionStatement);
            item = new Reflector.CodeModel.Memory.ThrowExceptionStatement();
            // The thrown expression is rebuilt through dispatch.
            item.Expression = this.TransformExpression(statement.Expression);
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformAttachEventStatement(Reflector.CodeModel.IAttachEventStatement statement)
        {
            Reflector.CodeModel.IAttachEventStatement item = default(Reflector.CodeModel.IAttachEventStatement);
            item = new Reflector.CodeModel.Memory.AttachEventStatement();
            // The event goes straight to the event reference override and is cast back; the
            // listener is rebuilt through dispatch.
            item.Event = (Reflector.CodeModel.IEventReferenceExpression)this.TransformEventReferenceExpression(statement.Event);
            item.Listener = this.TransformExpression(statement.Listener);
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformRemoveEventStatement(Reflector.CodeModel.IRemoveEventStatement statement)
        {
            Reflector.CodeModel.IRemoveEventStatement item = default(Reflector.CodeModel.IRemoveEventStatement);
            item = new Reflector.CodeModel.Memory.RemoveEventStatement();
            // Handled the same way as attaching: the event through its override, the listener
            // through dispatch.
            item.Event = (Reflector.CodeModel.IEventReferenceExpression)this.TransformEventReferenceExpression(statement.Event);
            item.Listener = this.TransformExpression(statement.Listener);
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformBreakStatement(Reflector.CodeModel.IBreakStatement statement)
        {
            Reflector.CodeModel.IBreakStatement item = default(Reflector.CodeModel.IBreakStatement);
            // Only the IL offset is carried over.
            item = new Reflector.CodeModel.Memory.BreakStatement();
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformContinueStatement(Reflector.CodeModel.IContinueStatement statement)
        {
            Reflector.CodeModel.IContinueStatement item = default(Reflector.CodeModel.IContinueStatement);
            // Only the IL offset is carried over.
            item = new Reflector.CodeModel.Memory.ContinueStatement();
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformMemoryCopyStatement(Reflector.CodeModel.IMemoryCopyStatement statement)
        {
            Reflector.CodeModel.IMemoryCopyStatement item = default(Reflector.CodeModel.IMemoryCopyStatement);
            item = new Reflector.CodeModel.Memory.MemoryCopyStatement();
            // Destination, source and length are each rebuilt through dispatch.
            item.Destination = this.TransformExpression(statement.Destination);
            item.Source = this.TransformExpression(statement.Source);
            item.Length = this.TransformExpression(statement.Length);
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformMemoryInitializeStatement(Reflector.CodeModel.IMemoryInitializeStatement statement)
        {
            Reflector.CodeModel.IMemoryInitializeStatement item = default(Reflector.CodeModel.IMemoryInitializeStatement);
            item = new Reflector.CodeModel.Memory.MemoryInitializeStatement();
            // Offset, value and length are each rebuilt through dispatch.
            item.Offset = this.TransformExpression(statement.Offset);
            item.Value = this.TransformExpression(statement.Value);
            item.Length = this.TransformExpression(statement.Length);
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IStatement TransformDebugBreakStatement(Reflector.CodeModel.IDebugBreakStatement statement)
        {
            Reflector.CodeModel.IDebugBreakStatement item = default(Reflector.CodeModel.IDebugBreakStatement);
            // Only the IL offset is carried over.
            item = new Reflector.CodeModel.Memory.DebugBreakStatement();
            item.IlOffset = statement.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformLiteralExpression(Reflector.CodeModel.ILiteralExpression expression)
        {
            Reflector.CodeModel.ILiteralExpression item = default(Reflector.CodeModel.ILiteralExpression);
            item = new Reflector.CodeModel.Memory.LiteralExpression();
            // The literal value is assigned as the same object.
            item.Value = expression.Value;
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformBinaryExpression(Reflector.CodeModel.IBinaryExpression expression)
        {
            Reflector.CodeModel.Memory.BinaryExpression ret = default(Reflector.CodeModel.Memory.BinaryExpression);
            // The concrete type is used so that CopyElidedOffsets can be called; both operands are
            // rebuilt and the operator is copied as it is.
            ret = new Reflector.CodeModel.Memory.BinaryExpression();
            ret.Left = this.TransformExpression(expression.Left);
            ret.Operator = expression.Operator;
            ret.Right = this.TransformExpression(expression.Right);
            ret.IlOffset = expression.IlOffset;
            ret.CopyElidedOffsets(expression as Reflector.CodeModel.IElidedOffsetInfo);
            return ret;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformUnaryExpression(Reflector.CodeModel.IUnaryExpression expression)
        {
            Reflector.CodeModel.Memory.UnaryExpression ret = default(Reflector.CodeModel.Memory.UnaryExpression);
            // The operator is copied as it is and the operand rebuilt; elided offsets are passed
            // on as for binary expressions.
            ret = new Reflector.CodeModel.Memory.UnaryExpression();
            ret.Operator = expression.Operator;
            ret.Expression = this.TransformExpression(expression.Expression);
            ret.IlOffset = expression.IlOffset;
            ret.CopyElidedOffsets(expression as Reflector.CodeModel.IElidedOffsetInfo);
            return ret;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformVariableDeclarationExpression(Reflector.CodeModel.IVariableDeclarationExpression expression)
        {
            Reflector.CodeModel.IVariableDeclarationExpression item = default(Reflector.CodeModel.IVariableDeclarationExpression);
            item = new Reflector.CodeModel.Memory.VariableDeclarationExpression();
            // The declared variable becomes a new declaration through
            // TransformVariableDeclaration.
            item.Variable = this.TransformVariableDeclaration(expression.Variable);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformBaseReferenceExpression(Reflector.CodeModel.IBaseReferenceExpression expression)
        {
            Reflector.CodeModel.IBaseReferenceExpression item = default(Reflector.CodeModel.IBaseReferenceExpression);
            // A base reference has no operand, so only the IL offset is copied.
            item = new Reflector.CodeModel.Memory.BaseReferenceExpression();
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformDelegateCreateExpression(Reflector.CodeModel.IDelegateCreateExpression expression)
        {
            Reflector.CodeModel.IDelegateCreateExpression item = default(Reflector.CodeModel.IDelegateCreateExpression);
            item = new Reflector.CodeModel.Memory.DelegateCreateExpression();
            // The delegate type, target and method are each rebuilt through their hooks.
            item.DelegateType = this.TransformTypeReference(expression.DelegateType);
            item.Target = this.TransformExpression(expression.Target);
            item.Method = this.TransformMethodReference(expression.Method);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformCastExpression(Reflector.CodeModel.ICastExpression expression)
        {
            Reflector.CodeModel.Memory.CastExpression ret = default(Reflector.CodeModel.Memory.CastExpression);
            // The target type is rebuilt through TransformType and the operand through dispatch;
            // elided offsets are passed on.
            ret = new Reflector.CodeModel.Memory.CastExpression();
            ret.TargetType = this.TransformType(expression.TargetType);
            ret.Expression = this.TransformExpression(expression.Expression);
            ret.IlOffset = expression.IlOffset;
            ret.CopyElidedOffsets(expression as Reflector.CodeModel.IElidedOffsetInfo);
            return ret;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformTryCastExpression(Reflector.CodeModel.ITryCastExpression expression)
        {
            Reflector.CodeModel.ITryCastExpression item = default(Reflector.CodeModel.ITryCastExpression);
            item = new Reflector.CodeModel.Memory.TryCastExpression();
            // The target type and operand are rebuilt as for a cast.
            item.TargetType = this.TransformType(expression.TargetType);
            item.Expression = this.TransformExpression(expression.Expression);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformCanCastExpression(Reflector.CodeModel.ICanCastExpression expression)
        {
            Reflector.CodeModel.ICanCastExpression item = default(Reflector.CodeModel.ICanCastExpression);
            item = new Reflector.CodeModel.Memory.CanCastExpression();
            // The target type and operand are rebuilt as for a cast.
            item.TargetType = this.TransformType(expression.TargetType);
            item.Expression = this.TransformExpression(expression.Expression);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformConditionExpression(Reflector.CodeModel.IConditionExpression expression)
        {
            Reflector.CodeModel.IConditionExpression item = default(Reflector.CodeModel.IConditionExpression);
            item = new Reflector.CodeModel.Memory.ConditionExpression();
            // Condition, then and else are each rebuilt through dispatch.
            item.Condition = this.TransformExpression(expression.Condition);
            item.Then = this.TransformExpression(expression.Then);
            item.Else = this.TransformExpression(expression.Else);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformNullCoalescingExpression(Reflector.CodeModel.INullCoalescingExpression expression)
        {
            Reflector.CodeModel.INullCoalescingExpression item = default(Reflector.CodeModel.INullCoalescingExpression);
            item = new Reflector.CodeModel.Memory.NullCoalescingExpression();
            // Both operands are rebuilt through dispatch.
            item.Condition = this.TransformExpression(expression.Condition);
            item.Expression = this.TransformExpression(expression.Expression);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformTypeOfExpression(Reflector.CodeModel.ITypeOfExpression expression)
        {
            Reflector.CodeModel.ITypeOfExpression item = default(Reflector.CodeModel.ITypeOfExpression);
            item = new Reflector.CodeModel.Memory.TypeOfExpression();
            // The type is rebuilt through TransformType.
            item.Type = this.TransformType(expression.Type);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformSizeOfExpression(Reflector.CodeModel.ISizeOfExpression expression)
        {
            Reflector.CodeModel.ISizeOfExpression item = default(Reflector.CodeModel.ISizeOfExpression);
            item = new Reflector.CodeModel.Memory.SizeOfExpression();
            // The type is rebuilt through TransformType.
            item.Type = this.TransformType(expression.Type);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformFieldOfExpression(Reflector.CodeModel.IFieldOfExpression expression)
        {
            Reflector.CodeModel.IFieldOfExpression item = default(Reflector.CodeModel.IFieldOfExpression);
            item = new Reflector.CodeModel.Memory.FieldOfExpression();
            // The field goes through TransformFieldReference, which here is the base behaviour,
            // and the type through TransformTypeReference.
            item.Field = this.TransformFieldReference(expression.Field);
            item.Type = this.TransformTypeReference(expression.Type);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformMethodOfExpression(Reflector.CodeModel.IMethodOfExpression expression)
        {
            Reflector.CodeModel.IMethodOfExpression item = default(Reflector.CodeModel.IMethodOfExpression);
            item = new Reflector.CodeModel.Memory.MethodOfExpression();
            // The method goes through TransformMethodReference and the type through
            // TransformTypeReference.
            item.Method = this.TransformMethodReference(expression.Method);
            item.Type = this.TransformTypeReference(expression.Type);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformAddressDereferenceExpression(Reflector.CodeModel.IAddressDereferenceExpression expression)
        {
            Reflector.CodeModel.IAddressDereferenceExpression item = default(Reflector.CodeModel.IAddressDereferenceExpression);
            item = new Reflector.CodeModel.Memory.AddressDereferenceExpression();
            // The dereferenced expression is rebuilt through dispatch.
            item.Expression = this.TransformExpression(expression.Expression);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformMemberInitializerExpression(Reflector.CodeModel.IMemberInitializerExpression expression)
        {
            Reflector.CodeModel.IMemberInitializerExpression item = default(Reflector.CodeModel.IMemberInitializerExpression);
            item = new Reflector.CodeModel.Memory.MemberInitializerExpression();
            // The member is assigned as the original object; only the value is rebuilt.
            item.Member = expression.Member;
            item.Value = this.TransformExpression(expression.Value);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformGenericDefaultExpression(Reflector.CodeModel.IGenericDefaultExpression expression)
        {
            Reflector.CodeModel.IGenericDefaultExpression item = default(Reflector.CodeModel.IGenericDefaultExpression);
            item = new Reflector.CodeModel.Memory.GenericDefaultExpression();
            // The generic argument is assigned as the original object.
            item.GenericArgument = expression.GenericArgument;
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformStackAllocateExpression(Reflector.CodeModel.IStackAllocateExpression expression)
        {
            Reflector.CodeModel.IStackAllocateExpression item = default(Reflector.CodeModel.IStackAllocateExpression);
            item = new Reflector.CodeModel.Memory.StackAllocateExpression();
            // The element type is rebuilt through TransformType and the size expression through
            // dispatch.
            item.Type = this.TransformType(expression.Type);
            item.Expression = this.TransformExpression(expression.Expression);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformSnippetExpression(Reflector.CodeModel.ISnippetExpression expression)
        {
            Reflector.CodeModel.ISnippetExpression item = default(Reflector.CodeModel.ISnippetExpression);
            item = new Reflector.CodeModel.Memory.SnippetExpression();
            // The snippet value is assigned as it is.
            item.Value = expression.Value;
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformTypedReferenceCreateExpression(Reflector.CodeModel.ITypedReferenceCreateExpression expression)
        {
            Reflector.CodeModel.ITypedReferenceCreateExpression item = default(Reflector.CodeModel.ITypedReferenceCreateExpression);
            item = new Reflector.CodeModel.Memory.TypedReferenceCreateExpression();
            // The referenced expression is rebuilt through dispatch.
            item.Expression = this.TransformExpression(expression.Expression);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformTypeOfTypedReferenceExpression(Reflector.CodeModel.ITypeOfTypedReferenceExpression expression)
        {
            Reflector.CodeModel.ITypeOfTypedReferenceExpression item = default(Reflector.CodeModel.ITypeOfTypedReferenceExpression);
            item = new Reflector.CodeModel.Memory.TypeOfTypedReferenceExpression();
            // The typed reference expression is rebuilt through dispatch.
            item.Expression = this.TransformExpression(expression.Expression);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformValueOfTypedReferenceExpression(Reflector.CodeModel.IValueOfTypedReferenceExpression expression)
        {
            Reflector.CodeModel.IValueOfTypedReferenceExpression item = default(Reflector.CodeModel.IValueOfTypedReferenceExpression);
            item = new Reflector.CodeModel.Memory.ValueOfTypedReferenceExpression();
            // The target type is rebuilt through TransformType and the expression through
            // dispatch.
            item.TargetType = this.TransformType(expression.TargetType);
            item.Expression = this.TransformExpression(expression.Expression);
            item.IlOffset = expression.IlOffset;
            return item;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformDynamicBinaryExpression(Reflector.CodeModel.IDynamicBinaryExpression expression)
        {
            Reflector.CodeModel.Memory.DynamicBinaryExpression ret = default(Reflector.CodeModel.Memory.DynamicBinaryExpression);
            ret = new Reflector.CodeModel.Memory.DynamicBinaryExpression();
            ret.Left = this.TransformExpression(expression.Left);
            ret.Operator = expression.Operator;
            ret.Right = this.TransformExpression(expression.Right);
            // The compile-time type positions are assigned as they are; elided offsets are passed
            // on through the concrete type.
            ret.CompileTimeTypePositions = expression.CompileTimeTypePositions;
            ret.IlOffset = expression.IlOffset;
            ret.CopyElidedOffsets(expression as Reflector.CodeModel.IElidedOffsetInfo);
            return ret;
        }
        /// <summary>
        /// Copies the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IExpression TransformDynamicUnaryExpression(Reflector.CodeModel.IDynamicUnaryExpression expression)
        {
            Reflector.CodeModel.Memory.DynamicUnaryExpression ret = default(Reflector.CodeModel.Memory.DynamicUnaryExpression);
            ret = new Reflector.CodeModel.Memory.DynamicUnaryExpression();
            ret.Operator = expression.Operator;
            ret.Expression = this.TransformExpression(expression.Expression);
            // The operand is rebuilt, and the operator and compile-time type positions are
            // assigned as they are.
            ret.CompileTimeTypePositions = expression.CompileTimeTypePositions;
            ret.IlOffset = expression.IlOffset;
            ret.CopyElidedOffsets(expression as Reflector.CodeModel.IElidedOffsetInfo);
            return ret;
        }
        /// <summary>
        /// Copies the specified resource.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <returns>The copy</returns>
        public override Reflector.CodeModel.IUnmanagedResource TransformUnmanagedResource(Reflector.CodeModel.IUnmanagedResource resource)
        {
            Reflector.CodeModel.IUnmanagedResource item = default(Reflector.CodeModel.IUnmanagedResource);
            // Not cached; code page, language, name, type and value are assigned as they are.
            item = new Reflector.CodeModel.Memory.UnmanagedResource();
            item.CodePage = resource.CodePage;
            item.Language = resource.Language;
            item.Name = resource.Name;
            item.Type = resource.Type;
            item.Value = resource.Value;
            return item;
        }
    }
}
