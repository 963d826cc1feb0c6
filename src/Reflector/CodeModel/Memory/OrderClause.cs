/*
 * Pairs an expression with an OrderDirection. It is not an Expression subclass and has no offset
 * logic. Equals, GetHashCode and ToString all use both fields, and ToString mentions the direction
 * only when it is Descending. Each member reports any exception through ExceptionReporter.Report
 * and rethrows it.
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
    [TypeId(912)]
    public sealed class OrderClause : IOrderClause
    {
        /// <summary>
        /// Must be set before Equals, GetHashCode or ToString is used, since each of them calls
        /// into it.
        /// </summary>
        private IExpression expression;
        
        public IExpression Expression
        {
            get
            {
                try
                {
                    return this.expression;
                } catch (Exception exP_8422)
                {
                    ExceptionReporter.Report(exP_8422, 8422, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.expression = value;
                } catch (Exception exP_8423)
                {
                    ExceptionReporter.Report(exP_8423, 8423, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Holds the enum's zero value until it is set.
        /// </summary>
        private OrderDirection direction;
        
        public OrderDirection Direction
        {
            get
            {
                try
                {
                    return this.direction;
                } catch (Exception exP_8424)
                {
                    ExceptionReporter.Report(exP_8424, 8424, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.direction = value;
                } catch (Exception exP_8425)
                {
                    ExceptionReporter.Report(exP_8425, 8425, this, value);
                    throw;
                }
            }
        }
        
        #region ICodeNode Members
        
        /// <summary>
        /// Adds the direction's enum hash to the expression's hash.
        /// </summary>
        public override int GetHashCode()
        {
            try
            {
                return this.Expression.GetHashCode() + this.Direction.GetHashCode();
            } catch (Exception exP_8432)
            {
                ExceptionReporter.Report(exP_8432, 8432, this);
                throw;
            }
        }

        /// <summary>
        /// Matches any IOrderClause with an equal expression and the same direction. A null
        /// Expression on this side throws.
        /// </summary>
        public override bool Equals(object obj)
        {
            IOrderClause expression = null;

            try
            {
                if (this == obj)
                    return true;
                expression = obj as IOrderClause;
                if (expression != null)
                {
                    if (!this.Expression.Equals(expression.Expression))
                        return false;
                    if (!this.Direction.Equals(expression.Direction))
                        return false;
                    return true;
                }
                return false;
            } catch (Exception exP_8433)
            {
                ExceptionReporter.Report(exP_8433, 8433, expression, this, obj);
                throw;
            }
        }

        /// <summary>
        /// Example: an expression printing as x with Descending gives "x Descending", since the
        /// enum's ToString yields the member name. Every other direction prints just "x".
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
                    writer.Write(this.Expression.ToString());
                    if (Direction == OrderDirection.Descending)
                    {
                        writer.Write(" ");
                        writer.Write(Direction.ToString());
                    }
                    result = writer.ToString();
                } finally
                {
                    if (writer != null)
                        writer.Dispose();
                }
                return result;
            } catch (Exception exP_8434)
            {
                ExceptionReporter.Report(exP_8434, 8434, writer, result, this);
                throw;
            }
        }
        #endregion
    }
}
