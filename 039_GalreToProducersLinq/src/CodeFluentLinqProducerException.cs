using System;
using System.Runtime.Serialization;
using GalreTo.Model.Common;
using GalreTo.Producers.Linq.Resources;

namespace GalreTo.Producers.Linq
{
    /// <summary>
    /// Represents an exception while processing information about the LINQ producer.
    /// </summary>
    [Serializable]
    public class CodeFluentLinqProducerException : CodeFluentException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentLinqProducerException"/> class.
        /// </summary>
        public CodeFluentLinqProducerException()
            : base(SR.GetString("codeFluentLinqProducerException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentLinqProducerException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public CodeFluentLinqProducerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentLinqProducerException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public CodeFluentLinqProducerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentLinqProducerException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected CodeFluentLinqProducerException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
