/*
 * Models one view of an entity as a node over an XmlElement, and most property getters and setters
 * read or write that element's attributes. The internal constructor runs InitializeView, which
 * sorts the element's children into bodies, view properties and forms. Bodies are parsed into
 * syntax nodes keyed by language. When no body exists and the persistence options ask for it, an
 * empty body is added. Static factories build views from a name, a list of property names or an
 * entity's model properties, and MergeView and CopyTo carry inheritable properties and attributes
 * over from another view. An auto lightweight entity is derived in two calls:
 * CreateAutoLightWeight must return true before PrepareAutoLightWeight fills the entity it
 * created, and several values (name, check level, persistence name, default form) are cached on
 * first read.
 */
using System;
using System.Globalization;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Model.Parsing;
using GalreTo.Model.Persistence;
using GalreTo.Model.UI;
using GalreTo.Runtime.Utilities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Model.Code;
using System.Diagnostics;
using SytaRa.License;

namespace GalreTo.Model
{
	/// <summary>
	/// Represents a CodeFluent Entities entity view.
	/// </summary>
	/// <remarks>
	/// <para>
	/// An entity <see cref="View"/> defines a mean to access entity data, usually a set of properties.
	/// </para>
	/// <para>
	/// For example, views are used to build forms or to access a relational database (persistent view).
	/// </para>
	/// <para>
	/// You can use <see cref="View"/>s to assign different methods for different tiers (persistence, UI, etc.). 
	/// </para>
	/// <para>A view can be marked as auto lightweight to automatically infer a lightweight entity.</para>
		/// </remarks>
	[DebuggerDisplay("{DisplayName}")]
	[Editor("CodeFluent.Modeler.Design.ViewComponentEditor, CodeFluent.Modeler", typeof(ComponentEditor))]
	public sealed class View : KeyNode<string>, IBodyCollectionNode, IDisplayNamedObject, IEditableNamedObject, INamedObject, IComparable<View>, IMessageValue, ICloneable, IComparable, IFormCollectionNode
    {
        internal const string ViewElementName = "view";
        public const string DefaultViewName = "default";
        /// <summary>
        /// Parsed body for each language, matched case-insensitively under the current culture.
        /// Only BuildBodyCode(Body, XmlElement) fills it, and it reports a second body for a
        /// language already present instead of adding it. It is kept apart from Bodies, so a body
        /// can sit in Bodies with no entry here.
        /// </summary>
        private readonly Dictionary<string, BodyNode> _bodiesByLanguage = new Dictionary<string, BodyNode>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Undefined means the level has not been resolved yet; the CheckLevel getter replaces it
        /// on first read and the setter overwrites it.
        /// </summary>
        private CheckLevel _checkLevel = CheckLevel.Undefined;
        /// <summary>
        /// Each child kind has its own counter, and GetNextIndex and the Build methods
        /// post-increment them, so bodies, properties and forms each number from 0 independently;
        /// for example, a first body and a first property both get index 0.
        /// </summary>
        private int _nextBodyIndex;
        private int _nextPropertyIndex;
        private int _nextFormIndex;
        private int _nextChildNodeIndex;
        /// <summary>
        /// Stays null until CreateAutoLightWeight succeeds, which only happens when
        /// IsAutoLightWeight is true.
        /// </summary>
        private Entity _autoLightWeightEntity;

		internal View(Entity entity, int index, XmlElement element)
			: base(entity, index, element)
		{
			// _entity must be set before InitializeView runs, because that method passes Entity
			// and Association children to _entity.AddProperty and parses bodies against the
			// entity.
			_entity = entity;
			Bodies = new BodyCollection(this);
			Forms = new FormCollection(this);
			Properties = new ViewPropertyCollection(this);
			// Runs last because InitializeView fills Bodies, Forms and Properties and clears the
			// property collection created just above, so all three must already exist.
			InitializeView();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="View"/> class. 
		/// </summary>
		public View() : base() 
		{
			// The public constructor takes no entity or element, so no XML is read here and the
			// view starts with empty collections.
			Bodies = new BodyCollection(this);
			Forms = new FormCollection(this);
			// Assigning the field directly keeps the Name getter from reading the missing name
			// attribute and reporting an error; the same ids are recomputed whenever the name
			// changes.
			_name = UndefinedName;
			RecomputeUniqueIds();
			Properties = new ViewPropertyCollection(this); 
		}

        /// <summary>
        /// Gets the unique key of this view.
        /// </summary>
        /// <value>The unique key of this model.</value>
        public override string Key 
        {
            get
            {
                // Using the name as key lets BaseView find the matching view in the base entity
                // through Views[Key].
                return Name;
            }
        }

        /// <summary>
        /// Called when a child node is about to be added.
        /// </summary>
        /// <param name="child">The child node to add.</param>
        /// <returns><b>true</b> if the node got added; otherwise <b>false</b>.</returns>
        protected internal override bool AddingChildNode(Node child)
        {
            // The child is dispatched by runtime type to its typed collection, and true tells the
            // caller the node was handled; any other kind is left to the base class.
            Body body = child as Body;
            if (body != null)
            {
                Bodies.Add(body);
                return true;
            }

            Form form = child as Form;
            if (form != null)
            {
                Forms.Add(form);
                return true;
            }

            ViewProperty viewProperty = child as ViewProperty;
            if (viewProperty != null)
            {
                Properties.Add(viewProperty);
                return true;
            }

            return base.AddingChildNode(child);
        }

        /// <summary>
        /// Called when a child node is about to be removed.
        /// </summary>
        /// <param name="child">The child node to remove.</param>
        /// <returns><b>true</b> if the child node got removed; otherwise <b>false</b>.</returns>
        protected internal override bool RemovingChildNode(Node child)
        {
            // Removal mirrors AddingChildNode. It takes the child out of the typed collection
            // only, so a parsed body stays in _bodiesByLanguage.
            Body body = child as Body;
            if (body != null)
            {
                Bodies.Remove(body);
                return true;
            }

            Form form = child as Form;
            if (form != null)
            {
                Forms.Remove(form);
                return true;
            }

            ViewProperty viewProperty = child as ViewProperty;
            if (viewProperty != null)
            {
                Properties.Remove(viewProperty);
                return true;
            }

            return base.RemovingChildNode(child);
        }

        /// <summary>
        /// Gets the next index.
        /// </summary>
        /// <param name="child">The child node.</param>
        /// <returns>The next index.</returns>
        internal override int GetNextIndex(Node child)
        {
            // The index is returned before the counter is incremented. For example, the third
            // property asked for gets 2 and leaves the counter at 3.
            if (child is Body)
                return _nextBodyIndex++;
            if (child is ViewProperty)
                return _nextPropertyIndex++;
            if (child is Form)
                return _nextFormIndex++;

            return _nextChildNodeIndex++;
        }

        /// <summary>
        /// Ensures the children nodes collections are built.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            // The base collection is built first, then the bodies and view properties are added to
            // ChildNodes.
            base.EnsureChildNodes();
            
            ChildNodes.EnsureChildNodes(Bodies);
            ChildNodes.EnsureChildNodes(Properties);
        }

        /// <summary>
		/// Gets the XML element name associated with this node.
		/// </summary>
		/// <value>The XML element name.</value>
		public override string ElementName
		{
			get
			{
				return ViewElementName;
			}
		}

		/// <summary>
        /// Gets or sets the auto lightweight entity.
        /// </summary>
        /// <value>The auto lightweight entity.</value>
        [Category("Model")]
        public Entity AutoLightWeightEntity
        {
            get
            {
                return _autoLightWeightEntity;
            }

            private set
            {
                _autoLightWeightEntity = value;
            }
        }

        /// <summary>
        /// Returns false with no side effect when the view is not flagged, and callers must only
        /// call PrepareAutoLightWeight after a true result.
        /// </summary>
        internal bool CreateAutoLightWeight()
        {
            if (!IsAutoLightWeight)
                return false;

            // The attribute read here is the same one the Name getter reads. It is used as a
            // format pattern, and a missing or empty value falls back to the default pattern.
            string name = XmlUtilities.GetAttribute<string>(Element, ModelAttributeNames.Name, (string)null);

            if (string.IsNullOrEmpty(name))
            {
                name = ModelConstants.DefaultAutoLightWeightEntityName;
            }

            // Placeholders are {0} project default namespace, {1} entity namespace, {2} view name,
            // {3} this view, {4} the entity. For example, "{1}.{2}Light" with namespace "Sales"
            // and view "Summary" gives "Sales.SummaryLight". A placeholder index above 4 makes
            // string.Format throw FormatException.
            name = string.Format(name, Project.DefaultNamespace, _entity.Namespace, Name, this, _entity);

            // The entity keeps a link back to this view, and it is its own root, so it has no base
            // entity.
            _autoLightWeightEntity = new Entity();
            _autoLightWeightEntity.AutoLightWeightView = this;

            _autoLightWeightEntity.RootEntity = _autoLightWeightEntity;
            // The formatted full name is split into the entity's name and namespace by
            // AssemblyUtilities.
            _autoLightWeightEntity.Name = AssemblyUtilities.GetName(name);
            _autoLightWeightEntity.IsLightWeight = true;
            _autoLightWeightEntity.Namespace = AssemblyUtilities.GetNamespace(name);
            return true;
        }

        /// <summary>
        /// Dereferences _autoLightWeightEntity without a check, so it depends on
        /// CreateAutoLightWeight having returned true first.
        /// </summary>
        internal void PrepareAutoLightWeight()
        {
            foreach(ViewProperty viewProperty in Properties)
            {
                if (viewProperty.IsAutoLightWeight)
                {
                    // A flagged view property gets a generated property only when it has no
                    // project property, or its project property is also flagged.
                    if (viewProperty.ProjectProperty == null || viewProperty.ProjectProperty.IsAutoLightWeight)
                    {
                        Property property = new Property();
                        if (viewProperty.ProjectProperty != null)
                        {
                            // The project property's attributes are merged first. Under the
                            // default OverwriteIfNotExist mode, the view property's merge that
                            // follows cannot replace them and only adds attributes the project
                            // property lacks.
                            MergeAttributes(property, viewProperty.ProjectProperty.Element);
                        }

                        MergeAttributes(property, viewProperty.Element);

                        // Name, type and the back-reference are set after merging, so they come
                        // from the view property; the merge also skips the name attribute.
                        property.Name = viewProperty.Name;
                        property.TypeName = viewProperty.ClrFullTypeName;
                        property.AutoLightWeightViewProperty = viewProperty;

                        _autoLightWeightEntity.Properties.Add(property);
                    }
                }
            }

            // Partial initialization runs once, after every generated property has been added.
            _autoLightWeightEntity.PartialInitializeEntity();
            _autoLightWeightEntity.IsAutoGenerated = true;
        }

        /// <summary>
        /// Copies each attribute of the source element onto the property's element, using a merge
        /// mode read from a sibling attribute named after it. The view-level name and merge-mode
        /// attributes are never copied.
        /// </summary>
        private static void MergeAttributes(Property property, XmlElement element)
        {
            foreach (XmlAttribute viewAttribute in element.Attributes)
            {
                if (viewAttribute.Name == ModelAttributeNames.Name || viewAttribute.Name == ModelAttributeNames.AutoLightweightMergeMode)
                    continue;

                // Attributes without a namespace are matched by qualified name, and their mode
                // comes from the unqualified companion attribute.
                if (string.IsNullOrEmpty(viewAttribute.NamespaceURI))
                {
                    // For example, an attribute "nullable" has its mode in
                    // "nullableAutoLightweightMergeMode"; when that is absent, OverwriteIfNotExist
                    // applies and nullable is copied only if the target has none.
                    AutoLightweightMergeMode viewMergeMode = XmlUtilities.GetAttribute(element, viewAttribute.LocalName + "AutoLightweightMergeMode", AutoLightweightMergeMode.OverwriteIfNotExist);
                    switch (viewMergeMode)
                    {
                        // None leaves the target untouched for this attribute.
                        case AutoLightweightMergeMode.None:
                            break;
                        case AutoLightweightMergeMode.OverwriteIfNotExist:
                            if (property.Element.Attributes[viewAttribute.Name] == null)
                            {
                                XmlUtilities.SetAttribute(property.Element, viewAttribute.Name, viewAttribute.Value);
                            }

                            break;
                        // Any other mode writes the value even when the target already has the
                        // attribute.
                        default:
                            XmlUtilities.SetAttribute(property.Element, viewAttribute.Name, viewAttribute.Value);
                            break;
                    }
                    continue;
                }


                // Namespaced attributes look up their mode attribute in the same namespace and
                // parse it with the invariant culture.
                AutoLightweightMergeMode viewMergeModeWithNamespace = XmlUtilities.GetAttribute(element, viewAttribute.LocalName + "AutoLightweightMergeMode", viewAttribute.NamespaceURI, AutoLightweightMergeMode.OverwriteIfNotExist, CultureInfo.InvariantCulture);
                switch (viewMergeModeWithNamespace)
                {
                    case AutoLightweightMergeMode.None:
                        break;
                    case AutoLightweightMergeMode.OverwriteIfNotExist:
                        // The existence check here is by local name and namespace URI.
                        if (property.Element.Attributes[viewAttribute.LocalName, viewAttribute.NamespaceURI] == null)
                        {
                            XmlUtilities.SetAttribute(property.Element, viewAttribute.LocalName, viewAttribute.NamespaceURI, viewAttribute.Value);
                        }
                        break;
                    default:
                        XmlUtilities.SetAttribute(property.Element, viewAttribute.Name, viewAttribute.NamespaceURI, viewAttribute.Value);
                        break;
                }
            }
        }

        /// <summary>
        /// Determines if the inference engine will automatically infer a lightweight entity from this view.
        /// </summary>
		/// <value><b>true</b> if a lightweight entity should be created from this view; otherwise <b>false</b>.</value>
		[ModelLevel(ModelLevel.Properties)]
        [ModelValue(false, NodeName = "autoLightweight")]
        [Category("Model")]
        [DisplayName("Is Auto Lightweight")]
        [Description("Determines if a lightweight entity will be automatically inferred from this view.")]
        public bool IsAutoLightWeight
        {
            get
            {
                // An attribute spelled exactly "autoLightweight" takes priority; otherwise the
                // ModelAttributeNames.AutoLightweight attribute is read, and the result is false
                // when both are absent.
                XmlAttribute attribute = Element.Attributes["autoLightweight"];
                if (attribute == null)
                    return XmlUtilities.GetAttribute(Element, ModelAttributeNames.AutoLightweight, false);

                return XmlUtilities.GetAttribute(Element, "autoLightweight", false);
            }
            set
            {
                // Stored as lowercase "true" or "false" under the literal name the getter checks
                // first.
                XmlUtilities.SetAttribute(Element, "autoLightweight", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Determines if this view will be inferred automatically by derived entities.
        /// </summary>
        /// <value><b>true</b> if this view will be inferred automatically by derived entities; otherwise <b>false</b>.</value>
        [ModelLevel(ModelLevel.Project)]
        [ModelValue(true, NodeName = "inheritable")]
        [Category("Model")]
        [DisplayName("Inheritable")]
        [Description("Determines if this view will be inferred automatically by derived entities.")]
        public bool IsInheritable
        {
            get
            {
                // Absent attribute means true, so views are inherited by derived entities unless
                // turned off.
                return XmlUtilities.GetAttribute(Element, "inheritable", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "inheritable", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Determines if this view inherits properties from its base view.
        /// </summary>
        /// <value><b>true</b> if this view inherits properties from its base view; otherwise <b>false</b>.</value>
        [ModelLevel(ModelLevel.Project)]
        [ModelValue(true)]
        [Category("Model")]
        [DisplayName("Inherits")]
        [Description("Determines if this view inherits properties from its base view.")]
        public bool Inherits
        {
            get
            {
                // Absent attribute means true. MergeView checks this before merging the source
                // view's attributes and messages.
                return XmlUtilities.GetAttribute(Element, "inherits", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "inherits", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Determines if this view is the default view.
        /// </summary>
        /// <value><b>true</b> if this view is the default view; otherwise <b>false</b>.</value>
        [Category("Model")]
        public bool IsDefault
        {
            get
            {
                // Case-insensitive under the current culture, so "Default" and "DEFAULT" both
                // count as the default view.
                return string.Compare(Name, View.DefaultViewName, true, CultureInfo.CurrentCulture) == 0;
            }
        }

        /// <summary>
        /// Gets the entity this view belongs to.
        /// </summary>
        /// <value>The parent entity this view belongs to.</value>
        [Category("Model")]
        public Entity Entity
        {
            get
            {
                return _entity;
            }
            internal set
            {
                _entity = value;
            }
        }

        private Entity _entity;
        /// <summary>
        /// Null means no explicit source table, and the SourceTable getter then falls back to the
        /// entity's table.
        /// </summary>
        private Persistence.Table _sourceTable;
        /// <summary>
        /// Cache filled by the DefaultForm getter; once set it stops further lookups.
        /// </summary>
        private Form _defaultForm;

        private void InitializeView()
        {
            // Extracts view code from the element, and when the project is missing no default
            // namespace is passed.
            string viewXml = Body.BodyTransform(Project, Element, ModelConstants.ViewCodeElementName, true, false, true, Project != null ? Project.DefaultNamespace : null);
            if (!string.IsNullOrEmpty(viewXml))
            {
                // A second transform gathers replacement code, which goes with the extracted code
                // into a new body element. That element's language comes from the body attribute,
                // or the C# language name when the attribute is absent.
                string view = ConvertUtilities.Nullify(Body.BodyTransform(Project, Element, ModelConstants.ViewCodeReplaceElementName, true, true, true, Project != null ? Project.DefaultNamespace : null), true);
                XmlElement viewElement = Body.CreateElement(this, viewXml, view, XmlUtilities.GetAttribute(Element, ModelAttributeNames.Body, ModelConstants.CSharpLanguageName), Element);
                BuildBodyCode(viewElement);
            }

            // Properties are rebuilt from the XML, so whatever the collection held is discarded
            // first.
            _properties.Clear();

            foreach (XmlNode node in Element)
            {
                XmlElement nodeElement = node as XmlElement;
                // Text, comments and other non-element nodes are skipped, as are elements the
                // project disables for design.
                if (nodeElement == null || !Project.IsDesignEnabled(Project, nodeElement))
                    continue;

                // Property is passed as the fallback node type, so plain child elements are
                // handled as view properties.
                switch (GetNodeType(nodeElement, NodeType.Property))
                {
                    case NodeType.Body:
                        BuildBodyCode(nodeElement);
                        break;
                    case NodeType.Unspecified:
                    // Rules, messages and unspecified nodes are left alone here and do not count
                    // as unknown.
                    case NodeType.Rule:
                    case NodeType.Message:
                        continue;
                    case NodeType.Entity:
                    case NodeType.Association:
                        // Entity and association children are added to the owning entity, not to
                        // this view's properties.
                        _entity.AddProperty(nodeElement);
                        break;
                    case NodeType.Property:
                    case NodeType.Set:
                    case NodeType.Enumeration:
                        BuildProperty(nodeElement);
                        break;
                    case NodeType.Form:
                        BuildForm(nodeElement);
                        break;
                    default:
                        // The element is cloned without children so the reported XML shows only
                        // its start tag and attributes.
                        Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, node as IXmlLineInfo), MessageFormatter.Format(ModelMessages.UnknownViewElement, node.Name, node.CloneNode(false).OuterXml)));
                        break;
                }
            }

            // Sorted only after every child is read, so the collection order does not follow
            // document order.
            _properties.Sort();
            // Runs last so it can see whether any body was built from the XML.
            FinalizeView();
        }

        internal void FinalizeView()
        {
            // An empty body is generated only when no body exists and the CreateIfUnspecified flag
            // is set in PersistenceOptions. Its empty text later makes GetBodyInfo build a partial
            // select without parsing.
            if (Bodies.Count == 0 && (PersistenceOptions & PersistenceViewsOptions.CreateIfUnspecified) == PersistenceViewsOptions.CreateIfUnspecified)
            {
                XmlElement bodyElement = Body.CreateElement(this, string.Empty, null, ModelConstants.CSharpLanguageName, Element);
                Body body = BuildBodyCode(bodyElement);
                body.IsAutoGenerated = true;
            }
        }

        /// <summary>
        /// Turns a body's text into a syntax node. Empty text yields a partial select with no
        /// parsing, and a parse or type error is reported and gives null.
        /// </summary>
        private BodyNode GetBodyInfo(Body body)
        {
            SqlSelectPartialBody viewBody;
            if (string.IsNullOrEmpty(body.Text))
            {
                viewBody = new SqlSelectPartialBody(false, null, null);
                viewBody.Body = body;
                viewBody.View = this;
                return viewBody;
            }

            string text = body.Text;
            bool isExecutable;
            // Text that does not start with the executable tag (case-insensitive) is treated as a
            // select.
            if (!text.StartsWith(ModelConstants.ViewCodeExecutableTag, StringComparison.CurrentCultureIgnoreCase))
            {
                if (text.IndexOf(ModelConstants.ViewCodeResultTag, StringComparison.CurrentCultureIgnoreCase) < 0)
                    text = ModelConstants.ViewCodeResultTag + text;

                isExecutable = false;
            }
            else
            {
                isExecutable = true;
            }

            BodyNode codeBody;
            try
            {
                codeBody = QueryParser.ParseView(_entity, text, false);
            }
            catch (CodeFluentParserException ex)
            {
                // The message quotes the body's original text, not the text with any prepended
                // tag.
                Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(ModelMessages.ViewBodyParseError, Name, _entity.ClrFullTypeName, body.Text), ex));
                return null;
            }

            if (!isExecutable)
            {
                // A select body must parse to SqlSelectBody; anything else is reported as a wrong
                // return type.
                SqlSelectBody result = codeBody as SqlSelectBody;
                if (result == null)
                {
                    Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(ModelMessages.ViewBodyReturnValueTypeError, Name, _entity.ClrFullTypeName, body.Text)));
                    return null;
                }
                result.Body = body;
                result.View = this;
            }
            else
            {
                // An executable body must parse to a snippet node; anything else is reported.
                SnippetBodyNode code = codeBody as SnippetBodyNode;
                if (code == null)
                {
                    Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(ModelMessages.ViewBodyExecutableTypeError, Name, _entity.ClrFullTypeName, body.Text)));
                    return null;
                }
                code.Body = body;
                code.View = this;
            }

            return codeBody;
        }

        private void BuildForm(XmlElement formElement)
        {
            // The form index is consumed even when the form is merged into an existing one, so
            // indexes can skip numbers.
            Form form = new Form(this, _nextFormIndex++, formElement);
            Form existingForm = Forms[form.Name];

            if (existingForm != null)
            {
                // A second form element with the same name is merged into the first, and the new
                // instance is dropped.
                existingForm.Merge(form);
            }
            else
            {
                Forms.Add(form);
            }
        }

        internal Body BuildBodyCode(XmlElement bodyElement)
        {
            // The index is taken from the body counter before parsing.
            Body body = new Body(this, _nextBodyIndex++, bodyElement);
            BuildBodyCode(body, bodyElement);
            // Runs even when the inner call reported an error and returned early, so the body
            // still appears in Bodies.
            Bodies.Add(body);
            return body;
        }

        internal void BuildBodyCode(Body body, XmlElement element)
        {
            // A null result means GetBodyInfo could not produce a usable node.
            BodyNode bodyInfo = GetBodyInfo(body);
            if (bodyInfo == null)
            {
                Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), MessageFormatter.Format(ModelMessages.ViewBodyUnknownElement, Name, Entity.DisplayName, element.OuterXml)));
                return;
            }

            // Checked before Add because Dictionary.Add throws ArgumentException on a duplicate
            // key. With case-insensitive keys, "CSharp" and "csharp" count as the same language.
            if (_bodiesByLanguage.ContainsKey(body.Language))
            {
                string bodyLanguange = body.Language;
                // Any language that counts as unspecified is shown in the message under the single
                // UnspecifiedLanguage name.
                if (Body.IsUnspecifiedLanguage(bodyLanguange))
                    bodyLanguange = Body.UnspecifiedLanguage;

                Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), MessageFormatter.Format(ModelMessages.ViewDuplicateCodeLanguage, Name, Entity.DisplayName, bodyLanguange)));
                return;
            }

            _bodiesByLanguage.Add(body.Language, bodyInfo);
        }

        private void BuildProperty(XmlElement propertyElement)
        {
            // The index is consumed even if the property turns out to be a duplicate.
            ViewProperty viewProperty = new ViewProperty(this, _nextPropertyIndex++, propertyElement);
            ViewProperty existingProperty = Properties[viewProperty.Name];

            if (existingProperty != null)
            {
                // A second property with an existing name is reported and not added; the first one
                // is kept.
                Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, propertyElement as IXmlLineInfo), MessageFormatter.Format(ModelMessages.DuplicatePropertyInView, viewProperty.Name)));
                return;
            }

            Properties.Add(viewProperty);
        }

        /// <summary>
        /// Determines whether the specified element is a default view definition.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns><b>true</b> if the specified element is a default view definition; otherwise, <b>false</b>.</returns>
        internal static bool IsViewElement(XmlElement element)
        {
            // A missing name attribute means the element is not the default view.
            string elementName = XmlUtilities.GetAttribute<string>(element, ModelAttributeNames.Name, (string)null);
            if (elementName == null)
                return false;

            // Ordinal and case-insensitive. For example, name="Default" returns true and
            // name="summary" returns false.
            return string.Compare(DefaultViewName, elementName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Creates a view element.
        /// </summary>
        /// <param name="entity">The parent entity.</param>
        /// <param name="name">The name.</param>
        /// <returns>The view XML element.</returns>
        internal static View CreateView(Entity entity, string name)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // The element is created in the entity's owner document with the model namespace, but
            // it is not appended to the entity element.
            XmlElement viewElement = entity.Element.OwnerDocument.CreateElement(Constants.CodeFluentNamespacePrefix, ViewElementName, Constants.CodeFluentNamespaceUri);
            XmlUtilities.SetAttribute(viewElement, ModelAttributeNames.Name, name);
            // The index is the entity's current view count. Since the element has only a name,
            // InitializeView builds no properties or forms from it.
            View view = new View(entity, entity.Views.Count, viewElement);
            return view;
        }

        /// <summary>
        /// Creates a view element and initializes properties for the specified view properties.
        /// </summary>
        /// <param name="entity">The parent entity.</param>
        /// <param name="name">The view name.</param>
        /// <param name="properties">The view properties names.</param>
        /// <returns>The view XML element.</returns>
        internal static View CreateView(Entity entity, string name, string[] properties)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            View viewElement = CreateView(entity, name);

            // A null or empty list returns the bare view from the overload above.
            if (properties == null || properties.Length == 0)
                return viewElement;

            foreach (string propertyName in properties)
            {
                // Each name becomes a view property created for this view and appended in array
                // order.
                viewElement.Properties.Add(ViewProperty.Create(viewElement, propertyName));
            }

            return viewElement;
        }

        /// <summary>
        /// Creates the default view of the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>The default view.</returns>
        internal static View CreateDefaultView(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            XmlElement defaultViewElement = entity.Element.OwnerDocument.CreateElement(Constants.CodeFluentNamespacePrefix, ViewElementName, Constants.CodeFluentNamespaceUri);
            XmlUtilities.SetAttribute(defaultViewElement, ModelAttributeNames.Name, DefaultViewName);

            // Tracks names already emitted, case-insensitively, so the first property seen under a
            // name wins and later ones with the same name are skipped.
            DistinctDictionary<string> properties = new DistinctDictionary<string>(StringComparer.CurrentCultureIgnoreCase);

            // Ascendant entities are walked before the entity's own properties, so an inherited
            // property's position comes first.
            foreach (Entity parent in entity.Ascendants)
            {
                foreach (Property property in parent.Properties)
                {
                    // Only model properties become view children.
                    if (!property.IsModel || properties.Contains(property.Name))
                        continue;

                    XmlElement propertyElement;
                    try
                    {
                        // The property name becomes the element name, and
                        // XmlDocument.CreateElement throws XmlException for names that are not
                        // valid XML; for example, "2Total" starts with a digit.
                        propertyElement = entity.Element.OwnerDocument.CreateElement(property.Name);
                    }
                    catch(XmlException ex)
                    {
                        Project.Throw(entity.Project, new CodeFluentException(property, MessageFormatter.Format(ModelMessages.InvalidPropertyName, property.Name, property.Entity.ClrFullTypeName), ex));
                        // Within the ascendant loop an invalid name is reported and the whole
                        // method returns null.
                        return null;
                    }

                    defaultViewElement.AppendChild(propertyElement);
                    properties.Add(property.Name);
                }
            }

            foreach (Property property in entity.Properties)
            {
                if (!property.IsModel || properties.Contains(property.Name))
                    continue;

                XmlElement propertyElement;
                try
                {
                    propertyElement = entity.Element.OwnerDocument.CreateElement(property.Name);
                }
                catch(XmlException ex)
                {
                    Project.Throw(entity.Project, new CodeFluentException(property, MessageFormatter.Format(ModelMessages.InvalidPropertyName, property.Name, property.Entity.ClrFullTypeName), ex));
                    // Within the entity's own properties an invalid name is reported and only that
                    // property is skipped.
                    continue;
                }

                defaultViewElement.AppendChild(propertyElement);
                properties.Add(property.Name);
            }

            // Built at index 0 from the generated element, so InitializeView turns each child
            // element into a view property.
            View defaultView = new View(entity, 0, defaultViewElement);
            defaultView.IsAutoGenerated = true;
            // Cleared after construction so the generated view does not count as changed.
            defaultView.IsDirty = false;
            return defaultView;
        }

        internal bool ShouldHaveDefaultMethodForm
        {
            get
            {
                // True only while no form is cached, the view is attached and the project asks for
                // default method forms; once a form is cached it is false.
                return _defaultForm == null && !IsDetached && Project.MustCreateDefaultMethodForms;
            }
        }

        /// <summary>
        /// Gets the default form.
        /// </summary>
        /// <value>The default form.</value>
        [Browsable(false)]
        public Form DefaultForm
        {
            get
            {
                if (ShouldHaveDefaultMethodForm)
                {
                    // The first form marked as default wins.
                    foreach (Form form in Forms)
                    {
                        if (!form.IsDefault)
                            continue;

                        _defaultForm = form;
                        break;
                    }

                    // Without a marked form the first form is used. With no forms the cache stays
                    // null and the search runs again on the next read.
                    if (_defaultForm == null && Forms.Count > 0)
                    {
                        _defaultForm = Forms[0];
                    }
                }

                return _defaultForm;
            }
        }

        /// <summary>
        /// Gets the display name of this node.
        /// </summary>
        /// <value>The display name of this node.</value>
        [Category("Document Object Model")]
        public string DisplayName
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Gets the unique name of this node among its siblings.
        /// </summary>
        /// <value>The unique name of this node among its siblings.</value>
        public override string ModelId
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>The node type.</value>
        public override NodeType NodeType
        {
            get
            {
                return NodeType.View;
            }
        }

        /// <summary>
        /// Gets the base view.
        /// </summary>
        /// <value>The base view.</value>
        [Category("Model")]
        public View BaseView
        {
            get
            {
                // Null for a detached view or an entity that is not project-derived; otherwise it
                // is the base entity's view with the same name.
                if (_entity == null)
                    return null;

                if (!_entity.IsProjectDerived)
                    return null;

                return _entity.BaseEntity.Views[Key];
            }
        }

        /// <summary>
        /// Determines if the UI data project is enabled.
        /// </summary>
        /// <value><b>true</b> if the UI data project is enabled; otherwise <b>false</b>.</value>
        [Category("UI")]
        public override bool UIEnabled
        {
            get
            {
                // A detached view always reports UI as enabled.
                if (IsDetached)
                    return true;

                // An explicit attribute on this view overrides the entity's setting; without one
                // the entity's value is inherited.
                if (Node.HasUIEnabledAttribute(Element))
                {
                    return IsUIEnabled(Element);
                }

                return _entity.UIEnabled;
            }
        }

        /// <summary>
        /// Gets or sets the check level.
        /// </summary>
        /// <value>The check level.</value>
        [ModelLevel(ModelLevel.Project)]
        [ModelValue(DefaultValuePath = "Project.Default{0}")]
        [Category("Production")]
        [DisplayName("Check Level")]
        [Description("Defines the level of syntax checking applied by the inference engine.")]
        public CheckLevel CheckLevel
        {
            get
            {
                // Resolved once and cached. A detached view stays Undefined until the setter is
                // used.
                if (_checkLevel == CheckLevel.Undefined && !IsDetached)
                {
                    string value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, ModelAttributeNames.CheckLevel, (string)null), true);
                    if (value != null)
                    {
                        // The attribute value is a format pattern with {0} set to the project's
                        // default level, then parsed to the enum with that default as fallback;
                        // for example, "{0}" resolves to the project default.
                        _checkLevel = ConvertUtilities.ToEnum<CheckLevel>(string.Format(CultureInfo.CurrentCulture, value, Project.DefaultCheckLevel), Project.DefaultCheckLevel);
                    }
                    else
                    {
                        _checkLevel = Project.DefaultCheckLevel;
                    }
                }

                return _checkLevel;
            }

            set
            {
                XmlUtilities.SetAttribute(Element, ModelAttributeNames.CheckLevel, value.ToString());
                // The cache is overwritten too, so the next read does not go back to the XML.
                _checkLevel = value;
            }
        }

        /// <summary>
        /// Determines if this view is distinct. Only used for persistent views.
        /// </summary>
        /// <value><b>true</b> if this view is distinct; otherwise <b>false</b>.</value>
        [ModelLevel(ModelLevel.Project)]
        [ModelValue(false, NodeName = "distinct")]
        [Category("Persistence")]
        [DisplayName("Is Distinct")]
        [Description("Determines if this view is distinct. Only used for persistent views.")]
        public bool IsDistinct
        {
            get
            {
                // Absent attribute means not distinct.
                return XmlUtilities.GetAttribute(Element, "distinct", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "distinct", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Determines if the inference engine will automatically infer a persistent view from this view.
        /// </summary>
        /// <value>
        ///   <b>true</b> if the inference engine will automatically infer a persistent view from this view; otherwise <b>false</b>.
        /// </value>
        [ModelLevel(ModelLevel.Properties)]
        [ModelValue(true, NodeName = "persistent")]
        [Category("Persistence")]
        [DisplayName("Is Persistent")]
        [Description("Determines if the inference engine will automatically infer a persistent view from this view.")]
        public bool IsPersistent
        {
            get
            {
                // Without an entity, or when the entity is not persistent, the view is never
                // persistent, whatever the attribute says.
                if (_entity == null)
                    return false;

                if (!_entity.IsPersistent)
                    return false;

                // Otherwise the attribute decides, and it defaults to true.
                return XmlUtilities.GetAttribute(Element, ModelAttributeNames.Persistent, true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "persistent", value.ToString().ToLowerInvariant());
            }
        }

        private string _persistenceName;

        /// <summary>
        /// Defines a persistence name for this view. Only used if this view is marked as persistent.
        /// </summary>
        /// <value>A persistence name for the view.</value>
        [ModelLevel(ModelLevel.Properties)]
        [Category("Persistence")]
        [DisplayName("Persistence Name")]
        [Description("Defines a persistence name for this view. Only used if this view is marked as persistent.")]
        public string PersistenceName
        {
            get
            {
                // Resolved once and cached; a detached view returns null until the setter is used.
                if (_persistenceName == null && !IsDetached)
                {
                    _persistenceName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, ModelAttributeNames.PersistenceName, (string)null), true);
                    if (_persistenceName == null)
                    {
                        // Exact, case-sensitive comparison picks the default-view pattern or the
                        // per-view pattern.
                        if (Name == DefaultViewName)
                        {
                            _persistenceName = ModelConstants.DefaultPersistenceViewName;
                        }
                        else
                        {
                            _persistenceName = ModelConstants.DefaultPersistenceViewPropertyName;
                        }
                    }

                    // Even an explicit attribute value is formatted with {0} entity persistence
                    // name, {1} view name, {2} entity name. For example, "{0}_{1}" with "Customer"
                    // and "Summary" gives "Customer_Summary".
                    _persistenceName = string.Format(Project.Culture, _persistenceName, _entity.PersistenceName, Name, _entity.Name);
                }

                return _persistenceName;
            }
            set
            {
                // The setter stores the value as given, without the formatting the getter applies.
                XmlUtilities.SetAttribute(Element, "persistenceName", value);
                _persistenceName = value;
            }
        }

        private string _name;

        /// <summary>
        /// Defines the view name.
        /// </summary>
        /// <value>The view name.</value>
        [ModelLevel(ModelLevel.Properties)]
        [ModelValue(AlwaysWrite = true)]
        [Category("Model")]
        [DisplayName("Name")]
        [Description("Defines the view name.")]
        public string Name
        {
            get
            {
                if (_name == null)
                {
                    // Read lazily on first access; a missing attribute is reported and the field
                    // stays null, so the next read tries again.
                    _name = XmlUtilities.GetAttribute(Element, ModelAttributeNames.Name, (string)null);

                    if (_name == null)
                    {
                        Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(ModelMessages.MissingViewName, Node.GetElementTrace(Element))));
                    }

                    RecomputeUniqueIds();
                }

                return _name;
            }
            set
            {
                // Comparing through the getter forces the lazy read, so setting the current name
                // is a no-op.
                if (Name == value)
                    return;

                // Null or empty names are rejected with ArgumentNullException before anything
                // changes.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException(ModelAttributeNames.Name, MessageFormatter.Format(ModelMessages.MissingName));
                }

                // Field and attribute are updated together, then ids are recomputed and listeners
                // notified, in that order.
                _name = value;
                XmlUtilities.SetAttribute(Element, ModelAttributeNames.Name, value);
                RecomputeUniqueIds();
                OnPropertyChanged("Name");
            }
        }

        private ViewPropertyCollection _properties;

        /// <summary>
        /// Defines the collection of view properties associated with this view.
        /// </summary>
        /// <value>The view property collection.</value>
        [Category("Model")]
        [ModelLevel(ModelLevel.Properties)]
        [DisplayName("Properties")]
        [Description("Defines the collection of view properties associated with this view.")]
        public ViewPropertyCollection Properties
        {
            get
            {
                return _properties;
            }
            private set
            {
                _properties = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a default form is inferred for this view (model
        /// attribute "createDefaultForm", true by default).
        /// </summary>
        internal bool CreateDefaultForm
        {
            get { return XmlUtilities.GetAttribute(Element, "createDefaultForm", true); }
        }

        /// <summary>
        /// Merges the given source view into this one, which is the receiver. The parameter name
        /// reported on null is "view".
        /// </summary>
        internal void MergeView(View viewElement)
        {
            if (viewElement == null)
            {
                throw new ArgumentNullException("view");
            }

            // Merging into itself is a no-op, and a source that is not inheritable is ignored
            // entirely.
            if (viewElement == this)
                return;

            if (!viewElement.IsInheritable)
                return;

            foreach (ViewProperty property in viewElement.Properties)
            {
                if (!property.IsInheritable)
                    continue;

                // Properties are matched by name. A missing one is copied in with the current
                // count as its index; an existing one takes the source's values only when its own
                // Inherits is true.
                ViewProperty existingProperty = Properties[property.Name];
                if (existingProperty == null)
                {
                    existingProperty = property.CopyTo(this, Properties.Count);
                    Properties.Add(existingProperty);
                }
                else if (existingProperty.Inherits)
                {
                    existingProperty.Inherit(property);
                }
            }

            // Attributes and messages are taken over only when this view inherits, with an empty
            // exclusion list so no attribute name is exempted.
            if (Inherits)
            {
                XmlUtilities.MergeAttributes(viewElement.Element, Element, new string[0]);
                viewElement.Messages.Copy(this, Messages, true);
            }
        }

        /// <summary>
        /// Copies explicitly the current instance to the specified entity.
        /// </summary>
        /// <param name="entity">The entity that will contain a copy of the current instance.</param>
        /// <param name="index">The index of the node relative to its siblings.</param>
        /// <returns>A copy of the view to the specified entity .</returns>
        public View CopyTo(Entity entity, int index)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            // CloneNode(false) copies the attributes only; child elements are not cloned, and
            // properties come from MergeView afterwards.
            XmlElement viewElement = (XmlElement)Element.CloneNode(false);
            // Unlike CreateView, the clone is appended under the target entity's element.
            entity.Element.AppendChild(viewElement);
            View view = new View(entity, index, viewElement);
            // Runs after construction because MergeView needs the new view's Properties collection
            // and its inheritance flags.
            view.MergeView(this);
            return view;
        }

        /// <summary>
        /// Defines options when inferring a persistent view from this view.
        /// </summary>
        /// <value>One of the <see cref="PersistenceViewsOptions"/> values.</value>
        [ModelLevel(ModelLevel.Properties)]
        [ModelValue(DefaultValuePath = "Project.PersistenceViewsOptions")]
        [Category("Persistence")]
        [DisplayName("Persistence Options")]
        [Description("Defines options when inferring a persistent view from this view.")]
        public PersistenceViewsOptions PersistenceOptions
        {
            get
            {
                // Absent attribute falls back to the project's options, or None when there is no
                // project.
                return XmlUtilities.GetAttribute(Element, "persistenceOptions", Project != null ? Project.PersistenceViewsOptions : PersistenceViewsOptions.None);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "persistenceOptions", value.ToString());
            }
        }

        private Persistence.View _persitenceView;

        /// <summary>
        /// Defines the persistence view that represent this view.
        /// </summary>
        /// <value>The persistence view.</value>
        [Category("Persistence")]
        public Persistence.View PersistenceView
        {
            get
            {
                return _persitenceView;
            }
            internal set
            {
                _persitenceView = value;
            }
        }

        /// <summary>
        /// Gets or sets the source table that is used for the persistent view.
        /// </summary>
        /// <value>The source table that is used for the persistent view.</value>
        [Category("Persistence")]
        public Persistence.Table SourceTable
        {
            get
            {
                // An unset source table reads as the entity's own table, so the getter never
                // returns null while an entity is present.
                if (_sourceTable == null && _entity != null)
                    return _entity.Table;

                return _sourceTable;
            }
            set
            {
                // Assigning the same reference does nothing.
                if (!object.ReferenceEquals(value, _sourceTable))
                {
                    // A table other than the entity's own must have a foreign key to the entity's
                    // table; otherwise the error is reported and the value is not stored. Null is
                    // always accepted and restores the fallback.
                    if (value != null && _entity != null && !object.ReferenceEquals(value, _entity.Table))
                    {
                        Constraint constraint = value.GetForeignKey(_entity.Table, null);
                        if (constraint == null)
                        {
                            Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(ModelMessages.ForeignKeyNotFoundInView, value.Name, _entity.Table.Name, Name, _entity.ClrFullTypeName)));
                            return;
                        }
                    }

                    _sourceTable = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the forms that belongs to this view.
        /// </summary>
        /// <value>A form collection.</value>
        [Category("UI")]
        [ModelLevel(ModelLevel.Properties)]
        [DisplayName("Forms")]
        [Description("Defines the collection of forms associated with this view.")]
        [Editor("CodeFluent.Modeler.Design.FormCollectionEditor, CodeFluent.Modeler", typeof(UITypeEditor))]
        public FormCollection Forms
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the method this view will be applied to.
        /// </summary>
        /// <value>The method this view will be applied to.</value>
        [ModelLevel(ModelLevel.Project)]
        [ModelValue(MethodUsages.None, NodeName = "usedForMethods")]
        [Category("Model")]
        [DisplayName("Used For Methods")]
        [Description("Defines the method this view will be applied to.")]
        public MethodUsages MethodUsages
        {
            get
            {
                // Absent attribute means None.
                return XmlUtilities.GetAttribute(Element, "usedForMethods", MethodUsages.None);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "usedForMethods", value.ToString());
            }
        }

        /// <summary>
        /// Defines how this view is tracked.
        /// </summary>
        /// <value>One of the <see cref="EntityTrackingModes"/> enumeration.</value>
        [ModelLevel(ModelLevel.Project)]
        [ModelValue(DefaultValuePath = "Entity.{0}")]
        [Category("Model")]
        [DisplayName("Tracking Modes")]
        [Description("Defines how this view is tracked.")]
        public EntityTrackingModes TrackingModes
        {
            get
            {
                // The attribute is read first, falling back to the project's default view tracking
                // modes, or UnknownValue without a project.
                EntityTrackingModes trackingModes = XmlUtilities.GetAttribute(Element, ModelAttributeNames.TrackingModes, Project != null ? Project.DefaultViewTrackingModes : EntityTrackingModes.UnknownValue);
                if (_entity != null && _entity.RootEntity != null)
                {
                    // UnknownValue takes the root entity's modes as they are.
                    if (trackingModes == EntityTrackingModes.UnknownValue)
                    {
                        trackingModes = _entity.RootEntity.TrackingModes;
                    }
                    else
                    {
                        // Otherwise each of the four flags is cleared when the root lacks it, and
                        // other flags pass through. For example, Time|User on a root with only
                        // Time gives Time.
                        if ((_entity.RootEntity.TrackingModes & EntityTrackingModes.Time) != EntityTrackingModes.Time)
                        {
                            trackingModes = trackingModes & ~EntityTrackingModes.Time;
                        }

                        if ((_entity.RootEntity.TrackingModes & EntityTrackingModes.User) != EntityTrackingModes.User)
                        {
                            trackingModes = trackingModes & ~EntityTrackingModes.User;
                        }

                        if ((_entity.RootEntity.TrackingModes & EntityTrackingModes.PersistenceHistory) != EntityTrackingModes.PersistenceHistory)
                        {
                            trackingModes = trackingModes & ~EntityTrackingModes.PersistenceHistory;
                        }

                        if ((_entity.RootEntity.TrackingModes & EntityTrackingModes.ModelHistory) != EntityTrackingModes.ModelHistory)
                        {
                            trackingModes = trackingModes & ~EntityTrackingModes.ModelHistory;
                        }
                    }
                }

                return trackingModes;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "trackingModes", value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the concurrency mode.
        /// </summary>
        /// <value>The concurrency mode.</value>
        [ModelLevel(ModelLevel.Project)]
        [ModelValue(DefaultValuePath = "Entity.{0}")]
        [Category("Persistence")]
        [DisplayName("Concurrency Mode")]
        public ConcurrencyMode ConcurrencyMode
        {
            get
            {
                // Same, the default, means the root entity's mode is used.
                ConcurrencyMode concurrencyMode = XmlUtilities.GetAttribute(Element, ModelAttributeNames.ConcurrencyMode, ConcurrencyMode.Same);
                if (_entity != null && _entity.RootEntity != null)
                {
                    if (concurrencyMode == ConcurrencyMode.Same)
                    {
                        concurrencyMode = _entity.RootEntity.ConcurrencyMode;
                    }
                    else if (concurrencyMode == ConcurrencyMode.Optimistic && _entity.RootEntity.ConcurrencyMode != ConcurrencyMode.Optimistic)
                    {
                        concurrencyMode = ConcurrencyMode.None;
                    }
                    else if (concurrencyMode == ConcurrencyMode.Pessimistic && _entity.RootEntity.ConcurrencyMode != ConcurrencyMode.Pessimistic)
                    {
                        concurrencyMode = ConcurrencyMode.None;
                    }
                }

                return concurrencyMode;
            }
            set 
            {
                XmlUtilities.SetAttribute(Element, "concurrencyMode", value.ToString()); 
            }
        }

        private BodyCollection _bodies;

        /// <summary>
        /// Defines the collection of bodies associated with this view. There is one body per language.
        /// </summary>
        /// <value>The bodies collection.</value>
        [Category("Model")]
        [ModelLevel(ModelLevel.Properties)]
        [DisplayName("Bodies")]
        [Description("Defines the collection of bodies associated with this view. There is one body per language.")]
        public BodyCollection Bodies
        {
            get
            {
                return _bodies;
            }
            private set
            {
                _bodies = value;
            }
        }

        /// <summary>
        /// Gets the body associated with the specified language.
        /// </summary>
        /// <param name="language">The language of the body to get.</param>
        /// <returns>A <see cref="Body"/> that represents the specified language.</returns>
        public Body GetBody(string language)
        {
            return GetBody(language, true);
        }

        /// <summary>
        /// Gets the body associated with the specified language.
        /// </summary>
        /// <param name="language">The language of the body to get.</param>
        /// <param name="returnUnspecified"><b>true</b> to return unspecified language body; otherwise, <b>false</b>.</param>
        /// <returns>A <see cref="Body"/> that represents the specified language.</returns>
        public Body GetBody(string language, bool returnUnspecified)
        {
            // Null or empty language means the unspecified-language body.
            if (string.IsNullOrEmpty(language))
            {
                language = Body.UnspecifiedLanguage;
            }

            // An exact match is returned first.
            Body body = Bodies[language];
            if (body != null)
                return body;

            // Falls back to the unspecified body only when it was requested and the asked language
            // was not itself unspecified. Returns null when nothing matches.
            if (!Body.IsUnspecifiedLanguage(language))
            {
                if (returnUnspecified)
                {
                    body = Bodies[Body.UnspecifiedLanguage];
                }
            }

            return body;
        }

        /// <summary>
        /// Same lookup as GetBody, but against the parsed nodes in _bodiesByLanguage, matched
        /// case-insensitively.
        /// </summary>
        internal BodyNode GetBodyInfo(string language)
        {
            return GetBodyInfo(language, true);
        }

        internal BodyNode GetBodyInfo(string language, bool returnUnspecified)
        {
            if (string.IsNullOrEmpty(language))
            {
                language = Body.UnspecifiedLanguage;
            }

            BodyNode body;
            // A hit returns at once. On a miss, body is null, and it stays null unless the
            // unspecified fallback below finds an entry.
            if (_bodiesByLanguage.TryGetValue(language, out body))
                return body;

            if (!Body.IsUnspecifiedLanguage(language))
            {
                if (returnUnspecified)
                {
                    _bodiesByLanguage.TryGetValue(Body.UnspecifiedLanguage, out body);
                }
            }

            return body;
        }

        internal SyntaxNodeCollection BodyNodes
        {
            get
            {
                // A new collection is built on every read, so changes to it do not affect the
                // view.
                SyntaxNodeCollection bodies = new SyntaxNodeCollection();
                foreach (BodyNode bodyInfo in _bodiesByLanguage.Values)
                {
                    bodies.Add(bodyInfo);
                }
                return bodies;
            }
        }

        string IMessageValue.GetValue(string @class, CultureInfo culture)
        {
            // Ignores the class and culture and returns the decamelized view name.
            return ConvertUtilities.Decamelize(Name);
        }

        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            // Writes the raw persistence-name attribute from the element, not the formatted
            // PersistenceName value, before the base attributes.
            WriteAttributeIfNotNull(writer, ModelAttributeNames.PersistenceName, XmlUtilities.GetAttribute(Element, ModelAttributeNames.PersistenceName, (string)null));
            base.WriteAttributes(writer, options);
        }

        /// <summary>
        /// Compares the current instance with another view.
        /// </summary>
        /// <param name="other">A view to compare to this instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the lexical relationship between the two comparands.
        /// </returns>
        public int CompareTo(View other)
        {
            if (object.ReferenceEquals(other, null))
            {
                throw new ArgumentNullException("other");
            }

            // Orders by name with string.CompareTo, which is culture-sensitive and case-aware.
            return this.Name.CompareTo(other.Name);
        }

        int IComparable.CompareTo(object obj)
        {
            if (object.ReferenceEquals(obj, null))
            {
                throw new ArgumentNullException("obj");
            }

            View view = obj as View;
            // A non-View argument also raises ArgumentNullException, not ArgumentException.
            if (object.ReferenceEquals(view, null))
            {
                throw new ArgumentNullException("obj");
            }

            return CompareTo(view);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public View Clone()
        {
            return Clone(null);
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="newName">The new name. Use <see langword='null'/> to use the source name.</param>
        public View Clone(string newName)
        {
            // Starts from the parameterless constructor, so the clone has no element-read state.
            View view = new View();
            if (newName != null)
            {
                // Goes through the Name setter, so an empty newName throws ArgumentNullException.
                view.Name = newName;
            }
            else
            {
                view.Name = Name;
            }
            // The clone is added to this view's entity before its properties are filled, which
            // needs Entity to be non-null.
            this.Entity.Views.Add(view);

            // Only view properties are cloned; bodies and forms are not copied.
            foreach (ViewProperty property in Properties)
            {
                ViewProperty cloneProperty = property.Clone();
                view.Properties.Add(cloneProperty);
            }

            return view;
        }
	}
}
