using System;
using GalreTo.Runtime.BinaryServices;

namespace GalreTo.Runtime
{
    /// <summary>
    /// Provides runtime configuration for a GalreTo generated project.
    /// </summary>
    public partial class GalreToConfiguration
    {
        /// <summary>
        /// Define the variable name used to define the default server within an environment or connection string
        /// </summary>
        public const string GalreToDefaultPersistenceServerVariable = "CF_DEFAULT_PERSISTENCE_SERVER";
        /// <summary>
        /// Indicate the prefix name of the GalreTo section's configuration
        /// </summary>
        public const string GalreToSectionsPrefix = "GalreTo";
        /// <summary>
        /// Indicate the default entity key separator
        /// </summary>
        public const char DefaultEntityKeySeparator = '|';
        /// <summary>
        /// Indicate the default entity key list separator
        /// </summary>
        public const char DefaultEntityKeyListSeparator = '^';
        /// <summary>
        /// Indicate the default package separator
        /// </summary>
        public const char DefaultPackageSeparator = '_';
        /// <summary>
        /// Indicate the default schema separator
        /// </summary>
        public const char DefaultSchemaSeparator = '.';
        /// <summary>
        /// Indicate the default string array separator
        /// </summary>
        public const char DefaultStringArraySeparator = '\x1';
        /// <summary>
        /// Indicate the infinit page size
        /// </summary>
        public const int DefaultPageSize = int.MaxValue;

        /// <summary>
        /// The defaults below are resolved lazily, so assigning null to the string or '\0' to a
        /// char brings back its default on the next read.
        /// </summary>
        private static string _defaultValidationSeparator;
        private static char _entityKeySeparator;
        private static char _entityKeyListSeparator;
        private static char _stringArraySeparator;
        private static char _packageSeparator;
        private static char _schemaSeparator;

        /// <summary>
        /// Indicate the default validation separator to use to build <see cref="IEntityValidationResult" /> exception messages
        /// </summary>
        public static string DefaultValidationSeparator
        {
            get
            {
                if (_defaultValidationSeparator == null)
                {
                    _defaultValidationSeparator = Environment.NewLine;
                }
                return _defaultValidationSeparator;
            }
            set { _defaultValidationSeparator = value; }
        }

        /// <summary>
        /// Indicate the string array separator use to store string[] objects in object being a string
        /// </summary>
        public static char StringArraySeparator
        {
            get
            {
                // '\0' means "not set", so the zero character can never be used as a separator.
                if (_stringArraySeparator == 0)
                {
                    _stringArraySeparator = DefaultStringArraySeparator;
                }
                return _stringArraySeparator;
            }
            set { _stringArraySeparator = value; }
        }

        /// <summary>
        /// Indicate the schema separator use to store schema.object type names
        /// </summary>
        public static char SchemaSeparator
        {
            get
            {
                if (_schemaSeparator == 0)
                {
                    _schemaSeparator = DefaultSchemaSeparator;
                }
                return _schemaSeparator;
            }
            set { _schemaSeparator = value; }
        }

        /// <summary>
        /// Indicate the entity package separator use to store ClrNamespace name
        /// </summary>
        public static char PackageSeparator
        {
            get
            {
                if (_packageSeparator == 0)
                {
                    _packageSeparator = DefaultPackageSeparator;
                }
                return _packageSeparator;
            }
            set { _packageSeparator = value; }
        }

        /// <summary>
        /// Indicate the entity key separator use to store entity key within items fields
        /// </summary>
        public static char EntityKeySeparator
        {
            get
            {
                if (_entityKeySeparator == 0)
                {
                    _entityKeySeparator = DefaultEntityKeySeparator;
                }
                return _entityKeySeparator;
            }
            set { _entityKeySeparator = value; }
        }

        /// <summary>
        /// Indicate the entity list key separator use to store entity key list within items fields
        /// </summary>
        public static char EntityKeyListSeparator
        {
            get
            {
                if (_entityKeyListSeparator == 0)
                {
                    _entityKeyListSeparator = DefaultEntityKeyListSeparator;
                }
                return _entityKeyListSeparator;
            }
            set { _entityKeyListSeparator = value; }
        }

        internal GalreToContext _context;

        protected internal GalreToConfiguration(GalreToContext context)
        {
            _context = context;

            _binaryServices = new BinaryServicesConfiguration(this, BinaryServicesElement);
        }

        private BinaryServicesConfiguration _binaryServices;
        
        /// <summary>
        /// Returns the instance used to setup default binary lage objects resolution and registered types
        /// </summary>
        public virtual BinaryServicesConfiguration BinaryServices
        {
            get { return _binaryServices; }
        }
    }
}
