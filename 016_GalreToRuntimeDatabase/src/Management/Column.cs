/*
 * Holds the metadata of one database column read from a schema DataRow, together with its default
 * value in stored and typed form. Construct reads each property from whichever of several
 * alternative schema column names the row's table has. Derived classes supply the type mapping
 * through GetGalreToType and the sort order through GetSortOrder. Every assignment to DefaultValue
 * passes through the virtual ConvertDefaultValue. TypedDefaultValue converts the stored default
 * lazily and caches it until the default changes.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.UI;

namespace GalreTo.Runtime.Database.Management
{
    [DebuggerDisplay("Name={Name} Table={Parent.Name}")]
    public abstract class Column : DataObject
    {
        /// <summary>
        /// Default value as returned by ConvertDefaultValue, assigned only through the DefaultValue
        /// setter.
        /// </summary>
        object _defaultValue;
        /// <summary>
        /// Cache for TypedDefaultValue; cleared whenever _defaultValue is replaced.
        /// </summary>
        object _typedDefaultValue;

        /// <summary>
        /// Maps the raw DATA_TYPE or DATATYPE value to a type description; Construct calls it only
        /// when one of those schema columns exists.
        /// </summary>
        public abstract GalreToMapType GetGalreToType(DataRow columnRow, object dataType);

        protected Column(Table table)
            : this(table, null, 0)
        {
        }

        /// <summary>
        /// Without a row nothing is read and SchemaRow stays null, leaving every property at its
        /// default. Construct is virtual and runs here, before any derived constructor body, so
        /// state that a subclass sets in its own constructor (such as the OleDb Flags) is not yet
        /// available inside Construct.
        /// </summary>
        protected Column(Table table, DataRow row, int index)
            : base(table)
        {
            if (row != null)
            {
                SchemaRow = row;
                this.Construct(row, index);
            }
        }

        public new Table Parent
        {
            get { return ((Table)base.Parent); }
        }

        protected virtual void Construct(DataRow row, int index)
        {
            // COLUMN_NAME is the only schema column read without first checking that it exists,
            // and the cast means a missing column or a DBNull value throws.
            Name = (string)row["COLUMN_NAME"];

            // setting SQL Data Type.
            object dbType = null;
            if (row.Table.Columns["DATA_TYPE"] != null)
            {
                dbType = row["DATA_TYPE"];
            }
            else if (row.Table.Columns["DATATYPE"] != null)
            {
                dbType = row["DATATYPE"];
            }
            // The type must be set before any default value is assigned below, because
            // ConvertDefaultValue converts to GalreToType.ClrType and returns the value untouched
            // while the type is still null.
            if (dbType != null)
            {
                GalreToType = this.GetGalreToType(row, dbType);
            }

            // The base GetSortOrder ignores the schema value and returns the index; a derived
            // class can convert ORDINAL_POSITION instead.
            if (row.Table.Columns["ORDINAL_POSITION"] != null)
            {
                SortOrder = this.GetSortOrder(row["ORDINAL_POSITION"], index);
            }
            else
            {
                SortOrder = index;
            }

            // If neither column exists, IsNullable keeps its default of false; false is also the
            // fallback handed to ChangeType.
            if (row.Table.Columns["IS_NULLABLE"] != null)
            {
                IsNullable = ConvertUtilities.ChangeType<bool>(row["IS_NULLABLE"], false);
            }
            else if (row.Table.Columns["NULLABLE"] != null)
            {
                IsNullable = ConvertUtilities.ChangeType<bool>(row["NULLABLE"], false);
            }

            object maxLength = null;
            if (row.Table.Columns["CHARACTER_MAXIMUM_LENGTH"] != null)
            {
                maxLength = row["CHARACTER_MAXIMUM_LENGTH"];
            }
            else if (row.Table.Columns["LENGTH"] != null)
            {
                maxLength = row["LENGTH"];
            }
            // When neither length column exists, null is converted with int.MaxValue as the
            // fallback.
            MaxLength = ConvertUtilities.ChangeType<int>(maxLength, int.MaxValue);

            if (row.Table.Columns["DESCRIPTION"] != null)
            {
                // The 'as string' cast turns a DBNull description into null.
                Description = row["DESCRIPTION"] as string;
            }
            else if (row.Table.Columns["COLUMN_COMMENT"] != null)
            {
                Description = row["COLUMN_COMMENT"] as string;
            }

            // ADO.Net missing columns support
            if (row.Table.Columns["COLUMN_HASDEFAULT"] != null)
            {
                // When the provider reports COLUMN_HASDEFAULT, the default is read only if that
                // flag is true; without the flag column, HasDefault is inferred from a non-null
                // default instead.
                this.HasDefault = ConvertUtilities.ChangeType<bool>(row["COLUMN_HASDEFAULT"], false);
                if (this.HasDefault && row.Table.Columns["COLUMN_DEFAULT"] != null)
                {
                    this.DefaultValue = row["COLUMN_DEFAULT"];
                }
            }
            else if (row.Table.Columns["COLUMN_DEFAULT"] != null)
            {
                this.DefaultValue = row["COLUMN_DEFAULT"];
                if (this.DefaultValue != null && !Convert.IsDBNull(this.DefaultValue))
                {
                    this.HasDefault = true;
                }
            }

            // DBNull can survive conversion when no type was mapped, so it is normalized here and
            // callers only ever see null together with HasDefault false.
            if (Convert.IsDBNull(this.DefaultValue))
            {
                this.DefaultValue = null;
                this.HasDefault = false;
            }
        }

        public virtual string EscapedName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Hook for providers whose ORDINAL_POSITION needs converting; this base version returns
        /// the caller's index.
        /// </summary>
        public virtual int GetSortOrder(object sortOrder, int defaultSortOrder)
        {
            return defaultSortOrder;
        }

        [Browsable(false)]
        public DataRow SchemaRow
        {
            get;
            private set;
        }

        [ReadOnly(true)]
        public virtual GalreToMapType GalreToType
        {
            get;
            set;
        }

        public virtual int MaxLength
        {
            get;
            protected set;
        }

        [ReadOnly(true)]
        public virtual bool IsNullable
        {
            get;
            set;
        }

        [ReadOnly(true)]
        public virtual bool HasDefault
        {
            get;
            set;
        }

        [ReadOnly(true)]
        public virtual bool IsIdentity
        {
            get;
            set;
        }

        [ReadOnly(true)]
        public virtual bool IsUnicode
        {
            get;
            set;
        }

        [ReadOnly(true)]
        public virtual string Description
        {
            get;
            set;
        }

        [ReadOnly(true)]
        public virtual string ComputedText
        {
            get;
            set;
        }

        [ReadOnly(true)]
        public virtual bool DefaultValueIsFormula
        {
            get;
            set;
        }

        [ReadOnly(true)]
        public virtual object DefaultValue
        {
            get { return _defaultValue; }
            set
            {
                value = this.ConvertDefaultValue(value);
                // Equality is by reference on the converted object, so an equal but separately
                // boxed value still replaces the stored one and clears the typed cache.
                if (value == _defaultValue)
                {
                    return;
                }
                _defaultValue = value;
                _typedDefaultValue = null;
            }
        }

        /// <summary>
        /// Returns the value untouched when no CLR type is known, null for null or DBNull, and the
        /// same object when it already fits the CLR type; anything else goes to ChangeType. For
        /// example, a short 5 on an int column is not assignable and is converted.
        /// </summary>
        protected virtual object ConvertDefaultValue(object value)
        {
            GalreToMapType columnType = this.GalreToType;
            if (columnType == null || columnType.ClrType == null)
            {
                return value;
            }
            if (value == null || Convert.IsDBNull(value))
            {
                return null;
            }
            if (columnType.ClrType.IsAssignableFrom(value.GetType()))
            {
                return value;
            }
            return ConvertUtilities.ChangeType(value, columnType.ClrType);
        }

        protected virtual object ConvertTypedDefaultValue(object value)
        {
            // Reads _defaultValue directly; TypedDefaultValue passes that same field as the
            // argument.
            return ConvertUtilities.ChangeType(_defaultValue, this.GalreToType.ClrType);
        }

        public virtual object TypedDefaultValue
        {
            get
            {
                // Converts only when nothing is cached, a default exists and a type is set; in
                // every other case the cached value, possibly null, is returned. A conversion that
                // yields null is redone on the next read.
                if (!(_typedDefaultValue == null && _defaultValue != null && GalreToType != null))
                {
                    return _typedDefaultValue;
                }
                return _typedDefaultValue = this.ConvertTypedDefaultValue(_defaultValue);
            }
        }

        public virtual bool IsBlob
        {
            get
            {
                // Assumes GalreToType is set; a column built without a type row throws here.
                if (this.GalreToType.UIType == UIType.Label)
                    return true;

                return false;
            }
        }
        
        public virtual bool IsInPrimaryKey
        {
            get
            {
                // Matches this column by name in the parent's primary key; a table without a
                // primary key gives false.
                return this.Parent.PrimaryKey != null && this.Parent.PrimaryKey.Columns.Contains(this.Name);
            }
        }

        /// <summary>
        /// Columns are keyed by their Name.
        /// </summary>
        protected override string GetKey()
        {
            return Name;
        }
    }
}
