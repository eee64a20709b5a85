using System.Linq;

namespace GalreTo.Importers.Database
{
	/// <summary>
	/// Constant values used by this assembly.
	/// </summary>
	public sealed class Constants
	{
		/// <summary>
		/// Prevents a default instance of the <see cref="Constants"/> class from being created.
		/// </summary>
		private Constants()
		{
		}

		/// <summary>
		/// The database imported namespace.
		/// </summary>
		public const string DatabaseImporterNamespaceUri = @"http://www.sytara.com/codefluent/importers.database/2008/1";

		/// <summary>
		/// The database imported namespace prefix.
		/// </summary>
		public const string DatabaseImporterNamespacePrefix = @"cfid";

		/// <summary>
		/// The Oracle imported namespace.
		/// </summary>
		public const string OracleImporterNamespaceUri = @"http://www.sytara.com/codefluent/importers.oracle/2008/1";

		/// <summary>
		/// The Oracle imported namespace prefix.
		/// </summary>
		public const string OracleImporterNamespacePrefix = @"cfoi";

		/// <summary>
		/// The SQL Server imported namespace.
		/// </summary>
		public const string SqlServerImporterNamespaceUri = @"http://www.sytara.com/codefluent/importers.sqlserver/2005/1";

		/// <summary>
		/// The SQL Server imported namespace prefix.
		/// </summary>
		public const string SqlServerImporterNamespacePrefix = @"cfis";
	}
}
