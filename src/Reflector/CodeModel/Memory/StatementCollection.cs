/*
 * Forwards every IStatement list operation to a private ArrayList, which owns growth, shifting and
 * equality-based searching. The collection reports itself as its SyncRoot but takes no lock.
 */
namespace Reflector.CodeModel.Memory
{
	using System;
	using System.Collections;

	public sealed class StatementCollection : IStatementCollection
	{
		public IEnumerator GetEnumerator()
		{
			return this.statements.GetEnumerator();
		}

		public int Count
		{
			get
			{
				return this.statements.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			this.statements.CopyTo(array, index);
		}

		public void CopyTo(IStatement[] array, int index)
		{
			this.statements.CopyTo(array, index);
		}

		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}

		public object SyncRoot
		{
			get
			{
				return this;
			}
		}

		public void Clear()
		{
			this.statements.Clear();
		}

		public void Add(IStatement value)
		{
			this.statements.Add(value);
		}

		public void AddRange(ICollection value)
		{
			// Appends the elements of value in their enumeration order after the current ones.
			this.statements.AddRange(value);
		}

		public void Remove(IStatement value)
		{
			this.statements.Remove(value);
		}

		public void RemoveAt(int index)
		{
			// Later elements shift down one place, so removing index 0 from [a, b, c] leaves [b,
			// c].
			this.statements.RemoveAt(index);
		}

		public void Insert(int index, IStatement value)
		{
			this.statements.Insert(index, value);
		}

		public bool Contains(IStatement value)
		{
			return this.statements.Contains(value);
		}

		public int IndexOf(IStatement value)
		{
			return this.statements.IndexOf(value);
		}

		public IStatement this[int index]
		{
			get
			{
				// The cast throws InvalidCastException if the stored element is not an IStatement.
				return (IStatement)this.statements[index];
			}
			set
			{
				this.statements[index] = value;
			}
		}
		private ArrayList statements = new ArrayList(0);
		public StatementCollection()
		{
		}
	}
}
