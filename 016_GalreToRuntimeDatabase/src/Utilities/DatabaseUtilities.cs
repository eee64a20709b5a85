using System;
using System.Data;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Utilities
{
    /// <summary>
    /// Reads typed values from schema rows and tables.
    /// </summary>
    public static class DatabaseUtilities
    {
        /// <summary>
        /// A missing column, DBNull or an unconvertible value gives the default.
        /// </summary>
        public static T GetValue<T>(this DataRow row, string columnName, T defaultValue)
        {
            if (row == null)
                throw new ArgumentNullException("row");

            if (columnName == null || row.Table.Columns[columnName] == null)
                return defaultValue;

            object value = row[columnName];
            if (value == null || Convert.IsDBNull(value))
                return defaultValue;

            return ConvertUtilities.ChangeType(value, defaultValue);
        }

        public static T GetCellValue<T>(this DataTable table, string columnName, T defaultValue)
        {
            return GetCellValue(table, columnName, 0, defaultValue);
        }

        /// <summary>
        /// The value of a column in the row at the given index; a missing row gives the default.
        /// </summary>
        public static T GetCellValue<T>(this DataTable table, string columnName, int rowIndex, T defaultValue)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            if (rowIndex < 0 || rowIndex >= table.Rows.Count)
                return defaultValue;

            return GetValue(table.Rows[rowIndex], columnName, defaultValue);
        }

        /// <summary>
        /// Runs a query on the connection (opened here when closed) and loads all its rows into a
        /// new table.
        /// </summary>
        public static DataTable LoadDataTable(string commandText, IDbConnection connection)
        {
            if (commandText == null)
                throw new ArgumentNullException("commandText");

            if (connection == null)
                throw new ArgumentNullException("connection");

            if (connection.State != ConnectionState.Open)
                connection.Open();

            DataTable table = new DataTable();
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = commandText;
                using (IDataReader reader = command.ExecuteReader())
                {
                    table.Load(reader);
                }
            }

            return table;
        }
    }
}
