/*
 * Typed list of statements over ICollection with add, insert, remove and lookup; AddRange accepts
 * any ICollection, unchecked by its signature.
 */
using System.Collections;
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(782)]
	public interface IStatementCollection : ICollection
	{
		void Clear();
		void Add(IStatement value);
		void AddRange(ICollection statements);
		void Remove(IStatement value);
		void Insert(int index, IStatement value);
		IStatement this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(IStatement value);
		int IndexOf(IStatement value);
	}
}
