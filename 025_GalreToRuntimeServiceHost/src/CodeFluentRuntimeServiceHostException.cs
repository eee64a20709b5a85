using System;
using System.Runtime.Serialization;
using GalreTo.Runtime.ServiceHost.Resources;

namespace GalreTo.Runtime.ServiceHost
{
    /// <summary>
    /// The exception that is thrown when <see cref="MultiInstanceServiceHost"/> return errors.
    /// </summary>
    [Serializable]
    public class CodeFluentRuntimeServiceHostException : GalreToRuntimeException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentRuntimeServiceHostException"/> class. 
        /// </summary>
        public CodeFluentRuntimeServiceHostException()
            : base(SR.GetString("codeFluentRuntimeServiceHostException")
        ) { }
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentRuntimeServiceHostException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">Specified Error message.</param>
        public CodeFluentRuntimeServiceHostException(string message)
            : base(message
        ) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentRuntimeServiceHostException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">Specified Error message.</param>
        /// <param name="innerException">Inner exception.</param>
        public CodeFluentRuntimeServiceHostException(string message, Exception innerException)
            : base(message, innerException
        ) { }

        /// <summary>
        /// Initializes a new instance of <see cref="CodeFluentRuntimeServiceHostException"/> with a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="innerException">Inner exception.</param>
        public CodeFluentRuntimeServiceHostException(Exception innerException)
            : base(null, innerException
        ) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentRuntimeServiceHostException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected CodeFluentRuntimeServiceHostException(SerializationInfo info, StreamingContext context)
            : base(info, context
        ) { }
    }
}
