/*
 * An expression node whose content is a plain string Value.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(780)]
	public interface ISnippetExpression : IExpression, IHasIlOffset
	{
		string Value { get; set; }
	}
}
