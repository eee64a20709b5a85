/*
 * Carries a required, non-null exception for an error event, plus a settable Handled flag that
 * handlers can mark.
 */
using System;

namespace GalreTo.Runtime.Utilities
{
	public class ErrorEventArgs : EventArgs
	{
		// Methods

		public ErrorEventArgs(Exception exception)
		{
			if (exception == null)
			{
				throw new ArgumentNullException("exception");
			}
			this.Error = exception;
		}

		// Properties
		public Exception Error { get; private set; }
		public bool Handled { get; set; }
	}
}
