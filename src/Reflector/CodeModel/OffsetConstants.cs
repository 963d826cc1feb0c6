/*
 * Named negative markers for IL offsets, kept apart from real offsets of zero or more.
 */
namespace Reflector.CodeModel
{
	public sealed class OffsetConstants
	{
		public const int c_ArtificallyIntroduced = -2;
		public const int c_NotSet = -1;
		public const int c_RemovedInTranslation = -3;
	}
}
