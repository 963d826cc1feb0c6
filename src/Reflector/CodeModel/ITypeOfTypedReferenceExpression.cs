/*
 * An expression node taking the type of a typed reference expression.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(792)]
	public interface ITypeOfTypedReferenceExpression : IExpression, IHasIlOffset
	{
		IExpression Expression { get; set; }
	}
}
