/*
 * An indexer access node: a property reference target and its index expressions.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(768)]
	public interface IPropertyIndexerExpression : IExpression, IHasIlOffset
	{
		IPropertyReferenceExpression Target { get; set; }
		IExpressionCollection Indices { get; }
	}
}
