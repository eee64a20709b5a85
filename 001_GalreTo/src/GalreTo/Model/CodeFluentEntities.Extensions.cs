/*
 * Exposes an entity's modelling settings as properties over its XML element. Most settings read an
 * attribute and fall back to a default worked out from the entity's own state (project-derived,
 * existing CLR type, lightweight) and then from the owning project. Setters write the attribute
 * directly. Several members (many-to-many flag, load methods, default view and form, schema node)
 * compute their value on first access and cache it in a field. Static helpers merge views and
 * forms down an inheritance chain, and resolve a schema name from a bare XML element.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Reflection;
using System.Xml;
using GalreTo.Model.Code;
using GalreTo.Model.Common.Design;
using GalreTo.Model.UI;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    public sealed partial class Entity : BaseType, IDynamicDefaultValueProvider, IRuleCollectionNode, IFormCollectionNode
    {
        [DisplayName("Identity Modes")]
        [Description("Defines how identity is managed by this entity.")]
        [ModelLevel(ModelLevel.Advanced)]
        [ModelValue(DefaultValuePath = "Project.Default{0}")]
        [Category("Model")]
        public IdentityModes IdentityModes
        {
            get
            {
                // The fallback is the project's DefaultIdentityModes, or IdentityModes.Default
                // when the entity has no project; the setter stores the enum's ToString text.
                return XmlUtilities.GetAttribute<IdentityModes>(Element, SytaRa.License.Handler.GetValue<string>(1635, Assembly.GetExecutingAssembly()), Project != null ? Project.DefaultIdentityModes : IdentityModes.Default);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "identityModes", value.ToString());
            }
        }

        [ModelLevel(ModelLevel.Normal)]
        [ModelValue(DynamicDefaultValue = true)]
        [Category("Model")]
        [Description("Defines how this entity copied or cloned.")]
        [DisplayName("Clone Mode")]
        [DefaultValue(EntityCloneMode.Public)]
        public EntityCloneMode CloneMode
        {
            get
            {
                // A project-derived entity always reports its base entity's mode and ignores any
                // attribute of its own.
                if (IsProjectDerived)
                    return BaseEntity.CloneMode;

                EntityCloneMode defaultMode;
                // For an existing type, the default depends on whether reflection finds a
                // parameterless method whose name and binding flags come from the handler: found
                // gives Public, not found gives None.
                if (IsExisting)
                {
                    // The lookup is made on the type value held by ExistingType.
                    MethodInfo cloneMethod = ExistingType.GetMethod(
                        SytaRa.License.Handler.GetValue<string>(247, Assembly.GetExecutingAssembly()),
                        (BindingFlags)SytaRa.License.Handler.GetValue<int>(1002, Assembly.GetExecutingAssembly()),
                        null,
                        Type.EmptyTypes,
                        null);
                    defaultMode = cloneMethod != null ? EntityCloneMode.Public : EntityCloneMode.None;
                }
                else if (IsLightWeight)
                {
                    defaultMode = EntityCloneMode.None;
                }
                else
                {
                    // Only a non-existing, non-lightweight entity takes the project-wide default.
                    defaultMode = Project != null ? Project.DefaultEntityCloneMode : EntityCloneMode.Default;
                }
                // An explicit attribute on the element overrides whichever default was chosen
                // above.
                return XmlUtilities.GetAttribute<EntityCloneMode>(Element, SytaRa.License.Handler.GetValue<string>(595, Assembly.GetExecutingAssembly()), defaultMode);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "cloneMode", value.ToString());
            }
        }

        [ModelValue(DynamicDefaultValue = true)]
        [Category("Model")]
        [DefaultValue(EntityValidationModes.AllMessages)]
        [DisplayName("Validation Modes")]
        [ModelLevel(ModelLevel.Advanced)]
        [Description("Defines how this entity is validated.")]
        public EntityValidationModes ValidationModes
        {
            get
            {
                EntityValidationModes defaultModes;
                // Lightweight entities default to no validation; otherwise the project's default
                // applies, or AllMessages when there is no project.
                if (IsLightWeight)
                {
                    defaultModes = EntityValidationModes.NoValidation;
                }
                else if (Project != null)
                {
                    defaultModes = Project.DefaultEntityValidationModes;
                }
                else
                {
                    defaultModes = EntityValidationModes.AllMessages;
                }
                return XmlUtilities.GetAttribute<EntityValidationModes>(Element, SytaRa.License.Handler.GetValue<string>(2180, Assembly.GetExecutingAssembly()), defaultModes);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "validationModes", value.ToString());
            }
        }

        [ModelValue(DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.Advanced)]
        [DisplayName("Tracking Modes")]
        [Description("Defines how this entity is tracked.")]
        [DefaultValue(EntityTrackingModes.Default)]
        [Category("Model")]
        public EntityTrackingModes TrackingModes
        {
            get
            {
                EntityTrackingModes defaultModes;
                // The default comes from the base entity for project-derived entities, then from
                // the project, and otherwise from an integer supplied by the handler.
                if (IsProjectDerived)
                {
                    defaultModes = BaseEntity.TrackingModes;
                }
                else if (Project != null)
                {
                    defaultModes = Project.DefaultEntityTrackingModes;
                }
                else
                {
                    defaultModes = (EntityTrackingModes)SytaRa.License.Handler.GetValue<int>(1200, Assembly.GetExecutingAssembly());
                }

                // Lightweight entities OR an extra flag value into that default, so the extra bits
                // are added on top of any inherited ones.
                if (IsLightWeight)
                {
                    defaultModes = (EntityTrackingModes)((int)defaultModes | SytaRa.License.Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()));
                }

                EntityTrackingModes modes = XmlUtilities.GetAttribute<EntityTrackingModes>(Element, SytaRa.License.Handler.GetValue<string>(2621, Assembly.GetExecutingAssembly()), defaultModes);
                // For project-derived entities the result is ANDed with two handler-supplied
                // masks. Only bits present in the value and in both masks survive, and this also
                // applies to an explicit attribute value.
                if (IsProjectDerived)
                {
                    modes = (EntityTrackingModes)((int)modes
                        & SytaRa.License.Handler.GetValue<int>(3018, Assembly.GetExecutingAssembly())
                        & SytaRa.License.Handler.GetValue<int>(3227, Assembly.GetExecutingAssembly()));
                }
                return modes;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "trackingModes", value.ToString());
            }
        }

        internal Property CreateUnspecifiedProperty()
        {
            // Builds a new element named by the handler-supplied string, wraps it in a Property at
            // the current _propertySortOrder, and gives the property the same name.
            string name = SytaRa.License.Handler.GetValue<string>(123, Assembly.GetExecutingAssembly());
            Property property = new Property(this, _propertySortOrder, Element.OwnerDocument.CreateElement(name));
            property.Name = SytaRa.License.Handler.GetValue<string>(123, Assembly.GetExecutingAssembly());
            // The new property is passed to ChildNodes.RecursiveRemoveNode before it is returned
            // to the caller.
            ChildNodes.RecursiveRemoveNode(property);
            return property;
        }

        [Category("Model")]
        public bool HasManyToManyRelations
        {
            get
            {
                // The int field caches a tri-state: -1 means not yet computed, 0 means false, 1
                // means true. A detached entity skips the scan and reports false without filling
                // the cache.
                if (_hasManyToManyRelations == -1 && !IsDetached)
                {
                    _hasManyToManyRelations = 0;
                    // The scan stops at the first many-to-many relation, so one such relation is
                    // enough to set the cache to 1.
                    foreach (Relation relation in Relations)
                    {
                        if (relation.RelationType == RelationType.ManyToMany)
                        {
                            _hasManyToManyRelations = 1;
                            break;
                        }
                    }
                }
                return _hasManyToManyRelations == 1;
            }
        }

        [Category("Persistence")]
        public Persistence.Table Table
        {
            get
            {
                return table;
            }
            internal set
            {
                table = value;
            }
        }

        [ModelLevel(ModelLevel.Advanced)]
        [Category("Persistence")]
        [DisplayName("Trace Properties")]
        [Description("Determines if this entity properties will be traced by default.")]
        [ModelValue(true, NodeName = "defaultPropertyTrace")]
        public bool DefaultMustTraceProperties
        {
            get
            {
                // Falls back to the project's DefaultMustTraceProperties, or true without a
                // project.
                return XmlUtilities.GetAttribute(Element, SytaRa.License.Handler.GetValue<string>(2183, Assembly.GetExecutingAssembly()), Project != null ? Project.DefaultMustTraceProperties : true);
            }
            set
            {
                // Boolean.ToString yields "True" or "False"; lower-casing stores XML-style "true"
                // or "false". The other boolean setters do the same.
                XmlUtilities.SetAttribute(Element, "defaultPropertyTrace", value.ToString().ToLowerInvariant());
            }
        }

        [DisplayName("Implement Trace")]
        [ModelLevel(ModelLevel.Advanced)]
        [Category("Production")]
        [Description("Determines the Trace method is implemented by this entity.")]
        [ModelValue(DynamicDefaultValue = true, NodeName = "trace")]
        public bool MustTrace
        {
            get
            {
                bool defaultValue;
                // Lightweight entities default to no Trace method. Others use the project default,
                // or true without a project.
                if (IsLightWeight)
                {
                    defaultValue = false;
                }
                else
                {
                    defaultValue = Project != null ? Project.DefaultMustTrace : true;
                }
                return XmlUtilities.GetAttribute(Element, SytaRa.License.Handler.GetValue<string>(852, Assembly.GetExecutingAssembly()), defaultValue);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "trace", value.ToString().ToLowerInvariant());
            }
        }

        [Category("Model")]
        public MethodCollection LoadMethods
        {
            get
            {
                // Built on first access from the Methods collection and returned unchanged
                // afterwards. It stays null while the entity is detached or has no methods.
                if (_loadMethods == null && !IsDetached && Methods != null)
                {
                    _loadMethods = new MethodCollection(null);
                    foreach (Method method in Methods)
                    {
                        // Both set loads and single loads count as load methods.
                        if (method.MethodType == MethodType.SetLoad || method.MethodType == MethodType.Load)
                        {
                            _loadMethods.Add(method);
                        }
                    }
                }
                return _loadMethods;
            }
        }

        [ModelLevel(ModelLevel.Normal)]
        [DisplayName("Methods")]
        [Category("Model")]
        [Description("Defines the list of methods for this entity.")]
        public MethodCollection Methods
        {
            get
            {
                return methods;
            }
            private set
            {
                methods = value;
            }
        }

        public Method GetWellKnownMethod(string name)
        {
            // Rejects null, and rejects any name that Method.IsWellKnownName does not accept,
            // before looking it up in Methods.
            if (name == null)
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()));

            if (!Method.IsWellKnownName(name))
                throw new ArgumentOutOfRangeException(SytaRa.License.Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()));

            return Methods.GetMethod(name);
        }

        [ModelLevel(ModelLevel.Normal | ModelLevel.Grid)]
        [Category("Model")]
        [Editor(typeof(Design.ModelGridEditor), typeof(UITypeEditor))]
        [DisplayName("Instances")]
        [Description("Defines the list of instances for this entity.")]
        public InstanceCollection Instances
        {
            get
            {
                return instances;
            }
            private set
            {
                instances = value;
            }
        }

        [Description("Defines sort order for this entity instances.")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        [DisplayName("Instances Sort Order")]
        [ModelValue(DefaultInstancesSortOrder)]
        public int InstancesSortOrder
        {
            get
            {
                // Stored as an integer attribute; DefaultInstancesSortOrder applies when it is
                // absent.
                return XmlUtilities.GetAttribute<int>(Element, "instancesSortOrder", DefaultInstancesSortOrder);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "instancesSortOrder", value.ToString());
            }
        }

        public bool DerivesFrom(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(3003, Assembly.GetExecutingAssembly()));

            // Matching is by ClrFullTypeName rather than by reference. Any ascendant with the same
            // full type name as the argument counts, and an entity is not its own ascendant here.
            foreach (Entity ascendant in Ascendants)
            {
                if (entity.ClrFullTypeName == ascendant.ClrFullTypeName)
                    return true;
            }
            return false;
        }

        public bool DerivesFromOrEquals(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            // Reference equality is checked first, so an entity equals itself before the ascendant
            // walk runs.
            if (entity == this)
                return true;

            return DerivesFrom(entity);
        }

        [Category("Model")]
        public Method LoadByKeyMethod
        {
            get
            {
                return _loadByKeyMethod;
            }
            internal set
            {
                _loadByKeyMethod = value;
            }
        }

        [Category("Model")]
        public Method LoadAllMethod
        {
            get
            {
                return _loadAllMethod;
            }
            internal set
            {
                _loadAllMethod = value;
            }
        }

        [Category("Model")]
        public Method SearchAllMethod
        {
            get
            {
                return _searchAllMethod;
            }
            internal set
            {
                _searchAllMethod = value;
            }
        }

        [Category("Model")]
        public Method LoadByCollectionKeyMethod
        {
            get
            {
                return _loadByCollectionKeyMethod;
            }
            internal set
            {
                _loadByCollectionKeyMethod = value;
            }
        }

        internal bool ManyToManyFullNames
        {
            get
            {
                // A negative cached value is replaced by 1, so once read this property reports
                // true.
                if (_manyToManyFullNames < 0)
                {
                    _manyToManyFullNames = 1;
                }
                return _manyToManyFullNames == 1;
            }
        }

        [Browsable(false)]
        public bool IsStruct
        {
            get
            {
                // An existing CLR type decides on its own: value types are structs.
                if (IsExisting)
                    return ExistingType.IsValueType;

                // An entity that has descendants is never treated as a struct, whatever its
                // element says.
                if (Descendants != null && Descendants.Count > 0)
                    return false;

                // Otherwise reads an attribute through the overload that takes two
                // handler-supplied strings, defaulting to false.
                return XmlUtilities.GetAttribute(Element,
                    SytaRa.License.Handler.GetValue<string>(3154, Assembly.GetExecutingAssembly()),
                    SytaRa.License.Handler.GetValue<string>(2846, Assembly.GetExecutingAssembly()),
                    false);
            }
        }

        [Category("Persistence")]
        [ModelValue(DynamicDefaultValue = true, NodeName = "persistent")]
        [DefaultValue(true)]
        [ModelLevel(ModelLevel.Normal)]
        [DisplayName("Is Persistent")]
        [Description("Determines if this entity will be persisted to the persistence layers.")]
        public bool IsPersistent
        {
            get
            {
                // Persistence is inherited from the base entity for project-derived entities, and
                // lightweight entities are never persistent; only the remaining entities read the
                // attribute, which defaults to true.
                if (IsProjectDerived)
                    return BaseEntity.IsPersistent;

                if (IsLightWeight)
                    return false;

                return XmlUtilities.GetAttribute(Element, SytaRa.License.Handler.GetValue<string>(752, Assembly.GetExecutingAssembly()), true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "persistent", value.ToString().ToLowerInvariant());
            }
        }

        [ModelLevel(ModelLevel.Advanced)]
        [DisplayName("Is Model")]
        [ModelValue(DynamicDefaultValue = true, NodeName = "model")]
        [Category("Model")]
        [Description("Determines if this entity belongs to a domain model.")]
        [DefaultValue(true)]
        public bool IsModel
        {
            get
            {
                // Project-derived entities mirror the base entity; others read the attribute,
                // defaulting to true.
                if (IsProjectDerived)
                    return BaseEntity.IsModel;

                return XmlUtilities.GetAttribute(Element, SytaRa.License.Handler.GetValue<string>(2646, Assembly.GetExecutingAssembly()), true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "model", value.ToString().ToLowerInvariant());
            }
        }

        [Description("Defines the list of rules for this entity.")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Normal)]
        [DisplayName("Rules")]
        public RuleCollection Rules
        {
            get
            {
                return rules;
            }
            private set
            {
                rules = value;
            }
        }

        internal void LoadTypedObjectsDeclaredFields()
        {
            // Loads declared fields for every typed child object in turn: properties, then each
            // view's properties, then each method's parameters.
            foreach (Property property in Properties)
            {
                property.LoadFields();
            }

            foreach (View view in Views)
            {
                foreach (ViewProperty viewProperty in view.Properties)
                {
                    viewProperty.LoadFields();
                }
            }

            foreach (Method method in Methods)
            {
                foreach (MethodParameter parameter in method.Parameters)
                {
                    parameter.LoadFields();
                }
            }
        }

        internal static void MergeInheritedViews(Entity entity)
        {
            // Entities that are not project-derived have nothing to inherit, which also ends the
            // recursion.
            if (!entity.IsProjectDerived)
                return;

            // The base entity is merged first, so its Views already hold what it inherited before
            // they are copied down. For a chain C to B to A, A's inheritable views reach B and
            // then C.
            MergeInheritedViews(entity.BaseEntity);
            foreach (View baseView in entity.BaseEntity.Views)
            {
                // Non-inheritable base views are skipped entirely.
                if (!baseView.IsInheritable)
                    continue;

                View view = entity.Views[baseView.Name];
                if (view == null)
                {
                    // A view missing by name is copied with the current count as its position, so
                    // it is appended after the entity's own views.
                    view = baseView.CopyTo(entity, entity.Views.Count);
                    entity.Views.Add(view);
                }
                else if (view.Inherits)
                {
                    // A same-named view merges with the base view only when it inherits; otherwise
                    // the entity's own view is left as is.
                    view.MergeView(baseView);
                }
            }
        }

        internal static void MergeInheritedForms(Entity entity)
        {
            // Same recursive scheme as MergeInheritedViews, applied to forms: base first, then
            // copy missing inheritable forms, or merge same-named forms that inherit.
            if (!entity.IsProjectDerived)
                return;

            MergeInheritedForms(entity.BaseEntity);
            foreach (Form baseForm in entity.BaseEntity.Forms)
            {
                if (!baseForm.IsInheritable)
                    continue;

                Form form = entity.Forms[baseForm.Name];
                if (form == null)
                {
                    form = baseForm.CopyTo(entity, entity.Forms.Count);
                    entity.Forms.Add(form);
                }
                else if (form.Inherits)
                {
                    form.Merge(baseForm);
                }
            }
        }

        [ModelLevel(ModelLevel.Normal)]
        [DisplayName("Views")]
        [Description("Defines the list of views for this entity.")]
        [Category("UI")]
        public ViewCollection Views
        {
            get
            {
                return views;
            }
            private set
            {
                views = value;
            }
        }

        [DisplayName("Default View")]
        [Category("UI")]
        [ModelLevel(ModelLevel.Advanced)]
        [ReadOnly(true)]
        [Description("Defines the view used by default when displaying an instance of this entity in application. This is only set when inference is turned on.")]
        public View DefaultView
        {
            get
            {
                // Resolved once and cached in createView. Nothing happens while detached, without
                // views, or when the project disables inference.
                if (createView == null && !IsDetached && Views != null && !Project.DisableInference)
                {
                    // The first view flagged as default wins.
                    foreach (View view in Views)
                    {
                        if (view.IsDefault)
                        {
                            createView = view;
                            break;
                        }
                    }

                    if (createView == null && Project.MustCreateDefaultViews)
                    {
                        Project.EventsController.Disable();
                        createView = View.CreateDefaultView(this);
                        Views.Add(createView);
                        createView.IsAutoGenerated = true;
                        Project.EventsController.Enable();
                    }
                }
                return createView;
            }
        }

        [DisplayName("Forms")]
        [Editor("CodeFluent.Modeler.Design.FormCollectionEditor, CodeFluent.Modeler", typeof(UITypeEditor))]
        [ModelLevel(ModelLevel.Normal)]
        [Category("UI")]
        [Description("Defines the list of forms for this entity.")]
        public FormCollection Forms
        {
            get
            {
                // A detached entity gets a new empty collection on each call rather than its own
                // forms.
                if (IsDetached)
                    return new FormCollection((Entity)null);

                return forms;
            }
        }

        [DisplayName("Create Form")]
        [ReadOnly(true)]
        [Category("UI")]
        [ModelLevel(ModelLevel.Advanced)]
        [Description("Defines the form used by default when creating an instance of this entity in application. This is only set when inference is turned on.")]
        public Form CreateForm
        {
            get
            {
                if (forms == null)
                    return null;

                // Looks up a form by a handler-supplied name; if there is none, it falls back to
                // DefaultForm, which may itself be null.
                Form form = forms[SytaRa.License.Handler.GetValue<string>(657, Assembly.GetExecutingAssembly())];
                if (form == null)
                    return DefaultForm;

                return form;
            }
        }

        [Description("Defines the form used by default when displaying this entity in application. This is only set when inference is turned on.")]
        [ModelLevel(ModelLevel.Advanced)]
        [ReadOnly(true)]
        [Category("UI")]
        [DisplayName("Default Form")]
        public Form DefaultForm
        {
            get
            {
                // Cached in createForm and computed only when attached, when the project creates
                // default forms, and when inference is on.
                if (createForm == null && !IsDetached && Project.MustCreateDefaultForms && Forms != null && !Project.DisableInference)
                {
                    foreach (Form form in Forms)
                    {
                        if (form.IsDefault)
                        {
                            createForm = form;
                            break;
                        }
                    }

                    // Without a form flagged as default, the first form in the collection is used;
                    // an empty collection leaves the result null.
                    if (createForm == null && Forms.Count > 0)
                    {
                        createForm = Forms[0];
                    }
                }
                return createForm;
            }
        }

        internal void EnsureSchemaNode()
        {
            // Runs only while no schema is cached and the Schema name is non-empty. It reuses the
            // store's schema of that name, or adds one.
            if (schema == null && !string.IsNullOrEmpty(Schema))
            {
                schema = Store.Schemas[Schema];
                if (schema == null)
                {
                    schema = Store.AddSchema(Schema);
                }
            }
        }

        [Category("Persistence")]
        public Schema SchemaNode
        {
            get
            {
                // Returns null without a store or while detached; otherwise ensures the cached
                // schema is resolved first.
                if (Store == null)
                    return null;

                if (IsDetached)
                    return null;

                EnsureSchemaNode();
                return schema;
            }
            set
            {
                // Assigning sets the cached node directly without touching the Schema attribute.
                schema = value;
            }
        }

        public static string GetSchema(Project project, Packaging.ProjectPart part, XmlElement element)
        {
            // Works on a raw element, so the namespace and origin names are derived from the
            // project and part rather than from an Entity instance.
            if (element == null)
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(961, Assembly.GetExecutingAssembly()));

            string ns = GetNamespace(project, part, element);
            // An empty attribute is nullified, so it falls through to the project's DefaultSchema
            // just like a missing one.
            string schema = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, SytaRa.License.Handler.GetValue<string>(300, Assembly.GetExecutingAssembly()), (string)null), true);
            if (schema == null && project != null && !string.IsNullOrEmpty(project.DefaultSchema))
            {
                schema = project.DefaultSchema;
            }

            if (schema != null)
            {
                string originName = Node.GetOriginName(project, part);
                // The schema text is a format string. {0} is the project's default namespace, {1}
                // the origin name, {2} the relative origin name and {3} the element's namespace.
                // For example, "{3}" with namespace "Sales" gives "Sales".
                schema = string.Format(CultureInfo.CurrentCulture, schema,
                    project != null ? project.DefaultNamespace : null,
                    originName,
                    project != null ? Node.GetRelativeOriginName(project, originName) : null,
                    ns);
            }
            return schema;
        }

        [ModelValue((object)null, DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.Normal)]
        [Category("Persistence")]
        [DisplayName("Schema Name")]
        [Description("Defines the name of the persistence schema to use for this entity.")]
        public string Schema
        {
            get
            {
                // Mirrors GetSchema but uses this entity's own OriginName, RelativeOriginName and
                // Namespace as the format arguments.
                string schema = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, SytaRa.License.Handler.GetValue<string>(300, Assembly.GetExecutingAssembly()), (string)null), true);
                if (schema == null && Project != null && !string.IsNullOrEmpty(Project.DefaultSchema))
                {
                    schema = Project.DefaultSchema;
                }

                if (schema != null)
                {
                    schema = string.Format(CultureInfo.CurrentCulture, schema,
                        Project != null ? Project.DefaultNamespace : null,
                        OriginName,
                        RelativeOriginName,
                        Namespace);
                }
                return schema;
            }
            set
            {
                // Clears the cached schema node so the next SchemaNode access resolves it again
                // from the new name.
                schema = null;
                // Empty input is nullified before storing, which the getter then treats as absent.
                XmlUtilities.SetAttribute(Element, "schema", ConvertUtilities.Nullify(value, true));
            }
        }
    }
}
