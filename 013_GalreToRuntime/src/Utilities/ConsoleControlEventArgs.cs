using System;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides data for a console control event.
    /// </summary>
    public class ConsoleControlEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleControlEventArgs"/> class.
        /// </summary>
        /// <param name="eventType">An <see cref="ConsoleEventType"/> value indicating the type of signal sent by the ctrl.</param>
        public ConsoleControlEventArgs(ConsoleEventType eventType)
        {
            // The private setter means the signal type set here stays the same for every handler
            // that receives these arguments.
            EventType = eventType;
        }

        /// <summary>
        /// Returns an <see cref="ConsoleEventType"/> value indicating the type of signal sent by the ctrl.
        /// </summary>
        public ConsoleEventType EventType { get; private set; }
    }
}
