/*
 * Access table that differs from the OLE DB table only in producing its own column objects through
 * NewColumn; the row-less constructor passes a null schema row.
 */
using System.Data;

namespace GalreTo.Runtime.Database.Management.Access
{
    /// <summary>
    /// A table of an Access database.
    /// </summary>
    public class Table : OleDb.Table
    {
        public Table(Database database)
            : this(database, null)
        {
        }

        public Table(Database database, DataRow row)
            : base(database, row)
        {
        }

        protected override Management.Column NewColumn(DataRow row, int index)
        {
            return new Column(this, row, index);
        }
    }
}
