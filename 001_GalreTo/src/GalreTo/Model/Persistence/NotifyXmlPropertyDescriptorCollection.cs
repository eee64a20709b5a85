/*
 * Links XmlElement objects to model Node objects and turns XmlDocument change events into dirty
 * notifications on those nodes. Register(XmlElement, Node) fills the element map.
 * Register(XmlDocument) routes changed, inserted and removed events into NotifyNodeChanged, which
 * finds the affected element, climbs to the nearest registered ancestor, marks that node dirty and
 * raises NodeDirty. Disable and Enable push and pop a flag that suppresses the last half of that
 * path, so they must be called in pairs. Find returns a collection from m_cache or builds one with
 * a descriptor for each writable public property of the type.
 */
#region

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;
using System.Xml;

#endregion

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Provides a common access to node dirty flag using reflection.
    /// </summary>
    internal class NotifyXmlPropertyDescriptorCollection
    {
        #region Fields

        /// <summary>
        /// Element-to-node map read by GetNode; registering an element again replaces its node.
        /// </summary>
        private readonly Dictionary<XmlElement, Node> m_nodes = new Dictionary<XmlElement, Node>();
        /// <summary>
        /// Created lazily on the first Find call and keyed by the node's runtime type.
        /// </summary>
        private Dictionary<Type, NotifyXmlPropertyDescriptorCollection> m_cache;
        /// <summary>
        /// Assigned only by the private constructor, so Register(PropertyInfo) needs an instance
        /// built by Find.
        /// </summary>
        private readonly List<NotifyXmlPropertyDescriptor> m_notifiers;
        /// <summary>
        /// Backing delegate for NodeDirty; NotifyNodeChanged copies it to a local before invoking
        /// it.
        /// </summary>
        System.EventHandler<NodeChangedEventArgs> m_dirtyHandler;

        #endregion

        #region Constructors

        public NotifyXmlPropertyDescriptorCollection()
        {
        }

        private NotifyXmlPropertyDescriptorCollection(Type type)
        {
            this.m_notifiers = new List<NotifyXmlPropertyDescriptor>();
        }

        #endregion

        #region Events

        /// <summary>
        /// Both accessors are MethodImplOptions.Synchronized, so they lock on this instance and
        /// concurrent subscribe or unsubscribe calls cannot lose a combined delegate.
        /// </summary>
        public event System.EventHandler<NodeChangedEventArgs> NodeDirty
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this.m_dirtyHandler += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this.m_dirtyHandler -= value;
            }
        }

        #endregion

        public void Register(XmlElement element, Node node)
        {
            if (element == null)
                throw new System.ArgumentNullException(nameof(element));

            if (node == null)
                throw new System.ArgumentNullException(nameof(node));

            // Uses the indexer rather than Dictionary.Add, so a duplicate element overwrites
            // instead of throwing.
            this.m_nodes[element] = node;
        }

        /// <summary>
        /// Climbs ParentNode until a registered element is found. Example: with only &lt;a&gt;
        /// registered, a change inside &lt;a&gt;&lt;b&gt;&lt;c/&gt;&lt;/b&gt;&lt;/a&gt; at c misses
        /// c and b, then returns a's node. The climb stops with null at the document, which is not
        /// an XmlElement.
        /// </summary>
        public Node GetNode(XmlElement element)
        {
            if (element == null)
                return null;

            if (m_nodes.TryGetValue(element, out Node res))
                return res;

            var parentElement = element.ParentNode as XmlElement;
            if (parentElement != null)
                return GetNode(parentElement);

            return null;
        }

        /// <summary>
        /// Each Disable pushes false; an empty stack means notifications are enabled.
        /// </summary>
        private readonly Stack<bool> _stack = new Stack<bool>();

        internal bool DirtyFlag
        {
            get
            {
                if (_stack.Count == 0)
                    return true;

                return _stack.Peek();
            }
        }

        internal void Disable()
        {
            _stack.Push(false);
        }

        /// <summary>
        /// Only Disable pushes onto the stack, so the popped value is always false; an unbalanced
        /// call throws CodeFluentInternalException.
        /// </summary>
        internal bool Enable()
        {
            if (_stack.Count == 0)
                throw new CodeFluentInternalException();

            return _stack.Pop();
        }
        
        /// <summary>
        /// Handlers are only added here, so registering the same document twice handles each change
        /// twice.
        /// </summary>
        public void Register(XmlDocument doc)
        {
            doc.NodeChanged += new XmlNodeChangedEventHandler(Node_Changed);
            doc.NodeInserted += new XmlNodeChangedEventHandler(Node_Inserted);
            doc.NodeRemoved += new XmlNodeChangedEventHandler(Node_Removed);
        }

        private void Node_Removed(object sender, XmlNodeChangedEventArgs e)
        {
            NotifyNodeChanged(e);
        }

        private void Node_Inserted(object sender, XmlNodeChangedEventArgs e)
        {
            NotifyNodeChanged(e);
        }

        private void Node_Changed(object sender, XmlNodeChangedEventArgs e)
        {
            NotifyNodeChanged(e);
        }

        /// <summary>
        /// Skips nodes of the listed types. This runs before the DirtyFlag check in
        /// NotifyNodeChanged, so it still runs while notifications are disabled.
        /// </summary>
        internal static void NotifyNodeDirty(Node node)
        {
            if (node == null)
                return;

            if (node is Set || node is Category || node is GalreTo.Model.UI.Application || node is GalreTo.Model.UI.Control || node is GalreTo.Model.UI.ControlDefinition)
                return;

            node.DeepNotifyDirty();
        }

        /// <summary>
        /// Picks the element to resolve per action: the node itself on Change, the new parent on
        /// Insert, and the old parent on Remove, since a removed node is detached. Any other action
        /// leaves owner null, GetNode returns null, and nothing is notified.
        /// </summary>
        private void NotifyNodeChanged(XmlNodeChangedEventArgs e)
        {
            XmlElement owner = null;

            switch (e.Action)
            {
                case XmlNodeChangedAction.Change:
                    owner = XmlUtilities.GetOwnerElement(e.Node);
                    break;
                case XmlNodeChangedAction.Insert:
                    owner = XmlUtilities.GetOwnerElement(e.NewParent);
                    break;
                case XmlNodeChangedAction.Remove:
                    owner = XmlUtilities.GetOwnerElement(e.OldParent);
                    break;
            }

            Node node = GetNode(owner);
            NotifyNodeDirty(node);

            // Stops here while a Disable is in effect, after NotifyNodeDirty has already run.
            if (!this.DirtyFlag)
                return;

            // Set nodes are excluded. The node's XmlChanged, IsDirty and name refresh all run
            // before NodeDirty is raised.
            if (node != null && node.NodeType != NodeType.Set)
            {
                node.XmlChanged(e);
                node.IsDirty = true;

                node.UpdateNameFromXml();

                // The local copy keeps a concurrent unsubscribe from nulling the delegate between
                // the check and the call.
                var handler = this.m_dirtyHandler;
                if (handler != null)
                    handler(this, new NodeChangedEventArgs(node));
            }
        }

        public void Register(PropertyInfo info)
        {
            this.m_notifiers.Add(new NotifyXmlPropertyDescriptor(info));
        }

        public NotifyXmlPropertyDescriptorCollection Find(Node node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            return Find(node.GetType());
        }

        /// <summary>
        /// Throws on null. The result's descriptor list is filled from Type.GetProperties, which
        /// returns the public properties.
        /// </summary>
        public NotifyXmlPropertyDescriptorCollection Find(Type tx)
        {
            if (tx == null)
                throw new System.ArgumentNullException(nameof(tx));

            if (this.m_cache == null)
                this.m_cache = new Dictionary<Type, NotifyXmlPropertyDescriptorCollection>();

            if (m_cache.TryGetValue(tx, out NotifyXmlPropertyDescriptorCollection res))
                return res;

            res = new NotifyXmlPropertyDescriptorCollection(tx);

            System.Reflection.PropertyInfo[] properties = tx.GetProperties();
            foreach (System.Reflection.PropertyInfo info in properties)
            {
                // without setter we don't need to notify
                if (info.CanWrite)
                    res.Register(info);
            }

            return res;
        }
    }
}
