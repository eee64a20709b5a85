namespace GalreTo.Producers.SqlServer
{
    using System;
    using System.Data;

    using System.Runtime.Serialization;

    using GalreTo.Producers.SqlServer.Resources;

    using GalreTo.Model.Common;

    /// <summary>
    /// An exception that occurs while compiling and generating source code.
    /// </summary>
    [Serializable]
    public class GalreToSqlServerProducerException : CodeFluentException
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToSqlServerProducerException"></see> class.
        /// </summary>
        public GalreToSqlServerProducerException()
            : base(SR.GetString("galreToSqlServerProducerException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToSqlServerProducerException"></see> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public GalreToSqlServerProducerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToSqlServerProducerException"></see> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the <paramref name="innerException"/> parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public GalreToSqlServerProducerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToSqlServerProducerException"></see> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"></see> that contains contextual information about the source or destination.</param>
        protected GalreToSqlServerProducerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
