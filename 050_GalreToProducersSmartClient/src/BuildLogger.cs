using System;
using Microsoft.Build.Framework;

namespace GalreTo.Producers.SmartClient
{
    /// <summary>
    /// MSBuild logger that keeps the first error of a build, so a failed build of the produced
    /// application can be reported with its file and position.
    /// </summary>
    public class BuildLogger : ILogger
    {
        /// <summary>
        /// Gets the first error raised by the build, or null.
        /// </summary>
        public BuildErrorEventArgs ErrorRaised { get; private set; }

        /// <summary>
        /// Gets or sets the logger parameters.
        /// </summary>
        public string Parameters { get; set; }

        /// <summary>
        /// Gets or sets the verbosity.
        /// </summary>
        public LoggerVerbosity Verbosity { get; set; }

        /// <summary>
        /// Starts listening to the build errors.
        /// </summary>
        /// <param name="eventSource">The build events.</param>
        public void Initialize(IEventSource eventSource)
        {
            if (eventSource == null)
                throw new ArgumentNullException("eventSource");

            eventSource.ErrorRaised += OnErrorRaised;
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Shutdown()
        {
        }

        private void OnErrorRaised(object sender, BuildErrorEventArgs e)
        {
            if (ErrorRaised == null)
            {
                ErrorRaised = e;
            }
        }
    }
}
