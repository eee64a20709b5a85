using System;

namespace GalreTo.Modeler.Package.Utilities
{
    using System;

    /// <summary>
    /// Specifies event arguments.
    /// </summary>
    internal class RdiEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RdiEventArgs"/> class.
        /// </summary>
        /// <param name="url">The URL.</param>
        public RdiEventArgs(string url)
        {
            // Url is assigned only here, and the private setter keeps it fixed after construction.
            this.Url = url;
        }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        public string Url { get; private set; }
    }
}
