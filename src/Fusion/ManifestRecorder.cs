using Microsoft.Win32;

namespace Fusion
{
	/// <summary>
	/// Remembers, in the product's user key, the add-in assembly that the last manifest written
	/// points at.
	/// </summary>
	internal sealed class ManifestRecorder
	{
		private ManifestRecorder()
		{
		}

		public static void Record(string assemblyPath)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPaths.GetUserKeyPath()))
			{
				key.SetValue("AddinAssembly", assemblyPath);
			}
		}
	}
}
