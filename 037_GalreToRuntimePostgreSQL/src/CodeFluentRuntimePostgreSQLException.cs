/*
 * Exception type for PostgreSQL-specific runtime failures, derived from the runtime's database
 * exception with the usual constructor set. The parameterless constructor takes its message from
 * the resource entry "codeFluentRuntimePostgreSQLException", and the protected constructor
 * restores instances during deserialization.
 */
using System;
using System.Runtime.Serialization;

using GalreTo.Runtime.PostgreSQL.Resources;

namespace GalreTo.Runtime.PostgreSQL
{
    [Serializable]
    public class CodeFluentRuntimePostgreSQLException : Database.GalreToRuntimeDatabaseException
    {
        #region Constructors

        public CodeFluentRuntimePostgreSQLException()
            : base(SR.GetString("codeFluentRuntimePostgreSQLException"))
        {
        }

        public CodeFluentRuntimePostgreSQLException(string message)
            : base(message)
        {
        }

        public CodeFluentRuntimePostgreSQLException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public CodeFluentRuntimePostgreSQLException(Exception innerException)
            : base(innerException)
        {
        }

        protected CodeFluentRuntimePostgreSQLException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
