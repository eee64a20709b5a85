using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

using GalreTo.Runtime.SharePoint.Resources;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// GalreTo SharePoint runtime exception.
    /// </summary>
    [Serializable]
    public class GalreToRuntimeSharePointException : GalreToRuntimeException
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToRuntimeSharePointException"/> class.
        /// </summary>
        public GalreToRuntimeSharePointException() : base(SR.GetString("galreToRuntimeSharePointException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToRuntimeSharePointException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public GalreToRuntimeSharePointException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToRuntimeSharePointException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public GalreToRuntimeSharePointException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToRuntimeSharePointException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
        public GalreToRuntimeSharePointException(Exception innerException) : base(null, innerException)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="GalreToRuntimeSharePointException" /> class with serialized data.</summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext" /> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info" /> parameter is null.</exception>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult" /> is zero (0).</exception>
        protected GalreToRuntimeSharePointException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }        

        #endregion
    }
}
