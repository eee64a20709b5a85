namespace GalreTo.Producers.Linq
{
    /// <summary>
    /// Contains constants associated with the LINQ producer.
    /// </summary>
    public sealed class Constants
    {
        /// <summary>
        /// Defines the namespace of CodeFluent Entities LINQ producer elements.
        /// </summary>
        public const string LinqProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.linq/2008/1";

        /// <summary>
        /// Defines the namespace prefix associated to <see cref="LinqProducerNamespaceUri"/>.
        /// </summary>
        public const string LinqProducerNamespacePrefix = "cflq";

        /// <summary>
        /// The class only holds constants; the private constructor stops instances, and sealed
        /// stops subclasses from adding a public one.
        /// </summary>
        private Constants() { } 
    }
}
