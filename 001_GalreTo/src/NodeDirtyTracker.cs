/*
 * Links XmlElements to model Nodes and turns XmlDocument change events into node updates. Each
 * insert, change or remove event resolves its owning element, FindNode climbs to the nearest
 * element registered through RegisterNode, and UpdateChecksum runs on that node; unless
 * notifications are suspended, the node is then marked dirty and NodeDirty is raised. GetForType
 * separately builds and caches one tracker per runtime type listing its writable properties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;

internal class NodeDirtyTracker
{
    public NodeDirtyTracker()
    { }
    /// <summary>
    /// Created on first use in GetForType; holds one tracker per runtime type.
    /// </summary>
    Dictionary<Type, NodeDirtyTracker> typeTrackers;
    private readonly List<iQQliUuO> properties;

    private EventHandler<NodeChangedEventArgs> nodeDirty;

    private readonly Dictionary<XmlElement, Node> nodes = new Dictionary<XmlElement, Node>();
    /// <summary>
    /// An empty stack means notifications are enabled; each SuspendNotifications pushes false, so
    /// any unmatched suspension disables them.
    /// </summary>
    private readonly Stack<bool> notificationStates = new Stack<bool>();

    public event EventHandler<NodeChangedEventArgs> NodeDirty
    {
        // Synchronized accessors lock on this instance, so concurrent subscribe and unsubscribe
        // calls do not lose handlers.
        [MethodImpl(MethodImplOptions.Synchronized)]
        add { this.nodeDirty += value; }
        [MethodImpl(MethodImplOptions.Synchronized)]
        remove { this.nodeDirty -= value; }
    }

    public void RegisterNode(XmlElement element, Node node)
    {
        if (element == null)
            throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(2662, System.Reflection.Assembly.GetExecutingAssembly()));
        if (node == null)
            throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(3404, System.Reflection.Assembly.GetExecutingAssembly()));
        this.nodes[element] = node;
    }

    /// <summary>
    /// Returns the node of the element itself or of its nearest registered ancestor; the climb ends
    /// with null at the document or any parent that is not an XmlElement.
    /// </summary>
    public Node FindNode(XmlElement element)
    {
        if (element == null)
            return null;
        Node node;
        if (this.nodes.TryGetValue(element, out node))
            return node;
        XmlElement parent = element.ParentNode as XmlElement;
        if (parent != null)
            return this.FindNode(parent);
        return null;
    }

    internal bool NotificationsEnabled
    {
        get { return this.notificationStates.Count == 0 ? true : this.notificationStates.Peek(); }
    }

    internal void SuspendNotifications()
    {
        this.notificationStates.Push(false);
    }

    /// <summary>
    /// Each call must pair with an earlier SuspendNotifications; with an empty stack it throws
    /// CodeFluentInternalException.
    /// </summary>
    internal bool ResumeNotifications()
    {
        if (this.notificationStates.Count == 0)
            throw new CodeFluentInternalException();
        return this.notificationStates.Pop();
    }

    public void AttachToDocument(XmlDocument document)
    {
        document.NodeChanged += this.OnNodeChanged;
        document.NodeInserted += this.OnNodeInserted;
        document.NodeRemoved += this.OnNodeRemoved;
    }

    private void OnNodeRemoved(object sender, XmlNodeChangedEventArgs e)
    {
        this.HandleXmlChange(e);
    }

    private void OnNodeInserted(object sender, XmlNodeChangedEventArgs e)
    {
        this.HandleXmlChange(e);
    }

    private void OnNodeChanged(object sender, XmlNodeChangedEventArgs e)
    {
        this.HandleXmlChange(e);
    }

    internal static void UpdateChecksum(Node node)
    {
        if (node == null)
            return;
        // Sets, categories and the UI application, control and control definition nodes are
        // skipped.
        if (node is GalreTo.Model.Set || node is GalreTo.Model.Category || node is GalreTo.Model.UI.Application || node is GalreTo.Model.UI.Control || node is GalreTo.Model.UI.ControlDefinition)
            return;
        node.DpnqvufDifdltvn();
    }

    private void HandleXmlChange(XmlNodeChangedEventArgs e)
    {
        XmlElement ownerElement = null;
        // A removed node is already detached, so its old parent locates the owner, and an inserted
        // node is found through its new parent; any other action leaves ownerElement null and no
        // node is found.
        switch (e.Action)
        {
            case XmlNodeChangedAction.Change:
                ownerElement = XmlUtilities.GetOwnerElement(e.Node);
                break;
            case XmlNodeChangedAction.Insert:
                ownerElement = XmlUtilities.GetOwnerElement(e.NewParent);
                break;
            case XmlNodeChangedAction.Remove:
                ownerElement = XmlUtilities.GetOwnerElement(e.OldParent);
                break;
        }
        Node node = this.FindNode(ownerElement);
        // Runs even while notifications are suspended; only the steps after the check are
        // suppressed.
        UpdateChecksum(node);
        if (!this.NotificationsEnabled)
            return;
        if (node != null && node.NodeType != GalreTo.Model.NodeType.Set)
        {
            node.XmlChanged(e);
            node.IsDirty = true;
            node.JodsfnfouWfstjpo();
            // Copying the handler to a local means an unsubscribe between the null check and the
            // call cannot leave a null delegate.
            var handler = this.nodeDirty;
            if (handler != null)
                handler(this, new NodeChangedEventArgs(node));
        }
    }

    public void AddProperty(PropertyInfo property)
    {
        this.properties.Add(new iQQliUuO(property));
    }

    public NodeDirtyTracker GetForNode(Node node)
    {
        if (node == null)
            throw new ArgumentNullException("node");
        Type type = node.GetType();
        return this.GetForType(type);
    }

    /// <summary>
    /// The first call for a type builds a tracker holding every public property with a setter;
    /// later calls return that same tracker.
    /// </summary>
    public NodeDirtyTracker GetForType(Type type)
    {
        if (type == null)
            throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(2741, System.Reflection.Assembly.GetExecutingAssembly()));
        if (this.typeTrackers == null)
            this.typeTrackers = new Dictionary<Type, NodeDirtyTracker>();
        NodeDirtyTracker tracker;
        if (this.typeTrackers.TryGetValue(type, out tracker))
            return tracker;
        tracker = new NodeDirtyTracker(type);

        foreach (PropertyInfo property in type.GetProperties())
        {
            if (!property.CanWrite)
                continue;
            tracker.AddProperty(property);
        }
        this.typeTrackers[type] = tracker;
        return tracker;
    }

    private NodeDirtyTracker(Type type)
    {
        this.properties = new List<iQQliUuO>();
    }
}
