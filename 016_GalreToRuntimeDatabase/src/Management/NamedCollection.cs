/*
 * Holds objects keyed by their IKeyable.Key. KeyedCollection gives dictionary lookup, and the
 * GetItem overloads add linear searches with a chosen string comparison. Inserts, replacements,
 * removals and clears pass through the overridden hooks, which raise Changed with Add, Remove or
 * Refresh. Sort reorders the backing list directly and raises no Changed event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace GalreTo.Runtime.Database.Management {
    public class NamedCollection<T> : KeyedCollection<string, T> where T : class, IKeyable {

        public NamedCollection(DataObject parent) {
            Parent = parent;
        }

        public DataObject Parent { get; private set; }

        public event CollectionChangeEventHandler Changed;


        /// <summary>
        /// A null range is ignored. A duplicate key makes KeyedCollection throw part-way through,
        /// and the items added before it stay in the collection.
        /// </summary>
        public void AddRange(IEnumerable<T> range) {
            if (range == null) {
                return;
            }

            foreach (T value in range) {
                Add(value);
            }
        }

        /// <summary>
        /// Lazily yields, in collection order, only the items whose runtime type is Target or
        /// derives from it.
        /// </summary>
        public IEnumerable<Target> As<Target>() where Target : T {
            foreach (T item in this) {
                if (typeof(Target).IsAssignableFrom(item.GetType())) {
                    yield return (Target)item;
                }
            }
        }

        protected virtual void OnChanged(CollectionChangeAction action, object element) {
            if (Changed != null) {
                Changed(this, new CollectionChangeEventArgs(action, element));
            }
        }

        public bool Contains(IKeyable keyable) {
            if (keyable == null) {
                return false;
            }

            return Contains(keyable.Key);
        }

        public T GetItem(string key) {
            return GetItem(key, null);
        }

        public T GetItem(string key, T defaultValue) {
            return GetItem(key, defaultValue, StringComparison.Ordinal);
        }

        public T GetItem(string key, StringComparison comparisonType) {
            return GetItem(key, null, comparisonType);
        }

        /// <summary>
        /// These overloads scan every item instead of using the key dictionary, so any comparison
        /// works. For example, OrdinalIgnoreCase finds "Id" when asked for "ID", while the default
        /// is Ordinal.
        /// </summary>
        public T GetItem(string key, T defaultValue, StringComparison comparisonType) {
            return GetItem(item => string.Compare(item.Key, key, comparisonType) == 0, defaultValue);
        }

        public T GetItem(Predicate<T> predicate) {
            return GetItem(predicate, null);
        }

        /// <summary>
        /// Returns the first match in collection order, or defaultValue when nothing matches; the
        /// shorter overloads pass null as that default.
        /// </summary>
        public T GetItem(Predicate<T> predicate, T defaultValue) {
            if (predicate == null) {
                throw new ArgumentNullException(nameof(predicate));
            }

            foreach (T item in this) {
                if (predicate(item)) {
                    return item;
                }
            }

            return defaultValue;
        }

        public void Sort() {
            Sort(null);
        }

        /// <summary>
        /// A null comparer means Comparer&lt;T&gt;.Default. If the backing store is not a
        /// List&lt;T&gt;, the items are copied, sorted and written back through Items, which skips
        /// the hooks. Key lookups stay valid because the same items remain.
        /// </summary>
        public void Sort(IComparer<T> comparer) {
            var lst = Items as List<T>;
            if (lst == null) {
                lst = new List<T>(Items);
                lst.Sort(comparer);

                Items.Clear();
                foreach (T item in lst) {
                    Items.Add(item);
                }
            } else {
                lst.Sort(comparer);
            }
        }

        /// <summary>
        /// A replacement raises Remove for the old item first, then Add for the new one.
        /// </summary>
        protected override void SetItem(int index, T item) {
            T old = this[index];

            base.SetItem(index, item);

            if (old != null) {
                OnChanged(CollectionChangeAction.Remove, old);
            }

            OnChanged(CollectionChangeAction.Add, item);
        }

        protected override void ClearItems() {
            base.ClearItems();

            // A clear reports a single Refresh with no element, not one Remove per item.
            OnChanged(CollectionChangeAction.Refresh, null);
        }

        protected override void RemoveItem(int index) {
            T old = this[index];
            
            base.RemoveItem(index);

            if (old != null) {
                OnChanged(CollectionChangeAction.Remove, old);
            }
        }

        protected override void InsertItem(int index, T item) {
            base.InsertItem(index, item);

            OnChanged(CollectionChangeAction.Add, item);
        }

        /// <summary>
        /// Null items are refused here, so every stored item has a key, and KeyedCollection rejects
        /// a second item with the same key.
        /// </summary>
        protected override string GetKeyForItem(T item) {
            if (item == null) {
                throw new ArgumentNullException(nameof(item));
            }

            return item.Key;
        }
    }
}
