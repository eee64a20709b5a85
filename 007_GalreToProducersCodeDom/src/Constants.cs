namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Each producer has an XML namespace URI and a short prefix; the two are used as a pair when
    /// reading or writing that producer's elements.
    /// </summary>
    public sealed class Constants
    {
        /// <summary>
        /// XmlNamespace of WebService producer.
        /// </summary>
        public const string WebServiceProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.webservice/2005/1";

        public const string WebServiceProducerNamespacePrefix = "cfws";

        /// <summary>
        /// XmlNamespace of Model producer.
        /// </summary>
        public const string ModelProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.model/2005/1";

        public const string ModelProducerNamespacePrefix = "cfom";

        /// <summary>
        /// The default value of the model producer's "autoAddNew" / "defaultAutoAddNew" attributes:
        /// a set's AddNew gives the new item an automatic key (a new Guid for string and Guid keys,
        /// the key property's default value plus one for integer keys). An empty value turns
        /// automatic keys off; any other text is used as the key itself.
        /// </summary>
        public const string AutoNewKey = "newguid";

        /// <summary>
        /// XmlNamespace of WebControls producer.
        /// </summary>
        public const string WebControlsProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.webcontrols/2005/1";

        public const string WebControlsProducerNamespacePrefix = "cfwc";

        /// <summary>
        /// XmlNamespace of Template producer.
        /// </summary>
        public const string TemplateProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.template/2007/1";

        public const string TemplateProducerNamespacePrefix = "cftp";

        /// <summary>
        /// XmlNamespace of EntityFramework producer.
        /// </summary>
        public const string EntityFrameworkProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.ef/2010/1";

        public const string EntityFrameworkProducerNamespacePrefix = "cfef";

        /// <summary>
        /// XmlNamespace of HibernateFramework producer.
        /// </summary>
        public const string HibernateFrameworkProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.hibernate/2010/1";

        public const string HibernateFrameworkProducerNamespacePrefix = "cfhi";

        /// <summary>
        /// XmlNamespace of Documentation producer.
        /// </summary>
        public const string DocumentationProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.documentation/2010/1";

        public const string DocumentationProducerNamespacePrefix = "cfdoc";

        /// <summary>
        /// XmlNamespace of Trace producer.
        /// </summary>
        public const string TraceProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.trace/2011/1";

        public const string TraceProducerNamespacePrefix = "cft";

        /// <summary>
        /// The private constructor keeps this constants-only class from being created.
        /// </summary>
        private Constants() { }
    }
}
