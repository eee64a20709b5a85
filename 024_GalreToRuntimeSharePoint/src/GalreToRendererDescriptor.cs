/*
 * Wraps a small XML renderer element that describes how one data field is shown, both as an
 * ASP.NET grid column and as a control in a form. The root element names a DataControlField type
 * and a control type, and its other attributes become property settings. Unprefixed attributes go
 * to both targets, attributes in the fields namespace go only to the column, and attributes in the
 * controls namespace go only to the control markup. GetColumnField builds a column object by
 * reflection, and AddControlDeclaration writes control declaration markup into a StringBuilder;
 * each first resolves its type lazily from the XML and rebuilds the shared attribute dictionary.
 * Attribute values are templates that FormatAttributeValue fills with the field descriptor, and
 * GetDefaultRenderer composes such XML from a UI type, a renderer type and a property or parameter
 * descriptor.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Xml.Serialization;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.SharePoint.WebControls;
using System.Collections.Generic;
using System.Text;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Represents a renderer descriptor.
    /// </summary>
    public class GalreToRendererDescriptor : IFormattable, IProjectObject
    {
        /// <summary>
        /// Gets nammspace URI for fields.
        /// </summary>
        /// <value>The nammspace URI for fields.</value>
        public const string FieldsNamespaceUri = "http://www.sytara.com/codefluent/producers.webparts/2008/1/fields";

        /// <summary>
        /// Gets the namespace prefix for fields.
        /// </summary>
        /// <value>The namespace prefix for fields.</value>
        public const string FieldsNamespacePrefix = "f";

        /// <summary>
        /// Gets nammspace URI for controls.
        /// </summary>
        /// <value>The nammspace URI for controls.</value>
        public const string ControlsNamespaceUri = "http://www.sytara.com/codefluent/producers.webparts/2008/1/controls";

        /// <summary>
        /// Gets the namespace prefix for controls.
        /// </summary>
        /// <value>The namespace prefix for controls.</value>
        public const string ControlsNamespacePrefix = "c";

        /// <summary>
        /// Gets the name of the data field property name attribute.
        /// </summary>
        /// <value>The name of the data field property name attribute.</value>
        public const string DataFieldPropertyNameAttribute = "dataFieldPropertyName";

        /// <summary>
        /// Gets the name of the data format string property name attribute.
        /// </summary>
        /// <value>The name of the data format string property name attribute.</value>
        public const string DataFormatStringPropertyNameAttribute = "dataFormatStringPropertyName";

        /// <summary>
        /// Gets the name of the data field name attribute.
        /// </summary>
        /// <value>The name of the data field name attribute.</value>
        public const string DataFieldNameAttribute = "dataFieldName";

        /// <summary>
        /// Gets the name of the field type name attribute.
        /// </summary>
        /// <value>The name of the field type name attribute.</value>
        public const string FieldTypeNameAttribute = "fieldTypeName";

        /// <summary>
        /// Gets the name of the control type name attribute.
        /// </summary>
        /// <value>The name of the control type name attribute.</value>
        public const string ControlTypeNameAttribute = "controlTypeName";

        private GalreToProjectDescriptor _project;
        /// <summary>
        /// Lazily resolved from the fieldTypeName attribute. A non-null value means
        /// ResolveFieldType has already run, so the field-side members below are only meaningful
        /// once it is set.
        /// </summary>
        private Type _dataFieldType;
        /// <summary>
        /// Lazily resolved from controlTypeName by ResolveControlType; a non-null value means that
        /// resolution already ran and is not repeated.
        /// </summary>
        private Type _controlType;
        /// <summary>
        /// Value of the dataFieldName attribute, or null when it is absent; GetColumnField then
        /// uses the field's object name instead.
        /// </summary>
        private string _dataFieldName;
        /// <summary>
        /// Writable property on the field type that receives the data field name; null when the
        /// named property is missing or read-only.
        /// </summary>
        private PropertyInfo _dataFieldProperty;
        /// <summary>
        /// Writable string property on the field type that receives the field's format string; null
        /// when it is missing, read-only or not of type string.
        /// </summary>
        private PropertyInfo _dataFormatStringProperty;
        /// <summary>
        /// Root attributes other than the reserved settings, keyed case-insensitively by qualified
        /// name, with hyphens turned into dots. Each resolve call rebuilds the dictionary from
        /// scratch.
        /// </summary>
        private Dictionary<string, XmlAttribute> _attributes;
        private RendererType _rendererType;
        /// <summary>
        /// Parsed renderer XML. Its document element is the only source for the two types, the
        /// reserved settings, the property attributes and the inner child elements.
        /// </summary>
        private XmlDocument _doc;
        /// <summary>
        /// A null key marks the renderer as created by the end user.
        /// </summary>
        private string _textResourceKey;
        private string _name;
        private bool _isDefault;
        private bool _isEndUserCreated;

        /// <summary>
        /// Passes a null resource key, so the instance is also marked end-user created. It is then
        /// flagged as custom, and its name is fixed to Custom.
        /// </summary>
        public GalreToRendererDescriptor(RendererType rendererType, string xml) : this("Custom", null, rendererType, xml) {
            IsCustom = true;
        }

        public GalreToRendererDescriptor(string name, string textResourceKey, RendererType rendererType, string xml)
        {
            // A null name is rejected, while a null key is allowed and instead marks the renderer
            // as end-user created.
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            if (textResourceKey == null) {
                _isEndUserCreated = true;
            }

            _textResourceKey = textResourceKey;
            _name = name;
            _rendererType = rendererType;
            _doc = new XmlDocument();
            // Null or empty XML yields an empty renderer element, so DocumentElement is never null
            // afterwards. With no attributes, the two types fall back to DataBoundField and Label.
            if (!string.IsNullOrEmpty(xml)) {
                try {
                    _doc.LoadXml(xml);
                } catch (XmlException ex) {
                    // Malformed XML is rethrown as the runtime exception, carrying the renderer
                    // name and an escaped copy of the XML, with the XmlException kept as the inner
                    // exception.
                    throw new GalreToRuntimeSharePointException(SR.GetString("wrongRendererXml", _name, ConvertUtilities.EscapeXml(xml)), ex);
                }
            } else {
                _doc.LoadXml("<renderer/>");
            }
        }

        /// <summary>
        /// Gets as an XML document.
        /// </summary>
        /// <value>The XML document.</value>
        public XmlDocument Document
        {
            // Returns the live document. Edits made through it are not seen by a resolve method
            // whose type is already cached, because that method returns early.
            get
            {
                return _doc;
            }
        }

        /// <summary>
        /// Gets or sets the project.
        /// </summary>
        /// <value>The project.</value>
        public GalreToProjectDescriptor Project
        {
            get
            {
                return _project;
            }
            internal set
            {
                _project = value;
            }
        }

        /// <summary>
        /// Gets an indication that this renderer was created by the end user.
        /// </summary>
        /// <value><c>true</c> if this instance is end user created; otherwise, <c>false</c>.</value>
        public bool IsEndUserCreated
        {
            get
            {
                return _isEndUserCreated;
            }
        }

        /// <summary>
        /// Gets an indication that this renderer is the default one for the renderer type.
        /// </summary>
        /// <value><c>true</c> if this instance is default; otherwise, <c>false</c>.</value>
        public virtual bool IsDefault
        {
            get
            {
                return _isDefault;
            }
            internal set
            {
                _isDefault = value;
            }
        }

        /// <summary>
        /// Gets an indication that this renderer is the custom one for the renderer type.
        /// </summary>
        /// <value><c>true</c> if this instance is custom; otherwise, <c>false</c>.</value>
        public virtual bool IsCustom
        {
            // Set to true only by the custom constructor in this class; subclasses may override
            // the getter.
            get;
            internal set;
        }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key
        {
            get
            {
                // The text resource key passed to the constructor; null for custom and end-user
                // renderers.
                return _textResourceKey;
            }
        }

        /// <summary>
        /// Resolves the type of the control.
        /// </summary>
        protected virtual void ResolveControlType()
        {
            // The cached type short-circuits the whole method, including ResolveAttributes. A
            // later call therefore keeps whatever dictionary was built earlier, possibly by
            // ResolveFieldType.
            if (_controlType != null)
                return;

            try
            {
                // Without a controlTypeName attribute the control is an ASP.NET Label. Any failure
                // to load the named type is rethrown together with the renderer name and the
                // renderer type.
                string controlTypeName = XmlUtilities.GetAttribute<string>(_doc.DocumentElement, ControlTypeNameAttribute, typeof(System.Web.UI.WebControls.Label).AssemblyQualifiedName);
                _controlType = AssemblyUtilities.GetType(controlTypeName, true);
            }
            catch (Exception ex)
            {
                throw new GalreToRuntimeSharePointException(SR.GetString("cannotResolveRendererControl", Name, RendererType), ex);
            }

            // Attributes are rebuilt only after a successful type lookup; AddControlDeclaration
            // enumerates them right after this call.
            ResolveAttributes();
        }

        private void ResolveAttributes()
        {
            // Because keys ignore case, attributes that differ only by case collapse into one
            // entry, and the later one in document order wins.
            _attributes = new Dictionary<string, XmlAttribute>(StringComparer.OrdinalIgnoreCase);
            XmlAttribute newAttribute;
            foreach (XmlAttribute a in _doc.DocumentElement.Attributes)
            {
                // The five reserved settings steer type and property resolution, and namespace
                // declarations are not properties, so neither kind is copied. Only attributes
                // whose prefix is exactly xmlns count as declarations here.
                if (a.Name == FieldTypeNameAttribute || a.Name == ControlTypeNameAttribute || a.Name == DataFieldNameAttribute || a.Name == DataFieldPropertyNameAttribute || a.Name == DataFormatStringPropertyNameAttribute || a.Prefix == "xmlns") {
                    continue;
                }
                // A hyphen after the first character marks a sub-property path:
                // ControlStyle-CssClass is stored as ControlStyle.CssClass. AddControlDeclaration
                // turns the dots back into hyphens, and GetColumnField passes the dotted name to
                // the reflection setter. A hyphen at position zero leaves the name unchanged.
                int index = a.LocalName.IndexOf('-');
                if (index > 0)
                {
                    // A new, detached attribute is created because an XmlAttribute's name cannot
                    // be changed. It keeps its prefix and namespace so the namespace filters still
                    // apply, and the original attribute in the document stays untouched.
                    newAttribute = _doc.CreateAttribute(a.Prefix, a.LocalName.Replace('-', '.'), a.NamespaceURI);
                    newAttribute.Value = a.Value;
                    // The key is the qualified name including its prefix, so c:Text and Text are
                    // separate entries.
                    _attributes[newAttribute.Name] = newAttribute;
                }
                else
                {
                    _attributes[a.Name] = a;
                }
            }
        }

        private string GetFieldTypeName()
        {
            // Falls back to DataBoundField when fieldTypeName is absent. It is also called again
            // to rebuild error messages after a failed instantiation.
            return XmlUtilities.GetAttribute<string>(_doc.DocumentElement, FieldTypeNameAttribute, typeof(DataBoundField).AssemblyQualifiedName);
        }

        /// <summary>
        /// Gets the type of the data field.
        /// </summary>
        /// <value>The type of the data field.</value>
        public Type DataFieldType
        {
            get
            {
                // Reading this property or any of the next three triggers field type resolution.
                // That resolution can throw the runtime exception when the type name does not
                // load.
                ResolveFieldType();
                return _dataFieldType;
            }
        }

        /// <summary>
        /// Gets the name of the data field.
        /// </summary>
        /// <value>The name of the data field.</value>
        public virtual string DataFieldName
        {
            get
            {
                ResolveFieldType();
                return _dataFieldName;
            }
        }

        /// <summary>
        /// Gets the data field type property.
        /// </summary>
        /// <value>The data field type property.</value>
        public PropertyInfo DataFieldTypeProperty
        {
            get
            {
                ResolveFieldType();
                return _dataFieldProperty;
            }
        }

        /// <summary>
        /// Gets the data format string property.
        /// </summary>
        /// <value>The data format string property.</value>
        public PropertyInfo DataFormatStringProperty
        {
            get
            {
                ResolveFieldType();
                return _dataFormatStringProperty;
            }
        }

        /// <summary>
        /// Resolves the type of the field.
        /// </summary>
        protected virtual void ResolveFieldType()
        {
            // Only the field type guards this method. A failed resolution leaves it null, so the
            // next access retries the lookup and throws again.
            if (_dataFieldType != null)
                return;

            // Read before the type lookup; null when the attribute is absent.
            _dataFieldName = XmlUtilities.GetAttribute<string>(_doc.DocumentElement, DataFieldNameAttribute, null);

            string dataFieldTypeName = GetFieldTypeName();
            try
            {
                // Any failure while loading the type is rewrapped with the renderer name, the
                // renderer type and the type name that was attempted.
                _dataFieldType = AssemblyUtilities.GetType(dataFieldTypeName, true);
            }
            catch (Exception ex)
            {
                throw new GalreToRuntimeSharePointException(SR.GetString("cannotResolveRendererField", Name, RendererType, dataFieldTypeName), ex);
            }

            // The property name comes from dataFieldPropertyName and defaults to DataField.
            // Type.GetProperty matches it case-sensitively among public instance and static
            // properties. A property that exists but cannot be written is treated as absent, so
            // GetColumnField skips setting it.
            _dataFieldProperty = _dataFieldType.GetProperty(XmlUtilities.GetAttribute<string>(_doc.DocumentElement, DataFieldPropertyNameAttribute, "DataField"));
            if (_dataFieldProperty != null && !_dataFieldProperty.CanWrite) {
                _dataFieldProperty = null;
            }

            // Same lookup for dataFormatStringPropertyName, defaulting to DataFormatString. This
            // property must also be of type string, because GetColumnField assigns a composed
            // format string to it.
            _dataFormatStringProperty = _dataFieldType.GetProperty(XmlUtilities.GetAttribute<string>(_doc.DocumentElement, DataFormatStringPropertyNameAttribute, "DataFormatString"));
            if (_dataFormatStringProperty != null) {
                if (!_dataFormatStringProperty.CanWrite || _dataFormatStringProperty.PropertyType != typeof(string)) {
                    _dataFormatStringProperty = null;
                }
            }

            // Rebuilt here too, because GetColumnField enumerates the dictionary right after
            // resolving the field type.
            ResolveAttributes();
        }

        /// <summary>
        /// Gets the type of the renderer.
        /// </summary>
        /// <value>The type of the renderer.</value>
        public RendererType RendererType
        {
            get
            {
                return _rendererType;
            }
        }

        /// <summary>
        /// Gets the column field.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns></returns>
        public virtual DataControlField GetColumnField(GalreToFieldDescriptor field)
        {
            if (field == null)
            {
                throw new ArgumentNullException("field");
            }
            // Only the two grid field renderer types produce column objects; every other renderer
            // type is rejected before any reflection runs.
            if (_rendererType != RendererType.ReadOnlyField && _rendererType != RendererType.Field)
            {
                throw new GalreToRuntimeSharePointException(SR.GetString("invalidRendererType", _rendererType));
            }

            // Reading DataFieldName runs ResolveFieldType, so a bad fieldTypeName already throws
            // here, outside the try below. A null or empty dataFieldName falls back to the field's
            // object name, which then serves for both binding and sorting.
            string dataFieldName = DataFieldName;
            if (string.IsNullOrEmpty(dataFieldName))
            {
                dataFieldName = field.ObjectName;
            }

            DataControlField obj;
            try {
                ResolveFieldType();
                // The field type needs a public parameterless constructor. A type that is not a
                // DataControlField raises invalidFieldTypeName inside the try, and the catch then
                // wraps even that exception into cannotResolveRendererField, keeping it as the
                // inner exception.
                obj = Activator.CreateInstance(_dataFieldType) as DataControlField;
                if (obj == null) {
                    throw new GalreToRuntimeSharePointException(SR.GetString("invalidFieldTypeName", _dataFieldType.AssemblyQualifiedName));
                }
            }
            catch (Exception exception) {
                throw new GalreToRuntimeSharePointException(SR.GetString("cannotResolveRendererField", Name, RendererType, GetFieldTypeName()), exception);
            }

            // The header is the field's display name resolved by the project as a prefixed
            // resource string. The entity, the property and the project are passed as arguments,
            // and the entity is null when the field has no property.
            obj.HeaderText = field.Project.GetPrefixedResourceString(field.DisplayName, new object[]
            {
                (field.Property != null) ? field.Property.Entity : null,
                field.Property,
                field.Project
            });

            // Sorting uses the same resolved data field name that binding uses.
            if (field.IsSortable)
            {
                obj.SortExpression = dataFieldName;
            }

            if (_dataFieldProperty != null)
            {
                try
                {
                    // Data properties that take several names, such as
                    // HyperLinkField.DataNavigateUrlFields, get a one-element array; any other
                    // property gets the plain name. A setter failure is rethrown together with the
                    // value, the property, the field type and the renderer.
                    if (_dataFieldProperty.PropertyType == typeof(string[]))
                        _dataFieldProperty.SetValue(obj, new string[] { dataFieldName }, null);
                    else
                        _dataFieldProperty.SetValue(obj, dataFieldName, null);
                }
                catch (Exception ex)
                {
                    throw new GalreToRuntimeSharePointException(SR.GetString("cannotSetDataFieldProperty", dataFieldName, _dataFieldProperty.Name, _dataFieldType.FullName, Name, RendererType), ex);
                }
            }

            // Only unprefixed attributes and those in the fields namespace reach the column
            // object; controls-namespace attributes are left to AddControlDeclaration. Each value
            // is first run through FormatAttributeValue with the field descriptor. A value such as
            // {0:BindObjectName} therefore becomes whatever the field yields for that format, and
            // the property is matched case-insensitively by local name.
            foreach (XmlAttribute attribute in _attributes.Values)
            {
                if (string.IsNullOrEmpty(attribute.Prefix) || attribute.NamespaceURI == FieldsNamespaceUri)
                {
                    try
                    {
                        AssemblyUtilities.SetPropertyValue(obj, attribute.LocalName, FormatAttributeValue(attribute.Name, attribute.Value, field), BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, true);
                    }
                    catch (Exception ex)
                    {
                        throw new GalreToRuntimeSharePointException(SR.GetString("cannotSetDataFieldProperty", attribute.Value, attribute.Name, _dataFieldType.FullName, Name, RendererType), ex);
                    }
                }
            }

            // A format is applied only when the field type exposes a writable string format
            // property and the field actually has a format.
            if (_dataFormatStringProperty != null && !string.IsNullOrEmpty(field.Format))
            {
                string formatString;

                // A bare format such as N2 is wrapped into the composite {0:N2}. A format that
                // already contains {0, such as Total: {0:C}, is used unchanged.
                if (!field.Format.Contains("{0"))
                {
                    formatString = "{0:" + field.Format + "}";
                }
                else
                {
                    formatString = field.Format;
                }

                try
                {
                    _dataFormatStringProperty.SetValue(obj, formatString, null);
                }
                catch (Exception ex)
                {
                    throw new GalreToRuntimeSharePointException(SR.GetString("cannotSetDataFieldProperty", field.Format, _dataFormatStringProperty.Name, _dataFieldType.FullName, Name, RendererType), ex);
                }
            }

            // Child elements of the renderer fill list properties on the column object; text
            // content directly under the root is not used here.
            if (_doc.DocumentElement.HasChildNodes) {
                AddInnerHtml(field, obj, _doc.DocumentElement);
            }

            return obj;
        }

        /// <summary>
        /// Determines whether the specified type can write.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>
        /// 	<c>true</c> if the specified type can write; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsWrite(RendererType type)
        {
            // Field counts as writable along with EditField and NewField. ReadOnlyField,
            // DisplayField and any other value do not. GetDefaultRenderer branches on this for
            // nearly every UI type.
            return type == RendererType.EditField || type == RendererType.NewField || type == RendererType.Field;
        }

        /// <summary>
        /// Formats the attribute value.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        /// <returns>The formated attribute value.</returns>
        internal static string FormatAttributeValue(string name, string format, params object[] args)
        {
            // Names ending in FormatString, case-insensitively, return their value verbatim unless
            // it contains {{, so DataFormatString='{0:N2}' reaches its property untouched.
            // Otherwise doubled braces become <<< and >>> markers, string.Format runs with the
            // invariant culture, and the markers return as single braces. For example,
            // Eval("{0:BindObjectName}", "{{0:N2}}") becomes Eval("Price", "{0:N2}") when the
            // field formats BindObjectName as Price. Literal <<< or >>> in a value also come out
            // as braces, and a lone unmatched brace makes string.Format throw FormatException.
            if (name.EndsWith("FormatString", StringComparison.OrdinalIgnoreCase) && format.IndexOf("{{") < 0)
                return format;

            // encode with our own {{}} syntax instead of native {} syntax
            string temp = format.Replace("{{", "<<<").Replace("}}", ">>>");

            // format
            string result = string.Format(System.Globalization.CultureInfo.InvariantCulture, temp, args);

            // decode
            return result.Replace("<<<", "{").Replace(">>>", "}");
        }

        private void AddInnerHtml(GalreToFieldDescriptor field, object target, XmlNode parent)
        {
            // Nothing is done without a target object.
            if (target == null)
                return;

            // A null parent or one without children ends the walk at once.
            if (parent == null || !parent.HasChildNodes)
                return;

            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e != null)
                {
                    // Each child element names a public instance property of the target, matched
                    // case-insensitively by local name. Elements without a matching property are
                    // ignored.
                    PropertyInfo pi = target.GetType().GetProperty(e.LocalName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                    if (pi != null)
                    {
                        object o;
                        try
                        {
                            // A getter that throws makes the loop skip that element.
                            o = pi.GetValue(target, null);
                        }
                        catch
                        {
                            continue;
                        }

                        // Only property values that are lists get filled, and only when
                        // GalreToPersistence.GetItemType returns an item type for them. Scalar
                        // properties are never set from elements here.
                        IList list = o as IList;
                        if (list != null)
                        {
                            Type type = GalreToPersistence.GetItemType(list.GetType());
                            if (type != null)
                            {
                                // Each child of the element becomes one new item, built with the
                                // item type's parameterless constructor. The item is appended
                                // before its properties are set, so the list keeps it even when
                                // every setter fails.
                                foreach (XmlNode child in node.ChildNodes)
                                {
                                    object o2 = Activator.CreateInstance(type);
                                    list.Add(o2);
                                    foreach (XmlAttribute attribute in child.Attributes)
                                    {
                                        // Each attribute sets the matching writable item property,
                                        // found case-insensitively by local name; attributes
                                        // without such a property are ignored.
                                        PropertyInfo pi2 = type.GetProperty(attribute.LocalName, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);
                                        if (pi2 != null && pi2.CanWrite)
                                        {
                                            // The text is converted to the property's type before
                                            // the guarded call. Only the setter is inside the try,
                                            // and a setter failure is swallowed, leaving that
                                            // property at its previous value.
                                            object v = ConvertUtilities.ChangeType(attribute.Value, pi2.PropertyType);
                                            try
                                            {
                                                pi2.SetValue(o2, v, null);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the renderer's child elements as ASP.NET declarative markup, recursing through
        /// nested elements. Only element nodes are written, so text, comments and whitespace
        /// between them are dropped.
        /// </summary>
        private void AddInnerHtml(GalreToFormDescriptor form, List<GalreToFormDescriptor.Register> registers, XmlNode parent, StringBuilder sb)
        {
            if (!parent.HasChildNodes)
                return;

            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e != null)
                {
                    string prefix = null;
                    // A prefixed element is written with the tag prefix the form registers for its
                    // namespace URI. The enum default renderer, for example, binds cf to
                    // EnumCulture's assembly-qualified name. Unprefixed elements such as Cultures
                    // are written without a prefix.
                    if (!string.IsNullOrEmpty(e.Prefix))
                    {
                        prefix = form.RegisterType(registers, e.NamespaceURI);
                    }

                    sb.Append('<');
                    if (prefix != null)
                    {
                        sb.Append(prefix);
                        sb.Append(':');
                    }
                    sb.Append(e.LocalName);

                    foreach (XmlAttribute a in e.Attributes)
                    {
                        // Namespace declarations are not control properties, so they are left out
                        // of the markup.
                        if (a.Prefix == "xmlns")
                            continue;

                        sb.Append(' ');
                        // A value that contains a single quote is wrapped in double quotes;
                        // other values are written inside single quotes.
                        sb.Append(a.LocalName);
                        // The test looks only for a single quote, so a value containing both kinds
                        // of quote is still wrapped in double quotes. Values are appended as they
                        // are, without escaping.
                        char quote = a.Value.Contains("'") ? '"' : '\'';
                        sb.Append('=');
                        sb.Append(quote);
                        sb.Append(a.Value);
                        sb.Append(quote);
                    }

                    // IsEmpty is true only for the self-closing form, so an element written as an
                    // open and close pair keeps an explicit closing tag even when it has no
                    // content.
                    if (e.IsEmpty)
                    {
                        sb.Append("/>");
                    }
                    else
                    {
                        sb.Append('>');
                        // Nested elements are written between the tags, and the closing tag reuses
                        // the same prefix as the opening tag.
                        AddInnerHtml(form, registers, e, sb);
                        sb.Append("</");
                        if (prefix != null)
                        {
                            sb.Append(prefix);
                            sb.Append(':');
                        }
                        sb.Append(e.LocalName);
                        sb.Append('>');
                    }
                }
            }
        }

        /// <summary>
        /// Adds the control declaration.
        /// </summary>
        /// <param name="form">The form.</param>
        /// <param name="field">The field.</param>
        /// <param name="sb">The sb.</param>
        /// <param name="id">The id.</param>
        protected virtual bool AddControlDeclaration(GalreToFormDescriptor form, GalreToFieldDescriptor field, StringBuilder sb, string id)
        {
            // Returns false here, so the internal overload writes the default declaration. An
            // override returning true is expected to have written its own markup into sb, and the
            // default path is then skipped.
            return false;
        }

        internal void AddControlDeclaration(GalreToFormDescriptor form, GalreToFieldDescriptor field, List<GalreToFormDescriptor.Register> registers, StringBuilder sb, string id)
        {
            // The hook runs first. When it handles the field, control type resolution never
            // happens, so an unresolvable controlTypeName raises no error in that case.
            if (AddControlDeclaration(form, field, sb, id))
                return;

            // Must run before _controlType and _attributes are read below, since both are filled
            // by it.
            ResolveControlType();

            // Registering the control's assembly-qualified name on the form yields the tag prefix
            // used in the start and end tags.
            string ns = form.RegisterType(registers, _controlType.AssemblyQualifiedName);

            GalreToFormDescriptor.StartControl(sb, ns, _controlType.Name, id);
            // i only records whether an attribute has been written yet. It goes from 0 to 1 on the
            // first attribute, and every later attribute is preceded by a space.
            int i = 0;
            foreach (XmlAttribute attribute in _attributes.Values)
            {
                // This mirrors GetColumnField: unprefixed and controls-namespace attributes go to
                // the control, and fields-namespace attributes are skipped.
                if (string.IsNullOrEmpty(attribute.Prefix) || attribute.NamespaceURI == ControlsNamespaceUri)
                {
                    if (i > 0)
                    {
                        sb.Append(' ');
                    }
                    else
                    {
                        i++;
                    }
                    // The dots stored by ResolveAttributes become hyphens again, which gives
                    // ASP.NET's sub-property attribute syntax, such as ControlStyle-CssClass.
                    sb.Append(attribute.LocalName.Replace('.', '-'));
                    // The quote is chosen from the raw value, before formatting. A data binding
                    // value such as <%# Eval("X") %> contains double quotes, so it is written as
                    // Value='<%# Eval("X") %>'. The written text is the formatted value.
                    if (attribute.Value.Contains("\""))
                    {
                        sb.Append("='");
                        sb.Append(FormatAttributeValue(attribute.Name, attribute.Value, field));
                        sb.Append('\'');
                    }
                    else
                    {
                        sb.Append("=\"");
                        sb.Append(FormatAttributeValue(attribute.Name, attribute.Value, field));
                        sb.Append('"');
                    }
                }
            }

            // With children, the declaration gets an open tag, the inner markup and a closing tag
            // that repeats the prefix and type name. Without children, the shorter EndControl
            // overload finishes it.
            if (_doc.DocumentElement.HasChildNodes)
            {
                sb.Append('>');
                AddInnerHtml(form, registers, _doc.DocumentElement, sb);
                GalreToFormDescriptor.EndControl(sb, ns, _controlType.Name);
            }
            else
            {
                GalreToFormDescriptor.EndControl(sb);
            }
        }

        /// <summary>
        /// Gets the default renderer.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="rendererType">Type of the renderer.</param>
        /// <param name="uiType">Type of the UI.</param>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns></returns>
        public static GalreToRendererDescriptor GetDefaultRenderer(GalreToProjectDescriptor project, RendererType rendererType, UIType uiType, PropertyDescriptor descriptor)
        {
            // Only the project is required. The descriptor may be null, which leaves required
            // false and format null, but the blob UI types below still read its name.
            if (project == null)
                throw new ArgumentNullException("project");

            Type fieldType = null;
            Type controlType = null;
            string attributes = null;
            string inner = null;

            // The descriptor is a property descriptor, a parameter descriptor or neither; the two
            // casts decide which option flags and which format apply.
            GalreToPropertyDescriptor cfProperty = descriptor as GalreToPropertyDescriptor;
            GalreToParameterDescriptor cfParameter = descriptor as GalreToParameterDescriptor;
            bool required = false;
            string format = null;

            if (cfProperty != null)
            {
                required = ((cfProperty.Options & PropertyOptions.Required) == PropertyOptions.Required);
                format = cfProperty.Format;
            }
            else if (cfParameter != null)
            {
                required = ((cfParameter.Options & ParameterOptions.Required) == ParameterOptions.Required);
                format = cfParameter.Format;
            }

            // Both templates keep {0:BindObjectName} literal here; FormatAttributeValue fills it
            // later with the field descriptor. Eval serves display, while Bind gives two-way
            // binding on edit forms.
            string valueEval = "<%# Eval(\"{0:BindObjectName}\") %>";
            string valueBind = "<%# Bind(\"{0:BindObjectName}\") %>";
            // Only a property format reaches Eval. N2 yields Eval("{0:BindObjectName}",
            // "{{0:N2}}"), and its doubled braces survive formatting as {0:N2}. Parameter formats
            // and the Bind template are left as they are.
            if (cfProperty != null && !string.IsNullOrEmpty(cfProperty.Format))
            {
                valueEval = "<%# Eval(\"{0:BindObjectName}\", \"{{0:" + cfProperty.Format + "}}\") %>";
            }

            switch (uiType)
            {
                case UIType.Text:
                case UIType.HyperLink:
                case UIType.Label:
                    // A numeric text box is used only for writable renderers, when the project
                    // configuration asks for it and a descriptor supplies the type. Otherwise
                    // these UI types fall through to the TextBox or Label defaults at the end.
                    if (project.Configuration.UseNumericTextBox && IsWrite(rendererType))
                    {
                        string text = null;
                        if (cfProperty != null)
                        {
                            text = cfProperty.PropertyType.FullName;
                        }
                        else if (cfParameter != null)
                        {
                            text = cfParameter.PropertyType.FullName;
                        }
                        if (text != null)
                        {
                            fieldType = typeof(GalreTo.Runtime.Web.UI.WebControls.NumericTextField);
                            controlType = typeof(GalreTo.Runtime.Web.UI.WebControls.NumericTextBox);
                            // The value is bound two-way. The format and TargetTypeName are
                            // unprefixed, so they reach both the column field and the control;
                            // TargetTypeName carries the descriptor type's full name, such as
                            // System.Decimal.
                            attributes = "c:Value='" + valueBind + "'";
                            if (!string.IsNullOrEmpty(format))
                            {
                                attributes += " Format='" + format + "'";
                            }
                            attributes += " ControlStyle-CssClass='ms-long' TargetTypeName='" + text + "'";
                        }
                    }
                    break;
                case UIType.Bool:
                    fieldType = typeof(GalreTo.Runtime.Web.UI.WebControls.BoolField);
                    controlType = typeof(GalreTo.Runtime.Web.UI.WebControls.BoolControl);
                    // A check box is the default. A nullable model property switches to a vertical
                    // radio list and an optional parameter to a horizontal button list, and each
                    // of these also adds Nullable.
                    BoolControlType boolControlType = BoolControlType.CheckBox;
                    if (!IsWrite(rendererType))
                    {
                        // Read-only renderers show the value through Eval and lock the control.
                        attributes = "c:Value='" + valueEval + "' ReadOnly='true'";
                    }
                    else
                    {
                        attributes = "c:Value='" + valueBind + "'";
                    }
                    if (cfProperty != null && (cfProperty.Options & PropertyOptions.ModelNullable) == PropertyOptions.ModelNullable)
                    {
                        attributes += " Nullable='true'";
                        boolControlType = BoolControlType.VerticalRadioButtonList;
                    }
                    if (cfParameter != null && (cfParameter.Options & ParameterOptions.Required) != ParameterOptions.Required)
                    {
                        attributes += " Nullable='true'";
                        boolControlType = BoolControlType.HorizontalButtonList;
                    }
                    // The enum name is appended by its ToString, for example
                    // BoolControlType='CheckBox'.
                    attributes = attributes + " BoolControlType='" + boolControlType + "'";
                    break;
                case UIType.List:
                    // The List UI builds a popup link only for collection properties whose modes
                    // include Popup but neither View nor ListBox. Any other combination leaves
                    // both types null, so the defaults apply.
                    if (cfProperty != null && (cfProperty.Options & PropertyOptions.IsCollection) == PropertyOptions.IsCollection)
                    {
                        RelationRendererModes mode = cfProperty.GetRelationRendererModes(rendererType);
                        if ((mode & RelationRendererModes.View) != RelationRendererModes.View && ((mode & RelationRendererModes.ListBox) != RelationRendererModes.ListBox) && ((mode & RelationRendererModes.Popup) == RelationRendererModes.Popup))
                        {
                            string choiceMethodKey;
                            string format2 = null;
                            // Read-only renderers and the grid Field type load the related items,
                            // while edit and new renderers use the choice method.
                            if (!IsWrite(rendererType) || rendererType == RendererType.Field)
                            {
                                choiceMethodKey = cfProperty.RelationLoadMethodKey;
                                if ((mode & RelationRendererModes.Format) == RelationRendererModes.Format)
                                {
                                    // The trailing space keeps the next attribute separate, and a
                                    // null format2 concatenates as an empty string.
                                    format2 = "c:Text='" + valueEval + "' ";
                                }
                            }
                            else
                            {
                                choiceMethodKey = cfProperty.ChoiceMethodKey;
                            }
                            fieldType = project.GetProjectObjectType(typeof(CollectionHyperLinkField));
                            controlType = project.GetProjectObjectType(typeof(CollectionHyperLinkControl));
                            // The dataFieldPropertyName and dataFormatStringPropertyName settings
                            // point binding and formatting at DataTextField and
                            // DataTextFormatString on the link field. Single-brace placeholders
                            // such as {0:Property.Entity.EntityType.FullName} are filled later
                            // from the field descriptor.
                            attributes = "dataFieldPropertyName='DataTextField' dataFormatStringPropertyName='DataTextFormatString' " + format2 + " c:EntityKey='<%#Eval(\"EntityKey\")%>' ManageMethodName='" + cfProperty.ManageMethodKey + "' ChoiceMethodName='" + choiceMethodKey + "' ViewName='" + cfProperty.ChoiceViewKey + "' RendererType='" + rendererType + "' PagePostfix='Popup' ShowModalPopup='true' EntityTypeName='{0:Property.Entity.EntityType.FullName}' ChoiceEntityTypeName='{0:Property.ProjectCollection.EntityType.FullName}'";
                        }
                    }
                    break;
                case UIType.Object:
                    if (cfProperty != null && (cfProperty.Options & PropertyOptions.IsEntity) == PropertyOptions.IsEntity)
                    {
                        RelationRendererModes mode = cfProperty.GetRelationRendererModes(rendererType);

                        // Lightweight entities and the View mode get no relation control and fall
                        // through to the text defaults.
                        if ((cfProperty.ProjectEntity.Options & EntityOptions.LightWeight) != EntityOptions.LightWeight && (mode & RelationRendererModes.View) != RelationRendererModes.View)
                        {
                            // Writable renderers prefer a drop-down list, then a list box. The
                            // popup link is also used by read-only renderers.
                            if ((mode & RelationRendererModes.DropDownList) == RelationRendererModes.DropDownList && IsWrite(rendererType))
                            {
                                string allowDetach;
                                // A required reference may not be cleared, so AllowDetach is set
                                // to false; otherwise the attribute is left out.
                                if (required)
                                {
                                    allowDetach = " c:AllowDetach='false'";
                                }
                                else
                                {
                                    allowDetach = null;
                                }

                                // No field type is set for the drop-down or list box, so the
                                // column stays a DataBoundField. SelectedValue reads the current
                                // related key through Eval, while NewSelectedValue binds back
                                // through GetEntityKeyBindName.
                                controlType = project.GetProjectObjectType(typeof(EntityDropDownList));
                                attributes = "c:SelectedValue='<%# Eval(\"" + descriptor.Name + ".EntityKey\") %>' c:NewSelectedValue='<%# Bind(\"" + cfProperty.GetEntityKeyBindName() + "\") %>' c:ChoiceMethodName='" + cfProperty.ChoiceMethodKey + "' c:DetachedName='" + SR.GetString("nullName") + "'" + allowDetach + " c:EntityTypeName='{0:Property.ProjectEntity.EntityType.FullName}'";
                            }
                            else if ((mode & RelationRendererModes.ListBox) == RelationRendererModes.ListBox && IsWrite(rendererType))
                            {
                                controlType = project.GetProjectObjectType(typeof(EntityListBox));
                                attributes = "c:SelectedValue='<%# Eval(\"" + descriptor.Name + ".EntityKey\") %>' c:NewSelectedValue='<%# Bind(\"" + cfProperty.GetEntityKeyBindName() + "\") %>' c:ChoiceMethodName='" + cfProperty.ChoiceMethodKey + "' c:EntityTypeName='{0:Property.ProjectEntity.EntityType.FullName}'";
                            }
                            else if ((mode & RelationRendererModes.Popup) == RelationRendererModes.Popup)
                            {
                                fieldType = project.GetProjectObjectType(typeof(EntityHyperLinkField));
                                controlType = project.GetProjectObjectType(typeof(EntityHyperLinkControl));
                                // Detachable mirrors the Nullable option and is written as True or
                                // False by bool's ToString.
                                attributes = "dataFieldPropertyName='DataTextField' dataFormatStringPropertyName='DataTextFormatString' c:EntityKey='<%# Eval(\"" + descriptor.Name + ".EntityKey\") %>' c:NewEntityKey='<%# Bind(\"" + cfProperty.GetEntityKeyBindName() + "\") %>' c:Text='" + valueEval + "' ChoiceMethodName='" + cfProperty.ChoiceMethodKey + "' ChoiceViewName='" + cfProperty.ChoiceViewKey + "' DetachedName='" + SR.GetString("nullName") + "' Detachable='" + ((cfProperty.Options & PropertyOptions.Nullable) == PropertyOptions.Nullable) + "' RendererType='" + rendererType + "' PagePostfix='Popup' ShowModalPopup='true' EntityTypeName='{0:Property.ProjectEntity.EntityType.FullName}'";
                            }
                        }
                    }
                    else if (cfProperty != null && (cfProperty.Options & PropertyOptions.IsCollection) == PropertyOptions.IsCollection)
                    {
                        // Collections in the Object UI become display renderers unless the type is
                        // the grid Field. The coerced value also becomes the returned renderer's
                        // RendererType, so the IsWrite test below holds for both remaining values.
                        if (rendererType != RendererType.Field)
                        {
                            rendererType = RendererType.DisplayField;
                        }
                        RelationRendererModes mode = cfProperty.GetRelationRendererModes(rendererType);
                        // The same mode condition as the List UI: Popup without View or ListBox.
                        // Otherwise DisplayField falls back to a Label with Eval.
                        if ((mode & RelationRendererModes.View) != RelationRendererModes.View && ((mode & RelationRendererModes.ListBox) != RelationRendererModes.ListBox) && ((mode & RelationRendererModes.Popup) == RelationRendererModes.Popup))
                        {
                            if (!IsWrite(rendererType) || rendererType == RendererType.Field)
                            {
                                string text;
                                string loadMethodKey = cfProperty.RelationLoadMethodKey;
                                if ((mode & RelationRendererModes.Format) == RelationRendererModes.Format)
                                {
                                    text = "c:Text='" + valueEval + "' ";
                                }
                                else
                                {
                                    text = null;
                                }
                                fieldType = project.GetProjectObjectType(typeof(CollectionHyperLinkField));
                                controlType = project.GetProjectObjectType(typeof(CollectionHyperLinkControl));

                                attributes = "dataFieldPropertyName='DataTextField' dataFormatStringPropertyName='DataTextFormatString' " + text + " c:EntityKey='<%#Eval(\"EntityKey\")%>' ManageMethodName='" + cfProperty.ManageMethodKey + "' ChoiceMethodName='" + loadMethodKey + "' ViewName='" + cfProperty.ChoiceViewKey + "' RendererType='" + rendererType + "' PagePostfix='Popup' ShowModalPopup='true' EntityTypeName='{0:Property.Entity.EntityType.FullName}' ChoiceEntityTypeName='{0:Property.ProjectCollection.EntityType.FullName}'";
                            }
                        }
                    }
                    break;
                case UIType.Url:
                    // URL renderers always use HyperLinkField as the column type, whatever the
                    // renderer type.
                    fieldType = typeof(HyperLinkField);
                    if (!IsWrite(rendererType))
                    {
                        controlType = typeof(System.Web.UI.WebControls.HyperLink);
                        // Read-only links take their target through DataNavigateUrlFields, a
                        // string array that GetColumnField fills with a one-element array.
                        attributes = "dataFieldPropertyName='DataNavigateUrlFields' dataFormatStringPropertyName='DataTextFormatString' c:NavigateUrl='" + valueBind + "'";
                        if (descriptor != null)
                        {
                            // With a descriptor, f:DataTextField sets the link text on the column
                            // only, and c:Text sets it on the control only.
                            attributes = attributes + " f:DataTextField='{0:BindObjectName}' c:Text='" + valueEval + "'";
                        }
                    }
                    else
                    {
                        controlType = typeof(System.Web.UI.WebControls.TextBox);
                        attributes = "ControlStyle-CssClass='ms-long' c:Text='" + valueBind + "'";
                    }
                    break;
                case UIType.Time:
                    // Times get a DateTimeControl only when writable; read-only renderers fall
                    // back to a Label with Eval.
                    if (IsWrite(rendererType))
                    {
                        controlType = typeof(DateTimeControl);
                        attributes = "c:Value='" + valueBind + "' TimeOnly='true'";
                    }
                    break;
                case UIType.DateTime:
                case UIType.Date:
                case UIType.TimeSpan:
                    if (IsWrite(rendererType))
                    {
                        controlType = typeof(DateTimeControl);
                        attributes = "c:Value='" + valueBind + "'";
                        // TimeSpan or a t format means time only. Otherwise the Date UI, a d
                        // format or the UseDateOnly setting means date only. A DateTime with none
                        // of these keeps both parts.
                        if (uiType == UIType.TimeSpan || format == "t")
                        {
                            attributes = attributes + " TimeOnly='true'";
                        }
                        else if (uiType == UIType.Date || format == "d" || project.Configuration.UseDateOnly)
                        {
                            attributes = attributes + " DateOnly='true'";
                        }
                    }
                    break;
                case UIType.Binary:
                    fieldType = typeof(BinaryField);
                    controlType = typeof(BinaryControl);
                    // attributes is still null here, and concatenation treats it as empty, leaving
                    // a leading space.
                    attributes = attributes + " c:Value='" + valueEval + "'";
                    break;
                case UIType.XmlDocument:
                case UIType.Image:
                case UIType.File:
                case UIType.Blob:
                    // Image and File show 120x120, inline or as a download; XmlDocument and Blob
                    // show 32x32 as an image. The descriptor is read without a null check, so this
                    // case needs a descriptor.
                    fieldType = typeof(BlobField);
                    controlType = typeof(BlobControl);
                    Web.UI.WebControls.BinaryLargeObjectUrlType urlType;
                    int imageWidth;
                    int imageHeight;
                    switch (uiType)
                    {
                        case UIType.Image:
                            imageWidth = 120;
                            imageHeight = 120;
                            urlType = GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Inline;
                            break;
                        case UIType.File:
                            imageWidth = 120;
                            imageHeight = 120;
                            urlType = GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Download;
                            break;
                        default:
                            imageWidth = 32;
                            imageHeight = 32;
                            urlType = GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Image;
                            break;
                    }

                    // HttpFileName binds under the descriptor's name. In the UrlProperties Eval,
                    // {0:Name} is filled from the field, and {{0:UrlProperties}} becomes the Eval
                    // format {0:UrlProperties}.
                    attributes = "UIType='" + uiType + "' ContentDisposition='attachment' ImageHeight='" + imageHeight + "' ImageWidth='" + imageWidth + "' c:HttpFileName='<%# Bind(\"" + descriptor.Name + "\") %>' c:UrlProperties='<%# Eval(\"{0:Name}\", \"{{0:UrlProperties}}\") %>' RendererType='" + rendererType + "' UrlType='" + urlType + "' HandlerPath='" + project.BlobHandlerPath + "'";
                    break;
                case UIType.Html:
                    if (IsWrite(rendererType))
                    {
                        controlType = typeof(Microsoft.SharePoint.WebControls.InputFormTextBox);
                        // Writable HTML uses SharePoint's rich text input in full HTML mode, bound
                        // two-way.
                        attributes = "AllowHyperlink='true' RichText='true' TextMode='MultiLine' RichTextMode='FullHtml' Rows='20' c:Text='" + valueBind + "' ";
                    }
                    else
                    {
                        // Read-only HTML sets only HtmlEncode to false, unprefixed so it reaches
                        // both targets; the Label default then appends its own attributes after
                        // the trailing space.
                        attributes = "HtmlEncode='false' ";
                    }
                    break;
                case UIType.Password:
                    fieldType = typeof(PasswordField);
                    if (!IsWrite(rendererType))
                    {
                        controlType = typeof(System.Web.UI.WebControls.Label);
                        // Read-only passwords never bind the value. The control shows a fixed
                        // mask, and only the column field receives ReadOnly.
                        attributes = "f:ReadOnly='true' c:Text='********'";
                    }
                    else
                    {
                        controlType = typeof(System.Web.UI.WebControls.TextBox);
                        attributes = "c:Text='" + valueBind + "' c:TextMode='Password'";
                    }
                    break;
                case UIType.Memo:
                    // Writable memos get a bound TextBox; read-only memos fall back to a Label.
                    if (IsWrite(rendererType))
                    {
                        controlType = typeof(System.Web.UI.WebControls.TextBox);
                        attributes = "ControlStyle-CssClass='ms-long' c:Text='" + valueBind + "'";
                    }
                    break;
                case UIType.Enum:
                default:
                    // Enum-typed descriptors get enumeration controls. Anything else, including a
                    // null descriptor, falls through to the defaults.
                    if (descriptor != null && descriptor.PropertyType.IsEnum)
                    {
                        // The project's culture mappings for the enumeration become inner
                        // EnumCulture elements. Each element declares its own cf prefix bound to
                        // EnumCulture's assembly-qualified name, which AddInnerHtml registers as a
                        // type.
                        var enumeration = project.GetEnumeration(descriptor.PropertyType.FullName);
                        StringBuilder cultures = null;
                        if (enumeration != null)
                        {
                            cultures = new StringBuilder();
                            foreach (GalreToEnumerationCultureMapping mapping in enumeration.CultureMappings)
                            {
                                cultures.Append("<cf:EnumCulture name='");
                                cultures.Append(mapping.Culture.Name);
                                cultures.Append("' mappings='");
                                cultures.Append(mapping.EnumControlMappings);
                                cultures.Append("' xmlns:cf='");
                                cultures.Append(typeof(Web.UI.WebControls.EnumCulture).AssemblyQualifiedName);
                                cultures.Append("'/>");
                            }
                        }

                        bool flags = ConvertUtilities.IsFlagsEnum(descriptor.PropertyType);

                        string typeName;
                        // Enums from the assembly of string or of Uri are named by full name only;
                        // all other enums use the assembly-qualified name.
                        if (descriptor.PropertyType.Assembly == typeof(string).Assembly || descriptor.PropertyType.Assembly == typeof(Uri).Assembly)
                        {
                            typeName = descriptor.PropertyType.FullName;
                        }
                        else
                        {
                            typeName = descriptor.PropertyType.AssemblyQualifiedName;
                        }

                        // Flags enums are edited with a check box list and other enums with a
                        // drop-down list; read-only renderers use an enum label field and control.
                        if (IsWrite(rendererType))
                        {
                            if (flags)
                            {
                                controlType = typeof(Web.UI.WebControls.EnumCheckBoxList);
                            }
                            else
                            {
                                controlType = typeof(Web.UI.WebControls.EnumDropDownList);
                            }
                        }
                        else
                        {
                            fieldType = typeof(Web.UI.WebControls.EnumLabelField);
                            controlType = typeof(Web.UI.WebControls.EnumLabel);
                        }

                        // All three cases get the same attributes. dataFieldPropertyName points
                        // the data field name at DataValueField.
                        attributes = "dataFieldPropertyName='DataValueField' EnumTypeName='" + typeName + "' c:Value='" + valueBind + "'";

                        // An enumeration without culture mappings produces no inner element.
                        if (cultures != null && cultures.Length > 0)
                        {
                            inner = "<Cultures>" + cultures.ToString() + "</Cultures>";
                        }
                    }
                    break;

            }

            // A UI type that set no field type gets a plain DataBoundField column.
            if (fieldType == null)
            {
                fieldType = typeof(DataBoundField);
            }
            if (controlType == null)
            {
                // The default control is a TextBox bound with Bind for writable renderers and a
                // Label bound with Eval otherwise, both with the ms-long CSS class.
                if (IsWrite(rendererType))
                {
                    controlType = typeof(System.Web.UI.WebControls.TextBox);
                    attributes += " ControlStyle-CssClass='ms-long' c:Text='" + valueBind + "'";
                }
                else
                {
                    controlType = typeof(System.Web.UI.WebControls.Label);
                    attributes += " ControlStyle-CssClass='ms-long' c:Text='" + valueEval + "'";
                }
            }

            // The whole attribute text, data binding templates included, passes through
            // ConvertUtilities.EscapeXml before it is spliced into the element.
            attributes = ConvertUtilities.EscapeXml(attributes);

            // The c and f prefixes are declared with the same URIs as ControlsNamespaceUri and
            // FieldsNamespaceUri, which the prefix filters in GetColumnField and
            // AddControlDeclaration compare against.
            string xml = "<renderer fieldTypeName='" + fieldType.AssemblyQualifiedName + "' controlTypeName='" + controlType.AssemblyQualifiedName + "' " + attributes + " xmlns:c='http://www.sytara.com/codefluent/producers.webparts/2008/1/controls' xmlns:f='http://www.sytara.com/codefluent/producers.webparts/2008/1/fields'";
            // With no inner markup the element self-closes; enum cultures make it a full element
            // around a Cultures child.
            if (inner == null)
            {
                xml += "/>";
            }
            else
            {
                xml += ">" + inner + "</renderer>";
            }

            // Name and key are both the UI type's name, so the result is not end-user created.
            // IsDefault is set through its internal setter, and text that is not well-formed XML
            // makes the constructor throw.
            return new GalreToRendererDescriptor(uiType.ToString(), uiType.ToString(), rendererType, xml) { IsDefault = true };
        }

        /// <summary>
        /// Parses the relation renderer modes.
        /// </summary>
        /// <param name="modes">The modes.</param>
        /// <param name="text">The text.</param>
        public static void ParseRelationRendererModes(IDictionary<RendererType, RelationRendererModes> modes, string text)
        {
            // A null dictionary is rejected.
            if (modes == null)
                throw new ArgumentNullException("modes");

            // Null text leaves the dictionary as it is.
            if (text == null)
                return;

            // Each named group in the parsed text maps one renderer type to its relation modes.
            NameValueCollectionCollection collection = new NameValueCollectionCollection(text);
            foreach (NameValueCollection nvc in collection)
            {
                // Groups whose name converts to Unknown, or that carry no values, are skipped.
                RendererType rt = ConvertUtilities.ChangeType<RendererType>(nvc.Name, 0);
                if (rt != RendererType.Unknown && nvc.Count != 0)
                {
                    // Only the first value is read. An Unspecified result is skipped, and a later
                    // group for the same renderer type overwrites an earlier one.
                    RelationRendererModes rm = ConvertUtilities.ChangeType<RelationRendererModes>(nvc[0], RelationRendererModes.Unspecified);
                    if (rm != RelationRendererModes.Unspecified)
                    {
                        modes[rt] = rm;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the String representation of the value using the format and format provider.
        /// </summary>
        /// <param name="format">The format to use -or- a null reference (Nothing in Visual Basic) to use the default format defined for the type of the System.IFormattable implementation.</param>
        /// <param name="formatProvider">The provider to use to format the value -or- a null reference (Nothing in Visual Basic) to obtain the numeric format information from the current locale setting of the operating system.</param>
        /// <returns>The String representation of the value of this instance as specified by format, using formatProvider.</returns>
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            // With no format, object's ToString returns the instance type's full name; otherwise
            // ConvertUtilities.Format applies the format to this instance.
            if (string.IsNullOrEmpty(format))
                return base.ToString();
            return ConvertUtilities.Format(this, format, formatProvider);
        }
    }
}
