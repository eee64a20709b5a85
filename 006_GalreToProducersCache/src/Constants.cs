namespace GalreTo.Producers.Cache
{
    /// <summary>
    /// Some constants for the GalreTo cache producer.
    /// </summary>
    public sealed class Constants
    {
        /// <summary>
        /// Private constructor so this holder of constants is never instantiated; attribute lookups
        /// in this producer match on the namespace URI.
        /// </summary>
        private Constants()
        {
        }

        /// <summary>
        /// The GalreTo Cache Producer namespace URI.
        /// </summary>
        public const string CacheProducerNamespaceUri = "http://www.sytara.com/galreto/producers.cache/2005/1";
        
        /// <summary>
        /// The GalreTo Cache Producer maping namespace prefix.
        /// </summary>
        public const string CacheProducerNamespacePrefix = "cfpc";
    }
}
