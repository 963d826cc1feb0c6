/*
 * A literal expression node holding its constant as an untyped object.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(751)]
	public interface ILiteralExpression : IExpression, IHasIlOffset
	{
		object Value { get; set; }
	}
}
