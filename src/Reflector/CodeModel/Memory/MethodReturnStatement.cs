/*
 * Models a return statement with an optional value expression. Equals and GetHashCode both accept
 * a null Expression, so a return without a value equals only another return without a value.
 * ToString writes "return;" or "return value;" followed by a line break. StartIlOffset starts from
 * the statement's own IlOffset and moves it earlier when the value expression starts earlier. Each
 * member reports any exception to ExceptionReporter.Report with its locals and rethrows it.
 */
using System;
using System.CodeDom;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using Diagnostics;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
    [TypeId(902)]
    public sealed class MethodReturnStatement : Statement, IMethodReturnStatement
    {
        /// <summary>
        /// Null for a return without a value.
        /// </summary>
        private IExpression expression;

        public IExpression Expression
        {
            get
            {
                try
                {
                    return this.expression;
                } catch (Exception exP_8306)
                {
                    ExceptionReporter.Report(exP_8306, 8306, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.expression = value;
                } catch (Exception exP_8307)
                {
                    ExceptionReporter.Report(exP_8307, 8307, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Matches any IMethodReturnStatement. When this side has a value, the comparison is handed
        /// to that value's Equals; otherwise the other side must also have no value.
        /// </summary>
        public override bool Equals(object obj)
        {
            IMethodReturnStatement statement = null;

            try
            {
                if (this == obj)
                    return true;
                statement = obj as IMethodReturnStatement;
                if (statement != null)
                {
                    if (this.Expression != null)
                    {
                        if (!this.Expression.Equals(statement.Expression))
                            return false;
                    } else if (statement.Expression != null)
                        return false;
                    return true;
                }
                return false;
            } catch (Exception exP_8308)
            {
                ExceptionReporter.Report(exP_8308, 8308, statement, this, obj);
                throw;
            }
        }

        /// <summary>
        /// A return without a value hashes to zero, matching how Equals handles that case.
        /// </summary>
        public override int GetHashCode()
        {
            try
            {
                return this.Expression != null ? this.Expression.GetHashCode() : 0;
            } catch (Exception exP_8309)
            {
                ExceptionReporter.Report(exP_8309, 8309, this);
                throw;
            }
        }

        /// <summary>
        /// Example: a value printing as x gives "return x;" followed by the writer's newline, so
        /// this text ends in a line break, unlike the expression nodes. With no value it gives
        /// "return;".
        /// </summary>
        public override string ToString()
        {
            StringWriter writer = default(StringWriter);
            string result = default(string);

            try
            {
                writer = new StringWriter();
                try
                {
                    writer.Write("return");
                    if (this.Expression != null)
                    {
                        writer.Write(" ");
                        writer.Write(Expression.ToString());
                    }
                    writer.Write(";");
                    writer.WriteLine();
                    result = writer.ToString();
                } finally
                {
                    if (writer != null)
                        writer.Dispose();
                }
                return result;
            } catch (Exception exP_8310)
            {
                ExceptionReporter.Report(exP_8310, 8310, writer, result, this);
                throw;
            }
        }

        /// <summary>
        /// Starts from the statement's IlOffset rather than base.StartIlOffset, then takes the
        /// value's offset when that is non-negative and either earlier or the only known one. For
        /// example, IlOffset 30 with a value at 24 gives 24, IlOffset -1 with a value at 24 gives
        /// 24, and a value at -1 keeps 30.
        /// </summary>
        public override int StartIlOffset
        {
            get
            {
                int startIlOffset = default(int);
                int localStartIlOffset = default(int);

                try
                {
                    startIlOffset = IlOffset;
                    if (this.expression != null)
                    {
                        localStartIlOffset = this.expression.StartIlOffset;
                        if (localStartIlOffset >= 0 && (startIlOffset < 0 || localStartIlOffset < startIlOffset))
                        {
                            startIlOffset = localStartIlOffset;
                        }
                    }
                    return startIlOffset;
                } catch (Exception exP_8311)
                {
                    ExceptionReporter.Report(exP_8311, 8311, startIlOffset, localStartIlOffset, this);
                    throw;
                }
            }
        }
    }
}
