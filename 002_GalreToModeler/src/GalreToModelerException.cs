/*
 * An exception type for modeler errors, with the three usual constructors and the serialization
 * constructor that its Serializable attribute calls for.
 */
using System;
using System.Runtime.Serialization;

namespace GalreTo.Modeler
{
    /// <summary>
    /// An error raised by the modeler itself (configuration, surface, format evaluation).
    /// </summary>
    [Serializable]
    public class GalreToModelerException : Exception
    {
        public GalreToModelerException()
        {
        }

        public GalreToModelerException(string message)
            : base(message)
        {
        }

        public GalreToModelerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data when it is deserialized.
        /// </summary>
        protected GalreToModelerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
