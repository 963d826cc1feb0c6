/*
 * Holds an editable in-memory description of a method. It stores a name, declaring type, return
 * type, calling convention, this-flags, documentation, token and an untyped body object. It also
 * keeps four collections (parameters, overrides, generic arguments and custom attributes), each
 * created empty on first read. Visibility and eight boolean modifiers share one int field: each
 * getter masks out its own bits and each setter rewrites only those bits. The object resolves to
 * itself and reports no generic method. Equality, ordering and text are delegated to
 * AssemblyUtilities, and hashing uses Name.
 */
using App.Metadata;
using System;

namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(840)]
    public class MethodDeclaration : IMethodDeclaration, IMethodReference, IMetadataItem, IMethodSignature, IMemberDeclaration, IMemberReference, ICustomAttributeProvider, IDocumentationProvider, IGenericArgumentProvider, IComparable
    {
        /// <summary>
        /// Backing field for Documentation; null until assigned.
        /// </summary>
        private string gzv;
        /// <summary>
        /// Custom attribute list, created on the first read of Attributes.
        /// </summary>
        private ICustomAttributeCollection gzw;
        /// <summary>
        /// Backing field for DeclaringType.
        /// </summary>
        private IType gzx;
        /// <summary>
        /// Backing field for Name, which is also the only input to GetHashCode.
        /// </summary>
        private string gzy;
        /// <summary>
        /// Backing field for ReturnType.
        /// </summary>
        private IMethodReturnType gzz;
        /// <summary>
        /// Overrides list, created on the first read of Overrides.
        /// </summary>
        private IMethodReferenceCollection haa;
        /// <summary>
        /// Parameter list, created on the first read of Parameters.
        /// </summary>
        private IParameterDeclarationCollection hab;
        /// <summary>
        /// Packed flags. Bits 0-2 (mask 7) hold Visibility. The single bits 0x10, 0x20, 0x40, 0x80,
        /// 0x100, 0x400, 0x800 and 0x1000 hold Static, Final, Virtual, HideBySignature, NewSlot,
        /// Abstract, SpecialName and RuntimeSpecialName, in that order. The field starts at 0, so
        /// every flag reads false and Visibility reads as value 0.
        /// </summary>
        private int hac;
        /// <summary>
        /// Backing field for HasThis, kept apart from the packed flags.
        /// </summary>
        private bool had;
        /// <summary>
        /// Backing field for ExplicitThis, independent of HasThis.
        /// </summary>
        private bool hae;
        /// <summary>
        /// Backing field for CallingConvention; changing it does not touch HasThis or ExplicitThis.
        /// </summary>
        private MethodCallingConvention haf;
        /// <summary>
        /// Generic argument list, created on the first read of GenericArguments.
        /// </summary>
        private ITypeCollection hag;
        /// <summary>
        /// Body is stored as object with no type check, so any value, including null, is kept as
        /// given.
        /// </summary>
        private object hah;
        /// <summary>
        /// Backing field for Token; no range is enforced.
        /// </summary>
        private int hai;

        public int Token
        {
            get
            {
                try
                {
                    return this.hai;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d44, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.hai = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d45, this, value);
                    throw;
                }
            }
        }

        public IMethodReference GenericMethod
        {
            get
            {
                try
                {
                    // Always returns null; no field backs this property.
                    return null;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d46, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Every assignment fails. The NotSupportedException is caught by the handler
                    // below, reported together with the rejected value, and rethrown.
                    throw new NotSupportedException(Resources2.StringTable.GetString(0xf281));
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d47, this, value);
                    throw;
                }
            }
        }

        public ITypeCollection GenericArguments
        {
            get
            {
                try
                {
                    // The list is created on first read and the same instance is returned
                    // afterwards, so items that callers add persist.
                    if (this.hag == null)
                    {
                        this.hag = new TypeCollection();
                    }
                    return this.hag;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d48, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// A declaration resolves to itself. This is the only member here without the
        /// report-and-rethrow wrapper.
        /// </summary>
        public IMethodDeclaration Resolve()
        {
            return this;
        }

        public IMethodReferenceCollection Overrides
        {
            get
            {
                try
                {
                    // Created on first read, like the other collections.
                    if (this.haa == null)
                    {
                        this.haa = new MethodReferenceCollection();
                    }
                    return this.haa;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d4a, this);
                    throw;
                }
            }
        }

        public object Body
        {
            get
            {
                try
                {
                    return this.hah;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d4b, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.hah = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d4c, this, value);
                    throw;
                }
            }
        }

        public IType DeclaringType
        {
            get
            {
                try
                {
                    return this.gzx;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d4d, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.gzx = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d4e, this, value);
                    throw;
                }
            }
        }

        public IMethodReturnType ReturnType
        {
            get
            {
                try
                {
                    return this.gzz;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d4f, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.gzz = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d50, this, value);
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
                    // Created on first read; callers add parameters to the returned list.
                    if (this.hab == null)
                    {
                        this.hab = new ParameterDeclarationCollection();
                    }
                    return this.hab;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d51, this);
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
                    return this.gzy;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d52, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.gzy = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d53, this, value);
                    throw;
                }
            }
        }

        public MethodCallingConvention CallingConvention
        {
            get
            {
                try
                {
                    return this.haf;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d54, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.haf = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d55, this, value);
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
                    return this.had;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d56, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.had = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d57, this, value);
                    throw;
                }
            }
        }

        public bool ExplicitThis
        {
            get
            {
                try
                {
                    return this.hae;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d58, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.hae = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d59, this, value);
                    throw;
                }
            }
        }

        public MethodVisibility Visibility
        {
            get
            {
                try
                {
                    // Only the low three bits are read, so the other flags never leak into the
                    // result. For example, hac = 0x46 (Virtual plus visibility 6) reads as 6.
                    return (MethodVisibility) (this.hac & 7);
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d5a, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Clears bits 0-2 and writes the low three bits of the new value, leaving all
                    // other flags alone, so a value of 9 is stored as 1. For example, hac 0x16 set
                    // to 1 gives (0x16 & ~7) | 1 = 0x11.
                    this.hac = (this.hac & ~7) | (((int) value) & 7);
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d5b, this, value);
                    throw;
                }
            }
        }

        public bool Static
        {
            get
            {
                try
                {
                    // Tests bit 0x10 alone; the other flags do not affect the result.
                    return ((this.hac & 0x10) != 0);
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d5c, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // The mask 0xffef clears only bit 0x10 within the low 16 bits, and the bit is
                    // set again if value is true. For example, hac 0x16 set to false gives 0x16 &
                    // 0xffef = 0x06, and setting 0x06 to true gives 0x16. The ushort cast also
                    // drops any bits above 0xffff, none of which the flags here use.
                    this.hac = (((ushort) this.hac) & 0xffef) | (value ? 0x10 : 0);
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d5d, this, value);
                    throw;
                }
            }
        }

        public bool Final
        {
            get
            {
                try
                {
                    return ((this.hac & 0x20) != 0);
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d5e, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Same pattern as Static: 0xffdf is 0xffff with only bit 0x20 cleared, and
                    // that bit is set again when value is true.
                    this.hac = (((ushort) this.hac) & 0xffdf) | (value ? 0x20 : 0);
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d5f, this, value);
                    throw;
                }
            }
        }

        public bool Virtual
        {
            get
            {
                try
                {
                    return ((this.hac & 0x40) != 0);
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d60, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Clears bit 0x40 with mask 0xffbf and sets it again when value is true; all
                    // other flag bits are kept.
                    this.hac = (((ushort) this.hac) & 0xffbf) | (value ? 0x40 : 0);
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d61, this, value);
                    throw;
                }
            }
        }

        public bool HideBySignature
        {
            get
            {
                try
                {
                    return ((this.hac & 0x80) != 0);
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d62, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Clears bit 0x80 with mask 0xff7f and sets it again when value is true.
                    this.hac = (((ushort) this.hac) & 0xff7f) | (value ? 0x80 : 0);
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d63, this, value);
                    throw;
                }
            }
        }

        public bool NewSlot
        {
            get
            {
                try
                {
                    return ((this.hac & 0x100) != 0);
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d64, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Clears bit 0x100 with mask 0xfeff and sets it again when value is true.
                    this.hac = (((ushort) this.hac) & 0xfeff) | (value ? 0x100 : 0);
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d65, this, value);
                    throw;
                }
            }
        }

        public bool Abstract
        {
            get
            {
                try
                {
                    // Bit 0x200 is skipped: no property here reads or writes it, and every setter
                    // keeps it unchanged, as it does bit 0x8.
                    return ((this.hac & 0x400) != 0);
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d66, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Clears bit 0x400 with mask 0xfbff and sets it again when value is true.
                    this.hac = (((ushort) this.hac) & 0xfbff) | (value ? 0x400 : 0);
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d67, this, value);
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
                    return ((this.hac & 0x800) != 0);
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d68, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Clears bit 0x800 with mask 0xf7ff and sets it again when value is true.
                    this.hac = (((ushort) this.hac) & 0xf7ff) | (value ? 0x800 : 0);
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d69, this, value);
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
                    return ((this.hac & 0x1000) != 0);
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d6a, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Clears bit 0x1000 with mask 0xefff and sets it again when value is true.
                    this.hac = (((ushort) this.hac) & 0xefff) | (value ? 0x1000 : 0);
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d6b, this, value);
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
                    // Created on first read; the same list is returned afterwards.
                    if (this.gzw == null)
                    {
                        this.gzw = new CustomAttributeCollection();
                    }
                    return this.gzw;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d6c, this);
                    throw;
                }
            }
        }

        public string Documentation
        {
            get
            {
                try
                {
                    return this.gzv;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d6d, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.gzv = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d6e, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Any IMethodReference, not only a declaration, may compare equal. The comparison is done
        /// by AssemblyUtilities.MethodReferenceEquals.
        /// </summary>
        public override bool Equals(object obj)
        {
            IMethodReference reference = null;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                reference = obj as IMethodReference;
                if (reference != null)
                {
                    // Two distinct objects are equal exactly when
                    // AssemblyUtilities.MethodReferenceEquals says so; null and objects that are
                    // not method references give false.
                    return AssemblyUtilities.MethodReferenceEquals(this, reference);
                }
                return false;
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1d6f, reference, this, obj);
                throw;
            }
        }

        public override int GetHashCode()
        {
            try
            {
                // Hashes by Name only, so methods that share a name share a hash, and a null Name
                // throws here.
                return this.Name.GetHashCode();
            }
            catch (Exception exception)
            {
                Diagnostics.ExceptionReporter.Report(exception, 0x1d70, this);
                throw;
            }
        }

        public override string ToString()
        {
            try
            {
                // The text comes entirely from AssemblyUtilities.GetMethodReferenceText.
                return AssemblyUtilities.GetMethodReferenceText(this);
            }
            catch (Exception exception)
            {
                Diagnostics.ExceptionReporter.Report(exception, 0x1d71, this);
                throw;
            }
        }

        public int CompareTo(object obj)
        {
            IMethodReference reference = null;
            try
            {
                // The same instance orders as 0 without calling the helper.
                if (obj == this)
                {
                    return 0;
                }
                reference = obj as IMethodReference;
                if (reference != null)
                {
                    // Ordering between distinct method references is decided entirely by
                    // AssemblyUtilities.CompareMethodReferences.
                    return AssemblyUtilities.CompareMethodReferences(this, reference);
                }
                // Null and objects that are not method references cannot be ordered. The
                // NotSupportedException is caught by the handler below, reported and rethrown.
                throw new NotSupportedException();
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1d72, reference, this, obj);
                throw;
            }
        }
    }
}
