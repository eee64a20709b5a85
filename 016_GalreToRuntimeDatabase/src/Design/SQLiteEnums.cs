using System;

namespace GalreTo.Runtime.Database.Design
{
    /// <summary>
    /// SQLite "Synchronous" connection string value.
    /// </summary>
    public enum SQLiteSynchronizationMode
    {
        Normal = 0,
        Full = 1,
        Off = 2,
    }

    /// <summary>
    /// SQLite "DateTimeFormat" connection string value.
    /// </summary>
    public enum SQLiteDateFormats
    {
        Ticks = 0,
        ISO8601 = 1,
        JulianDay = 2,
        UnixEpoch = 3,
        InvariantCulture = 4,
        CurrentCulture = 5,
        Default = ISO8601,
    }

    /// <summary>
    /// SQLite "Journal Mode" connection string value.
    /// </summary>
    public enum SQLiteJournalModeEnum
    {
        Default = -1,
        Delete = 0,
        Persist = 1,
        Off = 2,
        Truncate = 3,
        Memory = 4,
        Wal = 5,
    }

    /// <summary>
    /// SQLite "Flags" connection string value.
    /// </summary>
    [Flags]
    public enum SQLiteConnectionFlags
    {
        Default = 0,
        LogPrepare = 0x1,
        LogPreBind = 0x2,
        LogBind = 0x4,
        LogCallbackException = 0x8,
        LogBackup = 0x10,
        NoExtensionFunctions = 0x20,
    }
}
