using System;
using System.Runtime.Serialization;

namespace GalreTo.Modeler.Package.Utilities
{
    /// <summary>
    /// Represents errors that occurs during a refresh of a model.
    /// </summary>
    [global::System.Serializable]
    public class CodeFluentRefreshException : CodeFluentModelerException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentRefreshException"/> class.
        /// </summary>
        /// <param name="filePath">The model file path.</param>
        /// <param name="exception">The exception.</param>
        public CodeFluentRefreshException(string filePath, Exception exception)
            : base("File path '" + filePath + "' refresh has reported an error.", exception)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentRefreshException"/> class.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        protected CodeFluentRefreshException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
