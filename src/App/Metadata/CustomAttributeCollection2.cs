/*
 * Exposes a fixed array of custom attributes as a collection, where a null array counts as empty.
 * Add, AddRange, Insert, Remove and RemoveAt throw NotSupportedException. Clear drops the array,
 * and the indexer setter writes into it. GetEmpty returns one shared instance built with a null
 * array in the static constructor.
 */
namespace App.Metadata
{
	using System;
	using System.Collections;

	using Reflector;
	using Reflector.CodeModel;

	internal sealed class CustomAttributeCollection2 : ICustomAttributeCollection, ICollection, IEnumerable
	{
		/// <summary>
		/// Shared by every caller of GetEmpty. Clearing it only sets its array to null again, so it
		/// stays empty.
		/// </summary>
		private static readonly ICustomAttributeCollection empty;

		private ICustomAttribute[] attributes;

		/// <summary>
		/// The array is kept by reference, not copied, so indexer writes change the caller's array
		/// too.
		/// </summary>
		public CustomAttributeCollection2(ICustomAttribute[] oValue)
		{
			this.attributes = oValue;
		}

		/// <summary>
		/// A null array yields the shared empty enumerator rather than failing.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			if (this.attributes == null)
			{
				return EmptyEnumerator.GetInstance();
			}
			return this.attributes.GetEnumerator();
		}

		public void Clear()
		{
			this.attributes = null;
		}

		public void Add(ICustomAttribute oArgument)
		{
			throw new NotSupportedException();
		}

		public void AddRange(ICollection oCollection)
		{
			throw new NotSupportedException();
		}

		public void Remove(ICustomAttribute oArgument)
		{
			throw new NotSupportedException();
		}

		public void Insert(int iIndex, ICustomAttribute oValue)
		{
			throw new NotSupportedException();
		}

		public void RemoveAt(int iIndex)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Array.IndexOf compares using Equals, so an equal attribute counts as contained even if
		/// it is not the same object.
		/// </summary>
		public bool Contains(ICustomAttribute oArgument)
		{
			if (this.attributes == null)
			{
				return false;
			}
			return Array.IndexOf(this.attributes, oArgument, 0, this.attributes.Length) != -1;
		}

		public int IndexOf(ICustomAttribute oArgument)
		{
			if (this.attributes == null)
			{
				return -1;
			}
			return Array.IndexOf(this.attributes, oArgument, 0, this.attributes.Length);
		}

		public int Count
		{
			get
			{
				if (this.attributes != null)
				{
					return this.attributes.Length;
				}
				return 0;
			}
		}

		public ICustomAttribute this[int iIndex]
		{
			get
			{
				return this.attributes[iIndex];
			}
			set
			{
				this.attributes[iIndex] = value;
			}
		}

		public bool IsSynchronized
		{
			get
			{
				if (this.attributes != null)
				{
					return this.attributes.IsSynchronized;
				}
				return false;
			}
		}

		public object SyncRoot
		{
			get
			{
				if (this.attributes != null)
				{
					return this.attributes.SyncRoot;
				}
				return null;
			}
		}

		/// <summary>
		/// With a null array nothing is copied and the target array is left untouched.
		/// </summary>
		public void CopyTo(Array oArray, int iIndex)
		{
			if (this.attributes != null)
			{
				this.attributes.CopyTo(oArray, iIndex);
			}
		}

		public static ICustomAttributeCollection GetEmpty()
		{
			return empty;
		}

		static CustomAttributeCollection2()
		{
			empty = new CustomAttributeCollection2(null);
		}
	}
}
