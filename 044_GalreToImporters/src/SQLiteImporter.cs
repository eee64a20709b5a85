/*
 * Defines an importer for SQLite database schemas whose type name always reports the SQLite
 * management Database type and ignores any assigned value.
 */
namespace GalreTo.Importers
{
    using GalreTo.Runtime;
    using GalreTo.Runtime.SQLite.Management;
    using System.Data;
    using System.Data.SqlTypes;

    using DbType = System.Data.DbType;
    using GalreTo.Importers.Database;
    using System.ComponentModel;
    using GalreTo.Runtime.Database;
    using GalreTo.Model;

    /// <summary>
    /// Imports a SQLite database schema.
    /// </summary>
    [Description("Requires a valid System.Data.SQLite.dll client installation.")]
    [DisplayName("SQLite database")]
    public class SQLiteImporter : GalreTo.Importers.Database.DatabaseImporter
    {
        public override string DatabaseTypeName
        {
            get
            {
                // The assembly-qualified form includes the assembly identity along with the
                // namespace and class name.
                return typeof(GalreTo.Runtime.SQLite.Management.Database).AssemblyQualifiedName;
            }
            // The assigned value is discarded, so later reads still return the fixed name.
            set
            {
                // prevent inheritor to change value
            }
        }
    }
}
