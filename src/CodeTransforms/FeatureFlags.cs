namespace CodeTransforms
{
	internal sealed class FeatureFlags
	{
		/// <summary>
		/// Defaults to true until SetFlag13 is called.
		/// </summary>
		public bool GetFlag13()
		{
			return flag13;
		}

		public void SetFlag13(bool value)
		{
			flag13 = value;
		}

		private bool flag13 = true;
	}

}
