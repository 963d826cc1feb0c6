// Stand-in for the obfuscator's usage reporting (UsageTracker and the feature log ContextId),
// which sent counts of starts and used features to the maker. Here each event is only written
// to the trace log; nothing leaves the machine.
using System.Diagnostics;

namespace Diagnostics
{
	internal static class UsageTracker
	{
		public static void TrackStart()
		{
			Trace.TraceInformation("start");
		}

		public static void TrackValidate()
		{
			Trace.TraceInformation("validate");
		}

		public static void TrackCommit()
		{
			Trace.TraceInformation("commit");
		}
	}

	internal static class ContextId
	{
		public static void LogInfo(long feature)
		{
			Trace.TraceInformation("feature {0}", feature);
		}
	}
}
