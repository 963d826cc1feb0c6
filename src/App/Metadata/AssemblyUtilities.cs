namespace App.Metadata
{
	#region Class AssemblyUtilities
	/// <summary>
	/// Holds no members or state; the constructor exists only so the class can be instantiated.
	/// </summary>
	internal sealed class AssemblyUtilities
	{
		#region Constructor
		public AssemblyUtilities()
		{
		}
		#endregion
	}
	#endregion
}
