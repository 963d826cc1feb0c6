/*
 * Models a do/while loop as a body block and a condition expression, both plain settable
 * properties. Equals requires equal conditions and equal bodies, GetHashCode adds the two parts'
 * hashes, and ToString writes the body before the condition, surrounded by resource strings. Those
 * three members call methods on both parts, so both must be set before they are used.
 */
using System;
using System.IO;

namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(850)]
    public sealed class DoStatement : Statement, IDoStatement, IStatement, IHasIlOffset
    {
        /// <summary>
        /// Backing field for Condition; null until assigned.
        /// </summary>
        private IExpression hau;
        /// <summary>
        /// Backing field for Body; null until assigned.
        /// </summary>
        private IBlockStatement hav;

        public IExpression Condition
        {
            get
            {
                try
                {
                    return this.hau;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1db5, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.hau = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1db6, this, value);
                    throw;
                }
            }
        }

        public IBlockStatement Body
        {
            get
            {
                try
                {
                    return this.hav;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1db7, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.hav = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1db8, this, value);
                    throw;
                }
            }
        }

        public override bool Equals(object obj)
        {
            IDoStatement statement = null;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                statement = obj as IDoStatement;
                if (statement == null)
                {
                    return false;
                }
                // Condition is checked before Body, so a mismatched condition returns false
                // without comparing the bodies. Both of this statement's parts must be non-null.
                if (!this.Condition.Equals(statement.Condition))
                {
                    return false;
                }
                if (!this.Body.Equals(statement.Body))
                {
                    return false;
                }
                return true;
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1db9, statement, this, obj);
                throw;
            }
        }

        public override int GetHashCode()
        {
            try
            {
                // Both parts feed the hash, which keeps it consistent with Equals, since Equals
                // requires both to match. A null part throws NullReferenceException, which is
                // reported and rethrown.
                return (this.Condition.GetHashCode() + this.Body.GetHashCode());
            }
            catch (Exception exception)
            {
                Diagnostics.ExceptionReporter.Report(exception, 0x1dba, this);
                throw;
            }
        }

        public override string ToString()
        {
            StringWriter writer = null;
            string str = null;
            try
            {
                // Invariant culture keeps the text the same whatever the current culture is.
                writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
                writer.Write(Resources2.StringTable.GetString(0x744e));
                writer.WriteLine();
                // The body is written before the condition, and both are written through explicit
                // ToString calls, so neither may be null here.
                writer.Write(this.Body.ToString());
                writer.Write(Resources2.StringTable.GetString(0x74ce));
                writer.Write(Resources2.StringTable.GetString(0xba));
                writer.Write(Resources2.StringTable.GetString(0x52d1));
                writer.Write(this.Condition.ToString());
                writer.Write(Resources2.StringTable.GetString(0x6f25));
                // The text ends with a newline, as the output of ContinueStatement and
                // DebugBreakStatement also does.
                writer.WriteLine();
                str = writer.ToString();
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1dbb, writer, str, this);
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
