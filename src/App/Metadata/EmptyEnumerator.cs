using System.Collections;

namespace App.Metadata
{
	/// <summary>
	/// The enumerator of the loader's empty read-only collections.
	/// </summary>
	internal static class EmptyEnumerator
	{
		public static IEnumerator GetInstance()
		{
			return new object[0].GetEnumerator();
		}
	}
}
