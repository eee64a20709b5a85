using System;
using System.Data;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Database.Management.SqlServer;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SqlServerCe.Management
{
    /// <summary>
    /// A GalreTo Runtime SQL Server CE column.
    /// </summary>
    public class Column : GalreTo.Runtime.Database.Management.Column
    {
        /// <summary>
        /// Initializes a new instance of the Column class.
        /// </summary>
        /// <param name="table">The parent database table.</param>
        public Column(Table table) : this(table, null, 0)
        {
        }

        /// <summary>
        /// Constructs the column.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="index">The index.</param>
        protected override void Construct(DataRow row, int index)
        {
            // A column becomes an identity only when the schema row has an AUTOINC_INCREMENT
            // column whose value converts to a positive step. A missing column, or a value that
            // converts to 0 or less, leaves IsIdentity as the base construction set it.
            base.Construct(row, index);

            if (row.Table.Columns["AUTOINC_INCREMENT"] != null)
            {
                int i = ConvertUtilities.ChangeType(row["AUTOINC_INCREMENT"], 0);
                if (i > 0)
                {
                    IsIdentity = true;
                }
            }
        }

        /// <summary>
        /// Gets the type of the galreto.
        /// </summary>
        /// <param name="columnRow">The column row.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <returns></returns>
        public override GalreToMapType GetGalreToType(DataRow columnRow, object dataType)
        {
            // Type mapping ignores the row and always uses the SQL Server mapper with the v7x
            // version setting.
            return GalreTo.Runtime.Database.Management.SqlServer.Column.GetSqlServerGalreToType(dataType, SqlServerVersion.v7x);
        }

        /// <summary>
        /// Initializes a new instance of the Column class.
        /// </summary>
        /// <param name="table">The parent database table.</param>
        /// <param name="row">The database schema row.</param>
        /// <param name="index">The index of the column.</param>
        public Column(Table table, DataRow row, int index) : base(table, row, index)
        {
        }
    }
}
