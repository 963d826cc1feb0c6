/*
 * An expression node naming a type reference.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(794)]
	public interface ITypeReferenceExpression : IExpression, IHasIlOffset
	{
		ITypeReference Type { get; set; }
	}
}
