using System;

namespace Reflector.CodeModel
{
	/// <summary>
	/// Adds no members. The expression carries nothing beyond its IL offset.
	/// </summary>
	public interface IThisReferenceExpression : IExpression, IHasIlOffset
	{
	}
}
