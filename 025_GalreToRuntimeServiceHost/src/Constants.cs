namespace GalreTo.Runtime.ServiceHost
{
    /// <summary>
    /// Defines CodeFluent.Runtime.ServiceHost constants.
    /// </summary>
    public sealed class Constants
    {
        #region GalreTo.Runtime.ServiceHost

        /// <summary>
        /// ServiceHostProducer namespace URI.
        /// </summary>
        public const string ServiceHostProducerNamespaceUri = "http://www.sytara.example/codefluent/runtime.servicehost/2007/1";

        /// <summary>
        /// ServiceHostProducer namespace prefix.
        /// </summary>
        public const string ServiceHostProducerNamespacePrefix = "cfrh";

        #endregion
       
        /// <summary>
        /// Prevents a default instance of the <see cref="Constants"/> class from being created.
        /// </summary>
        private Constants()
        {
        }
    }
}
