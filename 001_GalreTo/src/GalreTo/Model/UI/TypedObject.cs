using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using GalreTo.Model.Code;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Packaging;
using GalreTo.Runtime;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;
using System.Diagnostics;

namespace GalreTo.Model.UI
{
    /// <summary>
    /// Represents a UI wrapper around an <see cref="ITypedObject"/>.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public class TypedObject : IClrAssemblyName, IClrFullTypeNamedObject, IDisplayNamedObject, IEditableNamedObject, INamedObject, IUniqueNamedObject, IPartTypedObject, IProjectNode, IRuleCollectionNode, ITypedObject, IRendererCollectionNode
    {
        /// <summary>
        /// Null when the wrapped object is not a Node; the localized name and type description then
        /// keep their decamelized fallbacks.
        /// </summary>
        private readonly Node node;
        /// <summary>
        /// Lookup caches for ProjectEnumeration, ProjectEntity and ProjectSet. A null value means
        /// either not looked up yet or not found, so a miss is looked up again on every read.
        /// </summary>
        private Enumeration projectEnumeration;
        private Entity projectEntity;
        private Set projectSet;
        private readonly ITypedObject typedObject;
        private Entity _Entity;
        private Culture culture;

        #region Attributes

        private string _TypeDescription;
        private string _Name;
        /// <summary>
        /// Null means not computed yet. Setting NameDescription to null makes the next read rebuild
        /// it.
        /// </summary>
        private string localizedName;
        private GalreTo.Model.Code.Method _ChoiceMethod;
        private string _Format;
        private UnknownBoolean _IsValueType;
        private int _MaxLength;
        private bool _IsKey;
        private bool _IsEntity;
        private object _Data;
        private object _TypedDefaultValue;
        private DbType _DbType;
        private bool _IsNullable;
        private bool _IsModelNullable;
        private bool _IsSortable;
        private bool _IsReadOnly;
        private UIType _UIType;
        private XmlElement _Element;
        private string _UniqueName;
        private string _ClrAssemblyName;
        private string _ClrFullTypeName;
        private ProjectPart _Part;
        private bool _IsEnumeration;
        private bool _IsSet;
        private string _DefaultValue;
        private string _DisplayName;
        private RendererCollection _Renderers;
        private string _ContentType;
        private UserType _UserType;
        private bool _UIEnabled;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TypedObject"/> class from a specified culture and typed object.
        /// </summary>
        /// <param name="culture">The application culture.</param>
        /// <param name="typedObject">The typed object to wrap.</param>
        public TypedObject(Culture culture, ITypedObject typedObject)
        {
            if(culture == null)
                throw new ArgumentNullException("culture");

            if (typedObject == null)
                throw new ArgumentNullException("typedObject");

            this.typedObject = typedObject;

            _IsNullable = typedObject.IsNullable;
            _IsValueType = typedObject.IsValueType;
            
            _Part = typedObject.Part;

            _IsModelNullable = typedObject.IsModelNullable;
            _UIEnabled = typedObject.UIEnabled;
            
            _UniqueName = typedObject.UniqueName;
            _ClrAssemblyName = typedObject.ClrAssemblyName;
            _UserType = typedObject.UserType;
            _Entity = typedObject.Entity;
           
            _IsKey = typedObject.IsKey;
            _IsReadOnly = typedObject.IsReadOnly;
            _IsNullable = typedObject.IsNullable;
            _IsSortable = typedObject.IsSortable;
            _MaxLength = typedObject.MaxLength;
            _Renderers = typedObject.Renderers;

            _IsEntity = typedObject.IsEntity;
            _IsSet = typedObject.IsSet;

            // Adds the runtime type name to tell apart members that share a display name. For
            // example, a Property whose display name is "Price" shows as "Price (Property)".
            _DisplayName = typedObject.DisplayName + " (" + typedObject.GetType().Name + ")";
            _ClrFullTypeName = typedObject.ClrFullTypeName;

            _IsEnumeration = typedObject.IsEnumeration;
            _DbType = typedObject.DbType;
            _DefaultValue = typedObject.DefaultValue;
            _TypedDefaultValue = typedObject.TypedDefaultValue;
            _UIType = typedObject.UIType;
            // A failed cast leaves node null rather than throwing, so non-Node typed objects are
            // accepted.
            node = typedObject as Node;

            _Format = typedObject.Format;

            // Culture must be set before NameDescription, TypeDescription or Project are read,
            // because all three go through it.
            this.culture = culture;
            _ContentType = typedObject.ContentType;
            

            _Element = typedObject.Element;

            _ChoiceMethod = typedObject.ChoiceMethod;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="TypedObject"/> representing the entity's RowVersion property.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>An instance of the <see cref="TypedObject"/> class representing the entity's RowVersion property.</returns>
        public static TypedObject CreateRowVersion(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            // The element is created in the entity's own document so that it shares the namespace
            // context. It is never appended to the document tree.
            XmlElement element = entity.Element.OwnerDocument.CreateElement(GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix, UIConstants.PropertyElementName, GalreTo.Model.Common.Constants.CodeFluentNamespaceUri);

            XmlUtilities.SetAttribute(element, ModelAttributeNames.Name, UIConstants.RowVersionPropertyName);
            XmlUtilities.SetAttribute(element, ModelAttributeNames.TypeName, UIConstants.RowVersionTypeName);
            XmlUtilities.SetAttribute(element, UIConstants.ConcurrencyCheckAttributeName, true.ToString());

            // The -1 index and the following Remove keep this synthetic property out of the
            // entity's Properties collection, so the model's real property list is left unchanged.
            Property realRowVersionProperty = new Property(entity, -1, element);
            entity.Properties.Remove(realRowVersionProperty);

            // A new GUID is used as the application name for each call, so every RowVersion
            // wrapper gets its own application and culture.
            return new TypedObject(Culture.Create(Application.CreateApplication(entity.Project, Guid.NewGuid().ToString()), System.Globalization.CultureInfo.InvariantCulture), realRowVersionProperty);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the related entity.
        /// </summary>
        /// <value>The related entity.</value>
        public Entity Entity
        {
            get { return this._Entity; }
            private set { this._Entity = value; }
        }

        /// <summary>
        /// Gets the application's culture.
        /// </summary>
        /// <value>The application's culture.</value>
        public Culture Culture
        {
            get { return culture; }
            private set { culture = value; }
        }

        /// <summary>
        /// Snapshot of the wrapped object's choice method taken at construction.
        /// </summary>
        public GalreTo.Model.Code.Method ChoiceMethod
        {
            get { return _ChoiceMethod; }
            private set { this._ChoiceMethod = value; }
        }

        /// <summary>
        /// Gets the format string to apply to this property.
        /// </summary>
        /// <value>The format string to apply to this property.</value>
        /// <example>Sample of Format:<br/>&lt;property name="SubmitDate" type="DateTime" format="MMM dd, yyyy"/&gt;</example>
        public string Format
        {
            get { return this._Format; }
            private set { this._Format = value; }
        }

        /// <summary>
        /// Gets a <see cref="CodeFluent.Runtime.UnknownBoolean"/> value that indicates if the type is a value type.
        /// </summary>
        /// <value>true (<see cref="CodeFluent.Runtime.UnknownBoolean.Yes"/>) if the type is a value type; false <see cref="CodeFluent.Runtime.UnknownBoolean.No"/>) otherwise; null (<see cref="CodeFluent.Runtime.UnknownBoolean.Unknown"/>) if the type is unknown.</value>
        public UnknownBoolean IsValueType
        {
            get { return this._IsValueType; }
            private set { _IsValueType = value; }
        }

        /// <summary>
        /// Gets the length of the property in characters or zero by default.
        /// </summary>
        /// <value>The length of the property in characters or zero by default.</value>
        public int MaxLength
        {
            get { return this._MaxLength; }
            private set { this._MaxLength = value; }
        }

        /// <summary>
        /// Gets a value that indicates if the property is the key.
        /// </summary>
        /// <value>true if the property is the key; false otherwise.</value>        
        public bool IsKey
        {
            get { return this._IsKey; }
            private set { this._IsKey = value; }
        }

        /// <summary>
        /// Gets a value that indicates if the property has an entity value.
        /// </summary>
        /// <value>true if the property has an entity value; false otherwise.</value>
        public bool IsEntity
        {
            get { return this._IsEntity; }
            private set { this._IsEntity = value; }
        }

        /// <summary>
        /// Gets or sets the custom data associated with this instance.
        /// </summary>
        /// <value>The custom data associated with this instance.</value>
        public object Data
        {
            get { return this._Data; }
            set { this._Data = value; }
        }

        /// <summary>
        /// Gets a strongly-typed representation of the DefaultValue property of this instance.
        /// </summary>
        /// <value>A strongly-typed representation of the DefaultValue property of this instance, or null if the DefaultValue is empty or null or this instance's type is not supported.</value>
        /// <remarks>The DefaultValue property is always returned as a string in CodeFluent's model, whereas this property contains a .NET type instance corresponding with the this instance's type and the DefaultValue of this instance is converted into this instance's type.</remarks>
        public object TypedDefaultValue
        {
            get { return this._TypedDefaultValue; }
            private set { this._TypedDefaultValue = value; }
        }

        /// <summary>
        /// Gets the database type.
        /// </summary>
        /// <value>The database type.</value>
        public DbType DbType
        {
            get { return this._DbType; }
            private set { this._DbType = value; }
        }

        /// <summary>
        /// Gets a value that indicates if the type is nullable.
        /// </summary>
        /// <value>true if the type is nullable; false otherwise.</value>
        public bool IsNullable
        {
            get { return this._IsNullable; }
            private set { this._IsNullable = value; }
        }

        /// <summary>
        /// Gets a value indicating if the property is nullable from the model.
        /// </summary>
        /// <value>true if the property is nullable from the model; false otherwise.</value>
        public bool IsModelNullable
        {
            get { return this._IsModelNullable; }
            private set { this._IsModelNullable = value; }
        }

        /// <summary>
        /// Gets a value indicating if the property can be used to sort upon.
        /// </summary>
        /// <value>true if the property can be used to sort upon; false otherwise.</value>
        public bool IsSortable
        {
            get { return this._IsSortable; }
            private set { this._IsSortable = value; }
        }

        /// <summary>
        /// Gets a value indicating if the property is read-only.
        /// </summary>
        /// <value>true if the property is read-only; false otherwise.</value>
        public bool IsReadOnly
        {
            get { return this._IsReadOnly; }
            private set { this._IsReadOnly = value; }
        }

        /// <summary>
        /// Gets a <see cref="UIType"/> enumeration value that specifies the UI type hint used to switch between several renderers.
        /// </summary>
        /// <value>A <see cref="UIType"/> enumeration value that specifies the UI type hint used to switch between several renderers.</value>
        public UIType UIType
        {
            get { return this._UIType; }
            private set { this._UIType = value; }
        }

        /// <summary>
        /// Gets the XML element.
        /// </summary>
        /// <value>The XML element.</value>
        public XmlElement Element
        {
            get { return this._Element; }
            private set { this._Element = value; }
        }

        /// <summary>
        /// Gets the unique name.
        /// </summary>
        /// <value>The unique name.</value>
        /// <remarks>The unique name is the clr namespace name followed by the clr type name followed by the clr property name.</remarks>
        public string UniqueName
        {
            get { return this._UniqueName; }
            private set { this._UniqueName = value; }
        }

        /// <summary>
        /// Gets the CLR assembly name.
        /// </summary>
        /// <value>The CLR assembly name.</value>
        public string ClrAssemblyName
        {
            get { return this._ClrAssemblyName; }
            private set { this._ClrAssemblyName = value; }
        }

        /// <summary>
        /// Gets the CLR full type name.
        /// </summary>
        /// <value>The CLR full type name.</value>
        public string ClrFullTypeName
        {
            get { return this._ClrFullTypeName; }
            private set { this._ClrFullTypeName = value; }
        }

        /// <summary>
        /// Gets the related project part.
        /// </summary>
        /// <value>The related project part.</value>
        public ProjectPart Part
        {
            get { return this._Part; }
            private set { this._Part = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the property value is of an enumeration value.
        /// </summary>
        /// <value><b>true</b> if the property is a enumeration value; otherwise, <b>false</b>.</value>
        public bool IsEnumeration
        {
            get { return this._IsEnumeration; }
            private set { this._IsEnumeration = value; }
        }

        /// <summary>
        /// Gets a value indicating whether is the value is a set.
        /// </summary>
        /// <value><b>true</b> if the type is a set; otherwise, <b>false</b>.</value>
        public bool IsSet
        {
            get { return this._IsSet; }
            private set { this._IsSet = value; }
        }

        /// <summary>
        /// Gets the default value of the property in text form.
        /// </summary>
        /// <value>The default value of the property in text form.</value>
        public string DefaultValue
        {
            get { return this._DefaultValue; }
            private set { this._DefaultValue = value; }
        }

        /// <summary>
        /// Gets the descriptive name for the item. A "friendly" name that can be shown to the user.
        /// </summary>
        /// <value>The descriptive name for the item.</value>
        public string DisplayName
        {
            get { return this._DisplayName; }
            private set { this._DisplayName = value; }
        }

        /// <summary>
        /// Gets a collection of renderers.
        /// </summary>
        /// <value>A collection of renderers.</value>
        public RendererCollection Renderers
        {
            get { return this._Renderers; }
            private set { this._Renderers = value; }
        }

        /// <summary>
        /// Gets the custom content-type.
        /// </summary>
        /// <value>The custom content-type.</value>
        public string ContentType
        {
            get { return this._ContentType; }
            private set { this._ContentType = value; }
        }

        /// <summary>
        /// Gets the user-type.
        /// </summary>
        /// <value>The user-type.</value>
        public UserType UserType
        {
            get { return this._UserType; }
            private set { this._UserType = value; }
        }

        /// <summary>
        /// Indicates if the type can be represented in the UI.
        /// </summary>
        /// <value>true if the type can be represented in the UI; false otherwise.</value>
        public bool UIEnabled
        {
            get { return this._UIEnabled; }
            private set { this._UIEnabled = value; }
        }

        /// <summary>
        /// Gets the project.
        /// </summary>
        /// <value>The project.</value>
        public Project Project
        {
            // Read through Culture, so the project belongs to the culture's application. In
            // CreateRowVersion that is the entity's project.
            get { return this.Culture.Project; }
        }

        /// <summary>
        /// Gets the name description used to display the item in the editor.
        /// </summary>
        /// <value>The name description used to display the item in the editor.</value>
        public string NameDescription
        {
            get
            {
                // Built once: the member name is decamelized, then replaced by the localized
                // "name" message of the node for the current culture when one exists. The
                // decamelized text is kept as the default.
                if (this.localizedName == null)
                {
                    localizedName = ConvertUtilities.Decamelize(typedObject.Name);
                    if (node != null)
                        localizedName = node.GetMessageValue(UIConstants.NameMessageName, Culture.CultureInfo, localizedName);
                }

                return localizedName;
            }
            set { this.localizedName = value; }
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                // Falls back to the live name of the wrapped object until a name is assigned.
                // Assigning null restores that fallback.
                if (this._Name == null)
                    return typedObject.Name;

                return this._Name;
            }
            set { this._Name = value; }
        }
        /// <summary>
        /// Gets the type view.
        /// </summary>
        /// <value>The type view.</value>
        public View TypeView
        {
            get { return this.typedObject.TypeView; }
        }

        /// <summary>
        /// Gets the UI type description.
        /// </summary>
        /// <value>The UI type description.</value>
        public string TypeDescription
        {
            get
            {
                // Computed once and cached. It uses the wrapped object's current UIType rather
                // than the copied UIType field, and the "typeDescription" message of the node
                // overrides the decamelized enum name for the culture.
                if (this._TypeDescription == null)
                {
                    this._TypeDescription = ConvertUtilities.Decamelize(this.typedObject.UIType.ToString());
                    if (node != null)
                        this._TypeDescription =
                            node.GetMessageValue("typeDescription", Culture.CultureInfo, this._TypeDescription);
                }

                return this._TypeDescription;
            }
        }

        /// <summary>
        /// Gets the base object.
        /// </summary>
        /// <value>The base object.</value>
        public ITypedObject BaseObject
        {
            get { if(this.typedObject == null) return this; return this.typedObject; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is generated.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is generated; otherwise, <c>false</c>.
        /// </value>
        public bool IsGenerated
        {
            get { return this.typedObject.IsGenerated; }
        }

        /// <summary>
        /// Gets the entity data.
        /// </summary>
        /// <value>The entity data.</value>
        public Entity ProjectEntity
        {
            get
            {
                // Looked up by CLR full type name. The entity is found only when this member's
                // type is itself a project entity.
                if (this.projectEntity == null)
                    this.projectEntity = Project.Entities[this.ClrFullTypeName];

                return this.projectEntity;
            }
        }

        /// <summary>
        /// Gets the set data.
        /// </summary>
        /// <value>The set data.</value>
        public Set ProjectSet
        {
            get
            {
                // Same lookup as ProjectEntity, against the project's sets.
                if (this.projectSet == null)
                    this.projectSet = Project.Sets[this.ClrFullTypeName];

                return this.projectSet;
            }
        }

        /// <summary>
        /// Gets the enumeration data.
        /// </summary>
        /// <value>The enumeration data.</value>
        public Enumeration ProjectEnumeration
        {
            get
            {
                // Same lookup as ProjectEntity, against the project's enumerations.
                if (this.projectEnumeration == null)
                    this.projectEnumeration = Project.Enumerations[this.ClrFullTypeName];

                return this.projectEnumeration;
            }
        }

        /// <summary>
        /// Gets a collection of rules.
        /// </summary>
        /// <value>A collection of rules.</value>
        public RuleCollection Rules
        {
            // Requires the wrapped object to implement IRuleCollectionNode. Otherwise the cast
            // throws InvalidCastException.
            get { return ((IRuleCollectionNode)typedObject).Rules; }
        }

        /// <summary>
        /// Gets the message collection.
        /// </summary>
        /// <value>The message collection.</value>
        public MessageCollection Messages
        {
            get { return this.typedObject.Messages; }
        }

        /// <summary>
        /// Gets the field collection.
        /// </summary>
        /// <value>The field collection.</value>
        public FieldCollection Fields
        {
            get { return this.typedObject.Fields; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the first renderer, in collection order, whose type is Default or equals the
        /// requested type and whose expression is absent or evaluates to true in the context. A
        /// renderer typed Default therefore matches any requested type, and reordering the
        /// collection changes which one wins. Returns null when nothing matches. The collection
        /// must not be null, because foreach over null throws.
        /// </summary>
        internal static Renderer TestRenderer(RendererType rendererType, IDictionary context, RendererCollection rendererCollection)
        {
            foreach (Renderer renderer in rendererCollection)
            {
                if (renderer.RendererType == RendererType.Default || renderer.RendererType == rendererType)
                {
                    // A renderer without an expression matches unconditionally. Otherwise the
                    // expression's result decides, and false is used as the fallback value passed
                    // to Evaluate.
                    if (renderer.Expression == null)
                        return renderer;
                    else if(renderer.Expression.Evaluate<bool>(context, false))
                        return renderer;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a renderer based on the specified renderer type.
        /// </summary>
        /// <param name="rendererType">One of the <see cref="RendererType"/> values.</param>
        /// <param name="context">The context used to evaluate renderer expressions.</param>
        /// <returns>The renderer based on the specified <see cref="RendererType"/>. If none found, return the default renderer based on the given <see cref="RendererType"/> and the typed object.</returns>
        public Renderer GetRenderer(RendererType rendererType, IDictionary context)
        {
            Renderer renderer = TestRenderer(rendererType, context, this.Renderers);
            if (renderer != null)
                return renderer;
            
            // Reached only when none of the member's own renderers matched.
            if (this.UserType != null)
            {
                renderer = TestRenderer(rendererType, context, this.UserType.Renderers);
                if (renderer != null)
                {
                    // User-type renderers are defined on the type, not on this member, so the
                    // renderer is pointed at the wrapped object before it is returned. This
                    // changes the shared renderer instance, so whichever member last retrieved it
                    // is the one it refers to.
                    renderer.TypedObject = typedObject;
                    return renderer;
                }
            }

            // Falls back to a default renderer when nothing matched or when there is no user type.
            return Renderer.CreateDefaultRenderer(typedObject, rendererType);
        }
        #endregion
    }
}
