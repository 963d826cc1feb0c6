/*
 * Represents an expression that names an event on a target expression, holding the two parts as
 * settable references. Equals and GetHashCode both combine Event and Target, and StartIlOffset
 * prefers the target's offset over the base Expression value. Every member reports any exception
 * through ExceptionReporter.Report and rethrows it unchanged.
 */
using System;
using Diagnostics;
using Reflector;
using Reflector.CodeModel;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
    [TypeId((short) 860)]
    public sealed class EventReferenceExpression : Expression, IEventReferenceExpression
    {
        private IExpression target;
        private IEventReference eventReference;

        public IExpression Target
        {
            get
            {
                try
                {
                    return target;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7762, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    if (target != value)
                    {
                        target = value;
                    }
                }
                catch (Exception e)
                {
                    ExceptionReporter.Report(e, 7763, this, value);
                    throw;
                }
            }
        }

        public IEventReference Event
        {
            get
            {
                try
                {
                    return eventReference;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7764, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    if (eventReference != value)
                    {
                        eventReference = value;
                    }
                }
                catch (Exception e)
                {
                    ExceptionReporter.Report(e, 7765, this, value);
                    throw;
                }
            }
        }

        public override bool Equals(object obj)
        {
        IEventReferenceExpression otherEvent = null;
        try
        {
            if (this == obj)
            {
                return true;
            }

            otherEvent = obj as IEventReferenceExpression;

            if (otherEvent != null)
            {
                // Event and Target must both be non-null on this instance, because each is
                // compared by calling its Equals; a null one throws NullReferenceException, which
                // the catch reports and rethrows.
                if (!this.Event.Equals(otherEvent.Event))
                {
                    return false;
                }

                if (this.Target.Equals(otherEvent.Target))
                {
                    return (true);
                }
                else
                {
                    return false;
                }
            }

            return false;
        }
        catch (Exception ex)
        {
            ExceptionReporter.Report(ex, 7766, otherEvent, this, obj);
            throw;
        }
    }

        public override int GetHashCode()
        {
            try
            {
                // Sums the two hash codes, matching Equals, which needs both Event and Target to
                // be equal; expressions equal under Equals therefore hash alike, provided the
                // parts' own Equals and GetHashCode agree.
                return (this.Event.GetHashCode() + this.Target.GetHashCode());
            }
            catch (Exception ex)
            {
                ExceptionReporter.Report(ex, 7767, this);
                throw;
            }
        }

        public override int StartIlOffset
        {
            get
            {
            int ilOffset = 0;
            try
            {
                // Offsets below zero are treated as unknown. A target at offset 12 gives 12, while
                // a null target or one reporting -1 falls back to base.StartIlOffset.
                if (this.Target != null)
                {
                    ilOffset = this.Target.StartIlOffset;

                    if (ilOffset >= 0)
                        return ilOffset;
                }

                return base.StartIlOffset;
            }
            catch (Exception ex)
            {
                // ilOffset is included so the report shows the target's offset read before the
                // failure, or 0 if the failure came first.
                ExceptionReporter.Report(ex, 7768, (object) ilOffset, this);
                throw;
            }
        }
    }

        /// <summary>
        /// Does no work; Target and Event start null and must be set before Equals or GetHashCode
        /// is used.
        /// </summary>
        public EventReferenceExpression()
        {
            try
            {
            }
            catch (Exception ex)
            {
                ExceptionReporter.Report(ex, 7769, this);
                throw;
            }
        }
}
}
