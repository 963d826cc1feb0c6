/*
 * Holds an in-memory model of one property: its declaring type, name, type, index parameters,
 * accessor method references, initializer, documentation, custom attributes and three boolean
 * flags packed into one ushort. The object serves both as a declaration and as a reference to
 * itself, so Resolve returns the same instance. Equality, ordering and hashing follow the
 * property-reference contract rather than object identity. Every accessor and method except
 * Resolve wraps its body in a try/catch that hands the exception to ExceptionReporter.Report and
 * rethrows it. The two collections have no setters and are created lazily on first read.
 */
using Reflector.CodeModel;
using System;
using Diagnostics;
using Internal;
using App.Metadata;
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(916)]
    public sealed class PropertyDeclaration : IPropertyDeclaration, IMemberDeclaration, ICustomAttributeProvider, IDocumentationProvider, IPropertyReference, IMemberReference, System.IComparable
    {
        /// <summary>
        /// Stays null until Attributes is first read, which creates an empty collection here.
        /// </summary>
        private ICustomAttributeCollection attributes;
        private IType declaringType;
        private string name;
        private IType propertyType;
        /// <summary>
        /// Packs three flags into one value: bit 512 for SpecialName, bit 1024 for
        /// RuntimeSpecialName and bit 8192 for HasThis. Each flag setter changes only its own bit
        /// and leaves every other bit as it was.
        /// </summary>
        private ushort attrs;
        /// <summary>
        /// Stays null until Parameters is first read, which creates an empty collection here.
        /// </summary>
        private IParameterDeclarationCollection parameters;
        private IExpression initializer;
        private IMethodReference setter;
        private IMethodReference getter;
        private string documentation;
        /// <summary>
        /// Stored exactly as given; no other member of this class reads or derives it.
        /// </summary>
        private IPropertyReference genericProperty;
        public IPropertyReference GenericProperty
        {
            get
            {
                try
                {
                    return this.genericProperty;
                }
                catch (System.Exception ex)
                {
                    // Every catch in this class passes the exception, this instance and, in
                    // setters, the incoming value to ExceptionReporter.Report. It then uses a bare
                    // throw, so the caller still gets the original exception with its stack trace.
                    ExceptionReporter.Report(ex, 8462, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.genericProperty = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8463, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// A declaration is already the resolved form of its own reference, so this returns the
        /// same object without any lookup. Unlike the other members, it has no exception-reporting
        /// wrapper.
        /// </summary>
        public IPropertyDeclaration Resolve()
        {
            return this;
        }
        /// <summary>
        /// Plain storage with no check that this property appears among that type's members.
        /// </summary>
        public IType DeclaringType
        {
            get
            {
                try
                {
                    return this.declaringType;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8465, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.declaringType = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8466, this, value);
                    throw;
                }
            }
        }
        public string Name
        {
            get
            {
                try
                {
                    return this.name;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8467, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.name = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8468, this, value);
                    throw;
                }
            }
        }
        public IType PropertyType
        {
            get
            {
                try
                {
                    return this.propertyType;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8469, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.propertyType = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8470, this, value);
                    throw;
                }
            }
        }
        public IParameterDeclarationCollection Parameters
        {
            get
            {
                try
                {
                    // Lazy creation means that just reading Parameters on a property with no index
                    // parameters allocates an empty collection. Every later caller shares that
                    // same instance, and because there is no setter, callers fill the collection
                    // in place.
                    if (this.parameters == null)
                    {
                        this.parameters = new ParameterDeclarationCollection();
                    }
                    return this.parameters;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8471, this);
                    throw;
                }
            }
        }
        /// <summary>
        /// Holds a method reference, not a declaration, and stays null until assigned, so a
        /// property built with only a getter has a null SetMethod.
        /// </summary>
        public IMethodReference SetMethod
        {
            get
            {
                try
                {
                    return this.setter;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8472, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.setter = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8473, this, value);
                    throw;
                }
            }
        }
        /// <summary>
        /// Like SetMethod, this is a plain reference that stays null until assigned.
        /// </summary>
        public IMethodReference GetMethod
        {
            get
            {
                try
                {
                    return this.getter;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8474, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.getter = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8475, this, value);
                    throw;
                }
            }
        }
        /// <summary>
        /// Stored as given. It takes no part in Equals, GetHashCode or ToString here.
        /// </summary>
        public IExpression Initializer
        {
            get
            {
                try
                {
                    return this.initializer;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8476, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.initializer = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8477, this, value);
                    throw;
                }
            }
        }
        public bool SpecialName
        {
            get
            {
                try
                {
                    // Tests only bit 512. For example, attrs of 1536 (512 + 1024) makes this true
                    // and RuntimeSpecialName true as well.
                    return (this.attrs & 512) != 0;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8478, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // -513 is the mask with only bit 512 cleared, so the other flags survive. With
                    // attrs 1536 and value false, 1536 & -513 gives 1024 and OR 0 leaves 1024;
                    // with value true the result is 1536 again. The cast back to ushort loses
                    // nothing, because the int holds only bits from the old ushort plus 512.
                    this.attrs = ((ushort)((int)this.attrs & -513 | (value ? 512 : 0)));
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8479, this, value);
                    throw;
                }
            }
        }
        public bool RuntimeSpecialName
        {
            get
            {
                try
                {
                    return (this.attrs & 1024) != 0;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8480, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // -1025 clears only bit 1024 before the new value is ORed in. For example,
                    // attrs 512 with value true becomes 512 | 1024 = 1536.
                    this.attrs = ((ushort)((int)this.attrs & -1025 | (value ? 1024 : 0)));
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8481, this, value);
                    throw;
                }
            }
        }
        public bool HasThis
        {
            get
            {
                try
                {
                    return (this.attrs & 8192) != 0;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8482, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // -8193 clears only bit 8192. For example, attrs 8704 (8192 + 512) with value
                    // false becomes 512, so SpecialName stays set.
                    this.attrs = ((ushort)((int)this.attrs & -8193 | (value ? 8192 : 0)));
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8483, this, value);
                    throw;
                }
            }
        }
        public ICustomAttributeCollection Attributes
        {
            get
            {
                try
                {
                    // Same lazy pattern as Parameters: the first read creates the collection, and
                    // it is shared from then on.
                    if (this.attributes == null)
                    {
                        this.attributes = new CustomAttributeCollection();
                    }
                    return this.attributes;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8484, this);
                    throw;
                }
            }
        }
        /// <summary>
        /// Plain text storage; it is null until assigned and takes no part in equality.
        /// </summary>
        public string Documentation
        {
            get
            {
                try
                {
                    return this.documentation;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8485, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.documentation = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8486, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Any IPropertyReference can compare equal to this object, not just another
        /// PropertyDeclaration. AssemblyUtilities.PropertyEquals decides the match.
        /// </summary>
        public override bool Equals(object obj)
        {
            IPropertyReference propertyReference = default;
            try
            {
                // Reference identity short-cuts the comparison before the helper is called.
                if (this == obj)
                {
                    return true;
                }
                propertyReference = (obj as IPropertyReference);
                if (propertyReference != null)
                {
                    return AssemblyUtilities.PropertyEquals(this, propertyReference);
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8487, propertyReference, this, obj);
                throw;
            }
        }
        public override int GetHashCode()
        {
            try
            {
                // Hashes by Name only, so same-named properties on different types get the same
                // hash and Equals has to tell them apart. A null Name throws
                // NullReferenceException here, which is reported and rethrown.
                return this.Name.GetHashCode();
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8488, this);
                throw;
            }
        }
        public override string ToString()
        {
            try
            {
                // Returns the bare name, or null when no name has been set.
                return this.Name;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8489, this);
                throw;
            }
        }

        public int CompareTo(object obj)
        {
            IPropertyReference propertyReference = default;
            try
            {
                propertyReference = (obj as IPropertyReference);
                if (propertyReference != null)
                {
                    // Ordering is left entirely to the helper, which receives this declaration and
                    // the other reference.
                    return AssemblyUtilities.CompareProperties(this, propertyReference);
                }
                // Anything that is not an IPropertyReference cannot be ordered, null included. The
                // NotSupportedException thrown here is caught by the handler below, reported and
                // rethrown, so the caller still receives it.
                throw new NotSupportedException();
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8490, propertyReference, this, obj);
                throw;
            }
        }

        /// <summary>
        /// Leaves every field null and attrs at 0, so all three flags start false.
        /// </summary>
        public PropertyDeclaration()
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8491, this);
                throw;
            }
        }
    }
}
