/*
 * An expression node for the default value of a generic argument.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(742)]
	public interface IGenericDefaultExpression : IExpression, IHasIlOffset
	{
		IGenericArgument GenericArgument { get; set; }
	}
}
