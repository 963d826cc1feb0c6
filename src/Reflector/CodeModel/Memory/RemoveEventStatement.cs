/*
 * Models a statement that detaches a listener expression from an event reference. Equality
 * compares the event and then the listener, and the hash adds their hashes. The start IL offset
 * comes from the listener when that is known, and from the statement's own offset otherwise.
 */
using Reflector.CodeModel;
using Diagnostics;
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(927)]
    public sealed class RemoveEventStatement : Statement, IRemoveEventStatement, IStatement, IHasIlOffset
    {
        private IEventReferenceExpression eventRef;
        private IExpression listener;

        public IEventReferenceExpression Event
        {
            get
            {
                try
                {
                    return this.eventRef;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8595, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.eventRef = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8596, this, value);
                    throw;
                }
            }
        }
        public IExpression Listener
        {
            get
            {
                try
                {
                    return this.listener;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8597, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.listener = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8598, this, value);
                    throw;
                }
            }
        }
        public override bool Equals(object obj)
        {
            IRemoveEventStatement removeEventStatement = default;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                removeEventStatement = (obj as IRemoveEventStatement);
                if (removeEventStatement != null)
                {
                    // The event is compared first. A null Event or Listener on this side throws,
                    // and the exception is reported and rethrown.
                    if (!this.Event.Equals(removeEventStatement.Event))
                    {
                        return false;
                    }
                    if (!this.Listener.Equals(removeEventStatement.Listener))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8599, removeEventStatement, this, obj);
                throw;
            }
        }
        public override int GetHashCode()
        {
            try
            {
                // Both parts must be non-null, or this throws.
                return this.Event.GetHashCode() + this.Listener.GetHashCode();
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8600, this);
                throw;
            }
        }

        public override int StartIlOffset
        {
            get
            {
                int num = default;
                try
                {
                    // The event expression is never consulted, and no minimum is taken. A listener
                    // offset of 20 returns 20 even if the base offset is 8, while a listener
                    // offset of -1 falls back to base. A null listener throws.
                    num = this.listener.StartIlOffset;
                    if (num >= 0)
                    {
                        return num;
                    }
                    return base.StartIlOffset;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8601, (object)num, this);
                    throw;
                }
            }
        }

        public RemoveEventStatement()
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8602, this);
                throw;
            }
        }
    }
}
