/*
 * Specializes the column model for OLE DB schema rows. The numeric DATA_TYPE is converted to the
 * DBTYPE enum and mapped to a GalreToMapType carrying CLR, DbType and UI types. COLUMN_FLAGS is
 * kept in Flags, and ORDINAL_POSITION is converted to the sort order. Flags is read only after the
 * base constructor has run Construct, and MaxLength checks it on every read so long columns report
 * -1. The Access column class builds on this mapping and relies on DataType holding the DBTYPE
 * name.
 */
using System;
using System.Data;
using System.Data.Common;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.UI;

namespace GalreTo.Runtime.Database.Management.OleDb
{
    public class Column : Management.Column
    {
        /// <summary>
        /// Names for the type numbers an OLE DB schema row gives in DATA_TYPE; GetGalreToType
        /// converts the raw number onto these members, so each member's value has to match the
        /// number the schema reports.
        /// </summary>
        internal enum DBTYPE
        {
            EMPTY = 0,
            NULL = 1,
            I2 = 2,
            I4 = 3,
            R4 = 4,
            R8 = 5,
            CY = 6,
            DATE = 7,
            BSTR = 8,
            IDISPATCH = 9,
            ERROR = 10,
            BOOL = 11,
            VARIANT = 12,
            IUNKNOWN = 13,
            DECIMAL = 14,
            UI1 = 17,
            /// <summary>
            /// ARRAY, BYREF, VECTOR and RESERVED are single high bits; a base type combined with
            /// one of them matches no case in ToType and ends up unmapped.
            /// </summary>
            ARRAY = 0x2000,
            BYREF = 0x4000,
            I1 = 0x10,
            UI2 = 0x12,
            UI4 = 0x13,
            I8 = 20,
            UI8 = 0x15,
            GUID = 0x48,
            VECTOR = 0x1000,
            FILETIME = 0x40,
            RESERVED = 0x8000,
            BYTES = 0x80,
            STR = 0x81,
            WSTR = 130,
            NUMERIC = 0x83,
            UDT = 0x84,
            DBDATE = 0x85,
            DBTIME = 134,
            DBTIMESTAMP = 0x87,
            HCHAPTER = 136,
            PROPVARIANT = 138,
            VARNUMERIC = 139,
        }

        public Column(Table table)
            : this(table, null, 0)
        {
        }

        public Column(Table table, DataRow row, int index)
            : base(table, row, index)
        {
            // Assigned after the base constructor has finished, so Flags is still None while
            // Construct runs; when the row is null or lacks COLUMN_FLAGS it stays None.
            this.Flags = DbColumnFlags.None;
            // Read the  COLUMN_FLAGS if necessary
            if (row != null && row.Table.Columns["COLUMN_FLAGS"] != null)
            {
                this.Flags = ConvertUtilities.ChangeType<DbColumnFlags>(row["COLUMN_FLAGS"], DbColumnFlags.None);
            }
        }

        public override int GetSortOrder(object sortOrder, int defaultSortOrder)
        {
            // Converts the ORDINAL_POSITION value, with the caller's index as the fallback given
            // to ChangeType.
            return ConvertUtilities.ChangeType<int>(sortOrder, defaultSortOrder);
        }

        public override int MaxLength
        {
            get
            {
                // Columns with the IsLong flag report -1 from this getter, while the length read
                // from the schema stays stored in the base property.
                if ((this.Flags & DbColumnFlags.IsLong) != 0)
                {
                    // OleDB.BlobLength is not set for MEMO columns, so we set it ourselves
                    // see http://msdn2.microsoft.com/en-us/library/system.data.oledb.oledbschematable.aspx
                    return -1;
                }
                return base.MaxLength;
            }
            protected set { base.MaxLength = value; }
        }

        /// <summary>
        /// Only the constructor assigns Flags.
        /// </summary>
        public virtual DbColumnFlags Flags { get; private set; }

        public override GalreToMapType GetGalreToType(DataRow columnRow, object dataType)
        {
            // columnRow is not used; the raw value alone picks the type, and DBTYPE.NULL is the
            // conversion fallback, which ToType leaves unmapped.
            return ToType(ConvertUtilities.ChangeType<DBTYPE>(dataType, Management.OleDb.Column.DBTYPE.NULL));
        }

        /// <summary>
        /// Builds a new GalreToMapType on each call, with DataType holding the enum's text; e.g.
        /// DATA_TYPE 130 is WSTR and gives a string column with the Text UI. Integer types get the
        /// List UI, floating-point and decimal types the Percent UI, and CY the Currency UI.
        /// </summary>
        static GalreToMapType ToType(DBTYPE dbType)
        {
            var type = new GalreToMapType();
            type.DataType = dbType.ToString();
            switch (dbType)
            {
                case DBTYPE.I2:
                type.DbType = System.Data.DbType.Int16;
                type.ClrType = typeof(short);
                type.UIType = UIType.List;
                return type;

                case DBTYPE.I4:
                type.DbType = System.Data.DbType.Int32;
                type.ClrType = typeof(int);
                type.UIType = UIType.List;
                return type;

                case DBTYPE.R4:
                type.DbType = System.Data.DbType.Single;
                type.ClrType = typeof(float);
                type.UIType = UIType.Percent;
                return type;

                case DBTYPE.R8:
                type.DbType = System.Data.DbType.Double;
                type.ClrType = typeof(double);
                type.UIType = UIType.Percent;
                return type;

                case DBTYPE.CY:
                type.DbType = System.Data.DbType.Currency;
                type.ClrType = typeof(decimal);
                type.UIType = UIType.Currency;
                return type;

                // DATE and DBTIMESTAMP map identically; DBDATE and DBTIME also use the DateTime
                // CLR type but carry the Date or Time DbType and UI.
                case DBTYPE.DATE:
                    type.DbType = System.Data.DbType.DateTime;
                    type.ClrType = typeof(DateTime);
                    type.UIType = UIType.DateTime;
                    return type;

                case DBTYPE.BSTR:
                case DBTYPE.STR:
                case DBTYPE.WSTR:
                type.DbType = System.Data.DbType.String;
                type.ClrType = typeof(string);
                type.UIType = UIType.Text;
                return type;

                // ERROR values are exposed as unsigned 32-bit numbers, the same as UI4.
                case DBTYPE.ERROR:
                type.DbType = System.Data.DbType.UInt32;
                type.ClrType = typeof(uint);
                type.UIType = UIType.List;
                return type;

                case DBTYPE.BOOL:
                type.DbType = System.Data.DbType.Boolean;
                type.ClrType = typeof(bool);
                type.UIType = UIType.Boolean;
                return type;

                case DBTYPE.DBDATE:
                type.DbType = System.Data.DbType.Date;
                type.ClrType = typeof(DateTime);
                type.UIType = UIType.Date;
                return type;

                case DBTYPE.DBTIME:
                type.DbType = System.Data.DbType.Time;
                type.ClrType = typeof(DateTime);
                type.UIType = UIType.Time;
                return type;

                case DBTYPE.DBTIMESTAMP:
                type.DbType = System.Data.DbType.DateTime;
                type.ClrType = typeof(DateTime);
                type.UIType = UIType.DateTime;
                return type;

                case DBTYPE.DECIMAL:
                case DBTYPE.NUMERIC:
                type.DbType = System.Data.DbType.Decimal;
                type.ClrType = typeof(decimal);
                type.UIType = UIType.Percent;
                return type;

                case DBTYPE.UI1:
                type.DbType = System.Data.DbType.Byte;
                type.ClrType = typeof(byte);
                type.UIType = UIType.List;
                return type;

                case DBTYPE.I1:
                type.DbType = System.Data.DbType.SByte;
                type.ClrType = typeof(sbyte);
                type.UIType = UIType.List;
                return type;

                case DBTYPE.UI2:
                type.DbType = System.Data.DbType.UInt16;
                type.ClrType = typeof(ushort);
                type.UIType = UIType.List;
                return type;

                case DBTYPE.UI4:
                type.DbType = System.Data.DbType.UInt32;
                type.ClrType = typeof(uint);
                type.UIType = UIType.List;
                return type;

                case DBTYPE.I8:
                type.DbType = System.Data.DbType.Int64;
                type.ClrType = typeof(long);
                type.UIType = UIType.List;
                return type;

                case DBTYPE.UI8:
                // FILETIME is treated as a raw unsigned 64-bit number rather than being converted
                // to DateTime.
                case DBTYPE.FILETIME:
                type.DbType = System.Data.DbType.UInt64;
                type.ClrType = typeof(ulong);
                type.UIType = UIType.List;
                return type;

                case DBTYPE.GUID:
                type.DbType = System.Data.DbType.Guid;
                type.ClrType = typeof(Guid);
                type.UIType = UIType.Guid;
                return type;

                // Byte columns get the Image UI; the Access column also treats DataType BYTES as a
                // blob.
                case DBTYPE.BYTES:
                type.DbType = System.Data.DbType.Binary;
                type.ClrType = typeof(byte[]);
                type.UIType = UIType.Image;
                return type;

                // Variant types can hold any value, so they map to object with the Reference UI
                // but, unlike the fallback below, stay mapped.
                case DBTYPE.VARIANT:
                case DBTYPE.PROPVARIANT:
                type.DbType = System.Data.DbType.Object;
                type.ClrType = typeof(object);
                type.UIType = UIType.Reference;
                return type;
            }
            // Types matched by no case, including EMPTY, NULL, IDISPATCH, IUNKNOWN, UDT, HCHAPTER,
            // VARNUMERIC and any flag combination, are flagged IsUnmapped with Binary DbType,
            // object CLR type and the Reference UI.
            type.IsUnmapped = true;
            type.DbType = System.Data.DbType.Binary;
            type.ClrType = typeof(object);
            type.UIType = UIType.Reference;
            return type;
        }
    }
}
