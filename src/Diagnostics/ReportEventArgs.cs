using System;

namespace Diagnostics
{
	/// <summary>
	/// Carries no data. A handler learns only that a report was raised.
	/// </summary>
	internal sealed class ReportEventArgs : EventArgs
	{
	}
}
