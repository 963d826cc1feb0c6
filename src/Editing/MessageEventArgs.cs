/*
 * Carries the status text reported by the browser from EditorControl to the handlers added through
 * AddMessageHandler.
 */
using System;
using Diagnostics;
using SmartAssembly.SmartExceptionsCore;

namespace Editing
{
	[TypeId(304)]
	internal sealed class MessageEventArgs : EventArgs
	{
		private string message;

		public MessageEventArgs(string message)
		{
			try
			{
				this.message = message;
			}
			catch (Exception e)
			{
				ExceptionReporter.Report(e, 2314, this, message);
				throw;
			}
		}
	}
}
