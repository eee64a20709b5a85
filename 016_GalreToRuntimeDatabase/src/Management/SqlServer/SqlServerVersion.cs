using System;

namespace GalreTo.Runtime.Database.Management.SqlServer
{
    /// <summary>
    /// SQL Server version of a database. Each version holds the bits of the earlier ones, so
    /// (version &amp; Sql2005) == Sql2005 means "2005 or later"; AzureDatabase marks SQL Azure.
    /// </summary>
    [Flags]
    public enum SqlServerVersion
    {
        Unknown = 0,
        v7x = 0x1,
        Sql2000 = v7x | 0x2,
        Sql2005 = Sql2000 | 0x4,
        Sql2008 = Sql2005 | 0x8,
        Sql2012 = Sql2008 | 0x10,
        Sql2014 = Sql2012 | 0x20,
        AzureDatabase = 0x100,
    }
}
