/*
 * Represents a field defined in a loaded module, built from its flag word, name heap index and
 * signature blob index. The constructor decodes the field type once. Name, attributes and
 * documentation are fetched from the declaring type's module on each read. Flag properties each
 * test bits of the stored word, and only FieldType, Initializer and ConstructionIlOffset can be
 * changed after construction. Custom attributes arrive through AddFieldAttribute and are read back
 * through Attributes after the module has been asked to load them.
 */
namespace App.Metadata
{
    using Reflector;
    using Reflector.CodeModel;
    using System;
    using System.Collections;

    /// <summary>
    /// Serves as both declaration and reference; Resolve hands back this same instance.
    /// </summary>
    internal sealed class RuntimeField : IFieldDeclaration, IFieldReference, IMemberDeclaration, IMemberReference, IComparable, ICustomAttributeProvider, IDocumentationProvider
    {
        private TypeDefinition _declaringType;
        private ICustomAttribute[] _customAttributes; 
        /// <summary>
        /// Field flag word from metadata; Visibility uses bits 0-2, and each Boolean property below
        /// tests one higher bit.
        /// </summary>
        private ushort _specification;
        private int _nameIndex;
        private IType _fieldType;
        private IExpression _initializer;
        /// <summary>
        /// Each field starts with its own empty table; the setter can replace it, null included.
        /// </summary>
        private Hashtable _constructionIlOffset = new Hashtable();

        public RuntimeField(TypeDefinition declaringType, ushort specification, int nameIndex, int signatureIndex)
        {
            this._declaringType = declaringType;
            this._specification = specification;
            this._nameIndex = nameIndex;

            ModuleLoader metadataSignature = this._declaringType.GetModule();
            ByteReader reader = metadataSignature.AcquireBlobReader(signatureIndex);

            // The type is read only when the low four bits of the first compressed value equal 6;
            // any other value leaves FieldType null until it is set.
            if (((reader.ReadCompressedInt() & 15) == 6))
            {
                this._fieldType = metadataSignature.ReadType(reader, this._declaringType, null);
            }

            // The reader is returned to the module whether or not a type was read.
            metadataSignature.ReleaseBlobReader(reader);
        }

        public IFieldReference GenericField
        {
            get
            {
                // Always null for a field definition.
                return null;
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public IFieldDeclaration Resolve()
        {
            return this;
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
                // Looked up in the module's string heap on every read, not cached.
                return this._declaringType.GetModule().GetHeapString(this._nameIndex);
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
                return this._fieldType;
            }
            set
            {
                this._fieldType = value;
            }
        }

        public FieldVisibility Visibility
        {
            get
            {
                // The low three bits; for example, a flag word of 0x16 gives visibility 6, and
                // Static below is true.
                return (FieldVisibility)(this._specification & 7);
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public bool Static
        {
            get
            {
                return ((this._specification & 16) != 0);
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public bool ReadOnly
        {
            get
            {
                return ((this._specification & 32) != 0);
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public bool Literal
        {
            get
            {
                return ((this._specification & 64) != 0);
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public bool SpecialName
        {
            get
            {
                return ((this._specification & 512) != 0);
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public bool RuntimeSpecialName
        {
            get
            {
                return ((this._specification & 1024) != 0);
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public IExpression Initializer
        {
            get
            {
                return this._initializer;
            }
            set
            {
                this._initializer = value;
            }
        }

        public ICustomAttributeCollection Attributes
        {
            get
            {
                // The module's attribute load runs before the array is read, so any attributes
                // that load adds through AddFieldAttribute are included.
                this._declaringType.GetModule().LoadCustomAttributes();
                if (this._customAttributes == null)
                {
                    return CustomAttributeCollection2.GetEmpty();
                }
                return new CustomAttributeCollection2(this._customAttributes);
            }
        }

        public string Documentation
        {
            get
            {
                // Delegates to the module's FormatValue, passing this field.
                return this._declaringType.GetModule().FormatValue(this);
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        internal void AddFieldAttribute(ICustomAttribute customAttribute)
        {
            // Appends by copying into an array one longer, keeping attributes in the order added.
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

        public override bool Equals(object obj)
        {
            if (this == obj)
            {
                return true;
            }

            IFieldReference other = obj as IFieldReference;
            if (other != null)
            {
                return AssemblyUtilities.FieldEquals(this, other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes only the name, which is read from the string heap each time.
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

            // Null and non-field objects throw instead of being ordered.
            throw new System.NotSupportedException();
        }

        public Hashtable ConstructionIlOffset
        {
            get
            {
                return this._constructionIlOffset;
            }
            set
            {
                this._constructionIlOffset = value;
            }
        }
    }
}
