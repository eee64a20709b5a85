using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing.Design;
using System.Text;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management
{
    /// <summary>
    /// A table read from one row of the provider's "Tables" schema; columns and keys are loaded
    /// lazily on first access and then cached.
    /// </summary>
    [DebuggerDisplay("Name={Name} Schema={Schema} Type={TableType}")]
    public abstract class Table : DataObject
    {
        private string _schema;
        private NamedCollection<Column> _columns;
        private NamedCollection<Key> _keys;
        internal readonly List<Key> _referencingKeys = new List<Key>();

        protected Table(Database database)
            : this(database, null)
        {
        }

        protected Table(Database database, DataRow row)
            : base(database)
        {
            if (row != null)
            {
                Name = (string)row["TABLE_NAME"];
                if (row.Table.Columns["TABLE_SCHEMA"] != null)
                {
                    Schema = row["TABLE_SCHEMA"] as string;
                }

                TableType = GetTableType(row.Table.Columns["TABLE_TYPE"] != null ? row["TABLE_TYPE"] : null);
            }
        }

        public new Database Parent
        {
            get { return (Database)base.Parent; }
        }

        [ReadOnly(true)]
        public virtual string Schema
        {
            get { return _schema; }
            set { _schema = value == String.Empty ? null : value; }
        }

        [ReadOnly(true)]
        public virtual TableType TableType { get; set; }

        public override string FullName
        {
            get { return Parent.GetTableFullName(Schema, Name); }
        }

        [Editor(typeof(ReadOnlyCollectionEditor), typeof(UITypeEditor))]
        public virtual NamedCollection<Column> Columns
        {
            get { return _columns ?? (_columns = GetColumns()); }
        }

        [Editor(typeof(ReadOnlyCollectionEditor), typeof(UITypeEditor))]
        public virtual NamedCollection<Key> Keys
        {
            get { return _keys ?? (_keys = GetKeys()); }
        }

        /// <summary>
        /// The first key marked primary, or null.
        /// </summary>
        public virtual Key PrimaryKey
        {
            get
            {
                foreach (Key key in Keys)
                {
                    if (key.IsPrimary)
                        return key;
                }

                return null;
            }
        }

        /// <summary>
        /// Keys of any table of the database that reference this table.
        /// </summary>
        [Browsable(false)]
        public virtual IList<Key> ReferencingKeys
        {
            get
            {
                Parent.ResolveReferencingKeys(false);
                return _referencingKeys.AsReadOnly();
            }
        }

        /// <summary>
        /// A missing type counts as a table; "view" and "system table" texts are recognised, any
        /// other text is Unspecified.
        /// </summary>
        protected virtual TableType GetTableType(object tableType)
        {
            string text = tableType as string;
            if (text == null)
                return TableType.Table;

            if (String.Compare(text, "TABLE", StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(text, "BASE TABLE", StringComparison.OrdinalIgnoreCase) == 0)
                return TableType.Table;

            if (String.Compare(text, "VIEW", StringComparison.OrdinalIgnoreCase) == 0)
                return TableType.View;

            if (String.Compare(text, "SYSTEM TABLE", StringComparison.OrdinalIgnoreCase) == 0)
                return TableType.SystemTable;

            return TableType.Unspecified;
        }

        protected abstract Column NewColumn(DataRow row, int index);

        protected abstract string[] GetColumnsRestriction();

        protected abstract string[] GetKeysRestriction();

        protected virtual Key NewKey(DataRow row)
        {
            return new Key(this, row);
        }

        protected virtual bool MustInclude(Column column)
        {
            return true;
        }

        protected virtual bool MustInclude(Key key)
        {
            return true;
        }

        /// <summary>
        /// Columns come from the "Columns" schema, in row order, and are then sorted by SortOrder.
        /// </summary>
        protected virtual NamedCollection<Column> GetColumns()
        {
            NamedCollection<Column> columns = new NamedCollection<Column>(this);
            DataTable schemaColumns = Parent.GetSchema("Columns", GetColumnsRestriction());
            int index = 0;

            foreach (DataRow row in schemaColumns.Rows)
            {
                Column column = NewColumn(row, index++);

                if (column != null && MustInclude(column) && !columns.Contains(((IKeyable)column).Key))
                    columns.Add(column);
            }

            columns.Sort();
            return columns;
        }

        /// <summary>
        /// Keys come from the "Indexes" schema; a row whose key name is already known adds its
        /// column to that key.
        /// </summary>
        protected virtual NamedCollection<Key> GetKeys()
        {
            NamedCollection<Key> keys = new NamedCollection<Key>(this);
            DataTable schemaKeys = Parent.GetSchema("Indexes", GetKeysRestriction());

            foreach (DataRow row in schemaKeys.Rows)
            {
                Key key = NewKey(row);

                if (key == null || !MustInclude(key))
                    continue;

                if (keys.Contains(key.Name))
                {
                    keys[key.Name].AddColumn(row);
                }
                else
                {
                    keys.Add(key);
                }
            }

            return keys;
        }

        /// <summary>
        /// Format of a select of the first rows: {0} is the row count, {1} the full name and {2}
        /// the plain name. Null when the engine cannot limit a select.
        /// </summary>
        protected virtual string GetTopClause()
        {
            return "select top {0} * from {1}";
        }

        protected virtual string GetTopClauseWithoutBlobs()
        {
            return "select top {0} " + GetColumnsListWithoutBlobs() + " from {1}";
        }

        /// <summary>
        /// Comma separated escaped names of the columns that are no blobs.
        /// </summary>
        protected virtual string GetColumnsListWithoutBlobs()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Column column in Columns)
            {
                if (column.IsBlob)
                    continue;

                if (sb.Length > 0)
                    sb.Append(", ");

                sb.Append(column.EscapedName);
            }

            return sb.ToString();
        }

        protected virtual object CoalesceBlob(object blob)
        {
            return blob;
        }

        protected override string GetKey()
        {
            return FullName;
        }

        public override int CompareTo(DataObject other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            return String.Compare(FullName, other.FullName, StringComparison.Ordinal);
        }
    }
}
