namespace App.Metadata
{
	/// <summary>
	/// Only a public constructor is shown here; ExpandPath is called from AssemblyLocator2, so the
	/// class is partial or defined beyond this file.
	/// </summary>
	internal sealed class PathUtilities
	{
		public PathUtilities()
		{
		}
	}
}
