namespace GalreTo.Producers.WebSite
{
	/// <summary>
	/// Defines constants of the CodeFluent Entities web site producer.
	/// </summary>
	/// <remarks>This class cannot be inherited.</remarks>
	public sealed class Constants
	{
		/// <summary>
		/// Represents the web site producer namespace.
		/// </summary>
		public const string WebSiteProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.website/2005/1";

		/// <summary>
		/// Represents the web site producer namespace prefix.
		/// </summary>
		public const string WebSiteProducerNamespacePrefix = "cfweb";

		/// <summary>
		/// Private constructor so the class only exposes constants and is never instantiated.
		/// </summary>
		private Constants() {}
	}
}
