/*
 * Typed list of method declarations over ICollection with add, insert, remove, index and lookup
 * members; AddRange takes an untyped ICollection, so its elements are not checked by the
 * signature.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(660)]
	public interface IMethodDeclarationCollection : ICollection
	{
		void Clear();
		void Add(IMethodDeclaration value);
		void AddRange(ICollection value);
		void Remove(IMethodDeclaration value);
		void Insert(int index, IMethodDeclaration value);
		IMethodDeclaration this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(IMethodDeclaration value);
		int IndexOf(IMethodDeclaration value);
	}
}
