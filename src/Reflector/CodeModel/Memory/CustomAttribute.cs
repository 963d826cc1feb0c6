/*
 * Describes one applied custom attribute as a constructor reference plus a list of argument
 * expressions, with the list created on first read. The class inherits nothing and overrides
 * neither Equals nor GetHashCode, so instances compare by reference.
 */
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(843)]
    public sealed class CustomAttribute : ICustomAttribute
    {
        /// <summary>
        /// Backing field for Constructor; null until assigned.
        /// </summary>
        private IMethodReference hak;
        private IExpressionCollection hal;
        public IMethodReference Constructor
        {
            get
            {
                try
                {
                    return this.hak;
                }
                catch (System.Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d7b, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (this.hak != value)
                    {
                        this.hak = value;
                    }
                }
                catch (System.Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d7c, this, value);
                    throw;
                }
            }
        }

        public IExpressionCollection Arguments
        {
            get
            {
                try
                {
                    // Arguments has no setter, so callers fill the collection returned here. The
                    // same instance comes back on every later read, so their additions persist.
                    if (this.hal == null)
                    {
                        this.hal = new ExpressionCollection();
                    }
                    return this.hal;
                }
                catch (System.Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d7d, this);
                    throw;
                }
            }
        }
    }
}
