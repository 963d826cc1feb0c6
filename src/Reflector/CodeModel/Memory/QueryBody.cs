/*
 * Models the body of a query: an ordered list of clauses, an operation and an optional
 * continuation. Equality checks the operation first, then the clauses pairwise in order, then the
 * continuation, where two missing continuations count as equal. ToString writes each clause
 * followed by a separator, then the operation, then a separator and the continuation if there is
 * one. A continuation holds its own body, so printing or comparing a body with QueryContinuation
 * walks the whole chain of continuations.
 */
using Reflector.CodeModel;
using System;
using System.Globalization;
using System.IO;
using Diagnostics;
using Resources2;
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(921)]
    public sealed class QueryBody : IQueryBody
    {
        private IQueryClauseCollection clauses;
        private IQueryOperation operation;
        private IQueryContinuation continuation;
        public IQueryClauseCollection Clauses
        {
            get
            {
                try
                {
                    if (this.clauses == null)
                    {
                        // Created on first read and shared afterwards; there is no setter, so
                        // clauses are added to this collection in place.
                        this.clauses = new QueryClauseCollection();
                    }
                    return this.clauses;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8541, this);
                    throw;
                }
            }
        }
        public IQueryOperation Operation
        {
            get
            {
                try
                {
                    return this.operation;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8542, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.operation = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8543, this, value);
                    throw;
                }
            }
        }
        public IQueryContinuation Continuation
        {
            get
            {
                try
                {
                    return this.continuation;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8544, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.continuation = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8545, this, value);
                    throw;
                }
            }
        }
        public override int GetHashCode()
        {
            try
            {
                // Only the operation feeds the hash, so a null Operation throws here; the
                // exception is reported and rethrown.
                return this.Operation.GetHashCode();
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8546, this);
                throw;
            }
        }
        public override bool Equals(object obj)
        {
            IQueryBody queryBody = default;
            int num = default;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                queryBody = (obj as IQueryBody);
                if (queryBody != null)
                {
                    // The operation is compared before the clauses, so bodies with different
                    // operations fail fast without walking the clause lists.
                    if (!this.Operation.Equals(queryBody.Operation))
                    {
                        return false;
                    }
                    if (((System.Collections.ICollection)this.Clauses).Count != ((System.Collections.ICollection)queryBody.Clauses).Count)
                    {
                        return false;
                    }
                    num = 0;
                    while (num < ((System.Collections.ICollection)this.Clauses).Count)
                    {
                        // Clause order matters: the same clauses in a different order are not
                        // equal.
                        if (!this.Clauses[num].Equals(queryBody.Clauses[num]))
                        {
                            return false;
                        }
                        num++;
                    }
                    // Unequal exactly when one side has a continuation and the other does not.
                    // When both are null the check falls through, and the result is true.
                    if ((this.Continuation == null) != (queryBody.Continuation == null))
                    {
                        return false;
                    }
                    // Reached with both continuations either null or non-null, so the Equals call
                    // is made only when this side has one.
                    if (this.Continuation != null && !this.Continuation.Equals(queryBody.Continuation))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8547, queryBody, (object)num, this, obj);
                throw;
            }
        }
        public override string ToString()
        {
            StringWriter stringWriter = default;
            int num = default;
            string result = default;
            try
            {
                stringWriter = new StringWriter(CultureInfo.InvariantCulture);
                try
                {
                    num = 0;
                    while (num < ((System.Collections.ICollection)this.Clauses).Count)
                    {
                        // Every clause, including the last, is followed by a separator. Clauses c1
                        // and c2 with operation op give c1, sep, c2, sep, op.
                        stringWriter.Write(this.Clauses[num].ToString());
                        stringWriter.Write(StringTable.GetString(186));
                        num++;
                    }
                    stringWriter.Write(this.Operation.ToString());
                    // The separator and continuation are appended only when a continuation exists,
                    // so a body without one ends with the operation text.
                    if (this.Continuation != null)
                    {
                        stringWriter.Write(StringTable.GetString(186));
                        stringWriter.Write(this.Continuation.ToString());
                    }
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
                ExceptionReporter.Report(ex, 8548, stringWriter, (object)num, result, this);
                throw;
            }
        }

        public QueryBody()
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8549, this);
                throw;
            }
        }
    }
}
