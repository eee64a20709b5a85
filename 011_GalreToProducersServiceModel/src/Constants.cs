using GalreTo.Runtime;

namespace GalreTo.Producers.ServiceModel
{
	/// <summary>
    /// Exposes constants.
	/// </summary>
	public sealed class Constants
	{
        /// <summary>
        /// Exposes 'http://www.sytara.com/codefluent/producers.servicemodel/2007/1'.
        /// </summary>
        public const string ServiceModelProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.servicemodel/2007/1";

        /// <summary>
        /// Exposes 'cfsm'.
        /// </summary>
        public const string ServiceModelProducerNamespacePrefix = "cfsm";

        /// <summary>
        /// Prevents a default instance of the <see cref="Constants"/> class from being created.
        /// </summary>
		private Constants()
		{
		}
	}
}
