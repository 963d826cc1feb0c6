/*
 * Holds the options pages as an ordered list. The manager creates one PropertyPageCollection when
 * it is built and returns that same instance from OptionsPages on every call, so pages added
 * through it stay for the manager's lifetime. The nested collection is a thin typed wrapper over
 * an ArrayList: it forwards each call and reports any exception with its arguments before
 * rethrowing.
 */
namespace Configuration2
{
    using Diagnostics;
    using Reflector;
    using System;
    using System.Collections;
    using SmartAssembly.SmartExceptionsCore;

    [TypeId(0x17f)]
    internal sealed class PropertyPageManager : IPropertyPageManager
    {
        /// <summary>
        /// Set by the field initializer and not reassigned in this class, so callers may keep hold
        /// of the returned collection.
        /// </summary>
        private IPropertyPageCollection optionsPages = new PropertyPageCollection();

        public PropertyPageManager()
        {
            try
            {
            }
            catch (Exception exception1)
            {
                ExceptionReporter.Report(exception1, 3867, this);
                throw;
            }
        }

        public IPropertyPageCollection OptionsPages
        {
            get
            {
                try
                {
                    return this.optionsPages;
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 3866, this);
                    throw;
                }
            }
        }

        [TypeId(385)]
        private sealed class PropertyPageCollection : IPropertyPageCollection, ICollection, IEnumerable
        {
            /// <summary>
            /// The backing list, in insertion order. It is a plain ArrayList without its own
            /// synchronization.
            /// </summary>
            private ArrayList items = new ArrayList();

            public PropertyPageCollection()
            {
                try
                {
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 3883, this);
                    throw;
                }
            }

            /// <summary>
            /// Appends at the end. ArrayList accepts null and the same page twice, and no check is
            /// made here.
            /// </summary>
            public void Add(IPropertyPage A_1)
            {
                try
                {
                    this.items.Add(A_1);
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 3873, this, A_1);
                    throw;
                }
            }

            /// <summary>
            /// Copies the pages in list order, starting at the given array index. ArrayList throws
            /// if the array is too short or multidimensional, or if the index is negative.
            /// </summary>
            public void CopyTo(Array A_1, int A_2)
            {
                try
                {
                    this.items.CopyTo(A_1, A_2);
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 3878, this, A_1, A_2);
                    throw;
                }
            }

            /// <summary>
            /// The ArrayList enumerator throws InvalidOperationException if the list changes while
            /// it is being walked.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                try
                {
                    return this.items.GetEnumerator();
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 3882, this);
                    throw;
                }
            }

            /// <summary>
            /// The index may range from 0 to Count; passing Count appends the page.
            /// </summary>
            public void Insert(int A_1, IPropertyPage A_2)
            {
                try
                {
                    this.items.Insert(A_1, A_2);
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 3874, this, A_1, A_2);
                    throw;
                }
            }

            /// <summary>
            /// Removes only the first equal entry and does nothing if the page is absent.
            /// </summary>
            public void Remove(IPropertyPage A_1)
            {
                try
                {
                    this.items.Remove(A_1);
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 3875, this, A_1);
                    throw;
                }
            }

            /// <summary>
            /// Throws ArgumentOutOfRangeException for an index below 0 or at or above Count.
            /// </summary>
            public void RemoveAt(int A_1)
            {
                try
                {
                    this.items.RemoveAt(A_1);
                }
                catch (Exception exception1)
                {
                    ExceptionReporter.Report(exception1, 3876, this, A_1);
                    throw;
                }
            }

            /// <summary>
            /// Read-only access. Add and Insert take only IPropertyPage, so the cast does not fail
            /// on entries added through them.
            /// </summary>
            public IPropertyPage this[int A_1]
            {
                get
                {
                    try
                    {
                        return (IPropertyPage) this.items[A_1];
                    }
                    catch (Exception exception1)
                    {
                        ExceptionReporter.Report(exception1, 3877, this, A_1);
                        throw;
                    }
                }
            }

            public int Count
            {
                get
                {
                    try
                    {
                        return this.items.Count;
                    }
                    catch (Exception exception1)
                    {
                        ExceptionReporter.Report(exception1, 3879, this);
                        throw;
                    }
                }
            }

            /// <summary>
            /// Reports the ArrayList's own flag, which is false for a list made with new
            /// ArrayList(). Thread-safe access has to lock SyncRoot.
            /// </summary>
            public bool IsSynchronized
            {
                get
                {
                    try
                    {
                        return this.items.IsSynchronized;
                    }
                    catch (Exception exception1)
                    {
                        ExceptionReporter.Report(exception1, 3881, this);
                        throw;
                    }
                }
            }

            public object SyncRoot
            {
                get
                {
                    try
                    {
                        return this.items.SyncRoot;
                    }
                    catch (Exception exception1)
                    {
                        ExceptionReporter.Report(exception1, 3880, this);
                        throw;
                    }
                }
            }
        }
    }
}
