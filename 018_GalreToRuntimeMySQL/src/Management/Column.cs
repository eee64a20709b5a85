/*
 * Adapts MySQL column metadata rows to the shared management column model. The constructor reads
 * EXTRA and COLUMN_KEY from the information row to set IsIdentity and IsPrimary, and marks every
 * column as Unicode. String default values are turned into typed values or, for DateTime columns,
 * into parenthesized expressions with CURRENT_TIMESTAMP flagged as a formula. Names are wrapped in
 * backticks. A static switch maps MySQL data type names to CLR, DbType and UI types; Table.GetKeys
 * later reads IsPrimary to fill primary key columns.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.MySQL.Management
{
    public class Column : GalreTo.Runtime.Database.Management.Column
    {
        /// <summary>
        /// Without a row, nothing is read from metadata: IsIdentity and IsPrimary keep their
        /// defaults and only IsUnicode is set.
        /// </summary>
        public Column(Table table)
            : this(table, null, 0)
        {
        }

        public Column(Table table, DataRow row, int index)
            : base(table, row, index)
        {
            if (row != null)
            {
                // The DataColumnCollection indexer returns null for a missing column, so rows from
                // schema tables without EXTRA are read without throwing.
                if (row.Table.Columns["EXTRA"] != null)
                {
                    string extra = row["EXTRA"] as string;
                    if (extra != null)
                    {
                        // This is a case-insensitive substring test, so an EXTRA value that holds
                        // more than one flag still counts as long as auto_increment appears
                        // anywhere in it.
                        if (extra.IndexOf("auto_increment", StringComparison.OrdinalIgnoreCase) >= 0)
                            this.IsIdentity = true;
                    }
                }
                if (row.Table.Columns["COLUMN_KEY"] != null)
                {
                    string colKey = row["COLUMN_KEY"] as string;
                    if (colKey != null)
                    {
                        // Only an exact case-insensitive "PRI" marks the column primary; "UNI" and
                        // "MUL" give false, and a missing or null COLUMN_KEY leaves the default
                        // false.
                        this.IsPrimary = (String.Compare(colKey, "pri", StringComparison.OrdinalIgnoreCase) == 0);
                    }
                }
            }

            // Set after the row is read and whether or not a row was given, so every column of
            // this class reports Unicode.
            this.IsUnicode = true;
        }
        /// <summary>
        /// Filled only from COLUMN_KEY in the constructor; Table.GetKeys uses it to list the
        /// columns of a primary key.
        /// </summary>
        internal bool IsPrimary
        {
            get;
            private set;

        }
        /// <summary>
        /// DBNull and non-string values go to the base conversion; only strings take the
        /// MySQL-specific path in GetCoercedValueOrFormula.
        /// </summary>
        protected override object ConvertDefaultValue(object value)
        {
            if (Convert.IsDBNull(value))
                return base.ConvertDefaultValue(value);

            string s = value as string;
            if (s == null)
                return base.ConvertDefaultValue(value);
            object result = GetCoercedValueOrFormula(s);
            return result;
        }

        /// <summary>
        /// For a DateTime column, the exact text "(CURRENT_TIMESTAMP)", which
        /// GetCoercedValueOrFormula produces, becomes the local time at the moment of this call;
        /// anything else goes to the base conversion.
        /// </summary>
        protected override object ConvertTypedDefaultValue(object value)
        {
            string s = value as string;
            if (s != null && this.GalreToType.ClrType == typeof(DateTime))
            {
                if (String.Compare(s, @"(CURRENT_TIMESTAMP)", StringComparison.OrdinalIgnoreCase) == 0)
                    return DateTime.Now;
            }

            return base.ConvertTypedDefaultValue(value);
        }

        /// <summary>
        /// For DateTime columns the result is always a parenthesized string and never a DateTime:
        /// "current_timestamp" or "(CURRENT_TIMESTAMP)" both become "(CURRENT_TIMESTAMP)" with
        /// DefaultValueIsFormula set, while any other text, such as 0, becomes "(0)" with the flag
        /// left unchanged.
        /// </summary>
        private object GetCoercedValueOrFormula(string value)
        {
            if (this.GalreToType.ClrType == typeof(DateTime))
            {
                if (String.Compare(value, @"CURRENT_TIMESTAMP", StringComparison.OrdinalIgnoreCase) == 0
                    || String.Compare(value, @"(CURRENT_TIMESTAMP)", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    value = "CURRENT_TIMESTAMP";
                    this.DefaultValueIsFormula = true;
                }
                return '(' + value + ')';
            }

            CultureInfo culture = CultureInfo.CurrentCulture;
            // A floating-point default that contains a dot is parsed with the invariant culture,
            // so "1.5" reads as one and a half even when the current culture uses a comma as
            // decimal separator; other types and dot-free values use the current culture.
            if (IsFloatingType(this.GalreToType.ClrType) && value.IndexOf('.') >= 0)
            {
                culture = CultureInfo.InvariantCulture;
            }
            return ConvertUtilities.ChangeType(value, this.GalreToType.ClrType, culture);
        }

        /// <summary>
        /// Only decimal, double and float count as floating here.
        /// </summary>
        private static bool IsFloatingType(Type type)
        {
            return type == typeof(decimal) || type == typeof(double) || type == typeof(float);
        }

        /// <summary>
        /// The base name is wrapped in backticks as it stands; backticks inside it are not doubled.
        /// </summary>
        public override string FullName
        {
            get
            {
                return "`" + base.FullName + "`";
            }
        }

        public override string EscapedName
        {
            get
            {
                return "`" + base.EscapedName + "`";
            }
        }

        public new Table Parent
        {
            get
            {
                return (Table)base.Parent;
            }
        }

        /// <summary>
        /// The column row is not used; the mapping depends only on the data type name.
        /// </summary>
        public override GalreToMapType GetGalreToType(DataRow columnRow, object dataType)
        {
            GalreToMapType codeFluentMapType = GetMySQLCodeFluentType(dataType);
            return codeFluentMapType;
        }

        /// <summary>
        /// A non-string data type gives null rather than a map. DataType keeps the text as
        /// received, while the switch compares its lower-cased form, so "INT" and "int" both map to
        /// Int32 with DbType.Int32 and the Integer UI type.
        /// </summary>
        public static GalreToMapType GetMySQLCodeFluentType(object dataType)
        {
            GalreToMapType codeFluentMapType = new GalreToMapType();
            String dataTypeName = dataType as string;
            if (dataTypeName == null)
                return null;
            codeFluentMapType.DataType = dataTypeName;
            dataTypeName = dataTypeName.ToLowerInvariant();
            switch (dataTypeName)
            {
                case "mediumint":
                case "int":
                    codeFluentMapType.ClrType = typeof(Int32);
                    codeFluentMapType.DbType = DbType.Int32;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Integer;
                    break;
                case "varchar":
                case "tinytext":
                case "text":
                case "mediumtext":
                case "longtext":
                case "enum":
                case "set":
                    codeFluentMapType.ClrType = typeof(String);
                    codeFluentMapType.DbType = DbType.String;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.String;
                    break;
                case "char":
                    codeFluentMapType.ClrType = typeof(String);
                    codeFluentMapType.DbType = DbType.StringFixedLength;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.String;
                    break;
                // Any bit column maps to Boolean; no width is taken into account here.
                case "bit":
                    codeFluentMapType.ClrType = typeof(Boolean);
                    codeFluentMapType.DbType = DbType.Boolean;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Boolean;
                    break;
                case "smallint":
                    codeFluentMapType.ClrType = typeof(Int16);
                    codeFluentMapType.DbType = DbType.Int16;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Integer;
                    break;
                case "bigint":
                    codeFluentMapType.ClrType = typeof(Int64);
                    codeFluentMapType.DbType = DbType.Int64;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Integer;
                    break;
                // tinyint maps to Byte and not to Boolean.
                case "tinyint":
                    codeFluentMapType.ClrType = typeof(Byte);
                    codeFluentMapType.DbType = DbType.Byte;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Integer;
                    break;
                case "datetime":
                case "timestamp":
                    codeFluentMapType.ClrType = typeof(DateTime);
                    codeFluentMapType.DbType = DbType.DateTime;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.DateTime;
                    break;
                case "year":
                case "date":
                    codeFluentMapType.ClrType = typeof(DateTime);
                    codeFluentMapType.DbType = DbType.Date;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Date;
                    break;
                case "time":
                    codeFluentMapType.ClrType = typeof(DateTime);
                    codeFluentMapType.DbType = DbType.Time;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Time;
                    break;
                case "float":
                    codeFluentMapType.ClrType = typeof(Single);
                    codeFluentMapType.DbType = DbType.Single;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Number;
                    break;
                case "double":
                    codeFluentMapType.ClrType = typeof(Double);
                    codeFluentMapType.DbType = DbType.Double;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Number;
                    break;
                // Blob types and the binary types below share byte[] and DbType.Binary but differ
                // in UI type, Blob against Binary.
                case "blob":
                case "longblob":
                case "mediumblob":
                case "tinyblob":
                    codeFluentMapType.ClrType = typeof(Byte[]);
                    codeFluentMapType.DbType = DbType.Binary;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Blob;
                    break;
                case "varbinary":
                case "binary":
                    codeFluentMapType.ClrType = typeof(Byte[]);
                    codeFluentMapType.DbType = DbType.Binary;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Binary;
                    break;
                case "decimal":
                case "numeric":
                    codeFluentMapType.ClrType = typeof(Decimal);
                    codeFluentMapType.DbType = DbType.Decimal;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Number;
                    break;
                // Spatial types are carried as bytes but flagged IsUnmapped.
                case "curve":
                case "geometry":
                case "geometrycollection":
                case "line":
                case "linearring":
                case "linestring":
                case "multicurve":
                case "multilinestring":
                case "multipoint":
                case "multipolygon":
                case "multisurface":
                case "point":
                case "polygon":
                case "surface":
                    codeFluentMapType.ClrType = typeof(Byte[]);
                    codeFluentMapType.DbType = DbType.Binary;
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Binary;
                    codeFluentMapType.IsUnmapped = true;
                    break;
                // A name not listed above, such as json, falls here and becomes an unmapped Object
                // column typed as Binary.
                default:
                    codeFluentMapType.DbType = DbType.Binary;
                    codeFluentMapType.ClrType = typeof(Object);
                    codeFluentMapType.UIType = GalreTo.Runtime.UI.UIType.Unspecified;
                    codeFluentMapType.IsUnmapped = true;
                    break;
            }
            return codeFluentMapType;
        }
    }
}
