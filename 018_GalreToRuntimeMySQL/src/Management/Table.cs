/*
 * Represents a MySQL table or view in the management model. It keeps the storage engine from the
 * information row, maps TABLE_TYPE text to a TableType, creates MySQL Column objects, and supplies
 * schema restrictions and LIMIT-based sampling queries. Its key list starts from the base keys,
 * gets uniqueness from Database.IsUnique and primary key columns from Column.IsPrimary, and is
 * then extended from the "Foreign Key Columns" collection, creating keys as needed and attaching
 * their referenced tables and columns.
 */
using System;
using System.Data;
using GalreTo.Runtime.Database.Management;

namespace GalreTo.Runtime.MySQL.Management
{
    public class Table : GalreTo.Runtime.Database.Management.Table
    {
        public Table(Database database) : this(database, null)
        {
        }

        public Table(Database database, DataRow row) : base(database, row)
        {
            if (row != null)
            {
                // ENGINE must be present in the row; a DBNull there (as for views) gives a null engine.
                this.Engine = row["ENGINE"] as string;
            }
        }

        public new Database Parent
        {
            get
            {
                return (Database)base.Parent;
            }
        }

        public string Engine
        {
            get;
            private set;
        }

        /// <summary>
        /// Null and "BASE TABLE" give Table, "VIEW" gives View, ignoring case; any other value,
        /// such as "SYSTEM VIEW", gives Undefined.
        /// </summary>
        protected override TableType GetTableType(object tableType)
        {
            String typeName = tableType as string;
            if (typeName == null)
                return TableType.Table;
            if (String.Compare(typeName, "base table", StringComparison.OrdinalIgnoreCase) == 0)
                return TableType.Table;
            if (String.Compare(typeName, "view", StringComparison.OrdinalIgnoreCase) == 0)
                return TableType.View;
            return TableType.Undefined;
        }

        protected override GalreTo.Runtime.Database.Management.Column NewColumn(DataRow row, int index)
        {
            return new Column(this, row, index);
        }

        /// <summary>
        /// Positions follow catalog, schema, table, column; only schema and table are set, so every
        /// column of this table matches.
        /// </summary>
        protected override string[] GetColumnsRestriction()
        {
            return new string[]
            {
                null,
                this.Schema,
                this.Name,
                null,
            };
        }

        protected override string[] GetKeysRestriction()
        {
            return new string[]
            {
                null,
                this.Schema,
                this.Name,
                null,
            };
        }

        /// <summary>
        /// {0} follows LIMIT and so is the row count, for example "select * from `t` limit 10".
        /// </summary>
        protected override string GetTopClause()
        {
            return "select * from {1} limit {0}";
        }

        protected override string GetTopClauseWithoutBlobs()
        {
            return "select " + this.GetColumnsListWithoutBlobs() + " from {1} limit {0}";
        }

        /// <summary>
        /// Base keys come first and get uniqueness and primary columns. Each foreign key column row
        /// then either finds a key by constraint name or creates one, so a constraint over several
        /// columns yields one key whose columns are appended row by row.
        /// </summary>
        protected override NamedCollection<GalreTo.Runtime.Database.Management.Key> GetKeys()
        {
            NamedCollection<Key> foreignKeys = base.GetKeys();

            Database data = this.Parent;
            DataTable moreForeignKeys = data.GetSchema("Foreign Key Columns",
                null,
                this.Schema,
                this.Name,
                null);

            foreach (Key k in foreignKeys)
            {
                // The lookup uses the key's own table schema and name and ignores case; an index
                // not found leaves the key not unique.
                bool isUnique = this.Parent.IsUnique(k.Parent.Schema, k.Parent.Name, k.Name);
                k.IsUnique = isUnique;

                // Primary key columns are added in table column order, taken from
                // Column.IsPrimary.
                if (k.IsPrimary)
                {
                    // Primary here: must create columns list;
                    foreach (Column column in this.Columns)
                    {
                        if (column.IsPrimary)
                            k.Columns.Add(column);
                    }
                }
            }

            // http://msdn.microsoft.com/en-us/library/ms254969(VS.80).aspx
            foreach (DataRow dataRow in moreForeignKeys.Rows)
            {
                // Rows without a constraint name are skipped.
                string foreignKeyName = dataRow["CONSTRAINT_NAME"] as string;
                if (foreignKeyName != null)
                {
                    Key foreignKey = foreignKeys.GetItem(foreignKeyName);
                    if (foreignKey == null)
                    {
                        foreignKey = this.NewKey(null);
                        foreignKey.Name = (string)dataRow["CONSTRAINT_NAME"];
                        foreignKeys.Add(foreignKey);
                    }

                    foreignKey.IsForeign = true;
                    // Set only from the first row of a constraint; later rows of the same key keep
                    // that table.
                    if (foreignKey.ReferencedTable == null)
                    {
                        string referencedTableName = dataRow["REFERENCED_TABLE_NAME"] as string;
                        string referencedSchemaName = dataRow["REFERENCED_TABLE_SCHEMA"] as string;
                        // The referenced table is looked up by its backtick-quoted full name in
                        // the database's Tables collection.
                        foreignKey.ReferencedTable = this.Parent.Tables[data.GetTableFullName(referencedSchemaName, referencedTableName)];
                    }

                    string keyColumnName = dataRow["COLUMN_NAME"] as string;
                    if (keyColumnName != null)
                        foreignKey.Columns.Add(this.Columns[keyColumnName]);
                }
            }

            return foreignKeys;
        }
    }
}
