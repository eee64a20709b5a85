/*
 * Provides a default persistence hook that subclasses extend by overriding only the events they
 * care about. Each Before method that returns a value returns false, null or -1, and every other
 * hook method has an empty body. The class also holds a case-insensitive dictionary of per-context
 * values, which is emptied whenever Persistence is assigned. Typed values are read from that
 * dictionary through ConvertUtilities, and from the configuration element through XmlUtilities,
 * with ConfigurationPrefix added in front of the attribute name.
 */
using System.Data;
using GalreTo.Runtime.Utilities;
using System;
using System.Collections.Generic;

namespace GalreTo.Runtime
{
    /// <summary>
    /// Base Persistence Hook class.
    /// </summary>
    public class BasePersistenceHook : IGalreToPersistenceHook
    {
        private GalreToPersistence _persistence;

        /// <summary>
        /// The constructor is protected, so only subclasses can create a hook. Keys ignore case, so
        /// "Timeout" and "timeout" are the same entry.
        /// </summary>
        protected BasePersistenceHook()
        {
            ContextData = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        public virtual string BinaryLargeObjectTypeName
        {
            get;
            set;
        }

        public virtual GalreToConfiguration Configuration { get; set; }

        public virtual GalreToPersistence Persistence
        {
            get { return _persistence; }
            // Assigning a persistence empties the context data, so values stored for an earlier
            // persistence do not carry over. The null check is needed because subclasses can set
            // ContextData to null through its protected setter.
            set
            {
                _persistence = value;

                if (ContextData != null)
                {
                    ContextData.Clear();
                }
            }
        }

        /// <summary>
        /// Gets data relative to the current persistence context.
        /// </summary>
        /// <value>The context data.</value>
        public virtual IDictionary<string, object> ContextData
        {
            get;
            protected set;
        }

        /// <summary>
        /// GetAttribute puts this prefix in front of every attribute name. It stays null unless a
        /// subclass sets it, and concatenating null with the name gives just the name.
        /// </summary>
        public virtual string ConfigurationPrefix
        {
            get;
            protected set;
        }

        /// <summary>
        /// Returns defaultValue when there is no dictionary or no entry under name. Otherwise the
        /// stored object goes through ConvertUtilities.ChangeType, with defaultValue passed along
        /// to that conversion.
        /// </summary>
        public T GetContextData<T>(string name, T defaultValue)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (ContextData == null)
            {
                return defaultValue;
            }

            object value;

            if (ContextData.TryGetValue(name, out value))
            {
                return ConvertUtilities.ChangeType<T>(value, defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// Reads the same dictionary as GetContextData but reports whether the key exists. It calls
        /// the conversion overload that takes no default value.
        /// </summary>
        public bool TryGetContextData<T>(string name, out T value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The out parameter is assigned first so that it holds default(T) on both paths that
            // return false.
            value = default(T);

            if (ContextData == null)
            {
                return false;
            }

            object o;

            if (ContextData.TryGetValue(name, out o))
            {
                value = ConvertUtilities.ChangeType<T>(o);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads a typed attribute from the configuration element. With ConfigurationPrefix "sql."
        /// and name "timeout", for example, the attribute looked up is "sql.timeout". When
        /// Configuration is null, defaultValue is returned without reading XML.
        /// </summary>
        public virtual T GetAttribute<T>(string name, T defaultValue)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (Configuration == null)
            {
                return defaultValue;
            }

            return XmlUtilities.GetAttribute<T>(Configuration.Element, ConfigurationPrefix + name, defaultValue);
        }

        public virtual void HandleExecuteReaderException(Exception exception)
        {
        }

        public virtual bool BeforeOpenConnection(IDbConnection connection)
        {
            return false;
        }

        public virtual void AfterOpenConnection(IDbConnection connection)
        {
        }

        public virtual bool BeforeSetConnection(string typeName, IDbConnection currentConnection)
        {
            return false;
        }

        public virtual void AfterSetConnection(IDbConnection connection)
        {
        }

        public virtual void BeforeDispose(bool threadOwned, bool throwOnError)
        {
        }

        public virtual void AfterDispose(bool threadOwned, bool throwOnError)
        {
        }

        public virtual void BeforeClone(GalreToPersistence persistence)
        {
        }

        public virtual void AfterClone(GalreToPersistence persistence)
        {
        }

        public virtual void BeforeCloseReader(IDataReader reader)
        {
        }

        public virtual void AfterCloseReader()
        {
        }

        public virtual bool BeforeClearPools(IDbConnection connection)
        {
            return false;
        }

        public virtual void AfterClearPools(IDbConnection connection)
        {
        }

        /// <summary>
        /// The default supplies no transaction of its own.
        /// </summary>
        public virtual IDbTransaction BeforeBeginTransaction(IsolationLevel isolationLevel)
        {
            return null;
        }

        public virtual void AfterBeginTransaction(IDbTransaction transaction)
        {
        }

        public virtual bool BeforeCommitTransaction(IDbTransaction transaction)
        {
            return false;
        }

        public virtual void AfterCommitTransaction()
        {
        }

        public virtual bool BeforeRollbackTransaction(IDbTransaction transaction)
        {
            return false;
        }

        public virtual void AfterRollbackTransaction()
        {
        }

        /// <summary>
        /// Unlike the other Before methods, this one returns an int, and the default is -1.
        /// </summary>
        public virtual int BeforeExecuteNonQuery(bool firstTry)
        {
            return -1;
        }

        public virtual void AfterExecuteNonQuery(int rows, bool firstTry)
        {
        }

        public virtual IDataReader BeforeExecuteReader(CommandBehavior behavior, bool firstTry)
        {
            return null;
        }

        public virtual void AfterExecuteReader(CommandBehavior behavior, bool firstTry, IDataReader reader)
        {
        }

        public virtual IDbDataParameter BeforeAddParameter(string name, object value)
        {
            return null;
        }

        public virtual void AfterAddParameter(string name, object value, IDbDataParameter parameter)
        {
        }

        /// <summary>
        /// The out value is set to null because C# requires every out parameter to be assigned
        /// before the method returns.
        /// </summary>
        public virtual bool BeforeGetReaderValue(IDataReader reader, string name, object defaultValue, out object value)
        {
            value = null;
            return false;
        }

        public virtual void AfterGetReaderValue(IDataReader reader, string name, object defaultValue, object value)
        {
        }

        /// <summary>
        /// Same default as BeforeGetReaderValue. The extra type and serialization mode arguments
        /// are available to overrides.
        /// </summary>
        public virtual bool BeforeGetReaderValueObject(IDataReader reader, string name, object defaultValue, Type type, PersistenceSerializationMode serializationMode, out object value)
        {
            value = null;
            return false;
        }

        public virtual void AfterGetReaderValueObject(IDataReader reader, string name, object defaultValue, Type type, PersistenceSerializationMode serializationMode, object value)
        {
        }

        public virtual bool BeforeCreateTextCommand(string name)
        {
            return false;
        }

        public virtual void AfterCreateTextCommand(string name)
        {
        }

        /// <summary>
        /// The default returns false for every schema, package and name combination.
        /// </summary>
        public virtual bool BeforeCreateStoredProcedureCommand(string schema, string package, string intraPackageName, string name)
        {
            return false;
        }

        public virtual void AfterCreateStoredProcedureCommand(string schema, string package, string intraPackageName, string name)
        {
        }

        /// <summary>
        /// These last two hooks take no arguments, so an override can only use state it holds
        /// itself, such as ContextData or Persistence.
        /// </summary>
        public virtual void BeforeCompleteCommand()
        {
        }

        public virtual void AfterCompleteCommand()
        {
        }
    }
}
