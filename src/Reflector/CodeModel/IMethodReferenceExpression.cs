/*
 * An expression node selecting a method reference on a target expression.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(758)]
	public interface IMethodReferenceExpression : IExpression, IHasIlOffset
	{
		IExpression Target { get; set; }
		IMethodReference Method { get; set; }
	}
}
