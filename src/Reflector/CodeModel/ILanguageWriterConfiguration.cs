/*
 * Settings for a writer: visibility options plus named string values read through an indexer.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(267)]
	public interface ILanguageWriterConfiguration
	{
		IVisibilityConfiguration Visibility { get;}
		string this[string name] { get;}
	}
}
