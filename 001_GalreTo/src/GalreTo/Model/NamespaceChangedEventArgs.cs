using System;
using GalreTo.Runtime;

namespace GalreTo.Model
{
    /// <summary>
    /// Defines the event args for namespace change event handlers.
    /// </summary>
    public class NamespaceChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new <see cref="NamespaceChangedEventArgs"/> instance.
        /// </summary>
        /// <param name="namespace">The namespace.</param>
        public NamespaceChangedEventArgs(Namespace @namespace)
        {
            // The namespace may not be null, so handlers can read Namespace without checking for
            // null.
            if (@namespace == null)
                throw new ArgumentNullException("namespace");

            Namespace = @namespace;
        }

        /// <summary>
        /// Gets the namespace, never <c>null</c>.
        /// </summary>
        public Namespace Namespace
        {
            get;
            private set;
        }
    }
}
