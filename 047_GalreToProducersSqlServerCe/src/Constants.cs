namespace GalreTo.Producers.SqlServerCe
{
    /// <summary>
    /// Represents constants for CodeFluent Producers SqlServerCe.
    /// </summary>
    public sealed class Constants
    {
        // Common
        /// <summary>
        /// The SqlServerCe producer namespace URI.
        /// </summary>
        public const string SqlServerCeProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.sqlserverce/2009/1";

        /// <summary>
        /// The SqlServerCe producer namespace prefix.
        /// </summary>
        public const string SqlServerCeProducerNamespacePrefix = "cfce";

        /// <summary>
        /// Private so the class is never instantiated; it only holds constant values.
        /// </summary>
        private Constants()
        {
        }
    }
}
