/*
 * Reads and writes an entity's inheritance, directory identity, interface, persistence, service
 * and paging settings, mostly as attributes on its XML element. Most of these properties look at
 * the attribute first, then fall back to a Project default, and then to a ModelConstants or
 * literal value when there is no project. Setting a base type runs a cycle check over base type
 * names before anything is stored. The short name is then kept both in _internalErrorEntityName
 * and in the attribute, after which PartialInitializeInheritance runs and change notifications are
 * raised. Ascendants, AllDescendants, PersistenceName and ImplementsInterfaces are built on first
 * use and cached in fields.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Globalization;
using System.ComponentModel;
using System.Resources;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.Linq;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Design;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using StringUtilities = GalreTo.Runtime.Utilities.StringUtilities;
using ConvertUtilities = GalreTo.Runtime.Utilities.ConvertUtilities;
using SecurityUtilities = GalreTo.Runtime.Utilities.SecurityUtilities;
using GalreTo.Model.UI;
using GalreTo.Model.Security;

namespace GalreTo.Model
{
    public sealed partial class Entity : BaseType, IDynamicDefaultValueProvider, IRuleCollectionNode, IFormCollectionNode
    {
        #region Methods

        #region Base Type

        /// <include file='documentation/entity.xml' path='doc/baseTypeName/node()'/>
        [Editor(typeof(BaseTypeNameEditor), typeof(UITypeEditor))]
        [Description("Defines a base type for this entity. This type may be external to the project and does not need to be an entity.")]
        [DisplayName("Base Type Name")]
        [DefaultValue(null)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ModelLevelAttribute(ModelLevel.Member)]
        [Category("Model")]
        public string EditorBaseTypeName
        {
            // Returns the expanded name with the default namespace filled in, whereas BaseTypeName
            // returns the stored short text.
            get
            {
                return this.GetBaseTypeNameAttribute();
            }
            set
            {
                // Goes through the same path as the BaseTypeName setter, so a full name in the
                // default namespace is stored in its short form.
                this.SetBaseTypeNameAttribute(value);
            }
        }

        private string GetBaseTypeNameAttribute()
        {
            // Without an XML element there is nothing to read, so there is no base type.
            if (this.Element == null)
            {
                return null;
            }

            // The stored value may hold a "{0}" placeholder or the "[ns]" prefix for the default
            // namespace, which is filled in here. Without a project the raw stored text is returned.
            string ns = XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.BaseTypeName, (string)null);
            if (ns != null && Project != null)
            {
                // Example: with DefaultNamespace "Sample", the stored "[ns]Base" becomes
                // "{0}.Base" and then "Sample.Base"; Substring(4) drops exactly the four
                // characters of "[ns]".
                if (ns.StartsWith("[ns]", StringComparison.Ordinal))
                    ns = "{0}." + ns.Substring(4);

                // Any other brace pair in the stored text is also read as a format item, so text
                // with an unmatched brace makes string.Format throw FormatException.
                ns = string.Format(CultureInfo.CurrentCulture, ns, Project.DefaultNamespace);
            }

            return ns;
        }

        /// <summary>
        /// Follows the chain of base type names by looking each one up in Project.Entities, with
        /// list holding every name visited so far; meeting a name a second time throws.
        /// </summary>
        private void CheckCircularBaseTypeName(string value, List<string> list)
        {
            // this happens for external types
            if (Project == null || value == null)
            {
                return;
            }

            // The list starts with this entity's own full type name, so a chain that comes back to
            // this entity is caught here.
            if (list.Contains(value))
            {
                StringBuilder builder = new StringBuilder();
                foreach (string s in list)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(", ");
                    }
                    builder.Append(s);
                }
                // The message joins the visited names with ", " in the order they were added,
                // starting with this entity's full type name.
                throw new CodeFluentException(this, string.Format(CultureInfo.InvariantCulture, ModelResources.EntityDerivedFromsCircularReferenceFormat, builder.ToString()));
            }

            list.Add(value);

            Entity entity = Project.Entities[value];

            // don't fail here, this might be a referenced type
            if (entity == null)
            {
                return;
            }

            // The walk goes on from the found entity's stored base name and stops at a null name,
            // at a name that is not in the project, or at a repeat.
            CheckCircularBaseTypeName(entity.BaseTypeName, list);
        }

        private void SetBaseTypeNameAttribute(string value)
        {
            // Names in the project's default namespace are kept in short form. Example:
            // "Sample.Base" with DefaultNamespace "Sample" skips Length + 1 = 7 characters and
            // becomes "[ns]Base", which GetBaseTypeNameAttribute expands again.
            if (value != null && Project != null && value.StartsWith(Project.DefaultNamespace + "."))
            {
                value = "[ns]" + value.Substring(Project.DefaultNamespace.Length + 1);
            }

            // The comparison comes after shortening, so assigning either the full or the short
            // form of the current value does nothing: no cycle check, no write and no
            // notification.
            if (_internalErrorEntityName == value)
            {
                return;
            }

            // The cycle check runs before anything is stored. If it throws, the field, the
            // attribute and the inheritance state all stay as they were.
            List<string> list = new List<string>();
            list.Add(this.ClrFullTypeName);
            CheckCircularBaseTypeName(value, list);

            // The same Nullify result goes into both the field and the attribute, so BaseTypeName
            // and the element hold the same text.
            _internalErrorEntityName = ConvertUtilities.Nullify(value, true);
            XmlUtilities.SetAttribute(this.Element, ModelAttributeNames.BaseTypeName, _internalErrorEntityName);
            // PartialInitializeInheritance and both notifications run only after the new name is
            // stored, so anything they read through BaseTypeName already sees it.
            PartialInitializeInheritance();
            OnPropertyChanged(ModelPropertyNames.ClrFullTypeName);
            OnPropertyChanged(ModelPropertyNames.BaseTypeName);
        }

        /// <include file='documentation/entity.xml' path='doc/baseEntity/node()'/>
        [Category("Model")]

        public Entity BaseEntity
        {
            [DebuggerStepThrough]
            get
            {
                return _baseEntity;
            }
            // The entity is stored only as a name through BaseTypeName, and _baseEntity is not
            // assigned here; null clears the base type.
            set
            {
                if (value == null)
                {
                    this.BaseTypeName = null;
                    return;
                }

                // The full CLR name is shortened by SetBaseTypeNameAttribute when it lies in the
                // default namespace.
                this.BaseTypeName = value.ClrFullTypeName;
            }
        }

        /// <include file='documentation/entity.xml' path='doc/baseTypeName/node()'/>
        [Browsable(false)]
        [ModelValueAttribute(null)]
        public string BaseTypeName
        {
            [DebuggerStepThrough]
            get
            {
                // Returns the stored form, which may be the short "[ns]" text rather than the
                // expanded name that EditorBaseTypeName gives.
                return _internalErrorEntityName;
            }
            set
            {
                SetBaseTypeNameAttribute(value);
            }
        }

        /// <include file='documentation/entity.xml' path='doc/derived/node()'/>
        [Category("Model")]

        public bool IsDerived
        {
            get
            {
                return _isDerived;
            }
            // Only code in this class can set it; the flag lives in a field and is never written
            // to the XML element.
            private set
            {
                _isDerived = value;
            }
        }

        /// <include file='documentation/entity.xml' path='doc/projectDerived/node()'/>
        [Category("Model")]

        public bool IsProjectDerived
        {
            get
            {
                return _isProjectDerived;
            }
            // CheckCircularDerivation_ and Ascendants read this flag to decide whether to keep
            // walking through BaseEntity.
            private set
            {
                _isProjectDerived = value;
            }
        }
        #endregion

        #region Identity

        /// <include file='documentation/entity.xml' path='doc/directoryEntityType/node()'/>
        [Category("Security")]
        [DisplayName("Directory Entity Type")]
        [Description("Defines if this entity corresponds to a specific type of security entity (Role, User).")]
        [ModelLevelAttribute(ModelLevel.Project)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        public DirectoryEntityType EditorDirectoryEntityType
        {
            get
            {
                return DirectoryEntityType;
            }
            // Registers or unregisters this entity with the project to match the new value, then
            // writes the attribute.
            set
            {
                // Assigning the current value again returns early, so the project is not notified
                // twice.
                if (value == DirectoryEntityType)
                {
                    return;
                }

                // Without a project, only the attribute is written.
                if (Project != null)
                {
                    switch (value)
                    {
                        case DirectoryEntityType.Undefined:
                            // Switching to Undefined clears the project slot that matched the old
                            // value, passing null with the same profile flag that the registration
                            // used.
                            switch (DirectoryEntityType)
                            {
                                case DirectoryEntityType.Role:
                                    Project.SetDirectoryRole(null);
                                    break;
                                case DirectoryEntityType.User:
                                    Project.SetDirectoryUser(null, false);
                                    break;
                                case DirectoryEntityType.UserAndProfile:
                                    Project.SetDirectoryUser(null, true);
                                    break;
                                case DirectoryEntityType.UserRole:
                                    Project.SetDirectoryUserRole(null);
                                    break;
                            }

                            break;
                        case DirectoryEntityType.Role:
                            Project.SetDirectoryRole(this);
                            break;
                        case DirectoryEntityType.User:
                            Project.SetDirectoryUser(this, false);
                            break;
                        case DirectoryEntityType.UserAndProfile:
                            Project.SetDirectoryUser(this, true);
                            break;
                        case DirectoryEntityType.UserRole:
                            Project.SetDirectoryUserRole(this);
                            break;
                    }
                }

                // Undefined is written as null; every other value is written as its enum name, for
                // example "Role".
                XmlUtilities.SetAttribute(Element, ModelAttributeNames.DirectoryEntityType, value == DirectoryEntityType.Undefined ? null : value.ToString());
            }
        }

        /// <include file='documentation/entity.xml' path='doc/directoryEntityType/node()'/>
        [Browsable(false)]
        public DirectoryEntityType DirectoryEntityType
        {
            get
            {
                return identityDirectoryEntity;
            }
            // This internal setter changes only the field and leaves the attribute untouched; the
            // XML is written through EditorDirectoryEntityType.
            internal set
            {
                identityDirectoryEntity = value;
            }
        }
        /// <summary>
        /// Reads the raw attribute, giving Undefined when it is absent, without consulting the
        /// cached field.
        /// </summary>
        internal DirectoryEntityType GetDirectoryEntityTypeAttribute()
        {
            return XmlUtilities.GetAttribute(this.Element, "directoryEntityType", DirectoryEntityType.Undefined);
        }
        #endregion

        #region Relation

        /// <summary>
        /// Tells an explicitly set value apart from the project default that BaseConstraintEnforce
        /// falls back to.
        /// </summary>
        internal bool HasBaseConstraintEnforceAttribute
        {
            get
            {
                return Element.HasAttribute("baseConstraintEnforce");
            }
        }

        /// <include file='documentation/baseConstraintEnforce.xml' path='doc/baseConstraintEnforce/node()'/>
        [Category("Model")]
        [DisplayName("Base Constraint Enforce")]
        [Description("Determines if base constraints (constraint between a derived entity and its ascendants) are enforced or not.")]
        [ModelLevelAttribute(ModelLevel.Project)]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        public bool BaseConstraintEnforce
        {
            get
            {
                // When the attribute is absent, the project default is used, or false when there
                // is no project.
                return XmlUtilities.GetAttribute(Element, ModelAttributeNames.BaseConstraintEnforce, Project == null ? false : Project.DefaultBaseConstraintEnforce);
            }
            set
            {
                // Written as lower-case "true" or "false", because bool.ToString gives "True" and
                // "False".
                XmlUtilities.SetAttribute(this.Element, "baseConstraintEnforce", value.ToString().ToLowerInvariant());
            }
        }

        #endregion

        #region Override

        /// <include file='documentation/baseEqualsOverride.xml' path='doc/baseEqualsOverride/node()'/>
        [Category("Model")]
        [DisplayName("Base Equals Override")]
        [Description("Determines if the Equals method is overriden.")]
        [ModelLevelAttribute(ModelLevel.Project)]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        public bool BaseEqualsOverride
        {
            get
            {
                // With no project this defaults to true, unlike BaseConstraintEnforce and
                // DefaultPersistenceEnforce, which default to false.
                return XmlUtilities.GetAttribute(Element, ModelAttributeNames.BaseEqualsOverride, Project == null ? true : Project.DefaultBaseEqualsOverride);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "baseEqualsOverride", value.ToString().ToLowerInvariant());
            }
        }
        #endregion

        #region Hierarchical

        /// <summary>
        /// Marks entity as visited and then walks up from newBaseEntity in the same set. Reaching
        /// an entity that was already visited means a cycle.
        /// </summary>
        private static void CheckCircularDerivation(Entity newBaseEntity, Entity entity)
        {
            // Adding entity to the set first means that a chain leading from newBaseEntity back to
            // entity is reported as a cycle.
            DistinctDictionary<Entity> list = new DistinctDictionary<Entity>();
            if (entity != null)
            {
                list.Add(entity);
            }
            CheckCircularDerivation_(newBaseEntity, list);
        }

        private static void CheckCircularDerivation_(Entity entity, DistinctDictionary<Entity> list)
        {
            if (entity == null)
            {
                return;
            }

            // Example: making C the base of A when C already derives from A. The set starts as
            // {A}, C is added, then C's base A is found in the set, and the error lists A and C.
            if (list.Contains(entity))
            {
                StringBuilder builder = new StringBuilder();
                foreach (Entity e in list)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(", ");
                    }
                    builder.Append(e.ClrFullTypeName);
                }
                // The exception is passed to Project.Throw instead of being thrown here; the
                // return that follows ends the walk if that call comes back.
                Project.Throw(entity.Project, new CodeFluentException(entity, string.Format(CultureInfo.InvariantCulture, ModelResources.EntityDerivedFromsCircularReferenceFormat, builder.ToString())));
                return;
            }

            list.Add(entity);

            // we only check project defined derived entities (external desrived entities cannot have circular dependencies, they cannot be derived from a project entity)
            if (entity.IsProjectDerived)
            {
                CheckCircularDerivation_(entity.BaseEntity, list);
            }
        }

        /// <summary>
        /// Gets key properties.
        /// </summary>
        [Category("Model")]
        internal List<Property> EditorKeyProperties
        {
            get
            {
                // Keeps only keys whose Entity is this entity itself; when KeyProperties is null,
                // the result is an empty list.
                List<Property> keyProperties = new List<Property>();
                if (this.KeyProperties != null)
                {
                    foreach (Property property in this.KeyProperties)
                    {
                        if (property.Entity == this)
                        {
                            keyProperties.Add(property);
                        }
                    }
                }
                return keyProperties;
            }
        }

        /// <summary>
        /// Gets the key properties.
        /// </summary>
        [Category("Model")]
        public PropertyCollection KeyProperties
        {
            get
            {
                return keyProperties;
            }
            private set
            {
                keyProperties = value;
            }
        }

        /// <summary>
        /// Gets the root entity. The root entity is the first entity in the inheritance hierarchy that is not derived.
        /// </summary>
        [Category("Model")]

        public Entity RootEntity
        {
            get
            {
                return _rootEntity;
            }
            internal set
            {
                _rootEntity = value;
            }
        }

        /// <include file='documentation/entity.xml' path='doc/descendants/node()'/>
        [Category("Model")]
        public EntityCollection Descendants
        {
            get
            {
                // A detached entity gets a new empty collection on every call, so anything added
                // to that collection is lost.
                if (IsDetached)
                {
                    return new EntityCollection(null);
                }

                // The same derivedEntities instance is returned on every call.
                return derivedEntities;
            }
        }

        /// <include file='documentation/entity.xml' path='doc/allDescendants/node()'/>
        [Category("Model")]

        public EntityCollection AllDescendants
        {
            get
            {
                // Built once and cached, so later changes to Descendants show up only if
                // allDerivedEntities is set back to null; for a detached entity the cached value,
                // possibly null, is returned.
                if (allDerivedEntities == null && !IsDetached && this.Descendants != null)
                {
                    allDerivedEntities = new EntityCollection(null);
                    // Order is depth-first. Example: A has children B and C, and B has child D;
                    // the result is B, D, C.
                    FillRecursively(allDerivedEntities, this);
                }
                return allDerivedEntities;
            }
        }

        /// <summary>
        /// Each child is added before its own descendants. This assumes Descendants forms a tree,
        /// since the recursion has no visited set.
        /// </summary>
        private static void FillRecursively(EntityCollection descendants, Entity entity)
        {
            foreach (Entity e in entity.Descendants)
            {
                descendants.Add(e);
                FillRecursively(descendants, e);
            }
        }

        /// <include file='documentation/entity.xml' path='doc/ascendants/node()'/>
        [Category("Model")]

        public EntityCollection Ascendants
        {
            get
            {
                // Computed once and cached; a detached entity returns whatever is cached, which is
                // null if the list was never built.
                if (_ascendants == null && !IsDetached)
                {
                    _ascendants = new EntityCollection(null);
                    // The list runs from the nearest base upward and stops at the first entity
                    // that is not project-derived. Example: C derives from B, B from A, and A from
                    // nothing; C yields B, then A.
                    for (Entity entity = this; entity.IsProjectDerived; entity = entity.BaseEntity)
                    {
                        _ascendants.Add(entity.BaseEntity);
                    }
                }

                return _ascendants;
            }
        }
        #endregion
        #region Implements
        /// <summary>
        /// Splits the comma-separated attribute, trims each entry, skips blank entries and expands
        /// "{0}" to ns. Example: " {0}.IFoo, ,IBar" with ns "Sample" gives "Sample.IFoo" and
        /// "IBar".
        /// </summary>
        internal static List<string> ReadImplementsInterfaces(XmlElement element, string ns)
        {
            string s = XmlUtilities.GetAttribute(element, ModelAttributeNames.ImplementsInterfaces, (string)null);
            List<string> list = new List<string>();
            if (s != null)
            {
                foreach (string est in s.Split(','))
                {
                    string si = est.Trim();
                    if (si.Length == 0)
                    {
                        continue;
                    }

                    // A null ns turns "{0}" into an empty string, and a stray brace in an entry
                    // makes string.Format throw FormatException.
                    list.Add(string.Format(si, ns));
                }
            }

            return list;
        }

        /// <include file='documentation/entity.xml' path='doc/implementsInterfaces/node()'/>
        [Category("Model")]

        public string[] ImplementsInterfaces
        {
            get
            {
                // Read from the element on first use and cached in _implementsInterfaces.
                if (_implementsInterfaces == null)
                {
                    _implementsInterfaces = ReadImplementsInterfaces(this.Element, this.Project == null ? null : this.Project.DefaultNamespace);
                }
                // Returns a new array each time, so changing the returned array does not change
                // the cached list.
                return _implementsInterfaces.ToArray();
            }
            set
            {
                // Null drops the cache, so the next read parses the attribute again; a non-null
                // value is copied into a new list and is not written to the element.
                if (value == null)
                {
                    _implementsInterfaces = null;
                    return;
                }

                _implementsInterfaces = new List<string>(value);
            }
        }
        #endregion
        #region Persistence

        /// <include file='documentation/defaultPersistenceEnforce.xml' path='doc/defaultPersistenceEnforce/node()'/>
        [Category("Persistence")]
        [ModelValueAttribute(DefaultValuePath = "Project.{0}")]
        [ModelLevelAttribute(ModelLevel.Project)]
        [Description("Determines if relation checks are enforced by default.")]
        [DisplayName("Default Persistence Enforce")]
        public bool DefaultPersistenceEnforce
        {
            get
            {
                // When the attribute is absent, the project default is used, or false when there
                // is no project.
                return XmlUtilities.GetAttribute(Element, ModelAttributeNames.PersistenceEnforce, Project == null ? false : Project.DefaultPersistenceEnforce);
            }
            set
            {
                // Stored as lower-case "true" or "false".
                XmlUtilities.SetAttribute(this.Element, "defaultPersistenceEnforce", value.ToString().ToLowerInvariant());
            }
        }

        /// <include file='documentation/entity.xml' path='doc/persistenceName/node()'/>
        [ModelLevelAttribute(ModelLevel.Member)]
        [Description("Defines the name to use for the corresponding table in the persistence layers. This may be overriden at generation time by naming conventions.")]
        [DisplayName("Persistence Name")]
        [Category("Persistence")]
        public string PersistenceName
        {
            get
            {
                // Resolved once and cached: the persistenceName attribute is tried first, then the
                // table name attribute, then Name. Example: an entity named Customer with neither
                // attribute gets "Customer".
                if (_persistenceName == null && !IsDetached)
                {
                    _persistenceName = XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.PersistenceName, (string)null);
                    if (_persistenceName == null)
                    {
                        _persistenceName = XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.TableName, (string)null);
                    }

                    if (_persistenceName == null)
                    {
                        _persistenceName = Name;
                    }
                }

                return _persistenceName;
            }
            // Updates the cache and the attribute together; assigning null clears the cache, so
            // the next read runs the fallback chain again.
            set
            {
                _persistenceName = value;
                XmlUtilities.SetAttribute(this.Element, "persistenceName", value);
            }
        }

        /// <include file='documentation/entity.xml' path='doc/persistenceShortName/node()'/>
        [Category("Persistence")]
        public string PersistenceShortName
        {
            get
            {
                // This one has no fallback and gives null when the attribute is absent.
                return XmlUtilities.GetAttribute(Element, "persistenceShortName", (string)null);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceShortName", value);
            }
        }
        #endregion

        #region Service

        /// <include file='documentation/entity.xml' path='doc/serviceInterfaceFormat/node()'/>
        [Category("Service")]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        public string ServiceInterfaceFormat
        {
            get
            {
                // The stored text goes through Nullify. Only a null result falls back to the
                // project default, or to ModelConstants.DefaultServiceInterfaceFormat when there
                // is no project.
                string f = Runtime.Utilities.ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.ServiceInterfaceFormat, (string)null), true);
                if (f == null)
                {
                    if (Project == null)
                    {
                        f = ModelConstants.DefaultServiceInterfaceFormat;
                    }
                    else
                    {
                        f = Project.DefaultServiceInterfaceFormat;
                    }
                }
                return f;
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "serviceInterfaceFormat", value);
            }
        }

        /// <include file='documentation/entity.xml' path='doc/proxyServiceInterfaceFormat/node()'/>
        [Category("Service")]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        public string ProxyServiceInterfaceFormat
        {
            get
            {
                // Same fallback order as ServiceInterfaceFormat, but using the proxy defaults.
                string f = Runtime.Utilities.ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.ProxyServiceInterfaceFormat, (string)null), true);
                if (f == null)
                {
                    if (Project == null)
                    {
                        f = ModelConstants.DefaultProxyServiceInterfaceFormat;
                    }
                    else
                    {
                        f = Project.DefaultProxyServiceInterfaceFormat;
                    }
                }

                return f;
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "proxyServiceInterfaceFormat", value);
            }
        }
        #endregion
        #region Concurrency

        /// <include file='documentation/mustReadOnSave.xml' path='doc/mustReadOnSave/node()'/>
        [Category("Model")]
        public bool MustReadOnSave
        {
            get
            {
                // Optimistic concurrency always needs a read on save; otherwise the key properties
                // decide.
                if (ConcurrencyMode == GalreTo.Model.ConcurrencyMode.Optimistic)
                {
                    return true;
                }

                return Entity.MustReadProperty(this);
            }
        }

        /// <summary>
        /// Returns true as soon as one key needs a read. A key pointing to another project entity
        /// is not checked itself; its target entity's keys are checked recursively instead.
        /// </summary>
        private static bool MustReadProperty(Entity entity)
        {
            foreach (Property keyProperty in entity.KeyProperties)
            {
                // A key whose ProjectEntity is this entity, or one equivalent to it, is checked
                // directly rather than recursed into, so a self-reference does not recurse.
                if (keyProperty.ProjectEntity != null && !keyProperty.ProjectEntity.IsEquivalent(entity))
                {
                    if (Entity.MustReadProperty(keyProperty.ProjectEntity))
                    {
                        return true;
                    }

                    // When the referenced entity needs no read, the key's own MustReadOnSave flag
                    // is not consulted.
                    continue;
                }

                if (keyProperty.MustReadOnSave)
                {
                    return true;
                }
            }

            // An entity with no keys, or with no key needing a read, gives false.
            return false;
        }
        #endregion
        #endregion
        #region Persistence

        /// <summary>
        /// Gets or sets the name of the type column.
        /// </summary>
        /// <value>The name of the type column.</value>
        [Category("Persistence")]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        public string PersistenceTypeColumnName
        {
            get
            {
                // Order of lookup: the attribute, then the project default, then
                // ModelConstants.DefaultPersistenceTypeColumnName when there is no project.
                return XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.PersistenceTypeColumnName, Project == null ? ModelConstants.DefaultPersistenceTypeColumnName : Project.DefaultPersistenceTypeColumnName);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceTypeColumnName", value);
            }
        }

        /// <summary>
        /// Gets or sets the length of the type column.
        /// </summary>
        /// <value>The length of the type column.</value>
        [Category("Persistence")]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        public int PersistenceTypeColumnLength
        {
            get
            {
                // The attribute is parsed with the current culture, and the setter's
                // value.ToString() also uses the current culture, so both sides format numbers the
                // same way.
                return XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.PersistenceTypeColumnLength, Project == null ? ModelConstants.DefaultPersistenceTypeColumnLength : Project.DefaultPersistenceTypeColumnLength, CultureInfo.CurrentCulture);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceTypeColumnLength", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the name of the row version column.
        /// </summary>
        /// <value>The name of the row version column.</value>
        [Category("Persistence")]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        public string PersistenceRowVersionColumnName
        {
            get
            {
                // Same fallback order as PersistenceTypeColumnName, using the row version
                // defaults.
                return XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.PersistenceRowVersionColumnName, Project == null ? ModelConstants.DefaultPersistenceRowVersionColumnName : Project.DefaultPersistenceRowVersionColumnName);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceRowVersionColumnName", value);
            }
        }

        #region Paging

        /// <summary>
        /// Gets or sets the name of the page size parameter.
        /// </summary>
        /// <value>The name of the page size parameter.</value>
        [Category("Persistence")]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        public string PersistencePageSizeParameterName
        {
            get
            {
                // Same fallback order, using the page size parameter defaults.
                return XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.PersistencePageSizeParameterName, Project == null ? ModelConstants.DefaultPersistencePageSizeParameterName : Project.DefaultPersistencePageSizeParameterName);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistencePageSizeParameterName", value);
            }
        }

        /// <include file='documentation/persistenceOrderByParametersCount.xml' path='doc/persistenceOrderByParametersCount/node()'/>
        [DisplayName("Persistence Order By Parameters Count")]
        [ModelLevelAttribute(ModelLevel.Project)]
        [Category("Persistence")]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        [Description("Defines the number of order by parameters for inferred stored procedures.")]
        public int PersistenceOrderByParametersCount
        {
            get
            {
                // Values outside 0 to MaxPersistenceOrderByParametersCount are replaced by 1 both
                // on read and on write. A stored 0 is allowed.
                int value = XmlUtilities.GetAttribute(
                    this.Element,
                    ModelAttributeNames.PersistenceOrderByParametersCount,
                    Project == null ? 1 : Project.DefaultPersistenceOrderByParametersCount,
                    CultureInfo.CurrentCulture);

                // The range check also covers the fallback value, so an out-of-range project
                // default reads as 1 as well.
                if (value < 0 ||
                    value > Entity.MaxPersistenceOrderByParametersCount)
                {
                    value = 1;
                }

                return value;
            }
            set
            {
                // The setter applies the same range as the getter, so a written value reads back
                // unchanged.
                if (value < 0 ||
                    value > Entity.MaxPersistenceOrderByParametersCount)
                {
                    value = 1;
                }

                XmlUtilities.SetAttribute(this.Element, ModelAttributeNames.PersistenceOrderByParametersCount, value.ToString());
            }
        }

        /// <include file='documentation/persistenceOrderByParameterNameFormat.xml' path='doc/persistenceOrderByParameterNameFormat/node()'/>
        [DisplayName("Persistence Order By Parameter Name Format")]
        [ModelLevelAttribute(ModelLevel.Project)]
        [Category("Persistence")]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        [Description("Defines the format of order by parameters for inferred stored procedures.")]
        public string PersistenceOrderByParameterNameFormat
        {
            get
            {
                // Same attribute, project and ModelConstants fallback order as the other
                // persistence names.
                return XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.PersistenceOrderByParameterNameFormat, Project == null ? ModelConstants.DefaultPersistenceOrderByParameterNameFormat : Project.DefaultPersistenceOrderByParameterNameFormat);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceOrderByParameterNameFormat", value);
            }
        }

        /// <summary>
        /// Gets or sets the length of the order by parameters.
        /// </summary>
        [DisplayName("Persistence Order By Parameter Length")]
        [ModelLevelAttribute(ModelLevel.Project)]
        [Category("Persistence")]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        [Description("Defines the character length of order by parameters for inferred stored procedures.")]
        public int PersistenceOrderByParameterLength
        {
            get
            {
                // Parsed with the current culture, matching the setter's value.ToString().
                return XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.PersistenceOrderByParameterLength, Project == null ? ModelConstants.DefaultPersistenceOrderByParameterLength : Project.DefaultPersistenceOrderByParameterLength, CultureInfo.CurrentCulture);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceOrderByParameterLength", value.ToString());
            }
        }

        /// <include file='documentation/persistenceOrderByDirectionParameterNameFormat.xml' path='doc/persistenceOrderByDirectionParameterNameFormat/node()'/>
        [DisplayName("Persistence Order By Direction Parameter Name Format")]
        [ModelLevelAttribute(ModelLevel.Project)]
        [Category("Persistence")]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        [Description("Defines the format of order by direction parameters for inferred stored procedures.")]
        public string PersistenceOrderByDirectionParameterNameFormat
        {
            get
            {
                // Same fallback order, using the order-by direction parameter defaults.
                return XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.PersistenceOrderByDirectionParameterNameFormat, Project == null ? ModelConstants.DefaultPersistenceOrderByDirectionParameterNameFormat : Project.DefaultPersistenceOrderByDirectionParameterNameFormat);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceOrderByDirectionParameterNameFormat", value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the page index parameter.
        /// </summary>
        /// <value>The name of the page index parameter.</value>
        [Category("Persistence")]
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}")]
        public string PersistencePageIndexParameterName
        {
            get
            {
                // Same fallback order, using the page index parameter defaults.
                return XmlUtilities.GetAttribute(this.Element, ModelAttributeNames.PersistencePageIndexParameterName, Project == null ? ModelConstants.DefaultPersistencePageIndexParameterName : Project.DefaultPersistencePageIndexParameterName);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistencePageIndexParameterName", value);
            }
        }
        #endregion

        #endregion
    }
}
