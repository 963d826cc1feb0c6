/*
 * An expression node naming a method reference together with a type reference.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(757)]
	public interface IMethodOfExpression : IExpression, IHasIlOffset
	{
		IMethodReference Method { get; set; }
		ITypeReference Type { get; set; }
	}
}
