/*
 * Describes a PostgreSQL table column for the management layer. It maps the catalog's type name to
 * CLR, DbType and UI types, and turns the column's default text into a value, a formula or an
 * identity marker. ConvertDefaultValue handles sequence-backed defaults itself and sends other
 * text to GetCoercedValueOrFormula. That method uses IsFormula to decide between wrapping the text
 * in parentheses and converting it to the column's CLR type. The default conversions read
 * GalreToType.ClrType, so they depend on the type mapping.
 */
using System;
using System.Data;
using System.Globalization;
using System.Xml;

using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;

namespace GalreTo.Runtime.PostgreSQL.Management
{
    public class Column : GalreTo.Runtime.Database.Management.Column
    {
        public Column(Table table)
            : this(table, null, 0)
        {
        }

        public Column(Table table, DataRow row, int index)
            : base(table, row, index)
        {
        }

        /// <summary>
        /// Wraps the column name in double quotes after escaping it with
        /// Database.EscapeIdentifierDouble; a Name of "Id" gives "\"Id\"" when escaping leaves it
        /// unchanged.
        /// </summary>
        public override string FullName
        {
            get
            {
                return '"' + Database.EscapeIdentifierDouble(Name) + '"';
            }
        }

        /// <summary>
        /// Holds the raw nextval(...) default text when the column's default draws from a sequence;
        /// only ConvertDefaultValue sets it.
        /// </summary>
        public virtual string Sequence { get; private set; }

        /// <summary>
        /// Database nulls and non-string values go to the base conversion unchanged. A default
        /// starting with "nextval(" in any letter case marks the column as identity and records the
        /// text in Sequence before the base conversion. Any other text is coerced or kept as a
        /// formula.
        /// </summary>
        protected override object ConvertDefaultValue(object value)
        {
            if (Convert.IsDBNull(value))
            {
                return base.ConvertDefaultValue(value);
            }

            string text = value as string;
            if (text == null)
            {
                return base.ConvertDefaultValue(value);
            }

            if (text.StartsWith("nextval(", StringComparison.OrdinalIgnoreCase))
            {
                Sequence = text;
                IsIdentity = true;
                return base.ConvertDefaultValue(value);
            }

            var coercedValue = GetCoercedValueOrFormula(text);
            return coercedValue;
        }

        /// <summary>
        /// For DateTime columns whose default text contains "now" anywhere, ignoring case, as in
        /// "now()" or "(now())", the typed default is the current local time; other values use the
        /// base conversion.
        /// </summary>
        protected override object ConvertTypedDefaultValue(object value)
        {
            string text = value as string;
            if (text != null && GalreToType.ClrType == typeof(DateTime) && text.IndexOf("now", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return DateTime.Now;
            }

            return base.ConvertTypedDefaultValue(value);
        }

        /// <summary>
        /// Treats text as a formula when, after Nullify, it starts with "(" or has a "(" outside
        /// single-quoted literals. "lower('A')" is a formula, while "'f(x)'" is not, because its
        /// parenthesis sits inside quotes. Text that Nullify turns into null is not a formula.
        /// </summary>
        static bool IsFormula(string text)
        {
            text = ConvertUtilities.Nullify(text, true);
            if (text == null)
            {
                return false;
            }

            if (text.StartsWith("("))
            {
                return true;
            }

            // Toggles on each single quote, so a doubled quote inside a literal, as in 'it''s',
            // closes and reopens it and the scan stays in step.
            bool inQuote = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (inQuote)
                {
                    if (text[i] == '\'')
                    {
                        inQuote = false;
                    }
                    continue;
                }

                if (text[i] == '\'')
                {
                    inQuote = true;
                    continue;
                }

                if (text[i] == '(')
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns default text into either a parenthesized formula, setting DefaultValueIsFormula,
        /// or a value of the column's CLR type.
        /// </summary>
        object GetCoercedValueOrFormula(string value)
        {
            // Every DateTime default is kept as a formula. Bare "now" is rewritten as "now()", so
            // "NOW" yields "(now())" and "current_date" yields "(current_date)".
            if (GalreToType.ClrType == typeof(DateTime))
            {
                if (string.Compare(value, "now", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(value, "now()", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    value = "now()";
                }

                DefaultValueIsFormula = true;
                return '(' + value + ')';
            }

            if (IsFormula(value))
            {
                DefaultValueIsFormula = true;
                return '(' + value + ')';
            }

            // Numbers parse with the current culture unless a floating type's text contains '.',
            // which switches to the invariant culture so that "1.5" reads as one and a half even
            // where ',' is the decimal separator.
            var culture = CultureInfo.CurrentCulture;

            if (IsFloatingType(GalreToType.ClrType) && value.IndexOf('.') >= 0)
            {
                culture = CultureInfo.InvariantCulture;
            }

            return ConvertUtilities.ChangeType(value, GalreToType.ClrType, culture);
        }

        static bool IsFloatingType(Type type)
        {
            return type == typeof(decimal) || type == typeof(double) || type == typeof(float);
        }

        /// <summary>
        /// Only dataType decides the mapping; columnRow is not read.
        /// </summary>
        public override GalreToMapType GetGalreToType(DataRow columnRow, object dataType)
        {
            GalreToMapType codeFluentType = GetPostgreSQLCodeFluentType(dataType);
            return codeFluentType;
        }

        /// <summary>
        /// Maps a PostgreSQL type name to CLR, DbType and UI types. Matching uses the lowercased
        /// name, while DataType keeps the original spelling; a non-string dataType returns null.
        /// Names not listed fall through to prefix checks, and anything else is marked unmapped and
        /// treated as binary object data.
        /// </summary>
        public static GalreToMapType GetPostgreSQLCodeFluentType(object dataType)
        {
            var sqlCodeFluentType = new GalreToMapType();
            string clrType = dataType as string;
            if (clrType == null)
            {
                return null;
            }

            sqlCodeFluentType.DataType = clrType;

            clrType = clrType.ToLowerInvariant();

            switch (clrType)
            {
                case "oid":
                case "int":
                case "integer":
                case "int4":
                case "serial":
                case "serial4":
                    sqlCodeFluentType.ClrType = typeof(int);
                    sqlCodeFluentType.DbType = System.Data.DbType.Int32;
                    sqlCodeFluentType.UIType = UIType.Int32;
                    break;
                // Only "char" and "character" get a fixed-length DbType; "bpchar", the catalog's
                // name for blank-padded character columns, maps to String like varchar.
                case "char":
                case "character":
                    sqlCodeFluentType.ClrType = typeof(string);
                    sqlCodeFluentType.DbType = System.Data.DbType.StringFixedLength;
                    sqlCodeFluentType.UIType = UIType.String;
                    break;
                case "varchar":
                case "character varying":
                case "bpchar":
                case "text":
                case "name":
                    sqlCodeFluentType.ClrType = typeof(string);
                    sqlCodeFluentType.DbType = System.Data.DbType.String;
                    sqlCodeFluentType.UIType = UIType.String;
                    break;
                case "boolean":
                case "bool":
                    sqlCodeFluentType.ClrType = typeof(bool);
                    sqlCodeFluentType.DbType = System.Data.DbType.Boolean;
                    sqlCodeFluentType.UIType = UIType.Boolean;
                    break;
                case "smallint":
                case "int2":
                    sqlCodeFluentType.ClrType = typeof(short);
                    sqlCodeFluentType.DbType = System.Data.DbType.Int16;
                    sqlCodeFluentType.UIType = UIType.Integer;
                    break;
                case "bigint":
                case "int8":
                case "bigserial":
                case "serial8":
                    sqlCodeFluentType.ClrType = typeof(long);
                    sqlCodeFluentType.DbType = System.Data.DbType.Int64;
                    sqlCodeFluentType.UIType = UIType.Integer;
                    break;
                case "date":
                    sqlCodeFluentType.ClrType = typeof(DateTime);
                    sqlCodeFluentType.DbType = System.Data.DbType.Date;
                    sqlCodeFluentType.UIType = UIType.Date;
                    break;
                case "real":
                case "float4":
                    sqlCodeFluentType.ClrType = typeof(float);
                    sqlCodeFluentType.DbType = System.Data.DbType.Single;
                    sqlCodeFluentType.UIType = UIType.Int32;
                    break;
                case "double precision":
                case "float8":
                    sqlCodeFluentType.ClrType = typeof(double);
                    sqlCodeFluentType.DbType = System.Data.DbType.Double;
                    sqlCodeFluentType.UIType = UIType.Int32;
                    break;
                case "bytea":
                    sqlCodeFluentType.ClrType = typeof(byte[]);
                    sqlCodeFluentType.DbType = System.Data.DbType.Binary;
                    sqlCodeFluentType.UIType = UIType.Binary;
                    break;
                case "decimal":
                case "numeric":
                    sqlCodeFluentType.ClrType = typeof(decimal);
                    sqlCodeFluentType.DbType = System.Data.DbType.Decimal;
                    sqlCodeFluentType.UIType = UIType.Int32;
                    break;
                case "money":
                    sqlCodeFluentType.ClrType = typeof(decimal);
                    sqlCodeFluentType.DbType = System.Data.DbType.Currency;
                    sqlCodeFluentType.UIType = UIType.Currency;
                    break;
                case "tinterval":
                case "interval":
                    sqlCodeFluentType.ClrType = typeof(TimeSpan);
                    // Intervals map to TimeSpan; DbType.Object lets the provider infer the interval type from the value.
                    sqlCodeFluentType.DbType = System.Data.DbType.Object;
                    sqlCodeFluentType.UIType = UIType.TimeSpan;
                    break;
                case "xml":
                    sqlCodeFluentType.ClrType = typeof(string);
                    sqlCodeFluentType.DbType = System.Data.DbType.Xml;
                    sqlCodeFluentType.UIType = UIType.Xml;
                    break;
                default:
                    // The name is already lowercase, so these prefix checks rely on the
                    // case-insensitive comparison. TIMESTAMP must be tested before TIME because
                    // "timestamp with time zone" also starts with "time".
                    if (clrType.StartsWith("TIMESTAMP", StringComparison.OrdinalIgnoreCase))
                    {
                        sqlCodeFluentType.ClrType = typeof(DateTime);
                        sqlCodeFluentType.DbType = System.Data.DbType.DateTime;
                        sqlCodeFluentType.UIType = UIType.DateTime;
                    }
                    else
                        if (clrType.StartsWith("TIME", StringComparison.OrdinalIgnoreCase))
                        {
                            sqlCodeFluentType.ClrType = typeof(DateTime);
                            sqlCodeFluentType.DbType = System.Data.DbType.Time;
                            sqlCodeFluentType.UIType = UIType.Time;
                        }
                        else
                        {
                            // Any other name, for example "uuid" or "jsonb", is flagged IsUnmapped
                            // with DbType Binary and CLR type object.
                            sqlCodeFluentType.IsUnmapped = true;
                            sqlCodeFluentType.DbType = System.Data.DbType.Binary;
                            sqlCodeFluentType.ClrType = typeof(object);
                            sqlCodeFluentType.UIType = UIType.Unspecified;
                        }
                    break;
            }

            return sqlCodeFluentType;
        }
    }
}
