/*
 * Models a UI control type declared by an XML element, together with the child controls it
 * contains. Instances come from the static Create factories, which read the name, namespace and
 * assembly from the element. For types in the Window namespace, the factories instantiate a
 * matching subclass through reflection. LoadChildNodes walks the element's child elements, builds
 * each Control, adds it to Controls and recurses into it. Meanwhile a Changed handler on Controls
 * gathers each loaded control's definition into AllDefinitions. Identity and ordering rest on
 * ClrFullTypeName, which serves as the Key, the DisplayName and the single name attribute written
 * by WriteAttributes.
 */
namespace GalreTo.Model.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.UI.ControlDefinitions;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Common;
    using System.Xml;
    using System.Collections.Specialized;
    using GalreTo.Runtime;

    [DebuggerDisplay("{DisplayName}")]
    [Category("UI")]
    public class ControlDefinition : KeyNode<string>, IClrFullTypeNamedObject, IComparable
    {
        #region Attributes
        internal const string ControlDefinitionElementName = "controlDefinition";
        private string _name;
        private Node _node;
        /// <summary>
        /// Counter for non-Control children, handed out by GetNextIndex.
        /// </summary>
        private int _controlIndex;
        private string _namespace;
        private string _baseName;
        private string _assemblyName;
        /// <summary>
        /// Counter for Control children, shared by GetNextIndex and LoadChildNodes, so both paths
        /// draw from one sequence.
        /// </summary>
        private int _childControlIndex;
        /// <summary>
        /// Filled lazily by ControlDefinitionAttributes and never refreshed afterwards.
        /// </summary>
        private System.Collections.Specialized.NameValueCollection _attributes;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ControlDefinition"/> class.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <param name="index">The index.</param>
        /// <param name="element">The element.</param>
        public ControlDefinition(Application application, int index, XmlElement element)
            : base(application, index, element)
        {
            this.Application = application;
            // AllDefinitions is not created here; LoadChildNodes assigns it before it loads any
            // children.
            this.Controls = new ControlCollection(this);
            // Fills the name, namespace and assembly fields from the element; Create then sets
            // them again from its own read of the same element.
            Control.ReadElementClrFullTypeName(element, out _name, out _namespace, out _assemblyName);
        }

        public ControlDefinition()
        {
            // A definition built without an element has UndefinedName as its name and no namespace
            // or assembly, so ClrFullTypeName is just that name.
            _name = UndefinedName;
            
            this.Controls = new ControlCollection(this);
            this.AllDefinitions = new ControlDefinitionCollection(this);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Control children are stored in Controls and reported as handled by returning true; any
        /// other node kind falls through to the base handling.
        /// </summary>
        protected internal override bool AddingChildNode(Node child)
        {
            Control control = child as Control;

            if (control != null)
            {
                this.Controls.Add(control);
              
                return true;
            }

            return base.AddingChildNode(child);
        }

        /// <summary>
        /// The result tells whether Controls actually held the control; non-Control nodes go to the
        /// base.
        /// </summary>
        protected internal override bool RemovingChildNode(Node child)
        {
            Control control = child as Control;

            if (control != null)
            {
                return this.Controls.Remove(control);
            }

            return base.RemovingChildNode(child);
        }
        
        /// <summary>
        /// Controls and other children use separate counters, each post-incremented, so the first
        /// of each kind gets 0, the next 1, and so on.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            if (child is Control)
            {
                return _childControlIndex++;
            }

            return _controlIndex++;
        }
        
        /// <summary>
        /// Controls is handed to ChildNodes after the base call, so that the Control children join
        /// the other child nodes.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            base.EnsureChildNodes();
            this.ChildNodes.EnsureChildNodes(this.Controls);
        }
                        
        public override string ElementName
        {
            get { return ControlDefinitionElementName; }
        }

        /// <summary>
        /// Builds a new control element in the CodeFluent namespace of the application's document,
        /// with extendsId set to the base type's permanent id, and runs it through Create so
        /// Window-namespace types still get their subclass. A null assemblyName leaves that
        /// attribute off, so ClrFullTypeName then has no assembly suffix.
        /// </summary>
        public static ControlDefinition CreateControlDefinition(Application application, BaseType baseType, string typeName, string @namespace, string assemblyName)
        {
            if (application == null) throw new ArgumentNullException("application");
            if (baseType == null) throw new ArgumentNullException("baseType");
            if (typeName == null) throw new ArgumentNullException("name");
            if (@namespace == null) throw new ArgumentNullException("namespace");

            // CreateElement only makes the element for that document; nothing here inserts it into
            // the tree.
            XmlElement element = application.Element.OwnerDocument.CreateElement(GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix, "control", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri);
            XmlUtilities.SetAttribute(element, "extendsId", baseType.PermanentModelId.ToString());
            XmlUtilities.SetAttribute(element, "name", typeName);
            XmlUtilities.SetAttribute(element, "namespace", @namespace);
            if(assemblyName != null) XmlUtilities.SetAttribute(element, "assemblyName", assemblyName);
                
            ControlDefinition definition = Create(application, 0, element);
            definition.IsAutoGenerated = true;

            return definition;
        }

        /// <summary>
        /// Wraps an existing control's element, so the definition and the control share one
        /// XmlElement. It calls the constructor directly with index 0, so no Window subclass is
        /// ever chosen here.
        /// </summary>
        internal static ControlDefinition Create(Control control)
        {
            ControlDefinition definition = new ControlDefinition(control.Application, 0, control.Element);
            
            definition.IsAutoGenerated = true;
            
            return definition;
        }
        #endregion

        #region Properties
        public override string Key
        {
            get
            {
                return this.ClrFullTypeName;
            }
        }

        /// <summary>
        /// Picks the concrete class. Only when the element's namespace equals Window's does it look
        /// for a type of the same name in this assembly and call that type's non-public
        /// (application, index, element) constructor. For example, namespace
        /// GalreTo.Model.UI.ControlDefinitions with name ContentWindow yields a ContentWindow.
        /// </summary>
        internal static ControlDefinition Create(Application application, int index, XmlElement element)
        {
            string name, @namespace, assemblyName;

            Control.ReadElementClrFullTypeName(element, out name, out @namespace, out assemblyName);

            ControlDefinition definition = null;

            if (@namespace == typeof(Window).Namespace)
            {
                try
                {
                    // The false argument makes an unknown type return null instead of throwing.
                    Type type = Assembly.GetExecutingAssembly().GetType(@namespace + '.' + name, false);

                    if (type != null)
                    {
                        // If the found type is not a ControlDefinition, the as cast yields null
                        // and the fallback below applies.
                        definition = Assembly.GetExecutingAssembly().CreateInstance(type.FullName, false, BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { application, index, element }, null, null) as ControlDefinition;
                    }
                }
                catch
                {
                }
            }

            // Failures in the lookup or the constructor are swallowed above, so unknown or failing
            // names end up as a plain ControlDefinition.
            if (definition == null)
            {
                definition = new ControlDefinition(application, index, element);
            }

            // Sets the fields from this method's own read, whichever class was built.
            definition._name = name;
            definition._namespace = @namespace;
            definition._assemblyName = assemblyName;

            return definition;
        }
        #endregion
        
        /// <summary>
        /// The model id is the numeric ModelIndex as text, not the permanent Guid.
        /// </summary>
        public override string ModelId
        {
            get { return this.ModelIndex.ToString(); }
        }
        
        public override NodeType NodeType
        {
            get { return NodeType.ControlDefinition; }
        }

        private const string BaseNameAttribute = "baseName";

        [Category("UI")]
        public string BaseName
        {
            get
            {
                // Re-read on every get: the CodeFluent-namespaced attribute wins and the
                // unqualified one is the fallback; the field only keeps the last result.
                _baseName = XmlUtilities.GetAttribute<string>(this.Element, BaseNameAttribute, GalreTo.Model.Common.Constants.CodeFluentNamespaceUri, (string)null);
                
                if (_baseName == null)
                {
                    _baseName = XmlUtilities.GetAttribute<string>(this.Element, BaseNameAttribute, null);
                }

                return _baseName;
            }
            set
            {
                // The setter writes the unqualified attribute, which the getter consults only when
                // no namespaced one exists.
                XmlUtilities.SetAttribute(this.Element, BaseNameAttribute, value);                                                    
                _baseName = value;
            }
        }
        
        [Category("UI")]
        public Node Node
        {
            get
            {
                // Resolved once from extendsId (namespaced first, then unqualified) and cached;
                // with no extendsId the getter returns null and checks again on the next call.
                if (_node == null)
                {
                    string nodeId = XmlUtilities.GetAttribute<string>(this.Element, "extendsId", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri, (string)null);

                    if (nodeId == null)
                    {
                        nodeId = XmlUtilities.GetAttribute<string>(this.Element, "extendsId", null);
                    }

                    if (nodeId != null)
                    {
                        // An unparsable id becomes Guid.Empty, which is passed to GetNode like any
                        // other id.
                        Guid id = ConvertUtilities.ToGuid(nodeId, Guid.Empty);
                        _node = this.Project.GetNode(id);

                        if (_node == null)
                        {
                            // A dangling id is reported through Project.Throw. If that call
                            // returns instead of raising, null is returned and the lookup is
                            // retried on the next get.
                            Project.Throw(this.Project, new CodeFluentException(UIResources.Format("NodeNotFound0", nodeId)));
                        }
                    }
                }

                return _node;
            }
            set
            {
                _node = value;
                // Assigning null only clears the cache; the stored extendsId stays, so the next
                // get resolves it again.
                if (_node != null)
                {
                    XmlUtilities.SetAttribute(this.Element, "extendsId", _node.PermanentModelId.ToString());
                }
            }
        }

        [Category("UI")]
        public Application Application { get; private set; }

        [Category("Document Object Model")]
        public string DisplayName
        {
            get { return this.ClrFullTypeName; }
        }

        [Category("UI")]
        [ModelLevel(ModelLevel.Global)]
        public string Name
        {
            get { return _name; }
            set
            {
            }
        }

        [Category("UI")]
        public string ClrFullTypeName
        {
            get
            {
                // Namespace "A.B", Name "Grid" and AssemblyName "Lib" give "A.B.Grid, Lib";
                // without an assembly the result is "A.B.Grid". With no namespace the assembly is
                // ignored and only "Grid" is returned.
                if (Namespace == null)
                {
                    return Name;
                }
                else
                {
                    if (AssemblyName == null)
                    {
                        return Namespace + "." + Name;
                    }
                    else
                    {
                        return Namespace + "." + Name + ", " + AssemblyName;
                    }
                }
            }
        }

        [Category("UI")]
        public string AssemblyName
        {
            get { return _assemblyName; }
        }
        
        [Category("UI")]
        public string Namespace
        {
            get { return _namespace; }
        }

        [Category("UI")]
        public ControlCollection Controls { get; private set; }

        [Category("UI")]
        public ControlDefinitionCollection AllDefinitions { get; private set; }

        /// <summary>
        /// Attached to Controls.Changed by LoadChildNodes. Each Add records the added control's
        /// definition in AllDefinitions, and controls without a definition are skipped; only Add is
        /// handled.
        /// </summary>
        void OnAllDefinitionsChanged(object sender, CollectionChangeEventArgs e)
        {
            Control control = (Control)e.Element;

            switch (e.Action)
            {
                case CollectionChangeAction.Add:
                    if (control.Definition != null)
                    {
                        this.AllDefinitions.Add(control.Definition);
                    }
                    break;
            }
        }

        protected internal override void LoadChildNodes()
        {
            // The handler is attached and AllDefinitions is recreated before loading, so every
            // control added below lands in the fresh collection.
            this.Controls.Changed += OnAllDefinitionsChanged;
            this.AllDefinitions = new ControlDefinitionCollection(this);

            foreach (XmlNode childNode in this.Element.ChildNodes)
            {
                XmlElement element = childNode as XmlElement;

                // Elements disabled for design or for UI are skipped entirely and consume no
                // index.
                if (element != null &&
                    Project.IsDesignEnabled(Project, element) &&
                    Node.IsUIEnabled(element))
                {
                    // Control is the default type passed to GetNodeType for the element.
                    NodeType nodeType = GetNodeType(element, NodeType.Control);

                    switch (nodeType)
                    {
                        case NodeType.Control:
                        case NodeType.ControlDefinition:
                            // Nested control definitions are loaded as controls too, taking their
                            // index straight from the shared child-control counter.
                            LoadControl(element, _childControlIndex++);
                            break;
                        case NodeType.BasedOn:
                        case NodeType.RegisterNode:
                            // do nothing, not relevant for UI.
                            break;
                        default:
                            // Any other element type stops loading with an exception carrying the
                            // element's line information and a shallow copy of its markup.
                            throw new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), UIResources.Format("UnexpectedNode3", element.Name, element.CloneNode(false).OuterXml));
                    }
                }
            }
        }

        /// <summary>
        /// Loads a child control.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="index">The index.</param>
        private void LoadControl(XmlElement element, int index)
        {
            
            Control newControl = Control.CreateControl(this, index, element);
            
            // Adding before loading fires Controls.Changed first, so AllDefinitions gets the
            // definition; then the new control loads its own subtree recursively.
            this.Controls.Add(newControl);
            newControl.LoadChildNodes();
        }

        #region ControlDefinitionAttributes

        [Category("UI")]
        public System.Collections.Specialized.NameValueCollection ControlDefinitionAttributes
        {
            get
            {
                // Snapshot taken on first access, so attribute changes made later are not seen.
                // Keys are qualified names, so a prefixed attribute appears as prefix:name.
                if (_attributes == null)
                {
                    _attributes = new System.Collections.Specialized.NameValueCollection();

                    foreach (XmlAttribute attribute in this.Element.Attributes)
                    {
                        _attributes.Add(attribute.Name, attribute.Value);
                    }
                }

                return _attributes;
            }
        }
        
        #endregion
        
        #region IComparable Members

        /// <summary>
        /// Throws ArgumentException for null or for any non-definition. When this side has no
        /// namespace, only names are compared; otherwise namespaces decide first and names break
        /// ties. Both comparisons are culture-sensitive, so "a.X" sorts before "b.A".
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            ControlDefinition definition = obj as ControlDefinition;

            if (definition == null)
            {
                throw new ArgumentException();
            }

            if (string.IsNullOrEmpty(this.Namespace))
            {
                return this.Name.CompareTo(definition.Name);
            }
            else
            {
                int nsCompare = this.Namespace.CompareTo(definition.Namespace);

                if (nsCompare != 0)
                {
                    return nsCompare;
                }

                return this.Name.CompareTo(definition.Name);
            }
        }

        #endregion

        /// <summary>
        /// Builds a control element whose name attribute holds this definition's full type name,
        /// such as "A.B.Grid, Lib", and lets Control.CreateControl bind it to this definition.
        /// </summary>
        public Control CreateControl()
        {
            XmlElement element = this.Element.OwnerDocument.CreateElement(GalreTo.Model.Common.Constants.CodeFluentNamespacePrefix, "control", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri);
            
            // custom design node
            XmlUtilities.SetAttribute(element, "name", this.ClrFullTypeName);

            return CreateControl(element);
        }

        internal Control CreateControl(XmlElement element)
        {
            if (element == null) throw new ArgumentNullException("element");

            return Control.CreateControl(this, element);
        }

        /// <summary>
        /// Name, namespace and assembly name are written as the single combined "name"
        /// attribute, so they are excluded from the copied attributes.
        /// </summary>
        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            // custom design node
            writer.WriteAttributeString("name", this.ClrFullTypeName);

            // Every attribute except the three folded into name is copied with its prefix and
            // namespace.
            foreach (XmlAttribute attribute in this.Element.Attributes)
            {
                if (attribute.Name != "name" &&
                    attribute.Name != "namespace" &&
                    attribute.Name != "assemblyName")
                {
                    writer.WriteAttributeString(attribute.Prefix, attribute.LocalName, attribute.NamespaceURI, attribute.Value);
                }
            }
        }
    }
}
