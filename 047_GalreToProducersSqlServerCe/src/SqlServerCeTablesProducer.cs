using System;
using System.CodeDom.Compiler;
using GalreTo.Model.Persistence;
using GalreTo.Producers.Database;

namespace GalreTo.Producers.SqlServerCe
{
    /// <summary>
    /// Represents a tables producer.
    /// </summary>
    public class SqlServerCeTablesProducer : TablesProducer
    {
        /// <summary>
        /// Initializes a new instance of the SqlServerCeTablesProducer class.
        /// </summary>
        public SqlServerCeTablesProducer(SqlServerCeProducer accessProducer)
            : base(accessProducer)
        {
        }

        /// <summary>
        /// Gets the parent SqlServerCe producer.
        /// </summary>
        public SqlServerCeProducer Producer => (SqlServerCeProducer)base.Producer;

        /// <summary>
        /// Writes the specified column.
        /// </summary>
        /// <param name="writer">The text writer to write.</param>
        /// <param name="column">The table column.</param>
        public override void WriteColumn(IndentedTextWriter writer, Column column)
        {
            // Both arguments are required. A computed column writes its own text, and the method
            // then returns before any type, width or nullability is written.
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));
            if (column == null)
                throw new ArgumentNullException(nameof(column));
            if (WriteComputedText(writer, column))
                return;

            // data type
            string name = Producer.GetDataType(column);
            // The column name is wrapped in square brackets and followed by the mapped type name.
            writer.Write(" [" + column.Name + "] " + name);

            // width if needded
            string width = Producer.GetSize(column);
            // A null width means the type takes no size, so the parenthesized width is left out.
            if (width != null)
                writer.Write(" (" + width + ")");

            // not nullable
            if (column.IsNullable)
                writer.Write(" NULL");
            else
                writer.Write(" NOT NULL");
        }
    }
}
