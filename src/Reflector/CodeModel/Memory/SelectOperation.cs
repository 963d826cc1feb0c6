/*
 * Models a select operation, one kind of IQueryOperation that a query body can carry. It wraps a
 * single expression that decides equality and hashing, and ToString puts a fixed string from
 * StringTable in front of that expression's text.
 */
using Reflector.CodeModel;
using System;
using Diagnostics;
using Resources2;
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(930)]
    public sealed class SelectOperation : ISelectOperation, IQueryOperation
    {
        private IExpression expression;
        public IExpression Expression
        {
            get
            {
                try
                {
                    return this.expression;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8629, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.expression = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8630, this, value);
                    throw;
                }
            }
        }
        public override int GetHashCode()
        {
            try
            {
                // A null Expression throws here, and the exception is reported and rethrown.
                return this.Expression.GetHashCode();
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8631, this);
                throw;
            }
        }
        public override bool Equals(object obj)
        {
            ISelectOperation selectOperation = default;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                selectOperation = (obj as ISelectOperation);
                if (selectOperation != null)
                {
                    // Only the expression is compared, so any two select operations over equal
                    // expressions are equal.
                    if (!this.Expression.Equals(selectOperation.Expression))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8632, selectOperation, this, obj);
                throw;
            }
        }
        public override string ToString()
        {
            try
            {
                // The prefix comes from StringTable and the expression's own text follows it
                // directly, with no separator added here.
                return StringTable.GetString(62704) + this.Expression.ToString();
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8633, this);
                throw;
            }
        }
        public SelectOperation()
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8634, this);
                throw;
            }
        }
    }
}
