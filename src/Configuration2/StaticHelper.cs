namespace Configuration2
{
	/// <summary>
	/// Holds no state and cannot be created; its private constructor blocks instances.
	/// </summary>
	internal sealed class StaticHelper
	{
		private StaticHelper()
		{
		}
	}
}
