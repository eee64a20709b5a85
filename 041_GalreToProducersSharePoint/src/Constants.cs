namespace GalreTo.Producers.SharePoint
{
	/// <summary>
	/// Contains the constants used with the CodeFluent SharePoint webparts producer.
	/// </summary>
	public sealed class Constants
	{
		/// <summary>
		/// Namespace URI key for the CodeFluent SharePoint webparts producer.
		/// </summary>
		public const string WebPartsProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.webparts/2008/1";

		/// <summary>
		/// Namespace prefix for the CodeFluent SharePoint webparts producer.
		/// </summary>
		public const string WebPartsProducerNamespacePrefix = "cfwp";

		// prevent instances of Constants.
		private Constants() {}
	}
}
