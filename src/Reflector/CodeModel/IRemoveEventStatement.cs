/*
 * A statement detaching a listener expression from an event reference.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(776)]
	public interface IRemoveEventStatement : IStatement, IHasIlOffset
	{
		IEventReferenceExpression Event { get; set; }
		IExpression Listener { get; set; }
	}
}
