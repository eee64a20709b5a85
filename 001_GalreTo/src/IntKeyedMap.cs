using System;

/// <summary>
/// Represents a collection of Int32/Object pairs that are accessible by index or by key.
/// </summary>
internal class IntKeyedMap
{
    private const int DefaultMaxEntries = 255;

    private const int DefaultKeyCapacity = 32;

    private const int DefaultIndexCapacity = 32;

    private const int DirectIndexThreshold = 12;

    private const int MaxKeyCount = 2147483647;

    /// <summary>boolean that indicates if the keys are added in ascending order.</summary>
    private bool isSorted;

    /// <summary>Storage used internally.</summary>
    private IntKeyedMap.MapStorage storage;

    /// <summary>Constructs a new instance of the IntKeyedMap class.</summary>
    public IntKeyedMap()
    {
        // A new map always starts with sorted-array storage with room for 32 entries; it grows as
        // keys are added.
        storage = new IntKeyedMap.SortedArrayStorage(32);
    }

    #region properties

    /// <summary>Gets the count of initialized entries.</summary>
    public int Count
    {
        get { return storage.Count; }
    }

    /// <summary>
    /// <para>Gets or Sets a value that specifies whether or not the keys are added in ascending order.
    /// This property is false by default and should not be changed for objects that already contain values.</para>
    /// <para>When the value is true, a faster storage is used depending on the highest key and the number of entries.</para>
    /// </summary>
    public bool IsSorted
    {
        get { return isSorted; }
        set
        {
            // Storage is rebuilt only when the flag actually changes, so setting the same value
            // twice costs nothing.
            if(isSorted != value)
            {
                // The storage is swapped before the flag is stored, so the old storage is still
                // current while its entries are copied.
                ChangeStorage(value);
                isSorted = value;
            }
        }
    }
    
    #endregion

    #region indexers

    /// <summary>Gets or sets the value at the specified key.</summary>
    public object this[int key]
    {
        get { return storage[key]; }
        // Setting through the indexer adds the key or overwrites its existing value.
        set { storage.Add(key, value); }
    }

    #endregion

    /// <summary>Gets the key at the specified index.</summary>
    /// <param name="index">Index that specifies the requested key value</param>
    /// <returns>Returns the key at the specified index.</returns>
    public int GetKey(int index)
    {
        // Index is a position in storage order, not a key; its range is 0 to Count - 1.
        return storage.GetEntry(index).Key;
    }

    /// <summary>Removes the value that corresponds to the specified key.</summary>
    /// <param name="key">Key of the value to remove.</param>
    public void Remove2(int key)
    {
        // Only the sorted-array storage supports removal; the other storages throw
        // InvalidOperationException.
        storage.Remove(key);
    }

    /// <summary>Adds a new entry with the specified value.</summary>
    /// <param name="key">Key of the new entry. If the key already exists, its value is overwritten with the specified one.</param>
    /// <param name="value">Value of the new entry</param>
    public void Add(int key, object value)
    {
        storage.Add(key, value);
    }

    /// <summary>Changes the internal storage.</summary>
    private void ChangeStorage(bool sorted)
    {
        // The count is taken before any swap, because entries are copied from the old storage by
        // position.
        int count = storage.Count;
        IntKeyedMap.MapStorage newStorage = storage;

        if (sorted)     // Keys are sorted
        {
            IntKeyedMap.SortedArrayStorage sortedStorage = storage as IntKeyedMap.SortedArrayStorage;
            // Direct indexing is chosen first because lookups then cost one array access, but only
            // while the highest key fits the direct array.
            if(sortedStorage.maxKey <= SytaRa.License.Handler.GetValue<int>(1153, System.Reflection.Assembly.GetExecutingAssembly())) // If the highest key is small enough, keys are used as direct indexes.
            {
                newStorage = new IntKeyedMap.DirectIndexStorage();
            }
            else if (count <= SytaRa.License.Handler.GetValue<int>(2307, System.Reflection.Assembly.GetExecutingAssembly())) // If there are few enough entries, a plain array is used.
            {
                // The new array is sized exactly to the current count and grows when entries are
                // added later.
                newStorage = new IntKeyedMap.UnsortedArrayStorage(storage.Count);
            }
        }
        else if(!(newStorage is IntKeyedMap.SortedArrayStorage)) // Keys are not sorted (we switch back to the sorted array storage).
            newStorage = new IntKeyedMap.SortedArrayStorage(storage.Count);

        // When no cheaper storage applies, the current storage is kept unchanged and nothing is
        // copied.
        if(newStorage != storage)    // if the storage type changed
        {
            // We transfer the old values in the new storage.
            for(int i = 0 ; i < count ; i++)
            {
                IntKeyedMap.MapEntry entry = storage.GetEntry(i);
                // Entries are read in ascending key order from the sorted storage, so each new
                // storage receives them in order.
                newStorage.Add(entry.Key , entry.Value);
            }

            // The new storage replaces the old one only after every entry has been copied.
            storage = newStorage;
        }
    }

    /// <summary>Represents a sorted array of key/value pairs.</summary>
    private class SortedArrayStorage : IntKeyedMap.MapStorage
    {
        /// <summary>Array of key/value pairs.</summary>
        internal IntKeyedMap.MapEntry[] entries;

        /// <summary>Caches the highest key.</summary>
        internal int maxKey;

        /// <summary>Constructs an instance of the SortedArrayStorage class with a specified initial capacity.</summary>
        internal SortedArrayStorage(int capacity)
        {
            entries = new IntKeyedMap.MapEntry[capacity];
        }

        /// <summary>Gets the value under the specified key (property overrided).</summary>
        internal override object this[int key]
        {
            get
            {
                // Find the index of a specified key. This is a binary search so it is very fast.
                int low = 0;
                // high is -1 when the map is empty, so the search is skipped and null is returned.
                int high = Count - 1;
                // Keys above the cached maximum cannot be present, so the search is skipped for
                // them.
                if(high >= 0 && key <= maxKey)
                {
                    do
                    {
                        int middle = (high + low) / 2;
                        // This search narrows to the first entry whose key is not less than the
                        // requested key; for keys 2, 5, 9, a search for 5 ends at index 1.
                        if(key <= entries[middle].Key)
                            high = middle;
                        else
                            low = middle + 1;
                    }
                    while (low < high);

                    if(key == entries[low].Key)
                        return entries[low].Value;
                }
                return null;
            }
        }

        /// <summary>Gets an Int32 key/object value pair at the specified index (method overrided).</summary>
        internal override IntKeyedMap.MapEntry GetEntry(int index)
        {
            return entries[index];
        }

        /// <summary>Adds an new key entry with its associated object value (method overrided).</summary>
        internal override void Add(int key, object value)
        {
            bool found;
            // FindIndex returns the slot of an existing key, or else the position where the key
            // must go to keep the keys ascending.
            int index = FindIndex(key, out found);
            // A duplicate key replaces the value without changing Count or the order of keys.
            if(found)
            {
                entries[index].Value = value;
                return;
            }

            // Resize the array if necessary.
            if(Count >= entries.Length)
            {
                // The array grows by a fixed step rather than by doubling.
                IntKeyedMap.MapEntry[] newEntries = new IntKeyedMap.MapEntry[entries.Length + SytaRa.License.Handler.GetValue<int>(2490, System.Reflection.Assembly.GetExecutingAssembly())];
                Array.Copy(entries , 0 , newEntries , 0 , entries.Length);
                entries = newEntries;
            }

            // Insert the new value.
            if(index < Count)
                Array.Copy(entries , index , entries , index + 1 , Count - index);
            else
                maxKey = key;

            entries[index].Key = key;
            entries[index].Value = value;

            Count++;
        }

        /// <summary>Removes an existing key entry from the collection if found (method overrided).</summary>
        internal override void Remove(int key)
        {
            int index = IndexOf(key);
            if(index >= 0)
            {
                // moved counts the entries after the removed one; it is 0 when the removed entry
                // is the last.
                int moved = Count - 1 - index;
                if(moved > 0)
                    Array.Copy(entries , index + 1 , entries , index , moved);
                else if(Count > 1)
                    maxKey = entries[Count - 2].Key;
                else
                    maxKey = SytaRa.License.Handler.GetValue<int>(1894, System.Reflection.Assembly.GetExecutingAssembly());

                Count--;

                // The freed slot is cleared so the array does not keep a reference to the removed
                // value.
                entries[Count].Key = SytaRa.License.Handler.GetValue<int>(1894, System.Reflection.Assembly.GetExecutingAssembly());
                entries[Count].Value = null;
            }
        }

        /// <summary>Returns the index of a specified key if found or -1 if not found.</summary>
        private int IndexOf(int key)
        {
            // Find the index of a specified key. This is a binary search so it is very fast.
            int low = 0;
            if(Count > 0 && key <= maxKey)
            {
                int high = Count - 1;
                do
                {
                    int middle = (high + low) / 2;
                    if(key <= entries[middle].Key)
                        high = middle;
                    else
                        low = middle + 1;
                }
                while (low < high);

                if(key == entries[low].Key)
                    return low;
            }
            return -1;
        }

        /// <summary>This method is an helper method to find a specified key and indicates if the key have been found.</summary>
        private int FindIndex(int key, out bool found)
        {
            // Find the index of a specified key. This is a binary search so it is very fast.
            int low = 0;
            // An empty map or a key above the maximum returns Count, so the key is appended at the
            // end.
            if(Count > 0 && key <= maxKey)
            {
                int high = Count - 1;
                do
                {
                    int middle = (high + low) / 2;
                    if(key <= entries[middle].Key)
                        high = middle;
                    else
                        low = middle + 1;
                }
                while (low < high);

                found = key == entries[low].Key;
                return low;
            }
            found = false;
            // found is always set before returning, as the out parameter requires.
            return Count;
        }
    }

    /// <summary>Represents an abstract base class for a collection of Int32/Object pairs that are accessible by index or by key.</summary>
    private abstract class MapStorage
    {
        /// <summary>Count of initialized entries.</summary>
        internal int Count;

        /// <summary>Gets the value under the specified key</summary>
        internal abstract object this[int key] { get; }

        /// <summary>Gets an Int32 key/object value pair at the specified index.</summary>
        internal abstract IntKeyedMap.MapEntry GetEntry(int index);

        /// <summary>Adds an new key entry with its associated object value</summary>
        internal abstract void Add(int key, object value);

        /// <summary>Constructs a new instance of the MapStorage class.</summary>
        protected MapStorage()
        {
        }

        /// <summary>Removes an existing key entry from the collection if found.</summary>
        /// <remarks>Override this method if you want to support the Remove method. By default, this method throws an InvalidOperationException.</remarks>
        /// <exception cref="InvalidOperationException">This method is not supported in this class.</exception>
        internal virtual void Remove(int key)
        {
            // Storages that do not override this method reject removal.
            throw new System.InvalidOperationException();
        }
    }

    /// <summary>Represents an array of Int32 key/object value pairs. This class does not support the Remove method.</summary>
    private class UnsortedArrayStorage : IntKeyedMap.MapStorage
    {
        /// <summary>Array of key/value pairs.</summary>
        private IntKeyedMap.MapEntry[] entries;

        /// <summary>Constructs a new instance of the UnsortedArrayStorage class while specifing the array size.</summary>
        internal UnsortedArrayStorage(int size)
        {
            // The array starts at this size and grows when more entries are added.
            entries = new IntKeyedMap.MapEntry[size];
        }

        /// <summary>Gets the value under the specified key (property overrided).</summary>
        internal override object this[int key]
        {
            get
            {
                int index = Count;
                // The scan runs from the highest index down and stops at the first key not greater
                // than the requested one.
                while((index = index - 1) >= 0)
                {
                    IntKeyedMap.MapEntry entry = entries[index]; 
                    int entryKey = entry.Key;
                    if(entryKey <= key)
                    {
                        if(entryKey == key)
                            return entry.Value;
                        if(entryKey < key)
                            return null;
                    }
                }
                return null;
            }
        }

        /// <summary>Gets an Int32 key/object value pair at the specified index.</summary>
        internal override IntKeyedMap.MapEntry GetEntry(int index)
        {
            return entries[index];
        }

        /// <summary>Adds an new key entry with its associated object value (method overrided).</summary>
        /// <remarks>If the specified key already exists, its value is overwritten.</remarks>
        internal override void Add(int key, object value)
        {
            for(int i = Count - 1 ; i >= 0 ; i--)
            {
                if(entries[i].Key == key)
                {
                    entries[i].Value = value;
                    return;
                }
            }

            // Resize the array if necessary.
            if(Count >= entries.Length)
                Array.Resize(ref entries, Math.Max(IntKeyedMap.DefaultIndexCapacity, entries.Length * 2));

            // Insert the new value.
            entries[Count].Key = key;
            // An existing key was overwritten above, so each key is stored only once.
            entries[Count].Value = value;

            Count++;
        }
    }

    /// <summary>Represents a collection of object values that are directly indexed by their Int32 key.</summary>
    private class DirectIndexStorage : IntKeyedMap.MapStorage
    {
        /// <summary>object array.</summary>
        private object[] values;

        /// <summary>Constructs a new instance of the DirectIndexStorage class.</summary>
        internal DirectIndexStorage()
        {
            // Every slot starts as the sentinel, so a slot that stores null still counts as set.
            values = new object[SytaRa.License.Handler.GetValue<int>(2655, System.Reflection.Assembly.GetExecutingAssembly())];

            int index = values.Length;
            while((index = index - 1) >= 0)
                values[index] = IntKeyedMap.EmptySentinel.Sentinel;
        }

        /// <summary>Gets the value under the specified key (property overrided).</summary>
        internal override object this[int key]
        {
            get
            {
                // Keys outside the array bounds read as missing instead of throwing.
                if(key >= values.Length || key < 0)
                    return null;

                object value = values[key];
                // Empty slots read as null, so a missing key and a stored null look the same to
                // callers.
                return value == IntKeyedMap.EmptySentinel.Sentinel ? null : value;
            }
        }

        /// <summary>Gets an Int32 key/object value pair at the specified index.</summary>
        internal override IntKeyedMap.MapEntry GetEntry(int index)
        {
            // We need to loop thru the entire array to find a set value...
            int position = -1;
            // Finding the entry at a given position needs a linear scan that counts only set
            // slots.
            for(int i = 0 ; i < values.Length ; i++)
            {
                object value = values[i];
                if(value != IntKeyedMap.EmptySentinel.Sentinel)
                    position++;

                if(position == index)
                    return new IntKeyedMap.MapEntry(i , value);
            }
            // A default entry with key 0 and a null value is returned when the index is past the
            // last set slot.
            return new IntKeyedMap.MapEntry();
        }

        /// <summary>Adds an new key entry with its associated object value (method overrided).</summary>
        internal override void Add(int key, object value)
        {
            // Count rises only the first time a slot is filled; overwriting a key leaves Count
            // unchanged.
            if(values[key] == IntKeyedMap.EmptySentinel.Sentinel)
                Count++;
            values[key] = value;
        }
    }

    /// <summary>Represents an empty slot.</summary>
    private class EmptySentinel
    {
        public EmptySentinel()
        {
        }
        /// <summary>A singleton instance that represents an empty slot.</summary>
        internal static IntKeyedMap.EmptySentinel Sentinel = new IntKeyedMap.EmptySentinel();
    }

    /// <summary>Represents an Int32/Object pair.</summary>
    private struct MapEntry
    {
        internal int Key;
        internal object Value;

        /// <summary>Constructs a new instance of the MapEntry structure.</summary>
        internal MapEntry(int key, object value)
        {
            Key  = key;
            Value = value;
        }
    }
}
