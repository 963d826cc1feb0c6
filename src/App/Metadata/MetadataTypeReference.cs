/*
 * Represents a type reference known by owner, namespace and name, and resolves it on demand to a
 * declaration through AssemblyUtilities. One uint field packs three things: the generic argument
 * count in the low 30 bits, the value-type state in bit 30, and bit 31 to mark that state as
 * known. Initialize parses the argument count from a suffix after a backtick or exclamation mark
 * and strips it from the name. The arguments themselves are not stored; the nested collection
 * reports the packed count and fetches the arguments from the resolved declaration.
 */
namespace App.Metadata
{
    internal sealed class MetadataTypeReference : Reflector.CodeModel.ITypeReference, Reflector.CodeModel.IType, Reflector.CodeModel.IGenericArgumentProvider, System.IComparable, 
        Reflector.CodeModel.IMetadataItem
    {
        /// <summary>
        /// Holds the resolved declaration weakly, so it can be collected and is looked up again
        /// when needed.
        /// </summary>
        private System.WeakReference resolvedType;

        /// <summary>
        /// When this is a type reference, Initialize can take the generic argument count from it.
        /// </summary>
        private object owner;

        private string name;

        private string namespaceName;

        /// <summary>
        /// Bit 31: value-type state known; bit 30: value type; bits 0-29: generic argument count.
        /// </summary>
        private uint flags;

        /// <summary>
        /// Token passed to Initialize; -1 when the object is built by the public constructors.
        /// </summary>
        private int token;

        /// <summary>
        /// Read-only collection whose Count comes from the packed flags without resolving; the
        /// other reads resolve the type and delegate to the declaration's own GenericArguments.
        /// </summary>
        internal sealed class GenericArgumentCollection : Reflector.CodeModel.ITypeCollection, System.Collections.ICollection, System.Collections.IEnumerable
        {
            private int count;

            private Reflector.CodeModel.ITypeReference typeReference;

            public GenericArgumentCollection(Reflector.CodeModel.ITypeReference typeReference, int count)
            {
                this.count = count;
                this.typeReference = typeReference;
            }

            public System.Collections.IEnumerator GetEnumerator()
            {
                // A type without generic arguments has nothing to list, resolved or not. Otherwise
                // this throws if the type cannot be resolved, unlike the indexer, which returns null.
                if (this.count == 0)
                {
                    return new Reflector.CodeModel.IType[0].GetEnumerator();
                }
                return this.typeReference.Resolve().GenericArguments.GetEnumerator();
            }

            public void Clear()
            {
                throw new System.NotSupportedException();
            }

            public void Add(Reflector.CodeModel.IType value)
            {
                throw new System.NotSupportedException();
            }

            public void AddRange(System.Collections.ICollection value)
            {
                throw new System.NotSupportedException();
            }

            public void Remove(Reflector.CodeModel.IType value)
            {
                throw new System.NotSupportedException();
            }

            public void Insert(int index, Reflector.CodeModel.IType value)
            {
                throw new System.NotSupportedException();
            }

            public void RemoveAt(int index)
            {
                throw new System.NotSupportedException();
            }

            public bool Contains(Reflector.CodeModel.IType value)
            {
                return this.typeReference.Resolve().GenericArguments.Contains(value);
            }

            public int IndexOf(Reflector.CodeModel.IType value)
            {
                return this.typeReference.Resolve().GenericArguments.IndexOf(value);
            }

            public int Count
            {
                get
                {
                    return this.count;
                }
            }

            public Reflector.CodeModel.IType this[int index]
            {
                get
                {
                    // Returns null when the type cannot be resolved; ToString writes a placeholder
                    // for such entries.
                    Reflector.CodeModel.ITypeDeclaration typeDeclaration = this.typeReference.Resolve();
                    if (typeDeclaration != null)
                    {
                        return typeDeclaration.GenericArguments[index];
                    }
                    return null;
                }
                set
                {
                    throw new System.NotSupportedException();
                }
            }

            public bool IsSynchronized
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Locks on the collection itself, since there is no backing array.
            /// </summary>
            public object SyncRoot
            {
                get
                {
                    return this;
                }
            }

            /// <summary>
            /// Skips resolution when the count is zero, so nothing is copied and no lookup happens.
            /// </summary>
            public void CopyTo(System.Array array, int index)
            {
                if (this.Count != 0)
                {
                    this.typeReference.Resolve().GenericArguments.CopyTo(array, index);
                }
            }
        }

        /// <summary>
        /// Leaves every field at its default; Initialize must run before Name is used, for example
        /// by GetHashCode.
        /// </summary>
        public MetadataTypeReference()
        {
        }

        public int Token
        {
            get
            {
                return this.token;
            }
        }

        public MetadataTypeReference(object owner, string namespaceName, string name)
        {
            this.Initialize(owner, namespaceName, name, -1);
        }

        /// <summary>
        /// Initialize runs first, while flags is still zero, so it may take the owner's argument
        /// count; the ValueType setter then keeps that count and adds its two bits.
        /// </summary>
        public MetadataTypeReference(object owner, string namespaceName, string name, bool valueType)
        {
            this.Initialize(owner, namespaceName, name, -1);
            this.ValueType = valueType;
        }

        public Reflector.CodeModel.ITypeReference GenericType
        {
            get
            {
                return null;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Returns a new collection each time, sized by the low 30 bits of flags (mask 0x3FFFFFFF).
        /// </summary>
        public Reflector.CodeModel.ITypeCollection GenericArguments
        {
            get
            {
                return new MetadataTypeReference.GenericArgumentCollection(this, (int)this.flags & 1073741823);
            }
        }

        /// <summary>
        /// Resolves again when nothing is cached or the cached declaration has been collected. A
        /// failed lookup returns null and caches nothing, so the next call tries again.
        /// </summary>
        public Reflector.CodeModel.ITypeDeclaration Resolve()
        {
            if (this.resolvedType == null || !this.resolvedType.IsAlive)
            {
                object typeDeclaration = AssemblyUtilities.ResolveType(this);
                if (typeDeclaration == null)
                {
                    return null;
                }
                this.resolvedType = new System.WeakReference(typeDeclaration);
            }
            return (Reflector.CodeModel.ITypeDeclaration)this.resolvedType.Target;
        }

        public object Owner
        {
            get
            {
                return this.owner;
            }
            set
            {
                throw new System.NotSupportedException();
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
                throw new System.NotSupportedException();
            }
        }

        public string Namespace
        {
            get
            {
                return this.namespaceName;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public bool ValueType
        {
            get
            {
                // Reports false while the known bit is clear, so an unset state reads the same as
                // a reference type.
                if ((this.flags & 2147483648u) == 0u)
                {
                    return false;
                }
                return (this.flags & 1073741824u) != 0u;
            }
            set
            {
                // Keeps only the argument count, sets bit 30 for a value type, and always sets bit
                // 31 to mark the state as known.
                this.flags = this.flags & 1073741823u;
                if (value)
                {
                    this.flags = this.flags | 1073741824u;
                }
                this.flags = this.flags | 2147483648u;
            }
        }

        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }
            // After the reference-equality shortcut, any IType is compared through
            // AssemblyUtilities.TypeEquals.
            Reflector.CodeModel.IType type = obj as Reflector.CodeModel.IType;
            if (type != null)
            {
                return AssemblyUtilities.TypeEquals(this, type);
            }
            return false;
        }

        /// <summary>
        /// Hashes only the bare name, so references that differ by namespace or owner share a hash
        /// and Equals decides.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        /// <summary>
        /// A generic type is written as its name, an opening string, the arguments joined by a
        /// separator and a closing string, all taken from the string table. An argument that cannot
        /// be resolved is written as a placeholder string.
        /// </summary>
        public override string ToString()
        {
            Reflector.CodeModel.ITypeCollection genericArguments = this.GenericArguments;
            if (genericArguments.Count > 0)
            {
                using (System.IO.StringWriter writer = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture))
                {
                    for (int i = 0; i < genericArguments.Count; i++)
                    {
                        if (i != 0)
                        {
                            writer.Write(Resources2.StringTable.GetString(10017));
                        }
                        Reflector.CodeModel.IType argument = genericArguments[i];
                        if (argument != null)
                        {
                            writer.Write(argument.ToString());
                        }
                        else
                        {
                            writer.Write(Resources2.StringTable.GetString(11352));
                        }
                    }
                    return System.String.Concat(this.Name, Resources2.StringTable.GetString(23209), writer.ToString(), Resources2.StringTable.GetString(23214));
                }
            }
            return this.Name;
        }

        /// <summary>
        /// Accepts only ITypeReference, unlike Equals. Anything else, null included, gets -1, which
        /// places this reference first, instead of an exception.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (object.ReferenceEquals(this, obj))
            {
                return 0;
            }
            Reflector.CodeModel.ITypeReference typeReference = obj as Reflector.CodeModel.ITypeReference;
            if (typeReference != null)
            {
                return AssemblyUtilities.CompareTypes(this, typeReference);
            }
            return -1;
        }

        internal void AddCustomAttribute(Reflector.CodeModel.ICustomAttribute attribute)
        {
        }

        /// <summary>
        /// Keeps the two value-type bits, clears the old count, and replaces owner, names and
        /// token.
        /// </summary>
        internal void Initialize(object owner, string namespaceName, string name, int token)
        {
            this.owner = owner;
            this.flags = this.flags & 3221225472u;
            this.name = name;
            this.namespaceName = namespaceName;
            this.token = token;
            // The count follows the last backtick or, if there is none, the last exclamation mark:
            // List`2 becomes name List, with 2 ORed into flags. If the suffix is not a number, the
            // FormatException is swallowed and the full name is kept.
            int index = this.name.LastIndexOf('`');
            if (index == -1)
            {
                index = this.name.LastIndexOf('!');
            }
            if (index != -1)
            {
                try
                {
                    this.flags = this.flags | System.UInt32.Parse(name.Substring(index + 1), System.Globalization.CultureInfo.InvariantCulture);
                    this.name = name.Substring(0, index);
                }
                catch (System.FormatException)
                {
                }
            }
            // The whole field is tested, so the count comes from an owner that is a type reference
            // only when there was no suffix count and no recorded value-type state.
            if (this.flags == 0u)
            {
                Reflector.CodeModel.ITypeReference ownerType = owner as Reflector.CodeModel.ITypeReference;
                if (ownerType != null)
                {
                    this.flags = this.flags | (uint)ownerType.GenericArguments.Count;
                }
            }
        }
    }
}
