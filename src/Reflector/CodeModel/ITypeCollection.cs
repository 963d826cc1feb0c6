/*
 * Typed list of types over ICollection with add, insert, remove and lookup; AddRange accepts any
 * ICollection, unchecked by its signature.
 */
using System.Collections;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(621)]
	public interface ITypeCollection : ICollection
	{
		void Clear();
		void Add(IType value);
		void AddRange(ICollection types);
		void Remove(IType value);
		void Insert(int index, IType value);
		IType this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(IType value);
		int IndexOf(IType value);
	}
}
