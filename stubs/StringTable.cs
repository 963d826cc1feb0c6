// Stand-in for the program's hidden string table (Resources2.StringTable). The real table holds
// the program's own strings under numbers; they are not decoded here. Each member returns a
// neutral placeholder made from the number alone: the same number gives the same placeholder and
// different numbers give different placeholders, so look-ups keyed by these strings keep working.
using System.Globalization;

namespace Resources2
{
	internal static class StringTable
	{
		public static string GetString(int id)
		{
			return "s" + id.ToString(CultureInfo.InvariantCulture);
		}

		public static string Get(int id)
		{
			return GetString(id);
		}

		public static string adu(int id)
		{
			return GetString(id);
		}
	}
}
