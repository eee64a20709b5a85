using System;
using System.Diagnostics;

namespace GalreTo.Runtime.ServiceHost
{
    /// <summary>
    /// Trace listener that writes traces to the console (console mode with /t).
    /// </summary>
    public class ConsoleListener : TraceListener
    {
        /// <summary>
        /// Writes the specified message to the console.
        /// </summary>
        /// <param name="message">A message.</param>
        public override void Write(string message)
        {
            Console.Write(message);
        }

        /// <summary>
        /// Writes the specified message to the console, followed by a line terminator.
        /// </summary>
        /// <param name="message">A message.</param>
        public override void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}
