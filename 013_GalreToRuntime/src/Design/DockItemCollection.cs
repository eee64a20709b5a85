using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Represents a collection of <see cref="DockItem"/> in a <see cref="DockWindow"/>.
    /// </summary>
    public sealed class DockItemCollection : IList<DockItem>, IList, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for PropertyChanged. Raising uses a local copy and takes no lock.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;

        // MethodImplAttribute to avoid problems with multithreading in the INotifyPropertyChanged system (it is normaly a Windows Forms object),
        // simply overhere it with the VB.NET implementation (see Visual Basic 2003).
        // Other possibility SynchronizationDomainAttribute.
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized accessors lock this instance, so concurrent subscribe and unsubscribe
            // calls cannot lose a handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _propertyChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _propertyChanged -= value;
            }
        }

        /// <summary>
        /// Position in this list is each item's Index.
        /// </summary>
        private readonly List<DockItem> _list = new List<DockItem>();

        /// <summary>
        /// Created only inside this assembly, and bound to one window for life. Renumber requires
        /// that window to have an Owner.
        /// </summary>
        internal DockItemCollection(DockWindow window)
        {
            this.Window = window;
        }

        /// <summary>
        /// Gets the <see cref="DockWindow"/>.
        /// </summary>
        public DockWindow Window
        {
            get;
            private set;
        }

        #region IList members

        /// <summary>
        /// Determines the index of a specific item in the <see cref="DockItemCollection"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="DockItemCollection"/>.</param>
        /// <returns>IndexOf
        /// The index of <paramref name="item"/> if found in the list; otherwise, -1.</returns>
        public int IndexOf(DockItem item)
        {
            return _list.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the <see cref="DockItemCollection"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="DockItemCollection"/>.</param>
        public void Insert(int index, DockItem item)
        {
            // Adds and inserts pass add as true. The single-item case below uses it to decide on a
            // full panel layout.
            _list.Insert(index, item);
            SetItemWindow(item);
            Renumber(true, true);
        }

        /// <summary>
        /// Moves the specified item.
        /// </summary>
        /// <param name="item">The item to move.</param>
        /// <param name="index">The index.</param>
        public void Move(DockItem item, int index)
        {
            // The item must currently be in this collection at its Index.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // The target index counts positions after the removal. In a list of three, moving the
            // item at 0 to 2 makes it last. The item stays in this window throughout, so the
            // window is never emptied and keeps its owner.
            _list.RemoveAt(item.Index);
            _list.Insert(index, item);
            // Raises Item[] and redoes the layout after the move.
            Renumber(false, false);
        }

        private void SetItemWindow(DockItem item)
        {
            // An item lives in one window only, so it is first taken out of any other window,
            // which renumbers that window.
            if (item.Window != null && item.Window != Window)
                item.Window.Items.Remove(item);

            item.Window = Window;
            // A selected newcomer reasserts its selection, clearing the selection flags of the
            // items already here.
            if (item.Selected)
                item.SetSelected(true);
        }

        private void Renumber(bool countChanged, bool add)
        {
            // Keeps the rule that a non-empty collection has a selected item. The first item is
            // selected if none is.
            bool selected = false;
            int i;
            for (i = 0; i < _list.Count; i++)
            {
                _list[i].Index = i;
                if (_list[i].Selected)
                    selected = true;
            }

            if (!selected && _list.Count > 0)
                _list[0].Selected = true;

            if (countChanged)
                OnPropertyChanged("Count");

            OnPropertyChanged("Item[]");

            // An empty window is removed from its owner, a float window or the panel, and no
            // layout follows. Clear and removing the last item both end here.
            if (Window.Items.Count == 0)
            {
                Window.Owner.Windows.Remove(Window);
                return;
            }

            if (Window.Items.Count == 1)
            {
                // Redo the layout of the window because dockWindow height 
                // depends if dockWindow has one tab or more.
                if (Window.Mode == DockWindowMode.AutoHide || add)
                {
                    // A full panel layout replaces the window-level steps below.
                    if (Window.Panel != null)
                    {
                        Window.Panel.PerformLayout(null, null);
                        return;
                    }
                }
            }

            Window.PerformLayout();

            if (Window.AutoHidePanel != null)
            {
                Window.AutoHidePanel.PerformLayout();
                Window.AutoHidePanel.Invalidate();
            }
            Window.TabsList.PerformLayout();
            Window.TabsList.Invalidate();
            Window.Caption.Invalidate();
            Window.Invalidate();

            DockFloatWindow floatWindow = Window.Owner as DockFloatWindow;

            if (floatWindow != null)
            {
                // The layout carries no affected property, so the float window rebuilds its
                // content and title.
                floatWindow.PerformLayout(null, null);
            }
        }

        /// <summary>
        /// Removes the <see cref="DockItemCollection"/> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// 	<para><paramref name="index"/> is not a valid index in the <see cref="DockItemCollection"/>.</para>
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// 	<para>The <see cref="DockItemCollection"/> is read-only.</para>
        /// </exception>
        public void RemoveAt(int index)
        {
            // The item is detached before removal. An out-of-range index skips the detach, and
            // List.RemoveAt then throws before Renumber runs.
            if (_list.Count > index)
                _list[index].Window = null;

            _list.RemoveAt(index);
            Renumber(true, false);
        }

        #endregion

        #region IList<T> members

        /// <summary>
        /// Gets or sets the element at the specified index.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// 	<para><paramref name="index"/> is not a valid index in the <see cref="DockItemCollection"/>.</para>
        /// </exception>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para><paramref name="value"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        public DockItem this[int index]
        {
            get
            {
                return _list[index];
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                if (_list.Count > index)
                {
                    // Storing the item already at that index is a no-op. Otherwise the old item
                    // loses its window, and only Item[] is raised.
                    if (_list[index] == value)
                        return;

                    _list[index].Window = null;
                }

                _list[index] = value;
                SetItemWindow(_list[index]);
                Renumber(false, false);
            }
        }

        /// <summary>
        /// Adds an item to the <see cref="DockItemCollection"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="DockItemCollection"/>.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para><paramref name="item"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// <para>The <see cref="DockItemCollection"/> is read-only.</para>
        /// </exception>
        public void Add(DockItem item)
        {
            // There is no duplicate check. An item added twice is stored twice, and its Index ends
            // at the later position.
            _list.Add(item);
            SetItemWindow(item);
            Renumber(true, true);
        }

        /// <summary>
        /// Removes all items from the <see cref="DockItemCollection"/>.
        /// </summary>
        /// <exception cref="T:System.NotSupportedException">
        /// <para>The <see cref="DockItemCollection"/> is read-only.</para>
        /// </exception>
        public void Clear()
        {
            // The flag is taken before clearing, so Count is raised only if something was removed.
            // The now-empty window is then removed from its owner.
            var flag = _list.Count > 0;

            foreach (DockItem item in _list)
                item.Window = null;

            _list.Clear();
            Renumber(flag, false);
        }

        /// <summary>
        /// Determines whether a <see cref="DockItem"/> is in the <see cref="DockItemCollection"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="DockItemCollection"/>.</param>
        /// <returns>Contains
        /// <b>true</b> if <paramref name="item"/> is found in the <see cref="DockItemCollection"/>; otherwise, <b>false</b>.</returns>
        public bool Contains(DockItem item)
        {
            return _list.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the <see cref="DockItemCollection"/> to an array, starting at a particular array index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from
        /// <see cref="DockItemCollection"/>. The <see cref="T:System.Array"/> must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in <paramref name="array"/> at which copying begins.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para><paramref name="array"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// 	<para><paramref name="arrayIndex"/> is less than 0.</para>
        /// </exception>
        /// <exception cref="T:System.ArgumentException">
        /// <para><paramref name="array"/> is multidimensional.</para>
        /// <para>-or-</para>
        /// <para><paramref name="arrayIndex"/> is equal to or greater than the length of <paramref name="array"/>.</para>
        /// <para>-or-</para>
        /// <para>The number of elements in the source <see cref="DockItemCollection"/> is
        /// greater than the available space from <paramref name="arrayIndex"/> to the end of the destination <paramref name="array"/>.</para>
        /// <para>-or-</para>
        /// <para>Type <see cref="DockItem"/> cannot be cast automatically to the type of the destination <paramref name="array"/>.</para>
        /// </exception>
        public void CopyTo(DockItem[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="DockItemCollection"/>.
        /// </summary>
        public int Count
        {
            get { return _list.Count; }
        }

        bool ICollection<DockItem>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="DockItemCollection"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="DockItemCollection"/>.</param>
        /// <returns><b>true</b> if <paramref name="item"/> was successfully removed from the <see cref="DockItemCollection"/>;
        /// otherwise, <b>false</b>. This method also returns <b>false</b> if <paramref name="item"/> is not found in the original
        /// <see cref="DockItemCollection"/>.</returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para><paramref name="item"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// <para>The <see cref="DockItemCollection"/> is read-only.</para>
        /// </exception>
        public bool Remove(DockItem item)
        {
            // An absent item returns false, but Renumber still runs and redoes the layout.
            var result = _list.Remove(item);

            if (result)
                item.Window = null;
            
            Renumber(result, false);
            return result;
        }

        /// <summary>
        /// Returns an enumerator that can iterate through the <see cref="DockItemCollection"/>.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.Generic.IEnumerator`1"/> for the <see cref="DockItemCollection"/>.</returns>
        public IEnumerator<DockItem> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that can iterate through the <see cref="DockItemCollection"/>.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"/> for the <see cref="DockItemCollection"/>.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IList members

        int IList.Add(object value)
        {
            DockItem item = value as DockItem;
            if (item == null)
                throw new ArgumentException(null, "value");
            
            // Returns the index the item lands at, which is the previous count. Null or another
            // type throws ArgumentException.
            int result = Count;
            Add(item);
            return result;
        }

        bool IList.Contains(object value)
        {
            // The as-cast turns a foreign type into null, so Contains returns false and IndexOf
            // returns -1 instead of throwing.
            return Contains(value as DockItem);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf(value as DockItem);
        }

        void IList.Insert(int index, object value)
        {
            DockItem item = value as DockItem;
            if (item == null)
                throw new ArgumentException(null, "value");

            Insert(index, item);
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
            DockItem item = value as DockItem;
            if (item == null)
                throw new ArgumentException(null, "value");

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
                DockItem item = value as DockItem;
                if (item == null)
                    throw new ArgumentException(null, "value");

                this[index] = item;
            }
        }
        
        void ICollection.CopyTo(Array array, int index)
        {
            if (array == null)
                throw new ArgumentNullException("array");
            if (array.Rank != 1)
                throw new ArgumentException(null, "array");

            // Copies from a snapshot. Array.Copy throws if index plus Count does not fit in the
            // array.
            Array.Copy(_list.ToArray(), 0, array, index, Count);
        }

        bool ICollection.IsSynchronized
        {
            get { return ((ICollection)_list).IsSynchronized; }
        }

        object ICollection.SyncRoot
        {
            get { return ((ICollection) _list).SyncRoot; }
        }

        #endregion

        #region Private methods (2)

        private void OnPropertyChanged(string name)
        {
            // The local copy keeps a handler removed between the check and the call from causing a
            // null dereference.
            PropertyChangedEventHandler propertyChanged = _propertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
