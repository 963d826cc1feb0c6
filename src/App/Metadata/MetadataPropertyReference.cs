/*
 * Represents a property read from a module's metadata tables, and serves as both its reference and
 * its declaration in the Reflector code model. The constructor decodes the property's signature
 * blob into a type and a list of unnamed index parameters. Those parameters get their names later,
 * when the GetMethod or SetMethod setter runs. The name, custom attributes and documentation are
 * fetched through the declaring type's module on each read, while the attribute bits and the
 * HasThis flag share one ushort field. Most setters throw NotSupportedException; only the
 * accessors, initializer, flag bits and attribute list can change.
 */
namespace App.Metadata
{
    internal sealed class MetadataPropertyReference : Reflector.CodeModel.IPropertyDeclaration, Reflector.CodeModel.IMemberDeclaration, Reflector.CodeModel.ICustomAttributeProvider, 
        Reflector.CodeModel.IDocumentationProvider, Reflector.CodeModel.IPropertyReference, Reflector.CodeModel.IMemberReference, System.IComparable
    {
        /// <summary>
        /// Owner of this property; its module serves the name, attribute and documentation lookups,
        /// and it is the type context when the signature is decoded.
        /// </summary>
        private TypeDefinition declaringType;

        /// <summary>
        /// Null until the first AddAttribute call; while null, Attributes returns the shared empty
        /// collection.
        /// </summary>
        private Reflector.CodeModel.ICustomAttribute[] customAttributes;

        /// <summary>
        /// Property attribute bits as stored in metadata, plus the HasThis bit (8192) that the
        /// constructor sets from the signature.
        /// </summary>
        private ushort flags;

        /// <summary>
        /// Index into the module's string heap; Name resolves it on every read instead of caching
        /// the text.
        /// </summary>
        private int nameIndex;

        /// <summary>
        /// Stays null when the signature's calling convention is not a property signature.
        /// </summary>
        private Reflector.CodeModel.IType propertyType;

        /// <summary>
        /// Index parameters; null, not empty, when the signature declares none. Entries start
        /// without names and are named by the accessor setters.
        /// </summary>
        private Reflector.CodeModel.IParameterDeclaration[] parameters;

        private Reflector.CodeModel.IExpression initializer;

        private Reflector.CodeModel.IMethodReference getMethod;

        private Reflector.CodeModel.IMethodReference setMethod;

        /// <summary>
        /// Read-only view over a parameter array, where a null array stands for an empty list. Only
        /// Clear changes it, and Clear drops the wrapper's own reference without touching the
        /// property's array.
        /// </summary>
        private sealed class ParameterCollection : Reflector.CodeModel.IParameterDeclarationCollection, System.Collections.ICollection, System.Collections.IEnumerable
        {
            /// <summary>
            /// Single shared empty instance, built by the static constructor and handed out for
            /// properties without parameters.
            /// </summary>
            private static readonly Reflector.CodeModel.IParameterDeclarationCollection empty;

            private Reflector.CodeModel.IParameterDeclaration[] items;

            public ParameterCollection(Reflector.CodeModel.IParameterDeclaration[] items)
            {
                this.items = items;
            }

            /// <summary>
            /// With no items, returns the shared empty enumerator instead of touching the null
            /// array.
            /// </summary>
            public System.Collections.IEnumerator GetEnumerator()
            {
                if (this.items == null)
                {
                    return EmptyEnumerator.GetInstance();
                }
                return this.items.GetEnumerator();
            }

            public void Clear()
            {
                this.items = null;
            }

            public void Add(Reflector.CodeModel.IParameterDeclaration value)
            {
                throw new System.NotSupportedException();
            }

            public void AddRange(System.Collections.ICollection value)
            {
                throw new System.NotSupportedException();
            }

            public void Remove(Reflector.CodeModel.IParameterDeclaration value)
            {
                throw new System.NotSupportedException();
            }

            public void Insert(int index, Reflector.CodeModel.IParameterDeclaration value)
            {
                throw new System.NotSupportedException();
            }

            public void RemoveAt(int index)
            {
                throw new System.NotSupportedException();
            }

            public bool Contains(Reflector.CodeModel.IParameterDeclaration value)
            {
                if (this.items == null)
                {
                    return false;
                }
                return System.Array.IndexOf(this.items, value, 0, this.items.Length) != -1;
            }

            public int IndexOf(Reflector.CodeModel.IParameterDeclaration value)
            {
                if (this.items == null)
                {
                    return -1;
                }
                return System.Array.IndexOf(this.items, value, 0, this.items.Length);
            }

            public int Count
            {
                get
                {
                    if (this.items == null)
                    {
                        return 0;
                    }
                    return this.items.Length;
                }
            }

            public Reflector.CodeModel.IParameterDeclaration this[int index]
            {
                get
                {
                    // Indexes the array directly, so index must lie between zero and Count - 1.
                    return this.items[index];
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
                    if (this.items != null)
                    {
                        return this.items.IsSynchronized;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Follows the array's SyncRoot; with no items there is nothing to lock on, so null is
            /// returned.
            /// </summary>
            public object SyncRoot
            {
                get
                {
                    if (this.items != null)
                    {
                        return this.items.SyncRoot;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Copies nothing when empty, which leaves the target array unchanged.
            /// </summary>
            public void CopyTo(System.Array array, int index)
            {
                if (this.items != null)
                {
                    this.items.CopyTo(array, index);
                }
            }

            public static Reflector.CodeModel.IParameterDeclarationCollection GetEmpty()
            {
                return MetadataPropertyReference.ParameterCollection.empty;
            }

            static ParameterCollection()
            {
                MetadataPropertyReference.ParameterCollection.empty = new MetadataPropertyReference.ParameterCollection(null);
            }
        }

        /// <summary>
        /// Decodes an ECMA-335 property signature: calling convention, parameter count, property
        /// type, then one type per parameter. flags must be assigned before HasThis is set, because
        /// HasThis writes into flags.
        /// </summary>
        public MetadataPropertyReference(TypeDefinition declaringType, ushort flags, int nameIndex, int signature)
        {
            this.declaringType = declaringType;
            this.flags = flags;
            this.nameIndex = nameIndex;
            this.getMethod = null;
            this.setMethod = null;
            ModuleLoader module = declaringType.GetModule();
            ByteReader reader = module.AcquireBlobReader(signature);
            int callingConvention = reader.ReadCompressedInt();
            // Low nibble 8 marks a property signature and bit 32 is HASTHIS. For 0x28, 0x28 & 15 =
            // 8 and 0x28 & 32 = 32, so HasThis becomes true. Any other value leaves the type and
            // parameters null.
            if ((callingConvention & 15) == 8)
            {
                this.HasThis = (callingConvention & 32) != 0;
                int parameterCount = reader.ReadCompressedInt();
                // The property type precedes the parameter types in the blob, so it must be read
                // first to keep the reader aligned.
                this.propertyType = module.ReadType(reader, this.declaringType, null);
                if (parameterCount > 0)
                {
                    this.parameters = new Reflector.CodeModel.IParameterDeclaration[parameterCount];
                    for (int i = 0; i < parameterCount; i++)
                    {
                        Reflector.CodeModel.IType parameterType = module.ReadType(reader, this.declaringType, null);
                        // Each parameter gets only its type here; its name comes later from an
                        // accessor's parameters.
                        this.parameters[i] = new Reflector.CodeModel.Memory.ParameterDeclaration();
                        this.parameters[i].ParameterType = parameterType;
                    }
                }
            }
            // Returns the reader to the module once the blob has been consumed.
            module.ReleaseBlobReader(reader);
        }

        /// <summary>
        /// After the reference-equality shortcut, any IPropertyReference, not only this class, is
        /// compared by AssemblyUtilities.PropertyEquals.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }
            Reflector.CodeModel.IPropertyReference propertyReference = obj as Reflector.CodeModel.IPropertyReference;
            if (propertyReference != null)
            {
                return AssemblyUtilities.PropertyEquals(this, propertyReference);
            }
            return false;
        }

        public int CompareTo(object obj)
        {
            Reflector.CodeModel.IPropertyReference propertyReference = obj as Reflector.CodeModel.IPropertyReference;
            if (propertyReference != null)
            {
                return AssemblyUtilities.CompareProperties(this, propertyReference);
            }
            // Comparing with anything that is not a property reference, null included, raises an
            // error instead of giving an order.
            throw new System.ArgumentException(Resources2.StringTable.GetString(61472), Resources2.StringTable.GetString(53055));
        }

        /// <summary>
        /// Hashes the name only, read from the string heap on each call; properties with equal
        /// names collide and Equals decides.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        /// <summary>
        /// Indexed properties are written as the name, an opening string, the parameter types
        /// joined by a separator, a closing string and the property type. Others are written as the
        /// name, a separator and the type. Every separator comes from the string table.
        /// </summary>
        public override string ToString()
        {
            Reflector.CodeModel.IParameterDeclarationCollection parameterList = this.Parameters;
            if (parameterList.Count > 0)
            {
                using (System.IO.StringWriter writer = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture))
                {
                    for (int i = 0; i < parameterList.Count; i++)
                    {
                        if (i != 0)
                        {
                            writer.Write(Resources2.StringTable.GetString(25498));
                        }
                        writer.Write(parameterList[i].ParameterType.ToString());
                    }
                    string[] parts = new string[5];
                    parts[0] = this.Name;
                    parts[1] = Resources2.StringTable.GetString(21303);
                    parts[2] = writer.ToString();
                    parts[3] = Resources2.StringTable.GetString(25508);
                    parts[4] = this.PropertyType.ToString();
                    return System.String.Concat(parts);
                }
            }
            return System.String.Concat(this.Name, Resources2.StringTable.GetString(25493), this.PropertyType.ToString());
        }

        public Reflector.CodeModel.IPropertyReference GenericProperty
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
        /// This object is already the declaration, so resolving returns it unchanged.
        /// </summary>
        public Reflector.CodeModel.IPropertyDeclaration Resolve()
        {
            return this;
        }

        public Reflector.CodeModel.IType DeclaringType
        {
            get
            {
                return this.declaringType;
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
                return this.declaringType.GetModule().GetHeapString(this.nameIndex);
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public Reflector.CodeModel.IType PropertyType
        {
            get
            {
                return this.propertyType;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Builds a new wrapper on each read over the same array, so names copied in by the
        /// accessor setters show through it.
        /// </summary>
        public Reflector.CodeModel.IParameterDeclarationCollection Parameters
        {
            get
            {
                if (this.parameters == null)
                {
                    return MetadataPropertyReference.ParameterCollection.GetEmpty();
                }
                return new MetadataPropertyReference.ParameterCollection(this.parameters);
            }
        }

        public Reflector.CodeModel.IExpression Initializer
        {
            get
            {
                return this.initializer;
            }
            set
            {
                this.initializer = value;
            }
        }

        public Reflector.CodeModel.IMethodReference SetMethod
        {
            get
            {
                return this.setMethod;
            }
            // A setter carries the index parameters followed by the assigned value, so it needs at
            // least one more parameter than the property. For this[int i, string s] the setter has
            // three: 2 <= 3 - 1 holds and the names of i and s are copied. A shorter setter leaves
            // the names as they were.
            set
            {
                this.setMethod = value;
                if (this.parameters != null && this.parameters.Length > 0)
                {
                    Reflector.CodeModel.IParameterDeclarationCollection methodParameters = value.Parameters;
                    if (this.parameters.Length <= (methodParameters.Count - 1))
                    {
                        for (int i = 0; i < this.parameters.Length; i++)
                        {
                            this.parameters[i].Name = methodParameters[i].Name;
                        }
                    }
                }
            }
        }

        public Reflector.CodeModel.IMethodReference GetMethod
        {
            get
            {
                return this.getMethod;
            }
            // A getter carries just the index parameters, so equal counts are enough. When both
            // accessors are assigned, the one assigned last decides the names.
            set
            {
                this.getMethod = value;
                if (this.parameters != null && this.parameters.Length > 0)
                {
                    Reflector.CodeModel.IParameterDeclarationCollection methodParameters = value.Parameters;
                    if (this.parameters.Length <= methodParameters.Count)
                    {
                        for (int i = 0; i < this.parameters.Length; i++)
                        {
                            this.parameters[i].Name = methodParameters[i].Name;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bit 0x200, SpecialName in ECMA-335 PropertyAttributes.
        /// </summary>
        public bool SpecialName
        {
            get
            {
                return (this.flags & 512) != 0;
            }
            set
            {
                // Clears the bit with ~512 (-513), then ORs it back when value is true. With flags
                // 0x600, setting false gives 0x400.
                this.flags = (ushort)(this.flags & -513 | ((value ? 512 : 0)));
            }
        }

        /// <summary>
        /// Bit 0x400, RTSpecialName in ECMA-335 PropertyAttributes; the setter clears and sets it
        /// the same way.
        /// </summary>
        public bool RuntimeSpecialName
        {
            get
            {
                return (this.flags & 1024) != 0;
            }
            set
            {
                this.flags = (ushort)(this.flags & -1025 | ((value ? 1024 : 0)));
            }
        }

        /// <summary>
        /// Kept in bit 0x2000 of the same field; the constructor sets it from the signature's
        /// HASTHIS bit.
        /// </summary>
        public bool HasThis
        {
            get
            {
                return (this.flags & 8192) != 0;
            }
            set
            {
                this.flags = (ushort)(this.flags & -8193 | ((value ? 8192 : 0)));
            }
        }

        public Reflector.CodeModel.ICustomAttributeCollection Attributes
        {
            get
            {
                // Asks the module to load custom attributes on every access before the array is
                // read; only after that does the null check decide between empty and populated.
                this.declaringType.GetModule().LoadCustomAttributes();
                if (this.customAttributes == null)
                {
                    return CustomAttributeCollection2.GetEmpty();
                }
                return new CustomAttributeCollection2(this.customAttributes);
            }
        }

        public string Documentation
        {
            get
            {
                // Produced by the module's FormatValue for this property.
                return this.declaringType.GetModule().FormatValue(this);
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        /// <summary>
        /// Grows the array by exactly one per call, copying old entries first, so attributes keep
        /// the order they were added in. With two present, the new array has length 3 and the
        /// attribute lands at index 2.
        /// </summary>
        internal void AddAttribute(Reflector.CodeModel.ICustomAttribute attribute)
        {
            if (this.customAttributes == null)
            {
                this.customAttributes = new Reflector.CodeModel.ICustomAttribute[1];
                this.customAttributes[0] = attribute;
            }
            else
            {
                Reflector.CodeModel.ICustomAttribute[] previous = this.customAttributes;
                this.customAttributes = new Reflector.CodeModel.ICustomAttribute[previous.Length + 1];
                previous.CopyTo(this.customAttributes, 0);
                this.customAttributes[previous.Length] = attribute;
            }
        }
    }
}
