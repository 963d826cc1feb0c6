/*
 * Models invoking a delegate through a target expression with a list of argument expressions, plus
 * a separately stored IL offset. The class does not derive from Expression. StartIlOffset is
 * computed from the children as the smallest non-negative start offset among the target and the
 * arguments. Equals compares the target and then the arguments pairwise in order, and GetHashCode
 * uses only the target.
 */
using System;

namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(849)]
    public sealed class DelegateInvokeExpression : IDelegateInvokeExpression, IExpression, IHasIlOffset
    {
        /// <summary>
        /// Starts at -1 and is read and written only through IlOffset; StartIlOffset does not
        /// consult it.
        /// </summary>
        private int hat = -1;
        /// <summary>
        /// Backing field for Target. Equals, GetHashCode and StartIlOffset all need it to be
        /// non-null.
        /// </summary>
        private IExpression har;
        /// <summary>
        /// Backing list for Arguments, created empty on the first read of the property.
        /// </summary>
        private IExpressionCollection has;

        public override bool Equals(object obj)
        {
            IDelegateInvokeExpression expression = null;
            int num = 0;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                expression = obj as IDelegateInvokeExpression;
                if (expression == null)
                {
                    return false;
                }
                // This expression's Target must be non-null; the other expression's target is only
                // passed as an argument.
                if (!this.Target.Equals(expression.Target))
                {
                    return false;
                }
                // Counts are checked before the loop so the index never runs past the other list.
                // Order matters, so arguments (a, b) and (b, a) are unequal.
                if (this.Arguments.Count != expression.Arguments.Count)
                {
                    return false;
                }
                for (num = 0; num < this.Arguments.Count; num++)
                {
                    if (!this.Arguments[num].Equals(expression.Arguments[num]))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1db2, expression, num, this, obj);
                throw;
            }
        }

        public override int GetHashCode()
        {
            try
            {
                // The hash comes from Target only, which is consistent with Equals because Equals
                // also requires equal targets.
                return this.Target.GetHashCode();
            }
            catch (Exception exception)
            {
                Diagnostics.ExceptionReporter.Report(exception, 0x1db3, this);
                throw;
            }
        }

        public IExpression Target
        {
            get
            {
                try
                {
                    return this.har;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1dac, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.har = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1dad, this, value);
                    throw;
                }
            }
        }

        public IExpressionCollection Arguments
        {
            get
            {
                try
                {
                    if (this.has == null)
                    {
                        this.has = new ExpressionCollection();
                    }
                    return this.has;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1db1, this);
                    throw;
                }
            }
        }

        public int IlOffset
        {
            get
            {
                try
                {
                    return this.hat;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1dae, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.hat = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1daf, this, value);
                    throw;
                }
            }
        }

        public int StartIlOffset
        {
            get
            {
                int startIlOffset = 0;
                IExpression expression = null;
                int num2 = 0;
                System.Collections.IEnumerator enumerator = null;
                IDisposable disposable = null;
                try
                {
                    // The target's offset seeds the minimum even when it is negative; a null
                    // target throws here.
                    startIlOffset = this.har.StartIlOffset;
                    // This reads the Arguments property, so a list that was never read is created
                    // empty first.
                    enumerator = this.Arguments.GetEnumerator();
                    try
                    {
                        while (enumerator.MoveNext())
                        {
                            expression = (IExpression) enumerator.Current;
                            num2 = expression.StartIlOffset;
                            // Negative child offsets are skipped. A negative running value is
                            // replaced by the first non-negative one, and after that only smaller
                            // values win. For example, with target -1 and arguments 8 then 5, 8
                            // replaces -1 and then 5 replaces 8, giving 5. If every offset is
                            // negative, the target's own value is returned.
                            if (num2 >= 0)
                            {
                                if ((startIlOffset < 0) || (num2 < startIlOffset))
                                {
                                    startIlOffset = num2;
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The enumerator is disposed when it implements IDisposable, on both
                        // normal exit and exceptions, just as foreach does for a non-generic
                        // enumerator.
                        disposable = enumerator as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    return startIlOffset;
                }
                catch (Exception exception2)
                {
                    Diagnostics.ExceptionReporter.Report(exception2, 0x1db0, startIlOffset, expression, num2, enumerator, disposable, this);
                    throw;
                }
            }
        }
    }
}
