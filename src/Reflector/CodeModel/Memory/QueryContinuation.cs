/*
 * Models a query continuation: a declared variable and the query body that continues from it.
 * Equality needs both the variable and the body to be equal, and the hash adds their two hashes.
 * ToString writes a fixed leading string, the variable and the body, separated by the same
 * separator string. The body can itself hold a continuation, as QueryBody does, so comparing or
 * printing one continuation walks the rest of the chain.
 */
using Reflector.CodeModel;
using System;
using System.Globalization;
using System.IO;
using Diagnostics;
using Resources2;
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(923)]
    public sealed class QueryContinuation : IQueryContinuation
    {
        private IVariableDeclaration variable;
        private IQueryBody body;
        public IVariableDeclaration Variable
        {
            get
            {
                try
                {
                    return this.variable;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8567, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.variable = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8568, this, value);
                    throw;
                }
            }
        }
        public IQueryBody Body
        {
            get
            {
                try
                {
                    return this.body;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8569, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.body = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8570, this, value);
                    throw;
                }
            }
        }
        public override int GetHashCode()
        {
            try
            {
                // Both parts must be set; a null Variable or Body throws, and the exception is
                // reported and rethrown.
                return this.Variable.GetHashCode() + this.Body.GetHashCode();
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8571, this);
                throw;
            }
        }
        public override bool Equals(object obj)
        {
            IQueryContinuation queryContinuation = default;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                queryContinuation = (obj as IQueryContinuation);
                if (queryContinuation != null)
                {
                    // The variable is compared first, so the body, which may be a long chain, is
                    // compared only when the variables match.
                    if (!this.Variable.Equals(queryContinuation.Variable))
                    {
                        return false;
                    }
                    if (!this.Body.Equals(queryContinuation.Body))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8572, queryContinuation, this, obj);
                throw;
            }
        }
        public override string ToString()
        {
            StringWriter stringWriter = default;
            string result = default;
            try
            {
                stringWriter = new StringWriter(CultureInfo.InvariantCulture);
                try
                {
                    // The leading string and the separator come from StringTable, and the same
                    // separator also sits between the variable and the body.
                    stringWriter.Write(StringTable.GetString(29464));
                    stringWriter.Write(StringTable.GetString(186));
                    stringWriter.Write(this.Variable.ToString());
                    stringWriter.Write(StringTable.GetString(186));
                    stringWriter.Write(this.Body.ToString());
                    result = stringWriter.ToString();
                }
                finally
                {
                    if (stringWriter != null)
                    {
                        stringWriter.Dispose();
                    }
                }
                return result;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8573, stringWriter, result, this);
                throw;
            }
        }

        public QueryContinuation()
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8574, this);
                throw;
            }
        }
    }
}
