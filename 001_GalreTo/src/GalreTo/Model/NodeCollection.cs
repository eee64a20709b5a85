namespace GalreTo.Model
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    using GalreTo.Runtime;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Utilities;

    using GalreTo.Model.Common;
    using GalreTo.Model.Packaging;

    /// <summary>
    /// NodeCollection.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString(\"Item[]\", null)}")]
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class NodeCollection : IEnumerable<Node>, System.Collections.ICollection, System.Collections.IEnumerable, IList, IFormattable
    {
        /// <summary>
        /// This event code is not a named member of ListChangedType. It is raised before a removal
        /// so that listeners can still see the item at its old index.
        /// </summary>
        private const ListChangedType PreviewItemDeleted = (ListChangedType)8;

        private readonly List<Node> _list;
        private readonly Node _parent;

        private ListChangedEventHandler _listChangedEventHandler;

        internal NodeCollection(Node owner)
        {
            _parent = owner;
            _list = new List<Node>();
        }

        /// <summary>
        /// Occurs when changed.
        /// </summary>
        public event ListChangedEventHandler ListChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _listChangedEventHandler += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _listChangedEventHandler -= value; }
        }

        /// <summary>
        /// Gets information (including the <see cref="XmlNode"/>) about the parent to which this collection belongs.
        /// </summary>
        /// <value>The parent node.</value>
        [Browsable(false)]
        public Node Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Convert this collection to an array.
        /// </summary>
        /// <returns>An array of node.</returns>
        public Node[] ToArray()
        {
            return _list.ToArray();
        }

        /// <summary>
        /// Ensures that the nodes are stored in the same part.
        /// </summary>
        public void EnsureSamePart()
        {
            EnsureSamePart(_list);
        }

        internal void EnsureSamePart(IEnumerable nodes)
        {
            if (nodes == null)
            {
                return;
            }

            foreach (Node node in nodes)
            {
                if (node != null)
                {
                    // The node is moved into the parent's part before RecursiveAddEnsureProperties
                    // runs, so the property checks see the new part.
                    node.Part = _parent.Part;
                    RecursiveAddEnsureProperties(node);
                    node.EnsureChildNodes();
                }
            }
        }

        private void OnChildCollectionChanged(ListChangedEventArgs e)
        {
            ListChangedEventHandler h = _listChangedEventHandler;
            if (h != null)
            {
                h(this, e);
            }
        }

        /// <summary>
        /// Sets the package part.
        /// </summary>
        /// <param name="part">The part to set. Can be <b>null</b>.</param>
        public void SetPart(ProjectPart part)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                _list[i].Part = part;
                // The part is applied to the whole subtree, one level at a time.
                _list[i].ChildNodes.SetPart(part);
            }
        }

        internal void RecursiveAddEnsureProperties(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            int c = _list.Count;
            // A node already in the list is not added or announced again, but its properties are
            // still ensured.
            if (_list.IndexOf(node) < 0)
            {
                _list.Add(node);
                // The count taken before the Add is the index of the appended node.
                OnChildCollectionChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, c));
            }
            node.EnsureChildNodes();
        }

        /// <summary>
        /// Removes the node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <exception cref="ArgumentNullException"><c>node</c> is a <b>null</b> reference (<b>Nothing</b> in Visual Basic).</exception>
        internal bool RecursiveRemoveNode(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            int index = _list.IndexOf(node);
            if (index >= 0)
            {
                // The preview is raised while the node is still in the list, so listeners can look
                // it up at that index.
                OnChildCollectionChanged(new ListChangedEventArgs(PreviewItemDeleted, index));
            }
            _list.Remove(node);
            if (index >= 0)
            {
                OnChildCollectionChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
            }

            // The node's part is cleared and true is returned even when the node was not in the
            // list, and then no event is raised.
            node.Part = null;
            _parent.EnsureChildNodes();
            return true;
        }

        /// <summary>
        /// Puts back in the list the nodes of a collection of this parent that the list does not
        /// hold (for instance after the collection was filled without going through the list).
        /// </summary>
        internal void EnsureChildNodes(IEnumerable nodes)
        {
            if (nodes == null)
            {
                return;
            }

            foreach (object item in nodes)
            {
                Node node = item as Node;
                if (node != null && _list.IndexOf(node) < 0)
                {
                    RecursiveAddEnsureProperties(node);
                }
            }
        }

        internal static void SetDirty(IEnumerable<Node> nodes, bool dirty)
        {
            if (nodes == null)
            {
                return;
            }

            // A list is used as it is; any other sequence is copied first, so a lazy source is
            // enumerated only once.
            IList<Node> nodesList = nodes as IList<Node> ?? new List<Node>(nodes);

            for (int i = 0; i < nodesList.Count; ++i)
            {
                nodesList[i].IsDirty = dirty;
            }
        }

        #region ICollection<Node> Members
        /// <summary>
        /// Adds the specified node.
        /// </summary>
        /// <param name="node">The node to add.</param>
        public void Add(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // The parent decides whether the node is accepted and how it is stored. A refusal
            // throws instead of returning false.
            if (!_parent.AddingChildNode(node))
            {
                throw new CodeFluentException(_parent, Strings.GetString("Exception_CannotAddNodeInNode", node.NodeType, Parent.NodeType));
            }
        }

        /// <summary>
        /// Removes the specified node.
        /// </summary>
        /// <param name="node">The node to remove.</param>
        /// <returns><b>True</b> if the node is successfully removed; otherwise, <b>false</b>. This method also returns <b>false</b> if node was not found in the collection.</returns>
        public bool Remove(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            return _parent.RemovingChildNode(node);
        }

        /// <summary>
        /// Gets the number of nodes contained in the <see cref="NodeCollection"/>.
        /// </summary>
        public int Count
        {
            get { return _list.Count; }
        }

        /// <summary>
        /// Determines the index of a specific node in the <see cref="NodeCollection"/>.
        /// </summary>
        /// <param name="node">The object to locate in the <see cref="NodeCollection"/>.</param>
        /// <returns>The index of <c>node</c> if found in the list; otherwise, -1.</returns>
        public int IndexOf(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            return _list.IndexOf(node);
        }

        /// <summary>
        /// Gets the node at the specified index.
        /// </summary>
        /// <value>The node.</value>
        /// <param name="index">The index.</param>
        public Node this[int index]
        {
            get { return _list[index]; }
        }
        #endregion

        #region IEnumerable<Node> Members
        /// <summary>
        /// Gets an enumerator that can iterate through the <see cref="NodeCollection"/>.
        /// </summary>
        /// <returns>An enumerator of nodes.</returns>
        public IEnumerator<Node> GetEnumerator()
        {
            return _list.GetEnumerator();
        }
        #endregion

        #region IEnumerable Members
        /// <summary>
        /// Gets an enumerator that can iterate through the <see cref="NodeCollection"/>.
        /// </summary>
        /// <returns>
        /// An enumerator of nodes.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region ICollection Members
        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)_list).CopyTo(array, index);
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            get { return false; }
        }

        object System.Collections.ICollection.SyncRoot
        {
            get { return this; }
        }
        #endregion

        #region IList Members
        int IList.Add(object value)
        {
            int index = Count;
            // The returned index is the count before the add, which is not necessarily where the
            // parent actually places the node. A value that is not a Node becomes null, and Add
            // then throws.
            Add(value as Node);
            return index;
        }

        void IList.Clear()
        {
            // This clears the list only. The parent is not asked, and no parts or properties are
            // updated.
            _list.Clear();
            OnChildCollectionChanged(new ListChangedEventArgs(ListChangedType.Reset, -1 /* rebuild them all */));
        }

        bool IList.Contains(object value)
        {
            return _list.Contains(value as Node);
        }

        int IList.IndexOf(object value)
        {
            return _list.IndexOf(value as Node);
        }

        void IList.Insert(int index, object value)
        {
            Node node = value as Node;
            if (node == null)
            {
                throw new ArgumentException(null, "Argument_value_NullConstant");
            }

            // This path skips the parent's approval and the part and property handling that Add
            // goes through.
            _list.Insert(index, node);
            OnChildCollectionChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        void IList.Remove(object value)
        {
            Remove(value as Node);
        }

        void IList.RemoveAt(int index)
        {
            // A negative index is not previewed, and RemoveAt then throws
            // ArgumentOutOfRangeException.
            if (index >= 0)
            {
                OnChildCollectionChanged(new ListChangedEventArgs(PreviewItemDeleted, index));
            }

            _list.RemoveAt(index);
            OnChildCollectionChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                throw new NotSupportedException();
            }
        }
        #endregion

        /// <summary>
        /// Returns a <see cref="string"/> that represents the current <see cref="NodeCollection"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents the current <see cref="NodeCollection"/>.
        /// </returns>
        public override string ToString()
        {
            return "Count: " + Count;
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents the current <see cref="NodeCollection"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents the current <see cref="NodeCollection"/>.
        /// </returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return ConvertUtilities.Format(this, format, formatProvider);
        }
    }
}
