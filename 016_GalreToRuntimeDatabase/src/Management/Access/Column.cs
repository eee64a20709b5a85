/*
 * Adjusts the OLE DB column for schemas handled in the Access namespace. Names are wrapped in
 * square brackets, and BYTES columns count as blobs. String default values from the schema become
 * either a typed value or a formula. The DefaultValue setter and ConvertDefaultValue send text
 * through GetCoercedValueOrFormula, which picks a path by the column's CLR type and sets
 * DefaultValueIsFormula whenever it keeps text it could not convert. The static helpers strip
 * outer parentheses and '#' date delimiters before conversion, and put parentheses around text
 * kept as a formula.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using GalreTo.Runtime.Database.Management.OleDb;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management.Access
{
    public class Column : OleDb.Column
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
        /// Falls back to a case-insensitive test of DataType, which the OLE DB mapping fills with
        /// the DBTYPE name, so BYTES columns (byte[] with the Image UI) count as blobs even though
        /// the base only checks for the Label UI type.
        /// </summary>
        public override bool IsBlob
        {
            get
            {
                bool isBlob = base.IsBlob;
                if (isBlob) return true;
                return string.Compare(this.GalreToType.DataType, "BYTES", StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        /// <summary>
        /// Brackets let names with spaces or reserved words appear in SQL text, e.g. Order Date
        /// becomes [Order Date].
        /// </summary>
        public override string EscapedName
        {
            get { return "[" + base.EscapedName + "]"; }
        }

        public override object DefaultValue
        {
            get
            {
                return base.DefaultValue;
            }
            set
            {
                // Returns early only when the incoming object is the very same reference as the
                // stored value; anything else is coerced here before the base setter stores it.
                if (value == base.DefaultValue) return;

                base.DefaultValue = this.ConvertDefaultValue(value);
            }
        }

        /// <summary>
        /// Turns schema default text into a value of GalreToType.ClrType or into a formula string.
        /// Order matters: "null" and double-quoted literals are handled before the string check, so
        /// a string column loses surrounding quotes but keeps a leading '='. Example: a DateTime
        /// column given "=Now()" loses the '=', matches now(), becomes "GETDATE()" with
        /// DefaultValueIsFormula set, and is returned as "(GETDATE())".
        /// </summary>
        object GetCoercedValueOrFormula(string value)
        {
            if (string.Compare(value, "null", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return null;
            }

            // A quoted literal is unwrapped first, so "\"abc\"" is converted as abc whatever the
            // column type.
            if (value.StartsWith("\"", StringComparison.Ordinal) && value.EndsWith("\"", StringComparison.Ordinal))
            {
                return ConvertUtilities.ChangeType(value.Substring(1, value.Length - 2), this.GalreToType.ClrType);
            }

            var type = this.GalreToType.ClrType;
            if (type == typeof(string))
            {
                return value;
            }

            if (value.StartsWith("=", StringComparison.Ordinal))
            {
                value = value.Substring(1); // get rid of =
            }

            // Text that converts to a bool, possibly after NormalizeFormulas strips outer
            // parentheses, yields that bool; any other text is kept as a parenthesized formula.
            if (type == typeof(bool))
            {
                bool b;
                if (TryConvertToBoolean(value, out b))
                {
                    return b;
                }
                this.DefaultValueIsFormula = true;
                return AddsParens(value);
            }

            if (type == typeof(DateTime))
            {
                // Several spellings of a current-date call, checked after the '=' was removed, are
                // all rewritten to GETDATE() and kept as a formula.
                if (string.Compare(value, "date()", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(value, "now()", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(value, "(getdate())", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    value = "GETDATE()";
                    this.DefaultValueIsFormula = true;
                }
                else
                {
                    DateTime time;
                    if (TryConvertToDateTime(value, out time))
                    {
                        return time;
                    }
                    this.DefaultValueIsFormula = true;
                }
                return AddsParens(value);
            }

            // Example: an int column with "((0))" is stripped to "0" by NormalizeFormulas and, if
            // that parses, returned as the number 0; text that does not parse is flagged as a
            // formula and returned wrapped in parentheses.
            if (IsNumericType(type))
            {
                object numeric;
                if (TryConvertToNumeric(value, type, out numeric))
                {
                    return numeric;
                }
                this.DefaultValueIsFormula = true;
                return AddsParens(value);
            }

            // For other types such as Guid or byte[], any '(' is taken as a function call and the
            // text is kept as a formula; text without one goes to ChangeType for the column's CLR
            // type.
            if (value.IndexOf('(') >= 0)
            {
                this.DefaultValueIsFormula = true;
                // we don't know what it can be, so let's add parenthesis.
                return AddsParens(value);
            }

            return ConvertUtilities.ChangeType(value, type);
        }

        /// <summary>
        /// Adds one pair of parentheses unless the text already starts with "((" and ends with
        /// "))": "x" gives "(x)", "(x)" gives "((x))", and "((x))" is returned unchanged.
        /// </summary>
        internal static string AddsParens(string text)
        {
            if (HasDoubleParens(text)) return text;
            return "(" + text + ")";
        }

        internal static bool HasDoubleParens(string text)
        {
            if (text == null) return false;
            // Below four characters, "((" and "))" could only match by sharing characters, so such
            // short text never counts as double-wrapped.
            if (text.Length < 4) return false;
            return text.StartsWith("((", StringComparison.OrdinalIgnoreCase) && text.EndsWith("))", StringComparison.OrdinalIgnoreCase);
        }

        internal static string NormalizeFormulas(string text)
        {
            // strip the (()) because it's an Access formula quirk.
            while (text != null && text.Length > 2 && text.StartsWith("(", StringComparison.OrdinalIgnoreCase) && text.EndsWith(")", StringComparison.OrdinalIgnoreCase))
            {
                // Removes one outer pair per pass, so "((0))" becomes "(0)" and then "0"; text of
                // two characters or fewer, such as "()", is left alone.
                text = text.Substring(1, text.Length - 2);
            }
            return text;
        }

        internal static bool TryConvertToBoolean(string text, out bool b)
        {
            return ConvertUtilities.TryChangeType(NormalizeFormulas(text), out b);
        }

        internal static bool TryConvertToDateTime(string text, out DateTime obj)
        {
            // '#' delimiters around a date literal are dropped, so "#1/2/2000#" is converted as
            // "1/2/2000"; no culture is passed here, unlike the numeric path.
            if (text.Length > 2 && text.StartsWith("#", StringComparison.OrdinalIgnoreCase) && text.EndsWith("#", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(1, text.Length - 2);
            }
            return ConvertUtilities.TryChangeType(text, out obj);
        }

        internal static bool TryConvertToNumeric(string text, Type type, out object numeric)
        {
            // Numbers are parsed with the invariant culture, so '.' is the decimal separator
            // whatever the current culture is.
            return ConvertUtilities.TryChangeType(NormalizeFormulas(text), type, CultureInfo.InvariantCulture, out numeric);
        }

        internal static bool IsNumericType(Type type)
        {
            // Covers eleven integral and floating-point types; bool and DateTime are handled
            // before this check, while char, Guid and the rest fall through to the generic branch.
            return type == typeof(int) || type == typeof(short) || type == typeof(long)
                || type == typeof(byte) || type == typeof(sbyte) || type == typeof(ushort)
                || type == typeof(ulong) || type == typeof(uint) || type == typeof(decimal)
                || type == typeof(double) || type == typeof(float);
        }

        protected override object ConvertDefaultValue(object value)
        {
            // DBNull and non-string values keep the base conversion; only strings, such as the
            // COLUMN_DEFAULT text read in Construct, are parsed as possible formulas.
            if (Convert.IsDBNull(value))
            {
                return base.ConvertDefaultValue(value);
            }
            var s = value as string;
            if (s == null)
            {
                return base.ConvertDefaultValue(value);
            }
            var o = this.GetCoercedValueOrFormula(s);
            return o;
        }
    }
}
