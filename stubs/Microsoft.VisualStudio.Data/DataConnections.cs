// Stand-in for Visual Studio's data connection services (Microsoft.VisualStudio.Data: DataConnectionManager,
// DataConnection, DataSourceManager, DataSource). Visual Studio is the host that keeps the Server Explorer
// connections; without it a connection is made from the provider and connection string it is asked for.
using System;
using System.Collections.Generic;

namespace Microsoft.VisualStudio.Data
{
    public class DataConnection
    {
        internal DataConnection(Guid provider, Guid source, string connectionString)
        {
            Provider = provider;
            Source = source;
            DisplayConnectionString = connectionString;
            EncryptedConnectionString = DataProtection.EncryptString(connectionString);
        }

        public Guid Provider { get; private set; }
        public Guid Source { get; private set; }
        public string DisplayConnectionString { get; private set; }
        public string EncryptedConnectionString { get; private set; }
    }

    public class DataConnectionManager
    {
        public DataConnection GetDataConnection(Guid provider, string connectionString, bool encryptedString)
        {
            if (encryptedString)
            {
                connectionString = DataProtection.DecryptString(connectionString);
            }
            return new DataConnection(provider, Guid.Empty, connectionString);
        }
    }

    public class DataSource
    {
        public DataSource(Guid guid, string displayName)
        {
            Guid = guid;
            DisplayName = displayName;
        }

        public Guid Guid { get; private set; }
        public string DisplayName { get; private set; }
    }

    public class DataSourceManager
    {
        private readonly Dictionary<Guid, DataSource> _sources = new Dictionary<Guid, DataSource>();

        public void Add(DataSource source)
        {
            _sources[source.Guid] = source;
        }

        public DataSource GetDataSource(Guid source)
        {
            DataSource result;
            _sources.TryGetValue(source, out result);
            return result;
        }
    }
}
