// Stand-in for the obfuscator's start-up tamper check (StartupGuard.Check, the first call in
// Main), which ends the process silently when the signed program file was changed. This build is
// not signed by the obfuscator, so there is no signature to check and the program starts.
namespace Reflector
{
	internal static class StartupGuard
	{
		public static bool Check()
		{
			return true;
		}
	}
}
