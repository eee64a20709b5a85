/*
 * Implements the abstract base for model nodes, each backed by an XmlElement. A node is either
 * detached, holding its own one-element XmlLineInfoDocument whose changes raise a flag, or
 * attached through SetParent to a parent node inside a Project. Attaching rebuilds the element,
 * child collection, attributes and part, and registers the node in the project's PermanentNodes.
 * Detach resets that state and removes the node from its parent's children. Attribute and Message
 * children are routed to their own collections by AddingChildNode and RemovingChildNode, and
 * virtual hooks let subclasses act around attach and detach. Most names, messages and enum values
 * used here are read at run time through GetLicensedValue.
 */
namespace GalreTo.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Xml;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.Design;
    using GalreTo.Model.Packaging;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Diagnostics;
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// Base class for all nodes composing a CodeFluent model.
    /// </summary>
    [TypeConverter(typeof(ModelTypeConverter))]
    [Category("Model")]
    [DebuggerDisplay("{NodeType}, Id={ModelUniqueId}")]
    [ModelPropertyTab]
    public abstract partial class Node : INodeInfo, IClassNameObject, ITraceable, IEquivalent<Node>, IDataErrorInfo, INotifyPropertyChanged, IChildNode, ICompatible, IProjectNode, IXmlElementOwner, IFormattable, IXmlLineInfo
    {
        /// <summary>
        /// IsElementDetached reports a node as detached when its element's local name equals this
        /// value.
        /// </summary>
        internal const string PrivateElementName = "_";

        internal const int MessagesId = 1001;
        public static readonly string UndefinedName = GetLicensedValue<string>(869);
        private XmlWriteEventHandler writingEvent;
        private XmlWriteEventHandler writingAttributesEvent;
        private PropertyChangedEventHandler propertyChangedEvent;
        /// <summary>
        /// Set by SetParent to the parent's project, or to the parent itself when the parent is a
        /// Project. Detach clears it.
        /// </summary>
        internal Project _scopeProject;
        /// <summary>
        /// The underlying DOM Element instance.
        /// </summary>
        private XmlElement _element;
        /// <summary>
        /// Stays null until LoadMessages creates it. EnsureChildNodes reads it to tell whether
        /// messages were ever loaded.
        /// </summary>
        private MessageCollection _messages;

        private string _parentType;
        private string _originalObjectName;
        /// <summary>
        /// Holds the index passed to SetParent. Detach resets it to 0.
        /// </summary>
        private int _tmpIndex;
        /// <summary>
        /// The CodeFluent Entities Node parent of the current Node.
        /// </summary>
        internal Node _nodeParent;
        /// <summary>
        /// Maps NodeType values to strings. Both keys and values are fetched through
        /// GetLicensedValue when the type is initialized, and the initializer adds every pair with
        /// Hashtable.Add.
        /// </summary>
        private static readonly Hashtable _descriptions = new Hashtable
        {
            { (NodeType)GetLicensedValue<int>(1971), GetLicensedValue<string>(1373) },
            { (NodeType)GetLicensedValue<int>(2907), GetLicensedValue<string>(2392) },
            { (NodeType)GetLicensedValue<int>(1557), GetLicensedValue<string>(1007) },
            { (NodeType)GetLicensedValue<int>(475), GetLicensedValue<string>(560) },
            { (NodeType)GetLicensedValue<int>(749), GetLicensedValue<string>(1088) },
            { (NodeType)GetLicensedValue<int>(1336), GetLicensedValue<string>(1078) },
            { (NodeType)GetLicensedValue<int>(714), GetLicensedValue<string>(1766) },
            { (NodeType)GetLicensedValue<int>(1854), GetLicensedValue<string>(1347) },
            { (NodeType)GetLicensedValue<int>(3281), GetLicensedValue<string>(2351) },
            { (NodeType)GetLicensedValue<int>(775), GetLicensedValue<string>(2659) },
            { (NodeType)GetLicensedValue<int>(177), GetLicensedValue<string>(1179) },
            { (NodeType)GetLicensedValue<int>(3439), GetLicensedValue<string>(1976) },
            { (NodeType)GetLicensedValue<int>(1924), GetLicensedValue<string>(605) },
            { NodeType.Entity, GetLicensedValue<string>(1403) },
            { NodeType.Enumeration, GetLicensedValue<string>(3086) },
            { NodeType.EnumerationValue, GetLicensedValue<string>(351) },
            { (NodeType)GetLicensedValue<int>(1622), GetLicensedValue<string>(826) },
            { (NodeType)GetLicensedValue<int>(1330), GetLicensedValue<string>(72) },
            { (NodeType)GetLicensedValue<int>(791), GetLicensedValue<string>(835) },
            { (NodeType)GetLicensedValue<int>(2568), GetLicensedValue<string>(1555) },
            { (NodeType)GetLicensedValue<int>(2944), GetLicensedValue<string>(2160) },
            { (NodeType)GetLicensedValue<int>(1238), GetLicensedValue<string>(292) },
            { (NodeType)GetLicensedValue<int>(1754), GetLicensedValue<string>(1270) },
            { (NodeType)GetLicensedValue<int>(2688), GetLicensedValue<string>(2932) },
            { (NodeType)GetLicensedValue<int>(774), GetLicensedValue<string>(1651) },
            { (NodeType)GetLicensedValue<int>(3069), GetLicensedValue<string>(2949) },
            { (NodeType)GetLicensedValue<int>(1002), GetLicensedValue<string>(1139) },
            { (NodeType)GetLicensedValue<int>(1549), GetLicensedValue<string>(2899) },
            { (NodeType)GetLicensedValue<int>(2060), GetLicensedValue<string>(1423) },
            { NodeType.Project, GetLicensedValue<string>(2602) },
            { NodeType.Property, GetLicensedValue<string>(2140) },
            { (NodeType)GetLicensedValue<int>(2903), GetLicensedValue<string>(1054) },
            { (NodeType)GetLicensedValue<int>(1406), GetLicensedValue<string>(1875) },
            { (NodeType)GetLicensedValue<int>(2728), GetLicensedValue<string>(2708) },
            { (NodeType)GetLicensedValue<int>(649), GetLicensedValue<string>(1467) },
            { (NodeType)GetLicensedValue<int>(1219), GetLicensedValue<string>(2227) },
            { NodeType.Schema, GetLicensedValue<string>(2945) },
            { NodeType.Set, GetLicensedValue<string>(3012) },
            { (NodeType)GetLicensedValue<int>(1689), GetLicensedValue<string>(992) },
            { (NodeType)GetLicensedValue<int>(1838), GetLicensedValue<string>(1109) },
            { (NodeType)GetLicensedValue<int>(2961), GetLicensedValue<string>(3273) },
            { (NodeType)GetLicensedValue<int>(2276), GetLicensedValue<string>(326) },
            { (NodeType)GetLicensedValue<int>(1440), GetLicensedValue<string>(3105) },
            { (NodeType)GetLicensedValue<int>(485), GetLicensedValue<string>(921) },
            { NodeType.Store, GetLicensedValue<string>(43) },
            { (NodeType)GetLicensedValue<int>(171), GetLicensedValue<string>(488) },
            { (NodeType)GetLicensedValue<int>(2565), GetLicensedValue<string>(2514) },
            { (NodeType)GetLicensedValue<int>(2314), GetLicensedValue<string>(683) },
            { (NodeType)GetLicensedValue<int>(2626), GetLicensedValue<string>(1073) },
            { (NodeType)GetLicensedValue<int>(1318), GetLicensedValue<string>(1246) },
            { (NodeType)GetLicensedValue<int>(3191), GetLicensedValue<string>(708) }
        };

        /// <summary>
        /// Reset to Guid.Empty by Detach.
        /// </summary>
        private Guid _modelUniqueId;
        private ProjectPart _part;
        private string _logicalName;
        private string _code;
        /// <summary>
        /// Set to true by OnDocumentChanged whenever the detached node's private document is
        /// modified.
        /// </summary>
        private bool _detachedElementChanged;
        private string _fullName;
        private Dictionary<string, object> _data;
        private DistinctDictionary<int> _ids;

        /// <summary>
        /// Shared by all nodes and created lazily in SyncLock.
        /// </summary>
        private static object _syncLock;

        private bool _compatible;
        private bool _isDetaching;
        private bool _isCollectionAttaching;
        private bool _normalized;
        private uint _normalizedVersion;
        private PackageSaveOption _syntaxType;
        private NodeCollection _nodeChildsShadow;
        private ImportStep _importStep;
        private AttributeCollection _attributeCollection;

        /// <summary>
        /// Detach restores this same licensed initial value.
        /// </summary>
        private ProductionFlags _productionFlags = (ProductionFlags)GetLicensedValue<int>(806);
        private int _version = 1;

        /// <summary>
        /// Creates a detached node. Detach builds the private document and fresh child and
        /// attribute collections. Property-change raising is switched on before Detach runs.
        /// </summary>
        protected Node()
        {
            SyntaxType = PackageSaveOption.Normalized;
            MustRaisePropertyChanged = true;
            Detach();
        }

        /// <summary>
        /// Adds the node to the parent's ChildNodes, because dontAddToParentChildNodes is passed as
        /// false.
        /// </summary>
        protected Node(Node parent, int index, XmlElement element)
            : this(parent, index, element, false)
        {
        }

        /// <summary>
        /// Unlike SetParent, which creates an element when none is given, this constructor requires
        /// both a parent and an element and throws ArgumentNullException for either.
        /// </summary>
        protected Node(Node parent, int index, XmlElement element, bool dontAddToParentChildNodes)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(GetLicensedValue<string>(1867));
            }

            if (element == null)
            {
                throw new ArgumentNullException(GetLicensedValue<string>(961));
            }

            SyntaxType = PackageSaveOption.Normalized;
            MustRaisePropertyChanged = true;
            SetParent(parent, index, element, dontAddToParentChildNodes);
        }

        /// <summary>
        /// Reads the value stored under the given id from the license handler, scoped to this
        /// assembly.
        /// </summary>
        private static T GetLicensedValue<T>(int id)
        {
            return SytaRa.License.Handler.GetValue<T>(id, Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// MethodImplOptions.Synchronized on these instance accessors locks the node itself, so
        /// adding and removing handlers from several threads does not lose subscriptions.
        /// </summary>
        public event XmlWriteEventHandler Writing
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { writingEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { writingEvent -= value; }
        }

        public event XmlWriteEventHandler WritingAttributes
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { writingAttributesEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { writingAttributesEvent -= value; }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { propertyChangedEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { propertyChangedEvent -= value; }
        }

        /// <summary>
        /// Creates the lock object on first use. If threads race, CompareExchange publishes only
        /// the first object, and every caller returns that same instance.
        /// </summary>
        internal static object SyncLock
        {
            get
            {
                if (_syncLock == null)
                {
                    object syncLock = new object();
                    Interlocked.CompareExchange(ref _syncLock, syncLock, null);
                }
                return _syncLock;
            }
        }

        /// <summary>
        /// Gets the model id.
        /// </summary>
        /// <value>The model id.</value>
        [Category("Document Object Model")]
        public abstract string ModelId { get; }

        /// <summary>
        /// Gets the element name.
        /// </summary>
        /// <value>The element name.</value>
        [Category("Document Object Model")]
        [Browsable(false)]
        public abstract string ElementName { get; }

        #region Meta logic

        /// <summary>
        /// Gets the type of the node.
        /// </summary>
        /// <value>The type of the node.</value>
        [Category("Document Object Model")]
        public abstract NodeType NodeType
        {
            get;
        }

        /// <summary>
        /// Lets each concrete node type decide the index given to a new child.
        /// </summary>
        internal abstract int GetNextIndex(Node child);

        #endregion

        /// <summary>
        /// Serializes this node with WriteInternal into an in-memory string, using save options
        /// read from the license handler.
        /// </summary>
        public string GetXmlText()
        {
            if (!IsDetached)
            {
                // Runs only for attached nodes, before serialization. The value read here is
                // discarded.
                MessageCollection messages = Messages;
            }

            using (StringWriter stringWriter = new StringWriter())
            {
                using (XmlTextWriter writer = new XmlTextWriter(stringWriter))
                {
                    WriteInternal(this, writer, (ProjectSaveOptions)GetLicensedValue<int>(2626));
                    return stringWriter.ToString();
                }
            }
        }

        [Browsable(false)]
        public IDictionary<string, object> Data
        {
            // Created on first access. Keys are compared case-insensitively under the current
            // culture, so "Name" and "NAME" share one entry.
            get
            {
                if (_data == null)
                {
                    _data = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
                }
                return _data;
            }
        }

        /// <summary>
        /// Throws for a null key and returns defaultValue when the key is missing. Otherwise it
        /// converts the stored value with ConvertUtilities.ChangeType and passes defaultValue along
        /// to it.
        /// </summary>
        public T GetData<T>(string key, T defaultValue)
        {
            if (key == null)
            {
                throw new ArgumentNullException(GetLicensedValue<string>(751));
            }

            object value;
            if (!Data.TryGetValue(key, out value))
            {
                return defaultValue;
            }
            return ConvertUtilities.ChangeType<T>(value, defaultValue);
        }

        /// <summary>
        /// Hooked to changes, insertions and removals in the detached node's private document.
        /// </summary>
        private void OnDocumentChanged(object sender, XmlNodeChangedEventArgs e)
        {
            _detachedElementChanged = true;
        }

        internal bool IsElementDetached
        {
            // Returns false when there is no element at all, so a node that was never given an
            // element is not reported as detached.
            get
            {
                if (_element == null)
                {
                    return false;
                }
                return _element.LocalName == PrivateElementName;
            }
        }

        /// <summary>
        /// IsDetaching stays true for the whole reset, so SetParent calls triggered meanwhile
        /// return early. DetachingFromDom runs before any state changes and DetachedFromDom runs
        /// after all of them.
        /// </summary>
        internal void Detach()
        {
            IsDetaching = true;
            DetachingFromDom();
            // Unhooks the handlers from the old private document before a new one replaces it, so
            // changes to the old document no longer set the flag.
            if (IsElementDetached)
            {
                _element.OwnerDocument.NodeChanged -= OnDocumentChanged;
                _element.OwnerDocument.NodeInserted -= OnDocumentChanged;
                _element.OwnerDocument.NodeRemoved -= OnDocumentChanged;
            }

            // A Project keeps its own element. Every other node gets a fresh private document
            // loaded from a licensed XML string.
            if (GetType() != typeof(Project))
            {
                XmlDocument document = new XmlLineInfoDocument();
                document.LoadXml(GetLicensedValue<string>(55));
                XmlElement previousElement = _element;
                _element = document.DocumentElement;
                document.NodeChanged += OnDocumentChanged;
                document.NodeInserted += OnDocumentChanged;
                document.NodeRemoved += OnDocumentChanged;
                // Copies the old element's attributes into the new root, with an empty exclusion
                // list, so attribute values survive detaching.
                if (previousElement != null)
                {
                    XmlUtilities.MergeAttributes(previousElement, _element, new string[0]);
                }
            }

            _scopeProject = null;
            ChildNodes = new NodeCollection(this);
            Attributes = new AttributeCollection(this, false);
            _messages = null;
            _tmpIndex = 0;
            // Removal must happen while _nodeParent still points at the parent, so it comes before
            // the field is cleared.
            if (_nodeParent != null)
            {
                _nodeParent.ChildNodes.RecursiveRemoveNode(this);
            }
            _nodeParent = null;
            _parentType = null;
            // A Project writes the field directly, while other nodes go through the Part property
            // setter.
            if (GetType() == typeof(Project))
            {
                _part = null;
            }
            else
            {
                Part = null;
            }
            _logicalName = null;
            _modelUniqueId = Guid.Empty;
            _productionFlags = (ProductionFlags)GetLicensedValue<int>(806);
            _code = null;
            DetachedFromDom();
            IsDetaching = false;
        }

        /// <summary>
        /// Set by a child collection while it runs the attach notification of this node, so
        /// that a change the node makes meanwhile does not notify again.
        /// </summary>
        internal bool m_attachingToCollection;

        [Browsable(false)]
        public bool IsDetaching
        {
            get
            {
                return _isDetaching;
            }
            private set
            {
                _isDetaching = value;
            }
        }

        internal bool IsCollectionAttaching
        {
            get
            {
                return _isCollectionAttaching;
            }
            set
            {
                _isCollectionAttaching = value;
            }
        }

        /// <summary>
        /// Passes a null element, so SetParent creates one in the parent's document.
        /// </summary>
        internal void SetParent(Node parent, int index)
        {
            SetParent(parent, index, null, false);
        }

        /// <summary>
        /// Attaches this node under parent. It resolves the scope project, swaps the element while
        /// project events are disabled, and rebuilds ChildNodes. It re-links the parent only when
        /// the parent changed, then derives the part and rebuilds Attributes. Finally it registers
        /// the node in the project's PermanentNodes and recomputes unique ids.
        /// </summary>
        internal void SetParent(Node parent, int index, XmlElement element, bool dontAddToParentChildNodes)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(GetLicensedValue<string>(1867));
            }

            // A new element is created in the parent's document, named after ElementName, with a
            // prefix and namespace read from the license handler. AttachDomAttributes then copies
            // in the current element's attributes.
            if (element == null)
            {
                element = parent.Element.OwnerDocument.CreateElement(GetLicensedValue<string>(1439), ElementName, GetLicensedValue<string>(3245));
                AttachDomAttributes(element);
            }

            // Ignores attach requests made while Detach is running.
            if (IsDetaching)
            {
                return;
            }

            AttachingToDom();
            // Keeps the Element, Part and Attributes assignments below from raising
            // PropertyChanged. It is turned back on before the exception and at the end.
            MustRaisePropertyChanged = false;
            if (IsElementDetached)
            {
                _element.OwnerDocument.NodeChanged -= OnDocumentChanged;
                _element.OwnerDocument.NodeInserted -= OnDocumentChanged;
                _element.OwnerDocument.NodeRemoved -= OnDocumentChanged;
            }

            // A parent outside any project must itself be the Project. For example, a node
            // attached directly under the root Project takes that Project as its scope, while any
            // other parent with no project throws an exception that names both node types.
            if (parent.Project == null)
            {
                _scopeProject = parent as Project;
                if (_scopeProject == null)
                {
                    MustRaisePropertyChanged = true;
                    throw new CodeFluentException(this, ModelMessages.Format(GetLicensedValue<string>(2186), NodeType, parent.NodeType));
                }
            }
            else
            {
                _scopeProject = parent.Project;
            }

            _tmpIndex = index;
            if (_scopeProject != null)
            {
                // Project events are disabled only around the Element assignment.
                _scopeProject.EventsController.Disable();
            }
            Element = element;
            if (_scopeProject != null)
            {
                _scopeProject.EventsController.Enable();
            }

            ChildNodes = new NodeCollection(this);
            // When the parent is the same object, the node is not added again, which avoids a
            // duplicate entry in the parent's children. ChildNodes is still replaced above.
            if (!ReferenceEquals(_nodeParent, parent))
            {
                if (_nodeParent != null)
                {
                    _nodeParent.ChildNodes.RecursiveRemoveNode(this);
                }
                _nodeParent = parent;
                // Callers that pass true still get _nodeParent set, but the parent's ChildNodes
                // collection is not updated.
                if (_nodeParent != null && !dontAddToParentChildNodes)
                {
                    _nodeParent.ChildNodes.RecursiveAddEnsureProperties(this);
                }
            }

            Part = GetPart(element);
            Attributes = new AttributeCollection(this, true);
            MustRaisePropertyChanged = true;
            AttachedToDom();
            if (_scopeProject != null)
            {
                // Keyed by PermanentModelId, so a later node with the same key replaces the
                // earlier entry.
                _scopeProject.PermanentNodes[PermanentModelId] = this;
                RecomputeUniqueIds();
            }
        }

        /// <summary>
        /// Copies attributes set on the current element, for example while detached, into the
        /// element that is about to replace it. Subclasses may override this to copy more.
        /// </summary>
        protected internal virtual void AttachDomAttributes(XmlElement newElement)
        {
            XmlUtilities.MergeAttributes(Element, newElement, new string[0]);
        }

        /// <summary>
        /// Walks the tree depth first, reading Attributes and Messages on each node and discarding
        /// the values. Message nodes stop the walk, so messages' own children are not visited.
        /// </summary>
        internal void EnsureLoaded()
        {
            if (this is Message)
            {
                return;
            }

            AttributeCollection attributes = Attributes;
            MessageCollection messages = Messages;
            foreach (Node child in ChildNodes)
            {
                child.EnsureLoaded();
            }
        }

        /// <summary>
        /// Messages are synchronized only when they were already loaded, which avoids creating a
        /// message collection just to reconcile it.
        /// </summary>
        protected internal virtual void EnsureChildNodes()
        {
            if (_messages != null)
            {
                ChildNodes.EnsureChildNodes(Messages);
            }
            ChildNodes.EnsureChildNodes(Attributes);
        }

        /// <summary>
        /// Called after the IsDetaching check in SetParent, before any attach state changes.
        /// </summary>
        protected virtual void AttachingToDom()
        {
        }

        /// <summary>
        /// Called once Attributes is rebuilt and property-change raising is back on, but before
        /// PermanentNodes registration.
        /// </summary>
        protected virtual void AttachedToDom()
        {
        }

        protected virtual void DetachingFromDom()
        {
        }

        protected virtual void DetachedFromDom()
        {
        }

        /// <summary>
        /// Attributes and Messages go to their own collections and return true. A null child throws
        /// ArgumentException after both type tests fail, and any other child type throws a
        /// CodeFluentException naming both node types. Subclasses override this to accept their own
        /// child kinds.
        /// </summary>
        protected internal virtual bool AddingChildNode(Node child)
        {
            Attribute attribute = child as Attribute;
            if (attribute != null)
            {
                Attributes.Add(attribute);
                return true;
            }

            Message message = child as Message;
            if (message != null)
            {
                Messages.Add(message);
                return true;
            }

            if (child == null)
            {
                throw new ArgumentException(GetLicensedValue<string>(2098));
            }

            throw new CodeFluentException(this, ModelMessages.Format(GetLicensedValue<string>(3036), child.NodeType, NodeType));
        }

        /// <summary>
        /// Returns the result of removing an attribute. For a message, any other node, or null, it
        /// returns true.
        /// </summary>
        protected internal virtual bool RemovingChildNode(Node child)
        {
            Attribute attribute = child as Attribute;
            if (attribute != null)
            {
                return Attributes.Remove(attribute);
            }

            Message message = child as Message;
            if (message != null)
            {
                Messages.Remove(message);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Creates the message collection only once. LoadingMessages and MessagesLoaded run around
        /// that single creation.
        /// </summary>
        internal void LoadMessages()
        {
            if (_messages == null)
            {
                LoadingMessages();
                _messages = new MessageCollection(this, true, false);
                MessagesLoaded();
            }
        }

        /// <summary>
        /// Defaults to true. Subclasses can override it to return false.
        /// </summary>
        protected internal virtual bool CanHaveMessages
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the part attribute from the node. If it names a part that exists in the package,
        /// that part is returned. Otherwise the search repeats on the parent XML node, and at the
        /// top falls back to project.Part. For example, an element with no part attribute whose
        /// parent element names an existing part resolves to that part.
        /// </summary>
        internal static ProjectPart FindPart(Project project, XmlNode node)
        {
            string partName = XmlUtilities.GetAttribute(node, GetLicensedValue<string>(120), GetLicensedValue<string>(3245), (string)null);
            if (partName != null)
            {
                ProjectPart part = (ProjectPart)((SortableBindingCollection<GalreTo.Model.Common.Packaging.Part, string>)project.Package.Parts)[partName];
                if (part != null)
                {
                    return part;
                }
            }

            if (node.ParentNode != null)
            {
                return FindPart(project, node.ParentNode);
            }
            return project.Part;
        }
    }
}
