/*
 * Models a method referenced through a target expression, rendered as target.Name with any generic
 * arguments, and also keeps a list of extra IL offsets through IElidedOffsetInfo. Equals compares
 * Method and then Target, and GetHashCode uses Method alone. The offset list is created lazily.
 * AddElidedOffset appends to it, GetElidedOffsets copies it out as an int array, and
 * CopyElidedOffsets reads another node's list through GetElidedOffsets and feeds each value to
 * AddElidedOffset. Each member reports any exception through ExceptionReporter.Report and rethrows
 * it.
 */
using System;
using System.Collections;
using System.IO;
using Diagnostics;
using Reflector;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel.Memory
{
    [TypeId(901)]
    public sealed class MethodReferenceExpression : Expression, IMethodReferenceExpression, IElidedOffsetInfo
    {
        /// <summary>
        /// Backs the Method property, despite its name.
        /// </summary>
        private IMethodReference field;

        public IMethodReference Method
        {
            get
            {
                try
                {
                    return this.field;
                } catch (Exception exP_8294)
                {
                    ExceptionReporter.Report(exP_8294, 8294, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (this.field != value)
                    {
                        this.field = value;
                    }
                } catch (Exception exP_8295)
                {
                    ExceptionReporter.Report(exP_8295, 8295, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// May be null for StartIlOffset, which skips it, but Equals and ToString call into it.
        /// </summary>
        private IExpression target;

        public IExpression Target
        {
            get
            {
                try
                {
                    return this.target;
                } catch (Exception exP_8296)
                {
                    ExceptionReporter.Report(exP_8296, 8296, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (this.target != value)
                    {
                        this.target = value;
                    }
                } catch (Exception exP_8297)
                {
                    ExceptionReporter.Report(exP_8297, 8297, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Matches any IMethodReferenceExpression whose Method and Target are both equal; the
        /// elided offsets take no part. Because Target.Equals is called on this side, a null Target
        /// throws here.
        /// </summary>
        public override bool Equals(object obj)
        {
            IMethodReferenceExpression expression = null;

            try
            {
                if (this == obj)
                {
                    return true;
                }
                expression = obj as IMethodReferenceExpression;
                if (expression != null)
                {
                    if (!this.Method.Equals(expression.Method))
                    {
                        return false;
                    }
                    return this.Target.Equals(expression.Target);
                }
                return false;
            } catch (Exception exP_8298)
            {
                ExceptionReporter.Report(exP_8298, 8298, expression, this, obj);
                throw;
            }
        }

        /// <summary>
        /// Uses Method alone, so equal references hash alike, while the same method on different
        /// targets shares a hash.
        /// </summary>
        public override int GetHashCode()
        {
            try
            {
                return this.Method.GetHashCode();
            } catch (Exception exP_8299)
            {
                ExceptionReporter.Report(exP_8299, 8299, this);
                throw;
            }
        }

        /// <summary>
        /// Writes Target, a dot and Method.Name, then the generic arguments in angle brackets when
        /// there are any. For example, target x and method M whose generic arguments print as A and
        /// B give "x.M&lt;A, B&gt;"; with none the result is just "x.M". Parameters are not
        /// written.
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
                    writer.Write(Target.ToString());
                    writer.Write(".");
                    writer.Write(this.Method.Name);
                    if (this.Method.GenericArguments.Count > 0)
                    {
                        writer.Write("<");
                        for (i = 0; i < Method.GenericArguments.Count; i++)
                        {
                            if (i != 0)
                            {
                                writer.Write(", ");
                            }
                            writer.Write(Method.GenericArguments[i].ToString());
                        }
                        writer.Write(">");
                    }
                    result = writer.ToString();
                } finally
                {
                    if (writer != null)
                        writer.Dispose();
                }
                return result;
            } catch (Exception exP_8300)
            {
                ExceptionReporter.Report(exP_8300, 8300, writer, i, result, this);
                throw;
            }
        }

        /// <summary>
        /// Starts from the base offset and lowers it to the target's offset only when that offset
        /// is non-negative and either the base is negative or the target's is smaller. For example,
        /// base 20 and target 14 give 14, while base 20 and target -1 stay at 20. Method is not
        /// consulted.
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
                    if (this.target != null)
                    {
                        localStartIlOffset = this.target.StartIlOffset;
                        if (localStartIlOffset >= 0 && (startIlOffset < 0 || localStartIlOffset < startIlOffset))
                        {
                            startIlOffset = localStartIlOffset;
                        }
                    }
                    return startIlOffset;
                } catch (Exception exP_8301)
                {
                    ExceptionReporter.Report(exP_8301, 8301, startIlOffset, localStartIlOffset, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// Stays null until the first AddElidedOffset call. It then holds boxed ints in insertion
        /// order, duplicates included.
        /// </summary>
        private ArrayList elidedOffsets = null;

        /// <summary>
        /// Appends without any duplicate or order check, so adding 5 twice leaves two entries.
        /// </summary>
        public void AddElidedOffset(int offset)
        {
            try
            {
                if (this.elidedOffsets == null)
                {
                    this.elidedOffsets = new ArrayList();
                }
                this.elidedOffsets.Add(offset);
            } catch (Exception exP_8302)
            {
                ExceptionReporter.Report(exP_8302, 8302, this, offset);
                throw;
            }
        }

        /// <summary>
        /// Returns a new array on every call, and an empty one when nothing was added.
        /// ToArray(typeof(int)) unboxes the stored values into an int[], so the caller cannot
        /// change the list through the result.
        /// </summary>
        public int[] GetElidedOffsets()
        {
            try
            {
                if (this.elidedOffsets == null) 
                {
                    return new int[0];
                }
                return (int[])this.elidedOffsets.ToArray(typeof(int));
            } catch (Exception exP_8303)
            {
                ExceptionReporter.Report(exP_8303, 8303, this);
                throw;
            }
        }

        /// <summary>
        /// Appends every offset of from after those already held, in from's order; a null from is
        /// ignored. Copying from this same instance works on the snapshot array, so offsets 3 and 7
        /// become 3, 7, 3, 7.
        /// </summary>
        public void CopyElidedOffsets(IElidedOffsetInfo from)
        {
            int offset = default(int);
            int[] offsets = default(int[]);
            int j = default(int);

            try
            {
                if (from != null)
                {
                    offsets = from.GetElidedOffsets();
                    for (j = 0; j < offsets.Length; j++) 
                    {
                        offset = offsets[j];
                        this.AddElidedOffset(offset);
                    }
                }
            } catch (Exception exP_8304)
            {
                ExceptionReporter.Report(exP_8304, 8304, offset, offsets, j, this, from);
                throw;
            }
        }
    }
}
