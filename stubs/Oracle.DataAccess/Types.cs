// Stand-in for Oracle.DataAccess.Types (ODP.NET): temporary LOBs. A temporary LOB lives on the
// server, so creating one needs an open connection; the stand-in connection never opens.
using System;
using Oracle.DataAccess.Client;

namespace Oracle.DataAccess.Types
{
    public sealed class OracleBlob : IDisposable
    {
        public OracleBlob(OracleConnection connection)
        {
            if (connection == null || connection.State != System.Data.ConnectionState.Open)
                throw new InvalidOperationException("Connection must be open for this operation");
        }

        public void Append(byte[] buffer, int offset, int count)
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class OracleClob : IDisposable
    {
        public OracleClob(OracleConnection connection)
        {
            if (connection == null || connection.State != System.Data.ConnectionState.Open)
                throw new InvalidOperationException("Connection must be open for this operation");
        }

        public bool IsNClob
        {
            get { return false; }
        }

        public void Append(char[] buffer, int offset, int count)
        {
        }

        public void Dispose()
        {
        }
    }
}
