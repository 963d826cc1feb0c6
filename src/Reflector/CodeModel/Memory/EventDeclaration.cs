/*
 * Holds an in-memory description of an event: its name, declaring type, event type, add, remove
 * and invoke method references, custom attributes, documentation text and two boolean flags packed
 * into one ushort. The object also acts as its own reference: Resolve returns itself, and Equals
 * and CompareTo accept any IEventReference and hand the real comparison to AssemblyUtilities.
 * Every accessor and override wraps its body in try/catch. The catch passes the exception to
 * ExceptionReporter.Report with an integer code plus the instance and argument, then rethrows with
 * throw; so callers still see the original exception and stack trace. Properties are plain storage
 * with no validation.
 */
using System;
using Diagnostics;
using Internal;
using App.Metadata;
using Reflector;
using Reflector.CodeModel;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
    [TypeId((short) 858)]
    public sealed class EventDeclaration : IEventDeclaration
    {
        /// <summary>
        /// Stays null until Attributes is first read, which creates the collection on demand.
        /// </summary>
        private ICustomAttributeCollection attributes;
        private IType declaringType;
        private string name;
        private ITypeReference eventType;
        /// <summary>
        /// Bit set shared by SpecialName (mask 0x200) and RuntimeSpecialName (mask 0x400); no other
        /// bits are read or written here, and it starts at 0, so both flags read false on a new
        /// instance.
        /// </summary>
        private ushort flags;
        private IMethodReference addMethod;
        private IMethodReference removeMethod;
        private IMethodReference invokeMethod;
        private string documentation;
        private IEventReference genericEvent;

        public IEventReference GenericEvent
        {
            get
            {
                try
                {
                    return genericEvent;
                }
                catch (Exception ex)
                {
                    // Getters report the failure with the instance only, while setters also pass
                    // the incoming value so the report shows what was being assigned.
                    ExceptionReporter.Report(ex, 7718, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    genericEvent = value;
                }
                catch (Exception e)
                {
                    ExceptionReporter.Report(e, 7719, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// A declaration is already resolved, so it returns itself; callers holding this object
        /// through IEventReference get the same instance back.
        /// </summary>
        public IEventDeclaration Resolve()
        {
            return (this);
        }

        public IType DeclaringType
        {
            get
            {
                try
                {
                    return declaringType;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7721, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    declaringType = value;
                }
                catch (Exception e)
                {
                    ExceptionReporter.Report(e, 7722, this, value);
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
                    return name;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7723, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    name = value;
                }
                catch (Exception e)
                {
                    ExceptionReporter.Report(e, 7724, this, value);
                    throw;
                }
            }
        }

        public ITypeReference EventType
        {
            get
            {
                try
                {
                    return eventType;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7725, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    eventType = value;
                }
                catch (Exception e)
                {
                    ExceptionReporter.Report(e, 7726, this, value);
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
                    // Reads only bit 0x200 of flags; other set bits do not affect the result.
                    return ((flags & 0x200) != 0);
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7727, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    // Clears bit 0x200 and sets it again only when value is true, leaving the
                    // other bits intact. For example, flags 0x0400 with value true becomes 0x0600,
                    // and 0x0600 with value false becomes 0x0400. The cast back to ushort is
                    // needed because the bitwise operators produce an int.
                    flags = (ushort) (flags & ~0x200 | (value ? 0x200 : 0));
                }
                catch (Exception x)
                {
                    ExceptionReporter.Report(x, 7728, this, (object) value);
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
                    return ((flags & 0x400) != 0);
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7729, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    // Same clear-then-set pattern on bit 0x400; for example, flags 0x0200 with
                    // value true becomes 0x0600.
                    flags = (ushort) (flags & ~0x400 | (value ? 0x400 : 0));
                }
                catch (Exception x)
                {
                    ExceptionReporter.Report(x, 7730, this, (object) value);
                    throw;
                }
            }
        }

        public IMethodReference AddMethod
        {
            get
            {
                try
                {
                    return addMethod;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7731, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    addMethod = value;
                }
                catch (Exception e)
                {
                    ExceptionReporter.Report(e, 7732, this, value);
                    throw;
                }
            }
        }

        public IMethodReference InvokeMethod
        {
            get
            {
                try
                {
                    return invokeMethod;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7733, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    invokeMethod = value;
                }
                catch (Exception e)
                {
                    ExceptionReporter.Report(e, 7734, this, value);
                    throw;
                }
            }
        }

        public IMethodReference RemoveMethod
        {
            get
            {
                try
                {
                    return removeMethod;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7735, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    removeMethod = value;
                }
                catch (Exception e)
                {
                    ExceptionReporter.Report(e, 7736, this, value);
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
                    // Created on first read and kept afterwards, so repeated reads return the same
                    // collection and additions made through it persist; with no setter, the
                    // collection can never be replaced or reset to null.
                    if (attributes == null)
                    {
                        attributes = new CustomAttributeCollection();
                    }

                    return attributes;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7737, this);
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
                    return documentation;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7738, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    documentation = value;
                }
                catch (Exception e)
                {
                    ExceptionReporter.Report(e, 7739, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reference identity short-circuits. Any other IEventReference is compared by
        /// AssemblyUtilities.EventEquals, and non-event objects are simply unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
        IEventReference otherEvent = null;
        try
        {
            if (this == obj)
            {
                return true;
            }

            otherEvent = obj as IEventReference;

            if (otherEvent != null)
            {
                // Because any IEventReference is accepted, a declaration can compare equal to an
                // object of another class. GetHashCode uses only Name, so hash-based lookups stay
                // consistent only while EventEquals treats events with different names as unequal.
                return (AssemblyUtilities.EventEquals(this, otherEvent));
            }

            return false;
        }
        catch (Exception ex)
        {
            // otherEvent is passed so the report shows whether the cast had already succeeded when
            // the failure occurred.
            ExceptionReporter.Report(ex, 7740, otherEvent, this, obj);
            throw;
        }
    }

        public override int GetHashCode()
        {
            try
            {
                // Hashes only Name; a null Name throws NullReferenceException here, which is
                // reported and rethrown.
                return (this.Name.GetHashCode());
            }
            catch (Exception ex)
            {
                ExceptionReporter.Report(ex, 7741, this);
                throw;
            }
        }

        public override string ToString()
        {
            try
            {
                // Returns the bare name, which is null if Name was never set.
                return (this.Name);
            }
            catch (Exception ex)
            {
                ExceptionReporter.Report(ex, 7742, this);
                throw;
            }
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
        IEventReference otherEvent = null;
        try
        {
            // The same instance compares as 0 without calling CompareEvents.
            if (this == obj)
            {
                return (0);
            }

            otherEvent = obj as IEventReference;

            if (otherEvent != null)
            {
                return (AssemblyUtilities.CompareEvents(this, otherEvent));
            }

            // Objects that are not IEventReference, null included, cannot be ordered; the
            // NotSupportedException is thrown inside the try, so the catch below reports it before
            // it propagates.
            throw new NotSupportedException();
        }
        catch (Exception ex)
        {
            ExceptionReporter.Report(ex, 7743, otherEvent, this, obj);
            throw;
        }
    }

        #endregion

        /// <summary>
        /// Does no work; all fields keep their defaults (null references, flags 0), so both flag
        /// properties read false and every reference property reads null until assigned.
        /// </summary>
        public EventDeclaration()
        {
            try
            {
            }
            catch (Exception ex)
            {
                ExceptionReporter.Report(ex, 7744, this);
                throw;
            }
        }
    }
}
