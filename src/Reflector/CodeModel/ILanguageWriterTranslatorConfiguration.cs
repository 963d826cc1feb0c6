/*
 * Configuration that accepts an ITranslator through a setter method.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(200)]
	public interface ILanguageWriterTranslatorConfiguration
	{
		void SetTranslator(ITranslator value);
	}
}
