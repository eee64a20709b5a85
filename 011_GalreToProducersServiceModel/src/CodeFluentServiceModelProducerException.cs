using System;
using System.Text;
using System.ServiceModel;
using System.Resources;
using System.Runtime.Serialization;

using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.ServiceModel.Resources;

namespace GalreTo.Producers.ServiceModel
{
    /// <summary>
    /// The exception that is thrown when a Service Model producer error occurs.
    /// </summary>
    [Serializable()]
    public class CodeFluentServiceModelProducerException : CodeFluentException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentServiceModelProducerException"/> class.
        /// </summary>
        public CodeFluentServiceModelProducerException()
            : base(SR.GetString("codeFluentServiceModelProducerException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentServiceModelProducerException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public CodeFluentServiceModelProducerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentServiceModelProducerException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public CodeFluentServiceModelProducerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentServiceModelProducerException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>                
        protected CodeFluentServiceModelProducerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
