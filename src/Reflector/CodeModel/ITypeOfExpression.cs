/*
 * A typeof expression node naming a type.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(791)]
	public interface ITypeOfExpression : IExpression, IHasIlOffset
	{
		IType Type { get; set; }
	}
}
