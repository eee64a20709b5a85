using System;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Model.Persistence
{

    /// <summary>
    /// Corresponds to the flags of an ODBC driver
    /// </summary>
    // http://msdn.microsoft.com/library/default.asp?url=/library/en-us/odbc/htm/odbcsqlforeignkeys.asp
    [Flags()]
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum ForeignKeyFlags
    {
        /// <summary>
        /// Each member is a distinct bit, so members may be combined with bitwise OR. None, being
        /// zero, means no flag is set, and testing a value against it with AND is always false.
        /// </summary>
        None = 0x00,
        Ascendant = 0x01,
        RelatedProperty = 0x02,
        Entity = 0x04,
        RelatedEntity = 0x08,
        Indirect = 0x10,
        View = 0x20,
        RootEntity = 0x40,
        SourceTable = 0x80,
        ViewAscendant = 0x100,
        // Members the callers use that the enumeration lacked (values after the existing ones).
        CreateWithNoCheck = 0x200,
        Inherit = 0x400,
        FromDirectSource = 0x800,
        FromAscendantTable = 0x1000,
        FromTable = 0x2000
    }
}
