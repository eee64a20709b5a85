/*
 * Keeps the items of one drop-down list in order, and keeps each item's List back-reference and
 * Index in step with its place in the collection. Each member that changes contents updates the
 * backing List<T>, then sets or clears List on the items involved. The members that leave items
 * behind then renumber, so each Index equals the item's position. The non-generic IList members
 * accept only RibbonDropDownItem values, reject anything else with ArgumentException, and forward
 * to the generic members so both paths follow the same rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    public sealed class RibbonDropDownItemCollection : IList<RibbonDropDownItem>, IList
    {
        private readonly List<RibbonDropDownItem> _list = new List<RibbonDropDownItem>();

        internal RibbonDropDownItemCollection(RibbonDropDownList list)
        {
            // Every item added later is given this owner as its List.
            this.List = list;
        }

        public void EnableAll(bool enable)
        {
            foreach (RibbonDropDownItem item in this)
            {
                // Only sets each item's flag; disabled items still appear in the menu, built as
                // disabled menu entries.
                item.IsEnabled = enable;
            }
        }

        public RibbonDropDownList List
        {
            get;
            private set;
        }

        public int IndexOf(RibbonDropDownItem item)
        {
            return _list.IndexOf(item);
        }

        public void Insert(int index, RibbonDropDownItem item)
        {
            _list.Insert(index, item);
            item.List = this.List;
            // Renumbering rewrites every Index from 0 upward. Inserting at 1 into [A, B, C] gives
            // A=0, new=1, B=2, C=3.
            this.Renumber();
        }

        private void Renumber()
        {
            for (int i = 0; i < _list.Count; i++)
            {
                _list[i].Index = i;
            }
        }

        public void RemoveAt(int index)
        {
            // Detaches the outgoing item first. An out-of-range index skips this step and lets
            // List<T>.RemoveAt throw ArgumentOutOfRangeException.
            if (_list.Count > index)
            {
                _list[index].List = null;
            }

            _list.RemoveAt(index);
            this.Renumber();
        }

        public RibbonDropDownItem this[string title]
        {
            get
            {
                foreach (RibbonDropDownItem item in this)
                {
                    // Uses a case-insensitive ordinal match and returns the first hit, so when
                    // titles repeat, later items cannot be reached by title. Returns null if
                    // nothing matches.
                    if (string.Compare(item.Title, title, StringComparison.OrdinalIgnoreCase) == 0)
                        return item;
                }

                return null;
            }
        }

        public RibbonDropDownItem this[int index]
        {
            get
            {
                return _list[index];
            }
            set
            {
                if (value == null) throw new ArgumentNullException("value");

                // This guard only detaches an existing item. An index equal to Count does not
                // append; the List<T> indexer throws there.
                if (_list.Count > index)
                {
                    // Assigning the item already in that slot returns at once, skipping the
                    // detach, reattach and renumber.
                    if (_list[index] == value) return;

                    _list[index].List = null;
                }

                _list[index] = value;
                _list[index].List = this.List;
                this.Renumber();
            }
        }

        public void Add(RibbonDropDownItem item)
        {
            _list.Add(item);
            item.List = this.List;
            this.Renumber();
        }

        public void Clear()
        {
            foreach (RibbonDropDownItem item in _list)
            {
                item.List = null;
            }

            // No renumbering is needed because no items remain. The detached items keep their old
            // Index values.
            _list.Clear();
        }

        public bool Contains(RibbonDropDownItem item)
        {
            return _list.Contains(item);
        }

        public void CopyTo(RibbonDropDownItem[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        bool ICollection<RibbonDropDownItem>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Removing by item renumbers the items that follow, like RemoveAt.
        /// </summary>
        public bool Remove(RibbonDropDownItem item)
        {
            bool removed = _list.Remove(item);

            if (removed)
            {
                item.List = null;
                this.Renumber();
            }

            return removed;
        }

        public IEnumerator<RibbonDropDownItem> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #region IList

        int IList.Add(object value)
        {
            RibbonDropDownItem item = value as RibbonDropDownItem;
            if (item == null) throw new ArgumentException(null, "value");

            // IList.Add must return the new item's position, which is Count before the add; with
            // three items it returns 3.
            int index = this.Count;
            this.Add(item);

            return index;
        }

        bool IList.Contains(object value)
        {
            // A value that is not an item becomes null through 'as', so the lookup is done for
            // null.
            return this.Contains(value as RibbonDropDownItem);
        }

        int IList.IndexOf(object value)
        {
            return this.IndexOf(value as RibbonDropDownItem);
        }

        void IList.Insert(int index, object value)
        {
            RibbonDropDownItem item = value as RibbonDropDownItem;
            if (item == null) throw new ArgumentException(null, "value");

            this.Insert(index, item);
        }

        bool IList.IsFixedSize
        {
            get
            {
                return false;
            }
        }

        bool IList.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        void IList.Remove(object value)
        {
            RibbonDropDownItem item = value as RibbonDropDownItem;
            if (item == null) throw new ArgumentException(null, "value");

            this.Remove(item);
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                RibbonDropDownItem item = value as RibbonDropDownItem;
                if (item == null) throw new ArgumentException(null, "value");

                this[index] = item;
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            // Accepts only one-dimensional arrays. It copies Count items starting at index, and
            // Array.Copy throws if the target is too short or has an incompatible element type.
            if (array.Rank != 1)
                throw new ArgumentException(null, "array");

            Array.Copy(_list.ToArray(), 0, array, index, Count);
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return ((ICollection)_list).IsSynchronized;
            }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return ((ICollection)_list).SyncRoot;
            }
        }

        #endregion
    }
}
