/*
 * Models creating a delegate from a delegate type, a target expression and a method reference,
 * each held in a plain settable property. StartIlOffset prefers the target's start offset and
 * falls back to the inherited Expression value. Equals compares all three parts and GetHashCode
 * uses only the delegate type. ToString joins resource strings with the type text, the target text
 * and the method's name. Equals, GetHashCode and ToString call members on the parts directly, so
 * every part they use must be set.
 */
using System;
using System.IO;

namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(848)]
    public sealed class DelegateCreateExpression : Expression, IDelegateCreateExpression, IExpression, IHasIlOffset
    {
        /// <summary>
        /// Backing field for DelegateType; null until assigned.
        /// </summary>
        private ITypeReference hao;
        /// <summary>
        /// Backing field for Target. StartIlOffset reads this field directly and tolerates null.
        /// </summary>
        private IExpression hap;
        /// <summary>
        /// Backing field for Method; ToString reads only its Name.
        /// </summary>
        private IMethodReference haq;

        public ITypeReference DelegateType
        {
            get
            {
                try
                {
                    return this.hao;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1da1, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.hao = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1da2, this, value);
                    throw;
                }
            }
        }

        public IExpression Target
        {
            get
            {
                try
                {
                    return this.hap;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1da3, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.hap = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1da4, this, value);
                    throw;
                }
            }
        }

        public IMethodReference Method
        {
            get
            {
                try
                {
                    return this.haq;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1da5, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.haq = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1da6, this, value);
                    throw;
                }
            }
        }

        public override int StartIlOffset
        {
            get
            {
                int startIlOffset = 0;
                try
                {
                    // A null target, or one whose start offset is negative, falls through to
                    // base.StartIlOffset. For example, a target starting at 12 gives 12, while a
                    // target reporting -1 gives whatever Expression.StartIlOffset returns.
                    if (this.hap != null)
                    {
                        startIlOffset = this.hap.StartIlOffset;
                        if (startIlOffset >= 0)
                        {
                            return startIlOffset;
                        }
                    }
                    return base.StartIlOffset;
                }
                catch (Exception exception2)
                {
                    Diagnostics.ExceptionReporter.Report(exception2, 0x1daa, startIlOffset, this);
                    throw;
                }
            }
        }

        public override bool Equals(object obj)
        {
            IDelegateCreateExpression expression = null;
            try
            {
                if (this != obj)
                {
                    expression = obj as IDelegateCreateExpression;
                    if (expression == null)
                    {
                        return false;
                    }
                    // Each part is compared by calling Equals on this expression's own part, so
                    // this expression's DelegateType, Target and Method must be non-null. The
                    // checks stop at the first mismatch, and later parts are not touched then.
                    if (!this.DelegateType.Equals(expression.DelegateType))
                    {
                        return false;
                    }
                    if (!this.Target.Equals(expression.Target))
                    {
                        return false;
                    }
                    if (!this.Method.Equals(expression.Method))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1da7, expression, this, obj);
                throw;
            }
        }

        public override int GetHashCode()
        {
            try
            {
                // The hash comes from DelegateType alone, which is consistent with Equals because
                // equal expressions have equal delegate types; a null DelegateType throws here.
                return this.DelegateType.GetHashCode();
            }
            catch (Exception exception)
            {
                Diagnostics.ExceptionReporter.Report(exception, 0x1da8, this);
                throw;
            }
        }

        public override string ToString()
        {
            StringWriter writer = null;
            string str = null;
            try
            {
                // Invariant culture keeps the output independent of the current culture.
                writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
                writer.Write(Resources2.StringTable.GetString(0x7282));
                writer.Write(Resources2.StringTable.GetString(0xba));
                // ToString is called directly on DelegateType and Target, so a null part throws
                // NullReferenceException, which is reported and rethrown, instead of writing
                // nothing.
                writer.Write(this.DelegateType.ToString());
                writer.Write(Resources2.StringTable.GetString(0x52d1));
                writer.Write(this.Target.ToString());
                writer.Write(Resources2.StringTable.GetString(0x5640));
                // Only the method's Name is written, so methods that differ only in their
                // parameters produce identical text.
                writer.Write(this.Method.Name);
                writer.Write(Resources2.StringTable.GetString(0xc1f));
                str = writer.ToString();
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1da9, writer, str, this);
                throw;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Dispose();
                }
            }
            return str;
        }
    }
}
