using System;

namespace Reflector.CodeModel
{
	/// <summary>
	/// A function pointer type; its signature is the IMethodSignature part.
	/// </summary>
	public interface IFunctionPointer : IType, IComparable, IMethodSignature
	{
	}
}
