/*
 * Runs commands on the instance's current command and connection, and reads typed values back from
 * data readers. Each execution first goes through OpenConnection, which opens the connection and
 * joins or leaves the ambient System.Transactions transaction. It then goes through
 * InternalExecuteReader or InternalExecuteNonQuery, where the configured persistence hook can
 * replace the execution and where failures are mapped to concurrency or duplicate exceptions, with
 * an optional single retry after clearing connection pools. The instance holds its current reader
 * in _reader, which is closed before each new reader execution, and CompleteCommand releases the
 * command once the work is done. The text overloads first build a command with CreateTextCommand,
 * while the parameterless overloads run whatever command was prepared earlier.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Transactions;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime
{
    public partial class GalreToPersistence : IDisposable, INotifyPropertyChanged
    {
        #region Database operations

        /// <summary>
        /// Maps a CLR type to the DbType used for a parameter of that type, by first switching on
        /// its TypeCode and then testing the remaining types one by one; a null type throws
        /// ArgumentNullException.
        /// </summary>
        public static DbType GetDbType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // GetTypeCode reports an enum's underlying integer type, so enums map like their
            // underlying type. Nullable<T> reports TypeCode.Object, so int? falls to the default
            // branch and ends as DbType.Object.
            TypeCode typeCode = Type.GetTypeCode(type);
            switch (typeCode)
            {
                case TypeCode.Boolean:
                    return DbType.Boolean;
                case TypeCode.Byte:
                    return DbType.Byte;
                case TypeCode.Char:
                    // A single char is sent as a fixed-length string, meaning a one-character
                    // string parameter.
                    return DbType.StringFixedLength;
                case TypeCode.DateTime:
                    return DbType.DateTime;
                case TypeCode.DBNull:
                    // DBNull and Empty, which is the code GetTypeCode returns for a null Type,
                    // both carry no usable type information, so they map to Object.
                    return DbType.Object;
                case TypeCode.Decimal:
                    return DbType.Decimal;
                case TypeCode.Double:
                    return DbType.Double;
                case TypeCode.Empty:
                    return DbType.Object;
                case TypeCode.Int16:
                    return DbType.Int16;
                case TypeCode.Int32:
                    return DbType.Int32;
                case TypeCode.Int64:
                    return DbType.Int64;
                case TypeCode.SByte:
                    return DbType.SByte;
                case TypeCode.Single:
                    return DbType.Single;
                case TypeCode.String:
                    return DbType.String;
                case TypeCode.UInt16:
                    return DbType.UInt16;
                case TypeCode.UInt32:
                    return DbType.UInt32;
                case TypeCode.UInt64:
                    return DbType.UInt64;
                default:
                    // This branch only sees types whose TypeCode is Object, and the tests run in
                    // order with the first match winning. Any subclass of BaseBinaryLargeObject is
                    // sent as binary, the same as byte[].
                    if (typeof(BaseBinaryLargeObject).IsAssignableFrom(type))
                    {
                        return DbType.Binary;
                    }
                    if (type == typeof(Guid))
                    {
                        return DbType.Guid;
                    }
                    if (type == typeof(byte[]))
                    {
                        return DbType.Binary;
                    }
                    if (type == typeof(TimeSpan))
                    {
                        // A TimeSpan is sent as a 64-bit integer. This matches the TimeSpan
                        // GetReaderValue overload, which reads a stored integer back as ticks.
                        return DbType.Int64;
                    }
                    if (type == typeof(DateTimeOffset))
                    {
                        return DbType.DateTimeOffset;
                    }
                    // Anything not matched above, such as int?, object or a custom class, is left
                    // to the provider as Object.
                    return DbType.Object;
            }
        }

        /// <summary>
        /// Runs the current command with default behavior. The returned reader is also kept in
        /// _reader and is closed by the next reader execution or CloseReader call on this instance.
        /// </summary>
        public virtual IDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        /// <summary>
        /// Returns the first column of the first row, or defaultValue when the result has no rows
        /// at all.
        /// </summary>
        public virtual object ExecuteScalar(object defaultValue)
        {
            try
            {
                using (IDataReader reader = InternalExecuteReader(CommandBehavior.Default, true))
                {
                    if (reader.Read())
                    {
                        // The raw value is returned, so a NULL in the first column comes back as
                        // DBNull.Value, not as defaultValue.
                        return reader.GetValue(0);
                    }

                    return defaultValue;
                }
            }
            finally
            {
                // Runs after the reader has been disposed, whether the read succeeded or threw.
                CompleteCommand();
            }
        }

        public virtual T ExecuteScalar<T>(T defaultValue)
        {
            try
            {
                using (IDataReader reader = InternalExecuteReader(CommandBehavior.Default, true))
                {
                    // On a row, the raw value and defaultValue are both passed to
                    // ConvertUtilities.ChangeType; with no row, defaultValue is returned without
                    // conversion.
                    return reader.Read() ? ConvertUtilities.ChangeType<T>(reader.GetValue(0), defaultValue) : defaultValue;
                }
            }
            finally
            {
                CompleteCommand();
            }
        }

        public virtual T ExecuteScalar<T>(string text, T defaultValue)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // Replaces the current command with one built from the text before the shared scalar
            // path runs it.
            CreateTextCommand(text);

            return ExecuteScalar<T>(defaultValue);
        }

        public virtual object ExecuteScalar(string text, object defaultValue)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            CreateTextCommand(text);

            return ExecuteScalar(defaultValue);
        }

        /// <summary>
        /// Unlike ExecuteScalar, this does not call CompleteCommand on success, because the caller
        /// still reads from the command's reader.
        /// </summary>
        public virtual IDataReader ExecuteReader(CommandBehavior behavior)
        {
            return InternalExecuteReader(behavior, true);
        }

        /// <summary>
        /// firstTry is true on the outer call and false on the single retry. The retry flag and the
        /// recursion together cap execution at two attempts.
        /// </summary>
        private IDataReader InternalExecuteReader(CommandBehavior behavior, bool firstTry)
        {
            OpenConnection();

            // A hook whose BeforeExecuteReader returns a reader replaces the real execution. In
            // that case the previous reader is not closed and the After hook is not called.
            if (_context.Configuration.PersistenceHook != null)
            {
                // Persistence is set before every hook call because the hook lives on the
                // configuration rather than on this instance. It must point at the caller before
                // each callback.
                _context.Configuration.PersistenceHook.Persistence = this;

                IDataReader reader = _context.Configuration.PersistenceHook.BeforeExecuteReader(behavior, firstTry);

                if (reader != null)
                {
                    return reader;
                }
            }

            // Closes any reader left from an earlier execution, so each instance has at most one
            // open reader at a time.
            CloseReader();

            try
            {
                // Kept in _reader so that CloseReader and the next execution can close it.
                _reader = BaseCommand.ExecuteReader(behavior);

                if (_context.Configuration.PersistenceHook != null)
                {
                    _context.Configuration.PersistenceHook.Persistence = this;
                    _context.Configuration.PersistenceHook.AfterExecuteReader(behavior, firstTry, _reader);
                }

                return _reader;
            }
            catch (SqlException e)
            {
                // Tracks whether a retry returned a reader, so the finally block leaves the
                // command alive for the caller.
                bool retried = false;
                try
                {
                    // The mapped exceptions are thrown from inside this catch clause, so the
                    // general catch below does not see them. HandleExecuteReaderException is never
                    // called for SqlException errors.
                    if (GalreToConcurrencyException.IsConcurrencyException(e))
                    {
                        CompleteCommand();

                        throw new GalreToConcurrencyException(e);
                    }
                    if (GalreToDuplicateException.IsDuplicateException(e))
                    {
                        CompleteCommand();

                        throw new GalreToDuplicateException(e);
                    }

                    // Streamed parameter values cannot be sent twice, so a command holding them is
                    // treated as already retried and is never re-run.
                    if (HasNonRestartableParameters(_baseCommand))
                    {
                        firstTry = false;
                    }

                    // Retries only on the first attempt and only when the configuration asks for
                    // pools to be cleared. This handles a connection that was broken while sitting
                    // in the pool.
                    if (firstTry && _context.Configuration.MustClearPoolsOnException)
                    {
                        if (_baseConnection != null)
                        {
                            ClearPools();
                        }
                        // The nested call runs with firstTry false, so a second failure reaches
                        // its own catch, completes the command there and propagates without
                        // another retry.
                        IDataReader retryReader = InternalExecuteReader(behavior, false);
                        retried = true;
                        return retryReader;
                    }
                }
                finally
                {
                    // This runs on every path. CompleteCommand is skipped only when the retry has
                    // returned its reader, because the caller still reads from that command.
                    if (!retried)
                    {
                        CompleteCommand();
                    }
                }

                // When no retry happens, the original SqlException is rethrown with its stack
                // intact after the command has been completed.
                throw;
            }
            catch (Exception e)
            {
                bool retried = false;
                try
                {
                    if (_context.Configuration.PersistenceHook != null)
                    {
                        _context.Configuration.PersistenceHook.Persistence = this;

                        // The hook receives the attempt state through hook data rather than as an
                        // argument. It must be set before HandleExecuteReaderException reads it.
                        _context.Configuration.SetHookData("firstTry", firstTry);

                        // If the hook throws, its exception replaces e. The finally block still
                        // completes the command.
                        _context.Configuration.PersistenceHook.HandleExecuteReaderException(e);
                    }

                    if (HasNonRestartableParameters(_baseCommand))
                    {
                        firstTry = false;
                    }

                    if (firstTry && _context.Configuration.MustClearPoolsOnException)
                    {
                        if (_baseConnection != null)
                        {
                            ClearPools();
                        }
                        IDataReader retryReader = InternalExecuteReader(behavior, false);
                        retried = true;
                        return retryReader;
                    }
                }
                finally
                {
                    if (!retried)
                    {
                        CompleteCommand();
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Clears the provider pool for this instance's connection, with Before and After hook
        /// callbacks around the work.
        /// </summary>
        public virtual void ClearPools()
        {
            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;

                // A hook returning true takes over entirely, and neither the pool clearing nor
                // AfterClearPools runs.
                if (_context.Configuration.PersistenceHook.BeforeClearPools(_baseConnection))
                {
                    return;
                }
            }

            // With no connection, nothing is cleared and AfterClearPools is not called.
            if (_baseConnection == null)
            {
                return;
            }

            ClearPools(_baseConnection);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;

                _context.Configuration.PersistenceHook.AfterClearPools(_baseConnection);
            }
        }

        /// <summary>
        /// Returns true if some pool-clearing method was found and invoked, and false if the
        /// provider offers none. SqlConnection is handled directly and other providers by
        /// reflection.
        /// </summary>
        public static bool ClearPools(IDbConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            SqlConnection sqlConnection = connection as SqlConnection;
            if (sqlConnection != null)
            {
                SqlConnection.ClearPool(sqlConnection);

                return true;
            }

            // Looks for a public static ClearPool method on the concrete connection type and
            // passes it the connection, in the same shape as SqlConnection.ClearPool.
            MethodInfo m = connection.GetType().GetMethod("ClearPool", BindingFlags.Static | BindingFlags.Public);
            if (m != null)
            {
                m.Invoke(null, new object[] { connection });

                return true;
            }

            // The fallback ClearAllPools takes no arguments, so it clears every pool of that
            // provider, not only this connection's pool.
            m = connection.GetType().GetMethod("ClearAllPools", BindingFlags.Static | BindingFlags.Public);
            if (m != null)
            {
                m.Invoke(null, null);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Closes and forgets the current reader, with hook callbacks on both sides. It is called
        /// before every reader execution.
        /// </summary>
        public virtual void CloseReader()
        {
            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                // The Before hook receives the reader before it is cleared; it may be null when
                // nothing is open.
                _context.Configuration.PersistenceHook.BeforeCloseReader(_reader);
            }

            if (_reader != null)
            {
                // A reader that is already closed is not disposed again, but the field is still
                // cleared below.
                if (!_reader.IsClosed)
                {
                    try
                    {
                        // Errors from Close are swallowed, so that Dispose and the clearing of
                        // _reader still happen.
                        _reader.Close();
                    }
                    catch { }

                    _reader.Dispose();
                }

                _reader = null;
            }

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.PersistenceHook.AfterCloseReader();
            }
        }

        /// <summary>
        /// Makes the connection usable for the next command: it checks the connection, opens it if
        /// needed, and aligns its transaction enlistment with AutoEnlistTransaction and the ambient
        /// transaction.
        /// </summary>
        private void OpenConnection()
        {
            CheckConnection();

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;

                // A hook returning true skips opening, enlistment and AfterOpenConnection.
                if (_context.Configuration.PersistenceHook.BeforeOpenConnection(_baseConnection))
                {
                    return;
                }
            }

            if (_baseConnection.State != ConnectionState.Open)
            {
                // The connection is checked again right before Open, and Open is only called when
                // the state is not already Open.
                CheckConnection();
                _baseConnection.Open();
            }

            if (AutoEnlistTransaction)
            {
                // only for DbConnected connections
                DbConnection connDb = _baseConnection as DbConnection;
                if (connDb != null)
                {
                    Transaction tx;
                    bool joinFailed = false;
                    try
                    {
                        // Reading Transaction.Current can throw InvalidOperationException. That
                        // case is treated as having no transaction, and it is recorded so the
                        // unenlist call below is skipped.
                        tx = Transaction.Current;
                    }
                    catch (InvalidOperationException)
                    {
                        tx = null;
                        joinFailed = true;
                    }
                    // Only an Active transaction is joined. An aborted or committed ambient
                    // transaction falls through to the leave branch.
                    if (tx != null && tx.TransactionInformation.Status == TransactionStatus.Active)
                    {
                        try
                        {
                            connDb.EnlistTransaction(tx);
                            _enlisted = true;
                        }
                        catch (InvalidOperationException e)
                        {
                            // Enlistment failures are wrapped in a runtime exception whose message
                            // includes the context's slot name, keeping the original as the inner
                            // exception.
                            throw new GalreToRuntimeException(SR.GetString("automaticEnlistmentFailure", Context.SlotName), e);
                        }
                    }
                    else if (_enlisted)
                    {
                        // Leaves a transaction that was joined on an earlier open, now that no
                        // active ambient transaction exists.
                        try
                        {
                            // When reading Current failed, no unenlist call is made; the flag is
                            // still reset in the finally block.
                            if (!joinFailed)
                            {
                                connDb.EnlistTransaction(null);
                            }
                        }
                        finally
                        {
                            _enlisted = false;
                        }
                    }
                }
            }
            else if (_enlisted)
            {
                // AutoEnlistTransaction was turned off after an enlistment, so the connection is
                // detached from that transaction on the next open.
                DbConnection connDb = _baseConnection as DbConnection;
                if (connDb != null)
                {
                    try
                    {
                        connDb.EnlistTransaction(null);
                    }
                    finally
                    {
                        // The flag is reset even if unenlisting throws, so the detach is not
                        // attempted again on the next open.
                        _enlisted = false;
                    }
                }
            }

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.PersistenceHook.AfterOpenConnection(_baseConnection);
            }
        }

        /// <summary>
        /// Controls whether OpenConnection joins the ambient transaction. A change takes effect on
        /// the next OpenConnection, not on an already open connection.
        /// </summary>
        public bool AutoEnlistTransaction
        {
            get
            {
                return _autoEnlistTransaction;
            }
            set
            {
                // PropertyChanged is raised only when the value actually changes.
                if (_autoEnlistTransaction == value)
                {
                    return;
                }
                _autoEnlistTransaction = value;
                OnPropertyChanged("AutoEnlistTransaction");
            }
        }
        /// <summary>
        /// True only when the connection is a DbConnection and the reflection probe finds a
        /// transaction on it.
        /// </summary>
        public bool HasEnlistedTransaction
        {
            get { return GetEnlistedTx(_baseConnection as DbConnection) != null; }
        }
        

        /// <summary>
        /// Reads the transaction through two non-public properties, InnerConnection and then
        /// EnlistedTransaction, found case-insensitively. Any missing member, null step or
        /// exception gives null.
        /// </summary>
        private static Transaction GetEnlistedTx(DbConnection conn)
        {
            if (conn == null) return null;

            try
            {
                var innerProp = conn.GetType().GetProperty(
                    "InnerConnection",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.GetProperty);

                if (innerProp == null) return null;

                var inner = innerProp.GetValue(conn, null);
                if (inner == null) return null;

                var enlistedProp = inner.GetType().GetProperty(
                    "EnlistedTransaction",
                    BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.GetProperty);

                if (enlistedProp == null) return null;

                return enlistedProp.GetValue(inner, null) as Transaction;
            }
            catch
            {
                // Every failure, including reflection errors, is reported as "no transaction"
                // rather than thrown.
                return null;
            }
        }


        /// <summary>
        /// Builds a text command, runs it and completes it on every exit.
        /// </summary>
        public virtual int ExecuteNonQuery(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            CreateTextCommand(text);

            try
            {
                return ExecuteNonQuery();
            }
            finally
            {
                // Runs after InternalExecuteNonQuery, whose own finally block has also called
                // CompleteCommand.
                CompleteCommand();
            }
        }

        public virtual IDataReader ExecuteReader(string text)
        {
            return ExecuteReader(CommandBehavior.Default, text);
        }

        /// <summary>
        /// Builds a text command and returns a reader over it. The command is completed here only
        /// if execution throws.
        /// </summary>
        public virtual IDataReader ExecuteReader(CommandBehavior behavior, string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            CreateTextCommand(text);

            try
            {
                // CompleteCommand runs only on failure; on success the caller still reads from
                // the returned reader.
                return ExecuteReader(behavior);
            }
            catch
            {
                CompleteCommand();
                throw;
            }
        }

        public virtual int ExecuteNonQuery()
        {
            return InternalExecuteNonQuery(true);
        }

        /// <summary>
        /// Detects parameters whose values are consumed as the command sends them: a data reader,
        /// or a sequence of SqlDataRecord rows for a table-valued parameter. Only SqlCommand is
        /// inspected; every other command type, and null, returns false.
        /// </summary>
        private static bool HasNonRestartableParameters(IDbCommand command)
        {
            if (command == null)
            {
                return false;
            }
            SqlCommand sqlCommand = command as SqlCommand;
            if (sqlCommand == null)
            {
                return false;
            }
            foreach (SqlParameter parameter in sqlCommand.Parameters)
            {
                // A reader parameter is read through while it is sent, so a second execution would
                // find it already consumed.
                if (parameter.Value is IDataReader)
                {
                    return true;
                }
                if (parameter.Value is System.Collections.Generic.IEnumerable<Microsoft.SqlServer.Server.SqlDataRecord>)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same flow as InternalExecuteReader, but for commands that return a count instead of
        /// rows. There is no hook exception handler here, and every exit completes the command.
        /// </summary>
        private int InternalExecuteNonQuery(bool firstTry)
        {
            OpenConnection();

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                // A non-negative value from the hook replaces execution and is returned as the
                // result. A negative value, such as -1, lets the real command run.
                int readerCount = _context.Configuration.PersistenceHook.BeforeExecuteNonQuery(firstTry);
                if (readerCount >= 0)
                {
                    return readerCount;
                }
            }

            try
            {
                // The provider's result is passed to AfterExecuteNonQuery and then returned
                // unchanged.
                int readerCount = BaseCommand.ExecuteNonQuery();

                if (_context.Configuration.PersistenceHook != null)
                {
                    _context.Configuration.PersistenceHook.Persistence = this;
                    _context.Configuration.PersistenceHook.AfterExecuteNonQuery(readerCount, firstTry);
                }

                return readerCount;
            }
            catch (SqlException e)
            {
                // Concurrency and duplicate-key SQL errors are mapped to their own exception types
                // and never retried.
                if (GalreToConcurrencyException.IsConcurrencyException(e))
                {
                    CompleteCommand();

                    throw new GalreToConcurrencyException(e);
                }
                if (GalreToDuplicateException.IsDuplicateException(e))
                {
                    CompleteCommand();

                    throw new GalreToDuplicateException(e);
                }

                // streaming
                // http://msdn.microsoft.com/en-us/library/a1904w6t(v=VS.90).aspx
                if (HasNonRestartableParameters(_baseCommand))
                {
                    firstTry = false;
                }

                // At most one retry: the nested call runs with firstTry false and rethrows its own
                // failure.
                if (firstTry && _context.Configuration.MustClearPoolsOnException)
                {
                    if (_baseConnection != null)
                    {
                        ClearPools();
                    }
                    return InternalExecuteNonQuery(false);
                }

                CompleteCommand();

                throw;
            }
            catch
            {
                // Non-SQL failures get no mapping, but follow the same one-time retry rule.
                if (HasNonRestartableParameters(_baseCommand))
                {
                    firstTry = false;
                }

                if (firstTry && _context.Configuration.MustClearPoolsOnException)
                {
                    if (_baseConnection != null)
                    {
                        ClearPools();
                    }
                    return InternalExecuteNonQuery(false);
                }

                CompleteCommand();

                throw;
            }
            finally
            {
                // Runs on every exit, including after a retried call has already returned its
                // result.
                CompleteCommand();
            }
        }
        #endregion

        #region GetReaderValue
        /// <summary>
        /// Reads a named column as a string. A negative ordinal from GetOrdinal, or a DBNull value,
        /// gives defaultValue.
        /// </summary>
        public static string GetReaderValue(IDataReader reader, string name, string defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            // GetString is called directly, with no conversion, so the column must already hold
            // string data.
            return reader.GetString(j);
        }

        /// <summary>
        /// The typed overloads for numeric, bool, char, DateTime, DateTimeOffset and Guid values
        /// repeat this pattern: a missing column, DBNull or null gives defaultValue, and anything
        /// else goes through ConvertUtilities.ChangeType together with the default.
        /// </summary>
        public static byte GetReaderValue(IDataReader reader, string name, byte defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            // Guards providers that return null rather than DBNull for an empty value.
            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        /// <summary>
        /// The attribute marks this overload as not CLS-compliant because sbyte is not a CLS type.
        /// The same applies to the ushort, uint and ulong overloads.
        /// </summary>
        [CLSCompliant(false)]
        public static sbyte GetReaderValue(IDataReader reader, string name, sbyte defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        /// <summary>
        /// Generic form: the value is cast directly when its runtime type fits T, and converted
        /// otherwise.
        /// </summary>
        public static T GetReaderValue<T>(IDataReader reader, string name, T defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            // A direct cast needs the stored type to be assignable to T. An int column read as
            // IComparable casts, but an int column read as long goes to ChangeType, because Int32
            // is not assignable to Int64.
            if (typeof(T).IsAssignableFrom(v.GetType()))
            {
                return (T)v;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        /// <summary>
        /// Nullable form: it returns null, rather than a default, for a missing column, DBNull or a
        /// null value.
        /// </summary>
        public static T? GetReaderValue<T>(IDataReader reader, string name)
            where T : struct
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return null;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return null;
            }

            if (typeof(T).IsAssignableFrom(v.GetType()))
            {
                return (T)v;
            }

            // A value that does reach conversion is given default(T), not null, as the fallback
            // passed to ChangeType.
            return ConvertUtilities.ChangeType<T>(v, default(T));
        }

        public static bool GetReaderValue(IDataReader reader, string name, bool defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        public static char GetReaderValue(IDataReader reader, string name, char defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        /// <summary>
        /// TimeSpan form: it tries a direct conversion first, then treats the text of the value as
        /// a tick count.
        /// </summary>
        public static TimeSpan GetReaderValue(IDataReader reader, string name, TimeSpan defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            TimeSpan span;
            if (ConvertUtilities.TryChangeType(v, out span))
            {
                return span;
            }
            // The value's text is parsed as Int64, with defaultValue.Ticks as the fallback. For
            // example, a stored 600000000 that reaches this line becomes 600000000 ticks, which is
            // 60 seconds.
            long value = ConvertUtilities.ToInt64(v.ToString(), defaultValue.Ticks);
            return new TimeSpan(value);
        }

        public static DateTime GetReaderValue(IDataReader reader, string name, DateTime defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        public static DateTimeOffset GetReaderValue(IDataReader reader, string name, DateTimeOffset defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        public static decimal GetReaderValue(IDataReader reader, string name, decimal defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        public static double GetReaderValue(IDataReader reader, string name, double defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        public static float GetReaderValue(IDataReader reader, string name, float defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        public static Guid GetReaderValue(IDataReader reader, string name, Guid defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        public static short GetReaderValue(IDataReader reader, string name, short defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        [CLSCompliant(false)]
        public static ushort GetReaderValue(IDataReader reader, string name, ushort defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        public static int GetReaderValue(IDataReader reader, string name, int defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        [CLSCompliant(false)]
        public static uint GetReaderValue(IDataReader reader, string name, uint defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        public static long GetReaderValue(IDataReader reader, string name, long defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        [CLSCompliant(false)]
        public static ulong GetReaderValue(IDataReader reader, string name, ulong defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            object v = reader.GetValue(j);

            if (v == null)
            {
                return defaultValue;
            }

            return ConvertUtilities.ChangeType(v, defaultValue);
        }

        /// <summary>
        /// Returns the raw column value without conversion. A missing column or DBNull gives
        /// defaultValue.
        /// </summary>
        public static object GetReaderValueObject(IDataReader reader, string name, object defaultValue)
        {
            int j = GetOrdinal(reader, name);

            if (j < 0 || reader.IsDBNull(j))
            {
                return defaultValue;
            }

            return reader.GetValue(j);
        }

        #endregion

    }
}
