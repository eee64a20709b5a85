using System;
using System.Data;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Database.Utilities;

namespace GalreTo.Runtime.SqlServerCe.Management
{
    /// <summary>
    /// A GalreTo Runtime SQL Server CE database table.
    /// </summary>
    public class Table : GalreTo.Runtime.Database.Management.Table
    {
        /// <summary>
        /// Initializes a new instance of the Table class.
        /// </summary>
        /// <param name="database">The parent database.</param>
        public Table(Database database) : this(database, null)
        {
        }

        /// <summary>
        /// Gets a value indicating whether the specified key should be included in the base schema.
        /// </summary>
        /// <param name="key">The key to check.</param>
        /// <returns>true if the key should be included; otherwise, false.</returns>
        protected override bool MustInclude(GalreTo.Runtime.Database.Management.Key key)
        {
            // Plain indexes are excluded before the base rules apply, matching the early return in
            // Key.Construct.
            if (!key.IsUnique && !key.IsForeign && !key.IsPrimary)
            {
                return false;
            }
            return base.MustInclude(key);
        }

        /// <summary>
        /// Gets the key restrictions.
        /// </summary>
        /// <returns></returns>
        protected override string[] GetKeysRestriction()
        {
            // With no restriction, keys are not loaded through the base path; GetKeys queries the
            // schema views directly.
            return null; // keys are fetched using schema reading
        }

        /// <summary>
        /// Gets the column restrictions.
        /// </summary>
        /// <returns></returns>
        protected override string[] GetColumnsRestriction()
        {
            // Restriction order is catalog, schema, table, column. Slots 0 and 3 stay null, so
            // every column of this table in any catalog matches.
            string[] restrictions = new string[4];
            restrictions[1] = Schema;
            restrictions[2] = Name;
            return restrictions;
        }

        /// <summary>
        /// Initializes a new instance of the Table class.
        /// </summary>
        /// <param name="database">The parent database.</param>
        /// <param name="row">The database schema row.</param>
        public Table(Database database, DataRow row) : base(database, row)
        {
        }

        /// <summary>
        /// Creates a new system column.
        /// </summary>
        /// <param name="row">The database schema row.</param>
        /// <param name="index">The index of the column.</param>
        protected override GalreTo.Runtime.Database.Management.Column NewColumn(DataRow row, int index)
        {
            return new Column(this, row, index);
        }

        /// <summary>
        /// Doubles single quotes so names can sit inside quoted SQL literals: O'Brien becomes
        /// O''Brien. Null stays null, and concatenation then treats it as an empty string.
        /// </summary>
        private static string EscapeLiteral(string text)
        {
            if (text == null)
            {
                return null;
            }
            return text.Replace("'", "''");
        }

        /// <summary>
        /// Gets the columns collection.
        /// </summary>
        /// <returns></returns>
        protected override NamedCollection<GalreTo.Runtime.Database.Management.Column> GetColumns()
        {
            NamedCollection<GalreTo.Runtime.Database.Management.Column> columns = new NamedCollection<GalreTo.Runtime.Database.Management.Column>(this);
            DataTable table;

            string sql;
            // dump all columns
            using (IDbConnection c = Parent.NewConnection())
            {
                sql = "SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME='" + EscapeLiteral(Name) + "'";
                if (!string.IsNullOrEmpty(Schema))
                {
                    sql = sql + " AND TABLE_SCHEMA='" + EscapeLiteral(Schema) + "'";
                }
                table =
                    DatabaseUtilities.LoadDataTable(sql, c);
            }

            GalreTo.Runtime.Database.Management.Column column;
            foreach (DataRow row in table.Rows)
            {
                // Columns are indexed 0, 1, 2 in the order they are read, before Sort reorders the
                // collection.
                column = NewColumn(row, columns.Count);
                columns.Add(column);
            }
            columns.Sort();
            return columns;
        }

        /// <summary>
        /// Gets the keys collection.
        /// </summary>
        /// <returns></returns>
        protected override NamedCollection<GalreTo.Runtime.Database.Management.Key> GetKeys()
        {
            NamedCollection<GalreTo.Runtime.Database.Management.Key> keys = new NamedCollection<GalreTo.Runtime.Database.Management.Key>(this);
            DataTable table;

            string sql;
            // dump all keys
            using (IDbConnection c = Parent.NewConnection())
            {
                sql = "SELECT * FROM INFORMATION_SCHEMA.INDEXES WHERE TABLE_NAME='" + EscapeLiteral(Name) + "'";
                if (!string.IsNullOrEmpty(Schema))
                {
                    sql = sql + " AND TABLE_SCHEMA='" + EscapeLiteral(Schema) + "'";
                }
                table = DatabaseUtilities.LoadDataTable(sql, c);
            }

            GalreTo.Runtime.Database.Management.Key key;
            foreach (DataRow row in table.Rows)
            {
                // INDEXES returns one row per index column. The first row of a name creates the
                // key; later rows only add their column to it. For example, an index over (A, B)
                // gives two rows and one key with two columns.
                key = NewKey(row);
                if (MustInclude(key))
                {
                    if (keys.Contains(key.Name))
                    {
                        keys[key.Name].AddColumn(row);
                    }
                    else
                    {
                        keys.Add(key);
                    }
                }
            }

            // Foreign keys come from a second view and are appended after the index-based keys.
            using (IDbConnection c = Parent.NewConnection())
            {
                // foreign keys
                sql = "SELECT * FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS WHERE CONSTRAINT_TABLE_NAME='" + EscapeLiteral(Name) + "'";
                if (!string.IsNullOrEmpty(Schema))
                {
                    sql = sql + " AND CONSTRAINT_SCHEMA='" + EscapeLiteral(Schema) + "'";
                }
                table =
                    DatabaseUtilities.LoadDataTable(sql, c);
            }

            foreach (DataRow row in table.Rows)
            {
                Key k = new Key(this);
                k.Name = (string)row["CONSTRAINT_NAME"];
                k.IsForeign = true;

                if (table.Columns["DELETE_RULE"] != null)
                {
                    string deleteRule = row["DELETE_RULE"] as string;
                    // Only a rule equal to "cascade", in any case, sets CascadeDelete. A null rule
                    // compares unequal and gives false.
                    k.CascadeDelete = (string.Compare(deleteRule, "cascade", StringComparison.OrdinalIgnoreCase) == 0);
                }

                string uqTableSchema = row["UNIQUE_CONSTRAINT_SCHEMA"] as string;
                // The referenced table is looked up by bracketed name, for example "[Orders]", or
                // "[dbo].[Orders]" when a schema is present.
                string uqTableName = "[" + ((string)row["UNIQUE_CONSTRAINT_TABLE_NAME"]) + "]";
                if (!string.IsNullOrEmpty(uqTableSchema))
                {
                    uqTableName = "[" + uqTableSchema + "]." + uqTableName;
                }

                k.ReferencedTable = Parent.Tables[uqTableName];

                DataTable fkColumnsTable;
                // foreign key columns
                using (IDbConnection c = Parent.NewConnection())
                {
                    // Key columns are filtered by constraint name only and are added in the order
                    // the rows come back. Each foreign key opens its own connection.
                    sql = "SELECT * FROM INFORMATION_SCHEMA.KEY_COLUMN_USAGE WHERE CONSTRAINT_NAME='" + EscapeLiteral(k.Name) + "'";
                    fkColumnsTable =
                        DatabaseUtilities.LoadDataTable(sql, c);
                }

                foreach (DataRow fkColumnRow in fkColumnsTable.Rows)
                {
                    string columnName = (string)fkColumnRow["COLUMN_NAME"];
                    // Each foreign key column must exist in this table's Columns.
                    k.Columns.Add(Columns[columnName]);
                }

                keys.Add(k);
            }
            return keys;
        }
    }
}
