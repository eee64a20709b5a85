/*
 * Ordered list of a node's sub items, which adds a column to the control when needed so that a new
 * sub item has a display column. A sub item is either plain text or bound by name to a property of
 * the node's SelectedObject, and AddAllDataBound binds one per property that TypeDescriptor
 * reports. Removal renumbers ColumnIndex so that positions stay contiguous.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;

namespace GalreTo.Modeler.Design
{
    public class TreeViewListSubItemCollection : IEnumerable<TreeViewListSubItem>
    {
        private readonly List<TreeViewListSubItem> _list;

        internal TreeViewListSubItemCollection(TreeViewListNode node)
        {
            Node = node;
            _list = new List<TreeViewListSubItem>();
        }

        public TreeViewListNode Node { get; private set; }

        public TreeViewListSubItem[] AddAllDataBound()
        {
            return AddAllDataBound(true);
        }

        /// <summary>
        /// Throws InvalidOperationException when the node has no selected object. Sub items are
        /// appended after any existing ones, in TypeDescriptor property order, all with the same
        /// editable flag.
        /// </summary>
        public TreeViewListSubItem[] AddAllDataBound(bool editable)
        {
            object selectedObject = Node.SelectedObject;
            if (selectedObject == null)
                throw new InvalidOperationException();
            List<TreeViewListSubItem> items = new List<TreeViewListSubItem>();
            foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(selectedObject))
            {
                TreeViewListSubItem item = AddDataBound(pd.Name);
                item.IsEditable = editable;
                items.Add(item);
            }
            return items.ToArray();
        }

        /// <summary>
        /// Sub item n needs column n + 1, so one column with an empty header is added when Count +
        /// 1 exceeds Columns.Count - 1. Example: with 2 sub items and 3 columns, 3 &gt; 2 adds a
        /// fourth column and the new item gets index 2.
        /// </summary>
        public TreeViewListSubItem AddDataBound(string dataMember)
        {
            if (this.Count + 1 > Node.TreeViewList.Columns.Count - 1)
                Node.TreeViewList.Columns.Add(string.Empty); // add a default name..
            TreeViewListSubItem result = new TreeViewListSubItem(Node, this.Count);
            this.Add(result);
            // DataMember is set after the item is already in the list, so until this line it
            // behaves as a plain text item.
            result.DataMember = dataMember;
            return result;
        }

        public TreeViewListSubItem Add(string text)
        {
            if (this.Count + 1 > Node.TreeViewList.Columns.Count - 1)
                Node.TreeViewList.Columns.Add(string.Empty); // add a default name..
            TreeViewListSubItem result = new TreeViewListSubItem(Node, this.Count, text);
            this.Add(result);
            return result;
        }

        public void Add(TreeViewListSubItem subItem)
        {
            if (subItem == null)
                throw new ArgumentNullException("subItem");
            _list.Add(subItem);
            Node.TreeViewList.UpdateHScrollbar();
        }

        public void Clear()
        {
            _list.Clear();
        }

        public void Remove(TreeViewListSubItem subItem)
        {
            if (subItem == null)
                throw new ArgumentNullException("subItem");
            _list.Remove(subItem);
            Reindex();
            Node.TreeViewList.UpdateHScrollbar();
        }

        /// <summary>
        /// Renumbers ColumnIndex to match list position, so after index 1 of three is removed the
        /// former index 2 becomes 1, and Column, NextItem and PrevItem stay consistent.
        /// </summary>
        private void Reindex()
        {
            int i = 0;
            foreach (TreeViewListSubItem subItem in _list)
                subItem.ColumnIndex = i++;
        }


        public TreeViewListSubItem this[int index]
        {
            get { return _list[index]; }
        }

        /// <summary>
        /// Compares against each item's Text, which for bound items is the formatted property
        /// value, ignoring case; the first match wins, and null is returned when nothing matches.
        /// </summary>
        public TreeViewListSubItem this[string name]
        {
            get
            {
                foreach (TreeViewListSubItem item in _list)
                {
                    if (String.Compare(name, item.Text, StringComparison.OrdinalIgnoreCase) == 0)
                        return item;
                }
                return null;
            }
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public IEnumerator<TreeViewListSubItem> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
