using System;
using System.Runtime.Serialization;
using GalreTo.Model.Common;
using GalreTo.Producers.UI.Resources;

namespace GalreTo.Producers.UI
{
    /// <summary>
    /// The exception that is thrown when an error of the user interface producer occurs.
    /// </summary>
    [Serializable]
    public class CodeFluentUIProducerException : CodeFluentException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentUIProducerException"/> class.
        /// </summary>
        public CodeFluentUIProducerException()
            : base(SR.GetString("codeFluentUIProducerException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentUIProducerException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public CodeFluentUIProducerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentUIProducerException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public CodeFluentUIProducerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentUIProducerException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected CodeFluentUIProducerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
