using System;

namespace Reflector.CodeModel
{
	/// <summary>
	/// Root of every type node: references, declarations, arrays, pointers, modifiers, generic
	/// parameters and arguments, constraints and function pointers.
	/// </summary>
	public interface IType : IComparable
	{
	}
}
