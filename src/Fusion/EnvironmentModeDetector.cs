using System;

namespace Fusion
{
	internal sealed class EnvironmentModeDetector
	{
		/// <summary>
		/// The architecture that the cache is asked for: an unset or empty variable, or an unknown
		/// value, gives None (any); the two recognised values, the 64-bit mode off or on, give
		/// X86 or Amd64.
		/// </summary>
		public static ProcessorArchitecture DetectMode()
		{
			string environmentVariable = Environment.GetEnvironmentVariable(Resources2.StringTable.adu(6996));
			if (environmentVariable == null || environmentVariable.Length == 0)
			{
				return ProcessorArchitecture.None;
			}
			if (environmentVariable == Resources2.StringTable.adu(7029))
			{
				return ProcessorArchitecture.X86;
			}
			if (environmentVariable == Resources2.StringTable.adu(7038))
			{
				return ProcessorArchitecture.Amd64;
			}
			return ProcessorArchitecture.None;
		}
	}
}
