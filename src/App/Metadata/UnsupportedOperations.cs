namespace App.Metadata
{
	/// <summary>
	/// The private constructor means no instance can be created.
	/// </summary>
	internal sealed class UnsupportedOperations
	{
		private UnsupportedOperations( )
		{
		}
    }
}
