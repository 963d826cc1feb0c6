using System;

namespace Reflector.CodeModel
{
	/// <summary>
	/// Adds no members. A declaration combines a member reference with attributes and
	/// documentation.
	/// </summary>
	public interface IMemberDeclaration : IMemberReference, IComparable, ICustomAttributeProvider, IDocumentationProvider
	{
	}
}
