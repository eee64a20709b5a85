using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace GalreTo.Runtime.Compression
{
    /// <summary>
    /// Represents the error that is thrown when there is a runtime error on Cab compression.
    /// </summary>
    [Serializable]
    public class CabException : Exception
    {
        /// <summary>
        /// Constructor for basic CabException
        /// </summary>
        public CabException() : base(string.Empty)
        {
        }

        /// <summary>
        /// Constructor for CabException with detail
        /// </summary>
        /// <param name="message">Value of the exception message</param>
        public CabException(string message) : base(message)
        {
        }

        /// <summary>
        /// Only the translated text is passed to the base exception, so the numeric FCI code is not
        /// kept on the instance; callers needing it must keep it themselves.
        /// </summary>
        internal CabException(CabFile.FCIERROR error) : this(ToString(error))
        {
        }

        /// <summary>
        /// Being static, this can run in the constructor initializer before the instance exists;
        /// its parameter sets it apart from the inherited ToString().
        /// </summary>
        private static string ToString(CabFile.FCIERROR error)
        {
            switch (error)
            {
                // Even the no-error code yields a message, so an exception built from it never
                // reads as success.
                case CabFile.FCIERROR.FCIERR_NONE:
                    return "Unspecified error";

                case CabFile.FCIERROR.FCIERR_OPEN_SRC:
                    return "Failure opening file to be stored in cabinet";

                case CabFile.FCIERROR.FCIERR_READ_SRC:
                    return "Failure reading file to be stored in cabinet";

                case CabFile.FCIERROR.FCIERR_ALLOC_FAIL:
                    return "Insufficient memory in FCI";

                case CabFile.FCIERROR.FCIERR_TEMP_FILE:
                    return "Could not create a temporary file";

                case CabFile.FCIERROR.FCIERR_BAD_COMPR_TYPE:
                    return "Unknown compression type";

                case CabFile.FCIERROR.FCIERR_CAB_FILE:
                    return "Could not create cabinet file";

                case CabFile.FCIERROR.FCIERR_USER_ABORT:
                    return "Client requested abort";

                case CabFile.FCIERROR.FCIERR_MCI_FAIL:
                    return "Failure compressing data";

                // An enum can hold any value of its underlying type, so unlisted codes still get a
                // non-null message.
                default:
                    return "Unknown error";
            }
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="message">Value of the exception message</param>
        /// <param name="innerException">Inner exception</param>
        public CabException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="innerException">Inner exception</param>
        public CabException(Exception innerException) : base(null, innerException)
        {
        }

        /// <summary>
        /// Constructor for serialization
        /// </summary>
        protected CabException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
