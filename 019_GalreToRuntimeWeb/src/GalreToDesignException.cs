using System;
using System.Runtime.Serialization;

namespace GalreTo.Runtime.Web
{
    /// <summary>
    /// Raised when a page or control is set up wrongly (a missing ID, an unknown control id...).
    /// </summary>
    [Serializable]
    public class GalreToDesignException : GalreToRuntimeWebException
    {
        public GalreToDesignException(string message) : base(message)
        {
        }

        public GalreToDesignException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected GalreToDesignException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
