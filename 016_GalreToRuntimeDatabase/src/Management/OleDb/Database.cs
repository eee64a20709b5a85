/*
 * Configures a database reached through OLE DB. The constructor ensures a provider is named in the
 * connection string, defaulting to MSDASQL, and uses the "Data Source" value as the Name.
 * Connections are OleDbConnection instances, and creating, removing or probing the database is not
 * supported.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Data.OleDb;

namespace GalreTo.Runtime.Database.Management.OleDb
{
    public class Database : Management.Database
    {
        private readonly string _providerName;

        public Database(string connectionString)
            : base(connectionString)
        {
            // Reads from the dictionary parsed by the base constructor, before any provider is
            // appended.
            _providerName = GetConnectionStringValue("provider", (string)null);

            if (String.IsNullOrEmpty(_providerName))
            {
                _providerName = DefaultProviderName;
                // Appended so NewConnection passes it to OleDbConnection. For example, "Data
                // Source=x" becomes "Data Source=x;provider=MSDASQL". ParsedConnectionString still
                // lacks this entry.
                ConnectionString += (";provider=" + _providerName);
            }

            // Falls back to the whole connection string when no "Data Source" is set.
            Name = GetConnectionStringValue("Data Source", ConnectionString);
        }

        public override void Create()
        {
            // Exists throws NotSupportedException in this class, so Create ends with that
            // exception unless a subclass overrides Exists.
            if (Exists)
                throw new GalreToRuntimeDatabaseException(Resources.SR.GetString("objectAlreadyExists1", "Database"));

            throw new NotSupportedException();
        }

        public override void Remove()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Determines if the database exists.
        /// </summary>
        public override bool Exists
        {
            [DebuggerStepThrough]
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Gets the name of the default OLE DB provider.
        /// </summary>
        protected virtual string DefaultProviderName
        {
            get { return "MSDASQL"; }
        }

        public string ProviderName
        {
            [DebuggerStepThrough]
            get { return _providerName; }
        }

        protected override Management.Table NewTable(DataRow row)
        {
            return new Table(this, row);
        }

        public override IDbConnection NewConnection()
        {
            return new OleDbConnection(ConnectionString);
        }

        protected override string GetKey()
        {
            return ConnectionString;
        }
    }
}
