using System;
using System.Text;
using System.Runtime.Serialization;
using GalreTo.Model.Common;
using GalreTo.Model;
using GalreTo.Producers.MySQL.Resources;

namespace GalreTo.Producers.MySQL
{
    /// <summary>
    /// Represents a <see cref="MySQLProducer"/> exception.
    /// </summary>
    [Serializable()]
    public class MySQLProducerException : CodeFluentException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MySQLProducerException"/> class.
        /// </summary>
        public MySQLProducerException()
            : base(SR.GetString("mySQLProducerException"))
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="MySQLProducerException"/> class.
        /// </summary>
        /// <param name="message">A <see cref="String"/> that describes the error.</param>
        public MySQLProducerException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="MySQLProducerException"/> class.
        /// </summary>
        /// <param name="message">A <see cref="String"/> that describes the error.</param>
        /// <param name="innerException">The inner exception that caused this exception to occur.</param>
        public MySQLProducerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="MySQLProducerException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <exception cref="ArgumentNullException">info is null.</exception>
        /// <exception cref="SerializationException">The class name is null or <see cref="Exception.HResult"/> is zero (0).</exception>
        protected MySQLProducerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
