/*
 * Maps integer keys to object values. While writable, entries live in a SortedStorage kept in
 * ascending key order and searched by binary search. Setting ReadOnly to true copies them into an
 * ArrayStorage with one slot per key when every key is between 0 and MaxIndex, into a ListStorage
 * when the count is small, or leaves them sorted. Setting it back to false copies them into a
 * SortedStorage again. Add and the indexer setter both insert or replace, GetKey enumerates by
 * position, and only SortedStorage supports Remove; the others throw InvalidOperationException.
 */
using System;

/// <summary>
/// Maps integer keys to values, switching to a compact storage once it is made read-only.
/// </summary>
internal class IntegerMap
{
    /// <summary>
    /// ArrayStorage allocates MaxIndex + 1 slots, so keys 0 to 255 index it directly.
    /// </summary>
    private const int MaxIndex = 255;
    private const int InitialSize = 32;
    /// <summary>
    /// A full SortedStorage grows by this step, so 32 entries become room for 64.
    /// </summary>
    private const int GrowthSize = 32;
    /// <summary>
    /// A read-only map with a key outside 0 to MaxIndex uses ListStorage up to this many entries; a larger
    /// one stays sorted.
    /// </summary>
    private const int MaxListCount = 12;
    /// <summary>
    /// Written into vacated sorted slots and into MaxKey once the storage is empty.
    /// </summary>
    private const int InvalidKey = int.MaxValue;

    private bool m_readOnly;
    private Storage m_storage;

    public IntegerMap()
    {
        m_storage = new SortedStorage(InitialSize);
    }

    public int Count
    {
        get
        {
            return m_storage.Count;
        }
    }

    /// <summary>
    /// The storage is rebuilt only when the value actually changes, so setting true twice does
    /// nothing the second time.
    /// </summary>
    public bool ReadOnly
    {
        get
        {
            return m_readOnly;
        }
        set
        {
            if (m_readOnly != value)
            {
                SetStorage(value);
                m_readOnly = value;
            }
        }
    }

    /// <summary>
    /// On SortedStorage, setting an existing key replaces its value without moving it, so callers
    /// can overwrite values while walking positions.
    /// </summary>
    public object this[int key]
    {
        get
        {
            return m_storage[key];
        }
        set
        {
            m_storage.Add(key, value);
        }
    }

    /// <summary>
    /// Index is a position from 0 to Count - 1, not a key; positions follow ascending key order in
    /// sorted and list storage.
    /// </summary>
    public int GetKey(int index)
    {
        return m_storage.GetEntry(index).Key;
    }

    public void Remove(int key)
    {
        m_storage.Remove(key);
    }

    public void Add(int key, object value)
    {
        m_storage.Add(key, value);
    }

    /// <summary>
    /// Turning read-only on always starts from a SortedStorage, because the writable state uses
    /// only that type. Example: keys {10, 65, 200} give MaxKey 200 and a first key of 10, so
    /// ArrayStorage is chosen. Keys {-1, 5} fail the first test, and their count of 2 is at most
    /// 12, so ListStorage is chosen.
    /// </summary>
    private void SetStorage(bool readOnly)
    {
        int count = m_storage.Count;
        Storage storage = m_storage;
        if (readOnly)
        {
            SortedStorage sorted = m_storage as SortedStorage;
            if (sorted.MaxKey <= MaxIndex && (count == 0 || sorted.Entries[0].Key >= 0))
            {
                storage = new ArrayStorage();
            }
            else if (count <= MaxListCount)
            {
                storage = new ListStorage(m_storage.Count);
            }
        }
        else if (!(storage is SortedStorage))
        {
            storage = new SortedStorage(m_storage.Count);
        }

        // Copies in position order, so a ListStorage receives its entries in ascending key order,
        // which its lookup depends on.
        if (storage != m_storage)
        {
            for (int i = 0; i < count; i++)
            {
                Entry entry = m_storage.GetEntry(i);
                storage.Add(entry.Key, entry.Value);
            }
            m_storage = storage;
        }
    }

    /// <summary>
    /// Each key is its own array index. EmptySlot, rather than null, marks unused slots, so
    /// GetEntry still counts an entry whose value is null.
    /// </summary>
    private class ArrayStorage : Storage
    {
        private object[] m_values;

        internal ArrayStorage()
        {
            m_values = new object[MaxIndex + 1];
            int i = m_values.Length;
            while (--i >= 0)
            {
                m_values[i] = EmptySlot.Instance;
            }
        }

        internal override object this[int key]
        {
            get
            {
                // Keys outside 0 to 255 return null instead of throwing.
                if (key >= m_values.Length || key < 0)
                    return null;

                object value = m_values[key];
                return value == EmptySlot.Instance ? null : value;
            }
        }

        /// <summary>
        /// Scans slots while counting filled ones. Example: with only slots 3 and 7 filled, index 1
        /// counts 0 at slot 3 and 1 at slot 7, returning key 7. Too large an index returns the
        /// default entry.
        /// </summary>
        internal override Entry GetEntry(int index)
        {
            int current = -1;
            for (int i = 0; i < m_values.Length; i++)
            {
                object value = m_values[i];
                if (value != EmptySlot.Instance)
                {
                    current++;
                }

                if (current == index)
                    return new Entry(i, value);
            }
            return default(Entry);
        }

        internal override void Add(int key, object value)
        {
            m_values[key] = value;
            Count++;
        }
    }

    /// <summary>
    /// Its array is sized to the entry count at conversion, and Add writes at Count without
    /// growing, so it holds exactly that many entries.
    /// </summary>
    private class ListStorage : Storage
    {
        private Entry[] m_entries;

        internal ListStorage(int size)
        {
            m_entries = new Entry[size];
        }

        internal override object this[int key]
        {
            get
            {
                // Scans from the highest position down, and the first key at or below the request
                // decides the result. Example: keys {-4, 2, 9} and request 5: 9 is skipped, 2 is
                // lower but not equal, so it returns null, because ascending order rules out any
                // match further down.
                int i = Count;
                while (--i >= 0)
                {
                    Entry entry = m_entries[i];
                    int entryKey = entry.Key;
                    if (entryKey <= key)
                    {
                        if (entryKey == key)
                            return entry.Value;

                        return null;
                    }
                }
                return null;
            }
        }

        internal override Entry GetEntry(int index)
        {
            return m_entries[index];
        }

        internal override void Add(int key, object value)
        {
            m_entries[Count].Key = key;
            m_entries[Count].Value = value;
            Count++;
        }
    }

    /// <summary>
    /// A single shared instance, compared by reference.
    /// </summary>
    private class EmptySlot
    {
        internal static EmptySlot Instance = new EmptySlot();
    }

    private class SortedStorage : Storage
    {
        /// <summary>
        /// Holds entries in ascending key order in positions 0 to Count - 1; MaxKey lets a lookup
        /// above the largest key skip the search.
        /// </summary>
        internal Entry[] Entries;
        internal int MaxKey;

        internal SortedStorage(int size)
        {
            Entries = new Entry[size];
        }

        internal override object this[int key]
        {
            get
            {
                // Binary search for the lowest position whose key is at least the requested key,
                // then an equality check. Example: keys {3, 8, 12} and request 8: middle 1 gives
                // high 1, middle 0 gives low 1, and Entries[1] matches.
                int low = 0;
                int high = Count - 1;
                if (high >= 0 && key <= MaxKey)
                {
                    do
                    {
                        int middle = (high + low) / 2;
                        if (key <= Entries[middle].Key)
                        {
                            high = middle;
                        }
                        else
                        {
                            low = middle + 1;
                        }
                    }
                    while (low < high);

                    if (key == Entries[low].Key)
                        return Entries[low].Value;
                }
                return null;
            }
        }

        internal override Entry GetEntry(int index)
        {
            return Entries[index];
        }

        /// <summary>
        /// An existing key is overwritten in place. Otherwise the array grows if full and the tail
        /// shifts right. An insert position equal to Count happens only when the storage is empty
        /// or the key exceeds MaxKey, which is the only time MaxKey is raised.
        /// </summary>
        internal override void Add(int key, object value)
        {
            bool found;
            int index = FindInsertIndex(key, out found);
            if (found)
            {
                Entries[index].Value = value;
                return;
            }

            if (Count >= Entries.Length)
            {
                Entry[] entries = new Entry[Entries.Length + GrowthSize];
                Array.Copy(Entries, 0, entries, 0, Entries.Length);
                Entries = entries;
            }

            if (index < Count)
            {
                Array.Copy(Entries, index, Entries, index + 1, Count - index);
            }
            else
            {
                MaxKey = key;
            }

            Entries[index].Key = key;
            Entries[index].Value = value;
            Count++;
        }

        /// <summary>
        /// Shifts the tail left. MaxKey changes only when the last entry goes: it becomes the
        /// previous key, or InvalidKey if none remain. The freed slot is cleared so it holds no
        /// reference.
        /// </summary>
        internal override void Remove(int key)
        {
            int index = FindIndex(key);
            if (index >= 0)
            {
                int moved = Count - 1 - index;
                if (moved > 0)
                {
                    Array.Copy(Entries, index + 1, Entries, index, moved);
                }
                else if (Count > 1)
                {
                    MaxKey = Entries[Count - 2].Key;
                }
                else
                {
                    MaxKey = InvalidKey;
                }

                Count--;
                Entries[Count].Key = InvalidKey;
                Entries[Count].Value = null;
            }
        }

        private int FindIndex(int key)
        {
            int low = 0;
            if (Count > 0 && key <= MaxKey)
            {
                int high = Count - 1;
                do
                {
                    int middle = (high + low) / 2;
                    if (key <= Entries[middle].Key)
                    {
                        high = middle;
                    }
                    else
                    {
                        low = middle + 1;
                    }
                }
                while (low < high);

                if (key == Entries[low].Key)
                    return low;
            }
            return -1;
        }

        /// <summary>
        /// Uses the same search as FindIndex but returns the insert position; found says whether
        /// the key is already there.
        /// </summary>
        private int FindInsertIndex(int key, out bool found)
        {
            int low = 0;
            if (Count > 0 && key <= MaxKey)
            {
                int high = Count - 1;
                do
                {
                    int middle = (high + low) / 2;
                    if (key <= Entries[middle].Key)
                    {
                        high = middle;
                    }
                    else
                    {
                        low = middle + 1;
                    }
                }
                while (low < high);

                found = key == Entries[low].Key;
                return low;
            }

            found = false;
            return Count;
        }
    }

    private struct Entry
    {
        internal int Key;
        internal object Value;

        internal Entry(int key, object value)
        {
            Key = key;
            Value = value;
        }
    }

    private abstract class Storage
    {
        /// <summary>
        /// Maintained by each subclass's Add, and by Remove in SortedStorage.
        /// </summary>
        internal int Count;

        internal abstract object this[int key]
        {
            get;
        }

        internal abstract Entry GetEntry(int index);

        internal abstract void Add(int key, object value);

        /// <summary>
        /// Only SortedStorage overrides Remove, so removing from a read-only map held in array or
        /// list storage throws.
        /// </summary>
        internal virtual void Remove(int key)
        {
            throw new InvalidOperationException();
        }
    }
}
