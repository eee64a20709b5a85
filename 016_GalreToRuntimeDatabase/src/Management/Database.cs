/*
 * Models one database as an abstract schema source and command runner, with subclasses supplying
 * the provider-specific connection and object construction. The static Get factory maps a type
 * alias or type name to a concrete subclass, and the constructor parses the connection string once
 * into a dictionary that the typed lookup helpers read. Tables, Views, Procedures and Enumerations
 * are loaded on first access from provider schema collections, passed through
 * NewTable/NewView/NewProcedure and the MustInclude filters, and then cached. Each execute helper
 * opens its own connection from NewConnection, and script runs split input with StatementReader
 * and raise StatementRunning and StatementRan around each statement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using GalreTo.Runtime.Database.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management
{
    /// <summary>
    /// Abstract base that keeps the parsed connection string and the lazily filled object
    /// collections, and routes every command through a connection obtained from NewConnection.
    /// </summary>
    [DebuggerDisplay("Name={Name}")]
    public abstract class Database : DataObject
    {
        /// <summary>
        /// Builds the reverse index from each table to the keys of other tables that point at it.
        /// Reading Tables here can trigger the first GetTables load. A second call without refresh
        /// returns at once, so tables added later are not indexed until refresh is true.
        /// </summary>
        internal void ResolveReferencingKeys(bool refresh)
        {
            if (_referencingKeysResolved && !refresh)
                return;

            // Add below only appends, so on refresh each list is emptied first; otherwise every
            // referencing key would be listed twice.
            if (refresh)
            {
                foreach (Table table in Tables)
                    table._referencingKeys.Clear();
            }

            foreach (Table tableWithReferencingKeys in Tables)
            {
                foreach (Key referencingKey in tableWithReferencingKeys.Keys)
                {
                    // Keys whose ReferencedTable is null point at no table and are not registered
                    // anywhere.
                    if (referencingKey.ReferencedTable != null)
                        referencingKey.ReferencedTable._referencingKeys.Add(referencingKey);
                }
            }

            // Set only after the full walk, so an exception partway through leaves the flag false
            // and the next call walks again.
            _referencingKeysResolved = true;
        }

        /// <summary>
        /// The base implementation returns an empty array; a subclass that can enumerate other
        /// databases on the same server overrides it.
        /// </summary>
        public virtual string[] AllDatabasesNames
        {
            [DebuggerStepThrough]
            get { return new string[0]; }
        }

        /// <summary>
        /// Cache filled by the Tables getter on first read; GetTables runs at most once while this
        /// field is non-null.
        /// </summary>
        private NamedCollection<Table> _tables;
        private NamedCollection<View> _views;
        private NamedCollection<Procedure> _procedures;
        private NamedCollection<Enumeration> _enumerations;
        /// <summary>
        /// Cache for ConnectionTypeName, either computed from a throwaway connection or preset by a
        /// subclass through the protected setter.
        /// </summary>
        private string _connectionTypeName;
        /// <summary>
        /// True once ResolveReferencingKeys has completed a walk; only a refresh call walks the
        /// tables again.
        /// </summary>
        private bool _referencingKeysResolved;
        /// <summary>
        /// Parsed once from the connection string passed to the constructor; later changes to
        /// ConnectionString are not reflected here.
        /// </summary>
        private readonly IDictionary<string, string> _parsedConnectionString;

        /// <summary>
        /// The first read calls GetTables and stores the result; every later read returns that same
        /// collection.
        /// </summary>
        public virtual NamedCollection<Table> Tables
        {
            get { return _tables ?? (_tables = GetTables()); }
        }

        public virtual NamedCollection<View> Views
        {
            get { return _views ?? (_views = GetViews()); }
        }

        public virtual NamedCollection<Procedure> Procedures
        {
            get { return _procedures ?? (_procedures = GetProcedures()); }
        }

        /// <summary>
        /// Subclasses build a table from one row of the "Tables" schema collection; GetNewTable
        /// calls it with a null row to get an empty table.
        /// </summary>
        protected abstract Table NewTable(DataRow row);
        
        /// <summary>
        /// Passes null as the parent, so a database is the root of the object tree, then parses the
        /// connection string for the typed lookup helpers.
        /// </summary>
        protected Database(string connectionString) :
            base(null)
        {
            ConnectionString = connectionString;
            _parsedConnectionString = ParseConnectionString(ConnectionString);
            // Default row limit; nothing in this class reads MaxRows.
            MaxRows = 1000;
        }

        [Browsable(false)]
        public override DataObject Parent
        {
            get { return base.Parent; }
        }

        /// <summary>
        /// Wraps the parts in square brackets: schema "dbo" and name "Orders" give
        /// "[dbo].[Orders]", and a null schema gives "[Orders]". Only null drops the schema part,
        /// so an empty schema gives "[].[Orders]".
        /// </summary>
        public virtual string GetTableFullName(string schema, string name)
        {
            if (schema == null)
                return "[" + name + "]";

            return "[" + schema + "].[" + name + "]";
        }

        /// <summary>
        /// Views share the table naming format unless a subclass overrides this.
        /// </summary>
        public virtual string GetViewFullName(string schema, string name)
        {
            return GetTableFullName(schema, name);
        }

        /// <summary>
        /// Procedures share the table naming format unless a subclass overrides this.
        /// </summary>
        public virtual string GetProcedureFullName(string schema, string name)
        {
            return GetTableFullName(schema, name);
        }

        protected virtual void OnStatementRunning(object sender, StatementEventArgs e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot cause a null reference.
            EventHandler<StatementEventArgs> statementRunning = StatementRunning;

            if (statementRunning != null)
                statementRunning(sender, e);
        }

        /// <summary>
        /// Raised by RunStatement before each script statement executes.
        /// </summary>
        public event EventHandler<StatementEventArgs> StatementRunning;

        protected virtual void OnStatementRan(object sender, StatementEventArgs e)
        {
            // Same local-copy pattern as OnStatementRunning.
            EventHandler<StatementEventArgs> statementRan = StatementRan;

            if (statementRan != null)
                statementRan(sender, e);
        }

        /// <summary>
        /// Raised by RunStatement only after a statement executed without an exception.
        /// </summary>
        public event EventHandler<StatementEventArgs> StatementRan;


        #region Get Database

        /// <summary>
        /// Factory. Aliases are compared case-insensitively: "access"/"jet", "sqlserver"/"sql",
        /// "oracle"/"ora", "oledb"/"ole" and "ea"/"enterprise architect"/"enterprisearchitect"
        /// construct built-in subclasses directly. Any other string is treated as a type name and
        /// resolved by reflection.
        /// </summary>
        public static Database Get(string typeName, string connectionString)
        {
            if (typeName == null)
                throw new ArgumentNullException("typeName");

            if (connectionString == null)
                throw new ArgumentNullException("connectionString");

            // first, it is a well known type
            Type type;

            if (String.Compare(typeName, "access", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(typeName, "jet", StringComparison.OrdinalIgnoreCase) == 0)
                return new Access.Database(connectionString);

            if (String.Compare(typeName, "sqlserver", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(typeName, "sql", StringComparison.OrdinalIgnoreCase) == 0)
                return new SqlServer.Database(connectionString);

            if (String.Compare(typeName, "oracle", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(typeName, "ora", StringComparison.OrdinalIgnoreCase) == 0)
                return new Oracle.Database(connectionString);

            if (String.Compare(typeName, "oledb", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(typeName, "ole", StringComparison.OrdinalIgnoreCase) == 0)
                return new OleDb.Database(connectionString);

            if (String.Compare(typeName, "ea", StringComparison.OrdinalIgnoreCase) == 0 ||
                String.Compare(typeName, "enterprise architect", StringComparison.OrdinalIgnoreCase) == 0
                || String.Compare(typeName, "enterprisearchitect", StringComparison.OrdinalIgnoreCase) == 0)
                return new EnterpriseArchitect.Database(connectionString);
            
            // These aliases are rewritten to assembly-qualified names so their assemblies are
            // loaded only when requested. For example, "SQLite" matches "sqlite", and its
            // rewritten name goes to the reflection path below.
            if (String.Compare(typeName, "sqlserverce", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(typeName, "sqlce", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(typeName, "ce", StringComparison.OrdinalIgnoreCase) == 0)
                typeName = "GalreTo.Runtime.SqlServerCe.Management.Database, GalreTo.Runtime.SqlServerCe";
            else if (String.Compare(typeName, "mysql", StringComparison.OrdinalIgnoreCase) == 0)
                typeName = "GalreTo.Runtime.MySQL.Management.Database, GalreTo.Runtime.MySQL";
            else if (String.Compare(typeName, "postgresql", StringComparison.OrdinalIgnoreCase) == 0)
                typeName = "GalreTo.Runtime.PostgreSQL.Management.Database, GalreTo.Runtime.PostgreSQL";
            else if (String.Compare(typeName, "sqlite", StringComparison.OrdinalIgnoreCase) == 0)
                typeName = "GalreTo.Runtime.SQLite.Management.Database, GalreTo.Runtime.SQLite";

            // The resolved type is created through a constructor that takes the connection string
            // as its single argument. A type that does not derive from Database fails at the cast.
            type = AssemblyUtilities.GetType(typeName);
            return (Database)Activator.CreateInstance(type, connectionString);
        }

        #endregion

        #region Overridable

        /// <summary>
        /// Called once per operation by every execute, schema and script helper below; each caller
        /// opens the returned connection and owns its disposal.
        /// </summary>
        public abstract IDbConnection NewConnection();

        /// <summary>
        /// Lazily computed by creating a connection and disposing it immediately, only to read its
        /// runtime type's assembly-qualified name. A subclass can preset the value through the
        /// setter so no connection is created.
        /// </summary>
        public virtual string ConnectionTypeName
        {
            get
            {
                if (_connectionTypeName == null)
                {
                    using (IDbConnection dbConnection = NewConnection())
                        _connectionTypeName = dbConnection.GetType().AssemblyQualifiedName;
                }

                return _connectionTypeName;
            }
            protected set
            {
                _connectionTypeName = value;
            }
        }

        /// <summary>
        /// The base class always reports true; subclasses that probe the server override this and
        /// can record the failure in LastError.
        /// </summary>
        public virtual bool IsConnected
        {
            [DebuggerStepThrough]
            get { return true; }
        }

        /// <summary>
        /// If the IsConnected property returns false because of an error while connecting, the original error is recorded here.
        /// </summary>
        [Browsable(false)]
        public virtual Exception LastError
        {
            get;
            protected set;
        }

        /// <summary>
        /// Product details stay null unless a subclass sets them.
        /// </summary>
        public virtual string ProductName
        {
            get;
            protected set;
        }

        public virtual string ProductInformation
        {
            get;
            protected set;
        }

        public virtual string ProductVersion
        {
            get;
            protected set;
        }

        /// <summary>
        /// Provider-specific creation of the database itself.
        /// </summary>
        public abstract void Create();

        /// <summary>
        /// Provider-specific removal of the database itself.
        /// </summary>
        public abstract void Remove();

        /// <summary>
        /// Provider-specific existence check; the OleDb subclass throws NotSupportedException here.
        /// </summary>
        public abstract bool Exists
        {
            get;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set to 1000 by the constructor.
        /// </summary>
        public int MaxRows
        {
            get;
            set; 
        }

        public string ConnectionString
        {
            [DebuggerStepThrough]
            get;
            protected set;
        }

        /// <summary>
        /// A value of zero or less leaves the provider's default timeout in place, because every
        /// command helper applies it only when it is above zero.
        /// </summary>
        public int CommandTimeout
        {
            get;
            set; 
        }

        /// <summary>
        /// Returns defaultValue when the name is absent. When the name is present, its string is
        /// passed to ConvertUtilities.ChangeType together with defaultValue. Whether the name match
        /// ignores case depends on the dictionary built by ParseConnectionString.
        /// </summary>
        protected static T GetConnectionStringValue<T>(IDictionary<string, string> parsedConnectionString, string name, T defaultValue)
        {
            if (parsedConnectionString == null)
                throw new ArgumentNullException("parsedConnectionString");

            if (name == null)
                throw new ArgumentNullException("name");

            string value;

            if (!parsedConnectionString.TryGetValue(name, out value))
                return defaultValue;

            return ConvertUtilities.ChangeType(value, defaultValue);
        }

        /// <summary>
        /// Tries the names in the given order, and the first one present wins. With names "Data
        /// Source" and "Server" and both keys set, the "Data Source" value is used. A null or empty
        /// name list returns defaultValue without a lookup.
        /// </summary>
        protected T GetConnectionStringValueOfAny<T>(T defaultValue, params string[] names)
        {
            if (names == null || names.Length == 0)
                return defaultValue;

            string value;

            foreach (string name in names)
            {
                if (_parsedConnectionString.TryGetValue(name, out value))
                    return ConvertUtilities.ChangeType(value, defaultValue);
            }

            return defaultValue;
        }

        /// <summary>
        /// Instance shortcut that reads from the dictionary parsed in the constructor.
        /// </summary>
        protected T GetConnectionStringValue<T>(string name, T defaultValue)
        {
            return GetConnectionStringValue(_parsedConnectionString, name, defaultValue);
        }

        /// <summary>
        /// Uses default(T) as the fallback, so a missing int key yields 0 and a missing string key
        /// yields null.
        /// </summary>
        protected T GetConnectionStringValue<T>(string name)
        {
            return GetConnectionStringValue(_parsedConnectionString, name, default(T));
        }

        protected static T GetConnectionStringValue<T>(IDictionary<string, string> parsedConnectionString, string name)
        {
            return GetConnectionStringValue(parsedConnectionString, name, default(T));
        }

        /// <summary>
        /// Exposes the constructor-time parse, which is unchanged by later ConnectionString
        /// assignments in subclasses.
        /// </summary>
        protected IDictionary<string, string> ParsedConnectionString
        {
            [DebuggerStepThrough]
            get { return _parsedConnectionString; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Connects to the database and then ClearPool using a generic way.
        /// </summary>
        public virtual void ClearPools()
        {
            // A connection is created here but not opened, handed to
            // GalreToPersistence.ClearPools, and then disposed.
            using (IDbConnection cnn = NewConnection())
                GalreToPersistence.ClearPools(cnn);
        }
        #endregion

        #region Static
        /// <summary>
        /// Joins entries as key=value pairs separated by ';', in the dictionary's enumeration
        /// order. Keys and values are appended exactly as stored. For example, {Server: s1,
        /// Database: d1} gives "Server=s1;Database=d1". A null dictionary returns null, and an
        /// empty one returns "".
        /// </summary>
        public static string BuildConnectionString(IDictionary<string, string> dictionary)
        {
            if (dictionary == null)
                return null;

            StringBuilder sb = new StringBuilder();

            foreach(KeyValuePair<string, string> pair in dictionary)
            {
                if (sb.Length > 0)
                    sb.Append(';');

                sb.Append(pair.Key);
                sb.Append('=');
                sb.Append(pair.Value);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Determines if 2 strings represent 2 identical schema objects, case insensitive. Empty and whitespace schema names are considered as <c>null</c>.
        /// </summary>
        /// <param name="schema1">The first schema.
        /// </param>
        /// <param name="schema2">The second schema.
        /// </param>
        /// <returns><c>true</c> if the schemas are equals; otherwise <c>false</c>.
        /// </returns>
        public bool IsSameSchema(string schema1, string schema2)
        {
            // Uses an ordinal, case-insensitive comparison.
            return IsSameSchema(schema1, schema2, StringComparison.OrdinalIgnoreCase);
        }

        public virtual bool IsSameSchema(string schema1, string schema2, StringComparison comparisonType)
        {
            // null or empty or with white space schema names are considered as equal and are using the default schema

            schema1 = ConvertUtilities.Nullify(schema1, true);
            // Once both names are nullified, the cases are: both null gives true; only one null
            // gives false; otherwise the comparison decides. For example, " " and null are the
            // same schema, but "dbo" and "" are not.
            schema2 = ConvertUtilities.Nullify(schema2, true);

            if (schema1 == null)
                return schema2 == null;

            if (schema2 == null)
                return false;

            return String.Compare(schema1, schema2, comparisonType) == 0;
        }

        /// <summary>
        /// Parsing is delegated to NameValueCollectionCollection, and its entries are copied into a
        /// new dictionary. The constructor calls this once per instance.
        /// </summary>
        public static IDictionary<string, string> ParseConnectionString(string connectionString)
        {
            return new NameValueCollectionCollection(connectionString).ToDictionary<string>();
        }
        #endregion

        #region Collection getters

        /// <summary>
        /// Uses an ordinal, case-insensitive comparison.
        /// </summary>
        public Table GetTable(string schema, string name)
        {
            return GetTable(schema, name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Linear scan over Tables, which loads the collection on first use, and returns the first
        /// match or null. A null schema matches only tables whose schema is null or blank.
        /// </summary>
        public virtual Table GetTable(string schema, string name, StringComparison comparisonType)
        {
            foreach (Table table in Tables)
            {
                if (IsSameSchema(schema, table.Schema, comparisonType) && String.Compare(name, table.Name, comparisonType) == 0)
                    return table;
            }

            return null;
        }

        public View GetView(string schema, string name)
        {
            return GetView(schema, name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same first-match linear scan as GetTable, over the Views collection.
        /// </summary>
        public virtual View GetView(string schema, string name, StringComparison comparisonType)
        {
            foreach (View view in Views)
            {
                if (IsSameSchema(schema, view.Schema, comparisonType) && String.Compare(name, view.Name, comparisonType) == 0)
                    return view;
            }

            return null;
        }

        public Procedure GetProcedure(string schema, string name, ProcedureType type)
        {
            return GetProcedure(schema, name, type, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// ProcedureType.None acts as a wildcard; any other value must equal the procedure's type
        /// before schema and name are compared.
        /// </summary>
        public virtual Procedure GetProcedure(string schema, string name, ProcedureType type, StringComparison comparisonType)
        {
            foreach (Procedure procedure in Procedures)
            {
                if ((type == ProcedureType.None || procedure.ProcedureType == type) && (IsSameSchema(schema, procedure.Schema, comparisonType) && String.Compare(name, procedure.Name, comparisonType) == 0))
                    return procedure;
            }

            return null;
        }

        /// <summary>
        /// Builds a detached table from a null schema row. The table is not added to Tables, and
        /// its type is forced to TableType.Table.
        /// </summary>
        public virtual Table GetNewTable(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Table table = NewTable(null);
            table.Name = name;
            table.TableType = TableType.Table;

            return table;
        }

        /// <summary>
        /// Relies on NewView returning a view for a null row. The base NewView returns null, so a
        /// subclass has to override NewView before this can succeed.
        /// </summary>
        public virtual View GetNewView(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            View view = NewView(null);
            view.Name = name;
            return view;
        }

        /// <summary>
        /// Calls the GetSchema overload with a null restriction array, which returns every row of
        /// the provider's "Tables" collection.
        /// </summary>
        protected virtual NamedCollection<Table> GetTables()
        {
            NamedCollection<Table> tables = new NamedCollection<Table>(this);
            DataTable schemaTables = GetSchema("Tables", null);

            foreach (DataRow row in schemaTables.Rows)
            {
                Table table = NewTable(row);

                // Rows whose table type is not Table are dropped, so provider rows of other kinds
                // never appear. When two rows produce the same key, only the first is kept. Unlike
                // views and procedures, tables keep the provider's row order and are not sorted.
                if (table.TableType == TableType.Table && MustInclude(table) && !tables.Contains(((IKeyable)table).Key))
                    tables.Add(table);
            }

            return tables;
        }

        /// <summary>
        /// The base implementation yields no views, so the base Views collection stays empty until
        /// a subclass overrides this.
        /// </summary>
        protected virtual View NewView(DataRow row)
        {
            return null;
        }

        protected virtual NamedCollection<View> GetViews()
        {
            NamedCollection<View> views = new NamedCollection<View>(this);
            DataTable schemaViews = GetSchema("Views", null);
            View view;

            foreach (DataRow row in schemaViews.Rows)
            {
                view = NewView(row);

                // A null from NewView skips the row, which lets a subclass ignore schema rows it
                // cannot map.
                if (view != null && MustInclude(view) && !views.Contains(((IKeyable)view).Key))
                    views.Add(view);
            }

            // Sorted after filtering, so the order depends on NamedCollection's sort, not on the
            // provider's row order.
            views.Sort();

            return views;
        }

        /// <summary>
        /// The base implementation yields no procedures.
        /// </summary>
        protected virtual Procedure NewProcedure(DataRow row)
        {
            return null;
        }

        protected virtual NamedCollection<Procedure> GetProcedures()
        {
            NamedCollection<Procedure> procedures = new NamedCollection<Procedure>(this);
            DataTable schemaProcedures = GetSchema("Procedures", null);
            Procedure procedure;

            foreach (DataRow row in schemaProcedures.Rows)
            {
                procedure = NewProcedure(row);

                // Same null, filter and duplicate-key rules as GetViews.
                if (procedure != null && MustInclude(procedure) && !procedures.Contains(((IKeyable)procedure).Key))
                    procedures.Add(procedure);
            }

            procedures.Sort();

            return procedures;
        }
        #endregion

        #region Key

        /// <summary>
        /// The connection string identifies the database, so two instances built from the same
        /// string share a key.
        /// </summary>
        protected override string GetKey()
        {
            return ConnectionString;
        }

        #endregion

        #region Must
        /// <summary>
        /// Hook that lets subclasses exclude objects, such as system objects; the base
        /// implementation keeps everything.
        /// </summary>
        protected virtual bool MustInclude(Table table)
        {
            return true;
        }

        protected virtual bool MustInclude(View view)
        {
            return true;
        }

        protected virtual bool MustInclude(Procedure procedure)
        {
            return true;
        }

        protected virtual bool MustInclude(Enumeration enumeration)
        {
            return true;
        }
        #endregion

        #region Execute and GetSchema

        /// <summary>
        /// The base implementation has no enumerations; a subclass overrides this to supply them.
        /// </summary>
        protected virtual NamedCollection<Enumeration> GetEnumerations()
        {
            return new NamedCollection<Enumeration>(this);
        }

        /// <summary>
        /// Cached on first read, like Tables.
        /// </summary>
        public virtual NamedCollection<Enumeration> Enumerations
        {
            get { return _enumerations ?? (_enumerations = GetEnumerations()); }
        }

        public int ExecuteNonQuery(string commandText, params IDbDataParameter[] parameters)
        {
            return ExecuteNonQuery(CommandType.Text, commandText, parameters);
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public virtual int ExecuteNonQuery(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            if (commandText == null)
                throw new ArgumentNullException("commandText");

            using (IDbConnection connection = NewConnection())
            {
                connection.Open();

                using (IDbCommand command = connection.CreateCommand())
                {
                    if (CommandTimeout > 0)
                        command.CommandTimeout = CommandTimeout;

                    command.CommandText = commandText;
                    command.CommandType = commandType;

                    // A null parameter array is allowed and adds nothing; the parameter objects
                    // themselves are attached to this command as given.
                    if (parameters != null)
                    {
                        foreach (IDbDataParameter parameter in parameters)
                            command.Parameters.Add(parameter);
                    }

                    return command.ExecuteNonQuery();
                }
            }
        }

        public IDataReader ExecuteReader(string commandText, params IDbDataParameter[] parameters)
        {
            return ExecuteReader(CommandType.Text, commandText, parameters);
        }

        public DataTable GetSchema()
        {
            return GetSchema((string)null);
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public virtual DataTable GetSchema(string collectionName)
        {
            // Requires NewConnection to return a DbConnection, otherwise it throws
            // NotSupportedException. A null or empty collection name returns the provider's list
            // of metadata collections.
            using(DbConnection connection = NewConnection() as DbConnection)
            {
                if (connection == null)
                    throw new NotSupportedException();

                connection.Open();

                if (String.IsNullOrEmpty(collectionName))
                    return connection.GetSchema();

                return connection.GetSchema(collectionName);
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public virtual DataTable GetSchema(string collectionName, params string[] restrictionValues)
        {
            using (DbConnection connection = NewConnection() as DbConnection)
            {
                if (connection == null)
                    throw new NotSupportedException();

                connection.Open();

                // With no collection name and no restrictions, this returns the metadata
                // collection list. A missing name with restrictions is still passed to the
                // provider.
                if (String.IsNullOrEmpty(collectionName))
                {
                    if (restrictionValues == null || restrictionValues.Length == 0)
                        return connection.GetSchema();
                }

                return connection.GetSchema(collectionName, restrictionValues);
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public virtual IDataReader ExecuteReader(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            if (commandText == null)
                throw new ArgumentNullException("commandText");

            // Not disposed on success: CloseConnection ties the connection to the reader, so the caller
            // must dispose the reader to release it.
            IDbConnection connection = NewConnection();
            IDataReader dataReader;

            try
            {
                connection.Open();

                using (IDbCommand command = connection.CreateCommand())
                {
                    if (CommandTimeout > 0)
                        command.CommandTimeout = CommandTimeout;

                    command.CommandText = commandText;
                    command.CommandType = commandType;

                    if (parameters != null)
                    {
                        foreach (IDbDataParameter parameter in parameters)
                            command.Parameters.Add(parameter);
                    }

                    // The command is disposed right after this line, but the reader remains
                    // usable. Closing the reader closes the connection because of CloseConnection.
                    dataReader = command.ExecuteReader(CommandBehavior.CloseConnection);
                }
            }
            catch
            {
                // On any failure before a reader exists, the connection is disposed here; the bare
                // throw rethrows the original exception.
                connection.Dispose();
                throw;
            }

            return dataReader;
        }

        public virtual T ExecuteScalar<T>(string commandText, T defaultValue, params IDbDataParameter[] parameters)
        {
            return ExecuteScalar<T>(CommandType.Text, commandText, defaultValue, parameters);
        }

        public T ExecuteScalar<T>(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            return ExecuteScalar<T>(commandType, commandText, default(T), parameters);
        }

        /// <summary>
        /// A null result, which is what ExecuteScalar gives when there are no rows, returns
        /// defaultValue. A DBNull value is not caught by this check and goes to ChangeType.
        /// Conversion uses the invariant culture, so for example "1.5" parses the same on every
        /// machine.
        /// </summary>
        public virtual T ExecuteScalar<T>(CommandType commandType, string commandText, T defaultValue, params IDbDataParameter[] parameters)
        {
            object value = ExecuteScalar(commandType, commandText, parameters);

            if (value == null)
                return defaultValue;

            return ConvertUtilities.ChangeType(value, defaultValue, CultureInfo.InvariantCulture);
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public virtual object ExecuteScalar(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            if (commandText == null)
                throw new ArgumentNullException("commandText");

            using (IDbConnection connection = NewConnection())
            {
                connection.Open();

                using (IDbCommand command = connection.CreateCommand())
                {
                    if (CommandTimeout > 0)
                        command.CommandTimeout = CommandTimeout;

                    command.CommandText = commandText;
                    command.CommandType = commandType;

                    if (parameters != null)
                    {
                        foreach (IDbDataParameter parameter in parameters)
                            command.Parameters.Add(parameter);
                    }

                    return command.ExecuteScalar();
                }
            }
        }
        #endregion

        #region Helpers
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public virtual List<T> ToList<T>(CommandType commandType, string commandText, int ordinal, params IDbDataParameter[] parameters)
        {
            List<T> list = new List<T>();

            using (IDataReader reader = ExecuteReader(commandType, commandText, parameters))
            {
                while (reader.Read())
                    list.Add((T)ConvertUtilities.ChangeType(reader.GetValue(ordinal), typeof(T)));
            }

            return list;
        }

        public List<T> ToList<T>(string commandText, params IDbDataParameter[] parameters)
        {
            return ToList<T>(CommandType.Text, commandText, 0, parameters);
        }

        public List<T> ToList<T>(string commandText, int ordinal, params IDbDataParameter[] parameters)
        {
            return ToList<T>(CommandType.Text, commandText, ordinal, parameters);
        }

        public DataTable ToDataTable(string commandText, params IDbDataParameter[] parameters)
        {
            return ToDataTable(CommandType.Text, commandText, parameters);
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public virtual DataTable ToDataTable(CommandType commandType, string commandText, params IDbDataParameter[] parameters)
        {
            DataTable dataTable = new DataTable();
            DataTable schemaTable = null;

            using (IDbConnection connection = NewConnection())
            {
                connection.Open();

                using (IDbCommand command = connection.CreateCommand())
                {
                    if (CommandTimeout > 0)
                        command.CommandTimeout = CommandTimeout;

                    command.CommandText = commandText;
                    command.CommandType = commandType;

                    if (parameters != null)
                    {
                        foreach (IDbDataParameter parameter in parameters)
                            command.Parameters.Add(parameter);
                    }

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            if (schemaTable == null)
                            {
                                schemaTable = reader.GetSchemaTable();

                                foreach (DataRow row in schemaTable.Rows)
                                {
                                    // Each schema row supplies a column name and CLR type; the
                                    // columns are added in schema order, which matches the field
                                    // ordinals used below.
                                    DataColumn column = new DataColumn((string)row["ColumnName"], (Type)row["DataType"]);

                                    if (schemaTable.Columns.IndexOf("IsAutoIncrement") > 0)
                                        column.AutoIncrement = (bool)ConvertUtilities.ChangeType(row["IsAutoIncrement"], typeof(bool), false);

                                    if (schemaTable.Columns.IndexOf("ColumnSize") > 0 && column.DataType == typeof(string))
                                        column.MaxLength = (int)ConvertUtilities.ChangeType(row["ColumnSize"], typeof(int), Int32.MaxValue);

                                    if (schemaTable.Columns.IndexOf("IsUnique") > 0)
                                        column.Unique = (bool)ConvertUtilities.ChangeType(row["IsUnique"], typeof(bool), false);

                                    if (schemaTable.Columns.IndexOf("IsReadOnly") > 0)
                                        column.ReadOnly = (bool)ConvertUtilities.ChangeType(row["IsReadOnly"], typeof(bool), false);

                                    dataTable.Columns.Add(column);
                                }
                            }

                            DataRow dataRow = dataTable.NewRow();

                            // Values are copied by position; this relies on the column order
                            // matching reader.FieldCount as built above.
                            for (int i = 0; i < reader.FieldCount; i++)
                                dataRow[i] = reader.GetValue(i);

                            dataTable.Rows.Add(dataRow);
                        }
                    }
                }
            }

            return dataTable;
        }

        public Dictionary<string, string> ToDictionary(string commandText, string keyColumnName, string valueColumnName, params IDbDataParameter[] parameters)
        {
            // String values under string keys that are compared case-insensitively in the current
            // culture.
            return ToDictionary<string>(commandText, keyColumnName, valueColumnName, parameters);
        }

        public Dictionary<string, T> ToDictionary<T>(string commandText, string keyColumnName, string valueColumnName, params IDbDataParameter[] parameters)
        {
            // This is the only name-based overload that passes a case-insensitive comparer; the
            // K-keyed overloads below use EqualityComparer<K>.Default.
            return ToDictionary<string, T>(CommandType.Text, commandText, keyColumnName, valueColumnName, StringComparer.CurrentCultureIgnoreCase, parameters);
        }

        public Dictionary<K, T> ToDictionary<K, T>(string commandText, string keyColumnName, string valueColumnName, params IDbDataParameter[] parameters)
        {
            return ToDictionary<K, T>(CommandType.Text, commandText, keyColumnName, valueColumnName, parameters);
        }
        
        public Dictionary<K, T> ToDictionary<K, T>(CommandType commandType, string commandText, string keyColumnName, string valueColumnName, params IDbDataParameter[] parameters)
        {
            return ToDictionary<K, T>(commandType, commandText, keyColumnName, valueColumnName, EqualityComparer<K>.Default, parameters);
        }

        /// <summary>
        /// Ordinals are looked up by column name once, on the first row, so a misnamed column fails
        /// only when the result has rows. An empty result returns an empty dictionary. A duplicate
        /// key, under the given comparer, makes Dictionary.Add throw and abandons the read.
        /// </summary>
        public virtual Dictionary<K, T> ToDictionary<K, T>(CommandType commandType, string commandText, string keyColumnName, string valueColumnName, IEqualityComparer<K> comparer, params IDbDataParameter[] parameters)
        {
            if (keyColumnName == null)
                throw new ArgumentNullException("keyColumnName");

            if (valueColumnName == null)
                throw new ArgumentNullException("valueColumnName");

            Dictionary<K, T> dictionary = new Dictionary<K, T>(comparer);

            int keyOrdinal = -1;
            int valueOrdinal = -1;

            using (IDataReader dataReader = ExecuteReader(commandType, commandText, parameters))
            {
                while (dataReader.Read())
                {
                    if (keyOrdinal < 0)
                    {
                        keyOrdinal = dataReader.GetOrdinal(keyColumnName);
                        valueOrdinal = dataReader.GetOrdinal(valueColumnName);
                    }

                    dictionary.Add((K)ConvertUtilities.ChangeType(dataReader.GetValue(keyOrdinal), typeof(K)), (T)ConvertUtilities.ChangeType(dataReader.GetValue(valueOrdinal), typeof(T)));
                }
            }

            return dictionary;
        }

        public Dictionary<K, T> ToDictionary<K, T>(string commandText, int keyOrdinal, int valueOrdinal, params IDbDataParameter[] parameters)
        {
            return ToDictionary<K, T>(CommandType.Text, commandText, keyOrdinal, valueOrdinal, parameters);
        }

        public Dictionary<K, T> ToDictionary<K, T>(CommandType commandType, string commandText, int keyOrdinal, int valueOrdinal, params IDbDataParameter[] parameters)
        {
            return ToDictionary<K, T>(commandType, commandText, keyOrdinal, valueOrdinal, EqualityComparer<K>.Default, parameters);
        }

        /// <summary>
        /// Same as the name-based version, but with fixed ordinals supplied by the caller and no
        /// name lookup.
        /// </summary>
        public virtual Dictionary<K, T> ToDictionary<K, T>(CommandType commandType, string commandText, int keyOrdinal, int valueOrdinal, IEqualityComparer<K> comparer, params IDbDataParameter[] parameters)
        {
            Dictionary<K, T> dictionary = new Dictionary<K, T>(comparer);
            using (IDataReader dataReader = ExecuteReader(commandType, commandText, parameters))
            {
                while (dataReader.Read())
                {
                    dictionary.Add((K)ConvertUtilities.ChangeType(dataReader.GetValue(keyOrdinal), typeof(K)), (T)ConvertUtilities.ChangeType(dataReader.GetValue(valueOrdinal), typeof(T)));
                }
            }

            return dictionary;
        }
        #endregion

        #region Script
        /// <summary>
        /// The base class returns null, so both RunScript overloads throw NotSupportedException
        /// until a subclass provides a statement separator.
        /// </summary>
        [Browsable(false)]
        public virtual string EndOfStatementToken
        {
            get { return null; }
        }

        [Browsable(false)]
        public virtual string NewLineToken
        {
            get { return Environment.NewLine; }
        }

        /// <summary>
        /// Blindly executes the command and generates an exception if case of an error.
        /// </summary>
        /// <param name="statement">The statement to execute.</param>
        protected virtual void RunStatement(Statement statement)
        {
            // A null statement or one without a command is ignored, and no events are raised for
            // it.
            if (statement == null || statement.Command == null)
                return;

            OnStatementRunning(this, new StatementEventArgs(statement));

            try
            {
                // Runs as CommandType.Text with no parameters, on a new connection per statement.
                this.ExecuteNonQuery(statement.Command);
                OnStatementRan(this, new StatementEventArgs(statement));
            }
            catch (Exception ex)
            {
                // Any failure is wrapped with the failing statement, including an exception thrown
                // by a StatementRan handler, since that call is inside the try.
                throw new GalreToRuntimeDatabaseException(statement, ex);
            }
        }

        /// <summary>
        /// Executes all statements in a script file.
        /// </summary>
        /// <param name="file">The file containing the script. Cannot be null.
        /// </param>
        /// <param name="options">The reading options.
        /// </param>
        public void RunScript(string file, StatementReaderOptions options)
        {
            RunScript(file, options, null);
        }

        /// <summary>
        /// Executes all statements in a script file using the inner connection and inner timeout.
        /// </summary>
        /// <param name="file">The file containing the script. Cannot be null.
        /// </param>
        /// <param name="options">The reading options.
        /// </param>
        /// <param name="encoding">The file encoding. If null UTF-8 will be used.
        /// </param>
        public virtual void RunScript(string file, StatementReaderOptions options, Encoding encoding)
        {
            // Reads statements until the reader returns null or a statement without a command.
            // Each statement runs on its own connection with no enclosing transaction, so a
            // failure stops the loop while earlier statements stay applied.
            if (file == null)
                throw new ArgumentNullException("file");

            if (String.IsNullOrEmpty(EndOfStatementToken))
                throw new NotSupportedException();

            if (encoding == null)
                encoding = Encoding.UTF8;

            Statement statement;

            using (StatementReader reader = new StatementReader(EndOfStatementToken, NewLineToken, file, encoding))
            {
                while (true)
                {
                    statement = reader.Read(options);

                    if (statement == null || statement.Command == null)
                        break;

                    RunStatement(statement);
                }
            }
        }

        /// <summary>
        /// Executes all statements in a script.
        /// </summary>
        /// <param name="stream">The stream containing the script. Cannot be null.
        /// </param>
        /// <param name="options">The reading options.
        /// </param>
        public void RunScript(Stream stream, StatementReaderOptions options)
        {
            RunScript(stream, options, null);
        }

        /// <summary>
        /// Executes all statements in a script using the inner connection and inner timeout.
        /// </summary>
        /// <param name="stream">The stream containing the script. Cannot be null.
        /// </param>
        /// <param name="options">The reading options.
        /// </param>
        /// <param name="encoding">The file encoding. If null UTF-8 will be used.
        /// </param>
        public virtual void RunScript(Stream stream, StatementReaderOptions options, Encoding encoding)
        {
            // Same loop and failure behavior as the file overload, reading from the given stream.
            if (stream == null)
                throw new ArgumentNullException("stream");

            if (String.IsNullOrEmpty(EndOfStatementToken))
                throw new NotSupportedException();

            if (encoding == null)
                encoding = Encoding.UTF8;

            Statement statement;

            using (StatementReader reader = new StatementReader(EndOfStatementToken, NewLineToken, stream, encoding))
            {
                while (true)
                {
                    statement = reader.Read(options);

                    if (statement == null || statement.Command == null)
                        break;

                    RunStatement(statement);
                }
            }
        }
        #endregion
    }
}
