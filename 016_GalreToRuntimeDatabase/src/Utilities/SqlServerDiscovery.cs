using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;

namespace GalreTo.Runtime.Database.Utilities
{
    /// <summary>
    /// Lists the SQL Server instances that answer the SQL Browser broadcast, as "server" or
    /// "server\instance".
    /// </summary>
    public static class SqlServerDiscovery
    {
        public static IEnumerable<string> EnumerateAll(bool localOnly)
        {
            List<string> servers = new List<string>();
            DataTable sources = SqlDataSourceEnumerator.Instance.GetDataSources();
            foreach (DataRow row in sources.Rows)
            {
                string server = row["ServerName"] as string;
                if (string.IsNullOrEmpty(server))
                    continue;

                if (localOnly && string.Compare(server, Environment.MachineName, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;

                string instance = row["InstanceName"] as string;
                servers.Add(string.IsNullOrEmpty(instance) ? server : server + "\\" + instance);
            }

            return servers;
        }
    }
}
