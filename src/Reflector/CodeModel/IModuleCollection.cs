/*
 * Typed list of modules over ICollection with add, insert, remove and lookup; AddRange takes any
 * ICollection, unchecked by its signature.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(760)]
	public interface IModuleCollection : ICollection
	{
		void Clear();
		void Add(IModule value);
		void AddRange(ICollection value);
		void Remove(IModule value);
		void Insert(int index, IModule value);
		IModule this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(IModule value);
		int IndexOf(IModule value);
	}
}
