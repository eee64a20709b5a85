using System.Data;

namespace GalreTo.Runtime.Database.Management.OleDb
{
    /// <summary>
    /// A table of an OLE DB source; restrictions follow the OLE DB schema rowsets.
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
        /// Columns rowset: catalog, schema, table, column.
        /// </summary>
        protected override string[] GetColumnsRestriction()
        {
            return new string[] { null, Schema, Name, null };
        }

        /// <summary>
        /// Indexes rowset: catalog, schema, index, type, table.
        /// </summary>
        protected override string[] GetKeysRestriction()
        {
            return new string[] { null, Schema, null, null, Name };
        }

        protected override Management.Column NewColumn(DataRow row, int index)
        {
            return new Column(this, row, index);
        }
    }
}
