/*
 * Represents a left ?? right expression, with Condition as the left operand and Expression as the
 * right. Equals requires each operand to be equal in its own position, GetHashCode adds the two
 * operand hashes, and ToString wraps the pair in parentheses. StartIlOffset combines the base
 * offset with both operands' offsets. Each member reports any exception through
 * ExceptionReporter.Report with its locals and rethrows it.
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
    [TypeId(909)]
    public sealed class NullCoalescingExpression : Expression, INullCoalescingExpression
    {
        /// <summary>
        /// Both operand fields are read with no null check, so both must be set before this is
        /// read. Example: base -1, condition 6, expression 10. The first test takes 6 because the
        /// running value is negative, and the second leaves 6 because 10 is not smaller.
        /// </summary>
        public override int StartIlOffset
        {
            get
            {
                int result = default(int);
                int conditionOffset = default(int);
                int expressionOffset = default(int);

                try
                {
                    result = base.StartIlOffset;
                    conditionOffset = this.condition.StartIlOffset;
                    expressionOffset = this.expression.StartIlOffset;
                    // A negative running result is replaced outright, even by a negative operand
                    // offset; otherwise only a smaller non-negative offset replaces it.
                    if (result < 0 || (conditionOffset >= 0 && conditionOffset < result))
                    {
                        result = conditionOffset;
                    }
                    if (result < 0 || (expressionOffset >= 0 && expressionOffset < result))
                    {
                        result = expressionOffset;
                    }
                    return result;
                } catch (Exception exP_8392)
                {
                    ExceptionReporter.Report(exP_8392, 8392, result, conditionOffset, expressionOffset, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// Left operand of ??, written first by ToString.
        /// </summary>
        private IExpression condition;

        public IExpression Condition
        {
            get
            {
                try
                {
                    return this.condition;
                } catch (Exception exP_8393)
                {
                    ExceptionReporter.Report(exP_8393, 8393, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (this.condition != value)
                        this.condition = value;
                } catch (Exception exP_8394)
                {
                    ExceptionReporter.Report(exP_8394, 8394, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Right operand. ToString tolerates a null here, but StartIlOffset, Equals and GetHashCode
        /// call into it.
        /// </summary>
        private IExpression expression;

        public IExpression Expression
        {
            get
            {
                try
                {
                    return this.expression;
                } catch (Exception exP_8395)
                {
                    ExceptionReporter.Report(exP_8395, 8395, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (this.expression != value)
                        this.expression = value;
                } catch (Exception exP_8396)
                {
                    ExceptionReporter.Report(exP_8396, 8396, this, value);
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Position matters: a ?? b does not equal b ?? a, even though both produce the same hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            INullCoalescingExpression expression = null;

            try
            {
                if (this == obj)
                    return true;
                expression = obj as INullCoalescingExpression;
                if (expression != null)
                {
                    if (!this.Condition.Equals(expression.Condition))
                        return false;
                    if (!this.Expression.Equals(expression.Expression))
                        return false;
                    return true;
                }
                return false;
            } catch (Exception exP_8397)
            {
                ExceptionReporter.Report(exP_8397, 8397, expression, this, obj);
                throw;
            }
        }
        
        /// <summary>
        /// Adds the two operand hashes, so swapping the operands gives the same sum.
        /// </summary>
        public override int GetHashCode()
        {
            try
            {
                return this.Expression.GetHashCode() + this.Condition.GetHashCode();
            } catch (Exception exP_8398)
            {
                ExceptionReporter.Report(exP_8398, 8398, this);
                throw;
            }
        }
        
        /// <summary>
        /// Example: operands printing as a and b give "(a ?? b)". A null right operand prints as
        /// "(a ?? {error})", while a null left operand throws.
        /// </summary>
        public override string ToString()
        {
            StringWriter writer = default(StringWriter);
            string result = default(string);

            try
            {
                writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
                try
                {
                    writer.Write("(");
                    writer.Write(this.Condition.ToString());
                    writer.Write(" ?? ");
                    writer.Write(this.Expression == null ? "{error}" : this.Expression.ToString());
                    writer.Write(")");
                    result = writer.ToString();
                } finally
                {
                    if (writer != null)
                        writer.Dispose();
                }
                return result;
            } catch (Exception exP_8399)
            {
                ExceptionReporter.Report(exP_8399, 8399, writer, result, this);
                throw;
            }
        }
    }
}
