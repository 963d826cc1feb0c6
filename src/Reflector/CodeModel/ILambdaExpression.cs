/*
 * A lambda node holding parameter declarations, one expression body and a
 * CapturedMethodDeclaration.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(749)]
	public interface ILambdaExpression : IExpression, IHasIlOffset
	{
		IVariableDeclarationCollection Parameters { get; }
		IExpression Body { get; set; }
		IMethodDeclaration CapturedMethodDeclaration { get; set; }
	}
}
