/*
 * Wraps a userType XML element as a model node whose key, display name and model id are all its
 * name, and whose scalar settings are read from and written straight to the element's attributes
 * on every access. The internal constructor creates the Rules, Renderers and TypedObjects
 * collections, then loads child elements: field elements become rules and renderer elements become
 * renderers, with a separate index counter for each kind. The raw field elements are also kept by
 * index so AddRules can rebuild the same rules under another typed object. Setters raise
 * property-change notifications only when the stored value actually differs.
 */
using System;
using System.Collections.Generic;
using GalreTo.Model.Common;
using System.Xml;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using System.Data;
using System.ComponentModel;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.UI;
using System.Diagnostics;
using GalreTo.Model.Design;
using GalreTo.Runtime.Design;

#pragma warning disable 1591

namespace GalreTo.Model
{
	/// <summary>
    /// Provides access to the <see cref="GalreTo.Model.UserType"/> object.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public sealed class UserType
        : KeyNode<string>
        , IDisplayNamedObject
        , IEditableNamedObject
        , INamedObject
        , IProjectNode
        , IRuleCollectionNode
        , IRendererCollectionNode
    {
        internal const string XmlElementName = "userType";

        /// <summary>
        /// Field elements loaded from XML, keyed by the rule index they were given; AddRules reads
        /// them back to create matching rules for another node.
        /// </summary>
        private readonly Dictionary<int, XmlElement> _rules;
        /// <summary>
        /// Cached name; null means it has not yet been read from the element's name attribute.
        /// </summary>
        private string _name;
        /// <summary>
        /// Next index for rule children; LoadChildNodes and GetNextIndex both advance it, so loaded
        /// and later-added rules share one sequence.
        /// </summary>
        private int _ruleCount;
        private int _rendererCount;
        private int _nodeCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreTo.Model.UserType"/> class.
        /// </summary>
        /// <param name="parentNode">The parent node.</param>
        /// <param name="index">The index position.</param>
        /// <param name="element">The wrapped <see cref="GalreTo.Model.UserType"/> element.</param>
        internal UserType(Node parentNode, int index, XmlElement element)
            : base(parentNode, index, element)
        {
            // The collections must exist before LoadChildNodes runs, because loading adds rules
            // and renderers into them.
            _rules = new Dictionary<int, XmlElement>();

            Renderers = new RendererCollection(this);
            Rules = new RuleCollection(this);
            TypedObjects = new UserTypeTypedObjectCollection(this);

            LoadChildNodes();
        }

        public UserType():base()
        {
            _rules = new Dictionary<int, XmlElement>();
            Renderers = new RendererCollection(this);
            Rules = new RuleCollection(this);
            TypedObjects = new UserTypeTypedObjectCollection(this);
            // Setting the name up front keeps the Name getter from reading an element attribute
            // that this constructor never loaded.
            _name = Node.UndefinedName;

            RecomputeUniqueIds();
        }

        public override string Key
        {
            // The key is the name, so renaming changes the key, which is why the Name setter calls
            // OnKeyChanged.
            get { return this.Name; }
        }

        /// <summary>
        /// Notifies this <see cref="GalreTo.Model.Node"/> that a child node is being added.
        /// </summary>
        /// <param name="child">The child node.</param>
        /// <returns>Returns <see langword="true"/> when the child node has been added; otherwise, returns <see langword="false"/>.</returns>
        protected internal override bool AddingChildNode(Node child)
        {
            // Renderers and rules go into their typed collections and report success; any other
            // child kind is left to the base class.
            Renderer renderer = child as Renderer;
            if (renderer != null)
            {
                this.Renderers.Add(renderer);
                return true;
            }

            Rule rule = child as Rule;
            if (rule != null)
            {
                this.Rules.Add(rule);
                return true;
            }

            return base.AddingChildNode(child);
        }

        /// <summary>
        /// Notifies this <see cref="GalreTo.Model.Node"/> that a child node is being removed.
        /// </summary>
        /// <param name="child">The child node.</param>
        /// <returns>Returns <see langword="true"/> when the child node has been removed; otherwise, returns <see langword="false"/>.</returns>
        protected internal override bool RemovingChildNode(Node child)
        {
            Renderer renderer = child as Renderer;
            if (renderer != null)
            {
                // Returns the collection's own result, so removing a renderer that is not in
                // Renderers reports false.
                return this.Renderers.Remove(renderer);
            }

            Rule rule = child as Rule;
            if (rule != null)
            {
                return this.Rules.Remove(rule);
            }

            return base.RemovingChildNode(child);
        }

        /// <summary>
        /// Gets the next index for a child <see cref="GalreTo.Model.Node"/>.
        /// </summary>
        /// <param name="child">The child node.</param>
        /// <returns>Returns the index of the child node.</returns>
        internal override int GetNextIndex(Node child)
        {
            // Each child kind has its own counter, so indexes are per kind: after loading two
            // fields and one renderer, the next rule gets 2 and the next renderer gets 1.
            if (child as Renderer != null)
                return _rendererCount++;

            Rule rule = child as Rule;
            if (rule != null)
                 return _ruleCount++;

            // Children that are neither renderers nor rules share this third sequence.
            return _nodeCount++;
        }

        /// <summary>
        /// Ensures all child nodes to be in sync with the wrapping Xml element.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            // The base nodes are synced first, then rules, then renderers.
            base.EnsureChildNodes();
            this.ChildNodes.EnsureChildNodes(this.Rules);
            this.ChildNodes.EnsureChildNodes(this.Renderers);
        }

        /// <summary>
        /// Loads all child nodes from the wrapping Xml element.
        /// </summary>
        protected internal override void LoadChildNodes()
        {
            foreach (XmlNode node in this.Element.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                // Non-element nodes such as text and comments are skipped, as are elements that
                // Project.IsDesignEnabled rejects.
                if (element == null || !Project.IsDesignEnabled(this.Project, element))
                    continue;

                switch (GetNodeType(element, NodeType.Undefined))
                {
                    // These element kinds are allowed under a user type but produce no child node
                    // here.
                    case NodeType.Attribute:
                    case NodeType.Documentation:
                    case NodeType.Message:
                        continue;

                    case NodeType.Field:
                        {
                            // A field element is loaded as a rule; the post-increment hands out 0,
                            // 1, 2 in document order.
                            this.LoadChildNodesField(element, _ruleCount++);
                            continue;
                        }

                    case NodeType.Renderer:
                        {
                            this.LoadChildNodesRenderer(element, _rendererCount++);
                            continue;
                        }
                }

                // Any element kind not handled above is reported as unsupported, quoting the
                // element's outer XML without its children.
                Project.Throw(this.Project, new CodeFluentException(
                    Node.CreateNodeInfo(this, element as IXmlLineInfo),
                    ExceptionResources.XmlElementNotSupported(TypeName, element.Name, element.CloneNode(false).OuterXml)));

                // If Project.Throw returns instead of throwing, this break stops the loop, so the
                // remaining child elements are not loaded.
                break;
            }
        }

        [Browsable(false)]
        public bool HasRules
        {
            // Counts only rules loaded from field elements; rules added later through
            // AddingChildNode are not in _rules and do not make this true.
            get { return _rules.Count > 0; }
        }

        internal void AddRules(ITypedObject parent, RuleCollection childRules)
        {
            // New rules continue numbering after those already in the target collection: with 3
            // existing rules and two stored elements, the new rules get indexes 3 and 4.
            int index = childRules.Count;
            foreach (XmlElement element in this._rules.Values)
            {
                // Each new rule wraps the same field element as the original, but with the target
                // node as its parent.
                Rule rule = new Rule((Node)parent, index++, element);
                childRules.Add(rule);
            }
        }

        private void LoadChildNodesField(XmlElement element, int ruleIndex)
        {
            // Dictionary.Add throws on a repeated index; indexes here come from the _ruleCount
            // post-increment and so do not repeat during one load.
            _rules.Add(ruleIndex, element);

            Rule rule = new Rule(this, ruleIndex, element);
            this.Rules.Add(rule);
        }

        private void LoadChildNodesRenderer(XmlElement element, int rendererIndex)
        {
            Renderer renderer = new Renderer(this, rendererIndex, element);
            this.Renderers.Add(renderer);
            // The renderer loads its own children after being added to this node.
            renderer.LoadChildNodes();
        }

        public override string ElementName
        {
            get { return XmlElementName; }
        }

        /// <summary>
        /// Gets the display name of this <see cref="GalreTo.Model.UserType"/>.
        /// </summary>
        [Category("Document Object Model")]
        public string DisplayName
        {
            get { return this.Name; }
        }

        public override string ModelId
        {
            get { return this.Name; }
        }

        public override NodeType NodeType
        {
            get { return NodeType.UserType; }
        }

        /// <summary>
        /// Gets or sets the name for this <see cref="GalreTo.Model.UserType"/>.
        /// </summary>
        [Category("Model")]
        [Description("Defines the user type name.")]
        [ModelLevel(ModelLevel.Minimal)]
        public string Name
        {
            get
            {
                // Lazy load: the first read takes the name attribute, and a missing attribute is
                // reported through Project.Throw.
                if (_name == null)
                {
                    _name = XmlUtilities.GetAttribute(this.Element, "name", (string)null);
                    if (_name == null)
                    {
                        Project.Throw(this.Project, new CodeFluentException(this, ExceptionResources.AttributeCanNotBeEmpty("name", Node.GetName(this.Element))));
                    }

                    // Unique ids depend on the name, so they are recomputed each time the name is
                    // first loaded or changed.
                    RecomputeUniqueIds();
                }
                return _name;
            }
            set
            {
                // Reading Name here also triggers the lazy load, so _name holds the current name
                // when oldName is captured below.
                if (Name == value)
                    return;

                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException("name", ExceptionResources.ValueCanNotBeNullOrEmpty("name"));

                // Renaming to a name another user type in the same project already uses is refused
                // before anything is changed.
                if (this.Project != null && this.Project.UserTypes[value] != null)
                    throw new ArgumentNullException("name", ExceptionResources.InstanceAlreadyExists(this.NodeType, value, this.NodeType));

                // we need old name to check if event should be raised
                string oldName = _name;
                // The name is stored in the field and in the element's attribute, so later reads
                // and saved XML agree.
                _name = ConvertUtilities.Nullify(value, true);

                RecomputeUniqueIds();
                XmlUtilities.SetAttribute(this.Element, "name", _name);

                // OnKeyChanged gets the old name so key-based lookups that still hold the old key
                // can be updated.
                if (oldName != value)
                {
                    OnKeyChanged(oldName);
                    this.OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Gets or sets the type name of this <see cref="GalreTo.Model.UserType"/>.
        /// </summary>
        /// <value>The type name of the <see cref="GalreTo.Model.UserType"/>.</value>
        [Category("Model")]
        [Description("Defines this user type type name. The type name can be a GalreTo alias or a Clr type name.")]
        [ModelLevel(ModelLevel.Minimal)]
        [DefaultValue(null)]
        [DisplayName("Type Name")]
        [Editor(typeof(TypeNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string TypeName
        {
            // Like the other attribute-backed properties below, this reads the attribute on every
            // access with no caching, and returns the given default when the attribute is absent.
            get { return XmlUtilities.GetAttribute<string>(this.Element, "typeName", null); }
            set
            {
                // The comparison means assigning the current value neither rewrites the attribute
                // nor raises PropertyChanged.
                if (this.TypeName != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "typeName", value);
                    this.OnPropertyChanged("TypeName");
                }
            }
        }

        [Category("UI")]
        [Description("Defines the format string used when rendering this user type.")]
        [ModelLevel(ModelLevel.Metadata)]
        [DefaultValue(null)]
        [DisplayName("Format")]
        public string Format
        {
            get { return XmlUtilities.GetAttribute<string>(this.Element, "format", null); }
            set
            {
                if (this.Format != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "format", value);
                    this.OnPropertyChanged("Format");
                }
            }
        }

        [Category("UI")]
        [Description("Defines the assembly name defining this user type.")]
        [ModelLevel(ModelLevel.Metadata)]
        [DefaultValue(null)]
        [DisplayName("Assembly Name")]
        public string AssemblyName
        {
            get { return XmlUtilities.GetAttribute<string>(this.Element, "assemblyName", null); }
            set
            {
                if (this.AssemblyName != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "assemblyName", value);
                    this.OnPropertyChanged("AssemblyName");
                }
            }
        }

        [Category("Persistence")]
        [Description("Defines the low-level persistence type of this user type unerlying data.")]
        [ModelLevel(ModelLevel.Metadata)]        
        [DefaultValue(DbType.Object)]
        [DisplayName("DbType")]
        public DbType DbType
        {
            // An absent dbType attribute reads as DbType.Object; the setter writes the enum
            // member's name.
            get { return XmlUtilities.GetAttribute<DbType>(this.Element, "dbType", DbType.Object); }
            set
            {
                if (this.DbType != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "dbType", value.ToString());
                    this.OnPropertyChanged("DbType");
                }
            }
        }

        [Category("Persistence")]
        [Description("Defines the GalreTo User Interface type.")]
        [ModelLevel(ModelLevel.Metadata)]
        [DefaultValue(UIType.Undefined)]
        [DisplayName("UI Type")]
        public UIType UIType
        {
            // An absent uiType attribute reads as UIType.Undefined; the setter stores the enum
            // name so this getter can parse it back.
            get { return XmlUtilities.GetAttribute<UIType>(this.Element, "uiType", UIType.Undefined); }
            set
            {
                if (this.UIType != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "uiType", value.ToString());
                    this.OnPropertyChanged("UIType");
                }
            }
        }

        [Category("Persistence")]
        [Description("Determines if the persistence default value will be used when communicating with the persistence layer.")]
        [ModelLevel(ModelLevel.Minimal)]
        [DefaultValue(true)]
        [DisplayName("Use Persistence Default Value")]
        public bool MustUsePersistenceDefaultValue
        {
            // An absent attribute reads as true.
            get { return XmlUtilities.GetAttribute(this.Element, "usePersistenceDefaultValue", true); }
            set
            {
                if (this.MustUsePersistenceDefaultValue != value)
                {
                    // bool.ToString gives "True" or "False", so it is lowercased to the XML
                    // boolean form "true" or "false".
                    XmlUtilities.SetAttribute(this.Element, "usePersistenceDefaultValue", value.ToString().ToLowerInvariant());
                    this.OnPropertyChanged("MustUsePersistenceDefaultValue");
                }
            }
        }

        [Category("Persistence")]
        [Description("Defines the persistence default value to use when communicating with the persistence layer.")]
        [ModelLevel(ModelLevel.Metadata)]
        [DefaultValue(null)]
        [DisplayName("Persistence Default Value")]
        public string PersistenceDefaultValue
        {
            get { return XmlUtilities.GetAttribute<string>(this.Element, "persistenceDefaultValue", null); }
            set
            {
                if (this.PersistenceDefaultValue != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "persistenceDefaultValue", value);
                    this.OnPropertyChanged("PersistenceDefaultValue");
                }
            }
        }

        [Category("Model")]
        [Description("Defines the MIME content type.")]
        [ModelLevel(ModelLevel.Metadata)]
        [DefaultValue(null)]
        [DisplayName("Content Type")]
        public string ContentType
        {
            get { return XmlUtilities.GetAttribute(this.Element, "contentType", (string)null); }
            set
            {
                if (this.ContentType != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "contentType", value);
                    this.OnPropertyChanged("ContentType");
                }
            }
        }

        [Category("Model")]
        [Description("Determines if this user type can be used for sort operations.")]
        [ModelLevel(ModelLevel.Minimal)]
        [DefaultValue(true)]
        [DisplayName("Is Sortable")]
        public bool IsSortable
        {
            get { return XmlUtilities.GetAttribute<bool>(this.Element, "sortable", true); }
            set
            {
                if (this.IsSortable != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "sortable", value.ToString().ToLowerInvariant());
                    this.OnPropertyChanged("IsSortable");
                }
            }
        }

        [Category("Persistence")]
        [Description("Determines if this user type data can be null when stored in the persistence layer.")]
        [ModelLevel(ModelLevel.Minimal)]
        [DefaultValue(true)]
        [DisplayName("Is Persistence Nullable")]
        public bool IsPersistenceNullable
        {
            // Defaults to true when the persistenceNullable attribute is missing.
            get { return XmlUtilities.GetAttribute<bool>(this.Element, "persistenceNullable", true); }
            set
            {
                if (this.IsPersistenceNullable != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "persistenceNullable", value.ToString().ToLowerInvariant());
                    this.OnPropertyChanged("IsPersistenceNullable");
                }
            }
        }

        [Category("Model")]
        [Description("Determines if this user type data can be null in general (model layer, persistence layer).")]
        [ModelLevel(ModelLevel.Minimal)]
        [DefaultValue(true)]
        [DisplayName("Is Nullable")]
        public bool IsNullable
        {
            // Defaults to true when the nullable attribute is missing.
            get { return XmlUtilities.GetAttribute(this.Element, "nullable", true); }
            set
            {
                if (value != this.IsNullable)
                {
                    XmlUtilities.SetAttribute(this.Element, "nullable", value.ToString().ToLowerInvariant());
                    this.OnPropertyChanged("IsNullable");
                }
            }
        }

        [Category("Persistence")]
        [Description("Determines if the user type is a persistence identity. May not be supported by all persistence providers.")]
        [ModelLevel(ModelLevel.Minimal)]
        [DefaultValue(false)]
        [DisplayName("Is Persistence Identity")]
        public bool IsPersistenceIdentity
        {
            // Defaults to false when the persistenceIdentity attribute is missing.
            get { return XmlUtilities.GetAttribute<bool>(this.Element, "persistenceIdentity", false); }
            set
            {
                if (this.IsPersistenceIdentity != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "persistenceIdentity", value.ToString().ToLowerInvariant());
                    this.OnPropertyChanged("IsPersistenceIdentity");
                }
            }
        }

        [Category("Persistence")]
        [Description("Determines if this user type data is stored as unicode.")]
        [ModelLevel(ModelLevel.Minimal)]
        [DefaultValue(false)]
        [DisplayName("Is Persistence Unicode")]
        public bool IsPersistenceUnicode
        {
            // The getter's fallback for a missing persistenceUnicode attribute is true.
            get { return XmlUtilities.GetAttribute<bool>(this.Element, "persistenceUnicode", true); }
            set
            {
                if (this.IsPersistenceUnicode != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "persistenceUnicode", value.ToString().ToLowerInvariant());
                    this.OnPropertyChanged("IsPersistenceUnicode");
                }
            }
        }

        [Category("Model")]
        [Description("Defines the metadata for a binary large object property.")]
        [ModelLevel(ModelLevel.Metadata)]
        [DefaultValue(BinaryLargeObjectMetaDatas.Default)]
        [DisplayName("Binary Large Object MetaDatas")]
        public BinaryLargeObjectMetaDatas BinaryLargeObjectMetaDatas
        {
            // An absent attribute reads as BinaryLargeObjectMetaDatas.Default; the setter writes
            // the value's ToString form.
            get { return XmlUtilities.GetAttribute(this.Element, "binaryLargeObjectMetaDatas", BinaryLargeObjectMetaDatas.Default); }
            set
            {
                if (this.BinaryLargeObjectMetaDatas != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "binaryLargeObjectMetaDatas", value.ToString());
                    this.OnPropertyChanged("BinaryLargeObjectMetaDatas");
                }
            }
        }

        [Category("Model")]
        [Description("Defines the default value.")]
        [ModelLevel(ModelLevel.Minimal)]
        [DefaultValue(null)]
        [DisplayName("Default Value")]
        public string DefaultValue
        {
            get { return XmlUtilities.GetAttribute<string>(this.Element, "defaultValue", null); }
            set
            {
                if (this.DefaultValue != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "defaultValue", value);
                    this.OnPropertyChanged("DefaultValue");
                }
            }
        }

        [Category("Model")]
        [Description("Defines this user type maximum length. Mostly used for storage or persistence operations.")]
        [ModelLevel(ModelLevel.Minimal)]
        [DefaultValue(int.MaxValue)]
        [DisplayName("Maximum Length")]
        public int MaxLength
        {
            // An absent maxLength attribute reads as int.MaxValue; the setter writes the number in
            // its ToString form.
            get { return XmlUtilities.GetAttribute(this.Element, "maxLength", int.MaxValue); }
            set
            {
                if (this.MaxLength != value)
                {
                    XmlUtilities.SetAttribute(this.Element, "maxLength", value.ToString());
                    this.OnPropertyChanged("MaxLength");
                }
            }
        }

        [Category("Model")]
        public RuleCollection Rules { get; private set; }

        [Category("UI")]
        public RendererCollection Renderers { get; private set; }

        [Category("Model")]
        public UserTypeTypedObjectCollection TypedObjects { get; private set; }

        /// <summary>
        /// Writes owning element attributes using the provided <see cref="XmlWriter"/>.
        /// </summary>
        /// <param name="writer">A <see cref="XmlWriter"/>.</param>
        /// <param name="options">The <see cref="ProjectSaveOptions"/> options.</param>
        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            // Copies the wrapped element's attributes as they are, keeping each prefix, local name
            // and namespace, and leaves out those MustNeverWriteAttribute excludes.
            foreach (XmlAttribute attribute in this.Element.Attributes)
            {
                if (MustNeverWriteAttribute(attribute))
                    continue;

                writer.WriteAttributeString(
                    attribute.Prefix,
                    attribute.LocalName,
                    attribute.NamespaceURI,
                    attribute.Value);
            }
        }
    }
}
