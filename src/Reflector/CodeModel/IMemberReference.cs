/*
 * Base reference to a member by name and declaring type, comparable.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(531)]
	public interface IMemberReference : IComparable
	{
		IType DeclaringType { get; set; }
		string Name { get; set; }
	}
}
