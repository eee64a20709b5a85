namespace GalreTo.Producers.UI
{
    using System;
    using System.Data;
    using System.Globalization;
    using System.Text;
    using GalreTo.Model;
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// Describes the column of a jqGrid grid that shows a view property; <see cref="ToString"/>
    /// writes the column model entry of the grid's script.
    /// </summary>
    public class JqGridColumn
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="JqGridColumn"/> class.
        /// </summary>
        /// <param name="template">The template writing the grid.</param>
        /// <param name="property">The view property.</param>
        public JqGridColumn(AspNetTemplate template, ViewProperty property)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            this.Template = template;
            this.Property = property;
            this.Name = property.Name;
            this.Label = property.DisplayName ?? property.Name.Decamelize();
            this.Sortable = property.IsSortable;
            this.Formatter = GetFormatter(property.DbType);
        }

        /// <summary>
        /// Gets the template writing the grid.
        /// </summary>
        public AspNetTemplate Template { get; private set; }

        /// <summary>
        /// Gets the view property.
        /// </summary>
        public ViewProperty Property { get; private set; }

        /// <summary>
        /// Gets or sets the column name; it is also the sort index.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the column header.
        /// </summary>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the grid can sort on the column.
        /// </summary>
        public bool Sortable { get; set; }

        /// <summary>
        /// Gets or sets the jqGrid formatter ("integer", "number", "date", "checkbox"), or null.
        /// </summary>
        public string Formatter { get; set; }

        /// <summary>
        /// Gets or sets the column width in pixels; 0 leaves it to the grid.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets the formatter that shows values of a database type.
        /// </summary>
        /// <param name="dbType">The database type.</param>
        /// <returns>The formatter, or null for text.</returns>
        public static string GetFormatter(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.Byte:
                case DbType.SByte:
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                    return "integer";

                case DbType.Currency:
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                case DbType.VarNumeric:
                    return "number";

                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    return "date";

                case DbType.Boolean:
                    return "checkbox";

                default:
                    return null;
            }
        }

        /// <summary>
        /// Writes the column model entry, e.g. { name: 'Price', index: 'Price', label: 'Price', sortable: true, formatter: 'number' }.
        /// </summary>
        /// <returns>The script text.</returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{ name: '").Append(EscapeScript(this.Name)).Append('\'');
            sb.Append(", index: '").Append(EscapeScript(this.Name)).Append('\'');
            sb.Append(", label: '").Append(EscapeScript(this.Label)).Append('\'');
            sb.Append(", sortable: ").Append(this.Sortable ? "true" : "false");
            if (this.Width > 0)
            {
                sb.Append(", width: ").Append(this.Width.ToString(CultureInfo.InvariantCulture));
            }
            if (this.Formatter != null)
            {
                sb.Append(", formatter: '").Append(this.Formatter).Append('\'');
            }
            sb.Append(" }");
            return sb.ToString();
        }

        private static string EscapeScript(string text)
        {
            return text == null ? string.Empty : text.Replace("\\", "\\\\").Replace("'", "\\'");
        }
    }
}
