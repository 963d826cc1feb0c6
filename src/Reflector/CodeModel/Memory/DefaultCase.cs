/*
 * Models the default branch of a switch as a single body block. Equality and hashing both delegate
 * to the body, and ToString writes a fixed resource string, a newline and then the body's text.
 * The class does not derive from Statement and keeps no IL offset.
 */
using System;
using System.IO;

namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(846)]
    public sealed class DefaultCase : IDefaultCase, ISwitchCase
    {
        /// <summary>
        /// Backing field for Body; null until assigned. Equals, GetHashCode and ToString all need
        /// it to be set.
        /// </summary>
        private IBlockStatement han;

        public IBlockStatement Body
        {
            get
            {
                try
                {
                    return this.han;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d97, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.han = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d98, this, value);
                    throw;
                }
            }
        }

        public override bool Equals(object obj)
        {
            IDefaultCase case2 = null;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                case2 = obj as IDefaultCase;
                if (case2 == null)
                {
                    return false;
                }
                // Equals is called on this case's own body, so a null Body throws
                // NullReferenceException, which is reported and rethrown. The other case's body is
                // only passed as an argument.
                if (!this.Body.Equals(case2.Body))
                {
                    return false;
                }
                return true;
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1d99, case2, this, obj);
                throw;
            }
        }

        public override int GetHashCode()
        {
            try
            {
                // The hash comes from the body, matching Equals, which compares only the body.
                return this.Body.GetHashCode();
            }
            catch (Exception exception)
            {
                Diagnostics.ExceptionReporter.Report(exception, 0x1d9a, this);
                throw;
            }
        }

        public override string ToString()
        {
            StringWriter writer = null;
            string str = null;
            try
            {
                writer = new StringWriter();
                writer.Write(Resources2.StringTable.GetString(0xf2d3));
                writer.WriteLine();
                // The body's ToString is called explicitly, so a null body throws here instead of
                // writing nothing as TextWriter.Write(object) would.
                writer.Write(this.Body.ToString());
                str = writer.ToString();
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1d9b, writer, str, this);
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
