/*
 * Typed list of property declarations over ICollection with add, insert, remove, index and lookup
 * members; AddRange accepts any ICollection, so its element types are not checked by the
 * signature.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(662)]
	public interface IPropertyDeclarationCollection : ICollection
	{
		void Clear();
		void Add(IPropertyDeclaration value);
		void AddRange(ICollection value);
		void Remove(IPropertyDeclaration value);
		void Insert(int index, IPropertyDeclaration value);
		IPropertyDeclaration this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(IPropertyDeclaration value);
		int IndexOf(IPropertyDeclaration value);
	}
}
