using System;
using System.Runtime.Serialization;
using GalreTo.Model.Common;
using GalreTo.Producers.SmartClient.Resources;

namespace GalreTo.Producers.SmartClient
{
    /// <summary>
    /// The exception that is thrown when an error of the smart client producer occurs.
    /// </summary>
    [Serializable]
    public class CodeFluentSmartClientProducerException : CodeFluentException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentSmartClientProducerException"/> class.
        /// </summary>
        public CodeFluentSmartClientProducerException()
            : base(SR.GetString("codeFluentSmartClientProducerException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentSmartClientProducerException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public CodeFluentSmartClientProducerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentSmartClientProducerException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public CodeFluentSmartClientProducerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentSmartClientProducerException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected CodeFluentSmartClientProducerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
