/*
 * Presents the child nodes of one level of a tree view list as wrapper nodes, and stores them in
 * the underlying WinForms TreeNodeCollection. A null Parent means the root level, so every member
 * works on the control's own tree view nodes; otherwise it works on the parent's inner TreeNode.
 * Each TreeNode's Tag holds its TreeViewListNode wrapper, which is how the indexers and
 * enumeration map WinForms nodes back to wrappers. Add and Insert refresh the horizontal
 * scrollbar, and Remove clears the selection when the removed node was selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using GalreTo.Model;

namespace GalreTo.Modeler.Design
{
    public class TreeViewListNodeCollection : IEnumerable<TreeViewListNode>
    {
        private readonly TreeViewList _tvl;

        /// <summary>
        /// For a child collection the owning control is taken from the parent node and replaces the
        /// tvl argument, so _tvl is set whenever either argument is non-null.
        /// </summary>
        internal TreeViewListNodeCollection(TreeViewList tvl, TreeViewListNode parent)
        {
            _tvl = tvl;
            Parent = parent;
            if (this.Parent != null)
                _tvl = (Parent.TreeViewList);
        }

        public TreeViewListNode Parent { get; private set; }

        public void Clear()
        {
            if (this.Parent == null)
                _tvl._treeView.Nodes.Clear();
            else
                Parent._node.Nodes.Clear();
        }

        public void Insert(int index, TreeViewListNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (this.Parent == null)
                _tvl._treeView.Nodes.Insert(index, node._node);
            else
                Parent._node.Nodes.Insert(index, node._node);
            _tvl.UpdateHScrollbar();
        }

        public void Insert(int index, string text)
        {
            // Builds the wrapper against the owning control, or against the parent's control when
            // _tvl is null, then inserts it at index through the overload above.
            TreeViewListNode node = new TreeViewListNode((_tvl == null ? Parent.TreeViewList : _tvl), text);
            Insert(index, node);
        }

        public TreeViewListNode Add(string text)
        {
            TreeViewListNode node = new TreeViewListNode((_tvl == null ? Parent.TreeViewList : _tvl), text);
            Add(node);
            return node;
        }

        public void Add(TreeViewListNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (this.Parent == null)
                _tvl._treeView.Nodes.Add(node._node);
            else
                Parent._node.Nodes.Add(node._node);
            _tvl.UpdateHScrollbar();
        }

        public void Remove(TreeViewListNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            if (Parent == null)
                _tvl._treeView.Nodes.Remove(node._node);
            else
                Parent._node.Nodes.Remove(node._node);

            // Compares by reference against the control's current selection and resets it, so the
            // selection does not keep pointing at the node just removed.
            if (_tvl.SelectedNode == node)
                _tvl.ResetSelection();
        }

        /// <summary>
        /// Reads and writes the wrapper stored in the Tag of the TreeNode at index; the setter only
        /// swaps the Tag and does not replace the TreeNode itself.
        /// </summary>
        public TreeViewListNode this[int index]
        {
            get
            {
                if (Parent == null)
                    return (TreeViewListNode)_tvl._treeView.Nodes[index].Tag;
                return (TreeViewListNode)Parent._node.Nodes[index].Tag;
            }
            set
            {
                if (Parent == null)
                    _tvl._treeView.Nodes[index].Tag = value;
                else
                    Parent._node.Nodes[index].Tag = value;
            }
        }

        /// <summary>
        /// Returns the first node whose TreeNode text equals name under ordinal case-insensitive
        /// comparison, so "Table" matches "TABLE"; null when nothing matches. Only this level is
        /// searched, not descendants.
        /// </summary>
        public TreeViewListNode this[string name]
        {
            get
            {
                if (Parent == null)
                {
                    foreach (TreeNode node in _tvl._treeView.Nodes)
                    {
                        if (String.Compare(name, node.Text, StringComparison.OrdinalIgnoreCase) == 0)
                            return (TreeViewListNode)node.Tag;
                    }
                    return null;
                }

                foreach (TreeNode node in Parent._node.Nodes)
                {
                    if (String.Compare(name, node.Text, StringComparison.OrdinalIgnoreCase) == 0)
                        return (TreeViewListNode)node.Tag;
                }
                return null;
            }
        }

        /// <summary>
        /// Finds the wrapper whose Tag equals modelNode according to modelNode's Equals; returns
        /// null when nothing at this level matches, and throws for a null modelNode.
        /// </summary>
        public TreeViewListNode this[Node modelNode]
        {
            get
            {
                if (modelNode == null)
                    throw new ArgumentNullException("modelNode");

                if (Parent == null)
                {
                    foreach (TreeNode node in _tvl._treeView.Nodes)
                    {
                        TreeViewListNode tvl = (TreeViewListNode)node.Tag;
                        if (modelNode.Equals(tvl.Tag))
                            return tvl;
                    }
                    return null;
                }

                foreach (TreeNode node in Parent._node.Nodes)
                {
                    TreeViewListNode tvl = (TreeViewListNode)node.Tag;
                    if (modelNode.Equals(tvl.Tag))
                        return tvl;
                }
                return null;
            }
        }

        public int Count
        {
            get
            {
                if (Parent != null)
                    return Parent._node.Nodes.Count;
                return this._tvl._treeView.Nodes.Count;
            }
        }

        /// <summary>
        /// Lazily yields each TreeNode's wrapper in tree order, reading the underlying collection
        /// as the caller iterates.
        /// </summary>
        public IEnumerator<TreeViewListNode> GetEnumerator()
        {
            if (Parent == null)
            {
                foreach (TreeNode node in _tvl._treeView.Nodes)
                {
                    TreeViewListNode tvl = (TreeViewListNode)node.Tag;
                    yield return tvl;
                }
            }
            else
            {
                foreach (TreeNode node in Parent._node.Nodes)
                {
                    TreeViewListNode tvl = (TreeViewListNode)node.Tag;
                    yield return tvl;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
