namespace GalreTo.Producers.MySQL
{
	/// <summary>
	/// Provides constants used in the MySQL producer.
	/// </summary>
	public static class Constants
	{
		/// <summary>
		/// The MySQL producer namespace URI.
		/// </summary>
		public const string MySQLProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.mysql/2012/1";

		/// <summary>
		/// The MySQL producer default prefix.
		/// </summary>
		public const string MySQLProducerNamespacePrefix = "cfmy";
	}
}
