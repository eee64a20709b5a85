using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using GalreTo.Runtime.Resources;
using GalreTo.Runtime.ServiceModel;

namespace GalreTo.Runtime
{
    /// <summary>
    /// Represents errors raised by the runtime. Messages may start with a code, as in "GTR1234: text".
    /// </summary>
    [Serializable]
    public class GalreToRuntimeException : Exception
    {
        /// <summary>The prefix of message codes.</summary>
        public const string CodePrefix = "GTR";

        /// <summary>Initializes a new instance of the <see cref="GalreToRuntimeException"/> class.</summary>
        public GalreToRuntimeException()
            : base(SR.GetString("runtimeException"))
        {
        }

        /// <summary>Initializes a new instance with a message.</summary>
        public GalreToRuntimeException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance with an inner exception.</summary>
        public GalreToRuntimeException(Exception innerException)
            : base(innerException != null ? innerException.Message : null, innerException)
        {
        }

        /// <summary>Initializes a new instance with a message and an inner exception.</summary>
        public GalreToRuntimeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>Initializes a new instance with serialized data.</summary>
        protected GalreToRuntimeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>Gets the code of this exception's message, or -1 when it has none.</summary>
        public int Code
        {
            get { return GetCode(Message); }
        }

        /// <summary>
        /// Gets the code of a message that starts with "PREFIXnnnn:", or -1 when it has none.
        /// </summary>
        public static int GetCode(string message)
        {
            if (message == null)
                return -1;

            int pos = message.IndexOf(':');
            if (pos <= 0)
                return -1;

            int start = pos;
            while (start > 0 && char.IsDigit(message[start - 1]))
            {
                start--;
            }
            if (start == pos)
                return -1;

            int code;
            if (!int.TryParse(message.Substring(start, pos - start), NumberStyles.None, CultureInfo.InvariantCulture, out code))
                return -1;
            return code;
        }

        /// <summary>
        /// Gets the messages of an exception and of all its inner exceptions, joined by a new line.
        /// </summary>
        public static string GetAllMessages(Exception exception)
        {
            return GetAllMessages(exception, Environment.NewLine);
        }

        /// <summary>
        /// Gets the messages of an exception and of all its inner exceptions, joined by a separator. Repeated messages are written once.
        /// </summary>
        public static string GetAllMessages(Exception exception, string separator)
        {
            if (exception == null)
                return null;

            StringBuilder sb = new StringBuilder();
            List<string> messages = new List<string>();
            Exception e = exception;
            while (e != null)
            {
                string message = e.Message;
                if (!string.IsNullOrEmpty(message) && !messages.Contains(message))
                {
                    if (sb.Length > 0 && separator != null)
                    {
                        sb.Append(separator);
                    }
                    sb.Append(message);
                    messages.Add(message);
                }
                e = e.InnerException;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the distinct, non-empty messages of a list, in order.
        /// </summary>
        public static string[] GetAllMessages(IList<string> messages)
        {
            List<string> list = new List<string>();
            if (messages != null)
            {
                foreach (string message in messages)
                {
                    if (!string.IsNullOrEmpty(message) && !list.Contains(message))
                    {
                        list.Add(message);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Gets the exception that tells what happened: reflection and type-initializer wrappers are skipped.
        /// </summary>
        public static Exception GetInterestingException(Exception exception)
        {
            Exception e = exception;
            while (e != null && e.InnerException != null &&
                (e is TargetInvocationException || e is TypeInitializationException || e is AggregateException))
            {
                e = e.InnerException;
            }
            return e;
        }

        /// <summary>
        /// Gets the message of the interesting exception.
        /// </summary>
        public static string GetInterestingExceptionMessage(Exception exception)
        {
            Exception e = GetInterestingException(exception);
            return e != null ? e.Message : null;
        }

        /// <summary>
        /// Gets a user message of a given type.
        /// </summary>
        public static string GetUserMessage(CultureInfo culture, UserExceptionType type, params object[] args)
        {
            return SR.GetString(culture, "userException" + type, args);
        }

        /// <summary>
        /// Throws a runtime exception whose message is the resource of the given name, formatted with the arguments.
        /// </summary>
        public static void Throw(string name, params object[] args)
        {
            throw new GalreToRuntimeException(SR.GetString(name, args));
        }
    }

    /// <summary>
    /// Represents an internal runtime error.
    /// </summary>
    [Serializable]
    public class GalreToRuntimeInternalException : GalreToRuntimeException
    {
        /// <summary>Initializes a new instance of the <see cref="GalreToRuntimeInternalException"/> class.</summary>
        public GalreToRuntimeInternalException()
            : base(SR.GetString("runtimeInternalException"))
        {
        }

        /// <summary>Initializes a new instance with a message.</summary>
        public GalreToRuntimeInternalException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance with serialized data.</summary>
        protected GalreToRuntimeInternalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Represents a validation failure.
    /// </summary>
    [Serializable]
    public class GalreToValidationException : GalreToRuntimeException
    {
        /// <summary>Initializes a new instance of the <see cref="GalreToValidationException"/> class.</summary>
        public GalreToValidationException()
        {
        }

        /// <summary>Initializes a new instance with a message.</summary>
        public GalreToValidationException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance with a message and the name of the member that failed.</summary>
        public GalreToValidationException(string message, string memberName)
            : base(message)
        {
            MemberName = memberName;
        }

        /// <summary>Initializes a new instance with a message and an inner exception.</summary>
        public GalreToValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>Initializes a new instance with serialized data.</summary>
        protected GalreToValidationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            MemberName = info.GetString("MemberName");
        }

        /// <summary>Gets the name of the member that failed validation.</summary>
        public string MemberName { get; private set; }

        /// <inheritdoc/>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("MemberName", MemberName);
        }
    }

    /// <summary>
    /// Represents a concurrency failure: the row was changed by someone else.
    /// </summary>
    [Serializable]
    public class GalreToConcurrencyException : GalreToRuntimeException
    {
        private static int _concurrencyErrorNumber = 50001;

        /// <summary>The text generated procedures raise on a concurrency failure when no message number is registered.</summary>
        public const string ConcurrencyErrorMessage = "GalreToConcurrencyError";

        /// <summary>Gets or sets the number of the database error raised by generated procedures on a concurrency failure.</summary>
        public static int ConcurrencyErrorNumber
        {
            get { return _concurrencyErrorNumber; }
            set { _concurrencyErrorNumber = value; }
        }

        /// <summary>Determines whether a SQL Server error is the concurrency error.</summary>
        public static bool IsConcurrencyException(System.Data.SqlClient.SqlException exception)
        {
            if (exception == null)
                return false;

            foreach (System.Data.SqlClient.SqlError error in exception.Errors)
            {
                if (error.Number == ConcurrencyErrorNumber || (error.Message != null && error.Message.StartsWith(ConcurrencyErrorMessage, StringComparison.Ordinal)))
                    return true;
            }
            return exception.Number == ConcurrencyErrorNumber;
        }

        /// <summary>Initializes a new instance of the <see cref="GalreToConcurrencyException"/> class.</summary>
        public GalreToConcurrencyException()
            : base(SR.GetString("concurrencyException"))
        {
        }

        /// <summary>Initializes a new instance with the exception the database raised.</summary>
        public GalreToConcurrencyException(Exception innerException)
            : base(SR.GetString("concurrencyException"), innerException)
        {
        }

        /// <summary>Initializes a new instance with a message.</summary>
        public GalreToConcurrencyException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance with serialized data.</summary>
        protected GalreToConcurrencyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Represents a duplicate key failure.
    /// </summary>
    [Serializable]
    public class GalreToDuplicateException : GalreToRuntimeException
    {
        /// <summary>Determines whether a SQL Server error is a unique index or unique constraint violation (errors 2601 and 2627).</summary>
        public static bool IsDuplicateException(System.Data.SqlClient.SqlException exception)
        {
            if (exception == null)
                return false;

            foreach (System.Data.SqlClient.SqlError error in exception.Errors)
            {
                if (error.Number == 2601 || error.Number == 2627)
                    return true;
            }
            return exception.Number == 2601 || exception.Number == 2627;
        }

        /// <summary>Initializes a new instance of the <see cref="GalreToDuplicateException"/> class.</summary>
        public GalreToDuplicateException()
            : base(SR.GetString("duplicateException"))
        {
        }

        /// <summary>Initializes a new instance with the exception the database raised.</summary>
        public GalreToDuplicateException(Exception innerException)
            : base(SR.GetString("duplicateException"), innerException)
        {
        }

        /// <summary>Initializes a new instance with a message.</summary>
        public GalreToDuplicateException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance with serialized data.</summary>
        protected GalreToDuplicateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Represents a failure to coerce a value into a given type.
    /// </summary>
    [Serializable]
    public class GalreToCoercionException : GalreToRuntimeException
    {
        /// <summary>Initializes a new instance of the <see cref="GalreToCoercionException"/> class.</summary>
        public GalreToCoercionException(string message, Type targetType, object value)
            : base(message)
        {
            TargetType = targetType;
            Value = value;
        }

        /// <summary>Initializes a new instance with serialized data.</summary>
        protected GalreToCoercionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>Gets the target type.</summary>
        public Type TargetType { get; private set; }

        /// <summary>Gets the value.</summary>
        public object Value { get; private set; }
    }
}
