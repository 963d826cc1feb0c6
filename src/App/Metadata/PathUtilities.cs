using System;

namespace App.Metadata
{
	/// <summary>
	/// Paths in the settings and in assembly lists may hold environment variables such as
	/// %SystemRoot%; they are expanded only where a file is opened or tested, so the stored form
	/// keeps them.
	/// </summary>
	internal sealed class PathUtilities
	{
		public PathUtilities()
		{
		}

		/// <summary>
		/// The path with each %NAME% replaced by the value of that environment variable.
		/// </summary>
		public static string ExpandPath(string path)
		{
			return Environment.ExpandEnvironmentVariables(path);
		}
	}
}
