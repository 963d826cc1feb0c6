/*
 * Typed list of module references over ICollection with add, insert, remove, index and lookup
 * members; AddRange accepts any ICollection, so its element types are not enforced.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(761)]
	public interface IModuleReferenceCollection : ICollection
	{
		void Clear();
		void Add(IModuleReference value);
		void AddRange(ICollection value);
		void Remove(IModuleReference value);
		void Insert(int index, IModuleReference value);
		IModuleReference this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(IModuleReference value);
		int IndexOf(IModuleReference value);
	}
}
