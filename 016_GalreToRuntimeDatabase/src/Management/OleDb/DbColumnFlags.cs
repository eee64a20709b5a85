using System;

namespace GalreTo.Runtime.Database.Management.OleDb
{
    /// <summary>
    /// OLE DB DBCOLUMNFLAGS values of the COLUMN_FLAGS schema column.
    /// </summary>
    [Flags]
    public enum DbColumnFlags
    {
        None = 0,
        IsBookmark = 0x1,
        MayDefer = 0x2,
        Write = 0x4,
        WriteUnknown = 0x8,
        IsFixedLength = 0x10,
        IsNullable = 0x20,
        MayBeNull = 0x40,
        IsLong = 0x80,
        IsRowId = 0x100,
        IsRowVer = 0x200,
        CacheDeferred = 0x1000,
    }
}
