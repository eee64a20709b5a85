/*
 * Exception for database runtime errors, optionally tied to the Statement that failed, with a
 * message built from the statement's command, line and file path. IsExecuteStatementErrorCode
 * tests a code against the fixed ExecuteStatementErrorCodes list.
 */
using System;
using System.Runtime.Serialization;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Database.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database
{
    [Serializable]
    public class GalreToRuntimeDatabaseException : GalreToRuntimeException
    {
        public static readonly int[] ExecuteStatementErrorCodes = new []{ 4110, 4116 };
        private Statement _statement;

        public GalreToRuntimeDatabaseException() 
            : base(SR.GetString("galreToRuntimeDatabaseException"))
        {
        }

        public GalreToRuntimeDatabaseException(string message)
            : base(message)
        {
        }

        public GalreToRuntimeDatabaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Linear membership test over the array; any code not listed returns false.
        /// </summary>
        public static bool IsExecuteStatementErrorCode(int code)
        {
            foreach (int i in ExecuteStatementErrorCodes)
            {
                if (i == code)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs before the base constructor, so a null statement throws ArgumentNullException
        /// instead of creating the exception. The three-argument resource, which adds the file
        /// path, is chosen only when the path is non-empty.
        /// </summary>
        private static string GetMessage(Statement statement)
        {
            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            if (!string.IsNullOrEmpty(statement.FilePath))
            {
                return SR.GetString("executeStatement3", statement.Command, statement.Line, statement.FilePath);
            }

            return SR.GetString("executeStatement", statement.Command, statement.Line);
        }

        public GalreToRuntimeDatabaseException(Statement statement, Exception innerException)
            : base(GetMessage(statement), innerException)
        {
            _statement = statement;
        }

        public GalreToRuntimeDatabaseException(Exception innerException)
            : base(null, innerException)
        {
        }

        protected GalreToRuntimeDatabaseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Null unless the Statement constructor was used; the serialization constructor does not
        /// read it from info.
        /// </summary>
        public Statement Statement
        {
            get { return _statement; }
        }
    }
}
