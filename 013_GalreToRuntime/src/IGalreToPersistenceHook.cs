/*
 * Declares the contract for a database provider hook: settable links to a configuration and a
 * persistence object, a context-data dictionary with typed lookups, and a Before and After member
 * pair for each connection, transaction, command, parameter, reader, dispose and clone step. Most
 * Before members return a bool or a provider object, while every After partner returns void and
 * several of them receive the outcome, such as affected rows, the created reader or parameter, or
 * the value read.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace GalreTo.Runtime
{
    /// <summary>
    /// Defines the hooks a database provider uses to take part in persistence calls; see <see cref="BasePersistenceHook"/>.
    /// </summary>
    public interface IGalreToPersistenceHook
    {
        string BinaryLargeObjectTypeName { get; set; }

        GalreToConfiguration Configuration { get; set; }

        GalreToPersistence Persistence { get; set; }

        IDictionary<string, object> ContextData { get; }

        string ConfigurationPrefix { get; }

        T GetContextData<T>(string name, T defaultValue);

        /// <summary>
        /// Follows the Try pattern, so a missing entry can be told apart from a stored value equal
        /// to a default.
        /// </summary>
        bool TryGetContextData<T>(string name, out T value);

        T GetAttribute<T>(string name, T defaultValue);

        void HandleExecuteReaderException(Exception exception);

        bool BeforeOpenConnection(IDbConnection connection);

        void AfterOpenConnection(IDbConnection connection);

        /// <summary>
        /// Receives a type name and the connection currently held, while its After partner receives
        /// only the resulting connection.
        /// </summary>
        bool BeforeSetConnection(string typeName, IDbConnection currentConnection);

        void AfterSetConnection(IDbConnection connection);

        /// <summary>
        /// Both dispose hooks receive the same thread-ownership and throw-on-error flags.
        /// </summary>
        void BeforeDispose(bool threadOwned, bool throwOnError);

        void AfterDispose(bool threadOwned, bool throwOnError);

        void BeforeClone(GalreToPersistence persistence);

        void AfterClone(GalreToPersistence persistence);

        void BeforeCloseReader(IDataReader reader);

        /// <summary>
        /// Takes no reader, unlike its Before partner.
        /// </summary>
        void AfterCloseReader();

        bool BeforeClearPools(IDbConnection connection);

        void AfterClearPools(IDbConnection connection);

        /// <summary>
        /// Returns the transaction object itself rather than a bool.
        /// </summary>
        IDbTransaction BeforeBeginTransaction(IsolationLevel isolationLevel);

        void AfterBeginTransaction(IDbTransaction transaction);

        bool BeforeCommitTransaction(IDbTransaction transaction);

        void AfterCommitTransaction();

        bool BeforeRollbackTransaction(IDbTransaction transaction);

        void AfterRollbackTransaction();

        /// <summary>
        /// The firstTry flag is passed to both the Before and After members of the non-query and
        /// reader executions.
        /// </summary>
        int BeforeExecuteNonQuery(bool firstTry);

        void AfterExecuteNonQuery(int rows, bool firstTry);

        IDataReader BeforeExecuteReader(CommandBehavior behavior, bool firstTry);

        void AfterExecuteReader(CommandBehavior behavior, bool firstTry, IDataReader reader);

        IDbDataParameter BeforeAddParameter(string name, object value);

        void AfterAddParameter(string name, object value, IDbDataParameter parameter);

        /// <summary>
        /// Pairs a bool result with an out value.
        /// </summary>
        bool BeforeGetReaderValue(IDataReader reader, string name, object defaultValue, out object value);

        void AfterGetReaderValue(IDataReader reader, string name, object defaultValue, object value);

        /// <summary>
        /// Adds the target type and a serialization mode to the plain reader-value hook.
        /// </summary>
        bool BeforeGetReaderValueObject(IDataReader reader, string name, object defaultValue, Type type, PersistenceSerializationMode serializationMode, out object value);

        void AfterGetReaderValueObject(IDataReader reader, string name, object defaultValue, Type type, PersistenceSerializationMode serializationMode, object value);

        bool BeforeCreateTextCommand(string name);

        void AfterCreateTextCommand(string name);

        /// <summary>
        /// The stored procedure is named by schema, package, intra-package name and name.
        /// </summary>
        bool BeforeCreateStoredProcedureCommand(string schema, string package, string intraPackageName, string name);

        void AfterCreateStoredProcedureCommand(string schema, string package, string intraPackageName, string name);

        void BeforeCompleteCommand();

        void AfterCompleteCommand();
    }

    /// <summary>
    /// Defines a persistence hook that also names the binary services entity configuration type.
    /// </summary>
    public interface IGalreToPersistenceHook2 : IGalreToPersistenceHook
    {
        /// <summary>Gets the assembly-qualified name of the binary services entity configuration type.</summary>
        string BinaryServicesEntityConfigurationTypeName { get; }
    }
}
