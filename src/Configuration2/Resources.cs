using Reflector;

namespace Configuration2
{
	internal static class Resources
	{
		public static string GetString(string name)
		{
			return ResourceManager.manager.GetString(name);
		}
	}

	/// <summary>
	/// Messages shown before the shell exists.
	/// </summary>
	internal static class Statements
	{
		public static string ExceptionsFlag
		{
			get
			{
				return Resources.GetString("Statements.ExceptionsFlag");
			}
		}
	}

	/// <summary>
	/// Gives the named string of a caption, button or filter text, or the text itself when no
	/// string has that name.
	/// </summary>
	internal static class Localizer
	{
		public static string Localize(string text)
		{
			string value = ResourceManager.manager.GetString(text);
			return (value != null) ? value : text;
		}
	}

	/// <summary>
	/// Names of the font settings under DisassemblerSettings, and of the window whose font the
	/// second one sets.
	/// </summary>
	internal static class Consts
	{
		public const string TextFont = "TextFont";
		public const string OutlineWindowFont = "OutlineWindowFont";
		public const string OutlineWindow = "OutlineWindow";
	}
}
