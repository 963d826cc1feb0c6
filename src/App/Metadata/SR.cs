namespace App.Metadata
{
	/// <summary>
	/// The prefix of an instruction's offset in its text form, as the code model's instructions
	/// write it.
	/// </summary>
	internal static class SR
	{
		public const string Offset = "IL_";
	}
}
