/*
 * Exception type for this Azure layer, used for configuration errors. The constructors forward to
 * GalreToRuntimeException. The parameterless one takes a resource message, and the protected one
 * supports [Serializable].
 */
using System;
using System.Runtime.Serialization;

namespace GalreTo.Runtime.Azure
{
    [Serializable]
    public class CodeFluentAzureRuntimeException : GalreToRuntimeException
    {
        public CodeFluentAzureRuntimeException()
            : base(Resources.SR.GetString("codeFluentAzureRuntimeException"))
        {
        }

        public CodeFluentAzureRuntimeException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// No message is given, so null goes to the base.
        /// </summary>
        public CodeFluentAzureRuntimeException(Exception innerException)
            : base(null, innerException)
        {
        }

        public CodeFluentAzureRuntimeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CodeFluentAzureRuntimeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
