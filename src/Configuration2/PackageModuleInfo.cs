/*
 * Captures, once per process when the class is first used, the fully qualified file path of the
 * module that defines IPackage. A failure is reported and rethrown, so the type then fails to
 * initialize. The instance constructor only wraps an empty body in the same reporting.
 */
namespace Configuration2
{
    using Diagnostics;
    using Reflector;
    using System;
    using System.Reflection;
    using SmartAssembly.SmartExceptionsCore;

    [TypeId(0x18c)]
    internal sealed class PackageModuleInfo
    {
        private static readonly string modulePath;

        static PackageModuleInfo()
        {
            try
            {
                modulePath = typeof(IPackage).Module.FullyQualifiedName;
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 3930);
                throw;
            }
        }

        public PackageModuleInfo()
        {
            try
            {
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 3931, this);
                throw;
            }
        }
    }
}
