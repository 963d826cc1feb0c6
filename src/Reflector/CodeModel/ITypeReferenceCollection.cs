/*
 * Typed list of type references over ICollection with add, insert, remove, index and lookup
 * members; AddRange accepts any ICollection, so its elements are unchecked.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(793)]
	public interface ITypeReferenceCollection : ICollection
	{
		void Clear();
		void Add(ITypeReference value);
		void AddRange(ICollection value);
		void Remove(ITypeReference value);
		void Insert(int index, ITypeReference value);
		ITypeReference this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(ITypeReference value);
		int IndexOf(ITypeReference value);
	}
}
