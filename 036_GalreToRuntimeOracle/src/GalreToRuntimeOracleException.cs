using System;
using System.Runtime.Serialization;
using System.Text;
using GalreTo.Runtime;

namespace GalreTo.Runtime.Oracle
{
    /// <summary>
    /// The Runtime Oracle exception.
    /// </summary>
    [Serializable]
    public class GalreToRuntimeOracleException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToRuntimeOracleException"/> class.
        /// </summary>
        public GalreToRuntimeOracleException()
            : base(Resources.SR.GetString("galreToOracleRuntimeException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToRuntimeOracleException"/> class.
        /// </summary>
        /// <paramref name="message">The error message.</paramref>
        public GalreToRuntimeOracleException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToRuntimeOracleException"/> class.
        /// </summary>
        /// <paramref name="message">The error message.</paramref>
        /// <paramref name="innerException">Exception that indicates the error that caused the current exception.</paramref>
        public GalreToRuntimeOracleException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToRuntimeOracleException"/> class.
        /// </summary>
        /// <paramref name="innerException"></paramref>
        public GalreToRuntimeOracleException(Exception innerException)
            : base(null, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToRuntimeOracleException"/> class.
        /// </summary>
        /// <param name="info">One <see cref="SerializationInfo"/> that hold the serialized object data about the exception being thrown.</param>
        /// <param name="context">One <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected GalreToRuntimeOracleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the first Oracle exception code.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>An error number.</returns>
        public static int GetCode(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }
            // Returns 0 when no ORA code is found, so 0 never matches a real error.
            if (exception.Message == null)
            {
                return 0;
            }

            int startIndex = 0;

            while (true)
            {
                // Before 10.2.0.1 ORA-xxxx and also after [only for XE] : System.Data.OracleClient.OracleException (0x80131938): ORA-20100: My exception
                // After 10.2.0.1 "ORA-[DI][ST-]xxxx: message" where DI is a one or two-character product code, and ST is the severity of the error, such as W for warning, E for error, D for debug, and S for severity.

                int indexOf = exception.Message.IndexOf("ORA-", startIndex);
                if (indexOf < 0)
                {
                    return 0;
                }

                string number = null;
                indexOf += 4;
                // Only digits directly after "ORA-" are read; "ORA-00001: ..." gives number
                // "00001", which becomes -1.
                while ((indexOf < exception.Message.Length) && Char.IsDigit(exception.Message[indexOf]))
                {
                    number += exception.Message[indexOf++];
                }
                int value;
                // Matches such as "ORA-" followed by letters or "ORA-0" are skipped, and the
                // search continues after them for a later code in the message.
                if (Int32.TryParse(number, out value) && value > 0)
                {
                    return -value;
                }

                // May be for second error, no cost to add the verification
                startIndex = indexOf;
            }
        }
    }
}
