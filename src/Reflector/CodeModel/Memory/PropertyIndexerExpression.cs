/*
 * Models an indexed property access as a property-reference target plus an ordered list of index
 * expressions. Equality is structural: the targets must be equal and the indices must match in
 * number and in order. The hash uses only the target. ToString renders the target's receiver
 * followed by the indices, framed and separated by strings from StringTable. StartIlOffset reports
 * the smallest known IL offset among the expression itself, its target and its indices, treating
 * negative values as unknown.
 */
using Reflector.CodeModel;
using System;
using System.Globalization;
using System.IO;
using Diagnostics;
using Resources2;
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(918)]
    public sealed class PropertyIndexerExpression : Expression, IPropertyIndexerExpression, IExpression, IHasIlOffset
    {
        private IPropertyReferenceExpression target;
        private IExpressionCollection indices;

        public IPropertyReferenceExpression Target
        {
            get
            {
                try
                {
                    return this.target;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8509, this);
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
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8510, this, value);
                    throw;
                }
            }
        }
        public IExpressionCollection Indices
        {
            get
            {
                try
                {
                    if (this.indices == null)
                    {
                        // Created on first read and shared afterwards; there is no setter, so
                        // callers add indices to this collection.
                        this.indices = new ExpressionCollection();
                    }
                    return this.indices;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8511, this);
                    throw;
                }
            }
        }
        public override bool Equals(object obj)
        {
            IPropertyIndexerExpression propertyIndexerExpression = default;
            int num = default;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                propertyIndexerExpression = (obj as IPropertyIndexerExpression);
                if (propertyIndexerExpression != null)
                {
                    // Target is not null-checked, so comparing an instance that has no target
                    // throws; the exception is reported and rethrown.
                    if (!this.Target.Equals(propertyIndexerExpression.Target))
                    {
                        return false;
                    }
                    // Reading Indices on both sides creates empty collections where none existed,
                    // so two indexers with no indices compare as equal here.
                    if (((System.Collections.ICollection)this.Indices).Count != ((System.Collections.ICollection)propertyIndexerExpression.Indices).Count)
                    {
                        return false;
                    }
                    num = 0;
                    while (num < ((System.Collections.ICollection)this.Indices).Count)
                    {
                        // The comparison is order-sensitive: indices [a, b] and [b, a] are not
                        // equal.
                        if (!this.Indices[num].Equals(propertyIndexerExpression.Indices[num]))
                        {
                            return false;
                        }
                        num++;
                    }
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8512, propertyIndexerExpression, (object)num, this, obj);
                throw;
            }
        }
        public override int GetHashCode()
        {
            try
            {
                // Uses only the target, so indexers that differ only in their indices share a
                // hash.
                return this.Target.GetHashCode();
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8513, this);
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
                    // Writes the receiver of the target property reference (target.Target), not
                    // the property name, and then the opening string. The field is read directly,
                    // so a null target throws.
                    stringWriter.Write(this.target.Target.ToString());
                    stringWriter.Write(StringTable.GetString(21303));
                    num = 0;
                    while (num < ((System.Collections.ICollection)this.Indices).Count)
                    {
                        // A separator goes before every index except the first. For indices x and
                        // y the middle of the output is x, separator, y.
                        if (num != 0)
                        {
                            stringWriter.Write(StringTable.GetString(25498));
                        }
                        // Write(object) puts out the index's own ToString text.
                        stringWriter.Write(this.Indices[num]);
                        num++;
                    }
                    stringWriter.Write(StringTable.GetString(13301));
                    result = stringWriter.ToString();
                }
                finally
                {
                    // The result has already been captured, so disposing the writer here cannot
                    // lose it.
                    if (stringWriter != null)
                    {
                        stringWriter.Dispose();
                    }
                }
                return result;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8514, stringWriter, (object)num, result, this);
                throw;
            }
        }

        public override int StartIlOffset
        {
            get
            {
                int num = default;
                int num2 = default;
                IExpression expression = default;
                int num3 = default;
                System.Collections.IEnumerator enumerator = default;
                System.IDisposable disposable = default;
                try
                {
                    num = base.StartIlOffset;
                    num2 = this.target.StartIlOffset;
                    // A negative value means unknown. A candidate replaces the current value when
                    // the current value is negative, even if the candidate is negative too;
                    // otherwise only a smaller non-negative candidate wins. Trace: base -1, target
                    // 10, indices 4 and -1 gives 10, then 4, then stays 4. If every value is
                    // negative, the result is negative.
                    if (num < 0 || (num2 >= 0 && num2 < num))
                    {
                        num = num2;
                    }
                    // Reads the field rather than the property, so no empty collection is created.
                    // With no indices, only the base and target offsets count.
                    if (this.indices != null)
                    {
                        enumerator = ((System.Collections.IEnumerable)this.indices).GetEnumerator();
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                expression = (IExpression)enumerator.Current;
                                num3 = expression.StartIlOffset;
                                if (num < 0 || (num3 >= 0 && num3 < num))
                                {
                                    num = num3;
                                }
                            }
                        }
                        finally
                        {
                            // A non-generic IEnumerator need not implement IDisposable, so it is
                            // disposed only when it does, the same way foreach behaves.
                            disposable = (enumerator as System.IDisposable);
                            if (disposable != null)
                            {
                                disposable.Dispose();
                            }
                        }
                    }
                    return num;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8515, num, num2, expression, num3, enumerator, disposable, this);
                    throw;
                }
            }
        }

        public PropertyIndexerExpression()
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8516, this);
                throw;
            }
        }
    }
}
