/*
 * Sets up a database importer for MySQL: it reports the MySQL management Database type as its
 * database type, and AddProducer adds a MySQL producer to the model project unless one already
 * exists or no unique name can be made, storing the connection string only when it differs from
 * the project default.
 */
using System;
using System.ComponentModel;
using GalreTo.Runtime;
using GalreTo.Model;
using GalreTo.Importers.Database;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Importers
{
    [Description("Requires a valid MySql.Data.dll client installation.")]
    [DisplayName("MySQL database")]
    public class MySQLImporter : DatabaseImporter
    {
        public override string DatabaseTypeName
        {
            get
            {
                // Assigned values are discarded, so every read returns this assembly-qualified
                // type name.
                return typeof(GalreTo.Runtime.MySQL.Management.Database).AssemblyQualifiedName;
            }
            set
            {
                // don't clear the database type name value.
            }
        }

        protected override void AddProducer()
        {
            if (base.ProducerExists("MySQL"))
            {
                return;
            }
            string producerName = base.GetUniqueProducerName("MySQL");
            // A null name means no unique name was available, so the importer then adds no
            // producer at all.
            if (producerName == null)
            {
                return;
            }
            base.Producer = new Producer();
            base.Producer.Name = producerName;
            base.Producer.TypeName = "GalreTo.Producers.MySQL.MySQLProducer, GalreTo.Producers.MySQL";
            base.ModelProject.Producers.Add(base.Producer);
            System.Xml.XmlElement childConfigurationElement = base.Producer.GetChildConfigurationElement();
            // If the string matches the project default, ignoring case, the attribute is left
            // unset, so the stored connection string is only written when it differs.
            if (string.Compare(base.ConnectionString, base.ModelProject.DefaultConnectionString, StringComparison.OrdinalIgnoreCase) != 0)
            {
                XmlUtilities.SetAttribute(childConfigurationElement, "connectionString", base.ConnectionString);
            }
        }
    }
}
