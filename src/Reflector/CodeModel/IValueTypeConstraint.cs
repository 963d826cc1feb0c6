using System;

namespace Reflector.CodeModel
{
	/// <summary>
	/// Adds no members, so it is told apart from other constraints only by its type.
	/// </summary>
	public interface IValueTypeConstraint : IType, IComparable
	{
	}
}
