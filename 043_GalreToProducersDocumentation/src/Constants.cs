namespace GalreTo.Producers.Documentation {
    
    
    /// <summary>
    /// Contains constants for the current namespace.
    /// </summary>
    public static class Constants {
        
        /// <summary>
        /// The documentation producer namespace URI.
        /// </summary>
        public const string DocumentationProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.documentation/2008/1";
        
        /// <summary>
        /// The documentation producer namespace prefix.
        /// </summary>
        public const string DocumentationProducerNamespacePrefix = "cfdoc";
    }
}
