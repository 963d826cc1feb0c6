using System.Reflection;
using System.Security.Policy;
using Configuration2;
using Reflector.CodeModel;

namespace CSharpOutput
{
	/// <summary>
	/// The C# writer over the untranslated code model: declarations are written in full, and
	/// method bodies, which stay IL, are left out.
	/// </summary>
	internal sealed class CSharpLanguage4 : ILanguage
	{
		private readonly CSharpLanguage language = new CSharpLanguage();

		public string Name
		{
			get { return "C# Declarations"; }
		}

		public string FileExtension
		{
			get { return this.language.FileExtension; }
		}

		public bool Translate
		{
			get { return false; }
		}

		/// <summary>
		/// The caller of this language is checked here, because the C# language it hands on to
		/// sees only this assembly as its caller.
		/// </summary>
		public ILanguageWriter GetWriter(IFormatter formatter, ILanguageWriterConfiguration configuration)
		{
			ILanguageWriterDelegateConfiguration delegateConfiguration = configuration as ILanguageWriterDelegateConfiguration;
			if (delegateConfiguration != null && delegateConfiguration.WriterDelegate != null && Assembly.GetExecutingAssembly() != Assembly.GetCallingAssembly() && !SignatureVerifier.IsTrustedAssembly(Assembly.GetCallingAssembly()))
			{
				throw new PolicyException();
			}
			return this.language.GetWriter(formatter, configuration);
		}
	}
}
