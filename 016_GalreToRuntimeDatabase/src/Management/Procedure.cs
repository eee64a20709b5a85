/*
 * Base class for stored routines. It fills Name, Schema, routine type and timestamps from a schema
 * row with ROUTINE_NAME, ROUTINE_SCHEMA, ROUTINE_TYPE, CREATED and LAST_ALTERED columns. It keys
 * and orders routines by the full name that the owning Database builds from schema and name.
 * Subclasses can change the routine-type mapping and override the properties.
 */
using System;
using System.ComponentModel;
using System.Data;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management
{
    [System.Diagnostics.DebuggerDisplay("Name={Name} Schema={Schema}")]
    public abstract class Procedure : DataObject
    {
        private string _schema;

        /// <summary>
        /// Without a row, every property keeps its default value.
        /// </summary>
        protected Procedure(Database database)
            : this(database, (DataRow)null)
        {
        }

        protected Procedure(Database database, DataRow row)
            : base(database)
        {
            if (row != null)
            {
                // Cast directly, so a DBNull routine name throws InvalidCastException.
                Name = (string)row["ROUTINE_NAME"];
                // Converted to string, then passed through the Schema setter, which turns an empty
                // string into null.
                Schema = (string)ConvertUtilities.ChangeType(row["ROUTINE_SCHEMA"], typeof(string), (IFormatProvider)null);
                ProcedureType = GetProcedureType(row["ROUTINE_TYPE"]);
                CreationTime = GetDateTime(row["CREATED"]);
                LastWriteTime = GetDateTime(row["LAST_ALTERED"]);
            }
        }

        /// <summary>
        /// Uses DateTime.MinValue as the default given to ChangeType for values that do not
        /// convert, such as a missing timestamp.
        /// </summary>
        private static DateTime GetDateTime(object value)
        {
            return ConvertUtilities.ChangeType<DateTime>(value, DateTime.MinValue);
        }

        /// <summary>
        /// A non-string value, DBNull included, gives Procedure. "function" and "PROCEDURE" match
        /// case-insensitively, and any other string, such as "TRIGGER", gives Unspecified.
        /// </summary>
        protected virtual ProcedureType GetProcedureType(object tableType)
        {
            string realTableType = tableType as string;
            if (realTableType == null)
            {
                return ProcedureType.Procedure;
            }
            if (String.Compare(realTableType, "FUNCTION", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return ProcedureType.Function;
            }
            if (String.Compare(realTableType, "PROCEDURE", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return ProcedureType.Procedure;
            }
            return ProcedureType.Unspecified;
        }

        /// <summary>
        /// Overridden only to hide the sort order from property browsers through Browsable(false).
        /// </summary>
        [Browsable(false)]
        public override int SortOrder
        {
            get
            {
                return base.SortOrder;
            }
            set
            {
                base.SortOrder = value;
            }
        }

        public new Database Parent
        {
            get
            {
                return (Database)base.Parent;
            }
            // Assigned values are ignored; the parent set at construction is kept.
            set
            {
            }
        }

        public override string FullName
        {
            get
            {
                return Parent.GetProcedureFullName(Schema, Name);
            }
        }

        [ReadOnly(true)]
        public virtual string Schema
        {
            get { return _schema; }
            // An empty schema is stored as null so that GetProcedureFullName receives null rather
            // than "".
            set
            {
                if (value == String.Empty)
                {
                    _schema = null;
                    return;
                }
                _schema = value;
            }
        }

        [ReadOnly(true)]
        public virtual DateTime LastWriteTime { get; set; }

        [ReadOnly(true)]
        public virtual DateTime CreationTime { get; set; }

        [ReadOnly(true)]
        public virtual ProcedureType ProcedureType { get; set; }

        protected override string GetKey()
        {
            return FullName;
        }

        /// <summary>
        /// Ordering uses the same FullName that GetKey returns, compared with String.CompareTo.
        /// </summary>
        public override int CompareTo(DataObject other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            return FullName.CompareTo(other.FullName);
        }
    }
}
