/*
 * Describes one importer of the import wizard and builds its importer and descriptor objects
 * lazily. Each object is made on its first read and then cached. Reset clears both caches, so the
 * next read builds them again from the configured type names. The Importer setter replaces the
 * cached importer.
 */
using System;
using System.Configuration;
using GalreTo.Model.Import;
using GalreTo.Modeler.Design.Importers;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Configuration
{
    /// <summary>
    /// An importer the import wizard offers: the importer type (typeName) and the type of the
    /// descriptor the wizard edits (descriptorTypeName, ImporterDescriptor by default). Both are
    /// made on first use; Reset drops them. A name starting with "_UNSUPPORTED" gives an
    /// UnsupportedImporter, a type that cannot be found an UnresolvedImporter.
    /// </summary>
    public class ImporterDescriptorElement : DescriptorElement
    {
        /// <summary>
        /// Null until the first read of Importer or after Reset.
        /// </summary>
        private Importer _importer;
        /// <summary>
        /// Null until the first read of Descriptor or after Reset.
        /// </summary>
        private ImporterDescriptor _descriptor;

        [ConfigurationProperty("descriptorTypeName", IsRequired = false)]
        public string DescriptorTypeName
        {
            get { return (string)base["descriptorTypeName"]; }
        }

        public Importer Importer
        {
            get
            {
                if (_importer == null)
                {
                    _importer = CreateImporter();
                }
                return _importer;
            }
            set
            {
                _importer = value;
            }
        }

        public ImporterDescriptor Descriptor
        {
            get
            {
                if (_descriptor == null)
                {
                    // Lookup does not throw when the type is missing, so an unknown or empty name
                    // falls back to the base ImporterDescriptor.
                    Type type = string.IsNullOrEmpty(DescriptorTypeName) ? null : AssemblyUtilities.GetType(DescriptorTypeName, false);
                    // A resolved type must derive from ImporterDescriptor and have a public
                    // parameterless constructor; otherwise the cast or the activation throws.
                    _descriptor = type == null ? new ImporterDescriptor() : (ImporterDescriptor)Activator.CreateInstance(type);
                }
                return _descriptor;
            }
        }

        public void Reset()
        {
            _importer = null;
            _descriptor = null;
        }

        private Importer CreateImporter()
        {
            // This test runs before the type lookup, ignoring case, so an entry named
            // "_unsupported…" gives an UnsupportedImporter even when its TypeName resolves.
            if (Name.StartsWith("_UNSUPPORTED", StringComparison.OrdinalIgnoreCase))
                return new UnsupportedImporter();

            Type type = string.IsNullOrEmpty(TypeName) ? null : AssemblyUtilities.GetType(TypeName, false);
            if (type == null)
                return new UnresolvedImporter();

            // The importer comes from the resolved type's assembly-qualified name.
            return Importer.GetImporter(type.AssemblyQualifiedName);
        }
    }

    [ConfigurationCollection(typeof(ImporterDescriptorElement), AddItemName = "importerDescriptor", CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class ImporterDescriptorElementCollection : DescriptorElementCollection<ImporterDescriptorElement>
    {
        protected override string ElementName
        {
            get { return "importerDescriptor"; }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }
    }
}
