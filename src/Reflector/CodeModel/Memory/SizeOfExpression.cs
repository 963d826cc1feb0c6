/*
 * Models a size-of expression over a single type. Equality and hashing depend only on that type,
 * and ToString places the type's text between two fixed strings from StringTable.
 */
using Reflector.CodeModel;
using Diagnostics;
using Resources2;
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(931)]
    public sealed class SizeOfExpression : Expression, ISizeOfExpression, IExpression, IHasIlOffset
    {
        private IType type;

        public IType Type
        {
            get
            {
                try
                {
                    return this.type;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8635, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.type = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8636, this, value);
                    throw;
                }
            }
        }
        public override bool Equals(object obj)
        {
            ISizeOfExpression sizeOfExpression = default;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                sizeOfExpression = (obj as ISizeOfExpression);
                if (sizeOfExpression != null)
                {
                    // Reads the field directly, so comparing an instance with no type throws; the
                    // exception is reported and rethrown.
                    return this.type.Equals(sizeOfExpression.Type);
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8637, sizeOfExpression, this, obj);
                throw;
            }
        }
        public override int GetHashCode()
        {
            try
            {
                return this.Type.GetHashCode();
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8638, this);
                throw;
            }
        }
        public override string ToString()
        {
            try
            {
                // A null type throws here instead of printing an empty pair of strings.
                return StringTable.GetString(62717) + this.type.ToString() + StringTable.GetString(3103);
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8639, this);
                throw;
            }
        }

        public SizeOfExpression()
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8640, this);
                throw;
            }
        }
    }
}
