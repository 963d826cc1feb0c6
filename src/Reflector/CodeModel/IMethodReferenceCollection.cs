/*
 * Typed list of method references over ICollection with add, insert, remove and lookup members;
 * AddRange accepts any ICollection, so element types go unchecked by its signature.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(616)]
	public interface IMethodReferenceCollection : ICollection
	{
		void Clear();
		void Add(IMethodReference value);
		void AddRange(ICollection value);
		void Remove(IMethodReference value);
		void Insert(int index, IMethodReference value);
		IMethodReference this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(IMethodReference value);
		int IndexOf(IMethodReference value);
	}
}
