/*
 * Keeps the application's list of loaded assemblies and tells listeners when that list changes.
 * LoadFile builds an AssemblyModel from a path and returns an entry already held when one matches,
 * otherwise it adds the new model. Load only searches held entries and then falls back to the
 * Resolver. Unload removes an entry and then disposes it. All list changes made through the nested
 * AssemblyCollection's Add, Insert, Remove and RemoveAt call back into the owning manager, which
 * raises AssemblyLoaded or AssemblyUnloaded. Every method, accessor and constructor reports any
 * exception with a numeric code and its local values, then rethrows it unchanged.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Runtime.CompilerServices;
using SmartAssembly.SmartExceptionsCore;
using Reflector;
using Reflector.CodeModel;
using Diagnostics;

namespace App.Metadata
{
    /// <summary>
    /// Implements IAssemblyManager over a single AssemblyCollection; the resolver, comparer and
    /// symbols flag are plain settings stored in fields.
    /// </summary>
    [TypeId(0x1fe)]
	internal sealed class AssemblyManager : IAssemblyManager
	{
        /// <summary>
        /// Raised after an assembly is added or inserted through the collection, with the manager
        /// as sender and EventArgs.Empty, so handlers are not told which assembly arrived.
        /// </summary>
        public event EventHandler AssemblyLoaded
        {
            // Synchronized makes add and remove lock on this instance, so two concurrent
            // subscriptions cannot both read the old field and lose one handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                try
                {
                    // Combine returns a new delegate: with a null field the result is just the
                    // handler, and a null handler leaves the field as it was.
                    this.assemblyLoaded = (EventHandler)Delegate.Combine(this.assemblyLoaded, value);
                    return;
                }
                catch (Exception exception)
                {
                    // The bare throw after reporting rethrows the original exception with its
                    // stack trace intact.
                    ExceptionReporter.Report(exception, 0x1376, this, value);
                    throw;
                }
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                try
                {
                    // Remove drops the last matching handler and leaves the field unchanged when
                    // the handler is absent; removing the only handler sets the field back to
                    // null, which the Raise methods check for.
                    this.assemblyLoaded = (EventHandler)Delegate.Remove(this.assemblyLoaded, value);
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1377, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Raised after Remove or RemoveAt on the collection, so Unload raises it once and Clear
        /// raises it once per removed entry.
        /// </summary>
        public event EventHandler AssemblyUnloaded
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                try
                {
                    this.assemblyUnloaded = (EventHandler)Delegate.Combine(this.assemblyUnloaded, value);
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1378, this, value);
                    throw;
                }
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                try
                {
                    this.assemblyUnloaded = (EventHandler)Delegate.Remove(this.assemblyUnloaded, value);
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1379, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Starts with an empty collection bound back to this manager, no resolver and symbols off;
        /// the comparer stays null until it is set.
        /// </summary>
        public AssemblyManager()
        {
            try
            {
                this.assemblies = new AssemblyManager.AssemblyCollection(this);
                this.resolver = null;
                this.symbols = false;
                return;
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 0x137A, this);
                throw;
            }
        }

	    /// <summary>
	    /// Returns the first held assembly that has no Status and equals the reference; failing
	    /// that, it asks the Resolver; with no resolver it returns null. Matching calls
	    /// reference.Equals on each held entry, and the status argument only reaches the resolver.
	    /// Load itself never adds the result to the collection.
	    /// </summary>
	    public IAssembly Load(IAssemblyReference reference, string status)
		{
		    int index = 0;
			try
			{
				for (index = 0; index < this.assemblies.Count; index++)
				{
					// A null or empty Status marks an entry that can be matched; an entry carrying
					// any status text is passed over even if it would be equal.
					if (this.assemblies[index].Status == null || this.assemblies[index].Status.Length == 0)
					{
						if (reference.Equals(this.assemblies[index]))
						{
							return this.assemblies[index];
						}
					}
				}
				// Использует свойство 'Resolver'
				if (this.Resolver != null)
				{
                    // Использует свойство 'Resolver'
					return this.Resolver.Resolve(reference, status);
				}
				// Null means no held entry matched and no resolver is set, so callers must handle
				// it.
				return null;
			}
			catch (Exception exception)
			{
                // The index is reported so that the log shows how far the scan had got.
                ExceptionReporter.Report(exception, 0x137B, index, this, reference, status);
				throw;
			}
		}

        /// <summary>
        /// Writing is handed entirely to AssemblyWriter.WriteAssembly; the collection is not
        /// changed and no event is raised.
        /// </summary>
        public void SaveFile(IAssembly assembly, string fileName)
        {
            try
            {
                AssemblyWriter.WriteAssembly(assembly, fileName);
                return;
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 0x137C, this, assembly, fileName);
                throw;
            }
        }
        /// <summary>
        /// Returns null for a null, empty or whitespace-only path without touching the list.
        /// Otherwise it builds a model and scans held entries, returning a held entry in place of
        /// the new model when the two are equal and both have an empty Status, or when their
        /// Locations match ignoring case. Only when nothing matches is the model added, which
        /// raises AssemblyLoaded. For example, loading a path ending Lib.DLL while lib.dll at the
        /// same folder is held returns the held entry, and no event fires.
        /// </summary>
        public IAssembly LoadFile(string file)
        {
            IAssembly assembly = null;
            int index = 0;
            try
            {
                if ((file == null) || (file.Trim().Length == 0))
                {
                    return null;
                }
                // The model is built before the duplicate scan because its Status, Equals and
                // Location are exactly what the scan compares.
                assembly = new AssemblyModel(this, file);
                for (index = 0; index < this.assemblies.Count; index++)
                {
                    // Equality is only tried when neither side carries a Status; when either side
                    // has one, only the location test below can match.
                    if (
                        ((assembly.Status == null) || (assembly.Status.Length == 0))
                            &&
                        ((this.assemblies[index].Status == null) || (this.assemblies[index].Status.Length == 0)))
                    {
                        if (assembly.Equals(this.assemblies[index]))
                        {
                            return this.assemblies[index];
                        }
                    }
                    // Both locations are lowered with the invariant culture, so the comparison
                    // does not depend on the current culture; "A.dll" and "a.DLL" count as the
                    // same file.
                    if (assembly.Location.ToLower(CultureInfo.InvariantCulture) == this.assemblies[index].Location.ToLower(CultureInfo.InvariantCulture))
                    {
                        return this.assemblies[index];
                    }
                }
                // The new assembly is in the list before AssemblyLoaded fires, so handlers can
                // already find it through Assemblies.
                this.assemblies.Add(assembly);
                return assembly;
            }
            catch (Exception exception)
            {
                // The partly built model and the scan index are reported so the failing entry can
                // be identified.
                ExceptionReporter.Report(exception, 0x137D, assembly, index, this, file);
                throw;
            }
        }

        /// <summary>
        /// Remove raises AssemblyUnloaded while the assembly is still live, and only afterwards is
        /// it disposed if it implements IDisposable. ArrayList.Remove does nothing when the
        /// assembly is not held, but the event is still raised and the object is still disposed.
        /// </summary>
        public void Unload(IAssembly assembly)
        {
            IDisposable disposable = null;
            try
            {
                this.assemblies.Remove(assembly);
                disposable = assembly as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
                return;
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 0x137E, disposable, this, assembly);
                throw;
            }
        }

        /// <summary>
        /// Returns the live collection itself, not a copy; changes made through it raise this
        /// manager's events.
        /// </summary>
        public IAssemblyCollection Assemblies
        {
            get
            {
                try
                {
                    return this.assemblies;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x137F, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// Load consults the resolver only after no held entry matched; null turns that fallback
        /// off.
        /// </summary>
        public IAssemblyResolver Resolver
        {
            get
            {
                try
                {
                    return this.resolver;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1380, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.resolver = value;
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1381, this, value);
                    throw;
                }
            }
        }

        public IAssemblyComparer Comparer
        {
            get
            {
                try
                {
                    return this.comparer;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1382, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.comparer = value;
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1383, this, value);
                    throw;
                }
            }
        }

        public bool Symbols
        {
            get
            {
                try
                {
                    return this.symbols;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1384, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    this.symbols = value;
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1385, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Invokes subscribers synchronously on the calling thread. The null check covers the case
        /// of no subscribers. A handler's exception comes back out of Add or Insert after the item
        /// is already in the list.
        /// </summary>
        protected void RaiseAssemblyLoaded(EventArgs e)
        {
            try
            {
                if (this.assemblyLoaded != null)
                {
                    this.assemblyLoaded(this, e);
                }
                return;
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 0x1386, this, e);
                throw;
            }
        }

        /// <summary>
        /// Same pattern as RaiseAssemblyLoaded; an exception from a handler surfaces from Remove,
        /// RemoveAt, Clear or Unload after the entry has already left the list.
        /// </summary>
        protected void RaiseAssemblyUnloaded(EventArgs e)
        {
            try
            {
                if (this.assemblyUnloaded != null)
                {
                    this.assemblyUnloaded(this, e);
                }
                return;
            }
            catch (Exception exception)
            {
                ExceptionReporter.Report(exception, 0x1387, this, e);
                throw;
            }
        }


        /// <summary>
        /// A list of assemblies stored in an ArrayList. Add, Insert, Remove and RemoveAt notify the
        /// owning manager so that its events fire, while reads and enumeration go straight to the
        /// ArrayList.
        /// </summary>
        [TypeId(0x200)]
        private sealed class AssemblyCollection : IAssemblyCollection, ICollection, IEnumerable
        {
            /// <summary>
            /// The owner must be non-null, since every add and remove dereferences it to raise an
            /// event; the ArrayList starts with zero capacity and grows on the first Add.
            /// </summary>
            public AssemblyCollection(AssemblyManager owner)
            {
                try
                {
                    this.manager = null;
                    this.items = new ArrayList(0);
                    this.manager = owner;
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1391, this, owner);
                    throw;
                }
            }

            /// <summary>
            /// Hands out the ArrayList's own enumerator, so changing the collection during a
            /// foreach makes the next step throw InvalidOperationException.
            /// </summary>
            public IEnumerator GetEnumerator()
            {
                try
                {
                    return this.items.GetEnumerator();
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1392, this);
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
                    catch (Exception exception)
                    {
                        ExceptionReporter.Report(exception, 0x1393, this);
                        throw;
                    }
                }
            }

            /// <summary>
            /// Copies entries in list order into array, starting at index; the array must have room
            /// for Count items from that position.
            /// </summary>
            public void CopyTo(Array array, int index)
            {
                try
                {
                    this.items.CopyTo(array, index);
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1394, this, array, index);
                    throw;
                }
            }

            /// <summary>
            /// Reflects the inner ArrayList, which is a plain unsynchronized list, so this returns
            /// false.
            /// </summary>
            public bool IsSynchronized
            {
                get
                {
                    try
                    {
                        return this.items.IsSynchronized;
                    }
                    catch (Exception exception)
                    {
                        ExceptionReporter.Report(exception, 0x1395, this);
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
                    catch (Exception exception)
                    {
                        ExceptionReporter.Report(exception, 0x1396, this);
                        throw;
                    }
                }
            }

            /// <summary>
            /// Removes entries from the last index down to 0 through RemoveAt, so each removal
            /// raises AssemblyUnloaded once and the remaining indexes stay valid. With three items,
            /// RemoveAt runs for 2, 1 and 0, and three events fire. Unlike Unload, it does not
            /// dispose the removed assemblies.
            /// </summary>
            public void Clear()
            {
                int index = 0;
                try
                {
                    for (index = this.items.Count - 1; index >= 0; index--)
                    {
                        this.RemoveAt(index);
                    }
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1397, index, this);
                    throw;
                }
            }

            /// <summary>
            /// Appends without a duplicate check, so the same assembly can be held twice;
            /// AssemblyLoaded fires after the append.
            /// </summary>
            public void Add(IAssembly assembly)
            {
                try
                {
                    this.items.Add(assembly);
                    this.manager.RaiseAssemblyLoaded(EventArgs.Empty);
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1398, this, assembly);
                    throw;
                }
            }

            /// <summary>
            /// ArrayList.Remove deletes only the first entry that is equal by Equals and does
            /// nothing if there is none; AssemblyUnloaded is raised in both cases.
            /// </summary>
            public void Remove(IAssembly assembly)
            {
                try
                {
                    this.items.Remove(assembly);
                    this.manager.RaiseAssemblyUnloaded(EventArgs.Empty);
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x1399, this, assembly);
                    throw;
                }
            }

            /// <summary>
            /// An out-of-range index throws before the list changes, so the event fires only after
            /// a real removal.
            /// </summary>
            public void RemoveAt(int index)
            {
                try
                {
                    IAssembly assembly = this[index];
                    this.items.RemoveAt(index);
                    this.manager.RaiseAssemblyUnloaded(EventArgs.Empty);
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x139a, this, index);
                    throw;
                }
            }

            /// <summary>
            /// The index may be from 0 to Count, where Count appends; the new entry is in place
            /// before AssemblyLoaded fires.
            /// </summary>
            public void Insert(int index, IAssembly value)
            {
                try
                {
                    this.items.Insert(index, value);
                    this.manager.RaiseAssemblyLoaded(EventArgs.Empty);
                    return;
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x139b, this, index, value);
                    throw;
                }
            }

            /// <summary>
            /// A linear search that uses each entry's Equals.
            /// </summary>
            public bool Contains(IAssembly assembly)
            {
                try
                {
                    return this.items.Contains(assembly);
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x139c, this, assembly);
                    throw;
                }
            }

            /// <summary>
            /// Returns the position of the first equal entry, or -1 when the assembly is not held.
            /// </summary>
            public int IndexOf(IAssembly assembly)
            {
                try
                {
                    return this.items.IndexOf(assembly);
                }
                catch (Exception exception)
                {
                    ExceptionReporter.Report(exception, 0x139d, this, assembly);
                    throw;
                }
            }

            /// <summary>
            /// The cast cannot fail for entries added through Add, Insert or this setter, since
            /// they only accept IAssembly.
            /// </summary>
            public IAssembly this[int index]
            {
                get
                {
                    try
                    {
                        return (IAssembly)this.items[index];
                    }
                    catch (Exception exception)
                    {
                        ExceptionReporter.Report(exception, 0x139e, this, index);
                        throw;
                    }
                }
                // Replaces the entry in place without raising either event, so listeners are not
                // told about assemblies swapped in this way.
                set
                {
                    try
                    {
                        this.items[index] = value;
                        return;
                    }
                    catch (Exception exception)
                    {
                        ExceptionReporter.Report(exception, 0x139f, this, index, value);
                        throw;
                    }
                }
            }

            /// <summary>
            /// Owner whose Raise methods are called after each add or remove.
            /// </summary>
            private AssemblyManager manager;
            private ArrayList items;
        }

        /// <summary>
        /// Null while there are no subscribers; it is written only inside the synchronized event
        /// accessors.
        /// </summary>
        private EventHandler assemblyLoaded;
        private EventHandler assemblyUnloaded;
		/// <summary>
		/// Created once in the constructor and never replaced, so the Assemblies property always
		/// returns the same instance.
		/// </summary>
		private IAssemblyCollection assemblies;
		private IAssemblyResolver resolver;
		private IAssemblyComparer comparer;
	    private bool symbols;
	}
}
