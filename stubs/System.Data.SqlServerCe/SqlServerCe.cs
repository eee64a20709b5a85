// Stand-in for System.Data.SqlServerCe (SQL Server Compact 4.0): SqlCeEngine, SqlCeConnection and
// SqlCeException. There is no engine here, so creating or opening a database fails with the
// provider's error, as it does on a machine without SQL Server Compact installed.
using System;
using System.Data;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        public const int NativeLibraryNotFound = unchecked((int)0x80004005);

        public SqlCeException(string message)
            : base(message, NativeLibraryNotFound)
        {
        }
    }

    internal static class SqlCeEngineMissing
    {
        public static SqlCeException Error()
        {
            return new SqlCeException("Unable to load the native components of SQL Server Compact. SQL Server Compact is not installed on this machine.");
        }
    }

    public class SqlCeEngine : IDisposable
    {
        public SqlCeEngine(string connectionString)
        {
            LocalConnectionString = connectionString;
        }

        public string LocalConnectionString { get; set; }

        /// <summary>
        /// In this stub CreateDatabase always throws, whatever the connection string; SQL Server
        /// Compact instead creates the database file.
        /// </summary>
        public void CreateDatabase()
        {
            throw SqlCeEngineMissing.Error();
        }

        public void Dispose()
        {
        }
    }

    public class SqlCeConnection : DbConnection
    {
        private string _connectionString;

        public SqlCeConnection(string connectionString)
        {
            _connectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        public override string Database
        {
            get { return string.Empty; }
        }

        public override string DataSource
        {
            get { return new DbConnectionStringBuilder { ConnectionString = _connectionString }.TryGetValue("Data Source", out object value) ? (string)value : string.Empty; }
        }

        public override string ServerVersion
        {
            get { return null; }
        }

        public override ConnectionState State
        {
            get { return ConnectionState.Closed; }
        }

        /// <summary>
        /// Open always throws here and State stays Closed, whereas the real connection opens the
        /// database file and reports Open.
        /// </summary>
        public override void Open()
        {
            throw SqlCeEngineMissing.Error();
        }

        public override void Close()
        {
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw SqlCeEngineMissing.Error();
        }

        protected override DbCommand CreateDbCommand()
        {
            throw SqlCeEngineMissing.Error();
        }
    }
}
