/*
 * Wraps an IType array as a read-only type collection. Lookups, counting and copying read the
 * array, while Clear, Add, AddRange, Remove, Insert and RemoveAt throw. A null array behaves as
 * empty, and one shared null-backed instance serves as the empty list. The array is held by
 * reference, so the indexer setter and the caller act on the same storage.
 */
using Reflector;
using Reflector.CodeModel;
using System;
using System.Collections;

namespace App.Metadata
{
    internal sealed class TypeList : ITypeCollection, ICollection, IEnumerable
    {
        /// <summary>
        /// Shared empty instance, created once by the static constructor with a null array.
        /// </summary>
        private static readonly ITypeCollection _empty;
        private IType[] _types;

        public TypeList(IType[] types)
        {
            this._types = types;
        }

        public IEnumerator GetEnumerator()
        {
            if (this._types == null)
            {
                // A null array enumerates through the shared empty enumerator.
                return EmptyEnumerator.GetInstance();
            }
            return this._types.GetEnumerator();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public void Add(IType value)
        {
            throw new NotSupportedException();
        }

        public void AddRange(ICollection values)
        {
            throw new NotSupportedException();
        }

        public void Remove(IType value)
        {
            throw new NotSupportedException();
        }

        public void Insert(int index, IType value)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        public bool Contains(IType value)
        {
            if (this._types == null)
            {
                return false;
            }

            // Array.IndexOf matches elements through their Equals, so structurally equal types
            // count as present.
            return (Array.IndexOf(this._types, value, 0, this._types.Length) != -1);
        }

        public int IndexOf(IType value)
        {
            if (this._types == null)
            {
                return -1;
            }

            return Array.IndexOf(this._types, value, 0, this._types.Length);
        }

        public int Count
        {
            get
            {
                if (this._types == null)
                {
                    return 0;
                }
                return this._types.Length;
            }
        }

        public IType this[int index]
        {
            get
            {
                return this._types[index];
            }
            set
            {
                // Writes through to the array that was passed to the constructor.
                this._types[index] = value;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                if (this._types != null)
                {
                    return this._types.IsSynchronized;
                }
                return false;
            }
        }

        public object SyncRoot
        {
            get
            {
                if (this._types != null)
                {
                    return this._types.SyncRoot;
                }
                // With no array there is no sync root, so null is returned.
                return null;
            }
        }

        public void CopyTo(Array array, int index)
        {
            if (this._types != null)
            {
                // Nothing is copied when the array is null.
                this._types.CopyTo(array, index);
            }
        }

        public static ITypeCollection GetEmpty()
        {
            return _empty;
        }

        static TypeList()
        {
            _empty = new TypeList(null);
        }
    }
}
