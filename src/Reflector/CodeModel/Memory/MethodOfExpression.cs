/*
 * Holds a method reference with an optional type reference and renders them in a __methodof(...)
 * form. Equals requires an equal Method and checks Type in a null-aware way: two null Types match,
 * and a null on only one side is a mismatch. GetHashCode uses Method alone, which keeps equal
 * values hashing alike. Each accessor and override runs inside a try block that reports any
 * exception through ExceptionReporter.Report, with a numeric id and its locals, and then rethrows
 * it.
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
    [TypeId(898)]
    public sealed class MethodOfExpression : Expression, IMethodOfExpression
    {
        private IMethodReference method;
        
        public IMethodReference Method
        {
            get
            {
                try
                {
                    return this.method;
                } catch (Exception exP_8245)
                {
                    ExceptionReporter.Report(exP_8245, 8245, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.method = value;
                } catch (Exception exP_8246)
                {
                    ExceptionReporter.Report(exP_8246, 8246, this, value);
                    throw;
                }
            }
        }
        
        /// <summary>
        /// May be left null; Equals and ToString both handle a null Type.
        /// </summary>
        private ITypeReference type;
        
        public ITypeReference Type
        {
            get
            {
                try
                {
                    return this.type;
                } catch (Exception exP_8247)
                {
                    ExceptionReporter.Report(exP_8247, 8247, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.type = value;
                } catch (Exception exP_8248)
                {
                    ExceptionReporter.Report(exP_8248, 8248, this, value);
                    throw;
                }
            }
        }
        
        #region ICodeNode Members
        
        /// <summary>
        /// Matches any IMethodOfExpression. A null Method on this side makes the first comparison
        /// throw, which is reported and rethrown.
        /// </summary>
        public override bool Equals(object obj)
        {
            IMethodOfExpression expression = null;

            try
            {
                if (this == obj)
                    return true;
                expression = obj as IMethodOfExpression;
                if (expression != null)
                {
                    if (!this.Method.Equals(expression.Method))
                        return false;
                    // Both Types null is a match and one null is a mismatch; otherwise this side's
                    // Type.Equals decides.
                    if (Type != null)
                    {
                        if (!this.Type.Equals(expression.Type))
                            return false;
                    } else if (expression.Type != null)
                        return false;
                    return true;
                }
                return false;
            } catch (Exception exP_8249)
            {
                ExceptionReporter.Report(exP_8249, 8249, expression, this, obj);
                throw;
            }
        }

        public override int GetHashCode()
        {
            try
            {
                return this.Method.GetHashCode();
            } catch (Exception exP_8250)
            {
                ExceptionReporter.Report(exP_8250, 8250, this);
                throw;
            }
        }

        /// <summary>
        /// Writes "__methodof(M)", or "__methodof(M, T)" when Type is set, where M and T are the
        /// parts' own ToString text. The writer uses the invariant culture.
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
                    writer.Write("__methodof(");
                    writer.Write(this.Method.ToString());
                    if (Type != null)
                    {
                        writer.Write(", ");
                        writer.Write(Type.ToString());
                    }
                    writer.Write(")");
                    result = writer.ToString();
                } finally
                {
                    if (writer != null)
                        writer.Dispose();
                }
                return result;
            } catch (Exception exP_8251)
            {
                ExceptionReporter.Report(exP_8251, 8251, writer, result, this);
                throw;
            }
        }
        #endregion
    }
}
