/*
 * Ordered list of a node's children. It keeps the project's AllNodes registry in step with
 * additions and removals and reports changes to the parent node so the hierarchy view updates.
 * NotifyParent, true by default, controls those reports. AutoSort, false by default, re-sorts
 * after each add, insert or remove. Sorting writes each node's index into its SortOrder,
 * invalidates the parent's items, and then reselects the nodes that were selected before.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Runtime.Design;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Build.BuildEngine;

namespace GalreTo.Modeler.Package
{
    [TypeConverter(typeof(CollectionTypeConverter))]
    public class CfxNodeCollection : IList<CfxNode>
    {
        private readonly List<CfxNode> _list;
        private readonly CfxNode _parentNode;
        
        public CfxNodeCollection(CfxNode parentNode)
        {
            _parentNode = parentNode;
            _list = new List<CfxNode>();
            this.NotifyParent = true;
        }
        
        public CfxNode[] ToArray()
        {
            return _list.ToArray();
        }

        public bool NotifyParent { get; set; }
        public bool AutoSort { get; set; }

        public void Sort()
        {
            this.Sort(null);
        }

        /// <summary>
        /// A null comparer uses the default comparer for CfxNode. The parent is only told and the
        /// selection only restored when the list is non-empty, a project node is reachable and
        /// NotifyParent is set.
        /// </summary>
        public void Sort(IComparer<CfxNode> comparer)
        {
            _list.Sort(comparer);
            // SortOrder becomes the position after sorting, so [c, a, b] sorted to [a, b, c] gives
            // a 0, b 1, c 2.
            for (int i = 0; i < _list.Count; i++)
            {
                if (_list[i] != null)
                    _list[i].SortOrder = i;
            }
            if (_list.Count > 0 && this._parentNode != null && this._parentNode.ProjectNode != null && NotifyParent)
            {
                // The selection is taken before invalidation because invalidating the items can
                // lose it.
                IList<CfxNode> nodes = this._parentNode.ProjectNode.GetSelectedNodes();

                try
                {
                    // The finally block still restores the selection if invalidation throws.
                    this._parentNode.NotifyInvalidateItems();
                }
                finally
                {
                    if (ProjectNode != null)
                    {
                        foreach (CfxNode n in nodes)
                        {
                            if (n != null)
                            {
                                try
                                {
                                    // Each node is reselected by Id on its own. A failure is
                                    // swallowed, so one stale node does not stop the others.
                                    Utilities.VsUtilities.SelectItem(this.ProjectNode.Site, this.ProjectNode, n.Id);
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                }
            }
        }

        protected List<CfxNode> List
        {
            get
            {
                return _list;
            }
        }

        public CfxNode ParentNode
        {
            get
            {
                return _parentNode;
            }
        }

        /// <summary>
        /// A collection owned directly by the project node returns that node. Otherwise it uses the
        /// parent's ProjectNode, and it is null when there is no parent.
        /// </summary>
        public CfxProjectNode ProjectNode
        {
            get
            {
                if (_parentNode == null)
                    return null;
                CfxProjectNode tmp = _parentNode as CfxProjectNode;
                if (tmp != null) return tmp;
                return _parentNode.ProjectNode;
            }
        }

        public int IndexOf(CfxNode item)
        {
            return _list.IndexOf(item);
        }

        /// <summary>
        /// The item is announced as added after its new previous sibling, or with no sibling at
        /// index 0. Unlike Add, it does not check for null and sends no expandable or sibling
        /// property changes.
        /// </summary>
        public virtual void Insert(int index, CfxNode item)
        {
            _list.Insert(index, item);
            if (ProjectNode != null)
                ProjectNode.AllNodes.Add(item);
            if (_parentNode != null && NotifyParent)
            {
                VSADDFILEFLAGS flags = VSADDFILEFLAGS.VSADDFILEFLAGS_NoFlags;
                if (item.IsNotifySpecialFile)
                {
                    flags |= VSADDFILEFLAGS.VSADDFILEFLAGS_IsSpecialFile;
                }
                if (index > 0)
                {
                    _parentNode.NotifyItemAdded(_list[index - 1], item, flags);
                }
                else
                {
                    _parentNode.NotifyItemAdded(null, item, flags);
                }
            }
            if (AutoSort)
                Sort();
        }

        public virtual void RemoveAt(int index)
        {
            CfxNode n = _list[index];
            this.Remove(n);
        }

        public CfxNode this[int index]
        {
            get
            {
                return _list[index];
            }
            // AllNodes drops the old item and receives the new value.
            set
            {
                CfxNode item = _list[index];
                if (value != item)
                {
                    if (this.ProjectNode != null)
                    {
                        this.ProjectNode.AllNodes.Remove(item);
                        this.ProjectNode.AllNodes.Add(value);
                    }
                    _list[index] = value;
                }
            }
        }

        /// <summary>
        /// Throws when node is not in the list and returns null for the last node. GetPrevSibling
        /// does the same at the front.
        /// </summary>
        public CfxNode GetNextSibling(CfxNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            int index = _list.IndexOf(node);
            if (index < 0) throw new ArgumentException(null, "node");
            if (index == this.Count - 1)
                return null;
            return _list[index + 1];
        }

        public CfxNode GetPrevSibling(CfxNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            int index = _list.IndexOf(node);
            if (index < 0) throw new ArgumentException(null, "node");
            if (index == 0)
                return null;
            return _list[index - 1];
        }

        /// <summary>
        /// Numbers start at 1 and are appended with no separator, compared without case. If
        /// "Entity" and "Entity1" exist, the result is "Entity2".
        /// </summary>
        public string GetUniqueName(string preferredName)
        {
            if (preferredName == null)
                throw new ArgumentNullException("preferredName");

            if (this.GetByName(preferredName) == null)
                return preferredName;

            int current = 1;
            while (true)
            {
                if (this.GetByName(preferredName + current.ToString()) == null)
                {
                    return preferredName + current.ToString();
                }
                current++;
            }
        }

        /// <summary>
        /// Linear search that returns the first node with the Id, or null.
        /// </summary>
        public CfxNode GetById(uint id)
        {
            foreach (CfxNode n in this)
            {
                if (n.Id == id)
                    return n;
            }
            return null;
        }

        public CfxNode GetByName(string name)
        {
            if (name == null) throw new ArgumentNullException("name");
            foreach (CfxNode n in this)
            {
                if (String.Compare(n.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                    return n;
                }
            }
            return null;
        }

        #region ICollection<CfxNode> Members

        /// <summary>
        /// olderCount remembers the previous last node before the append. With [a, b], adding c
        /// announces c after b, tells the parent its expandable state changed, and tells b that its
        /// next sibling changed.
        /// </summary>
        public virtual void Add(CfxNode item)
        {
            if (item == null) throw new ArgumentNullException("item");

            int olderCount = _list.Count;
            _list.Add(item);

            if (ProjectNode != null)
                ProjectNode.AllNodes.Add(item);

            if (_parentNode != null && NotifyParent)
            {
                CfxNode nodeBefore = null;

                if (olderCount > 0)
                {
                    nodeBefore = _list[olderCount - 1];
                }
                VSADDFILEFLAGS flags = VSADDFILEFLAGS.VSADDFILEFLAGS_NoFlags;
                if (item.IsNotifySpecialFile)
                {
                    flags |= VSADDFILEFLAGS.VSADDFILEFLAGS_IsSpecialFile;
                }
                _parentNode.NotifyItemAdded(nodeBefore, item, flags);
                _parentNode.NotifyPropertyChanged((int)__VSHPROPID.VSHPROPID_Expandable, 0);
                
                if (nodeBefore != null)
                {
                    nodeBefore.NotifyPropertyChanged((int)__VSHPROPID.VSHPROPID_NextVisibleSibling, 0);

                    nodeBefore.NotifyPropertyChanged((int)__VSHPROPID.VSHPROPID_NextSibling, 0);
                }
            }
            if (AutoSort)
                Sort();
        }

        void ICollection<CfxNode>.Clear()
        {
            // Clear goes through each node's own Remove rather than emptying the list directly.
            RemoveAll();
        }

        public void RemoveAll()
        {
            // Loops over a copy so removals made through node.Remove cannot disturb the
            // enumeration.
            foreach (CfxNode node in new List<CfxNode>(_list))
                node.Remove();
        }

        public bool Contains(CfxNode item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(CfxNode[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            // Forwards the underlying List<T>, which reports false.
            get { return ((IList)_list).IsReadOnly; }
        }

        public virtual bool Remove(CfxNode item)
        {
            bool notified;
            return this.Remove(item, out notified);
        }

        /// <summary>
        /// The delete notice goes out while the item is still in the list. After it is removed from
        /// the list and from AllNodes, the parent is invalidated once. AutoSort re-sorts even when
        /// nothing was removed.
        /// </summary>
        private bool Remove(CfxNode item, out bool parentNotified)
        {
            parentNotified = false;
            if (_list.Contains(item))
            {
                VSREMOVEFILEFLAGS flags = VSREMOVEFILEFLAGS.VSREMOVEFILEFLAGS_NoFlags;
                if (item.IsNotifySpecialFile)
                {
                    flags |= VSREMOVEFILEFLAGS.VSREMOVEFILEFLAGS_IsSpecialFile;
                }

                item.NotifyItemDeleted(flags);
            }
            bool b = _list.Remove(item);
            if (b)
            {
                if (ProjectNode != null)
                    ProjectNode.AllNodes.Remove(item);
                if (_parentNode != null && NotifyParent && !parentNotified)
                {
                    _parentNode.NotifyInvalidateItems();
                    parentNotified = true;
                }
            }
            if (AutoSort)
                Sort();
            return b;
        }
        #endregion

        #region IEnumerable<CfxNode> Members

        public IEnumerator<CfxNode> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)_list).GetEnumerator();
        }
        #endregion
    }
}
