/*
 * Represents one localizable message as a model node backed by an XML element. Its properties read
 * element attributes on first use, cache them in fields, and most setters write back to the
 * element and clear the caches that depend on the changed value. The collection key combines the
 * culture's LCID, the class and the name through GetModelId. The setters for class, culture and
 * name record the old key, change the field and raise OnKeyChanged so that the parent's index can
 * follow. Value comes from the value attribute, otherwise from the element content, otherwise from
 * evaluating Expression against the parent node; the static factories and Copy build new elements,
 * and the write overrides save the value as content.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Globalization;
using System.ComponentModel.Design;
using System.CodeDom.Compiler;
using System.Diagnostics;

using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Design;

namespace GalreTo.Model
{
    /// <summary>
    /// Defines a localizable message attached to a model node.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public class Message : KeyNode<string>, IDynamicDefaultValueProvider, IDisplayNamedObject, IEditableNamedObject, INamedObject, IComparable
    {
        /// <summary>
        /// XML element name that ElementName reports for every message node.
        /// </summary>
        internal const string ElementNameConstant = "message";
        /// <summary>
        /// Defines the global default message class
        /// </summary>
        public const string DefaultClassName = "_default";
        /// <summary>
        /// Defines the default plural message class.
        /// </summary>
        public const string PluralClassName = "_plural";
        /// <summary>
        /// Defines the default action message class.
        /// </summary>
        public const string ActionClassName = "_action";
        /// <summary>
        /// Defines the default CodeDoc message class.
        /// </summary>
        public const string CodeDocClassName = "_doc";
        /// <summary>
        /// Defines the default field message class.
        /// </summary>
        public const string MessageClassName = "_message";
        /// <summary>
        /// Defines the default type message class.
        /// </summary>
        public const string TypeClassName = "_type";
        /// <summary>
        /// Defines the class of validation error messages.
        /// </summary>
        public const string ErrorClass = "_error";
        /// <summary>
        /// Defines the class of the messages shown when a delete fails.
        /// </summary>
        public const string DeleteErrorClass = "_deleteError";
        /// <summary>
        /// Separator that GetModelId places between the culture, class and name parts of a key.
        /// </summary>
        private const char langSep = '\0';
        /// <summary>
        /// Set to the index passed to the internal constructor and zero otherwise; it is the
        /// SortOrder used when the element has no sort order attribute.
        /// </summary>
        private readonly int _hashCode;
        /// <summary>
        /// Counter handed out by GetNextIndex; it starts at zero for each message.
        /// </summary>
        private int _index;
        /// <summary>
        /// Resolved type name, filled by EnsureTypeName together with _uiType.
        /// </summary>
        private string _typeName;
        /// <summary>
        /// Cached result of converting Value to TypeName; Value, TypeName, Expression,
        /// PreserveEscaping, CultureName and EditorCulture clear it when they change.
        /// </summary>
        private object _typedValue;
        /// <summary>
        /// Cached class; null means Class reads it again from the element on its next access.
        /// </summary>
        private string _editorClass;
        /// <summary>
        /// Cached name; null means Name resolves it again from the attribute or from the parent's
        /// unique id.
        /// </summary>
        private string _editorName;
        /// <summary>
        /// Key as last computed by EnsureModelId; setters read it as the old key before they change
        /// an input of the key.
        /// </summary>
        private string _key;
        /// <summary>
        /// Cached resolved value; null forces the full lookup in the Value getter again.
        /// </summary>
        private string _value;
        private string _expression;
        /// <summary>
        /// Culture that matches _editorCultureName; EnsureCulture fills both together.
        /// </summary>
        private CultureInfo _culture;
        /// <summary>
        /// Non-null once EnsureCulture has run, so it also serves as the flag that the culture pair
        /// is loaded.
        /// </summary>
        private string _editorCultureName;
        /// <summary>
        /// Set by the name setters when a non-null name is assigned; IsGlobal also checks the name
        /// attribute, so this only adds names that were set in memory.
        /// </summary>
        private bool _isGlobal;
        /// <summary>
        /// True once EnsureTypeName has resolved _typeName and _uiType; the TypeName setter clears
        /// it to force a new resolution.
        /// </summary>
        private bool _lie;
        private UIType _uiType;
        /// <summary>
        /// -1 marks "not read yet", so a stored sort order of -1 is read from the element again on
        /// every access.
        /// </summary>
        private int _sortOrder = -1;

        /// <summary>
        /// The index also becomes _hashCode, so messages loaded without a sort order attribute sort
        /// in the order of their indexes.
        /// </summary>
        internal Message(Node parent, int index, XmlElement element)
            : base(parent, index, element)
        {
            _hashCode = index;
        }

        /// <summary>
        /// Leaves _hashCode at zero, so without a sort order attribute such a message sorts with a
        /// SortOrder of zero.
        /// </summary>
        public Message()
        {
        }

        /// <summary>
        /// Keeps the parent's message lookup index in step with this message; true attaches and
        /// false detaches, and every caller in this class passes true after it has changed the key.
        /// </summary>
        private void OnNameChanged(bool add)
        {
            Node node = ModelParent;

            // A message without a model parent is in no index, so there is nothing to update.
            if (null == node)
            {
                return;
            }

            if (add)
            {
                node.Messages.AttachToIndex(this);
            }
            else
            {
                node.Messages.DetachFromIndex(this);
            }
        }

        /// <summary>
        /// Applies indented trace on the node.
        /// </summary>
        /// <param name="writer">writer</param>
        /// <exception cref="ArgumentNullException">If <code>writer</code> is null</exception>
        public override void TraceNode(IndentedTextWriter writer)
        {
            // The base trace and the lines below both write to this writer, so a null writer is
            // rejected first.
            if (null == writer)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // The base output comes first, and the message fields are appended on the same line.
            base.TraceNode(writer);

            // The fields below read attributes of the element, so a message without an element
            // only gets the base trace.
            if (null == Element)
            {
                return;
            }

            // For a global message named Greeting in fr-FR with value Bonjour this writes "global:
            // Greeting" lang: fr-FR" value: Bonjour" ; a non-global message omits the global part.
            writer.Write('"');
            if (IsGlobal)
            {
                writer.Write("global: ");
                writer.Write(Name);
                writer.Write("\" ");
            }
            writer.Write("lang: ");
            writer.Write(CultureName);
            writer.Write("\" ");
            writer.Write("value: ");
            writer.Write(Value);
            writer.Write("\" ");
        }

        internal override int GetNextIndex(Node child)
        {
            // Returns the current count and then increments it, so successive calls give 0, 1, 2
            // and so on.
            return _index++;
        }

        /// <summary>
        /// Indicates wether the node is message friendly or not.
        /// </summary>
        /// <value></value>
        /// <returns>true if message friendly; otherwise false</returns>
        protected internal override bool CanHaveMessages
        {
            get
            {
                // Returning false keeps messages from carrying messages of their own.
                return false;
            }
        }

        /// <summary>
        /// Indicates the node's XML element name.
        /// </summary>
        /// <value></value>
        /// <returns>Node's element name</returns>
        public override string ElementName
        {
            get
            {
                return ElementNameConstant;
            }
        }

        /// <summary>
        /// Supplies the defaults for the properties marked with DynamicDefaultValue; each branch
        /// repeats the default that the matching getter uses, so the two must change together.
        /// </summary>
        bool IDynamicDefaultValueProvider.TryGetDefaultValue(string propertyName, out object value)
        {
            if (propertyName == "SortOrder")
            {
                // Same fallback that the SortOrder getter uses when the attribute is missing.
                value = _hashCode;
            }
            else if (propertyName == "PreserveEscaping")
            {
                value = Class == MessageClassName;
            }
            else if (propertyName == "AddToResourceManager")
            {
                value = Class == DefaultClassName || Class == MessageClassName;
            }
            else if (propertyName == "AddToRuntimeResourceFile")
            {
                value = Class == DefaultClassName || Class == MessageClassName;
            }
            else
            {
                // Only the four property names above have dynamic defaults; any other name throws
                // instead of returning false.
                throw new CodeFluentInternalException("Unkown property [" + propertyName + "]");
            }

            return true;
        }

        /// <summary>
        /// Gets the XML schema compliant ID. Default implementation trims the
        /// <code>ModelId</code>. Valid Xml schema IDs MUST start with a letter and
        /// may not contain any spaces.
        /// </summary>
        /// <value></value>
        /// <returns>XML schema compliant ID</returns>
        public override string ModelId
        {
            get
            {
                // For a global message named Greeting in fr-FR the id is fr-FR.Greeting for the
                // default class and fr-FR._error.Greeting for the _error class.
                if (IsGlobal)
                {
                    if (Class == DefaultClassName)
                    {
                        return Culture.Name + '.' + Name;
                    }

                    return (Culture.Name + '.' + Class + '.' + Name);
                }

                // A non-global message has no name in its id, only the culture and a class other
                // than the default, for example en-US._error.
                if (Class == DefaultClassName)
                {
                    return Culture.Name;
                }

                return Culture.Name + '.' + Class;
            }
        }

        /// <summary>
        /// Gets or sets the sort order of the message in its parent collection.
        /// </summary>
        [DisplayName("Sort Order")]
        [ModelValue(DynamicDefaultValue = true)]
        [Category("Model")]
        [Description("Defines the message sort order in the declaring collection.")]
        [ModelLevel(ModelLevel.Extended)]
        public int SortOrder
        {
            get
            {
                // The attribute is read only while the cache still holds the -1 sentinel.
                if (_sortOrder == -1)
                {
                    // A missing attribute falls back to _hashCode, the index the message was
                    // created with.
                    _sortOrder = XmlUtilities.GetAttribute(Element, FieldDefinition.SortOrderName, _hashCode, CultureInfo.CurrentCulture);
                }

                return _sortOrder;
            }
            set
            {
                // The attribute is written only when the value changes, so reading and assigning
                // the same value leaves the element untouched.
                if (_sortOrder != value)
                {
                    _sortOrder = value;
                    XmlUtilities.SetAttribute(Element, FieldDefinition.SortOrderName, value.ToString());
                }
            }
        }

        /// <summary>
        /// The override only forwards to the base property; it differs from the base only in the
        /// attributes placed on it.
        /// </summary>
        [ModelLevel(ModelLevel.Extended)]
        public override ProjectPart Part
        {
            get
            {
                return base.Part;
            }
            set
            {
                base.Part = value;
            }
        }

        public override NodeType NodeType
        {
            get
            {
                return NodeType.Message;
            }
        }

        /// <summary>
        /// Refreshes _key from the current name, class and culture; it does nothing without a
        /// culture and raises OnKeyChanged only when asked to and when the key actually changed.
        /// </summary>
        private void EnsureModelId(bool throwEvent)
        {
            if (Culture == null)
            {
                return;
            }

            // The setters record _key as it stood, call this with false so that _key matches the
            // still unchanged values, change the field and then report the recorded key
            // themselves.
            string oldKey = _key;
            _key = GetModelId(Name, Class, Culture);

            if (throwEvent && (oldKey != _key))
            {
                OnKeyChanged(oldKey);
            }
        }

        /// <summary>
        /// Gets the key to use in a collection.
        /// </summary>
        /// <value></value>
        /// <returns>key</returns>
        public override string Key
        {
            get
            {
                // Without a culture the key is computed on each read and not cached, and no key
                // change is reported.
                if (Culture == null)
                {
                    return GetModelId(Name, Class, null);
                }

                // Reading the key can itself raise OnKeyChanged when an input changed since the
                // last computation.
                EnsureModelId(true);

                return _key;
            }
        }

        /// <summary>
        /// Builds the key; with the en-US culture (LCID 1033) and name Hello the default class
        /// gives 1033Hello and the _error class gives 1033_error, langSep, Hello.
        /// </summary>
        internal static string GetModelId(string name, string className, CultureInfo culture)
        {
            // The default class is left out of the key, so for a known culture the LCID is
            // followed directly by the name, with no separator between them.
            if (className == DefaultClassName)
            {
                if (culture != null)
                {
                    return culture.LCID + name;
                }

                // Without a culture "0" stands in for the LCID, and the separator follows it.
                return "0" + langSep + name;
            }

            if (culture != null)
            {
                return culture.LCID + className + langSep + name;
            }

            return "0" + langSep + className + langSep + name;
        }

        /// <summary>
        /// Gets or sets the message editor class. This value may be <code>null</code>.
        /// </summary>
        [Editor(typeof(EnumEditor<MessageClass>), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Class")]
        [ModelLevel(ModelLevel.Standard | ModelLevel.Advanced)]
        [DefaultValue(null)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("Defines the message class. Message classes starting with the underscore ('_') " +
            "character are reserved by CodeFluent Entities.")]
        [Category("Model")]
        public string EditorClass
        {
            // Returns the raw class attribute, null when it is absent, while Class falls back to
            // DefaultClassName.
            get
            {
                return XmlUtilities.GetAttribute<string>(Element, "class", null);
            }
            set
            {
                // The editor's _undefined choice is stored as null, so the class reverts to
                // DefaultClassName.
                if (value == MessageClass._undefined.ToString())
                {
                    value = null;
                }

                // Compares against the raw attribute, so choosing _undefined on a message without
                // a class attribute changes nothing.
                if (EditorClass != value)
                {
                    // Key bookkeeping runs before the field changes, and the message is
                    // re-attached to the parent index after the key event.
                    string oldKey = _key;
                    EnsureModelId(false);
                    _editorClass = value;
                    RecomputeUniqueIds();
                    XmlUtilities.SetAttribute(Element, FieldDefinition.ClassName, value);
                    OnKeyChanged(oldKey);
                    OnNameChanged(true);
                }
            }
        }

        /// <summary>
        /// Gets the message class.
        /// </summary>
        [ModelValue(DefaultClassName)]
        [Browsable(false)]
        public string Class
        {
            get
            {
                if (_editorClass == null)
                {
                    // A class attribute that Nullify turns to null becomes DefaultClassName, so
                    // Class never returns null after this branch.
                    _editorClass = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, FieldDefinition.ClassName, DefaultClassName), true);

                    if (_editorClass == null)
                    {
                        _editorClass = DefaultClassName;
                    }

                    // Class feeds the name and key, so the ids are recomputed whenever it is first
                    // loaded or changed.
                    RecomputeUniqueIds();
                }

                return _editorClass;
            }
            set
            {
                // Same mapping of _undefined as in EditorClass.
                if (value == MessageClass._undefined.ToString())
                {
                    value = null;
                }

                // Unlike EditorClass, this setter compares with the cached field and does not
                // re-attach the message to the parent index.
                if (_editorClass != value)
                {
                    string oldKey = _key;
                    EnsureModelId(false);
                    _editorClass = value;
                    RecomputeUniqueIds();
                    XmlUtilities.SetAttribute(Element, FieldDefinition.ClassName, value);
                    OnKeyChanged(oldKey);
                }
            }
        }

        /// <summary>
        /// Gets the message UI type.
        /// </summary>
        [DisplayName("UI Type")]
        [ModelLevel(ModelLevel.Extended)]
        [Category("UI")]
        [Description("The CodeFluent User Interface type.")]
        public UIType UIType
        {
            get
            {
                // The UI type is resolved together with the type name, so reading it triggers the
                // same one-time resolution.
                EnsureTypeName();
                return _uiType;
            }
        }

        /// <summary>
        /// Resolves _typeName and _uiType at most once until TypeName is set; without a project it
        /// returns at once without setting the flag, so the next call tries again.
        /// </summary>
        private void EnsureTypeName()
        {
            if (_lie)
            {
                return;
            }

            if (Project == null)
            {
                return;
            }

            // Reads the stored type name; a value that Nullify turns to null counts as missing.
            _typeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, FieldDefinition.InternalTypeName, null), true);

            if (_typeName == null)
            {
                // A message with no type name is treated as a string with the default UI type.
                _typeName = typeof(string).FullName;
                _uiType = UIType.Default;
            }
            else
            {
                bool? isArray;
                System.Data.DbType dbType;
                UserType userType;
                // ComputeTypeCache may rewrite _typeName through its ref parameter and sets
                // _uiType; the other results are not used here.
                Property.ComputeTypeCache(Project, null, false, ref _typeName, out dbType, out _uiType, out userType, out isArray);
            }

            // Set only after a full resolution, so the early returns above leave it cleared.
            _lie = true;
        }

        /// <summary>
        /// Gets or sets the editor type name.
        /// </summary>
        [DisplayName("Type Name")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [ModelValue(null, NodeName = "typeName")]
        [Category("Model")]
        [Editor(typeof(TypeNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [ModelLevel(ModelLevel.Extended | ModelLevel.Hidden)]
        [Description("The message type name.")]
        public string EditorTypeName
        {
            get
            {
                // Returns the raw typeName attribute; the setter goes through TypeName, which also
                // resets the caches.
                return XmlUtilities.GetAttribute<string>(Element, "typeName", null);
            }
            set
            {
                TypeName = value;
            }
        }

        /// <summary>
        /// Gets or sets the type name.
        /// </summary>
        [Browsable(false)]
        public string TypeName
        {
            get
            {
                EnsureTypeName();
                return _typeName;
            }
            set
            {
                // Compares against the resolved name, so on a message without a type attribute,
                // assigning System.String writes nothing.
                if (TypeName != value)
                {
                    // Clearing the flag and both caches makes the next read resolve the type again
                    // and convert the value again.
                    _lie = false;
                    _typeName = null;
                    _typedValue = null;
                    XmlUtilities.SetAttribute(Element, FieldDefinition.InternalTypeName, value);
                }
            }
        }

        /// <summary>
        /// Gets the typed value of the object.
        /// </summary>
        [ModelLevel(ModelLevel.Extended)]
        [Description("Defines the typed value, possibly transformed to the target type.")]
        [DisplayName("Typed Value")]
        [Category("Model")]
        public object TypedValue
        {
            get
            {
                // Converts Value to TypeName using the message culture; a null result is not
                // cached and the conversion runs again on the next read.
                if (_typedValue == null)
                {
                    _typedValue = ConvertUtilities.ChangeType(Value, TypeName, Culture);
                }

                return _typedValue;
            }
        }

        /// <summary>
        /// Gets a value indicating wether Xml escaping must be preserved or not.
        /// </summary>
        [ModelLevel(ModelLevel.Standard | ModelLevel.Hidden)]
        [PropertyGridView(130)]
        [DefaultValue(false)]
        [DisplayName("Preserve Escaping")]
        [Description("Determines if Xml escaping must be preserved when the value is parsed.")]
        [Category("Model")]
        [ModelValue(DynamicDefaultValue = true)]
        public bool PreserveEscaping
        {
            get
            {
                // Escaping is preserved by default only for the _message class, as in
                // TryGetDefaultValue.
                bool defaultValue = Class == MessageClassName;
                return XmlUtilities.GetAttribute(Element, FieldDefinition.PreserveEscapingName, defaultValue);
            }
            set
            {
                if (PreserveEscaping != value)
                {
                    // The escaping mode decides whether content is read as InnerXml or InnerText,
                    // so the cached value must be read again.
                    _value = null;
                    _typedValue = null;
                    // Booleans are stored as lower-case text, "true" or "false".
                    XmlUtilities.SetAttribute(Element, FieldDefinition.PreserveEscapingName, value.ToString().ToLowerInvariant());
                }
            }
        }

        /// <summary>
        /// Gets the messages collection.
        /// </summary>
        [Browsable(false)]
        public override MessageCollection Messages
        {
            get
            {
                // Only forwards to the base; the override is hidden from the property grid.
                return base.Messages;
            }
        }

        /// <summary>
        /// Gets or sets the message value.
        /// </summary>
        [DefaultValue(null)]
        [ModelLevel(ModelLevel.Standard | ModelLevel.Advanced)]
        [Editor(typeof(MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Value")]
        [Category("Model")]
        [PropertyGridView(200)]
        [Description("Defines the message value.")]
        public string Value
        {
            get
            {
                if (_value == null)
                {
                    // The value attribute takes precedence over the element content and the
                    // expression.
                    _value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, FieldDefinition.ValueName, null), true);
                    if (_value == null)
                    {
                        // With content a &amp; b, InnerXml keeps a &amp; b while InnerText gives a
                        // & b.
                        if (PreserveEscaping)
                        {
                            _value = ConvertUtilities.Nullify(Element.InnerXml, true);
                        }
                        else
                        {
                            _value = ConvertUtilities.Nullify(Element.InnerText, true);
                        }

                        // The expression is used only when neither the attribute nor the content
                        // gives a value.
                        if ((_value == null) && (Expression != null))
                        {
                            // The expression is evaluated as a template with '!' delimiters
                            // against the parent node; a null result is not cached, so it is
                            // evaluated again on the next read.
                            _value = ConvertUtilities.EvaluateTemplatedString(Expression, ModelParent, '!', '!', true);
                        }
                    }
                }

                return _value;
            }
            set
            {
                // The comparison uses the resolved value, so assigning text equal to the current
                // content or expression result writes nothing.
                if (Value != value)
                {
                    _value = null;
                    _typedValue = null;
                    // The new value goes into the attribute, which from then on takes precedence
                    // over any content in the element.
                    XmlUtilities.SetAttribute(Element, FieldDefinition.ValueName, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the expression. This value may be <code>null</code> if
        /// the message and value is hardcoded.
        /// </summary>
        [ModelValue(null)]
        [DisplayName("Expression")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Extended)]
        [Description("Defines the message expression for computed messages.")]
        public string Expression
        {
            get
            {
                if (_expression == null)
                {
                    // Empty expression attributes are treated as absent, so an empty expression
                    // cannot feed Value.
                    _expression = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, FieldDefinition.ExpressionName, null), true);
                }

                return _expression;
            }
            set
            {
                if (Expression != value)
                {
                    // Value may come from the expression, so the cached value and typed value are
                    // dropped with it.
                    _expression = null;
                    _value = null;
                    _typedValue = null;
                    XmlUtilities.SetAttribute(Element, FieldDefinition.ExpressionName, value);
                }
            }
        }

        /// <summary>
        /// Gets the message display name.
        /// </summary>
        [Description("Defines this message display name. Used mostly for debugging purposes.")]
        [ModelLevel(ModelLevel.Extended)]
        [Category("Document Object Model")]
        [DisplayName("Display Name")]
        public string DisplayName
        {
            get
            {
                // The debugger display shows this, so it shows the resolved message text.
                return Value;
            }
        }

        /// <summary>
        /// Gets a value indicating the message culture.
        /// </summary>
        [Browsable(false)]
        [ModelValue(null)]
        public string CultureName
        {
            get
            {
                // Without a culture attribute this returns the name of the fallback culture, not
                // null.
                EnsureCulture();
                return _editorCultureName;
            }
            set
            {
                // Unlike EditorCulture, this setter does not record the old key, raise
                // OnKeyChanged or re-attach the message to the parent index.
                if (CultureName != value)
                {
                    _editorCultureName = null;
                    _culture = null;
                    _typedValue = null;
                    RecomputeUniqueIds();
                    XmlUtilities.SetAttribute(Element, FieldDefinition.CultureName, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the message editor culture.
        /// </summary>
        [DefaultValue(null)]
        [DisplayName("Culture")]
        [Editor(typeof(CultureEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [ModelLevel(ModelLevel.Standard | ModelLevel.Advanced)]
        [Description("The culture of the message value. If unspecified, the project culture will be used.")]
        [Category("Model")]
        public CultureInfo EditorCulture
        {
            get
            {
                // Returns the parsed culture attribute, or null when it is missing or cannot be
                // converted; it never falls back to the project culture.
                string culture = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, FieldDefinition.CultureName, null), true);
                if (ConvertUtilities.TryChangeType(culture, out CultureInfo c))
                {
                    return c;
                }

                return null;
            }
            set
            {
                // Both sides come from parsing, so the check compares cultures with Equals and not
                // by reference.
                if (EditorCulture != value)
                {
                    string oldKey = _key;

                    // The key is refreshed from the old culture before the caches are cleared.
                    EnsureModelId(false);

                    _editorCultureName = null;
                    _culture = null;
                    RecomputeUniqueIds();

                    _typedValue = null;

                    // Assigning null passes null for the culture attribute, so the culture falls
                    // back to the project culture or the current culture.
                    if (value == null)
                    {
                        XmlUtilities.SetAttribute(Element, FieldDefinition.CultureName, null);
                    }
                    else
                    {
                        XmlUtilities.SetAttribute(Element, FieldDefinition.CultureName, value.Name);
                    }

                    // The old key is reported and the message re-attached so that the parent index
                    // reflects the new culture.
                    OnKeyChanged(oldKey);
                    OnNameChanged(true);
                }
            }
        }

        /// <summary>
        /// Gets the message culture.
        /// </summary>
        [Browsable(false)]
        public CultureInfo Culture
        {
            get
            {
                // EnsureCulture guarantees a non-null culture once it has run, through its
                // fallbacks.
                EnsureCulture();
                return _culture;
            }
        }

        /// <summary>
        /// This method is called each time the node is attached to a document.
        /// </summary>
        protected override void AttachedToDom()
        {
            // The fallback culture depends on Project, which can change with the document, so the
            // culture caches are dropped and resolved again on next use.
            base.AttachedToDom();

            _culture = null;
            _editorCultureName = null;
            RecomputeUniqueIds();
        }

        /// <summary>
        /// Loads the culture pair once; a set _editorCultureName marks it as loaded.
        /// </summary>
        private void EnsureCulture()
        {
            if (_editorCultureName != null)
            {
                return;
            }

            _editorCultureName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, FieldDefinition.CultureName, null), true);
            // Without an attribute the project culture is used, or the current culture when there
            // is no project, and its name is cached as the culture name.
            if (_editorCultureName == null)
            {
                if (Project != null)
                {
                    _culture = Project.Culture;
                }
                else
                {
                    _culture = CultureInfo.CurrentCulture;
                }
                _editorCultureName = _culture.Name;
            }
            else
            {
                // An explicit culture name is converted to a CultureInfo, with CurrentCulture
                // passed to ToCultureInfo.
                _culture = ConvertUtilities.ToCultureInfo(_editorCultureName, true, CultureInfo.CurrentCulture);
            }
            // The culture feeds the key and ids, so they are recomputed after every load.
            RecomputeUniqueIds();
        }

        /// <summary>
        /// Gets a value indicating if the message is a global message. A global
        /// message is not associated with a specific CodeFluent concept but is global to the
        /// project. A global message has a name.
        /// </summary>
        [DisplayName("Is Global")]
        [Category("Model")]
        [Description("Determines if the message is a global message. A global message is not associated with a specific CodeFluent concept but is global to the project. A global message has a name.")]
        [ModelLevel(ModelLevel.Standard)]
        public bool IsGlobal
        {
            get
            {
                // A name set in memory makes the message global even before any name attribute
                // exists.
                if (_isGlobal)
                {
                    return true;
                }

                // Otherwise the message is global when its name attribute is not null after
                // Nullify.
                return (null != ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, FieldDefinition.NameName, null), true));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating wether the message must be added to the
        /// model resource manager. This value is used by model producers.
        /// </summary>
        [DisplayName("Add To Resource Manager")]
        [ModelLevel(ModelLevel.Extended | ModelLevel.Hidden)]
        [ModelValue(DynamicDefaultValue = true)]
        [Description("Determines if the message must be added to the model resource manager. Used by model producers.")]
        [Category("Production")]
        public bool AddToResourceManager
        {
            get
            {
                // Defaults to true for the _default and _message classes, matching
                // TryGetDefaultValue.
                bool defaultValue = Class == DefaultClassName || Class == MessageClassName;
                return XmlUtilities.GetAttribute(Element, FieldDefinition.AddToResourceManagerName, defaultValue);
            }
            set
            {
                if (AddToResourceManager != value)
                {
                    XmlUtilities.SetAttribute(Element, FieldDefinition.AddToResourceManagerName, value.ToString().ToLowerInvariant());
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating wether the message must be added to the
        /// target resource file. This value is used by model producers.
        /// </summary>
        [Category("Production")]
        [ModelLevel(ModelLevel.Extended | ModelLevel.Hidden)]
        [ModelValue(DynamicDefaultValue = true)]
        [DisplayName("Add To Runtime Resource File")]
        [Description("Determines if the message must be added to the target resource file. Used by model producers.")]
        public bool AddToRuntimeResourceFile
        {
            get
            {
                // Same default as AddToResourceManager; the two flags are stored in separate
                // attributes.
                bool defaultValue = Class == DefaultClassName || Class == MessageClassName;
                return XmlUtilities.GetAttribute(Element, FieldDefinition.AddToRuntimeResourceFileName, defaultValue);
            }
            set
            {
                if (AddToRuntimeResourceFile != value)
                {
                    XmlUtilities.SetAttribute(Element, FieldDefinition.AddToRuntimeResourceFileName, value.ToString().ToLowerInvariant());
                }
            }
        }

        /// <summary>
        /// Gets the message name. This value may be <code>null</code>.
        /// </summary>
        [Category("Model")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Description("Defines the message name. A message with a specified name is a global message and is not associated specifically with a CodeFluent node.")]
        [DisplayName("Name")]
        [ModelLevel(ModelLevel.Standard | ModelLevel.Global)]
        public string EditorName
        {
            get
            {
                // The name attribute is used as a format string with the project's default
                // namespace as argument {0}; for example {0}.Title with namespace Sales gives
                // Sales.Title.
                string name = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, FieldDefinition.NameName, null), true);
                if (name != null && Project != null)
                {
                    // With a project, a name whose braces are not a valid format string makes
                    // string.Format throw.
                    name = string.Format(Project.Culture, name, Project.DefaultNamespace);
                }
                return name;
            }
            set
            {
                // Comparing against the formatted EditorName means that a value equal to the
                // formatted name writes nothing.
                value = ConvertUtilities.Nullify(value, true);

                if (EditorName != value)
                {
                    string oldKey = _key;
                    EnsureModelId(false);
                    _editorName = value;
                    RecomputeUniqueIds();
                    // Any non-null name makes the message global; clearing the name clears the
                    // flag.
                    _isGlobal = (value != null);
                    // The name is stored as given, so it is formatted again with the namespace
                    // when read.
                    XmlUtilities.SetAttribute(Element, FieldDefinition.NameName, value);
                    OnKeyChanged(oldKey);
                    OnNameChanged(true);
                }
            }
        }

        /// <summary>
        /// Gets the message name. This value may be <code>null</code>.
        /// </summary>
        [ModelLevel(ModelLevel.Extended)]
        [DefaultValue(null)]
        [Browsable(false)]
        public string Name
        {
            get
            {
                if (_editorName == null)
                {
                    // An explicit name attribute, formatted with the namespace, has priority over
                    // the derived names below.
                    _editorName = EditorName;

                    if ((_editorName == null) && !IsDetached)
                    {
                        // A message attached to a parent needs that parent's unique id to derive
                        // its name, so a missing id throws.
                        if (ModelParent.ModelUniqueId == null)
                        {
                            throw new CodeFluentInternalException();
                        }

                        // A default-class message takes the parent's unique id as its name, and
                        // any other class uses its own unique id.
                        if (Class == DefaultClassName)
                        {
                            _editorName = ModelParent.ModelUniqueId;
                        }
                        else
                        {
                            _editorName = ModelUniqueId;
                        }
                    }
                    // Runs on every load, including for a detached message whose name stays null.
                    RecomputeUniqueIds();
                }

                return _editorName;
            }
            set
            {
                // Empty values become null, which marks the message as not global.
                value = ConvertUtilities.Nullify(value, true);

                if (_editorName != value)
                {
                    string oldKey = _key;
                    EnsureModelId(false);
                    // Only the cached name changes; the name attribute of the element is left as
                    // it was.
                    _editorName = value;
                    RecomputeUniqueIds();
                    _isGlobal = (value != null);
                    OnKeyChanged(oldKey);
                }
            }
        }

        int IComparable.CompareTo(object obj)
        {
            // The non-generic comparison throws on null and on objects that are not messages, then
            // defers to CompareTo(Message).
            if (ReferenceEquals(obj, null))
            {
                throw new ArgumentNullException("obj");
            }

            if (!(obj is Message m))
            {
                throw new ArgumentException(null, "obj");
            }

            return CompareTo(m);
        }

        /// <summary>
        /// Compares this message with another message by sort order.
        /// </summary>
        public int CompareTo(Message m)
        {
            if (null == m)
            {
                throw new ArgumentNullException(nameof(m));
            }

            // Orders by SortOrder only; messages with sort orders 2 and 5 compare as less, and
            // messages with equal sort orders compare as equal whatever their values.
            return SortOrder.CompareTo(m.SortOrder);
        }

        /// <summary>
        /// Builds the element first and then wraps it; parentIndex becomes the constructor index
        /// and default sort order, while index is stored as the sort order attribute.
        /// </summary>
        internal static Message CreateInstance(Project project, Node parent, int parentIndex,
            string name, string messageClass, string value, string cultureName, int index)
        {
            if (null == project)
            {
                throw new ArgumentNullException(nameof(project));
            }

            if (null == parent)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            XmlElement element = CreateMessageElement(project, name, messageClass,
                value, cultureName, index);

            return new Message(parent, parentIndex, element);
        }

        internal static XmlElement CreateElement(Node parent, string name, string value,
            string cultureName, int index)
        {
            if (null == parent)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            // No class is passed here, so Class resolves to DefaultClassName.
            XmlElement element = CreateMessageElement(parent.Project, name, null, value, cultureName, index);
            // The expression wraps the parent's unique id in '!' delimiters, for example
            // !Customer.Name!; Value evaluates it when no value attribute or content is present.
            XmlUtilities.SetAttribute(element, FieldDefinition.ExpressionName, '!' + parent.ModelUniqueId + '!');
            return element;
        }

        internal static XmlElement CreateMessageElement(Project project, string name,
            string messageClass, string value, string cultureName, int index)
        {
            if (project == null)
            {
                throw new ArgumentNullException(nameof(project));
            }

            // The element is created in the project's document and model namespace but is not
            // appended to any parent here.
            XmlElement element = project.Element.OwnerDocument.CreateElement("message",
                Constants.CodeFluentNamespaceUri);

            XmlUtilities.SetAttribute(element, FieldDefinition.NameName, name);

            XmlUtilities.SetAttribute(element, FieldDefinition.ClassName, messageClass);
            XmlUtilities.SetAttribute(element, FieldDefinition.ValueName, value);
            XmlUtilities.SetAttribute(element, FieldDefinition.CultureName, cultureName);
            // The sort order attribute holds index as text, and it takes precedence over the
            // constructor index when SortOrder is read.
            XmlUtilities.SetAttribute(element, FieldDefinition.SortOrderName, index.ToString());

            return element;
        }

        /// <summary>
        /// Creates a copy of the message.
        /// </summary>
        /// <param name="parent">new parent</param>
        /// <returns>message copy</returns>
        /// <exception cref="ArgumentNullException">If <code>parent</code> is null</exception>
        public Message Copy(Node parent)
        {
            // The copy's parent must be given; the copy takes the project, class, resolved value,
            // culture name and sort order from this message.
            if (null == parent)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            // The raw name attribute is copied, so namespace placeholders stay unformatted, and
            // Value is copied resolved, so a value computed from an expression becomes a fixed
            // value attribute in the copy.
            return CreateInstance(
                Project,
                parent,
                0,
                ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element,
                    FieldDefinition.NameName, null), true),
                Class,
                Value,
                CultureName,
                SortOrder);
        }

        /// <summary>
        /// Writes each child node.
        /// </summary>
        /// <param name="writer">Writer</param>
        protected override void WriteChildNodes(XmlWriter writer, ProjectSaveOptions options)
        {
            // An empty value writes no content. With PreserveEscaping a value read from the content
            // is written raw, as it already is well-formed XML; a value attribute holds plain text.
            if (!string.IsNullOrEmpty(Value))
            {
                if (PreserveEscaping && XmlUtilities.GetAttribute<string>(Element, FieldDefinition.ValueName, null) == null)
                {
                    writer.WriteRaw(Value);
                }
                else
                {
                    writer.WriteString(Value);
                }
            }

            // Child nodes are written after the value content.
            base.WriteChildNodes(writer, options);
        }

        /// <summary>
        /// Writes node attributes.
        /// </summary>
        /// <param name="writer">Writer</param>
        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            // The name is written only for global messages, and it is written as EditorName, so
            // any namespace placeholder is saved already substituted.
            base.WriteAttributes(writer, options);

            if (IsGlobal)
            {
                writer.WriteAttributeString(FieldDefinition.NameName, EditorName);
            }
        }

        /// <summary>
        /// Generic name editing is routed to the message text, so renaming through this interface
        /// changes Value and leaves the message name as it was.
        /// </summary>
        string IEditableNamedObject.Name
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }
    }
}
