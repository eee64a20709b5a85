using System;
using System.Runtime.Serialization;

using GalreTo.Runtime.Web.Resources;

namespace GalreTo.Runtime.Web
{
    /// <summary>
    /// GalreTo web runtime exception.
    /// </summary>
    [Serializable]
    public class GalreToRuntimeWebException : GalreToRuntimeException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToRuntimeWebException"/> class.
        /// </summary>
        public GalreToRuntimeWebException() : base(SR.GetString("galreToRuntimeWebException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToRuntimeWebException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public GalreToRuntimeWebException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToRuntimeWebException"/> class with a specified error message and the inner exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public GalreToRuntimeWebException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="GalreToRuntimeWebException" /> class with serialized data.</summary>
        protected GalreToRuntimeWebException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
