using System;
using GalreTo.Runtime.Database.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management.Oracle
{
    [Serializable]
    public class GalreToOracleException : GalreToRuntimeDatabaseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToOracleException"/> class.
        /// </summary>
        public GalreToOracleException()
            : base(SR.GetString("galreToOracleException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToOracleException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public GalreToOracleException(String message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToOracleException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public GalreToOracleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Only a statement-execution error gets a rewritten message; otherwise null is passed to
        /// the base constructor.
        /// </summary>
        private static string GetMessage(Exception e)
        {
            GalreToRuntimeDatabaseException c = e as GalreToRuntimeDatabaseException;
            if (c != null && IsExecuteStatementErrorCode(c.Code))
            {
                return GetStatementErrorMessage(c);
            }
            return null;
        }

        private static string GetStatementErrorMessage(GalreToRuntimeDatabaseException exception)
        {
            if (exception == null)
            {
                return null;
            }
            if (exception.InnerException == null)
            {
                return null;
            }
            // The statement is taken as the text between the first and last single quote, so
            // quotes inside it survive; fewer than two quotes gives null.
            int first = exception.Message.IndexOf('\'');
            int last = exception.Message.LastIndexOf('\'');
            if (first < 0 || last < 0 || first >= last)
            {
                return null;
            }
            string statement = exception.Message.Substring(first + 1, last - first - 1);
            return GetMessage(exception.InnerException, statement, exception.InnerException.Message);
        }

        /// <summary>
        /// Determines whether the specified exception is an Oracle Exception.
        /// </summary>
        /// <param name="e">The exception.</param>
        /// <returns>
        /// 	<c>true</c> if the specified exception is an Oracle Exception; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsOracleException(Exception e)
        {
            if (e == null)
            {
                return false;
            }
            if (typeof(System.Data.OracleClient.OracleException).IsAssignableFrom(e.GetType()))
                return true;
            if ((e.GetType().FullName == "Oracle.DataAccess.Client.OracleException"))
                return true;
            if ((e.GetType().Name == "OracleException"))
                return true;
            return false;
        }

        /// <summary>
        /// Parses " line N" and " column N" out of the engine message and appends an extract of the
        /// statement around that position. Without a line number the result is null.
        /// </summary>
        public static string GetMessage(Exception e, string message, string statement)
        {
            if (e == null)
            {
                return null;
            }
            if (e.GetType().Name != "OracleException")
            {
                return null;
            }
            if (statement == null)
            {
                return null;
            }
            int column = e.Message.IndexOf(" column ");
            if (column >= 0)
            {
                int end;
                // Skips the 8 characters of " column " and reads the digits that follow; no digits
                // gives -1.
                for (end = column + 8; end < e.Message.Length && Char.IsDigit(e.Message[end]); end++)
                {
                }
                if (!Int32.TryParse(e.Message.Substring(column + 8, end - column - 8).Trim(), out column))
                {
                    column = -1;
                }
            }
            int line = e.Message.IndexOf(" line ");
            if (line >= 0)
            {
                int end;
                for (end = line + 6; end < e.Message.Length && Char.IsDigit(e.Message[end]); end++)
                {
                }
                if (!Int32.TryParse(e.Message.Substring(line + 6, end - line - 6).Trim(), out line))
                {
                    line = -1;
                }
            }
            if (!String.IsNullOrEmpty(statement) && line >= 0)
            {
                string extract;
                string position;
                if (column < 0)
                {
                    // A missing column still allows an extract, starting at column 0.
                    column = 0;
                    position = "line " + line;
                }
                else
                {
                    position = "line " + line + ", column " + column;
                }
                extract = ConvertUtilities.ExtractText(message, column, line, 10, position);
                if (!String.IsNullOrEmpty(extract.Trim()))
                {
                    return e.Message + Environment.NewLine + extract;
                }
            }
            return null;
        }

        /// <summary>
        /// When the message already quotes the statement, no inner exception is kept.
        /// </summary>
        private static Exception GetInner(Exception ex)
        {
            string message = GetStatementErrorMessage(ex as GalreToRuntimeDatabaseException);
            if (message != null)
            {
                return null;
            }
            return ex;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToOracleException"/> class.
        /// </summary>
        /// <param name="innerException">The inner exception.</param>
        public GalreToOracleException(Exception innerException)
            : base(GetMessage(innerException), GetInner(innerException))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToOracleException"/> class.
        /// </summary>
        /// <param name="info">The data for serializing or deserializing the object.</param>
        /// <param name="context">The source and destination of a given serialized stream.</param>
        protected GalreToOracleException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
