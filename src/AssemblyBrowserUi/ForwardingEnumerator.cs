namespace AssemblyBrowserUi
{
	/// <summary>
	/// Passes every call straight to the inner enumerator.
	/// </summary>
	internal sealed class ForwardingEnumerator : System.Collections.IEnumerator
	{
		private System.Collections.IEnumerator inner;

		public ForwardingEnumerator(System.Collections.IEnumerator inner)
		{
			this.inner = inner;
		}

		// <summary>
		// Sets the enumerator to its initial position, which is before the first element in the collection.
		// </summary>
		public void Reset()
		{
			this.inner.Reset();
		}

		// <summary>
		// Advances the enumerator to the next object of the collections.
		// </summary>
		// <returns>
		// true if the enumerator was successfully advanced to the next object; false if the enumerator has passed the end of the collection.
		// </returns>
		public bool MoveNext()
		{
			return this.inner.MoveNext();
		}

		// <summary>
		// Gets the current.
		// </summary>
		public object Current
		{
			get
			{
				return this.inner.Current;
			}
		}
	}
}
