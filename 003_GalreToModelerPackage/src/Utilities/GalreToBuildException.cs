/*
 * Serializable exception type for build failures, carrying only a message through
 * GalreToModelerException.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace GalreTo.Modeler.Package.Utilities
{
    [Serializable]
    public class GalreToBuildException : GalreToModelerException
    {
        public GalreToBuildException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Deserialization constructor; it restores state through the base class.
        /// </summary>
        protected GalreToBuildException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
