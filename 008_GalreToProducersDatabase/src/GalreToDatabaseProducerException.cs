namespace GalreTo.Producers.Database
{
    using System;
    using System.Data;

    using System.Runtime.Serialization;

    using GalreTo.Producers.Database.Resources;

    using GalreTo.Model.Common;

    /// <summary>
    /// An exception that occurs while producing database scripts.
    /// </summary>
    [Serializable]
    public class GalreToDatabaseProducerException : CodeFluentException
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToDatabaseProducerException"></see> class.
        /// </summary>
        public GalreToDatabaseProducerException()
            : base(SR.GetString("galreToDatabaseProducerException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToDatabaseProducerException"></see> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public GalreToDatabaseProducerException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToDatabaseProducerException"></see> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the <paramref name="innerException"/> parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public GalreToDatabaseProducerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToDatabaseProducerException"></see> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"></see> that contains contextual information about the source or destination.</param>
        protected GalreToDatabaseProducerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
