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
	}
	#endregion
}
