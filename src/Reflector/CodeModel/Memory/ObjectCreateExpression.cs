/*
 * Represents a new-object expression built from a Type, a Constructor reference, an argument list
 * and an optional block initializer. Equals compares Constructor, Arguments and Initializer, with
 * null-aware checks for Constructor and Initializer, and GetHashCode follows Constructor alone.
 * ToString renders "new T(args)" and appends the initializer's expressions in braces when there is
 * an initializer. StartIlOffset looks only at the base offset and the arguments. Each member
 * reports any exception through ExceptionReporter.Report and rethrows it.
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
    [TypeId(910)]
    public sealed class ObjectCreateExpression : Expression, IObjectCreateExpression
    {
        /// <summary>
        /// Read only by ToString. Equals and GetHashCode ignore it, so two creations that differ
        /// only in Type compare equal.
        /// </summary>
        private IType type;

        public IType Type
        {
            get
            {
                try
                {
                    return this.type;
                } catch (Exception exP_8401)
                {
                    ExceptionReporter.Report(exP_8401, 8401, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (this.type != value)
                        this.type = value;
                } catch (Exception exP_8402)
                {
                    ExceptionReporter.Report(exP_8402, 8402, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// May be null; Equals and GetHashCode both allow that.
        /// </summary>
        private IMethodReference constructor;

        public IMethodReference Constructor
        {
            get
            {
                try
                {
                    return this.constructor;
                } catch (Exception exP_8403)
                {
                    ExceptionReporter.Report(exP_8403, 8403, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (this.constructor != value)
                    {
                        this.constructor = value;
                    }
                } catch (Exception exP_8404)
                {
                    ExceptionReporter.Report(exP_8404, 8404, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Stays null until Arguments is first read. StartIlOffset reads the field, so it does not
        /// force the collection to be created.
        /// </summary>
        private IExpressionCollection arguments;

        public IExpressionCollection Arguments
        {
            get
            {
                try
                {
                    if (this.arguments == null)
                        this.arguments = new ExpressionCollection();
                    return this.arguments;
                } catch (Exception exP_8405)
                {
                    ExceptionReporter.Report(exP_8405, 8405, this);
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Optional. When set, ToString prints its Expressions in braces after the argument list.
        /// </summary>
        private IBlockExpression initializer;

        public IBlockExpression Initializer
        {
            get
            {
                try
                {
                    return this.initializer;
                } catch (Exception exP_8406)
                {
                    ExceptionReporter.Report(exP_8406, 8406, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.initializer = value;
                } catch (Exception exP_8407)
                {
                    ExceptionReporter.Report(exP_8407, 8407, this, value);
                    throw;
                }
            }
        }
        
        /// <summary>
        /// Matches any IObjectCreateExpression. The checks run in this order: Constructor (both
        /// null, or this side's Equals), then the argument count, then each argument by position,
        /// then Initializer (both null, or this side's Equals).
        /// </summary>
        public override bool Equals(object obj)
        {
            IObjectCreateExpression expression = null;
            int index = default(int);

            try
            {
                if (this == obj)
                    return true;
                expression = obj as IObjectCreateExpression;
                if (expression != null)
                {
                    if (this.Constructor == null)
                    {
                        if (expression.Constructor != null)
                            return false;
                    } else if (!this.Constructor.Equals(expression.Constructor))
                        return false;
                    // Reading Arguments on both sides creates empty collections where none
                    // existed, so a never-touched list equals an empty one.
                    if (this.Arguments.Count != expression.Arguments.Count)
                        return false;
                    for (index = 0; index < this.Arguments.Count; index++)
                    {
                        if (!this.Arguments[index].Equals(expression.Arguments[index]))
                            return false;
                    }
                    if (this.Initializer != null)
                    {
                        if (!this.Initializer.Equals(expression.Initializer))
                            return false;
                    } else if (expression.Initializer != null)
                        return false;
                    return true;
                }
                return false;
            } catch (Exception exP_8408)
            {
                ExceptionReporter.Report(exP_8408, 8408, expression, index, this, obj);
                throw;
            }
        }
        
        /// <summary>
        /// A null Constructor hashes to zero, since Equals allows a null constructor.
        /// </summary>
        public override int GetHashCode()
        {
            try
            {
                return this.Constructor == null ? 0 : this.Constructor.GetHashCode();
            } catch (Exception exP_8409)
            {
                ExceptionReporter.Report(exP_8409, 8409, this);
                throw;
            }
        }
        
        /// <summary>
        /// Example: a Type printing as Point, arguments 1 and 2, and an initializer whose
        /// expressions print as e1 and e2 give "new Point(1, 2){e1, e2}". With no arguments and no
        /// initializer the result is "new Point()". Type must be set, or this throws.
        /// </summary>
        public override string ToString()
        {
            StringWriter writer = default(StringWriter);
            int index = default(int);
            string result = default(string);
            int i = default(int);

            try
            {
                writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
                try
                {
                    writer.Write("new ");
                    writer.Write(this.Type.ToString());
                    writer.Write("(");
                    for (index = 0; index < this.Arguments.Count; index++)
                    {
                        if (index != 0)
                        {
                            writer.Write(", ");
                        }
                        writer.Write(Arguments[index].ToString());
                    }
                    writer.Write(")");
                    if (this.Initializer != null)
                    {
                        writer.Write("{");
                        for (i = 0; i < this.Initializer.Expressions.Count; i++)
                        {
                            if (i != 0)
                            {
                                writer.Write(", ");
                            }
                            writer.Write(Initializer.Expressions[i].ToString());
                        }
                        writer.Write("}");
                    }
                    result = writer.ToString();
                } finally
                {
                    if (writer != null)
                        writer.Dispose();
                }
                return result;
            } catch (Exception exP_8410)
            {
                ExceptionReporter.Report(exP_8410, 8410, writer, index, i, result, this);
                throw;
            }
        }
        
        /// <summary>
        /// Only the base offset and the arguments count here; Type, Constructor and Initializer are
        /// not consulted. An argument's offset is taken when it is non-negative and either the
        /// running value is negative or the argument's offset is smaller. For example, base 40 with
        /// arguments 35 and -1 gives 35.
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

                    if (arguments != null)
                    {
                        foreach (IExpression expression in arguments)
                        {
                            localStartIlOffset = expression.StartIlOffset;
                            if (localStartIlOffset >= 0 && (startIlOffset < 0 || localStartIlOffset < startIlOffset))
                            {
                                startIlOffset = localStartIlOffset;
                            }
                        }
                    }
                    return startIlOffset;
                } catch (Exception exP_8411)
                {
                    ExceptionReporter.Report(exP_8411, 8411, startIlOffset, localStartIlOffset, this);
                    throw;
                }
            }
        }
    }
}
