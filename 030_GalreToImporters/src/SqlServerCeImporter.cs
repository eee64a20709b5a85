using System.ComponentModel;
using GalreTo.Importers.Database;

namespace GalreTo.Importers
{
    /// <summary>
    /// Importer for Microsoft SQL Server Compact Edition 3.X database.
    /// </summary>
    [DisplayName("Microsoft SQL Server Compact Edition 3.X database")]
    [Description("Requires a valid System.Data.SqlServerCe.dll client installation.")]
    public class SqlServerCeImporter : DatabaseImporter
    {
        /// <summary>
        /// Creates a new instance of <see cref="SqlServerCeImporter"/>.
        /// </summary>
        public SqlServerCeImporter()
        {
            // Reuses the SQL Server type mappings so both importers map column types the same way,
            // instead of keeping a separate table for this importer.
            foreach (TypeMapper mapper in SqlServerImporter.GetStandardTypeMappers())
            {
                AddTypeMapper(mapper);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the producer should be added to the project.
        /// </summary>
        [Browsable(false)]
        public override bool AddProducerToProject
        {
            get
            {
                // Only passes through to the base value. The override exists so [Browsable(false)]
                // can hide the option from the property grid.
                return base.AddProducerToProject;
            }
            set
            {
                base.AddProducerToProject = value;
            }
        }

        /// <summary>
        /// Gets or sets the database Management Studio type name.
        /// </summary>
        /// <value>The database Management Studio type name.</value>
        public override string DatabaseTypeName
        {
            get
            {
                // Always resolves to the SqlServerCe management Database type, whatever was
                // assigned. The setter below discards any value it is given.
                return typeof(GalreTo.Runtime.SqlServerCe.Management.Database).AssemblyQualifiedName;
            }
            // ReSharper disable once ValueParameterNotUsed
            set
            {
                // NA
            }
        }
    }
}
