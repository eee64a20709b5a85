using System.Runtime.Serialization;
using GalreTo.Model.Common.Resources;

namespace GalreTo.Model.Common.Evaluator
{
    /// <summary>
    /// The exception that is thrown when a CodeFluent Runtime Evaluation error occurs.
    /// </summary>
    [System.Serializable]
    public class CodeFluentRuntimeParserException : CodeFluentException
    {
        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentRuntimeParserException"/> class.
        /// </summary>
        public CodeFluentRuntimeParserException()
            : base(SR.GetString("codeFluentRuntimeParserException"))
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentRuntimeParserException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        public CodeFluentRuntimeParserException(string message)
            : base(message)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentRuntimeParserException"/> class.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public CodeFluentRuntimeParserException(string message, System.Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Initializes a new instance of the CodeFluentRuntimeParserException class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized
        /// object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual
        /// information about the source or destination.</param>
        protected CodeFluentRuntimeParserException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        #endregion
    }
}
