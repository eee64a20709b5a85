using System;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Producers.SqlServer
{
    /// <summary>
    /// Defines target versions.
    /// </summary>
    [Flags]
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum TargetVersion
    {
        /// <summary>
        /// SQL Server 2000.
        /// </summary>
        Sql2000 = 0x0001,

        /// <summary>
        /// SQL Server 2005.
        /// </summary>
        Sql2005 = 0x0002,

        /// <summary>
        /// SQL Server 2008.
        /// </summary>
        Sql2008 = 0x0004,

        /// <summary>
        /// SQL Server 2012.
        /// </summary>
        Sql2012 = 0x0008,

        /// <summary>
        /// SQL Server 2014.
        /// </summary>
        Sql2014 = 0x0010,

        /// <summary>
        /// SQL Azure.
        /// </summary>
        SqlAzure = 0x0001 << 16,

        /// <summary>
        /// Default value.
        /// </summary>
        Default = Sql2005,
    }
}
