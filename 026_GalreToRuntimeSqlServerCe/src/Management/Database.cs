/*
 * Adapts the general management database to SQL Server CE, where a database is a single file. The
 * connection string is rewritten before the base constructor sees it: a server and database pair
 * becomes a .sdf file path under "data source", and the server and database aliases are stripped.
 * That data source becomes Name, which Exists checks on disk and which the SqlCeEngine uses to
 * create the file. Tables come from INFORMATION_SCHEMA.TABLES, and RunStatement lets listed SQL CE
 * errors pass for drop statements so that a script can drop objects that may not exist.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.SqlServerCe.Resources;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Database.Utilities;

#endregion

namespace GalreTo.Runtime.SqlServerCe.Management
{
    /// <summary>
    /// A GalreTo Runtime SQL Server CE database.
    /// </summary>
    public class Database : GalreTo.Runtime.Database.Management.Database
    {
        /// <summary>
        /// Default database file extension.
        /// </summary>
        public const string DatabaseExtension = ".sdf";

        /// <summary>
        /// HRESULT codes compared with SqlCeException.HResult in RunStatement. They are declared as
        /// uint because both exceed int.MaxValue, and are cast unchecked to int before comparing.
        /// </summary>
        private const uint DB_E_NOTABLE = 0x80040E37;
        private const uint DB_E_BADCONSTRAINTID = 0x80040E8B;

        private static string FilterConnectionString(string connectionString)
        {
            IDictionary<string, string> values = ParseConnectionString(connectionString);
            values.Remove("application name"); // not supported by SQL Server CE

            // support Microsoft AD .Net nomenclature
            string server = null;
            // The server comes from the first alias that yields a non-null value after Nullify, in
            // the order server, address, network address, addr. A value Nullify turns to null
            // falls through to the next alias.
            if (values.ContainsKey("server"))
            {
                server = ConvertUtilities.Nullify(values["server"], true);
            }
            if ((server == null) && values.ContainsKey("address"))
            {
                server = ConvertUtilities.Nullify(values["address"], true);
            }
            if ((server == null) && values.ContainsKey("network address"))
            {
                server = ConvertUtilities.Nullify(values["network address"], true);
            }
            if ((server == null) && values.ContainsKey("addr"))
            {
                server = ConvertUtilities.Nullify(values["addr"], true);
            }

            // The database name is resolved the same way, from database and then initial catalog.
            string databaseName = null;
            if (values.ContainsKey("database"))
            {
                databaseName = ConvertUtilities.Nullify(values["database"], true);
            }
            if ((databaseName == null) && values.ContainsKey("initial catalog"))
            {
                databaseName = ConvertUtilities.Nullify(values["initial catalog"], true);
            }

            // Both parts must be present. For example, server=Data;database=Sales gives "Data" +
            // separator + "Sales" + ".sdf" when PathToValidFileName leaves the names unchanged.
            // Otherwise any data source the caller supplied is kept as is.
            if ((server != null) && (databaseName != null))
            {
                string sourceFilePath = IOUtilities.PathToValidFileName(server) + Path.DirectorySeparatorChar + IOUtilities.PathToValidFileName(databaseName) + DatabaseExtension;
                values["data source"] = sourceFilePath;
                // Creates the folder for the file path so that the engine can later create the
                // .sdf file there.
                IOUtilities.PathCreateDirectory(sourceFilePath);
            }
 
            // remove auto added
            values.Remove("integrated security");
            // Every alias is removed whether or not it was used, so only the data source and the
            // remaining unrelated keys reach the provider.
            values.Remove("trusted_connection");
            values.Remove("database");
            values.Remove("initial catalog");
            values.Remove("server");
            values.Remove("address");
            values.Remove("addr");
            values.Remove("network address");

            return BuildConnectionString(values);
        }

        /// <summary>
        /// Initializes a new instance of the Database class.
        /// </summary>
        /// <param name="connectionString">The database connection string.</param>
        public Database(string connectionString) : base(FilterConnectionString(connectionString))
        {
            // Name is read back from the filtered string, so it is either the generated .sdf path
            // or the caller's own data source.
            Name = GetConnectionStringValue<string>("Data Source", ConnectionString);
            // The engine is built once with the same connection string, and Create relies on it.
            _engine = new SqlCeEngine(ConnectionString);
        }

        private SqlCeEngine _engine;

        /// <summary>
        /// Gets the unlying database engine.
        /// </summary>
        public SqlCeEngine Engine
        {
            get
            {
                return _engine;
            }
        }

        /// <summary>
        /// Creates the database.
        /// </summary>
        public override void Create()
        {
            // Create refuses to overwrite an existing file.
            if (Exists)
            {
                throw new GalreToRuntimeSqlServerCeException(SR.GetString("objectAlreadyExists1", "Database"));
            }
            _engine.CreateDatabase();
        }

        /// <summary>
        /// Removes the database.
        /// </summary>
        public override void Remove()
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Get a value indicating whether the database exists.
        /// </summary>
        public override bool Exists
        {
            // When the connection string has no data source, Name is empty and the database counts
            // as missing.
            get { return !string.IsNullOrEmpty(Name) && File.Exists(Name); }
        }

        /// <summary>
        /// Creates a new system table.
        /// </summary>
        /// <param name="row">The database schema row.</param>
        protected override GalreTo.Runtime.Database.Management.Table NewTable(DataRow row)
        {
            return new Table(this, row);
        }

        /// <summary>
        /// End of statement token.
        /// </summary>
        public override string EndOfStatementToken
        {
            get
            {
                return "GO";
            }
        }

        /// <summary>
        /// Gets a new database connection.
        /// </summary>
        public override IDbConnection NewConnection()
        {
            return new SqlCeConnection(ConnectionString);
        }

        /// <summary>
        /// Gets the tables collection.
        /// </summary>
        /// <returns></returns>
        protected override NamedCollection<GalreTo.Runtime.Database.Management.Table> GetTables()
        {
            NamedCollection<GalreTo.Runtime.Database.Management.Table> tables = new NamedCollection<GalreTo.Runtime.Database.Management.Table>(this);
            DataTable schema;

            // got all available tables
            using (IDbConnection c = NewConnection())
            {
                // The connection is disposed as soon as the schema rows are loaded into memory, so
                // the loop below works without a connection.
                schema =
                    DatabaseUtilities.LoadDataTable("SELECT * FROM INFORMATION_SCHEMA.TABLES", c);
            }

            GalreTo.Runtime.Database.Management.Table t;

            foreach (DataRow row in schema.Rows)
            {
                t = NewTable(row);

                // Rows whose type is not a plain table are built but then discarded.
                if (t.TableType == TableType.Table)
                {
                    tables.Add(t);
                }
            }
            return tables;
        }

        /// <summary>
        /// Runs the statement.
        /// </summary>
        /// <param name="statement">The statement.</param>
        protected override void RunStatement(GalreTo.Runtime.Database.Management.Statement statement)
        {
            // A null statement or a statement without a command is skipped without error.
            if (statement == null || statement.Command == null)
            {
                return;
            }

            bool ignoreErrors = false;
            List<int> errorCodes = new List<int>();

            // If DROP CONSTRAINT appears anywhere in the command, or CommandStart contains "DROP
            // TABLE ", both a bad constraint and a missing table are tolerated.
            if (statement.Command.IndexOf("DROP CONSTRAINT", StringComparison.OrdinalIgnoreCase) >= 0
                || (statement.CommandStart != null && statement.CommandStart.IndexOf("DROP TABLE ", StringComparison.OrdinalIgnoreCase) >= 0))
            {
                errorCodes.Add(unchecked((int)DB_E_BADCONSTRAINTID));
                errorCodes.Add(unchecked((int)DB_E_NOTABLE));
            }

            // A command or CommandStart that begins with DROP TABLE tolerates a missing table. The
            // code may then be listed twice, which does not change the outcome.
            if (statement.Command.StartsWith("DROP TABLE ", StringComparison.OrdinalIgnoreCase) || (statement.CommandStart != null && statement.CommandStart.StartsWith("DROP TABLE ", StringComparison.OrdinalIgnoreCase)))
            {
                errorCodes.Add(unchecked((int)DB_E_NOTABLE));
            }

            if (errorCodes.Count > 0)
            {
                ignoreErrors = true;
            }

            // Statements with no tolerated codes run outside any try block, so every error
            // propagates.
            if (!ignoreErrors)
            {
                base.RunStatement(statement);
                return;
            }

            try
            {
                base.RunStatement(statement);
            }
            catch (Exception ex)
            {
                // An error is swallowed only when its InnerException is a SqlCeException with a
                // listed HResult. Anything else is rethrown with throw, which keeps the original
                // stack trace.
                SqlCeException e = ex.InnerException as SqlCeException;
                if (e != null)
                {
                    foreach (int code in errorCodes)
                    {
                        if (code == e.HResult)
                        {
                            return;
                        }
                    }
                }
                throw;
            }
        }
    }
}
