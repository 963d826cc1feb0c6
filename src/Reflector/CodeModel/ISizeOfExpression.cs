/*
 * A sizeof expression node over a type.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(779)]
	public interface ISizeOfExpression : IExpression, IHasIlOffset
	{
		IType Type { get; set; }
	}
}
