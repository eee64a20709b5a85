/*
 * Manages a MySQL database through its connection string. The constructor drops the "application
 * name" key and takes Name from the catalog key. Server facts come lazily from SHOW VARIABLES in
 * ReadInformation, which also sets the exists and connected flags; Exists turns an "Unknown
 * database" error into a false result and wraps other MySQL errors. Create and Remove clear the
 * database from the connection string while running CREATE or DROP DATABASE and restore it
 * afterwards. The Indexes schema collection is answered from information_schema, and its
 * uniqueness column is cached for IsUnique.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Resources;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Utilities;
using MySql.Data.MySqlClient;

namespace GalreTo.Runtime.MySQL.Management
{
    public class Database : GalreTo.Runtime.Database.Management.Database
    {
        /// <summary>
        /// Filled with Name and compared, ignoring case, against the innermost exception message in
        /// Exists.
        /// </summary>
        public const string UnknownDatabaseMessageFormat = "Unknown database '{0}'";

        /// <summary>
        /// Name comes from the first of the "initial catalog" or "database" keys of the filtered
        /// string, with null when neither is present.
        /// </summary>
        public Database(string connectionString)
            : base(FilterConnectionString(connectionString))
        {
            this.Name = base.GetConnectionStringValueOfAny<string>(null, "initial catalog", "database");
        }

        /// <summary>
        /// Parses the string into a dictionary, removes only the "application name" key and
        /// rebuilds it before the base constructor stores it.
        /// </summary>
        private static string FilterConnectionString(string connectionString)
        {
            IDictionary<string, string> dictionary = ParseConnectionString(connectionString);
            dictionary.Remove("application name");
            return BuildConnectionString(dictionary);
        }

        /// <summary>
        /// ProductInformation holds version_compile_os, so a value containing "win" in any case,
        /// for example Win64, gives true. Reading it goes through Exists and can run SHOW
        /// VARIABLES; when the database does not exist the value is null and the result is false.
        /// </summary>
        public bool IsServerWindows
        {
            get
            {
                return this.ProductInformation != null && this.ProductInformation.IndexOf("win", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// The batch separator returned to the base class is "//" rather than a semicolon.
        /// </summary>
        public override string EndOfStatementToken
        {
            get
            {
                return "//";
            }
        }

        /// <summary>
        /// Only constructs the connection without opening it; an exception from the constructor,
        /// for example for a malformed string, is rethrown as CodeFluentRuntimeMySQLException with
        /// the original as inner exception.
        /// </summary>
        public override IDbConnection NewConnection()
        {
            try
            {
                return new MySqlConnection(this.ConnectionString);
            }
            catch (Exception ex)
            {
                throw new CodeFluentRuntimeMySQLException(GalreTo.Runtime.MySQL.Resources.SR.GetString("invalidCnx"), ex);
            }
        }

        /// <summary>
        /// Throws if the database already exists. The catalog is removed from the connection string
        /// so the server connection does not need the database being created, and the finally block
        /// restores it even when CREATE fails. ReadInformation(true) then rereads the variables
        /// through the restored string and sets the exists flag, and pools are cleared.
        /// </summary>
        public override void Create()
        {
            if (this.Exists)
                throw new GalreTo.Runtime.Database.GalreToRuntimeDatabaseException("The database already exists");

            MySqlConnectionStringBuilder stringBuilder = new MySqlConnectionStringBuilder(this.ConnectionString);
            string connectionStringDatabaseName = stringBuilder.Database;

            stringBuilder.Database = null;
            this.ConnectionString = stringBuilder.ConnectionString;

            // Backticks inside the name are doubled, so a name a`b is sent as `a``b`.
            string createDatabase = "CREATE DATABASE `" + (this.Name == null ? null : this.Name.Replace("`", "``")) + "`";

            try
            {
                this.ExecuteNonQuery(createDatabase);
            }
            finally
            {
                stringBuilder.Database = connectionStringDatabaseName;
                this.ConnectionString = stringBuilder.ConnectionString;
            }

            this.ReadInformation(true);
            this.ClearPools();
        }

        /// <summary>
        /// Same connection-string swap as Create, without an existence check. After the drop,
        /// clearing _variables makes the next ReadInformation query the server again instead of
        /// returning early.
        /// </summary>
        public override void Remove()
        {
            MySqlConnectionStringBuilder stringBuilder = new MySqlConnectionStringBuilder(this.ConnectionString);
            string connectionStringDatabaseName = stringBuilder.Database;

            stringBuilder.Database = null;
            this.ConnectionString = stringBuilder.ConnectionString;
            try
            {
                this.ExecuteNonQuery("DROP DATABASE `" + (this.Name == null ? null : this.Name.Replace("`", "``")) + "`");
            }
            finally
            {
                stringBuilder.Database = connectionStringDatabaseName;
                this.ConnectionString = stringBuilder.ConnectionString;
            }

            this._exists = false;
            this._variables = null;
            this.ClearPools();
        }

        private bool _exists;
        /// <summary>
        /// On the first read, ReadInformation runs SHOW VARIABLES and sets the flag to true on
        /// success. A MySqlException whose message matches UnknownDatabaseMessageFormat is kept in
        /// LastError and leaves the flag as it was, false before any successful read; any other
        /// MySqlException is wrapped and thrown, and other exception types pass through.
        /// </summary>
        public override bool Exists
        {
            get
            {
                try
                {
                    this.ReadInformation(false);
                }
                catch (MySqlException ex)
                {
                    this.LastError = ex;
                    // The connector may report the server's "Unknown database" inside an
                    // authentication error, so the innermost message is the one compared.
                    if (!String.Equals(String.Format(UnknownDatabaseMessageFormat, this.Name), (ex.InnerException ?? ex).Message, StringComparison.InvariantCultureIgnoreCase))
                        throw new CodeFluentRuntimeMySQLException(GalreTo.Runtime.MySQL.Resources.SR.GetString("invalidCnx"), ex);
                }
                return this._exists;
            }
        }

        public new Database Parent
        {
            get
            {
                return (Database)base.Parent;
            }
        }

        /// <summary>
        /// A null schema gives `name`; otherwise ("shop", "orders") gives `shop`.`orders`.
        /// Table.GetKeys uses this form to look up referenced tables. Parts are not escaped.
        /// </summary>
        public override string GetTableFullName(string schema, string name)
        {
            if (schema == null)
                return '`' + name + '`';
            return '`' + schema + "`.`" + name + '`';
        }

        /// <summary>
        /// Keys are matched on schema, table and index name without case; an index that is not
        /// found counts as not unique.
        /// </summary>
        /// <summary>
        /// The connector builds its "Indexes" collection from SHOW INDEX with casts that fail on
        /// MariaDB's column types, so that collection is read here from
        /// information_schema.STATISTICS with the same columns and restrictions (catalog, schema,
        /// table, index); other collections come from the connector.
        /// </summary>
        public override DataTable GetSchema(string collectionName, params string[] restrictionValues)
        {
            if (String.Compare(collectionName, "Indexes", StringComparison.OrdinalIgnoreCase) != 0)
                return base.GetSchema(collectionName, restrictionValues);

            // SEQ_IN_INDEX = 1 keeps one row per index, its first column. UNIQUE comes out as 1 or
            // 0 from NON_UNIQUE = 0 and PRIMARY from the index name. Restriction 0, the catalog,
            // is not used, and a DBNull parameter makes its "IS NULL OR" test match every row.
            return this.ToDataTable(
                "SELECT TABLE_CATALOG AS INDEX_CATALOG, INDEX_SCHEMA, INDEX_NAME, TABLE_NAME, NON_UNIQUE = 0 AS `UNIQUE`, INDEX_NAME = 'PRIMARY' AS `PRIMARY`, INDEX_TYPE AS `TYPE`, INDEX_COMMENT AS `COMMENT` " +
                "FROM information_schema.STATISTICS WHERE SEQ_IN_INDEX = 1 AND (@schema IS NULL OR INDEX_SCHEMA = @schema) AND (@table IS NULL OR TABLE_NAME = @table) AND (@name IS NULL OR INDEX_NAME = @name) " +
                "ORDER BY INDEX_SCHEMA, TABLE_NAME, INDEX_NAME",
                new MySqlParameter("@schema", GetRestriction(restrictionValues, 1)),
                new MySqlParameter("@table", GetRestriction(restrictionValues, 2)),
                new MySqlParameter("@name", GetRestriction(restrictionValues, 3)));
        }

        /// <summary>
        /// Sends the one-argument overload through the params overload with no restrictions, so
        /// Indexes is still read from information_schema.
        /// </summary>
        public override DataTable GetSchema(string collectionName)
        {
            return this.GetSchema(collectionName, (string[])null);
        }

        /// <summary>
        /// A null array, an array too short for the index, or a null entry gives DBNull. For
        /// example {null, "shop"} at index 2 gives DBNull, which matches any table.
        /// </summary>
        private static object GetRestriction(string[] restrictionValues, int index)
        {
            if (restrictionValues == null || restrictionValues.Length <= index || restrictionValues[index] == null)
                return DBNull.Value;

            return restrictionValues[index];
        }

        /// <summary>
        /// The first call loads the whole cache; later calls only look it up.
        /// </summary>
        internal bool IsUnique(string schema, string table, string name)
        {
            this.LoadKeys();
            bool result;
            if (this._uniqueKeys.TryGetValue(BuildUniqueKey(schema, table, name), out result))
                return result;
            return false;
        }

        private static string BuildUniqueKey(string schema, string table, string name)
        {
            // The '\0' separator keeps ("a", "bc") and ("ab", "c") as different keys.
            return schema + '\0' + table + '\0' + name;
        }

        /// <summary>
        /// Built once per instance by LoadKeys and only assigned there.
        /// </summary>
        private Dictionary<string, bool> _uniqueKeys;

        private void LoadKeys()
        {
            if (this._uniqueKeys != null)
                return;
            this._uniqueKeys = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

            // No restrictions are passed, so every index visible to the connection is loaded in
            // one query.
            DataTable dataTable = this.GetSchema("Indexes");
            foreach (DataRow dataRow in dataTable.Rows)
            {
                string schema = (string)dataRow["INDEX_SCHEMA"];
                string name = (string)dataRow["INDEX_NAME"];
                string table = (string)dataRow["TABLE_NAME"];
                // The 1 or 0 from the query becomes a bool, with false when it cannot be
                // converted.
                bool isUnique = ConvertUtilities.ChangeType<bool>(dataRow["UNIQUE"], false);
                string key = BuildUniqueKey(schema, table, name);
                // Assigning through the indexer overwrites a duplicate key instead of throwing.
                this._uniqueKeys[key] = isUnique;
            }
        }
        public string SystemCharacterSet
        {
            get;
            private set;
        }

        private bool _isConnected;
        /// <summary>
        /// Runs ReadInformation, which throws if the server cannot be queried; once a read
        /// succeeds, the flag stays true for this instance.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                this.ReadInformation(false);

                return this._isConnected;
            }
        }

        /// <summary>
        /// Returns null when the database does not exist; otherwise returns the value
        /// ReadInformation stored from version_compile_os.
        /// </summary>
        public override string ProductInformation
        {
            get
            {
                if (!this.Exists)
                    return null;
                return base.ProductInformation;
            }
        }

        public override string ProductName
        {
            get
            {
                if (!this.Exists)
                    return null;
                return base.ProductName;
            }
        }

        public override string ProductVersion
        {
            get
            {
                if (!this.Exists)
                    return null;
                return base.ProductVersion;
            }
        }

        private Dictionary<string, string> _variables;
        /// <summary>
        /// Does not load anything itself: before ReadInformation has run, or for an unknown name,
        /// it returns defaultValue, which is also the fallback when the conversion fails.
        /// </summary>
        public T GetVariable<T>(string name, T defaultValue)
        {
            if (this._variables == null)
                return defaultValue;
            string variableValue;
            if (!this._variables.TryGetValue(name, out variableValue))
                return defaultValue;
            return ConvertUtilities.ChangeType<T>(variableValue, defaultValue);
        }

        private string[] _serverVariables;

        /// <summary>
        /// Lazily built "name=value" strings from the cached variables, hidden from editor
        /// completion. The array is built once, so a later refresh of the variables does not change
        /// it.
        /// </summary>
        [EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public string[] ServerVariables
        {
            get
            {
                if (this._serverVariables == null)
                {
                    List<string> variables = new List<string>();
                    this.ReadInformation(false);
                    if (this._variables != null)
                    {
                        foreach (KeyValuePair<string, string> variable in this._variables)
                        {
                            variables.Add(variable.Key + "=" + variable.Value);
                        }
                    }
                    this._serverVariables = variables.ToArray();
                }
                return this._serverVariables;
            }
        }

        /// <summary>
        /// Returns early when variables are cached unless refresh is set. _variables is assigned
        /// before the properties so GetVariable can read it, and both flags are set only after the
        /// query succeeds, so a failing query leaves them unchanged.
        /// </summary>
        private void ReadInformation(bool refresh)
        {
            if (this._variables != null && !refresh)
                return;

            this._variables = this.ToDictionary("SHOW VARIABLES", "Variable_name", "Value");

            this.SystemCharacterSet = this.GetVariable<string>("character_set_system", null);
            this.ProductVersion = this.GetVariable<string>("version", null);
            this.ProductInformation = this.GetVariable<string>("version_compile_os", null);
            this.ProductName = this.GetVariable<string>("version_comment", null);

            this._isConnected = true;
            this._exists = true;
        }

        /// <summary>
        /// Factory used by the base class so that tables it lists are the MySQL Table type.
        /// </summary>
        protected override GalreTo.Runtime.Database.Management.Table NewTable(System.Data.DataRow row)
        {
            return new Table(this, row);
        }
    }
}
