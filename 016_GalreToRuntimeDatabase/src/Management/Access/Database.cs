/*
 * Targets Access database files over OLE DB, choosing the provider from the file extension and
 * supplying Access-specific table naming and table objects.
 */
using System;
using System.Data;
using System.IO;

namespace GalreTo.Runtime.Database.Management.Access
{
    /// <summary>
    /// An Access database file opened through the ACE OLE DB provider (Jet for .mdb files).
    /// </summary>
    public class Database : OleDb.Database
    {
        public const string AceProviderName = "Microsoft.ACE.OLEDB.12.0";
        public const string JetProviderName = "Microsoft.Jet.OLEDB.4.0";

        public Database(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Example: a data source "C:\data\Sales.MDB" gets the Jet provider because the extension
        /// test ignores case, while an .accdb file or a missing data source gets ACE.
        /// </summary>
        protected override string DefaultProviderName
        {
            get
            {
                string dataSource = GetConnectionStringValue<string>("data source");
                if (dataSource != null && string.Compare(Path.GetExtension(dataSource), ".mdb", StringComparison.OrdinalIgnoreCase) == 0)
                    return JetProviderName;

                return AceProviderName;
            }
        }

        public override bool Exists
        {
            get { return File.Exists(Name); }
        }

        /// <summary>
        /// The schema argument is ignored; only the bracketed table name is returned.
        /// </summary>
        public override string GetTableFullName(string schema, string name)
        {
            return "[" + name + "]";
        }

        /// <summary>
        /// True when an OLE DB connection string names the Jet or ACE provider.
        /// </summary>
        public static bool IsSupportedProviderConnectionString(string connectionString)
        {
            if (connectionString == null)
                return false;

            string provider;
            // A connection string without a provider key, or with a null provider value, is
            // rejected before the prefix test.
            if (!ParseConnectionString(connectionString).TryGetValue("provider", out provider) || provider == null)
                return false;

            // Prefix matching accepts any provider version, not only the two constants above.
            return provider.StartsWith("Microsoft.Jet.OLEDB", StringComparison.OrdinalIgnoreCase) ||
                provider.StartsWith("Microsoft.ACE.OLEDB", StringComparison.OrdinalIgnoreCase);
        }

        protected override Management.Table NewTable(DataRow row)
        {
            return new Table(this, row);
        }
    }
}
