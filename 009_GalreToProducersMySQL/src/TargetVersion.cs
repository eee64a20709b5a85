using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Producers.MySQL
{
    /// <summary>
    /// Specify the MySQL version.
    /// </summary>
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
	public enum TargetVersion
	{
        /// <summary>
        /// MySQL 5.1.
        /// </summary>
        MySQL51 = 51,

        /// <summary>
        /// MySQL 5.5.
        /// </summary>
        MySQL55 = 55,

        /// <summary>
        /// MariaDB 5.1.
        /// </summary>
        MariaDB51 = 51,

        /// <summary>
        /// MariaDB 5.5.
        /// </summary>
        MariaDB55 = 55,
	}
}
