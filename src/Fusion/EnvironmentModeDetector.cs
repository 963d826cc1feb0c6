using System;

namespace Fusion
{
	internal sealed class EnvironmentModeDetector
	{
		/// <summary>
		/// An unset or empty variable gives UNSET, the two recognised values give DISABLED or
		/// ENABLED, anything else gives UNKNOWN.
		/// </summary>
		public static ProcessorArchitecture DetectMode()
		{
			string environmentVariable = Environment.GetEnvironmentVariable(Resources2.StringTable.adu(6996));
			if (environmentVariable == null || environmentVariable.Length == 0)
			{
				return ProcessorArchitecture.UNSET;
			}
			if (environmentVariable == Resources2.StringTable.adu(7029))
			{
				return ProcessorArchitecture.DISABLED;
			}
			if (environmentVariable == Resources2.StringTable.adu(7038))
			{
				return ProcessorArchitecture.ENABLED;
			}
			return ProcessorArchitecture.UNKNOWN;
		}
	}
}
