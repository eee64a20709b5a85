/*
 * Maps SQLite column metadata onto the runtime's column model and turns SQLite type names into
 * GalreTo type mappings. The constructors mark every column as Unicode and read the AUTOINCREMENT
 * flag from the schema row. GetGalreToType hands the type name to the owning Database. That
 * Database starts from the static keyword mapping here and can overwrite its CLR and DB types from
 * the provider's DATATYPES schema. The keyword mapping lowercases the name and tests substrings in
 * a fixed order, so the first matching branch wins and anything unmatched becomes an unmapped
 * binary object.
 */
namespace GalreTo.Runtime.SQLite.Management {
    using System;
    using System.Data;
    using GalreTo.Runtime.Database.Management;
    using GalreTo.Runtime.Database.Utilities;


    /// <summary>
    /// Represents a table column.
    /// </summary>
    public class Column : GalreTo.Runtime.Database.Management.Column {
        /// <summary>
        /// Row-less construction passes a null row and index 0, so the AUTOINCREMENT read below is
        /// skipped and IsIdentity keeps whatever the base class set.
        /// </summary>
        public Column(Table table)
            : this(table, null, 0) {
        }

        public Column(Table table, DataRow row, int index)
            : base(table, row, index) {
            // This is set before the row check, so every SQLite column is Unicode whether or not a
            // schema row was given.
            IsUnicode = true;

            if (row != null) {
                // The identity flag comes from the schema row's AUTOINCREMENT cell, with false
                // passed as the fallback.
                IsIdentity = DatabaseUtilities.GetValue<bool>(row, "AUTOINCREMENT", false);
            }
        }

        /// <summary>
        /// Gets the parent table.
        /// </summary>
        /// <value>The parent table.</value>
        public new Table Parent {
            // The cast narrows the base parent to the SQLite Table and throws if the column
            // belongs to another table type.
            get { return (Table)base.Parent; }
        }

        /// <summary>
        /// Gets the GalreTo type for this column.
        /// </summary>
        /// <param name="columnRow">The column row.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <returns>The GalreTo type.</returns>
        public override GalreTo.Runtime.Database.Management.GalreToMapType GetGalreToType(DataRow columnRow, object dataType) {
            // Parent.Parent is the SQLite Database that owns this column's table, so its DATATYPES
            // schema can refine the keyword-based result.
            GalreTo.Runtime.Database.Management.GalreToMapType type = this.Parent.Parent.GetSQLiteGalreToType(dataType);

            return type;
        }

        /// <summary>
        /// This keyword-based mapping is also the starting point for Database.GetSQLiteGalreToType.
        /// It returns null for a null or non-string input and otherwise always returns a mapping.
        /// </summary>
        public static GalreTo.Runtime.Database.Management.GalreToMapType GetSQLiteGalreToType(object dataType) {
            GalreToMapType type = new GalreToMapType();

            string dt = dataType as string;

            if (dt == null) {
                return null;
            }

            // DataType keeps the name as given; only the local copy is lowercased for matching.
            type.DataType = dt;

            dt = dt.ToLowerInvariant();

            // Text types are tested first, so any name containing char, such as varchar, becomes a
            // string even if it also contains a later keyword.
            if (dt.IndexOf("char") >= 0 || dt.IndexOf("text") >= 0 || dt.IndexOf("note") >= 0 ||
                                            dt.IndexOf("string") >= 0) {
                type.ClrType = typeof(string);
                type.DbType = DbType.String;
                type.UIType = GalreTo.Runtime.UI.UIType.TextBox;

                return type;
            }
            else if (dt.IndexOf("bool") >= 0 || dt.IndexOf("bit") >= 0 || dt.IndexOf("yesno") >= 0 ||
                                                dt.IndexOf("logical") >= 0) {
                type.ClrType = typeof(bool);
                type.DbType = DbType.Boolean;
                type.UIType = GalreTo.Runtime.UI.UIType.CheckBox;

                return type;
            }
            else if (dt.IndexOf("bigint") >= 0) {
                type.ClrType = typeof(long);
                type.DbType = DbType.Int64;
                type.UIType = GalreTo.Runtime.UI.UIType.NumericUpDown;

                return type;
            }
            else if (dt.IndexOf("smallint") >= 0) {
                type.ClrType = typeof(short);
                type.DbType = DbType.Int16;
                type.UIType = GalreTo.Runtime.UI.UIType.NumericUpDown;

                return type;
            }
            else if (dt.IndexOf("tinyint") >= 0 || dt.IndexOf("byte") >= 0) {
                type.ClrType = typeof(sbyte);
                type.DbType = DbType.SByte;
                type.UIType = GalreTo.Runtime.UI.UIType.NumericUpDown;

                return type;
            }
            else if (dt.IndexOf("long") >= 0 || dt.IndexOf("counter") >= 0 ||
                                                dt.IndexOf("identity") >= 0 || dt.IndexOf("autoincrement") >= 0) {
                type.ClrType = typeof(long);
                type.DbType = DbType.Int64;
                type.UIType = GalreTo.Runtime.UI.UIType.NumericUpDown;

                return type;
            }
            else if (dt.IndexOf("int") >= 0) {
                type.ClrType = typeof(int);
                type.DbType = DbType.Int32;
                type.UIType = GalreTo.Runtime.UI.UIType.NumericUpDown;

                return type;
            }
            else if (dt.IndexOf("decimal") >= 0 || dt.IndexOf("money") >= 0 || dt.IndexOf("currency") >= 0) {
                type.ClrType = typeof(decimal);
                type.DbType = DbType.Currency;
                type.UIType = GalreTo.Runtime.UI.UIType.Money;

                return type;
            }
            else if (dt.IndexOf("bin") >= 0 || dt.IndexOf("blob") >= 0 || dt.IndexOf("image") >= 0 ||
                dt.IndexOf("raw") >= 0 || dt.IndexOf("general") >= 0 || dt.IndexOf("oleobject") >= 0 ||
                    dt.IndexOf("memo") >= 0) {
                type.ClrType = typeof(byte[]);
                type.DbType = DbType.Binary;
                type.UIType = GalreTo.Runtime.UI.UIType.Binary;

                return type;
            }
            else if (dt.IndexOf("single") >= 0 || dt.IndexOf("float") >= 0) {
                type.ClrType = typeof(float);
                type.DbType = DbType.Single;
                type.UIType = GalreTo.Runtime.UI.UIType.Real;

                return type;
            }
            else if (dt.IndexOf("double") >= 0 || dt.IndexOf("real") >= 0 || dt.IndexOf("num") >= 0) {
                type.ClrType = typeof(double);
                type.DbType = DbType.Double;
                type.UIType = GalreTo.Runtime.UI.UIType.Real;

                return type;
            }
            else if (dt.IndexOf("date") >= 0 || dt.IndexOf("time") >= 0 || dt.IndexOf("elapsed") >= 0) {
                type.ClrType = typeof(DateTime);
                type.DbType = DbType.DateTime;
                type.UIType = GalreTo.Runtime.UI.UIType.Date;

                return type;
            }
            else if (dt.IndexOf("uuid") >= 0 || dt.IndexOf("guid") >= 0 || dt.IndexOf("uniqueidentifier") >= 0) {
                type.ClrType = typeof(Guid);
                type.DbType = DbType.Guid;
                type.UIType = GalreTo.Runtime.UI.UIType.Guid;

                return type;
            }
            else {
                type.DbType = DbType.Binary;
                type.ClrType = typeof(object);
                type.UIType = GalreTo.Runtime.UI.UIType.Unknown;
                type.IsUnmapped = true;

                return type;
            }
        }
    }
}
