/*
 * Keeps an ordered list of assembly path strings, tells subscribers when it changes and mirrors it
 * into a configuration section. All edits go through the nested PathCollection returned by
 * GetItems. Add raises the item-added event, while Clear and Remove raise the list-changed event,
 * and each first rewrites the whole section through SaveConfiguration. LoadConfiguration fills the
 * list from a section and attaches that section only afterwards, so loading writes nothing back.
 */
using System;
using SmartAssembly.SmartExceptionsCore;

namespace Configuration2
{
    using Reflector.CodeModel;
    using Diagnostics;
    [TypeId(163)]
    internal sealed partial class ItemSource : IListNotifier
    {
        /// <summary>
        /// Subscribers are held in two separate delegates; the add and remove methods below combine
        /// or detach handlers, and detaching a handler that was never added has no effect.
        /// </summary>
        private EventHandler listChanged;
        private EventHandler itemAdded;

        /// <summary>
        /// Null until LoadConfiguration finishes; while null, changes still raise events but are
        /// not saved.
        /// </summary>
        private Reflector.IConfiguration configuration;
        #region Nested type: PathCollection
        /// <summary>
        /// Every change calls back into the owner's private notification methods, which a nested
        /// class is allowed to reach.
        /// </summary>
        [SmartAssembly.SmartExceptionsCore.TypeId(165)]
        private sealed class PathCollection : IStringCollection2, System.Collections.ICollection, System.Collections.IEnumerable
        {
            private ItemSource owner;
            private System.Collections.ArrayList items = new System.Collections.ArrayList(0);

            public PathCollection(ItemSource configuration)
            {
                try
                {
                    this.owner = configuration;
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 835, this, configuration);
                    throw;
                }
            }

            public System.Collections.IEnumerator GetEnumerator()
            {
                try
                {
                    return this.items.GetEnumerator();
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 836, this);
                    throw;
                }
            }

            public void Clear()
            {
                try
                {
                    this.items.Clear();
                    this.owner.OnListChanged(EventArgs.Empty);
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 837, this);
                    throw;
                }
            }
            /// <summary>
            /// Appends even if the path is already present, so duplicates are kept and each is
            /// saved under its own key.
            /// </summary>
            public void Add(string path)
            {
                try
                {
                    this.items.Add(path);
                    this.owner.OnItemAdded(EventArgs.Empty);
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 838, this, path);
                    throw;
                }
            }
            /// <summary>
            /// Removes only the first equal string. It still saves and raises list-changed when the
            /// path was absent.
            /// </summary>
            public void Remove(string path)
            {
                try
                {
                    this.items.Remove(path);
                    this.owner.OnListChanged(EventArgs.Empty);
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 839, this, path);
                    throw;
                }
            }


            /// <summary>
            /// Uses string equality, so paths that differ only in letter case count as different.
            /// </summary>
            public bool Contains(string path)
            {
                try
                {
                    return this.items.Contains(path);
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 840, this, path);
                    throw;
                }
            }

            /// <summary>
            /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from the ArrayList,
            /// which is reported and rethrown.
            /// </summary>
            public string this [int index]
            {
                get
                {
                    try
                    {
                        return (string) this.items[index];
                    }
                    catch (Exception exc)
                    {
                        ExceptionReporter.Report(exc, 841, this, index);
                        throw;
                    }
                }
            }

            public void CopyTo(Array array, int index)
            {
                try
                {
                    this.items.CopyTo(array, index);
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 842, this, array, index);
                    throw;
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
                    catch (Exception exc)
                    {
                        ExceptionReporter.Report(exc, 843, this);
                        throw;
                    }
                }
            }

            /// <summary>
            /// Both this and SyncRoot pass through the inner ArrayList's values, so locking
            /// SyncRoot guards the same list the collection uses.
            /// </summary>
            public bool IsSynchronized
            {
                get
                {
                    try
                    {
                        return this.items.IsSynchronized;
                    }
                    catch (Exception exc)
                    {
                        ExceptionReporter.Report(exc, 844, this);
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
                    catch (Exception exc)
                    {
                        ExceptionReporter.Report(exc, 845, this);
                        throw;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// A field initializer cannot refer to this, so the collection that needs this instance as
        /// its owner is created here.
        /// </summary>
        public ItemSource()
        {
            try
            {
                this.assemblyPaths = new PathCollection(this);
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 825, this);
                throw;
            }
        }

        private PathCollection assemblyPaths;

        public IStringCollection2 GetItems()
        {
            return this.assemblyPaths;
        }

        public void AddListChangedHandler(EventHandler handler)
        {
            this.listChanged += handler;
        }

        public void RemoveListChangedHandler(EventHandler handler)
        {
            this.listChanged -= handler;
        }

        public void AddItemAddedHandler(EventHandler handler)
        {
            this.itemAdded += handler;
        }

        public void RemoveItemAddedHandler(EventHandler handler)
        {
            this.itemAdded -= handler;
        }

        /// <summary>
        /// Reads the list from the section's "0", "1", ... entries; from then on every change is
        /// written back to the section.
        /// </summary>
        public void LoadConfiguration(Reflector.IConfiguration value)
        {
            // Detaching the section first means the Clear and Add calls below write to no section,
            // neither the previously loaded one nor the one being read. They still raise events,
            // so subscribers see one list-changed and then one item-added per entry.
            this.configuration = null;
            this.assemblyPaths.Clear();
            // Reading stops at the first missing key: with keys 0, 1 and 3, only two paths load.
            // Keys use the invariant culture so they match what SaveConfiguration writes.
            for (int i = 0; value.HasProperty(i.ToString(System.Globalization.CultureInfo.InvariantCulture)); i++)
            {
                this.assemblyPaths.Add(value.GetProperty(i.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            }
            this.configuration = value;
        }

        private void SaveConfiguration()
        {
            if (this.configuration != null)
            {
                // The section is cleared before rewriting so no stale higher-numbered key survives
                // a removal; two paths leave exactly keys 0 and 1.
                this.configuration.Clear();
                for (int i = 0; i < this.assemblyPaths.Count; i++)
                {
                    this.configuration.SetProperty(i.ToString(System.Globalization.CultureInfo.InvariantCulture), this.assemblyPaths[i]);
                }
            }
        }

        private void OnListChanged(EventArgs e)
        {
            // Saving comes before notification, so handlers already find the section matching the
            // list.
            this.SaveConfiguration();
            if (this.listChanged != null)
            {
                this.listChanged(this, e);
            }
        }

        private void OnItemAdded(EventArgs e)
        {
            this.SaveConfiguration();
            if (this.itemAdded != null)
            {
                this.itemAdded(this, e);
            }
        }
    }

}
