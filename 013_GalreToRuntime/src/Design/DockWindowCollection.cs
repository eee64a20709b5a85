using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Dock window collection.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public sealed class DockWindowCollection : IList<DockWindow>, IList, INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing list. Each window's Index always mirrors its position here after Renumber.
        /// </summary>
        readonly List<DockWindow> _list = new List<DockWindow>();

        internal DockWindowCollection(IDockWindowOwner owner)
        {
            Owner = owner;
        }

        /// <summary>
        /// Gets the owner.
        /// </summary>
        /// <value>The owner.</value>
        public IDockWindowOwner Owner
        {
            get;
            private set;
        }

        #region IList<DockWindow> Members

        /// <summary>
        /// Determines the index of a specific item in the <see cref="T:System.Collections.Generic.IList`1"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.IList`1"/>.</param>
        /// <returns>
        /// The index of <paramref name="item"/> if found in the list; otherwise, -1.
        /// </returns>
        public int IndexOf(DockWindow item)
        {
            return _list.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the <see cref="T:System.Collections.Generic.IList`1"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="T:System.Collections.Generic.IList`1"/>.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// 	<paramref name="index"/> is not a valid index in the <see cref="T:System.Collections.Generic.IList`1"/>.
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.IList`1"/> is read-only.
        /// </exception>
        public void Insert(int index, DockWindow item)
        {
            // Insertion order: add, attach (which may detach the window from another owner), then
            // renumber.
            _list.Insert(index, item);
            SetItemPanel(item);
            Renumber(true);
        }

        private void SetItemPanel(DockWindow item)
        {
            // A window has one owner. Moving it first removes it from the previous owner's
            // windows, which rewires the windows anchored to it there.
            if (item.Owner != null && item.Owner != Owner)
            {
                item.Owner.Windows.Remove(item);
            }

            // Panel, font and tabs list background follow the new owner.
            item.Panel = Owner.Panel;
            item.Owner = Owner;
            item.Font = Owner.Font;
            item.TabsList.BackColor = Owner.BackColor;
        }

        /// <summary>
        /// Runs after every change, so Index stays equal to list position and the owner is laid out
        /// again.
        /// </summary>
        private void Renumber(bool countChanged)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                _list[i].Index = i;
            }

            if (countChanged)
            {
                OnPropertyChanged("Count");
            }

            // "Item[]" is the property name bindings use for indexer changes. It is raised even
            // when the count did not change.
            OnPropertyChanged("Item[]");

            Owner.PerformLayout();
        }

        /// <summary>
        /// Removes the <see cref="T:System.Collections.Generic.IList`1"/> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// 	<paramref name="index"/> is not a valid index in the <see cref="T:System.Collections.Generic.IList`1"/>.
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.IList`1"/> is read-only.
        /// </exception>
        public void RemoveAt(int index)
        {
            // Reset runs before Renumber, so window.Index still holds the removed slot that Reset
            // reuses.
            DockWindow window = _list[index];
            _list.RemoveAt(index);
            Reset(window);
            Renumber(true);
        }

        /// <summary>
        /// Reads window.Owner, so this is called before Reset clears Owner.
        /// </summary>
        private IEnumerable<DockWindow> GetRelativeWindows(DockWindow window)
        {
            foreach (DockWindow w in window.Owner.Windows)
            {
                if (w.PositionRelativeTo == window)
                {
                    yield return w;
                }
            }
        }

        private void Reset(DockWindow window)
        {
            // Materialized before _list is changed below, because the lazy iterator would
            // otherwise walk a changing list.
            List<DockWindow> relatives = new List<DockWindow>(GetRelativeWindows(window));

            // Removing a root window makes its first dependent the new root. The other dependents
            // anchor to that new root, which takes the removed window's slot. For example, with B
            // and C anchored to A at index 0, removing A moves B to index 0 and anchors C to B.
            if (window.PositionRelativeTo == null)
            {
                if (relatives.Count > 0)
                {
                    DockWindow newPositionRelative = relatives[0];

                    for (int i = 1; i < relatives.Count; i++)
                    {
                        // Field writes skip the setter's cycle check and relayout; Renumber lays
                        // out once afterwards.
                        relatives[i]._positionRelativeTo = newPositionRelative;
                    }

                    newPositionRelative._positionRelativeTo = null;
                    int slot = newPositionRelative.Index < window.Index ? window.Index - 1 : window.Index;
                    _list.Remove(newPositionRelative);
                    _list.Insert(slot, newPositionRelative);
                }
            }
            else
            {
                // Removing an anchored window passes its dependents up to its own anchor.
                DockWindow newPositionRelative = window.PositionRelativeTo;

                foreach (DockWindow relative in relatives)
                {
                    relative._positionRelativeTo = newPositionRelative;
                }
            }

            // Detaching last, because GetRelativeWindows and the slot reuse above need Owner and
            // Index.
            window.Panel = null;
            window.Owner = null;
        }

        /// <summary>
        /// Gets or sets the <see cref="DockWindow"/> at the specified index.
        /// </summary>
        public DockWindow this[int index]
        {
            get
            {
                return _list[index];
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                // Only an existing slot is reset. An index at or past Count reaches the list
                // indexer, which throws.
                if (_list.Count > index)
                {
                    // Assigning the same window again changes nothing and raises nothing.
                    if (_list[index] == value)
                    {
                        return;
                    }
                    DockWindow replaced = _list[index];
                    Reset(replaced);
                    // Reset may move a dependent into this slot, so the replaced window is put back
                    // here for the assignment below to overwrite.
                    _list.Remove(replaced);
                    _list.Insert(index, replaced);
                }

                _list[index] = value;
                SetItemPanel(_list[index]);
                // Replacing keeps the count, so only the indexer change is raised.
                Renumber(false);
            }
        }

        #endregion
        #region ICollection<DockWindow> Members

        /// <summary>
        /// Adds an item to the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
        /// </exception>
        public void Add(DockWindow item)
        {
            _list.Add(item);
            SetItemPanel(item);
            Renumber(true);
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
        /// </exception>
        public void Clear()
        {
            // Taken before clearing, so no Count notification is raised for an empty collection.
            bool countChanged = _list.Count > 0;
            // A copy is iterated because Reset may reorder _list.
            foreach (DockWindow window in _list.ToArray())
            {
                Reset(window);
            }

            _list.Clear();
            Renumber(countChanged);
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1"/> contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        /// <returns>
        /// true if <paramref name="item"/> is found in the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false.
        /// </returns>
        public bool Contains(DockWindow item)
        {
            return _list.Contains(item);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(DockWindow[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <value>The count.</value>
        /// <returns>
        /// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </returns>
        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        bool System.Collections.Generic.ICollection<DockWindow>.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="T:System.Collections.Generic.ICollection`1"/>.</param>
        /// <returns>
        /// true if <paramref name="item"/> was successfully removed from the <see cref="T:System.Collections.Generic.ICollection`1"/>; otherwise, false. This method also returns false if <paramref name="item"/> is not found in the original <see cref="T:System.Collections.Generic.ICollection`1"/>.
        /// </returns>
        /// <exception cref="T:System.NotSupportedException">
        /// The <see cref="T:System.Collections.Generic.ICollection`1"/> is read-only.
        /// </exception>
        public bool Remove(DockWindow item)
        {
            bool removed = _list.Remove(item);
            if (removed)
            {
                Reset(item);
            }

            // Renumbers and relayouts even when nothing was removed. Only then is Count reported
            // unchanged.
            Renumber(removed);
            return removed;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.Generic.IEnumerator`1"/> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<DockWindow> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion
        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
        #region IList Members

        int IList.Add(object value)
        {
            DockWindow window = value as DockWindow;
            if (window == null)
            {
                throw new ArgumentException(null, "value");
            }

            // IList.Add returns the new item's index, which is the count before adding.
            int result = Count;
            Add(window);
            return result;
        }

        bool IList.Contains(object value)
        {
            // Values that are not windows become null and are searched for as null.
            return Contains(value as DockWindow);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf(value as DockWindow);
        }

        void IList.Insert(int index, object value)
        {
            DockWindow window = value as DockWindow;
            if (window == null)
            {
                throw new ArgumentException(null, "value");
            }
            Insert(index, window);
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
            DockWindow window = value as DockWindow;
            if (window == null)
            {
                throw new ArgumentException(null, "value");
            }

            Remove(window);
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                DockWindow window = value as DockWindow;
                if (window == null)
                {
                    throw new ArgumentException(null, "value");
                }
                this[index] = window;
            }
        }

        #endregion
        #region ICollection Members

        void ICollection.CopyTo(Array array, int index)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (array.Rank != 1)
            {
                throw new ArgumentException(null, "array");
            }

            // Copies from a snapshot. Array.Copy throws if the target element type cannot hold
            // windows.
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

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
