/*
 * Maps Oracle column type names to the framework's type description: a CLR type, an ADO.NET DbType
 * and a UI editor kind. The static mapper works from the type name alone. The instance override
 * also asks the table's parent to format the full data type text from the column's schema row, and
 * that text replaces the plain name in DataType.
 */
using System;
using System.Data;
using GalreTo.Runtime.UI;

namespace GalreTo.Runtime.Database.Management.Oracle {
    public class Column : Management.Column {
        public Column(Table table) : this(table, null, 0) {
        }

        public Column(Table table, DataRow row, int index) : base(table, row, index) {
        }

        public new Table Parent => (Table)base.Parent;

        /// <summary>
        /// When columnRow is null, the plain type name set by the static mapper stays as DataType.
        /// </summary>
        public override GalreToMapType GetGalreToType(DataRow columnRow, object dataType) {
            var type = GetOracleGalreToType(dataType);

            if (columnRow != null) {
                type.DataType = Parent.Parent.FormatDataType(columnRow);
            }

            return type;
        }

        /// <summary>
        /// Returns null when dataType is not a string, for example a DBNull value taken from a
        /// schema row.
        /// </summary>
        public static GalreToMapType GetOracleGalreToType(object dataType) {
            var type = new GalreToMapType();

            if (!(dataType is string dataTypeText)) {
                return null;
            }

            // DataType keeps the name as given, and only the copy used for matching is
            // upper-cased, so "number" and "NUMBER" map the same way.
            type.DataType = dataTypeText;

            dataTypeText = dataTypeText.ToUpperInvariant();

            switch (dataTypeText) {
                case "VARCHAR2":
                    type.ClrType = typeof(string);
                    type.DbType = DbType.AnsiString;
                    type.UIType = UIType.SingleLineTextBox;
                    break;

                case "NVARCHAR2":
                    type.ClrType = typeof(string);
                    type.DbType = DbType.String;
                    type.UIType = UIType.SingleLineTextBox;
                    break;

                case "CHAR":
                    type.ClrType = typeof(string);
                    type.DbType = DbType.AnsiStringFixedLength;
                    type.UIType = UIType.SingleLineTextBox;
                    break;

                case "NCHAR":
                    type.ClrType = typeof(string);
                    type.DbType = DbType.StringFixedLength;
                    type.UIType = UIType.SingleLineTextBox;
                    break;

                case "FLOAT":
                    type.ClrType = typeof(float);
                    type.DbType = DbType.Single;
                    type.UIType = UIType.Decimal;
                    break;

                case "ROWID":
                    type.ClrType = typeof(string);
                    type.DbType = DbType.String;
                    type.UIType = UIType.SingleLineTextBox;
                    break;

                // RAW gets a file editor, while the long and large-object types below also map to
                // byte arrays but are marked Unsupported for editing.
                case "RAW":
                    type.ClrType = typeof(byte[]);
                    type.DbType = DbType.Binary;
                    type.UIType = UIType.File;
                    break;

                case "LONG RAW":
                case "BFILE":
                case "BLOB":
                case "CLOB":
                case "NCLOB":
                    type.ClrType = typeof(byte[]);
                    type.DbType = DbType.Binary;
                    type.UIType = UIType.Unsupported;
                    break;

                case "LONG":
                    type.ClrType = typeof(string);
                    type.DbType = DbType.String;
                    type.UIType = UIType.SingleLineTextBox;
                    break;

                // No precision is checked, so every NUMBER column becomes decimal, including
                // integer-like ones.
                case "NUMBER":
                    type.ClrType = typeof(decimal);
                    type.DbType = DbType.Decimal;
                    type.UIType = UIType.Decimal;
                    break;

                case "DATE":
                    type.ClrType = typeof(DateTime);
                    type.DbType = DbType.Date;
                    type.UIType = UIType.DateTime;
                    break;

                // Day-to-second intervals become TimeSpan on the CLR side but are bound as Int64.
                // Year-to-month intervals become a plain Int32.
                case "INTERVAL DAY TO SECOND":
                    type.ClrType = typeof(TimeSpan);
                    type.DbType = DbType.Int64;
                    type.UIType = UIType.TimeSpan;
                    break;

                case "INTERVAL YEAR TO MONTH":
                    type.ClrType = typeof(int);
                    type.DbType = DbType.Int32;
                    type.UIType = UIType.Integer;
                    break;

                default:
                    // TIMESTAMP names carry precision and zone suffixes, as in "TIMESTAMP(6) WITH
                    // TIME ZONE", so they are matched by prefix instead of by a case label.
                    if (dataTypeText.StartsWith("TIMESTAMP")) {
                        type.ClrType = typeof(DateTime);
                        type.DbType = DbType.DateTime;
                        type.UIType = UIType.DateTimeDate;
                    } else {
                        type.IsUnmapped = true;
                        type.DbType = DbType.Binary;
                        type.ClrType = typeof(object);
                        type.UIType = UIType.Unknown;
                    }

                    break;
            }

            return type;
        }
    }
}
