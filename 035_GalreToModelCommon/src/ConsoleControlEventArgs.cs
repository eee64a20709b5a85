using System;

namespace GalreTo.Model.Common
{
	/// <summary>
	/// Provides data for the console events.
	/// </summary>
	public class ConsoleControlEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConsoleControlEventArgs"/> class.
		/// </summary>
		/// <param name="eventType">Type of the event.</param>
		public ConsoleControlEventArgs(ConsoleEventType eventType)
		{
			// Assigned once here. The private setter keeps the type fixed for every handler that
			// receives these args.
			this.EventType = eventType;
		}

		/// <summary>
		/// Gets the type of the event.
		/// </summary>
		/// <value>The type of the event.</value>
		public ConsoleEventType EventType { get; private set; }
	}
}
