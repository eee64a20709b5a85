/*
 * Adapts the generic table model to SQLite. It records the schema row's TABLE_ID and
 * TABLE_DEFINITION, and it creates SQLite Column and Key objects through the base class's factory
 * hooks. It also appends foreign keys from the FOREIGNKEYS schema to the keys the base class
 * collects. In addition, it classifies table types, unwraps OLE-wrapped blobs, and supplies
 * LIMIT-based query templates and schema restrictions.
 */
namespace GalreTo.Runtime.SQLite.Management {
    using System;
    using System.Data;
    using GalreTo.Runtime.Database.Management;
    using GalreTo.Runtime.Database.Utilities;

    /// <summary>
    /// Represents a table.
    /// </summary>
    public class Table : GalreTo.Runtime.Database.Management.Table {
        public Table(Database database)
            : this(database, null) {
        }

        public Table(Database database, DataRow row)
            : base(database, row) {
            if (row != null) {
                // Without a TABLE_ID cell, Id falls back to 0; without TABLE_DEFINITION,
                // Definition falls back to null.
                this.Id = row.GetValue<long>("TABLE_ID", 0L);
                this.Definition = row.GetValue<string>("TABLE_DEFINITION", null);
            }
        }

        /// <summary>
        /// Gets the Id.
        /// </summary>
        /// <value>The identifier.</value>
        public virtual long Id {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the definition.
        /// </summary>
        /// <value>The definition.</value>
        public virtual string Definition {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the parent database.
        /// </summary>
        /// <value>The parent database.</value>
        public new Database Parent {
            get { return (Database)base.Parent; }
        }

        protected override GalreTo.Runtime.Database.Management.Key NewKey(DataRow row) {
            return new Key(this, row);
        }

        /// <summary>
        /// Any type string containing system in any case, such as SYSTEM_TABLE, is a system table.
        /// Null, non-string and all other values count as base tables.
        /// </summary>
        protected override TableType GetTableType(object tableType) {
            string table = tableType as string;

            if (table == null) {
                return TableType.BaseTable;
            }

            if (table.IndexOf("system", StringComparison.OrdinalIgnoreCase) >= 0) {
                return TableType.SystemTable;
            }
            else {
                return TableType.BaseTable;
            }
        }

        protected override GalreTo.Runtime.Database.Management.NamedCollection<GalreTo.Runtime.Database.Management.Key> GetKeys() {
            // Keys from the base class come first, and foreign keys from the FOREIGNKEYS schema,
            // restricted to this table's name, are appended after them.
            GalreTo.Runtime.Database.Management.NamedCollection<GalreTo.Runtime.Database.Management.Key> list = base.GetKeys();
            DataTable dt = this.Parent.GetSchema("FOREIGNKEYS", new string[] { null, null, this.Name, null });

            foreach (DataRow r in dt.Rows) {
                Key index = new Key(this, r);
                list.Add(index);
            }

            return list;
        }

        protected override object CoalesceBlob(object blob) {
            // Values that are not byte arrays, and byte arrays that OleObject.IsOleObject does not
            // recognise, pass through unchanged. Only OLE-wrapped data is unwrapped to its inner
            // bytes, and the using block disposes the wrapper afterwards.
            byte[] b = blob as byte[];

            if (b == null) {
                return blob;
            }

            if (!OleObject.IsOleObject(b)) {
                return b;
            }

            using (OleObject oleObject = new OleObject(b)) {
                return oleObject.ToArray();
            }
        }

        protected override string GetTopClause() {
            // In this template, {0} receives the row limit and {2} the table name, which is
            // double-quoted as a SQLite identifier; the row cap is a trailing LIMIT clause.
            return "select * from \"{2}\" limit {0}";
        }

        protected override string GetTopClauseWithoutBlobs() {
            // This is the same template, but it lists only the non-blob columns.
            return "select " + GetColumnsListWithoutBlobs() + " from \"{2}\" limit {0}";
        }

        protected override GalreTo.Runtime.Database.Management.Column NewColumn(DataRow row, int index) {
            return new Column(this, row, index);
        }

        protected override string[] GetColumnsRestriction() {
            // Null entries leave a restriction slot unfiltered, so only the schema and table name
            // narrow the query.
            return new string[] {
                null, this.Schema, this.Name, null
            };
        }

        protected override string[] GetKeysRestriction() {
            return new string[] {
                null, this.Schema, this.Name, null
            };
        }
    }
}
