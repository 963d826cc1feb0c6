/*
 * A lock node with the locked expression, a block body and a separate release IL offset.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(752)]
	public interface ILockStatement : IStatement, IHasIlOffset
	{
		IExpression Expression { get; set; }
		IBlockStatement Body { get; set; }
		int ReleaseIlOffset { get; set; }
	}
}
