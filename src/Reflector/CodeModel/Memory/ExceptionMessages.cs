using System.Globalization;
using System.Resources;

namespace Reflector.CodeModel.Memory
{
	/// <summary>
	/// The code model's exception messages, read from ExceptionMessages.resx.
	/// </summary>
	internal static class ExceptionMessages
	{
		private static System.Resources.ResourceManager resourceManager;

		/// <summary>
		/// Created on first use. The base name must match the embedded resource's namespace and
		/// file name, or lookups fail.
		/// </summary>
		internal static System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceManager == null)
				{
					resourceManager = new System.Resources.ResourceManager("Reflector.CodeModel.Memory.ExceptionMessages", typeof(ExceptionMessages).Assembly);
				}
				return resourceManager;
			}
		}

		internal static string InvalidExceptionClause
		{
			get
			{
				// The message follows the current UI culture, falling back to the neutral
				// resources.
				return ResourceManager.GetString("InvalidExceptionClause", CultureInfo.CurrentUICulture);
			}
		}
	}
}
