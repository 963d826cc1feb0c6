namespace App.Metadata
{
	/// <summary>
	/// The prefix of a local variable's slot number in its text form, as the code model's
	/// variables write it.
	/// </summary>
	internal static class MetadataProvider
	{
		public const string LocalPrefix = "$";
	}
}
