using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Represents an ordered collection of distinct items. It is also a dictionary whose keys are the items.
    /// </summary>
    public class DistinctDictionary<T> : ICollection<T>, IDictionary
    {
        private readonly OrderedDictionary _items;

        /// <summary>Initializes a new instance of the <see cref="DistinctDictionary{T}"/> class.</summary>
        public DistinctDictionary()
            : this((IEqualityComparer)null)
        {
        }

        /// <summary>Initializes a new instance holding distinct items of a sequence.</summary>
        public DistinctDictionary(IEnumerable<T> items)
            : this((IEqualityComparer)null)
        {
            AddRange(items);
        }

        /// <summary>Initializes a new instance holding distinct items of a sequence, compared with a comparer.</summary>
        public DistinctDictionary(IEnumerable<T> items, IEqualityComparer comparer)
            : this(comparer)
        {
            AddRange(items);
        }

        /// <summary>Initializes a new instance of the <see cref="DistinctDictionary{T}"/> class with a comparer.</summary>
        public DistinctDictionary(IEqualityComparer comparer)
        {
            _items = comparer != null ? new OrderedDictionary(comparer) : new OrderedDictionary();
        }

        /// <summary>Gets the number of items.</summary>
        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>Gets the item at an index, in the order items were added.</summary>
        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= _items.Count)
                    throw new ArgumentOutOfRangeException("index");

                int i = 0;
                foreach (object key in _items.Keys)
                {
                    if (i++ == index)
                        return (T)key;
                }
                throw new ArgumentOutOfRangeException("index");
            }
        }

        /// <summary>Gets a value indicating whether the collection is read-only.</summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>Adds an item, unless it is already there.</summary>
        public void Add(T item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            if (!_items.Contains(item))
            {
                _items.Add(item, null);
            }
        }

        /// <summary>Adds items, skipping those already there.</summary>
        public void AddRange(IEnumerable<T> items)
        {
            if (items == null)
                return;

            foreach (T item in items)
            {
                Add(item);
            }
        }

        /// <summary>Removes all items.</summary>
        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>Determines whether an item is there.</summary>
        public bool Contains(T item)
        {
            return item != null && _items.Contains(item);
        }

        /// <summary>Copies the items to an array.</summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.Keys.CopyTo(array, arrayIndex);
        }

        /// <summary>Removes an item.</summary>
        public bool Remove(T item)
        {
            if (!Contains(item))
                return false;

            _items.Remove(item);
            return true;
        }

        /// <summary>Gets the items as an array, in the order they were added.</summary>
        public T[] ToArray()
        {
            T[] array = new T[_items.Count];
            CopyTo(array, 0);
            return array;
        }

        /// <summary>Gets the value stored with an item.</summary>
        public bool TryGetValue(T item, out object value)
        {
            if (Contains(item))
            {
                value = _items[item];
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>Returns an enumerator over the items.</summary>
        public IEnumerator<T> GetEnumerator()
        {
            foreach (object key in _items.Keys)
            {
                yield return (T)key;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        object IDictionary.this[object key]
        {
            get { return _items[key]; }
            set { _items[key] = value; }
        }

        ICollection IDictionary.Keys
        {
            get { return _items.Keys; }
        }

        ICollection IDictionary.Values
        {
            get { return _items.Values; }
        }

        bool IDictionary.IsFixedSize
        {
            get { return false; }
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return this; }
        }

        void IDictionary.Add(object key, object value)
        {
            _items.Add(key, value);
        }

        bool IDictionary.Contains(object key)
        {
            return key != null && _items.Contains(key);
        }

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        void IDictionary.Remove(object key)
        {
            _items.Remove(key);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            _items.Keys.CopyTo(array, index);
        }
    }
}
