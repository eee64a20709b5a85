using System;
using System.Diagnostics;
using System.CodeDom;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using System.Xml;
using SytaRa.License;
using GalreTo.Model.Common;
using GalreTo.Model.Design;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents an attribute. Root element is, for example, &lt;attribute name="DescriptionAttribute" class="System.ComponentModel.DescriptionAttribute"&gt;&lt;argument expression="@sys_name description"/&gt;&lt;/attribute&gt;.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    [Editor(typeof(AttributeArgumentCollectionEditor), typeof(ComponentEditor))]
    [Editor("CodeFluent.Modeler.Design.FormComponentEditor, CodeFluent.Modeler", typeof(ComponentEditor))]
    public sealed class Attribute : Node, IDynamicDefaultValueProvider, IDisplayNamedObject, IEditableNamedObject, INamedObject, IComparable<Attribute>, IComparable
    {
        internal const string NodeName = "attribute";
        private readonly int _defaultSortOrder;
        private int _nextArgumentIndex;
        private int _nextMessageIndex;
        private string _name;
        private AttributeArgumentCollection _arguments;

        /// <summary>
        /// The WCF ServiceModel prefix.
        /// </summary>
        public const string ServiceModelPrefix = "_serviceModel:";

        /// <summary>
        /// Used when the attribute is loaded from model XML. The load index becomes the default
        /// sort order, so attributes with no explicit "sortOrder" keep their document order when
        /// sorted.
        /// </summary>
        /// <summary>
        /// Returns whether a .NET attribute whose usage is <paramref name="validOn"/> can be put on
        /// the code generated for a node of the given type.
        /// </summary>
        internal static bool IsValidOn(NodeType nodeType, AttributeTargets validOn)
        {
            switch (nodeType)
            {
                case NodeType.Entity:
                    return (validOn & AttributeTargets.Class) != 0;
                case NodeType.Property:
                    return (validOn & (AttributeTargets.Property | AttributeTargets.Field)) != 0;
                case NodeType.Enumeration:
                    return (validOn & AttributeTargets.Enum) != 0;
                case NodeType.EnumerationValue:
                    return (validOn & AttributeTargets.Field) != 0;
                case NodeType.Method:
                    return (validOn & AttributeTargets.Method) != 0;
                case NodeType.MethodParameter:
                    return (validOn & AttributeTargets.Parameter) != 0;
                default:
                    return validOn == AttributeTargets.All;
            }
        }

        internal Attribute(Node parent, int index, XmlElement element)
            : base(parent, index, element)
        {
            // The collection must exist before Init runs, because Init adds both inline and
            // embedded arguments to it.
            this._arguments = new AttributeArgumentCollection(this);
            this._defaultSortOrder = index;
            Init();
        }

        /// <summary>
        /// Creates a new instance of the Attribute class.
        /// </summary>
        public Attribute()
        {
            // With no backing element, the name starts as UndefinedName rather than null, so the
            // Name getter does not try to read it from XML.
            this._arguments = new AttributeArgumentCollection(this);
            this._name = UndefinedName;
        }

        #region Node

        /// <summary>
        /// Called just before a child node is added to this node. A node can rejects children depending of the element name of the child node, for example, types should only accept attributes as children.
        /// </summary>
        /// <param name="child">Child node to add.</param>
        /// <returns>True if the child node can be added; otherwise, false.</returns>
        protected internal override bool AddingChildNode(Node child)
        {
            AttributeArgument argument = child as AttributeArgument;

            if (argument != null)
            {
                // Arguments become part of the Arguments collection rather than the generic child
                // list, which is also why EnsureChildNodes exposes that collection as a single
                // child entry.
                this.Arguments.Add(argument);
                return true;
            }

            return base.AddingChildNode(child);
        }

        /// <summary>
        /// Called just before a child node is deleted from this node. A node can rejects children depending of the element name of the child node, for example, types should only accept attributes as children.
        /// </summary>
        /// <param name="child">Child node to remove.</param>
        /// <returns>True if the child node can be removed; otherwise, false.</returns>
        protected internal override bool RemovingChildNode(Node child)
        {
            AttributeArgument argument = child as AttributeArgument;

            if (argument != null)
            {
                // The result of the collection removal is returned as is, so removing an argument
                // that is not in this attribute reports false.
                return this.Arguments.Remove(argument);
            }

            return base.RemovingChildNode(child);
        }

        /// <summary>
        /// Called by the Model Object Model to let a node adds its internal hierarchy. While overriding this method, always called its base method.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            base.EnsureChildNodes();
            // The base hierarchy is built first. The argument collection is then appended as one
            // child node, so the model tree shows the arguments grouped under it.
            this.ChildNodes.EnsureChildNodes(this.Arguments);
        }

        internal override int GetNextIndex(Node child)
        {
            // Arguments and all other children draw from separate counters, so argument indexes
            // stay dense (0, 1, 2...) no matter how many other children are added.
            if (child is AttributeArgument)
            {
                return _nextArgumentIndex++;
            }

            return _nextMessageIndex++;
        }

        #endregion

        /// <summary>
        /// Defines whether the attribute is used as CLR attribute. Returns true when Class is null or Class starts with `_serviceModel:`.
        /// </summary>
        [Browsable(false)]
        public bool IsClrCustomAttribute
        {
            // An empty class, or one in the reserved WCF ServiceModel namespace, means the Name is
            // emitted as a CLR attribute. Any other class means a producer interprets the
            // attribute.
            get { return string.IsNullOrEmpty(this.Class) || this.Class.StartsWith(ServiceModelPrefix); }
        }

        /// <summary>
        /// Returns a value indicating whether a node is equivalent to another node, that is, when they have the same element and typename.
        /// </summary>
        /// <param name="node">Other node to compare.</param>
        /// <returns>True if the nodes are equivalents; otherwise, false</returns>
        public override bool IsEquivalent(Node node)
        {
            Attribute attribute = node as Attribute;

            if (attribute == null)
            {
                return false;
            }

            // Equivalence compares the underlying XML elements, not the Name or the Arguments, so
            // two attributes that differ only in cached state still compare as equivalent.
            return Node.Equals(this.Element, node.Element);
        }

        #region CanHave
        /// <summary>
        /// Gets a value indicating whether this concept can have messages.
        /// </summary>
        protected internal override bool CanHaveMessages
        {
            get { return false; }
        }
        #endregion

        private void Init()
        {
            // Arguments:
            string text = XmlUtilities.GetAttribute(this.Element, ModelConstants.ArgumentsAttribute);

            if (text != null)
            {
                NameValueCollectionCollection arguments = new NameValueCollectionCollection(text, ModelConstants.ArgumentSeparatorChar, ModelConstants.ArgumentQuoteChar, ModelConstants.ArgumentNameValueSeparatorChar, true, false);

                foreach (NameValueCollection argument in arguments)
                {
                    string name;
                    string expression;

                    // An entry with no value is a bare positional argument, and its whole text is
                    // the expression. For example "true" gives a null name and the expression
                    // "true", while "Name=x" gives the name "Name" and the expression "x".
                    if (argument[0] == null)
                    {
                        name = null;
                        expression = argument.Name;
                    }
                    else
                    {
                        name = argument.Name;
                        expression = argument[0].ToString();
                    }

                    // The shared counter is advanced here as well as in AddChildArgument, so
                    // inline and embedded arguments never receive the same default index.
                    AttributeArgument attrArg = AttributeArgument.Create(this.Project, this, _nextArgumentIndex++, name, expression);
                    this.Arguments.Add(attrArg);
                }
            }

            // Embedded arguments:
            foreach (XmlNode node in this.Element)
            {
                XmlElement element = node as XmlElement;

                // Elements that are disabled for design are skipped entirely and get no index.
                if (element != null && Project.IsDesignEnabled(this.Project, element))
                {
                    // Elements of an unrecognised kind are classified as AttributeArgument by
                    // default, so bare children still load as arguments.
                    NodeType type = GetNodeType(element, NodeType.AttributeArgument);
                    switch (type)
                    {
                        case NodeType.AttributeArgument:
                            AddChildArgument(element);
                            break;
                        case NodeType.DocumentationProducer:
                        case NodeType.StandardNUnitProducer:
                        case NodeType.StandardVSPPropertiesProducer:
                            // These producer configuration nodes may appear inside an attribute
                            // and are ignored here, not treated as errors.
                            continue;
                        default:
                            // Any other node kind is reported through the project, and the message
                            // includes the element's location and its shallow outer XML.
                            this.Project.Throw(new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), MessageFormatter.Format("Node '{0}' is not valid here. Outer XML is '{1}'.", element.Name, element.CloneNode(false).OuterXml)));
                            break;
                    }
                }
            }

            // Sorting runs after both sources have been loaded, so explicit sortOrder values can
            // reorder inline and embedded arguments relative to each other.
            this.Arguments.Sort();
        }

        private void AddChildArgument(XmlElement element)
        {
            AttributeArgument argument = new AttributeArgument(this, _nextArgumentIndex++, element);
            this.Arguments.Add(argument);
        }

        /// <summary>
        /// Gets the element name associated with this node.
        /// </summary>
        public override string ElementName
        {
            get { return NodeName; }
        }

        /// <summary>
        /// Checks whether this attribute is used in the specified context.
        /// </summary>
        /// <param name="context">The context to check.</param>
        /// <returns>True if this attribute is used in the specified context; otherwise, false.</returns>
        public bool UseInContext(AttributeContext context)
        {
            // A Specific attribute is never selected by a context query, even when the query
            // passes the default (zero) context.
            if (this.Context == AttributeContext.Specific)
            {
                return false;
            }

            // The default, zero, context matches every attribute that is not Specific.
            if (context == default(AttributeContext))
            {
                return true;
            }

            // Every flag requested in the context must be set on this attribute. For example, with
            // Context = A|B, a query for A returns true and a query for A|C returns false.
            return (this.Context & context) == context;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the attribute name. The final meaning of this depends on the attribute class, the type of owning concept, and the configured producers.
        /// </summary>
        [ModelValue(AlwaysWrite = true), ModelLevel(ModelLevel.Normal)]
        [Editor(typeof(AttributeNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Description("Defines the attribute name. The final meaning of this depends on the attribute class, the type of owning concept, and the configured producers.")]
        [Category("Model")]
        [DisplayName("Name")]
        public string Name
        {
            get
            {
                if (this._name == null)
                {
                    // The name is read lazily from the element and cached. A missing "name"
                    // attribute is reported through the project instead of being returned as null.
                    this._name = XmlUtilities.GetAttribute(this.Element, "name");

                    if (this._name == null)
                    {
                        this.Project.Throw(new CodeFluentException(this, MessageFormatter.Format("Cannot get {0} '{1}' value. Outer XML is '{2}'.", NodeName, "name", Node.GetElementXml(this.Element))));
                    }
                }

                return this._name;
            }
            set
            {
                // Assigning the current name is a no-op, and it is checked before validation. Note
                // that reading Name here may itself trigger the lazy load.
                if (this.Name == value)
                {
                    return;
                }

                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("name", Strings.GetString("NameCannotBeNullOrEmpty"));
                }

                // The cache and the XML are updated together so that they stay consistent.
                this._name = value;
                XmlUtilities.SetAttribute(this.Element, "name", value);
            }
        }

        /// <summary>
        /// Gets or sets the attribute context. Default value is All.
        /// </summary>
        [ModelValue(AttributeContext.All)]
        [Description("Defines the context in which this attribute will be used.")]
        [Category("Model")]
        [DisplayName("Context")]
        [ModelLevel(ModelLevel.Normal)]
        public AttributeContext Context
        {
            // When the XML has no "context" attribute, the default is All, so an attribute matches
            // every context query unless it is restricted.
            get { return XmlUtilities.GetAttribute<AttributeContext>(this.Element, "context", AttributeContext.All); }
            set { XmlUtilities.SetAttribute(this.Element, "context", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the attribute class. Attribute classes starting with the underscore ('_') character are reserved by CodeFluent Entities.
        /// </summary>
        [ModelValue(AlwaysWrite = true), ModelLevel(ModelLevel.Normal)]
        [Description("Defines the attribute class. Attribute classes starting with the underscore ('_') character are reserved by CodeFluent Entities.")]
        [DisplayName("Class")]
        [Editor(typeof(AttributeClassEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Category("Model")]
        public string Class
        {
            get { return XmlUtilities.GetAttribute(this.Element, "class"); }
            set
            {
                // The class text is normalised by the editor's parser before it is stored, so the
                // stored value can differ from the text assigned.
                XmlUtilities.SetAttribute(this.Element, "class", AttributeClassEditor.GetAttributeClassName(value));
            }
        }

        #region Runtime
        /// <summary>
        /// Gets this attribute instance runtime name. Default value is the model type name.
        /// </summary>
        [Category("Document Object Model")]
        public string DisplayName
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets a value indicating the model ID.
        /// </summary>
        public override string ModelId
        {
            get { return this.ModelIndex.ToString(); }
        }

        #endregion

        /// <summary>
        /// Gets the attribute node type.
        /// </summary>
        public override NodeType NodeType
        {
            get { return NodeType.Attribute; }
        }

        #region Hides from UI

        /// <summary>
        /// Gets the collection of additional metadata attached to this node.
        /// </summary>
        [Browsable(false)]
        public override AttributeCollection Attributes
        {
            get { return base.Attributes; }
        }

        /// <summary>
        /// Gets or sets the part in which this node is defined. This is only used for WCF and ASMX web service serialization contracts.
        /// </summary>
        [Browsable(false)]
        public override Packaging.ProjectPart Part
        {
            get { return base.Part; }
            set { base.Part = value; }
        }

        /// <summary>
        /// Gets or sets the node producer flags.
        /// </summary>
        [Browsable(false)]
        public override ProductionFlags ProductionFlags
        {
            get { return base.ProductionFlags; }
            set { base.ProductionFlags = value; }
        }

        /// <summary>
        /// Determines whether is node is visible on all UI of CodeFluent Modeler.
        /// </summary>
        [Browsable(false)]
        public override bool UIEnabled
        {
            get { return base.UIEnabled; }
            set { base.UIEnabled = value; }
        }
        #endregion

        #endregion

        internal static bool NodeTypeToAttributeTargets(NodeType nodeType, AttributeTargets targets)
        {
            // All matches every node type, including types that are not listed in the switch
            // below.
            if (targets == AttributeTargets.All)
            {
                return true;
            }

            switch (nodeType)
            {
                // Entities are generated as either classes or structs, so either target allows
                // them.
                case NodeType.Entity:
                    if ((targets & AttributeTargets.Class) == AttributeTargets.Class)
                    {
                        return true;
                    }
                    if ((targets & AttributeTargets.Struct) == AttributeTargets.Struct)
                    {
                        return true;
                    }
                    break;
                case NodeType.Property:
                    if ((targets & AttributeTargets.Property) == AttributeTargets.Property)
                    {
                        return true;
                    }
                    break;
                case NodeType.Enumeration:
                    if ((targets & AttributeTargets.Enum) == AttributeTargets.Enum)
                    {
                        return true;
                    }
                    break;
                // Enumeration values are generated as fields.
                case NodeType.EnumerationValue:
                    if ((targets & AttributeTargets.Field) == AttributeTargets.Field)
                    {
                        return true;
                    }
                    break;
                case NodeType.Interface:
                    if ((targets & AttributeTargets.Interface) == AttributeTargets.Interface)
                    {
                        return true;
                    }
                    break;
                case NodeType.Method:
                    if ((targets & AttributeTargets.Method) == AttributeTargets.Method)
                    {
                        return true;
                    }
                    break;
                case NodeType.MethodParameter:
                    if ((targets & AttributeTargets.Parameter) == AttributeTargets.Parameter)
                    {
                        return true;
                    }
                    break;
            }

            // A node type that is not listed, or whose target flag is missing, cannot carry the
            // attribute.
            return false;
        }



        /// <summary>
        /// Gets the arguments. The final meaning of this depends on the class, the type of owning concept, and the configured producers.
        /// </summary>
        [GalreTo.Model.Common.Design.ModelLevel(GalreTo.Model.Common.Design.ModelLevel.Normal), DisplayName("Arguments"), Category("Model"), Description("Defines the list of arguments for this attribute. The final meaning of this depends on the class, the type of owning concept, and the configured producers.")]
        public AttributeArgumentCollection Arguments
        {
            get { return this._arguments; }
            private set { _arguments = value; }
        }

        #region IDynamicDefaultValueProvider Members

        bool IDynamicDefaultValueProvider.TryGetDefaultValue(string propertyName, out object value)
        {
            // SortOrder is the only property with a dynamic default here. Any other name indicates
            // a model metadata inconsistency, so it throws.
            if (propertyName == "SortOrder")
            {
                value = this._defaultSortOrder;
            }
            else
            {
                throw new CodeFluentInternalException("Model internal error in attribute default value: '" + propertyName + "' is not supported.");
            }

            return true;
        }

        #endregion



        /// <summary>
        /// Gets or sets the attribute sort order in the declaring collection.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true), ModelLevel(ModelLevel.Normal)]
        [DisplayName("Sort Order")]
        [Category("Model")]
        [Description("Defines this attribute sort order in the declaring collection.")]
        public int SortOrder
        {
            // When no explicit value is present, the default is the load index. The value is
            // parsed using the current culture, while the setter writes with int.ToString(), which
            // also uses the current culture.
            get { return XmlUtilities.GetAttribute(this.Element, "sortOrder", _defaultSortOrder, CultureInfo.CurrentCulture); }
            set { XmlUtilities.SetAttribute(this.Element, "sortOrder", value.ToString()); }
        }




        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            // The non-generic comparison rejects both null and foreign types with an exception
            // instead of ordering them.
            if (ReferenceEquals(obj, null))
            {
                throw new ArgumentNullException("Missing property.");
            }

            Attribute other = obj as Attribute;

            if (ReferenceEquals(other, null))
            {
                throw new ArgumentException(null, "Missing property.");
            }

            return this.CompareTo(other);
        }

        /// <summary>
        /// Compares the index of the current Attribute object with another object of the same type.
        /// </summary>
        /// <param name="attribute">An object to compare with this instance.</param>
        /// <returns>An index that indicates the relative order of the attribute being compared.</returns>
        public int CompareTo(Attribute attribute)
        {
            if (attribute == null)
            {
                throw new ArgumentNullException("attribute");
            }

            // The comparison uses only SortOrder. Equal values compare as 0, so their relative
            // order after a sort is not guaranteed.
            return this.SortOrder.CompareTo(attribute.SortOrder);
        }

        #endregion


    }
}
