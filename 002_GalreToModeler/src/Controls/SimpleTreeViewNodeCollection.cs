/*
 * Keeps the ordered children of one tree node, or of the tree view itself when no parent node is
 * given, and keeps each child's Index, parent attachment and visibility in step with that list.
 * Each change updates the inner list first, then attaches or detaches the node, renumbers from the
 * changed position, and finally adds it to or drops it from the tree view's visible set. A node is
 * shown only at the root or under a visible, expanded parent, and hiding a node hides its whole
 * subtree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using GalreTo.Model.Design;
using GalreTo.Modeler.Design;

namespace GalreTo.Modeler.Controls
{
    [DebuggerDisplay("Count:{Count}")]
    public class SimpleTreeViewNodeCollection : IList<SimpleTreeViewNode>
    {
        /// <summary>
        /// Null when this collection holds the root nodes, in which case the tree view stands in as
        /// the parent.
        /// </summary>
        private readonly SimpleTreeViewNode _parentNode;
        private readonly List<SimpleTreeViewNode> _nodes = new List<SimpleTreeViewNode>();

        internal SimpleTreeViewNodeCollection(SimpleTreeView treeView, SimpleTreeViewNode parentNode)
        {
            this.TreeView = treeView;
            _parentNode = parentNode;
        }

        public SimpleTreeView TreeView { get; private set; }

        int IList<SimpleTreeViewNode>.IndexOf(SimpleTreeViewNode item)
        {
            // Answers from the Index kept by Reindex, so a node not in this list still returns its
            // own Index instead of -1.
            return item.Index;
        }

        /// <summary>
        /// Positions before start are unchanged, so only the tail is renumbered; inserting at 1
        /// into three nodes renumbers positions 1 to 3.
        /// </summary>
        private void Reindex(int start)
        {
            for (int i = start; i < _nodes.Count; i++)
            {
                _nodes[i].Index = i;
            }
        }

        internal void UpdateVisibleNodes(bool visible)
        {
            // Each node is handled before its children because showing a child requires its parent
            // node to be visible already.
            foreach (SimpleTreeViewNode node in this)
            {
                UpdateVisibleNodes(node, visible);
                node.ChildNodes.UpdateVisibleNodes(visible);
            }
        }

        private void UpdateVisibleNodes(SimpleTreeViewNode node, bool add)
        {
            if (add)
            {
                AddToVisibleNodes(node);
            }
            else
            {
                RemoveFromVisibleNodes(node);
            }
        }
        private void AddToVisibleNodes(SimpleTreeViewNode node)
        {
            // Root nodes are always shown; any other node needs a visible and expanded parent.
            if ((_parentNode == null) || (_parentNode.IsVisible && _parentNode.IsExpanded))
            {
                node.IsVisible = true;
                TreeView.AddVisibleNode(node);
            }
        }

        private void RemoveFromVisibleNodes(SimpleTreeViewNode node)
        {
            TreeView.RemoveVisibleNode(node);

            node.IsVisible = false;

            // A hidden node cannot stay selected, so the tree view's selection is cleared.
            if (node.IsSelected)
            {
                TreeView.SelectedNode = null;
            }
            // Descendants are hidden whatever their own state, since none can show under a hidden
            // node.
            foreach (SimpleTreeViewNode child in node.ChildNodes)
            {
                RemoveFromVisibleNodes(child);
            }
        }

        public void Insert(int index, SimpleTreeViewNode item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            _nodes.Insert(index, item);

            // Items in the root collection attach to the tree view instead of a node.
            item.Attach(_parentNode ?? (ISimpleTreeViewParentNode)TreeView);
            Reindex(index);

            AddToVisibleNodes(item);
        }

        public void RemoveAt(int index)
        {
            SimpleTreeViewNode node = _nodes[index];
            _nodes.RemoveAt(index);

            node.Detach();
            // Nodes after the removed one shift down by one, so renumbering starts at the freed
            // position.
            Reindex(index);

            RemoveFromVisibleNodes(node);
        }

        public SimpleTreeViewNode this[int index]
        {
            get
            {
                return _nodes[index];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                SimpleTreeViewNode old = _nodes[index];
                // Assigning the node already at this position returns early, so it is not detached
                // and hidden.
                if (value == old)
                {
                    return;
                }

                _nodes[index] = value;

                old.Detach();
                value.Attach(_parentNode ?? (ISimpleTreeViewParentNode)TreeView);
                Reindex(index);

                // Hiding the old node also clears the selection if it was selected, before the new
                // node is shown.
                RemoveFromVisibleNodes(old);
                AddToVisibleNodes(value);
            }
        }

        public SimpleTreeViewNode Add(string text)
        {
            return Add(text, ImageLibraryIndex.None);
        }

        public SimpleTreeViewNode Add(string text, ImageLibraryIndex imageIndex)
        {
            SimpleTreeViewNode node = new SimpleTreeViewNode();
            node.Text = text;

            // Only an index greater than zero loads an image; otherwise Image stays unset.
            if (imageIndex > 0)
            {
                node.Image = WpfImageLibrary.GetImage(imageIndex);
            }

            Add(node);

            return node;
        }

        public void Add(SimpleTreeViewNode item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            _nodes.Add(item);
            item.Attach(_parentNode ?? (ISimpleTreeViewParentNode)TreeView);
            // Appending changes no other position, so only the new last node gets an Index and no
            // Reindex is needed.
            item.Index = _nodes.Count - 1;

            AddToVisibleNodes(item);
        }

        public void Clear()
        {
            foreach (SimpleTreeViewNode node in _nodes)
            {
                // Each node is hidden and detached before the list is emptied; their Index values
                // are left as they were.
                RemoveFromVisibleNodes(node);
                node.Detach();
            }

            _nodes.Clear();
        }

        public bool Contains(SimpleTreeViewNode item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            return _nodes.Contains(item);
        }

        public void CopyTo(SimpleTreeViewNode[] array, int arrayIndex)
        {
            _nodes.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _nodes.Count; }
        }

        bool ICollection<SimpleTreeViewNode>.IsReadOnly
        {
            // Forwards to the inner List, which reports itself as writable.
            get { return ((ICollection<SimpleTreeViewNode>)_nodes).IsReadOnly; }
        }

        public bool Remove(SimpleTreeViewNode item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Found by list equality rather than the node's Index, then removed through RemoveAt
            // so it is detached and hidden.
            int index = _nodes.IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            RemoveAt(index);
            return true;
        }

        public IEnumerator<SimpleTreeViewNode> GetEnumerator()
        {
            return _nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _nodes.GetEnumerator();
        }
    }
}
