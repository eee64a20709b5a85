/*
 * Keeps the ordered panels of one RibbonTab and lets a panel belong to at most one tab: adding,
 * inserting or assigning a panel whose Tab is already set throws ArgumentException. Each
 * successful change sets or clears the panel's Tab, which is the only way a panel reaches its
 * ribbon. Renumber then rewrites every panel's Index and has the whole ribbon recompute bounds and
 * repaint. The non-generic IList members cast to RibbonPanel and forward to the typed ones.
 */
namespace GalreTo.Runtime.Design
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public sealed class RibbonPanelCollection : IList<RibbonPanel>, IList
    {
        private readonly List<RibbonPanel> _list = new List<RibbonPanel>();

        internal RibbonPanelCollection(RibbonTab tab)
        {
            Tab = tab;
        }

        public void EnableAll(bool enable)
        {
            EnableAll(enable, false);
        }

        /// <summary>
        /// With recursive set, each panel's items are switched through
        /// RibbonItemCollection.EnableAll. A panel whose IsEnabled actually changes also asks its
        /// ribbon for a relayout through the setter.
        /// </summary>
        public void EnableAll(bool enable, bool recursive)
        {
            foreach (RibbonPanel panel in this)
            {
                panel.IsEnabled = enable;

                if (recursive)
                {
                    panel.Items.EnableAll(enable);
                }
            }
        }

        public RibbonTab Tab { get; private set; }

        public int IndexOf(RibbonPanel item)
        {
            return this._list.IndexOf(item);
        }

        public void Insert(int index, RibbonPanel item)
        {
            // Rejects a panel already on any tab, this one included, before the list is touched.
            if (item.Tab != null)
            {
                throw new ArgumentException(null, nameof(item));
            }

            this._list.Insert(index, item);
            item.Tab = Tab;
            Renumber();
        }

        /// <summary>
        /// Sets each Index to the list position and relays out through Tab.Ribbon, so every
        /// mutating call needs the tab to be attached to a ribbon.
        /// </summary>
        private void Renumber()
        {
            for (int index = 0; index < this._list.Count; index++)
            {
                this._list[index].Index = index;
            }

            Tab.Ribbon.ComputeBounds();
            Tab.Ribbon.Invalidate();
        }

        public void RemoveAt(int index)
        {
            // The Count check only guards the detach; an index at or past Count makes
            // List.RemoveAt throw.
            if (this._list.Count > index)
            {
                this._list[index].Tab = null;
            }

            this._list.RemoveAt(index);

            Renumber();
        }

        /// <summary>
        /// Returns the first panel whose Title matches by case-insensitive ordinal comparison, or
        /// null if none does.
        /// </summary>
        public RibbonPanel this[string title]
        {
            get
            {
                foreach (RibbonPanel panel in this)
                {
                    if (string.Compare(panel.Title, title, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return panel;
                    }
                }

                return null;
            }
        }

        public RibbonPanel this[int index]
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

                // The ownership check runs before the same-instance check, so assigning the panel
                // already stored at this index is rejected like any attached panel. An index at or
                // past Count throws from the list assignment.
                if (value.Tab != null)
                {
                    throw new ArgumentException(null, nameof(value));
                }

                if (this._list.Count > index)
                {
                    if (this._list[index] == value)
                    {
                        return;
                    }

                    this._list[index].Tab = null;
                }
                this._list[index] = value;
                this._list[index].Tab = Tab;
                Renumber();
            }
        }

        public void Add(RibbonPanel item)
        {
            if (item.Tab != null)
            {
                throw new ArgumentException(null, nameof(item));
            }

            this._list.Add(item);
            item.Tab = Tab;
            Renumber();
        }

        public void Clear()
        {
            // Clear detaches each panel, which makes its Ribbon null, but does not renumber or
            // request a relayout.
            foreach (RibbonPanel panel in this._list)
            {
                panel.Tab = null;
            }

            this._list.Clear();
        }

        public bool Contains(RibbonPanel item)
        {
            return this._list.Contains(item);
        }

        public void CopyTo(RibbonPanel[] array, int arrayIndex)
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

        bool ICollection<RibbonPanel>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Detaches the panel, then renumbers the remaining panels and relayouts.
        /// </summary>
        public bool Remove(RibbonPanel item)
        {
            // Only a panel actually found is detached and triggers Renumber; any other panel
            // returns false with no side effects.
            bool removed = this._list.Remove(item);
            if (removed)
            {
                item.Tab = null;
                Renumber();
            }

            return removed;
        }

        public IEnumerator<RibbonPanel> GetEnumerator()
        {
            return this._list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns the count taken before adding, which is the new panel's index: with 2 panels it
        /// returns 2. Add can still throw for a panel that already has a tab.
        /// </summary>
        int IList.Add(object value)
        {
            var item = value as RibbonPanel;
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
            return Contains(value as RibbonPanel);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf(value as RibbonPanel);
        }

        void IList.Insert(int index, object value)
        {
            var item = value as RibbonPanel;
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
            var item = value as RibbonPanel;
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
                var item = value as RibbonPanel;
                if (item == null)
                {
                    throw new ArgumentException(null, nameof(value));
                }

                this[index] = item;
            }
        }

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

            // Copies a snapshot taken by ToArray; Array.Copy rejects a target that is too short or
            // has an incompatible element type.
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
