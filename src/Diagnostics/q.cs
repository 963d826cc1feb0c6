/*
 * Declares shared types with no behavior across several namespaces: two event delegates and a log
 * level enum, a set of static hashtables, a static storage path, a message callback delegate, and
 * enums for export format, language version and target framework.
 */
using System.Collections;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Xml;
using Export;
using Configuration;
using ZalriLio.Reflector.Tools;
using Reflector;
using Reflector.CodeModel;
using Logging;

namespace Diagnostics
{
	internal delegate void ReportEventHandler(object sender, ReportEventArgs e);

	internal delegate void ProgressEventHandler(object sender, ProgressEventArgs e);

	/// <summary>
	/// Starts at 1, so Debug 1 through Error 4; default(LogLevel), which is 0, names no member.
	/// </summary>
	internal enum LogLevel
	{
		Debug = 1,
		Info,
		Warning,
		Error
	}
}

namespace Caches
{
    /// <summary>
    /// Static tables with no initializers, so each is null until assigned; Hashtable lets many
    /// readers share one writer, but concurrent writers need outside locking.
    /// </summary>
    internal sealed class CacheTables
    {
        internal static Hashtable ModuleCache;

        internal static Hashtable TypeCache;

        internal static Hashtable MethodCache;

        internal static Hashtable FieldCache;

        internal static Hashtable PropertyCache;

        internal static Hashtable EventCache;

        internal static Hashtable ParameterCache;

        internal static Hashtable AssemblyCache;

        internal static Hashtable NamespaceCache;

        internal static Hashtable ResourceCache;

        internal static Hashtable AttributeCache;

        internal static Hashtable ConstantCache;

        internal static Hashtable GenericCache;

        internal static Hashtable DelegateCache;

        internal static Hashtable InterfaceCache;

        internal static Hashtable EnumCache;

        internal static Hashtable StructCache;

        internal static Hashtable OperatorCache;

        internal static Hashtable IndexerCache;

        internal static Hashtable ConverterCache;
    }
}

namespace Configuration
{
	internal sealed class ApplicationInfo
	{
			/// <summary>
			/// Static with no initializer, so null until set.
			/// </summary>
			public static string StoragePath;
	}
}

namespace Logging
{
	internal delegate void MessageHandler(string s);
}

namespace Export
{
	internal enum ExportFormat
	{
		Text,
		Xml,
		Binary
	}
}

namespace ZalriLio.Reflector.Tools
{
    /// <summary>
    /// Declared order gives V20 0, V35 1 and V40 2.
    /// </summary>
    public enum LanguageVersion
    {
        V20,
        V35,
        V40,
    }

    public enum TargetFramework
    {
        V2,
        V4,
    }
}
