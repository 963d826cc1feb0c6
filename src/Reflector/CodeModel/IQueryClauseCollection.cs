/*
 * Typed list of query clauses over ICollection with add, insert, remove and lookup; AddRange
 * accepts any ICollection, unchecked by its signature.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(771)]
	public interface IQueryClauseCollection : ICollection
	{
		void Clear();
		void Add(IQueryClause value);
		void AddRange(ICollection value);
		void Remove(IQueryClause value);
		void Insert(int index, IQueryClause value);
		IQueryClause this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(IQueryClause value);
		int IndexOf(IQueryClause value);
	}
}
