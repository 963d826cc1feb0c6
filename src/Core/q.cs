/*
 * Checks license key strings and builds a machine signature from a network adapter's hardware
 * address, the first fixed drive's volume serial number and the machine name, hashing each with
 * SHA-1. KeyValidator accepts a key when it matches a pattern from the string table and ends with
 * a formatted hash of its leading characters. Its first call to MachineIdentity.ComputeHash runs
 * MachineIdentity's static constructor, which reads the whole signature once to set Initialized. A
 * process-wide CacheProvider, reached through ProviderHolder, maps three integers to a
 * ProviderKind, and GetDataDirectory uses that kind to choose between the per-user and the shared
 * application data folder. ResourceStrings reads localized texts through a lazily created
 * ResourceManager, and the remaining types are enums and exception classes.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Core
{
    /// <summary>
    /// Read-only view of an assembly's identity: name, culture, three version numbers as getter
    /// methods, and the file location as a property.
    /// </summary>
    internal interface IAssemblyReference2
    {
        [SpecialName]
        string GetName();

        [SpecialName]
        int GetMajorVersion();

        [SpecialName]
        string GetCulture();

        [SpecialName]
        int GetMinorVersion();

        [SpecialName]
        int GetBuild();

        string Location { get; }
    }

    /// <summary>
    /// Pairs a write, Apply, with a read, Evaluate, both keyed by the same three integers;
    /// CacheProvider is the implementation used through ProviderHolder.
    /// </summary>
    internal interface IValueProvider
    {
        void Apply(int first, int second, int third, ProviderKind kind);

        ProviderKind Evaluate(int first, int second, int third);
    }

    /// <summary>
    /// Only redeclares the interface members as abstract, so a subclass such as AssemblyReference2
    /// supplies every value.
    /// </summary>
    internal abstract class AssemblyReferenceBase : IAssemblyReference2
    {
        protected AssemblyReferenceBase()
        {
        }

        public abstract string Location { get; }

        [SpecialName]
        public abstract string GetName();

        [SpecialName]
        public abstract int GetMajorVersion();

        [SpecialName]
        public abstract string GetCulture();

        [SpecialName]
        public abstract int GetMinorVersion();

        [SpecialName]
        public abstract int GetBuild();
    }

    /// <summary>
    /// Redeclares both IValueProvider members as abstract for CacheProvider to implement.
    /// </summary>
    internal abstract class ValueProviderBase : IValueProvider
    {
        protected ValueProviderBase()
        {
        }

        public abstract void Apply(int first, int second, int third, ProviderKind kind);

        public abstract ProviderKind Evaluate(int first, int second, int third);
    }

    /// <summary>
    /// Immutable holder: the constructor stores its six arguments without checks, so nulls or
    /// negative versions come back as given, and each getter reads one field.
    /// </summary>
    internal sealed class AssemblyReference2 : AssemblyReferenceBase
    {
        internal AssemblyReference2(string name, int majorVersion, string culture, int minorVersion, int build, string location)
        {
            this.name = name;
            this.majorVersion = majorVersion;
            this.culture = culture;
            this.minorVersion = minorVersion;
            this.build = build;
            this.location = location;
        }

        public override string Location
        {
            get
            {
                return this.location;
            }
        }

        public override string GetName()
        {
            return this.name;
        }

        public override int GetMajorVersion()
        {
            return this.majorVersion;
        }

        public override string GetCulture()
        {
            return this.culture;
        }

        public override int GetMinorVersion()
        {
            return this.minorVersion;
        }

        public override int GetBuild()
        {
            return this.build;
        }

        private readonly string name;

        private readonly int majorVersion;

        private readonly string culture;

        private readonly int minorVersion;

        private readonly int build;

        private readonly string location;
    }

    internal sealed partial class CacheProvider : ValueProviderBase
    {
        public CacheProvider()
        {
        }

        /// <summary>
        /// Outer table from a CacheKey built from (first, second) to the CacheState holding kinds
        /// per third value; since each call builds a new key object, lookups depend on CacheKey's
        /// Equals and GetHashCode.
        /// </summary>
        private readonly Hashtable entries = new Hashtable();

        /// <summary>
        /// Guards only the entries table; each CacheState has its own lock, which is why Apply can
        /// call Set after releasing this one.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Records the kind for the three values; a later call for the same values replaces it.
        /// </summary>
        public override void Apply(int first, int second, int third, ProviderKind kind)
        {
            CacheProvider.CacheState state;
            lock (this.syncRoot)
            {
                CacheProvider.CacheKey key = new CacheProvider.CacheKey(first, second);
                state = (CacheProvider.CacheState)this.entries[key];
                // Get-or-create under the lock, so two threads applying the same (first, second)
                // at once share one CacheState rather than each storing its own.
                if (state == null)
                {
                    state = new CacheProvider.CacheState();
                    this.entries[key] = state;
                }
            }
            // Runs outside the outer lock; CacheState locks itself, so writes for different pairs
            // do not wait on each other.
            state.Set(third, kind);
        }

        /// <summary>
        /// The kind recorded for the three values, or Unknown when none was.
        /// </summary>
        public override ProviderKind Evaluate(int first, int second, int third)
        {
            CacheProvider.CacheState state;
            lock (this.syncRoot)
            {
                state = (CacheProvider.CacheState)this.entries[new CacheProvider.CacheKey(first, second)];
            }
            // A pair never applied has no state, so Evaluate(5, 6, 7) before any Apply(5, 6, ...)
            // returns Unknown.
            if (state == null)
            {
                return ProviderKind.Unknown;
            }
            // Example: after Apply(1, 2, 3, Primary), Evaluate(1, 2, 3) gives Primary while
            // Evaluate(1, 2, 4) gives Unknown from Get.
            return state.Get(third);
        }

        /// <summary>
        /// Inner map for one (first, second) pair, from third to ProviderKind, with its own lock so
        /// it can be updated after the outer lock is released.
        /// </summary>
        private sealed class CacheState
        {
            public CacheState()
            {
            }

            /// <summary>
            /// Holds each distinct third once, in the order first set; a repeated Set for the same
            /// third changes only lookup.
            /// </summary>
            private ArrayList items = new ArrayList();

            /// <summary>
            /// Maps boxed third to boxed kind; boxed ints compare by value, so equal thirds share
            /// one entry and a later Set replaces the kind.
            /// </summary>
            private Hashtable lookup = new Hashtable();

            private readonly object syncRoot = new object();

            internal void Set(int third, ProviderKind kind)
            {
                lock (this.syncRoot)
                {
                    if (!this.lookup.ContainsKey(third))
                    {
                        this.items.Add(third);
                    }
                    this.lookup[third] = kind;
                }
            }

            internal ProviderKind Get(int third)
            {
                lock (this.syncRoot)
                {
                    object kind = this.lookup[third];
                    // The Hashtable indexer returns null for a missing key, which maps to Unknown;
                    // a stored Unknown reads back the same way.
                    return (kind != null) ? (ProviderKind)kind : ProviderKind.Unknown;
                }
            }
        }

        /// <summary>
        /// Key for the outer table: two instances with equal first and second are equal and hash
        /// alike, so a freshly built key finds an existing entry.
        /// </summary>
        private sealed class CacheKey : IComparable
        {
            internal CacheKey(int first, int second)
            {
                this.first = first;
                this.second = second;
            }

            /// <summary>
            /// Orders by first, then by second: (1, 9) sorts before (2, 0), and (1, 2) before (1,
            /// 3).
            /// </summary>
            public int CompareTo(object obj)
            {
                CacheProvider.CacheKey other = (CacheProvider.CacheKey)obj;
                int num = this.first.CompareTo(other.first);
                if (num != 0)
                {
                    return num;
                }
                return this.second.CompareTo(other.second);
            }

            public override bool Equals(object obj)
            {
                // Any object that is not a CacheKey, null included, is unequal.
                CacheProvider.CacheKey other = obj as CacheProvider.CacheKey;
                if (other == null)
                {
                    return false;
                }
                if (this.first == other.first)
                {
                    return this.second == other.second;
                }
                return false;
            }

            public override int GetHashCode()
            {
                // Shifts first left eight bits and XORs second, e.g. (1, 2) gives 256 ^ 2 = 258;
                // distinct pairs such as (1, 0) and (0, 256) can share a hash, and Equals then
                // tells them apart.
                return (this.first << 8) ^ this.second;
            }

            private int first;

            private int second;
        }
    }

    /// <summary>
    /// The one value provider of the process.
    /// </summary>
    internal sealed class ProviderHolder
    {
        private ProviderHolder()
        {
        }

        /// <summary>
        /// Created once by the static initializer; every GetProvider call returns this same
        /// CacheProvider, so all Apply and Evaluate calls share one cache.
        /// </summary>
        private static readonly IValueProvider provider = new CacheProvider();

        internal static IValueProvider GetProvider()
        {
            return ProviderHolder.provider;
        }
    }

    internal sealed partial class ResourceStrings
    {
        internal ResourceStrings()
        {
        }

        /// <summary>
        /// Assigned in the static constructor, which runs before any static method here, so the
        /// lock in GetResourceManager always has an object.
        /// </summary>
        private static readonly object syncRoot;

        /// <summary>
        /// Null until the first GetResourceManager call.
        /// </summary>
        private static ResourceManager resourceManager;

        /// <summary>
        /// When this is null, ResourceManager.GetString looks the name up for the current UI
        /// culture.
        /// </summary>
        private static CultureInfo resourceCulture;

        [SpecialName]
        internal static string GetErrorMessage()
        {
            // The resource name comes from the string table; GetString returns null when the
            // resources hold no entry with that name, and the four getters below follow the same
            // path.
            return ResourceStrings.GetResourceManager().GetString(Resources2.StringTable.GetString(74689), ResourceStrings.resourceCulture);
        }

        [SpecialName]
        internal static string GetWarningMessage()
        {
            return ResourceStrings.GetResourceManager().GetString(Resources2.StringTable.GetString(74714), ResourceStrings.resourceCulture);
        }

        [SpecialName]
        internal static string GetInfoMessage()
        {
            return ResourceStrings.GetResourceManager().GetString(Resources2.StringTable.GetString(74743), ResourceStrings.resourceCulture);
        }

        [SpecialName]
        internal static string GetTitleText()
        {
            return ResourceStrings.GetResourceManager().GetString(Resources2.StringTable.GetString(74772), ResourceStrings.resourceCulture);
        }

        [SpecialName]
        internal static string GetCaptionText()
        {
            return ResourceStrings.GetResourceManager().GetString(Resources2.StringTable.GetString(74797), ResourceStrings.resourceCulture);
        }

        /// <summary>
        /// Created on first use, once, under the lock.
        /// </summary>
        internal static ResourceManager GetResourceManager()
        {
            lock (ResourceStrings.syncRoot)
            {
                if (ResourceStrings.resourceManager == null)
                {
                    // The base name is this class's full type name, looked up in its own assembly.
                    ResourceStrings.resourceManager = new ResourceManager(typeof(ResourceStrings).FullName, typeof(ResourceStrings).Assembly);
                }
                return ResourceStrings.resourceManager;
            }
        }

        static ResourceStrings()
        {
            ResourceStrings.syncRoot = new object();
        }
    }

    internal sealed partial class DriveHelpers
    {
        public DriveHelpers()
        {
        }

        /// <summary>
        /// Declared order gives Unknown 0 through RamDisk 6; the native return value is read
        /// directly as this enum, so Fixed is 3.
        /// </summary>
        private enum DriveType : uint
        {
            Unknown,
            NoRootDirectory,
            Removable,
            Fixed,
            Remote,
            CDRom,
            RamDisk
        }

        /// <summary>
        /// Bit flags that GetVolumeInformation writes out for a volume.
        /// </summary>
        [Flags]
        private enum FileSystemFlags2 : uint
        {
            CaseSensitiveSearch = 1u,
            CasePreservedNames = 2u,
            UnicodeOnDisk = 4u,
            PersistentAcls = 8u,
            FileCompression = 16u,
            VolumeQuotas = 32u,
            SupportsSparseFiles = 64u,
            SupportsReparsePoints = 128u,
            VolumeIsCompressed = 32768u,
            SupportsObjectIds = 65536u,
            SupportsEncryption = 131072u,
            SupportsNamedStreams = 262144u,
            SupportsTransactions = 524288u,
            SupportsHardLinks = 1048576u,
            SupportsExtendedAttributes = 2097152u
        }

        /// <summary>
        /// The serial number of the first fixed drive, as eight hexadecimal digits, starting with
        /// the system drive; empty when none can be read.
        /// </summary>
        internal static string GetVolumeSerialNumber()
        {
            uint serialNumber;
            uint maximumComponentLength;
            DriveHelpers.FileSystemFlags2 flags;
            // The system drive's root goes first so it is tried before the others; it appears
            // again among the logical drives, but the loop returns at the first fixed drive whose
            // volume information can be read.
            string systemRoot = Path.GetPathRoot(Environment.SystemDirectory);
            ArrayList roots = new ArrayList();
            roots.Add(systemRoot);
            roots.AddRange(Directory.GetLogicalDrives());
            foreach (string root in roots)
            {
                // The null buffers and zero sizes request only the serial number, component length
                // and flags; the && skips GetVolumeInformation for drives that are not fixed.
                if (DriveHelpers.DriveNativeMethods.GetDriveType(root) == DriveHelpers.DriveType.Fixed && DriveHelpers.DriveNativeMethods.GetVolumeInformation(root, null, 0, out serialNumber, out maximumComponentLength, out flags, null, 0))
                {
                    // X8 pads to eight upper-case hex digits: serial 0x1A2B gives 00001A2B.
                    return serialNumber.ToString("X8", CultureInfo.InvariantCulture);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Platform-invoke declarations for the drive type and volume information calls in
        /// kernel32.
        /// </summary>
        private sealed class DriveNativeMethods
        {
            public DriveNativeMethods()
            {
            }

            [DllImport("kernel32.dll", EntryPoint = "GetDriveType")]
            internal static extern DriveHelpers.DriveType GetDriveType([MarshalAs(UnmanagedType.LPStr)] string lpRootPathName);

            [DllImport("Kernel32.dll", EntryPoint = "GetVolumeInformation", SetLastError = true, CharSet = CharSet.Auto)]
            internal static extern bool GetVolumeInformation(string RootPathName, StringBuilder VolumeNameBuffer, int VolumeNameSize, out uint VolumeSerialNumber, out uint MaximumComponentLength, out DriveHelpers.FileSystemFlags2 FileSystemFlags, StringBuilder FileSystemNameBuffer, int nFileSystemNameSize);
        }
    }

    /// <summary>
    /// Starts at 1, so Full is 2 and Deep 3; default(ScanMode), which is 0, names no member.
    /// </summary>
    internal enum ScanMode
    {
        Quick = 1,
        Full,
        Deep
    }

    internal enum ValidationResult
    {
        Valid,
        Expired,
        Tampered
    }

    internal enum ActivationState
    {
        Inactive,
        Pending,
        Active
    }

    /// <summary>
    /// Unknown is 0 and so the default value; Primary and Secondary are 10 and 20, which
    /// CacheProvider stores as given.
    /// </summary>
    internal enum ProviderKind
    {
        Unknown,
        Primary = 10,
        Secondary = 20
    }

    internal sealed class StatusConverter
    {
        public StatusConverter()
        {
        }

        /// <summary>
        /// Maps Unknown to Inactive and Primary to Active; Secondary and any undefined number reach
        /// the default and throw ArgumentOutOfRangeException, so Pending is never returned.
        /// </summary>
        internal static ActivationState ConvertKind(ProviderKind kind)
        {
            switch (kind)
            {
                case ProviderKind.Unknown: return ActivationState.Inactive;
                case ProviderKind.Primary: return ActivationState.Active;
                default: throw new ArgumentOutOfRangeException(Resources2.StringTable.GetString(74631), kind, string.Format(Resources2.StringTable.GetString(76135), kind));
            }
        }
    }

    /// <summary>
    /// Base for key errors, derived from ApplicationException; InvalidKeyException below adds only
    /// its own type.
    /// </summary>
    internal class KeyException : ApplicationException
    {
        public KeyException()
        {
        }

        public KeyException(string message) : base(message)
        {
        }
    }

    internal sealed class InvalidKeyException : KeyException
    {
        public InvalidKeyException()
        {
        }

        public InvalidKeyException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Base for activation errors; the two subclasses below differ from it only in type and
    /// constructors.
    /// </summary>
    internal class ActivationException : ApplicationException
    {
        public ActivationException()
        {
        }

        public ActivationException(string message) : base(message)
        {
        }
    }

    internal sealed class ActivationFailedException : ActivationException
    {
        /// <summary>
        /// Only this parameterless constructor exists, so the exception carries the default message
        /// and can be created only inside this assembly.
        /// </summary>
        internal ActivationFailedException()
        {
        }
    }

    internal sealed class ActivationRetryException : ActivationException
    {
        public ActivationRetryException()
        {
            this.retried = false;
        }

        public ActivationRetryException(string message) : base(message)
        {
            this.retried = false;
        }

        private readonly bool retried;
    }

    internal sealed class KeyValidator
    {
        public KeyValidator()
        {
        }

        /// <summary>
        /// Two checks: the key must match a pattern from the string table, then end with the hash
        /// of its first 14 characters formatted by a second table string. A null key makes IsMatch
        /// throw ArgumentNullException, and a matching key shorter than 14 characters makes
        /// Substring throw.
        /// </summary>
        internal static bool IsValidKeyFormat(string key)
        {
            Regex regex;
            string s;
            string s2;
            regex = new Regex(Resources2.StringTable.GetString(76172));
            if (!regex.IsMatch(key))
            {
                return false;
            }
            s = key.Substring(0, 14);
            // The first ComputeHash call runs MachineIdentity's static constructor, which reads
            // the machine signature before this hash is computed.
            s2 = string.Format(Resources2.StringTable.GetString(76237), MachineIdentity.ComputeHash(s));
            if (!key.EndsWith(s2))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when both keys pass IsValidKeyFormat and at least one of the four-character slices
        /// at offsets 0, 5 and 10 is the same in both; all three must differ for a false result.
        /// </summary>
        internal static bool HaveMatchingSegments(string firstKey, string secondKey)
        {
            if (!KeyValidator.IsValidKeyFormat(firstKey) || !KeyValidator.IsValidKeyFormat(secondKey))
            {
                return false;
            }
            // Example: keys that agree in characters 0 to 3 but differ in 5 to 8 and 10 to 13
            // still give true.
            if (!(firstKey.Substring(0, 4) == secondKey.Substring(0, 4)) && !(firstKey.Substring(5, 4) == secondKey.Substring(5, 4)) && !(firstKey.Substring(10, 4) == secondKey.Substring(10, 4)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Upper-cases the key and trims surrounding white space, then accepts either of two
        /// patterns, each with its own hashed prefix length; a null key throws
        /// NullReferenceException at ToUpper.
        /// </summary>
        internal static bool IsValidLicenseKey(string key)
        {
            Regex regex;
            Regex regex2;
            string s;
            string s2;
            string s3;
            string s4;
            key = key.ToUpper().Trim();
            regex = new Regex(Resources2.StringTable.GetString(76246));
            regex2 = new Regex(Resources2.StringTable.GetString(76319));
            // The first pattern takes precedence: a key matching it is checked against the hash of
            // its first 12 characters and never tried against the second pattern.
            if (regex.IsMatch(key))
            {
                s = key.Substring(0, 12);
                s2 = string.Format(Resources2.StringTable.GetString(76237), MachineIdentity.ComputeHash(s));
                if (!key.EndsWith(s2))
                {
                    return false;
                }
            }
            else
            {
                // Otherwise the key must match the second pattern and end with the formatted hash
                // of its first 14 characters, as in IsValidKeyFormat.
                if (!regex2.IsMatch(key))
                {
                    return false;
                }
                s3 = key.Substring(0, 14);
                s4 = string.Format(Resources2.StringTable.GetString(76237), MachineIdentity.ComputeHash(s3));
                if (!key.EndsWith(s4))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Chooses the base folder from the shared provider's kind for the three values: only
        /// Primary gives the per-user LocalApplicationData, while Unknown, which includes any
        /// triple never applied, and Secondary give CommonApplicationData.
        /// </summary>
        internal static string GetDataDirectory(int first, int second, int third)
        {
            Environment.SpecialFolder specialFolder;
            string text;
            ProviderKind kind;
            kind = ProviderHolder.GetProvider().Evaluate(first, second, third);
            switch (kind)
            {
                case ProviderKind.Primary: specialFolder = Environment.SpecialFolder.LocalApplicationData; break;
                default: specialFolder = Environment.SpecialFolder.CommonApplicationData; break;
            }
            // Appends a subfolder named by the string table; a folder that does not exist yields
            // null and is not created.
            text = Path.Combine(Environment.GetFolderPath(specialFolder), Resources2.StringTable.GetString(76364));
            if (!Directory.Exists(text))
            {
                text = null;
            }
            return text;
        }

        /// <summary>
        /// Fills a five-slot format from the string table with prefix, value, the two numbers and a
        /// fixed table string; a null or empty value is replaced by another table string before
        /// formatting.
        /// </summary>
        internal static string FormatMessage(string value, string prefix, int first, int second)
        {
            return string.Format(Resources2.StringTable.GetString(76389), new object[]
            {
                    prefix,
                    StringChecks.IsEmptyOrNull(value) ? Resources2.StringTable.GetString(2163) : value,
                    first,
                    second,
                    Resources2.StringTable.GetString(76418)
            });
        }

        /// <summary>
        /// Set by the static constructor from the string table before any member of KeyValidator is
        /// first used.
        /// </summary>
        internal static string DefaultKey;

        /// <summary>
        /// Three rows of two strings each, filled by the static constructor.
        /// </summary>
        internal static string[][] PatternTable;

        static KeyValidator()
        {
            string[][] array;
            KeyValidator.DefaultKey = Resources2.StringTable.GetString(76423);
            array = new string[3][];
            array[0] = new string[]
            {
                    Resources2.StringTable.GetString(76448),
                    Resources2.StringTable.GetString(76477)
            };
            array[1] = new string[]
            {
                    Resources2.StringTable.GetString(76510),
                    Resources2.StringTable.GetString(76523)
            };
            array[2] = new string[]
            {
                    Resources2.StringTable.GetString(76536),
                    Resources2.StringTable.GetString(76553)
            };
            KeyValidator.PatternTable = array;
        }
    }

    internal sealed class MacAddressReader
    {
        public MacAddressReader()
        {
        }

        /// <summary>
        /// Returns the hardware address of the first adapter whose Type is not 23, 24 or 28, as
        /// concatenated formatted bytes; a failed native call and a list with no such adapter both
        /// give the same fallback string from the table.
        /// </summary>
        internal static string GetMacAddress()
        {
            long size;
            IntPtr buffer;
            int status;
            IntPtr current;
            MacAddressReader.AdapterInfo adapter;
            StringBuilder builder;
            int index;
            uint type;
            // The first call uses a buffer sized for one AdapterInfo; when more room is needed,
            // the native call writes the required size back into size.
            size = (long)Marshal.SizeOf(typeof(MacAddressReader.AdapterInfo));
            buffer = Marshal.AllocHGlobal(new IntPtr(size));
            try
            {
                status = MacAddressReader.NetworkNativeMethods.GetAdaptersInfo(buffer, ref size);
                // A status of 111 is answered by growing the buffer to the size written back and
                // calling once more; any non-zero status after that returns the fallback string.
                if (status == 111)
                {
                    // ReAllocHGlobal may move the block, so buffer is replaced and the finally
                    // frees the new address.
                    buffer = Marshal.ReAllocHGlobal(buffer, new IntPtr(size));
                    status = MacAddressReader.NetworkNativeMethods.GetAdaptersInfo(buffer, ref size);
                }
                if (status != 0)
                {
                    return Resources2.StringTable.GetString(76591);
                }
                current = buffer;
                do
                {
                    // Each record is copied out of native memory; Next points to the following
                    // record, and zero ends the list.
                    adapter = (MacAddressReader.AdapterInfo)Marshal.PtrToStructure(current, typeof(MacAddressReader.AdapterInfo));
                    type = adapter.Type;
                    if (type != 23U && type != 24U && type != 28U)
                    {
                        builder = new StringBuilder((int)adapter.AddressLength);
                        // Formats the Address bytes from index 0 while the index stays below
                        // AddressLength minus one, each through a format string from the table.
                        for (index = 0; index < (long)((ulong)(adapter.AddressLength - 1U)); index++)
                        {
                            builder.Append(string.Format(Resources2.StringTable.GetString(76578), adapter.Address[index]));
                        }
                        // Returns at the first adapter that passes the type test; adapters after
                        // it are not read.
                        return builder.ToString();
                    }
                    current = adapter.Next;
                }
                while (current != IntPtr.Zero);
                return Resources2.StringTable.GetString(76591);
            }
            finally
            {
                // Frees the buffer on every path, including both early returns.
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// A fixed 16-character text field stored inline in the enclosing struct.
        /// </summary>
        private struct IpAddressText
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Text;
        }

        /// <summary>
        /// Inline entry of two 16-character text fields and an index, with Next linking further
        /// entries.
        /// </summary>
        private struct IpAddressEntry
        {
            public IntPtr Next;

            public MacAddressReader.IpAddressText IpAddressList;

            public MacAddressReader.IpAddressText GatewayList;

            public int Index;
        }

        /// <summary>
        /// Passed to PtrToStructure over the native buffer, so its field order and the SizeConst
        /// lengths fix where every later field lies; changing one shifts all that follow, including
        /// Next.
        /// </summary>
        private struct AdapterInfo
        {
            public IntPtr Next;

            public int ComboIndex;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string AdapterName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
            public string Description;

            public uint AddressLength;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Address;

            public int Index;

            public uint Type;

            public uint DhcpFlags;

            public IntPtr CurrentIpAddress;

            public MacAddressReader.IpAddressEntry IpAddressList;

            public MacAddressReader.IpAddressEntry GatewayList;

            public MacAddressReader.IpAddressEntry DhcpServer;

            public bool HaveWins;

            public MacAddressReader.IpAddressEntry PrimaryWinsServer;

            public MacAddressReader.IpAddressEntry SecondaryWinsServer;

            public int LeaseObtained;

            public int LeaseExpires;
        }

        private sealed class NetworkNativeMethods
        {
            public NetworkNativeMethods()
            {
            }

            /// <summary>
            /// CharSet.Ansi makes the ByValTStr fields marshal as single-byte characters.
            /// </summary>
            [DllImport("iphlpapi.dll", CharSet = CharSet.Ansi, EntryPoint = "GetAdaptersInfo")]
            internal static extern int GetAdaptersInfo(IntPtr buffer, ref long size);
        }
    }

    internal sealed class StringValidator
    {
        public StringValidator()
        {
        }

        /// <summary>
        /// A null value passes unless required is true; otherwise both bounds are inclusive: with
        /// minLength 3 and maxLength 5, "ab" and "abcdef" throw ArgumentOutOfRangeException while
        /// "abc" and "abcde" pass.
        /// </summary>
        internal static void ValidateLength(string value, bool required, int minLength, int maxLength, string paramName)
        {
            if (value == null)
            {
                if (required)
                {
                    throw new ArgumentNullException(paramName);
                }
            }
            else
            {
                if (value.Length < minLength)
                {
                    // The message is a table string followed by the bound, and the exception also
                    // carries the rejected value.
                    throw new ArgumentOutOfRangeException(paramName, value, Resources2.StringTable.GetString(76604) + minLength);
                }
                if (value.Length > maxLength)
                {
                    throw new ArgumentOutOfRangeException(paramName, value, Resources2.StringTable.GetString(76637) + maxLength);
                }
            }
        }
    }

    internal sealed class StringChecks
    {
        public StringChecks()
        {
        }

        /// <summary>
        /// True for null and for a zero-length string; a string of spaces counts as not empty.
        /// </summary>
        public static bool IsEmptyOrNull(string value)
        {
            bool result;
            if (value != null)
            {
                result = (value.Length == 0);
            }
            else
            {
                result = true;
            }
            return result;
        }
    }

    internal sealed partial class MachineIdentity
    {
        private MachineIdentity()
        {
        }

        /// <summary>
        /// Set once by the static constructor: true when reading the signature raised no exception,
        /// false otherwise.
        /// </summary>
        internal static bool Initialized;

        /// <summary>
        /// Hashes each part separately, joins the three hashes with one table format, then combines
        /// that joined text with its own hash through a second format.
        /// </summary>
        internal static string BuildSignature(string macAddress, string volumeSerial, string machineName)
        {
            string text;
            text = string.Format(Resources2.StringTable.GetString(76952), MachineIdentity.ComputeHash(macAddress), MachineIdentity.ComputeHash(volumeSerial), MachineIdentity.ComputeHash(machineName));
            return string.Format(Resources2.StringTable.GetString(76981), text, MachineIdentity.ComputeHash(text));
        }

        /// <summary>
        /// The SHA-1 hash of the text's UTF-8 bytes, as upper-case hexadecimal digits.
        /// </summary>
        internal static string ComputeHash(string text)
        {
            byte[] hash;
            StringBuilder builder;
            using (SHA1 algorithm = SHA1.Create())
            {
                // A null text makes GetBytes throw ArgumentNullException.
                hash = algorithm.ComputeHash(Encoding.UTF8.GetBytes(text));
            }
            // SHA-1 gives 20 bytes, so the result is 40 characters; byte 0x0A becomes "0A".
            builder = new StringBuilder(hash.Length * 2);
            foreach (byte value in hash)
            {
                builder.Append(value.ToString("X2", CultureInfo.InvariantCulture));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Whether the parts of the machine signature can be read on this machine.
        /// </summary>
        private static bool DetectInitialized()
        {
            try
            {
                // The signature itself is discarded; only whether building it throws matters.
                MachineIdentity.GetSignature();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal static string GetSignature()
        {
            // Reads the hardware address, volume serial and machine name on each call; nothing is
            // cached.
            return MachineIdentity.BuildSignature(MacAddressReader.GetMacAddress(), DriveHelpers.GetVolumeSerialNumber(), Environment.MachineName);
        }

        static MachineIdentity()
        {
            // Runs before the first access to any MachineIdentity member, so the first ComputeHash
            // call from KeyValidator also reads the full signature once.
            MachineIdentity.Initialized = MachineIdentity.DetectInitialized();
        }
    }
}
