/*
 * Exception type thrown by the Office list runtime, derived from GalreToRuntimeException; its
 * constructors pass message and inner exception to the base.
 */
using System;
using System.Runtime.Serialization;

namespace GalreTo.Runtime.Office
{
    /// <summary>
    /// GalreTo Office runtime exception.
    /// </summary>
    [Serializable]
    public class GalreToRuntimeOfficeException : GalreToRuntimeException
    {
        public GalreToRuntimeOfficeException()
        {
        }

        public GalreToRuntimeOfficeException(string message) : base(message)
        {
        }

        public GalreToRuntimeOfficeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor that [Serializable] relies on to rebuild the exception from
        /// SerializationInfo.
        /// </summary>
        protected GalreToRuntimeOfficeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
