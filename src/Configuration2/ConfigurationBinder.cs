using Reflector;

namespace Configuration2
{
	#region Class ConfigurationBinder
	/// <summary>
	/// Holds the configuration manager passed in at construction.
	/// </summary>
	internal sealed class ConfigurationBinder
	{
		private IConfigurationManager manager;

		public ConfigurationBinder(IConfigurationManager manager)
		{
			this.manager = manager;
		}

		/// <summary>
		/// Enabled when the binder's section of the settings says so.
		/// </summary>
		public bool IsEnabled()
		{
			return this.manager["ConfigurationBinder"].GetProperty("Enabled") == "true";
		}
	}
	#endregion
}
