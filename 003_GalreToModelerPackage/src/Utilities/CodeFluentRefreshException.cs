/*
 * Wraps an error raised while refreshing a file and names the file path in the message; the
 * protected constructor rebuilds the exception during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace GalreTo.Modeler.Package.Utilities
{
    [Serializable]
    public class CodeFluentRefreshException : GalreToModelerException
    {
        public CodeFluentRefreshException(string filePath, Exception exception)
            : base("File path '" + filePath + "' refresh has reported an error.", exception)
        { }

        protected CodeFluentRefreshException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

}
