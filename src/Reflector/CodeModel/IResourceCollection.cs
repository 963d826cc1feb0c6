/*
 * Typed list of resources over ICollection with add, insert, remove and lookup; AddRange takes any
 * ICollection, so it is untyped.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(500)]
	public interface IResourceCollection : ICollection
	{
		void Clear();
		void Add(IResource value);
		void AddRange(ICollection value);
		void Remove(IResource value);
		void Insert(int index, IResource value);
		IResource this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(IResource value);
		int IndexOf(IResource value);
	}
}
