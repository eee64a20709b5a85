/*
 * Links each Node to the XML element behind it: it reads and writes attributes on that element,
 * finds the project part file that owns it, raises change notification and writes the node back to
 * XML. Saving runs through WriteStartElement and WriteAttributes. WriteAttributes first copies
 * selected raw element attributes through a NamespaceXmlWriter. It then lets
 * writingAttributesEvent subscribers add theirs, and WriteDefaultPropertyValue fills in reflected
 * ModelValueAttribute properties, skipping names already written. EscapePreprocessingValue and
 * IsPreprocessingValue share one scan for the end character and decide how such values are
 * written. Change notification is gated by MustRaisePropertyChanged and the project's dirty flag,
 * and can bubble to the parent node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Model.Import;
using GalreTo.Model.Packaging;
using GalreTo.Model.Rules;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a public abstract Node class.
    /// </summary>	
    public abstract partial class Node : INodeInfo, IClassNameObject, ITraceable, IEquivalent<Node>, IDataErrorInfo, INotifyPropertyChanged, IChildNode, ICompatible, IProjectNode, IXmlElementOwner, IFormattable, IXmlLineInfo
    {
        #region Properties

        /// <summary>
        /// Finds the project part that owns an XML node by reading the part-path attribute in the
        /// CodeFluent namespace. When that attribute is absent, it recurses to the parent XML node,
        /// so the nearest marked ancestor wins. Once the walk runs out of parents, it uses the
        /// model parent's part, or the project's own part if there is no model parent. A found path
        /// is looked up in the package's part table and cast to ProjectPart.
        /// </summary>
        private ProjectPart GetPart(XmlNode elt)
        {
            var xmlFilePath = XmlUtilities.GetAttribute(elt, ModelConstants.XmlAttributePrefix, Constants.CodeFluentNamespaceUri, (string)null);
            if (xmlFilePath == null)
            {
                if (elt.ParentNode != null)
                    return GetPart(elt.ParentNode);
                // we are on root
                if (ModelParent != null)
                    return ModelParent.Part;
                return Project.Part;
            }
            return (ProjectPart)Project.Part.Package.Parts[xmlFilePath];
        }

        /// <summary>
        /// Stores the part's file path on the element, or passes null when part is null. The write
        /// is bracketed by disabling and re-enabling the project's events controller. With a null
        /// project, the attribute is set without that bracketing.
        /// </summary>
        internal static void SetPart(Project project, XmlNode elt, ProjectPart part)
        {
            project?.EventsController.Disable();
            if (part == null)
                XmlUtilities.SetAttribute(elt, ModelConstants.XmlAttributePrefix, Constants.CodeFluentNamespaceUri, (string)null);
            else
                XmlUtilities.SetAttribute(elt, ModelConstants.XmlAttributePrefix, Constants.CodeFluentNamespaceUri, part.FilePath);
            project?.EventsController.Enable();
        }

        #endregion

        /// <summary>
        /// Resolves the owning project: the stored _project if set, otherwise this node itself when
        /// it is the Project, else null.
        /// </summary>
        internal Project InternalProject => (_project != null) ? _project : (this as Project);

        /// <summary>
        /// Master switch for OnPropertyChanged: while false, no event is raised, nothing bubbles
        /// and LastChangedPropertyName is not updated.
        /// </summary>
        [Category("Document Object Model")]
        [Browsable(false)]
        public bool MustRaisePropertyChanged
        {
            get { return _mustRaisePropertyChanged; }
            set { _mustRaisePropertyChanged = value; }
        }

        /// <summary>
        /// Uses this node as sender; the two-argument overload holds all the gating.
        /// </summary>
        protected internal void OnPropertyChanged(string name)
        {
            OnPropertyChanged(this, name);
        }

        /// <summary>
        /// Checks run in a fixed order: the MustRaisePropertyChanged gate, then recording the name,
        /// then a subscriber must exist, then, when a project is known, its dirty flag must be set.
        /// Only after raising locally does it forward to the parent node, and only when _project is
        /// set and BubbleEvent is on. So a node with no subscribers of its own, or a clean project,
        /// also stops the bubble.
        /// </summary>
        protected internal virtual void OnPropertyChanged(object sender, string name)
        {
            if (!MustRaisePropertyChanged)
                return;

            // Recorded before the subscriber and dirty-flag checks, so the name is kept even when
            // no event fires.
            _lastChangedPropertyName = name;

            PropertyChangedEventHandler handler = propertyChangedEvent;
            if (handler == null)
                return;

            Project project = InternalProject;
            if (project != null && !project.EventsController.DirtyFlag)
                return;

            handler(sender, new PropertyChangedEventArgs(name));

            // The parent runs its own gates on this forwarded call and receives this node as
            // sender, so a change keeps climbing only while each level is enabled and has
            // subscribers.
            if (_nodeParent != null && _project != null && _project.BubbleEvent)
                _nodeParent.OnPropertyChanged(this, name);
        }

        [Category("Document Object Model")]
        [Browsable(false)]
        public string LastChangedPropertyName
        {
            get { return _lastChangedPropertyName; }
        }

        /// <summary>
        /// Makes sure an attribute with this unqualified name exists on Element, creating and
        /// appending it if missing, then sets its text using the current culture. A null value
        /// leaves an existing attribute's text untouched and a new one empty; the attribute is not
        /// removed. Unlike the getters, Element is used without a null check.
        /// </summary>
        public virtual void SetAttributeValue(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            XmlAttribute att = Element.Attributes[name];
            if (att == null)
            {
                att = Element.OwnerDocument.CreateAttribute(name);
                Element.Attributes.Append(att);
            }

            if (value != null)
                att.Value = Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Namespace-qualified form of the setter. The lookup matches localName and namespaceURI,
        /// the prefix is used only when the attribute has to be created, and a null value is
        /// handled the same way.
        /// </summary>
        public virtual void SetAttributeValue(string prefix, string localName, string namespaceURI, object value)
        {
            if (prefix == null)
                throw new ArgumentNullException("prefix");

            if (localName == null)
                throw new ArgumentNullException("localName");

            if (namespaceURI == null)
                throw new ArgumentNullException("namespaceURI");

            XmlAttribute att = Element.Attributes[localName, namespaceURI];
            if (att == null)
            {
                att = Element.OwnerDocument.CreateAttribute(prefix, localName, namespaceURI);
                Element.Attributes.Append(att);
            }

            if (value != null)
                att.Value = Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Returns defaultValue when Element is null or the attribute is absent. String targets get
        /// the raw attribute text; other types go through ConvertUtilities.ChangeType with
        /// defaultValue passed along. For example, GetAttributeValue("x", 5) on an element without
        /// x returns 5.
        /// </summary>
        public virtual T GetAttributeValue<T>(string name, T defaultValue)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (Element == null)
                return defaultValue;

            XmlAttribute att = Element.Attributes[name];
            if (att == null)
                return defaultValue;

            // The text is returned as-is, so an empty attribute yields an empty string rather than
            // defaultValue.
            if (typeof (T) == typeof (string))
                return (T) (object) att.Value;

            return ConvertUtilities.ChangeType(att.Value, defaultValue);
        }

        /// <summary>
        /// Same rules as the unqualified getter, matching on localName within namespaceURI.
        /// </summary>
        public virtual T GetAttributeValue<T>(string localName, string namespaceURI, T defaultValue)
        {
            if (localName == null)
                throw new ArgumentNullException("localName");

            if (Element == null)
                return defaultValue;

            XmlAttribute att = Element.Attributes[localName, namespaceURI];
            if (att == null)
                return defaultValue;

            if (typeof (T) == typeof (string))
                return (T) (object) att.Value;

            return ConvertUtilities.ChangeType(att.Value, defaultValue);
        }

        #region Write

        /// <summary>
        /// Opens the node's element with the CodeFluent prefix and namespace and the node's
        /// ElementName; WriteAttributes must follow before any child content is written.
        /// </summary>
        protected virtual void WriteStartElement(XmlWriter writer, ProjectSaveOptions options)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteStartElement(Constants.CodeFluentNamespacePrefix, ElementName, Constants.CodeFluentNamespaceUri);
        }

        /// <summary>
        /// True only for the part-path attribute used by GetPart and SetPart and for the last-user
        /// attribute, both in the CodeFluent namespace; any other name or namespace gives false.
        /// </summary>
        internal static bool IsXmlAttributeXmlInformational(XmlAttribute attribute)
        {
            if (attribute.NamespaceURI == Constants.CodeFluentNamespaceUri
                && (attribute.LocalName == ModelConstants.XmlAttributePrefix
                    || attribute.LocalName == ModelConstants.XmlLastUserAttributePrefix))
                return true;
            return false;
        }

        /// <summary>
        /// Attributes for which this returns true are dropped at the very start of WriteAttributes,
        /// before the preprocessing check, so the base rule keeps the part-path and last-user
        /// markers out of saved output.
        /// </summary>
        protected virtual bool MustNeverWriteAttribute(XmlAttribute attribute)
        {
            return IsXmlAttributeXmlInformational(attribute);
        }

        /// <summary>
        /// Empty extension point; overrides decide what, if anything, to write.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1820:TestForEmptyStringsUsingStringLength",
            Justification = "It's a huge perfo loss.")]
        protected virtual void WriteParentAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
        }

        /// <summary>
        /// Doubles the end character around each span that opens with a lone end character and
        /// closes with one not followed by another. With E as the end character, "ExE" appends E at
        /// index 0 and starts a span. At index 2 it appends the substring "Ex" and then EE, giving
        /// "EExEE". A doubled EE met outside a span is copied as a single E, and a span still open
        /// at the end is copied unchanged.
        /// </summary>
        public static string EscapePreprocessingValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            // Capacity covers the two extra characters of one doubled span; longer results simply
            // grow the builder.
            var sb = new StringBuilder(value.Length + 2);

            // Index of the opening end character of the current span, or -1 when outside one;
            // characters inside a span are not appended until the span closes.
            int start = -1;

            for (int i = 0; i < value.Length; i++)
            {
                if (start >= 0)
                {
                    if (value[i] == ModelConstants.PreprocessingEndChar &&
                        ((i + 1 < value.Length && value[i + 1] != ModelConstants.PreprocessingEndChar) ||
                         i + 1 == value.Length))
                    {
                        // copy
                        sb.Append(value.Substring(start, i - start));

                        // The substring already began with the opening character, which was also
                        // appended when the span started, so the opening side ends up doubled;
                        // these two appends double the closing side.
                        sb.Append(ModelConstants.PreprocessingEndChar);
                        sb.Append(ModelConstants.PreprocessingEndChar);

                        start = -1;
                    }
                }
                else
                {
                    if (value[i] == ModelConstants.PreprocessingEndChar)
                    {
                        // A doubled end character outside a span counts as already escaped: the
                        // index skips the first one, and only the second is appended below.
                        if (i + 1 < value.Length && value[i + 1] == ModelConstants.PreprocessingEndChar)
                            i++;
                        else
                            start = i;
                    }

                    sb.Append(value[i]);
                }
            }

            // For an unclosed span, the opening character was already appended, so only the text
            // after it is added, leaving the input unchanged.
            if (start >= 0)
                sb.Append(value.Substring(start + 1, value.Length - start - 1));

            return sb.ToString();
        }

        /// <summary>
        /// Runs the same scan as EscapePreprocessingValue but only reports whether at least one
        /// span closes. For example, "ExE" gives true, while "E", "EE" and "Exy" give false because
        /// no lone opening character is followed by a closing one. Null or empty input gives false.
        /// </summary>
        public static bool IsPreprocessingValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            bool start = false;

            for (int i = 0; i < value.Length; i++)
            {
                if (start)
                {
                    if (value[i] == ModelConstants.PreprocessingEndChar &&
                        ((i + 1 < value.Length && value[i + 1] != ModelConstants.PreprocessingEndChar) ||
                         i + 1 == value.Length))
                    {
                        return true;
                    }
                }
                else
                {
                    if (value[i] == ModelConstants.PreprocessingEndChar)
                    {
                        if (i + 1 < value.Length && value[i + 1] == ModelConstants.PreprocessingEndChar)
                            i++;
                        else
                            start = true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Picks the plain attributes that WriteAttributes copies verbatim. NotMerged and Default
        /// qualify when their value, converted with true as the default, comes out false. Every
        /// DomainName attribute qualifies, and any other name does not.
        /// </summary>
        internal static bool IsXmlAttributeDefault(XmlAttribute attribute)
        {
            if (attribute.LocalName == ModelAttributeNames.NotMerged
                || attribute.LocalName == "Default")
            {
                if (!ConvertUtilities.ChangeType(attribute.Value, true))
                    return true;
            }
            if (attribute.LocalName == "DomainName")
                return true;

            return false;
        }

        /// <summary>
        /// Order matters here: raw element attributes come first, then writingAttributesEvent
        /// subscribers, then reflected property values from WriteDefaultPropertyValue. That last
        /// step skips any name the NamespaceXmlWriter already holds, so a value copied from the
        /// element or written by a handler takes precedence over the property's own value.
        /// </summary>
        protected virtual void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // The wrapper records what has been written; both WriteDefaultPropertyValue and the
            // prefix pass below query it through IsAttributeWritten.
            var nsWriter = new NamespaceXmlWriter(writer);

            var prefixAttributes = new List<XmlAttribute>();

            foreach (XmlAttribute attribute in Element.Attributes)
            {
                if (MustNeverWriteAttribute(attribute))
                    continue;

                // Values holding a preprocessing span are written escaped whatever their
                // namespace, including the CodeFluent namespace that is otherwise skipped.
                if (IsPreprocessingValue(attribute.Value))
                {
                    nsWriter.WriteAttributeString(string.Empty, attribute.LocalName, attribute.NamespaceURI,
                        EscapePreprocessingValue(attribute.Value));
                }
                else
                {
                    // Other attributes in the CodeFluent namespace are not copied.
                    if (attribute.NamespaceURI == Constants.CodeFluentNamespaceUri)
                        continue;

                    if (attribute.NamespaceURI == string.Empty)
                    {
                        // Plain names without a colon are copied only when they start with
                        // ExamineFormat plus an underscore or pass IsXmlAttributeDefault. All
                        // other plain names are skipped here and reach the output only if a
                        // handler or WriteDefaultPropertyValue writes that name.
                        if (attribute.LocalName.IndexOf(':') < 0)
                        {
                            if (
                                attribute.LocalName.StartsWith(ModelAttributeNames.ExamineFormat + '_') || IsXmlAttributeDefault(attribute))
                            {
                                nsWriter.WriteAttributeString(string.Empty, attribute.LocalName, attribute.NamespaceURI,
                                    attribute.Value);
                            }
                        }
                        else
                        {
                            // Names containing a colon are copied and also remembered for the
                            // prefix pass that runs after the property values.
                            nsWriter.WriteAttributeString(string.Empty, attribute.LocalName, attribute.NamespaceURI,
                                attribute.Value);
                            prefixAttributes.Add(attribute);
                        }
                    }
                    else
                    {
                        // Attributes in any other namespace are copied as they are.
                        nsWriter.WriteAttributeString(string.Empty, attribute.LocalName, attribute.NamespaceURI,
                            attribute.Value);
                    }
                }
            }

            // Subscribers get the namespace-aware writer, so whatever they write also stops
            // WriteDefaultPropertyValue from writing the same name.
            XmlWriteEventHandler writeHandler = writingAttributesEvent;
            if (writeHandler != null)
                writeHandler(this, new XmlWriteEventArgs(nsWriter, options, null));

            WriteDefaultPropertyValue(nsWriter, options);

            // Export XML prefixed attributes.
            foreach (XmlAttribute attribute in prefixAttributes)
            {
                // For a colon-named attribute such as "a:b", the prefix is "a". If the wrapper has
                // not yet written that name in the same namespace, the element's attribute with
                // that local name is emitted with its own prefix. It goes straight to the
                // underlying writer rather than through the wrapper.
                int index = attribute.LocalName.IndexOf(':');
                if (index >= 0)
                {
                    string prefix = attribute.LocalName.Substring(0, index);

                    if (!nsWriter.IsAttributeWritten(attribute.NamespaceURI, prefix))
                    {
                        XmlAttribute att = Element.Attributes[prefix, attribute.NamespaceURI];
                        if (att != null)
                            writer.WriteAttributeString(att.Prefix, att.LocalName, att.NamespaceURI, att.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns whatever TryGetDefaultValue puts in its out argument. The success flag is
        /// discarded, so callers cannot tell a missing default from a default equal to that value.
        /// </summary>
        protected object GetDefaultPropertyValue(string propertyName)
        {
            object result;
            ModelValueAttribute.TryGetDefaultValue(this, propertyName, out result);
            return result;
        }

        /// <summary>
        /// Skips empty strings as well as null.
        /// </summary>
        protected void WriteAttributeIfNotNull(XmlWriter writer, string name, string value)
        {
            if (string.IsNullOrEmpty(value))
                return;

            writer.WriteAttributeString(name, value);
        }

        /// <summary>
        /// Writes only the lowercase "true"; a false value produces no attribute.
        /// </summary>
        protected void WriteAttributeIfTrue(XmlWriter writer, string name, bool value)
        {
            if (!value)
                return;

            writer.WriteAttributeString(name, value.ToString().ToLowerInvariant());
        }

        /// <summary>
        /// Writes each public instance property that carries ModelValueAttribute, under the node
        /// name that attribute gives it. Project must be set, or an internal exception carrying the
        /// node's trace is thrown. With AlwaysWrite the value is always written. Otherwise it is
        /// written only when a default is known and the value differs from it, so a property with
        /// no known default is omitted.
        /// </summary>
        private void WriteDefaultPropertyValue(NamespaceXmlWriter writer, ProjectSaveOptions options)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (Project == null)
                throw new CodeFluentInternalException("Project is null." + this.Trace());

            PropertyInfo[] infos = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            foreach (PropertyInfo pInfo in infos)
            {
                ModelValueAttribute valueAttribute = AssemblyUtilities.GetPropertyAttribute<ModelValueAttribute>(this,
                    pInfo.Name, BindingFlags.Public | BindingFlags.Instance);
                if (valueAttribute == null)
                    continue;

                // skip attribute if it has already been written
                if (writer.IsAttributeWritten(null, valueAttribute.GetNodeName(pInfo.Name)))
                    continue;

                var value = pInfo.GetValue(this, null);

                bool mustWrite = true;

                if (!valueAttribute.AlwaysWrite)
                {
                    object defaultValue;
                    if (ModelValueAttribute.TryGetDefaultValue(this, pInfo.Name, out defaultValue))
                    {
                        // A null value with a null default writes nothing. A null value against a
                        // non-null default is still written, and Convert.ToString turns it into an
                        // empty string.
                        if (value == null)
                        {
                            //If Both are null, do not write anything
                            if (defaultValue == null)
                                mustWrite = false;
                        }
                        else if (defaultValue == null)
                        {
                            mustWrite = true;
                        }
                        else
                        {
                            // Non-null values are compared with the default comparer for the
                            // property's declared type. For example, a bool property defaulting to
                            // false is omitted while false and written as "true" once set. An
                            // ArgumentException from the comparison is rethrown wrapped, naming
                            // both values' types.
                            IEqualityComparer comparer = ConvertUtilities.GetDefaultEqualityComparer(pInfo.PropertyType);
                            try
                            {
                                mustWrite = !comparer.Equals(value, defaultValue);
                            }
                            catch (ArgumentException ex)
                            {
                                throw new CodeFluentInternalException(
                                    "Unable to write attribute " + (value != null ? value.GetType().FullName : "?") +
                                    " value=" + value +
                                    " default=" + (defaultValue != null ? defaultValue.GetType().FullName : "?") +
                                    " value=" + defaultValue, ex);
                            }
                        }
                    }
                    else
                    {
                        mustWrite = false;
                    }
                }

                if (mustWrite)
                {
                    // Booleans are written as lowercase "true" or "false" regardless of
                    // WriteAsLowerCase.
                    if (value is bool)
                        writer.WriteAttributeString(valueAttribute.GetNodeName(pInfo.Name),
                            value.ToString().ToLowerInvariant());
                    else
                    {
                        string stringValue;
                        // Other values are formatted with the persistence format provider, and
                        // WriteAsLowerCase lowers them with the project's culture. The result is
                        // escaped if it holds a preprocessing span, matching what WriteAttributes
                        // does for raw attributes.
                        if (valueAttribute.WriteAsLowerCase)
                        {
                            stringValue = Convert.ToString(value, GalreToPersistence.StringAttributeFormatProvider).ToLower(Project.Culture);
                        }
                        else
                        {
                            stringValue = Convert.ToString(value, GalreToPersistence.StringAttributeFormatProvider);
                        }
                        if (IsPreprocessingValue(stringValue))
                            stringValue = EscapePreprocessingValue(stringValue);
                        writer.WriteAttributeString(valueAttribute.GetNodeName(pInfo.Name), stringValue);
                    }
                }
            }
        }

        /// <summary>
        /// Static entry point that calls the node's WriteAsParent with the children to skip; node
        /// is dereferenced directly, so it must not be null.
        /// </summary>
        internal static bool WriteAsParentInternal(Node node, XmlWriter writer, ProjectSaveOptions options,
            Node[] childrenToSkip)
        {
            return node.WriteAsParent(writer, options, childrenToSkip);
        }

        /// <summary>
        /// Same pattern for Write; its result is passed through unchanged.
        /// </summary>
        internal static bool WriteInternal(Node node, XmlWriter writer, ProjectSaveOptions options)
        {
            return node.Write(writer, options);
        }

        /// <summary>
        /// Maps an object to a help page file name by type tests in a fixed order, returning null
        /// for null input and an empty string when nothing matches. Component wrappers are
        /// unwrapped recursively first. Within a type, the more specific flags are tested first. A
        /// lightweight entity gets the lightweight page even if it also has a directory entity
        /// type, and a collection-key property matches before the plain key test.
        /// </summary>
        public static string GetHelpUrl(object node)
        {
            if (node == null)
                return null;

            var component = node as IComponentWrapper;
            if (component != null)
                return GetHelpUrl(component.Component);

            var entity = node as Entity;
            if (entity != null)
            {
                if (entity.IsLightWeight)
                    return "conhelp_entity_lw.htm";
                if (entity.DirectoryEntityType != GalreTo.Model.Security.DirectoryEntityType.Undefined)
                    return "conhelp_entity_dir.htm";
                return "conhelp_entity.htm";
            }
            var property = node as Property;
            if (property != null)
            {
                if (property.IsCollectionKey)
                    return "conhelp_property_colkey.htm";
                if (property.IsKey)
                    return "conhelp_property_key.htm";
                if (property.IsBinaryLargeObject)
                    return "conhelp_property_blob.htm";
                return "conhelp_property.htm";
            }
            // Method pages depend on MethodType. Paired types such as Snippet and SetSnippet share
            // a page, Count uses the get page, and unlisted types fall to the general method page.
            var method = node as Method;
            if (method != null)
            {
                switch (method.MethodType)
                {
                    case MethodType.Snippet:
                    case MethodType.SetSnippet:
                        return "conhelp_method_source.htm";
                    case MethodType.BodySnippet:
                    case MethodType.SetBodySnippet:
                        return "conhelp_method_source_body.htm";
                    case MethodType.Count:
                        return "conhelp_method_get.htm";
                    case MethodType.Delete:
                        return "conhelp_method_delete.htm";
                    case MethodType.Load:
                        return "conhelp_method_load.htm";
                    case MethodType.SetLoad:
                        return "conhelp_method_set.htm";
                    case MethodType.Raw:
                        return "conhelp_method_raw.htm";
                    case MethodType.Rule:
                        return "conhelp_method_rule.htm";
                    case MethodType.Search:
                        return "conhelp_method_search.htm";
                    default:
                        return "conhelp_method.htm";
                }
            }
            // Rule pages depend on the runtime type of rule.Instance, and validate rules are
            // further split by ValidationType. Any other instance gets the general rule page.
            Rule rule = node as Rule;
            if (rule != null)
            {
                if (rule.Instance is EntityEventRule)
                    return "conhelp_rule_entity.htm";
                if (rule.Instance is PropertyEventRule)
                    return "conhelp_rule_property.htm";
                if (rule.Instance is MethodEventRule)
                    return "conhelp_rule_method.htm";
                if (rule.Instance is TransactionRule)
                    return "conhelp_rule_transaction.htm";
                if (rule.Instance is ImplementsRule || rule.Instance is SetImplementsRule)
                    return "conhelp_rule_implements.htm";
                if (rule.Instance is PrincipalPermissionRule)
                    return "conhelp_rule_ppermission.htm";
                var ruleValidate = rule.Instance as TypedObjectValidateRule;
                if (ruleValidate != null)
                {
                    switch (ruleValidate.ValidationType)
                    {
                        case TypedObjectValidationType.Compare:
                            return "conhelp_rule_validate_compare.htm";
                        case TypedObjectValidationType.Custom:
                            return "conhelp_rule_validate_custom.htm";
                        case TypedObjectValidationType.Email:
                            return "conhelp_rule_validate_email.htm";
                        case TypedObjectValidationType.Luhn:
                            return "conhelp_rule_validate_luhn.htm";
                        case TypedObjectValidationType.Object:
                            return "conhelp_rule_validate_object.htm";
                        case TypedObjectValidationType.RegularExpression:
                            return "conhelp_rule_validate_regexp.htm";
                        case TypedObjectValidationType.String:
                            return "conhelp_rule_validate_string.htm";
                        case TypedObjectValidationType.Url:
                            return "conhelp_rule_validate_url.htm";
                        default:
                            return "conhelp_rule_validate.htm";
                    }
                }
                return "conhelp_rule.htm";
            }
            View view = node as View;
            if (view != null)
                return "conhelp_view.htm";
            Message message = node as Message;
            if (message != null)
                return "conhelp_message.htm";
            Enumeration enumeration = node as Enumeration;
            if (enumeration != null)
                return "conhelp_enumeration.htm";
            // The remaining types map one to one, except that Producer and SubProducer share the
            // generator page and UserType and Reference share the user data type page.
            if (node is Instance)
                return "conhelp_instance.htm";
            if (node is Project)
                return "conhelp_project.htm";
            if (node is INamingConvention)
                return "conhelp_namingconvention.htm";
            if (node is System.Type)
                return "conhelp_type.htm";
            if (node is GalreTo.Model.Common.Packaging.Part)
                return "conhelp_modelfile.htm";
            if (node is Namespace)
                return "conhelp_namespace.htm";
            if (node is Category)
                return "conhelp_category.htm";
            if (node is Relation)
                return "conhelp_relation.htm";
            if (node is Schema)
                return "conhelp_schema.htm";
            if (node is Producer)
                return "conhelp_generator.htm";
            if (node is UserType)
                return "conhelp_datatypes_user.htm";
            if (node is Reference)
                return "conhelp_datatypes_user.htm";
            if (node is Store)
                return "conhelp_datasource.htm";
            if (node is SubProducer)
                return "conhelp_generator.htm";
            if (node is Pattern)
                return "conhelp_transformation.htm";
            if (node is Importer)
                return "conhelp_import.htm";
            // IHelpProvider is asked only after every built-in type test has failed, so an object
            // matching one of those tests never reaches its own provider.
            var provider = node as IHelpProvider;
            if (provider != null)
                return provider.GetHelpUrl(node);
            return string.Empty;
        }

        #endregion
    }
}
