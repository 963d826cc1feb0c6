/*
 * Models a debugger-break statement whose only state is an IL offset. It does not derive from
 * Statement, so it stores the offset itself: IlOffset reads and writes it, and StartIlOffset
 * reports the same value. Every IDebugBreakStatement compares equal regardless of offset, all
 * instances share a constant hash, and ToString yields a fixed resource string and a newline.
 */
using System;
using System.IO;

namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(845)]
    public sealed class DebugBreakStatement : IDebugBreakStatement, IStatement, IHasIlOffset
    {
        /// <summary>
        /// Starts at -1 until IlOffset is set. The StartIlOffset code elsewhere in this document
        /// accepts only values of 0 or more, so -1 reads there as no offset.
        /// </summary>
        private int ham = -1;

        public override bool Equals(object obj)
        {
            IDebugBreakStatement statement = null;
            try
            {
                // The offset is not compared, so breaks at offsets 4 and 20 are equal.
                return ((this == obj) || (((statement = obj as IDebugBreakStatement) != null) || false));
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1d90, statement, this, obj);
                throw;
            }
        }

        public int IlOffset
        {
            get
            {
                try
                {
                    return this.ham;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d91, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // There is no range check: any value, including other negative numbers, is
                    // stored as given.
                    this.ham = value;
                }
                catch (Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d92, this, value);
                    throw;
                }
            }
        }

        public int StartIlOffset
        {
            get
            {
                try
                {
                    // Reads the same field as IlOffset, so the two properties always agree.
                    return this.ham;
                }
                catch (Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d93, this);
                    throw;
                }
            }
        }

        public override int GetHashCode()
        {
            try
            {
                // The constant hash matches Equals, which ignores the offset and treats all
                // instances alike.
                return 0;
            }
            catch (Exception exception)
            {
                Diagnostics.ExceptionReporter.Report(exception, 0x1d94, this);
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
                writer.Write(Resources2.StringTable.GetString(0xf2ca));
                writer.WriteLine();
                str = writer.ToString();
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1d95, writer, str, this);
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
