/*
 * Identifies one cache combination of target framework, install scope and language version as an
 * immutable value that compares by its three fields. The static constructor builds, once, the list
 * of every combination of the three enums' declared values. The storage code walks that list to
 * reach each folder it may have to clear.
 */
using System;
using System.Collections;
using ZalriLio.Reflector.Tools;

namespace Fusion
{
	internal sealed class FrameworkLanguageKey
	{
		static FrameworkLanguageKey()
		{
			// Scope is the outermost loop, then framework, then version, so the list holds one key
			// for each possible triple.
			ArrayList arrayList = new ArrayList();
			foreach (InstallScope language in Enum.GetValues(typeof(InstallScope)))
			{
				foreach (TargetFramework runtime in Enum.GetValues(typeof(TargetFramework)))
				{
					foreach (LanguageVersion languageVersion in Enum.GetValues(typeof(LanguageVersion)))
					{
						arrayList.Add(new FrameworkLanguageKey(runtime, language, languageVersion));
					}
				}
			}
			FrameworkLanguageKey.allCombinations = arrayList;
		}

		public static IEnumerable AllCombinations
		{
			get
			{
				return FrameworkLanguageKey.allCombinations;
			}
		}

		public FrameworkLanguageKey(TargetFramework framework, InstallScope language, LanguageVersion version)
		{
			this.framework = framework;
			this.language = language;
			this.version = version;
		}

		public TargetFramework Framework
		{
			get
			{
				return this.framework;
			}
		}

		public InstallScope Language
		{
			get
			{
				return this.language;
			}
		}

		public LanguageVersion Version
		{
			get
			{
				return this.version;
			}
		}

		public bool Equals(FrameworkLanguageKey other)
		{
			if (object.ReferenceEquals(null, other))
			{
				return false;
			}
			if (object.ReferenceEquals(this, other))
			{
				return true;
			}
			if (object.Equals(other.framework, this.framework) && object.Equals(other.language, this.language))
			{
				return object.Equals(other.version, this.version);
			}
			return false;
		}

		public override bool Equals(object obj)
		{
			if (object.ReferenceEquals(null, obj))
			{
				return false;
			}
			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}
			// An exact type check, so only another FrameworkLanguageKey can compare equal.
			if (obj.GetType() != typeof(FrameworkLanguageKey))
			{
				return false;
			}
			return this.Equals((FrameworkLanguageKey)obj);
		}

		public override int GetHashCode()
		{
			// The multipliers keep the fields apart in the hash. For example, framework value 1,
			// scope 0 and version 2 give 397 + 0 + 2 = 399, while framework 0, scope 1 and version
			// 2 give 9.
			return this.framework.GetHashCode() * 397 + this.language.GetHashCode() * 7 + this.version.GetHashCode();
		}

		private static readonly IEnumerable allCombinations;

		private readonly TargetFramework framework;

		private readonly InstallScope language;

		private readonly LanguageVersion version;
	}
}
