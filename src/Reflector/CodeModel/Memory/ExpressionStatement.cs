/*
 * Wraps a single expression as a statement. Equality and hashing defer entirely to the wrapped
 * expression. ToString appends a semicolon and a line break to the expression's text, and
 * StartIlOffset takes the earliest known offset of the statement and its expression. Any exception
 * is reported through ExceptionReporter.Report and rethrown.
 */
using System;
using System.IO;
using Diagnostics;
using Reflector;
using Reflector.CodeModel;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
    [TypeId((short) 864)]
    public sealed class ExpressionStatement : Statement, IExpressionStatement
    {
        private IExpression expression;

        public IExpression Expression
        {
            get
            {
                try
                {
                    return expression;
                }
                catch (Exception ex)
                {
                    ExceptionReporter.Report(ex, 7819, this);
                    throw;
                }
            }

            set
            {
                try
                {
                    expression = value;
                }
                catch (Exception e)
                {
                    ExceptionReporter.Report(e, 7820, this, value);
                    throw;
                }
            }
        }

        public override bool Equals(object obj)
        {
        IExpressionStatement otherStatement = null;
        try
        {
            if (this == obj)
            {
                return true;
            }

            otherStatement = obj as IExpressionStatement;

            if (otherStatement != null)
            {
                // Reads the field directly, so this instance's expression must be set; a null one
                // throws NullReferenceException, which the catch reports and rethrows.
                if(!expression.Equals(otherStatement.Expression))
                {
                    return false;
                }

                return (true);
            }

            return false;
        }
        catch (Exception ex)
        {
            ExceptionReporter.Report(ex, 7821, otherStatement, this, obj);
            throw;
        }
    }

        public override int GetHashCode()
        {
            try
            {
                // Hashes the same expression that Equals compares, so equal statements hash alike
                // when the expression's own methods agree.
                return (this.Expression.GetHashCode());
            }
            catch (Exception ex)
            {
                ExceptionReporter.Report(ex, 7822, this);
                throw;
            }
        }
        public override string ToString()
        {
        StringWriter writer = null;
        string text = null;
        try
        {
            writer = new StringWriter();
            // Output is the expression text, then ";", then a newline; for example, "x = 1;" plus
            // a line break. ForStatement.ToString unwraps these statements to keep that suffix out
            // of its header.
            writer.Write(expression.ToString());
            writer.Write(";");
            writer.WriteLine();

            text = writer.ToString();

            writer.Close();
            return text;
        }
        catch (Exception ex)
        {
            ExceptionReporter.Report(ex, 7823, writer, text, this);
            throw;
        }
    }

        public override int StartIlOffset
        {
            get
            {
            int result = 0, termIlOffset = 0;
            try
            {
                result = base.StartIlOffset;
                termIlOffset = this.expression.StartIlOffset;

                // Negative offsets count as unknown and the smaller known one wins. Base 10 and
                // expression 3 give 3, base -1 and expression 8 give 8, and base 5 and expression
                // 8 give 5. An expression offset of -1 keeps the base value whatever it is.
                if (termIlOffset >= 0)
                {
                    if (result < 0 || termIlOffset < result)
                    {
                        result = termIlOffset;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionReporter.Report(ex, 7824, result, termIlOffset, this);
                throw;
            }
        }
    }

        public ExpressionStatement()
        {
            try
            {
            }
            catch (Exception ex)
            {
                ExceptionReporter.Report(ex, 7825, this);
                throw;
            }
        }
}
}
