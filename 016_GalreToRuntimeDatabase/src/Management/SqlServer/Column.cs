/*
 * Reads SQL Server column metadata, maps SQL Server type names to CLR, DbType and UI types, and
 * turns stored default expressions into plain values or formulas. Construct fills the SQL Server
 * fields after the base class has read the common ones, and GetGalreToType defers to the static
 * mapping using the owning database's version. ChangeType and GetDefaultValue work the other way,
 * writing values back as SQL literals. They share IsText to decide which types need quoting.
 */
using System;
using System.ComponentModel;
using System.Data;
using GalreTo.Runtime.Database.Utilities;
using GalreTo.Runtime.UI;

namespace GalreTo.Runtime.Database.Management.SqlServer
{
    /// <summary>
    /// A SQL Server column; also maps SQL Server type names and writes typed default values as
    /// SQL literals.
    /// </summary>
    public class Column : Management.Column
    {
        public Column(Table table)
            : base(table)
        {
        }

        public Column(Table table, DataRow row, int index)
            : base(table, row, index)
        {
        }

        public new Table Parent
        {
            get { return (Table)base.Parent; }
        }

        /// <summary>
        /// Name of the default constraint of the column, or null.
        /// </summary>
        [ReadOnly(true)]
        public virtual string DefaultName { get; set; }

        [ReadOnly(true)]
        public virtual bool IsRowGuid { get; set; }

        [ReadOnly(true)]
        public virtual bool IsComputed
        {
            get { return ComputedText != null; }
        }

        public override string EscapedName
        {
            get { return "[" + Name + "]"; }
        }

        /// <summary>
        /// Base construction runs first, so the common fields and GalreToType are set before the
        /// SQL Server-specific columns are read; each of those reads supplies false or null as its
        /// fallback value.
        /// </summary>
        protected override void Construct(DataRow row, int index)
        {
            base.Construct(row, index);
            IsIdentity = row.GetValue("IS_IDENTITY", false);
            IsRowGuid = row.GetValue("IS_ROWGUIDCOL", false);
            ComputedText = row.GetValue<string>("COMPUTED_TEXT", null);
            DefaultName = row.GetValue<string>("DEFAULT_NAME", null);
            // Precision and scale are copied onto the mapped type only when a mapping exists.
            if (GalreToType != null)
            {
                GalreToType.Precision = row.GetValue<int?>("NUMERIC_PRECISION", null);
                GalreToType.Scale = row.GetValue<int?>("NUMERIC_SCALE", null);
            }
        }

        /// <summary>
        /// A default is stored as SQL text such as "((0))" or "(N'a')": the parentheses and quotes
        /// are removed; any other expression, such as "(getdate())", is kept as a formula.
        /// </summary>
        protected override object ConvertDefaultValue(object value)
        {
            string text = value as string;
            if (text == null)
                return base.ConvertDefaultValue(value);

            text = text.Trim();
            // Nested parentheses are peeled one layer at a time: "((0))" becomes "(0)" and then
            // "0".
            while (text.Length >= 2 && text[0] == '(' && text[text.Length - 1] == ')')
            {
                text = text.Substring(1, text.Length - 2).Trim();
            }

            // Dropping the N of a Unicode literal lets the single-quote test below handle "N'a'"
            // and "'a'" alike.
            if (text.StartsWith("N'", StringComparison.Ordinal))
            {
                text = text.Substring(1);
            }

            // Inside the quotes, doubled quotes are unescaped: "(N'it''s')" yields "it's".
            if (text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
                return base.ConvertDefaultValue(text.Substring(1, text.Length - 2).Replace("''", "'"));

            double number;
            // Numbers are parsed with the invariant culture, so "1.5" is recognized whatever the
            // machine settings, and it is passed on as text.
            if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
                return base.ConvertDefaultValue(text);

            // Anything else, such as "(getdate())", which is peeled to "getdate()", is kept as SQL
            // and flagged as a formula instead of being converted.
            DefaultValueIsFormula = true;
            return text;
        }

        public override GalreToMapType GetGalreToType(DataRow columnRow, object dataType)
        {
            // The column row is not consulted; only the type name and the version of the table's
            // database decide the mapping.
            return GetSqlServerGalreToType(dataType, Parent.Parent.Version);
        }

        /// <summary>
        /// Maps a SQL Server type name, in any case, to CLR, DbType and UI types; an unknown name
        /// maps to an unmapped object. Types that came after the given version, such as date or
        /// datetime2 before 2008, are unknown.
        /// </summary>
        public static GalreToMapType GetSqlServerGalreToType(object dataType, SqlServerVersion version)
        {
            GalreToMapType type = new GalreToMapType();
            type.DataType = dataType as string;
            // Lower-casing makes "NVarChar" and "nvarchar" hit the same case; a null or non-string
            // dataType leaves name null and maps to the unmapped default.
            string name = type.DataType == null ? null : type.DataType.ToLowerInvariant();
            // These four types count only when the version includes the Sql2008 flag; otherwise
            // the name is cleared so the switch reaches the unmapped default, while DataType keeps
            // the original spelling.
            if ((name == "date" || name == "time" || name == "datetime2" || name == "datetimeoffset") && (version & SqlServerVersion.Sql2008) != SqlServerVersion.Sql2008)
                name = null;

            switch (name)
            {
                case "bigint": Set(type, typeof(long), DbType.Int64, UIType.Integer); break;
                case "int": Set(type, typeof(int), DbType.Int32, UIType.Integer); break;
                case "smallint": Set(type, typeof(short), DbType.Int16, UIType.Integer); break;
                case "tinyint": Set(type, typeof(byte), DbType.Byte, UIType.Integer); break;
                case "bit": Set(type, typeof(bool), DbType.Boolean, UIType.Boolean); break;
                case "decimal":
                case "numeric": Set(type, typeof(decimal), DbType.Decimal, UIType.Decimal); break;
                case "money":
                case "smallmoney": Set(type, typeof(decimal), DbType.Currency, UIType.Currency); break;
                case "float": Set(type, typeof(double), DbType.Double, UIType.Decimal); break;
                case "real": Set(type, typeof(float), DbType.Single, UIType.Decimal); break;
                case "date": Set(type, typeof(DateTime), DbType.Date, UIType.Date); break;
                case "time": Set(type, typeof(TimeSpan), DbType.Time, UIType.Time); break;
                case "datetime":
                case "smalldatetime": Set(type, typeof(DateTime), DbType.DateTime, UIType.DateTime); break;
                case "datetime2": Set(type, typeof(DateTime), DbType.DateTime2, UIType.DateTime); break;
                case "datetimeoffset": Set(type, typeof(DateTimeOffset), DbType.DateTimeOffset, UIType.DateTime); break;
                case "char":
                case "varchar":
                case "text": Set(type, typeof(string), DbType.AnsiString, UIType.Text); break;
                case "nchar":
                case "nvarchar":
                case "ntext":
                case "sysname": Set(type, typeof(string), DbType.String, UIType.Text); break;
                case "uniqueidentifier": Set(type, typeof(Guid), DbType.Guid, UIType.Guid); break;
                case "xml": Set(type, typeof(string), DbType.Xml, UIType.Xml); break;
                case "binary":
                case "varbinary":
                case "image":
                case "timestamp":
                // All binary types, timestamp and rowversion included, map to byte arrays with a
                // label UI type.
                case "rowversion": Set(type, typeof(byte[]), DbType.Binary, UIType.Label); break;
                default:
                    Set(type, typeof(object), DbType.Object, UIType.Unknown);
                    type.IsUnmapped = true;
                    break;
            }
            return type;
        }

        /// <summary>
        /// Sets only the three type fields; Precision, Scale and IsUnmapped are left as they are.
        /// </summary>
        private static void Set(GalreToMapType type, Type clrType, DbType dbType, UIType uiType)
        {
            type.ClrType = clrType;
            type.DbType = dbType;
            type.UIType = uiType;
        }

        /// <summary>
        /// Besides the character types, this includes xml, uniqueidentifier and the date and time
        /// types, so ChangeType quotes their literals too.
        /// </summary>
        private static bool IsText(string typeName)
        {
            switch (typeName == null ? null : typeName.ToLowerInvariant())
            {
                case "char":
                case "varchar":
                case "text":
                case "nchar":
                case "nvarchar":
                case "ntext":
                case "sysname":
                case "xml":
                case "uniqueidentifier":
                case "date":
                case "time":
                case "datetime":
                case "smalldatetime":
                case "datetime2":
                case "datetimeoffset":
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes a default value as a SQL literal of the given type: quoted (N'...' for Unicode
        /// types) for text and date types, as is otherwise; null gives NULL.
        /// </summary>
        public static string ChangeType(string typeName, string defaultValue)
        {
            if (defaultValue == null)
                return "NULL";

            // Non-text types, and a null type name, get the value back as written.
            if (!IsText(typeName))
                return defaultValue;

            // Embedded quotes are doubled: ChangeType("nvarchar", "O'Brien") gives N'O''Brien',
            // while ChangeType("int", "5") returns 5 unchanged.
            string literal = "'" + defaultValue.Replace("'", "''") + "'";
            // Only names beginning with n get the N prefix, so nchar, nvarchar and ntext get it
            // while sysname, xml and varchar do not.
            return typeName.StartsWith("n", StringComparison.OrdinalIgnoreCase) ? "N" + literal : literal;
        }

        /// <summary>
        /// The SQL literal of the type's empty value, used to fill a new NOT NULL column of a
        /// table that has rows.
        /// </summary>
        public static string GetDefaultValue(string typeName)
        {
            // Types with a fixed literal are matched before the IsText test, so uniqueidentifier
            // and the date and time types never fall through to an empty quoted string.
            switch (typeName == null ? null : typeName.ToLowerInvariant())
            {
                case "uniqueidentifier": return "'00000000-0000-0000-0000-000000000000'";
                case "date":
                case "datetime":
                case "smalldatetime":
                case "datetime2":
                case "datetimeoffset": return "'19000101'";
                case "time": return "'00:00:00'";
                case "binary":
                case "varbinary":
                case "image": return "0x";
            }

            if (IsText(typeName))
                return ChangeType(typeName, string.Empty);

            // Numeric, bit, binary-version, unknown and null type names all fall back to 0.
            return "0";
        }
    }
}
