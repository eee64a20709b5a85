/*
 * Database importer descriptor for SQLite that keeps the base behaviour of both overridden
 * properties and only changes how they appear in a property grid.
 */
using System.ComponentModel;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Runtime;
using System.Drawing.Design;
using GalreTo.Runtime.Database;
using GalreTo.Runtime.Database.Design;
using GalreTo.Model.Import;
using GalreTo.Modeler.Design;
using System.ComponentModel.Design;

namespace GalreTo.Modeler.Design.Importers
{
    /// <summary>
    /// Represents a SQLite importer descriptor.
    /// </summary>
    public class SQLiteImporterDescriptor : DatabaseImporterDescriptor
    {
        /// <summary>
        /// Attaches the SQLite-specific editor to the connection string; getting and setting go
        /// straight to the base property.
        /// </summary>
        [Editor(typeof(SQLiteConnectionStringObjectEditor), typeof(UITypeEditor))]
        public override string ConnectionString
        {
            get
            {
                return base.ConnectionString;
            }
            set
            {
                base.ConnectionString = value;
            }
        }

        /// <summary>
        /// Hidden from the property grid, though the value still reads and writes through the base
        /// property.
        /// </summary>
        [Browsable(false)]
        public override bool AddProducerToProject
        {
            get
            {
                return base.AddProducerToProject;
            }
            set
            {
                base.AddProducerToProject = value;
            }
        }
    }
}
