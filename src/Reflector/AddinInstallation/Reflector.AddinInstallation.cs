/*
 * Enumerates three Visual Studio releases, numbered 0 to 2 by position.
 */
namespace Reflector.AddinInstallation
{
	public enum VisualStudioVersion
	{
		VS2005,
		VS2008,
		VS2010
	}
}
