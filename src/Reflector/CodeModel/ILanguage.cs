/*
 * A language with a name, file extension and Translate flag, creating writers from a formatter and
 * configuration.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(197)]
	public interface ILanguage
	{
		ILanguageWriter GetWriter(IFormatter formatter, ILanguageWriterConfiguration configuration);
		string Name { get;}
		string FileExtension { get;}
		bool Translate { get;}
	}
}
