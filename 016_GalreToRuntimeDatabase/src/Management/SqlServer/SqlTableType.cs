/*
 * Describes a user-defined SQL Server table type and its columns for the database it belongs to.
 * Each column is built from one schema row, taking its name, nullability, length and a mapped type
 * chosen by the owning database's server version. Columns are keyed by name, and the type by its
 * schema-qualified full name.
 */
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing.Design;
using GalreTo.Runtime.Database.Utilities;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.Database.Management.SqlServer
{
    /// <summary>
    /// A user-defined SQL Server table type.
    /// </summary>
    [DebuggerDisplay("Name={Name} Schema={Schema}")]
    public class SqlTableType : DataObject
    {
        private readonly NamedCollection<SqlTableTypeColumn> _columns;

        public SqlTableType(Database database, string schema, string name)
            : base(database)
        {
            _columns = new NamedCollection<SqlTableTypeColumn>(this);
            Schema = schema;
            Name = name;
        }

        public new Database Parent
        {
            get { return (Database)base.Parent; }
        }

        [ReadOnly(true)]
        public virtual string Schema { get; set; }

        public override string FullName
        {
            // Built by the database's own naming rule, so a table type's full name has the same
            // shape as a table's, and it also serves as the collection key.
            get { return Parent.GetTableFullName(Schema, Name); }
        }

        [Editor(typeof(ReadOnlyCollectionEditor), typeof(UITypeEditor))]
        public virtual NamedCollection<SqlTableTypeColumn> Columns
        {
            get { return _columns; }
        }

        protected override string GetKey()
        {
            return FullName;
        }
    }

    /// <summary>
    /// A column of a <see cref="SqlTableType"/>.
    /// </summary>
    [DebuggerDisplay("Name={Name} Type={GalreToType}")]
    public class SqlTableTypeColumn : DataObject
    {
        public SqlTableTypeColumn(SqlTableType type, DataRow row, int index)
            : base(type)
        {
            Name = (string)row["COLUMN_NAME"];
            SortOrder = index;
            // The mapping gets the server version of the database that owns the type, so one
            // DATA_TYPE text can give different mapped types on different versions. Precision and
            // scale are then set on the returned object.
            GalreToType = Column.GetSqlServerGalreToType(row.GetValue<string>("DATA_TYPE", null), type.Parent.Version);
            GalreToType.Precision = row.GetValue<int?>("NUMERIC_PRECISION", null);
            GalreToType.Scale = row.GetValue<int?>("NUMERIC_SCALE", null);
            IsNullable = row.GetValue("IS_NULLABLE", false);
            // int.MaxValue is the default handed to GetValue for the length, and false is the
            // default for nullability.
            MaxLength = row.GetValue("CHARACTER_MAXIMUM_LENGTH", int.MaxValue);
        }

        public new SqlTableType Parent
        {
            get { return (SqlTableType)base.Parent; }
        }

        [ReadOnly(true)]
        public virtual GalreToMapType GalreToType { get; set; }

        [ReadOnly(true)]
        public virtual bool IsNullable { get; set; }

        [ReadOnly(true)]
        public virtual int MaxLength { get; set; }

        protected override string GetKey()
        {
            return Name;
        }
    }
}
