/*
 * Models a continue statement, which has no data of its own. Every instance equals every other
 * IContinueStatement, all instances share one hash code, and ToString produces a fixed resource
 * string followed by a newline.
 */
using System;
using System.IO;

namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(842)]
    public sealed class ContinueStatement : Statement, IContinueStatement, IStatement, IHasIlOffset
    {
        public override bool Equals(object obj)
        {
            IContinueStatement statement = null;
            try
            {
                // Any object implementing IContinueStatement counts as equal, because there are no
                // parts to compare; null and objects of other types give false.
                return ((this == obj) || (((statement = obj as IContinueStatement) != null) || false));
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1d77, statement, this, obj);
                throw;
            }
        }

        public override int GetHashCode()
        {
            try
            {
                // A constant hash keeps GetHashCode consistent with Equals, which treats all
                // instances as equal.
                return 0;
            }
            catch (Exception exception)
            {
                Diagnostics.ExceptionReporter.Report(exception, 0x1d78, this);
                throw;
            }
        }

        public override string ToString()
        {
            StringWriter writer = null;
            string str = null;
            try
            {
                // The writer uses the current culture, which does not matter here because only a
                // resource string and a newline are written.
                writer = new StringWriter();
                writer.Write(Resources2.StringTable.GetString(0x7530));
                writer.WriteLine();
                str = writer.ToString();
            }
            catch (Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1d79, writer, str, this);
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
