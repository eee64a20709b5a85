using System.Runtime.Serialization;

using GalreTo.Model.Common;
using GalreTo.Producers.Cache.Resources;

namespace GalreTo.Producers.Cache
{
    /// <summary>
    /// Serializable, with the protected (info, context) constructor, so the exception can be
    /// serialized and deserialized.
    /// </summary>
    [System.Serializable()]
    public class GalreToCacheProducerException
        : CodeFluentException
    {
        /// <summary>
        /// Message comes from the "galreToCacheProducerException" resource; SR falls back to the
        /// key text if it is missing.
        /// </summary>
        public GalreToCacheProducerException()
            : base(SR.GetString("galreToCacheProducerException"))
        {
        }

        public GalreToCacheProducerException(string message)
            : base(message)
        {
        }

        public GalreToCacheProducerException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        protected GalreToCacheProducerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
