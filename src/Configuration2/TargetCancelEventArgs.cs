/*
 * Event data that adds a target object, fixed when the object is built and read through Target, to
 * a cancel flag.
 */
using System.ComponentModel;

namespace Configuration2
{
	internal sealed class TargetCancelEventArgs : CancelEventArgs
	{
		private object target = null;

		public TargetCancelEventArgs(object target)
		{
			this.target = target;
		}

		public object Target
		{
			get
			{
				return target;
			}
		}
	}
}
