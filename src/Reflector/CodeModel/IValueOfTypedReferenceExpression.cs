/*
 * An expression node reading a typed reference's value as a target type.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(799)]
	public interface IValueOfTypedReferenceExpression : IExpression, IHasIlOffset
	{
		IExpression Expression { get; set; }
		IType TargetType { get; set; }
	}
}
