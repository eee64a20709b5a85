/*
 * Holds the mutable choices shared by the starter wizard pages, which read it when activated and
 * write to it when leaving. It also keeps one connection string per persistence type, so returning
 * to a type brings back the string entered for it before. ArchitectureGroup is not stored but
 * derived from the attribute on the current Architecture.
 */
namespace GalreTo.Modeler.Package.Design
{
    using System;
    using System.Collections.Generic;
    using GalreTo.Modeler.Configuration;

    public class StarterWizardConfiguration
    {
        /// <summary>
        /// Holds at most one entry per persistence type; setting a string again replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<StarterWizardPersistenceType, string> _cnx = new Dictionary<StarterWizardPersistenceType, string>();

        public StarterWizardArchitectureGroup ArchitectureGroup
        {
            get { return StarterWizardItemAttribute.GetAttribute(this.Architecture).Group; }
        }

        /// <summary>
        /// Classifies an importer by substrings of its type name, ignoring case. The order of the
        /// checks matters: "mysql" and "postgresql" both contain "sql", so they are tested first.
        /// For example, "MySqlImporter" gives MySQL and "SqlServerImporter" gives SqlServer. A name
        /// containing both "sql" and "oracle" gives SqlServer, and "azure" also maps to SqlServer.
        /// A null type name, or one that matches nothing, gives Undefined.
        /// </summary>
        public static StarterWizardPersistenceType GetPersistenceType(ImporterDescriptorElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            if (element.DescriptorTypeName == null)
                return StarterWizardPersistenceType.Undefined;

            if (element.DescriptorTypeName.IndexOf("mysql", StringComparison.OrdinalIgnoreCase) >= 0)
                return StarterWizardPersistenceType.MySQL;

            if (element.DescriptorTypeName.IndexOf("postgresql", StringComparison.OrdinalIgnoreCase) >= 0)
                return StarterWizardPersistenceType.PostgreSQL;

            if (element.DescriptorTypeName.IndexOf("sql", StringComparison.OrdinalIgnoreCase) >= 0)
                return StarterWizardPersistenceType.SqlServer;

            if (element.DescriptorTypeName.IndexOf("azure", StringComparison.OrdinalIgnoreCase) >= 0)
                return StarterWizardPersistenceType.SqlServer;

            if (element.DescriptorTypeName.IndexOf("oracle", StringComparison.OrdinalIgnoreCase) >= 0)
                return StarterWizardPersistenceType.Oracle;

            return StarterWizardPersistenceType.Undefined;
        }

        /// <summary>
        /// Returns null when no string has been stored for the type.
        /// </summary>
        public string GetCurrentConnectionString(StarterWizardPersistenceType type)
        {
            string cnx;
            if (_cnx.TryGetValue(type, out cnx))
                return cnx;

            return null;
        }

        public void SetCurrentConnectionString(StarterWizardPersistenceType type, string connectionString)
        {
            _cnx[type] = connectionString;
        }

        public StarterWizardModelDescriptorElement Model
        {
            get;
            set;
        }

        public StarterWizardArchitectureType Architecture
        {
            get;
            set;
        }

        public StarterWizardPersistenceType PersistenceType
        {
            get;
            set;
        }

        public StarterWizardLanguageType LanguageType
        {
            get;
            set;
        }

        public bool MustEmbedScomInClient
        {
            get;
            set;
        }

        public string ClientProjectName
        {
            get;
            set;
        }
    }
}
