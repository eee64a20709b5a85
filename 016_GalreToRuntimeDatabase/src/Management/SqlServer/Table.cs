/*
 * Reads a SQL Server table's columns, indexes and foreign keys straight from the sys catalog views
 * through the owning database, instead of from the generic provider schema tables. Columns come
 * back in catalog order with lengths, identity, computed text, default constraint and description.
 * Keys are built first from named indexes and then from foreign keys, and the rows of one key are
 * merged into it by name. Foreign keys resolve their referenced table through the database, and
 * the filtered key lists rely on the database's referencing-key resolution.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace GalreTo.Runtime.Database.Management.SqlServer
{
    /// <summary>
    /// A SQL Server table; columns and keys are read from the catalog views, which also give
    /// identity, computed and default constraint details.
    /// </summary>
    public class Table : Management.Table
    {
        public Table(Database database)
            : this(database, null)
        {
        }

        public Table(Database database, DataRow row)
            : base(database, row)
        {
        }

        public new Database Parent
        {
            get { return (Database)base.Parent; }
        }

        /// <summary>
        /// Foreign keys of the database that reference this table.
        /// </summary>
        public virtual IEnumerable<Management.Key> ReferencingForeignKeys
        {
            get
            {
                // Reads ReferencingKeys, which first asks the database to resolve referencing
                // keys. Because this is an iterator, the filter runs again on each enumeration.
                foreach (Management.Key key in ReferencingKeys)
                {
                    if (key.IsForeign)
                        yield return key;
                }
            }
        }

        /// <summary>
        /// The schema, under the name SQL Server 2000 gave it.
        /// </summary>
        public virtual string Owner
        {
            // Same value as Schema; OwnerFullName likewise returns FullName unchanged.
            get { return Schema; }
        }

        public virtual string OwnerFullName
        {
            get { return FullName; }
        }

        /// <summary>
        /// Foreign keys of this table.
        /// </summary>
        public virtual IEnumerable<Management.Key> ForeignKeys
        {
            get
            {
                foreach (Management.Key key in Keys)
                {
                    if (key.IsForeign)
                        yield return key;
                }
            }
        }

        /// <summary>
        /// Name of the unique index the full-text index of the table uses, or null.
        /// </summary>
        public virtual string FullTextIndexName
        {
            get
            {
                const string sql = "SELECT i.name FROM sys.fulltext_indexes f INNER JOIN sys.indexes i ON i.object_id = f.object_id AND i.index_id = f.unique_index_id WHERE f.object_id = OBJECT_ID(@name)";
                // OBJECT_ID yields NULL for a name it cannot resolve, so the query then matches no
                // row.
                return Parent.ExecuteScalar<string>(sql, null, new SqlParameter("@name", FullName));
            }
        }

        protected override string[] GetColumnsRestriction()
        {
            // Four restriction slots with the schema and table name filled in and the first and
            // last left open, in the order the Columns and Indexes schema collections take them.
            return new string[] { null, Schema, Name, null };
        }

        protected override string[] GetKeysRestriction()
        {
            return new string[] { null, Schema, Name, null };
        }

        protected override Management.Column NewColumn(DataRow row, int index)
        {
            return new Column(this, row, index);
        }

        protected override Management.Key NewKey(DataRow row)
        {
            return new Key(this, row);
        }

        protected override NamedCollection<Management.Column> GetColumns()
        {
            // For nchar and nvarchar, sys.columns gives max_length in bytes, so it is halved:
            // nvarchar(50) stores 100 and reports 50. The > 0 test leaves -1, the value for (max),
            // unhalved. The aliases give each row the column names the column constructor reads.
            const string sql = "SELECT c.name AS COLUMN_NAME, ty.name AS DATA_TYPE, c.column_id AS ORDINAL_POSITION, c.is_nullable AS IS_NULLABLE, " +
                "CASE WHEN ty.name IN ('nchar', 'nvarchar') AND c.max_length > 0 THEN c.max_length / 2 ELSE c.max_length END AS CHARACTER_MAXIMUM_LENGTH, " +
                "c.precision AS NUMERIC_PRECISION, c.scale AS NUMERIC_SCALE, c.is_identity AS IS_IDENTITY, c.is_rowguidcol AS IS_ROWGUIDCOL, " +
                "cc.definition AS COMPUTED_TEXT, dc.name AS DEFAULT_NAME, dc.definition AS COLUMN_DEFAULT, CAST(ep.value AS nvarchar(max)) AS DESCRIPTION " +
                "FROM sys.columns c INNER JOIN sys.types ty ON ty.user_type_id = c.user_type_id " +
                "LEFT JOIN sys.computed_columns cc ON cc.object_id = c.object_id AND cc.column_id = c.column_id " +
                "LEFT JOIN sys.default_constraints dc ON dc.object_id = c.default_object_id " +
                "LEFT JOIN sys.extended_properties ep ON ep.major_id = c.object_id AND ep.minor_id = c.column_id AND ep.name = 'MS_Description' " +
                "WHERE c.object_id = OBJECT_ID(@name) ORDER BY c.column_id";

            NamedCollection<Management.Column> columns = new NamedCollection<Management.Column>(this);
            int index = 0;
            foreach (DataRow row in Parent.ToDataTable(sql, new SqlParameter("@name", FullName)).Rows)
            {
                // The index grows for every row, even one that MustInclude then drops, so it
                // follows the catalog position. Unlike the base version, no duplicate check or
                // sort follows.
                Management.Column column = NewColumn(row, index++);
                if (MustInclude(column))
                    columns.Add(column);
            }

            return columns;
        }

        protected override NamedCollection<Management.Key> GetKeys()
        {
            // Only named indexes are read, ordered by index and key ordinal, so the rows of one
            // index arrive together and its columns come in key order.
            const string indexSql = "SELECT i.name AS INDEX_NAME, c.name AS COLUMN_NAME, i.is_primary_key AS PRIMARY_KEY, i.is_unique AS [UNIQUE], " +
                "CAST(CASE WHEN i.type = 1 THEN 1 ELSE 0 END AS bit) AS CLUSTERED " +
                "FROM sys.indexes i INNER JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id " +
                "INNER JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id " +
                "WHERE i.object_id = OBJECT_ID(@name) AND i.name IS NOT NULL ORDER BY i.index_id, ic.key_ordinal";
            const string foreignSql = "SELECT fk.name AS INDEX_NAME, c.name AS COLUMN_NAME, fk.delete_referential_action AS DELETE_ACTION, " +
                "SCHEMA_NAME(rt.schema_id) AS REFERENCED_SCHEMA, rt.name AS REFERENCED_NAME " +
                "FROM sys.foreign_keys fk INNER JOIN sys.foreign_key_columns fkc ON fkc.constraint_object_id = fk.object_id " +
                "INNER JOIN sys.columns c ON c.object_id = fkc.parent_object_id AND c.column_id = fkc.parent_column_id " +
                "INNER JOIN sys.tables rt ON rt.object_id = fk.referenced_object_id " +
                "WHERE fk.parent_object_id = OBJECT_ID(@name) ORDER BY fk.name, fkc.constraint_column_id";

            NamedCollection<Management.Key> keys = new NamedCollection<Management.Key>(this);
            foreach (DataRow row in Parent.ToDataTable(indexSql, new SqlParameter("@name", FullName)).Rows)
            {
                string name = (string)row["INDEX_NAME"];
                // The first row of an index builds the key, and later rows with the same name only
                // add their column. A key refused by MustInclude is never stored, so each of its
                // later rows is offered again as a new key.
                if (keys.Contains(name))
                {
                    keys[name].AddColumn(row);
                }
                else
                {
                    Management.Key key = NewKey(row);
                    if (MustInclude(key))
                        keys.Add(key);
                }
            }

            foreach (DataRow row in Parent.ToDataTable(foreignSql, new SqlParameter("@name", FullName)).Rows)
            {
                string name = (string)row["INDEX_NAME"];
                // A foreign key row whose name is already present only adds its column, which is
                // how multi-column foreign keys are put together.
                if (keys.Contains(name))
                {
                    keys[name].AddColumn(row);
                    continue;
                }

                Management.Key key = NewKey(row);
                key.IsForeign = true;
                // A delete_referential_action of 1 is CASCADE in SQL Server; SET NULL and SET
                // DEFAULT leave CascadeDelete false.
                key.CascadeDelete = Convert.ToInt32(row["DELETE_ACTION"]) == 1;
                // The referenced table is looked up through the database by the schema and name
                // taken from the catalog.
                key.ReferencedTable = Parent.GetTable((string)row["REFERENCED_SCHEMA"], (string)row["REFERENCED_NAME"]);
                if (MustInclude(key))
                    keys.Add(key);
            }

            return keys;
        }
    }
}
