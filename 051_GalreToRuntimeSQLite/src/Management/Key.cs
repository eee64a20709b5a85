/*
 * Builds a SQLite key from one schema row, which is either an index row or a foreign-key row.
 * Index rows carry INDEX_NAME; their clustered, unique and primary flags are read, then their
 * columns are loaded through a second IndexColumns schema query. Foreign-key rows lack INDEX_NAME
 * and instead take their name, referenced table and single source column straight from the row.
 */
namespace GalreTo.Runtime.SQLite.Management {
    using System.Data;

    using GalreTo.Runtime.Database.Management;
    using GalreTo.Runtime.Database.Utilities;

    /// <summary>
    /// Represents an index.
    /// </summary>
    public class Key : GalreTo.Runtime.Database.Management.Key {
        /// <summary>
        /// Initializes a new instance of the <see cref="Key"/> class.
        /// </summary>
        /// <param name="table">The parent.</param>
        public Key(Table table)
            : this(table, null) {
        }

        public Key(Table table, DataRow row)
            : base(table, row) {
        }

        protected override void Construct(DataRow row) {
            this.Name = row.GetValue<string>("INDEX_NAME", null);

            if (this.Name == null) {
                // A foreign-key row must supply CONSTRAINT_NAME as a string, because the direct
                // cast fails otherwise.
                this.Name = (string)row["CONSTRAINT_NAME"];

                this.IsForeign = true;

                string foreignName = row.GetValue<string>("FKEY_TO_TABLE", null);

                if (foreignName != null) {
                    this.ReferencedTable = this.Parent.Parent.GetNewTable(foreignName);
                }

                string columnName = row.GetValue<string>("FKEY_FROM_COLUMN", null);

                if (columnName != null) {
                    // The source column is added only if the parent table already lists it by that
                    // name; an unknown name leaves the key without columns.
                    GalreTo.Runtime.Database.Management.Column col = this.Parent.Columns.GetItem(columnName);

                    if (col != null) {
                        this.Columns.Add(col);
                    }
                }
            }
            else {
                this.IsClustered = row.GetValue<bool>("CLUSTERED", false);
                this.IsUnique = row.GetValue<bool>("UNIQUE", false);
                this.IsPrimary = row.GetValue<bool>("PRIMARY_KEY", false);
            }

            if (!this.IsForeign) {
                // The restrictions select by table and index name, and the null catalog and schema
                // entries leave those unfiltered.
                DataTable dt = this.Parent.Parent.GetSchema("IndexColumns", new string[] { null, null, this.Parent.Name, this.Name });

                foreach (DataRow r in dt.Rows) {
                    this.AddColumn(r);
                }
            }
        }
    }
}
