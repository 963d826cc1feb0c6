/*
 * Models fields and generic parameters read from module metadata through the code-model
 * interfaces, and their setters refuse changes. FieldReference holds a declaring type, a name and
 * blob indexes. It decodes its field type from the module's blob on each read, and Resolve
 * searches the declaring type's resolved fields for a matching name and type, caching the hit
 * weakly. GenericParameterType keeps a position and a flag word. Attributes and extra constraints
 * are appended to it while metadata loads, and Constraints later merges the flag-implied
 * constraints with the appended ones.
 */
namespace App.Metadata
{
    using Reflector;
    using Reflector.CodeModel;
    using Reflector.CodeModel.Memory;
    using System;

    /// <summary>
    /// Reference to a field by declaring type and name; the declaration is looked up only when
    /// requested.
    /// </summary>
    internal sealed class FieldReference : IFieldReference, IMemberReference, IComparable
    {
        /// <summary>
        /// Weak cache of the declaration found by Resolve, so this reference does not keep it
        /// alive; null until the first successful lookup.
        /// </summary>
        private WeakReference _weakField = null;
        private ModuleLoader _metadataModule;
        /// <summary>
        /// Index handed to ResolveMemberReference when the generic form of this field is requested.
        /// </summary>
        private int _signatureIndex;
        private IGenericArgumentProvider _owner;
        private IGenericArgumentProvider _methodOwner;
        private IType _declaringType;
        private string _name;
        /// <summary>
        /// Blob index of the field signature that FieldType decodes.
        /// </summary>
        private int _specificationIndex;

        public FieldReference(ModuleLoader metadataModule, int signatureIndex, IType declaringType, string name, int specificationIndex, IGenericArgumentProvider owner, IGenericArgumentProvider methodOwner)
        {
            this._weakField = null;
            this._metadataModule = metadataModule;
            this._signatureIndex = signatureIndex;
            this._declaringType = declaringType;
            this._name = name;
            this._specificationIndex = specificationIndex;
            this._owner = owner;
            this._methodOwner = methodOwner;
        }

        public IFieldReference GenericField
        {
            get
            {
                // Only a type reference whose GenericType is set leads to a lookup; any other
                // declaring type yields null.
                if (this.DeclaringType is ITypeReference)
                {
                    ITypeReference declaringType = (ITypeReference)this.DeclaringType;
                    if (declaringType.GenericType != null)
                    {
                        // The module resolves the signature index with both generic context
                        // arguments null.
                        return (IFieldReference)this._metadataModule.ResolveMemberReference(this._signatureIndex, null, null);
                    }
                }
                return null;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public IType DeclaringType
        {
            get
            {
                return this._declaringType;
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
                return this._name;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public IType FieldType
        {
            get
            {
                // Null when the declaring type is not a type reference; it is passed to ReadType
                // as the context for decoding.
                ITypeReference declaringType = this.DeclaringType as ITypeReference;

                ByteReader reader = this._metadataModule.AcquireBlobReader(this._specificationIndex);
                // One leading byte is skipped without being checked, and the type is decoded from
                // the bytes after it.
                reader.ReadByte();
                IType type = this._metadataModule.ReadType(reader, declaringType, null);
                // The reader goes back to the module once the type is read; nothing is cached, so
                // every access decodes the blob again.
                this._metadataModule.ReleaseBlobReader(reader);
                return type;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public IFieldDeclaration Resolve()
        {
            // A live cached target is returned without searching; once it has been collected, the
            // search below runs again and refills the cache.
            if ((this._weakField != null) && (this._weakField.IsAlive))
            {
                return (IFieldDeclaration)this._weakField.Target;
            }

            // The declaring type is cast with as and resolved; a null declaration skips the search
            // and returns null.
            ITypeDeclaration type = (this.DeclaringType as ITypeReference).Resolve();
            if (type != null)
            {
                IFieldDeclarationCollection fields = type.Fields;
                string name = this.Name;

                for (int i = 0; i < fields.Count; i++)
                {
                    // A match needs both the name and the decoded field type, and the first match
                    // wins; because of the short-circuit, FieldType is decoded only for candidates
                    // whose name matches.
                    if ((name == fields[i].Name) && (this.FieldType.Equals(fields[i].FieldType)))
                    {
                        this._weakField = new WeakReference(fields[i]);
                        return (IFieldDeclaration)this._weakField.Target;
                    }
                }
            }

            // No declaration or no matching field gives null and leaves the cache as it was.
            return null;
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            IFieldReference other = obj as IFieldReference;
            if (other != null)
            {
                // Any IFieldReference, declarations included, is compared by the shared helper
                // rather than by identity.
                return AssemblyUtilities.FieldEquals(this, other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Only the name is hashed, so same-named fields of different types share a bucket and
            // Equals tells them apart.
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
            return this.DeclaringType + "::" + this.Name + " : " + this.FieldType;
        }

        public int CompareTo(object obj)
        {
            if (this == obj)
            {
                return 0;
            }

            IFieldReference other = obj as IFieldReference;
            if (other != null)
            {
                return AssemblyUtilities.CompareFields(this, other);
            }

            // Null and non-field objects cannot be ordered and throw.
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Generic parameter of a type or method, built from a flag word and filled in with constraints
    /// and attributes while metadata loads.
    /// </summary>
    internal sealed class GenericParameterType : IGenericParameter, IGenericArgument, IType, IComparable, ICustomAttributeProvider
    {
        private ICustomAttribute[] _customAttributes;
        private IGenericArgumentProvider _owner;
        private int _position;
        /// <summary>
        /// Flag word: bits 0-1 give Variance, and bits 0x4, 0x8 and 0x10 add reference-type,
        /// value-type and default-constructor constraints in Constraints.
        /// </summary>
        private ushort _opt;
        private string _name;
        private IType[] _constraints;

        public GenericParameterType(IGenericArgumentProvider owner, int position, ushort opt, string name)
        {
            this._owner = owner;
            this._position = position;
            this._opt = opt;
            this._name = name;
            this._constraints = null;
        }

        public int CompareTo(object obj)
        {
            if (this == obj)
            {
                return 0;
            }

            IGenericParameter other = obj as IGenericParameter;
            if (other != null)
            {
                // Ordering looks only at names, so same-named parameters of different owners
                // compare as 0.
                int result = this.Name.CompareTo(other.Name);
                if (result != 0)
                {
                    return result;
                }

                return 0;
            }

            // This parameter sorts before anything that is not a generic parameter, including
            // null.
            return -1;
        }

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            IType other = obj as IType;
            if (other != null)
            {
                return AssemblyUtilities.TypeEquals(this, other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public IType Resolve()
        {
            // A generic parameter has no declaration, so resolving gives null.
            return null;
        }

        public ICustomAttributeCollection Attributes
        {
            get
            {
                if (this._customAttributes == null)
                {
                    // With no attributes, the shared empty collection is returned; otherwise a new
                    // wrapper around the array is made on each read.
                    return CustomAttributeCollection2.GetEmpty();
                }
                return new CustomAttributeCollection2(this._customAttributes);
            }
        }

        public IGenericArgumentProvider Owner
        {
            get
            {
                return this._owner;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public int Position
        {
            get
            {
                return this._position;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public GenericParameterVariance Variance
        {
            get
            {
                // The low two bits of the flag word are cast straight to the enum.
                return (GenericParameterVariance)(this._opt & 3);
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
                return this._name;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public ITypeCollection Constraints
        {
            get
            {
                IType[] types;
                // One slot for each special bit that is set, plus the appended constraints; for
                // example, flags 0x14 with two appended constraints give 1 + 0 + 2 + 1 = 4 slots.
                int length = (((this._opt & 4) == 0) ? 0 : 1) + (((this._opt & 8) == 0) ? 0 : 1) + ((this._constraints == null) ? 0 : this._constraints.Length) + (((this._opt & 0x10) == 0) ? 0 : 1);
                types = new IType[length];
                int index = 0;
                // Fill order is reference-type, value-type, appended constraints, then
                // default-constructor, so flags 0x14 give [reference, c0, c1,
                // default-constructor]; the marker objects are created anew on every read.
                if ((this._opt & 4) != 0)
                {
                    types[index++] = new ReferenceTypeConstraint();
                }
                if ((this._opt & 8) != 0)
                {
                    types[index++] = new ValueTypeConstraint();
                }
                if (this._constraints != null)
                {
                    for (int i = 0; i < this._constraints.Length; i++)
                    {
                        types[index++] = this._constraints[i];
                    }
                }
                if ((this._opt & 0x10) != 0)
                {
                    types[index++] = new DefaultConstructorConstraint();
                }
                return new TypeList(types);
            }
        }

        public override string ToString()
        {
            return this.Name;
        }

        internal void AddConstraint(IType constraint)
        {
            // Each call copies the old entries into an array one longer, so n calls copy O(n²)
            // entries in total, and constraints keep the order in which they were added.
            IType[] constraints = (this._constraints == null) ? new IType[0] : this._constraints;
            this._constraints = new IType[constraints.Length + 1];
            constraints.CopyTo(this._constraints, 0);
            this._constraints[constraints.Length] = constraint;
        }

        internal void AddGenericAttribute(ICustomAttribute customAttribute)
        {
            // Same copy-and-append growth as AddConstraint, keeping attributes in the order added.
            if (this._customAttributes == null)
            {
                this._customAttributes = new ICustomAttribute[1];
                this._customAttributes[0] = customAttribute;
            }
            else
            {
                ICustomAttribute[] customAttributes = this._customAttributes;

                this._customAttributes = new ICustomAttribute[customAttributes.Length + 1];
                customAttributes.CopyTo(this._customAttributes, 0);
                this._customAttributes[customAttributes.Length] = customAttribute;
            }
        }
    }
}
