/*
 * Represents one UI control of the model as a node built from an XML element, with its child
 * controls kept in a tree. The static CreateControl overloads work out the control's type name,
 * namespace and target framework from its type, namespace, targetFramework and name attributes, or
 * else from the element's own local name and namespace URI. A class in the Window definitions
 * namespace is created by reflection where one matches, and a plain Control otherwise;
 * LoadChildNodes then builds the children recursively into Controls. Cached properties give the
 * referenced model node, the non-model attributes and the matching definition, and
 * WriteStartElement and WriteAttributes write the control back out as XML.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.UI.ControlDefinitions;
using GalreTo.Runtime.Utilities;
using System.Reflection;
using GalreTo.Model.Common.Design;


    namespace GalreTo.Model.UI
{
    /// <summary>
    /// The debugger shows each control by DisplayName, which is its CLR full type name.
    /// </summary>
    [DebuggerDisplay("{DisplayName}"), Category("UI")]
    public class Control : Node, IClrFullTypeNamedObject, IDisplayNamedObject, INamedObject
    {
        /// <summary>
        /// Hides the base tag with new; ElementName returns this value.
        /// </summary>
        internal new const string ElementTag = "control";
        /// <summary>
        /// Filled on the first read of Node that finds a node, or by the Node setter.
        /// </summary>
        Node m_node;
        string m_name;
        /// <summary>
        /// Built once on the first read of ControlAttributes, so attributes added to Element later
        /// do not appear in it.
        /// </summary>
        System.Collections.Specialized.NameValueCollection m_controlAttributes;
        ControlDefinition m_definition;
        /// <summary>
        /// Two separate counters: child controls take their index from m_controlIndex, both in
        /// GetNextIndex and in LoadChildNodes, and every other child node takes it from
        /// m_nodeIndex.
        /// </summary>
        int m_controlIndex;
        int m_nodeIndex;
        string m_assembly;
        string m_namespace;
        Application m_application;
        ControlCollection m_controls;
        /// <summary>
        /// Used for nested controls: the child takes its parent's Application, and Init gives it an
        /// empty Controls collection.
        /// </summary>
        protected Control(Control control, int index, XmlElement element)
            : base(control, index, element)
        {
            Application = control.Application;
            Init();
        }
        protected Control(ControlDefinition controlDefinition, int index, XmlElement element)
            : base(controlDefinition, index, element)
        {
            Application = controlDefinition.Application;
            Init();
        }
        protected Control(Application application, int index, XmlElement element)
            : base(application, index, element)
        {
            Application = application;
            Init();
        }

        /// <summary>
        /// This constructor does not call Init, so Controls and Application stay null until
        /// something sets them, and Name starts as Node.UndefinedName.
        /// </summary>
        public Control()
        {
            m_name = Node.UndefinedName;
        }

        public override bool IsEquivalent(Node node)
        {
            Control structure = node as Control;
            if (structure == null)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// A child Control goes into Controls and true is returned to mark the child as handled;
        /// any other kind of node is passed on to the base class.
        /// </summary>
        protected internal override bool AddingChildNode(Node child)
        {
            Control control = child as Control;
            if (control != null)
            {
                Controls.Add(control);
                return true;
            }
            return base.AddingChildNode(child);
        }

        /// <summary>
        /// For a Control the result is whatever Controls.Remove reports, so removing a control that
        /// is not in the list gives false.
        /// </summary>
        protected internal override bool RemovingChildNode(Node child)
        {
            Control control = child as Control;
            if (control != null)
            {
                return Controls.Remove(control);
            }
            return base.RemovingChildNode(child);
        }

        /// <summary>
        /// Post-increment hands out 0, 1, 2 and so on per counter: the first two controls get 0 and
        /// 1, and a non-control child added between them still gets 0 from its own counter.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            if (child is Control)
            {
                return m_controlIndex++;
            }
            return m_nodeIndex++;
        }

        /// <summary>
        /// After the base groups, Controls is registered as a child group so that child controls
        /// are included.
        /// </summary>
        protected internal override void EnsureChildNodes()
        {
            base.EnsureChildNodes();
            // child std groups
            ChildNodes.EnsureChildNodes(Controls);
        }

        public override string ElementName
        {
            get { return ElementTag; }
        }

        /// <summary>
        /// Builds the control at index 0 and loads its whole subtree before the project is asked to
        /// create messages and attributes for it.
        /// </summary>
        public static Control CreateControl(Control control, XmlElement element)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            // control
            Control item = CreateControl(control, 0, element);
            item.LoadChildNodes();
            // notify
            control.Project.CreateMessagesAndAttributes(item);
            return item;
        }

        public static Control CreateControl(ControlDefinition controlDefinition, XmlElement element)
        {
            if (controlDefinition == null)
            {
                throw new ArgumentNullException("controlDefinition");
            }
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            // control
            Control item = CreateControl(controlDefinition, 0, element);
            item.LoadChildNodes();
            // notify
            controlDefinition.Project.CreateMessagesAndAttributes(item);
            return item;
        }

        /// <summary>
        /// Type resolution runs first. A control is created by reflection only when the namespace
        /// equals that of ControlDefinitions.Window; the type lookup in the executing assembly is
        /// case-sensitive and does not throw. CreateInstance passes node, index and element, which
        /// match the protected constructors, and any exception is swallowed so that a plain Control
        /// is built instead. In that fallback the parent kind picks the constructor, and any parent
        /// that is neither an Application nor a ControlDefinition is cast to Control. The value
        /// read as targetFramework is stored in AssemblyName.
        /// </summary>
        internal static Control CreateControl(Node node, int index, XmlElement element)
        {
            string name, ns, targetFramework;
            ReadElementClrFullTypeName(element, out name, out ns, out targetFramework);
            Control control = null;

            if (ns == typeof(ControlDefinitions.Window).Namespace)
            {
                try
                {
                    Type t = Assembly.GetExecutingAssembly().GetType(ns + '.' + name, false, false);
                    if (t != null)
                    {
                        control = Assembly.GetExecutingAssembly().CreateInstance(t.FullName, false, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new object[] { node, index, element }, null, null) as Control;
                    }
                }
                catch
                {
                }
            }
            if (control == null)
            {
                if (node is Application)
                {
                    control = new Control((Application)node, index, element);
                }
                else if (node is ControlDefinition)
                {
                    control = new Control((ControlDefinition)node, index, element);
                }
                else
                {
                    control = new Control((Control)node, index, element);
                }
            }
            control.m_name = name;
            control.Namespace = ns;
            control.AssemblyName = targetFramework;
            return control;
        }

        void Init()
        {
            Controls = new ControlCollection(this);
        }

        /// <summary>
        /// Only child elements that pass both the project design check and IsUIEnabled are read,
        /// and the node type defaults to Control when the element gives none. Control and
        /// DatabaseTable elements are both loaded as controls, while other node types are skipped
        /// and use up no index.
        /// </summary>
        protected internal override void LoadChildNodes()
        {
            // read control
            foreach (XmlNode node in Element.ChildNodes)
            {
                XmlElement childElement = node as XmlElement;
                if ((childElement != null) &&
                    (Project.IsDesignEnabled(Project, childElement)) &&
                    (IsUIEnabled(childElement)))
                {
                    NodeType nodeType = GetNodeType(childElement, NodeType.Control);
                    switch (nodeType)
                    {
                        case NodeType.Control:
                        case NodeType.DatabaseTable:
                            {
                                LoadChildNode(childElement, m_controlIndex++);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// The child is added to Controls before its own children are loaded, so its subtree is
        /// built under a parent it is already attached to.
        /// </summary>
        void LoadChildNode(XmlElement childElement, int index)
        {
            Control control = CreateControl(this, index, childElement);
            Controls.Add(control);
            control.LoadChildNodes();
        }

        /// <summary>
        /// Resolves a prefix to the namespace URI bound to it in scope on the element. The result
        /// is null when Nullify gives null or when the URI is the model's own namespace, so a
        /// prefix bound to the model namespace counts as no namespace.
        /// </summary>
        static string ReadElementNamespace(XmlElement element, string prefix)
        {
            string ns = ConvertUtilities.Nullify(element.GetNamespaceOfPrefix(prefix), true);
            if (ns == null)
                return null;
            if (ns == GalreTo.Model.Common.Constants.CodeFluentNamespaceUri)
                return null;
            return ns;
        }

        /// <summary>
        /// A type attribute in the model namespace takes priority over an unqualified one. For
        /// "prefix:Name", where the prefix maps to a non-model URI, the namespace is that URI with
        /// any assembly part split off, and the name is the text after the colon. Otherwise the
        /// whole string, prefix included, is parsed as an assembly-qualified type name. With no
        /// type attribute, the name comes from the name attribute or the element's local name, and
        /// the namespace comes from the element's URI, dropped if it is the model namespace. Every
        /// path ends with ReadNamespaceAndTargetFramework to fill in missing parts.
        /// </summary>
        internal static void ReadElementClrFullTypeName(XmlElement element, out string name, out string ns, out string targetFramework)
        {
            string typeFullName = XmlUtilities.GetAttribute<string>(element, "type", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri, (string)null);
            if (typeFullName == null)
                typeFullName = XmlUtilities.GetAttribute<string>(element, "type", null);
            if (typeFullName != null)
            {
                int pos = typeFullName.IndexOf(':');
                if (pos >= 0)
                {
                    string prefix = typeFullName.Substring(0, pos).Trim();
                    if (prefix.Length > 0)
                    {
                        ns = ConvertUtilities.Nullify(ReadElementNamespace(element, prefix), true);
                        if (ns != null)
                        {
                            AssemblyUtilities.ParseAssemblyQualifiedNamespace(ref ns, out targetFramework);
                            name = typeFullName.Substring(pos + 1).Trim();
                            ReadNamespaceAndTargetFramework(element, ref ns, ref targetFramework);
                            return;
                        }
                    }
                }
                AssemblyUtilities.ParseAssemblyQualifiedTypeName(typeFullName, out name, out ns, out targetFramework);
                ReadNamespaceAndTargetFramework(element, ref ns, ref targetFramework);
                return;
            }
            name = XmlUtilities.GetAttribute(element, "name", element.LocalName);
            ns = ConvertUtilities.Nullify(element.NamespaceURI, true);
            if (ns == GalreTo.Model.Common.Constants.CodeFluentNamespaceUri)
                ns = null;
            if (ns != null)
            {
                AssemblyUtilities.ParseAssemblyQualifiedNamespace(ref ns, out targetFramework);
            }
            else
                targetFramework = null;
            ReadNamespaceAndTargetFramework(element, ref ns, ref targetFramework);
        }

        /// <summary>
        /// A namespace already found is kept, and only a null one is read from a namespace
        /// attribute, with the model-qualified form checked first. If the namespace holds a colon
        /// with a non-empty prefix before it, it is replaced by the URI bound to that prefix, which
        /// can set it to null. The early return happens only when that URI also gives a target
        /// framework; otherwise a targetFramework attribute is read, but only if none has been
        /// found.
        /// </summary>
        static void ReadNamespaceAndTargetFramework(XmlElement element, ref string ns, ref string targetFramework)
        {
            if (ns == null)
            {
                ns = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(element, "namespace", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri, (string)null), true);
                if (ns == null)
                    ns = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(element, "namespace", null), true);
            }
            if (ns != null)
            {
                int pos = ns.IndexOf(':');
                if (pos >= 0)
                {
                    string prefix = ns.Substring(0, pos).Trim();
                    if (prefix.Length > 0)
                    {
                        ns = ConvertUtilities.Nullify(ReadElementNamespace(element, prefix), true);
                        if (ns != null)
                        {
                            AssemblyUtilities.ParseAssemblyQualifiedNamespace(ref ns, out targetFramework);
                            if (targetFramework != null)
                                return;
                        }
                    }
                }
            }
            if (targetFramework == null)
            {
                targetFramework = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(element, "targetFramework", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri, (string)null), true);
                if (targetFramework == null)
                    targetFramework = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(element, "targetFramework", null), true);
            }
        }
        /// <summary>
        /// Decides which attributes belong to the model and so are left out of ControlAttributes:
        /// all attributes in the model namespace, plus the eight unqualified names listed below,
        /// with the condition set in the overload.
        /// </summary>
        internal static bool IsControlAttribute(XmlElement parent, XmlAttribute attribute)
        {
            if (attribute.NamespaceURI == GalreTo.Model.Common.Constants.CodeFluentNamespaceUri)
            {
                return true;
            }
            if (IsControlAttribute(parent, attribute, "type"))
            {
                return true;
            }
            if (IsControlAttribute(parent, attribute, "namespace"))
            {
                return true;
            }
            if (IsControlAttribute(parent, attribute, "name"))
            {
                return true;
            }
            if (IsControlAttribute(parent, attribute, "targetFramework"))
            {
                return true;
            }
            if (IsControlAttribute(parent, attribute, "modelId"))
            {
                return true;
            }
            if (IsControlAttribute(parent, attribute, "nodeRef"))
            {
                return true;
            }
            if (IsControlAttribute(parent, attribute, "description"))
            {
                return true;
            }
            if (IsControlAttribute(parent, attribute, "extensionId"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Attribute.Name includes any prefix, so "x:type" never matches "type". Example: an
        /// element with both type and a model-qualified type keeps the unqualified type as an
        /// ordinary control attribute, because the model's value comes from the qualified one.
        /// </summary>
        static bool IsControlAttribute(XmlElement parent, XmlAttribute attribute, string id)
        {
            if (attribute.Name != id)
                return false;
            // if 2 attributes it's the one of the model
            XmlAttribute xa = parent.Attributes[attribute.Name, GalreTo.Model.Common.Constants.CodeFluentNamespaceUri];
            if (xa != null)
                return false;
            return true;
        }

        /// <summary>
        /// Gets the collection of control attributes.
        /// </summary>
        [Category("UI")]
        public System.Collections.Specialized.NameValueCollection ControlAttributes
        {
            // Only attributes that IsControlAttribute rejects are copied, keyed by their full
            // name, prefix included.
            get
            {
                if (m_controlAttributes == null)
                {
                    m_controlAttributes = new System.Collections.Specialized.NameValueCollection();
                    foreach (XmlAttribute xa in Element.Attributes)
                    {
                        if (!IsControlAttribute(Element, xa))
                        {
                            m_controlAttributes.Add(xa.Name, xa.Value);
                        }
                    }
                }
                return m_controlAttributes;
            }
        }

        public override string ModelId
        {
            get { return ModelIndex.ToString(); }
        }

        public override NodeType NodeType
        {
            get { return NodeType.Control; }
        }

        /// <summary>
        /// Gets the associated CodeFluent.Model.Node.
        /// </summary>
        [Category("UI")]
        public Node Node
        {
            // The nodeRef text is parsed as a Guid, and text that cannot be parsed becomes
            // Guid.Empty before the lookup. When no node is found the project is asked to throw,
            // and because only a found node is cached, a failed lookup runs again on the next
            // read.
            get
            {
                if (m_node == null)
                {
                    string nodeRef = XmlUtilities.GetAttribute<string>((XmlNode)Element, "nodeRef", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri, (string)null);
                    if (nodeRef == null)
                        nodeRef = XmlUtilities.GetAttribute<string>((XmlNode)Element, "nodeRef", null);
                    if (nodeRef != null)
                    {
                        Guid nodeGuid = ConvertUtilities.ToGuid(nodeRef, Guid.Empty);
                        m_node = Project.GetNode(nodeGuid);
                        if (m_node == null)
                        {
                            Project.Throw(Project, new CodeFluentException(this, UIResources.GetString("InvalidControl", nodeRef)));
                        }
                    }
                }
                return m_node;
            }
            // A non-null node writes its PermanentModelId into the model-qualified nodeRef
            // attribute; setting null clears the cache but leaves the attribute as it is.
            set
            {
                m_node = value;
                if (m_node != null)
                {
                    XmlUtilities.SetAttribute((XmlNode)Element, "nodeRef", GalreTo.Model.Common.Constants.CodeFluentNamespaceUri, m_node.PermanentModelId.ToString());
                }
            }
        }

        /// <summary>
        /// Gets this node displayed name.
        /// </summary>
        [Category("Document Object Model")]
        public virtual string DisplayName
        {
            get { return ClrFullTypeName; }
        }

        /// <summary>
        /// Gets the name of this control.
        /// </summary>
        [ModelLevel(ModelLevel.Extended), Category("UI")]
        public string Name
        {
            get { return m_name; }
            // The setter has an empty body, so assigning a value leaves Name unchanged.
            set
            {
            }
        }

        /// <summary>
        /// Gets the assembly name of this control.
        /// </summary>
        [Category("UI")]
        public string AssemblyName
        {
            get { return m_assembly; }
            private set { m_assembly = value; }
        }

        /// <summary>
        /// Gets the namespace of this control.
        /// </summary>
        [Category("UI")]
        public string Namespace
        {
            get { return m_namespace; }
            private set { m_namespace = value; }
        }

        [Category("UI")]
        public string ClrFullTypeName
        {
            // Example: namespace "A.B", name "Button" and assembly "Lib" give "A.B.Button, Lib".
            // With a null namespace the result is just Name, even if an assembly is set.
            get
            {
                if (Namespace == null)
                    return Name;
                if (AssemblyName == null)
                    return Namespace + "." + Name;
                return Namespace + "." + Name + ", " + AssemblyName;
            }
        }

        [Category("UI")]
        public Application Application
        {
            get { return m_application; }
            private set { m_application = value; }
        }

        /// <summary>
        /// Gets the list of child controls.
        /// </summary>
        [Category("UI")]
        public ControlCollection Controls
        {
            get { return m_controls; }
            private set { m_controls = value; }
        }

        [Category("UI")]
        public ControlDefinition Definition
        {
            // The lookup is by ClrFullTypeName. When no definition matches, the one from
            // ControlDefinition.Create is returned without being stored, so each later read looks
            // it up and creates it again.
            get
            {
                if (m_definition == null)
                {
                    m_definition = Application.ControlDefinitions.GetByClrFullTypeName(ClrFullTypeName);
                    if (m_definition == null)
                    {
                        return ControlDefinition.Create(this);
                    }
                }
                return m_definition;
            }
        }

        /// <summary>
        /// Controls in the Window definitions namespace are written with their Name, made into a
        /// valid XML name, as the element name, which carries their type. All other controls use
        /// the base element.
        /// </summary>
        protected override void WriteStartElement(XmlWriter writer, ProjectSaveOptions options)
        {
            if (Namespace ==  typeof(ControlDefinitions.Window).Namespace)
                writer.WriteStartElement(ConvertUtilities.GetValidXmlName(Name));
            else
                base.WriteStartElement(writer, options);
        }

        /// <summary>
        /// Only controls outside the Window namespace get a type attribute, since a Window
        /// control's type is already carried by its element name. Unqualified type, namespace,
        /// targetFramework and name attributes are dropped because ClrFullTypeName or the element
        /// name already holds them. Any other attribute, including prefixed ones such as a
        /// model-qualified type, is copied with its prefix and namespace.
        /// </summary>
        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            if (Namespace != typeof(ControlDefinitions.Window).Namespace)
                writer.WriteAttributeString("type", ClrFullTypeName);
            foreach (XmlAttribute xa in Element.Attributes)
            {
                if (xa.Name != "type" && xa.Name != "namespace" && xa.Name != "targetFramework" && xa.Name != "name")
                {
                    writer.WriteAttributeString(xa.Prefix, xa.LocalName, xa.NamespaceURI, xa.Value);
                }
            }
        }
    }
}
