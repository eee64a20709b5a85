/*
 * Keeps the ordered RibbonItem list of one RibbonPanel and ties each item to that panel while it
 * is a member. Each add, insert, replace and remove sets the affected item's Panel to this
 * collection's panel or clears it. Renumber then rewrites every item's Index to its list position
 * and asks the owning ribbon to lay out and repaint. The non-generic IList members cast to
 * RibbonItem and forward to the typed members, so both paths do the same bookkeeping.
 */
namespace GalreTo.Runtime.Design
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public sealed class RibbonItemCollection : IList<RibbonItem>, IList
    {
        /// <summary>
        /// Backing store whose order sets each item's Index and, through RibbonPanel.ComputeBounds,
        /// the left-to-right layout order.
        /// </summary>
        private readonly List<RibbonItem> _list = new List<RibbonItem>();

        internal RibbonItemCollection(RibbonPanel panel)
        {
            Panel = panel;
        }

        /// <summary>
        /// Sets IsEnabled on every item in list order, hidden ones included; an empty collection
        /// does nothing.
        /// </summary>
        public void EnableAll(bool enable)
        {
            foreach (RibbonItem item in this)
            {
                item.IsEnabled = enable;
            }
        }

        public RibbonPanel Panel { get; private set; }

        public int IndexOf(RibbonItem item)
        {
            return this._list.IndexOf(item);
        }

        /// <summary>
        /// List.Insert runs first, so an index outside 0..Count throws before the item is attached
        /// or anything is renumbered.
        /// </summary>
        public void Insert(int index, RibbonItem item)
        {
            this._list.Insert(index, item);
            item.Panel = Panel;
            Renumber();
        }

        /// <summary>
        /// Sets each Index to the list position; inserting X at 0 into [A, B] gives X=0, A=1, B=2.
        /// It then goes through Panel.Ribbon, so every mutating call needs the panel to sit in a
        /// tab that has a ribbon.
        /// </summary>
        private void Renumber()
        {
            for (int index = 0; index < this._list.Count; index++)
            {
                this._list[index].Index = index;
            }

            Panel.Ribbon.PerformLayout(Panel.Ribbon, "ActiveTab");
            Panel.Ribbon.Invalidate();
        }

        public void RemoveAt(int index)
        {
            // The Count check only guards the detach; an index at or past Count skips it, and
            // List.RemoveAt then throws.
            if (this._list.Count > index)
            {
                this._list[index].Panel = null;
            }

            this._list.RemoveAt(index);

            Renumber();
        }

        /// <summary>
        /// Returns the first item in list order whose Title matches by case-insensitive ordinal
        /// comparison, or null if none does; a null title matches an item whose Title is null.
        /// </summary>
        public RibbonItem this[string title]
        {
            get
            {
                foreach (RibbonItem item in this)
                {
                    if (string.Compare(item.Title, title, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return item;
                    }
                }

                return null;
            }
        }

        public RibbonItem this[int index]
        {
            get
            {
                return this._list[index];
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Storing the item already at this index returns before any detach or relayout. An
                // index at or past Count skips the detach and the list assignment throws. The new
                // item's existing Panel is not checked; it is simply set to this collection's
                // panel.
                if (this._list.Count > index)
                {
                    if (this._list[index] == value)
                    {
                        return;
                    }

                    this._list[index].Panel = null;
                }
                this._list[index] = value;
                this._list[index].Panel = Panel;
                Renumber();
            }
        }

        public void Add(RibbonItem item)
        {
            this._list.Add(item);
            item.Panel = Panel;
            Renumber();
        }

        /// <summary>
        /// Clear detaches each item but does not call Renumber, so it requests no layout or repaint
        /// and never reads Panel.Ribbon.
        /// </summary>
        public void Clear()
        {
            foreach (RibbonItem item in this._list)
            {
                item.Panel = null;
            }

            this._list.Clear();
        }

        public bool Contains(RibbonItem item)
        {
            return this._list.Contains(item);
        }

        public void CopyTo(RibbonItem[] array, int arrayIndex)
        {
            this._list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return this._list.Count;
            }
        }

        bool ICollection<RibbonItem>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Remove detaches the item, then renumbers the remaining items and triggers a relayout.
        /// </summary>
        public bool Remove(RibbonItem item)
        {
            // Only an item actually found is detached and triggers Renumber; an item not in the
            // list returns false with no side effects.
            bool removed = this._list.Remove(item);
            if (removed)
            {
                item.Panel = null;
                Renumber();
            }

            return removed;
        }

        public IEnumerator<RibbonItem> GetEnumerator()
        {
            return this._list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns the count taken before adding, which is the new item's index: with 3 items the
        /// item lands at index 3 and 3 is returned. Any value that is not a RibbonItem, null
        /// included, throws ArgumentException.
        /// </summary>
        int IList.Add(object value)
        {
            var item = value as RibbonItem;
            if (item == null)
            {
                throw new ArgumentException(null, nameof(value));
            }

            int count = Count;

            Add(item);

            return count;
        }

        bool IList.Contains(object value)
        {
            return Contains(value as RibbonItem);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf(value as RibbonItem);
        }

        void IList.Insert(int index, object value)
        {
            var item = value as RibbonItem;
            if (item == null)
            {
                throw new ArgumentException(null, nameof(value));
            }

            Insert(index, item);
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
            var item = value as RibbonItem;
            if (item == null)
            {
                throw new ArgumentException(null, nameof(value));
            }

            Remove(item);
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                var item = value as RibbonItem;
                if (item == null)
                {
                    throw new ArgumentException(null, nameof(value));
                }

                this[index] = item;
            }
        }

        /// <summary>
        /// Copies a snapshot taken by ToArray; Array.Copy rejects a target that is too short or has
        /// an incompatible element type.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            if (array.Rank != 1)
            {
                throw new ArgumentException(null, nameof(array));
            }

            Array.Copy(this._list.ToArray(), 0, array, index, Count);
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return ((ICollection)this._list).IsSynchronized;
            }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return ((ICollection)this._list).SyncRoot;
            }
        }
    }
}
