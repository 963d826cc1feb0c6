/*
 * Typed list of parameter declarations over ICollection with add, insert, remove, index and lookup
 * members; AddRange accepts any ICollection, so its elements are not typed by the signature.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(614)]
	public interface IParameterDeclarationCollection : ICollection
	{
		void Clear();
		void Add(IParameterDeclaration value);
		void AddRange(ICollection value);
		void Remove(IParameterDeclaration value);
		void Insert(int index, IParameterDeclaration value);
		IParameterDeclaration this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(IParameterDeclaration value);
		int IndexOf(IParameterDeclaration value);
	}
}
