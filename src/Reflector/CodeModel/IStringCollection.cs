/*
 * Typed string list over ICollection; RemoveAt takes an index even though its parameter is named
 * value, and AddRange accepts any ICollection.
 */
using SmartAssembly.SmartExceptionsCore;
using System.Collections;

namespace Reflector.CodeModel
{
	[TypeId(507)]
	public interface IStringCollection : ICollection
	{
		void Clear();
		void Add(string value);
		void AddRange(ICollection value);
		void Remove(string value);
		void Insert(int index, string value);
		string this[int index] { get; set; }
		void RemoveAt(int value);
		bool Contains(string value);
		int IndexOf(string value);
	}
}
