using System;
using System.Runtime.Serialization;

namespace GalreTo.Runtime.Database.Management.SqlServer
{
    /// <summary>
    /// Error of the SQL Server management classes and of the pivot runner.
    /// </summary>
    [Serializable]
    public class GalreToSqlException : GalreToRuntimeDatabaseException
    {
        public GalreToSqlException()
        {
        }

        public GalreToSqlException(string message)
            : base(message)
        {
        }

        public GalreToSqlException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected GalreToSqlException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
