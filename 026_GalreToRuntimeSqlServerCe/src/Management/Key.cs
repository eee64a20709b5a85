using System;
using System.Data;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SqlServerCe.Management
{
    /// <summary>
    /// A GalreTo Runtime SQL Server CE database table key.
    /// </summary>
    public class Key : GalreTo.Runtime.Database.Management.Key
    {
        /// <summary>
        /// Initializes a new instance of the Key class.
        /// </summary>
        /// <param name="table">The parent database table.</param>
        public Key(Table table) : this(table, null)
        {
        }

        /// <summary>
        /// Adds a key column.
        /// </summary>
        /// <param name="row">The database schema row.</param>
        public override void AddColumn(DataRow row)
        {
            if (row == null)
            {
                throw new ArgumentNullException("row");
            }

            // The schema row is recorded even when it names no column.
            AddSchemaRow(row);

            string columnName = null;
            if (row.Table.Columns["COLUMN_NAME"] != null)
            {
                columnName = row["COLUMN_NAME"] as string;
                if (!string.IsNullOrEmpty(columnName))
                {
                    // The column must already be loaded on the parent table under this name.
                    GalreTo.Runtime.Database.Management.Column column = Parent.Columns[columnName];
                    Columns.Add(column);

                    // AUTO_UPDATE is a second route to IsIdentity, besides the AUTOINC_INCREMENT
                    // check in Column.
                    if (row.Table.Columns["AUTO_UPDATE"] != null && ConvertUtilities.ChangeType(row["AUTO_UPDATE"], false))
                    {
                        column.IsIdentity = true;
                    }
                }
            }
        }

        /// <summary>
        /// Constructs the key object.
        /// </summary>
        /// <param name="row">The schema row.</param>
        protected override void Construct(DataRow row)
        {
            // Built from one INFORMATION_SCHEMA.INDEXES row. A multi-column index yields one row
            // per column, and Table.GetKeys merges them by name.
            Name = (string)row["INDEX_NAME"];

            IsPrimary = ConvertUtilities.ChangeType(row["PRIMARY_KEY"], false);
            IsUnique = ConvertUtilities.ChangeType(row["UNIQUE"], false);
            IsClustered = ConvertUtilities.ChangeType(row["CLUSTERED"], false);

            // IsForeign is not read from the row here. A plain non-unique index gets no column,
            // and Table.MustInclude drops it anyway.
            if (!IsUnique && !IsForeign && !IsPrimary)
            {
                return;
            }

            AddColumn(row);
        }

        /// <summary>
        /// Initializes a new instance of the Key class.
        /// </summary>
        /// <param name="table">The parent database table.</param>
        /// <param name="row">The database schema row.</param>
        public Key(Table table, DataRow row) : base(table, row)
        {
        }
    }
}
