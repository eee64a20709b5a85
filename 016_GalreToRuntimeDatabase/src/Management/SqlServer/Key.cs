using System.Data;

namespace GalreTo.Runtime.Database.Management.SqlServer
{
    /// <summary>
    /// An index, primary key, unique key or foreign key of a SQL Server table.
    /// </summary>
    public class Key : Management.Key
    {
        public Key(Table table)
            : this(table, null)
        {
        }

        public Key(Table table, DataRow row)
            : base(table, row)
        {
        }

        public new Table Parent
        {
            get { return (Table)base.Parent; }
        }
    }
}
