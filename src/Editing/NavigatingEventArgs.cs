/*
 * Carries the URL of a pending browser navigation; handlers may set Cancel, which EditorControl
 * passes back to stop it.
 */
using System;
using System.ComponentModel;
using Diagnostics;
using SmartAssembly.SmartExceptionsCore;

namespace Editing
{
	[TypeId(306)]
	internal sealed class NavigatingEventArgs : CancelEventArgs
	{
		private string url;

		/// <summary>
		/// Cancel starts from the given value; BeforeNavigate passes false and reads Cancel back
		/// afterwards.
		/// </summary>
		public NavigatingEventArgs(string url, bool cancel) : base(cancel)
		{
			try
			{
				this.url = url;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2319, this, url, cancel);
				throw;
			}
		}

		public string GetUrl()
		{
			string result;
			try
			{
				result = this.url;
			}
			catch (Exception p)
			{
				ExceptionReporter.Report(p, 2320, this);
				throw;
			}
			return result;
		}
	}
}
