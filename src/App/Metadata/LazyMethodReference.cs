/*
 * Represents a method reference read from module metadata, whose signature is decoded only when
 * first needed. The constructor stores the token, declaring type, name and a signature blob
 * offset. Members that need the return type, parameters, calling convention or generic count call
 * LoadSignature first, which reads the blob once through the loader and then marks the offset as
 * used. Resolve finds the matching declaration by walking the declaring type and its base types,
 * and caches it in a weak reference. The nested lists expose the decoded data read-only, and every
 * setter throws NotSupportedException.
 */
namespace App.Metadata
{
    using Reflector.CodeModel;
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Read-only view of one method reference: name, token and declaring type are known at
    /// construction, and everything taken from the signature blob is filled in lazily by
    /// LoadSignature.
    /// </summary>
    internal sealed class LazyMethodReference : IMethodReference, IMemberReference, IMetadataItem, IMethodSignature, IGenericArgumentProvider, IComparable
    {
        /// <summary>
        /// Cache for Resolve; being weak, it does not keep the found declaration alive, so Resolve
        /// may have to search again after a collection.
        /// </summary>
        private WeakReference resolvedMethod;
        private ModuleLoader loader;
        private int token;
        private IType declaringType;
        private string name;
        /// <summary>
        /// Offset of the signature blob in the loader; LoadSignature sets it to -1 once decoded,
        /// and that value is what stops a second decode.
        /// </summary>
        private int signature;
        private IGenericArgumentProvider typeArgumentProvider;
        private IGenericArgumentProvider methodArgumentProvider;
        /// <summary>
        /// First compressed value of the signature blob: the low four bits hold the
        /// calling-convention kind, and higher bits are tested by HasThis, ExplicitThis and the
        /// generic check.
        /// </summary>
        private byte callingConvention;
        /// <summary>
        /// Stays 0 unless the signature's 0x10 bit announced a generic parameter count.
        /// </summary>
        private int genericArgumentCount;
        /// <summary>
        /// Null after loading means the signature's return element was Void.
        /// </summary>
        private IType returnType;
        /// <summary>
        /// Null after loading means the signature declared zero parameters.
        /// </summary>
        private IType[] parameterTypes;

        public LazyMethodReference(ModuleLoader loader, int token, IType declaringType, string name, int signature, IGenericArgumentProvider typeArgumentProvider, IGenericArgumentProvider methodArgumentProvider)
        {
            this.resolvedMethod = null;
            this.loader = loader;
            this.token = token;
            this.declaringType = declaringType;
            this.name = name;
            this.signature = signature;
            this.returnType = null;
            this.parameterTypes = null;
            this.typeArgumentProvider = typeArgumentProvider;
            this.methodArgumentProvider = methodArgumentProvider;
        }

        public IMethodReturnType ReturnType
        {
            get
            {
                // Decode first so that returnType reflects the blob; a null returnType is then
                // mapped to the loader's shared void return type rather than to null.
                this.LoadSignature();
                if (this.returnType == null)
                {
                    return this.loader.GetVoidReturnType();
                }
                return new MethodReturnType2(this.returnType);
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public int Token
        {
            get
            {
                return this.token;
            }
        }

        public IParameterDeclarationCollection Parameters
        {
            get
            {
                // A signature with zero parameters leaves parameterTypes null, which maps to the
                // shared empty list instead of a new ParameterList.
                this.LoadSignature();
                if (this.parameterTypes == null)
                {
                    return ParameterList.GetEmpty();
                }
                return new ParameterList(this.parameterTypes);
            }
        }

        public MethodCallingConvention CallingConvention
        {
            get
            {
                this.LoadSignature();
                // Only the low four bits are the kind; for example a stored byte of 0x30 gives
                // kind 0, with the 0x20 and 0x10 flags masked away.
                return (MethodCallingConvention) (this.callingConvention & 15);
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public bool HasThis
        {
            get
            {
                this.LoadSignature();
                // With the same byte 0x30, 0x30 & 0x20 is nonzero, so HasThis is true.
                return (0 != (this.callingConvention & 0x20));
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public bool ExplicitThis
        {
            get
            {
                this.LoadSignature();
                return (0 != (this.callingConvention & 0x40));
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public IType DeclaringType
        {
            get
            {
                return this.declaringType;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public IMethodReference GenericMethod
        {
            get
            {
                // A generic method form exists here only when the declaring type is a type
                // reference that has a generic type; in that case the loader re-resolves this
                // member's token with no generic argument providers.
                ITypeReference reference = this.DeclaringType as ITypeReference;
                if (reference != null)
                {
                    ITypeReference genericType = reference.GenericType;
                    if (genericType != null)
                    {
                        return (IMethodReference) this.loader.ResolveMemberReference(this.token, null, null);
                    }
                }
                return null;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public ITypeCollection GenericArguments
        {
            get
            {
                this.LoadSignature();
                // Count comes from the signature, but the arguments themselves are fetched later
                // from the resolved declaration.
                return new GenericArgumentList(this, this.genericArgumentCount);
            }
        }

        public IMethodDeclaration Resolve()
        {
            // A cached result is reused only while its target is still alive.
            if (this.resolvedMethod != null && this.resolvedMethod.IsAlive)
            {
                return (IMethodDeclaration) this.resolvedMethod.Target;
            }
            // Searches the declaring type first, then each base type in turn, so a method defined
            // higher in the hierarchy can still match.
            ITypeReference reference = this.DeclaringType as ITypeReference;
            while (reference != null)
            {
                ITypeDeclaration declaration = reference.Resolve();
                if (declaration != null)
                {
                    IMethodDeclarationCollection methods = declaration.Methods;
                    // The collection is cast to ICollection to read its Count.
                    for (int index = 0; index < ((ICollection) methods).Count; index++)
                    {
                        IMethodDeclaration method = methods[index];
                        // The first declaration that AssemblyUtilities accepts as matching this
                        // reference wins; later overloads are not examined.
                        if (AssemblyUtilities.MatchesDeclaration(this, method))
                        {
                            this.resolvedMethod = new WeakReference(method);
                            return (IMethodDeclaration) this.resolvedMethod.Target;
                        }
                    }
                }
                // The walk stops when a type cannot be resolved or has no base type, and Resolve
                // then returns null.
                reference = (declaration == null) ? null : declaration.BaseType;
            }
            return null;
        }

        public override string ToString()
        {
            return AssemblyUtilities.GetMethodReferenceText(this);
        }

        private void LoadSignature()
        {
            // Runs only once per instance; after a successful decode the offset is set to -1 and
            // later calls return at once.
            if (this.signature != -1)
            {
                ByteReader reader = this.loader.AcquireBlobReader(this.signature);
                // The calling-convention byte must be read first, because it decides whether a
                // generic parameter count follows before the parameter count.
                this.callingConvention = (byte) reader.ReadCompressedInt();
                // Kinds above 5 are rejected before any further bytes are read.
                if ((this.callingConvention & 15) > 5)
                {
                    throw new InvalidOperationException(Resources2.StringTable.GetString(0xe144));
                }
                if ((this.callingConvention & 0x10) != 0)
                {
                    this.genericArgumentCount = reader.ReadCompressedInt();
                }
                int parameterCount = reader.ReadCompressedInt();
                // Type-level generic arguments in the signature are bound through the declaring
                // type, and method-level ones through this reference.
                IGenericArgumentProvider typeProvider = this.DeclaringType as IGenericArgumentProvider;
                IGenericArgumentProvider methodProvider = this;
                // For an array declaring type whose element type is a generic argument, that
                // argument's owner supplies the type-level arguments instead.
                IArrayType arrayType = this.DeclaringType as IArrayType;
                if (arrayType != null)
                {
                    IGenericArgument argument = arrayType.ElementType as IGenericArgument;
                    if (argument != null)
                    {
                        typeProvider = argument.Owner;
                    }
                }
                // Saves the position so that a non-void return type can be re-read in full by
                // ReadType from its first byte.
                int nextPosition = reader.Position;
                Reflector.CodeModel.Assembly.ElementType elementType = (Reflector.CodeModel.Assembly.ElementType) reader.ReadCompressedInt();
                // When the element is Void the reader stays past it, so parameter decoding starts
                // at the right place and returnType stays null.
                if (elementType != Reflector.CodeModel.Assembly.ElementType.Void)
                {
                    reader.Position = nextPosition;
                    this.returnType = this.loader.ReadType(reader, typeProvider, methodProvider);
                }
                if (parameterCount != 0)
                {
                    this.parameterTypes = new IType[parameterCount];
                    for (int index = 0; index < parameterCount; index++)
                    {
                        this.parameterTypes[index] = this.loader.ReadType(reader, typeProvider, methodProvider);
                    }
                }
                // Marks the signature as decoded before the reader is handed back to the loader.
                this.signature = -1;
                this.loader.ReleaseBlobReader(reader);
            }
        }

        /// <summary>
        /// Gives the reference exactly one parameter type, and only when its signature declared
        /// none.
        /// </summary>
        internal void SetParameterType(IType parameterType)
        {
            // Decoding first matters: otherwise a later LoadSignature would overwrite the single
            // parameter set here.
            this.LoadSignature();
            // A reference whose signature already has parameters cannot be changed this way.
            if (this.parameterTypes != null && this.parameterTypes.Length != 0)
            {
                throw new NotSupportedException();
            }
            this.parameterTypes = new IType[1];
            this.parameterTypes[0] = parameterType;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            IMethodReference reference = obj as IMethodReference;
            if (reference != null)
            {
                // Any other IMethodReference, including other implementations, is compared through
                // AssemblyUtilities.MethodReferenceEquals.
                return AssemblyUtilities.MethodReferenceEquals(this, reference);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // The hash depends on the name alone, so every overload of a name lands in the same
            // bucket and Equals makes the final decision.
            return this.name.GetHashCode();
        }

        public int CompareTo(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return 0;
            }
            IMethodReference reference = obj as IMethodReference;
            if (reference != null)
            {
                // Ordering of two method references is left to
                // AssemblyUtilities.CompareMethodReferences; the same instance short-circuits to
                // 0.
                return AssemblyUtilities.CompareMethodReferences(this, reference);
            }
            // Comparing with anything that is not an IMethodReference, including null, raises
            // ArgumentException.
            throw new ArgumentException(Resources2.StringTable.GetString(0xe169), Resources2.StringTable.GetString(0xcf3f));
        }

        /// <summary>
        /// Parameter built from a type alone: its name is always empty, it carries no attributes,
        /// and Resolve returns the object itself.
        /// </summary>
        private sealed class TypeOnlyParameter : IParameterDeclaration, IParameterReference, ICustomAttributeProvider
        {
            private IType parameterType;

            public TypeOnlyParameter(IType parameterType)
            {
                this.parameterType = parameterType;
            }

            public IParameterDeclaration Resolve()
            {
                return this;
            }

            public string Name
            {
                get
                {
                    return string.Empty;
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            public IType ParameterType
            {
                get
                {
                    return this.parameterType;
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            public ICustomAttributeCollection Attributes
            {
                get
                {
                    return CustomAttributeCollection2.GetEmpty();
                }
            }
        }

        /// <summary>
        /// Read-only parameter collection over a type array; a null array acts as an empty list.
        /// </summary>
        private sealed class ParameterList : IParameterDeclarationCollection, ICollection, IEnumerable
        {
            /// <summary>
            /// Shared empty instance created by the static constructor and returned for signatures
            /// with no parameters.
            /// </summary>
            private static IParameterDeclarationCollection empty;
            private IType[] types;

            public ParameterList(IType[] types)
            {
                this.types = types;
            }

            public IEnumerator GetEnumerator()
            {
                // A new array of parameter wrappers is built on each enumeration, so two
                // enumerations do not yield the same objects.
                if (this.types != null)
                {
                    IParameterDeclaration[] declarationArray = new IParameterDeclaration[this.types.Length];
                    for (int index = 0; index < this.types.Length; index++)
                    {
                        declarationArray[index] = new LazyMethodReference.TypeOnlyParameter(this.types[index]);
                    }
                    return declarationArray.GetEnumerator();
                }
                return EmptyEnumerator.GetInstance();
            }

            public void Clear()
            {
                // Drops only this list's reference to the array; the owning LazyMethodReference
                // keeps its own parameterTypes.
                this.types = null;
            }

            public void Add(IParameterDeclaration value)
            {
                throw new NotSupportedException();
            }

            public void AddRange(ICollection values)
            {
                throw new NotSupportedException();
            }

            public void Remove(IParameterDeclaration value)
            {
                throw new NotSupportedException();
            }

            public void Insert(int index, IParameterDeclaration value)
            {
                throw new NotSupportedException();
            }

            public void RemoveAt(int index)
            {
                throw new NotSupportedException();
            }

            public bool Contains(IParameterDeclaration value)
            {
                throw new NotSupportedException();
            }

            public int IndexOf(IParameterDeclaration value)
            {
                throw new NotSupportedException();
            }

            public int Count
            {
                get
                {
                    if (this.types == null)
                    {
                        return 0;
                    }
                    return this.types.Length;
                }
            }

            public IParameterDeclaration this[int index]
            {
                get
                {
                    // Each access wraps the type in a new TypeOnlyParameter, so repeated reads of
                    // one index give different instances.
                    return new LazyMethodReference.TypeOnlyParameter(this.types[index]);
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            public bool IsSynchronized
            {
                get
                {
                    if (this.types != null)
                    {
                        return this.types.IsSynchronized;
                    }
                    return false;
                }
            }

            public object SyncRoot
            {
                get
                {
                    if (this.types != null)
                    {
                        return this.types.SyncRoot;
                    }
                    // The shared empty list has no array and therefore returns no sync root.
                    return null;
                }
            }

            public void CopyTo(Array array, int index)
            {
                if (this.types != null)
                {
                    // Copies the stored IType values, not parameter wrappers, and does nothing
                    // when the list is empty.
                    this.types.CopyTo(array, index);
                }
            }

            [SpecialName]
            public static IParameterDeclarationCollection GetEmpty()
            {
                return empty;
            }

            static ParameterList()
            {
                empty = new LazyMethodReference.ParameterList(null);
            }
        }

        /// <summary>
        /// Generic argument collection whose Count comes from the signature, while the elements are
        /// read from the resolved declaration.
        /// </summary>
        private sealed class GenericArgumentList : ITypeCollection, ICollection, IEnumerable
        {
            private int count;
            private IMethodReference method;

            public GenericArgumentList(IMethodReference method, int count)
            {
                this.count = count;
                this.method = method;
            }

            public IEnumerator GetEnumerator()
            {
                // Enumeration needs a resolvable method; if Resolve returns null the enumeration
                // is empty.
                IMethodDeclaration declaration = this.method.Resolve();
                if (declaration == null)
                {
                    return EmptyEnumerator.GetInstance();
                }
                // The declaration is cast to IGenericArgumentProvider, and its own argument list
                // supplies the enumerator.
                return ((IGenericArgumentProvider) declaration).GenericArguments.GetEnumerator();
            }

            public void Clear()
            {
                throw new NotSupportedException();
            }

            public void Add(IType value)
            {
                throw new NotSupportedException();
            }

            public void AddRange(ICollection values)
            {
                throw new NotSupportedException();
            }

            public void Remove(IType value)
            {
                throw new NotSupportedException();
            }

            public void Insert(int index, IType value)
            {
                throw new NotSupportedException();
            }

            public void RemoveAt(int index)
            {
                throw new NotSupportedException();
            }

            public bool Contains(IType value)
            {
                throw new NotSupportedException();
            }

            public int IndexOf(IType value)
            {
                throw new NotSupportedException();
            }

            public int Count
            {
                get
                {
                    // This count can be nonzero even when enumeration yields nothing because the
                    // method cannot be resolved.
                    return this.count;
                }
            }

            public IType this[int index]
            {
                get
                {
                    // Each index access runs Resolve again; when resolution fails the indexer
                    // returns null instead of throwing.
                    IMethodDeclaration declaration = this.method.Resolve();
                    if (declaration != null)
                    {
                        return ((IGenericArgumentProvider) declaration).GenericArguments[index];
                    }
                    return null;
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            public bool IsSynchronized
            {
                get
                {
                    return false;
                }
            }

            public object SyncRoot
            {
                get
                {
                    // The list serves as its own sync root because it wraps no array.
                    return this;
                }
            }

            public void CopyTo(Array array, int index)
            {
                throw new NotSupportedException();
            }
        }
    }
}
