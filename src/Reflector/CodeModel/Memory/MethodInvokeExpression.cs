/*
 * Represents a call as a target expression plus an ordered argument list, and gives it value
 * equality, a text form and a start offset built from its parts. Equals and ToString walk Method
 * and then Arguments in order, while GetHashCode uses Method alone, so equal calls always hash
 * alike. StartIlOffset keeps the smallest non-negative offset among the base value, Method and
 * each argument. Every member wraps its body in a try block that passes the exception, a numeric
 * id and the live locals to ExceptionReporter.Report and then rethrows it unchanged.
 */
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Diagnostics;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
    [TypeId(897)]
    public sealed class MethodInvokeExpression : Expression, IMethodInvokeExpression
    {
        /// <summary>
        /// The expression being invoked. StartIlOffset reads this field with no null check, so it
        /// must be set before that property is read.
        /// </summary>
        private IExpression method;

        public IExpression Method
        {
            get
            {
                try
                {
                    return this.method;
                } catch (Exception exP_8237)
                {
                    ExceptionReporter.Report(exP_8237, 8237, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (this.method != value)
                        this.method = value;
                } catch (Exception exP_8238)
                {
                    ExceptionReporter.Report(exP_8238, 8238, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Stays null until Arguments is first read, so a call whose arguments were never touched
        /// has no collection at all.
        /// </summary>
        private IExpressionCollection arguments;

        public IExpressionCollection Arguments
        {
            get
            {
                try
                {
                    // Creates an empty ExpressionCollection on first read so callers can add
                    // arguments straight away; the stored instance is returned, so changes made
                    // through it change this call.
                    if (this.arguments == null)
                        this.arguments = new ExpressionCollection();
                    return this.arguments;
                } catch (Exception exP_8239)
                {
                    ExceptionReporter.Report(exP_8239, 8239, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// Matches any IMethodInvokeExpression, not only this class: Method must be equal and the
        /// arguments must match one by one in the same order, so f(a, b) and f(b, a) differ. A null
        /// Method on this side makes the first check throw, which is reported and rethrown.
        /// </summary>
        public override bool Equals(object obj)
        {
            IMethodInvokeExpression expression = null;
            int index = default(int);

            try
            {
                if (this == obj)
                    return true;
                expression = obj as IMethodInvokeExpression;
                if (expression != null)
                {
                    if (!this.Method.Equals(expression.Method))
                        return false;
                    // Counts are checked first so the indexed loop never reads past the end of the
                    // other list.
                    if (this.Arguments.Count != expression.Arguments.Count)
                        return false;
                    for (index = 0; index < this.Arguments.Count; index++)
                    {
                        if (!this.Arguments[index].Equals(expression.Arguments[index]))
                            return false;
                    }
                    return true;
                }
                return false;
            } catch (Exception exP_8240)
            {
                ExceptionReporter.Report(exP_8240, 8240, expression, index, this, obj);
                throw;
            }
        }

        /// <summary>
        /// Hashes Method alone. Equal calls have equal Method values, so this agrees with Equals,
        /// while calls that differ only in their arguments share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            try
            {
                return Method.GetHashCode();
            } catch (Exception exP_8241)
            {
                ExceptionReporter.Report(exP_8241, 8241, this);
                throw;
            }
        }

        /// <summary>
        /// Writes Method and then a parenthesised, comma-separated argument list. For example, a
        /// method printing as f with arguments x and 1 gives "f(x, 1)", and with no arguments gives
        /// "f()".
        /// </summary>
        public override string ToString()
        {
            StringWriter writer = default(StringWriter);
            int i = default(int);
            string result = default(string);

            try
            {
                writer = new StringWriter();
                try
                {
                    writer.Write(Method.ToString());
                    writer.Write("(");
                    for (i = 0; i < Arguments.Count; i++)
                    {
                        // A separator goes before every argument except the first.
                        if (i != 0)
                            writer.Write(", ");
                        writer.Write(Arguments[i].ToString());
                    }
                    writer.Write(")");
                    result = writer.ToString();
                } finally
                {
                    // The writer is disposed even when a part's ToString throws.
                    if (writer != null)
                        writer.Dispose();
                }
                return result;
            } catch (Exception exP_8242)
            {
                ExceptionReporter.Report(exP_8242, 8242, writer, i, result, this);
                throw;
            }
        }

        /// <summary>
        /// Earliest known IL offset of the call, where negative values mean unknown. Example: base
        /// -1, Method 12, arguments 8 and -1 gives -1, then 12, then 8, and the -1 argument leaves
        /// the result at 8.
        /// </summary>
        public override int StartIlOffset
        {
            get
            {
                int startIlOffset = default(int);
                int localStartIlOffset = default(int);

                try
                {
                    startIlOffset = base.StartIlOffset;

                    localStartIlOffset = method.StartIlOffset;
                    // Because && binds tighter, this reads as start < 0 || (local >= 0 && local <
                    // start). A negative running value is therefore replaced even when local is
                    // negative too.
                    if (startIlOffset < 0 || localStartIlOffset >= 0 && localStartIlOffset < startIlOffset)
                    {
                        startIlOffset = localStartIlOffset;
                    }
                    // Reads the field, not the Arguments property, so reading the offset never
                    // creates an empty collection.
                    if (arguments != null)
                    {
                        foreach (IExpression expression in arguments)
                        {
                            localStartIlOffset = expression.StartIlOffset;
                            if (startIlOffset < 0 || localStartIlOffset >= 0 && localStartIlOffset < startIlOffset)
                            {
                                startIlOffset = localStartIlOffset;
                            }
                        }
                    }
                    return startIlOffset;
                } catch (Exception exP_8243)
                {
                    ExceptionReporter.Report(exP_8243, 8243, startIlOffset, localStartIlOffset, this);
                    throw;
                }
            }
        }
    }
}
