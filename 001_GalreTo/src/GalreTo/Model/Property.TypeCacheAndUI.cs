/*
 * These members of the model's Property class work out a property's CLR type and assembly, its key
 * eligibility, and its paging, tracking and count settings. They also supply its renderers, rules
 * and UI fields, and let properties be compared and matched. Most getters read an XML attribute
 * from the property's Element and fall back to entity, relation, enumeration or project settings
 * when it is missing. ComputeTypeCache resolves type information by building a throwaway Property
 * and reading its derived values back. ResolveAssemblyName maps a type name to an assembly by
 * probing a fixed list of well-known assemblies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.UI;
using UIType = GalreTo.Runtime.UI.UIType;

namespace GalreTo.Model
{
    public partial class Property : KeyNode<string>, IDynamicDefaultValueProvider, IClrAssemblyName, IClrFullTypeNamedObject, IDisplayNamedObject, IEditableNamedObject, IFullNamedObject, INamedObject, IUniqueNamedObject, IComparable<Property>, IEquivalent<Property>, IMessageValue, IPartTypedObject, IProjectNode, IRuleCollectionNode, ITypedObject, IComparable, Model.UI.IRendererCollectionNode
    {
        #region Type Cache

        /// <summary>
        /// Builds a temporary Property and copies its derived ClrFullTypeName, DbType, UIType,
        /// UserType and IsModelNullable into the outputs. With an entity, the property comes from a
        /// synthesized XML element carrying a clrFullTypeName attribute; without one, TypeName is
        /// set on a bare Property. The ref parameter is overwritten with the resolved name. On any
        /// exception the error goes to Project.Throw, and if that returns, the outputs get fallback
        /// values.
        /// </summary>
        internal static void ComputeTypeCache(Project project, Entity entity, bool isModelNullable, ref string clrFullTypeName, out DbType dbType, out UIType uiType, out UserType userType, out bool? modelNullable)
        {
            // Project events are suspended while the throwaway property exists, and the finally
            // block turns them back on even when resolution throws.
            if (project != null)
                project.EventsController.Disable();

            var document = new XmlDocument();
            // A fresh GUID in "N" format is used as the name of the single child element in the
            // synthesized document.
            string token = Guid.NewGuid().ToString("N");
            const string XmlDefinition1 = "<?xml version=\"1.0\"?><cf:properties xmlns:cf=\"";
            const string XmlDefinition2 = "\" xmlns:cfDefault=\"";
            const string XmlDefinition3 = "\"><";
            const string XmlDefinition4 = " clrFullTypeName=\"";
            const string XmlDefinition5 = "\"/></cf:properties>";

            Property property;
            try
            {
                // The resulting document is cf:properties, with cf and cfDefault namespace
                // declarations, wrapping one empty element named by the token with a
                // clrFullTypeName attribute. The type name is XML-escaped so quotes or angle
                // brackets in it cannot break the markup.
                document.LoadXml($"{XmlDefinition1}{Model.Common.Constants.CodeFluentNamespaceUri}{XmlDefinition2}{ModelConstants.DefaultValuesNamespaceUri}{XmlDefinition3}{token}{XmlDefinition4}{ConvertUtilities.EscapeXml(clrFullTypeName)}{XmlDefinition5}");

                if (entity != null)
                {
                    // Ordinal 0 and the element under cf:properties stand in for a declared property; the
                    // trailing true is passed through to the constructor.
                    property = new Property(entity, 0, (XmlElement)document.DocumentElement.FirstChild, true);
                }
                else
                {
                    // Without an entity the type name is assigned to TypeName, so ClrFullTypeName
                    // can only qualify it if it already contains a dot.
                    property = new Property();
                    property.TypeName = clrFullTypeName;
                }

                // The resolved name replaces the caller's value before the nullable wrapping below
                // is applied.
                clrFullTypeName = property.ClrFullTypeName;
                // Wrapping needs both the caller's request and the property being model-nullable;
                // for example "System.Int32" becomes "System.Nullable`1[System.Int32]".
                if (isModelNullable && property.IsModelNullable)
                    clrFullTypeName = "System.Nullable`1[" + clrFullTypeName + "]";

                dbType = property.DbType;
                uiType = property.UIType;
                userType = property.UserType;
                modelNullable = property.IsModelNullable;
            }
            catch (Exception ex)
            {
                // The out parameters must be assigned on every path that returns, so
                // DbType.Object, UIType.String and two nulls stand in after the error is reported;
                // clrFullTypeName keeps whatever value it held when the exception occurred.
                Model.Project.Throw(project, new Model.Common.CodeFluentException(LocalizableResourceManager.GetString("err0015", clrFullTypeName), ex));
                dbType = DbType.Object;
                uiType = UIType.String;
                userType = null;
                modelNullable = null;
            }
            finally
            {
                if (project != null)
                    project.EventsController.Enable();
            }
        }

        /// <summary>
        /// Metadata properties never qualify; otherwise the stored _canBeSimpleKey flag decides.
        /// </summary>
        internal bool CanBeSimpleKey
        {
            get
            {
                if (this.IsMetaData)
                    return false;
                return _canBeSimpleKey;
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// A detached property reports just its Name; an attached one prefixes its entity's full
        /// type name with a plus sign, e.g. "Shop.Customer+Email".
        /// </summary>
        [Browsable(false)]
        public string UniqueName
        {
            get
            {
                if (this.IsDetached)
                    return this.Name;

                return string.Concat(this.Entity.ClrFullTypeName, "+", this.Name);
            }
        }

        [Browsable(false)]
        public PropertyInfo ExistingProperty => _existingProperty;

        /// <summary>
        /// Precedence is the reflected property's type, then the BinaryLargeObject type, then a
        /// value cached from TypeName. A TypeName without a dot (Type.Delimiter) is qualified with
        /// the entity namespace: "Address" in "Shop.Model" gives "Shop.Model.Address". With no
        /// entity the cache stays null and the same work is retried on the next call. Once cached,
        /// the value is returned without looking at TypeName again.
        /// </summary>
        [Category("Model"), Description("Defines this property Clr full type name.")]
        [DisplayName("Clr Full TypeName")]
        [ModelLevel(ModelLevel.Advanced)]
        public string ClrFullTypeName
        {
            get
            {
                if (this._existingProperty != null && this._existingProperty.PropertyType != null)
                    return this._existingProperty.PropertyType.FullName;

                if (this.IsBinaryLargeObject)
                    return typeof(BinaryLargeObject).FullName;

                if (this._clrFullTypeName is null && this.TypeName != null)
                {
                    if (this.TypeName.IndexOf(Type.Delimiter) < 0)
                    {
                        if (this._clrFullTypeName is null && this.Entity != null)
                            this._clrFullTypeName = this.Entity.Namespace + '.' + this.TypeName;
                    }
                    else if (this._clrFullTypeName is null)
                        this._clrFullTypeName = this.TypeName;
                }
                return this._clrFullTypeName;
            }
        }

        /// <summary>
        /// Binary large objects always report the assembly that defines BinaryLargeObject;
        /// everything else returns the stored _clrAssemblyName as is.
        /// </summary>
        [Category("Model"), Description("Defines this property Clr assembly name.")]
        [DisplayName("Clr Assembly Name")]
        [ModelLevel(ModelLevel.Advanced)]
        public string ClrAssemblyName
        {
            get
            {
                if (this.IsBinaryLargeObject)
                    return typeof(BinaryLargeObject).Assembly.FullName;

                return this._clrAssemblyName;
            }
        }

        #endregion

        #region IComparable Methods

        /// <summary>
        /// The non-generic comparison rejects null and non-Property arguments with exceptions
        /// instead of ordering them, then defers to the typed overload.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (ReferenceEquals(obj, null))
                throw new ArgumentNullException(nameof(obj));

            if (!(obj is Property))
                throw new ArgumentException(null, nameof(obj));

            return CompareTo((Property)obj);
        }

        #endregion

        #region IComparable<Property> Methods

        /// <summary>
        /// Ordering uses SortOrder alone, so two different properties with equal SortOrder compare
        /// as 0.
        /// </summary>
        public int CompareTo(Property p)
        {
            if (p is null)
                throw new ArgumentNullException(nameof(p));

            return SortOrder.CompareTo(p.SortOrder);
        }

        #endregion

        #region TypeName
        /// <summary>
        /// The type name is first passed through AssemblyUtilities.GetOpenGenericTypeName. The two
        /// entity aliases map directly to the assemblies of string and Uri, compared
        /// case-insensitively in the current culture. Only when no assembly name is given is a
        /// fixed list of assemblies probed in order, and the first that resolves the type wins.
        /// </summary>
        internal static string ResolveAssemblyName(string clrFullTypeName, string clrAssemblyName)
        {
            clrFullTypeName = AssemblyUtilities.GetOpenGenericTypeName(clrFullTypeName, true);

            if (string.Compare(clrAssemblyName, Entity.CoreClrAssemblyName, true, CultureInfo.CurrentCulture) == 0)
                return typeof(string).Assembly.FullName;

            if (string.Compare(clrAssemblyName, Entity.UriClrAssemblyName, true, CultureInfo.CurrentCulture) == 0)
                return typeof(Uri).Assembly.FullName;

            if (clrFullTypeName != null && string.IsNullOrEmpty(clrAssemblyName))
            {
                string assemblyName = typeof(string).Assembly.FullName;
                // Type.GetType with throwOnError false and ignoreCase true returns null on a miss
                // rather than throwing. For example "System.Int32" resolves here, in string's
                // assembly, and stops the probing.
                Type type = Type.GetType(clrFullTypeName + ", " + assemblyName, false, true);
                if (type != null)
                    return assemblyName;

                assemblyName = typeof(Uri).Assembly.FullName;
                type = Type.GetType(clrFullTypeName + ", " + assemblyName, false, true);
                if (type != null)
                    return assemblyName;

                assemblyName = typeof(DbType).Assembly.FullName;
                type = Type.GetType(clrFullTypeName + ", " + assemblyName, false, true);
                if (type != null)
                    return assemblyName;

                assemblyName = typeof(XmlDocument).Assembly.FullName;
                type = Type.GetType(clrFullTypeName + ", " + assemblyName, false, true);
                if (type != null)
                    return assemblyName;

                // Web and drawing assemblies are tried only after the core, system, data and XML
                // assemblies have all failed to resolve the name.
                assemblyName = typeof(System.Web.HttpApplication).Assembly.FullName;
                type = Type.GetType(clrFullTypeName + ", " + assemblyName, false, true);
                if (type != null)
                    return assemblyName;

                assemblyName = typeof(System.Drawing.Bitmap).Assembly.FullName;
                type = Type.GetType(clrFullTypeName + ", " + assemblyName, false, true);
                if (type != null)
                    return assemblyName;

                assemblyName = typeof(IGalreToEntity).Assembly.FullName;
                type = Type.GetType(clrFullTypeName + ", " + assemblyName, false, true);
                if (type != null)
                    return assemblyName;
            }

            // A non-empty name other than the two aliases, or a type no probe could resolve, falls
            // through unchanged, including a null or empty input.
            return clrAssemblyName;
        }

        #endregion TypeName

        #region Model

        #region CanBeKey

        /// <summary>
        /// Metadata properties and properties without HasSet can never be keys. A property that
        /// references neither an entity nor an enumeration, or whose entity is lightweight or not
        /// persistent, falls back to the stored simple-key flag. A reference to a persistent
        /// entity, or to an enumeration, always qualifies.
        /// </summary>
        [Browsable(false)]
        public bool CanBeKey
        {
            get
            {
                if (IsMetaData)
                    return false;

                if (!HasSet)
                    return false;

                var entity = ProjectEntity;
                if (entity == null && ProjectEnumeration == null)
                    return _canBeSimpleKey;

                if (entity != null && (entity.IsLightWeight || !entity.IsPersistent))
                    return _canBeSimpleKey;

                return true;
            }
        }

        /// <summary>
        /// Any property referencing a project entity may be a null key; other properties use the
        /// stored flag, and metadata properties never qualify.
        /// </summary>
        [Browsable(false)]
        public bool CanBeNullKey
        {
            get
            {
                if (IsMetaData)
                    return false;

                if (ProjectEntity != null)
                    return true;

                return _canBeNullKey;
            }
        }

        #endregion CanBeKey

        #region TrackingModes

        /// <summary>
        /// The default starts from the entity's DefaultPropertyTrackingModes, or Default when there
        /// is no entity. Binary large objects drop CheckChanged, then collection keys add it back,
        /// so a property that is both ends up with CheckChanged set. A trackingModes attribute in
        /// the XML replaces this computed default entirely.
        /// </summary>
        [Category("Model")]
        [ModelLevel(ModelLevel.Normal)]
        [DisplayName("Tracking Modes")]
        [Description("Defines how this property is tracked.")]
        [ModelValue(DynamicDefaultValue = true)]
        public PropertyTrackingModes TrackingModes
        {
            get
            {
                PropertyTrackingModes modes;
                if (Entity != null)
                    modes = Entity.DefaultPropertyTrackingModes;
                else
                    modes = PropertyTrackingModes.Default;

                if (IsBinaryLargeObject)
                    modes &= ~PropertyTrackingModes.CheckChanged;

                if (IsCollectionKey)
                    modes |= PropertyTrackingModes.CheckChanged;

                return XmlUtilities.GetAttribute(Element, "trackingModes", modes);
            }
            set => XmlUtilities.SetAttribute(Element, "trackingModes", value.ToString());
        }

        #endregion TrackingModes

        #region PageSize
        /// <summary>
        /// Gets or sets the paging fetch count when this property is paged. Only used for collection types.
        /// </summary>
        [Category("Model")]
        [DisplayName("Page Size")]
        [Description("Defines the page size when this property is paged. Only used for collection type properties.")]
        [ModelValue(DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.Advanced)]
        public int PageSize
        {
            // An absent or empty attribute yields the project default only when the project opts
            // in through ApplyDefaultPageSize, otherwise 10. The literal "default" (any case)
            // always yields the project default. Numbers that are zero, negative or unparseable
            // become 10, so "0" gives 10 and "25" gives 25.
            get
            {
                var value = XmlUtilities.GetAttribute(Element, "pageSize", (string)null);
                
                if (string.IsNullOrEmpty(value))
                {
                    if (Project != null && Project.ApplyDefaultPageSize)
                        return Project.DefaultPageSize;
                    
                    return 10;
                }

                if (string.Compare(value, "default", true) == 0)
                    return Project.DefaultPageSize;

                var n = ConvertUtilities.ToInt32(value, 10);
                if (n <= 0)
                    n = 10;
                return n;
            }
            // The setter always writes a number, so the "default" keyword can only come from the
            // XML itself.
            set => XmlUtilities.SetAttribute(Element, "pageSize", value.ToString());
        }

        #endregion PageSize
        #region PageCount
        /// <summary>
        /// Gets or sets the paging cache page count when this property is paged. Only used for collection types.
        /// </summary>
        [Category("Model")]
        [DisplayName("Page Count")]
        [Description("Defines the cache page count when this property is paged. Only used for collection type properties.")]
        [ModelValue(DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.Advanced)]
        public int PageCount
        {
            // Follows the same rules as PageSize, with 1 in place of 10: empty means the project
            // default if ApplyDefaultPageCount is set, else 1, and "-3" gives 1.
            get
            {
                var value = XmlUtilities.GetAttribute(Element, "pageCount", (string)null);
                if (string.IsNullOrEmpty(value))
                {
                    if (Project != null && Project.ApplyDefaultPageCount)
                        return Project.DefaultPageCount;
                    
                    return 1;
                }

                if (string.Compare(value, "default", true) == 0)
                    return Project.DefaultPageCount;

                int n = ConvertUtilities.ToInt32(value, 1);
                if (n <= 0)
                    n = 1;
                return n;
            }
            set => XmlUtilities.SetAttribute(Element, "pageCount", value.ToString());
        }

        #endregion PageCount

        #region MaxCount
        /// <summary>
        /// _maxCount caches the result, with -1 meaning not yet computed. Only one-to-many and
        /// many-to-many relations read the maxCount attribute, defaulting to the related entity's
        /// MaxCount; any other property gets 10 without the attribute being read.
        /// </summary>
        [Category("Model")]
        [DisplayName("Maximum Row Count")]
        [Description("Defines the maxium number of items stored with this property. Only used for collection type properties.")]
        [ModelValue(DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.Advanced)]
        public int MaxCount
        {
            get
            {
                if (_maxCount is -1)
                {
                    var relation = ProjectRelation;
                    if (relation != null && (relation.RelationType is RelationType.ManyToMany || relation.RelationType is RelationType.OneToMany))
                        _maxCount = XmlUtilities.GetAttribute(Element, "maxCount", relation.RelatedEntity.MaxCount, CultureInfo.CurrentCulture);
                    else
                        _maxCount = 10;
                }
                return _maxCount;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "maxCount", value.ToString());
                // Resetting the cache to -1 makes the next read recompute from the attribute that
                // was just written.
                _maxCount = -1;
            }
        }

        #endregion MaxCount

        #endregion Model
        #region UI

        #region Renderers
        /// <summary>
        /// The property's own renderers win whenever it has any. Otherwise the first non-empty
        /// collection among the referenced entity's Renderers, the set item entity's SetRenderers
        /// and the enumeration's Renderers is returned in that order, falling back to the empty own
        /// collection.
        /// </summary>
        [Category("UI"), Description("Defines the collection of renderers for this property."), DisplayName("Renderers")]
        [ModelLevel(ModelLevel.Normal)]
        public Model.UI.RendererCollection Renderers
        {
            get
            {
                if (ProjectEntity != null && _uiRenderers.Count == 0 && ProjectEntity.Renderers != null && ProjectEntity.Renderers.Count > 0)
                    return ProjectEntity.Renderers;
                if (ProjectSet != null && _uiRenderers.Count == 0 && ProjectSet.ItemEntity != null && ProjectSet.ItemEntity.SetRenderers != null && ProjectSet.ItemEntity.SetRenderers.Count > 0)
                    return ProjectSet.ItemEntity.SetRenderers;
                if (ProjectEnumeration != null && _uiRenderers.Count == 0 && ProjectEnumeration.Renderers != null && ProjectEnumeration.Renderers.Count > 0)
                    return ProjectEnumeration.Renderers;
                return _uiRenderers;
            }
        }

        /// <summary>
        /// A detached property gets an empty collection. Otherwise the project's first application
        /// is used, creating one if there is none. A TypedObject built from that application's
        /// default culture then produces one renderer for each of six renderer types, in a fixed
        /// order, with project events suspended during the work.
        /// </summary>
        [Browsable(false)]
        public Model.UI.RendererCollection DefaultRenderers
        {
            get
            {
                if (this.IsDetached)
                    return new Model.UI.RendererCollection(null);

                this.Project.EventsController.Disable();

                Model.UI.Application application;
                if (this.Project.Applications.Count > 0)
                    application = this.Project.Applications[0];
                else
                {
                    application = Model.UI.Application.CreateApplication(this.Project, "CodeFluent");
                    this.Project.Applications.Add(application);
                    application.IsAutoGenerated = true;
                    application.IsDirty = false;
                }

                var renderers = new Model.UI.RendererCollection(null);

                var typedObject = new Model.UI.TypedObject(application.DefaultCulture, this);
                renderers.Add(typedObject.GetRenderer(RendererType.Checkbox, null));
                renderers.Add(typedObject.GetRenderer(RendererType.RadioButton, null));
                renderers.Add(typedObject.GetRenderer(RendererType.Combobox, null));
                renderers.Add(typedObject.GetRenderer(RendererType.DatePicker, null));
                renderers.Add(typedObject.GetRenderer(RendererType.Hyperlink, null));
                renderers.Add(typedObject.GetRenderer(RendererType.Label, null));

                this.Project.EventsController.Enable();
                return renderers;
            }
        }

        #endregion Renderers
        #region Rules
        [Category("Model"), Description("Defines the collection of rules associated with this property."), DisplayName("Rules")]
        [ModelLevel(ModelLevel.Normal)]
        public RuleCollection Rules => _rules;

        /// <summary>
        /// Each call builds a new collection holding the user type's rules first, then the
        /// property's own rules. Changing the result does not affect Rules.
        /// </summary>
        [Browsable(false)]
        public RuleCollection AllRules
        {
            get
            {
                var rules = new RuleCollection(null);

                if (UserType != null && UserType.HasRules)
                {
                    UserType.AddRules(this, rules);
                }

                foreach (var rule in _rules)
                {
                    rules.Add(rule);
                }

                return rules;
            }
        }

        #endregion Rules

        #region Fields

        /// <summary>
        /// An empty fieldDefinition becomes null through Nullify. A non-null one is a composite
        /// format string where {0} is Name, {1} is the ordinal and {2} is SortOrder, so "Grid/{0}"
        /// for Name "Price" gives "Grid/Price". Literal braces must be doubled, or string.Format
        /// throws FormatException.
        /// </summary>
        internal void LoadFields()
        {
            var fields = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "fieldDefinition", (string)null), true);
            if (fields != null)
            {
               fields = string.Format(CultureInfo.CurrentCulture, fields, Name, _ordinal, SortOrder);
            }

            _fields = Model.UI.Field.LoadFieldsFromUIOrderPaths(this, fields);
        }

        [Category("Model"), Description("Defines the collection of User Interface fields associated with this property."), DisplayName("Fields")]
        [ModelLevel(ModelLevel.Normal)]
        [Editor(typeof(Runtime.Design.ReadOnlyCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Model.UI.FieldCollection Fields => _fields;

        #endregion

        #endregion UI

        #region EmbeddedProperty

        /// <summary>
        /// Gets the collection of embedded properties.
        /// </summary>
        /// <value>The collection of embedded properties.</value>
        [Browsable(false)]
        public PropertyCollection MetaDataProperties
        {
            // The collection is created on first access, so callers never receive null.
            get
            {
                if (_properties is null)
                    _properties = new PropertyCollection(null, true);
                return _properties;
            }
        }

        /// <summary>
        /// Key properties are never embedded. The new EmbeddedProperty shares this property's
        /// Element, and its name is prefixed with the embedding namespace; its unique ids are
        /// recomputed after the rename and before it joins the entity's property list.
        /// </summary>
        internal void AddEmbeddedProperty(Entity entity, int ordinal, Entity.Embedding callback)
        {
            if (IsKey)
                return;

            var property = new EmbeddedProperty(entity, ordinal, Element, this, callback);
            property._name = callback.Namespace + property.Name;
            property.RecomputeUniqueIds();
            entity.Properties.Add(property);
        }
        #endregion EmbeddedProperty

        #region IMessageValue Members

        /// <summary>
        /// Both the class and culture arguments are ignored; the message value is always the
        /// decamelized Name.
        /// </summary>
        string IMessageValue.GetValue(string @class, CultureInfo culture)
        {
            return ConvertUtilities.Decamelize(Name);
        }

        #endregion IMessageValue Members
        #region IEquivalent<Property> Members

        /// <summary>
        /// Null-safe entry point: two nulls are equivalent, and null versus non-null is not.
        /// </summary>
        public static bool IsEquivalent(Property first, Property second)
        {
            if (first is null)
                return second is null;
            return first.IsEquivalent(second);
        }

        /// <summary>
        /// Equivalence requires the same reference, or else an owning entity that is equivalent to
        /// the other's entity, a specified type, and an exactly equal Name. A property with no
        /// entity is only equivalent to itself.
        /// </summary>
        public virtual bool IsEquivalent(Property other)
        {
            if (ReferenceEquals(other, null))
                return false;

            if (ReferenceEquals(other, this))
                return true;

            if (_entity is null)
                return false;

            if (!_entity.IsEquivalent(other._entity))
                return false;

            if (IsUnspecified)
                return false;

            return Name == other.Name;
        }

        #endregion

        #region Validate

        /// <summary>
        /// Performs validation for this property by calling the declaring Entity.Validate.
        /// </summary>
        /// <param name="culture">the Culture used during validation.</param>
        /// <param name="memberName">Relation property name to validate. If null, all properties are validated.</param>
        /// <param name="results">CodeFluentValidation Exception generated.</param>
        public override void Validate(CultureInfo culture, string memberName, IList<GalreToValidationException> results)
        {
            // Base validation runs first; the unspecified-type error is added only when memberName
            // is exactly "TypeName", so a null memberName never triggers it.
            base.Validate(culture, memberName, results);

            if (memberName == "TypeName" && IsUnspecified)
            {
                results.Add(new GalreToValidationException(LocalizableResourceManager.GetString("err0010", Name), memberName));
            }
        }
        #endregion
    }
}
