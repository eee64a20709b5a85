using System;
using System.Data;
using System.Diagnostics;
using GalreTo.Runtime.UI;

namespace GalreTo.Runtime.Database.Management
{
    /// <summary>
    /// How a database column type maps to a CLR type, a DbType and a UI type.
    /// </summary>
    [DebuggerDisplay("DataType={DataType} ClrType={ClrType} DbType={DbType}")]
    public class GalreToMapType
    {
        /// <summary>
        /// The type name as the database spells it.
        /// </summary>
        public virtual string DataType { get; set; }

        public virtual Type ClrType { get; set; }

        public virtual DbType DbType { get; set; }

        public virtual UIType UIType { get; set; }

        /// <summary>
        /// Numeric precision and scale, where the database reports them.
        /// </summary>
        public virtual int? Precision { get; set; }

        public virtual int? Scale { get; set; }

        /// <summary>
        /// True when the database type had no known mapping and the values are defaults.
        /// </summary>
        public virtual bool IsUnmapped { get; set; }

        public override string ToString()
        {
            return DataType;
        }
    }
}
