/*
 * Wraps an ArrayList of IExpression values and forwards each list operation to it, so growth,
 * shifting and removal are left to ArrayList. Elements are stored as object, so the indexer getter
 * casts each one back.
 */
namespace Reflector.CodeModel.Memory
{
	using System;
	using System.Collections;

	public sealed class ExpressionCollection : IExpressionCollection
	{
		public IEnumerator GetEnumerator()
		{
			// The ArrayList enumerator throws InvalidOperationException on MoveNext once the list
			// has been changed after the enumerator was obtained.
			return this.expressions.GetEnumerator();
		}

		public int Count
		{
			get
			{
				return this.expressions.Count;
			}
		}

		public void CopyTo(Array array, int index)
		{
			this.expressions.CopyTo(array, index);
		}

		public void CopyTo(IExpression[] array, int index)
		{
			this.expressions.CopyTo(array, index);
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
			this.expressions.Clear();
		}

		public void Add(IExpression value)
		{
			this.expressions.Add(value);
		}

		public void AddRange(ICollection value)
		{
			this.expressions.AddRange(value);
		}

		public void Remove(IExpression value)
		{
			// Removes only the first Equals match and does nothing when none is found.
			this.expressions.Remove(value);
		}

		public void RemoveAt(int index)
		{
			this.expressions.RemoveAt(index);
		}

		public void Insert(int index, IExpression value)
		{
			this.expressions.Insert(index, value);
		}

		public bool Contains(IExpression value)
		{
			return this.expressions.Contains(value);
		}

		public int IndexOf(IExpression value)
		{
			return this.expressions.IndexOf(value);
		}

		public IExpression this[int index]
		{
			get
			{
				return (IExpression)this.expressions[index];
			}
			set
			{
				this.expressions[index] = value;
			}
		}
		/// <summary>
		/// Starts with capacity 0, and the list grows on the first Add.
		/// </summary>
		private ArrayList expressions = new ArrayList(0);
		public ExpressionCollection()
		{
		}
	}
}
