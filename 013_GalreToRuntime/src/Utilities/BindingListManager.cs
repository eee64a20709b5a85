using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides a strongly-typed helper for implementing <see cref="IBindingList"/>.
    /// </summary>
    /// <typeparam name="T">The object type managed by this <see cref="BindingListManager{T}"/>.</typeparam>
    public class BindingListManager<T>
    {
        /// <summary>
        /// Always non-null, as the constructor and the BaseList setter both enforce.
        /// </summary>
        private IList<T> _list;
        private ListSortDirection _sortDirection;

        /// <summary>
        /// Initializes an new instance of the <see cref="BindingListManager{T}"/> class.
        /// </summary>
        /// <param name="list">The list of items to manage. It can be populated or empty.</param>
        public BindingListManager(IList<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            _list = list;
        }

        /// <summary>
        /// Gets or sets the underlying base list.
        /// </summary>
        /// <value>The base list.</value>
        protected virtual IList<T> BaseList
        {
            get { return _list; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _list = value;
            }
        }

        /// <summary>
        /// Adds a <see cref="PropertyDescriptor"/> to the indexes used for searching.
        /// </summary>
        /// <param name="property">The <see cref="PropertyDescriptor"/> to add to the indexes used for searching.</param>
        public virtual void AddIndex(PropertyDescriptor property)
        {
            // no index support
        }

        /// <summary>
        /// Removes the <see cref="PropertyDescriptor"/> from the indexes used for searching.
        /// </summary>
        /// <param name="property">The <see cref="PropertyDescriptor"/> to remove from the indexes used for searching.</param>
        public virtual void RemoveIndex(PropertyDescriptor property)
        {
            // no index support
        }

        /// <summary>
        /// Sorts the items using the specified property and direction.
        /// </summary>
        /// <param name="property">One of the <see cref="PropertyDescriptor"/> values.</param>
        /// <param name="direction">One of the <see cref="ListSortDirection"/> values.</param>
        public virtual void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            // Direction and property are stored first, so a list that cannot be sorted in place
            // still reports IsSorted and keeps the requested order.
            SortDirection = direction;
            SortProperty = property;

            EnsureSort();
        }

        /// <summary>
        /// Ensures that the sort is properly applied.
        /// </summary>
        /// <returns>true if the sort is OK; false if no sort has been applied.</returns>
        public virtual bool EnsureSort()
        {
            if (SortProperty == null)
            {
                return false;
            }

            DataBinderComparer<T> comparer = new DataBinderComparer<T>(SortProperty, SortDirection);

            // Sorting happens in place, so the caller's list instance is reordered.
            List<T> list = BaseList as List<T>;
            if (list != null) // .NET will sort that
            {
                list.Sort(comparer);
                return true;
            }

            ISortableList<T> sortableList = BaseList as ISortableList<T>;
            // The custom interface is sorted over its full range, from 0 to Count.
            if (sortableList != null) // sort inline
            {
                sortableList.Sort(0, BaseList.Count, comparer);
                return true;
            }

            // Lists of any other type are left unsorted, yet IsSorted still returns true.
            return false;
        }

        /// <summary>
        /// Removes any sort applied using ApplySort.
        /// </summary>
        public virtual void RemoveSort()
        {
            SortProperty = null;
        }

        /// <summary>
        /// Searches for the index of the item that has the specified property descriptor with the specified value.
        /// </summary>
        /// <param name="property">The <see cref="PropertyDescriptor"/> to search on.</param>
        /// <param name="key">The value of the property parameter to search for.</param>
        /// <returns>The index of the item that has the given property descriptor, or -1 if not found.</returns>
        public virtual int Find(PropertyDescriptor property, object key)
        {
            // A null property means there is nothing to match, so the result is "not found".
            if (property == null)
            {
                return -1;
            }

            for (int i = 0; i < BaseList.Count; i++)
            {
                object value;
                try
                {
                    value = property.GetValue(BaseList[i]);
                }
                catch
                {
                    // An item whose property getter throws is skipped rather than ending the
                    // search.
                    continue;
                }

                // A null value matches only a null key; otherwise Equals is called on the item's
                // value, not on the key. The first match in list order wins.
                if (value == null)
                {
                    if (key == null)
                    {
                        return i;
                    }
                }
                else
                    if (value.Equals(key))
                    {
                        return i;
                    }
            }

            return -1;
        }

        /// <summary>
        /// Gets whether or not the list is sorted.
        /// </summary>
        public virtual bool IsSorted
        {
            // True whenever a sort property is set, even when EnsureSort could not sort the list.
            get { return SortProperty != null; }
        }

        /// <summary>
        /// Gets the sort direction.
        /// </summary>
        public virtual ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            protected set { _sortDirection = value; }
        }

        /// <summary>
        /// Gets the sort property descriptor.
        /// </summary>
        public virtual PropertyDescriptor SortProperty { get; protected set; }

        /// <summary>
        /// Gets whether or not searching using Find is supported.
        /// </summary>
        public virtual bool SupportsSearching
        {
            get { return true; }
        }

        /// <summary>
        /// Gets whether or not sorting is supported.
        /// </summary>
        public virtual bool SupportsSorting
        {
            // Matches the two list types EnsureSort can sort in place.
            get { return BaseList is List<T> || BaseList is ISortableList<T>; }
        }

        /// <summary>
        /// Gets a value indicating whether items in the list can be edited.
        /// </summary>
        public virtual bool AllowEdit
        {
            // AllowEdit, AllowNew and AllowRemove all reflect only IList.IsReadOnly.
            get { return !BaseList.IsReadOnly; }
        }

        /// <summary>
        /// Gets a value indicating whether new items can be added to the list using AddNew.
        /// </summary>
        public virtual bool AllowNew
        {
            get { return !BaseList.IsReadOnly; }
        }

        /// <summary>
        /// Gets a value indicating whether items can be removed from the list, using Remove or RemoveAt.
        /// </summary>
        public virtual bool AllowRemove
        {
            get { return !BaseList.IsReadOnly; }
        }
    }
}
