using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Packaging;
using GalreTo.Model.UI;
using GalreTo.Runtime;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Code
{
    /// <summary>
    /// Represents a parameter of a <see cref="Method"/>, or an ambient parameter of an
    /// <see cref="Entity"/>. Its element gives its name, its type name and, optionally, the
    /// entity property it stands for; a parameter that stands for a property and whose type was
    /// inferred takes the property's type information.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public sealed class MethodParameter : KeyNode<string>, ITypedObject
    {
        private Method _method;
        private readonly Entity _entity;
        private readonly Property _property;
        private readonly RuleCollection _rules;
        private readonly RendererCollection _renderers;
        private readonly MessageCollection _messages;
        private FieldCollection _fields;
        private int _childIndex;

        /// <summary>
        /// Gets the parameter name in generated code (camel-cased, as BaseType.ParameterName).
        /// </summary>
        [Browsable(false)]
        public string ParameterName
        {
            get { return GalreTo.Runtime.Utilities.ConvertUtilities.Camel(Name); }
        }

        internal MethodParameter(Method method, int index, XmlElement element, Property property)
            : base(method, index, element)
        {
            _method = method;
            _entity = method != null ? method.Entity : null;
            _property = property;
            _rules = new RuleCollection(this);
            _renderers = new RendererCollection(this);
            _messages = new MessageCollection(this, false, false);
            _fields = new FieldCollection(this);
        }

        internal MethodParameter(Entity entity, int index, XmlElement element)
            : base(entity, index, element)
        {
            _entity = entity;
            _rules = new RuleCollection(this);
            _renderers = new RendererCollection(this);
            _messages = new MessageCollection(this, false, false);
            _fields = new FieldCollection(this);
            Options = MethodParameterOptions.Ambient;
        }

        private static string Str(int id)
        {
            return SytaRa.License.Handler.GetValue<string>(id, Assembly.GetExecutingAssembly());
        }

        #region Node

        /// <summary>
        /// Gets the key, which is the name.
        /// </summary>
        public override string Key
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets a string which uniquely identifies this <see cref="Node"/>.
        /// </summary>
        public override string ModelId
        {
            get
            {
                if (_method != null)
                    return _method.ModelId + "." + Name;

                return _entity != null ? _entity.ModelId + "." + Name : Name;
            }
        }

        /// <summary>
        /// Gets the name of the parameter's XML element.
        /// </summary>
        public override string ElementName
        {
            get { return Element != null ? Element.LocalName : null; }
        }

        /// <summary>
        /// Gets the node type.
        /// </summary>
        public override NodeType NodeType
        {
            get { return NodeType.Parameter; }
        }

        internal override int GetNextIndex(Node child)
        {
            return _childIndex++;
        }

        #endregion

        #region Names

        /// <summary>
        /// Gets the name as written in the model.
        /// </summary>
        [Browsable(false)]
        public string ModelName
        {
            get { return XmlUtilities.GetAttribute(Element, Str(2802), (string)null); }
        }

        /// <summary>
        /// Gets the parameter name: the model name, else the name of the property it stands for.
        /// </summary>
        [Category("Model"), DisplayName("Name")]
        public string Name
        {
            get
            {
                string name = ConvertUtilities.Nullify(ModelName, true);
                if (name != null)
                    return name;

                Property property = ProjectProperty;
                return property != null ? property.Name : null;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        [Browsable(false)]
        public string DisplayName
        {
            get { return _method != null ? _method.Name + "(" + Name + ")" : Name; }
        }

        /// <summary>
        /// Gets the full name.
        /// </summary>
        [Browsable(false)]
        public string FullName
        {
            get { return ModelId; }
        }

        /// <summary>
        /// Gets the unique name.
        /// </summary>
        [Browsable(false)]
        public string UniqueName
        {
            get { return ModelId; }
        }

        #endregion

        #region Owners and sources

        /// <summary>
        /// Gets the method of the parameter; null for an ambient parameter.
        /// </summary>
        [Browsable(false)]
        public Method Method
        {
            get { return _method; }
            internal set { _method = value; }
        }

        /// <summary>
        /// Gets the entity of the method, or of the ambient parameter.
        /// </summary>
        [Browsable(false)]
        public Entity Entity
        {
            get { return _entity; }
        }

        /// <summary>
        /// Gets or sets the options (which kinds of methods use the parameter).
        /// </summary>
        [Category("Model"), DefaultValue(MethodParameterOptions.None)]
        public MethodParameterOptions Options { get; set; }

        /// <summary>
        /// Gets or sets the source an automatic parameter was made from.
        /// </summary>
        [Browsable(false)]
        internal Method.AutoParameterSource AutoSource { get; set; }

        /// <summary>
        /// Gets or sets the parsed node of the method body that declared the parameter.
        /// </summary>
        [Browsable(false)]
        internal ParameterNode ParameterNode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the type was inferred rather than written.
        /// </summary>
        [Browsable(false)]
        public bool IsInferredType { get; set; }

        /// <summary>
        /// Gets the entity property the parameter stands for: the one given when it was built,
        /// the automatic source's, the one its element names, else the entity property of the same
        /// name; null when none.
        /// </summary>
        [Browsable(false)]
        public Property ProjectProperty
        {
            get
            {
                if (_property != null)
                    return _property;

                if (AutoSource != null && AutoSource.Property != null)
                    return AutoSource.Property;

                if (_entity == null || _entity.AllProperties == null)
                    return null;

                string propertyName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, Str(248), (string)null), true);
                if (propertyName == null)
                    propertyName = ConvertUtilities.Nullify(ModelName, true);

                return propertyName != null ? _entity.AllProperties[propertyName] : null;
            }
        }

        /// <summary>
        /// Gets the view property an automatic parameter was made from, or null.
        /// </summary>
        [Browsable(false)]
        public ViewProperty ViewProjectProperty
        {
            get { return AutoSource != null ? AutoSource.ViewProperty : null; }
        }

        /// <summary>
        /// Gets the table column an automatic parameter was made from, or null.
        /// </summary>
        [Browsable(false)]
        public GalreTo.Model.Persistence.Column PersistenceColumn
        {
            get { return AutoSource != null ? AutoSource.Column : null; }
        }

        /// <summary>
        /// Gets the expression that gives an ambient parameter its value, or null.
        /// </summary>
        [Category("Model")]
        public string AmbientExpression
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "ambientExpression", (string)null), true); }
        }

        #endregion

        #region Type

        /// <summary>
        /// Gets the type name as written in the model (with "[]" for an array).
        /// </summary>
        [Category("Model")]
        public string TypeName
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, Str(870), (string)null), true); }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter is an array of its type.
        /// </summary>
        [Browsable(false)]
        public bool IsArray
        {
            get
            {
                string typeName = TypeName;
                return typeName != null && typeName.EndsWith("[]", StringComparison.Ordinal);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter is the instance the method runs on.
        /// </summary>
        [Browsable(false)]
        public bool IsThis
        {
            get { return _entity != null && ProjectEntity != null && ProjectEntity.IsEquivalent(_entity) && ProjectProperty == null; }
        }

        private bool UsesPropertyType
        {
            get { return ProjectProperty != null && (IsInferredType || TypeName == null); }
        }

        /// <summary>
        /// Gets the CLR full type name: the property's when the type follows it, else the written
        /// type name, relative names being taken in the project's default namespace.
        /// </summary>
        [Category("Model")]
        public string ClrFullTypeName
        {
            get
            {
                if (UsesPropertyType)
                    return ProjectProperty.ClrFullTypeName;

                string typeName = TypeName;
                if (typeName == null)
                    return null;

                if (IsArray)
                    typeName = typeName.Substring(0, typeName.Length - 2);

                if (typeName.IndexOf('.') < 0 && Project != null)
                {
                    BaseType type = Project.Types[Project.DefaultNamespace + "." + typeName];
                    if (type != null)
                        return type.ClrFullTypeName;
                }
                return typeName;
            }
        }

        /// <summary>
        /// Gets the CLR assembly name, known only when the type follows a property.
        /// </summary>
        [Browsable(false)]
        public string ClrAssemblyName
        {
            get { return UsesPropertyType ? ProjectProperty.ClrAssemblyName : null; }
        }

        /// <summary>
        /// Gets the entity the parameter's type is, or null.
        /// </summary>
        [Browsable(false)]
        public Entity ProjectEntity
        {
            get
            {
                string name = ClrFullTypeName;
                return name != null && Project != null ? Project.Entities[name] : null;
            }
        }

        /// <summary>
        /// Gets the set (entity collection) the parameter's type is, or null.
        /// </summary>
        [Browsable(false)]
        public Set ProjectSet
        {
            get
            {
                string name = ClrFullTypeName;
                return name != null && Project != null ? Project.Sets[name] : null;
            }
        }

        /// <summary>
        /// Gets the enumeration the parameter's type is, or null.
        /// </summary>
        [Browsable(false)]
        public Enumeration ProjectEnumeration
        {
            get
            {
                string name = ClrFullTypeName;
                return name != null && Project != null ? Project.Enumerations[name] : null;
            }
        }

        /// <summary>Gets a value indicating whether the type is an entity.</summary>
        [Browsable(false)]
        public bool IsEntity
        {
            get { return ProjectEntity != null; }
        }

        /// <summary>Gets a value indicating whether the type is a set.</summary>
        [Browsable(false)]
        public bool IsSet
        {
            get { return ProjectSet != null; }
        }

        /// <summary>Gets a value indicating whether the type is an enumeration.</summary>
        [Browsable(false)]
        public bool IsEnumeration
        {
            get { return ProjectEnumeration != null; }
        }

        /// <summary>
        /// Gets the database type: the property's when the type follows it, else the one of the
        /// CLR type.
        /// </summary>
        [Category("Persistence")]
        public DbType DbType
        {
            get
            {
                if (UsesPropertyType)
                    return ProjectProperty.DbType;

                if (ProjectEnumeration != null)
                    return ProjectEnumeration.EnumDbType;

                if (ProjectEntity != null || ProjectSet != null)
                    return DbType.Object;

                Type type = ClrFullTypeName != null ? Type.GetType(ClrFullTypeName, false) : null;
                if (type == null)
                    return DbType.String;

                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.Boolean: return DbType.Boolean;
                    case TypeCode.Byte: return DbType.Byte;
                    case TypeCode.SByte: return DbType.SByte;
                    case TypeCode.Int16: return DbType.Int16;
                    case TypeCode.UInt16: return DbType.UInt16;
                    case TypeCode.Int32: return DbType.Int32;
                    case TypeCode.UInt32: return DbType.UInt32;
                    case TypeCode.Int64: return DbType.Int64;
                    case TypeCode.UInt64: return DbType.UInt64;
                    case TypeCode.Single: return DbType.Single;
                    case TypeCode.Double: return DbType.Double;
                    case TypeCode.Decimal: return DbType.Decimal;
                    case TypeCode.DateTime: return DbType.DateTime;
                    case TypeCode.String: return DbType.String;
                }

                if (type == typeof(Guid))
                    return DbType.Guid;

                if (type == typeof(byte[]))
                    return DbType.Binary;

                if (type == typeof(TimeSpan))
                    return DbType.Time;

                return DbType.Object;
            }
        }

        /// <summary>
        /// Gets the maximum length: the property's when the type follows it, else -1.
        /// </summary>
        [Category("Persistence")]
        public int MaxLength
        {
            get { return UsesPropertyType ? ProjectProperty.MaxLength : -1; }
        }

        /// <summary>
        /// Gets the format of the property the parameter follows, or null.
        /// </summary>
        [Browsable(false)]
        public string Format
        {
            get { return UsesPropertyType ? ProjectProperty.Format : null; }
        }

        /// <summary>
        /// Gets the content type of the property the parameter follows, or null.
        /// </summary>
        [Browsable(false)]
        public string ContentType
        {
            get { return UsesPropertyType ? ProjectProperty.ContentType : null; }
        }

        /// <summary>
        /// Gets the user type of the property the parameter follows, or null.
        /// </summary>
        [Browsable(false)]
        public UserType UserType
        {
            get { return UsesPropertyType ? ProjectProperty.UserType : null; }
        }

        /// <summary>
        /// Gets a value indicating whether the CLR type is a value type.
        /// </summary>
        [Browsable(false)]
        public UnknownBoolean IsValueType
        {
            get
            {
                if (UsesPropertyType)
                    return ProjectProperty.IsValueType;

                Type type = ClrFullTypeName != null ? Type.GetType(ClrFullTypeName, false) : null;
                if (type == null)
                    return ProjectEnumeration != null ? UnknownBoolean.True : UnknownBoolean.Unknown;

                return type.IsValueType ? UnknownBoolean.True : UnknownBoolean.False;
            }
        }

        #endregion

        #region Values and nullability

        /// <summary>
        /// Gets or sets the nullability written in the model.
        /// </summary>
        [Category("Model"), DefaultValue(Nullable.Undefined)]
        public Nullable ModelNullable { get; set; }

        /// <summary>
        /// Gets or sets the nullability declared by the method body.
        /// </summary>
        [Browsable(false)]
        public Nullable Nullable { get; set; }

        /// <summary>
        /// Gets a value indicating whether the model makes the parameter nullable.
        /// </summary>
        [Browsable(false)]
        public bool IsModelNullable
        {
            get { return ModelNullable == Nullable.True || Nullable == Nullable.True; }
        }

        /// <summary>
        /// Tells whether the parameter accepts null: when the model says so, else, if asked to,
        /// when the property it follows does; a reference type accepts null when the model does
        /// not say otherwise.
        /// </summary>
        /// <param name="includeProperty">Whether the property's nullability counts.</param>
        public bool IsNullable(bool includeProperty)
        {
            if (IsModelNullable)
                return true;

            if (ModelNullable == Nullable.False)
                return false;

            if (includeProperty && ProjectProperty != null)
                return ProjectProperty.IsNullable;

            return IsValueType == UnknownBoolean.False;
        }

        bool ITypedObject.IsNullable
        {
            get { return IsNullable(true); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the persistence default value is used when the
        /// parameter is not set.
        /// </summary>
        [Category("Persistence"), DefaultValue(false)]
        public bool MustUsePersistenceDefaultValue { get; set; }

        /// <summary>
        /// Gets the default value as written in the model, else the property's.
        /// </summary>
        [Category("Model"), DefaultValue(null)]
        public string DefaultValue
        {
            get
            {
                string value = XmlUtilities.GetAttribute(Element, "defaultValue", (string)null);
                if (value != null)
                    return value;

                return ProjectProperty != null ? ProjectProperty.DefaultValue : null;
            }
        }

        /// <summary>
        /// Gets the default value converted to the parameter's type (null when it cannot be).
        /// </summary>
        [Browsable(false)]
        public object TypedDefaultValue
        {
            get
            {
                string value = DefaultValue;
                if (value == null)
                    return null;

                if (ProjectEnumeration != null)
                    return ProjectEnumeration.GetTypedValue(value);

                if (UsesPropertyType)
                    return ProjectProperty.TypedDefaultValue;

                Type type = ClrFullTypeName != null ? Type.GetType(ClrFullTypeName, false) : null;
                object result;
                if (type != null && ConvertUtilities.TryChangeType(value, type, Project != null ? Project.Culture : null, out result))
                    return result;

                return value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the parameter follows a read-only property.
        /// </summary>
        [Browsable(false)]
        public bool IsReadOnly
        {
            get { return ProjectProperty != null && ProjectProperty.IsReadOnly; }
        }

        /// <summary>Gets a value indicating whether the parameter follows a key property.</summary>
        [Browsable(false)]
        public bool IsKey
        {
            get { return ProjectProperty != null && ProjectProperty.IsKey; }
        }

        /// <summary>Gets a value indicating whether the parameter follows a sortable property.</summary>
        [Browsable(false)]
        public bool IsSortable
        {
            get { return ProjectProperty != null && ProjectProperty.IsSortable; }
        }

        /// <summary>
        /// Gets the direction: the one written in the model, else input.
        /// </summary>
        [Category("Model"), DefaultValue(ParameterDirection.Input)]
        public ParameterDirection Direction
        {
            get { return XmlUtilities.GetAttribute(Element, "direction", ParameterDirection.Input); }
        }

        /// <summary>
        /// Gets the UI type: the property's when the type follows it, else the default one.
        /// </summary>
        [Category("UI")]
        public UIType UIType
        {
            get { return UsesPropertyType ? ProjectProperty.UIType : default(UIType); }
        }

        /// <summary>Gets a value indicating whether the parameter was generated.</summary>
        [Browsable(false)]
        public bool IsGenerated
        {
            get { return IsAutoGenerated; }
        }

        #endregion

        #region UI

        /// <summary>Gets the rules declared on the parameter.</summary>
        [Browsable(false)]
        public RuleCollection Rules
        {
            get { return _rules; }
        }

        /// <summary>Gets the renderers declared on the parameter.</summary>
        [Browsable(false)]
        public RendererCollection Renderers
        {
            get { return _renderers; }
        }

        /// <summary>Gets the messages declared on the parameter.</summary>
        [Browsable(false)]
        public MessageCollection Messages
        {
            get { return _messages; }
        }

        /// <summary>Gets the UI fields of the parameter.</summary>
        [Browsable(false)]
        public FieldCollection Fields
        {
            get { return _fields; }
        }

        /// <summary>Gets the method that lists the values to choose from, or null.</summary>
        [Browsable(false)]
        public Method ChoiceMethod
        {
            get { return UsesPropertyType ? ProjectProperty.ChoiceMethod : null; }
        }

        /// <summary>Gets the view used to show values of the parameter's type, or null.</summary>
        [Browsable(false)]
        public View TypeView
        {
            get { return UsesPropertyType ? ProjectProperty.TypeView : null; }
        }

        /// <summary>Gets a value indicating whether the parameter is shown in generated UI.</summary>
        [Browsable(false)]
        public bool UIEnabled
        {
            get { return XmlUtilities.GetAttribute(Element, "uiEnabled", true); }
        }

        /// <summary>
        /// Gets a value indicating whether a UI field is generated for the parameter.
        /// </summary>
        [Browsable(false)]
        public bool MustAutoGenerateField
        {
            get { return UIEnabled && !IsThis && Project != null && Project.MustAutoGenerateFields; }
        }

        /// <summary>
        /// Builds the UI fields from the parameter's field definition, a composite format string
        /// where {0} is the name.
        /// </summary>
        internal void LoadFields()
        {
            string fields = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "fieldDefinition", (string)null), true);
            if (fields != null)
            {
                fields = string.Format(System.Globalization.CultureInfo.CurrentCulture, fields, Name);
            }

            _fields = Field.LoadFieldsFromUIOrderPaths(this, fields);
        }

        #endregion

        /// <summary>
        /// Takes what another declaration of the same parameter adds: its attributes that this
        /// one lacks, and its type information.
        /// </summary>
        internal void Merge(MethodParameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            XmlUtilities.MergeAttributes(parameter.Element, Element);
            if (ModelNullable == Nullable.Undefined)
                ModelNullable = parameter.ModelNullable;

            if (Nullable == Nullable.Undefined)
                Nullable = parameter.Nullable;

            IsInferredType = IsInferredType && parameter.IsInferredType;
            MustUsePersistenceDefaultValue |= parameter.MustUsePersistenceDefaultValue;
            Options |= parameter.Options;
        }

        /// <summary>
        /// Creates the leading parameter of a rule method: the instance of the method's entity.
        /// </summary>
        internal static MethodParameter CreateRuleParameter(Method method)
        {
            if (method == null)
                throw new ArgumentNullException("method");

            XmlElement element = method.Project.Element.OwnerDocument.CreateElement(Str(1439), Str(2631), Str(3245));
            XmlUtilities.SetAttribute(element, Str(2802), ConvertUtilities.Camel(method.Entity.Name));
            XmlUtilities.SetAttribute(element, Str(870), method.Entity.ClrFullTypeName);

            MethodParameter parameter = new MethodParameter(method, method.Parameters.Count, element, null);
            parameter.IsAutoGenerated = true;
            return parameter;
        }
    }
}
