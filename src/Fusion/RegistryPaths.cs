namespace Fusion
{
	/// <summary>
	/// The product's key under HKEY_CURRENT_USER, named like its folder under the local
	/// application data folder.
	/// </summary>
	internal sealed class RegistryPaths
	{
		private RegistryPaths()
		{
		}

		public static string GetUserKeyPath()
		{
			return @"Software\" + Resources2.StringTable.adu(7226) + @"\" + ProductInfo.atm();
		}
	}
}
