/*
 * A try-cast node pairing an expression with its target type.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(787)]
	public interface ITryCastExpression : IExpression, IHasIlOffset
	{
		IType TargetType { get; set; }
		IExpression Expression { get; set; }
	}
}
