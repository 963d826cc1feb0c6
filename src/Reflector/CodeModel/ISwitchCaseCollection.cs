/*
 * Typed list of switch cases over ICollection with add, insert, remove and lookup; AddRange
 * accepts any ICollection, unchecked by its signature.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(783)]
	public interface ISwitchCaseCollection : ICollection
	{
		void Clear();
		void Add(ISwitchCase value);
		void AddRange(ICollection value);
		void Remove(ISwitchCase value);
		void Insert(int index, ISwitchCase value);
		ISwitchCase this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(ISwitchCase value);
		int IndexOf(ISwitchCase value);
	}
}
