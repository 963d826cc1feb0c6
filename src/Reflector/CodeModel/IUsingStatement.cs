/*
 * A using statement node: resource expression and block body.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(798)]
	public interface IUsingStatement : IStatement, IHasIlOffset
	{
		IExpression Expression { get; set; }
		IBlockStatement Body { get; set; }
	}
}
