/*
 * An object creation node: created type, constructor reference, argument expressions and an
 * initializer block.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(764)]
	public interface IObjectCreateExpression : IExpression, IHasIlOffset
	{
		IType Type { get; set; }
		IMethodReference Constructor { get; set; }
		IExpressionCollection Arguments { get;}
		IBlockExpression Initializer { get; set; }
	}
}
