/*
 * Typed list of type declarations over ICollection with add, insert, remove, index and lookup
 * members; AddRange accepts any ICollection, so its elements are not typed.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(789)]
	public interface ITypeDeclarationCollection : ICollection
	{
		void Clear();
		void Add(ITypeDeclaration value);
		void AddRange(ICollection value);
		void Remove(ITypeDeclaration value);
		void Insert(int index, ITypeDeclaration value);
		ITypeDeclaration this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(ITypeDeclaration value);
		int IndexOf(ITypeDeclaration value);
	}
}
