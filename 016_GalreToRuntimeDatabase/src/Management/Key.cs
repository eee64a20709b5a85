/*
 * Describes one index or key of a table, built from schema rows whose columns such as INDEX_NAME,
 * UNIQUE or PRIMARY_KEY are read only when present. The first row sets the name and flags through
 * Construct. Every later row passed to AddColumn is kept in the schema-row list. When a row's
 * COLUMN_NAME matches a column of the parent table, that column joins the key's column set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing.Design;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management {
    [DebuggerDisplay("Name={Name} PK={IsPrimary} FK={IsForeign} UK={IsUnique} Clustered={IsClustered} CascadeDelete={CascadeDelete}")]
    public class Key : DataObject {
        /// <summary>
        /// Holds every row fed in, including rows whose column could not be matched, so SchemaRows
        /// exposes the raw schema data.
        /// </summary>
        private readonly List<DataRow> _schemaRows;
        private readonly NamedCollection<Column> _columns;

        public Key(Table table)
            : this(table, null) {
        }

        /// <summary>
        /// With a null row only the empty lists are set up, and the name and flags keep their
        /// defaults until set directly.
        /// </summary>
        public Key(Table table, DataRow row)
            : base(table) {
            _schemaRows = new List<DataRow>(1);
            _columns = new NamedCollection<Column>(this);

            ReferencedTable = null;

            if (row != null) {
                _schemaRows.Add(row);
                Construct(row);
            }
        }

        protected void AddSchemaRow(DataRow row) {
            _schemaRows.Add(row);
        }

        public virtual void AddColumn(DataRow row) {
            if (row == null) {
                throw new ArgumentNullException(nameof(row));
            }

            AddSchemaRow(row);

            // A row is still kept as a schema row but adds no column if its schema table has no
            // COLUMN_NAME column, if the name is empty, or if the parent table lacks that column.
            if (row.Table.Columns["COLUMN_NAME"] != null) {
                string columnName = row["COLUMN_NAME"] as string;
                if (!string.IsNullOrEmpty(columnName)) {
                    if (Parent.Columns.Contains(columnName)) {
                        _columns.Add(Parent.Columns[columnName]);
                    }
                }
            }
        }

        [ReadOnly(true)]
        public virtual bool IsClustered { get; set; }

        [ReadOnly(true)]
        public virtual bool IsForeign { get; set; }

        [ReadOnly(true)]
        public virtual bool CascadeDelete { get; set; }

        [ReadOnly(true)]
        public virtual bool IsUnique { get; set; }

        [ReadOnly(true)]
        public virtual bool IsPrimary { get; set; }

        protected override string GetKey() {
            return Name;
        }

        protected virtual void Construct(DataRow row) {
            // INDEX_NAME is the only column read unconditionally. Each flag below is read only if
            // its column exists, falling back to false through ChangeType, and otherwise stays at
            // its default.
            Name = (string)row["INDEX_NAME"];

            if (row.Table.Columns["CLUSTERED"] != null) {
                IsClustered = ConvertUtilities.ChangeType(row["CLUSTERED"], false);
            }

            if (row.Table.Columns["UNIQUE"] != null) {
                IsUnique = ConvertUtilities.ChangeType(row["UNIQUE"], false);
            }

            // Schema tables name the primary flag either PRIMARY_KEY or PRIMARY, and PRIMARY_KEY
            // wins when both exist.
            if (row.Table.Columns["PRIMARY_KEY"] != null) {
                IsPrimary = ConvertUtilities.ChangeType(row["PRIMARY_KEY"], false);
            } else if (row.Table.Columns["PRIMARY"] != null) {
                IsPrimary = ConvertUtilities.ChangeType(row["PRIMARY"], false);
            }

            // column
            AddColumn(row);
        }

        [Browsable(false)]
        public DataRow[] SchemaRows => _schemaRows.ToArray();

        [ReadOnly(true)]
        public virtual Table ReferencedTable { get; set; }

        public new Table Parent => (Table)base.Parent;

        [Editor(typeof(ReadOnlyCollectionEditor), typeof(UITypeEditor))]
        public virtual NamedCollection<Column> Columns => _columns;
    }
}
