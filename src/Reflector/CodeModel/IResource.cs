/*
 * A module resource with a name and visibility, comparable.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(727)]
	public interface IResource : IComparable
	{
		IModule Module { get; set; }
		ResourceVisibility Visibility { get; set; }
		string Name { get; set; }
	}
}
