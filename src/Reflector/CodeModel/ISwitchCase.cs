/*
 * One switch case, exposing only its block body here.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(709)]
	public interface ISwitchCase
	{
		IBlockStatement Body { get; set; }
	}
}
