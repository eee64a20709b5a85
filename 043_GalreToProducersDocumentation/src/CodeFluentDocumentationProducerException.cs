using System;
using System.Runtime.Serialization;
using GalreTo.Model.Common;
using GalreTo.Producers.Documentation.Resources;

namespace GalreTo.Producers.Documentation
{
    /// <summary>
    /// The exception that is thrown when a documentation producer error occurs.
    /// </summary>
    [Serializable]
    public class CodeFluentDocumentationProducerException : CodeFluentException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentDocumentationProducerException"/> class.
        /// </summary>
        public CodeFluentDocumentationProducerException()
            : base(SR.GetString("galreToDocumentationProducerException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentDocumentationProducerException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public CodeFluentDocumentationProducerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentDocumentationProducerException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public CodeFluentDocumentationProducerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentDocumentationProducerException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected CodeFluentDocumentationProducerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
