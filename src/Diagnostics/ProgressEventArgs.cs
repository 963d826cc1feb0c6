using System;

namespace Diagnostics
{
	/// <summary>
	/// Carries no data. A handler learns only that progress was reported.
	/// </summary>
	internal sealed class ProgressEventArgs : EventArgs
	{
	}
}
