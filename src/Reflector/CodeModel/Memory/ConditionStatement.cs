/*
 * Holds an if/else node of the in-memory code model: a condition expression, a then-block and an
 * else-block, each set through a property and read back unchanged. Equals compares all three
 * parts, GetHashCode uses only the condition, and ToString renders the node as text, leaving out
 * the else part when it is empty. Every accessor and override wraps its body in a handler. The
 * handler passes any exception to Diagnostics.ExceptionReporter.Report, along with the object and,
 * for setters, the incoming value. It then rethrows the exception.
 */
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(839)]
    public sealed class ConditionStatement : Statement, IConditionStatement, IStatement, IHasIlOffset
    {
        /// <summary>
        /// Backing field for Condition; null until assigned.
        /// </summary>
        private IExpression gzs;
        /// <summary>
        /// Backing field for Then; null until assigned.
        /// </summary>
        private IBlockStatement gzt;
        /// <summary>
        /// Backing field for Else; null until assigned, and ToString treats null the same as an
        /// empty block.
        /// </summary>
        private IBlockStatement gzu;
        public IExpression Condition
        {
            get
            {
                try
                {
                    return this.gzs;
                }
                catch (System.Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d3a, this);
                    // A bare throw rethrows the same exception with its original stack trace, so
                    // callers see the failure exactly as they would without the report.
                    throw;
                }
            }
            set
            {
                try
                {
                    // With interface-typed operands != compares references, so the guarded write
                    // has the same effect as a plain assignment.
                    if (this.gzs != value)
                    {
                        this.gzs = value;
                    }
                }
                catch (System.Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d3b, this, value);
                    throw;
                }
            }
        }

        public IBlockStatement Then
        {
            get
            {
                try
                {
                    return this.gzt;
                }
                catch (System.Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d3c, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (this.gzt != value)
                    {
                        this.gzt = value;
                    }
                }
                catch (System.Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d3d, this, value);
                    throw;
                }
            }
        }

        public IBlockStatement Else
        {
            get
            {
                try
                {
                    return this.gzu;
                }
                catch (System.Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d3e, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (this.gzu != value)
                    {
                        this.gzu = value;
                    }
                }
                catch (System.Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d3f, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Equal when the other object is any IConditionStatement with equal condition, then-block
        /// and else-block. Each part is compared with object.Equals, so two null parts are equal
        /// and a null part is unequal to a non-null one.
        /// </summary>
        public override bool Equals(object obj)
        {
            IConditionStatement statement = null;
            try
            {
                if (this != obj)
                {
                    statement = obj as IConditionStatement;
                    if (statement == null)
                    {
                        return false;
                    }
                    if (!object.Equals(this.Condition, statement.Condition))
                    {
                        return false;
                    }
                    if (!object.Equals(this.Then, statement.Then))
                    {
                        return false;
                    }
                    if (!object.Equals(this.Else, statement.Else))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (System.Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1d40, statement, this, obj);
                throw;
            }
        }

        public override int GetHashCode()
        {
            try
            {
                // The hash comes from the condition only, which stays consistent with Equals
                // because equal statements have equal conditions. For example, two statements that
                // share a condition but have different then-blocks are unequal yet hash the same.
                // A null Condition makes this call throw, although Equals accepts null parts.
                return this.Condition.GetHashCode();
            }
            catch (System.Exception exception)
            {
                Diagnostics.ExceptionReporter.Report(exception, 0x1d41, this);
                throw;
            }
        }

        public override string ToString()
        {
            System.IO.StringWriter writer = null;
            string str = null;
            try
            {
                // Invariant culture keeps the text the same whatever the current culture is.
                writer = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
                writer.Write(Resources2.StringTable.GetString(0xf278));
                // TextWriter.Write(object) writes nothing for a null value, so an unset condition
                // or then-block does not throw here.
                writer.Write(this.Condition);
                writer.Write(Resources2.StringTable.GetString(0xc1f));
                writer.WriteLine();
                writer.Write(this.Then);
                // The else part is written only when it exists and holds at least one statement,
                // so an Else whose Statements.Count is 0 produces the same text as a null Else.
                if ((this.Else != null) && (this.Else.Statements.Count > 0))
                {
                    writer.Write(Resources2.StringTable.GetString(0x545e));
                    writer.WriteLine();
                    writer.Write(this.Else);
                }
                str = writer.ToString();
            }
            catch (System.Exception exception2)
            {
                Diagnostics.ExceptionReporter.Report(exception2, 0x1d42, writer, str, this);
                throw;
            }
            finally
            {
                // Disposal runs on both success and failure. str is assigned only after every
                // write succeeds, so the returned value is always the complete text.
                if (writer != null)
                {
                    writer.Dispose();
                }
            }
            return str;
        }
    }
}
