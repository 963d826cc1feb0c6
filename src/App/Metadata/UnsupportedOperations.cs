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

		/// <summary>
		/// Strong-name signing of a written file, with a key pair or a key container. It is not
		/// available here: the file stays unsigned.
		/// </summary>
		public static void Unimplemented( string fileName, byte[ ] keyPair )
		{
			throw new System.NotSupportedException( );
		}

		public static void Unimplemented( string fileName, string keyContainer )
		{
			throw new System.NotSupportedException( );
		}
    }
}
