using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Reflection.Emit;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.CodeDom;
using GalreTo.Model.Common;
using GalreTo.Model.Design;
using System.Web.UI.Design;
using System.ComponentModel.Design;
using System.Security.Cryptography;
using GalreTo.Model.Rules;
using GalreTo.Model.UI;
using GalreTo.Model.Common.Design;
using SytaRa.License;
using GalreTo.Model.Resources;

namespace GalreTo.Model
{
	/// <summary>
	/// Represents an entity.
	/// </summary>
	public sealed partial class Entity : BaseType, IDynamicDefaultValueProvider, IRuleCollectionNode, IFormCollectionNode
    {
        /// <summary>
        /// Gets or sets the default persistence TrackCreationUser column name.
        /// </summary>
        /// <value>
        /// The default persistence TrackCreationUser column name.
        /// </value>
        [ModelValue(DefaultValuePath = "Project.Default{0}")]
        [ModelLevel(ModelLevel.Project)]
        [DisplayName("Persistence TrackCreationUser Column Name")]
        [Description("Defines the name of the TrackCreationUser column.")]
        [Category("Persistence")]
        public string PersistenceTrackCreationUserColumnName
        {
            // With no project the fallback comes from Handler, not from a project default.
            get { return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(3321, Assembly.GetExecutingAssembly()), (Project != null) ? Project.DefaultPersistenceTrackCreationUserColumnName : Handler.GetValue<string>(417, Assembly.GetExecutingAssembly())); }
            set { XmlUtilities.SetAttribute(Element, "persistenceTrackCreationUserColumnName", value); }
        }

        /// <summary>
        /// Gets or sets the default persistence TrackLastWriteUser column name.
        /// </summary>
        /// <value>
        /// The default persistence TrackLastWriteUser column name.
        /// </value>
        [DisplayName("Persistence TrackLastWriteUser Column Name")]
        [Category("Persistence")]
        [Description("Defines the name of the TrackLastWriteUser column.")]
        [ModelValue(DefaultValuePath = "Project.Default{0}")]
        [ModelLevel(ModelLevel.Project)]
        public string PersistenceTrackLastWriteUserColumnName
        {
            get { return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(470, Assembly.GetExecutingAssembly()), (Project != null) ? Project.DefaultPersistenceTrackLastWriteUserColumnName : Handler.GetValue<string>(1513, Assembly.GetExecutingAssembly())); }
            set { XmlUtilities.SetAttribute(Element, "persistenceTrackLastWriteUserColumnName", value); }
        }

        /// <summary>
        /// Gets or sets the default persistence TrackUser columns length.
        /// </summary>
        /// <value>
        /// The default persistence TrackUser columns length.
        /// </value>
        [ModelValue(DefaultValuePath = "Project.Default{0}")]
        [ModelLevel(ModelLevel.Project)]
        [Category("Persistence")]
        [DisplayName("Persistence Track...User Columns Length")]
        [Description("Defines the length of the Track...User columns.")]
        public int PersistenceTrackUserColumnLength
        {
            // The stored length is read with the current culture, while the setter writes it with
            // the default ToString.
            get { return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(2941, Assembly.GetExecutingAssembly()), (Project != null) ? Project.DefaultPersistenceTrackUserColumnLength : Handler.GetValue<int>(2950, Assembly.GetExecutingAssembly()), CultureInfo.CurrentCulture); }
            set { XmlUtilities.SetAttribute(Element, "persistenceTrackUserColumnLength", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the default persistence TrackCreationTime column name.
        /// </summary>
        /// <value>
        /// The default persistence TrackCreationTime column name.
        /// </value>
        [ModelValue(DefaultValuePath = "Project.Default{0}")]
        [ModelLevel(ModelLevel.Project)]
        [Category("Persistence")]
        [DisplayName("Persistence TrackCreationTime Column Name")]
        [Description("Defines the name of the TrackCreationTime column.")]
        public string PersistenceTrackCreationTimeColumnName
        {
            get { return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(859, Assembly.GetExecutingAssembly()), (Project != null) ? Project.DefaultPersistenceTrackCreationTimeColumnName : Handler.GetValue<string>(2992, Assembly.GetExecutingAssembly())); }
            set { XmlUtilities.SetAttribute(Element, "persistenceTrackCreationTimeColumnName", value); }
        }

        /// <summary>
        /// Gets or sets the default persistence TrackLastWriteTime column name.
        /// </summary>
        /// <value>
        /// The default persistence TrackLastWriteTime column name.
        /// </value>
        [Category("Persistence")]
        [DisplayName("Persistence TrackLastWriteTime Column Name")]
        [Description("Defines the name of the TrackLastWriteTime column.")]
        [ModelValue(DefaultValuePath = "Project.Default{0}")]
        [ModelLevel(ModelLevel.Project)]
        public string PersistenceTrackLastWriteTimeColumnName
        {
            get { return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(1876, Assembly.GetExecutingAssembly()), (Project != null) ? Project.DefaultPersistenceTrackLastWriteTimeColumnName : Handler.GetValue<string>(2947, Assembly.GetExecutingAssembly())); }
            set { XmlUtilities.SetAttribute(Element, "persistenceTrackLastWriteTimeColumnName", value); }
        }

        /// <summary>
        /// Gets or sets a boolean indicating wether type name must be serialized when serializing proxies objects.
        /// </summary>
        /// <value>
        /// A boolean indicating wether type name must be serialized when serializing proxies objects.
        /// </value>
        [ModelValue(false, NodeName = "serializeTypeName")]
        [Category("Service")]
        public bool MustSerializeTypeName
        {
            get { return XmlUtilities.GetAttribute(Element, "serializeTypeName", false); }
            set { XmlUtilities.SetAttribute(Element, "serializeTypeName", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Parses the entity key.
        /// </summary>
        /// <param name="entityKey">The entity key.</param>
        public object[] ParseEntityKey(string entityKey)
        {
            // When the key holds the configured separator it is the only one used, so a value
            // holding a comma or pipe is not split; otherwise several separators are accepted.
            char[] separators;
            if (entityKey != null && entityKey.IndexOf(GalreToConfiguration.EntityKeySeparator) >= 0)
                separators = new char[]{ GalreToConfiguration.EntityKeySeparator };
            else
                separators = new char[]{ GalreToConfiguration.EntityKeySeparator, '\u001B', '|', ',', ';', '+' };
            List<string> types = new List<string>();
            List<object> values = new List<object>();
            // Types and default values are collected in key order, and ParseEntityKey matches the
            // split parts to them by position.
            AddKeyTypesAndDefaultValues(this, types, values);
            return GalreToPersistence.ParseEntityKey(entityKey, types.ConvertAll(delegate(string t) { return System.Type.GetType(t, false); }).ToArray(), values.ToArray(), separators);
        }

        /// <summary>
        /// Keys are flattened: a key property that points to another entity is replaced by that
        /// entity's own key types, recursively. With key (Order, Line) where Order's key is one
        /// Guid, the list becomes Guid then Line's type.
        /// </summary>
        private static void AddKeyTypesAndDefaultValues(Entity entity, List<string> types, List<object> values) {
            // Explicit key properties win; only when there are none are the primary key properties
            // used.
            IEnumerable<Property> properties = (entity.KeyProperties.Count == 0) ? entity.GetAllDeclaredKeyPropertiesRecursively(false) : entity.KeyProperties;
            foreach (Property property in properties) {
                if (property.ProjectEntity != null)
                {
                    AddKeyTypesAndDefaultValues(property.ProjectEntity, types, values);
                }
                else
                {
                    types.Add(property.ClrFullTypeName);
                    values.Add(property.TypedDefaultValue);
                }
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating wether methods are distinct by default.
        /// </summary>
        /// <value>
        /// A boolean indicating wether methods are distinct by default.
        /// </value>
        [Category("Model")]
        [ModelLevel(ModelLevel.Project)]
        [Description("Determines if methods are marked as distinct by default.")]
        [ModelValue(DynamicDefaultValue = true)]
        [DisplayName("Default Method Distinct")]
        [DefaultValue(true)]
        public bool DefaultMethodDistinct
        {
            get {
                // The project default applies first; a project-derived entity then takes its base
                // entity's value instead; an explicit attribute overrides both.
                bool defaultValue;
                if (Project != null) {
                    defaultValue = Project.DefaultMethodDistinct;
                } else {
                    defaultValue = true;
                }
                if (IsProjectDerived) {
                    defaultValue = BaseEntity.DefaultMethodDistinct;
                }
                return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(313, Assembly.GetExecutingAssembly()), defaultValue);
            }
            set { XmlUtilities.SetAttribute(Element, "defaultMethodDistinct", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets a boolean indicating wether methods allow dynamic sort by default.
        /// </summary>
        /// <value>
        /// A boolean indicating wether methods allow dynamic sort by default.
        /// </value>
        [Category("Model")]
        [ModelLevel(ModelLevel.Project)]
        [Description("Determines if methods allow dynamic sort by default.")]
        [ModelValue(DefaultValuePath = "Project.{0}")]
        [DisplayName("Default Method Allow Dynamic Sort")]
        public bool DefaultMethodAllowDynamicSort
        {
            get { return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(2902, Assembly.GetExecutingAssembly()), (Project != null) ? Project.DefaultMethodAllowDynamicSort : true); }
            set { XmlUtilities.SetAttribute(Element, "defaultMethodAllowDynamicSort", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets a boolean indicating wether properties are automatically model nullable.
        /// </summary>
        /// <value>
        /// A boolean indicating wether properties are automatically model nullable.
        /// </value>
        [Category("Model")]
        [ModelValue(DefaultValuePath = "Project.{0}")]
        [ModelLevel(ModelLevel.Project)]
        [DisplayName("Auto Model Nullable Properties")]
        [Description("Determines if properties are automatically model nullable.")]
        public bool AutoModelNullableProperties
        {
            get { return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(1137, Assembly.GetExecutingAssembly()), (Project != null) ? Project.AutoModelNullableProperties : true); }
            set { XmlUtilities.SetAttribute(Element, "autoModelNullableProperties", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the tracking modes to use by default for this entity properties.
        /// </summary>
        /// <value>
        /// The tracking modes to use by default for this entity properties.
        /// </value>
        [ModelValue(DefaultValuePath = "Project.{0}")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Global)]
        [DisplayName("Default Property Tracking Modes")]
        [Description("Determines the tracking modes to use by default for this entity properties.")]
        public PropertyTrackingModes DefaultPropertyTrackingModes
        {
            // With no project the default is an integer from Handler cast to the flags enum.
            get { return XmlUtilities.GetAttribute<PropertyTrackingModes>(Element, Handler.GetValue<string>(2241, Assembly.GetExecutingAssembly()), (Project != null) ? Project.DefaultPropertyTrackingModes : (PropertyTrackingModes)Handler.GetValue<int>(194, Assembly.GetExecutingAssembly())); }
            set { XmlUtilities.SetAttribute(Element, "defaultPropertyTrackingModes", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets a boolean indicating wether properties are sortable by default.
        /// </summary>
        /// <value>
        /// A boolean indicating wether properties are sortable by default.
        /// </value>
        [DefaultValue(false)]
        [ModelValue(DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.Global)]
        [Category("Model")]
        [DisplayName("Default Sortable")]
        [Description("Determines if properties will be sortable by default.")]
        public bool DefaultSortable
        {
            get {
                // Same order as DefaultMethodDistinct: project default or false, then the base
                // entity's value for a project-derived entity, then any explicit attribute.
                bool defaultValue;
                if (Project != null) {
                    defaultValue = Project.DefaultSortable;
                } else {
                    defaultValue = false;
                }
                if (IsProjectDerived) {
                    defaultValue = BaseEntity.DefaultSortable;
                }
                return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(2834, Assembly.GetExecutingAssembly()), defaultValue);
            }
            set { XmlUtilities.SetAttribute(Element, "defaultSortable", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets a boolean indicating wether entity key must be serialized when serializing proxies objects.
        /// </summary>
        /// <value>
        /// A boolean indicating wether entity key must be serialized when serializing proxies objects.
        /// </value>
        [ModelValue(true)]
        [Category("Service")]
        public bool MustSerializeEntityKey
        {
            get { return XmlUtilities.GetAttribute(Element, "serializeEntityKey", true); }
            set { XmlUtilities.SetAttribute(Element, "serializeEntityKey", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets entity service interfaces.
        /// </summary>
        /// <value>
        /// The service interfaces.
        /// </value>
        [Category("Service")]
        public InterfaceCollection Interfaces
        {
            get { return interfaces; }
            private set { interfaces = value; }
        }

        /// <summary>
        /// Gets the proxy service interface.
        /// </summary>
        /// <value>
        /// The service interface.
        /// </value>
        [Category("Service")]
        public Interface ProxyServiceInterface
        {
            get { return _proxyServiceInterface; }
            internal set { _proxyServiceInterface = value; }
        }

        /// <summary>
        /// Gets the service interface.
        /// </summary>
        /// <value>
        /// The service interface.
        /// </value>
        [Category("Service")]
        public Interface ServiceInterface
        {
            get { return _serviceInterface; }
            internal set { _serviceInterface = value; }
        }

        /// <summary>
        /// Gets or sets the entity name.
        /// </summary>
        /// <value>The entity name.</value>
        [Description("The entity name.")]
        public override string Name
        {
            [DebuggerStepThrough()]
            get { return base.Name; }
            [DebuggerStepThrough()]
            set { base.Name = value; }
        }

        #region ChangeName & ChangeNamespace

        /// <summary>
        /// Changes the namespace.
        /// </summary>
        /// <param name="oldNamespace">The old namespace.</param>
        /// <param name="newNamespace">The new namespace.</param>
        protected override void ChangeNamespace(string oldNamespace, string newNamespace)
        {
            // Equal names are a no-op, so the relations, descendants and parts below are rebuilt
            // only on a real change.
            if (oldNamespace == newNamespace)
                return;

            // The project records the entity under its new namespace before the set is moved,
            // in that order.
            if (Project != null)
                Project.SetNodeNamespace(this, Namespace, NamespaceTypeName);

            // set holds the set the Set getter created; if none was built yet there is
            // nothing to move.
            if (set != null && Project != null)
                Project.SetNodeNamespace(set, set.Namespace, set.Name);

            UpdateRelations();
            RebindDescendants();
            UpdateChildrenParts();
        }

        /// <summary>
        /// Changes the name.
        /// </summary>
        /// <param name="oldName">The old name.</param>
        /// <param name="newName">The new name.</param>
        protected override void ChangeName(string oldName, string newName)
        {
            if (oldName == newName)
                return;

            // Only a set already built is updated with the new SetTypeName; an unbuilt one picks
            // up the new name when Set first reads it.
            if (set != null)
                set.SetName(SetTypeName);

            UpdateRelations();
            RebindDescendants();
            UpdateChildrenParts();
        }

        /// <summary>
        /// Child nodes saved in a different part than this entity are marked dirty, so the renamed
        /// type is written out in their files too.
        /// </summary>
        private void UpdateChildrenParts() {
            foreach (Node childNode in ChildNodes) {
                if (childNode.Part != Part)
                    childNode.IsDirty = true;
            }
        }

        private void RebindDescendants() {
            // Descendants is copied first, because setting BaseEntity can add to or remove from
            // that collection while the loop runs.
            foreach (Entity entity in new List<Entity>(Descendants))
                entity.BaseEntity = this;
        }

        /// <summary>
        /// Unhooks every relation other entities point at this entity, because after a rename or
        /// namespace change those links may no longer match this type; each one is removed from
        /// both entities, both properties, and the project before it is made unspecified.
        /// </summary>
        private void UpdateRelations() {
            // The existing-type state is reset before the early return, so it is refreshed even
            // for an entity with no project.
            ResetExistingType();

            if (Project == null)
                return;

            // remove unconformant relations            
            foreach (Entity entity in Project.Entities) {
                if (object.ReferenceEquals(entity, this))
                    continue;

                foreach (Property property in entity.Properties) {
                    // Matching relations are gathered into a separate list first, because removing
                    // them from property.Relations inside the loop would change the collection
                    // being enumerated.
                    List<Relation> list = new List<Relation>();

                    foreach (Relation relation in property.Relations) {
                        if (relation.RelatedEntity ==  this)
                            list.Add(relation);
                    }
                            
                    foreach (Relation relation in list) {
                        entity.Relations.Remove(relation);
                        Relations.Remove(relation);
                        property.Relations.Remove(relation);
                        // An unspecified related property holds no back-reference, so only a
                        // specified one has the relation removed.
                        if (!relation.RelatedProperty.IsUnspecified)
                            relation.RelatedProperty.Relations.Remove(relation);
                        Project.Relations.Remove(relation);
                    }

                    // MakeUnspecified runs only after every collection has dropped the relation,
                    // so no collection still holds a relation that is changing.
                    foreach (Relation relation in list) {
                        relation.MakeUnspecified();
                    }
                }
            }
        }

        #endregion

        #region Namespace

        /// <summary>
        /// Gets or sets the entity namespace.
        /// </summary>
        /// <value>
        /// The entity namespace.
        /// </value>
        [Description("The entity namespace.")]
        public override string Namespace
        {
            [DebuggerStepThrough()]
            get { return base.Namespace; }
            [DebuggerStepThrough()]
            set { base.Namespace = value; }
        }

        #endregion

        #region Set

        /// <summary>
        /// Gets the entity set.
        /// </summary>
        /// <value>
        /// The entity set.
        /// </value>
        [Category("Model")]
        public Set Set
        {
            get
            {
                // The set is created lazily and only for an attached, non-lightweight entity with
                // a namespace; otherwise this returns null or the set already held.
                if (set == null && !IsDetached && !IsLightWeight && !string.IsNullOrEmpty(base.Namespace))
                {
                    try
                    {
                        // An ArgumentException from the lookup is reported through Project.Throw
                        // instead of escaping; the field stays null, so a later read looks it up
                        // again.
                        set = Project.Sets[SetFullTypeName];
                    }
                    catch (ArgumentException)
                    {
                        Project.Throw(Project, new CodeFluentException(this, SR.Format(Handler.GetValue<string>(2868, Assembly.GetExecutingAssembly()), SetFullTypeName)));
                        return set;
                    }
                    if (set == null)
                    {
                        set = Model.Set.CreateSet(this, Project.Sets.Count);
                        if (set != null)
                        {
                            Project.Sets.InternalAdd(set);
                            Project.Types.AddSilently(set);
                            set.IsAutoGenerated = true;
                        }
                    }
                }
                return set;
            }
        }

        /// <summary>
        /// Gets or sets the entity set type.
        /// </summary>
        /// <value>
        /// The entity set type.
        /// </value>
        [DefaultValue(SetType.ListCollection)]
        [Category("Model")]
        [DisplayName("Collection Type")]
        [Description("Defines the collection class type.")]
        [ModelValue(DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.Global)]
        public SetType SetType
        {
            // Lightweight entities have no set, and a project-derived entity always takes its base
            // entity's set type, whatever its own attribute says.
            get
            {
                if (IsLightWeight)
                    return SetType.None;

                if (IsProjectDerived)
                    return BaseEntity.SetType;

                SetType type = XmlUtilities.GetAttribute<SetType>(Element, Handler.GetValue<string>(1564, Assembly.GetExecutingAssembly()), SetType.None);
                // None in the attribute means "not set", so it falls back to the project default,
                // or to Collection when there is no project.
                if (type == SetType.None)
                    type = (Project != null) ? Project.DefaultSetType : SetType.Collection;

                return type;
            }
            set
            {
                // None is never written, so assigning None leaves the stored value unchanged.
                if (value != SetType.None)
                    XmlUtilities.SetAttribute(Element, "setType", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the entity set type name.
        /// </summary>
        /// <value>
        /// The entity set type.
        /// </value>
        [Category("Model")]
        [ModelValue(DynamicDefaultValue = true)]
        public string SetTypeName
        {
            get
            {
                if (IsLightWeight)
                    return null;

                string defaultValue;
                // When SetType is neither Collection, ListCollection nor List, the default is null
                // and only an explicit attribute gives a name.
                switch (SetType)
                {
                    case SetType.Collection:
                    case SetType.ListCollection:
                        defaultValue = Name + Handler.GetValue<string>(3338, Assembly.GetExecutingAssembly());
                        break;

                    case SetType.List:
                        defaultValue = Name + Handler.GetValue<string>(3338, Assembly.GetExecutingAssembly());
                        break;
                    default:
                        defaultValue = null;
                        break;
                }

                return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(597, Assembly.GetExecutingAssembly()), defaultValue);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "setTypeName", value);
            }
        }

        /// <summary>
        /// Gets or sets the lightweight collection full type name.
        /// </summary>
        /// <value>
        /// The lightweight collection full type name.
        /// </value>
        [Category("Model")]
        public string LightWeightCollectionFullTypeName
        {
            get
            {
                if (!IsLightWeight)
                    return null;

                // The inner read is the default for the outer one, so the attribute read at line
                // 584 wins when present, then the one read here, then a name built from the List<>
                // namespace and this entity's full type name.
                string defaultValue = XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(2507, Assembly.GetExecutingAssembly()), typeof(List<>).Namespace + Handler.GetValue<string>(1230, Assembly.GetExecutingAssembly()) + ClrFullTypeName + Handler.GetValue<string>(3334, Assembly.GetExecutingAssembly()));
                return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(53, Assembly.GetExecutingAssembly()), defaultValue);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "lightweightCollectionFullTypeName", value);
            }
        }

        /// <summary>
        /// Gets the set full type name.
        /// </summary>
        /// <value>
        /// The set full type name.
        /// </value>
        [Category("Model")]
        public string SetFullTypeName
        {
            get
            {
                // Lightweight entities have no set, so no set full type name either.
                if (IsLightWeight)
                    return null;

                // The name is the entity namespace, a separator and SetTypeName; it is the key Set
                // uses to find the set in Project.Sets.
                return Namespace + Handler.GetValue<string>(635, Assembly.GetExecutingAssembly()) + SetTypeName;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the entity concurrency mode.
        /// </summary>
        /// <value>
        /// The entity concurrency mode.
        /// </value>
        [DefaultValue(ConcurrencyMode.Optimistic)]
        [ModelValue(DynamicDefaultValue = true)]
        [Category("Persistence")]
        [DisplayName("Concurrency Mode")]
        [Description("Defines how concurrency will be handled by this entity.")]
        [ModelLevel(ModelLevel.Global)]
        public ConcurrencyMode ConcurrencyMode
        {
            get
            {
                // A project-derived entity always reports None here, whatever its own attribute or
                // the project default holds.
                if (IsProjectDerived)
                    return ConcurrencyMode.None;

                return XmlUtilities.GetAttribute<ConcurrencyMode>(Element, Handler.GetValue<string>(286, Assembly.GetExecutingAssembly()), (Project != null) ? Project.DefaultConcurrencyMode : ConcurrencyMode.Optimistic);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "concurrencyMode", value.ToString());
            }
        }

        public string TranslateInnerProxyType(string clrFullTypeName) {
            // The name is checked before Replace, which swaps every occurrence of the entity's
            // full type name for the proxy's.
            if (!IsOuter(clrFullTypeName))
                throw new ArgumentException(null, Handler.GetValue<string>(1750, Assembly.GetExecutingAssembly()));

            return clrFullTypeName.Replace(ClrFullTypeName, ProxyClrFullTypeName);
        }

        /// <summary>
        /// True when the given name starts with this entity's full type name, ignoring case, and is
        /// longer than it, with the next character being one of two allowed separators; an equal or
        /// shorter name is never outer.
        /// </summary>
        public bool IsOuter(string clrFullTypeName) {
            if (clrFullTypeName == null)
                throw new ArgumentNullException(Handler.GetValue<string>(1750, Assembly.GetExecutingAssembly()));

            // This length check also keeps the index read below inside the string.
            if (clrFullTypeName.Length <= ClrFullTypeName.Length)
                return false;

            if (clrFullTypeName[ClrFullTypeName.Length] != Handler.GetValue<int>(593, Assembly.GetExecutingAssembly()) && clrFullTypeName[ClrFullTypeName.Length] != Handler.GetValue<int>(1549, Assembly.GetExecutingAssembly()))
                return false;

            return String.Compare(clrFullTypeName, 0, ClrFullTypeName, 0, ClrFullTypeName.Length, StringComparison.CurrentCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Gets or sets the auto lightweight view, associated to this entity (if any).
        /// </summary>
        /// <value>The auto lightweight view.</value>
        [Category("Model")]
        [DisplayName("Auto Lightweight View")]
        public View AutoLightWeightView
        {
            get
            {
                return _autoLightWeightView;
            }
            internal set
            {
                _autoLightWeightView = value;
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating wether this entity is a Lightweight entity (LWE).
        /// </summary>
        /// <value>
        /// A boolean indicating wether this entity is a Lightweight entity (LWE).
        /// </value>
        [ModelValue(false, NodeName = "lightweight")]
        [DisplayName("Is Lightweight")]
        [Category("Model")]
        [Description("Determines if this entity is a Lightweight entity (LWE).")]
        [ModelLevel(ModelLevel.Global)]
        public bool IsLightWeight
        {
            get {
                // An existing entity always reports itself lightweight and the stored attributes
                // are not read.
                if (IsExisting)
                    return true;

                // When the attribute written by the setter is present it wins; otherwise another
                // attribute is read as the fallback.
                XmlAttribute overrideAttribute = Element.Attributes[Handler.GetValue<string>(2962, Assembly.GetExecutingAssembly())];
                if (overrideAttribute == null)
                    return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(1016, Assembly.GetExecutingAssembly()), false);

                return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(2962, Assembly.GetExecutingAssembly()), false);
            }
            set {
                // Nothing is written or raised when the value is unchanged.
                if (IsLightWeight != value) {
                    XmlUtilities.SetAttribute(Element, Handler.GetValue<string>(2962, Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
                    
                    // set all properties to false in key
                    foreach (Property property in Properties)
                        property.IsKey = false;

                    // Turning lightweight on drops the built set and resets the set order; turning
                    // it off leaves the field null, so Set builds a new one on its next read.
                    if (value && set != null) {
                        Project.Sets.Remove(set);
                        set = null;
                    }

                    OnPropertyChanged(Handler.GetValue<string>(1925, Assembly.GetExecutingAssembly()));
                }
            }
        }

        /// <summary>
        /// Gets or sets the entity abstract indicator.
        /// </summary>
        /// <value>
        /// The entity abstract indicator.
        /// </value>
        [DefaultValue(false)]
        [ModelValue(false, NodeName = "abstract")]
        [Category("Model")]
        [DisplayName("Is Abstract")]
        [Description("Determines if this entity is abstract.")]
        [ModelLevel(ModelLevel.Project)]
        public bool IsAbstract
        {
            get {
                // A lightweight entity is never abstract, whatever is stored.
                if (IsLightWeight)
                    return false;
                return XmlUtilities.GetAttribute(Element, "abstract", false);
            }
            set { XmlUtilities.SetAttribute(Element, "abstract", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets a boolean indicating wether this entity is sealed.
        /// </summary>
        /// <value>
        /// A boolean indicating wether this entity is sealed.
        /// </value>
        [ModelValue(false, NodeName = "sealed")]
        [Category("Model")]
        [DisplayName("Is Sealed")]
        [Description("Determines if this entity is sealed.")]
        [ModelLevel(ModelLevel.Project)]
        public bool IsSealed
        {
            get
            {
                // An entity with descendants is never sealed, so the stored flag counts only while
                // nothing derives from it.
                if (Descendants == null)
                    return false;

                if (Descendants.Count > 0)
                    return false;

                return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(157, Assembly.GetExecutingAssembly()), false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "sealed", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a boolean indicating wether this entity is serializable.
        /// </summary>
        /// <value>
        /// A boolean indicating wether this entity is serializable.
        /// </value>
        [DisplayName("Is Serializable")]
        [ModelValue(true, NodeName = "serializable")]
        [Category("Service")]
        [ModelLevel(ModelLevel.Project)]
        [Description("Determines if this entity is marked as serializable.")]
        public bool IsSerializable
        {
            get { return XmlUtilities.GetAttribute(Element, "serializable", true); }
            set { XmlUtilities.SetAttribute(Element, "serializable", value.ToString().ToLowerInvariant()); }
        }
    }
}
