/*
 * A property access node: target expression and referenced property.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(769)]
	public interface IPropertyReferenceExpression : IExpression, IHasIlOffset
	{
		IExpression Target { get; set; }
		IPropertyReference Property { get; set; }
	}
}
