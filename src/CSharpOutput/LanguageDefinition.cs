/*
 * Describes an output language to the host. Its display name is "ML", its files get the ".cs"
 * extension, Translate is true, and GetWriter builds a CSharpLanguageWriter from the given
 * formatter and configuration. Each member reports any exception with its arguments and rethrows
 * it.
 */
using System;
using SmartAssembly.SmartExceptionsCore;

namespace CSharpOutput
{
    using Reflector.CodeModel;
    using Diagnostics;
    [TypeId(198)]
    internal sealed class LanguageDefinition : ILanguage
    {
        #region ILanguage Members

        public string Name
        {
            get
            {
                try
                {
                    return "ML";
                }
                catch(Exception exc)
                {
                    ExceptionReporter.Report(exc, 1152, this);
                    throw;
                }
            }
        }

        public string FileExtension
        {
            get
            {
                try
                {
                    return ".cs";
                }
                catch(Exception exc)
                {
                    ExceptionReporter.Report(exc, 1153, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates a separate writer on every call; nothing is cached on this object.
        /// </summary>
        public ILanguageWriter GetWriter(
            IFormatter formatter, 
            ILanguageWriterConfiguration configuration)
        {
            try
            {
                return new CSharpLanguageWriter(formatter, configuration);
            }
            catch(Exception exc)
            {
                ExceptionReporter.Report(exc, 1154, this, formatter, configuration);
                throw;
            }
        }

        /// <summary>
        /// Fixed at true; this definition keeps no setting that could change it.
        /// </summary>
        public bool Translate
        {
            get
            {
                try
                {
                    return true;
                }
                catch(Exception exc)
                {
                    ExceptionReporter.Report(exc, 1155, this);
                    throw;
                }
            }
        }
        #endregion
        /// <summary>
        /// The constructor has no state to set up; only the report-and-rethrow wrapper remains.
        /// </summary>
        public LanguageDefinition()
        {
            try
            {
            }
            catch(Exception exc)
            {
                ExceptionReporter.Report(exc, 1156, this);
                throw;
            }
        }
    }
}
