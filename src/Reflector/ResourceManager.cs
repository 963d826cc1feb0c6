namespace Reflector
{
	/// <summary>
	/// The program's named strings, read from Resources/Strings.resx.
	/// </summary>
	internal static class ResourceManager
	{
		internal static readonly System.Resources.ResourceManager manager = new System.Resources.ResourceManager("Reflector.Resources", typeof(ResourceManager).Assembly);
	}
}
