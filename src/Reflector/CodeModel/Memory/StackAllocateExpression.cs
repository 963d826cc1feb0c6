/*
 * Models a stack allocation of a type together with an expression. Unlike the other expressions
 * shown, it does not derive from Expression, so it keeps its own IL offset. StartIlOffset picks
 * the smaller known offset between that value and the expression's start offset. Equality and
 * hashing use only the type and the expression, ignoring the IL offset.
 */
using Reflector.CodeModel;
using Diagnostics;
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(933)]
    public sealed class StackAllocateExpression : IStackAllocateExpression, IExpression, IHasIlOffset
    {
        private IType type;
        /// <summary>
        /// -1 marks the offset as unknown until IlOffset is assigned; StartIlOffset treats any
        /// negative value this way.
        /// </summary>
        private int ilOffset = -1;
        private IExpression expression;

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
                    ExceptionReporter.Report(ex, 8646, this);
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
                    ExceptionReporter.Report(ex, 8647, this, value);
                    throw;
                }
            }
        }
        public int IlOffset
        {
            get
            {
                try
                {
                    return this.ilOffset;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8648, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.ilOffset = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8649, this, (object)value);
                    throw;
                }
            }
        }

        public int StartIlOffset
        {
            get
            {
                int num = default;
                int num2 = default;
                try
                {
                    num = this.ilOffset;
                    // ilOffset -1 with expression 14 gives 14, ilOffset 6 with 14 gives 6, and
                    // ilOffset 6 with -1 keeps 6. A null expression throws.
                    num2 = this.expression.StartIlOffset;
                    if (num < 0 || (num2 >= 0 && num2 < num))
                    {
                        num = num2;
                    }
                    return num;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8650, (object)num, (object)num2, this);
                    throw;
                }
            }
        }

        public IExpression Expression
        {
            get
            {
                try
                {
                    return this.expression;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8651, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.expression = value;
                }
                catch (System.Exception ex)
                {
                    ExceptionReporter.Report(ex, 8652, this, value);
                    throw;
                }
            }
        }
        public override bool Equals(object obj)
        {
            IStackAllocateExpression stackAllocateExpression = default;
            try
            {
                if (this == obj)
                {
                    return true;
                }
                stackAllocateExpression = (obj as IStackAllocateExpression);
                if (stackAllocateExpression != null)
                {
                    // The IL offset is not compared, so two allocations at different offsets with
                    // equal parts are equal.
                    if (!this.type.Equals(stackAllocateExpression.Type))
                    {
                        return false;
                    }
                    if (!this.Expression.Equals(stackAllocateExpression.Expression))
                    {
                        return false;
                    }
                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8653, stackAllocateExpression, this, obj);
                throw;
            }
        }
        public override int GetHashCode()
        {
            try
            {
                // A null Type or Expression throws here; the IL offset takes no part, which
                // matches Equals.
                return this.Type.GetHashCode() + this.Expression.GetHashCode();
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8654, this);
                throw;
            }
        }

        public StackAllocateExpression()
        {
            try
            {
            }
            catch (System.Exception ex)
            {
                ExceptionReporter.Report(ex, 8655, this);
                throw;
            }
        }
    }
}
