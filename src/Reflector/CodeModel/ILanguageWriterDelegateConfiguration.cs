/*
 * Configuration exposing an ILanguageWriterDelegate for writer callbacks.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(268)]
	public interface ILanguageWriterDelegateConfiguration
	{
		ILanguageWriterDelegate WriterDelegate { get; }
	}
}
