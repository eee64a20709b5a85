/*
 * Imports XMI 2.x model files through the database importer pipeline, using the XMI database
 * management type as its source.
 */
using System.ComponentModel;
using GalreTo.Model;
using GalreTo.Runtime.Database;

namespace GalreTo.Importers.Database
{
    [DisplayName("Xmi 2.x model")]
    [Description("Imports XML Metadata Interchange model files")]
    public class XmiImporter : DatabaseImporter
    {
        public override string DatabaseTypeName
        {
            get { return typeof(GalreTo.Runtime.Database.Management.Xmi.Database).AssemblyQualifiedName; }
            // The setter discards the value, so the source type cannot be changed.
            set { }
        }

        /// <summary>
        /// Hides the inherited setting from property grids while keeping the base behaviour.
        /// </summary>
        [Browsable(false)]
        public override bool AddProducerToProject
        {
            get { return base.AddProducerToProject; }
            set { base.AddProducerToProject = value; }
        }
    }
}
