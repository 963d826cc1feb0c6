/*
 * Finds a file path for an assembly reference and lists the assemblies that can be loaded.
 * QueryLocation first answers from a per-instance cache keyed by the reference's string form. On a
 * miss it probes the caller's private directory through the directory locator, then falls back to
 * the default resolver, and it caches whatever comes back. Assemblies wraps the resolver's path
 * list in a collection whose enumerator loads each path and yields only entries that have metadata
 * and an assembly reference. Every member passes any exception, with its locals and arguments, to
 * ExceptionReporter.Report and rethrows it unchanged.
 */
namespace App.Metadata
{
    using Reflector.CodeModel;
    using System;
    using System.IO;
    using System.Collections;
    using Diagnostics;
    using Fusion;

    [SmartAssembly.SmartExceptionsCore.TypeId(541)]
    internal sealed class AssemblyLocator : IAssemblyCache
    {
        /// <summary>
        /// Used only for the private-path probe and for Directories; the resolver is consulted only
        /// when this probe leaves the path null.
        /// </summary>
        private readonly AssemblyLocator2 directoryLocator = new AssemblyLocator2();

        /// <summary>
        /// Returns the private-directory match if there is one, otherwise whatever the resolver
        /// returns. A null result is cached like any other, so a reference that failed once is
        /// answered from the cache by this instance from then on.
        /// </summary>
        public string QueryLocation(IAssemblyReference reference, string privatePath)
        {
            string str = null;
            string str2 = null;
            string[] directories = null;
            try
            {
                str = reference.ToString();
                if (this.locations.ContainsKey(str))
                {
                    return (string) this.locations[str];
                }
                str2 = null;
                // A null or empty privatePath goes straight to the resolver. Otherwise the first
                // candidate is the private directory joined with the reference name plus ".dll":
                // directory "plugins" and name "Foo" give plugins\Foo.dll on Windows.
                if ((privatePath != null) && (privatePath.Length > 0))
                {
                    str2 = Path.Combine(privatePath, reference.Name + (".dll"));
                    // The candidate is kept only if its expanded form exists and the directory
                    // locator confirms it matches the reference; the unexpanded string is what
                    // gets cached and returned. Otherwise the locator searches that single
                    // directory, and a null from it passes the lookup on to the resolver.
                    if (!File.Exists(PathUtilities.ExpandPath(str2)) || !this.directoryLocator.MatchesReference(str2, reference))
                    {
                        directories = new string[] { privatePath };
                        str2 = this.directoryLocator.QueryLocation(reference, directories, 1);
                    }
                }
                if (str2 == null)
                {
                    // The resolver gets the same string that keys the cache, plus the environment
                    // mode detected at this call.
                    str2 = this.resolver.ResolvePath(str, EnvironmentModeDetector.DetectMode());
                }
                this.locations[str] = str2;
                return str2;
            }
            catch (Exception exc)
            {
                // Reports the key, the candidate path and the searched directories as they stood
                // at the failure, then rethrows with the original stack trace.
                ExceptionReporter.Report(exc, 5345, str, str2, directories, this, reference, privatePath);
                throw;
            }
        }

        /// <summary>
        /// Builds a new wrapper on every read, so each enumeration starts again from the resolver's
        /// current list.
        /// </summary>
        public IAssemblyLocationCollection Assemblies
        {
            get
            {
                try
                {
                    return new LocationCollection(this.resolver.Assemblies);
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 5346, this);
                    throw;
                }
            }
        }

        public IStringCollection Directories
        {
            get
            {
                try
                {
                    return this.directoryLocator.Directories;
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 5347, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so both fields are ready before
        /// QueryLocation can be called; the constructor adds nothing.
        /// </summary>
        private readonly IAssemblyLocator resolver = new DefaultAssemblyResolver();
        /// <summary>
        /// Maps reference.ToString() to the resolved path, including null results; entries are only
        /// added or overwritten, so an answer holds for the life of this instance.
        /// </summary>
        private readonly Hashtable locations = new Hashtable();

        public AssemblyLocator()
        {
            try
            {
            }
            catch (Exception exc)
            {
                ExceptionReporter.Report(exc, 5348, this);
                throw;
            }
        }

        #region Nested type: LocationCollection
        /// <summary>
        /// Read-only view over an enumerable of path strings that exposes only the entries that
        /// load as assemblies.
        /// </summary>
        [SmartAssembly.SmartExceptionsCore.TypeId(542)]
        private sealed class LocationCollection : IAssemblyLocationCollection, ICollection, IEnumerable
        {
            private readonly IEnumerable wrapped;

            public LocationCollection(IEnumerable wrappedCollection)
            {
                try
                {
                    this.wrapped = wrappedCollection;
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 5349, this, wrappedCollection);
                    throw;
                }
            }

            public IEnumerator GetEnumerator()
            {
                try
                {
                    return new LocationEnumerator(this.wrapped);
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 5350, this);
                    throw;
                }
            }

            /// <summary>
            /// Materializes the filtered sequence through this collection's own enumerator, so
            /// skipped paths never get an index. Count, the indexer and CopyTo each call this, so
            /// each call reloads every path: with paths a, b and c where b has no metadata, Count
            /// is 2 and index 1 is c.
            /// </summary>
            private IAssemblyLocation[] GetCollection()
            {
                ArrayList list = null;
                IAssemblyLocation[] array = null;
                try
                {
                    list = new ArrayList(0);
                    foreach (IAssemblyLocation location in this)
                    {
                        list.Add(location);
                    }
                    array = new IAssemblyLocation[list.Count];
                    list.CopyTo(array, 0);
                    return array;
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 5351, list, array, this);
                    throw;
                }
            }

            public int Count
            {
                get
                {
                    try
                    {
                        return this.GetCollection().Length;
                    }
                    catch (Exception exc)
                    {
                        ExceptionReporter.Report(exc, 5352, this);
                        throw;
                    }
                }
            }

            public IAssemblyLocation this [int index]
            {
                get
                {
                    try
                    {
                        return this.GetCollection()[index];
                    }
                    catch (Exception exc)
                    {
                        ExceptionReporter.Report(exc, 5353, this, index);
                        throw;
                    }
                }
            }

            public void CopyTo(Array array, int index)
            {
                try
                {
                    this.GetCollection().CopyTo(array, index);
                }
                catch (Exception exc)
                {
                    ExceptionReporter.Report(exc, 5354, this, array, index);
                    throw;
                }
            }

            public object SyncRoot
            {
                get
                {
                    try
                    {
                        return null;
                    }
                    catch (Exception exc)
                    {
                        ExceptionReporter.Report(exc, 5355, this);
                        throw;
                    }
                }
            }

            public bool IsSynchronized
            {
                get
                {
                    try
                    {
                        return false;
                    }
                    catch (Exception exc)
                    {
                        ExceptionReporter.Report(exc, 5356, this);
                        throw;
                    }
                }
            }

            #region Nested type: LocationEnumerator
            /// <summary>
            /// Turns the wrapped enumerator of path strings into IAssemblyLocation values, loading
            /// each path when it is reached.
            /// </summary>
            [SmartAssembly.SmartExceptionsCore.TypeId(543)]
            internal sealed class LocationEnumerator : IEnumerator
            {
                private readonly IEnumerator inner;
                private IAssemblyLocation location;

                public LocationEnumerator(IEnumerable wrappedEnumerator)
                {
                    try
                    {
                        this.inner = wrappedEnumerator.GetEnumerator();
                    }
                    catch (Exception exc)
                    {
                        ExceptionReporter.Report(exc, 5357, this, wrappedEnumerator);
                        throw;
                    }
                }

                public void Reset()
                {
                    try
                    {
                        this.inner.Reset();
                    }
                    catch (Exception exc)
                    {
                        ExceptionReporter.Report(exc, 5358, this);
                        throw;
                    }
                }

                /// <summary>
                /// Skips any path whose loader has no metadata or no assembly reference. Returns
                /// true at the first path that has both, and false only when the paths run out.
                /// location is cleared first, so Current is null after the end. Each element must
                /// be a string; any other type fails the cast and is reported.
                /// </summary>
                public bool MoveNext()
                {
                    string current = null;
                    ModuleLoader reference = null;
                    try
                    {
                        this.location = null;
                        while (this.location == null)
                        {
                            if (!this.inner.MoveNext())
                            {
                                return false;
                            }
                            current = (string) this.inner.Current;
                            // A new loader for each path; the reference and location it reports
                            // become the yielded entry.
                            reference = new ModuleLoader(null, null, current);
                            if (reference.HasMetadata() && (reference.GetAssemblyReference() != null))
                            {
                                this.location = new LocatedAssemblyReference(reference.GetAssemblyReference(), reference.Location);
                            }
                        }
                        return true;
                    }
                    catch (Exception exc)
                    {
                        ExceptionReporter.Report(exc, 5359, current, reference, this);
                        throw;
                    }
                }

                /// <summary>
                /// Returns the entry found by the last successful MoveNext, or null before the
                /// first call or after the end, and loads nothing itself.
                /// </summary>
                public object Current
                {
                    get
                    {
                        try
                        {
                            return this.location;
                        }
                        catch (Exception exc)
                        {
                            ExceptionReporter.Report(exc, 5360, this);
                            throw;
                        }
                    }
                }
            }
            #endregion
        }
        #endregion
    }
}
