using System;
using System.ComponentModel;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Persistence;
using GalreTo.Model.Security;
using GalreTo.Model.UI;

namespace GalreTo.Model
{
    /// <summary>
    /// The collections of model nodes the project holds.
    /// </summary>
    public sealed partial class Project
    {
        private static bool? _cfqlAllowsNonLatinCharacters;
        private string _defaultNamespaceName;
        private bool _isServiceMode;
        private bool _isOutOfProcessMode;
        private bool _designMode;
        private int _searchEngineMaxTokenSize;
        private int _searchEngineMinTokenSize;
        private bool _searchEngineFullWords;
        private bool _nodesShortIdsCreated;

        #region Collections

        /// <summary>
        /// Gets the entities defined in the project.
        /// </summary>
        [Category("Model"), DisplayName("Entities")]
        [Description("Defines the collection of entities defined in the project.")]
        public EntityCollection Entities
        {
            get { return entities; }
            private set { entities = value; }
        }

        /// <summary>
        /// Gets the enumerations defined in the project.
        /// </summary>
        [Category("Model"), DisplayName("Enumerations")]
        [Description("Defines the collection of enumerations defined in the project.")]
        public EnumerationCollection Enumerations
        {
            get { return enumerations; }
            private set { enumerations = value; }
        }

        /// <summary>
        /// Gets the sets (entity collections) defined in the project.
        /// </summary>
        [Browsable(false)]
        public SetCollection Sets
        {
            get { return sets; }
            private set { sets = value; }
        }

        /// <summary>
        /// Gets the base types known to the project.
        /// </summary>
        [Browsable(false)]
        public BaseTypeCollection Types
        {
            get { return baseTypes; }
            private set { baseTypes = value; }
        }

        /// <summary>
        /// Gets the producers declared in the project.
        /// </summary>
        [Category("Production"), DisplayName("Producers")]
        [Description("Defines the collection of producers declared in the project.")]
        public ProducerCollection Producers
        {
            get { return producers; }
            private set { producers = value; }
        }

        /// <summary>
        /// Gets the user types defined in the project.
        /// </summary>
        [Category("Model"), DisplayName("User Types")]
        public UserTypeCollection UserTypes
        {
            get { return userTypes; }
            private set { userTypes = value; }
        }

        /// <summary>
        /// Gets the interfaces defined in the project.
        /// </summary>
        [Browsable(false)]
        public InterfaceCollection Interfaces
        {
            get { return interfaces; }
            private set { interfaces = value; }
        }

        /// <summary>
        /// Gets the applications defined in the project.
        /// </summary>
        [Category("UI"), DisplayName("Applications")]
        public ApplicationCollection Applications
        {
            get { return applications; }
            private set { applications = value; }
        }

        /// <summary>
        /// Gets the persistence stores of the project.
        /// </summary>
        [Category("Persistence"), DisplayName("Stores")]
        public StoreCollection Stores
        {
            get { return stores; }
        }

        /// <summary>
        /// Gets the default persistence store, created with the project.
        /// </summary>
        [Browsable(false)]
        public Store DefaultStore
        {
            get { return defaultStore; }
        }

        /// <summary>
        /// Gets the persistence model (tables, procedures) of the project.
        /// </summary>
        [Browsable(false)]
        public Database Database
        {
            get { return database; }
            private set { database = value; }
        }

        /// <summary>
        /// Gets the hints defined in the project.
        /// </summary>
        [Browsable(false)]
        public HintCollection Hints
        {
            get { return hints; }
        }

        /// <summary>
        /// Gets the root of the project's category tree.
        /// </summary>
        [Browsable(false)]
        public Category RootCategory
        {
            get { return rootCategory; }
        }

        /// <summary>
        /// Gets the errors collected while loading or producing the project.
        /// </summary>
        [Browsable(false)]
        public ErrorCollection Errors
        {
            get
            {
                if (errors == null)
                {
                    errors = new ErrorCollection();
                }
                return errors;
            }
        }

        #endregion

        #region Load steps

        /// <summary>
        /// Enters a step of the load: the project records it and raises <see cref="StepChanging"/>.
        /// </summary>
        private void Step(ImportStep step)
        {
            InferenceStep = step;
            OnStepChangeEvent(step);
        }

        #endregion

        #region Directory entities

        /// <summary>
        /// Gets the entity that stands for directory users, or null.
        /// </summary>
        [Browsable(false)]
        public DirectoryUser DirectoryUser
        {
            get { return directoryUser; }
            private set { directoryUser = value; }
        }

        /// <summary>
        /// Gets the entity that stands for directory roles, or null.
        /// </summary>
        [Browsable(false)]
        public DirectoryRole DirectoryRole
        {
            get { return directoryRole; }
            private set { directoryRole = value; }
        }

        /// <summary>
        /// Gets the entity that links directory users and roles, or null.
        /// </summary>
        [Browsable(false)]
        public DirectoryUserRole DirectoryUserRole
        {
            get { return directoryUserRole; }
            internal set { directoryUserRole = value; }
        }

        /// <summary>
        /// Makes the entity the project's directory user entity; null clears it.
        /// </summary>
        internal void SetDirectoryUser(Entity entity, bool hasProfile)
        {
            directoryUser = entity != null ? new DirectoryUser(entity, hasProfile) : null;
        }

        /// <summary>
        /// Makes the entity the project's directory role entity; null clears it.
        /// </summary>
        internal void SetDirectoryRole(Entity entity)
        {
            directoryRole = entity != null ? new DirectoryRole(entity) : null;
        }

        /// <summary>
        /// Makes the entity the project's directory user-role entity; null clears it.
        /// </summary>
        internal void SetDirectoryUserRole(Entity entity)
        {
            directoryUserRole = entity != null ? new DirectoryUserRole(entity) : null;
        }

        #endregion
    }
}
