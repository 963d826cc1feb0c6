// Stand-in for the obfuscator's run-time exception reporter (Diagnostics.ExceptionReporter).
// Every caller rethrows by itself; Report only records the exception and the number of the site
// in the trace log.
using System;
using System.Diagnostics;

namespace Diagnostics
{
	internal static class ExceptionReporter
	{
		public static void Report(Exception exception, int site, params object[] values)
		{
			Trace.TraceError("{0}: {1}", site, exception);
		}
	}
}
