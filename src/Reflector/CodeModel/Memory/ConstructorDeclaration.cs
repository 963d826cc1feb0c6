/*
 * Extends MethodDeclaration with one extra piece of state, an initializer call expression that is
 * stored and returned unchanged; everything else is inherited.
 */
namespace Reflector.CodeModel.Memory
{
    [SmartAssembly.SmartExceptionsCore.TypeId(841)]
    public sealed class ConstructorDeclaration : MethodDeclaration, IConstructorDeclaration, IMethodDeclaration, IMethodReference, IMetadataItem, IMethodSignature, IMemberDeclaration, IMemberReference, ICustomAttributeProvider, IDocumentationProvider, IGenericArgumentProvider, System.IComparable
    {
        /// <summary>
        /// Backing field for Initializer; null until assigned.
        /// </summary>
        private IMethodInvokeExpression haj;
        public IMethodInvokeExpression Initializer
        {
            get
            {
                try
                {
                    return this.haj;
                }
                catch (System.Exception exception)
                {
                    Diagnostics.ExceptionReporter.Report(exception, 0x1d74, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // The != compares references here, so an equal but distinct expression still
                    // replaces the stored one.
                    if (value != this.haj)
                    {
                        this.haj = value;
                    }
                }
                catch (System.Exception exception3)
                {
                    Diagnostics.ExceptionReporter.Report(exception3, 0x1d75, this, value);
                    throw;
                }
            }
        }
    }
}
