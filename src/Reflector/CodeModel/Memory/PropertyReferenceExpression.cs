/*
 * Models reading a property from a target expression by pairing that target with a property
 * reference. Equality needs both the property and the target to be equal. The hash uses only the
 * property, and ToString joins the target's text and the property name with a separator from
 * StringTable. Its start IL offset comes from the target when that is known, falling back to the
 * expression's own.
 */
using Reflector.CodeModel;
using Diagnostics;
using Resources2;
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(920)]
    public sealed class PropertyReferenceExpression : Expression, IPropertyReferenceExpression, IExpression, IHasIlOffset
    {
        private IExpression target;
        private IPropertyReference property;

        public override int StartIlOffset
        {
            get
            {
                int num = default;
                try
                {
                    // Unlike the indexer and query forms, this takes no minimum: any non-negative
                    // target offset wins even if the base offset is smaller. For example, target
                    // 12 and base 5 gives 12, while target -1 falls back to base. A null target
                    // throws.
                    num = this.target.StartIlOffset;
                    if (num >= 0)
                    {
                        return num;
                    }
                    return base.StartIlOffset;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8532, (object)num, this);
                    throw;
                }
            }
        }
        public IExpression Target
        {
            get
            {
                try
                {
                    return this.target;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8533, this);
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
                    ExceptionReporter.Report(ex, 8534, this, value);
                    throw;
                }
            }
        }
        public IPropertyReference Property
        {
            get
            {
                try
                {
                    return this.property;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8535, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (this.property != value)
                    {
                        this.property = value;
                    }
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8536, this, value);
                    throw;
                }
            }
        }
        public override bool Equals(object obj)
        {
            IPropertyReferenceExpression propertyReferenceExpression = default;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                propertyReferenceExpression = (obj as IPropertyReferenceExpression);
                if (propertyReferenceExpression != null)
                {
                    // The property is compared first. A null Property or Target on this side
                    // throws, and the exception is reported and rethrown.
                    if (!this.Property.Equals(propertyReferenceExpression.Property))
                    {
                        return false;
                    }
                    if (!this.Target.Equals(propertyReferenceExpression.Target))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8537, propertyReferenceExpression, this, obj);
                throw;
            }
        }
        public override int GetHashCode()
        {
            try
            {
                // Uses only the property, so reads of the same property from different targets
                // share a hash.
                return this.Property.GetHashCode();
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8538, this);
                throw;
            }
        }
        public override string ToString()
        {
            try
            {
                // Reads the target field directly, so a null target throws rather than printing an
                // empty receiver.
                return this.target.ToString() + StringTable.GetString(22080) + this.Property.Name;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8539, this);
                throw;
            }
        }
        public PropertyReferenceExpression()
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8540, this);
                throw;
            }
        }
    }
}
