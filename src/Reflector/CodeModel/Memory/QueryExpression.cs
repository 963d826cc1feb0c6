/*
 * Models a whole query expression as an opening from clause followed by a query body. Equality
 * needs both parts to be equal, the hash adds their hashes, and ToString writes the from clause, a
 * separator and the body. Its start IL offset is the smaller known value of its own offset and the
 * offset of the from clause's expression.
 */
using Reflector.CodeModel;
using System;
using Diagnostics;
using Resources2;
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(924)]
    public sealed class QueryExpression : Expression, IQueryExpression, IExpression, IHasIlOffset
    {
        private IFromClause from;
        private IQueryBody body;

        public IFromClause From
        {
            get
            {
                try
                {
                    return this.from;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8575, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.from = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8576, this, value);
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
                    ExceptionReporter.Report(ex, 8577, this);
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
                    ExceptionReporter.Report(ex, 8578, this, value);
                    throw;
                }
            }
        }
        public override int GetHashCode()
        {
            try
            {
                // A null From or Body throws here, and the exception is reported and rethrown.
                return this.From.GetHashCode() + this.Body.GetHashCode();
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8579, this);
                throw;
            }
        }
        public override bool Equals(object obj)
        {
            IQueryExpression queryExpression = default;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                queryExpression = (obj as IQueryExpression);
                if (queryExpression != null)
                {
                    // The from clause is compared before the body, so the body chain is walked
                    // only when the sources match.
                    if (!this.From.Equals(queryExpression.From))
                    {
                        return false;
                    }
                    if (!this.Body.Equals(queryExpression.Body))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8580, queryExpression, this, obj);
                throw;
            }
        }
        public override string ToString()
        {
            System.IO.StringWriter stringWriter = default;
            string result = default;
            try
            {
                stringWriter = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
                try
                {
                    // From and Body are read without null checks, so an incomplete query throws
                    // instead of printing partial text.
                    stringWriter.Write(this.From.ToString());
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
                ExceptionReporter.Report(ex, 8581, stringWriter, result, this);
                throw;
            }
        }

        public override int StartIlOffset
        {
            get
            {
                int num = default;
                int num2 = default;
                try
                {
                    num = base.StartIlOffset;
                    // Only the from clause's expression is consulted; offsets inside the body are
                    // ignored. Base -1 with from-expression 7 gives 7, base 3 with 7 gives 3, and
                    // base 3 with -1 keeps 3. A null from or from.Expression throws.
                    num2 = this.from.Expression.StartIlOffset;
                    if (num < 0 || (num2 >= 0 && num2 < num))
                    {
                        num = num2;
                    }
                    return num;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8582, (object)num, (object)num2, this);
                    throw;
                }
            }
        }

        public QueryExpression()
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8583, this);
                throw;
            }
        }
    }
}
