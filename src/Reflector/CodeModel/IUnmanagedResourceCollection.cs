/*
 * Typed list of unmanaged resources over ICollection with add, insert, remove, index and lookup
 * members; AddRange accepts any ICollection, so its elements are not typed by the signature.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(797)]
	public interface IUnmanagedResourceCollection : ICollection
	{
		void Clear();
		void Add(IUnmanagedResource value);
		void AddRange(ICollection values);
		void Remove(IUnmanagedResource value);
		void Insert(int index, IUnmanagedResource value);
		IUnmanagedResource this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(IUnmanagedResource value);
		int IndexOf(IUnmanagedResource value);
	}
}
