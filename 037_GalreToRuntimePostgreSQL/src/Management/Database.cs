/*
 * Wraps one PostgreSQL database for the shared management model. The constructor strips
 * "application name" from the connection string and reads the database name and the systables flag
 * from it, and NewConnection hands that string to Npgsql. Exists, IsConnected and the Product*
 * properties all go through ReadInformation, which runs SELECT version(), keeps the product text
 * and sets the _exists, _isConnected and _informationRead flags. Create refreshes those flags and
 * Remove clears them. Both temporarily take the database out of the connection string so CREATE or
 * DROP runs against the server, then put it back. Index metadata is fetched once into two cached
 * tables that tables filter for themselves, and RunStatement turns server errors into messages
 * that point at the failing line.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.PostgreSQL.Resources;
using Npgsql;

namespace GalreTo.Runtime.PostgreSQL.Management
{
    /// <summary>
    /// Provides access to a specific PostgreSQL database.
    /// </summary>
    public partial class Database : GalreTo.Runtime.Database.Management.Database
    {
        /// <summary>
        /// Set only by ReadInformation, which runs one query and marks the database as existing
        /// when it succeeds; Remove clears it.
        /// </summary>
        private bool _exists;
        /// <summary>
        /// Set together with _exists by ReadInformation and cleared by Remove; IsConnected reads it
        /// only after ReadInformation, so a failed query reaches the caller as an exception rather
        /// than as false.
        /// </summary>
        private bool _isConnected;
        /// <summary>
        /// Lets ReadInformation skip the version query after its first success until Create forces
        /// a refresh or Remove clears it; it stays false when the query throws, so the next call
        /// tries again.
        /// </summary>
        private bool _informationRead;

        /// <summary>
        /// Caches for the Indexes and IndexColumns schema collections, filled on first use by
        /// AllIndexes and AllIndexColumns and shared by the key lookups of every table.
        /// </summary>
        private DataTable _allIndexes;
        private DataTable _allIndexColumns;

        /// <summary>
        /// Parsed from ProductVersion by the Version property and kept once a parse succeeds.
        /// </summary>
        private Version _version;

        public Database(string connectionString)
            : base(FilterConnectionString(connectionString))
        {
            // The name comes from the database or db connection-string key, or is null when
            // neither is present; Create and Remove quote it into their SQL.
            Name = GetConnectionStringValueOfAny<string>(null, "database", "db");
            // systables defaults to false, which makes MustInclude leave out tables in pg_catalog
            // and information_schema.
            ShowSystemTables = GetConnectionStringValue("systables", false);
        }

        public override string EndOfStatementToken
        {
            get
            {
                return "//";
            }
        }

        /// <summary>
        /// Parses the string into items, drops the application name item and rebuilds the string
        /// before the base class stores it, so NewConnection never passes that setting on.
        /// </summary>
        private static string FilterConnectionString(string connectionString)
        {
            var items = ParseConnectionString(connectionString);
            items.Remove("application name");
            return BuildConnectionString(items);
        }

        /// <summary>
        /// Gets a boolean indicating whether the system tables should be shown.
        /// </summary>
        public bool ShowSystemTables
        {
            get;
            private set;
        }

        /// <summary>
        /// Doubles each double quote so the text can sit inside a quoted identifier, for example
        /// a"b becomes a""b; null or empty input is returned unchanged.
        /// </summary>
        public static string EscapeIdentifierDouble(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return text.Replace("\"", "\"\"");
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a SQL string literal, for example
        /// a'b becomes a''b; null or empty input is returned unchanged.
        /// </summary>
        public static string EscapeIdentifierSingle(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return text.Replace("'", "''");
        }

        /// <summary>
        /// Gets a <see cref="Database"/> which owns this <see cref="Database"/>.
        /// </summary>
        public new Database Parent
        {
            get
            {
                return (Database)base.Parent;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="CodeFluent.Runtime.Database.Management.Table"/> should be included into the database model.
        /// </summary>
        /// <param name="table">A <see cref="CodeFluent.Runtime.Database.Management.Table"/> candidate for inclusion.</param>
        /// <returns><b>true</b> if the table should be included; otherwise <b>false</b>.</returns>
        protected override bool MustInclude(GalreTo.Runtime.Database.Management.Table table)
        {
            // Tables in either system schema are dropped here unless ShowSystemTables is set; when
            // it is set, and for every other table, the base rule decides.
            if (table.Schema == "pg_catalog" || table.Schema == "information_schema")
            {
                if (!this.ShowSystemTables)
                {
                    return false;
                }
            }

            return base.MustInclude(table);
        }

        public string FullVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Builds the quoted form that Key uses to look up referenced tables: schema public and
        /// name a"b give "public"."a""b", and a null schema gives just "a""b".
        /// </summary>
        public override string GetTableFullName(string schema, string name)
        {
            if (schema == null)
            {
                return "\"" + EscapeIdentifierDouble(name) + "\"";
            }

            return "\"" + EscapeIdentifierDouble(schema) + "\".\"" + EscapeIdentifierDouble(name) + "\"";
        }

        public override IDbConnection NewConnection()
        {
            return new NpgsqlConnection(ConnectionString);
        }

        public override bool Exists
        {
            get
            {
                // With no connection string there is nothing to query, so false is returned
                // without raising anything.
                if (string.IsNullOrEmpty(ConnectionString))
                {
                    return false;
                }

                // ReadInformation sets _exists only when it succeeds; on failure the error is
                // stored in LastError and then sorted below.
                try
                {
                    this.ReadInformation(false);
                }
                catch (NpgsqlException ex)
                {
                    this.LastError = ex;
                    // Errors that carry no server SQL state are rethrown as they are. State 3D000
                    // is swallowed, so the still-false _exists is returned. Any other state is
                    // wrapped with the invalidCnx message.
                    if ((ex as PostgresException)?.SqlState == null)
                    {
                        throw;
                    }
                    else if (string.Compare(((PostgresException)ex).SqlState, "3d000", StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        throw new CodeFluentRuntimePostgreSQLException(SR.GetString("invalidCnx"), ex);
                    }
                }

                return this._exists;
            }
        }

        public override string ProductInformation
        {
            get
            {
                // The product properties return null instead of throwing when Exists is false;
                // calling Exists also runs the version query that fills them.
                if (this.Exists)
                {
                    return base.ProductInformation;
                }

                return null;
            }
        }
        
        public override string ProductName
        {
            get
            {
                if (this.Exists)
                {
                    return base.ProductName;
                }

                return null;
            }
        }

        public override string ProductVersion
        {
            get
            {
                if (this.Exists)
                {
                    return base.ProductVersion;
                }

                return null;
            }
        }

        public virtual Version Version
        {
            get
            {
                // Only a successful parse is cached: while ProductVersion is null, Split throws,
                // the empty catch leaves _version null and the next read tries again.
                if (this._version == null)
                {
                    try
                    {
                        // Takes the first space-separated word, so a ProductVersion of 1.2 on Y
                        // gives Version 1.2; a word that Version cannot parse is swallowed the
                        // same way and leaves null.
                        var items = this.ProductVersion.Split(new char[] { ' ' });
                        if (items.Length > 0)
                        {
                            this._version = new Version(items[0]);
                        }
                    }
                    catch
                    {
                    }
                }

                return this._version;
            }
        }

        public override bool IsConnected
        {
            get
            {
                // Unlike Exists, this catches nothing, so a failed version query reaches the
                // caller.
                this.ReadInformation(false);
                return this._isConnected;
            }
        }

        /// <summary>
        /// Runs SELECT version() at most once unless refresh is true. The full text is stored as
        /// ProductInformation, and the text between the first space and the next comma becomes
        /// ProductVersion. For X 1.2 on Y, Z the space is at index 1 and the comma at index 10, so
        /// Substring(2, 8) gives 1.2 on Y.
        /// </summary>
        private void ReadInformation(bool refresh)
		{
            if (this._informationRead && !refresh)
            {
                return;
            }

			base.ProductInformation = this.ExecuteScalar<string>(CommandType.Text, "SELECT version();");
			base.ProductName = "PostgreSQL";

            if (base.ProductInformation != null)
            {
                var versionStart = base.ProductInformation.IndexOf(' ');
                if (versionStart > 0)
                {
                    var versionEnd = base.ProductInformation.IndexOf(',', versionStart + 1);
                    if (versionEnd > 0)
                    {
                        this.ProductVersion = base.ProductInformation.Substring(versionStart + 1, versionEnd - versionStart - 1).Trim();
                    }
                }
            }

			// The flags are set only after the query returns; if it throws they keep their old
			// values and the next call queries again.
			this._exists = true;
			this._isConnected = true;
			this._informationRead = true;
		}

        /// <summary>
        /// Keeps a metadata row only when its table_schema and table_name both equal the requested
        /// values exactly, case included.
        /// </summary>
        private static bool IsTableMatch(DataRow row, string schema, string table)
        {
            var rowSchema = row["table_schema"] as string;
            if (string.IsNullOrEmpty(schema) != string.IsNullOrEmpty(rowSchema))
            {
                return false;
            }

            if (rowSchema != schema)
            {
                return false;
            }

            var rowTable = row["table_name"] as string;
            return rowTable == table;
        }

        /// <summary>
        /// Lazily yields the cached index rows of one table; Table.GetKeys turns each into a Key or
        /// merges it into a key of the same name.
        /// </summary>
        internal IEnumerable<DataRow> GetIndexes(string schema, string table)
        {
            foreach (DataRow row in this.AllIndexes.Rows)
            {
                if (IsTableMatch(row, schema, table))
                {
                    yield return row;
                }
            }
        }

        /// <summary>
        /// Lazily yields the cached index-column rows of one table; Table.GetKeys attaches each to
        /// the key named by its index_name.
        /// </summary>
        internal IEnumerable<DataRow> GetIndexColumns(string schema, string table)
        {
            foreach (DataRow row in this.AllIndexColumns.Rows)
            {
                if (IsTableMatch(row, schema, table))
                {
                    yield return row;
                }
            }
        }

        private DataTable AllIndexes
        {
            get
            {
                // Fetched through the base GetSchema on first use and then reused for every table.
                return this._allIndexes ?? (this._allIndexes = this.GetSchema("Indexes"));
            }
        }

        public DataTable AllIndexColumns
        {
            get
            {
                return this._allIndexColumns ?? (this._allIndexColumns = this.GetSchema("IndexColumns"));
            }
        }

		public override void Create()
		{
            if (this.Exists)
            {
                throw new CodeFluentRuntimePostgreSQLException("The database already exists");
            }

            // connect without a database to be able to create it
            var builder = new NpgsqlConnectionStringBuilder(base.ConnectionString);
            // The original database name is saved so that the finally block can put it back even
            // when CREATE fails.
            var database = builder.Database;
            builder.Database = null;
            base.ConnectionString = builder.ConnectionString;

            try
            {
                this.ExecuteNonQuery("CREATE DATABASE \"" + EscapeIdentifierDouble(this.Name) + "\";");
            }
            finally
            {
                // now we restore
                builder.Database = database;
                base.ConnectionString = builder.ConnectionString;
            }

            // Re-runs the version query on the restored connection string, which sets _exists and
            // _isConnected; it throws here if the new database cannot be reached.
            this.ReadInformation(true);

            this.ClearPools();
        }

        public override void Remove()
        {
            // Pooled connections to the database would make the DROP fail, so they go first.
            this.ClearPools();

            // As in Create, the database is taken out of the string so the DROP runs on a
            // server-level connection, and it is restored in finally whether or not the DROP
            // succeeds.
            var builder = new NpgsqlConnectionStringBuilder(base.ConnectionString);
            var database = builder.Database;
            builder.Database = null;
            base.ConnectionString = builder.ConnectionString;
            try
            {
                this.ExecuteNonQuery("DROP DATABASE \"" + EscapeIdentifierDouble(this.Name) + "\";");
            }
            finally
            {
                builder.Database = database;
                base.ConnectionString = builder.ConnectionString;
            }

            // Clearing all three flags makes the next Exists or IsConnected run the version query
            // again instead of reporting the dropped database.
            this._exists = false;
            this._isConnected = false;
            this._informationRead = false;
            this.ClearPools();
        }

		protected override GalreTo.Runtime.Database.Management.Table NewTable(DataRow row)
		{
			return new Table(this, row);
		}

        protected override void RunStatement(Statement statement)
        {
            // Statements with no command are skipped without running anything.
            if (statement == null || statement.Command == null)
            {
                return;
            }

            try
            {
                base.RunStatement(statement);
            }
            catch (Exception ex)
            {
                CodeFluentRuntimePostgreSQLException detailed = null;
                // Only a server error carried as the inner exception gets a located message; any
                // other exception goes straight to the bare rethrow.
                var npgsql = ex.InnerException as PostgresException;
                if (npgsql != null)
                {
                    try
                    {
                        // Npgsql reports the error as a 1-based character position in the statement SQL;
                        // this loop finds the line that holds it.
                        var start = npgsql.Position;
                        int? length = null;
                        int characters = 0;
                        int lines = 0;
                        int pos = 0;
                        // Walks the statement's SQL line by line, with pos holding the running
                        // offset at which each line ends.
                        using (var p = new StringReader(npgsql.Statement.SQL))
                        {
                            string line;
                            while ((line = p.ReadLine()) != null)
                            {
                                // Lines were joined with NewLineToken when the script was read.
                                pos += line.Length + this.NewLineToken.Length;
                                if (!length.HasValue && pos >= start)
                                {
                                    // This is the column within the matching line; for example, with
                                    // one-character line ends, lines of 10 and 8 characters with
                                    // start 15 give pos 11 then 20 and length 8-(20-15)=3.
                                    length = line.Length - (pos - start);
                                }

                                // characters counts only the lines before the one that holds the
                                // position, so characters + 1 is that line's 1-based number, while
                                // lines ends as the total line count.
                                if (!length.HasValue)
                                {
                                    characters++;
                                }

                                lines++;
                            }
                        }

                        // When the position lies past the last line, length stays null and the
                        // original exception is rethrown; any failure while building the message
                        // is also ignored in favour of the original.
                        if (length.HasValue)
                        {
                            detailed = new CodeFluentRuntimePostgreSQLException(ConvertUtilities.ExtractText(npgsql.Statement.SQL, length.Value, characters + 1, lines, npgsql.MessageText), npgsql);
                        }
                    }
                    catch
                    {
                    }
                }

                if (detailed != null)
                {
                    throw detailed;
                }

                // throw; rethrows the caught exception with its original stack trace.
                throw;
            }
        }
    }
}
