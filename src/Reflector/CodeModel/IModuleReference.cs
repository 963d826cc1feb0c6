/*
 * A module reference by name, with a Context module and Resolve returning an IModule.
 */
using SmartAssembly.SmartExceptionsCore;
using System;

namespace Reflector.CodeModel
{
	[TypeId(625)]
	public interface IModuleReference : IComparable
	{
		IModule Context { get; set; }
		IModule Resolve();
		string Name { get; set;}
	}
}
