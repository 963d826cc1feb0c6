/*
 * A protected-region node: try block, catch clauses, fault block and finally block.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(788)]
	public interface ITryCatchFinallyStatement : IStatement, IHasIlOffset
	{
		IBlockStatement Try { get; set; }
		IBlockStatement Fault { get; set; }
		IBlockStatement Finally { get; set; }
		ICatchClauseCollection CatchClauses { get;}
	}
}
