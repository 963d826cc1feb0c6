/*
 * An initializer entry assigning a value expression to a referenced member.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(753)]
	public interface IMemberInitializerExpression : IExpression, IHasIlOffset
	{
		IMemberReference Member { get; set; }
		IExpression Value { get; set; }
	}
}
