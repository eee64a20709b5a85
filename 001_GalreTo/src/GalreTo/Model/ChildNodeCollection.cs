/*
 * Keeps model child-node lists in step with their parent node and its XML document. Every list
 * change goes through the shared static ChildNodeList<T>.OnListChanged. It marks the parent dirty,
 * validates added or replaced nodes, moves nodes that come from elsewhere into the parent's
 * document, and detaches deleted nodes. The keyed collection and the plain list both route their
 * change events through it and then report additions and removals to the project when its dirty
 * flag is on. ClearItems in both types detaches each node before the base clear empties the list.
 */
using System;
using System.Xml;
using System.CodeDom;
using System.Reflection;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// Change types raised by the sortable lists beyond the standard ones.
    /// </summary>
    internal static class ChildNodeChangeType
    {
        /// <summary>
        /// Eight lies past the members that ListChangedType defines, so this code cannot collide
        /// with a standard change. The shared handler reads the deleted node at e.NewIndex, so this
        /// change must be raised while the item is still in the list.
        /// </summary>
        internal const ListChangedType ItemDeleting = (ListChangedType)8;
    }

    /// <summary>
    /// Represents a collection of child nodes by string key.
    /// </summary>
    public abstract class ChildNodeCollection<T> : ChildNodeCollection<T, string> where T : KeyNode<string>, IKeyable<string>
    {
        public ChildNodeCollection(Node parent)
            : base(parent)
        {
        }

        /// <summary>
        /// A linear scan with the caller's comparison; the first match wins, and a null key gives
        /// -1 without comparing any keys.
        /// </summary>
        public virtual int IndexOf(string key, StringComparison comparison)
        {
            if (key == null)
            {
                return -1;
            }

            for (int i = 0; i < Count; i++)
            {
                T node = this[i];
                if (string.Compare(node.Key, key, comparison) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Uses the same scan as IndexOf but returns the node itself, or null when nothing matches
        /// or the key is null.
        /// </summary>
        public virtual T Find(string key, StringComparison comparison)
        {
            if (key == null)
            {
                return default(T);
            }

            for (int i = 0; i < Count; i++)
            {
                T node = this[i];
                if (string.Compare(node.Key, key, comparison) == 0)
                {
                    return this[i];
                }
            }

            return default(T);
        }
    }

    /// <summary>
    /// Collection of a child nodes by key.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public abstract class ChildNodeCollection<Te, Tk> : SortableBindingCollection<Te, Tk>, IChildNode where Te : KeyNode<Tk>, IKeyable<Tk>
    {
        private Node m_parent;

        /// <summary>
        /// With no parent, RaiseListChangedEvents is set to false and IsDetached is true. The
        /// attach and detach hooks also check that flag before they report anything.
        /// </summary>
        public ChildNodeCollection(Node parent)
        {
            Parent = parent;
            if (Parent == null)
            {
                RaiseListChangedEvents = false;
            }
        }

        [Browsable(false)]
        public bool IsDetached
        {
            get
            {
                return Parent == null;
            }
        }

        /// <summary>
        /// Only the constructor sets this, so a collection keeps the parent it was created with.
        /// </summary>
        [Browsable(false)]
        public virtual Node Parent
        {
            get
            {
                return m_parent;
            }
            private set
            {
                m_parent = value;
            }
        }

        /// <summary>
        /// Reports the parent as dirty with the item in the argument slot that
        /// DetachingFromCollection leaves null. Nothing happens unless events are raised, a parent
        /// and project exist, and the project's dirty flag is set.
        /// </summary>
        protected virtual void AttachingToCollection(Te item)
        {
            if (RaiseListChangedEvents && Parent != null && Parent.Project != null)
            {
                if (Parent.Project.EventsController.DirtyFlag)
                {
                    Parent.Project.OnNodeDirty(Parent, new NodeChangedEventArgs(Parent, item, null));
                }
            }
        }

        protected virtual void DetachingFromCollection(Te item)
        {
            if (RaiseListChangedEvents && Parent != null && Parent.Project != null)
            {
                if (Parent.Project.EventsController.DirtyFlag)
                {
                    Parent.Project.OnNodeDirty(Parent, new NodeChangedEventArgs(Parent, null, item));
                }
            }
        }

        /// <summary>
        /// Each node is reported, detached and removed recursively from the parent's child nodes
        /// before base.ClearItems empties the list, while the nodes can still be enumerated. A
        /// collection with no parent just clears.
        /// </summary>
        protected override void ClearItems()
        {
            if (Parent != null)
            {
                foreach (Te node in this)
                {
                    DetachingFromCollection(node);
                    node.Detach();
                    Parent.ChildNodes.RecursiveRemoveNode(node);
                }
            }
            base.ClearItems();
        }

        /// <summary>
        /// base.OnListChanged runs first, so listeners see the change before any reparenting, which
        /// is the opposite order from ChildNodeList. The shared handler returns an item only when
        /// it reparented or detached one.
        /// </summary>
        protected sealed override void OnListChanged(ListChangedEventArgs e)
        {
            base.OnListChanged(e);
            Te item = ChildNodeList<Te>.OnListChanged(this, Parent, e);
            if (item != null)
            {
                switch (e.ListChangedType)
                {
                    case ListChangedType.ItemAdded:
                        // m_attachingToCollection guards against reentry, so if reporting the
                        // attach raises another change for the same item, the attach is not
                        // reported twice. Items that are detaching are skipped.
                        if (!item.IsDetaching && !item.m_attachingToCollection)
                        {
                            item.m_attachingToCollection = true;
                            AttachingToCollection(item);
                            item.m_attachingToCollection = false;
                            item.EnsureChildNodes();
                        }
                        break;
                    // A null PropertyDescriptor means the whole item was replaced rather than one
                    // property changed, so the new item is treated as freshly attached.
                    case ListChangedType.ItemChanged:
                        if (!item.IsDetaching && e.PropertyDescriptor == null && !item.m_attachingToCollection)
                        {
                            item.m_attachingToCollection = true;
                            AttachingToCollection(item);
                            item.m_attachingToCollection = false;
                        }
                        break;
                    case ChildNodeChangeType.ItemDeleting:
                        DetachingFromCollection(item);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Base for node list.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public abstract class ChildNodeList<T> : SortableBindingList<T>, IChildNode where T : Node
    {
        private Node m_parent;

        /// <summary>
        /// Unlike ChildNodeCollection, a null parent here leaves list change events switched on.
        /// </summary>
        public ChildNodeList(Node parent)
        {
            Parent = parent;
        }

        [Browsable(false)]
        public bool IsDetached
        {
            get
            {
                return Parent == null;
            }
        }

        [Browsable(false)]
        public Node Parent
        {
            get
            {
                return m_parent;
            }
            private set
            {
                m_parent = value;
            }
        }

        [System.Diagnostics.Conditional("TRACE")]
        internal static void TraceOnListChanged<Tx>(SortableBindingList<Tx> list, Node parent, ListChangedEventArgs e) where Tx : Node
        {
        }

        /// <summary>
        /// Both list types share this handler. It returns the node only when the node was moved
        /// under parent or removed from it. A node that already has this parent, and any change
        /// without a parent, returns null.
        /// </summary>
        internal static T OnListChanged(SortableBindingList<T> list, Node parent, ListChangedEventArgs e)
        {
            if (parent != null)
            {
                // A change to the property whose name comes from Handler does not mark the parent
                // dirty, and a Project parent is never marked.
                if (e.PropertyDescriptor == null || e.PropertyDescriptor.Name != Handler.GetValue<string>(1849, Assembly.GetExecutingAssembly()))
                {
                    if (!(parent is Project))
                    {
                        parent.IsDirty = true;
                    }
                }
            }

            T node = (T)null;
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                case ListChangedType.ItemChanged:

                    node = list[e.NewIndex];
                    try
                    {
                        // Every added or replaced node is validated, even when there is no parent.
                        // A GalreToValidationException is rethrown wrapped in a
                        // CodeFluentException that names the node and its node type.
                        node.Validate();
                    }
                    catch (GalreToValidationException ex)
                    {
                        throw new CodeFluentException(node, MessageFormatter.Format(Handler.GetValue<string>(3006, Assembly.GetExecutingAssembly()), node.NodeType), ex);
                    }

                    if (e.ListChangedType != ListChangedType.ItemChanged || e.PropertyDescriptor == null)
                    {
                        if (parent != null && node.ModelParent != parent)
                        {
                            XmlElement element;
                            // The node's element is reused only when it belongs to the parent's
                            // document. Otherwise a new element named by ElementName is created
                            // there and given the node's DOM attributes, and SetParent then takes
                            // the next index from the parent.
                            if (node.Element == null || node.Element.OwnerDocument != parent.Element.OwnerDocument)
                            {
                                element = parent.Element.OwnerDocument.CreateElement(Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), node.ElementName, Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));
                                node.AttachDomAttributes(element);
                            }
                            else
                            {
                                element = node.Element;
                            }
                            node.SetParent(parent, parent.GetNextIndex(node), element, false);
                            return node;
                        }
                    }
                    break;
                case ChildNodeChangeType.ItemDeleting:
                    // Detach runs before the node is removed recursively from the parent's child
                    // nodes. Without a parent, the node is still detached but null is returned.
                    node = list[e.NewIndex];
                    node.Detach();

                    if (parent != null)
                    {
                        parent.ChildNodes.RecursiveRemoveNode(node);
                        return node;
                    }
                    break;
            }

            return (T)null;
        }

        protected virtual void AddedItemToParent(T item)
        {
            if (RaiseListChangedEvents && Parent != null && Parent.Project != null)
            {
                if (Parent.Project.EventsController.DirtyFlag)
                {
                    Parent.Project.OnNodeDirty(Parent, new NodeChangedEventArgs(Parent, item, null));
                }
            }
        }

        protected virtual void RemovingItemFromParent(T item)
        {
            if (RaiseListChangedEvents && Parent != null && Parent.Project != null)
            {
                if (Parent.Project.EventsController.DirtyFlag)
                {
                    Parent.Project.OnNodeDirty(Parent, new NodeChangedEventArgs(Parent, null, item));
                }
            }
        }

        /// <summary>
        /// The shared handler runs before base.OnListChanged, so listeners see the node already
        /// reparented or detached. This list has no reentry flag, unlike ChildNodeCollection.
        /// </summary>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            T node = OnListChanged(this, Parent, e);
            if (node != null)
            {
                switch (e.ListChangedType)
                {
                    case ListChangedType.ItemAdded:
                        if (!node.IsDetaching)
                        {
                            AddedItemToParent(node);
                            node.EnsureChildNodes();
                        }
                        break;
                    case ListChangedType.ItemChanged:
                        if (!node.IsDetaching && e.PropertyDescriptor == null)
                        {
                            AddedItemToParent(node);
                        }
                        break;
                    case ChildNodeChangeType.ItemDeleting:
                        RemovingItemFromParent(node);
                        break;
                }
            }

            base.OnListChanged(e);
        }

        /// <summary>
        /// Follows the same order as ChildNodeCollection.ClearItems: report, detach, remove from
        /// the parent's child nodes, then clear.
        /// </summary>
        protected override void ClearItems()
        {
            if (Parent != null)
            {
                foreach (T node in this)
                {
                    RemovingItemFromParent(node);
                    node.Detach();
                    Parent.ChildNodes.RecursiveRemoveNode(node);
                }
            }

            base.ClearItems();
        }
    }
}
