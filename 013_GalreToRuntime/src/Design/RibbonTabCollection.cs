/*
 * Holds a ribbon's tabs in order and keeps each tab's owner and Index in step with its place in
 * the list. Adding, inserting, replacing or removing a tab sets or clears the tab's Ribbon, then
 * renumbers. Renumbering also ensures some tab is selected and has the ribbon recompute its bounds
 * and repaint. A tab that already belongs to a ribbon is refused. The non-generic IList members
 * cast their object arguments and forward to the typed ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Represents a collection of ribbon tabs. This class cannot be inherited.
    /// </summary>
    public sealed class RibbonTabCollection : IList<RibbonTab>, IList
    {
        /// <summary>
        /// The owning ribbon is fixed here and used by every renumbering.
        /// </summary>
        internal RibbonTabCollection(RibbonControl ribbon)
        {
            Ribbon = ribbon;
        }

        private readonly List<RibbonTab> _list = new List<RibbonTab>();

        public RibbonControl Ribbon { get; private set; }

        /// <inheritdoc/>
        public int IndexOf(RibbonTab item)
        {
            return _list.IndexOf(item);
        }

        /// <inheritdoc/>
        public void Insert(int index, RibbonTab item)
        {
            // A tab that already has a ribbon, even this collection's own, is refused with
            // ArgumentException. This keeps an attached tab from being inserted twice.
            if (item.Ribbon != null)
            {
                throw new ArgumentException(null, "item");
            }
            // The tab goes into the list before its Ribbon is set, and Renumber assigns indexes
            // afterwards.
            _list.Insert(index, item);
            item.Ribbon = Ribbon;
            Renumber();
        }

        private void Renumber()
        {
            // Renumber assigns Index 0 to Count - 1 in list order and, if no tab is selected,
            // selects the first. For example, removing the selected tab from [A, B, C] gives B and
            // C indexes 0 and 1, and B becomes selected. An empty list selects nothing, but the
            // ribbon is still laid out and repainted.
            bool containsSelected = false;
            for (int i = 0; i < _list.Count; i++)
            {
                _list[i].Index = i;
                if (_list[i].IsSelected) containsSelected = true;
            }
            if (!containsSelected && _list.Count > 0)
                _list[0].IsSelected = true;

            Ribbon.ComputeBounds();
            Ribbon.Invalidate();
        }


        /// <inheritdoc/>
        public void RemoveAt(int index)
        {
            // The tab is detached before the list changes. An index at or past Count skips
            // detaching and lets RemoveAt throw.
            if (_list.Count > index)
            {
                _list[index].Ribbon = null;
            }
            _list.RemoveAt(index);
            Renumber();
        }

        /// <summary>
        /// This returns the first tab whose title matches by ordinal comparison ignoring case, so
        /// home finds Home. It returns null when nothing matches.
        /// </summary>
        public RibbonTab this[string title]
        {
            get
            {
                foreach (RibbonTab tab in this)
                {
                    if (string.Compare(tab.Title, title, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return tab;
                    }
                }
                return null;
            }
        }

        /// <inheritdoc/>
        public RibbonTab this[int index]
        {
            get { return _list[index]; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (value.Ribbon != null)
                {
                    throw new ArgumentException(null, "value");
                }
                // When the index is in range, the old tab is detached first. The index must be
                // below Count, since the List indexer does not append.
                if (_list.Count > index)
                {
                    if (ReferenceEquals(_list[index], value))
                    {
                        return;
                    }
                    _list[index].Ribbon = null;
                }
                _list[index] = value;
                // The new tab is attached after it is stored, then indexes and selection are
                // refreshed.
                _list[index].Ribbon = Ribbon;
                Renumber();
            }
        }

        /// <inheritdoc/>
        public void Add(RibbonTab item)
        {
            if (item.Ribbon != null)
            {
                throw new ArgumentException(null, "item");
            }
            _list.Add(item);
            item.Ribbon = Ribbon;
            Renumber();
        }

        /// <inheritdoc/>
        public void Clear()
        {
            // Each tab is detached, but Renumber is not called, so no bounds computation or
            // repaint happens here.
            foreach (RibbonTab tab in _list)
            {
                tab.Ribbon = null;
            }
            _list.Clear();
        }

        /// <inheritdoc/>
        public bool Contains(RibbonTab item)
        {
            return _list.Contains(item);
        }

        /// <inheritdoc/>
        public void CopyTo(RibbonTab[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        /// <inheritdoc/>
        public int Count
        {
            get { return _list.Count; }
        }

        bool ICollection<RibbonTab>.IsReadOnly
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public bool Remove(RibbonTab item)
        {
            bool removed = _list.Remove(item);
            // A tab not in the list gives false with no side effects. Otherwise the tab is
            // detached and the rest renumbered.
            if (removed)
            {
                item.Ribbon = null;
                Renumber();
            }
            return removed;
        }

        /// <inheritdoc/>
        public IEnumerator<RibbonTab> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        int IList.Add(object value)
        {
            RibbonTab tab = value as RibbonTab;
            if (tab == null)
            {
                throw new ArgumentException(null, "value");
            }
            // Count is read before adding, so with 3 tabs the return value is 3, the new tab's
            // index.
            int index = Count;
            Add(tab);
            return index;
        }

        bool IList.Contains(object value)
        {
            // A value that is not a RibbonTab is passed on as null.
            return Contains(value as RibbonTab);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf(value as RibbonTab);
        }

        void IList.Insert(int index, object value)
        {
            RibbonTab tab = value as RibbonTab;
            if (tab == null)
            {
                throw new ArgumentException(null, "value");
            }
            Insert(index, tab);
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
            RibbonTab tab = value as RibbonTab;
            if (tab == null)
            {
                throw new ArgumentException(null, "value");
            }
            Remove(tab);
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set
            {
                RibbonTab tab = value as RibbonTab;
                if (tab == null)
                {
                    throw new ArgumentException(null, "value");
                }
                this[index] = tab;
            }
        }

        /// <inheritdoc/>
        void ICollection.CopyTo(Array array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            // Only one-dimensional arrays are accepted. index is where copying starts in the
            // destination array.
            if (array.Rank != 1)
            {
                throw new ArgumentException(null, "array");
            }
            Array.Copy(_list.ToArray(), 0, array, index, Count);
        }

        bool ICollection.IsSynchronized
        {
            // The synchronization members forward to the inner list.
            get { return ((ICollection)_list).IsSynchronized; }
        }

        object ICollection.SyncRoot
        {
            get { return ((ICollection)_list).SyncRoot; }
        }
    }
}
