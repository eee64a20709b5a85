/*
 * Holds the namespace URI and short prefix that the PostgreSQL producer uses to identify its own
 * namespace.
 */
namespace GalreTo.Producers.PostgreSQL
{
    /// <summary>
    /// Defines some constants.
    /// </summary>
    public static class Constants
    {
        // Namespace
        public const string PostgreSQLProducerNamespaceUri = "http://www.sytara.com/galreto/producers.postgresql/2012/1";
        public const string PostgreSQLProducerNamespacePrefix = "cfpg";
    }
}
