/*
 * Base class for generated persistence code. Each instance owns one lazily created connection and
 * one reused command, and exposes transaction control, stored-procedure and text command setup,
 * parameter binding, and value serialization to strings or bytes. Callers first create a command
 * with CreateStoredProcedureCommand or CreateTextCommand, which clears its parameters and sets
 * IsBusy. They then add parameters and finally call CompleteCommand, which clears IsBusy and may
 * close the connection. A transaction begun here is stored and bound to the command, so later
 * commands join it until commit or rollback clears it. Most operations first set the configured
 * hook's Persistence to this instance, then call a Before method that can take over the operation,
 * and an After method at the end.
 */
#region Imports

using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization.Formatters.Soap;
using System.Xml.Serialization;
using System.Configuration;
using System.Collections.Generic;
using System.Reflection;
using System.Data.SqlClient;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;
using System.Text;

using Microsoft.SqlServer.Server;

#endregion

namespace GalreTo.Runtime
{
    /// <summary>Provides the base class for generated persistence code.</summary>
    public partial class GalreToPersistence : IDisposable, INotifyPropertyChanged
    {
        #region Constants

        /// <summary>Default <see cref="bool"/> value.</summary>
        public const bool DefaultBooleanValue = false;

        /// <summary>Default <see cref="char"/> value.</summary>
        public const char DefaultCharValue = '\0';

        /// <summary>Default <see cref="byte"/> value.</summary>
        public const byte DefaultByteValue = 0;

        /// <summary>Default <see cref="double"/> value.</summary>
        public const double DefaultDoubleValue = 0d;

        /// <summary>Default <see cref="short"/> value.</summary>
        public const short DefaultInt16Value = 0;

        /// <summary>Default <see cref="int"/> value.</summary>
        public const int DefaultInt32Value = 0;

        /// <summary>Default <see cref="long"/> value.</summary>
        public const long DefaultInt64Value = 0L;

        /// <summary>Default <see cref="sbyte"/> value.</summary>
        [CLSCompliant(false)]
        public const sbyte DefaultSByteValue = 0;

        /// <summary>Default <see cref="float"/> value.</summary>
        public const float DefaultSingleValue = 0f;

        /// <summary>Default <see cref="ushort"/> value.</summary>
        [CLSCompliant(false)]
        public const ushort DefaultUInt16Value = 0;

        /// <summary>Default <see cref="uint"/> value.</summary>
        [CLSCompliant(false)]
        public const uint DefaultUInt32Value = 0u;

        /// <summary>Default <see cref="ulong"/> value.</summary>
        [CLSCompliant(false)]
        public const ulong DefaultUInt64Value = 0UL;

        #endregion

        /// <summary>
        /// Assigned once in the constructor and never null afterwards. Every method reads its
        /// Configuration for the hook, connection settings, the command timeout and the behaviour
        /// flags.
        /// </summary>
        private readonly GalreToContext _context;

        #region Constructors

        /// <summary>Initialize a new instance of the <see cref="GalreToPersistence"/> class.</summary>
        /// <param name="context">CodeFluent context.</param>
        protected internal GalreToPersistence(GalreToContext context)
        {
            // Rejecting null here lets every later member dereference _context without checking
            // it.
            if (context == null)
                throw new ArgumentNullException("context");

            _context = context;
        }

        #endregion

        #region Methods

        /// <summary>Begin database transaction.</summary>
        /// <returns>A <see cref="IDbTransaction"/> object representing the new transaction.</returns>
        public virtual IDbTransaction BeginTransaction()
        {
            // ReadCommitted is the default level for every overload that does not take an
            // isolation level.
            return BeginTransaction(IsolationLevel.ReadCommitted);
        }

        /// <summary>Begin database transaction using specific transaction isolation level.</summary>
        /// <returns>A <see cref="IDbTransaction"/> object representing the new transaction.</returns>
        /// <param name="isolationLevel">Specifies the transaction locking behavior for the connection.</param>
        public virtual IDbTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            // The hook sits on the shared configuration, so Persistence is set to this instance
            // before each hook call to tell the hook which persistence is calling. A non-null
            // transaction from BeforeBeginTransaction is returned as is: no connection is opened
            // and _transaction is not set.
            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;

                IDbTransaction transaction = _context.Configuration.PersistenceHook.BeforeBeginTransaction(isolationLevel);

                if (transaction != null)
                    return transaction;
            }

            // The connection has to be open before a transaction can be started on it.
            OpenConnection();

            // Keeping the transaction in _transaction lets a command created later through
            // BaseCommand pick it up. Commit and rollback also pass it to the hook.
            _transaction = _baseConnection.BeginTransaction(isolationLevel);

            // A command that already exists is bound now. A command created later is bound when
            // BaseCommand creates it.
            if (_baseCommand != null)
                _baseCommand.Transaction = _transaction;

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.PersistenceHook.AfterBeginTransaction(_transaction);
            }

            return _transaction;
        }

        /// <summary>Commit database transaction.</summary>
        public virtual void CommitTransaction()
        {
            // If BeforeCommitTransaction returns true, the method returns at once. _transaction,
            // the command's transaction and the connection are all left unchanged.
            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;

                if (_context.Configuration.PersistenceHook.BeforeCommitTransaction(_transaction))
                    return;
            }

            // Cleared before committing so that commands created after this point through
            // BaseCommand are not bound to the finished transaction.
            _transaction = null;

            // The commit goes through the command's Transaction property. The command is then
            // unbound so it can run outside a transaction.
            if (_baseCommand != null && _baseCommand.Transaction != null)
            {
                _baseCommand.Transaction.Commit();
                _baseCommand.Transaction = null;
            }

            // CloseConnection disposes and nulls both the command and the connection, so the next
            // command access builds a new connection through SetConnection.
            if (_context.Configuration.MustCloseConnectionOnCompleteCommand)
                CloseConnection();

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.PersistenceHook.AfterCommitTransaction();
            }
        }

        /// <summary>Execute delegate inside a transaction.</summary>
        /// <param name="callback">Delegate to execute inside the transaction.</param>
        public virtual void RunTransaction(RunTransactionCallback callback)
        {
            this.RunTransaction(callback, IsolationLevel.ReadCommitted);
        }

        /// <summary>Execute delegate inside a transaction.</summary>
        /// <param name="callback">Delegate to execute inside the transaction.</param>
        public virtual T RunTransaction<T>(RunTransactionCallback<T> callback)
        {
            return this.RunTransaction<T>(callback, IsolationLevel.ReadCommitted);
        }

        /// <summary>Execute delegate inside a transaction with a specified isolation level.</summary>
        /// <param name="callback">Delegate to execute inside the transaction.</param>
        /// <param name="level">Specifies the transaction locking behavior for the connection.</param>
        public virtual void RunTransaction(RunTransactionCallback callback, IsolationLevel level)
        {
            // The callback is checked before BeginTransaction, so a null argument never leaves a
            // transaction open.
            if (callback == null)
                throw new ArgumentNullException("callback");

            // Flow: begin, run the callback, and on any exception roll back and rethrow with the
            // original stack. Commit happens only when the callback returns normally.
            // CommitTransaction sits outside the try, so an exception thrown by the commit itself
            // does not trigger RollbackTransaction.
            BeginTransaction(level);
            try
            {
                callback();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }

            CommitTransaction();
        }

        /// <summary>Execute delegate inside a transaction.</summary>
        /// <param name="callback">Delegate to execute inside the transaction.</param>
        /// <param name="level">Specifies the transaction locking behavior for the connection.</param>
        public virtual T RunTransaction<T>(RunTransactionCallback<T> callback, IsolationLevel level)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");

            // Same begin, run, rollback-or-commit flow as the non-generic overload. The callback's
            // result is returned only after a successful commit.
            BeginTransaction(level);

            // Declared outside the try so that it can be returned after CommitTransaction.
            T result;
            try
            {
                result = callback();
            }
            catch
            {
                RollbackTransaction();
                throw;
            }


            CommitTransaction();

            return result;
        }

        /// <summary>Execute delegate inside a transaction.</summary>
        /// <param name="slotName">Name of the current context.</param>
        /// <param name="callback">Delegate to execute inside the transaction.</param>
        public static void RunTransaction(string slotName, RunTransactionCallback callback)
        {
            RunTransaction(slotName, callback, IsolationLevel.ReadCommitted);
        }

        /// <summary>Execute delegate inside a transaction with a specified isolation level.</summary>
        /// <param name="slotName">Name of the current context.</param>
        /// <param name="callback">Delegate to execute inside the transaction.</param>
        public static void RunTransaction(string slotName, RunTransactionCallback callback, IsolationLevel level)
        {
            // Both arguments are checked before the context lookup and before any transaction is
            // started.
            if (slotName == null)
                throw new ArgumentNullException("slotName");

            if (callback == null)
                throw new ArgumentNullException("callback");

            // The named context's persistence performs the begin, rollback and commit, so the
            // transaction runs on that context's connection and not on a caller-owned instance.
            GalreToPersistence persistence = GalreToContext.Get(slotName).Persistence;
            persistence.BeginTransaction(level);
            try
            {
                callback();
            }
            catch
            {
                persistence.RollbackTransaction();
                throw;
            }

            persistence.CommitTransaction();
        }

        /// <summary>Execute delegate inside a transaction.</summary>
        /// <param name="slotName">Name of the current context.</param>
        /// <param name="callback">Delegate to execute inside the transaction.</param>
        public static T RunTransaction<T>(string slotName, RunTransactionCallback<T> callback)
        {
            return RunTransaction(slotName, callback, IsolationLevel.ReadCommitted);
        }

        /// <summary>Execute delegate inside a transaction.</summary>
        /// <param name="slotName">Name of the current context.</param>
        /// <param name="callback">Delegate to execute inside the transaction.</param>
        /// <param name="level">Specifies the transaction locking behavior for the connection.</param>
        public static T RunTransaction<T>(string slotName, RunTransactionCallback<T> callback, IsolationLevel level)
        {
            // Same argument checks and flow as the static non-generic overload, with the
            // callback's result returned after the commit.
            if (slotName == null)
                throw new ArgumentNullException("slotName");

            if (callback == null)
                throw new ArgumentNullException("callback");

            T result;

            GalreToPersistence persistence = GalreToContext.Get(slotName).Persistence;
            persistence.BeginTransaction(level);
            try
            {
                result = callback();
            }
            catch
            {
                persistence.RollbackTransaction();
                throw;
            }

            persistence.CommitTransaction();

            return result;
        }

        /// <summary>Save entities inside a transaction.</summary>
        /// <param name="entities">Array of entities to save.</param>
        public void TransactedSave(params IGalreToEntity[] entities)
        {
            TransactedSave(IsolationLevel.ReadCommitted, entities);
        }

        /// <summary>Save entities inside a transaction.</summary>
        /// <param name="level">Specifies the transaction locking behavior for the connection.</param>
        /// <param name="entities">Array of entities to save.</param>
        public virtual void TransactedSave(IsolationLevel level, params IGalreToEntity[] entities)
        {
            // A null array throws. An empty array returns before any transaction is begun, so no
            // hook calls or connection opening happen.
            if (entities == null)
                throw new ArgumentNullException("entities");

            if (entities.Length == 0)
                return;

            // Each TransactedEntity is added before its entity's Save. The entity whose Save threw
            // is therefore included in the rollback. Example: with three entities, if the second
            // Save throws, the list holds the first two and both have Rollback called.
            List<TransactedEntity> transactedEntities = new List<TransactedEntity>();

            BeginTransaction(level);
            try
            {
                foreach (IGalreToEntity entity in entities)
                {
                    transactedEntities.Add(new TransactedEntity(entity));
                    entity.Save();
                }
            }
            catch
            {
                // Entity-level rollback runs before the database rollback, and the exception is
                // then rethrown to the caller.
                foreach (TransactedEntity transactedEntity in transactedEntities)
                {
                    transactedEntity.Rollback();
                }

                RollbackTransaction();
                throw;
            }

            CommitTransaction();
        }

        /// <summary>Save entities inside a transaction.</summary>
        /// <param name="slotName">Name of the current context.</param>
        /// <param name="entities">Array of entities to save.</param>
        public static void TransactedSave(string slotName, params IGalreToEntity[] entities)
        {
            TransactedSave(slotName, IsolationLevel.ReadCommitted, entities);
        }

        /// <summary>Save entities inside a transaction.</summary>
        /// <param name="slotName">Name of the current context.</param>
        /// <param name="level">Specifies the transaction locking behavior for the connection.</param>
        /// <param name="entities">Array of entities to save.</param>
        public static void TransactedSave(string slotName, IsolationLevel level, params IGalreToEntity[] entities)
        {
            // Same checks as the instance overload, with the slot name checked first. The work
            // runs on the named context's persistence.
            if (slotName == null)
                throw new ArgumentNullException("slotName");

            if (entities == null)
                throw new ArgumentNullException("entities");

            if (entities.Length == 0)
                return;

            List<TransactedEntity> transactedEntities = new List<TransactedEntity>();

            GalreToPersistence persistence = GalreToContext.Get(slotName).Persistence;
            persistence.BeginTransaction(level);
            try
            {
                foreach (IGalreToEntity entity in entities)
                {
                    transactedEntities.Add(new TransactedEntity(entity));
                    entity.Save();
                }
            }
            catch
            {
                foreach (TransactedEntity transactedEntity in transactedEntities)
                {
                    transactedEntity.Rollback();
                }

                persistence.RollbackTransaction();
                throw;
            }

            persistence.CommitTransaction();
        }

        /// <summary>Rollback database transaction.</summary>
        public virtual void RollbackTransaction()
        {
            // A true result from BeforeRollbackTransaction skips the whole rollback, leaving
            // _transaction, the reader, the command and the connection as they are.
            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;

                if (_context.Configuration.PersistenceHook.BeforeRollbackTransaction(_transaction))
                    return;
            }

            // Cleared first so that commands created later are not bound to the transaction being
            // rolled back.
            _transaction = null;
            try
            {
                // Exceptions from closing the reader are ignored so that the command cleanup and
                // the rollback below still run.
                CloseReader();
            }
            catch
            {
            }

            if (_baseCommand != null)
            {
                try
                {
                    // Cancel and Dispose are each tried separately, with errors ignored. The
                    // rollback then goes through the command's Transaction property, which is read
                    // after Dispose.
                    _baseCommand.Cancel();
                }
                catch
                {
                }

                try
                {
                    _baseCommand.Dispose();
                }
                catch
                {
                }

                if (_baseCommand.Transaction != null)
                {
                    _baseCommand.Transaction.Rollback();
                    _baseCommand.Transaction = null;
                }
            }

            // Closing depends on the same configuration flag that CommitTransaction uses.
            if (_context.Configuration.MustCloseConnectionOnCompleteCommand)
                CloseConnection();

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.PersistenceHook.AfterRollbackTransaction();
            }
        }

        #endregion

        #region Properties

        #region Static properties

        /// <summary>
        /// Static, so one value is shared by every instance in the process. When it is non-empty,
        /// the ConnectionString getter returns it instead of the instance value.
        /// </summary>
        private static string _globalConnectionString;

        /// <summary>Gets or sets the connection string used by all GalreToPersistence object that does not overrides it.</summary>
        /// <remarks>If not <b>null</b>, this property value overrides the project connection string for all manager objects.</remarks>
        public static string GlobalConnectionString
        {
            get
            {
                return _globalConnectionString;
            }
            set
            {
                // Assigning the current value does nothing and skips the lookup below.
                if (value == _globalConnectionString)
                    return;

                _globalConnectionString = value;

                // A value wrapped in braces names an entry in the configuration's connection
                // strings section. Example: "{Orders}" looks up "Orders" and stores that entry's
                // connection string. If no such entry exists, the braced text itself stays stored.
                if (_globalConnectionString != null && _globalConnectionString.StartsWith("{") && _globalConnectionString.EndsWith("}"))
                {
                    ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[_globalConnectionString.Substring(1, _globalConnectionString.Length - 2)];
                    if (settings != null)
                        _globalConnectionString = settings.ConnectionString;
                }
            }
        }

        #endregion

        #region Instance properties

        /// <summary>Gets the associated CodeFluent context.</summary>
        public GalreToContext Context
        {
            get
            {
                return _context;
            }
        }

        private string _connectionString;

        /// <summary>Gets or sets connection string.</summary>
        /// <exception cref="ArgumentNullException">The value is a null reference.</exception>
        public virtual string ConnectionString
        {
            get
            {
                // A non-empty global value always wins. A value set on this instance is ignored
                // for as long as the global one is set.
                if (!string.IsNullOrEmpty(GlobalConnectionString))
                    return GlobalConnectionString;

                // The first read with no instance value caches the configuration's connection
                // string in the field, so later configuration changes are not seen by this
                // instance.
                return _connectionString ?? (_connectionString = _context.Configuration.ConnectionString);
            }
            set
            {
                // Null is rejected. An equal value returns without touching the connection or
                // raising PropertyChanged.
                if (value == null)
                    throw new ArgumentNullException("value");

                if (value == _connectionString)
                    return;

                _connectionString = value;

                // With no connection yet, only the field changes and the value is applied when
                // SetConnection next runs. With an existing connection, SetConnection closes it
                // and builds a new one, and the new string is then assigned to the new connection.
                if (_baseConnection != null)
                {
                    SetConnection(TypeName);

                    _baseConnection.ConnectionString = _connectionString;
                }

                OnPropertyChanged("ConnectionString");
            }
        }

        /// <summary>Occurs when a the value of a property changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private string _typeName;

        /// <summary>Gets or sets the <see cref="IDbConnection"/> type name, as an AssemblyQualifiedName.</summary>
        /// <exception cref="ArgumentNullException">The value is a null reference.</exception>
        public virtual string TypeName
        {
            get
            {
                // With no explicit value, the configuration's PersistenceTypeName is used.
                return _typeName ?? _context.Configuration.PersistenceTypeName;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                // Compared with the effective type name, so assigning the value that is already in
                // effect does not rebuild the connection.
                if (value == TypeName)
                    return;

                // SetConnection runs before the field is stored. If loading the type throws,
                // _typeName keeps its previous value.
                SetConnection(value);

                _typeName = value;

                OnPropertyChanged("TypeName");
            }
        }

        /// <summary>Reset connection loaded using <see cref="TypeName"/> persistence type.</summary>
        public virtual void ResetConnection()
        {
            // Closes the current connection and builds a new one from the effective TypeName and
            // ConnectionString.
            SetConnection(TypeName);
        }

        #endregion

        #region Static Methods

        private bool _autoEnlistTransaction = true;

        #endregion

        #region Private methods

        /// <summary>Closes the connection and releases the command; the persistence hook is told before and after.</summary>
        public virtual void Dispose()
        {
            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                // The hook receives the context's ThreadOwned value and false both before and
                // after the connection is closed.
                _context.Configuration.PersistenceHook.BeforeDispose(_context.ThreadOwned, false);
            }

            CloseConnection();

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.PersistenceHook.AfterDispose(_context.ThreadOwned, false);
            }
        }

        /// <summary>
        /// Disposes the command and the connection only when a connection exists and is not already
        /// Closed. All exceptions are swallowed. Both fields are set to null in every case, so the
        /// next BaseCommand access starts from a new connection.
        /// </summary>
        private void CloseConnection()
        {
            try
            {
                if (_baseConnection != null && _baseConnection.State != ConnectionState.Closed)
                {
                    try
                    {
                        _baseConnection.Close();
                    }
                    catch
                    {
                    }

                    _baseCommand.Dispose();
                    _baseConnection.Dispose();
                }
            }
            catch
            {
            }
            _baseCommand = null;
            _baseConnection = null;
        }

        /// <summary>
        /// Builds _baseConnection from an assembly-qualified type name. It closes the old
        /// connection, loads the type, creates an instance, checks that it is an IDbConnection, and
        /// assigns the effective ConnectionString. If BeforeSetConnection returns true, the
        /// existing connection is kept and only its connection string is reassigned.
        /// </summary>
        private void SetConnection(string typeName)
        {
            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;

                if (_context.Configuration.PersistenceHook.BeforeSetConnection(typeName, _baseConnection))
                {
                    _baseConnection.ConnectionString = ConnectionString;
                    return;
                }
            }

            CloseConnection();

            Type connectionType;
            try
            {
                // Type.GetType with throwOnError true and ignoreCase false, so a missing type
                // throws here. A BadImageFormatException is rethrown with a message chosen by the
                // process bitness.
                connectionType = Type.GetType(typeName, true, false);
            }
            catch (BadImageFormatException exception)
            {
                if (GalreToContext.Is64BitsProcess)
                    throw new GalreToRuntimeException(Resources.SR.GetString("not64Image", typeName), exception);

                throw new GalreToRuntimeException(Resources.SR.GetString("not32Image", typeName), exception);
            }

            // Assembly.CreateInstance with ignoreCase false uses the type's public parameterless
            // constructor.
            object data = connectionType.Assembly.CreateInstance(connectionType.FullName, false);

            _baseConnection = data as IDbConnection;

            // The `as` cast leaves null for any object that is not an IDbConnection. That case
            // becomes a runtime exception naming the type.
            if (_baseConnection == null)
                throw new GalreToRuntimeException(Resources.SR.GetString("invalidConnectionType", connectionType.FullName));

            try
            {
                // Any provider error from parsing the connection string is wrapped with the
                // connection's assembly-qualified type name.
                _baseConnection.ConnectionString = ConnectionString;
            }
            catch (Exception exception)
            {
                throw new GalreToRuntimeException(Resources.SR.GetString("invalidConnectionString", _baseConnection.GetType().AssemblyQualifiedName), exception);
            }

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.PersistenceHook.AfterSetConnection(_baseConnection);
            }
        }

        /// <summary>
        /// Ensures a connection exists before a command is created: it builds one when none exists,
        /// or refills the connection string when an existing connection reports null.
        /// </summary>
        private void CheckConnection()
        {
            if (_baseConnection == null)
                SetConnection(TypeName);
            else if (_baseConnection.ConnectionString == null)
                _baseConnection.ConnectionString = ConnectionString;
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// The single command reused by every command-creation method. Parameters and text are
        /// reset on each use, not reallocated.
        /// </summary>
        private IDbCommand _baseCommand;

        IDbTransaction _transaction;

        private IDbConnection _baseConnection;

        IDataReader _reader;

        bool _busy;

        bool _enlisted;

        private int _pageSize;

        /// <summary>Gets the associated command.</summary>
        public virtual IDbCommand BaseCommand
        {
            get
            {
                // Created on first access from the connection ensured by CheckConnection.
                if (_baseCommand == null)
                {
                    CheckConnection();
                    _baseCommand = _baseConnection.CreateCommand();

                    // The configured timeout is applied only when it differs from 30, so a
                    // configured value of 30 leaves the provider's own default in place.
                    if (_context.Configuration.CommandTimeout != 30)
                        _baseCommand.CommandTimeout = _context.Configuration.CommandTimeout;

                    // Binds the current transaction, which is null outside a transaction, so a new
                    // command joins any transaction already begun.
                    _baseCommand.Transaction = _transaction;
                }

                return _baseCommand;
            }
        }

        /// <summary>Gets a value indicating whether another command exists on the associated connection.</summary>
        public bool IsBusy
        {
            get
            {
                return _busy;
            }
            // Internal setter. PropertyChanged is raised only when the value actually changes.
            internal set
            {
                if (_busy == value)
                    return;

                _busy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Backs IsSerializing. SerializeStringTypeParameterObject sets it around its serialization
        /// work.
        /// </summary>
        private bool _serializing;

        /// <summary>Gets or sets a value indicating whether we are in <see cref="GalreToPersistence.SerializeParameterXml"/>, <see cref="GalreToPersistence.SerializeStringTypeParameterObject"/>, or <see cref="GalreToPersistence.SerializeArrayOfBytesTypeParameterObject"/> method.</summary>
        public bool IsSerializing
        {
            get
            {
                return _serializing;
            }
            set
            {
                if (value == _serializing)
                    return;

                _serializing = value;
                OnPropertyChanged("IsSerializing");
            }
        }
        #endregion

        #endregion

        #region Internal methods
        #region Properties
        internal bool IsAzure
        {
            get
            {
                // Case-insensitive substring test on the effective connection string. Example:
                // "Server=tcp:x.database.windows.net;..." gives true, while a null string gives
                // false.
                return ConnectionString != null && ConnectionString.IndexOf(".database.windows.net", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }
        #endregion
        #endregion
        #region Public methods
        #region Queries

        /// <summary>Complete pending database command.</summary>
        public static void CompleteCommand(string contextSlotName)
        {
            // Resolves the persistence of the named context and completes its command with that
            // context's close setting.
            if (contextSlotName == null)
                throw new ArgumentNullException("contextSlotName");

            GalreToContext.Get(contextSlotName).Persistence.CompleteCommand();
        }

        /// <summary>Complete pending database command.</summary>
        public void CompleteCommand()
        {
            // Closing follows the configuration's MustCloseConnectionOnCompleteCommand flag.
            CompleteCommand(_context.Configuration.MustCloseConnectionOnCompleteCommand);
        }

        /// <summary>Complete pending database command and close the current connection.</summary>
        public virtual void CompleteCommand(bool closeConnection)
        {
            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.PersistenceHook.BeforeCompleteCommand();
            }

            // Clearing IsBusy lets the next Create*Command call pass the nested-command check.
            IsBusy = false;

            // The connection is never closed while a transaction is active, because closing would
            // dispose the command and connection the transaction runs on.
            if (closeConnection && _transaction == null)
                CloseConnection();

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.PersistenceHook.AfterCompleteCommand();
            }
        }

        /// <summary>Initializes a new <see cref="IDbCommand"/> objects that will call a stored procedure.</summary>
        /// <param name="name">The stored procedure name. This name is formatted as [Schema.][Package.]IntraPackageName</param>
        public virtual void CreateStoredProcedureCommand(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            string schema = null;
            string intraPackageName = name;

            // Splits at the last dot. Example: "sales.Order_Load" gives schema "sales" and
            // "Order_Load". "a.b.c" gives schema "a.b" and "c". A leading dot, as in ".x", gives
            // index 0, so the whole string is kept with no schema.
            int lastIndex = name.LastIndexOf('.');

            if (lastIndex > 0) // schema.name, package.intraPackageName or schema.package.intraPackageName
            {
                schema = name.Substring(0, lastIndex);
                intraPackageName = name.Substring(lastIndex + 1);
            }

            // The last segment is passed as the name argument, not as intraPackageName, so the
            // overload below uses it directly and ignores package. Example: "sales.Order_Load"
            // becomes "[sales]", SchemaSeparator, "[Order_Load]".
            CreateStoredProcedureCommand(schema, null, null, intraPackageName);
        }

        /// <summary>Initializes a new <see cref="IDbCommand"/> objects that will call a stored procedure.</summary>
        /// <param name="schema">Name of the stored procedure schema, or <see langword="null"/> to use default schema.</param>
        /// <param name="package">Name of the stored procedure package, or <see langword="null"/> to no package.</param>
        /// <param name="intraPackageName">Name of the intra-package stored procedure.</param>
        public void CreateStoredProcedureCommand(string schema, string package, string intraPackageName)
        {
            CreateStoredProcedureCommand(schema, package, intraPackageName, null);
        }

        /// <summary>Initializes a new <see cref="IDbCommand"/> objects that will call a stored procedure.</summary>
        /// <param name="schema">Name of the stored procedure schema, or <see langword="null"/> to use default schema.</param>
        /// <param name="package">Name of the stored procedure package, or <see langword="null"/> to no package.</param>
        /// <param name="intraPackageName">Name of the intra-package stored procedure.</param>
        /// <param name="name">The stored procedure name. This name is formatted as [Schema.][Package.]IntraPackageName</param>
        public virtual void CreateStoredProcedureCommand(string schema, string package, string intraPackageName, string name)
        {
            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;

                // A true result from BeforeCreateStoredProcedureCommand means the hook has
                // prepared the command. IsBusy and the command are left untouched.
                if (_context.Configuration.PersistenceHook.BeforeCreateStoredProcedureCommand(schema, package, intraPackageName, name))
                    return;
            }

            string commandText;

            // An explicit name takes precedence, and package is then not applied.
            if (name != null)
                commandText = name;
            else
            {
                if (intraPackageName == null)
                    throw new ArgumentNullException("intraPackageName", Resources.SR.GetString("inconsistentGeneratedCode"));

                commandText = intraPackageName;

                // The package and the intra-package name are joined by PackageSeparator and end up
                // inside one pair of brackets.
                if (package != null)
                    commandText = package + GalreToConfiguration.PackageSeparator + commandText;
            }

            // Text already wrapped in brackets is kept as is. Otherwise brackets are added, so
            // "Load" becomes "[Load]".
            if (!(commandText.StartsWith("[") && commandText.EndsWith("]")))
                commandText = "[" + commandText + "]";

            if (schema != null)
            {
                // The schema gets the same bracketing. A schema containing dots, such as "a.b", is
                // wrapped whole as "[a.b]".
                if (!(schema.StartsWith("[") && schema.EndsWith("]")))
                    schema = "[" + schema + "]";

                commandText = schema + GalreToConfiguration.SchemaSeparator + commandText;
            }

            // Raised when the previous command has not been completed and the configuration asks
            // for nested-command tracking. IsBusy is reset before throwing so the instance is not
            // left stuck busy. The message names the pending command text and the new one.
            if (IsBusy && _context.Configuration.MustTrackNestedCommand)
            {
                IsBusy = false;
                throw new GalreToRuntimeException(Resources.SR.GetString("nestedCommand", BaseCommand.CommandText, commandText));
            }

            IDbCommand command = BaseCommand;
            // The command is reused, so clearing the parameters keeps values from the previous
            // call from reaching this one.
            command.Parameters.Clear();
            command.CommandType = CommandType.StoredProcedure;
            command.CommandText = commandText;

            // Marks a command as pending until CompleteCommand clears it.
            IsBusy = true;

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.PersistenceHook.AfterCreateStoredProcedureCommand(schema, package, intraPackageName, name);
            }
        }

        /// <summary>Initializes a new <see cref="IDbCommand"/> objects that will call a SQL command.</summary>
        /// <param name="text">The SQL command text.</param>
        public virtual void CreateTextCommand(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;

                // A true result from BeforeCreateTextCommand leaves the command setup to the hook.
                if (_context.Configuration.PersistenceHook.BeforeCreateTextCommand(text))
                    return;
            }

            // Same nested-command check as for stored procedures, with IsBusy reset before the
            // exception.
            if (IsBusy && _context.Configuration.MustTrackNestedCommand)
            {
                IsBusy = false;
                throw new GalreToRuntimeException(Resources.SR.GetString("nestedCommand", BaseCommand.CommandText, text));

            }

            IDbCommand command = BaseCommand;
            command.Parameters.Clear();
            command.CommandType = CommandType.Text;
            // The text is passed through as given; no bracketing or name parsing is applied.
            command.CommandText = text;

            IsBusy = true;

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.PersistenceHook.AfterCreateTextCommand(text);
            }
        }

        /// <summary>Serialize value to a string value.</summary>
        /// <param name="value">The value.</param>
        public virtual object SerializeParameterXml(object value)
        {
            // Turns a value into XML text. Null gives null and a string is returned unchanged
            // without checking it. An XmlNode gives its OuterXml. An XmlReader, TextReader or
            // Stream is loaded into a document and returned as OuterXml. Anything else goes
            // through XmlSerializer for its runtime type.
            if (value == null)
                return null;

            string stringValue = value as string;

            if (stringValue != null)
                return stringValue;

            XmlNode node = value as XmlNode;

            if (node != null)
                return node.OuterXml;

            XmlDocument document;

            XmlReader reader = value as XmlReader;

            if (reader != null)
            {
                document = new XmlDocument();
                // With the resolver set to null, loading the document does not fetch external DTDs
                // or entities.
                document.XmlResolver = null;
                document.Load(reader);

                return document.OuterXml;
            }

            TextReader textReader = value as TextReader;

            if (textReader != null)
            {
                document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(textReader);

                return document.OuterXml;
            }

            Stream stream = value as Stream;

            if (stream != null)
            {
                document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(stream);

                return document.OuterXml;
            }

            try
            {
                // Xml combined with StringType. SerializeStringTypeObject masks with ModeMask, so
                // only the Xml bits choose the serializer.
                return SerializeStringTypeObject(value, value.GetType(), PersistenceSerializationMode.Xml | PersistenceSerializationMode.StringType);
            }
            catch
            {
                // If XmlSerializer fails, for example on a type it cannot handle, the original
                // object is returned unchanged as the parameter value.
                return value;
            }
        }

        /// <summary>Add a Xml parameter to the current <see cref="GalreToPersistence.BaseCommand"/>.</summary>
        /// <param name="name">The parameter name.</param>
        /// <param name="value">The value.</param>
        public virtual IDbDataParameter AddParameterXml(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                // The intended DbType is stored as hook data before BeforeAddParameter so the hook
                // can read it. A non-null parameter from the hook is returned instead of building
                // one here.
                _context.Configuration.SetHookData("dbType", DbType.Xml);

                IDbDataParameter dataParameter2 = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);

                if (dataParameter2 != null)
                    return dataParameter2;
            }

            // Reading BaseCommand guarantees the command exists, which is why the field can be
            // used directly when the parameter is added below.
            IDbDataParameter dataParameter = BaseCommand.CreateParameter();
            dataParameter.ParameterName = name;
            dataParameter.DbType = DbType.Xml;
            dataParameter.Value = SerializeParameterXml(value);

            _baseCommand.Parameters.Add(dataParameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", DbType.Xml);
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, dataParameter);
            }

            return dataParameter;
        }

        /// <summary>Add an object parameter to the current <see cref="GalreToPersistence.BaseCommand"/>.</summary>
        /// <param name="name">The parameter name.</param>
        /// <param name="value">The value.</param>
        public virtual IDbDataParameter AddParameterObject(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                // The DbType derived from the value is published to the hook. It is computed again
                // below for the parameter itself.
                _context.Configuration.SetHookData("dbType", GetDbType(value));

                IDbDataParameter dataParameter2 = _context.Configuration.PersistenceHook.BeforeAddParameter(name, value);

                if (dataParameter2 != null)
                    return dataParameter2;
            }

            IDbDataParameter dataParameter = BaseCommand.CreateParameter();
            dataParameter.ParameterName = name;

            DbType dbType = GetDbType(value);

            // The value is converted to the derived DbType with ConvertUtilities.ChangeType before
            // it is assigned together with that type.
            SetDbTypeAndValue(dataParameter, dbType, ConvertUtilities.ChangeType(value, dbType));

            SqlParameter sqlParameter = dataParameter as SqlParameter;

            // Only SqlClient parameters typed as Variant with a non-null value are probed, to find
            // whether the provider can send the value as sql_variant.
            if (sqlParameter != null && sqlParameter.SqlDbType == SqlDbType.Variant && value != null)
            {
                // MetaType is internal to SqlClient, so it is found by name and its static
                // non-public GetMetaTypeFromValue is called through reflection.
                Type type = AssemblyUtilities.GetType("System.Data.SqlClient.MetaType, System.Data", true);

#pragma warning disable IDE0019 // Use pattern matching
                if (type != null)
                {
                    try
                    {
                        type.InvokeMember("GetMetaTypeFromValue", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.InvokeMethod, null, null, new object[] { dataParameter.Value });
                    }
                    catch (TargetInvocationException exception)
                    {
                        // Only an ArgumentException inside the call counts as a value that
                        // sql_variant does not support. Any other failure is rethrown.
                        if (!(exception.InnerException is ArgumentException))
                            throw;

                        // An unsupported value is rewritten into the parameter as bytes in Default
                        // serialization mode.
                        SerializeArrayOfBytesTypeParameterObject(dataParameter, value, null, PersistenceSerializationMode.Default);
                    }
                }
            }

            _baseCommand.Parameters.Add(dataParameter);

            if (_context.Configuration.PersistenceHook != null)
            {
                _context.Configuration.PersistenceHook.Persistence = this;
                _context.Configuration.SetHookData("dbType", GetDbType(value));
                _context.Configuration.PersistenceHook.AfterAddParameter(name, value, dataParameter);
            }

            return dataParameter;
        }

        /// <summary>Add an object parameter to the current <see cref="GalreToPersistence.BaseCommand"/>.</summary>
        /// <param name="name">The parameter name.</param>
        /// <param name="value">The value.</param>
        public virtual IDbDataParameter AddRawParameterObject(string name, object value)
        {
            // Same as AddParameterObject, including the hook calls and the sql_variant probe.
            return AddParameterObject(name, value);
        }

        #endregion
        #region String type

        /// <summary>Serialize a value to a string.</summary>
        /// <param name="value">The value to serialize.</param>
        /// <param name="type">Type of the value.</param>
        /// <param name="serializationMode">Serialization mode.</param>
        /// <returns>String expression of the value.</returns>
        public static string SerializeStringTypeObject(object value, Type type, PersistenceSerializationMode serializationMode)
        {
            // Null gives null in every mode. Only the ModeMask bits choose the format, so a mode
            // of Xml combined with StringType is handled as Xml.
            if (value == null)
                return null;

            string result;

            switch (serializationMode & PersistenceSerializationMode.ModeMask)
            {
                case PersistenceSerializationMode.Xml:
                    {
                        // Only the Xml branch needs the type, because XmlSerializer is built for a
                        // declared type. The other branches ignore it.
                        if (type == null)
                            throw new ArgumentNullException("type");

                        XmlSerializer serializer = new XmlSerializer(type);

                        using (StringWriter writer = new StringWriter())
                        {
                            serializer.Serialize(writer, value);

                            result = writer.ToString();
                        }
                    }
                    break;
                case PersistenceSerializationMode.Soap:
                    {
                        SoapFormatter serializer = new SoapFormatter();

                        using (MemoryStream stream = new MemoryStream())
                        {
                            serializer.Serialize(stream, value);

                            // The SOAP output is read back as UTF-8 text.
                            result = Encoding.UTF8.GetString(stream.ToArray());
                        }
                    }
                    break;
                case PersistenceSerializationMode.Binary:
                    {
                        BinaryFormatter serializer = new BinaryFormatter();

                        using (MemoryStream stream = new MemoryStream())
                        {
                            serializer.Serialize(stream, value);

                            // Binary output is not text, so it is Base64-encoded to fit in a
                            // string.
                            result = Convert.ToBase64String(stream.ToArray());
                        }
                    }
                    break;
                default:
                    // Any other mode, including Custom, throws NotSupportedException here. The
                    // parameter version below throws GalreToRuntimeInternalException instead.
                    throw new NotSupportedException();
            }

            return result;
        }

        /// <summary>Serialize an object to a string type parameter.</summary>
        /// <param name="parameter">Data parameter to serialize.</param>
        /// <param name="value">Value to serialize.</param>
        /// <param name="type">Type of the value.</param>
        /// <param name="serializationMode">Serialization mode.</param>
        public virtual void SerializeStringTypeParameterObject(IDbDataParameter parameter, object value, Type type, PersistenceSerializationMode serializationMode)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            // The type bits must be exactly StringType. The mode bits are checked later by the
            // switch.
            if ((serializationMode & PersistenceSerializationMode.TypeMask) != PersistenceSerializationMode.StringType)
                throw new ArgumentException(null, "serializationMode");

            // DbType is set to String before the null check, so a null value still gives a
            // string-typed parameter.
            parameter.DbType = DbType.String;

            if (value == null)
            {
                parameter.Value = null;
                return;
            }

            // Set only for non-null values. The finally block resets it even when serialization
            // throws.
            IsSerializing = true;

            try
            {
                // Same three formats as SerializeStringTypeObject: XML text, SOAP as UTF-8 text,
                // and Binary as Base64. The result is written into the parameter instead of being
                // returned.
                switch (serializationMode & PersistenceSerializationMode.ModeMask)
                {
                    case PersistenceSerializationMode.Xml:
                        {
                            if (type == null)
                                throw new ArgumentNullException("type");

                            XmlSerializer serializer = new XmlSerializer(type);

                            using (StringWriter writer = new StringWriter())
                            {
                                serializer.Serialize(writer, value);

                                parameter.Value = writer.ToString();
                            }
                        }
                        break;
                    case PersistenceSerializationMode.Soap:
                        {
                            SoapFormatter serializer = new SoapFormatter();

                            using (MemoryStream stream = new MemoryStream())
                            {
                                serializer.Serialize(stream, value);

                                parameter.Value = Encoding.UTF8.GetString(stream.ToArray());
                            }
                        }
                        break;
                    case PersistenceSerializationMode.Binary:
                        {
                            BinaryFormatter serializer = new BinaryFormatter();

                            using (MemoryStream stream = new MemoryStream())
                            {
                                serializer.Serialize(stream, value);

                                parameter.Value = Convert.ToBase64String(stream.ToArray());
                            }
                        }
                        break;
                    default:
                        throw new GalreToRuntimeInternalException();
                }
            }
            finally
            {
                IsSerializing = false;
            }
        }
        #endregion

        #region Custom type

        /// <summary>Serialize an object to a string type parameter.</summary>
        /// <param name="parameter">Data parameter to serialize.</param>
        /// <param name="value">Value to serialize.</param>
        /// <param name="type">Type of the value.</param>
        /// <param name="serializationMode">Serialization mode.</param>
        public virtual void SerializeCustomParameterObject(IDbDataParameter parameter, object value, Type type, PersistenceSerializationMode serializationMode)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            // Only Custom mode is accepted. The type bits then choose the parameter type.
            if ((serializationMode & PersistenceSerializationMode.ModeMask) != PersistenceSerializationMode.Custom)
                throw new ArgumentException(null, "serializationMode");

            // StringType gives DbType.String. Any other type bits give DbType.Binary, and the type
            // is set before the null check.
            switch ((serializationMode & PersistenceSerializationMode.TypeMask))
            {
                case PersistenceSerializationMode.StringType:
                    parameter.DbType = DbType.String;
                    break;
                default:
                    parameter.DbType = DbType.Binary;
                    break;
            }

            if (value == null)
            {
                parameter.Value = null;
                return;
            }

            IGalreToSerializable serializable = value as IGalreToSerializable;

            // A non-null value must implement IGalreToSerializable. It receives the full mode,
            // including the type bits.
            if (serializable == null)
                throw new GalreToRuntimeException(GalreTo.Runtime.Resources.SR.GetString("typeNodeCodeFluentSerializable", value.GetType().FullName));

            parameter.Value = serializable.Serialize(serializationMode);
        }

        #endregion

        #region Binary serialization

        /// <summary>Serialize a value to an array of bytes.</summary>
        /// <param name="value">The value to serialize.</param>
        /// <param name="type">Type of the value.</param>
        /// <param name="serializationMode">Serialization mode.</param>
        /// <returns>Serialized value.</returns>
        public static byte[] SerializeArrayOfBytesTypeObject(object value, Type type, PersistenceSerializationMode serializationMode)
        {
            if (value == null)
                return null;

            byte[] result;

            // A value that implements IBinarySerialize writes itself through a BinaryWriter,
            // whatever the mode. The mode and type are used only when it does not implement that
            // interface.
            if (value is IBinarySerialize)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        ((IBinarySerialize)value).Write(writer);
                    }
                    // Disposing the BinaryWriter also closes the MemoryStream. ToArray still works
                    // on a closed MemoryStream, so the written bytes are kept.
                    result = stream.ToArray();
                }
            }
            else
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // Unlike the string variant, each serializer writes straight into the stream.
                    // Xml produces encoded XML bytes and Binary produces raw formatter bytes with
                    // no Base64 step.
                    switch (serializationMode & PersistenceSerializationMode.ModeMask)
                    {
                        case PersistenceSerializationMode.Xml:
                            {
                                // As in the string variant, the type is required only for
                                // XmlSerializer.
                                if (type == null)
                                    throw new ArgumentNullException("type");

                                XmlSerializer serializer = new XmlSerializer(type);
                                serializer.Serialize(stream, value);
                            }
                            break;
                        case PersistenceSerializationMode.Soap:
                            {
                                SoapFormatter serializer = new SoapFormatter();
                                serializer.Serialize(stream, value);
                            }
                            break;
                        case PersistenceSerializationMode.Binary:
                            {
                                BinaryFormatter serializer = new BinaryFormatter();
                                serializer.Serialize(stream, value);
                            }
                            break;
                        default:
                            // Modes other than Xml, Soap and Binary are rejected with an internal
                            // runtime exception.
                            throw new GalreToRuntimeInternalException();
                    }

                    // Copies the stream's contents into the returned array while the stream is
                    // still in scope.
                    result = stream.ToArray();
                }
            }

            return result;
        }
        #endregion

        #endregion
    }
}
