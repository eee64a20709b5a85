using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Represents a collection of <see cref="DockFloatWindow"/>.
    /// </summary>
    public sealed class DockFloatWindowCollection : IList<DockFloatWindow>, IList, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing delegate for PropertyChanged. Raising reads it into a local copy and takes no
        /// lock.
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
        /// Position in this list is each window's Index.
        /// </summary>
        private readonly List<DockFloatWindow> _list = new List<DockFloatWindow>();

        /// <summary>
        /// Created only inside this assembly. The panel is fixed for the collection's lifetime and
        /// is given to every window that enters it.
        /// </summary>
        internal DockFloatWindowCollection(DockPanel panel)
        {
            this.Panel = panel;
        }

        /// <summary>
        /// Gets the <see cref="DockPanel"/>.
        /// </summary>
        public DockPanel Panel
        {
            get;
            private set;
        }

        #region IList members

        /// <summary>
        /// Determines the index of a specific item in the <see cref="DockFloatWindowCollection"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="DockFloatWindowCollection"/>.</param>
        /// <returns>IndexOf
        /// The index of <paramref name="item"/> if found in the list; otherwise, -1.</returns>
        public int IndexOf(DockFloatWindow item)
        {
            return _list.IndexOf(item);
        }

        /// <summary>
        /// Inserts an item to the <see cref="DockFloatWindowCollection"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="DockFloatWindowCollection"/>.</param>
        public void Insert(int index, DockFloatWindow item)
        {
            // Every mutation follows the same order: change the list, attach or detach the window,
            // then Renumber.
            _list.Insert(index, item);
            SetItemPanel(item);
            Renumber(true);
        }

        private void SetItemPanel(DockFloatWindow item)
        {   
            // Setting Panel also sets the form's Owner. The font is copied so float windows match
            // the panel.
            item.Panel = Panel;
            item.Font = Panel.Font;
        }

        private void Renumber(bool countChanged)
        {
            // After every change Index equals the list position. For example, removing position 1
            // of 3 moves the last window from 2 to 1.
            for (int i = 0; i < _list.Count; i++)
                _list[i].Index = i;

            // Count is raised only when the size changed. Item[] is always raised, and the panel
            // recomputes its float windows even when nothing changed.
            if (countChanged)
                OnPropertyChanged("Count");

            OnPropertyChanged("Item[]");
            Panel.ComputeFloatWindows();
        }

        /// <summary>
        /// Removes the <see cref="DockFloatWindowCollection"/> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        /// <exception cref="T:System.ArgumentOutOfRangeException">
        /// 	<para><paramref name="index"/> is not a valid index in the <see cref="DockItemCollection"/>.</para>
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// 	<para>The <see cref="DockFloatWindowCollection"/> is read-only.</para>
        /// </exception>
        public void RemoveAt(int index)
        {
            // The window is detached before removal. An out-of-range index skips the detach, and
            // List.RemoveAt then throws before any event is raised.
            if (_list.Count > index)
                _list[index].Panel = null;

            _list.RemoveAt(index);
            Renumber(true);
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
        public DockFloatWindow this[int index]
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
                    // Storing the window already at that index is a no-op. Otherwise the old
                    // window loses its panel.
                    if (_list[index] == value)
                        return;

                    _list[index].Panel = null;
                }

                _list[index] = value;
                SetItemPanel(_list[index]);
                // The count is unchanged here, so only Item[] is raised.
                Renumber(false);
            }
        }

        /// <summary>
        /// Adds an item to the <see cref="DockFloatWindowCollection"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="DockFloatWindowCollection"/>.</param>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para><paramref name="item"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// <para>The <see cref="DockFloatWindowCollection"/> is read-only.</para>
        /// </exception>
        public void Add(DockFloatWindow item)
        {
            // There is no duplicate check. A window added twice is stored twice, and its Index
            // ends at the later position.
            _list.Add(item);
            SetItemPanel(item);
            Renumber(true);
        }

        /// <summary>
        /// Removes all items from the <see cref="DockFloatWindowCollection"/>.
        /// </summary>
        /// <exception cref="T:System.NotSupportedException">
        /// <para>The <see cref="DockFloatWindowCollection"/> is read-only.</para>
        /// </exception>
        public void Clear()
        {
            // The flag is taken before clearing, so Count is raised only if something was removed.
            var flag = _list.Count > 0;

            foreach (DockFloatWindow item in _list)
                item.Panel = null;

            _list.Clear();
            Renumber(flag);
        }

        /// <summary>
        /// Determines whether a <see cref="DockFloatWindow"/> is in the <see cref="DockFloatWindowCollection"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="DockFloatWindowCollection"/>.</param>
        /// <returns>Contains
        /// <b>true</b> if <paramref name="item"/> is found in the <see cref="DockFloatWindowCollection"/>; otherwise, <b>false</b>.</returns>
        public bool Contains(DockFloatWindow item)
        {
            return _list.Contains(item);
        }

        /// <summary>
        /// Copies the elements of the <see cref="DockFloatWindowCollection"/> to an array, starting at a particular array index.
        /// </summary>
        /// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from
        /// <see cref="DockFloatWindowCollection"/>. The <see cref="T:System.Array"/> must have zero-based indexing.</param>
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
        /// <para>The number of elements in the source <see cref="DockFloatWindowCollection"/> is
        /// greater than the available space from <paramref name="arrayIndex"/> to the end of the destination <paramref name="array"/>.</para>
        /// <para>-or-</para>
        /// <para>Type <see cref="DockFloatWindow"/> cannot be cast automatically to the type of the destination <paramref name="array"/>.</para>
        /// </exception>
        public void CopyTo(DockFloatWindow[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements contained in the <see cref="DockFloatWindowCollection"/>.
        /// </summary>
        public int Count
        {
            get { return _list.Count; }
        }

        bool ICollection<DockFloatWindow>.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="DockFloatWindowCollection"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="DockFloatWindowCollection"/>.</param>
        /// <returns><b>true</b> if <paramref name="item"/> was successfully removed from the <see cref="DockFloatWindowCollection"/>;
        /// otherwise, <b>false</b>. This method also returns <b>false</b> if <paramref name="item"/> is not found in the original
        /// <see cref="DockFloatWindowCollection"/>.</returns>
        /// <exception cref="T:System.ArgumentNullException">
        /// <para><paramref name="item"/> is a null reference (<b>Nothing</b> in Visual Basic).</para>
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">
        /// <para>The <see cref="DockFloatWindowCollection"/> is read-only.</para>
        /// </exception>
        public bool Remove(DockFloatWindow item)
        {
            // An absent window returns false, but Renumber still runs, raising Item[] and
            // recomputing the panel.
            var result = _list.Remove(item);

            if (result)
                item.Panel = null;

            Renumber(result);
            return result;
        }

        /// <summary>
        /// Returns an enumerator that can iterate through the <see cref="DockFloatWindowCollection"/>.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.Generic.IEnumerator`1"/> for the <see cref="DockItemCollection"/>.</returns>
        public IEnumerator<DockFloatWindow> GetEnumerator()
        {
            // List enumerators throw if the list changes during enumeration, which is why callers
            // that move windows iterate a copy.
            return _list.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that can iterate through the <see cref="DockFloatWindowCollection"/>.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"/> for the <see cref="DockItemCollection"/>.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IList members

        /// <summary>
        /// Returns the index the window lands at, which is the previous count. Null or another type
        /// throws ArgumentException.
        /// </summary>
        int IList.Add(object value)
        {
            DockFloatWindow item = value as DockFloatWindow;
            if (item == null)
                throw new ArgumentException(null, "value");

            int result = Count;
            Add(item);
            return result;
        }

        bool IList.Contains(object value)
        {
            // The as-cast turns a foreign type into null, so Contains returns false and IndexOf
            // returns -1 instead of throwing.
            return Contains(value as DockFloatWindow);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf(value as DockFloatWindow);
        }

        void IList.Insert(int index, object value)
        {
            DockFloatWindow item = value as DockFloatWindow;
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
            DockFloatWindow item = value as DockFloatWindow;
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
                DockFloatWindow item = value as DockFloatWindow;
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
            // Mirrors the inner list: not synchronized, and it shares that list's SyncRoot.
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
