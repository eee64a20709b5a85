namespace GalreTo.Importers
{
    using System.ComponentModel;

    using GalreTo.Importers.Database;
    using GalreTo.Runtime.PostgreSQL.Management;

    /// <summary>
    /// PostgreSQL database importer.
    /// </summary>
    [DisplayName("PostgreSQL database")]
    [Description("Requires a valid Npgsql.dll client installation.")]
    public class PostgreSQLImporter : DatabaseImporter
    {
        /// <summary>
        /// Gets or sets the database type name.
        /// </summary>
        /// <value>The database type name.</value>
        public override string DatabaseTypeName
        {
            get
            {
                // The assembly-qualified name lets the host load the driver type by name; it is
                // computed from the referenced type, so it follows that assembly's version.
                return typeof(GalreTo.Runtime.PostgreSQL.Management.Database).AssemblyQualifiedName;
            }
            // Assignments are ignored, so the importer always reports the PostgreSQL type.
            set
            {
            }
        }
    }
}
