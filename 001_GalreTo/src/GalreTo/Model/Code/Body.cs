/*
 * Models a method body stored as an XML element under a Method, View or ViewProperty, keeping its
 * language, text, raw text and check level as attributes on that element and caching the text
 * values in fields. BodyTransform is the shared reader: it takes an attribute, or the element's
 * inner text for original text, then rewrites namespace placeholders and trims them according to
 * the element's formatBody and trim attributes. IsEquivalent, GetText and GetRawText all load
 * through it, so comparisons and property reads see the same transformed strings.
 * TransformRawNames scans body text for names wrapped in the raw-name marker and resolves each one
 * to a naming-convention name, entity, view, property, view property or enumeration value. It
 * hands each resolved item to a name transformer, and on any resolution failure it calls
 * Project.Throw and returns the text unchanged. BodyTrim and BodyCfql map the same placeholders in
 * opposite directions.
 */
using System;
using System.Xml;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common;
using System.Text;
using System.Globalization;
using GalreTo.Runtime;
using GalreTo.Model.Code;
using GalreTo.Model.Persistence;
using System.ComponentModel.Design.Serialization;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Model.Naming;

namespace GalreTo.Model.Code
{
    /// <summary>
    /// Defines a method body represented by source code in a given language (C#, Java, ...). <see cref="BodyCollection"/>.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public sealed class Body : KeyNode<string>, IDisplayNamedObject
    {
        #region Fields (14)

        /// <summary>
        /// Element name returned by ElementName for every body.
        /// </summary>
        internal const string ElementNodeName = "body";

        /// <summary>
        /// Represents raw code with no specified language. For example: "a value = 0;".
        /// </summary>
        public const string UnspecifiedLanguage = "Unspecified";

        private View _view;
        /// <summary>
        /// Cache for Text; null means the value has not yet been loaded from the element.
        /// </summary>
        private string _text;
        /// <summary>
        /// Cache for RawText, loaded lazily from the element; because it is internal, other types
        /// in the assembly can read or reset it directly.
        /// </summary>
        internal string RawText_;
        /// <summary>
        /// Counter handed out by GetNextIndex; it starts at zero and only ever grows.
        /// </summary>
        private int _nextIndex;
        private bool _isRaw;
        private ViewProperty _viewProperty;
        private Method _method;
        /// <summary>
        /// Undefined means the level has not been computed yet; the CheckLevel getter resolves it
        /// lazily and stores the result here.
        /// </summary>
        private CheckLevel _checkLevel = CheckLevel.Undefined;
        #endregion

        #region Constructors (4)

        /// <summary>
        /// Body owned by a method: only Method is set, so ParentNode returns the method.
        /// </summary>
        internal Body(Method method, int index, XmlElement element)
            : base(method, index, element)
        {
            Method = method;
        }

        /// <summary>
        /// Assigns the field rather than the View property, so building from XML does not call
        /// BuildBodyCode the way the View setter does.
        /// </summary>
        internal Body(View view, int index, XmlElement element)
            : base(view, index, element)
        {
            _view = view;
        }

        /// <summary>
        /// Body owned by a view property: Method and View stay null, so ParentNode returns null for
        /// this body.
        /// </summary>
        internal Body(ViewProperty viewProperty, int index, XmlElement element)
            : base(viewProperty, index, element)
        {
            ViewProperty = viewProperty;
        }

        /// <summary>
        /// Creates an instance of the <see cref="Body"/> type.
        /// </summary>
        public Body()
        {
            // Key, Name and ModelId all derive from Language, so a new body starts keyed as the
            // unspecified language.
            this.Language = UnspecifiedLanguage;
        }

        #endregion

        #region Properties (40)

        /// <summary>
        /// Gets the key for this <see cref="Node"/> if there is one (<see cref="Language"/>).
        /// </summary>
        /// <value>The key of the <see cref="Node"/> if there is one; otherwise <c>null</c>. This value is always case-sensitive (<see cref="StringComparison.Ordinal"/>).</value>
        public override string Key
        {
            get
            {
                // Name and ModelId return the same value, so within one parent each language can
                // identify only one body.
                return this.Language;
            }
        }

        internal override int GetNextIndex(Node child)
        {
            // Ignores the child and post-increments the counter, so successive calls return 0, 1,
            // 2 and so on for this body.
            return _nextIndex++;
        }

        /// <summary>
        /// Gets the XML element name for this <see cref="Node"/>.
        /// </summary>
        /// <value>A <see cref="String"/> representing the XML element name for this node.</value>
        public override string ElementName
        {
            get
            {
                return ElementNodeName;
            }
        }

        /// <summary>
        /// Checks whether an XML element describes the same body by comparing language, then text,
        /// then original raw text, stopping at the first difference; every string comparison
        /// ignores case.
        /// </summary>
        internal bool IsEquivalent(XmlElement element)
        {
            // A missing or empty language attribute skips the language check, so an element
            // without a language can match a body in any language.
            string language = XmlUtilities.GetAttribute(element, ModelAttributeNames.Language, string.Empty);
            if (language != string.Empty && string.Compare(language, this.Language, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            // Reads text the same way the Text getter does (the Text attribute, falling back to
            // RawText, formatted with the project's default namespace), so both sides of the
            // comparison were transformed alike.
            string rawText = BodyTransform(this.Project, element, ModelAttributeNames.Text, false, false, this.Project.DefaultNamespace);
            if (string.IsNullOrEmpty(rawText))
                rawText = BodyTransform(this.Project, element, ModelAttributeNames.RawText, false, false, this.Project.DefaultNamespace);
            if (string.Compare(rawText, this.Text, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            // Uses the same arguments as GetRawText, including the inner-text fallback and
            // recursion into child nodes, so the value lines up with what RawText returns.
            string originalRawText = BodyTransform(this.Project, element, ModelAttributeNames.OriginalRawText, true, true, this.Project.DefaultNamespace);
            if (string.IsNullOrEmpty(originalRawText))
                originalRawText = BodyTransform(this.Project, element, ModelAttributeNames.OriginalText, true, true, this.Project.DefaultNamespace);
            if (string.Compare(originalRawText, this.RawText, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            return true;
        }

        /// <summary>
        /// Appends the text of leaf children (text, CDATA, entity reference and whitespace nodes)
        /// in document order. Children that have their own children are visited only when
        /// includeCDATA is true. For example, for a body holding a CDATA section "x" followed by an
        /// element containing "y", the result is "x" when includeCDATA is false and "xy" when it is
        /// true.
        /// </summary>
        private static void GetInnerText(XmlNode parentNode, StringBuilder output, bool includeCDATA)
        {
            for (XmlNode node = parentNode.FirstChild; node != null; node = node.NextSibling)
            {
                if (node.FirstChild == null)
                {
                    if (node.NodeType == XmlNodeType.Text || node.NodeType == XmlNodeType.CDATA || node.NodeType == XmlNodeType.EntityReference || node.NodeType == XmlNodeType.Whitespace)
                        output.Append(node.InnerText);
                }
                else
                {
                    if (includeCDATA)
                        GetInnerText(node, output, true);
                }
            }
        }

        internal static string BodyTransform(Project project, XmlElement element, string name, bool originalText, bool doNotFormat, string defaultNamespace)
        {
            // Passes defaultTransform as false, so namespace formatting and trimming both apply.
            return BodyTransform(project, element, name, originalText, doNotFormat, false, defaultNamespace);
        }

        /// <summary>
        /// Reads a body string from the named attribute. When originalText is set and the attribute
        /// is absent, it falls back to the element's inner text, and doNotFormat then only decides
        /// whether nested nodes are included. Unless defaultTransform is set, it then applies the
        /// formatBody substitutions and the trim step, each enabled by its attribute and defaulting
        /// to true.
        /// </summary>
        internal static string BodyTransform(Project project, XmlElement element, string name, bool originalText, bool doNotFormat, bool defaultTransform, string defaultNamespace)
        {
            bool includeCDATA = !defaultTransform;
            string value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, name, includeCDATA, (string)null), true);
            if (value == null)
            {
                // Only original-text reads fall back to inner text; the other reads return null
                // when the attribute is missing.
                if (originalText)
                {
                    // search CDATA section for original text
                    StringBuilder text = new StringBuilder();
                    GetInnerText(element, text, doNotFormat);
                    value = ConvertUtilities.Nullify(text.ToString(), true);
                }
            }
            if (value != null && !defaultTransform)
            {
                bool formatBody = XmlUtilities.GetAttribute(element, ModelAttributeNames.FormatBody, true);
                // Net effect of the four replacements, with P the project namespace and D the
                // requested one: occurrences of P (only when D differs from P) and of
                // CustomNamespace end up as D. PrettyCustomNamespace and Setup.DefaultNamespace
                // both end up as CustomNamespace. The order matters, because each step feeds the
                // next.
                if (formatBody)
                {
                    // With no project, or when the requested namespace is the project's own,
                    // project-namespace occurrences are left as they are.
                    if (project != null && defaultNamespace != project.DefaultNamespace)
                        value = value.Replace(project.DefaultNamespace, ModelConstants.Setup.CustomNamespace);
                    value = value.Replace(ModelConstants.Setup.PrettyCustomNamespace, ModelConstants.Setup.DefaultNamespace);
                    value = value.Replace(ModelConstants.Setup.CustomNamespace, defaultNamespace);
                    value = value.Replace(ModelConstants.Setup.DefaultNamespace, ModelConstants.Setup.CustomNamespace);
                }
            }
            // Trimming runs even when formatBody is false; a null value passes through BodyTrim
            // unchanged.
            if (!defaultTransform && XmlUtilities.GetAttribute(element, ModelAttributeNames.Trim, true))
            {
                value = BodyTrim(value);
            }
            return value;
        }

        /// <summary>
        /// Replaces PrettyCustomNamespace with DotInternal first, then CustomNamespace with
        /// Setup.DefaultNamespace; null is returned as is.
        /// </summary>
        internal static string BodyTrim(string value)
        {
            if (value == null)
                return value;
            return value.Replace(ModelConstants.Setup.PrettyCustomNamespace, ModelConstants.Setup.DotInternal).Replace(ModelConstants.Setup.CustomNamespace, ModelConstants.Setup.DefaultNamespace);
        }

        /// <summary>
        /// Removes the carriage returns of a snippet (lines end with line feeds only).
        /// </summary>
        internal static string RemoveCr(string value)
        {
            if (value == null)
                return value;
            // For example, "a\r\nb" becomes "a\nb"; a lone carriage return is removed entirely, so
            // "a\rb" becomes "ab".
            return value.Replace("\r", string.Empty);
        }

        /// <summary>
        /// Wraps a name in the raw-name markers, so TransformRawNames resolves it.
        /// </summary>
        internal static string PrepareRawName(string name)
        {
            // An empty name yields two adjacent markers, which TransformRawNames treats as one
            // escaped literal marker rather than as a name.
            return ModelConstants.Setup.RawText + name + ModelConstants.Setup.RawText;
        }

        /// <summary>
        /// Maps the placeholders in the opposite direction to BodyTrim: DotInternal becomes
        /// PrettyCustomNamespace, and Setup.DefaultNamespace becomes CustomNamespace; null passes
        /// through.
        /// </summary>
        internal static string BodyCfql(string value)
        {
            if (value == null)
                return value;
            return value.Replace(ModelConstants.Setup.DotInternal, ModelConstants.Setup.PrettyCustomNamespace).Replace(ModelConstants.Setup.DefaultNamespace, ModelConstants.Setup.CustomNamespace);
        }

        /// <summary>
        /// Gets or sets whether the method body is raw SQL or not.
        /// </summary>
        [Category("Model"), ModelLevel(ModelLevel.Expert)]
        [Description("Determines if the body contains raw SQL code.")]
        [DisplayName("Is Raw")]
        /// <summary>
        /// Gets or sets the table alias the body's statement gives its source, or null.
        /// </summary>
        internal string TableAlias { get; set; }

        /// <summary>
        /// Only code inside the assembly can change this flag; public callers can only read it.
        /// </summary>
        public bool IsRaw
        {
            get
            {
                return _isRaw;
            }
            internal set
            {
                _isRaw = value;
            }
        }

        /// <summary>
        /// Gets the parent <see cref="IBodyCollectionNode"/> for this <see cref="Body"/>.
        /// </summary>
        [Browsable(false)]
        public IBodyCollectionNode ParentNode
        {
            get
            {
                // A method owner takes precedence over a view; bodies owned by a view property, or
                // built with the parameterless constructor, return null.
                if (this.Method != null)
                    return this.Method;
                else
                    return this.View;
            }
        }

        /// <summary>
        /// Gets the parent <see cref="ViewProperty"/> for this <see cref="Body"/>.
        /// </summary>
        [Browsable(false)]
        public ViewProperty ViewProperty
        {
            get
            {
                return _viewProperty;
            }
            // Only the view-property constructor sets this.
            private set
            {
                _viewProperty = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="Method"/> containing this <see cref="Body"/> instance.
        /// </summary>
        [Browsable(false)]
        public Method Method
        {
            get
            {
                return _method;
            }
            internal set
            {
                _method = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="View"/> containing this <see cref="Body"/> instance.
        /// </summary>
        [Browsable(false)]
        public View View
        {
            [DebuggerStepThrough]
            get
            {
                return _view;
            }
            internal set
            {
                // Assigning a non-null view makes the view build its code for this body from the
                // body's element; assigning null only clears the field.
                _view = value;
                if (_view != null)
                    _view.BuildBodyCode(this, this.Element);
            }
        }

        /// <summary>
        /// Gets or sets whether namespaces must be formatted.
        /// </summary>
        [Category("Production"), ModelLevel(ModelLevel.Advanced)]
        [ModelValue(true, NodeName = "formatBody")]
        [Description("Determines if the '{0}' string sequence must be replaced with the project default namespace.")]
        [DisplayName("Format Body")]
        public bool MustFormatBody
        {
            get
            {
                // The attribute defaults to true when it is absent; the setter writes "true" or
                // "false" in lowercase.
                return XmlUtilities.GetAttribute(Element, "formatBody", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "formatBody", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets the body name.
        /// </summary>
        /// <value>The body name.</value>
        [Category("Model"), ModelLevel(ModelLevel.Advanced)]
        [Description("Defines the body name.")]
        [DisplayName("Name")]
        public string Name
        {
            get
            {
                // The body name is simply its language.
                return this.Language;
            }
        }

        /// <summary>
        /// Gets the model identifier.
        /// </summary>
        /// <value>The model identifier.</value>
        public override string ModelId
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Splits a component of the form name, parameter-start marker, format, parameter-end
        /// marker into (name, format). It uses the last start marker and the first end marker after
        /// it, and discards anything after the end marker. With no start marker, or no end marker
        /// after it, the result is (name, null); a null input gives (null, null).
        /// </summary>
        private static Pair<string, string> GetNameFormat(string name)
        {
            if (name == null)
                return new Pair<string, string>(null, null);
            int indexStart = name.LastIndexOf(ModelConstants.Setup.ParameterStart);
            if (indexStart < 0)
                return new Pair<string, string>(name, null);
            int indexEnd = name.IndexOf(ModelConstants.Setup.ParameterEnd, indexStart + 1);
            if (indexEnd < 0)
                return new Pair<string, string>(name, null);
            return new Pair<string, string>(name.Substring(0, indexStart), name.Substring(indexStart + 1, indexEnd - indexStart - 1));
        }

        /// <summary>
        /// Parses a name/value.
        /// </summary>
        /// <param name="entity">The entity context.</param>
        /// <param name="text">The name/value to parse.</param>
        /// <returns>The parsed object.</returns>
        public static IDisplayNamedObject ParseText(Entity entity, string text)
        {
            // Both arguments are required; parsing itself is done by QueryParser.
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (text == null)
                throw new ArgumentNullException("text");
            return QueryParser.Parse(entity, text, true);
        }

        /// <summary>
        /// Transforms raw-SQL names.
        /// </summary>
        /// <param name="project">The include project reference.</param>
        /// <param name="context">The node context.</param>
        /// <param name="text">The raw name to transform.</param>
        /// <param name="language">The target language.</param>
        /// <returns>The transformed name.</returns>
        public static string TransformRawNames(Project project, Node context, string text, string language)
        {
            // A null project throws, but null text is returned as null without any resolution.
            if (project == null)
                throw new ArgumentNullException("project");
            if (text == null)
                return text;

            // Literal characters are appended to clrEnd here; the same builder is handed to the
            // transformer, and its final content is what this method returns.
            StringBuilder clrEnd = new StringBuilder();
            INameTransformer transformer = BaseNameTransformer.GetNameTransformer(project, context, text, language, clrEnd);
            // The transformer may rewrite the text and language, and the scan below works on its
            // values, not on the arguments.
            text = transformer.Text;
            language = transformer.Language;

            // Only a Method or View context lets a first component name a property of the
            // context's entity instead of an entity.
            Method method = context as Method;
            View view = context as View;

            // State machine: isName is true between an opening marker and its closing marker, and
            // carry collects the characters in between.
            bool isName = false;
            StringBuilder carry = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                if (isName)
                {
                    // A closing marker ends the name. Its components, split by ValuesSeparator,
                    // are read as entity, view and property, each optionally carrying a format.
                    // For example, components Customer, empty and Name select the Customer entity
                    // with no view and its Name property.
                    if (c == ModelConstants.Setup.RawText)
                    {
                        string cfql = carry.ToString();
                        string[] components = cfql.Split(ModelConstants.Setup.ValuesSeparator);
                        Pair<string, string> nameFormat = new Pair<string, string>();
                        Entity entity = null;
                        Pair<string, string> viewFormat = new Pair<string, string>();
                        View aView = null;
                        Pair<string, string> propertyFormat = new Pair<string, string>();
                        Property property = null;
                        ViewProperty viewProperty = null;
                        EnumerationValue evalue = null;
                        string cfqlName = null;
                        string propertyFullPersistenceName = null;

                        // Split always returns at least one element, so this block runs for every
                        // name.
                        if (components.Length > 0)
                        {
                            nameFormat = GetNameFormat(components[0]);
                            // A blank first component followed by a second one means the second
                            // component is passed through the project's naming convention and
                            // emitted as is, skipping all entity lookups.
                            if (nameFormat.First != null && nameFormat.First.Trim().Length == 0 && components.Length > 1)
                            {
                                cfqlName = BaseNamingConvention.GetName(project.NamingConvention, components[1]);
                            }
                            else
                            {
                                // Resolution order when no entity matches: a property of the
                                // method's entity, then a property of the view's entity, then an
                                // enumeration value written as Enumeration.Value.
                                entity = project.Entities.Find(nameFormat.First);
                                if (entity == null)
                                {
                                    // A bare property name binds entity to the context's entity
                                    // and fills propertyFormat, so with a single component it is
                                    // emitted later by the property branch.
                                    if (method != null && method.Entity != null && method.Entity.AllProperties[nameFormat.First] != null)
                                    {
                                        propertyFormat.First = nameFormat.First;
                                        propertyFormat.Second = nameFormat.Second;
                                        property = method.Entity.AllProperties[nameFormat.First];
                                        entity = method.Entity;

                                        if (!property.IsPersistent)
                                        {
                                            Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongNotPersistentPropertyMessage(text, carry, entity.ClrFullTypeName, propertyFormat.First)));
                                            return text;
                                        }

                                        propertyFullPersistenceName = property.FullPersistenceName;

                                        // For a key property declared on another entity, when the
                                        // current entity is project-derived, the name is rebuilt
                                        // from the current table's columns for that property.
                                        if (!property.Entity.IsEquivalent(entity) && entity.IsProjectDerived && property.IsKey)
                                            propertyFullPersistenceName = Property.GetPersistenceColumnsName(entity.Table.Columns.GetEntityColumns(property), true);
                                    }
                                    else if (view != null && view.Entity != null && view.Entity.AllProperties[nameFormat.First] != null)
                                    {
                                        propertyFormat.First = nameFormat.First;
                                        propertyFormat.Second = nameFormat.Second;
                                        property = view.Entity.AllProperties[nameFormat.First];
                                        entity = view.Entity;

                                        if (!property.IsPersistent)
                                        {
                                            Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongNotPersistentPropertyMessage(text, carry, entity.ClrFullTypeName, propertyFormat.First)));
                                            return text;
                                        }

                                        propertyFullPersistenceName = property.FullPersistenceName;

                                        if (!property.Entity.IsEquivalent(entity) && entity.IsProjectDerived && property.IsKey)
                                            propertyFullPersistenceName = Property.GetPersistenceColumnsName(entity.Table.Columns.GetEntityColumns(property), true);
                                    }
                                    else
                                    {
                                        // Splits at the last dot; for example, Color.Red looks up
                                        // the enumeration Color (ignoring case) and its value Red.
                                        // With no dot, a dot at position zero or an unknown
                                        // enumeration, evalue stays null and the wrong-entity
                                        // error is raised.
                                        string enumName = nameFormat.First;
                                        int enumIndex = enumName.LastIndexOf('.');
                                        if (enumIndex > 0)
                                        {
                                            string enumValue = enumName.Substring(enumIndex + 1);
                                            enumName = enumName.Substring(0, enumIndex);
                                            Enumeration edefinition = project.Enumerations.Find(enumName, StringComparison.OrdinalIgnoreCase);
                                            if (edefinition != null)
                                            {
                                                evalue = edefinition.Values[enumValue];
                                                if (evalue == null)
                                                {
                                                    Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongEnumValueMessage(text, carry, nameFormat.First)));
                                                    return text;
                                                }
                                            }
                                        }

                                        if (evalue == null)
                                        {
                                            Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongEntityMessage(text, carry, nameFormat.First)));
                                            return text;
                                        }
                                    }
                                }
                                // Outside the enumeration case an entity has been found at this
                                // point, and it must either have a table or be lightweight.
                                if (evalue == null && entity.Table == null && !entity.IsLightWeight)
                                {
                                    Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongEntityWithNoPhysicalStorageMessage(text, carry, entity.ClrFullTypeName)));
                                    return text;
                                }
                            }
                        }
                        // Everything from here to the output step is skipped for naming-convention
                        // names.
                        if (cfqlName == null)
                        {
                            // An empty second component means no view, so a property component is
                            // looked up on the entity itself.
                            if (components.Length > 1 && components[1].Length > 0)
                            {
                                viewFormat = GetNameFormat(components[1]);
                                aView = entity.Views[viewFormat.First];
                                if (aView == null)
                                {
                                    Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongViewMessage(text, carry, entity.ClrFullTypeName, viewFormat.First)));
                                    return text;
                                }
                                if (aView.PersistenceView == null)
                                {
                                    Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongNotPersistentViewMessage(text, carry, entity.ClrFullTypeName, viewFormat.First)));
                                    return text;
                                }
                            }

                            if (components.Length > 2)
                            {
                                // The property component is resolved against the view's properties
                                // when a view was named, otherwise against the entity's
                                // properties.
                                propertyFormat = GetNameFormat(components[2]);
                                if (aView != null)
                                {
                                    viewProperty = aView.Properties[propertyFormat.First];
                                    if (viewProperty == null)
                                    {
                                        Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongViewPropertyMessage(text, carry, entity.ClrFullTypeName, aView.Name, propertyFormat.First)));
                                        return text;
                                    }
                                    if (!viewProperty.IsPersistent)
                                    {
                                        Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongNotPersistentViewPropertyMessage(text, carry, entity.ClrFullTypeName, aView.Name, propertyFormat.First)));
                                        return text;
                                    }
                                }
                                else
                                {
                                    property = entity.AllProperties[propertyFormat.First];
                                    if (property == null)
                                    {
                                        Property parentProperty;
                                        // When the name is not a direct property, a path of the
                                        // form Parent, separator, Child is tried through a
                                        // lightweight related entity, and the matching lightweight
                                        // column name is used if one is found.
                                        property = FindLightWeightProperty(entity, propertyFormat.First, out parentProperty);
                                        if (property != null)
                                        {
                                            Column lightWeightColumn = entity.Table.Columns.GetLightWeightColumn(parentProperty, property);
                                            if (lightWeightColumn != null)
                                            {
                                                propertyFullPersistenceName = lightWeightColumn.Name;
                                            }
                                        }
                                    }
                                    if (property == null)
                                    {
                                        Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongPropertyMessage(text, carry, entity.ClrFullTypeName, propertyFormat.First)));
                                        return text;
                                    }
                                    if (!property.IsPersistent)
                                    {
                                        Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongNotPersistentPropertyMessage(text, carry, entity.ClrFullTypeName, propertyFormat.First)));
                                        return text;
                                    }
                                    // Keeps a lightweight column name found above instead of
                                    // overwriting it with the property's own persistence name.
                                    if (propertyFullPersistenceName == null)
                                    {
                                        propertyFullPersistenceName = property.FullPersistenceName;
                                    }
                                    if (!property.Entity.IsEquivalent(entity) && entity.IsProjectDerived && property.IsKey)
                                        propertyFullPersistenceName = Property.GetPersistenceColumnsName(entity.Table.Columns.GetEntityColumns(property), true);
                                }
                            }
                        }

                        // Output choice in priority order: naming-convention name, property or
                        // view property with the Full format, view, property, enumeration value,
                        // and finally the entity's table. Comparison with Full ignores case, and a
                        // null format never matches it.
                        if (cfqlName != null)
                        {
                            transformer.AppendFinalName(cfqlName);
                        }
                        else if (property != null && string.Compare(propertyFormat.Second, ModelConstants.Setup.Full, true) == 0)
                        {
                            // specific override for full
                            transformer.AppendFullPersistenceName(property, propertyFullPersistenceName);
                        }
                        else if (viewProperty != null && string.Compare(propertyFormat.Second, ModelConstants.Setup.Full, true) == 0)
                        {
                            // specific override for full
                            transformer.AppendFullPersistenceName(viewProperty, viewProperty.FullPersistenceName);
                        }
                        else if (aView != null)
                        {
                            if (viewProperty != null)
                            {
                                // With no format the view property's full persistence name is
                                // emitted; any other format string is passed to AppendFormat.
                                if (propertyFormat.Second == null)
                                {
                                    transformer.AppendFullPersistenceName(viewProperty, viewProperty.FullPersistenceName);
                                }
                                else
                                {
                                    transformer.AppendFormat(propertyFormat.Second, viewProperty);
                                }
                            }
                            else
                            {
                                if (aView.PersistenceView == null)
                                {
                                    Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongViewNotPersistentViewMessage(text, carry, entity.ClrFullTypeName, aView.Name)));
                                    return text;
                                }
                                // Three forms for a view: no format emits its persistence view
                                // name, the Columns format emits its column list, and any other
                                // format is applied as a format string.
                                if (viewFormat.Second == null)
                                {
                                    transformer.AppendName(aView.PersistenceView);
                                }
                                else if (string.Compare(viewFormat.Second, ModelConstants.Setup.Columns, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    transformer.AppendColumns(aView.PersistenceView);
                                }
                                else
                                {
                                    transformer.AppendFormat(viewFormat.Second, aView.PersistenceView);
                                }
                            }
                        }
                        else if (property != null)
                        {
                            if (propertyFormat.Second == null)
                            {
                                transformer.AppendFullPersistenceName(property, propertyFullPersistenceName);
                            }
                            else
                            {
                                transformer.AppendFormat(propertyFormat.Second, property);
                            }
                        }
                        else if (evalue != null)
                        {
                            // An enumeration value without a format is emitted by name when it has
                            // no typed value; otherwise the default parameter format is applied to
                            // it.
                            if (nameFormat.Second == null)
                            {
                                if (evalue.TypedValue == null)
                                {
                                    transformer.AppendName(evalue);
                                }
                                else
                                {
                                    transformer.AppendFormat(ModelConstants.Setup.ReplaceParametersDefaultString, evalue);
                                }
                            }
                            else
                            {
                                transformer.AppendFormat(nameFormat.Second, evalue);
                            }
                        }
                        else
                        {
                            if (entity.Table == null)
                            {
                                Project.Throw(project, new CanNotResolveCFQLIdentifierException(context, IntelliSenseService.GetWrongEntityNotPersistentMessage(text, carry, entity.ClrFullTypeName)));
                                return text;
                            }
                            // The same three forms as for a view, applied to the entity's table.
                            if (nameFormat.Second == null)
                            {
                                transformer.AppendName(entity.Table);
                            }
                            else if (string.Compare(nameFormat.Second, ModelConstants.Setup.Columns, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                transformer.AppendColumns(entity.Table);
                            }
                            else
                            {
                                transformer.AppendFormat(nameFormat.Second, entity.Table);
                            }
                        }

                        // Reset so the next marker starts a fresh name.
                        isName = false;
                        carry.Length = 0;
                    }
                    else
                    {
                        carry.Append(c);
                    }
                }
                else
                {
                    // A marker opens a name only when at least one character follows it and that
                    // character is not another marker. A doubled marker is emitted once and the
                    // second is skipped, so marker-marker acts as an escape; a marker in the last
                    // position is copied literally.
                    if (c == ModelConstants.Setup.RawText && i <= (text.Length - 2) && text[i + 1] != ModelConstants.Setup.RawText)
                    {
                        isName = true;
                        carry.Length = 0;
                    }
                    else
                    {
                        clrEnd.Append(c);
                        if (c == ModelConstants.Setup.RawText && i <= (text.Length - 2) && text[i + 1] == ModelConstants.Setup.RawText)
                            i++;
                    }
                }
            }
            // An unterminated name is written back as its opening marker followed by the collected
            // characters, so the unmatched text is kept in the output.
            if (carry.Length > 0)
            {
                clrEnd.Append(ModelConstants.Setup.RawText);
                clrEnd.Append(carry);
            }
            return clrEnd.ToString();
        }

        /// <summary>
        /// Splits the name at the first path separator. The parent must be a property of the entity
        /// whose project entity is lightweight, and the rest of the name, which may still contain
        /// separators, is looked up in that entity's own Properties. parentProperty is set whenever
        /// the parent lookup succeeds, even if null is then returned.
        /// </summary>
        private static Property FindLightWeightProperty(Entity entity, string fullname, out Property parentProperty)
        {
            parentProperty = null;
            if (fullname == null)
                return null;
            int index = fullname.IndexOf(ModelConstants.Setup.PropertyPathSeparatorChar);
            if (index < 0)
                return null;
            string name = fullname.Substring(0, index);
            parentProperty = entity.AllProperties[name];
            if (parentProperty == null || parentProperty.ProjectEntity == null || !parentProperty.ProjectEntity.IsLightWeight)
                return null;
            return parentProperty.ProjectEntity.Properties[fullname.Substring(index + 1)];
        }

        /// <summary>
        /// Gets or sets the level of syntax checking applied by CodeFluent inference engine.
        /// </summary>
        /// <value>A <see cref="CheckLevel"/> value indicating the level of syntax checking applied by CodeFluent inference engine.</value>
        [Description("Defines the level of syntax checking applied by the CodeFluent inference engine.")]
        [Category("Production"), ModelLevel(ModelLevel.Expert)]
        [ModelValue(DefaultValuePath = "ModelParent.{0}")]
        [DisplayName("Check Level")]
        public CheckLevel CheckLevel
        {
            get
            {
                // Computed once and cached; later changes to the parent's level are not picked up
                // until the cache holds Undefined again.
                if (_checkLevel == CheckLevel.Undefined)
                {
                    CheckLevel checkLevel;
                    // Inherits from the method first, then the view, and otherwise uses Style.
                    if (Method != null)
                        checkLevel = Method.CheckLevel;
                    else if (View != null)
                        checkLevel = View.CheckLevel;
                    else
                        checkLevel = CheckLevel.Style;
                    string value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, ModelAttributeNames.CheckLevel, (string)null), true);
                    if (value != null)
                    {
                        // The attribute is used as a format string with the inherited level as
                        // argument {0}, then parsed as a CheckLevel, falling back to the inherited
                        // level. For example, an attribute of "{0}" yields the inherited level.
                        _checkLevel = ConvertUtilities.ToEnum<CheckLevel>(string.Format(CultureInfo.CurrentCulture, value, checkLevel), checkLevel);
                    }
                    else
                    {
                        _checkLevel = checkLevel;
                    }
                }
                return _checkLevel;
            }
            set
            {
                // Writes both the cache and the attribute; setting Undefined makes the next read
                // recompute the value.
                _checkLevel = value;
                XmlUtilities.SetAttribute(Element, ModelAttributeNames.CheckLevel, value.ToString());
            }
        }

        #region RawAttributes

        /// <summary>
        /// Gets or sets the body text.
        /// </summary>
        /// <value>The body text.</value>
        [Category("Model"), ModelLevel(ModelLevel.Advanced), ModelValue(null)]
        [Description("Defines the body text.")]
        [Editor(typeof(MethodEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Text")]
        public string Text
        {
            get
            {
                // Without a project nothing is loaded, and the getter keeps returning null.
                if (_text == null && this.Project != null)
                    _text = GetText(this.Project.DefaultNamespace);
                return _text;
            }
            set
            {
                if (_text != value)
                {
                    // The cache keeps the value as given, while the attribute receives it with
                    // TextSourceSequence replaced by TextTargetSequence, so the two can differ.
                    _text = value;
                    string text = value;
                    if (text != null)
                        text = text.Replace(ModelConstants.Setup.TextSourceSequence, ModelConstants.Setup.TextTargetSequence);
                    XmlUtilities.SetAttribute(Element, ModelAttributeNames.Text, text);
                }
            }
        }

        /// <summary>
        /// Gets the original body text.
        /// </summary>
        /// <value>The original body text.</value>
        [Browsable(false)]
        public string OriginalText
        {
            get
            {
                // Not cached; it reads the same attributes as Text but without formatting or
                // trimming, and the namespace argument goes unused in that mode.
                return GetText(this.Project != null ? this.Project.DefaultNamespace : string.Empty, true);
            }
        }

        /// <summary>
        /// Gets the body text.
        /// </summary>
        /// <param name="defaultNamespace">The default namespace.</param>
        /// <returns>The body text.</returns>
        public string GetText(string defaultNamespace)
        {
            return GetText(defaultNamespace, false);
        }

        /// <summary>
        /// originalText is passed as BodyTransform's defaultTransform argument, not as its
        /// originalText parameter, so no inner-text fallback takes place here.
        /// </summary>
        private string GetText(string defaultNamespace, bool originalText)
        {
            string rule = BodyTransform(this.Project, Element, ModelAttributeNames.Text, false, false, originalText, defaultNamespace);
            if (string.IsNullOrEmpty(rule))
                rule = BodyTransform(this.Project, Element, ModelAttributeNames.RawText, false, false, originalText, defaultNamespace);
            return rule;
        }

        private string GetRawText(string defaultNamespace)
        {
            // Inner text, recursion included, is tried before the OriginalText attribute, so that
            // attribute is only used when the OriginalRawText attribute is absent and the inner
            // text is empty.
            string rule = BodyTransform(this.Project, Element, ModelAttributeNames.OriginalRawText, true, true, defaultNamespace);
            if (string.IsNullOrEmpty(rule))
                rule = BodyTransform(this.Project, Element, ModelAttributeNames.OriginalText, true, true, defaultNamespace);
            return rule;
        }

        /// <summary>
        /// Gets or sets the raw text (for CFQL).
        /// </summary>
        /// <value>The raw text.</value>
        [Category("Model"), ModelLevel(ModelLevel.Advanced), ModelValue(null)]
        [Description("Defines the body raw text (for raw CFQL methods).")]
        [Editor(typeof(MethodEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [DisplayName("Raw Text")]
        public string RawText
        {
            get
            {
                // Loaded once; without a project the namespace passed is null.
                if (RawText_ == null)
                    RawText_ = GetRawText(this.Project != null ? this.Project.DefaultNamespace : null);
                return RawText_;
            }
            set
            {
                if (RawText_ != value)
                {
                    RawText_ = value;
                    // The value is written to the OriginalRawText attribute, which is the first
                    // source GetRawText reads.
                    XmlUtilities.SetAttribute(Element, ModelAttributeNames.OriginalRawText, value);
                    // make sure we always have a text, if we have a raw text
                    if (RawText_ != null && _text == null)
                        this.Text = "raw";
                }
            }
        }

        #endregion


        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>
        /// A <see cref="NodeType"/> value that indicates the node type, or <see cref="NodeType.None"/> if the current node instance is not identified.
        /// </value>
        public override NodeType NodeType
        {
            [DebuggerStepThrough]
            get
            {
                // Always identifies this node as a body.
                return NodeType.Body;
            }
        }

        /// <summary>
        /// Checks if this body language is unspecified.
        /// </summary>
        /// <param name="language">The language to check.</param>
        /// <returns>True if it is unspecified; otherwise False.</returns>
        public static bool IsUnspecifiedLanguage(string language)
        {
            // Null, empty and any casing of UnspecifiedLanguage all count as unspecified; for
            // example, "unspecified" returns true.
            if (string.IsNullOrEmpty(language))
                return true;
            if (string.Compare(language, Body.UnspecifiedLanguage, true) == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Gets the body display name.
        /// </summary>
        [DisplayName("Display Name")]
        [ModelLevel(ModelLevel.Expert), Category("Model")]
        [Description("Defines this body display name. Used mostly for debugging purposes.")]
        public string DisplayName
        {
            get
            {
                // For example, a body in SQL shows as "SQL/" followed by its text, while an
                // unspecified body shows only its text.
                if (IsUnspecifiedLanguage(this.Language))
                    return Text;
                else
                    return this.Language + "/" + Text; 
            }
        }

        /// <summary>
        /// Gets or sets the body language.
        /// </summary>
        /// <value>The body language.</value>
        [Category("Model"), ModelLevel(ModelLevel.Advanced), EditorBrowsable(EditorBrowsableState.Never)]
        [DefaultValue(Body.UnspecifiedLanguage)]
        [Description("Defines the body language. There is zero or one body per language.")]
        [DisplayName("Language")]
        [Editor(typeof(GalreTo.Runtime.Design.EnumEditor<BodyLanguage>), typeof(System.Drawing.Design.UITypeEditor))]
        public string EditorLanguage
        {
            get
            {
                // Reads the same way as Language; the setter goes through Language so that the
                // unique-id refresh still happens.
                return XmlUtilities.GetAttribute(Element, "language", Body.UnspecifiedLanguage);
            }
            set
            {
                this.Language = value;
            }
        }

        /// <summary>
        /// Gets or sets the body language.
        /// </summary>
        /// <value>The body language.</value>
        [ModelValue(Body.UnspecifiedLanguage), Browsable(false)]
        public string Language
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "language", Body.UnspecifiedLanguage);
            }
            set
            {
                // An ordinal equality check, so only a real change, including a change of case,
                // rewrites the attribute and recomputes unique ids.
                if (this.Language == value)
                    return;
                XmlUtilities.SetAttribute(Element, ModelAttributeNames.Language, value);
                RecomputeUniqueIds();
            }
        }

        /// <summary>
        /// Builds a new element in the owner node's document. Template attributes are merged first,
        /// so the text, language and raw-text values written afterwards replace any copied from the
        /// template. Text is required, and the language attribute is omitted when unspecified, so
        /// the Language getter falls back to its default.
        /// </summary>
        internal static XmlElement CreateElement(Node node, string text, string rawText, string language, XmlElement template)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (text == null)
                throw new ArgumentNullException("text");

            XmlElement element = node.Element.OwnerDocument.CreateElement(Constants.CodeFluentNamespacePrefix, ModelAttributeNames.RawText, Constants.CodeFluentNamespaceUri);
            if (template != null)
                XmlUtilities.MergeAttributes(template, element, new string[0]);

            XmlUtilities.SetAttribute(element, ModelAttributeNames.Text, text);
            if (!IsUnspecifiedLanguage(language))
                XmlUtilities.SetAttribute(element, ModelAttributeNames.Language, language);

            if (!string.IsNullOrEmpty(rawText))
            {
                // Raw text is stored only when it is non-empty and the text starts or ends with
                // "raw", ignoring case. For example, with text "raw" it is kept, and with text
                // "select" it is dropped.
                if (text.StartsWith("raw", StringComparison.OrdinalIgnoreCase) || text.EndsWith("raw", StringComparison.OrdinalIgnoreCase))
                    XmlUtilities.SetAttribute(element, ModelAttributeNames.OriginalRawText, rawText);
            }
            return element;
        }

        #endregion
    }
}
