/*
 * Manages a SQL Server database and reads its metadata from the server. Create, Remove and Exists
 * each run one statement over a fresh connection to the master database, because the target
 * database may not exist yet. All other queries use ExecuteReader, ExecuteScalar and ToDataTable
 * on the database's own connection string. Server product details come from one query and are
 * cached for the object's lifetime, and Version is derived from them. Schema, constraint, index
 * and table-type lookups query the sys catalog views by name, and the New* overrides make the
 * shared loaders build SQL Server kinds of tables, views and procedures.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace GalreTo.Runtime.Database.Management.SqlServer
{
    /// <summary>
    /// A SQL Server database; existence, creation and removal go through the master database of
    /// the same server.
    /// </summary>
    public class Database : Management.Database
    {
        /// <summary>
        /// Set once ReadInformation has filled the product properties. It stays false if that query
        /// throws, so the next property read tries again.
        /// </summary>
        private bool _informationRead;

        public Database(string connectionString)
            : base(connectionString)
        {
            // The catalog name may appear under either keyword; null is the fallback when neither
            // is present.
            Name = GetConnectionStringValueOfAny<string>(null, "initial catalog", "database");
        }

        public override string EndOfStatementToken
        {
            // GO is the batch separator of SQL Server scripts, not a T-SQL statement.
            get { return "GO"; }
        }

        public override IDbConnection NewConnection()
        {
            return new SqlConnection(ConnectionString);
        }

        /// <summary>
        /// The same connection string pointed at the master database.
        /// </summary>
        protected virtual string MasterConnectionString
        {
            get
            {
                // The builder keeps every other setting, such as the server and credentials, and
                // changes only the catalog.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ConnectionString);
                builder.InitialCatalog = "master";
                return builder.ConnectionString;
            }
        }

        /// <summary>
        /// Opens and disposes its own master connection on each call and returns the first column
        /// of the first row. DDL statements that produce no rows return null here.
        /// </summary>
        private object ExecuteMasterScalar(string commandText, params SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(MasterConnectionString))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(commandText, connection))
                {
                    // A timeout of zero or less leaves the SqlCommand default in place.
                    if (CommandTimeout > 0)
                        command.CommandTimeout = CommandTimeout;

                    // With no parameters the params array is empty, so AddRange adds nothing.
                    command.Parameters.AddRange(parameters);
                    return command.ExecuteScalar();
                }
            }
        }

        public override bool Exists
        {
            // The lookup is made from master, because opening a connection to the database itself
            // would fail when the database is absent.
            get { return Convert.ToInt32(ExecuteMasterScalar("SELECT COUNT(*) FROM sys.databases WHERE name = @name", new SqlParameter("@name", Name))) > 0; }
        }

        public override void Create()
        {
            // The name is bracket-quoted and concatenated into the statement, because CREATE
            // DATABASE cannot take the database name as a parameter.
            ExecuteMasterScalar("CREATE DATABASE " + QuoteName(Name));
            ClearPools();
        }

        public override void Remove()
        {
            // DROP DATABASE fails while connections to the database remain open, so ClearPools
            // runs before the drop rather than after it.
            ClearPools();
            ExecuteMasterScalar("DROP DATABASE " + QuoteName(Name));
        }

        public static string QuoteName(string name)
        {
            // Brackets wrap the name and each closing bracket inside it is doubled, so a]b becomes
            // [a]]b]. A null name yields [] because concatenating null adds nothing.
            return "[" + (name == null ? null : name.Replace("]", "]]")) + "]";
        }

        private void ReadInformation()
        {
            if (_informationRead)
                return;

            // ProductVersion gives a dotted number such as 11.0.2100.60, and @@VERSION gives the
            // full banner text that Version searches for Azure.
            using (IDataReader reader = ExecuteReader("SELECT CAST(SERVERPROPERTY('ProductVersion') AS nvarchar(128)), @@VERSION"))
            {
                if (reader.Read())
                {
                    base.ProductVersion = reader.GetString(0);
                    base.ProductInformation = reader.GetString(1);
                }
            }

            // The name is set even when the query returned no row; in that case the version and
            // information keep their previous values.
            base.ProductName = "Microsoft SQL Server";
            _informationRead = true;
        }

        public override string ProductVersion
        {
            get
            {
                // Each product getter triggers the one-time read, so whichever getter is accessed
                // first runs the query.
                ReadInformation();
                return base.ProductVersion;
            }
        }

        public override string ProductName
        {
            get
            {
                ReadInformation();
                return base.ProductName;
            }
        }

        public override string ProductInformation
        {
            get
            {
                ReadInformation();
                return base.ProductInformation;
            }
        }

        /// <summary>
        /// The server version, from the major number of ProductVersion (8 is 2000, 9 is 2005 and
        /// so on); a server that reports "Azure" also gets AzureDatabase.
        /// </summary>
        public virtual SqlServerVersion Version
        {
            get
            {
                SqlServerVersion version;
                // For example, 11.0.2100.60 has major 11 and gives Sql2012, any major of 12 or
                // above gives Sql2014, and a major under 7 gives Unknown. A null or malformed
                // version string makes the Version constructor throw.
                switch (new Version(ProductVersion).Major)
                {
                    case 7: version = SqlServerVersion.v7x; break;
                    case 8: version = SqlServerVersion.Sql2000; break;
                    case 9: version = SqlServerVersion.Sql2005; break;
                    case 10: version = SqlServerVersion.Sql2008; break;
                    case 11: version = SqlServerVersion.Sql2012; break;
                    default: version = new Version(ProductVersion).Major > 11 ? SqlServerVersion.Sql2014 : SqlServerVersion.Unknown; break;
                }

                if (ProductInformation != null && ProductInformation.IndexOf("Azure", StringComparison.OrdinalIgnoreCase) >= 0)
                    version |= SqlServerVersion.AzureDatabase;

                return version;
            }
        }

        public virtual bool SchemaExists(string owner, string name)
        {
            return ExecuteScalar<int>("SELECT COUNT(*) FROM sys.schemas WHERE name = @name", 0, new SqlParameter("@name", name)) > 0;
        }

        /// <summary>
        /// The statement that creates a schema, owned by owner when one is given; null for the
        /// default schema, which always exists.
        /// </summary>
        public static string GetCreateSchema(string owner, string name)
        {
            // dbo is matched case-insensitively. A null result means there is no statement to run.
            if (string.IsNullOrEmpty(name) || string.Compare(name, "dbo", StringComparison.OrdinalIgnoreCase) == 0)
                return null;

            string sql = "CREATE SCHEMA " + QuoteName(name);
            if (!string.IsNullOrEmpty(owner))
            {
                // For example, owner app and name sales give CREATE SCHEMA [sales] AUTHORIZATION
                // [app].
                sql += " AUTHORIZATION " + QuoteName(owner);
            }
            return sql;
        }

        public virtual bool ConstraintExists(string constraintName)
        {
            return GetConstraintTable(constraintName) != null;
        }

        /// <summary>
        /// Finds the table holding a constraint of that name; returns the table schema, or null
        /// when no table holds it.
        /// </summary>
        public virtual string GetConstraintTable(string constraintName, out string tableSchema, out string tableName)
        {
            tableSchema = null;
            tableName = null;
            // Keys, defaults and checks are objects whose parent_object_id is their table; the
            // join with sys.tables keeps only the ones that sit on tables.
            const string sql = "SELECT SCHEMA_NAME(t.schema_id), t.name FROM sys.objects o INNER JOIN sys.tables t ON t.object_id = o.parent_object_id WHERE o.name = @name";
            using (IDataReader reader = ExecuteReader(sql, new SqlParameter("@name", constraintName)))
            {
                // Only the first matching row is read. When tables in different schemas hold
                // constraints with the same name, just one of those tables is returned.
                if (!reader.Read())
                    return null;

                tableSchema = reader.GetString(0);
                tableName = reader.GetString(1);
            }

            // The schema also serves as the found flag: null means no row matched, and both out
            // values then stay null.
            return tableSchema;
        }

        public virtual Table GetConstraintTable(string constraintName)
        {
            string schema;
            string name;
            if (GetConstraintTable(constraintName, out schema, out name) == null)
                return null;

            return (Table)GetTable(schema, name);
        }

        /// <summary>
        /// True when an index of that name is the clustered index of its table.
        /// </summary>
        public virtual bool IsClusteredIndex(string indexName)
        {
            // In sys.indexes, type 1 means clustered. The name is matched against the indexes of
            // every table in the database.
            return ExecuteScalar<int>("SELECT COUNT(*) FROM sys.indexes WHERE name = @name AND type = 1", 0, new SqlParameter("@name", indexName)) > 0;
        }

        private NamedCollection<SqlTableType> _tableTypes;

        /// <summary>
        /// All user-defined table types, keyed by full name.
        /// </summary>
        public virtual NamedCollection<SqlTableType> TableTypes
        {
            get
            {
                // The collection is built on first access and kept, so table types created later
                // are not seen through this object.
                if (_tableTypes == null)
                {
                    _tableTypes = new NamedCollection<SqlTableType>(this);
                    // Each type listed here costs one more query, through GetTableType, to load
                    // its columns.
                    foreach (DataRow row in ToDataTable("SELECT SCHEMA_NAME(schema_id) AS TYPE_SCHEMA, name AS TYPE_NAME FROM sys.table_types WHERE is_user_defined = 1").Rows)
                    {
                        SqlTableType type = GetTableType((string)row["TYPE_SCHEMA"], (string)row["TYPE_NAME"]);
                        // GetTableType returns null for a type with no column rows, and such a
                        // type is left out.
                        if (type != null)
                            _tableTypes.Add(type);
                    }
                }
                return _tableTypes;
            }
        }

        /// <summary>
        /// A user-defined table type with its columns, or null.
        /// </summary>
        public virtual SqlTableType GetTableType(string schema, string name)
        {
            // max_length is in bytes, and nchar and nvarchar use two bytes per character. So
            // nvarchar(50) stores 100 and reports 50, while max types keep -1 because the halving
            // applies only above zero.
            const string sql = "SELECT c.name AS COLUMN_NAME, ty.name AS DATA_TYPE, c.column_id AS ORDINAL_POSITION, c.is_nullable AS IS_NULLABLE, " +
                "CASE WHEN ty.name IN ('nchar', 'nvarchar') AND c.max_length > 0 THEN c.max_length / 2 ELSE c.max_length END AS CHARACTER_MAXIMUM_LENGTH, " +
                "c.precision AS NUMERIC_PRECISION, c.scale AS NUMERIC_SCALE " +
                "FROM sys.table_types tt INNER JOIN sys.columns c ON c.object_id = tt.type_table_object_id INNER JOIN sys.types ty ON ty.user_type_id = c.user_type_id " +
                "WHERE tt.name = @name AND SCHEMA_NAME(tt.schema_id) = @schema ORDER BY c.column_id";
            DataTable columns = ToDataTable(sql, new SqlParameter("@name", name), new SqlParameter("@schema", PivotRunner.NormalizeSchema(schema)));
            if (columns.Rows.Count == 0)
                return null;

            SqlTableType type = new SqlTableType(this, schema, name);
            // Indexes count from zero in column_id order, which the ORDER BY guarantees even when
            // column ids have gaps.
            int index = 0;
            foreach (DataRow row in columns.Rows)
            {
                type.Columns.Add(new SqlTableTypeColumn(type, row, index++));
            }
            return type;
        }

        protected override Management.Table NewTable(DataRow row)
        {
            // The factory overrides let the shared loading code build SQL Server specific objects
            // from each metadata row.
            return new Table(this, row);
        }

        protected override Management.View NewView(DataRow row)
        {
            return new View(this, row);
        }

        protected override Management.Procedure NewProcedure(DataRow row)
        {
            return new Procedure(this, row);
        }
    }
}
