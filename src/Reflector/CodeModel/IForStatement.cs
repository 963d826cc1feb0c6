/*
 * Models a for loop node: initializer and increment statements, a condition expression and a block
 * body.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(738)]
	public interface IForStatement : IStatement, IHasIlOffset
	{
		IStatement Initializer { get; set; }
		IExpression Condition { get; set; }
		IStatement Increment { get; set; }
		IBlockStatement Body { get; set; }
	}
}
