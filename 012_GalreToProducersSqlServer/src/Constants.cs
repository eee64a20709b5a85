namespace GalreTo.Producers.SqlServer
{
    /// <summary>
    /// Constants.
    /// </summary>
    public sealed class Constants
    {
        /// <summary>
        /// The SQL server producer namespace URI.
        /// </summary>
        public const string SqlServerProducerNamespaceUri = @"http://www.sytara.com/galreto/producers.sqlserver/2005/1";

        /// <summary>
        /// The SQL server producer namespace prefix.
        /// </summary>
        public const string SqlServerProducerNamespacePrefix = @"cfps";

        /// <summary>
        /// The SQL Azure producer namespace URI.
        /// </summary>
        public const string SqlAzureProducerNamespaceUri = @"http://www.sytara.com/galreto/producers.sqlazure/2011/1";

        /// <summary>
        /// The SQL Azure producer namespace prefix.
        /// </summary>
        public const string SqlAzureProducerNamespacePrefix = @"cfaz";

        /// <summary>
        /// The database importer namespace URI.
        /// </summary>
        public const string DatabaseImporterNamespaceUri = @"http://www.sytara.com/galreto/importers.database/2008/1";

        /// <summary>
        /// The database importer namespace prefix.
        /// </summary>
        public const string DatabaseImporterNamespacePrefix = @"cfid";

        /// <summary>
        /// The SQL server template producer namespace URI.
        /// </summary>
        public const string SqlServerTemplateProducerNamespaceUri = @"http://www.sytara.com/galreto/producers.sqlserver.template/2007/1";
        /// <summary>
        /// The SQL server template producer namespace prefix.
        /// </summary>
        public const string SqlServerTemplateProducerNamespacePrefix = @"cfst";

        /// <summary>
        /// The SQL pivot script producer namespace URI.
        /// </summary>
        public const string SqlPivotScriptProducerNamespaceUri = @"http://www.sytara.com/galreto/producers.sqlpivotscript/2013/1";

        /// <summary>
        /// The SQL pivot script producer namespace prefix.
        /// </summary>
        public const string SqlPivotScriptProducerNamespacePrefix = @"cfsps";

        /// <summary>
        /// Initializes a new instance of the <see cref="Constants"/> class.
        /// </summary>
        private Constants()
        {
        }
    }
}
