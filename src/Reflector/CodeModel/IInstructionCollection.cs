/*
 * Typed list of instructions over ICollection with add, insert, remove and index members; AddRange
 * accepts any ICollection, so its elements are not typed by the signature.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(601)]
	public interface IInstructionCollection : ICollection
	{
		void Clear();
		void Add(IInstruction value);
		void AddRange(ICollection values);
		void Remove(IInstruction value);
		void Insert(int index, IInstruction value);
		IInstruction this[int index] { get; set; }
		void RemoveAt(int index);
		bool Contains(IInstruction value);
		int IndexOf(IInstruction value);
	}
}
